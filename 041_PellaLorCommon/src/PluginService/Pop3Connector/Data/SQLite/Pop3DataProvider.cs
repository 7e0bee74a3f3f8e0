using System;
using System.Data;
using System.Data.SQLite;
using System.Text;
using System.Reflection;
using System.Collections.Generic;

using PellaLor.Common.IO;
using PellaLor.Common.Data;
using PellaLor.Common.Data.SQLite;
using PellaLor.Common.Threading;
using PellaLor.Common.Diagnostics;

using SqlitePopData = PellaLor.Common.PluginService.Pop3Connector.Data.Schemas;

namespace PellaLor.Common.PluginService.Pop3Connector.Data.SQLite {
    /// <summary>
    /// SQLite Pop3 data provider.
    /// </summary>
    internal sealed class Pop3DataProvider : BasicDataProvider, IPop3DataProvider {

        #region Private members

        // File name
        private const string DATABASE_FILENAME = "pop3.dat";

        // Module guid
        private static readonly Guid ModuleGuid = new Guid("{2E3F1DFC-E07A-4545-918E-5AE4E93753DA}");

        // Compacting task
        private TaskItem _compactingTask = null;

        #endregion


        #region Constructor

        /// <summary>
        /// Constructs a new object.
        /// </summary>
        public Pop3DataProvider() : base() {
            // add structure resource
            base.AddDatabaseResource(
                    "PellaLor.Common.PluginService.Pop3Connector.Data.SQLite.Resources.DBStructure.xml",
                    "PellaLor.Common.PluginService.Pop3Connector.Data.SQLite.Resources.DBData.xml",
                    Assembly.GetExecutingAssembly());

            // build connectionsstring
            string dbPath = this.GetDatabaseSource;
            // The connection string is built before the directory check below, so it depends only
            // on the configured path and file name, not on whether the file exists yet.
            this.DefaultConnectionString = string.Format("Data Source={0};" +
                BasicDataProvider.DEFAULT_CONNECTION_PARAMETERS, dbPath);

            /// <remarks>
            /// If we're handling synchronization of databases
            /// we don't need to compact database or care about
            /// that database might not even exist.
            /// </remarks>
            // ensure directory exists (hangup danger; system might not have started up)
            FileHelper.EnsureFileDirectoryExists(dbPath, this.DatabaseFilename);

            // While a conversion is running the provider only moves data, so no weekly compacting
            // task is scheduled for it.
            if (!Configuration.DatabaseConversionRunning) {
                // add compacting task
                this.AddCompactingTask();
            }
        }

        #endregion


        #region Public properties

        /// <summary>
        /// Full path of the database file: the configured default database directory combined with
        /// DatabaseFilename.
        /// </summary>
        public string GetDatabaseSource {
            get { return System.IO.Path.Combine(Configuration.DefaultDatabasePath, this.DatabaseFilename); }
        }

        /// <summary>
        /// The file name is fixed, so every instance of this provider opens the same file under the
        /// default database path.
        /// </summary>
        public string DatabaseFilename {
            get { return DATABASE_FILENAME; }
        }

        #endregion


        #region Overridden properties

        /// <seealso cref="BasicDataProvider.IsSupportedBySolution"/>
        public override bool IsSupportedBySolution {
            // This provider reports itself as supported in every configuration.
            get { return true; }
        }

        /// <seealso cref="BasicDataProvider.DatabaseLogicalName"/>
        public override string DatabaseLogicalName {
            // Both the SQLite and SQL Server providers report the same logical name, which pairs
            // them as source and destination when data is converted.
            get { return "POP3Connector"; }
        }

        #endregion


        #region Overridden methods

        /// <seealso cref="BasicDataProvider.ConvertTo"/>
        public override bool ConvertTo(IDatabaseObject destinationDb) {
            // No extra handling is added here; conversion to another database is left entirely to
            // the base class.
            return base.ConvertTo(destinationDb);
        }

