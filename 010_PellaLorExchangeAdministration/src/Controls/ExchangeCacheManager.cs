using System;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Exchange.Platform.Exchange.Server;

namespace PellaLor.Exchange.Administration.Controls
{
    /// <summary>
    /// This class manages the the version list of exchange server
    /// </summary>
    public static class ExchangeCacheManager
    {
        public const string CACHEKEY_WEBSERVICESECURITY = "WEBSERVICESECURITY";
        public const string CACHEKEY_METHODDESCRIPTION = "METHODDESCRIPTION";
        /// <summary>
        /// Private, so this class is the only place here that names the version-list cache entry.
        /// </summary>
        private const string CACHEKEY_EXCHANGEVERSIONLIST = "EXCHANGEVERSIONLIST";

        private static IExchangeAdminInteraction AdminInteraction
        {
            get
            {
                return Common.Web.Administration.Client.ClientAdministrationFactory<
                    Enterprise.Administration.IEnterpriseAdminInteraction>.Current as IExchangeAdminInteraction;
            }
        }

        /// <summary>
        /// Clears the exchange server version list cache.
        /// </summary>
        public static void ClearExchangeServerVersionList()
        {
            // Only the version-list entry is cleared; the web-service security and
            // method-description entries stay cached.
            EnterpriseCacheManager.ClearCacheKey(CACHEKEY_EXCHANGEVERSIONLIST);
        }

        /// <summary>
        /// Gets the exchange server version list from the service, cached for an hour as the enterprise cache manager
        /// caches the service's data; a shallow read takes the cached list.
        /// </summary>
        public static ExchangeServerVersionInfoList GetExchangeServerVersionList(bool shallow)
        {
            return EnterpriseCacheManager.GetGenericData<ExchangeServerVersionInfoList>(shallow, CACHEKEY_EXCHANGEVERSIONLIST, new TimeSpan(1, 0, 0),
                delegate { return AdminInteraction.GetExchangeVersionList(); }, ClearExchangeServerVersionList);
        }

    }
}
