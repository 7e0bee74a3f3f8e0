using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Data.SQLite;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.License;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Data.Statistics;

namespace PellaLor.Enterprise.Net.Distributed.Messaging.Data.SQLite
{
    /// <summary>
    /// The data the servers of a grid share, in a SQLite file of its own (db/Distributed/DatabaseFilename), as the
    /// SQL Server provider keeps them for a grid on one database: the historical statistics of the processed mails
    /// (a row per day, hour, user, filter, user group, policy, processing server and direction; a filter's passed mails
    /// count as processed, its whitelisted ones as ignored and its caught ones as blocked) and the users deleted from
    /// them. The editions' providers (017, 058) name the file.
    /// </summary>
    public abstract class DistributedServerDataProvider : BasicDataProvider, IDistributedServerDataProvider
    {
        private static readonly Guid ModuleGuid = new Guid("{A87EC949-447F-4B10-8B51-D0AB2932355C}");

        protected DistributedServerDataProvider()
        {
            AddDatabaseResource("PellaLor.Enterprise.Net.Distributed.Messaging.Data.SQLite.Resources.DBStructure.xml",
                                "PellaLor.Enterprise.Net.Distributed.Messaging.Data.SQLite.Resources.DBData.xml",
                                Assembly.GetExecutingAssembly());
        }

        #region Properties

        /// <summary>
        /// The file name of the database in db/Distributed.
        /// </summary>
        public abstract string DatabaseFilename { get; }

        public override string DefaultConnectionString
        {
            get
            {
                if (base.DefaultConnectionString == null)
                {
                    string folder = Path.Combine(Configuration.InstallationPath, Path.Combine("db", "Distributed"));
                    DirectoryHelper.DirectoryEnsureExists(folder);
                    base.DefaultConnectionString = string.Format("Data Source={0};" + DEFAULT_CONNECTION_PARAMETERS, Path.Combine(folder, DatabaseFilename));
                }
                return base.DefaultConnectionString;
            }
            set { base.DefaultConnectionString = value; }
        }

        #endregion

        #region IClusterAwareObject Members

        public bool IsClusterMaster
        {
            get { return false; }
        }

        public string[] ClusterObjectKeys
        {
            get { return null; }
        }

        public void OnClusterObjectUpdateCallback(string clusterObjectKey)
        {
        }

        #endregion

        #region IPluginModule Members

        public Guid ModuleGUID
        {
            get { return ModuleGuid; }
        }

        public string GetModuleFullName(int languageID)
        {
            return "SQLite DataProvider";
        }

        public string GetModuleDescription(int languageID)
        {
            return "SQLite DataProvider";
        }

        #endregion

        #region IHistoricalStatisticsProvider Members

        public void IncrementHistoricalStatistics(IStatisticsContainer statContainer)
        {
            IncrementHistoricalStatistics(new IStatisticsContainer[] { statContainer });
        }