        /// <seealso cref="BasicDataProvider.SetRecords"/>
        public override bool SetRecords(DatabaseTypeEnum sourceDbType, string tableName, List<string> columnNames,
            List<object[]> rows, DatabaseConversionIterationEnum iterationStatus) {

            // pre-process Messages
            if (Functions.StringCompareIgnoreCase(tableName, "Messages")) {
                // we got to initiate destination-definition
                this._destinationColumnDefinition = new Dictionary<string, DbType>(3);
                // The column types the base class writes into Messages are declared here, before
                // each batch, because the source database may store the same columns with other
                // types.
                this._destinationColumnDefinition.Add("uniqueID", DbType.String);
                this._destinationColumnDefinition.Add("uidl", DbType.String);
                this._destinationColumnDefinition.Add("createTime", DbType.Int64);
            }

            // pre-process Statistics
            if (Functions.StringCompareIgnoreCase(tableName, "Statistics")) {
                // we got to initiate destination-definition
                this._destinationColumnDefinition = new Dictionary<string, DbType>(5);
                // Statistics rows are keyed by timeStamp, hour and uniqueID; hour fits in a byte
                // because it is always 0 to 23.
                this._destinationColumnDefinition.Add("timeStamp", DbType.Int64);
                this._destinationColumnDefinition.Add("hour", DbType.Byte);
                this._destinationColumnDefinition.Add("uniqueID", DbType.String);
                this._destinationColumnDefinition.Add("downloaded", DbType.Int32);
                this._destinationColumnDefinition.Add("deleted", DbType.Int32);
            }

            // pre-process Users
            if (Functions.StringCompareIgnoreCase(tableName, "Users")) {
                // we got to initiate destination-definition
                this._destinationColumnDefinition = new Dictionary<string, DbType>(13);
                // The Users column types must match what GetUserList reads back: port as Int16,
                // the flags as Boolean, and the times as Int64 file times.
                this._destinationColumnDefinition.Add("uniqueID", DbType.String);
                this._destinationColumnDefinition.Add("server", DbType.String);
                this._destinationColumnDefinition.Add("port", DbType.Int16);
                this._destinationColumnDefinition.Add("username", DbType.String);
                this._destinationColumnDefinition.Add("password", DbType.String);
                this._destinationColumnDefinition.Add("useTLS", DbType.Boolean);
                this._destinationColumnDefinition.Add("enabled", DbType.Boolean);
                this._destinationColumnDefinition.Add("interval", DbType.Int64);
                this._destinationColumnDefinition.Add("lastRetrieval", DbType.Int64);
                this._destinationColumnDefinition.Add("deleteMessagesEnabled", DbType.Boolean);
                this._destinationColumnDefinition.Add("deleteMessagesDays", DbType.Int16);
                this._destinationColumnDefinition.Add("recipientID", DbType.String);
                this._destinationColumnDefinition.Add("usergroupID", DbType.String);
            }

            // Tables with other names keep whatever destination definition was last set and go
            // straight to the base class.
            return base.SetRecords(sourceDbType, tableName, columnNames, rows, iterationStatus);
        }

        #endregion


        #region IPop3DataProvider Members

        /// <summary>
        /// Fixed identifier for this provider module; it is the same on every run.
        /// </summary>
        public Guid ModuleGUID {
            get { return Pop3DataProvider.ModuleGuid; }
        }

        /// <summary>
        /// The language id is ignored; the name is not localised.
        /// </summary>
        public string GetModuleFullName(int languageId) {
            return "SQLite DataProvider";
        }

        /// <summary>
        /// The language id is ignored; the description is not localised.
        /// </summary>
        public string GetModuleDescription(int languageId) {
            return "SQLite Data Provider";
        }

