/*
 * Adds mail-gateway routing warnings to the system notifications requested by the administration
 * console, before the base handler contributes its standard ones. The caller's bit mask selects
 * which checks run. One check inspects the cached routing list for missing or failing inbound and
 * outbound connectors. The other asks the administration interaction layer for domains without an
 * outbound connector, at most once every five minutes per client, tracked in a cookie. Neither
 * check adds anything unless the current user is a solution administrator.
 */
using System;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.Enterprise.Administration.WebMethods.SystemNotifications;
using PellaLor.Enterprise.Administration.WebMethods.SystemNotifications.JSON;
using PellaLor.MailGateway.Net.Routing;
using PellaLor.MailGateway.Administration.Bootstrapping;
using PellaLor.MailGateway.Administration.Controls;
using PellaLor.MailGateway.Administration.Resources.Text;
using PellaLor.MailGateway.Administration.WebMethods.SystemNotifications.JSON;
using PellaLor.Enterprise.Administration.Controls;

namespace PellaLor.MailGateway.Administration.WebMethods.SystemNotifications.JSON
{
    /// <summary>
    /// Extends the base message type set with values 7 to 11, which identify the routing
    /// notifications built by this handler. The private constructor keeps the set limited to these
    /// fields.
    /// </summary>
    internal sealed class MailGatewayMessageTypeEnum : EnterpriseMessageTypeEnum
    {
        private MailGatewayMessageTypeEnum(int value) : base(value) { }

        internal static readonly MailGatewayMessageTypeEnum NoInboundConnectorsConfigured = new MailGatewayMessageTypeEnum(7);
        internal static readonly MailGatewayMessageTypeEnum InboundConnectorFailure = new MailGatewayMessageTypeEnum(8);
        internal static readonly MailGatewayMessageTypeEnum NoOutboundConnectorsConfigured = new MailGatewayMessageTypeEnum(9);
        internal static readonly MailGatewayMessageTypeEnum OutboundConnectorFailure = new MailGatewayMessageTypeEnum(10);
        internal static readonly MailGatewayMessageTypeEnum NoOutboundConnectorForDomain = new MailGatewayMessageTypeEnum(11);
    }
}

namespace PellaLor.MailGateway.Administration.WebMethods.SystemNotifications
{
    public sealed class MailGatewaySystemNotificationsWebMethodHandler : EnterpriseSystemNotificationsWebMethodHandler
    {
        /// <summary>
        /// These are bit 3 (value 8) and bit 4 (value 16) of the requested mask. For example, a
        /// mask of 24 runs both checks, 8 runs only the connector check, and 16 runs only the
        /// domain check.
        /// </summary>
        private const int _checkForRoutingConnectorDefinitions = 1 << 3;
        private const int _checkForMissingRoutingConnectorDomainDefinitions = 1 << 4;

        /// <summary>
        /// Hands the mail gateway license helper to the base handler.
        /// </summary>
        public MailGatewaySystemNotificationsWebMethodHandler() : base(MailGatewayLicenseHelperProvider.LicenseHelper) { }

        protected override void GetSystemNotifications(EnterpriseWebMethodContext handlerContext, List<SystemNotificationInfo> list, int notificationTypesRequested)
        {
            if ((notificationTypesRequested & _checkForRoutingConnectorDefinitions) == _checkForRoutingConnectorDefinitions)
                CheckForRoutingConnectorDefinitions(handlerContext, list);

            if ((notificationTypesRequested & _checkForMissingRoutingConnectorDomainDefinitions) == _checkForMissingRoutingConnectorDomainDefinitions)
                CheckForMissingRoutingConnectorDomainDefinitions(handlerContext, list);

            /* This method must be called after checking for solution specific notifications,
             * as solution specific notifications added here may be overwritten by default notifications.
             */
            base.GetSystemNotifications(handlerContext, list, notificationTypesRequested);
        }

