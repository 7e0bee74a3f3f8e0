/*
 * Answers the statistics page's two JSON web methods, periodstatistics and topmailboxesstatistics,
 * dispatching on the context name. Both first resolve the usergroup: an empty ID becomes the
 * caller's own group, and a different group is refused unless the caller is an Administrator.
 * Period statistics are decoded from a Base64 JSON "req" value and totalled for the requested
 * range and for all time. They are served with an ETag built from the data and a five-minute
 * If-Modified-Since window. Top-mailbox statistics come straight from the admin interaction, and
 * GetBrowserCacheValues gives them a name-and-language ETag.
 */
namespace PellaLor.Enterprise.Administration.Pages.Statistics {
    using System;
    using System.Text;
    using System.Web;
    using PellaLor.Common;
    using PellaLor.Common.IO.Serialization.JSON;
    using PellaLor.Common.IO.Serialization.Web;
    using PellaLor.Common.Net.Http;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Plugin.v1.Client.Filter;
    using PellaLor.Common.Plugin.v1.UserDirectory;
    using PellaLor.Common.Web;
    using PellaLor.Common.Web.Administration.Client;
    using PellaLor.Enterprise.Administration.Controls;
    using PellaLor.Enterprise.Administration.WebMethods;
    using PellaLor.Enterprise.Administration.Pages.Statistics.JSON;
    using PellaLor.Enterprise.Data.Statistics;
    using PellaLor.Enterprise.Data.Statistics.Presentation;
    using PellaLor.Enterprise.Data.Statistics.Presentation.JSON;

    internal sealed class EnterpriseStatisticsWebMethodHandler : EnterpriseWebMethodRequestHandler {
        /// <summary>
        /// Five minutes (300 seconds). It serves both as the script timeout for the statistics
        /// queries and as the window after If-Modified-Since in which a matching ETag yields 304.
        /// </summary>
        private const int SECONDS_IN_CACHE = 5 * 60;
        private const int METHOD_PERIODSTATISTICS_CACHETIME_SECONDS = 30;

        private const String METHOD_PERIODSTATISTICS = "periodstatistics";
        private const String METHOD_TOPMAILBOXESSTATISTICS = "topmailboxesstatistics";