        /// <summary>
        /// Adds the counts of the containers to the hourly rows in one transaction; neighbouring containers with the
        /// same keys are added up and written once.
        /// </summary>
        public void IncrementHistoricalStatistics(IStatisticsContainer[] statContainer)
        {
            if (IsValidated == false)
                ValidateDatabase();
            if (statContainer == null || statContainer.Length == 0)
                return;

            try
            {
                AcquireWriterLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    // processed, ignored and blocked of each filter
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
                                case MailFilterResponseEnum.Pass:
                                case MailFilterResponseEnum.PassWithModification:
                                    filterCounters[0]++;
                                    break;
                                case MailFilterResponseEnum.Whitelist:
                                    filterCounters[1]++;
                                    break;
                                case MailFilterResponseEnum.Reject:
                                case MailFilterResponseEnum.SilentDiscard:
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
                        SQLiteParameter ignored = cmd.Parameters.Add(new SQLiteParameter("@ignored", DbType.Int64));
                        SQLiteParameter blocked = cmd.Parameters.Add(new SQLiteParameter("@blocked", DbType.Int64));
                        foreach (KeyValuePair<Guid, long[]> filter in counters)
                        {
                            filterGuidID.Value = GetGuidMapId(filter.Key, connection);
                            processed.Value = filter.Value[0];
                            ignored.Value = filter.Value[1];
                            blocked.Value = filter.Value[2];
                            cmd.CommandText = "UPDATE HistoricalStatistics SET processed=processed+@processed, blocked=blocked+@blocked, ignored=ignored+@ignored " +
                                              "WHERE createtime=@createtime AND hour=@hour AND uniqueGuidID=@uniqueGuidID AND filterGuidID=@filterGuidID AND usergroupID=@usergroupID " +
                                              "AND processingServerGuidID=@processingServerGuidID AND policyGuidID=@policyGuidID AND mailDirection=@mailDirection;";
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
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Warning);
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Gets the counts of the days from startDate to endDate (DateTime.MinValue and MaxValue leave that side open)
        /// in the direction, of the user group, policy and user unless they are Guid.Empty: a row per day, filter and
        /// policy, or per hour when the period is one day (endDate 23 hours after startDate).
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
                    bool hourField = endDate == startDate.AddHours(23);
                    cmd.CommandText = "SELECT s.licenseType, s.createtime, " + (hourField ? "s.hour" : "0") + ", gmFilter.guid, gmPolicy.guid, " +
                                      "SUM(s.processed), SUM(s.blocked), SUM(s.ignored), SUM(s.whitelisted), SUM(s.blacklisted), SUM(s.userBlocked), SUM(s.userUnBlocked), SUM(s.userWhitelisted), SUM(s.userBlacklisted) " +
                                      "FROM HistoricalStatistics AS s JOIN GuidMap AS gmFilter ON s.filterGuidID=gmFilter.id JOIN GuidMap AS gmPolicy ON s.policyGuidID=gmPolicy.id " +
                                      "WHERE s.mailDirection=@mailDirection" +
                                      (startDate > DateTime.MinValue ? " AND s.createtime>=@startTime" : string.Empty) +
                                      (endDate < DateTime.MaxValue ? " AND s.createtime<=@endTime" : string.Empty) +
                                      (usergroupID != Guid.Empty ? " AND s.usergroupID=(SELECT id FROM GuidMap WHERE guid=@usergroupID)" : string.Empty) +
                                      (uniqueID != Guid.Empty ? " AND s.uniqueGuidID=(SELECT id FROM GuidMap WHERE guid=@uniqueID)" : string.Empty) +
                                      (policyGUID != Guid.Empty ? " AND s.policyGuidID=(SELECT id FROM GuidMap WHERE guid=@policyGUID)" : string.Empty) +
                                      " GROUP BY s.licenseType, s.createtime, gmFilter.guid, gmPolicy.guid" + (hourField ? ", s.hour ORDER BY s.createtime, s.hour;" : " ORDER BY s.createtime;");
                    cmd.Parameters.Add(new SQLiteParameter("@mailDirection", DbType.Int32)).Value = MailDirectionEnumIndexMapper.GetIndex(mailDirection);
                    cmd.Parameters.Add(new SQLiteParameter("@startTime", DbType.Int64)).Value = startDate > DateTime.MinValue ? Conversion.ToFileTimeUtc(startDate) : 0L;
                    cmd.Parameters.Add(new SQLiteParameter("@endTime", DbType.Int64)).Value = endDate < DateTime.MaxValue ? Conversion.ToFileTimeUtc(endDate) : 0L;
                    cmd.Parameters.Add(new SQLiteParameter("@usergroupID", DbType.String)).Value = Functions.GuidToString(usergroupID);
                    cmd.Parameters.Add(new SQLiteParameter("@uniqueID", DbType.String)).Value = Functions.GuidToString(uniqueID);
                    cmd.Parameters.Add(new SQLiteParameter("@policyGUID", DbType.String)).Value = Functions.GuidToString(policyGUID);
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
        /// Gets the users with the most processed, blocked and ignored mails of the days from startDate to endDate in
        /// the direction, of the user group unless it is Guid.Empty: a user's processed figure is that of the filter
        /// that counted the most, the blocked and ignored ones are the sums of the filters; entry n holds the n-th of each
        /// of the three lists. ulong.MaxValue entries means all.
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
                    cmd.Parameters.Add(new SQLiteParameter("@mailDirection", DbType.Int32)).Value = MailDirectionEnumIndexMapper.GetIndex(mailDirection);
                    cmd.Parameters.Add(new SQLiteParameter("@startTime", DbType.Int64)).Value = Conversion.ToFileTimeUtc(startDate);
                    cmd.Parameters.Add(new SQLiteParameter("@endTime", DbType.Int64)).Value = Conversion.ToFileTimeUtc(endDate);
                    cmd.Parameters.Add(new SQLiteParameter("@usergroupID", DbType.String)).Value = Functions.GuidToString(usergroupID);
                    // LIMIT -1 is no limit
                    cmd.Parameters.Add(new SQLiteParameter("@limit", DbType.Int64)).Value = numberOfEntries == ulong.MaxValue ? -1L : (long)Math.Min(numberOfEntries, long.MaxValue);

                    string[] columns = new string[] { "processed", "blocked", "ignored" };
                    for (int column = 0; column != columns.Length; column++)
                    {
                        cmd.CommandText = "SELECT uniqueID, " + (column == 0 ? "MAX" : "SUM") + "(total) AS total FROM " +
                                          "(SELECT gmUser.guid AS uniqueID, SUM(s." + columns[column] + ") AS total " +
                                          "FROM HistoricalStatistics AS s JOIN GuidMap AS gmUser ON s.uniqueGuidID=gmUser.id " +
                                          "WHERE s.mailDirection=@mailDirection AND s.createtime>=@startTime AND s.createtime<=@endTime" +
                                          (usergroupID != Guid.Empty ? " AND s.usergroupID=(SELECT id FROM GuidMap WHERE guid=@usergroupID)" : string.Empty) +
                                          " GROUP BY gmUser.guid, s.filterGuidID) " +
                                          "GROUP BY uniqueID ORDER BY total DESC LIMIT @limit;";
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
                                        mailbox.ProcessingUsername = "[UNKNOWNDBUSER]";
                                        mailbox.ProcessingTotal = total;
                                        break;
                                    case 1:
                                        mailbox.BlockingUniqueID = mailboxID;
                                        mailbox.BlockingUsername = "[UNKNOWNDBUSER]";
                                        mailbox.BlockingTotal = total;
                                        break;
                                    default:
                                        mailbox.IgnoringUniqueID = mailboxID;
                                        mailbox.IgnoringUsername = "[UNKNOWNDBUSER]";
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

        #endregion

        #region IDistributedServerDataManager Members

        public void DeleteUser(ClusterAwareData<Guid> uniqueID)
        {
            DeleteUser(uniqueID, false);
        }

        public void DeleteUser(ClusterAwareData<Guid> uniqueID, bool reloadUserCache)
        {
            ClusterAwareDataList<Guid> uniqueIDList = new ClusterAwareDataList<Guid>(1, uniqueID.ClusterObjectKey);
            uniqueIDList.Add(uniqueID);
            DeleteUsers(uniqueIDList, false);
        }

        /// <summary>
        /// Moves the statistics of the users to the empty user and removes their GUID map entries.
        /// </summary>
        public void DeleteUsers(ClusterAwareDataList<Guid> uniqueIDList, bool reloadUserCache)
        {
            if (uniqueIDList.Count == 0)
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
                    cmd.CommandText = "UPDATE HistoricalStatistics SET uniqueGuidID=@emptyID WHERE uniqueGuidID=(SELECT id FROM GuidMap WHERE guid=@guid); " +
                                      "DELETE FROM GuidMap WHERE guid=@guid;";
                    for (int index = 0; index != uniqueIDList.Count; index++)
                    {
                        guid.Value = Functions.GuidToString(uniqueIDList[index]);
                        cmd.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Warning);
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        #endregion

        #region IRunOnceActor Members

        /// <summary>
        /// The run-once step 26 has nothing to do here (as in the SQL Server provider); the others are not known here.
        /// </summary>
        public bool PerformRunOnceAction(int runOnceNumber, object data)
        {
            return runOnceNumber == 26;
        }

        #endregion

        /// <summary>
        /// Gets the number that stands for a GUID in the statistics, and maps it on its first use.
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
    }
}
