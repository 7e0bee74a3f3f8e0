/*
 * Serves process-wide community totals that are fetched over HTTP as XML and cached for thirty
 * minutes behind a single lock. When the expiry stamp has passed, GetStatistics downloads the
 * document, reads four counters, derives per-second rates, and stamps the new container with the
 * current UTC time. It then swaps that container in and sets a new expiry. Callers always get a
 * clone of the current container, so they cannot alter the shared copy. On any exception the
 * warning is logged if logging is enabled, and the last good copy (or the empty initial one) is
 * returned.
 */
using System;
using System.Xml;
using System.IO;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Enterprise.Data.Statistics
{
    public static class GlobalCommunityStatisticsDataHandler
    {
        private static readonly object SyncObject                          = new object();
        /// <summary>
        /// Starts at MinValue so the first call always fetches. It only moves forward after a
        /// successful parse, so a failed download or a parse error leaves it expired and the next
        /// call tries again.
        /// </summary>
        private static          DateTime _communityStatisticsDataRetrievedTimeout = DateTime.MinValue;
        private static          GlobalCommunityStatisticsContainer _communityStatisticsContainer = new GlobalCommunityStatisticsContainer();

        public static GlobalCommunityStatisticsContainer GetStatistics()
        {
            try
            {
                // The lock is held across the whole HTTP request and parse, so concurrent callers
                // wait for the running fetch instead of starting their own.
                Monitor.Enter(SyncObject);
                if (_communityStatisticsDataRetrievedTimeout < DateTime.UtcNow)
                {
                    using (HttpClient httpClient = new HttpClient())
                    {
                        Stream xmlStream;
                        bool retrieved = httpClient.Get("http://www.statistics.example/XMLData/STATS_Processed_All.asp", out xmlStream);
                        // The stream is disposed on both branches, whether or not Get reported
                        // success.
                        using (xmlStream)
                        {
                            if (retrieved)
                            {
                                XmlDocument xmlDocument = new XmlDocument();
                                xmlDocument.Load(xmlStream);

                                // Values go into a fresh container that is assigned only after all
                                // four nodes are read. A missing node (null from SelectSingleNode)
                                // or non-numeric text throws before the shared container or its
                                // expiry is touched.
                                GlobalCommunityStatisticsContainer communityStatistics = new GlobalCommunityStatisticsContainer();
                                communityStatistics.CommunityTotalProcessed = Convert.ToUInt64(xmlDocument.SelectSingleNode("/PellaLor/Total_Stats/Processed").InnerText);
                                communityStatistics.CommunityTotalBlocked   = Convert.ToUInt64(xmlDocument.SelectSingleNode("/PellaLor/Total_Stats/Blocked").InnerText);
                                communityStatistics.CommunityLast24Processed = Convert.ToUInt64(xmlDocument.SelectSingleNode("/PellaLor/Last24_Stats/Processed").InnerText);
                                communityStatistics.CommunityLast24Blocked   = Convert.ToUInt64(xmlDocument.SelectSingleNode("/PellaLor/Last24_Stats/Blocked").InnerText);
                                // Divides the last-24-hours count by 86400 seconds to get an
                                // average rate per second; for example, 172800 processed gives
                                // 2.0.
                                communityStatistics.CommunityProcessedFactor = Convert.ToSingle(((double) communityStatistics.CommunityLast24Processed / 24 / 60 / 60));
                                communityStatistics.CommunityBlockedFactor = Convert.ToSingle(((double) communityStatistics.CommunityLast24Blocked / 24 / 60  / 60));
                                communityStatistics.CommunityBaseValueTimestampUTC = DateTime.UtcNow;
                                _communityStatisticsContainer      = communityStatistics;
                                // The expiry is set thirty minutes after the fetch time, so calls
                                // within that window return clones of this same container.
                                _communityStatisticsDataRetrievedTimeout = _communityStatisticsContainer.CommunityBaseValueTimestampUTC.AddMinutes(30);
                            }
                        }
                    }
                }
                return _communityStatisticsContainer.Clone();
            }
            catch (Exception exceptionObject)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exceptionObject, ExceptionLevelEnum.Warning);
                }
                return _communityStatisticsContainer.Clone();
            }
            finally
            {
                Monitor.Exit(SyncObject);
            }
        }
    }
}