        private static HttpErrorCodeEnum GetPeriodStatistics(EnterpriseWebMethodContext handlerContext) {
            String requestDataString = handlerContext.GetRequestValue("req", null);
            if (String.IsNullOrEmpty(requestDataString)) {
                return HttpErrorCodeEnum.Not_Acceptable;
            }
            // The value is Base64 of UTF-8 JSON; malformed Base64 makes Convert.FromBase64String
            // throw a FormatException, which is not caught here.
            StatisticsPeriodRequestData requestData = JSONHelper
                                                          .FromJSON<StatisticsPeriodRequestData>(
                                                              Encoding.UTF8.GetString(
                                                                  Convert.FromBase64String(requestDataString)));
            // The resolved ID is written back into the request object, so every later query and
            // the usergroup lookup at the end use it.
            if (requestData.UsergroupID == Guid.Empty) {
                requestData.UsergroupID = handlerContext.UsergroupID;
            } else if (handlerContext.UserSecurityType != SecurityTypeEnum.Administrator
                       && requestData.UsergroupID != handlerContext.UsergroupID) {
                throw new JSONException(
                    "GetPeriodStatistics - access to usergroup not allowed", 
                    HttpErrorCodeEnum.Unauthorized, false);
            }
            TimeZoneEx userTimeZone = EnterpriseSecurityManager.GetUserTimeZone();
            // The timeout is raised before the queries because the global totals below span the
            // whole history.
            handlerContext.Context.Server.ScriptTimeout = SECONDS_IN_CACHE;
            var periodStatisticsList = GetPeriodStatistics(requestData, userTimeZone);
            // These are the totals for the requested range. The all-time totals below call the
            // cache manager with DateTime.MinValue to DateTime.MaxValue and the same usergroup,
            // policy, user and direction filters.
            var periodStatistics = PeriodStatisticsList.CreateTotalStatistics(periodStatisticsList,
                                                                                requestData.StartDate,
                                                                                requestData.UsergroupID,
                                                                                requestData.MailDirection,
                                                                                MailFilterLicenseTypeRequiredEnum
                                                                                    .Standard);
            var globalStatistics = PeriodStatisticsList.CreateTotalStatistics(EnterpriseCacheManager.
                                                                                GetPeriodStatistics(
                                                                                    DateTime.MinValue, 
                                                                                    DateTime.MaxValue,
                                                                                    requestData.UsergroupID,
                                                                                    requestData.PolicyGuid,
                                                                                    requestData.UniqueUserID,
                                                                                    requestData.MailDirection,
                                                                                    userTimeZone),
                                                                                DateTime.MinValue,
                                                                                requestData.UsergroupID,
                                                                                requestData.MailDirection,
                                                                                MailFilterLicenseTypeRequiredEnum
                                                                                    .Standard);
            // The ETag is derived from the six counts plus the range and direction, so it changes
            // whenever a count in either total changes. Both totals must therefore be computed
            // before the cache check can run.
            String etag = new EtagBuilder(periodStatistics.Processed)
                .Append(periodStatistics.Blocked)
                .Append(periodStatistics.Ignored)
                .Append(globalStatistics.Processed)
                .Append(globalStatistics.Blocked)
                .Append(globalStatistics.Ignored)
                .Append(requestData.StartDate)
                .Append(requestData.EndDate)
                .Append(requestData.MailDirection)
                .ToString();
            // Returns 304 only when UseBrowserCachedResource accepts the ETag and the client's
            // If-Modified-Since plus 300 seconds is still later than UTC now. With
            // If-Modified-Since at 12:00:00 UTC, a request at 12:04:00 can get 304, while one at
            // 12:05:01 gets the full response.
            if (handlerContext.UseBrowserCachedResource(etag, Int32.MinValue) 
                && HttpStrategy.GetIfModifiedSince(handlerContext.Request)
                                .AddSeconds(SECONDS_IN_CACHE) > DateTime.UtcNow) {
                return HttpErrorCodeEnum.Not_Modified;
            }
            // Caching headers carry the same ETag, and the community statistics are fetched only
            // on this full-response path.
            handlerContext.SetBrowserCachingProperties(etag, Int32.MinValue, HttpCacheability.Public);
            var communityStatistics = 
                EnterpriseCacheManager.GetGlobalCommunityStatistics();
            return JSONHelper.OutputJSON(handlerContext, 
                                       StatisticsPresentationDataFactory.GetPeriodStatistics(
                                           requestData,
                                           periodStatisticsList,
                                           periodStatistics,
                                           globalStatistics, 
                                           communityStatistics,
                                           EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(
                                               requestData.UsergroupID),
                                           EnterpriseCacheManager.GetPolicyList(true).Policies,
                                           handlerContext.LanguageID));
        }

        /// <summary>
        /// Convenience overload that takes the range from the request itself.
        /// </summary>
        private static PeriodStatisticsList GetPeriodStatistics(StatisticsPeriodRequestData requestData,
                                                                TimeZoneEx userTimeZone) {
            return GetPeriodStatistics(requestData.StartDate, requestData.EndDate, requestData, userTimeZone);
        }

        private static PeriodStatisticsList GetPeriodStatistics(DateTime startDate, DateTime endDate, 
                                                                StatisticsPeriodRequestData requestData,
                                                                TimeZoneEx userTimeZone) {
            var periodStatisticsList = EnterpriseCacheManager.GetPeriodStatistics(startDate, endDate,
                                                                                    requestData.UsergroupID,
                                                                                    requestData.PolicyGuid,
                                                                                    requestData.UniqueUserID,
                                                                                    requestData.MailDirection,
                                                                                    userTimeZone);
            // The list is sorted in place and the same instance is returned, so callers total and
            // present it in the list's own sort order.
            periodStatisticsList.Sort();
            return periodStatisticsList;
        }

