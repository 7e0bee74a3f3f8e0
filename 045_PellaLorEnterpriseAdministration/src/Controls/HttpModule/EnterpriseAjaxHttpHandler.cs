/*
 * Maps ajax command names to actions for the enterprise admin site and falls back to the base
 * handler for unknown names. Keep-alive is passed to the subclass. The other commands clear or
 * reload cached enterprise data, request a service restart, report the Windows service state as
 * localized text, or run a user-list diagnostic. Only the status, diagnostic and fallback paths
 * return a string; the rest leave the result null.
 */
using System;
using System.ServiceProcess;
using System.Web;
using System.Web.Configuration;

using PellaLor.Enterprise;
using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls.Administration;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Web.Controls.Ajax;

namespace PellaLor.Enterprise.Administration.Controls.HttpModule
{
	/// <summary>
	/// Handle ajax calls.
	/// </summary>
	public abstract class EnterpriseAjaxHttpHandler : AjaxHttpHandler
	{
		#region Public constants

		/// <summary>
		/// These values are matched exactly by the switch in ProcessFunction, so clients must send
		/// them verbatim.
		/// </summary>
		public const string COMMAND_WEBSITE_KEEPALIVE             = "keepalive";
		public const string COMMAND_LICENSE_ERROR                 = "licenseerror";
		public const string COMMAND_RESTART_SERVICE               = "restartservice";
		public const string COMMAND_RESTART_CLUSTER               = "restartcluster";
		public const string COMMAND_SERVICE_STATUS                = "servicestatus";
		public const string COMMAND_CLEAR_WINDOWS_UPDATE_ENTRIES  = "clearwinupdates";

		#endregion

		#region Protected methods

		/// <summary>
		/// Subclasses supply the keep-alive action; firstCall is true only when the query string
		/// carries firstCall=1.
		/// </summary>
		protected abstract void KeepAlive(bool firstCall);

		#endregion

		#region Process

		protected override string ProcessFunction(string function, HttpContext context)
		{
            // No-cache is set before dispatch, so it also applies to responses from the base
            // handler.
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
			string result = null;

			switch (function)
			{
				case COMMAND_WEBSITE_KEEPALIVE : 
					KeepAlive(context.Request.QueryString["firstCall"] == "1"); break;

				case COMMAND_LICENSE_ERROR   : LicenseError(); break;
				case COMMAND_RESTART_SERVICE : RestartService (); break;
				case COMMAND_RESTART_CLUSTER : RestartCluster (); break;
				case COMMAND_SERVICE_STATUS  : result = GetServiceStatus (); break;

				// Dedicated website test used for diagnostics purposes.
				case "sysdiagtest"           : result = WebsiteSystemDiagnosticsTest(); break;
				case COMMAND_CLEAR_WINDOWS_UPDATE_ENTRIES : ClearWindowsUpdateEntryCache (); break;
				// Any name not matched above goes to the base handler, and its return value
				// becomes the response.
				default : result = base.ProcessFunction(function, context); break;
			}

			return result;
		}

		private static void ClearWindowsUpdateEntryCache ()
		{
			// Only the Windows update entry list is cleared, using the same fixed language
			// argument that this file passes to CommonPhrases.GetText.
			EnterpriseCacheManager.ClearWindowsUpdateEntryList (2057);
		}

		private static void LicenseError()
		{
			try
			{
				// All four lists are cleared first and then read back through the cache manager.
				// Any exception in either phase is ignored, so some lists may end up cleared but
				// not reloaded.
				EnterpriseCacheManager.ClearInstallationDetails();
				EnterpriseCacheManager.ClearUserList();
				EnterpriseCacheManager.ClearLicenseData();
				EnterpriseCacheManager.ClearPolicyList();

				EnterpriseCacheManager.GetInstallationDetails(false);
				EnterpriseCacheManager.GetUserList(false);
				EnterpriseCacheManager.GetLicenseData(false);
				EnterpriseCacheManager.GetPolicyList(false);
			} catch (Exception) {} // Just ignore.
		}

		private static void RestartService()
		{
            // The restart is requested and the cache cleared straight away; this method does not
            // wait for the service to return.
            ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.RestartService();
            EnterpriseCacheManager.ClearCache();
		}

		private static void RestartCluster()
		{
			// Only the enterprise cache is cleared; this method makes no restart call.
			EnterpriseCacheManager.ClearCache();
		}

		private static string GetServiceStatus()
		{
            // If reading the status throws, the outer catch falls through to the Unknown text.
            ServiceControllerStatus windowsStatusEnum = ServiceControllerStatus.Stopped;
			
			try
			{
                using (ServiceController serviceController = new ServiceController(WhitelabelConfiguration.SolutionServiceName))
                {
                    windowsStatusEnum = serviceController.Status;
                }

				// A Running service whose admin connection test fails is reported with a separate
				// phrase rather than as Running.
				if (windowsStatusEnum == ServiceControllerStatus.Running)
				{
					try
					{
                        ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.TestAdministrationConnection();
					}
					catch (Exception)
					{
						return CommonPhrases.GetText(2057, 9);
					}
				}

				// Every ServiceControllerStatus value has a case, so the Unknown text below is
				// reached only through the catch.
				switch (windowsStatusEnum)
				{
					case ServiceControllerStatus.Running         : return CommonPhrases.GetText(2057, CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusRunning);
					case ServiceControllerStatus.StartPending    : return CommonPhrases.GetText(2057, CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusStartPending);
					case ServiceControllerStatus.StopPending     : return CommonPhrases.GetText(2057, CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusStopPending);
					case ServiceControllerStatus.Stopped         : return CommonPhrases.GetText(2057, CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusStopped);
					case ServiceControllerStatus.Paused          : return CommonPhrases.GetText(2057, CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusPaused);
					case ServiceControllerStatus.ContinuePending : return CommonPhrases.GetText(2057, CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusContinuePending);
					case ServiceControllerStatus.PausePending    : return CommonPhrases.GetText(2057, CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusPausePending);
				}
			}
			catch (Exception)
			{
			}

			return CommonPhrases.GetText(2057, CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusUnknown);
		}

		private static string WebsiteSystemDiagnosticsTest()
		{
			try
			{
				// The test reads the members of the group whose id is Guid.Empty. It returns "1"
				// on success. A null list or any exception returns the exception's message
				// instead.
				PellaLor.Common.Plugin.v1.UserDirectory.PluginUserList users = EnterpriseCacheManager.GetUserList(false).GetUsergroupUsers(Guid.Empty);
				
				if (users == null)
				{
					throw new Exception("Failed to retrieve user list");
				}

				return "1";
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		#endregion
	}
}
