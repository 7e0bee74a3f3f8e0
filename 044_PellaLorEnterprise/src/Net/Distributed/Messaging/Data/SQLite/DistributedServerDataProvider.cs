using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Data.SQLite;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;

using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Data.Statistics;

namespace PellaLor.Enterprise.Net.Distributed.Messaging.Data.SQLite
{
    /// <summary>
    /// The SQLite store of the data that the servers of a cluster share (the products' distributed server data provider,
    /// found by EnterpriseDataManager in the assembly path): the historical statistics that the statistics pages read, a row
    /// per day, hour, user, filter, user group, policy, processing server and direction, as the SQL Server store keeps
    /// them. A product names its database file and logical name.
    /// </summary>
    internal abstract class DistributedServerDataProvider : BasicDataProvider, IDistributedServerDataProvider
    {
        /// <summary>
        /// The module GUID of the distributed server data provider.
        /// </summary>
        public static readonly Guid MODULE_GUID = new Guid("3f0e8a52-6c1b-4a57-9d0e-2b7a41c6e9d3");

        protected DistributedServerDataProvider()
        {
            AddDatabaseResource("PellaLor.Enterprise.Net.Distributed.Messaging.Data.SQLite.Resources.DBStructure.xml", "PellaLor.Enterprise.Net.Distributed.Messaging.Data.SQLite.Resources.DBData.xml", typeof(DistributedServerDataProvider).Assembly);
            string databaseSource = GetDatabaseSource;
            DefaultConnectionString = string.Format("Data Source={0};" + DEFAULT_CONNECTION_PARAMETERS, databaseSource);
            PellaLor.Common.IO.FileHelper.EnsureFileDirectoryExists(databaseSource, DatabaseFilename);
        }

        public string GetDatabaseSource
        {
            get { return Path.Combine(Common.Configuration.DefaultDatabasePath, DatabaseFilename); }
        }

        public abstract string DatabaseFilename { get; }

        public override bool IsDistributed
        {
            get { return true; }
        }

        #region IHistoricalStatisticsProvider

        public void IncrementHistoricalStatistics(IStatisticsContainer statContainer)
        {
            IncrementHistoricalStatistics(new IStatisticsContainer[] { statContainer });
        }