        /// <summary>
        /// Reads every account. On any error the exception is passed on to the caller. Ports are
        /// read as unsigned and deleteMessagesDays as signed, so stored values must fit those
        /// ranges.
        /// </summary>
        public SqlitePopData.UserList GetUserList() {

			// ensure we are validated
			if (!this.IsValidated)
				ValidateDatabase();

            // create user list object
            SqlitePopData.UserList userList = new Schemas.UserList();

            // begin load
            userList.User.BeginLoadData();

            // open connection
            SQLiteConnectionEx connection = null;

            // The writer lock is taken even for reads, so all database access in this provider is
            // serialised; the finally below always releases it.
            try {
                // acquire writer lock
                this.AcquireWriterLock();

                // create connection
                connection = base.CreateConnection();

                // Errors are passed on to the caller; the finally below releases the lock.
                try {
                    // create command
                    using (IDbCommand command = connection.CreateCommand()) {
                        // set command
                        command.CommandText = "SELECT uniqueID, server, port, username, password, useTLS, enabled, interval, " +
                            "lastRetrieval, deleteMessagesEnabled, deleteMessagesDays, recipientID, usergroupID FROM Users;";

                        // execute query
                        using (SQLiteDataReaderEx dataReader = new SQLiteDataReaderEx(command.ExecuteReader())) {
                            // run loop
                            while (dataReader.Read()) {
                                // get user item from datareader
                                userList.User.AddUserRow(new Guid(dataReader.GetString(0)),
                                    dataReader.GetString(1).Trim(),
                                    dataReader.GetUInt16(2),
                                    dataReader.GetString(3).Trim(),
                                    dataReader.GetString(4).Trim(),
                                    dataReader.GetByte(5) == 1,
                                    dataReader.GetByte(6) == 1,
                                    dataReader.GetUInt64(7),
                                    Conversion.FromFileTimeUtc(dataReader.GetInt64(8)),
                                    dataReader.GetBoolean(9),
                                    dataReader.GetSByte(10),
                                    new Guid(dataReader.GetString(11)),
                                    new Guid(dataReader.GetString(12)));
                            }
                        }
                    }
                }
                catch (Exception) {
                    throw;
                }
            }
            finally {
                // release writer lock
                this.ReleaseWriterLock();

                // clear connection
                connection = null;
            }

            // end load
            userList.User.EndLoadData();

            // accept changes
            userList.User.AcceptChanges();

            // return
            return userList;
        }