        private static void CheckForRoutingConnectorDefinitions(EnterpriseWebMethodContext handlerContext, List<SystemNotificationInfo> list)
        {
            // Non-administrators get no routing notifications from this check.
            if (EnterpriseSecurityManager.IsSolutionAdministrator)
            {
                RoutingList routingList = MailGatewayCacheManager.GetRoutingList(true);

                // A null routing list adds nothing. Otherwise, each direction adds at most one
                // notification: the "none configured" one when no route entry is enabled, else a
                // failure one if any entry is in the failure-detected state. Inbound problems and
                // missing outbound connectors are critical and pass 0 as the last argument.
                // Outbound failure alone is an error and passes 30,000 (1000 * 30).
                if (routingList != null)
                {
                    /* Check for inbound connectors */
                    if (routingList.GetRouteEntries(RoutingTypeEnum.Inbound, RoutingStateEnum.Enabled).Count == 0)
                        list.Add(new SystemNotificationInfo(MailGatewayMessageTypeEnum.NoInboundConnectorsConfigured, NotificationTypeEnum.Critical, MailGatewayBasePageTextResources.GetText(handlerContext.LanguageID, MailGatewayBasePageTextResources.TextIDNoInboundConnectorsHaveBeenConfigured), 0));
                    else if (routingList.GetRouteEntries(RoutingTypeEnum.Inbound, RoutingStateEnum.FailiureDetected).Count != 0)
                        list.Add(new SystemNotificationInfo(MailGatewayMessageTypeEnum.InboundConnectorFailure, NotificationTypeEnum.Critical, MailGatewayBasePageTextResources.GetText(handlerContext.LanguageID, MailGatewayBasePageTextResources.TextIDSomeInboundConnectorsAreMalfunctioning), 0));

                    /* Check for outbound connectors */
                    if (routingList.GetRouteEntries(RoutingTypeEnum.Outbound, RoutingStateEnum.Enabled).Count == 0)
                    {
                        list.Add(new SystemNotificationInfo(MailGatewayMessageTypeEnum.NoOutboundConnectorsConfigured, NotificationTypeEnum.Critical, MailGatewayBasePageTextResources.GetText(handlerContext.LanguageID, MailGatewayBasePageTextResources.TextIDNoOutboundConnectorsHaveBeenConfigured), 0));
                    }
                    else if (routingList.GetRouteEntries(RoutingTypeEnum.Outbound, RoutingStateEnum.FailiureDetected).Count != 0)
                        list.Add(new SystemNotificationInfo(MailGatewayMessageTypeEnum.OutboundConnectorFailure, NotificationTypeEnum.Error, MailGatewayBasePageTextResources.GetText(handlerContext.LanguageID, MailGatewayBasePageTextResources.TextIDSomeOutboundConnectorsAreMalfunctioning), 1000 * 30));
                }
            }
        }
        /// <summary>
        /// Reports domains that have no outbound connector, throttled per client by the
        /// "chkMissingRouters" cookie value.
        /// </summary>
        private static void CheckForMissingRoutingConnectorDomainDefinitions(EnterpriseWebMethodContext handlerContext, List<SystemNotificationInfo> list)
        {
            if (EnterpriseSecurityManager.IsSolutionAdministrator)
            {
                DateTime timeToNextCheck;
                // Runs when the stored time cannot be read or lies before the current UTC time.
                if (!handlerContext.ClientCookieData.TryGetDateTime("chkMissingRouters", out timeToNextCheck, TriState.Unknown) || timeToNextCheck < DateTime.UtcNow)
                {
                    // The next allowed time is written before the interaction layer is called. A
                    // check at time T stores T + 5 minutes, so a request at T + 3 minutes skips
                    // and one at T + 6 minutes checks again.
                    handlerContext.ClientCookieData.WriteDateTime("chkMissingRouters", DateTime.UtcNow.AddMinutes(5), false);
                    // The result is read positionally. Element 0 is the list of domains lacking an
                    // outbound connector, and element 1 is a flag, converted to bool, that decides
                    // whether GetRoutingList(false) is called afterwards. A null result adds
                    // nothing.
                    object[] items = (ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current as IMailGatewayAdminInteraction).GetRoutingDomainErrors();
                    if (items != null)
                    {
                        List<string> missingDomains = items[0] as List<string>;
                        bool refresh = Convert.ToBoolean(items[1]);

                        if (missingDomains.Count > 0)
                        {
                            // The loop breaks after its first pass, so only the first missing
                            // domain gets a notification; with two domains missing, only the first
                            // is reported.
                            foreach (var domain in missingDomains)
                            {
                                // The domain fills {0} of the text, while the literal strings
                                // "{0}" and "{1}" fill {1} and {2}. So the result still contains
                                // {0} and {1}; for example, "{0} lacks {1}x{2}" becomes
                                // "example.org lacks {0}x{1}".
                                list.Add(new SystemNotificationInfo(MailGatewayMessageTypeEnum.NoOutboundConnectorForDomain, NotificationTypeEnum.Error, String.Format(MailGatewayBasePageTextResources.GetText(handlerContext.LanguageID, MailGatewayBasePageTextResources.TextIDDomainsHaveNoOutboundConnectorInformations), domain, "{0}", "{1}"), 1000 * 30));
                                break;
                            }
                        }

                        if (refresh)
                        {
                            // Refresh cache
                            MailGatewayCacheManager.GetRoutingList(false);
                        }
                    }
                }
            }
        }
    }
}
