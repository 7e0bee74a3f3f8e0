using System;
using System.ServiceProcess;
using System.Web;
using System.Web.SessionState;

namespace PellaLor.SMTP.Administration.Controls.Ajax
{
	/// <summary>
	/// Routes the ajax function names used by the administration pages; any name not handled here
	/// falls through to the base handler.
	/// </summary>
	public sealed class SMTPAjaxHttpHandler: PellaLor.Common.Web.Controls.Ajax.AjaxHttpHandler
	{
		public SMTPAjaxHttpHandler(): base()
		{
		}

		protected override string ProcessFunction(string function, HttpContext context)
		{
			// Every ajax answer, including keep-alive and status polls, must come from the server
			// each time, so the browser may not cache it.
			context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
			string result = null;

			switch (function)
			{
				case "keepalive":
					KeepAlive(context.Request.QueryString["firstCall"]=="1");
					break;

				case "licenseerror":
					LicenseError();
					break;

				case "restartservice":
					RestartService();
					break;

				case "restartcluster":
					RestartCluster();
					break;

				case "servicestatus":
					result = GetServiceStatus();
					break;

				default:
					// Unknown function names go to the base handler, so a new case placed here
					// hides any base function with the same name.
					result = base.ProcessFunction(function, context);
					break;
			}

			return result;
		}

		/// <summary>
		/// KeepAlive sends a dummy request to the service in order to keep the connection to the administration service alive.
		/// </summary>
		/// <param name="firstCall">Flagg indicating if this is the 1st call to this function in this session\.</param>
		private void KeepAlive(bool firstCall)
		{
			try
			{
				// There is no need to get a connection to the administration service. It will leave a connection to the service open.
				// However, it is necessary to access the service in a manner that will keep the connection alive, hence the call to 
				// specific methods in the service below.
				CacheManager.GetInstallationDetails(false);
				CacheManager.GetUserList(false);

				// GetRoutingDomainErrors and CheckOutboundRoutings methods are not called at the 1st keep alive call since they
				// may take an unacceptably long time dependenting on the security settings on the machine. They are regularily
				// called on GetRoutingList(). So this is just to make sure no action is taken by the service for a long period 
				// immediately after logon. The usergroup change scenario is facilitated by this.
				if (!firstCall)
				{
					// Skipped on the first call because these two calls can be slow right after
					// logon.
					SMTPAdministrationFactory.Current.GetRoutingDomainErrors();
					SMTPAdministrationFactory.Current.CheckOutboundRoutings();
				}

				CacheManager.GetRoutingList(false);
				// These calls allow to set isCurrentUserAdmin income variable to eliminate extra requests
				CacheManager.GetUsergroups(false);
				// Must be true so that the expiry date calculation is done again on each
				// keep-alive.
				CacheManager.GetLicenseData(true); // muse be true param due to DateExpire calculation
				SMTPAdministrationFactory.Current.GetGlobalPeriodStatistics(DateTime.MinValue, DateTime.MaxValue, Guid.Empty, Guid.Empty);
			}
			// In order to make sure no Session Lock Exception is thrown out to the client the call is enveloped in a try\-catch\-clause.
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// LicenseError cancels the keep\-alive mechanism and disables the subscription cache. Thus forcing the Smtp
		/// Administration GUI to show the license error message 
		/// </summary>
		private void LicenseError()
		{
			try
			{
				// Re-read the cache, forcing errors if any because of the license 
				CacheManager.ClearInstallationDetails();
				CacheManager.ClearUserList();
				CacheManager.ClearLicenseData();
				CacheManager.ClearPolicyList();
			
				CacheManager.GetInstallationDetails(false);
				CacheManager.GetUserList(false);
				CacheManager.GetLicenseData(false);
				CacheManager.GetPolicyList(false);
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// The cache is cleared after the restart so that no page keeps showing data from before
		/// the service came back.
		/// </summary>
		private void RestartService()
		{
			SMTPAdministrationFactory.Current.RestartService();
			CacheManager.ClearCache();
		}
                
                /// <summary>Do not stop the service as the cluster is restarted. The service will be restarted by the cluster event handling.</summary>
		private void RestartCluster()
		{
			// Only the cache is cleared here; the service is left running because the cluster
			// restarts it.
			CacheManager.ClearCache();
		}

		private string GetServiceStatus()
		{
			// Stays Stopped if the service controller cannot be queried, so every failure ends in
			// the service-down text.
			ServiceControllerStatus status = ServiceControllerStatus.Stopped;

			try
			{
				using (ServiceController privilegedService = new ServiceController("SFSMTP"))
				{
					status = privilegedService.Status;
				}

				// A running Windows service is not enough; the administration connection is tested
				// too, so a service that runs but cannot be reached shows as down.
				if (status == ServiceControllerStatus.Running)
				{
					try
					{
						SMTPAdministrationFactory.Current.TestAdministrationConnection();
					}
					// The machine is running but the administration service cannot be reached
					catch(Exception)
					{
						// If an exception occurs, text InformationAdministrationServiceDown will be returned as a message
						return PellaLor.Common.Resources.Text.CommonPhrases.GetText(2057, (int)PellaLor.Common.Resources.Text.CommonTextEnum.InformationAdministrationServiceDown);
					}
				}

				switch(status)
				{
					case ServiceControllerStatus.ContinuePending:
						return PellaLor.Common.Resources.Text.CommonPhrases.GetText(2057, (int)PellaLor.Common.Resources.Text.CommonTextEnum.ServiceStatusContinuePending);
					case ServiceControllerStatus.Paused:
						return PellaLor.Common.Resources.Text.CommonPhrases.GetText(2057, (int)PellaLor.Common.Resources.Text.CommonTextEnum.ServiceStatusPaused);
					case ServiceControllerStatus.PausePending:
						return PellaLor.Common.Resources.Text.CommonPhrases.GetText(2057, (int)PellaLor.Common.Resources.Text.CommonTextEnum.ServiceStatusPausePending);
					case ServiceControllerStatus.Running:
						return PellaLor.Common.Resources.Text.CommonPhrases.GetText(2057, (int)PellaLor.Common.Resources.Text.CommonTextEnum.ServiceStatusRunning);
					case ServiceControllerStatus.StartPending:
						return PellaLor.Common.Resources.Text.CommonPhrases.GetText(2057, (int)PellaLor.Common.Resources.Text.CommonTextEnum.ServiceStatusStartPending);
					case ServiceControllerStatus.Stopped:
						return PellaLor.Common.Resources.Text.CommonPhrases.GetText(2057, (int)PellaLor.Common.Resources.Text.CommonTextEnum.ServiceStatusStopped);
					case ServiceControllerStatus.StopPending:
						return PellaLor.Common.Resources.Text.CommonPhrases.GetText(2057, (int)PellaLor.Common.Resources.Text.CommonTextEnum.ServiceStatusStopPending);
					// Any status not listed above falls through to the service-down text at the
					// end.
					default:
						break;
				}
			}
			catch
			{
			}

			return PellaLor.Common.Resources.Text.CommonPhrases.GetText(2057, (int)PellaLor.Common.Resources.Text.CommonTextEnum.InformationServiceDown);
		}
	}
}