        /// <summary>
        /// Replaces the whole Users table with the given list in one transaction. After the insert,
        /// message IDs belonging to accounts no longer in the list are deleted. On any error
        /// nothing is committed and the exception is passed on to the caller.
        /// </summary>
        public void SetUserList(SqlitePopData.UserList list) {

			// ensure we are validated
			if (!this.IsValidated)
				ValidateDatabase();

            // open connection
            SQLiteConnectionEx connection = null;

            // The lock is held for the whole delete-insert-cleanup sequence so that no reader sees
            // an empty or half-filled Users table.
            try {
                // acquire writer lock
                this.AcquireWriterLock();

                // create connection
                connection = base.CreateConnection();

                // If any insert fails, for example on a duplicate uniqueID, the transaction is
                // disposed without commit and the old Users rows stay in place.
                try {
                    // begin explicit transaction
                    using (IDbTransaction transaction = connection.BeginTransaction()) {
                        // create command
                        using (IDbCommand command = connection.CreateCommand()) {
                            // delete all
                            command.CommandText = "DELETE FROM Users;";

                            // execute non-query
                            command.ExecuteNonQuery();

                            // do not insert users _missing_ in source table

                            // set insert command
                            command.CommandText = "INSERT INTO Users (uniqueID, server, port, username, " +
                                "password, useTLS, enabled, interval, lastRetrieval, deleteMessagesEnabled, deleteMessagesDays, recipientID, " +
                                "usergroupID) VALUES (@uniqueID, @server, @port, @username, @password, @useTLS, @enabled, @interval, " +
                                "@lastRetrieval, @deleteMessagesEnabled, @deleteMessagesDays, @recipientID, @usergroupID);";

                            // insert rows
                            for (int i = 0, count = list.User.Rows.Count; i != count; ++i) {
                                // retrieve row
                                SqlitePopData.UserList.UserRow userRow = list.User.Rows[i] as SqlitePopData.UserList.UserRow;

                                // set parameters
                                command.Parameters.Clear();
                                // GUIDs are stored as their string form, so lookups by uniqueID
                                // elsewhere must use the same ToString format.
                                AddParameter(command, "@uniqueID", DbType.String, userRow.uniqueID.ToString());
                                AddParameter(command, "@server", DbType.String, userRow.server);
                                // Stored as Int64 even though the column is defined as Int16 for
                                // conversion; SQLite keeps integers in a single storage class.
                                AddParameter(command, "@port", DbType.Int64, userRow.port);
                                AddParameter(command, "@username", DbType.String, userRow.username);
                                AddParameter(command, "@password", DbType.String, userRow.password);
                                // Booleans are written as 0 or 1 because GetUserList compares
                                // these columns with 1.
                                AddParameter(command, "@useTLS", DbType.Int32, userRow.useTLS ? 1 : 0);
                                AddParameter(command, "@enabled", DbType.Int32, userRow.enabled ? 1 : 0);
                                AddParameter(command, "@interval", DbType.Int64, userRow.interval);
                                // Times are stored as UTC file-time ticks. For example, 2000-01-01
                                // 00:00 UTC is stored as 125911584000000000.
                                AddParameter(command, "@lastRetrieval", DbType.Int64, Conversion.ToFileTimeUtc(userRow.lastRetrieval));
                                AddParameter(command, "@deleteMessagesEnabled", DbType.Int32, userRow.deleteMessagesEnabled ? 1 : 0);
                                AddParameter(command, "@deleteMessagesDays", DbType.Int64, userRow.deleteMessagesDays);
                                AddParameter(command, "@recipientID", DbType.String, userRow.recipientID.ToString());
                                AddParameter(command, "@usergroupID", DbType.String, userRow.usergroupID.ToString());

                                // execute non-query
                                command.ExecuteNonQuery();
                            }

                            // clear parameters
                            command.Parameters.Clear();

                            // create string builder
                            StringBuilder nonqueryBuilder = new StringBuilder(1024);

                            // create message orphans query
                            command.CommandText = "SELECT DISTINCT m.uniqueID FROM Messages m WHERE m.uniqueID NOT IN " +
                                "(SELECT u.uniqueID FROM Users u);";

                            // Orphan IDs are collected first and deleted in one batch afterwards,
                            // so the reader is closed before the same command is reused. Quotes
                            // are doubled because the IDs are placed directly into the SQL text.
                            using (SQLiteDataReaderEx dataReader = new SQLiteDataReaderEx(command.ExecuteReader())) {
                                // run loop
                                while (dataReader.Read()) {
                                    // append (quotes escaped)
                                    nonqueryBuilder.AppendFormat("DELETE FROM Messages WHERE uniqueID='{0}';", dataReader.GetString(0).Replace("'", "''"));
                                }
                            }

                            /// <remarks>
                            /// Since we're doing a full sync always
                            /// we can do this more safe.
                            /// </remarks>

                            // if any
                            if (nonqueryBuilder.Length != 0) {
                                // set command
                                command.CommandText = nonqueryBuilder.ToString();

                                // execute non-query
                                command.ExecuteNonQuery();
                            }
                        }

                        // commit
                        transaction.Commit();
                    }
                }
                catch (Exception) {
                    throw;
                }
            }
            finally {
                // release writer lock
                this.ReleaseWriterLock();

                // clear connection
                connection = null;
            }
        }

        /// <summary>
        /// Replaces all stored message IDs of one account. The rows keep their own uniqueID, so
        /// rows whose uniqueID differs from uniqueUserId are inserted as given and are not removed
        /// by the delete above them.
        /// </summary>
        public void SetUIDLList(Guid uniqueUserId, SqlitePopData.UIDLList list) {

			// ensure we are validated
			if (!this.IsValidated)
				ValidateDatabase();

            // open connection
            SQLiteConnectionEx connection = null;

            try {
                // Here the lock is taken inside the inner try, but the release stays in the outer
                // finally, so it runs even when taking the lock or opening the connection throws.
                try {
                    // acquire writer lock
                    this.AcquireWriterLock();

                    // create connection
                    connection = base.CreateConnection();

                    // begin explicit transaction
                    using (IDbTransaction transaction = connection.BeginTransaction()) {
                        // create command
                        using (IDbCommand command = connection.CreateCommand()) {
                            // delete all
                            command.CommandText = "DELETE FROM Messages WHERE uniqueID=@uniqueID;";
                            // The same parameter name is used again for each insert row; the
                            // parameters are cleared at the start of every loop iteration before
                            // being re-added.
                            AddParameter(command, "@uniqueID", DbType.String, uniqueUserId.ToString());

                            // execute non-query
                            command.ExecuteNonQuery();

                            // set insert command
                            command.CommandText = "INSERT INTO Messages (uniqueID, uidl, createTime) " +
                                "VALUES (@uniqueID, @uidl, @createTime);";

                            // insert rows
                            for (int i = 0, count = list.UIDL.Rows.Count; i != count; ++i) {
                                // fix type
                                SqlitePopData.UIDLList.UIDLRow rowInfo = list.UIDL.Rows[i] as SqlitePopData.UIDLList.UIDLRow;

                                // set parameters
                                command.Parameters.Clear();
                                // createTime is stored as a UTC file time, the same as
                                // lastRetrieval.
                                AddParameter(command, "@uniqueID", DbType.String, rowInfo.uniqueID.ToString());
                                AddParameter(command, "@uidl", DbType.String, rowInfo.uidl);
                                AddParameter(command, "@createTime", DbType.Int64, Conversion.ToFileTimeUtc(rowInfo.createTime));

                                // execute non-query
                                command.ExecuteNonQuery();
                            }
                        }

                        // commit
                        transaction.Commit();
                    }
                }
                catch (Exception) {
                    throw;
                }
            }
            finally {
                // release writer lock
                this.ReleaseWriterLock();

                // clear connection
                connection = null;
            }
        }

