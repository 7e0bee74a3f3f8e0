namespace PellaLor.Enterprise.Administration.Controls
{
	using System;
	using System.Collections.Specialized;
	using System.Web;

    using PellaLor.Enterprise.Web;
    using PellaLor.Enterprise.Web.Controls;
    using PellaLor.Enterprise.Tools.Security;
	
	/// <summary>
	/// Delivers the administration specific IHttpHandlers.
	/// </summary>
	public class DialogSpecializedHandlerFactory : PellaLor.Enterprise.Web.Controls.DialogHandlerFactory
	{
		/// <summary>
		/// Returns an object that implements the IHttpHandler interface that processes an individual HTTP request.
		/// </summary>
		/// <param name="context">An instance of the System.Web.HttpContext</param>
		/// <param name="requestType">The HTTP data transfer method (GET or POST) that the client uses. </param>
		/// <param name="url">The URL of the requested resource. </param>
		/// <param name="pathTranslated">The physical path to the requested resource on the server. </param>
		/// <returns></returns>
		public override System.Web.IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
		{
			// Any failure, including a query string that cannot be decrypted, yields null instead
			// of a thrown error.
			try
			{
				// Query strings are decrypted first, so the handler key is read from the decrypted
				// values.
				NameValueCollection qs = PellaLor.Common.Security.Cryptography.DecryptUrl(context.Request.QueryString);

				switch (qs[DialogHandlerFactory.HandlerNameKey])
				{
                    case "DialogChooseMultipleUsersPage":
						return new DialogChooseMultipleUsersPage();

					case "DialogChooseUserPage":
						return new DialogChooseUserPage();
				
					case "DialogViewEmailPage":
						return new DialogViewEmailPage();

                    case "DialogConfigureMailboxPage":
                        return new DialogConfigureMailboxPage();

                    case "DialogUploadFilePage":
                        return new DialogUploadFilePage();

					// The key DialogChooseRescanOptionsPage maps to DialogRescanOptionsPage; the
					// two names differ.
					case "DialogChooseRescanOptionsPage":
						return new DialogRescanOptionsPage();

					case "DialogConfigureUserGroupPage":
						return new DialogConfigureUserGroupPage();

					case "DialogViewLogPage":
						return new DialogViewLogPage();
				}
				// Parent will check for other handlers
				return base.GetHandler (context, requestType, url, pathTranslated);
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
