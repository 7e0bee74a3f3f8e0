/*
 * Handles the single web method "sendcontactemail", open to anonymous callers. It reads a JSON
 * contact request and passes it to the administration client to send.
 */
using PellaLor.Common.Net.Http;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration.Pages.Help.Contact.JSON;
using PellaLor.Enterprise.Administration.WebMethods;

namespace PellaLor.Enterprise.Administration.Pages.Help.Contact
{
	internal sealed class EnterpriseContactWebMethodHandler : EnterpriseWebMethodRequestHandler
	{
		private const string METHOD_SEND_EMAIL = "sendcontactemail";
		
		private static HttpErrorCodeEnum SendContactEmail(EnterpriseWebMethodContext handlerContext)
		{
			// A null result or a request failing IsValid yields Internal_Server_Error, and no
			// email is sent.
			ContactEmailData contactEmailData = JSONHelper.FromJSON<ContactEmailData>(handlerContext);

			if (contactEmailData != null && contactEmailData.IsValid)
			{
				// The contact page is open without signing in; a copy to the given sender address is
				// sent for a signed-in user only.
				ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SendEmail(contactEmailData.ContactType, 
                    contactEmailData.FromEmail, contactEmailData.Subject, contactEmailData.Body, contactEmailData.SendCopy && handlerContext.IsAuthenticated);
				// No_Content reports success without a response body.
				return HttpErrorCodeEnum.No_Content;
			}

			return HttpErrorCodeEnum.Internal_Server_Error;
		}

		public override string[] SupportedWebMethodNames
		{
			get
			{
				return new[] { METHOD_SEND_EMAIL};
			}
		}

		/// <summary>
		/// Lets anonymous callers reach the method, matching the contact page.
		/// </summary>
		public override bool RequiresAuthentication { get { return false; } }

		protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
		{
			// Any other context name gives Not_Found.
			switch (handlerContext.ContextName)
			{
				case METHOD_SEND_EMAIL:
					return SendContactEmail(handlerContext);
				
				default:
					return HttpErrorCodeEnum.Not_Found;
			}
		}
	}
}