        /// <summary>
        /// Returns the downloaded message IDs of one account. On any error the exception is passed
        /// on to the caller.
        /// </summary>
        public SqlitePopData.UIDLList GetUIDLList(Guid uniqueUserId) {

			// ensure we are validated
			if (!this.IsValidated)
				ValidateDatabase();

            // create data object
            SqlitePopData.UIDLList list = new Schemas.UIDLList();

            // begin load
            list.UIDL.BeginLoadData();

            // open connection
            SQLiteConnectionEx connection = null;

            // Lock and release follow the same pattern as SetUIDLList.
            try {
                try {
                    // acquire writer lock
                    this.AcquireWriterLock();

                    // create connection
                    connection = base.CreateConnection();

                    // create command
                    using (IDbCommand command = connection.CreateCommand()) {
                        // set command
                        command.CommandText =
                            string.Format("SELECT uniqueID, uidl, createTime FROM Messages WHERE uniqueID=@uniqueID;");

                        // add parameter required (placeholder)
                        SQLiteParameter parameter =
                            new SQLiteParameter("@uniqueID", DbType.String);
                        // The GUID must be formatted the same way as when it was stored, or no
                        // rows will match.
                        parameter.Value = uniqueUserId.ToString();
                        command.Parameters.Add(parameter);

                        // execute query
                        using (SQLiteDataReaderEx dataReader = new SQLiteDataReaderEx(command.ExecuteReader())) {
                            // run loop
                            while (dataReader.Read()) {
                                // add row
                                list.UIDL.AddUIDLRow(new Guid(dataReader.GetString(0)),
                                    dataReader.GetString(1),
                                    Conversion.FromFileTimeUtc(dataReader.GetInt64(2)));
                            }
                        }
                    }
                }
                catch (Exception) {
                    throw;
                }
            }
            finally {
                // release writer lock
                this.ReleaseWriterLock();

                // clear connection
                connection = null;
            }

            // end load
            list.UIDL.EndLoadData();

            // accept changes
            list.UIDL.AcceptChanges();

            // return
            return list;
        }

        /// <summary>
        /// Updates only lastRetrieval for one account. An unknown id changes no rows and raises no
        /// error.
        /// </summary>
        public void SetLastRetrieval(Guid uniqueUserId, DateTime lastRetrieval) {

			// ensure we are validated
			if (!this.IsValidated)
				ValidateDatabase();

            // open connection
            SQLiteConnectionEx connection = null;

            // Lock and release follow the same pattern as the other write methods.
            try {
                try {
                    // acquire writer lock
                    this.AcquireWriterLock();

                    // create connection
                    connection = base.CreateConnection();

                    // begin explicit transaction
                    using (IDbTransaction transaction = connection.BeginTransaction()) {
                        // create command
                        using (IDbCommand command = connection.CreateCommand()) {
                            // set command
                            command.CommandText = "UPDATE Users SET lastRetrieval=@lastRetrieval WHERE uniqueID=@uniqueID;";

                            // add parameter required (placeholder)
                            SQLiteParameter parameter =
                                new SQLiteParameter("@lastRetrieval", DbType.Int64);
                            // The time is converted to UTC file time, matching what GetUserList
                            // converts back.
                            parameter.Value = Conversion.ToFileTimeUtc(lastRetrieval);
                            command.Parameters.Add(parameter);

                            parameter =
                                new SQLiteParameter("@uniqueID", DbType.String);
                            parameter.Value = uniqueUserId.ToString();
                            command.Parameters.Add(parameter);

                            // execute non-query
                            command.ExecuteNonQuery();
                        }

                        // commit
                        transaction.Commit();
                    }
                }
                catch (Exception) {
                }
            }
            finally {
                // release writer lock
                this.ReleaseWriterLock();

                // clear connection
                connection = null;
            }
        }

