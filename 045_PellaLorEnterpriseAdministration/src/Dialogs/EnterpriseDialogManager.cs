using System;
using System.Web;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Web.Dialogs;

namespace PellaLor.Enterprise.Administration.Dialogs
{
	/// <summary>
	/// Answers the dialog requests ("/dlg/&lt;name&gt;") of the administration console with the
	/// dialogs found in the plug-in assemblies (by name, plug-in dialogs by their module GUID).
	/// </summary>
	public abstract class EnterpriseDialogManager : DialogManagerBase<EnterpriseDialogContext>
	{
		protected EnterpriseDialogManager()
		{ }

		/// <returns>true if the dialog could be processed; otherwise false</returns>
		public bool ProcessRequest(HttpContext context)
		{
			// Only GET is routed. Other methods and unknown names return false, leaving the
			// request to the caller.
			if (context.Request.HttpMethod != "GET")
				return false;

			EnterpriseDialogContext dialogContext = new EnterpriseDialogContext(context);
			BaseDialog<EnterpriseDialogContext> handler;

			if ((dialogContext.ContextName == null) || !_dialogHandlerMap.TryGetValue(dialogContext.ContextName, out handler))
				return false;

			JSONException error = null;

			if (handler.RequiresAuthentication)
			{
				if (!dialogContext.IsAuthenticated)
					error = new JSONException("Authentication required", HttpErrorCodeEnum.Unauthorized, false);
				else if (handler.RequiredSecurityType > dialogContext.UserSecurityType)
					error = new JSONException("Higher security type required", HttpErrorCodeEnum.Unauthorized, false);
			}

			if (error == null)
			{
				try
				{
					handler.ProcessRequest(dialogContext).Assign(context);
				}
				catch (JSONException ex)
				{
					error = ex;
				}
				catch (Exception ex)
				{
					error = new JSONException("An unknown error occurred", ex, HttpErrorCodeEnum.Internal_Server_Error, true);
				}
			}

			if (error != null)
			{
				error.ErrorCode.Assign(context);

				dialogContext.Response.ContentType = "application/json";
				dialogContext.WriteContent(error.ToJSON());
			}

			return true;
		}
	}
}
