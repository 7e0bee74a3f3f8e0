/*
 * Keeps per-filter mail statistics in a local SQLite file, counted per day and hour, user, filter,
 * user group, policy and processing server, with each Guid stored as an integer id that the
 * GuidMap table assigns. Writers pass batches of statistics containers to
 * IncrementHistoricalStatistics. At most once an hour it first moves older rows into an archive
 * table, then adds each filter's counts with an UPDATE, or an INSERT when no row exists yet.
 * Readers get period totals summed over the live and archive tables, or side-by-side top-user
 * lists for processed, blocked and ignored mail. A weekly timer task and explicit maintenance
 * calls merge rows of the empty user, remove users and collapse duplicate GuidMap ids. The
 * increment, query and timer paths take the writer lock on SyncObject, because even an id lookup
 * can insert into GuidMap.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Text;
using System.IO;

using PellaLor.Common;
using PellaLor.Common.Core;
using PellaLor.Common.Data;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Data.SQLite;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Reflection;
using PellaLor.Common.Threading;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.IO;
using PellaLor.Common.Datatypes;

using PellaLor.SMTP.Data;
// The SQLite types of System.Data.SQLite, whose connections BasicDataProvider creates
using SqliteCommand = System.Data.SQLite.SQLiteCommand;
using SqliteDataReader = System.Data.SQLite.SQLiteDataReader;
using SqliteParameter = System.Data.SQLite.SQLiteParameter;


namespace PellaLor.SMTP.Net.Distributed.Messaging.Data.SQLite
{
    /// <summary>
    /// Implements the statistics and user-removal interfaces on top of BasicDataProvider; the table
    /// layout and seed data come from the embedded XML resources registered in the constructor.
    /// </summary>
    internal sealed class DistributedServerDataProvider : BasicDataProvider, IDistributedServerDataManager, IDistributedServerDataProvider, IHistoricalStatisticsProvider
    {
        /// <summary>
        /// File name of the database, joined with the configured database folder by
        /// GetDatabaseSource.
        /// </summary>
        const string DATABASE_FILENAME = "distributedServer.dat";

        /// <summary>
        /// Time of day, 05:00, at which AddCompactingTask schedules the weekly Sunday compaction.
        /// </summary>
        const int DEFAULT_COMPACT_DATABASE_HOUR = 5;
        const int DEFAULT_COMPACT_DATABASE_MINUTE = 0;

        /// <summary>
        /// Names of the count columns, used both for the conversion column map in SetRecords and as
        /// reader keys in GetHistoricalPeriodStatistics.
        /// </summary>
        const string FIELD_PROCESSED = "processed";
        const string FIELD_BLOCKED = "blocked";
        const string FIELD_IGNORED = "ignored";
        const string FIELD_USERBLOCKED = "userBlocked";
        const string FIELD_USERUNBLOCKED = "userUnBlocked";

        /// <summary>
        /// Timer entry for the next weekly compaction; it stays null until AddCompactingTask first
        /// schedules one.
        /// </summary>
        TaskTimer.TaskItem _compactingTask;

        /// <summary>
        /// Earliest time at which IncrementHistoricalStatistics calls ArchiveStatistics again;
        /// ArchiveStatistics moves it one hour ahead after each attempt.
        /// </summary>
        DateTime _archiveTimeStamp;

        /// <summary>
        /// Registers the schema and seed-data resources and points the connection string at the
        /// file in the database folder. The 5000 ms busy timeout makes a locked file wait before an
        /// error is raised. The constructor then makes sure the folder exists, validates the schema
        /// and schedules compaction.
        /// </summary>
        public DistributedServerDataProvider()
        {
            // MinValue lies before any real time, so the first IncrementHistoricalStatistics call
            // archives before it adds counts.
            _archiveTimeStamp = DateTime.MinValue;

            AddDatabaseResource("PellaLor.SMTP.Net.Distributed.Messaging.Data.SQLite.Resources.DBStructure.xml", "PellaLor.SMTP.Net.Distributed.Messaging.Data.SQLite.Resources.DBData.xml", System.Reflection.Assembly.GetExecutingAssembly());
            string fullDbPath = GetDatabaseSource;
            DefaultConnectionString = String.Format("URI=file:{0},version=3,busy_timeout=5000", fullDbPath);
            // The folder has to exist before ValidateDatabase opens or creates the file at this
            // path.
            FileHelper.EnsureFileDirectoryExists(fullDbPath, DatabaseFilename);

            ValidateDatabase();

            // While a database conversion is running no compaction task is scheduled, and this
            // instance does not schedule one later, because only the task's own callback
            // reschedules it.
            if (!PellaLor.Common.Configuration.DatabaseConversionRunning)
            {
                AddCompactingTask();
            }

        }

        #region IDatabaseObject Members

        /// <summary>
        /// Full path of the file: the configured default database folder joined with
        /// distributedServer.dat.
        /// </summary>
        public string GetDatabaseSource { get { return Path.Combine( PellaLor.Common.Configuration.DefaultDatabasePath , DatabaseFilename); } }

        public string DatabaseFilename
        {
            get { return DATABASE_FILENAME; }
        }

        public override bool IsDistributed
        {
            get { return false; }
        }

        public override bool IsSupportedBySolution
        {
            get { return DistributedManagerInformationProvider.IsSupportedBySolution; }
        }

        public override string DatabaseLogicalName
        {
            get { return DistributedManagerInformationProvider.DatabaseLogicalName; }
        }

        /// <summary>
        /// Before the base conversion copies the data, the schema is validated and duplicate
        /// GuidMap entries are merged, so the rows handed over carry one id per Guid.
        /// </summary>
        public override bool ConvertTo(IDatabaseObject destinationDb)
        {
            if (!IsValidated) ValidateDatabase();

            RunOnce_GuidMap_RemoveDuplicateGuidIds_v3194();

            return base.ConvertTo(destinationDb);
        }

        /// <summary>
        /// Sets the base class's destination column type map for the table being written, before
        /// the base call inserts the rows. The map gives each column its DbType, for example Int64
        /// for createtime and UInt64 for the id and count columns. Tables not named here keep
        /// whatever map was set before.
        /// </summary>
        public override bool SetRecords(DatabaseTypeEnum sourceDbType, string tableName, List<string> columnNames, List<object[]> rows, DatabaseConversionIterationEnum iterationStatus)
        {
            if (Functions.StringCompareIgnoreCase(tableName, "CoreLog"))
            {
                _destinationColumnDefinition = new Dictionary<string, DbType>(5);
                _destinationColumnDefinition.Add("uniqueID", DbType.UInt64);
                _destinationColumnDefinition.Add("messageID", DbType.String);
                _destinationColumnDefinition.Add("createtime", DbType.Int64);
                _destinationColumnDefinition.Add("header", DbType.String);
                _destinationColumnDefinition.Add("log", DbType.String);
            }
            if (Functions.StringCompareIgnoreCase(tableName, "GuidMap"))
            {
                    _destinationColumnDefinition = new Dictionary<string, DbType>(2);
                    _destinationColumnDefinition.Add("guid", DbType.String);
                    _destinationColumnDefinition.Add("id", DbType.UInt64);
            }
            else if (Functions.StringCompareIgnoreCase(tableName, "HistoricalStatistics"))
            {
                _destinationColumnDefinition = new Dictionary<string, DbType>(12);
                _destinationColumnDefinition.Add("createtime", DbType.Int64);
                _destinationColumnDefinition.Add("hour", DbType.Byte);
                _destinationColumnDefinition.Add("uniqueGuidID", DbType.UInt64);
                _destinationColumnDefinition.Add("filterGuidID", DbType.UInt64);
                _destinationColumnDefinition.Add(FIELD_PROCESSED, DbType.UInt64);
                _destinationColumnDefinition.Add(FIELD_BLOCKED, DbType.UInt64);
                _destinationColumnDefinition.Add(FIELD_IGNORED, DbType.UInt64);
                _destinationColumnDefinition.Add(FIELD_USERBLOCKED, DbType.UInt64);
                _destinationColumnDefinition.Add(FIELD_USERUNBLOCKED, DbType.UInt64);
                _destinationColumnDefinition.Add("usergroupID", DbType.UInt64);
                _destinationColumnDefinition.Add("policyGuidID", DbType.UInt64);
                _destinationColumnDefinition.Add("processingServerGuidID", DbType.String);
            }
            if (Functions.StringCompareIgnoreCase(tableName, "HistoricalStatisticsArchive"))
            {
                _destinationColumnDefinition = new Dictionary<string, DbType>(12);
                _destinationColumnDefinition.Add("createtime", DbType.Int64);
                _destinationColumnDefinition.Add("hour", DbType.Byte);
                _destinationColumnDefinition.Add("uniqueGuidID", DbType.UInt64);
                _destinationColumnDefinition.Add("filterGuidID", DbType.UInt64);
                _destinationColumnDefinition.Add(FIELD_PROCESSED, DbType.UInt64);
                _destinationColumnDefinition.Add(FIELD_BLOCKED, DbType.UInt64);
                _destinationColumnDefinition.Add(FIELD_IGNORED, DbType.UInt64);
                _destinationColumnDefinition.Add(FIELD_USERBLOCKED, DbType.UInt64);
                _destinationColumnDefinition.Add(FIELD_USERUNBLOCKED, DbType.UInt64);
                _destinationColumnDefinition.Add("usergroupID", DbType.UInt64);
                _destinationColumnDefinition.Add("policyGuidID", DbType.UInt64);
                _destinationColumnDefinition.Add("processingServerGuidID", DbType.String);
            }

            // The base call writes the rows using the column map chosen above.
            return base.SetRecords(sourceDbType, tableName, columnNames, rows, iterationStatus);
        }

        #endregion


        #region IHistoricalStatisticsProvider

        /// <summary>
        /// Single-container form; wraps the container in a one-element array so both overloads
        /// share the same batching and write path.
        /// </summary>
        public void IncrementHistoricalStatistics(IStatisticsContainer statContainer)
        {
            IncrementHistoricalStatistics(new IStatisticsContainer[] { statContainer });
        }

        /// <summary>
        /// Tallies filter responses per filter Guid. While the next container has the same user,
        /// policy, processing server, user group and timestamp, the tally keeps growing. At the
        /// first change, or at the end of the array, each filter's tally becomes one row update.
        /// Only neighbouring containers merge, so callers that order the batch by these keys
        /// produce fewer statements. Null or empty input returns at once.
        /// </summary>
        public void IncrementHistoricalStatistics(IStatisticsContainer[] statContainer)
        {
            if (statContainer == null || statContainer.Length == 0) return;

            // The writer lock covers both the archive step and the increments, as
            // ArchiveStatistics requires, and keeps concurrent GetGuidMapID calls from handing out
            // the same new id twice.
            using (ReaderWriterLockManager readerLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                // Archiving runs at most once an hour, because ArchiveStatistics sets
                // _archiveTimeStamp an hour ahead even when it fails.
                if (_archiveTimeStamp < DateTime.Now) ArchiveStatistics();

                using (IDbConnection connection = CreateConnection())
                {
                    try
                    {
                        // All writes of the batch commit together. If anything throws, the catch
                        // below logs it and the transaction is disposed without Commit, which
                        // rolls it back, so none of this batch's counts are kept.
                        using (IDbTransaction transaction = connection.BeginTransaction())
                        {
                            using (IDbCommand command = connection.CreateCommand())
                            {
                                // Maps each filter Guid to three counters: [0] processed, [1]
                                // ignored, [2] blocked. The map is reused for every group of
                                // containers and cleared after each write.
                                Dictionary<Guid, uint[]> filterStat = new Dictionary<Guid, uint[]>();
                                IStatisticsContainer curStat = null, nextStat = null;
                                
                                for (int i = 0, ic = statContainer.Length; i != ic; i++)
                                {
                                    curStat = statContainer[i];
                                    // Example: the responses (F, False), (F, False), (F, True) and
                                    // (G, False_SetError) leave F at [2,0,1] and G at [0,1,0].
                                    for (int j = 0, jc = curStat.FilterResponses.Count; j != jc; j++)
                                    {
                                        IPair<Guid, MailFilterResponseEnum> fr = curStat.FilterResponses[j];

                                        // A filter seen for the first time in the current group
                                        // starts with all three counters at zero.
                                        if (!filterStat.ContainsKey(fr.First)) filterStat.Add(fr.First, new uint[3]);

                                        //WARNING: CRITICAL AREA! keep this !
                                        switch (fr.Second)
                                        {
                                            // The responses the mail processor records: a filter
                                            // that let the mail through counts as processed, one that
                                            // failed as ignored, one that caught the mail (or took it
                                            // off its way) as blocked. Any other response is dropped
                                            // without being counted.
                                            case MailFilterResponseEnum.False:
                                                filterStat[fr.First][0]++;
                                                break;
                                            case MailFilterResponseEnum.False_SetError:
                                                filterStat[fr.First][1]++;
                                                break;
                                            case MailFilterResponseEnum.True_SetDestinationRouteding:
                                            case MailFilterResponseEnum.True:
                                                filterStat[fr.First][2]++;
                                                break;
                                            default:
                                                break;
                                        }
                                    }

                                    // Example: for containers A, B and C, where A and B share
                                    // every key and C differs, the iteration for A continues
                                    // without writing. B's iteration writes the summed tallies of
                                    // A and B. C is written alone as the last element.
                                    nextStat = i + 1 == ic ? null : statContainer[i + 1];
                                    if (i + 1 != ic && curStat.UniqueUserID.Equals(nextStat.UniqueUserID) &&
                                        curStat.PolicyGUID.Equals(nextStat.PolicyGUID) &&
                                        curStat.ProcessingServerID.Equals(nextStat.ProcessingServerID) &&
                                        curStat.UsergroupID.Equals(nextStat.UsergroupID) &&
                                        curStat.CreateTimestamp.Equals(nextStat.CreateTimestamp)) continue;

                                    // Each filter becomes one row keyed by the timestamp's date,
                                    // converted by Conversion.ToFileTimeUtc, its hour and the five
                                    // mapped ids. Containers whose timestamps differ only within
                                    // the same hour therefore add to the same row through separate
                                    // updates.
                                    foreach (Guid guid in filterStat.Keys)
                                    {
                                        // The UPDATE passes val[2] to blocked, val[1] to ignored
                                        // and val[0] to processed, matching the counter layout
                                        // filled by the switch. GetGuidMapID turns each Guid into
                                        // its GuidMap id and adds a new id the first time a Guid
                                        // is seen.
                                        uint[] val = filterStat[guid];

                                        //WARNING: CRITICAL AREA! keep this !
                                        command.CommandText = StringFormatter.SharedInstance.Format("UPDATE HistoricalStatistics SET blocked=blocked+{0},ignored=ignored+{1},processed=processed+{2} WHERE createtime='{3}' AND hour={4} AND uniqueGuidID={5} AND filterGuidID={6} AND usergroupID={7} AND processingServerGuidID={8} AND policyGuidID={9};",
                                                     val[2], val[1], val[0],
                                                     Conversion.ToFileTimeUtc(curStat.CreateTimestamp.Date),
                                                     curStat.CreateTimestamp.Hour,
                                                     GetGuidMapID(curStat.UniqueUserID, connection),
                                                     GetGuidMapID(guid, connection), GetGuidMapID(curStat.UsergroupID, connection), GetGuidMapID(curStat.ProcessingServerID, connection), GetGuidMapID(curStat.PolicyGUID, connection));

                                        // No affected row means this key has no row yet, so the
                                        // counts are inserted with userBlocked and userUnBlocked
                                        // at 0. The next batch for the same key then takes the
                                        // UPDATE path.
                                        if (command.ExecuteNonQuery() == 0)
                                        {
                                            //WARNING: CRITICAL AREA! keep this !
                                            command.CommandText = String.Format("INSERT INTO HistoricalStatistics (createtime, hour, uniqueGuidID, filterGuidID, processed, blocked, ignored, userBlocked, userUnBlocked, usergroupID, policyGuidID, processingServerGuidID) VALUES ({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11});"
                                                                                , Conversion.ToFileTimeUtc(curStat.CreateTimestamp.Date)                //createtime
                                                                                , curStat.CreateTimestamp.Hour                                              //hour
                                                                                , GetGuidMapID(curStat.UniqueUserID, connection)             //uniqueGuidID
                                                                                , GetGuidMapID(guid, connection)                             //filterGuidID
                                                                                , val[0]                                                                    //processed
                                                                                , val[2]                                                                    //blocked
                                                                                , val[1]                                                                    //ignored
                                                                                , 0                                                                         //userBlocked
                                                                                , 0                                                                         //userUnBlocked
                                                                                , GetGuidMapID(curStat.UsergroupID, connection)              //usergroupID
                                                                                , GetGuidMapID(curStat.PolicyGUID, connection)               //policyGuidID
                                                                                , GetGuidMapID(curStat.ProcessingServerID, connection)); //processingServerGuidID

                                            command.ExecuteNonQuery();
                                        }
                                    }

                                    // Clearing here keeps the next group's tallies from including
                                    // the counts just written.
                                    filterStat.Clear();
                                }
                            }

                            transaction.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is only published when the exception log is enabled; the
                        // caller gets no error in either case.
                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This call is not thread safe you should lock it at higher level because of readerwriterlock mess!
        /// </summary>
        private void ArchiveStatistics()
        {
            // Copies the rows whose createtime lies more than two hours before now into the
            // archive, then deletes them from the live table, in one transaction. Because
            // createtime holds the day's date, a day's rows move once two hours of that day have
            // passed. At 03:00 the cutoff is 01:00 and today's rows move; at 01:30 the cutoff is
            // 23:30 of yesterday and only earlier days move. Later increments for the same day
            // start new live rows, which the period query sums with the archive.
            try
            {
                using (IDbConnection connection = CreateConnection())
                {
                    using (IDbTransaction transaction = connection.BeginTransaction())
                    {
                        using (SqliteCommand command = connection.CreateCommand() as SqliteCommand)
                        {
                            // One cutoff value serves both statements, so the DELETE removes
                            // exactly the rows the INSERT copied.
                            long archiveTimeStamp = Conversion.ToFileTimeUtc(DateTime.Now.AddHours(-2));
                            command.CommandText = "INSERT INTO HistoricalStatisticsArchive (createtime,hour,uniqueGuidID,filterGuidID,processed,blocked,ignored,userBlocked,userUnBlocked,usergroupID,policyGuidID,processingServerGuidID) SELECT createtime,hour,uniqueGuidID,filterGuidID,processed,blocked,ignored,userBlocked,userUnBlocked,usergroupID,policyGuidID,processingServerGuidID FROM HistoricalStatistics WHERE createtime<" + archiveTimeStamp + ";";
                            command.ExecuteNonQuery();

                            command.CommandText = "DELETE FROM HistoricalStatistics WHERE createtime<" + archiveTimeStamp + ";";
                            command.ExecuteNonQuery();
                        }

                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                // Setting the next run time in finally means a failing archive is retried an hour
                // later rather than on every increment.
                _archiveTimeStamp = DateTime.Now.AddHours(1.0d);
            }
        }

        /// <summary>
        /// Wraps a single Guid in a one-element list for the list overload.
        /// </summary>
        private static void DeleteGuidMapID(Guid guid, IDbConnection connection)
        {
            DeleteGuidMapID(new List<Guid>(1) { guid }, connection);
        }

        //WARNING: Not thread safe call from readerwriter lock! 
        private static void DeleteGuidMapID(List<Guid> guidList, IDbConnection connection)
        {
            // An empty list returns before any command is built.
            int tmpCount = guidList.Count;
            if (tmpCount == 0) return;

            using (IDbCommand command = connection.CreateCommand())
            {
                StringBuilder sb = new StringBuilder(1024);
                sb.Append("DELETE FROM GuidMap WHERE guid in (");
                for (int i = 0; i != tmpCount; )
                {
                    SqliteParameter parameter = new SqliteParameter("@guid" + i, DbType.String);
                    parameter.Value = guidList[i].ToString();
                    command.Parameters.Add(parameter);

                    sb.Append("@guid" + i);
                    // Builds one named parameter per Guid; three Guids give "DELETE FROM GuidMap
                    // WHERE guid in (@guid0,@guid1,@guid2);". The counter is advanced inside the
                    // comma test, so no comma follows the last name.
                    if (++i != tmpCount) sb.Append(',');
                }

                sb.Append(");");

                command.CommandText = sb.ToString();
                command.ExecuteNonQuery();
            }
        }

        //WARNING: Not thread safe call from readerwriter lock! 
        private static long GetGuidMapID(Guid guid, IDbConnection connection)
        {
            // Looks up the id stored for the Guid's string form and adds a mapping when there is
            // none. The new id is one more than the largest id in the table, so with ids up to 7
            // an unknown Guid gets 8. The @guid parameter stays on the command, so the INSERT
            // reuses it together with the new @id. Because a lookup may write, callers in this
            // class run it under the writer lock or inside a transaction.
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT id FROM GuidMap WHERE guid=@guid LIMIT 1;";
                SqliteParameter parameter = new SqliteParameter("@guid", DbType.String);
                parameter.Value = guid.ToString();
                command.Parameters.Add(parameter);

                object result = command.ExecuteScalar();
                // ExecuteScalar yields null when no row matches, which is the signal to add a new
                // mapping.
                if (result == null)
                {
                    command.CommandText = "SELECT MAX(id)+1 FROM GuidMap;";
                    result = command.ExecuteScalar();

                    command.CommandText = "INSERT INTO GuidMap (guid,id) VALUES (@guid,@id);";
                    parameter = new SqliteParameter("@id", DbType.Int64);
                    parameter.Value = Convert.ToInt64(result);
                    command.Parameters.Add(parameter);

                    command.ExecuteNonQuery();
                }

                // On the found path the result is the stored id; on the insert path it is the
                // MAX(id)+1 value just written.
                return Convert.ToInt64(result);
            }
        }

        /// <summary>
        /// Sums counts per day and filter over both the live and the archive table, and also per
        /// hour when the range is exactly today. Each table is grouped into a temp table, and a
        /// final grouped SELECT adds the two parts, so a day that archiving split across both
        /// tables comes back as one row. A non-empty uniqueID narrows the result to one user and a
        /// non-empty userGroupId to one group. The Guid passed as userGroupId is written into every
        /// row. The writer lock is taken because mapping the ids can insert into GuidMap.
        /// </summary>
        public PeriodStatisticsEx GetHistoricalPeriodStatistics(DateTime startDate, DateTime endDate, Guid userGroupId, Guid uniqueID)
        {
            using (ReaderWriterLockManager readerLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                StringBuilder sb = new StringBuilder(256);
                StringBuilder sbDateTimeRange = new StringBuilder(128);

                // Only a range from today's midnight to tomorrow's midnight switches to hourly
                // rows; yesterday to tomorrow, for instance, returns daily rows.
                bool oneDayFilter = startDate == DateTime.Today && endDate == DateTime.Today.AddDays(1);
                PeriodStatisticsEx retval = new PeriodStatisticsEx();
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        using (IDbCommand command = conn.CreateCommand())
                        {
                            // The temp table has an hour column only for hourly output and a
                            // uniqueGUID column only when one user is asked for. The INSERT and
                            // SELECT below add the same optional columns in the same order.
                            sb.AppendFormat("CREATE TEMP TABLE HistoricalStatisticsTmp (createtime TIMESTAMP,{0}{1}filterGUID TEXT,processed INTEGER,blocked INTEGER,ignored INTEGER,userBlocked INTEGER,userUnBlocked INTEGER,usergroupID TEXT);", oneDayFilter ? "hour INTEGER," : String.Empty, uniqueID != Guid.Empty ? "uniqueGUID TEXT," : String.Empty);
                            command.CommandText = sb.ToString();
                            command.ExecuteNonQuery();

                            // The same aggregation runs against the live table and then the
                            // archive, and both builders are reset at the start of each pass.
                            foreach (string tableName in new string[2] { "HistoricalStatistics", "HistoricalStatisticsArchive" })
                            {
                                sb.Length = 0;
                                sbDateTimeRange.Length = 0;

                                // The user's Guid is stored as a quoted literal because it is the
                                // same for every row, and GuidMap is joined as gm to turn
                                // filterGuidID back into the filter's Guid text.
                                sb.AppendFormat("INSERT INTO HistoricalStatisticsTmp (createtime,{0}{1}filterGUID,processed,blocked,ignored,userBlocked,userUnBlocked,usergroupID) SELECT createtime,{0}{2}", oneDayFilter ? "hour," : String.Empty, uniqueID != Guid.Empty ? "uniqueGUID," : String.Empty, uniqueID != Guid.Empty ? "'" + uniqueID + "'," : String.Empty);
                                sb.AppendFormat("gm.guid AS filterGUID, SUM(processed) AS processed, SUM(blocked) AS blocked, SUM(ignored) AS ignored, SUM(userBlocked) AS userBlocked, SUM(userUnBlocked) AS userUnBlocked, '{0}' AS usergroupID FROM {1}, GuidMap gm", userGroupId, tableName);

                                // Bounds are added only for a real start or end date, and each
                                // term gets " AND " only if something was written before it.
                                // Example: a MinValue start, an end date, no group and a user give
                                // "createtime<=E AND uniqueGuidID=U AND filterGuidID=gm.id".
                                if (startDate > DateTime.MinValue)
                                {
                                    sbDateTimeRange.AppendFormat("createtime>={0}", Conversion.ToFileTimeUtc(startDate));
                                }
                                if (endDate < DateTime.MaxValue)
                                {
                                    sbDateTimeRange.AppendFormat("{0}createtime<={1}", sbDateTimeRange.Length != 0 ? " AND " : "", Conversion.ToFileTimeUtc(endDate));
                                }

                                // Mapping an unknown group or user with GetGuidMapID gives it a
                                // fresh id, which matches no statistics rows, so the result is
                                // empty for it.
                                if (userGroupId != Guid.Empty)
                                {
                                    sbDateTimeRange.AppendFormat("{0}usergroupID={1}", sbDateTimeRange.Length == 0 ? "" : " AND ", GetGuidMapID(userGroupId, conn));
                                }

                                if (uniqueID != Guid.Empty)
                                {
                                    sbDateTimeRange.AppendFormat("{0}uniqueGuidID={1}", sbDateTimeRange.Length == 0 ? "" : " AND ", GetGuidMapID(uniqueID, conn));
                                }

                                // The join condition is always appended, so the WHERE clause is
                                // never empty even when no bound or id applies.
                                sbDateTimeRange.AppendFormat("{0}filterGuidID=gm.id", sbDateTimeRange.Length == 0 ? "" : " AND ");

                                sb.Append(" WHERE " + sbDateTimeRange.ToString());
                                // Grouping by day (and hour) and filter merges rows of different
                                // users, policies and servers into one total each.
                                sb.Append(" GROUP BY createtime");
                                if (oneDayFilter) sb.Append(", hour");// -- GROUP BY createtime, hour
                                if (userGroupId != Guid.Empty)
                                {
                                    sb.Append(", filterGUID, usergroupID;");// -- GROUP BY createtime, hour, filterGUID, usergroupID;
                                }
                                else
                                {
                                    sb.Append(", filterGUID;");// -- GROUP BY createtime, hour, filterGUID;
                                }

                                command.CommandText = sb.ToString();
                                command.ExecuteNonQuery();
                            }

                            sb.Length = 0;
                            sbDateTimeRange.Length = 0;

                            // Second aggregation over the temp table, where a key present in both
                            // the live and archive tables is summed. Example: 10 processed in the
                            // live table and 5 in the archive for the same day and filter give one
                            // row with 15.
                            sb.AppendFormat("SELECT createtime,{0}{1}filterGUID,SUM(processed) AS processed, SUM(blocked) AS blocked, SUM(ignored) AS ignored, SUM(userBlocked) AS userBlocked, SUM(userUnBlocked) AS userUnBlocked,usergroupID FROM HistoricalStatisticsTmp GROUP BY createtime{2}{3}"
                                            , oneDayFilter ? "hour," : String.Empty
                                            , uniqueID != Guid.Empty ? "uniqueGUID," : String.Empty
                                            , oneDayFilter ? ",hour" : String.Empty
                                            , userGroupId != Guid.Empty ? ",filterGUID,usergroupID;" : ",filterGUID;");

                            command.CommandText = sb.ToString();
                            // The hour column is read only for hourly output, because only then
                            // does the SELECT return it.
                            using (SqliteDataReader reader = command.ExecuteReader() as SqliteDataReader)
                            {
                                while (reader.Read())
                                {
                                    // For hourly rows the day's start is advanced by the stored
                                    // hour, so hour 14 gives 14:00 of that day.
                                    DateTime rowTimestamp = Conversion.FromFileTimeUtc(Convert.ToInt64(reader["createtime"]));
                                    if (oneDayFilter)
                                    {
                                        rowTimestamp = rowTimestamp.AddHours(Convert.ToInt32(reader["hour"]));
                                    }

                                    retval.StatisticsData.AddStatisticsDataRow(rowTimestamp,
                                                                                            new Guid(Convert.ToString(reader["filterGUID"])),
                                                                                            Convert.ToUInt64(reader[FIELD_PROCESSED]),
                                                                                            Convert.ToUInt64(reader[FIELD_BLOCKED]),
                                                                                            Convert.ToUInt64(reader[FIELD_IGNORED]),
                                                                                            Convert.ToUInt64(reader[FIELD_USERBLOCKED]),
                                                                                            Convert.ToUInt64(reader["userUnblocked"]),
                                                                                            new Guid(Convert.ToString(reader["usergroupID"])));
                                }

                                command.CommandText = "DROP TABLE HistoricalStatisticsTmp;";
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // On failure, the rows read so far are still returned after the log entry.
                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(ex);
                        }
                    }
                    finally
                    {
                        //this should not throw exception only if there is a socket bleeding problem
                        try
                        {
                            // The connection is closed explicitly before it is disposed, and any
                            // exception from Close is ignored.
                            conn.Close();
                        }
                        catch { }
                    }
                }

                // AcceptChanges is called on the result whether or not the queries succeeded.
                retval.AcceptChanges();
                return retval;
            }
        }

        /// <summary>
        /// Builds three ranked user lists from the live table only, one each for processed, blocked
        /// and ignored counts, and lays them side by side. Row k holds the k-th user of each list,
        /// so one row may name three different users. A user's score is their largest per-filter
        /// total in the range, highest first, cut to numberOfEntries unless it is UInt64.MaxValue.
        /// Every username is set to the fixed text "[UNKNOWNDBUSER]".
        /// </summary>
        public TopMailboxStatisticsEx GetHistoricalTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid userGroupId, ulong numberOfEntries)
        {
            TopMailboxStatisticsEx retval = new TopMailboxStatisticsEx();

            long fileTimeStart = Conversion.ToFileTimeUtc(startDate);
            long fileTimeEnd = Conversion.ToFileTimeUtc(endDate);

            using (ReaderWriterLockManager readerLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                using (IDbConnection connection = CreateConnection())
                {
                    try
                    {
                        using (IDbTransaction transaction = connection.BeginTransaction())
                        {
                            // The {0} slot is filled with Processed, Blocked or Ignored on each
                            // pass; SQLite column names are case-insensitive, so these match the
                            // lowercase columns. The date range and the optional group id are
                            // fixed into the text once. GuidMap is joined twice to turn the user
                            // and filter ids back into Guids.
                            string topStatSql = "CREATE TEMP TABLE tmpTopStat (uniqueID TEXT, filterGUID TEXT, total INTEGER);INSERT INTO tmpTopStat SELECT gmUser.guid, gmFilter.guid, SUM(s.{0}) FROM HistoricalStatistics s, GuidMap gmUser, GuidMap gmFilter WHERE s.createtime>="+ fileTimeStart +" AND s.createtime<="+ fileTimeEnd + (userGroupId != Guid.Empty ? String.Format(" AND s.usergroupID={0}", GetGuidMapID(userGroupId, connection)) : "") + " AND s.uniqueGuidID=gmUser.id AND s.filterGuidID=gmFilter.id GROUP BY gmUser.guid,gmFilter.guid;";

                            using (IDbCommand command = connection.CreateCommand())
                            {
                                //Processed start
                                command.CommandText = StringFormatter.SharedInstance.Format(topStatSql, "Processed");
                                command.ExecuteNonQuery();

                                // MAX(total) keeps each user's busiest filter as the score: a user
                                // with 40 processed by one filter and 30 by another ranks with 40.
                                command.CommandText = StringFormatter.SharedInstance.Format("SELECT uniqueID, MAX(total) AS total FROM tmpTopStat GROUP BY uniqueID ORDER BY total DESC{0};", numberOfEntries != UInt64.MaxValue ? " LIMIT " + numberOfEntries : "");
                                using (SqliteDataReader reader = command.ExecuteReader() as SqliteDataReader)
                                {
                                    while (reader.Read())
                                    {
                                        retval.Mailbox.AddMailboxRow(new Guid(reader.GetString(0)), "[UNKNOWNDBUSER]", new SQLiteDataReaderEx(reader).GetUInt64(1), Guid.Empty, String.Empty, 0u, Guid.Empty, String.Empty, 0u);
                                    }
                                }

                                // index is the number of rows the processed pass created; the
                                // blocked pass fills those rows first and appends new rows after
                                // them.
                                int index = retval.Mailbox.Rows.Count;
                                //Processed stop
                                //blocking start
                                command.CommandText = "DROP TABLE tmpTopStat;" + StringFormatter.SharedInstance.Format(topStatSql, "Blocked");
                                command.ExecuteNonQuery();

                                command.CommandText = StringFormatter.SharedInstance.Format("SELECT uniqueID, MAX(total) AS total FROM tmpTopStat GROUP BY uniqueID ORDER BY total DESC{0};", numberOfEntries != UInt64.MaxValue ? " LIMIT " + numberOfEntries : "");
                                using (SqliteDataReader reader = command.ExecuteReader() as SqliteDataReader)
                                {
                                    int i = 0;
                                    while (reader.Read())
                                    {
                                        // Example: with 3 processed rows and 5 blocked users,
                                        // users 1 to 3 fill rows 0 to 2, i stops at 3, and users 4
                                        // and 5 get new rows whose processed and ignored columns
                                        // are empty.
                                        if (i != index)
                                        {
                                            TopMailboxStatistics.MailboxRow row = retval.Mailbox.Rows[i] as TopMailboxStatistics.MailboxRow;
                                            row.blockingUniqueID = new Guid(reader.GetString(0));
                                            row.blockingUsername = "[UNKNOWNDBUSER]";
                                            row.blockingTotal = new SQLiteDataReaderEx(reader).GetUInt64(1);
                                            ++i;
                                        }
                                        else
                                        {
                                            retval.Mailbox.AddMailboxRow(Guid.Empty, String.Empty, 0u, new Guid(reader.GetString(0)), "[UNKNOWNDBUSER]", new SQLiteDataReaderEx(reader).GetUInt64(1), Guid.Empty, String.Empty, 0u);
                                        }
                                    }
                                }

                                //blocking stop
                                //ignoring start
                                index = retval.Mailbox.Rows.Count;
                                // index now counts the rows after the blocked pass, so ignored
                                // results fill the existing rows in order before new rows are
                                // appended.
                                command.CommandText = "DROP TABLE tmpTopStat;" + StringFormatter.SharedInstance.Format(topStatSql, "Ignored");
                                command.ExecuteNonQuery();

                                command.CommandText = StringFormatter.SharedInstance.Format("SELECT uniqueID, MAX(total) AS total FROM tmpTopStat GROUP BY uniqueID ORDER BY total DESC{0};", numberOfEntries != UInt64.MaxValue ? " LIMIT " + numberOfEntries : "");
                                using (SqliteDataReader reader = command.ExecuteReader() as SqliteDataReader)
                                {
                                    int i = 0;
                                    while (reader.Read())
                                    {
                                        if (i != index)
                                        {
                                            TopMailboxStatistics.MailboxRow row = retval.Mailbox.Rows[i] as TopMailboxStatistics.MailboxRow;
                                            row.ignoringUniqueID = new Guid(reader.GetString(0));
                                            row.ignoringUsername = "[UNKNOWNDBUSER]";
                                            row.ignoringTotal = new SQLiteDataReaderEx(reader).GetUInt64(1);
                                            ++i;
                                        }
                                        else
                                        {
                                            retval.Mailbox.AddMailboxRow(Guid.Empty, String.Empty, 0u, Guid.Empty, String.Empty, 0u, new Guid(reader.GetString(0)), "[UNKNOWNDBUSER]", new SQLiteDataReaderEx(reader).GetUInt64(1));
                                        }
                                    }
                                }
                                //ignoring stop
                            }

                            transaction.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        // On failure, the rows built so far are returned after the log entry.
                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(ex);
                        }
                    }
                    finally
                    {
                        //this should not throw exception only if there is a socket bleeding problem
                        try
                        {
                            connection.Close();
                        }
                        catch { }
                    }
                }
            }

            return retval;
        }
        #endregion IHistoricalStatisticsProvider


        /// <summary>
        /// Runs the base validation and returns its result unchanged.
        /// </summary>
        public override bool ValidateDatabase()
        {
            bool retval = base.ValidateDatabase();

            return retval;
        }

        /// <summary>
        /// Removes the pending compaction task before the base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            RemoveCompactingTask();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Schedules CompactDatabaseCallback for the Sunday 05:00 time computed by
        /// TaskTimer.CalculateExecutionTime. Any earlier task is removed first, so at most one is
        /// pending through this field.
        /// </summary>
        private void AddCompactingTask()
        {
            RemoveCompactingTask();

            // Once the shutdown flag is set, no new task is scheduled.
            if (PellaLor.Common.Configuration.ShutdownFlag) return;

            _compactingTask = new TaskTimer.TaskItem(TaskTimer.CalculateExecutionTime(DayOfWeek.Sunday,
                                                                            DEFAULT_COMPACT_DATABASE_HOUR,
                                                                            DEFAULT_COMPACT_DATABASE_MINUTE),
                                            new NoParamDelegate(CompactDatabaseCallback));

            TaskTimer.Current.AddTaskItem(_compactingTask);
        }

        /// <summary>
        /// Nothing is removed when there is no task, no timer, or shutdown is under way.
        /// RemoveTaskItem receives the field by ref.
        /// </summary>
        private void RemoveCompactingTask()
        {
            if (_compactingTask == null ||
                TaskTimer.Current == null ||
                PellaLor.Common.Configuration.ShutdownFlag)
            {
                return;
            }

            TaskTimer.Current.RemoveTaskItem(ref _compactingTask, true);
        }

        /// <summary>
        /// Collapses all rows of a table whose user id is the one mapped to Guid.Empty into one row
        /// per day, hour, filter, group, policy and server, with summed counts. The temp copy
        /// reuses the table's own definition, read from sqlite_master and renamed from "CREATE
        /// TABLE name" to "CREATE TEMP TABLE TMP_name", so it works for both statistics tables.
        /// Example: three such rows for one key with processed 2, 3 and 5 become one row with 10.
        /// </summary>
        private static void CompactEmptyUniqueIDRows(string tablename, IDbConnection connection)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                // The empty Guid gains a GuidMap id here if it has none yet. @emptyID is bound
                // once and serves every statement that names it.
                long emptyID = GetGuidMapID(Guid.Empty, connection);

                SqliteParameter parameter = new SqliteParameter("@emptyID", DbType.Int64);
                parameter.Value = emptyID;
                command.Parameters.Add(parameter);

                command.CommandText = "SELECT sql FROM sqlite_master WHERE type='table' AND tbl_name='" + tablename + "';";
                string tableSqlCommand = Convert.ToString(command.ExecuteScalar());

                command.CommandText = tableSqlCommand.Replace("CREATE TABLE " + tablename, "CREATE TEMP TABLE TMP_" + tablename);
                command.ExecuteNonQuery();

                // The sums are copied to the temp table first, then the originals are deleted,
                // then the sums are copied back. Any other order would lose rows or count them
                // twice.
                command.CommandText = "INSERT INTO TMP_" + tablename + " (createtime,hour,uniqueGuidID,filterGuidID,usergroupID,policyGuidID,processingServerGuidID,processed,blocked,ignored,userBlocked,userUnBlocked) SELECT createtime,hour,@emptyID,filterGuidID,usergroupID,policyGuidID,processingServerGuidID,SUM(processed),SUM(blocked),SUM(ignored),SUM(userBlocked),SUM(userUnBlocked) FROM " + tablename + " WHERE uniqueGuidID=@emptyID GROUP BY createtime,hour,filterGuidID,usergroupID,policyGuidID,processingServerGuidID;";
                command.ExecuteNonQuery();

                command.CommandText = "DELETE FROM " + tablename + " WHERE uniqueGuidID=@emptyID;";
                command.ExecuteNonQuery();

                command.CommandText = "INSERT INTO " + tablename + " (createtime,hour,uniqueGuidID,filterGuidID,usergroupID,policyGuidID,processingServerGuidID,processed,blocked,ignored,userBlocked,userUnBlocked) SELECT createtime,hour,uniqueGuidID,filterGuidID,usergroupID,policyGuidID,processingServerGuidID,processed,blocked,ignored,userBlocked,userUnBlocked FROM TMP_" + tablename + ";";
                command.ExecuteNonQuery();

                command.CommandText = "DROP TABLE TMP_" + tablename + ";";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Timer callback: drops its own finished task, then merges the empty-user rows of both
        /// tables in one transaction under the writer lock. Failures are swallowed without logging.
        /// </summary>
        private void CompactDatabaseCallback()
        {
            RemoveCompactingTask();

            using (ReaderWriterLockManager readerLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                // The schema is checked before the first connection is opened under the lock.
                if (!IsValidated) ValidateDatabase();

                try
                {
                    using (IDbConnection connection = CreateConnection())
                    {
                        using (IDbTransaction transaction = connection.BeginTransaction())
                        {
                            CompactEmptyUniqueIDRows("HistoricalStatistics", connection);
                            CompactEmptyUniqueIDRows("HistoricalStatisticsArchive", connection);

                            transaction.Commit();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // Rescheduling happens after the lock is released and whether or not compaction
            // succeeded, so the task recurs every week.
            AddCompactingTask();
        }

        /// <summary>
        /// Merges duplicate GuidMap entries. For each Guid with several ids the lowest is kept,
        /// every reference in the five id columns of both statistics tables is moved to it, and the
        /// other ids are deleted. Example: a Guid with ids 4, 9 and 12 keeps 4; rows pointing at 9
        /// or 12 then point at 4, and GuidMap rows 9 and 12 go. The unique index on GuidMap.guid is
        /// created afterwards even when no duplicates were found. The database is compacted at the
        /// end even if the merge failed.
        /// </summary>
        public void RunOnce_GuidMap_RemoveDuplicateGuidIds_v3194()
        {
            if (!IsValidated) ValidateDatabase();

            using (IDbConnection connection = CreateConnection())
            {
                string sql = String.Empty;

                try
                {
                    using (IDbTransaction transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            using (IDbCommand command = connection.CreateCommand())
                            {
                                // The command is bound to the transaction explicitly, so every
                                // statement below runs inside it.
                                command.Transaction = transaction;

                                // HAVING C > 1 keeps only Guids with more than one id, and MIN(id)
                                // is the id that survives.
                                sql = "SELECT guid, MIN(id) AS id, COUNT(*) AS C FROM GuidMap GROUP BY guid HAVING C > 1; ";
                                command.CommandText = sql;

                                // Create a collection of dupes that should be fixed
                                List<Pair<Guid, long>> dupeList = new List<Pair<Guid, long>>();

                                using (SqliteDataReader sqlReader = command.ExecuteReader() as SqliteDataReader)
                                {
                                    if (sqlReader != null)
                                        while (sqlReader.Read())
                                        {
                                            Guid guid = new Guid(sqlReader.GetString(0));
                                            long id = sqlReader.GetInt64(1);
                                            dupeList.Add(new Pair<Guid, long>(guid, id));
                                        }
                                }

                                int count = dupeList.Count;
                                if (count > 0)
                                {
                                    List<Triplet<Guid, long, long>> deadDupeList = new List<Triplet<Guid, long, long>>();

                                    // Collects (Guid, kept id, dropped id) triples for every
                                    // duplicate before any row is changed.
                                    sql = "SELECT id FROM GuidMap WHERE guid = @guid AND id <> @id; ";
                                    command.CommandText = sql;

                                    foreach (Pair<Guid, long> item in dupeList)
                                    {
                                        Guid guid = item.First;
                                        long id = item.Second;

                                        command.Parameters.Clear();
                                        SqliteParameter parameter = new SqliteParameter("@guid", DbType.String);
                                        parameter.Value = guid.ToString();
                                        command.Parameters.Add(parameter);
                                        parameter = new SqliteParameter("@id", DbType.Int64);
                                        parameter.Value = id;
                                        command.Parameters.Add(parameter);

                                        using (SqliteDataReader sqlReader = command.ExecuteReader() as SqliteDataReader)
                                        {
                                            if (sqlReader != null)
                                                while (sqlReader.Read())
                                                {
                                                    long deadId = sqlReader.GetInt64(0);
                                                    deadDupeList.Add(new Triplet<Guid, long, long>(guid, id, deadId));
                                                }
                                        }
                                    }

                                    // Indexes on each id column of both tables serve the many
                                    // "column = @wrongId" updates below. Any left from an earlier
                                    // run are dropped first, so CREATE INDEX cannot fail on an
                                    // existing name.
                                    sql = "DROP INDEX IF EXISTS TempHSUniqueGuidID; DROP INDEX IF EXISTS TempHSFilterGuidID; DROP INDEX IF EXISTS TempHSUsergroupID; DROP INDEX IF EXISTS TempHSPolicyGuidID; DROP INDEX IF EXISTS TempHSProcessingServerGuidID; DROP INDEX IF EXISTS TempHSAUniqueGuidID; DROP INDEX IF EXISTS TempHSAFilterGuidID; DROP INDEX IF EXISTS TempHSAUsergroupID; DROP INDEX IF EXISTS TempHSAPolicyGuidID; DROP INDEX IF EXISTS TempHSAProcessingServerGuidID; ";
                                    command.CommandText = sql;
                                    command.ExecuteNonQuery();

                                    sql = "CREATE INDEX TempHSUniqueGuidID ON HistoricalStatistics ( uniqueGuidID ASC ); CREATE INDEX TempHSFilterGuidID ON HistoricalStatistics ( filterGuidID ASC ); CREATE INDEX TempHSUsergroupID ON HistoricalStatistics ( usergroupID ASC ); CREATE INDEX TempHSPolicyGuidID ON HistoricalStatistics ( policyGuidID ASC ); CREATE INDEX TempHSProcessingServerGuidID ON HistoricalStatistics ( processingServerGuidID ASC ); CREATE INDEX TempHSAUniqueGuidID ON HistoricalStatisticsArchive ( uniqueGuidID ASC ); CREATE INDEX TempHSAFilterGuidID ON HistoricalStatisticsArchive ( filterGuidID ASC ); CREATE INDEX TempHSAUsergroupID ON HistoricalStatisticsArchive ( usergroupID ASC ); CREATE INDEX TempHSAPolicyGuidID ON HistoricalStatisticsArchive ( policyGuidID ASC ); CREATE INDEX TempHSAProcessingServerGuidID ON HistoricalStatisticsArchive ( processingServerGuidID ASC ); ";
                                    command.CommandText = sql;
                                    command.ExecuteNonQuery();

                                    // One command text carries ten updates and the GuidMap delete.
                                    // It runs once per dropped id with @guid, @id and @wrongId
                                    // rebound, for example (G, 4, 9) and then (G, 4, 12).
                                    sql = "UPDATE HistoricalStatistics SET uniqueGuidID = @id WHERE uniqueGuidID = @wrongId; UPDATE HistoricalStatistics SET filterGuidID = @id WHERE filterGuidID = @wrongId; UPDATE HistoricalStatistics SET usergroupID = @id WHERE usergroupID = @wrongId; UPDATE HistoricalStatistics SET policyGuidID = @id WHERE policyGuidID = @wrongId; UPDATE HistoricalStatistics SET processingServerGuidID = @id WHERE processingServerGuidID = @wrongId; UPDATE HistoricalStatisticsArchive SET uniqueGuidID = @id WHERE uniqueGuidID = @wrongId; UPDATE HistoricalStatisticsArchive SET filterGuidID = @id WHERE filterGuidID = @wrongId; UPDATE HistoricalStatisticsArchive SET usergroupID = @id WHERE usergroupID = @wrongId; UPDATE HistoricalStatisticsArchive SET policyGuidID = @id WHERE policyGuidID = @wrongId; UPDATE HistoricalStatisticsArchive SET processingServerGuidID = @id WHERE processingServerGuidID = @wrongId; DELETE FROM GuidMap WHERE guid = @guid AND id = @wrongId; ";
                                    command.CommandText = sql;

                                    count = deadDupeList.Count;
                                    for (int i = 0; i < count; i++)
                                    {
                                        Triplet<Guid, long, long> item3 = deadDupeList[i];
                                        Guid guid = item3.First;
                                        long id = item3.Second;
                                        long wrongId = item3.Third;

                                        command.Parameters.Clear();
                                        SqliteParameter parameter = new SqliteParameter("@guid", DbType.String);
                                        parameter.Value = guid.ToString();
                                        command.Parameters.Add(parameter);
                                        parameter = new SqliteParameter("@id", DbType.Int64);
                                        parameter.Value = id;
                                        command.Parameters.Add(parameter);
                                        parameter = new SqliteParameter("@wrongId", DbType.Int64);
                                        parameter.Value = wrongId;
                                        command.Parameters.Add(parameter);

                                        command.ExecuteNonQuery();
                                    }

                                    // Clean up custom indices
                                    sql = "DROP INDEX IF EXISTS TempHSUniqueGuidID; DROP INDEX IF EXISTS TempHSFilterGuidID; DROP INDEX IF EXISTS TempHSUsergroupID; DROP INDEX IF EXISTS TempHSPolicyGuidID; DROP INDEX IF EXISTS TempHSProcessingServerGuidID; DROP INDEX IF EXISTS TempHSAUniqueGuidID; DROP INDEX IF EXISTS TempHSAFilterGuidID; DROP INDEX IF EXISTS TempHSAUsergroupID; DROP INDEX IF EXISTS TempHSAPolicyGuidID; DROP INDEX IF EXISTS TempHSAProcessingServerGuidID; ";
                                    command.CommandText = sql;
                                    command.ExecuteNonQuery();
                                }

                                // With the duplicates gone the unique index can be built; IF NOT
                                // EXISTS lets repeated calls pass.
                                sql = "CREATE UNIQUE INDEX IF NOT EXISTS I_GuidMap_Guid ON GuidMap (guid); ";
                                command.CommandText = sql;
                                command.ExecuteNonQuery();

                                transaction.Commit();
                            }
                        }
                        catch (Exception)
                        {
                            // Rolls back, then rethrows so the outer catch logs the exception
                            // together with the last SQL text.
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                    {
                        // The SQL text attempted last is attached to the log entry, which points
                        // at the failing step.
                        NameValueCollection logData = new NameValueCollection();
                        logData.Add("SQL", sql);
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, logData);
                    }
                }
                finally
                {
                    //this should not throw exception only if there is a socket bleeding problem
                    try
                    {
                        connection.Close();
                    }
                    catch { }
                }
            }

            // Compaction runs after the connection has been disposed, whatever the outcome above.
            Compact();
        }

        /// <summary>
        /// Cleans the archive against the Users table of smtp.dat in the same folder. Non-zero user
        /// ids whose Guid is not in SMTP.Users are set to 0, some user group ids are set to 0, and
        /// all archive rows with user id 0 are then merged into one row per day, hour, filter,
        /// group, policy and server with summed counts. The database is compacted afterwards.
        /// </summary>
        public void CompressHistoricalStatisticsArchive()
        {
            if (!IsValidated) ValidateDatabase();

            using (IDbConnection connection = CreateConnection())
            {
                string sql = String.Empty;
                try
                {
                    // smtp.dat is expected in the same database folder as this file.
                    string tempDbPath = Path.Combine(PellaLor.Common.Configuration.DefaultDatabasePath , "smtp.dat");

                    //attach SMTP
                    using (IDbCommand attachCommand = connection.CreateCommand())
                    {
                        // ATTACH runs before the transaction begins, since SQLite refuses ATTACH
                        // inside an open transaction. Single quotes in the path are doubled so the
                        // path stays one SQL string literal.
                        sql = "ATTACH DATABASE '" + tempDbPath.Replace("'", "''") + "' AS SMTP; ";
                        attachCommand.CommandText = sql;
                        attachCommand.ExecuteNonQuery();
                    }

                    using (IDbTransaction transaction = connection.BeginTransaction())
                    {
                        using (IDbCommand command = connection.CreateCommand())
                        {
                            command.Transaction = transaction;

                            // The stale ids are gathered into a temp table, zeroed with one
                            // UPDATE, and the temp table is dropped, all within the same command
                            // text.
                            sql = "CREATE TEMP TABLE TempInvalidGuidIds (id INTEGER); INSERT INTO TempInvalidGuidIds SELECT DISTINCT HSA.uniqueGuidID FROM HistoricalStatisticsArchive as HSA INNER JOIN GuidMap as GM ON HSA.uniqueGuidID = GM.id WHERE HSA.uniqueGuidID <> 0 AND GM.guid NOT IN ( SELECT SMTP.Users.uniqueID FROM SMTP.Users ); UPDATE HistoricalStatisticsArchive SET uniqueGuidID = 0 WHERE uniqueGuidID IN (     SELECT id FROM TempInvalidGuidIds ); DROP TABLE TempInvalidGuidIds; ";
                            command.CommandText = sql;
                            command.ExecuteNonQuery();

                            // Sets usergroupID to 0 for the ids the subquery returns, where the
                            // subquery groups the non-zero group ids and keeps those for which
                            // HAVING finds uniqueGuidID equal to 0.
                            sql = "UPDATE HistoricalStatisticsArchive SET usergroupID = 0 WHERE usergroupID IN (     SELECT HSA2.usergroupID     FROM HistoricalStatisticsArchive AS HSA2     WHERE HSA2.usergroupID <> 0     GROUP BY HSA2.usergroupID     HAVING HSA2.uniqueGuidID = 0 ); ";
                            command.CommandText = sql;
                            command.ExecuteNonQuery();

                            // Merge the Empty Guid rows (if there are any)
                            sql = "CREATE TEMP TABLE TempHistoricalStatisticsArchive (createtime TIMESTAMP, hour INTEGER, uniqueGuidID INTEGER, filterGuidID INTEGER, processed INTEGER, blocked INTEGER, ignored INTEGER, userBlocked INTEGER, userUnBlocked INTEGER, usergroupID INTEGER, policyGuidID INTEGER, processingServerGuidID INTEGER); INSERT INTO TempHistoricalStatisticsArchive SELECT createtime, hour, uniqueGuidID, filterGuidID, SUM(processed), SUM(blocked), SUM(ignored), SUM(userBlocked), SUM(userUnblocked), usergroupID, policyGuidID, processingServerGuidID FROM HistoricalStatisticsArchive AS HSA WHERE HSA.uniqueGuidID = 0 GROUP BY createtime, hour, uniqueGuidID, filterGuidID, usergroupID, policyGuidID, processingServerGuidID; DELETE FROM HistoricalStatisticsArchive WHERE uniqueGuidID = 0; INSERT INTO HistoricalStatisticsArchive SELECT createtime, hour, uniqueGuidID, filterGuidID, processed, blocked, ignored, userBlocked, userUnBlocked, usergroupID, policyGuidID, processingServerGuidID FROM TempHistoricalStatisticsArchive; DROP TABLE TempHistoricalStatisticsArchive; ";
                            // Example: two zero-user rows of one key with blocked 1 and 4 become
                            // one row with blocked 5.
                            command.CommandText = sql;
                            command.ExecuteNonQuery();
                        }

                        transaction.Commit();
                    }

                    // DETACH follows the commit, because SQLite does not allow detaching inside an
                    // open transaction. If an earlier step fails, SMTP stays attached until the
                    // connection closes.
                    using (IDbCommand detachCommand = connection.CreateCommand())
                    {
                        sql = "DETACH DATABASE SMTP; ";
                        detachCommand.CommandText = sql;
                        detachCommand.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                    {
                        NameValueCollection logData = new NameValueCollection();
                        logData.Add("SQL", sql);
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, logData);
                    }
                }
                finally
                {
                    //this should not throw exception only if there is a socket bleeding problem
                    try
                    {
                        connection.Close();
                    }
                    catch { }
                }
            }

            Compact();
        }

#region IDistributedServerDataManager
        /// <summary>
        /// Removes one user through the list-based path.
        /// </summary>
        public void DeleteUser(Guid uniqueID)
        {
            DeleteUser(uniqueID, false);
        }

        /// <summary>
        /// Wraps the Guid in a one-element list for DeleteUsers.
        /// </summary>
        public void DeleteUser(Guid uniqueID, bool reloadUserCache)
        {
            List<Guid> uniqueIDList = new List<Guid>(1);
            uniqueIDList.Add(uniqueID);
            DeleteUsers(uniqueIDList, false);
        }

        public void DeleteUsers(List<Guid> uniqueIDList, bool reloadUserCache)
        {
            if (uniqueIDList.Count == 0) return;
            if (!IsValidated) ValidateDatabase();

            using (IDbConnection connection = CreateConnection())
            {
                StringBuilder sb = new StringBuilder(1024);
                try
                {
                    using (IDbTransaction transaction = connection.BeginTransaction())
                    {
                        using (IDbCommand command = connection.CreateCommand())
                        {
                            sb.Append("UPDATE HistoricalStatistics SET uniqueGuidID=@emptyID WHERE uniqueGuidID IN (");
                            // The @guid parameters hold GuidMap ids as Int64, not Guid text. A
                            // user with no mapping yet gets an id here, which DeleteGuidMapID
                            // removes again.
                            SqliteParameter parameter = new SqliteParameter("@emptyID", DbType.Int64);
                            parameter.Value = GetGuidMapID(Guid.Empty, connection);
                            command.Parameters.Add(parameter);

                            for (int i = 0, u = uniqueIDList.Count; i != u; i++)
                            {
                                parameter = new SqliteParameter("@guid" + i, DbType.Int64);
                                parameter.Value = GetGuidMapID(uniqueIDList[i], connection);
                                command.Parameters.Add(parameter);

                                if (i != 0) sb.Append(',');
                                sb.Append("@guid" + i);
                            }

                            sb.Append(");");

                            command.CommandText = sb.ToString();
                            command.ExecuteNonQuery();

                            // The builder and parameter list are reset and rebuilt with the same
                            // names for the archive table.
                            sb.Length = 0;
                            command.Parameters.Clear();
                            sb.Append("UPDATE HistoricalStatisticsArchive SET uniqueGuidID=@emptyID WHERE uniqueGuidID IN (");
                            parameter = new SqliteParameter("@emptyID", DbType.Int64);
                            parameter.Value = GetGuidMapID(Guid.Empty, connection);
                            command.Parameters.Add(parameter);

                            for (int i = 0, u = uniqueIDList.Count; i != u; i++)
                            {
                                parameter = new SqliteParameter("@guid" + i, DbType.Int64);
                                parameter.Value = GetGuidMapID(uniqueIDList[i], connection);
                                command.Parameters.Add(parameter);

                                if (i != 0) sb.Append(',');
                                sb.Append("@guid" + i);
                            }

                            sb.Append(");");

                            command.CommandText = sb.ToString();
                            command.ExecuteNonQuery();
                        }

                        // GuidMap rows are removed only after both tables no longer refer to the
                        // users' ids.
                        DeleteGuidMapID(uniqueIDList, connection);

                        transaction.Commit();
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                    {
                        // The builder is cleared between the two updates, so the logged text shows
                        // the statement that was built last.
                        NameValueCollection logData = new NameValueCollection();
                        logData.Add("SQL", sb.ToString());
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, logData);
                    }
                }
                finally
                {
                    //this should not throw exception only if there is a socket bleeding problem
                    try
                    {
                        connection.Close();
                    }
                    catch { }
                }
            }
        }
#endregion
    }
}