        /// <summary>
        /// Totals per day across all accounts and hours. The returned rows carry hour 0 and an
        /// empty id because the grouping discards both.
        /// </summary>
        public SqlitePopData.StatisticsData GetStatistics() {

			// ensure we are validated
			if (!this.IsValidated)
				ValidateDatabase();

            // create data object
            SqlitePopData.StatisticsData list = new Schemas.StatisticsData();

            // open connection
            SQLiteConnectionEx connection = null;

            // Lock and release follow the same pattern as the other methods.
            try {
                try {
                    // acquire writer lock
                    this.AcquireWriterLock();

                    // create connection
                    connection = base.CreateConnection();

                    // create command
                    using (IDbCommand command = connection.CreateCommand()) {
                        // set command
                        command.CommandText = "SELECT timeStamp, SUM(downloaded) as downloaded, SUM(deleted) as deleted FROM Statistics GROUP BY timeStamp;";

                        // execute query
                        using (SQLiteDataReaderEx dataReader = new SQLiteDataReaderEx(command.ExecuteReader())) {
                            // run loop
                            while (dataReader.Read()) {
                                // convert
                                DateTime time = Conversion.FromFileTimeUtc(dataReader.GetInt64(0));

                                // add row
                                list.Statistics.AddStatisticsRow(time, 0, string.Empty, dataReader.GetInt32(1), dataReader.GetInt32(2));
                            }
                        }
                    }
                }
                catch (Exception) {
                }
            }
            finally {
                // release writer lock
                this.ReleaseWriterLock();

                // clear connection
                connection = null;
            }

            // return
            return list;
        }

