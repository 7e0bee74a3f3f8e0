/*
 * Stores the mail filtering service's statistics, user records, per-filter user settings,
 * configuration values, logs and other named settings in one SQLite database file, using SQL text
 * built by string formatting. Most public operations first call ValidateDatabase, which creates or
 * reshapes tables from an embedded XML schema and runs upgrade scripts once until DatabasePath is
 * set again. They then take the static _syncObject lock, get a connection from CreateConnection,
 * do their work inside a transaction when they write, and close the connection in a finally block.
 * Most failures are published through ExceptionManager instead of thrown, so callers get empty or
 * default results. In-memory caches for users, user groups, per-user settings and daily statistics
 * totals are kept next to the database and refreshed after the writes that change them.
 */
namespace PellaLor.Enterprise.Data.SQLite
{
    using System;
    using System.Data;
    using System.IO;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Xml;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Text;

    using Mono.Data.SqliteClient;

    using PellaLor.Enterprise;
    using PellaLor.Enterprise.Tools;
    using PellaLor.Enterprise.Data;
    using PellaLor.Enterprise.UserDirectory;
    using PellaLor.Enterprise.Diagnostics;
    using PellaLor.Enterprise.Filters;
    using PellaLor.Enterprise.MailServer;

    /// <summary>
    /// The database file, connection string, validation flag and lock are static, so every instance
    /// shares one database. The user, user group, user settings and statistics caches are instance
    /// fields, so each instance fills and clears its own.
    /// </summary>
    public class SQLiteDataProvider : IDataProvider, IModule, ICaching, IDisposable, IConfigurable
    {
        #region Implementation of IModule

        /// <summary>
        /// Static, so every database call from any instance is serialized on it. Nested calls on
        /// the same thread, such as SetUserSettings calling ClearUserSettings or a write calling
        /// ReloadUserCache, take it again, which Monitor allows.
        /// </summary>
        protected static readonly object _syncObject = new object();

        /// <summary>
        /// File name joined to the directory by the DatabasePath setter. A new name only reaches
        /// the connection string the next time DatabasePath is assigned, because the getter and
        /// setter here touch nothing else.
        /// </summary>
        private static string _dbName = "sem.dat";

        /// <summary>
        /// Null means the configured directory has not been read yet, which lets the constructor
        /// read the setting once per process. An empty string selects the db\SQLite folder under
        /// the installation path.
        /// </summary>
        private static string _defaultDBPath = null;

        /// <summary>
        /// Rebuilt only by the DatabasePath setter and read by every CreateConnection call, so all
        /// instances open the same file.
        /// </summary>
        private static string _defaultConnectionString = "";

        /// <summary>
        /// Cleared by the DatabasePath setter so that the next database call checks the schema of
        /// the possibly new file. ValidateDatabase sets it again when it finishes.
        /// </summary>
        protected static bool sIsValidated = false;

        public SQLiteDataProvider()
        {
            // The lock keeps two instances built at the same time from both reading the
            // configuration and from racing on the shared path and connection string.
            lock (_syncObject)
            {
                // Only the first instance in the process reads SQLiteDBPath from this module's
                // configuration section. A missing setting yields "" and so the default folder.
                if (_defaultDBPath == null)
                {
                    _defaultDBPath = "";

                    using (Configuration.ConfigurationSection section = Configuration.GetSection(ModuleGUID, true))
                    {
                        _defaultDBPath = section.GetString("SQLiteDBPath", "");
                    }
                }

                // Assigning the property instead of the field rebuilds the connection string and
                // clears sIsValidated. Every new instance therefore triggers one fresh schema
                // check on its first database call.
                DatabasePath = _defaultDBPath;
            }
        }

        public DataSet GetSettings()
        {
            return Configuration.GetSection(ModuleGUID, true).BuildDataSet(false);
        }

        public void SetSettings(DataSet pSettings)
        {
            Configuration.GetSection(ModuleGUID, false).UpdateFromDataSet(ref pSettings, false);
        }

        public string ModuleFullName
        {
            get { return "SQLite DataProvider"; }
        }

        public string ModuleShortName
        {
            get { return "SFSQLiteDP"; }
        }

        public Guid ModuleGUID
        {
            // The same identifier is the configuration section key that the constructor and
            // GetSettings/SetSettings use, so a different value would read and write a different
            // section.
            get { return new Guid("{0F7BF885-12CA-44bf-ACCE-B0A59DB39D4C}"); }
        }

        public string ModuleDescription
        {
            get { return "SQLite Data Provider"; }
        }


        #endregion

        public string DatabaseName
        {
            // Setting the name does not rebuild _defaultConnectionString. Assign DatabasePath
            // afterwards, even to its current value, for the new file to be used.
            set { _dbName = value; }
            get { return _dbName; }
        }

        public string DatabasePath
        {
            set
            {
                // The assigned value becomes the shared directory for all instances, not only this
                // one.
                _defaultDBPath = value;
                string path = null;

                // Example: an empty path with the default name gives
                // Configuration.InstallationPath combined with db\SQLite\sem.dat. A directory D
                // gives D combined with sem.dat.
                if (_defaultDBPath.Length == 0)
                {
                    path = Path.Combine(Configuration.InstallationPath, @"db\SQLite\" + DatabaseName);
                }
                else
                {
                    path = Path.Combine(_defaultDBPath, DatabaseName);
                }

                // busy_timeout=5000 makes SQLite wait up to five seconds on a locked file before a
                // statement fails. Because of this, callers can share the file with other
                // connections without failing at once on contention.
                _defaultConnectionString = string.Format("URI=file:{0},version=3,busy_timeout=5000", path);
                // Forces the next database call to run ValidateDatabase against the file the new
                // string points to.
                sIsValidated = false;
            }
            get { return _defaultDBPath; }
        }

        /// <summary>
        /// Together with _retrySleepTime this allows 10 open attempts and at most nine 500 ms
        /// pauses, roughly 4.5 seconds, before OpenConnection gives up.
        /// </summary>
        private const int _retriesAtOpen = 10;
        private const int _retrySleepTime = 500;

        /// <summary>
        /// Returns a connection on which OpenConnection has tried to call Open. If every attempt
        /// failed, the connection comes back unopened and no exception is raised here, so the
        /// failure shows up on the caller's first command and is published by the caller's catch.
        /// </summary>
        private IDbConnection CreateConnection()
        {
            SqliteConnection conn = new SqliteConnection(_defaultConnectionString);
            OpenConnection(ref conn);
            return conn;
        }

        /// <summary>
        /// Retries Open up to _retriesAtOpen times. The counter starts at 10 and the loop condition
        /// decrements it before testing, so the body runs for tries 10 down to 1 and at most ten
        /// attempts are made.
        /// </summary>
        private void OpenConnection(ref SqliteConnection conn)
        {
            int tries = _retriesAtOpen;
            do
            {
                try
                {
                    conn.Open();
                }
                catch (Exception)
                {
                    // No pause follows the last failed attempt. Example: on the tenth failure
                    // tries is 1, so tries - 1 is 0 and the method returns at once instead of
                    // sleeping another 500 ms.
                    if (tries - 1 > 0)
                    {
                        try
                        {
                            // Any exception from the sleep is swallowed so that an interrupted
                            // wait still leads to the next attempt.
                            Thread.Sleep(_retrySleepTime);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // In a do-while, continue jumps to the condition, so the counter still drops
                    // and the loop ends after the tenth failure instead of spinning.
                    continue;
                }
                // Leaves the loop after the first successful Open without using up further
                // attempts.
                break;
            }
            while (--tries > 0);
        }

        #region Implementation of IDataProvider

        /// <summary>
        /// Per user group cache of statistics totals from before today, held in
        /// GlobalStatisticsCache and stamped with the day it was built in Timestamp.
        /// ArchivedTimeStamp is static and records the day ArchiveStatistics last ran, shared by
        /// every group and instance.
        /// </summary>
        private class StatisticsContainer
        {
            public PeriodicalStatisticsEx GlobalStatisticsCache = null;
            public DateTime Timestamp = DateTime.MinValue;

            public static DateTime ArchivedTimeStamp = DateTime.MinValue;
        }

        /// <summary>
        /// Codes stored in the typeID column of the Configuration table by SetConfigurationValue
        /// and read back by GetConfigurationValue and GetConfigurationKey. The numbers are
        /// persisted, so existing members must keep their values.
        /// </summary>
        private enum DataType : byte
        {
            String = 0,
            StringArray = 1,
            Int16 = 2,
            Int32 = 3,
            Int64 = 4,
            NULL = 5,
            Single = 6,
            Double = 7,
            Boolean = 8,
        }

        /// <summary>
        /// Column names of the Statistic counters. They are spliced into UPDATE statements through
        /// GetField and used to read result columns by name, so they must match the table's column
        /// names.
        /// </summary>
        private const string FIELD_PROCESSED = @"processed";
        private const string FIELD_BLOCKED = @"blocked";
        private const string FIELD_IGNORED = @"ignored";
        private const string FIELD_USERBLOCKED = @"userBlocked";
        private const string FIELD_USERUNBLOCKED = @"userUnBlocked";

        /// <summary>
        /// Maps a user group id to its StatisticsContainer. Entries are created on demand by the
        /// public GetPeriodStatistics overload and dropped by ClearCache and Dispose.
        /// </summary>
        private readonly HybridDictionary _globalStatCache = new HybridDictionary();

        private StringFormatter _stringFormatter = new StringFormatter();


        #region Statistics

        /// <summary>
        /// Builds three ranked lists for one user group and date range: users by processed count
        /// for the busiest filter, users by blocked count and users by ignored count. Each list is
        /// computed in temp tables and then read in order. The result table holds them one after
        /// another, each row tagged with its list name.
        /// </summary>
        public TopListsEx GetPeriodTopStatistics(DateTime pStartDate, DateTime pEndDate, int count, int userGroupID)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            // Every statement starts as an empty string and is filled in the try block below.
            string topUser = "";
            string topBlocked = "";
            string topIgnored = "";

            string sqlTopCreatePopulateUserSQL = topUser;
            string sqlTopCreatePopulateBlockedSQL = topUser;
            string sqlTopCreatePopulateIgnoredSQL = topUser;

            string sqlTopMonitoredSQL = topUser;
            string sqlTopDropTablesUserSQL = topUser;

            string sqlTopBlockedSQL = topUser;
            string sqlTopDropTablesBlockedSQL = topUser;

            string sqlTopIgnoredSQL = topUser;
            string sqlTopDropTablesIgnoredSQL = topUser;

            try
            {
                // Both bounds are inclusive and are compared as file-time values. The blocked and
                // ignored statements convert the same dates again with the same function, so all
                // three lists cover the same range.
                long lStartTime = CommonFunc.ToFileTimeUtc(pStartDate);
                long lEndTime = CommonFunc.ToFileTimeUtc(pEndDate);

                // The processed list first finds the one filter with the highest processed total
                // for the group. It then ranks users by processed count for that filter. That
                // second step is limited to the same group.
                sqlTopCreatePopulateUserSQL =
                    string.Concat("CREATE TEMP TABLE tempstats (filterGUID VARCHAR(200), processed INTEGER);",
                                  "CREATE TEMP TABLE tempstats2 (uniqueID VARCHAR(200), processed INTEGER, filterGUID VARCHAR(200));",
                                  "CREATE TEMP TABLE tempstats3 (filterGUID VARCHAR(200), processed INTEGER);",
                                  "INSERT INTO tempstats3 SELECT filterGUID, SUM(processed) processed FROM Statistic ",
                                  "WHERE createtime >= '", lStartTime, "' AND createtime <= '", lEndTime,
                                  "' AND usergroupID=", userGroupID, " GROUP BY filterGUID;",
                                  "INSERT INTO tempstats SELECT filterGuid, processed FROM tempstats3 ORDER BY processed DESC LIMIT 1;",
                                  "INSERT INTO tempstats2 SELECT uniqueID, SUM(processed) AS processed, filterGUID FROM Statistic WHERE createtime >= '",
                                  lStartTime, "' AND createtime <= '", lEndTime,
                                  "' AND usergroupID=", userGroupID, " AND filterGUID IN (SELECT filterGUID FROM tempstats) GROUP BY uniqueID;");

                // A count of -1 drops the LIMIT and returns every ranked user. Any other value
                // becomes the LIMIT as it stands. Example: count 5 returns the five users with the
                // highest processed totals for the top filter.
                if (count != -1)
                {
                    sqlTopMonitoredSQL = string.Concat(
                        "SELECT uniqueID, processed FROM tempstats2 ORDER BY processed DESC LIMIT ", count, ";");
                }
                else
                {
                    sqlTopMonitoredSQL = "SELECT uniqueID, processed FROM tempstats2 ORDER BY processed DESC;";
                }

                // The drop statements are not run on their own. They are prepended to the next
                // phase's batch when it runs, because the blocked and ignored phases reuse the
                // name tempstats and creating a temp table that already exists fails.
                sqlTopDropTablesUserSQL = "DROP TABLE tempstats2;DROP TABLE tempstats3;DROP TABLE tempstats;";

                // Unlike the processed list, the blocked list sums over every filter in the group.
                // Example: a user with 4 blocked under one filter and 3 under another ranks with
                // 7.
                sqlTopCreatePopulateBlockedSQL = string.Concat(
                    "CREATE TEMP TABLE tempstats (uniqueId VARCHAR(200), blocked INTEGER);INSERT INTO tempstats SELECT uniqueId, SUM(blocked) FROM Statistic WHERE createtime >= '",
                    CommonFunc.ToFileTimeUtc(pStartDate), "' AND createtime <= '", CommonFunc.ToFileTimeUtc(pEndDate),
                    "' AND usergroupID=", userGroupID, " GROUP BY uniqueId;");

                if (count != -1)
                {
                    sqlTopBlockedSQL = string.Concat("SELECT uniqueId, blocked FROM tempstats ORDER BY blocked DESC LIMIT ",
                                                     count, ";");
                }
                else
                {
                    sqlTopBlockedSQL = "SELECT uniqueId, blocked FROM tempstats ORDER BY blocked DESC;";
                }

                sqlTopDropTablesBlockedSQL = "DROP TABLE tempstats;";

                // Same shape as the blocked phase, summing the ignored column. Its tempstats is
                // created after the blocked phase's one has been dropped.
                sqlTopCreatePopulateIgnoredSQL = string.Concat(
                    "CREATE TEMP TABLE tempstats (uniqueId VARCHAR(200), ignored INTEGER);INSERT INTO tempstats SELECT uniqueId, SUM(ignored) FROM Statistic WHERE createtime >= '",
                    CommonFunc.ToFileTimeUtc(pStartDate), "' AND createtime <= '", CommonFunc.ToFileTimeUtc(pEndDate),
                    "' AND usergroupID=", userGroupID, " GROUP BY uniqueId;");

                if (count != -1)
                {
                    sqlTopIgnoredSQL = string.Concat("SELECT uniqueId, ignored FROM tempstats ORDER BY ignored DESC LIMIT ",
                                                     count, ";");
                }
                else
                {
                    sqlTopIgnoredSQL = "SELECT uniqueId, ignored FROM tempstats ORDER BY ignored DESC;";
                }

                sqlTopDropTablesIgnoredSQL = "DROP TABLE tempstats;";
            }
            catch (Exception ex)
            {
                // An error while building the texts is logged at Medium level, and the method
                // still goes on to run whatever text was built.
                ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Medium);
            }

            lock (_syncObject)
            {
                // Rows for the three lists go into the same TopStatistics table in the order
                // Processed, Blocked, Ignored. Each row holds the user id, an empty second column,
                // the count and the list name.
                TopListsEx ds = new TopListsEx();

                // Top monitored system


                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();

                        // All phases run in one transaction on one connection. SQLite temp tables
                        // belong to the connection that created them, so each phase's create,
                        // select and drop must share it.
                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                // Fills tempstats3 with per-filter processed totals for the group
                                // and keeps the highest in tempstats with LIMIT 1. It then sums
                                // users under that single filter into tempstats2. Example: filter
                                // totals 300 and 200 select the first filter, and users are ranked
                                // only by their processed counts under it.
                                cmd.CommandText = sqlTopCreatePopulateUserSQL;
                                cmd.ExecuteNonQuery();
                                cmd.CommandText = sqlTopMonitoredSQL;

                                using (SqliteDataReader dr = cmd.ExecuteReader() as SqliteDataReader)
                                {
                                    while (dr.Read())
                                    {
                                        ds.TopStatistics.AddTopStatisticsRow(dr.GetString(0), "",
                                                                             dr.GetInt64(1), "Processed");
                                    }
                                    dr.Close();
                                }
                                // Removes the processed phase's three tables and creates the
                                // blocked phase's tempstats in one batch.
                                cmd.CommandText = sqlTopDropTablesUserSQL + sqlTopCreatePopulateBlockedSQL;
                                cmd.ExecuteNonQuery();
                                cmd.CommandText = sqlTopBlockedSQL;

                                using (SqliteDataReader dr = cmd.ExecuteReader() as SqliteDataReader)
                                {
                                    while (dr.Read())
                                    {
                                        ds.TopStatistics.AddTopStatisticsRow(dr.GetString(0), "",
                                                                             dr.GetInt64(1), "Blocked");
                                    }
                                    dr.Close();
                                }
                                // Same hand-over for the ignored phase: drop the blocked
                                // tempstats, then create and fill the new one.
                                cmd.CommandText = sqlTopDropTablesBlockedSQL + sqlTopCreatePopulateIgnoredSQL;
                                cmd.ExecuteNonQuery();
                                cmd.CommandText = sqlTopIgnoredSQL;

                                using (SqliteDataReader dr = cmd.ExecuteReader() as SqliteDataReader)
                                {
                                    while (dr.Read())
                                    {
                                        ds.TopStatistics.AddTopStatisticsRow(dr.GetString(0), "",
                                                                             dr.GetInt64(1), "Ignored");
                                    }
                                    dr.Close();
                                }
                                cmd.CommandText = sqlTopDropTablesIgnoredSQL;
                                cmd.ExecuteNonQuery();
                            }
                            // If any statement throws, Commit is skipped and the catch publishes
                            // the error. The rows read before the failure stay in ds, which is
                            // still returned.
                            transact.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                    // Marks every added row as unchanged, so callers that look at row state see a
                    // freshly loaded dataset.
                    ds.AcceptChanges();
                    return ds;
                }
            }
        }

