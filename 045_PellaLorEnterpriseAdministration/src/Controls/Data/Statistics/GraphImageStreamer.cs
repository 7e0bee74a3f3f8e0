/*
 * Answers graph requests by building a GraphCacheEntry from the HTTP context and writing a PNG
 * chart to the response. When the browser's copy is still valid for the entry's ETag within the
 * five-minute window, a 304 is returned and no statistics are loaded. Otherwise it fetches period
 * statistics for the entry's range, plus a second range shifted back in time when the entry has
 * one. It merges the two lists for most graph types, sets public caching headers and picks one of
 * three GraphBitmap.CreateGraph overloads by graph type. CreateUrl builds the request URL from the
 * handler name and the entry's own parameters.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.IO;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Net.Http;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Data.Statistics;
using PellaLor.Enterprise.Data.Statistics.Visualization;

namespace PellaLor.Enterprise.Administration.Controls.Data.Statistics
{
    /// <summary>
    /// Serves an image stream on a graph request.
    /// </summary>
    public sealed class GraphImageStreamer : IHttpHandler
    {
        #region Constants

        /// <summary>
        /// Handler name.
        /// </summary>
        public const string HANDLER_NAME = "GraphImage";

        /// <summary>
        /// Cache expiration in seconds.
        /// </summary>
        private const int DEFAULT_CACHE_EXPIRATION_SECONDS = 300;

        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphImageStreamer"/> class.
        /// Default constructor.
        /// </summary>
        public GraphImageStreamer()
        {
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Creates a unique url for graph images and statistical data from the specified graph context.
        /// </summary>
        /// <param name="entry">Graph context.</param>
        /// <returns>Unique URL.</returns>
        public static string CreateUrl(GraphCacheEntry entry)
        {
            // The sfh value carries HANDLER_NAME, and the entry's UrlParameters are appended as
            // they are.
            return @"PellaLor.axd?sfh=" + HANDLER_NAME + @"&" + entry.UrlParameters;
        }

        #endregion
        #region IHttpHandler Members

        /// <summary>
        /// Serves a email statistical graph image or statistical data.
        /// </summary>
        /// <param name="context">Current HTTP context.</param>
        public void ProcessRequest(HttpContext context)
        {
            // These are out targets for GetFilterName; only langName is used, as the display name
            // of each mail filter.
            string langName;
            string langCulture;
            string langEncoding;

            // The entry is built from the request, and its ETag drives both the browser-cache
            // check and the ETag header set below.
            GraphCacheEntry entry = GraphCacheEntry.Create(context);
            string eTag = entry.ETag;

            // Check browser cache for a new version
            if (HttpStrategy.UseBrowserCachedResource(context.Request, eTag, DEFAULT_CACHE_EXPIRATION_SECONDS))
            {
                // No body is written on this path, and the statistics are never fetched.
                context.Response.StatusCode = 304;  // Not modified
            }
            else
            {
                // Get statistics from cache (if available)
                PeriodStatisticsList secondStats = entry.HasSecondDate ? EnterpriseCacheManager.GetPeriodStatistics(entry.CacheIDOther, entry.StartDate.AddHours(entry.SecondDateHourOffset * (-1)), entry.EndDate.AddHours(entry.SecondDateHourOffset * (-1)), entry.UsergroupID, entry.PolicyGUID, entry.UniqueUserID, entry.MailDirection, entry.TimeZone) : null;
                PeriodStatisticsList stats = EnterpriseCacheManager.GetPeriodStatistics(entry.CacheID, entry.StartDate, entry.EndDate, entry.UsergroupID, entry.PolicyGUID, entry.UniqueUserID, entry.MailDirection, entry.TimeZone);
                // secondStats covers the same span moved back by SecondDateHourOffset hours; for
                // example, an offset of 168 sets the comparison range one week before the main
                // range.
                if (secondStats != null)
                {
                    // The policy progress graphs keep the two lists apart and pass secondStats to
                    // their own overload; every other type may fold it into stats.
                    switch (entry.GraphType)
                    {
                        case GraphTypeEnum.StatisticSelectedMailFiltersPolicyProgress:
                        case GraphTypeEnum.StatisticSelectedMailFiltersPolicyProgressNumber:
                            break;

                        default:
                            // Merging happens only when the comparison list has at least as many
                            // periods as the main one; otherwise the second series is not shown in
                            // the graph.
                            if (secondStats.Count >= stats.Count)
                            {
                                // Combine works on a clone, leaving the list returned by the cache
                                // manager as it was.
                                stats = stats.Clone();
                                stats.Combine(secondStats, entry.SecondDateHourOffset);
                            }
                            break;
                    }
                }

                // Set cache and return from cache if available
                context.Response.Cache.SetExpires(DateTime.Now.AddSeconds(DEFAULT_CACHE_EXPIRATION_SECONDS));
                // Public caching uses the same five-minute lifetime as the 304 check and is tagged
                // with the entry's ETag, so later requests can be answered with 304.
                context.Response.Cache.SetCacheability(HttpCacheability.Public);
                context.Response.Cache.SetValidUntilExpires(true);
                context.Response.Cache.SetLastModified(DateTime.Now);
                context.Response.Cache.SetETag(eTag);

                // The response is buffered so the PNG is collected before it is sent.
                context.Response.Buffer = true;
                context.Response.BufferOutput = true;

                switch (entry.GraphType)
                {
                    #region StatisticSelectedMailFiltersPolicyProgress, StatisticSelectedMailFiltersPolicyProgressNumber

                    case GraphTypeEnum.StatisticSelectedMailFiltersPolicyProgress:
                    case GraphTypeEnum.StatisticSelectedMailFiltersPolicyProgressNumber:

                        // Create graph
                        context.Response.ContentType = "image/png";
                        GraphBitmap.CreateGraph(stats, secondStats, entry, context.Response.OutputStream);
                        break;

                    #endregion
                    #region StatisticSelectedMailFiltersProgress, .ProgressNumber, .Total, .TotalNumber

                    case GraphTypeEnum.StatisticSelectedMailFiltersProgress:
                    case GraphTypeEnum.StatisticSelectedMailFiltersProgressNumber:
                    case GraphTypeEnum.StatisticSelectedMailFiltersDetailedProgress:
                    case GraphTypeEnum.StatisticSelectedMailFiltersDetailedProgressNumber:
                    case GraphTypeEnum.StatisticSelectedMailFiltersTotal:
                    case GraphTypeEnum.StatisticSelectedMailFiltersTotalNumber:
                    case GraphTypeEnum.StatisticSelectedMailFiltersDetailedTotal:
                    case GraphTypeEnum.StatisticSelectedMailFiltersDetailedTotalNumber:
                    
                        // Installation details supply the display name of each mail filter.
                        InstallationDetails installedDetails = EnterpriseCacheManager.GetInstallationDetails(true);

                        List<PolicySettings> policySettingsList = null;
                        PolicySettingsListEx policySettingsListEx = EnterpriseCacheManager.GetPolicyList(true);
                        // A specific policy limits the filter list to that one policy; Guid.Empty
                        // takes the filters of all policies.
                        if (entry.PolicyGUID != Guid.Empty)
                        {
                            policySettingsList = new List<PolicySettings>(1);
                            policySettingsList.Add(policySettingsListEx.GetPolicy(entry.PolicyGUID));
                        }
                        else
                        {
                            policySettingsList = policySettingsListEx.GetAllPolicies(true);
                        }

                        // colorIndex counts only the filters that were added, so colors run 0, 1,
                        // 2 without gaps across policies.
                        int colorIndex = 0;
                        List<Triplet<Guid, string, int>> mailFilterIDs = new List<Triplet<Guid, string, int>>();
                        foreach (PolicySettings policySetting in policySettingsList)
                        {
                            foreach (PolicyMailFilterSettings mailFilterSettings in policySetting.GetMailFilterSettings(entry.MailDirection))
                            {
                                // Ensure color index is correct
                                Triplet<Guid, string, int> tmpTupel = mailFilterIDs.Find(delegate(Triplet<Guid, string, int> current) { return current.First.Equals(mailFilterSettings.MailFilterGuid); });
                                // A filter already listed by an earlier policy keeps its first
                                // color; for example, filters A and B in policy 1 and B and C in
                                // policy 2 give A=0, B=1, C=2.
                                if (tmpTupel == null)
                                {
                                    // Get friendly name
                                    PellaLor.Common.Plugin.v1.Client.Filter.MailFilterInformationProviderBase filter = installedDetails.GetFilter(mailFilterSettings.MailFilterGuid);
                                    // Filters missing from the installation, or without a name for
                                    // the entry's language, are left out and use no color.
                                    if (filter != null)
                                    {
                                        if (filter.GetFilterName(entry.LanguageID, out langName, out langCulture, out langEncoding))
                                        {
                                            mailFilterIDs.Add(new Triplet<Guid, string, int>(mailFilterSettings.MailFilterGuid, langName, colorIndex));
                                            colorIndex++;
                                        }
                                    }
                                }
                            }
                        }

                        // Create graph
                        context.Response.ContentType = "image/png";
                        // Each triplet gives the graph a filter GUID, its display name and its
                        // color index.
                        GraphBitmap.CreateGraph(stats, mailFilterIDs, entry, context.Response.OutputStream);
                        break;

                    #endregion
                    #region Default

                    default:

                        // Create graph
                        context.Response.ContentType = "image/png";
                        // All other graph types are drawn from stats alone, which may include the
                        // merged comparison periods.
                        GraphBitmap.CreateGraph(stats, entry, context.Response.OutputStream);
                        break;

                    #endregion
                }
            }

            // Runs on both the 304 path and the graph path to end the request once the handler has
            // written its output.
            context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Is this handler reusable.
        /// </summary>
        public bool IsReusable { get { return false; } }

        #endregion
    }
}
