/*
 * Serves two diagnostics web methods for signed-in administrators. One sends a test spam mail to a
 * known user's address; the other returns the update entry list and additionally requires the
 * Super security type. Subclasses can add methods by extending BuildSupportedWebMethodNames and
 * overriding ProcessRequestCallback, because the base dispatch answers Not_Found for names it does
 * not know.
 */
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin;
using PellaLor.Common.Web;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.WebMethods;
using System.Collections.Generic;
using PellaLor.Common.Net.Http;
using PellaLor.Enterprise.Administration.Pages.Help.Diagnostics.JSON;
using PellaLor.Enterprise.Platform.MicrosoftUpdate;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;

namespace PellaLor.Enterprise.Administration.Pages.Help.Diagnostics
{
	public abstract class EnterpriseDiagnosticsWebMethodHandler : EnterpriseWebMethodRequestHandler
	{
		private const string METHOD_SEND_TEST_SPAM_EMAIL = "sendtestspamemail";
        private const string METHOD_GET_WINDOWS_UPDATE_ENTRY_LIST = "getwindowsupdateentrylist";

	    private static HttpErrorCodeEnum GetWindowsUpdateEntryList(EnterpriseWebMethodContext handlerContext)
	    {
            // Administrator rights pass the handler-level check, but only Super users get the
            // list; everyone else gets Unauthorized.
            if(handlerContext.UserSecurityType == SecurityTypeEnum.Super)
            {
                var windowsUpdateEntryList = EnterpriseCacheManager.GetWindowsUpdateEntryList(true, 2057);
                return JSONHelper.OutputJSON(handlerContext, windowsUpdateEntryList);
            }

            return HttpErrorCodeEnum.Unauthorized;
	    }

		private static HttpErrorCodeEnum SendTestSpamEmail(EnterpriseWebMethodContext handlerContext)
		{
			// The test mail is sent only if the request parses, passes Validate and has an address
			// belonging to a user in the cached user list.
			DiagnosticsSendTestSpamEmailRequest sendReq = JSONHelper.FromJSON<DiagnosticsSendTestSpamEmailRequest>(handlerContext);

			if(sendReq != null && sendReq.Validate())
			{
				IPluginUser pluginUser = EnterpriseCacheManager.GetUserList(false).GetUserByEmailAddress(sendReq.EmailAddress);

				if(pluginUser != null)
				{
					ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SendTestSpamMail(sendReq.EmailAddress);
					return HttpErrorCodeEnum.No_Content;
				}
			}

			// Reached alike for a null request, a failed validation or an unknown address, so the
			// client gets the same Not_Acceptable for each.
			throw new JSONException("Failed to validate", HttpErrorCodeEnum.Not_Acceptable, false);
		}

		protected EnterpriseDiagnosticsWebMethodHandler() { }

		public override string[] SupportedWebMethodNames
		{
			get
			{
				return BuildSupportedWebMethodNames().ToArray();
			}
		}

		/// <summary>
		/// Returns a new list on each call, so an override can append its own names to the base
		/// result.
		/// </summary>
		protected virtual List<string> BuildSupportedWebMethodNames()
		{
            return new List<string>(new[] { METHOD_SEND_TEST_SPAM_EMAIL, METHOD_GET_WINDOWS_UPDATE_ENTRY_LIST });
		}

		public override PellaLor.Common.Plugin.v1.UserDirectory.SecurityTypeEnum RequiredSecurityType
		{
			get
			{
				return PellaLor.Common.Plugin.v1.UserDirectory.SecurityTypeEnum.Administrator;
			}
		}

		public override bool RequiresAuthentication
		{
			get
			{
				return true;
			}
		}

		protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
		{
			switch (handlerContext.ContextName)
			{
			    case METHOD_SEND_TEST_SPAM_EMAIL:
                    // Only POST may send the test mail; other verbs get Method_Not_Allowed.
                    return handlerContext.HttpVerb == HttpVerbEnum.POST ? SendTestSpamEmail(handlerContext) : HttpErrorCodeEnum.Method_Not_Allowed;
			    case METHOD_GET_WINDOWS_UPDATE_ENTRY_LIST:
			        return GetWindowsUpdateEntryList(handlerContext);
				default:
					return HttpErrorCodeEnum.Not_Found;
			}
		}
	}
}