        /// <summary>
        /// Convenience overload that always allows the per-group cached totals.
        /// </summary>
        public PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, int userGroupID)
        {
            return GetPeriodStatistics(pStartDate, pEndDate, true, userGroupID);
        }

        public PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, bool useCachedValues,
                                                          int userGroupID)
        {
            // A request counts as global only when it spans exactly MinValue to MaxValue. Only
            // such requests use the per-group cache, and any other range is queried directly.
            bool isGlobal = pStartDate == DateTime.MinValue && pEndDate == DateTime.MaxValue;

            if (useCachedValues)
            {
                // Creates the group's container on first use. A new container has Timestamp
                // MinValue, which makes the private overload build the cache.
                if (!_globalStatCache.Contains(userGroupID))
                {
                    _globalStatCache[userGroupID] = new StatisticsContainer();
                }

                // When the group's cache was built today, only today's rows still need reading, so
                // the start is moved to midnight today. The private overload then adds the cached
                // totals itself.
                if (isGlobal && ((StatisticsContainer)_globalStatCache[userGroupID]).Timestamp == DateTime.Today)
                {
                    pStartDate = DateTime.Today;
                }
            }

            return GetPeriodStatistics(pStartDate, pEndDate, isGlobal, useCachedValues, userGroupID);
        }

        /// <summary>
        /// Builds and runs one SQL query for a statistics dataset. It has two branches: the cached
        /// summary for global requests, and a per-day or per-hour breakdown for every other case.
        /// Archiving of old rows runs first, once per day.
        /// </summary>
        private PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate,
                                                           bool isGlobal, bool useCachedValues, int userGroupID)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                StringBuilder sSQL = new StringBuilder(256);

                try
                {
                    // Archiving runs at most once per calendar day for the whole process,
                    // triggered by the first statistics read of the day. It runs before the query,
                    // so the query already sees the compacted rows.
                    if (StatisticsContainer.ArchivedTimeStamp != DateTime.Today)
                    {
                        ArchiveStatistics();
                        StatisticsContainer.ArchivedTimeStamp = DateTime.Today;
                    }

                    // Summary branch: returns two rows, one carrying the cached history and one
                    // with today's live totals.
                    if (isGlobal && useCachedValues != false)
                    {
                        StatisticsContainer sc = _globalStatCache[userGroupID] as StatisticsContainer;

                        // A cache never built, or built on an earlier day, is rebuilt. The old
                        // dataset is disposed, the timestamp is set to today, and the history is
                        // loaded by a nested call before the live part is fetched by a second one.
                        if (sc.Timestamp == DateTime.MinValue || sc.Timestamp != DateTime.Today)
                        {
                            if (sc.GlobalStatisticsCache != null)
                            {
                                sc.GlobalStatisticsCache.Dispose();
                                sc.GlobalStatisticsCache = null;
                            }

                            // Setting the timestamp before the nested calls makes them pass the
                            // freshness test and go straight to the summary code below. The
                            // recursion therefore stops after one level.
                            sc.Timestamp = DateTime.Today;

                            // During this call GlobalStatisticsCache is still null, so its
                            // constant row carries zeros. Its live query, bounded by createtime up
                            // to yesterday with no start, supplies the history sums. The returned
                            // dataset becomes the cache.
                            sc.GlobalStatisticsCache = GetPeriodStatistics(DateTime.MinValue, DateTime.Today.AddDays(-1),
                                                                           true, true, userGroupID);

                            // This second nested call finds the cache just stored, adds up its
                            // rows and combines them with rows from today onward.
                            return GetPeriodStatistics(DateTime.Today, DateTime.MaxValue, true, true, userGroupID);
                        }

                        long totalProcessed = 0;
                        long totalBlocked = 0;
                        long totalIgnored = 0;
                        long totalUserBlocked = 0;
                        long totalUserUnblocked = 0;

                        // Every row in the cached dataset is added, whatever its date or filter.
                        // Each counter is read by column name and converted with invariant
                        // formatting.
                        if (sc.GlobalStatisticsCache != null)
                        {
                            foreach (DataRow dr in sc.GlobalStatisticsCache.StatisticsData.Rows)
                            {
                                totalProcessed += Convert.ToInt64(dr["processed"], System.Globalization.NumberFormatInfo.InvariantInfo);
                                totalBlocked += Convert.ToInt64(dr["blocked"], System.Globalization.NumberFormatInfo.InvariantInfo);
                                totalIgnored += Convert.ToInt64(dr["ignored"], System.Globalization.NumberFormatInfo.InvariantInfo);
                                totalUserBlocked += Convert.ToInt64(dr["userBlocked"], System.Globalization.NumberFormatInfo.InvariantInfo);
                                totalUserUnblocked += Convert.ToInt64(dr["userUnBlocked"], System.Globalization.NumberFormatInfo.InvariantInfo);
                            }
                        }

                        // Select <Date>, '<ALL>', <SUM AND GROUP BY Date>
                        sSQL.AppendFormat(
                                @"SELECT {0} AS createtime, '<all>' AS filterGUID, {1} AS processed, {2} AS blocked, {3} AS ignored, {4} AS userBlocked, {5} AS userUnblocked, {6} AS UserGroupID",
                                CommonFunc.ToFileTimeUtc(DateTime.Today.AddDays(-1)),
                                totalProcessed,
                                totalBlocked,
                                totalIgnored,
                                totalUserBlocked,
                                totalUserUnblocked,
                                userGroupID
                            );

                        // The first SELECT is a constant row dated yesterday carrying the cached
                        // totals. UNION adds a second row dated today, computed from the Statistic
                        // table.
                        sSQL.Append(" UNION ");
                        sSQL.Append("SELECT ");

                        sSQL.Append(
                                CommonFunc.ToFileTimeUtc(DateTime.Today)
                            );

                        // The inner query yields one row per filter. The outer query takes the
                        // largest per-filter processed total but sums the other counters. Example:
                        // filters with processed 10 and 8 and blocked 2 and 1 give processed 10
                        // and blocked 3.
                        sSQL.AppendFormat(
                                @" AS createtime, '<all>' AS filterGUID, MAX(t.processed) AS processed, SUM(t.blocked) AS blocked, SUM(t.ignored) AS ignored, SUM(t.userBlocked) AS userBlocked, SUM(t.userUnblocked) AS userUnblocked, {0} AS UserGroupID ",
                                userGroupID
                            );

                        // Per-filter sums from the Statistic table. The WHERE and GROUP BY
                        // filterGUID are appended after the conditions are built.
                        sSQL.Append(" FROM (SELECT SUM(processed) AS processed, SUM(blocked) AS blocked, SUM(ignored) AS ignored, SUM(userBlocked) AS userBlocked, SUM(userUnBlocked) AS userUnBlocked FROM statistic");

                        // apply rest of conditions - calculate only those values from midnight today

                        StringBuilder ss = new StringBuilder(64);

                        // Conditions are collected separately so that WHERE and the AND separators
                        // are only added when at least one condition applies. MinValue and
                        // MaxValue bounds add no condition.
                        if (pStartDate != DateTime.MinValue)
                        {
                            ss.AppendFormat(@"createtime>='{0}'", CommonFunc.ToFileTimeUtc(pStartDate));
                        }

                        if (pEndDate != DateTime.MaxValue)
                        {
                            ss.AppendFormat(@"{0}createtime<='{1}'", (ss.Length == 0) ? "" : " AND ",
                                            CommonFunc.ToFileTimeUtc(pEndDate));
                        }

                        // int.MinValue as the group id means all groups, so no group condition is
                        // added. This holds in both branches.
                        if (userGroupID != int.MinValue)
                        {
                            ss.AppendFormat(@"{0}UserGroupID={1}", (ss.Length == 0) ? "" : " AND ", userGroupID);
                        }

                        // Example: start today, end MaxValue and group 2 give " WHERE
                        // createtime>='<today>' AND UserGroupID=2 GROUP BY filterGUID) t;".
                        sSQL.AppendFormat("{0} GROUP BY filterGUID) t;", ss.Length == 0 ? "" : " WHERE " + ss.ToString());


                    }
                    else
                    {
                        // Breakdown branch: one row per stored day and filter, or per hour when
                        // the request covers exactly today.
                        sSQL.Append("SELECT createtime");

                        #region if (pStartDate == DateTime.Today)

                        // The hour column is selected only when the range runs from today's
                        // midnight to tomorrow's midnight. Example: that range returns one row per
                        // hour and filter, while today to MaxValue returns one row per day and
                        // filter.
                        if (pStartDate == DateTime.Today)
                        {
                            if (pEndDate == DateTime.Today.AddDays(1))
                            {
                                sSQL.Append(", hour");
                            }
                        }

                        #endregion

                        // The group id in the output is the requested value itself, so with
                        // int.MinValue every row carries int.MinValue even though rows from all
                        // groups are summed.
                        sSQL.AppendFormat(
                            @", filterGUID, SUM(processed) AS processed, SUM(blocked) AS blocked, SUM(ignored) AS ignored, SUM(userBlocked) AS userBlocked, SUM(userUnBlocked) AS userUnBlocked, {0} AS UserGroupID FROM Statistic",
                            userGroupID);

                        StringBuilder ss = new StringBuilder(128);

                        if (pStartDate > DateTime.MinValue)
                        {
                            ss.AppendFormat("createtime >= '{0}'", CommonFunc.ToFileTimeUtc(pStartDate));
                        }

                        if (pEndDate < DateTime.MaxValue)
                        {
                            ss.AppendFormat("{0}createtime <= '{1}'", (ss.Length != 0) ? " AND " : "",
                                            CommonFunc.ToFileTimeUtc(pEndDate));
                        }

                        if (userGroupID != int.MinValue)
                        {
                            ss.AppendFormat(@"{0}UserGroupID={1}", (ss.Length == 0) ? "" : " AND ", userGroupID);
                        }

                        sSQL.Append(ss.Length != 0 ? " WHERE " + ss.ToString() : "");
                        // The grouping must follow the same hour test as the select list above, or
                        // SQLite would group hourly rows into one day while still returning an
                        // hour column.
                        sSQL.Append(" GROUP BY createtime");

                        #region if (pStartDate == DateTime.Today)

                        if (pStartDate == DateTime.Today)
                        {
                            if (pEndDate == DateTime.Today.AddDays(1))
                            {
                                sSQL.Append(", hour");
                            }
                        }
                        #endregion

                        // With a single group the extra UserGroupID key changes nothing. With
                        // int.MinValue, rows are grouped by day and filter across all groups.
                        if (userGroupID != int.MinValue)
                        {
                            sSQL.Append(", filterGUID, UserGroupID;");
                        }
                        else
                        {
                            sSQL.Append(", filterGUID;");
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Medium);
                }

                PeriodicalStatisticsEx ds = new PeriodicalStatisticsEx();

                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();

                        using (IDbCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = sSQL.ToString();

                            using (SqliteDataReader dr = cmd.ExecuteReader() as SqliteDataReader)
                            {
                                // A single GLOBAL period row is added first, and every data row
                                // below links to Rows[0]. It is added even when the query returns
                                // nothing.
                                ds.PeriodStatistics.AddPeriodStatisticsRow("GLOBAL", "GLOBAL", "GLOBAL", "", userGroupID);
                                while (dr.Read())
                                {
                                    DateTime time =
                                        CommonFunc.FromFileTimeUtc(Convert.ToInt64(dr["createtime"]));

                                    // Nine columns means the hour column was selected: createtime,
                                    // hour, filterGUID, five counters and UserGroupID. The
                                    // day-level queries and the summary branch return eight.
                                    if (dr.FieldCount == 9)
                                    {
                                        // Example: createtime for a day plus hour 14 gives 14:00
                                        // on that day, so hourly rows carry distinct times.
                                        time = time.AddHours(Convert.ToInt32(dr["hour"]));
                                    }

                                    ds.StatisticsData.AddStatisticsDataRow(
                                        time,
                                        Convert.ToString(dr["filterGUID"]),
                                        Convert.ToInt64(dr[FIELD_PROCESSED]),
                                        Convert.ToInt64(dr[FIELD_BLOCKED]),
                                        Convert.ToInt64(dr[FIELD_IGNORED]),
                                        Convert.ToInt64(dr[FIELD_USERBLOCKED]),
                                        Convert.ToInt64(dr[FIELD_USERUNBLOCKED]),
                                        Convert.ToInt32(dr["userGroupID"]),
                                        ds.PeriodStatistics.Rows[0] as PeriodicalStatistics.PeriodStatisticsRow
                                        );
                                }
                            }
                        }
                        // The money saved ratio and currency symbol of the group's configuration
                        // go into a separate table so callers can convert counts. A failure here
                        // is published like a query failure.
                        IUserGroupConfiguration configuration = UserGroupConfiguration.GetUserGroupConfiguration(userGroupID);

                        ds.StatisticsConfiguration.AddStatisticsConfigurationRow(
                            configuration.MoneySaveRatio,
                            configuration.MoneySavedCurrencySymbol
                            );
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                    // Marks all rows unchanged before returning. On failure ds holds whatever was
                    // added before the exception.
                    ds.AcceptChanges();
                    return ds;
                }
            }
        }

        /// <summary>
        /// Compacts Statistic rows older than 30 days into one row per user, filter and group, with
        /// createtime 0 and hour 0. The work is done in one transaction: sum into a temp table,
        /// delete the originals, insert the sums and drop the temp table.
        /// </summary>
        private void ArchiveStatistics()
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();

                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                // Rows already archived have createtime 0, which is below the
                                // cutoff, so each run merges them with newly aged rows into one
                                // row again. Example: an archived row with processed 120 plus
                                // older daily rows with 30 become one row with 150. The INSERT has
                                // no column list, so it depends on the Statistic column order
                                // createtime, hour, uniqueID, filterGUID, counters, usergroupid.
                                cmd.CommandText =
                                    _stringFormatter.Format(
                                        "CREATE TEMP TABLE tempstats (uniqueID VARCHAR(200), filterGUID VARCHAR(200), processed INTEGER, blocked INTEGER, ignored INTEGER, userBlocked INTEGER, userUnBlocked INTEGER, usergroupID INTEGER);INSERT INTO tempstats SELECT uniqueID, filterGUID, SUM(processed), SUM(blocked), SUM(ignored), SUM(userBlocked), SUM(userUnblocked), usergroupID FROM Statistic WHERE createtime<{0} GROUP BY filterGUID, uniqueID, usergroupID;DELETE FROM statistic WHERE createtime<{0};INSERT INTO statistic SELECT 0,0, uniqueID, filterGUID, processed, blocked, ignored, userBlocked, userUnBlocked, usergroupid FROM tempstats;DROP TABLE tempstats;",
                                        CommonFunc.ToFileTimeUtc(DateTime.Today.AddDays(-30)));

                                // Start and end of the run are logged with the startup and
                                // shutdown activity types as informational events.
                                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adInformation,
                                                             "Archiving statistics begun");

                                cmd.ExecuteNonQuery();
                                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adShutdown, STATUS_TYPE.adInformation,
                                                             "Archiving statistics ended");
                            }
                            // If the batch fails, Commit is skipped, so the delete of the aged
                            // rows is not kept apart from the inserts that replace them.
                            transact.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one to a single counter for one user, filter and group in the current hour's row,
        /// creating the row when it does not exist. The row key is today's date as a file time, the
        /// current hour, the user id, the filter id and the group id.
        /// </summary>
        public void IncrementStatistics(STATISTICS_TYPE pStatisticsType, string pUniqueUserId, string pSenderSMTPEmail,
                                        string pFilterId, int userGroupID)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {

                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();

                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                // GetField picks the column from the event type, defaulting to
                                // processed. Example: a blocked event at 14:20 runs "UPDATE
                                // Statistic SET blocked=blocked+1" for the row of today, hour 14,
                                // this user, filter and group.
                                cmd.CommandText =
                                    _stringFormatter.Format(
                                        @"UPDATE Statistic SET {4}={4}+1 WHERE createtime='{0}' AND hour={1} AND uniqueID='{2}' AND filterGUID='{3}' AND usergroupid={5};",
                                        Convert.ToString(CommonFunc.ToFileTimeUtc(DateTime.Today)),
                                        Convert.ToString(DateTime.Now.Hour),
                                        EscapeDBString(pUniqueUserId), EscapeDBString(pFilterId),
                                        GetField(pStatisticsType),
                                        Convert.ToString(userGroupID));

                                // No updated row means this hour has no row yet, so one is
                                // inserted with 1 in the matching counter and 0 in the others.
                                if (cmd.ExecuteNonQuery() == 0)
                                {
                                    cmd.CommandText =
                                        _stringFormatter.Format(
                                            @"INSERT INTO Statistic (createtime, hour, uniqueID, filterGUID, processed, blocked, ignored, userBlocked, userUnBlocked, userGroupID) VALUES ('{0}',{1},'{2}','{3}',{4},{5},{6},{7},{8},{9});",
                                            CommonFunc.ToFileTimeUtc(DateTime.Today),
                                            DateTime.Now.Hour,
                                            EscapeDBString(pUniqueUserId),
                                            EscapeDBString(pFilterId),
                                            pStatisticsType == STATISTICS_TYPE.adProcessed ? 1 : 0,
                                            pStatisticsType == STATISTICS_TYPE.adBlocked ? 1 : 0,
                                            pStatisticsType == STATISTICS_TYPE.adIgnored ? 1 : 0,
                                            pStatisticsType ==
                                            STATISTICS_TYPE.adUserBlocked
                                                ? 1
                                                : 0,
                                            pStatisticsType ==
                                            STATISTICS_TYPE.adUserUnBlocked
                                                ? 1
                                                : 0,
                                            userGroupID
                                            );
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            // The update and the possible insert are committed together, so a
                            // failure does not leave the insert without its failed update.
                            transact.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps one message's results into a one-element batch so that it goes through the same
        /// code path as the batch overload.
        /// </summary>
        public void IncrementStatistics(string pUniqueUserId, string pSenderSMTPEmail, long mailSizeInBytes,
                                        ArrayList filterResults, int userGroupID)
        {
            StatisticsUpdateContainer[] suc = new StatisticsUpdateContainer[1];
            suc[0] = new StatisticsUpdateContainer(pUniqueUserId, pSenderSMTPEmail, mailSizeInBytes, filterResults,
                                                   userGroupID);

            IncrementStatistics(ref suc);
        }

        /// <summary>
        /// Records counters for a batch of messages in one transaction. For each filter result of
        /// each message, the filter's response is mapped to a counter and the current hour's row is
        /// updated or created.
        /// </summary>
        public void IncrementStatistics(ref StatisticsUpdateContainer[] statContainer)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }
            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    // just for debugging ---------
                    string sql = "";
                    // methodIndex and iteration are breadcrumbs published with any error.
                    // methodIndex is 1 before the loop, 2 while a filter entry is being handled, 3
                    // during an insert, 4 after a message and 6 before Commit. iteration counts
                    // filter entries seen, skipped ones included.
                    int methodIndex = 0;
                    int iteration = 0;

                    try
                    {
                        conn.Open();

                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                try
                                {
                                    methodIndex = 1;
                                    string filterGUID = null;
                                    STATISTICS_TYPE sType = STATISTICS_TYPE.adProcessed;
                                    FILTER_RESPONSE action = FILTER_RESPONSE.adUnknown;
                                    // The loop bounds are read once, so the array and each
                                    // message's result list must not change during the call.
                                    for (int idx = 0, eidx = statContainer.Length; idx != eidx; idx++)
                                    {
                                        StatisticsUpdateContainer suc = statContainer[idx];

                                        for (int idx2 = 0, eidx2 = suc.filterResults.Count; idx2 != eidx2; idx2++)
                                        {
                                            iteration++;

                                            methodIndex = 2;

                                            // Each entry's key is the filter id and its value is
                                            // that filter's response for the message. A value that
                                            // is not a FILTER_RESPONSE makes the cast throw and
                                            // the batch goes uncommitted.
                                            DictionaryEntry de = (DictionaryEntry)suc.filterResults[idx2];
                                            filterGUID = Convert.ToString(de.Key);
                                            action = (FILTER_RESPONSE)de.Value;

                                            // Unknown and Accept responses record nothing.
                                            // Unspecified counts as processed, Block and Delete
                                            // both count as blocked, and Ignore counts as ignored.
                                            // Any other value is skipped by default.
                                            switch (action)
                                            {
                                                case FILTER_RESPONSE.adUnknown:
                                                    continue;
                                                case FILTER_RESPONSE.adAccept:
                                                    continue;
                                                case FILTER_RESPONSE.adUnspecified:
                                                    sType = STATISTICS_TYPE.adProcessed;
                                                    break;
                                                case FILTER_RESPONSE.adBlock:
                                                    sType = STATISTICS_TYPE.adBlocked;
                                                    break;
                                                case FILTER_RESPONSE.adDelete:
                                                    sType = STATISTICS_TYPE.adBlocked;
                                                    break;
                                                case FILTER_RESPONSE.adIgnore:
                                                    sType = STATISTICS_TYPE.adIgnored;
                                                    break;
                                                default:
                                                    continue;
                                            }

                                            // Same update-then-insert pattern as the single-event
                                            // overload. The date and hour are read again for each
                                            // entry, so a batch running across the hour boundary
                                            // may write to two hourly rows.
                                            cmd.CommandText =
                                                _stringFormatter.Format(
                                                    "UPDATE Statistic SET {4}={4}+1 WHERE createtime='{0}' AND hour={1} AND uniqueID='{2}' AND filterGUID='{3}' and usergroupID={5};",
                                                    CommonFunc.ToFileTimeUtc(DateTime.Today),
                                                    DateTime.Now.Hour, EscapeDBString(suc.pUniqueUserId),
                                                    EscapeDBString(filterGUID), GetField(sType),
                                                    suc.userGroupID
                                                    );

                                            if (cmd.ExecuteNonQuery() == 0)
                                            {
                                                methodIndex = 3;

                                                cmd.CommandText =
                                                    _stringFormatter.Format(
                                                        @"INSERT INTO Statistic (createtime, hour, uniqueID, filterGUID, processed, blocked, ignored, userBlocked, userUnBlocked, userGroupID) VALUES ('{0}',{1},'{2}','{3}',{4},{5},{6},{7},{8},{9});",
                                                        CommonFunc.ToFileTimeUtc(DateTime.Today),
                                                        DateTime.Now.Hour,
                                                        EscapeDBString(suc.pUniqueUserId),
                                                        EscapeDBString(filterGUID),
                                                        sType == STATISTICS_TYPE.adProcessed
                                                            ? 1
                                                            : 0,
                                                        sType == STATISTICS_TYPE.adBlocked
                                                            ? 1
                                                            : 0,
                                                        sType == STATISTICS_TYPE.adIgnored
                                                            ? 1
                                                            : 0,
                                                        sType ==
                                                        STATISTICS_TYPE
                                                            .adUserBlocked
                                                            ? 1
                                                            : 0,
                                                        sType ==
                                                        STATISTICS_TYPE
                                                            .adUserUnBlocked
                                                            ? 1
                                                            : 0,
                                                        suc.userGroupID
                                                        );
                                                cmd.ExecuteNonQuery();
                                            }
                                        }
                                        methodIndex = 4;
                                    }
                                }
                                catch (Exception sqlex)
                                {
                                    // The error is passed on to the outer catch, which publishes
                                    // it with the breadcrumbs. Commit is then skipped, so none of
                                    // the batch's increments are kept.
                                    throw sqlex;
                                }
                            }

                            methodIndex = 6;
                            transact.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        // just for debugging ----------
                        NameValueCollection dic = new NameValueCollection(3);
                        dic.Add("methodIndex", Convert.ToString(methodIndex));
                        dic.Add("iteration", Convert.ToString(iteration));
                        dic.Add("sql", sql);
                        ExceptionManager.Publish(ex, dic);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch (Exception ex)
                        {
                            ExceptionManager.Publish(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every Statistic row of one user group, archived rows included, in one
        /// transaction. The totals cached in _globalStatCache are not touched here and last until
        /// ClearCache runs or the next day's rebuild.
        /// </summary>
        public void ClearGlobalStatistics(int userGroupID)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    string sql = "";
                    try
                    {
                        conn.Open();

                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                try
                                {
                                    sql = _stringFormatter.Format(
                                        "DELETE FROM Statistic WHERE userGroupID={0};", userGroupID);
                                    cmd.CommandText = sql;
                                    cmd.ExecuteNonQuery();
                                }
                                catch (Exception sqlex)
                                {
                                    throw sqlex;
                                }
                            }
                            transact.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        NameValueCollection dic = new NameValueCollection(3);
                        dic.Add("sql", sql);
                        ExceptionManager.Publish(ex, dic);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch (Exception ex)
                        {
                            ExceptionManager.Publish(ex);
                        }
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// Nothing to release, since each operation opens and closes its own connection.
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        /// Only makes sure the schema has been validated. Connections are still opened per
        /// operation.
        /// </summary>
        public void Open()
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }
        }

        #region UserStatistics

        /// <summary>
        /// Returns one user's statistics for a group id, by day and filter, or by hour when the
        /// range is exactly today. The period row takes the user id and group of the first returned
        /// row.
        /// </summary>
        public PeriodicalStatisticsEx GetPeriodUserStatistics(string pUniqueUserId, DateTime pStartDate,
                                                              DateTime pEndDate, int userGroupID)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }
            lock (_syncObject)
            {
                string sqlPeriodUserStatement = "";

                try
                {
                    // Exactly today's midnight to tomorrow's midnight selects the hourly query.
                    // Only today's rows are read there, since createtime must equal today.
                    if (pStartDate == DateTime.Today && pEndDate == DateTime.Today.AddDays(1))
                    {
                        sqlPeriodUserStatement =
                            "SELECT createtime, hour, uniqueId, filterGUID, SUM(processed) AS processed, SUM(blocked) AS blocked, SUM(ignored) AS ignored, SUM(userBlocked) AS userBlocked, SUM(userUnBlocked) AS userUnBlocked, userGroupID FROM Statistic";
                        sqlPeriodUserStatement += " WHERE uniqueId = '" + EscapeDBString(pUniqueUserId) + "' AND createtime = '" +
                                                  CommonFunc.ToFileTimeUtc(DateTime.Today) + "'";
                        // uniqueId is selected but not grouped. The WHERE clause fixes it to one
                        // value, so each group still has a single user id.
                        sqlPeriodUserStatement += " GROUP By createtime, hour, filterGUID, userGroupID";
                    }
                    else
                    {
                        sqlPeriodUserStatement = "SELECT createtime, uniqueId, filterGUID, SUM(processed) AS processed, SUM(blocked) AS blocked, SUM(ignored) AS ignored, SUM(userBlocked) AS userBlocked, SUM(userUnBlocked) AS userUnBlocked, userGroupID FROM Statistic";
                        sqlPeriodUserStatement += " WHERE uniqueId ='" + EscapeDBString(pUniqueUserId) + "'";

                        // MinValue and MaxValue bounds add no condition, so the full range reads
                        // every day stored for the user, archived rows included.
                        if (pStartDate > DateTime.MinValue)
                        {
                            sqlPeriodUserStatement += " AND createtime >= '" + CommonFunc.ToFileTimeUtc(pStartDate) + "'";
                        }

                        if (pEndDate < DateTime.MaxValue)
                        {
                            sqlPeriodUserStatement += " AND createtime <= '" + CommonFunc.ToFileTimeUtc(pEndDate) + "'";
                        }

                        sqlPeriodUserStatement += " GROUP By createtime, filterGUID, userGroupID";
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Medium);
                }
                PeriodicalStatisticsEx ds = new PeriodicalStatisticsEx();
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();
                        using (IDbCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = sqlPeriodUserStatement;

                            using (SqliteDataReader dr = cmd.ExecuteReader() as SqliteDataReader)
                            {
                                while (dr.Read())
                                {
                                    // The period row is created from the first data row. With no
                                    // rows, neither a period row nor data rows are added, while
                                    // the configuration row below is still added.
                                    if (ds.PeriodStatistics.Rows.Count == 0)
                                    {
                                        ds.PeriodStatistics.AddPeriodStatisticsRow(
                                            Convert.ToString(dr["uniqueId"]),
                                            "", "", "", Convert.ToInt32(dr["userGroupID"]));
                                    }

                                    // Ten columns means the hourly query ran, since it has hour in
                                    // addition to createtime, uniqueId, filterGUID, the five sums
                                    // and userGroupID. Otherwise no hours are added and each row
                                    // is dated at the stored day.
                                    ds.StatisticsData.AddStatisticsDataRow(
                                        CommonFunc.FromFileTimeUtc(Convert.ToInt64(dr["createtime"])).AddHours(dr.FieldCount == 10 ? Convert.ToInt32(dr["hour"]) : 0),
                                        Convert.ToString(dr["filterGUID"]),
                                        Convert.ToInt64(dr[FIELD_PROCESSED]),
                                        Convert.ToInt64(dr[FIELD_BLOCKED]),
                                        Convert.ToInt64(dr[FIELD_IGNORED]),
                                        Convert.ToInt64(dr[FIELD_USERBLOCKED]),
                                        Convert.ToInt64(dr[FIELD_USERUNBLOCKED]),
                                        Convert.ToInt32(dr["usergroupID"]),
                                        ds.PeriodStatistics.Rows[0] as PeriodicalStatistics.PeriodStatisticsRow
                                        );
                                }
                            }
                        }
                        // Uses the group id passed in, not the one found in the rows, to pick the
                        // money saved settings.
                        IUserGroupConfiguration configuration = UserGroupConfiguration.GetUserGroupConfiguration(userGroupID);

                        ds.StatisticsConfiguration.AddStatisticsConfigurationRow(
                            configuration.MoneySaveRatio,
                            configuration.MoneySavedCurrencySymbol
                            );
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                    ds.AcceptChanges();
                    return ds;
                }
            }
        }

        #endregion


        #region UserSettings

        /// <summary>
        /// Synchronized table keyed by user id. Each value is an array of StringDictionary, one per
        /// filter, in the order of the filter list used when it was filled. ClearUserSettings
        /// removes a user's entry.
        /// </summary>
        private readonly Hashtable _userSettingsCache = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// Returns one settings dictionary per filter in lFilterGUIDs, at matching positions.
        /// Results are cached per user, and a later call for the same user gets the cached array
        /// whatever list it passes.
        /// </summary>
        public StringDictionary[] GetUserSettings(string pUniqueUserId, ref StringCollection lFilterGUIDs)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }
            StringDictionary[] sdc = null;

            // The cache is checked under its own lock and outside _syncObject, so a cached read
            // never waits for database work.
            lock (_userSettingsCache.SyncRoot)
            {
                sdc = _userSettingsCache[pUniqueUserId] as StringDictionary[];
                if (sdc != null)
                {
                    return sdc;
                }
            }
            // Empty dictionaries are created up front so that a filter without stored settings
            // still gets one, and an empty filter list gives an empty array.
            sdc = new StringDictionary[lFilterGUIDs.Count];

            StringBuilder sb = new StringBuilder(128);
            for (int idx = 0, sidx = lFilterGUIDs.Count; idx != sidx; idx++)
            {
                string filterGUID = lFilterGUIDs[idx];
                sdc[idx] = new StringDictionary();
                if (sb.Length != 0)
                {
                    sb.Append(" UNION ");
                }
                // Each filter gets its own SELECT tagged with its list index as FldOrder, and the
                // SELECTs are joined by UNION. Example: filters A and B produce index 0 for A's
                // rows and 1 for B's. The filter comparison ignores case on both sides.
                sb.AppendFormat(
                    @"SELECT key, value, {0} AS FldOrder FROM UserSetting WHERE uniqueId = '{1}' AND LOWER(filterGuid)=LOWER('{2}')"
                    , idx, EscapeDBString(pUniqueUserId), EscapeDBString(filterGUID));
            }
            sb.Append(" ORDER BY FldOrder;");

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();

                        using (IDbCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = sb.ToString();
                            using (SqliteDataReader dr = cmd.ExecuteReader() as SqliteDataReader)
                            {
                                while (dr.Read())
                                {
                                    try
                                    {
                                        // The FldOrder column picks the target dictionary. A
                                        // duplicate key within one filter makes Add throw, and
                                        // that row is published with the full query text and
                                        // skipped, while the other rows still load.
                                        sdc[dr.GetInt32(2)].Add(dr.GetString(0), dr.GetString(1));
                                    }
                                    catch (Exception iooe)
                                    {
                                        ExceptionManager.Publish(new Exception(sb.ToString(), iooe));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // The array is cached even when the query failed, so a failed read is served from the
            // cache until ClearUserSettings removes it.
            lock (_userSettingsCache.SyncRoot)
            {
                _userSettingsCache[pUniqueUserId] = sdc;
            }

            return sdc;
        }

        /// <summary>
        /// Reads one filter's settings for a user directly from the database, without using or
        /// filling the per-user cache.
        /// </summary>
        public StringDictionary GetUserSettings(string pUniqueUserId, string pFilterGuid)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            StringDictionary sd = new StringDictionary();

            // The id is lowercased here and LOWER is applied in SQL as well, so stored ids of any
            // case match.
            pFilterGuid = pFilterGuid.ToLower();

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();

                        using (IDbCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = "SELECT key, value FROM UserSetting WHERE uniqueID = '" + EscapeDBString(pUniqueUserId) +
                                              "' AND LOWER(filterGuid)=LOWER('" + EscapeDBString(pFilterGuid) + "')";

                            using (SqliteDataReader dr = cmd.ExecuteReader() as SqliteDataReader)
                            {
                                while (dr.Read())
                                {
                                    try
                                    {
                                        // A duplicate key throws in Add and is ignored, so the
                                        // first value read for that key is kept.
                                        sd.Add(dr.GetString(0), dr.GetString(1));
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }

            return sd;
        }

        /// <summary>
        /// Replaces a user's settings for one filter. Old rows are deleted first in their own
        /// transaction, then every non-empty key is inserted in a second one. The lowercased filter
        /// id is what gets stored.
        /// </summary>
        public void SetUserSettings(string pUniqueUserId, string pFilterGuid, StringDictionary pSettings)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            pFilterGuid = pFilterGuid.ToLower();

            lock (_syncObject)
            {
                // ClearUserSettings also drops the user's cached settings array, so the next
                // GetUserSettings call reads the new values. It commits on its own, before any
                // insert runs.
                ClearUserSettings(pUniqueUserId, pFilterGuid);

                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();
                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            foreach (string key in pSettings.Keys)
                            {
                                // Empty keys are skipped and never stored.
                                if (key == "")
                                {
                                    continue;
                                }
                                using (IDbCommand cmd = conn.CreateCommand())
                                {
                                    // Keys and values pass through FormatDBString, which doubles
                                    // single quotes and throws on null. A null value therefore
                                    // ends the loop, and the inserts of this call are not
                                    // committed.
                                    cmd.CommandText =
                                        string.Format(
                                            @"INSERT INTO UserSetting (uniqueID, filterGUID, key, value) VALUES ('{0}','{1}','{2}','{3}')"
                                            , EscapeDBString(pUniqueUserId), EscapeDBString(pFilterGuid), FormatDBString(key),
                                            FormatDBString(pSettings[key]));
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            transact.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a user's settings for one filter, or for all filters when filterGUID is null.
        /// The user's cached settings array is always removed, whichever form is used.
        /// </summary>
        public void ClearUserSettings(string pUniqueUserId, string filterGUID)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            // The cache entry is dropped before the delete, under the cache's own lock.
            lock (_userSettingsCache.SyncRoot)
            {
                _userSettingsCache.Remove(pUniqueUserId);
            }

            // The delete compares filterGUID exactly, without LOWER, so it matches the lowercased
            // ids that SetUserSettings stores.
            if (filterGUID != null)
            {
                filterGUID = filterGUID.ToLower();
            }

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();

                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                if (filterGUID != null)
                                {
                                    cmd.CommandText =
                                        string.Format(
                                            @"DELETE FROM UserSetting WHERE uniqueID='{0}' AND filterGUID='{1}';",
                                            EscapeDBString(pUniqueUserId), EscapeDBString(filterGUID));
                                }
                                else
                                {
                                    cmd.CommandText =
                                        string.Format(@"DELETE FROM UserSetting WHERE uniqueID='{0}';", EscapeDBString(pUniqueUserId));
                                }
                                cmd.ExecuteNonQuery();
                            }
                            transact.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears every filter's settings for the user.
        /// </summary>
        public void ClearUserSettings(string pUniqueUserId)
        {
            ClearUserSettings(pUniqueUserId, null);
        }

        #endregion

        /// <summary>
        /// Joins array elements with the three-character separator "#¤^" for storage as one
        /// configuration string. Example: {"a", "b"} gives "a#¤^b", and an empty array gives "".
        /// </summary>
        private string ConvertFromStringArray(string[] variable)
        {
            StringBuilder sb = new StringBuilder(1024);
            foreach (string s in variable)
            {
                if (sb.Length != 0)
                {
                    sb.Append(@"#¤^");
                }
                sb.Append(s);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reverses ConvertFromStringArray by splitting on the same separator through
        /// CommonFunc.Split.
        /// </summary>
        private string[] ConvertToStringArray(string variable)
        {
            return CommonFunc.Split(variable, @"#¤^");
        }

        /// <summary>
        /// Forwards to the ref overload. The caller's string is not changed, because only the local
        /// copy is passed by reference.
        /// </summary>
        private string FormatDBString(string variable)
        {
            return FormatDBString(ref variable);
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, for example
        /// Ab'c becomes Ab''c. A null input throws NullReferenceException.
        /// </summary>
        private string FormatDBString(ref string variable)
        {
            return variable.Replace("'", "''");
        }

        /// <summary>
        /// Same quote doubling as FormatDBString, except that null becomes an empty string. A null
        /// id or value is therefore stored or matched as "".
        /// </summary>
        private string EscapeDBString(string variable)
        {
            return (variable == null) ? "" : variable.Replace("'", "''");
        }


        /// <summary>
        /// Runs validation without the forceNew flag. The two-argument overload does not read that
        /// flag.
        /// </summary>
        private void ValidateDatabase()
        {
            ValidateDatabase(false);
        }

        /// <summary>
        /// Brings the database file in line with the embedded schema and then applies data scripts
        /// for versions newer than the stored one. The flag is checked before and again inside the
        /// lock, so concurrent first calls validate only once.
        /// </summary>
        private void ValidateDatabase(bool forceNew)
        {
            if (sIsValidated)
            {
                return;
            }

            lock (_syncObject)
            {
                // A second check inside the lock stops a caller that waited while another thread
                // finished validation from running it again.
                if (sIsValidated)
                {
                    return;
                }

                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        // The expected schema comes from the embedded DBStructure.xml. If that
                        // resource is missing, the dataset is empty, so no tables are created or
                        // changed.
                        DBStructure ds = GetDatabaseStructure();
                        StringBuilder sSQLBuilder = new StringBuilder(1024);

                        // Get Existing tables from sqlite_master
                        StringDictionary existingTables = new StringDictionary();
                        {
                            conn.Open();

                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                // Lists every table with the CREATE statement SQLite stored for
                                // it. The statement text is what gets parsed for column names
                                // below.
                                cmd.CommandText = "SELECT tbl_name, sql FROM sqlite_master WHERE type='table';";

                                using (SqliteDataReader dr = cmd.ExecuteReader() as SqliteDataReader)
                                {
                                    DataView dv = new DataView(ds.TableSchema);

                                    while (dr.Read())
                                    {
                                        string str_tbl_name = dr.GetString(0);
                                        // Tables whose names start with sqlite_ belong to SQLite
                                        // itself and are left out of both the comparison and the
                                        // existing-table list.
                                        if (!str_tbl_name.StartsWith("sqlite_"))
                                        {
                                            string str_sql = dr.GetString(1);

                                            existingTables.Add(str_tbl_name, str_tbl_name);

                                            // Compare existing tables from sqlite_master with DBStructure.xml
                                            DBStructure.TableSchemaRow table = GetTable(ref dv, ref str_tbl_name);
                                            // A table present in the file but missing from the
                                            // schema XML gets null here and is left untouched.
                                            DBStructure.columnRow[] dbcolumns = (table != null) ? table.GetcolumnRows() : null;

                                            if (dbcolumns != null)
                                            {
                                                bool appendColumns = false;
                                                StringDictionary existingcolumns = new StringDictionary();

                                                // The column list is the text between the first '('
                                                // and the last ')' of the stored statement, split on
                                                // commas, each part read as name then type. Example:
                                                // "CREATE TABLE T (a INTEGER, b TEXT)" gives a with
                                                // INTEGER and b with TEXT.
                                                int idx1 = str_sql.IndexOf('(');
                                                int idx2 = str_sql.LastIndexOf(')');
                                                string columnstr = str_sql.Substring(idx1 + 1, idx2 - idx1 - 1);
                                                foreach (string str in columnstr.Split(','))
                                                {
                                                    string str2 = str.Trim();
                                                    string[] cols = str2.Split(' ');
                                                    // StringDictionary keeps keys in lower case, so the
                                                    // later check of schema column names ignores case.
                                                    existingcolumns.Add(cols[0], cols[1]);
                                                }
                                                // The table is rebuilt when any schema column is
                                                // missing. Columns that exist only in the file do
                                                // not trigger a rebuild, but a rebuild for another
                                                // reason drops them.
                                                foreach (DBStructure.columnRow column in dbcolumns)
                                                {
                                                    if (!existingcolumns.ContainsKey(column.name))
                                                    {
                                                        appendColumns = true;
                                                        break;
                                                    }
                                                }

                                                if (appendColumns)
                                                {
                                                    // Apppend missing columns sql here
                                                    BuildAppendColumnSQL(ref sSQLBuilder, ref str_tbl_name, ref dbcolumns,
                                                                         ref existingcolumns);

                                                    // Dropping and recreating the table removes its
                                                    // indexes, so every index listed for the table in
                                                    // the schema is created again after the rebuild SQL.
                                                    DBStructure.indexRow[] dbindices = table.GetindexRows();
                                                    if (dbindices.Length != 0)
                                                    {
                                                        foreach (DBStructure.indexRow dbindex in dbindices)
                                                        {
                                                            bool firstIndexColumn = false;
                                                            // Builds "CREATE INDEX name ON table (c1,c2);", with
                                                            // the flag adding a comma before every column after
                                                            // the first.
                                                            sSQLBuilder.AppendFormat("CREATE INDEX {0} ON {1} (", dbindex.name,
                                                                                     table.name);
                                                            foreach (DBStructure.idxcolumnRow idxcol in dbindex.GetidxcolumnRows())
                                                            {
                                                                sSQLBuilder.AppendFormat("{0}{1}", (firstIndexColumn ? "," : ""),
                                                                                         idxcol.name);
                                                                firstIndexColumn = true;
                                                            }
                                                            sSQLBuilder.Append(");");
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Create nonexisting tables
                        foreach (DBStructure.TableSchemaRow table in ds.TableSchema)
                        {
                            // Reused as the comma flag for the columns of the new table and then
                            // for each index's columns.
                            bool firstColumn = false;
                            // Tables in the schema that the file lacks are created with all their
                            // columns and indexes.
                            if (!existingTables.ContainsKey(table.name))
                            {
                                sSQLBuilder.AppendFormat("CREATE TABLE {0} (", table.name);
                                foreach (DBStructure.columnRow column in table.GetcolumnRows())
                                {
                                    sSQLBuilder.AppendFormat("{0}{1} {2}", (firstColumn ? "," : ""), column.name,
                                                             column.type);
                                    firstColumn = true;
                                }
                                sSQLBuilder.Append(");");

                                DBStructure.indexRow[] inxrows = table.GetindexRows();
                                if (!existingTables.ContainsKey(table.name) && inxrows.Length != 0)
                                {
                                    foreach (DBStructure.indexRow idxrow in inxrows)
                                    {
                                        firstColumn = false;
                                        sSQLBuilder.AppendFormat("CREATE INDEX {0} ON {1} (", idxrow.name, table.name);
                                        foreach (DBStructure.idxcolumnRow idxcol in idxrow.GetidxcolumnRows())
                                        {
                                            sSQLBuilder.AppendFormat("{0}{1}", (firstColumn ? "," : ""), idxcol.name);
                                            firstColumn = true;
                                        }
                                        sSQLBuilder.Append(");");
                                    }
                                }
                                // initSQL is only run when the table is newly created, so seed
                                // data is not inserted again into an existing table.
                                if (!table.IsinitSQLNull() && table.initSQL.Length != 0)
                                {
                                    sSQLBuilder.Append(table.initSQL);
                                    sSQLBuilder.Append(';');
                                }
                            }
                        }
                        // Execute schema sql script if there was differences between xml to sqlite
                        if (sSQLBuilder.Length != 0)
                        {
                            // All schema changes are sent as one batch. If it fails, the error is
                            // published at Important level and validation still goes on to the
                            // data scripts.
                            try
                            {
                                using (IDbCommand cmd = conn.CreateCommand())
                                {
                                    cmd.CommandText = sSQLBuilder.ToString();
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            catch (Exception ex)
                            {
                                ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Important);
                            }
                        }

                        // Execute database updata/init script if there was database update to apply.
                        using (IDbCommand cmd = conn.CreateCommand())
                        {
                            // The working directory is switched to the assembly folder while the
                            // scripts are read and run, then restored. An exception inside this
                            // block skips the restore.
                            string path = Environment.CurrentDirectory;
                            Environment.CurrentDirectory = Configuration.AssemblyPath;
                            // Scripts run in ascending version, then order within a version. The
                            // order column is named order, which the sort string uses as it
                            // stands.
                            DataView dv = new DataView(GetDatabaseData().query);
                            dv.Sort = "version, order";
                            foreach (DataRowView rv in dv)
                            {
                                // A dotted version becomes an integer by removing the dots.
                                // Example: "2.1.0" gives 210, and a stored "2.0.5" gives 205, so
                                // that script runs.
                                int version = Convert.ToInt32(Convert.ToString(rv["version"]).Replace(".", ""));
                                int order = Convert.ToInt32(rv["order"]);
                                string sql = Convert.ToString(rv["sql"]);

                                string command = Convert.ToString(rv["command"]);
                                // The stored version is read again for every script. A script that
                                // updates VersionInfo therefore changes which later scripts still
                                // run.
                                if (GetDatabaseVersion(conn) < version)
                                {
                                    // Scripts with empty SQL are skipped, and a failing script is
                                    // ignored silently so the remaining ones still run.
                                    if (sql.Length != 0)
                                    {
                                        try
                                        {
                                            cmd.CommandText = sql;
                                            cmd.ExecuteNonQuery();
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                            }
                            Environment.CurrentDirectory = path;
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
                // The flag is set even when steps above failed and were published. Validation is
                // not retried until DatabasePath is assigned again, which also happens when a new
                // instance is constructed.
                sIsValidated = true;
            }
        }

        /// <summary>
        /// Appends SQL that rebuilds tableName with the schema's columns while keeping the data of
        /// columns present in both. The existing data is copied into a temp table foo, the table is
        /// dropped and recreated, the shared columns are copied back, and foo is dropped.
        /// </summary>
        private void BuildAppendColumnSQL(ref StringBuilder sTableSQL, ref string tableName,
                                          ref DBStructure.columnRow[] crows, ref StringDictionary existingcolumns)
        {
            bool first = false;
            StringBuilder sExistingCols = new StringBuilder(128);
            StringBuilder sExistingCols2 = new StringBuilder(128);
            StringCollection existingColList = new StringCollection();

            // The first list keeps each existing column with its declared type for foo. The second
            // keeps only the names for the copy into foo.
            foreach (DictionaryEntry de in existingcolumns)
            {
                if (first)
                {
                    sExistingCols.Append(',');
                    sExistingCols2.Append(',');
                }
                else
                {
                    first = true;
                }

                sExistingCols.Append(de.Key);
                sExistingCols.Append(' ');
                sExistingCols.Append(de.Value);

                sExistingCols2.Append(de.Key);
                existingColList.Add(Convert.ToString(de.Key));
            }

            first = false;
            StringBuilder sNewCols = new StringBuilder(128);
            StringCollection newColList = new StringCollection();
            // The new column list, with names and types from the schema. The names are collected
            // in lower case for matching.
            foreach (DBStructure.columnRow crow in crows)
            {
                if (first)
                {
                    sNewCols.Append(',');
                }
                else
                {
                    first = true;
                }

                sNewCols.Append(crow.name);
                sNewCols.Append(' ');
                sNewCols.Append(crow.type);
                newColList.Add(crow.name.ToLower());
            }

            first = false;
            StringBuilder sams = new StringBuilder(128);
            // The shared column list: existing names whose lowercased form appears in the schema,
            // in the existing table's order. Example: existing a, b, x and schema a, b, c give
            // "a,b". x is dropped, and c keeps its column default in the copied rows.
            foreach (string str in existingColList)
            {
                if (newColList.Contains(str.ToLower()))
                {
                    if (first)
                    {
                        sams.Append(',');
                    }
                    else
                    {
                        first = true;
                    }
                    sams.Append(str);
                }
            }

            // The statements are appended in order and run later in the single schema batch, so a
            // failure anywhere in that batch is published once by ValidateDatabase.
            sTableSQL.AppendFormat("CREATE TEMP TABLE foo ({0});", sExistingCols.ToString());
            sTableSQL.AppendFormat("INSERT INTO foo SELECT {0} FROM {1};", sExistingCols2.ToString(), tableName);
            sTableSQL.AppendFormat("DROP TABLE {0};", tableName);
            sTableSQL.AppendFormat("CREATE TABLE {0} ({1});", tableName, sNewCols.ToString());
            // The same list serves as target columns and source columns, since foo kept the
            // existing names.
            sTableSQL.AppendFormat("INSERT INTO {0} ({1}) SELECT {2} FROM foo;", tableName, sams.ToString(), sams.ToString());
            sTableSQL.Append("DROP TABLE foo;");
        }

        /// <summary>
        /// Looks up a schema table's column rows by name through a new view over the TableSchema
        /// table.
        /// </summary>
        private DBStructure.columnRow[] GetTableColumns(ref DBStructure ds, ref string tableName)
        {
            DataView dv = new DataView(ds.TableSchema);
            return GetTableColumns(ref dv, ref tableName);
        }

        private DBStructure.columnRow[] GetTableColumns(ref DataView dv, ref string tableName)
        {
            // The view is filtered to rows named tableName and stays filtered after the call, so
            // callers that reuse the view must set a new filter each time. Returns null when the
            // name is not in the schema.
            dv.RowFilter = string.Format("name='{0}'", tableName);
            if (dv.Count != 0)
            {
                DBStructure.TableSchemaRow tableRow = ((DBStructure.TableSchemaRow)(((DataRowView)dv[0]).Row));
                return tableRow.GetcolumnRows();
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetTableColumns, but returns the table row itself so callers can also
        /// reach its indexes. Returns null for unknown names.
        /// </summary>
        private DBStructure.TableSchemaRow GetTable(ref DataView dv, ref string tableName)
        {
            dv.RowFilter = string.Format("name='{0}'", tableName);
            if (dv.Count != 0)
            {
                DBStructure.TableSchemaRow tableRow = ((DBStructure.TableSchemaRow)(((DataRowView)dv[0]).Row));
                return tableRow;
            }
            return null;
        }

        /// <summary>
        /// Loads the expected schema from the embedded resource DBStructure.xml. It is virtual so a
        /// subclass can supply another schema. Missing or unreadable XML yields an empty or partly
        /// filled dataset, with read errors published.
        /// </summary>
        protected virtual DBStructure GetDatabaseStructure()
        {
            DBStructure ds = new DBStructure();
            Assembly assem = Assembly.GetExecutingAssembly();
            Stream schemaStream = assem.GetManifestResourceStream("PellaLor.Enterprise.Data.SQLite.DBStructure.xml");
            if (schemaStream != null)
            {
                try
                {
                    XmlTextReader xr = new XmlTextReader(schemaStream);
                    // Setting XmlResolver to null stops the reader from fetching external DTDs or
                    // entities, so only the embedded text is read.
                    xr.XmlResolver = null;
                    ds.ReadXml(xr);
                    xr.Close();
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(ex);
                }
                finally
                {
                    schemaStream.Close();
                }
            }
            return ds;
        }

        /// <summary>
        /// Loads the versioned data scripts from the embedded resource DBData.xml in the same way,
        /// with the same fallback to an empty dataset.
        /// </summary>
        protected virtual DBData GetDatabaseData()
        {
            DBData ds = new DBData();
            Assembly assem = Assembly.GetExecutingAssembly();
            Stream schemaStream = assem.GetManifestResourceStream("PellaLor.Enterprise.Data.SQLite.DBData.xml");
            if (schemaStream != null)
            {
                try
                {
                    XmlTextReader xr = new XmlTextReader(schemaStream);
                    xr.XmlResolver = null;
                    ds.ReadXml(xr);
                    xr.Close();
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(ex);
                }
                finally
                {
                    schemaStream.Close();
                }
            }
            return ds;
        }

        /// <summary>
        /// Reads VersionInfo.version and turns "x.y.z" into an integer by removing the dots.
        /// Example: "1.2.3" gives 123. When the read or conversion fails, including an empty table,
        /// "0.0.0" is inserted and 0 is returned, so every data script with a higher version runs.
        /// </summary>
        private int GetDatabaseVersion(IDbConnection conn)
        {
            int ver = 0;
            using (IDbCommand cmd = conn.CreateCommand())
            {
                try
                {
                    cmd.CommandText = "SELECT version FROM VersionInfo;";
                    // With no row, ExecuteScalar returns null, Convert.ToString turns that into
                    // "", and converting "" to Int32 throws. That lands in the catch, which
                    // inserts the initial version.
                    ver = Convert.ToInt32(Convert.ToString(cmd.ExecuteScalar()).Replace(".", ""));
                }
                catch (Exception)
                {
                    try
                    {
                        // If even this insert fails, for example because the table is missing, 0
                        // is still returned.
                        cmd.CommandText = "INSERT INTO VersionInfo (version) VALUES ('0.0.0');";
                        cmd.ExecuteNonQuery();
                        ver = 0;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return ver;
        }

        private void EXPORT_REGISTRY_USERGROUP_SETTINGS(string[] cmdParams)
        {
        }



        /// <summary>
        /// Maps an event type to its Statistic column name. Types without their own case count as
        /// processed.
        /// </summary>
        private string GetField(STATISTICS_TYPE pStatisticsType)
        {
            switch (pStatisticsType)
            {
                case STATISTICS_TYPE.adBlocked:
                    return FIELD_BLOCKED;
                case STATISTICS_TYPE.adIgnored:
                    return FIELD_IGNORED;
                case STATISTICS_TYPE.adUserBlocked:
                    return FIELD_USERBLOCKED;
                case STATISTICS_TYPE.adUserUnBlocked:
                    return FIELD_USERUNBLOCKED;
                default:
                    return FIELD_PROCESSED;
            }
        }

        /// <summary>
        /// Rows of User joined with EmailAddress, one per address, filled by ReloadUserCache.
        /// Lookups load it lazily when it is still null.
        /// </summary>
        private DataSet mAllUsersCache = null;

        /// <summary>
        /// Replaces mAllUsersCache with a fresh read of all users and their addresses. Unlike most
        /// methods it does not call ValidateDatabase first.
        /// </summary>
        public void ReloadUserCache()
        {
            DataSet ds = new DataSet("UserCache");

            lock (_syncObject)
            {
                using (SqliteConnection conn = (SqliteConnection)CreateConnection())
                {
                    try
                    {
                        // The inner join returns one row per address, so a user with three
                        // addresses appears three times and a user without any address is missing
                        // from the cache.
                        using (SqliteDataAdapter sda = new SqliteDataAdapter((@"SELECT u.*, ea.email FROM User u, EmailAddress ea WHERE u.uniqueID=ea.uniqueID;"), conn))
                        {
                            sda.Fill(ds);
                        }
                        // The cache is replaced only after a successful fill. On failure the
                        // previous cache stays in place.
                        mAllUsersCache = ds;
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// UserGroupListEx filled by ReloadUserGroupCache and returned by GetUserGroups.
        /// </summary>
        private UserGroupListEx mUserGroupCache = null;

        /// <summary>
        /// Rebuilds the user group cache from the UserGroup table, replacing it only when the read
        /// succeeds.
        /// </summary>
        public void ReloadUserGroupCache()
        {
            UserGroupListEx ds = new UserGroupListEx();

            if (!sIsValidated)
            {
                ValidateDatabase();
            }
            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        // No explicit Open here, because CreateConnection has already tried to
                        // open the connection.
                        using (IDbCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText =
                                "SELECT ug.userGroupID, ug.name, ug.domains, ug.groups, ug.suspended, ug.deleted FROM UserGroup ug;";

                            using (SqliteDataReader dr = cmd.ExecuteReader() as SqliteDataReader)
                            {
                                ds.UserGroup.BeginLoadData();

                                while (dr.Read())
                                {
                                    // The reader columns map by position to group id, name,
                                    // domains, groups, suspended and deleted, matching the SELECT
                                    // list. NULL values in any of them make the typed getters
                                    // throw, and the error is published.
                                    ds.UserGroup.AddUserGroupRow(dr.GetInt32(0), dr.GetString(1), dr.GetString(2), dr.GetString(3), dr.GetInt32(4), dr.GetInt32(5));

                                }

                                ds.UserGroup.EndLoadData();
                                ds.UserGroup.AcceptChanges();
                            }
                        }
                        // Callers of GetUserGroups get this shared instance, so changes they make
                        // to it show up for later callers until the next reload.
                        mUserGroupCache = ds;
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        #endregion

        #region Implementation of ICaching

        /// <summary>
        /// Disposes and drops every cached statistics dataset, then reloads the user and user group
        /// caches from the database. The next global statistics request rebuilds its cache.
        /// </summary>
        public void ClearCache()
        {
            foreach (StatisticsContainer sc in _globalStatCache.Values)
            {
                if (sc.GlobalStatisticsCache != null)
                {
                    sc.GlobalStatisticsCache.Dispose();
                }
                sc.GlobalStatisticsCache = null;
            }

            _globalStatCache.Clear();
            ReloadUserCache();
            ReloadUserGroupCache();
        }

        /// <summary>
        /// Disposes cached statistics datasets and empties the cache. The database needs no
        /// cleanup, since each call closes its own connection.
        /// </summary>
        public void Dispose()
        {
            foreach (StatisticsContainer sc in _globalStatCache.Values)
            {
                if (sc != null && sc.GlobalStatisticsCache != null)
                {
                    sc.GlobalStatisticsCache.Dispose();
                    sc.GlobalStatisticsCache = null;
                }
            }
            _globalStatCache.Clear();
        }

        #endregion


        #region COMMON ================================================

        /// <summary>
        /// Reads the mailbox type from the user cache, falling back to adExchange when the user is
        /// not found or the lookup fails.
        /// </summary>
        public PellaLor.Enterprise.UserDirectory.MAILBOX_TYPE GetMailboxTypeById(string pUniqueUserID)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }
            MAILBOX_TYPE retVal = MAILBOX_TYPE.adExchange;
            lock (_syncObject)
            {
                // The cache is loaded on first use under the same lock, so concurrent callers do
                // not load it twice.
                if (mAllUsersCache == null)
                {
                    ReloadUserCache();
                }

                // The filter is DataTable expression syntax, where a doubled single quote also
                // stands for one quote, so EscapeDBString's output fits here too.
                string fltr = "uniqueID='" + EscapeDBString(pUniqueUserID) + "'";
                try
                {
                    DataRow[] rows = mAllUsersCache.Tables[0].Select(fltr);
                    if (rows.Length != 0)
                    {
                        // With several rows for one user, one per address, the first row is used.
                        // The stored number goes through short before the enum cast.
                        retVal = (PellaLor.Enterprise.UserDirectory.MAILBOX_TYPE)(short)Convert.ToInt32(rows[0]["mailboxType"]);
                    }
                }
                catch (Exception ex)
                {
                    NameValueCollection col = new NameValueCollection();
                    col.Add("SQL", fltr);
                    ExceptionManager.Publish(ex, col);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Builds a USER_STATE flag set from the cached user row: filter, toolbar and antivirus
        /// flags are added when their columns equal 1. A found user returns at once. Otherwise the
        /// flags start from adFilterDisabled and the configured defaults are added.
        /// </summary>
        public USER_STATE GetUserStateById(string pUniqueUserId)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }
            USER_STATE retVal = USER_STATE.adFilterDisabled;

            lock (_syncObject)
            {
                if (mAllUsersCache == null)
                {
                    ReloadUserCache();
                }

                string fltr = "uniqueID='" + EscapeDBString(pUniqueUserId) + "'";

                try
                {
                    DataRow[] rows = mAllUsersCache.Tables[0].Select(fltr);
                    if (rows.Length != 0)
                    {
                        // The unbox to int requires the column to hold Int32 values. Any other
                        // stored type throws, the error is published at Important level, and the
                        // configured defaults apply.
                        if (1 == (int)rows[0]["filterEnabled"])
                        {
                            retVal = (USER_STATE)((ushort)retVal | (ushort)USER_STATE.adFilterEnabled);
                        }

                        if (1 == (int)rows[0]["toolbarEnabled"])
                        {
                            retVal = (USER_STATE)((ushort)retVal | (ushort)USER_STATE.adToolbarEnabled);
                        }

                        if (1 == (int)rows[0]["antivirusEnabled"])
                        {
                            retVal = (USER_STATE)((ushort)retVal | (ushort)USER_STATE.adAntivirusEnabled);
                        }

                        return retVal;
                    }
                }
                catch (Exception ex)
                {
                    NameValueCollection col = new NameValueCollection();
                    col.Add("SQL", fltr);
                    ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Important, col);
                }
            }

            // Reached for unknown users and after lookup errors. Only the filtering and antivirus
            // defaults exist here, so the toolbar flag is never set on this path.
            if (Configuration.DefaultMailboxFilteringEnabled)
            {
                retVal = (USER_STATE)((ushort)retVal | (ushort)USER_STATE.adFilterEnabled);
            }

            if (Configuration.DefaultAntivirusFilteringEnabled)
            {
                retVal = (USER_STATE)((ushort)retVal | (ushort)USER_STATE.adAntivirusEnabled);
            }

            return retVal;
        }

        /// <summary>
        /// Same as GetUserStateById, but finds the user by address. Addresses are stored
        /// lowercased, so the input is lowercased before matching.
        /// </summary>
        public USER_STATE GetUserStateByEmail(string pEmail)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }
            USER_STATE retVal = USER_STATE.adFilterDisabled;

            lock (_syncObject)
            {
                if (mAllUsersCache == null)
                {
                    ReloadUserCache();
                }

                // When two users share an address, the first matching row decides.
                string fltr = "email='" + FormatDBString(pEmail.ToLower()) + "'";
                try
                {
                    DataRow[] rows = mAllUsersCache.Tables[0].Select(fltr);
                    if (rows.Length != 0)
                    {
                        if (1 == (int)rows[0]["filterEnabled"])
                        {
                            retVal = (USER_STATE)((int)retVal | (int)USER_STATE.adFilterEnabled);
                        }

                        if (1 == (int)rows[0]["toolbarEnabled"])
                        {
                            retVal = (USER_STATE)((int)retVal | (int)USER_STATE.adToolbarEnabled);
                        }

                        if (1 == (int)rows[0]["antivirusEnabled"])
                        {
                            retVal = (USER_STATE)((int)retVal | (int)USER_STATE.adAntivirusEnabled);
                        }

                        return retVal;
                    }
                }
                catch (Exception ex)
                {
                    NameValueCollection col = new NameValueCollection();
                    col.Add("SQL", fltr);
                    ExceptionManager.Publish(ex, col);
                }
            }

            if (Configuration.DefaultMailboxFilteringEnabled)
            {
                retVal = (USER_STATE)((ushort)retVal | (ushort)USER_STATE.adFilterEnabled);
            }

            if (Configuration.DefaultAntivirusFilteringEnabled)
            {
                retVal = (USER_STATE)((ushort)retVal | (ushort)USER_STATE.adAntivirusEnabled);
            }

            return retVal;
        }

        /// <summary>
        /// Returns the user id that owns an address, or "" when none matches or the lookup fails.
        /// </summary>
        public string GetUserUniqueIdByEmail(string pEmail)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }
            string retVal = "";

            lock (_syncObject)
            {
                if (mAllUsersCache == null)
                {
                    ReloadUserCache();
                }

                string fltr = "email='" + FormatDBString(pEmail.ToLower()) + "'";
                try
                {
                    DataRow[] rows = mAllUsersCache.Tables[0].Select(fltr);
                    if (rows.Length != 0)
                    {
                        retVal = rows[0]["uniqueId"].ToString();
                        return retVal;
                    }
                }
                catch (Exception ex)
                {
                    NameValueCollection col = new NameValueCollection();
                    col.Add("SQL", fltr);
                    ExceptionManager.Publish(ex, col);
                }
            }
            return "";
        }

        /// <summary>
        /// Deletes the user and reloads the user cache afterwards.
        /// </summary>
        public void DeleteUser(string pUniqueUserId)
        {
            DeleteUser(pUniqueUserId, true);
        }

        /// <summary>
        /// Removes the user's row, addresses and settings in one transaction. The cache reload runs
        /// after the lock is released, and bulk callers can pass false and reload once at the end.
        /// </summary>
        public void DeleteUser(string pUniqueUserId, bool reloadUserCache)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    string sql = "";
                    try
                    {
                        conn.Open();

                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                // The same escaped id is used in all three statements, so they
                                // either all run or, on failure, none is committed.
                                cmd.CommandText = _stringFormatter.Format(
                                    "DELETE FROM User WHERE uniqueID='{0}';DELETE FROM EmailAddress WHERE uniqueID='{0}';DELETE FROM UserSetting WHERE uniqueID='{0}';",
                                    EscapeDBString(pUniqueUserId));
                                cmd.ExecuteNonQuery();

                            }
                            transact.Commit();
                        }

                    }
                    catch (Exception ex)
                    {
                        NameValueCollection dic = new NameValueCollection();
                        dic.Add("SQL", sql);
                        ExceptionManager.Publish(ex, dic);
                    }
                    finally
                    {
                        if (conn != null)
                        {
                            conn.Close();
                        }
                    }
                }
            }

            if (reloadUserCache)
            {
                ReloadUserCache();
            }
        }

        /// <summary>
        /// Returns the cached user's group id, or -1 when the user is unknown or the lookup fails.
        /// </summary>
        public int GetUserGroupIDById(string pUniqueUserId)
        {
            //	Return value of -1 indicates no user
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                if (mAllUsersCache == null)
                {
                    ReloadUserCache();
                }

                // FormatDBString throws on a null id. That exception happens outside the try and
                // reaches the caller, unlike lookup errors, which are published.
                string filter = "uniqueID='" + FormatDBString(ref pUniqueUserId) + "'";
                try
                {
                    DataRow[] rows = mAllUsersCache.Tables[0].Select(filter);
                    if (rows.Length != 0)
                    {
                        return Convert.ToInt32(rows[0]["usergroupID"]);
                    }
                }
                catch (Exception ex)
                {
                    NameValueCollection col = new NameValueCollection();
                    col.Add("SQL", filter);
                    ExceptionManager.Publish(ex, col);
                }
            }
            return -1;
        }

        /// <summary>
        /// Stores the three state flags for a user, creating the user row when none exists, then
        /// reloads the user cache while still holding the lock.
        /// </summary>
        public void SetUserState(string pUniqueUserId, USER_STATE pState)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    string sql = "";
                    try
                    {
                        conn.Open();

                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                // Each flag is 1 when its bit is set in pState. Example: a state
                                // with only adFilterEnabled writes filterEnabled=1,
                                // toolbarEnabled=0, antivirusEnabled=0.
                                sql = string.Format(
                                    "UPDATE User SET filterEnabled={0}, toolbarEnabled={1}, antivirusEnabled={2} WHERE uniqueID='{3}';",
                                    ((ushort)pState & (ushort)USER_STATE.adFilterEnabled) == (ushort)USER_STATE.adFilterEnabled ? "1" : "0",
                                    ((ushort)pState & (ushort)USER_STATE.adToolbarEnabled) == (ushort)USER_STATE.adToolbarEnabled ? "1" : "0",
                                    ((ushort)pState & (ushort)USER_STATE.adAntivirusEnabled) == (ushort)USER_STATE.adAntivirusEnabled ? "1" : "0",
                                    EscapeDBString(pUniqueUserId)
                                    );

                                cmd.CommandText = sql;

                                // No updated row means a new user. The insert sets only the id and
                                // the three flags, so mailboxType and usergroupID take their
                                // column defaults.
                                if (cmd.ExecuteNonQuery() == 0)
                                {
                                    cmd.CommandText =
                                        string.Format(
                                            "INSERT INTO User (uniqueID, filterEnabled, toolbarEnabled, antivirusEnabled) VALUES ('{0}', {1}, {2}, {3});",
                                            EscapeDBString(pUniqueUserId),
                                            ((ushort)pState & (ushort)USER_STATE.adFilterEnabled) == (ushort)USER_STATE.adFilterEnabled ? "1" : "0",
                                            ((ushort)pState & (ushort)USER_STATE.adToolbarEnabled) == (ushort)USER_STATE.adToolbarEnabled ? "1" : "0",
                                            ((ushort)pState & (ushort)USER_STATE.adAntivirusEnabled) == (ushort)USER_STATE.adAntivirusEnabled ? "1" : "0"
                                            );

                                    sql = cmd.CommandText;

                                    cmd.ExecuteNonQuery();
                                }
                            }
                            transact.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        NameValueCollection dic = new NameValueCollection();
                        dic.Add("SQL", sql);
                        ExceptionManager.Publish(ex, dic);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
                ReloadUserCache();
            }
        }

        /// <summary>
        /// Replaces all of a user's addresses with the given list, lowercased, in one batch, then
        /// reloads the user cache.
        /// </summary>
        public void SetUserEmails(string pUniqueUserId, string[] emailAddresses)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    string sql = "";
                    try
                    {
                        conn.Open();
                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                StringBuilder sb = new StringBuilder(256);
                                // The old addresses are deleted in the same statement batch as the
                                // inserts, so a failed insert leaves the old set in place when the
                                // transaction is not committed.
                                sb.AppendFormat(@"DELETE FROM EmailAddress WHERE uniqueID='{0}';", EscapeDBString(pUniqueUserId));

                                foreach (string emailAddress in emailAddresses)
                                {
                                    sb.AppendFormat(@"INSERT INTO EmailAddress (email, uniqueID) VALUES ('{0}','{1}');",
                                                    FormatDBString(emailAddress.ToLower()), EscapeDBString(pUniqueUserId));
                                }
                                sql = sb.ToString();
                                cmd.CommandText = sql;
                                cmd.ExecuteNonQuery();
                            }
                            transact.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        NameValueCollection dic = new NameValueCollection();
                        dic.Add("SQL", sql);
                        ExceptionManager.Publish(ex, dic);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
                ReloadUserCache();
            }
        }

        /// <summary>
        /// Saves all users and reloads the user cache once afterwards.
        /// </summary>
        public void SaveUsers(IUser[] users)
        {
            SaveUsers(users, true);
        }

        /// <summary>
        /// Writes every user inside one transaction on one connection. Each user's errors are
        /// caught and published inside the private SetUserInformation, so a failing user does not
        /// stop the others and the transaction is still committed.
        /// </summary>
        public void SaveUsers(IUser[] users, bool reloadUserCache)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }
            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();
                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            for (int idx = 0, sidx = users.Length; idx != sidx; idx++)
                            {
                                SetUserInformation(users[idx], conn);
                            }
                            transact.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
                if (reloadUserCache)
                {
                    ReloadUserCache();
                }
            }
        }

        /// <summary>
        /// Saves one user and reloads the user cache.
        /// </summary>
        public void SetUserInformation(IUser user)
        {
            SetUserInformation(user, true);
        }

        /// <summary>
        /// Runs the private writer inside a transaction. Errors inside that writer are published by
        /// it, so this catch mainly sees connection and transaction failures.
        /// </summary>
        public void SetUserInformation(IUser user, bool reloadUserCache)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }
            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    string sql = "";
                    try
                    {
                        conn.Open();
                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            SetUserInformation(user, conn);
                            transact.Commit();
                        }

                    }
                    catch (Exception ex)
                    {
                        NameValueCollection dic = new NameValueCollection(3);
                        dic.Add("sql", sql);
                        ExceptionManager.Publish(ex, dic);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }

                if (reloadUserCache)
                {
                    ReloadUserCache();
                }
            }
        }

        /// <summary>
        /// Upserts the user's row with flags, mailbox type and group, then replaces the user's
        /// addresses with lowercased copies of SMTPAdddresses. It runs on the caller's connection
        /// and transaction and publishes its own errors with the last SQL text.
        /// </summary>
        private void SetUserInformation(IUser user, IDbConnection connection)
        {
            string sql = "";
            try
            {
                using (IDbCommand cmd = connection.CreateCommand())
                {
                    // Booleans become 1 or 0 and the mailbox type is stored as its short value.
                    // Example: a user with filter on, toolbar off and antivirus on writes 1, 0, 1.
                    sql = _stringFormatter.Format(
                        @"UPDATE User SET filterEnabled={0}, toolbarEnabled={1}, antivirusEnabled={2}, mailboxType={3}, usergroupID={4} WHERE uniqueID='{5}';",
                        user.FilterEnabled ? "1" : "0", user.ToolbarEnabled ? "1" : "0", user.AntivirusEnabled ? "1" : "0", (short)user.MailboxType, user.UserGroupID, EscapeDBString(user.UniqueID));

                    cmd.CommandText = sql;

                    // No updated row means the user is new, so all six columns are inserted.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        cmd.CommandText = string.Format(
                            "INSERT INTO User (uniqueID, filterEnabled, toolbarEnabled, antivirusEnabled, mailboxType, usergroupID) VALUES ('{0}', {1}, {2}, {3}, {4}, {5});",
                            EscapeDBString(user.UniqueID), user.FilterEnabled ? "1" : "0", user.ToolbarEnabled ? "1" : "0", user.AntivirusEnabled ? "1" : "0", (short)user.MailboxType, user.UserGroupID
                            );

                        sql = cmd.CommandText;

                        cmd.ExecuteNonQuery();
                    }

                    StringBuilder sb = new StringBuilder(256);
                    // Deleting first and inserting every address in one batch keeps the stored set
                    // equal to the user's list. An empty list leaves the user with no addresses,
                    // and the user then drops out of the joined user cache.
                    sb.AppendFormat("DELETE FROM EmailAddress WHERE uniqueID='{0}';", EscapeDBString(user.UniqueID));

                    foreach (string s in user.SMTPAdddresses)
                    {
                            sb.AppendFormat("INSERT INTO EmailAddress (email, uniqueID) VALUES ('{0}','{1}');", FormatDBString(s.ToLower()), EscapeDBString(user.UniqueID));
                    }

                    sql = sb.ToString();
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                NameValueCollection dic = new NameValueCollection(3);
                dic.Add("sql", sql);
                ExceptionManager.Publish(ex, dic);
            }
        }

        /// <summary>
        /// Lists each user id in the cache once. The cache has one row per address, so duplicates
        /// are skipped with a linear Contains check.
        /// </summary>
        public System.Collections.Specialized.StringCollection GetAllUniqueIDs()
        {
            StringCollection tmpColl = new StringCollection();
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                if (mAllUsersCache == null)
                {
                    ReloadUserCache();
                }

                string id;
                foreach (DataRow dr in mAllUsersCache.Tables[0].Rows)
                {
                    id = dr["uniqueID"].ToString();
                    if (!tmpColl.Contains(id))
                    {
                        tmpColl.Add(id);
                    }
                }
            }
            return tmpColl;
        }

        /// <summary>
        /// Returns whether administration access is enabled for a directory group. A null id
        /// returns adAdministrationDisabled without touching the database, and so does a missing
        /// row.
        /// </summary>
        public GROUP_STATE GetADGroupStateByID(string uniqueGroupID)
        {
            GROUP_STATE retVal = GROUP_STATE.adAdministrationDisabled;

            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            if (uniqueGroupID != null)
            {

                lock (_syncObject)
                {
                    using (IDbConnection conn = CreateConnection())
                    {
                        try
                        {
                            conn.Open();

                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                cmd.CommandText =
                                    string.Format(
                                        "SELECT administrationAccess FROM ActiveDirectoryGroup WHERE uniqueID='{0}';",
                                        EscapeDBString(uniqueGroupID));

                                using (SqliteDataReader dr = cmd.ExecuteReader() as SqliteDataReader)
                                {
                                    while (dr.Read())
                                    {
                                        // With more than one matching row, the last one read
                                        // decides. A stored 0 means disabled and any other value
                                        // means enabled.
                                        retVal = dr.GetInt32(0) == 0 ? GROUP_STATE.adAdministrationDisabled : GROUP_STATE.adAdministrationEnabled;
                                    }
                                    dr.Close();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionManager.Publish(ex);
                        }
                        finally
                        {
                            try
                            {
                                conn.Close();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Upserts a directory group's access flag, name, group and domain. A state whose numeric
        /// value is 0 is stored as 0 and any other state as 1.
        /// </summary>
        public void SetADGroupState(string pUniqueGroupID, string name, GROUP_STATE state, string group, string domain)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();

                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                StringBuilder sb = new StringBuilder(128);
                                // The update runs first. The insert only runs when no row has the
                                // id, so repeated calls keep a single row per group.
                                sb.AppendFormat(
                                    "UPDATE ActiveDirectoryGroup SET administrationAccess={0}, name='{1}', groupName='{2}', domainName='{3}' WHERE uniqueID='{4}';",
                                    ((ushort)state == 0) ? 0 : 1, EscapeDBString(name), EscapeDBString(group), EscapeDBString(domain), EscapeDBString(pUniqueGroupID));

                                cmd.CommandText = sb.ToString();

                                if (cmd.ExecuteNonQuery() == 0)
                                {
                                    sb.Length = 0;
                                    sb.Append(
                                        "INSERT INTO ActiveDirectoryGroup (uniqueID, name, administrationAccess, groupName, domainName) VALUES ");
                                    sb.AppendFormat("('{0}', '{1}', {2}, '{3}', '{4}');", EscapeDBString(pUniqueGroupID), EscapeDBString(name),
                                                    ((ushort)state == 0) ? 0 : 1, EscapeDBString(group), EscapeDBString(domain));

                                    cmd.CommandText = sb.ToString();

                                    cmd.ExecuteNonQuery();
                                }
                            }
                            transact.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        #endregion


        #region Trusted_SenderFilter

        /// <summary>
        /// Counts another message from an address, inserting it with a count of 1 and the given
        /// first-seen time when it is new. The received time is only used on insert and never
        /// replaces an existing first-seen time.
        /// </summary>
        public void TrustedSenderFilter_AppendEmailAddress(ref string emailAddress, ref DateTime receivedTimeStamp)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();

                        // The caller's string is replaced through ref with the lowercased,
                        // quote-doubled form. Example: "Ab'c" comes back as "ab''c", and callers
                        // reusing it will see the escaped text.
                        emailAddress = FormatDBString(emailAddress.ToLower());

                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                StringBuilder sb = new StringBuilder(128);
                                sb.AppendFormat(
                                    "UPDATE TrustedSenderFilter_EmailAddress SET receivedCount=receivedCount+1 WHERE email='{0}';",
                                    emailAddress);

                                cmd.CommandText = sb.ToString();

                                if (cmd.ExecuteNonQuery() == 0)
                                {
                                    sb.Length = 0;
                                    sb.Append(
                                        "INSERT INTO TrustedSenderFilter_EmailAddress (email, receivedCount, firstReceivedTimestamp) VALUES ");
                                    // The timestamp is stored as a file-time number, the same
                                    // encoding the statistics tables use.
                                    sb.AppendFormat("('{0}', {1}, '{2}');", emailAddress, 1,
                                                    CommonFunc.ToFileTimeUtc(receivedTimeStamp));

                                    cmd.CommandText = sb.ToString();

                                    cmd.ExecuteNonQuery();
                                }
                            }
                            transact.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the address row, matching it lowercased and quote-doubled. The caller's string
        /// is not changed here, unlike in the append method.
        /// </summary>
        public void TrustedSenderFilter_RemoveEmailAddress(ref string emailAddress)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();
                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                cmd.CommandText =
                                    string.Format(
                                        @"DELETE FROM TrustedSenderFilter_EmailAddress WHERE email='{0}';",
                                        FormatDBString(emailAddress.ToLower()));
                                cmd.ExecuteNonQuery();
                            }
                            transact.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the count and first-seen time for an address into the ref parameters and returns
        /// true when a row exists. Without a row the ref values are left as passed and false is
        /// returned. Any read error is published and false is returned.
        /// </summary>
        public Boolean Trusted_SenderFilter_GetEmailData(ref string emailAddress, ref int count,
                                                         ref DateTime receivedTimestamp)
        {
            bool retVal = false;
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();
                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                cmd.CommandText =
                                    string.Format(
                                        "SELECT email, receivedCount, firstReceivedTimestamp FROM TrustedSenderFilter_EmailAddress WHERE email='{0}';"
                                        ,
                                        FormatDBString(emailAddress.ToLower()));

                                using (SqliteDataReader dr = cmd.ExecuteReader() as SqliteDataReader)
                                {
                                    // Only the first row is used, and the loop ends right after
                                    // filling the outputs.
                                    while (dr.Read())
                                    {
                                        count = dr.GetInt32(1);
                                        receivedTimestamp = (DateTime)dr[2];

                                        retVal = true;
                                        break;
                                    }
                                    dr.Close();
                                }
                            }
                            transact.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                        retVal = false;
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return retVal;
        }

        #endregion


        #region SerialKeyModel

        /// <summary>
        /// Stores a serial key in upper case and in grouped form with its type. Keys without dashes
        /// get one inserted after every five characters.
        /// </summary>
        public void AddSerialKey(string serialKey, SERIALKEY_TYPE serialKeyType)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();

                        serialKey = serialKey.ToUpper();
                        if (serialKey.IndexOf('-') == -1)
                        {
                            // Each Insert counts the dashes added before it. Example:
                            // "AAAAABBBBBCCCCCDDDDDEEEEE" becomes "AAAAA-BBBBB-CCCCC-DDDDD-EEEEE".
                            // A key shorter than 20 characters makes Insert throw, and the error
                            // is published.
                            serialKey = serialKey.Insert(5, "-").Insert(11, "-").Insert(17, "-").Insert(23, "-");
                        }

                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                cmd.CommandText =
                                    string.Format(@"INSERT INTO SerialKey (serialKey, serialKeyType) VALUES ('{0}', {1});",
                                                  EscapeDBString(serialKey), Convert.ToInt32(serialKeyType));
                                cmd.ExecuteNonQuery();
                            }
                            transact.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns every stored serial key with its type in a one-table DataSet named SerialKeys.
        /// On a read error the table holds the rows read so far.
        /// </summary>
        public DataSet GetSerialKeys()
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            DataSet retVal = new DataSet();
            {
                DataTable dt = retVal.Tables.Add("SerialKeys");
                dt.BeginInit();

                dt.Columns.Add("serialKey", Type.GetType("System.String"));
                dt.Columns.Add("serialKeyType", Type.GetType("System.Int32"));

                dt.EndInit();
                dt.BeginLoadData();

                lock (_syncObject)
                {
                    using (IDbConnection conn = CreateConnection())
                    {
                        try
                        {
                            conn.Open();

                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                cmd.CommandText = "SELECT serialKey, serialKeyType FROM SerialKey;";

                                using (SqliteDataReader dr = cmd.ExecuteReader() as SqliteDataReader)
                                {
                                    while (dr.Read())
                                    {
                                        DataRow r = dt.NewRow();

                                        r[0] = dr.GetString(0);
                                        r[1] = dr.GetInt32(1);

                                        dt.Rows.Add(r);
                                    }
                                    dr.Close();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionManager.Publish(ex);
                        }
                        finally
                        {
                            try
                            {
                                conn.Close();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                dt.EndLoadData();
                dt.AcceptChanges();
            }

            return retVal;
        }

        #endregion


        #region Security
        // Get/Set the RSA parameters used to generate the signature and to verify it.

        public RSAParameters GetRSAParameters()
        {
            // On first use a 1024-bit key pair, including the private parts, is created, stored
            // and then returned.
            RSAParameters rsParams = new RSAParameters();

            // The value and the failure flag are read together under the lock, since
            // _semSettingReadFailed belongs to the instance and any other GetSEMSetting call would
            // overwrite it.
            string keys;
            bool readFailed;
            lock (_syncObject)
            {
                keys = GetSEMSetting("pk");
                readFailed = _semSettingReadFailed;
            }

            if (keys == null || keys.Length == 0)
            {
                // An empty result caused by a failed read throws instead of generating a key pair,
                // so a stored pair that could not be read is not replaced by a new one.
                if (readFailed)
                {
                    throw new InvalidOperationException("The stored RSA parameters could not be read.");
                }

                // Only reached when no value is stored, or the stored value is empty. The new
                // pair, private parts included, is saved through SetRSAPameters before it is
                // returned.
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);
                rsParams = rsa.ExportParameters(true);
                SetRSAPameters(rsParams);

                return rsParams;
            }

            // The stored value holds eight hex fields separated by '~' in the order D, DP, DQ,
            // Exponent, InverseQ, Modulus, P, Q, the same order SetRSAPameters writes. Fewer
            // fields make the indexing throw to the caller.
            string[] keyArr = keys.Split('~');

            rsParams.D = CommonFunc.ConvertHexStringToBytes(keyArr[0]);
            rsParams.DP = CommonFunc.ConvertHexStringToBytes(keyArr[1]);
            rsParams.DQ = CommonFunc.ConvertHexStringToBytes(keyArr[2]);
            rsParams.Exponent = CommonFunc.ConvertHexStringToBytes(keyArr[3]);
            rsParams.InverseQ = CommonFunc.ConvertHexStringToBytes(keyArr[4]);
            rsParams.Modulus = CommonFunc.ConvertHexStringToBytes(keyArr[5]);
            rsParams.P = CommonFunc.ConvertHexStringToBytes(keyArr[6]);
            rsParams.Q = CommonFunc.ConvertHexStringToBytes(keyArr[7]);

            return rsParams;
        }

        /// <summary>
        /// Encodes each RSA component as hex and joins them with '~', then stores the result under
        /// the setting name "pk". The component order must match the parsing in GetRSAParameters.
        /// </summary>
        public void SetRSAPameters(RSAParameters rsaParams)
        {
            StringBuilder sb = new StringBuilder(1024 * 2);
            sb.Append(CommonFunc.ConvertBytesToHexString(rsaParams.D));
            sb.Append('~');
            sb.Append(CommonFunc.ConvertBytesToHexString(rsaParams.DP));
            sb.Append('~');
            sb.Append(CommonFunc.ConvertBytesToHexString(rsaParams.DQ));
            sb.Append('~');
            sb.Append(CommonFunc.ConvertBytesToHexString(rsaParams.Exponent));
            sb.Append('~');
            sb.Append(CommonFunc.ConvertBytesToHexString(rsaParams.InverseQ));
            sb.Append('~');
            sb.Append(CommonFunc.ConvertBytesToHexString(rsaParams.Modulus));
            sb.Append('~');
            sb.Append(CommonFunc.ConvertBytesToHexString(rsaParams.P));
            sb.Append('~');
            sb.Append(CommonFunc.ConvertBytesToHexString(rsaParams.Q));

            // SetSEMSetting replaces any earlier value, so only one stored pair exists at a time.
            SetSEMSetting("pk", sb.ToString());
        }

        #endregion


        #region User Account

        /// <summary>
        /// Returns a one-row UserAccount table with the username, password and domain settings,
        /// each read by its own GetSEMSetting call.
        /// </summary>
        public DataSet GetUserAccountCredentials()
        {
            DataSet retVal = new DataSet();
            {
                DataTable r = retVal.Tables.Add("UserAccount");
                r.BeginInit();

                r.Columns.Add("username", System.Type.GetType("System.String"));
                r.Columns.Add("password", System.Type.GetType("System.String"));
                r.Columns.Add("domain", System.Type.GetType("System.String"));

                r.EndInit();

                DataRow dr = r.NewRow();

                dr[0] = GetSEMSetting("username");
                dr[1] = GetSEMSetting("password");
                dr[2] = GetSEMSetting("domain");

                r.BeginLoadData();
                r.Rows.Add(dr);
                r.EndLoadData();
                r.AcceptChanges();
            }

            return retVal;
        }

        /// <summary>
        /// Stores the three values as separate settings, each in its own transaction, so a failure
        /// partway leaves earlier ones written.
        /// </summary>
        public void SetUserAccountCredentials(string username, string password, string domain)
        {
            SetSEMSetting("username", username);
            SetSEMSetting("password", password);
            SetSEMSetting("domain", domain);
        }



        /// <summary>
        /// Set by GetSEMSetting when its last read failed, as opposed to finding no row.
        /// </summary>
        private bool _semSettingReadFailed = false;

        /// <summary>
        /// Returns a named setting's value, or null when no row exists or the read fails.
        /// _semSettingReadFailed is true only in the failure case, which lets callers tell a
        /// missing setting from an unreadable one.
        /// </summary>
        public string GetSEMSetting(string name)
        {
            string str = null;

            if (!sIsValidated)
            {
                ValidateDatabase();
            }
            lock (_syncObject)
            {
                // The flag is reset under the lock at the start of every call, so it always
                // describes this call's read.
                _semSettingReadFailed = false;
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();
                        using (IDbCommand cmd = conn.CreateCommand())
                        {
                            try
                            {
                                cmd.CommandText = string.Format("SELECT value FROM SEMSettings WHERE name='{0}';",
                                                                EscapeDBString(name));
                                object tmp = cmd.ExecuteScalar();
                                // ExecuteScalar returns null when no row matches, which leaves str
                                // null and the flag false.
                                if (tmp != null)
                                {
                                    str = Convert.ToString(tmp);
                                }
                            }
                            catch (Exception)
                            {
                                // A failed query is not published here. Only the flag records it,
                                // unlike the connection failure below.
                                str = null;
                                _semSettingReadFailed = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                        str = null;
                        _semSettingReadFailed = true;
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Replaces a named setting by deleting and inserting in one transaction, so at most one
        /// row per name exists after a successful call. A null value is stored as an empty string.
        /// </summary>
        public void SetSEMSetting(string name, string value)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();
                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                cmd.CommandText =
                                    string.Format(
                                        "DELETE FROM SEMSettings WHERE name='{0}';INSERT INTO SEMSettings (name, value) VALUES ('{0}', '{1}');",
                                        EscapeDBString(name), EscapeDBString(value));
                                cmd.ExecuteNonQuery();
                            }
                            transact.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns every notification entry with address, setting and group id in a table named
        /// NotificationEntities.
        /// </summary>
        public DataSet GetNotificationEntities()
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            DataSet retVal = new DataSet();
            {
                DataTable dt = retVal.Tables.Add("NotificationEntities");
                dt.BeginInit();

                dt.Columns.Add("email", Type.GetType("System.String"));
                dt.Columns.Add("notificationSetting", Type.GetType("System.Int32"));
                dt.Columns.Add("userGroupID", Type.GetType("System.Int32"));


                dt.EndInit();
                dt.BeginLoadData();

                lock (_syncObject)
                {
                    using (IDbConnection conn = CreateConnection())
                    {
                        try
                        {
                            conn.Open();

                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                cmd.CommandText =
                                    "SELECT email, notificationSetting, userGroupID FROM Notification;";

                                using (SqliteDataReader dr = cmd.ExecuteReader() as SqliteDataReader)
                                {
                                    while (dr.Read())
                                    {
                                        DataRow r = dt.NewRow();

                                        r[0] = dr.GetString(0);
                                        r[1] = dr.GetInt32(1);
                                        r[2] = dr.GetInt32(2);

                                        dt.Rows.Add(r);
                                    }
                                    dr.Close();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionManager.Publish(ex);
                        }
                        finally
                        {
                            try
                            {
                                conn.Close();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                dt.EndLoadData();
                dt.AcceptChanges();
            }

            return retVal;
        }

        /// <summary>
        /// Replaces all notification entries with the rows of the first table in ds, read by
        /// position as address, setting and group id. The delete and inserts run as one batch
        /// inside a transaction.
        /// </summary>
        public void SetNotificationEntities(DataSet ds)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();
                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                StringBuilder sb = new StringBuilder(256);
                                sb.Append(@"DELETE FROM Notification;");
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    sb.AppendFormat(
                                        @"INSERT INTO Notification (email, notificationSetting, userGroupID) VALUES ('{0}', {1}, {2});",
                                        FormatDBString(dr[0].ToString()),
                                        Convert.ToInt32(dr[1]),
                                        Convert.ToInt32(dr[2]));
                                }
                                cmd.CommandText = sb.ToString();
                                cmd.ExecuteNonQuery();
                            }
                            transact.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        #region Log

        /// <summary>
        /// Adds a log entry without a user id, stored as an empty string.
        /// </summary>
        public void InsertLogEntry(DateTime createtime, int logType, string logtxt)
        {
            InsertLogEntry(createtime, logType, logtxt, null);
        }

        /// <summary>
        /// Inserts one log row with the time as a file-time number, its type, the text with single
        /// quotes doubled and the user id or "".
        /// </summary>
        public void InsertLogEntry(DateTime createtime, int logType, string logtxt, string userID)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();
                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                StringBuilder sb = new StringBuilder(256);

                                sb.AppendFormat("INSERT INTO Log (createtime, type, logtext, userID) VALUES ('{0}', {1}, '{2}', '{3}');",
                                                CommonFunc.ToFileTimeUtc(createtime),
                                                logType,
                                                logtxt.Replace("'", "''"),
                                                (userID == null) ? "" : EscapeDBString(userID));
                                cmd.CommandText = sb.ToString();
                                cmd.ExecuteNonQuery();
                            }
                            transact.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns every log row of one type through a data adapter. The rows land in the table the
        /// adapter creates in the DataSet named Log.
        /// </summary>
        public DataSet GetLogEntries(int logType)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            DataSet ds = new DataSet("Log");

            lock (_syncObject)
            {
                using (SqliteConnection conn = (SqliteConnection)CreateConnection())
                {
                    try
                    {
                        using (SqliteDataAdapter sda = new SqliteDataAdapter((@"SELECT l.createtime, l.type, l.logtext, l.userID FROM Log l WHERE l.type=" + logType + ";"), conn))
                        {
                            sda.Fill(ds);
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Deletes every log row of the given type in one transaction.
        /// </summary>
        public void ClearLog(int logType)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();
                        using (IDbTransaction transact = conn.BeginTransaction())
                        {
                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                StringBuilder sb = new StringBuilder(64);

                                sb.AppendFormat(
                                    @"DELETE FROM Log WHERE type={0};",
                                    logType);
                                cmd.CommandText = sb.ToString();
                                cmd.ExecuteNonQuery();
                            }
                            transact.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Builds a DataSet with one table per configuration key, or per key starting with the
        /// given text when includeSubKeys is set. Each table has one column per value name and a
        /// single row of values. It returns null when nothing matches or on error, and it does not
        /// call ValidateDatabase.
        /// </summary>
        public DataSet GetConfigurationKey(string key, bool includeSubKeys)
        {
            DataSet ds = null;
            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();
                        DataTable dt = null;
                        Dictionary<string, StringCollection> dataColumns = new Dictionary<string, StringCollection>();

                        using (IDbCommand cmd = conn.CreateCommand())
                        {
                            // Only rows with sequenceID 0 are read here, so each name appears once
                            // even when its value is stored in several chunks. LIKE with the
                            // trailing % matches every key that begins with the given text.
                            if (includeSubKeys)
                            {
                                cmd.CommandText =
                                    _stringFormatter.Format(
                                        "SELECT key, name, typeID FROM Configuration WHERE key LIKE '{0}%' AND sequenceID=0 ORDER BY key;",
                                        EscapeDBString(key));
                            }
                            else
                            {
                                cmd.CommandText =
                                    _stringFormatter.Format(
                                        "SELECT key, name, typeID FROM Configuration WHERE key='{0}' AND sequenceID=0;",
                                        EscapeDBString(key));
                            }

                            using (SqliteDataReader dr = cmd.ExecuteReader() as SqliteDataReader)
                            {
                                string nkey = null;
                                while (dr.Read())
                                {
                                    if (ds == null)
                                    {
                                        ds = new DataSet();
                                    }

                                    string lhs = dr.GetString(0);

                                    // A new table starts whenever the key changes. The ORDER BY
                                    // key on the subkey query keeps each key's rows together,
                                    // since meeting a key a second time would add a table with an
                                    // existing name and throw.
                                    if (lhs != nkey)
                                    {
                                        if (dt != null)
                                        {
                                            dt.EndInit();
                                            dt.AcceptChanges();
                                        }
                                        dt = ds.Tables.Add(lhs);
                                        dt.BeginInit();

                                        nkey = lhs;
                                        dataColumns[lhs] = new StringCollection();
                                    }

                                    string name = dr.GetString(1);
                                    // The stored type picks the column type. Only Int16, Int32,
                                    // Int64, String and Boolean names get a column, and names
                                    // stored with other type codes are left out of both the table
                                    // and the row.
                                    DataType typ = (DataType)(byte)dr.GetInt16(2);
                                    switch (typ)
                                    {
                                        case DataType.Int16:
                                            dt.Columns.Add(name, typeof(System.Int16));
                                            dataColumns[lhs].Add(name);
                                            break;
                                        case DataType.Int32:
                                            dt.Columns.Add(name, typeof(System.Int32));
                                            dataColumns[lhs].Add(name);
                                            break;
                                        case DataType.Int64:
                                            dt.Columns.Add(name, typeof(System.Int64));
                                            dataColumns[lhs].Add(name);
                                            break;
                                        case DataType.String:
                                            dt.Columns.Add(name, typeof(System.String));
                                            dataColumns[lhs].Add(name);
                                            break;
                                        case DataType.Boolean:
                                            dt.Columns.Add(name, typeof(System.Boolean));
                                            dataColumns[lhs].Add(name);
                                            break;
                                    }

                                }
                                dr.Close();

                                if (dt != null)
                                {
                                    dt.EndInit();
                                    dt.AcceptChanges();
                                }
                            }

                        }

                        // One row per table is filled by reading each value in full through
                        // GetConfigurationValue on the same connection. A null value becomes
                        // DBNull.
                        if (ds != null)
                        {
                            foreach (string skey in dataColumns.Keys)
                            {
                                dt = ds.Tables[skey];
                                StringCollection sc = dataColumns[skey];
                                DataRow dr = dt.NewRow();
                                object s = null;
                                foreach (string o in sc)
                                {
                                    s = GetConfigurationValue(skey, o, conn);
                                    dr[o] = (s == null) ? DBNull.Value : s;
                                }
                                dt.BeginLoadData();
                                dt.Rows.Add(dr);
                                dt.EndLoadData();
                                dt.AcceptChanges();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // On error the partly built dataset is disposed and null is returned, so
                        // callers cannot tell a failure from a key without values.
                        if (ds != null)
                        {
                            ds.Dispose();
                            ds = null;
                        }
                        ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Medium);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Reads one value on its own connection, returning null on error or when no value is
        /// stored.
        /// </summary>
        public object GetConfigurationValue(string key, string name)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            object retVal = null;
            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();
                        retVal = GetConfigurationValue(key, name, conn);
                    }
                    catch (Exception ex)
                    {
                        retVal = null;
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Concatenates a value's chunks in sequenceID order and converts the text to the stored
        /// type. Example: chunks "12" and "34" of type Int32 give 1234. No rows give null, and so
        /// does the NULL type, whose stored text is ignored.
        /// </summary>
        private object GetConfigurationValue(string key, string name, IDbConnection connection)
        {
            object retVal = null;
            using (IDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = string.Format(
                    "SELECT value, sequenceID, typeID FROM Configuration WHERE key='{0}' AND name='{1}' ORDER BY sequenceID;",
                    EscapeDBString(key), EscapeDBString(name));

                using (SqliteDataReader dr = cmd.ExecuteReader() as SqliteDataReader)
                {
                    DataType typ = DataType.String;
                    StringBuilder sb = null;
                    while (dr.Read())
                    {
                        if (sb == null)
                        {
                            sb = new StringBuilder(128);
                        }
                        sb.Append(dr.GetString(0));
                        // The type code is taken from the last chunk read. SetConfigurationValue
                        // writes the same code on every chunk.
                        typ = (DataType)(byte)dr.GetInt16(2);
                    }
                    if (sb != null)
                    {
                        // A type code outside the enum matches no case and returns null. Single
                        // and Double use the current culture here, as Convert.ToString does when
                        // they are written.
                        switch (typ)
                        {
                            case DataType.String:
                                retVal = sb.ToString();
                                break;
                            case DataType.StringArray:
                                retVal = ConvertToStringArray(sb.ToString());
                                break;
                            case DataType.Int16:
                                retVal = Convert.ToInt16(sb.ToString());
                                break;
                            case DataType.Int32:
                                retVal = Convert.ToInt32(sb.ToString());
                                break;
                            case DataType.Int64:
                                retVal = Convert.ToInt64(sb.ToString());
                                break;
                            case DataType.NULL:
                                retVal = null;
                                break;
                            case DataType.Single:
                                retVal = Convert.ToSingle(sb.ToString());
                                break;
                            case DataType.Double:
                                retVal = Convert.ToDouble(sb.ToString());
                                break;
                            case DataType.Boolean:
                                retVal = Convert.ToBoolean(sb.ToString());
                                break;
                        }
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// Writes every column of every row of every table in data as values under the single key
        /// given, ignoring table names. A null DataSet does nothing, and the whole write is one
        /// transaction.
        /// </summary>
        public void SetConfigurationKey(string key, DataSet data)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }
            if (data != null)
            {
                lock (_syncObject)
                {
                    using (IDbConnection conn = CreateConnection())
                    {
                        try
                        {
                            conn.Open();
                            using (IDbTransaction transaction = conn.BeginTransaction())
                            {
                                foreach (DataTable dt in data.Tables)
                                {
                                    StringCollection columnList = new StringCollection();

                                    foreach (DataColumn dc in dt.Columns)
                                    {
                                        columnList.Add(dc.ColumnName);
                                    }

                                    foreach (DataRow dr in dt.Rows)
                                    {
                                        foreach (string s in columnList)
                                        {
                                            // Each value is deleted before it is written, so with
                                            // several rows the last row's value for a column is
                                            // the one kept.
                                            DeleteConfigurationValue(key, s, conn);
                                            SetConfigurationValue(key, s, dr[s], conn);
                                        }
                                    }
                                }
                                transaction.Commit();
                            }

                        }
                        catch (Exception ex)
                        {
                            ExceptionManager.Publish(ex);
                        }
                        finally
                        {
                            try
                            {
                                conn.Close();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces one value in a transaction by deleting all its chunks and writing the new ones.
        /// On error the key, name and value are published with the exception.
        /// </summary>
        public void SetConfigurationValue(string key, string name, object value)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();
                        using (IDbTransaction transaction = conn.BeginTransaction())
                        {
                            DeleteConfigurationValue(key, name, conn);
                            SetConfigurationValue(key, name, value, conn);
                            transaction.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        NameValueCollection coll = new NameValueCollection();
                        coll.Add("Key", key);
                        coll.Add("Name", name);
                        coll.Add("Value", Convert.ToString(value));
                        ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Medium, coll);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Encodes the value as text with a type code and inserts it in chunks of at most 1024
        /// characters, numbered from 0 by sequenceID. It runs on the caller's connection and
        /// expects the old chunks to be deleted already.
        /// </summary>
        private void SetConfigurationValue(string key, string name, object value, IDbConnection connection)
        {
            StringBuilder sb = null;
            using (IDbCommand cmd = connection.CreateCommand())
            {
                string stringValue = null;
                DataType type = DataType.String;
                // Null and DBNull are stored as the marker text "[NULL]" with the NULL type.
                // Reading ignores the text and returns null for that type.
                if (value == null || value is DBNull)
                {
                    type = DataType.NULL;
                    stringValue = "[NULL]";
                }
                else if (value is string)
                {
                    type = DataType.String;
                    stringValue = Convert.ToString(value);
                }
                else if (value is string[])
                {
                    type = DataType.StringArray;
                    stringValue = ConvertFromStringArray((string[])value);
                }
                else if (value is Int16)
                {
                    type = DataType.Int16;
                    stringValue = Convert.ToString(value);
                }
                else if (value is Int32)
                {
                    type = DataType.Int32;
                    stringValue = Convert.ToString(value);
                }
                else if (value is Int64)
                {
                    type = DataType.Int64;
                    stringValue = Convert.ToString(value);
                }
                else if (value is float)
                {
                    type = DataType.Single;
                    stringValue = Convert.ToString(value);
                }
                else if (value is double)
                {
                    type = DataType.Double;
                    stringValue = Convert.ToString(value);
                }
                else if (value is bool)
                {
                    type = DataType.Boolean;
                    stringValue = Convert.ToString(value);
                }
                else
                {
                    // Types without their own case are stored as their ToString text under the
                    // String type, so they come back as strings.
                    stringValue = Convert.ToString(value);
                }

                int seq = 0;
                int length = stringValue.Length;

                // An empty string still gets one row with sequenceID 0, so reading it returns ""
                // rather than null.
                if (length == 0)
                {
                    sb = new StringBuilder(128);
                    sb.AppendFormat(
                        "INSERT INTO Configuration (key, name, value, sequenceID, typeID) VALUES ('{0}','{1}','{2}',{3},{4});",
                        EscapeDBString(key),
                        EscapeDBString(name),
                        FormatDBString(stringValue),
                        seq,
                        (short)type);
                }
                else
                {
                    const int TEXTLENGTH = 1024;
                    int start = 0;
                    int substrLength = 0;

                    sb = new StringBuilder(length * 2);
                    while (start < length)
                    {
                        // Example: 2500 characters become chunks of 1024, 1024 and 452 with
                        // sequenceIDs 0, 1 and 2. Quotes are doubled after splitting, so a doubled
                        // quote is never cut in two.
                        substrLength = ((start + TEXTLENGTH) < length) ? TEXTLENGTH : (length - start);

                        sb.AppendFormat(
                            "INSERT INTO Configuration (key, name, value, sequenceID, typeID) VALUES ('{0}','{1}','{2}',{3},{4});",
                            EscapeDBString(key),
                            EscapeDBString(name),
                            FormatDBString(stringValue.Substring(start, substrLength)),
                            seq,
                            (short)type);

                        start += TEXTLENGTH;
                        ++seq;
                    }
                }
                cmd.CommandText = sb.ToString();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes a key and everything stored under keys that start with it, in one transaction.
        /// </summary>
        public void DeleteConfigurationKey(string key)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();
                        using (IDbTransaction transaction = conn.BeginTransaction())
                        {

                            DeleteConfigurationKey(key, conn);
                            transaction.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        private void DeleteConfigurationKey(string key, IDbConnection connection)
        {
            using (IDbCommand cmd = connection.CreateCommand())
            {
                // LIKE with a trailing % matches any key beginning with the text. Example: "A"
                // removes "A" and "A\B", and also any other key that starts with A.
                cmd.CommandText =
                                    string.Format(
                                        "DELETE FROM Configuration WHERE key LIKE '{0}%';",
                                        EscapeDBString(key));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes all chunks of one named value under a key, in one transaction.
        /// </summary>
        public void DeleteConfigurationValue(string key, string name)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();
                        using (IDbTransaction transaction = conn.BeginTransaction())
                        {
                            DeleteConfigurationValue(key, name, conn);
                            transaction.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches key and name exactly and removes every sequenceID of the value, so a following
        /// write starts clean.
        /// </summary>
        private void DeleteConfigurationValue(string key, string name, IDbConnection connection)
        {
            using (IDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText =
                                    string.Format(
                                        "DELETE FROM Configuration WHERE key='{0}' AND name='{1}';",
                                        EscapeDBString(key), EscapeDBString(name));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Lists value names under a key. Rows are read without filtering on sequenceID, so a value
        /// stored in three chunks contributes its name three times.
        /// </summary>
        public StringCollection GetConfigurationValueNames(string key)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            StringCollection sc = new StringCollection();

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();

                        using (IDbCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText =
                                string.Format(
                                    "SELECT name FROM Configuration WHERE key='{0}';",
                                    EscapeDBString(key));

                            using (SqliteDataReader dr = cmd.ExecuteReader() as SqliteDataReader)
                            {
                                while (dr.Read())
                                {
                                    sc.Add(dr.GetString(0));
                                }
                                dr.Close();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return sc;
        }

        #endregion

        /// <summary>
        /// Stored as the setting HostedExchange with the framework's True and False strings. A
        /// missing or any other stored text reads as false.
        /// </summary>
        public bool IsHostedExchange
        {
            set
            {
                SetSEMSetting("HostedExchange", value ? bool.TrueString : bool.FalseString);
            }
            get
            {
                return GetSEMSetting("HostedExchange") == bool.TrueString ? true : false;
            }
        }

        /// <summary>
        /// Returns the shared user group cache, loading it on first use. The instance returned is
        /// the cache itself.
        /// </summary>
        public UserGroupListEx GetUserGroups()
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            if (mUserGroupCache == null) ReloadUserGroupCache();
            return mUserGroupCache;
        }

        /// <summary>
        /// Upserts every row of the first table by group id, reading columns by position as id,
        /// name, domains, groups, suspended and deleted. Domains and groups are lowercased before
        /// storing, and the cache is reloaded afterwards.
        /// </summary>
        public void SetUserGroups(UserGroupListEx ds)
        {
            if (!sIsValidated)
            {
                ValidateDatabase();
            }
            if (ds != null && ds.Tables.Count != 0)
            {
                lock (_syncObject)
                {
                    using (IDbConnection conn = CreateConnection())
                    {
                        try
                        {
                            conn.Open();
                            using (IDbTransaction transaction = conn.BeginTransaction())
                            {
                                using (IDbCommand cmd = conn.CreateCommand())
                                {
                                    foreach (DataRow dr in ds.Tables[0].Rows)
                                    {
                                        cmd.CommandText =
                                            _stringFormatter.Format(
                                                @"UPDATE UserGroup SET name='{0}', domains='{1}', groups='{2}', suspended={3}, deleted={4} WHERE userGroupID={5};",
                                                EscapeDBString(Convert.ToString(dr[1])),
                                                EscapeDBString(Convert.ToString(dr[2]).ToLower()),
                                                EscapeDBString(Convert.ToString(dr[3]).ToLower()),
                                                Convert.ToString(dr[4]),
                                                Convert.ToString(dr[5]),
                                                Convert.ToInt32(dr[0])
                                                );
                                        if (cmd.ExecuteNonQuery() == 0)
                                        {
                                            cmd.CommandText = string.Format(
                                                "INSERT INTO UserGroup (userGroupID, name, domains, groups, suspended, deleted) VALUES ({0},'{1}','{2}','{3}',{4},{5});",
                                                Convert.ToInt32(dr[0]),
                                                EscapeDBString(Convert.ToString(dr[1])),
                                                EscapeDBString(Convert.ToString(dr[2]).ToLower()),
                                                EscapeDBString(Convert.ToString(dr[3]).ToLower()),
                                                Convert.ToString(dr[4]),
                                                Convert.ToString(dr[5])
                                                );
                                            cmd.ExecuteNonQuery();
                                        }
                                    }
                                }
                                transaction.Commit();
                            }

                        }
                        catch (Exception ex)
                        {
                            ExceptionManager.Publish(ex);
                        }
                        finally
                        {
                            try
                            {
                                conn.Close();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                ReloadUserGroupCache();
            }
        }

        #region ToolbarUser

        /// <summary>
        /// Looks up the toolbar account for a user and toolbar type. It returns true with the
        /// account id and last-use time when a row exists, and false with account 0 and the current
        /// time otherwise. A found row that is marked uninstalled, or last used on another day, is
        /// reset to installed and used now.
        /// </summary>
        public bool GetToolbarUserCredentials(string uniqueID, ToolbarTypeEnum toolbarType, out int accountID, out DateTime lastDayUsed)
        {
            bool retVal = false;
            accountID = 0;
            lastDayUsed = DateTime.Now;

            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();
                        using (IDbCommand cmd = conn.CreateCommand())
                        {
                            bool reset = false;

                            cmd.CommandText =
                                _stringFormatter.Format(
                                    "SELECT accountID, uninstalled, lastDayUsed FROM ToolbarUser WHERE uniqueID='{0}' AND toolbarTypeID={1};",
                                    EscapeDBString(uniqueID), (byte)toolbarType);

                            using (SqliteDataReader dr = cmd.ExecuteReader() as SqliteDataReader)
                            {
                                while (dr.Read())
                                {
                                    lastDayUsed = CommonFunc.FromFileTimeUtc(Convert.ToInt64(dr["lastDayUsed"]));

                                    bool uninstalled = Convert.ToBoolean(dr["uninstalled"]);
                                    accountID = Convert.ToInt32(dr["accountID"]);

                                    // Example: a row last used yesterday, or flagged uninstalled,
                                    // is reset. One used earlier today is only read.
                                    reset = uninstalled || (lastDayUsed.Date != DateTime.Now.Date);

                                    retVal = true;
                                    break;
                                }
                            }

                            // The transaction starts after the reader is closed, and the same
                            // command object is reused for the update.
                            if (retVal)
                            {
                                if (reset)
                                {
                                    using (IDbTransaction t = conn.BeginTransaction())
                                    {
                                        // The returned lastDayUsed becomes the new stored time,
                                        // not the old one read above.
                                        lastDayUsed = DateTime.Now;

                                        cmd.CommandText =
                                            _stringFormatter.Format(
                                                "UPDATE ToolbarUser SET uninstalled=0, lastDayUsed={0} WHERE uniqueID='{1}' AND toolbarTypeID={2};",
                                                CommonFunc.ToFileTimeUtc(lastDayUsed), EscapeDBString(uniqueID), (byte)toolbarType);
                                        cmd.ExecuteNonQuery();

                                        t.Commit();
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                        retVal = false;
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Upserts the toolbar account for a user and toolbar type, marking it installed and used
        /// now. It returns false only when an exception was published.
        /// </summary>
        public bool SetToolbarUserCredentials(string uniqueID, ToolbarTypeEnum toolbarType, int accountID)
        {
            bool retVal = true;

            if (!sIsValidated)
            {
                ValidateDatabase();
            }

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        conn.Open();
                        using (IDbTransaction t = conn.BeginTransaction())
                        {
                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                cmd.CommandText =
                                    _stringFormatter.Format(
                                        "UPDATE ToolbarUser SET accountID={0}, uninstalled=0, lastDayUsed={1} WHERE uniqueID='{2}' AND toolbarTypeID={3};",
                                        accountID, CommonFunc.ToFileTimeUtc(DateTime.Now), EscapeDBString(uniqueID), (byte)toolbarType);

                                if (cmd.ExecuteNonQuery() == 0)
                                {
                                    cmd.CommandText =
                                        _stringFormatter.Format(
                                            "INSERT INTO ToolbarUser (accountID, uniqueID, toolbarTypeID, uninstalled, lastDayUsed) VALUES ({0}, '{1}', {2}, {3}, {4});",
                                            accountID, EscapeDBString(uniqueID), (byte)toolbarType, 0,
                                            CommonFunc.ToFileTimeUtc(DateTime.Now));
                                    cmd.ExecuteNonQuery();
                                }

                                retVal = true;
                            }

                            t.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        retVal = false;
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        try
                        {
                            conn.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return retVal;
        }

        #endregion


        /// <summary>
        /// Always empty for this provider.
        /// </summary>
        public string ProviderAdmin
        {
            get { return ""; }
        }
    }
}