        /// <summary>
        /// Reads the request through WebObjectSerializer instead of the Base64 "req" value used for
        /// period statistics, then applies the same usergroup rule.
        /// </summary>
        private static HttpErrorCodeEnum GetTopMailboxesStatistics(EnterpriseWebMethodContext handlerContext) {
            StatisticsTopMailboxesRequestData requestData = WebObjectSerializer
                                      .Deserialize<StatisticsTopMailboxesRequestData>(handlerContext.Request, true);
            if (requestData.UsergroupID == Guid.Empty) {
                requestData.UsergroupID = handlerContext.UsergroupID;
            } else if (handlerContext.UserSecurityType != SecurityTypeEnum.Administrator
                       && requestData.UsergroupID != handlerContext.UsergroupID) {
                throw new JSONException(
                    "GetTopMailboxesStatistics - access to usergroup not allowed",
                    HttpErrorCodeEnum.Unauthorized, false);
            }
            handlerContext.Context.Server.ScriptTimeout = SECONDS_IN_CACHE;
            // The global usergroup constant is passed to the admin interaction as Guid.Empty; any
            // other group is passed as is. The Int32 count is converted to UInt64, so the default
            // 10 stays 10. Under default unchecked arithmetic, a negative value such as -1 would
            // wrap to 18446744073709551615.
            var statistics = ClientAdministrationFactory<IEnterpriseAdminInteraction>
                                 .Current.GetTopMailboxStatistics(
                                     requestData.StartDate, requestData.EndDate, requestData.PolicyGuid,
                                     requestData.UsergroupID
                                     == PluginUsergroupConstants.GLOBAL_USERGROUPID
                                      ? Guid.Empty : requestData.UsergroupID, requestData.MailDirection,
                                      (UInt64)requestData.MailboxCount);
                        
            return JSONHelper.OutputJSON(handlerContext, statistics);
        }

        /// <summary>
        /// A new array is built on each call. A name listed here must match a case in
        /// ProcessRequestCallback to be dispatched.
        /// </summary>
        public override String[] SupportedWebMethodNames {
            get {
                return new [] {METHOD_PERIODSTATISTICS, METHOD_TOPMAILBOXESSTATISTICS};
            }
        }

        protected override Boolean SupportsCaching {
            get {
                return true;
            }
        }

        /// <summary>
        /// For periodstatistics this yields a null ETag and -1 seconds, and GetPeriodStatistics
        /// sets its own ETag from the data. Every other method, which here means
        /// topmailboxesstatistics, gets an ETag made only of its name and language ID, so that ETag
        /// does not change with the data.
        /// </summary>
        protected override void GetBrowserCacheValues(EnterpriseWebMethodContext handlerContext, 
                                                          out String etag, out Int32 secondsInCache) {
            String methodName = handlerContext.ContextName;
            switch (methodName) {
                case METHOD_PERIODSTATISTICS:
                    etag = null;
                    secondsInCache = -1;
                    break;
                default:
                    etag = new EtagBuilder(handlerContext.ContextName)
                                      .Append(handlerContext.LanguageID)
                                      .ToString();
                    secondsInCache = Int32.MinValue;
                    break;
            }
        }

        /// <summary>
        /// The method name is matched case-sensitively against the two constants; any other name
        /// returns Not_Found.
        /// </summary>
        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext) {
            String methodName = handlerContext.ContextName;
            switch (methodName) {
                case METHOD_PERIODSTATISTICS:
                    return GetPeriodStatistics(handlerContext);
                case METHOD_TOPMAILBOXESSTATISTICS:
                    return GetTopMailboxesStatistics(handlerContext);
            }
            return HttpErrorCodeEnum.Not_Found;
        }
    }
}