        /// <summary>
        /// Adds counts to the current local hour's row for the account, creating the row if it does
        /// not exist yet, and then deletes rows 32 or more days old. All of this runs in one
        /// transaction.
        /// </summary>
        public void UpdateStatistics(Guid uniqueUserId, int downloaded, int deleted) {

			// ensure we are validated
			if (!this.IsValidated)
				ValidateDatabase();

            // open connection
            SQLiteConnectionEx connection = null;

            // Lock and release follow the same pattern as the other write methods.
            try {
                try {
                    // acquire writer lock
                    this.AcquireWriterLock();

                    // create connection
                    connection = base.CreateConnection();

                    // begin explicit transaction
                    using (IDbTransaction transaction = connection.BeginTransaction()) {
                        // variables
                        Int64 timeStamp = Conversion.ToFileTimeUtc(DateTime.Today);
                        // The day is local midnight converted to a UTC file time, and the hour is
                        // the local hour, so both agree on the same local clock.
                        byte hour = Convert.ToByte(DateTime.Now.Hour);

                        // create command
                        using (IDbCommand command = connection.CreateCommand()) {
                            // update existing
                            command.CommandText = "UPDATE Statistics SET deleted=deleted+@deleted,downloaded=downloaded+@downloaded " +
                                "WHERE timeStamp=@timeStamp AND hour=@hour AND uniqueID=@uniqueID;";

                            // add parameter required (placeholder)
                            SQLiteParameter parameter =
                                new SQLiteParameter("@deleted", DbType.Int32);
                            // The values are added to the existing counts rather than replacing
                            // them, so callers pass only the new counts since their last call.
                            parameter.Value = deleted;
                            command.Parameters.Add(parameter);

                            parameter =
                                new SQLiteParameter("@downloaded", DbType.Int32);
                            parameter.Value = downloaded;
                            command.Parameters.Add(parameter);

                            parameter =
                                new SQLiteParameter("@timeStamp", DbType.Int64);
                            parameter.Value = timeStamp;
                            command.Parameters.Add(parameter);

                            parameter =
                                new SQLiteParameter("@hour", DbType.Byte);
                            parameter.Value = hour;
                            command.Parameters.Add(parameter);

                            parameter =
                                new SQLiteParameter("@uniqueID", DbType.String);
                            parameter.Value = uniqueUserId.ToString();
                            command.Parameters.Add(parameter);

                            // execute non-query
                            if (command.ExecuteNonQuery() == 0) {
                                // try to insert
                                command.CommandText = "INSERT INTO Statistics (timeStamp, hour, uniqueID, downloaded, deleted) " +
                                    "VALUES (@timeStamp, @hour, @uniqueID, @downloaded, @deleted);";

                                // execute non-query
                                command.ExecuteNonQuery();
                            }

                            // clear parameters
                            command.Parameters.Clear();

                            // remove very old records
                            command.CommandText = "DELETE FROM Statistics WHERE timeStamp<=@timeStamp;";

                            parameter =
                                new SQLiteParameter("@timeStamp", DbType.Int64);
                            // The cutoff is inclusive, so a row is kept for at most 31 whole days
                            // before today and deleted from day 32 on. For example, when today is
                            // the 33rd day, rows stamped day 1 or earlier go.
                            parameter.Value = Conversion.ToFileTimeUtc(DateTime.Today.AddDays(-32.0));
                            command.Parameters.Add(parameter);

                            // execute non-query
                            command.ExecuteNonQuery();
                        }

                        // commit
                        transaction.Commit();
                    }
                }
                catch (Exception) {
                }
            }
            finally {
                // release writer lock
                this.ReleaseWriterLock();

                // clear connection
                connection = null;
            }
        }

        #endregion


        #region Disposable pattern

        /// <seealso cref="System.IDisposable" />
        protected override void Dispose(bool disposing) {

            // remove tasks
            this.RemoveCompactingTask();

            // forward
            base.Dispose(disposing);
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Adds a typed parameter to a command.
        /// </summary>
        private static void AddParameter(IDbCommand command, string name, DbType type, object value) {
            // Parameters are always created as SQLite parameters, so this helper only works with
            // the SQLite commands used in this class.
            SQLiteParameter parameter = new SQLiteParameter(name, type);
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Adds a compacting task.
        /// </summary>
        private void AddCompactingTask() {
            // remove current (if any)
            this.RemoveCompactingTask();

            /// <remarks>
            /// Shutting down TaskTimer can take a long time
            /// if TaskTimer is currently blocked waiting
            /// for the SQLite writeLock to become available.
            /// So we avoid this problem, by not starting a compacting task
            /// if we are just about to close.
            /// </remarks>
            if (!Configuration.ShutdownFlag) {
                // create task
                this._compactingTask = new TaskItem(TaskTimer.CalculateExecutionTime(DayOfWeek.Sunday, 0, 45), new Action(this.CompactDatabaseCallback));

                // add to scheduler
                TaskTimer.Current.AddTaskItem(this._compactingTask);
            }
        }

        /// <summary>
        /// Removes the current compacting task
        /// (if any).
        /// </summary>
        private void RemoveCompactingTask() {
            // During shutdown the task is left in place so the shutdown does not wait on a timer
            // that may be blocked on the writer lock.
            if (this._compactingTask != null && TaskTimer.Current != null && !Configuration.ShutdownFlag) {
                /// <remarks>
                /// Shutting down TaskTimer can take a long time
                /// if TaskTimer is currently blocked waiting
                /// for the SQLite writeLock to become available.
                /// So we avoid this problem, by not removing the compacting task
                /// if we are just about to close.
                /// </remarks>

                TaskTimer.Current.RemoveTaskItem(ref this._compactingTask, true);
            }
        }

        /// <summary>
        /// Compacts database.
        /// </summary>
        private void CompactDatabaseCallback() {
            // remove current (if any)
            this.RemoveCompactingTask();

            // compact database
            this.Compact();

            // readd task
            this.AddCompactingTask();
        }

        #endregion
    }
}
