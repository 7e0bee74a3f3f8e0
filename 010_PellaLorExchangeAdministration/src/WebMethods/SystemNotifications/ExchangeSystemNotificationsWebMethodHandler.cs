/*
 * Adds an Exchange update check to the enterprise system-notifications handler. If the requested
 * notification mask contains a given bit, solution administrators get an update-available
 * notification whenever the cached installation details list Exchange server versions to update. A
 * client cookie holds the earliest time of the next check, which limits the check to about once
 * every three minutes per client. The base handler then adds its own notifications to the same
 * list.
 */
namespace PellaLor.Exchange.Administration.WebMethods.SystemNotifications
{
	using System;
	using System.Collections.Generic;

	using PellaLor.Common.Datatypes;
	using PellaLor.Enterprise.Administration.Controls;
	using PellaLor.Enterprise.Administration.WebMethods;
	using PellaLor.Enterprise.Administration.WebMethods.SystemNotifications;
	using PellaLor.Enterprise.Administration.WebMethods.SystemNotifications.JSON;
	using PellaLor.Exchange.Administration.Bootstrapping;
	using PellaLor.Exchange.Administration.Resources.Text;
	using PellaLor.Exchange.Data;
	using PellaLor.Exchange.Platform.Exchange.Server;

	public sealed class ExchangeSystemNotificationsWebMethodHandler : EnterpriseSystemNotificationsWebMethodHandler
	{
		/// <summary>
		/// Bit tested in the requested mask: a mask of 65 includes it, while 63 does not.
		/// </summary>
		private const int _checkForExchangeUpdates = 64;

		public ExchangeSystemNotificationsWebMethodHandler()
			: base( (Enterprise.Administration.Pages.Administration.ProductKeys.EnterpriseLicenseHelper)ExchangeLicenseHelperProvider.LicenseHelper )
		{
		}

		protected override void GetSystemNotifications( EnterpriseWebMethodContext handlerContext, List<SystemNotificationInfo> list, int notificationTypesRequested )
		{
			if ( ( notificationTypesRequested & _checkForExchangeUpdates ) == _checkForExchangeUpdates )
			{
				CheckForExchangeUpdates( handlerContext, list );
			}
			base.GetSystemNotifications( handlerContext, list, notificationTypesRequested );
		}

		private static void CheckForExchangeUpdates( EnterpriseWebMethodContext handlerContext, List<SystemNotificationInfo> list )
		{
			// Non-administrators return before the cookie is read or written, so their throttle
			// time is never set.
			if ( EnterpriseSecurityManager.IsSolutionAdministrator == false )
			{
				return;
			}

			DateTime lastCheck;
			bool hasTime = handlerContext.ClientCookieData.TryGetDateTime( "chkExchangeUpdate", out lastCheck, TriState.True );
			// The cookie stores UtcNow plus three minutes, so the check runs when the cookie is
			// absent or that time has passed.
			if ( hasTime == false || lastCheck < DateTime.UtcNow )
			{
				// We write in to avoid doing this test too often
				handlerContext.ClientCookieData.WriteDateTime( "chkExchangeUpdate", DateTime.UtcNow.AddMinutes( 3 ), false );
				var instDets = EnterpriseCacheManager.GetInstallationDetails( true ) as InstallationDetailsEx;
				ExchangeServerVersionInfo[] versionInfos = instDets.UpdateExchangeServerVersionInfoList;
				// A null or empty version list means nothing can be updated, and no notification
				// is added.
				if ( versionInfos != null && versionInfos.Length > 0 )
				{
					// something can be updated
					var notification = new SystemNotificationInfo(
						EnterpriseMessageTypeEnum.ExchangeUpdate,
						NotificationTypeEnum.UpdateAvailable,
						ExchangeHelpDiagnosticsTextResources.GetText( handlerContext.LanguageID, ExchangeHelpDiagnosticsTextResourcesLabels.EXCHANGE_UPDATE_AVAILABLE ),
						30000 );
					list.Add( notification );
				}
			}
		}
	}
}