        /// <summary>
        /// Adds the counts of the processed mails to their hourly rows in one transaction, as the statistics of the
        /// products' data provider count them: each filter that looked at a mail counts it as processed, the filter that
        /// decided as blocked or ignored. Neighbouring containers with the same keys are added up and written once.
        /// </summary>
        public void IncrementHistoricalStatistics(IStatisticsContainer[] statContainer)
        {
            if (statContainer == null || statContainer.Length == 0)
                return;
            if (IsValidated == false)
                ValidateDatabase();

            try
            {
                AcquireWriterLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    // processed, blocked and ignored of each filter
                    Dictionary<Guid, long[]> counters = new Dictionary<Guid, long[]>();
                    for (int index = 0; index != statContainer.Length; index++)
                    {
                        IStatisticsContainer current = statContainer[index];
                        foreach (IPair<Guid, MailFilterResponseEnum> response in current.FilterResponses)
                        {
                            long[] filterCounters;
                            if (!counters.TryGetValue(response.First, out filterCounters))
                                counters.Add(response.First, filterCounters = new long[3]);
                            switch (response.Second)
                            {
                                case MailFilterResponseEnum.IsFalsePositive:
                                    filterCounters[0]++;
                                    break;
                                case MailFilterResponseEnum.IsSpam:
                                case MailFilterResponseEnum.IgnoreContinueMailProcessing:
                                    filterCounters[1]++;
                                    break;
                                case MailFilterResponseEnum.IsWhitelist:
                                    filterCounters[2]++;
                                    break;
                            }
                        }
                        if (index + 1 != statContainer.Length && current.CompareTo(statContainer[index + 1]) == 0)
                            continue;

                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new SQLiteParameter("@createtime", DbType.Int64)).Value = Conversion.ToFileTimeUtc(current.CreateTimestamp.Date);
                        cmd.Parameters.Add(new SQLiteParameter("@hour", DbType.Int32)).Value = current.CreateTimestamp.Hour;
                        cmd.Parameters.Add(new SQLiteParameter("@uniqueGuidID", DbType.Int64)).Value = GetGuidMapId(current.UniqueUserID, connection);
                        cmd.Parameters.Add(new SQLiteParameter("@usergroupID", DbType.Int64)).Value = GetGuidMapId(current.UsergroupID, connection);
                        cmd.Parameters.Add(new SQLiteParameter("@policyGuidID", DbType.Int64)).Value = GetGuidMapId(current.PolicyGUID, connection);
                        cmd.Parameters.Add(new SQLiteParameter("@processingServerGuidID", DbType.Int64)).Value = GetGuidMapId(current.ProcessingServerID, connection);
                        cmd.Parameters.Add(new SQLiteParameter("@mailDirection", DbType.Int32)).Value = MailDirectionEnumIndexMapper.GetIndex(current.MailDirection);
                        SQLiteParameter filterGuidID = cmd.Parameters.Add(new SQLiteParameter("@filterGuidID", DbType.Int64));
                        SQLiteParameter processed = cmd.Parameters.Add(new SQLiteParameter("@processed", DbType.Int64));
                        SQLiteParameter blocked = cmd.Parameters.Add(new SQLiteParameter("@blocked", DbType.Int64));
                        SQLiteParameter ignored = cmd.Parameters.Add(new SQLiteParameter("@ignored", DbType.Int64));
                        foreach (KeyValuePair<Guid, long[]> filter in counters)
                        {
                            filterGuidID.Value = GetGuidMapId(filter.Key, connection);
                            processed.Value = filter.Value[0];
                            blocked.Value = filter.Value[1];
                            ignored.Value = filter.Value[2];
                            cmd.CommandText = "UPDATE HistoricalStatistics SET processed=processed+@processed, blocked=blocked+@blocked, ignored=ignored+@ignored " +
                                              "WHERE createtime=@createtime AND hour=@hour AND uniqueGuidID=@uniqueGuidID AND filterGuidID=@filterGuidID AND usergroupID=@usergroupID " +
                                              "AND policyGuidID=@policyGuidID AND processingServerGuidID=@processingServerGuidID AND mailDirection=@mailDirection;";
                            if (cmd.ExecuteNonQuery() == 0)
                            {
                                cmd.CommandText = "INSERT INTO HistoricalStatistics (createtime, hour, uniqueGuidID, filterGuidID, processed, blocked, ignored, usergroupID, policyGuidID, processingServerGuidID, mailDirection) " +
                                                  "VALUES (@createtime, @hour, @uniqueGuidID, @filterGuidID, @processed, @blocked, @ignored, @usergroupID, @policyGuidID, @processingServerGuidID, @mailDirection);";
                                cmd.ExecuteNonQuery();
                            }
                        }
                        counters.Clear();
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex);
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Gets the counts of the period (DateTime.MinValue and MaxValue leave that side open), of the user group, policy
        /// and user (Guid.Empty: all) in the direction (InboundOrOutboundOrInternalMail: all): a row per filter and policy
        /// for each day, or each hour when the period is a day at most.
        /// </summary>
        public PeriodStatisticsList GetHistoricalPeriodStatistics(DateTime startDate, DateTime endDate, Guid usergroupID, Guid policyGUID, Guid uniqueID, MailDirectionEnum mailDirection)
        {
            if (IsValidated == false)
                ValidateDatabase();

            PeriodStatisticsList statistics = new PeriodStatisticsList();
            try
            {
                AcquireReaderLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    bool hourly = startDate != DateTime.MinValue && endDate != DateTime.MaxValue && endDate <= startDate.AddDays(1);
                    cmd.CommandText = "SELECT s.licenseType, s.createtime, " + (hourly ? "s.hour" : "0") + ", gmFilter.guid, gmPolicy.guid, " +
                                      "SUM(s.processed), SUM(s.blocked), SUM(s.ignored), SUM(s.whitelisted), SUM(s.blacklisted), SUM(s.userBlocked), SUM(s.userUnBlocked), SUM(s.userWhitelisted), SUM(s.userBlacklisted) " +
                                      "FROM HistoricalStatistics AS s JOIN GuidMap AS gmFilter ON s.filterGuidID=gmFilter.id JOIN GuidMap AS gmPolicy ON s.policyGuidID=gmPolicy.id" +
                                      GetCondition(cmd, startDate, endDate, usergroupID, policyGUID, uniqueID, mailDirection) +
                                      " GROUP BY s.licenseType, s.createtime, gmFilter.guid, gmPolicy.guid" + (hourly ? ", s.hour ORDER BY s.createtime, s.hour;" : " ORDER BY s.createtime;");
                    using (SQLiteDataReaderEx reader = new SQLiteDataReaderEx(cmd.ExecuteReader()))
                    {
                        while (reader.Read())
                        {
                            statistics.Add(new PeriodStatistics(reader.GetInt64(1).FromFileTimeUtc().AddHours(reader.GetInt32(2)),
                                                                reader.GetInt64(5), reader.GetInt64(6), reader.GetInt64(7), reader.GetInt64(8), reader.GetInt64(9),
                                                                reader.GetInt64(10), reader.GetInt64(11), reader.GetInt64(12), reader.GetInt64(13),
                                                                new Guid(reader.GetString(3)), new Guid(reader.GetString(4)), usergroupID, mailDirection,
                                                                (MailFilterLicenseTypeRequiredEnum)reader.GetInt32(0)));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
            }
            finally
            {
                ReleaseReaderLock();
            }
            return statistics;
        }

        /// <summary>
        /// Gets the users with the most processed, blocked and ignored mails of the period in the direction, of the user
        /// group and policy unless they are Guid.Empty: a user's figure is that of the filter that counted the most, entry n
        /// holds the n-th of each of the three lists (the store knows no user names: the statistics pages name them).
        /// ulong.MaxValue entries means all.
        /// </summary>
        public TopMailboxesStatisticsList GetHistoricalTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid policyGuid, Guid usergroupID, MailDirectionEnum mailDirection, ulong numberOfEntries)
        {
            if (IsValidated == false)
                ValidateDatabase();

            TopMailboxesStatisticsList mailboxes = new TopMailboxesStatisticsList();
            try
            {
                AcquireReaderLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    string[] columns = new string[] { "processed", "blocked", "ignored" };
                    for (int column = 0; column != columns.Length; column++)
                    {
                        cmd.CommandText = "SELECT uniqueID, MAX(total) AS total FROM " +
                                          "(SELECT gmUniqueID.guid AS uniqueID, SUM(s." + columns[column] + ") AS total " +
                                          "FROM HistoricalStatistics AS s JOIN GuidMap AS gmUniqueID ON s.uniqueGuidID=gmUniqueID.id" +
                                          GetCondition(cmd, startDate, endDate, usergroupID, policyGuid, Guid.Empty, mailDirection) +
                                          " GROUP BY gmUniqueID.guid, s.filterGuidID) " +
                                          "GROUP BY uniqueID ORDER BY total DESC LIMIT @limit;";
                        // LIMIT -1 is no limit
                        cmd.Parameters.Add(new SQLiteParameter("@limit", DbType.Int64)).Value = numberOfEntries == ulong.MaxValue ? -1L : (long)Math.Min(numberOfEntries, long.MaxValue);
                        using (SQLiteDataReaderEx reader = new SQLiteDataReaderEx(cmd.ExecuteReader()))
                        {
                            for (int index = 0; reader.Read(); index++)
                            {
                                if (index == mailboxes.Count)
                                    mailboxes.Add(new TopMailboxesStatistics(Guid.Empty, string.Empty, 0, Guid.Empty, string.Empty, 0, Guid.Empty, string.Empty, 0));
                                TopMailboxesStatistics mailbox = mailboxes[index];
                                Guid mailboxID = new Guid(reader.GetString(0));
                                ulong total = reader.GetUInt64(1);
                                switch (column)
                                {
                                    case 0:
                                        mailbox.ProcessingUniqueID = mailboxID;
                                        mailbox.ProcessingTotal = total;
                                        break;
                                    case 1:
                                        mailbox.BlockingUniqueID = mailboxID;
                                        mailbox.BlockingTotal = total;
                                        break;
                                    default:
                                        mailbox.IgnoringUniqueID = mailboxID;
                                        mailbox.IgnoringTotal = total;
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
            }
            finally
            {
                ReleaseReaderLock();
            }
            return mailboxes;
        }

        /// <summary>
        /// The WHERE clause (with its parameters, which replace those of the command) of the period, user group, policy,
        /// user and direction.
        /// </summary>
        private static string GetCondition(SQLiteCommand cmd, DateTime startDate, DateTime endDate, Guid usergroupID, Guid policyGUID, Guid uniqueID, MailDirectionEnum mailDirection)
        {
            cmd.Parameters.Clear();
            List<string> conditions = new List<string>();
            if (startDate != DateTime.MinValue)
            {
                conditions.Add("((s.createtime=@startDay AND s.hour>=@startHour) OR s.createtime>@startDay)");
                cmd.Parameters.Add(new SQLiteParameter("@startDay", DbType.Int64)).Value = Conversion.ToFileTimeUtc(startDate.Date);
                cmd.Parameters.Add(new SQLiteParameter("@startHour", DbType.Int32)).Value = startDate.Hour;
            }
            if (endDate != DateTime.MaxValue)
            {
                conditions.Add("((s.createtime=@endDay AND s.hour<=@endHour) OR s.createtime<@endDay)");
                cmd.Parameters.Add(new SQLiteParameter("@endDay", DbType.Int64)).Value = Conversion.ToFileTimeUtc(endDate.Date);
                cmd.Parameters.Add(new SQLiteParameter("@endHour", DbType.Int32)).Value = endDate.Hour;
            }
            if (usergroupID != Guid.Empty)
            {
                conditions.Add("s.usergroupID=(SELECT id FROM GuidMap WHERE guid=@usergroupID)");
                cmd.Parameters.Add(new SQLiteParameter("@usergroupID", DbType.String)).Value = Functions.GuidToString(usergroupID);
            }
            if (policyGUID != Guid.Empty)
            {
                conditions.Add("s.policyGuidID=(SELECT id FROM GuidMap WHERE guid=@policyGUID)");
                cmd.Parameters.Add(new SQLiteParameter("@policyGUID", DbType.String)).Value = Functions.GuidToString(policyGUID);
            }
            if (uniqueID != Guid.Empty)
            {
                conditions.Add("s.uniqueGuidID=(SELECT id FROM GuidMap WHERE guid=@uniqueID)");
                cmd.Parameters.Add(new SQLiteParameter("@uniqueID", DbType.String)).Value = Functions.GuidToString(uniqueID);
            }
            if (mailDirection != MailDirectionEnum.InboundOrOutboundOrInternalMail)
            {
                conditions.Add("s.mailDirection=@mailDirection");
                cmd.Parameters.Add(new SQLiteParameter("@mailDirection", DbType.Int32)).Value = MailDirectionEnumIndexMapper.GetIndex(mailDirection);
            }
            return conditions.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", conditions.ToArray());
        }

        /// <summary>
        /// The number the GUID is kept under, given to it when it has none yet.
        /// </summary>
        private static long GetGuidMapId(Guid guid, SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.Parameters.Add(new SQLiteParameter("@guid", DbType.String)).Value = Functions.GuidToString(guid);
                cmd.CommandText = "SELECT id FROM GuidMap WHERE guid=@guid;";
                object id = cmd.ExecuteScalar();
                if (IsDbNull(id))
                {
                    cmd.CommandText = "INSERT INTO GuidMap (guid) VALUES (@guid); SELECT last_insert_rowid();";
                    id = cmd.ExecuteScalar();
                }
                return Convert.ToInt64(id);
            }
        }

        #endregion

        #region IDistributedServerDataManager

        public void DeleteUser(ClusterAwareData<Guid> uniqueID)
        {
            DeleteUser(uniqueID, false);
        }

        public void DeleteUser(ClusterAwareData<Guid> uniqueID, bool reloadUserCache)
        {
            DeleteUsers(new List<Guid>(new Guid[] { uniqueID.Data }));
        }

        public void DeleteUsers(ClusterAwareDataList<Guid> uniqueIDList, bool reloadUserCache)
        {
            DeleteUsers(uniqueIDList.Data);
        }

        /// <summary>
        /// The statistics of deleted users stay, as those of no user (Guid.Empty); their GUIDs leave the map.
        /// </summary>
        private void DeleteUsers(List<Guid> uniqueIDList)
        {
            if (uniqueIDList == null || uniqueIDList.Count == 0)
                return;
            if (IsValidated == false)
                ValidateDatabase();

            try
            {
                AcquireWriterLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    cmd.Parameters.Add(new SQLiteParameter("@emptyID", DbType.Int64)).Value = GetGuidMapId(Guid.Empty, connection);
                    SQLiteParameter guid = cmd.Parameters.Add(new SQLiteParameter("@guid", DbType.String));
                    foreach (Guid uniqueID in uniqueIDList)
                    {
                        guid.Value = Functions.GuidToString(uniqueID);
                        cmd.CommandText = "UPDATE HistoricalStatistics SET uniqueGuidID=@emptyID WHERE uniqueGuidID=(SELECT id FROM GuidMap WHERE guid=@guid);";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "DELETE FROM GuidMap WHERE guid=@guid;";
                        cmd.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex);
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// The store has no run-once steps of its own: every step is done for it.
        /// </summary>
        public bool PerformRunOnceAction(int runOnceNumber, object data)
        {
            return true;
        }

        #endregion

        #region IPluginModule

        public Guid ModuleGUID
        {
            get { return MODULE_GUID; }
        }

        public string GetModuleDescription(int languageID)
        {
            return "The data that the servers of a cluster share";
        }

        public string GetModuleFullName(int languageID)
        {
            return "Distributed server data provider";
        }

        #endregion

        #region IClusterAwareObject

        /// <summary>
        /// The shared data is kept by the server that is the cluster's master (a single server is its own).
        /// </summary>
        public bool IsClusterMaster
        {
            get
            {
                PellaLor.Common.Net.Distributed.IClusterAwareObjectManager manager = ObjectContainer.ResolveSingleton<PellaLor.Common.Net.Distributed.IClusterAwareObjectManager>(true);
                return manager == null || manager.IsMaster;
            }
        }

        /// <summary>
        /// The store holds no object that the cluster updates.
        /// </summary>
        public string[] ClusterObjectKeys
        {
            get { return new string[0]; }
        }

        public void OnClusterObjectUpdateCallback(string clusterObjectKey)
        {
        }

        #endregion
    }
}
