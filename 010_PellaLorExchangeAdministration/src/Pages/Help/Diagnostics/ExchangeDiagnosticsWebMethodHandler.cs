/*
 * Adds one web method to the enterprise diagnostics handler that returns the installed Exchange
 * server version, the available update versions and matching version-list entries as JSON. The
 * method name is registered in the supported-name list and dispatched in the request callback; any
 * other name falls through to the base handler.
 */
using System.Collections.Generic;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.Exchange;
using PellaLor.Exchange.Data;
using PellaLor.Exchange.Administration.Pages.Help.Diagnostics.JSON;
using PellaLor.Exchange.Platform.Exchange.Server;

namespace PellaLor.Exchange.Administration.Pages.Help.Diagnostics
{
    internal sealed class ExchangeDiagnosticsWebMethodHandler : PellaLor.Enterprise.Administration.Pages.Help.Diagnostics.EnterpriseDiagnosticsWebMethodHandler
    {
        /// <summary>
        /// Matched exactly against ContextName in the switch, and the same constant is registered
        /// as supported, so a change here applies to both places.
        /// </summary>
        private const string METHOD_GET_EXCHANGE_DIAGNOSTICS_INFORMATION = "exchangediagnosticsinfo";

        private static HttpErrorCodeEnum GetExchangeDiagnosticsInformation(EnterpriseWebMethodContext handlerContext)
        {
            // Only System-level callers get the data; every other security type receives
            // Unauthorized without the cache being read.
            if (handlerContext.UserSecurityType == SecurityTypeEnum.System)
            {
                // The cached details must be an InstallationDetailsEx; otherwise the as-cast
                // yields null and the property reads below throw NullReferenceException.
                InstallationDetailsEx installationSettings = PellaLor.Enterprise.Administration.Controls.EnterpriseCacheManager.GetInstallationDetails(true) as InstallationDetailsEx;

                ExchangeServerVersionInfo currentVersion = installationSettings.CurrentExchangeServerVersionInfo;
                ExchangeServerVersionInfo[] updateVersionList = installationSettings.UpdateExchangeServerVersionInfoList;
                // Passes the installed server version together with the full cached version list.
                ExchangeServerVersionInfoList versionInfoList = ExchangeServerVersionInfoManager.GetSpecificExchangeServerVersions(installationSettings.ExchangeServerVersion, Controls.ExchangeCacheManager.GetExchangeServerVersionList(true));

                return JSONHelper.OutputJSON(handlerContext, new GetExchangeDiagnosticsInformationDataResponse(currentVersion, updateVersionList, versionInfoList));
            }

            return HttpErrorCodeEnum.Unauthorized;
        }

        internal ExchangeDiagnosticsWebMethodHandler()
        {
        }

        protected override List<string> BuildSupportedWebMethodNames()
        {
            List<string> supportedWebMethodNames = base.BuildSupportedWebMethodNames();

            supportedWebMethodNames.Add(METHOD_GET_EXCHANGE_DIAGNOSTICS_INFORMATION);

            return supportedWebMethodNames;
        }

        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
        {
            switch (handlerContext.ContextName)
            {
                case METHOD_GET_EXCHANGE_DIAGNOSTICS_INFORMATION:
                    return GetExchangeDiagnosticsInformation(handlerContext);
            }

            return base.ProcessRequestCallback(handlerContext);
        }
    }
}
