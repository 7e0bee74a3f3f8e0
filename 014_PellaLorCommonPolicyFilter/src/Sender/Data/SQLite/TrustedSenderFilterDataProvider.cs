using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using PellaLor.Common.Data;
using PellaLor.Common.Data.SQLite;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Policy.Filter.Sender.Data.SQLite
{
    /// <summary>
    /// Data provider for the SQLite database backend.
    /// </summary>
    internal sealed class TrustedSenderFilterDataProvider : PellaLor.Common.Data.SQLite.BasicDataProvider, ITrustedSenderFilterDataProvider
    {
        #region Constants and Fields

        // module identification guid
        private static readonly Guid ModuleGuid = new Guid(0x2e3f1dfc, 0xe07a, 0x4545, 0x91, 0x8e, 0x5a, 0xe4, 0xe9, 0x37, 0x53, 0xda);
        private const string DATABASE_FILENAME = "trustedsender.dat";

        /// <summary>
        /// The scheduled weekly compaction item. It is null while nothing is scheduled, and it is
        /// replaced every time the task is re-added.
        /// </summary>
        private TaskItem _compactingTask;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TrustedSenderFilterDataProvider"/> class.
        /// </summary>
        public TrustedSenderFilterDataProvider()
        {
            // The database file lives in the configured default database folder under
            // DATABASE_FILENAME, and the shared default connection parameters are appended to it.
            DefaultConnectionString = string.Format("Data Source={0};" + DEFAULT_CONNECTION_PARAMETERS, Path.Combine(Configuration.DefaultDatabasePath, DATABASE_FILENAME));
            // Registers the embedded structure and data definitions, which ValidateDatabase uses
            // to create or check the TrustedSenderData table.
            AddDatabaseResource("PellaLor.Common.Policy.Filter.Sender.Data.SQLite.Resources.DBStructure.xml", "PellaLor.Common.Policy.Filter.Sender.Data.SQLite.Resources.DBData.xml", Assembly.GetExecutingAssembly());
            // No weekly compaction is scheduled while a database conversion is running, so Compact
            // never runs against a file that is being converted.
            if (!Configuration.DatabaseConversionRunning) {
                AddCompactingTask();
            }
        }
        #endregion

        #region ITrustedSenderFilterDataProvider Members

        /// <summary>
        /// Gets a value indicating whether the filter type is supported by the version of the product.
        /// </summary>
        /// <value>
        /// <c>true</c> if the filter type is supported; otherwise, <c>false</c>.
        /// </value>
        public override bool IsSupportedBySolution
        {
            get
            {
                return Common.Policy.Filter.TrustedSender.Outbound.TrustedSenderFilterInformationProvider.IsTrustedSenderSupportedBySolution;
            }
        }

        /// <summary>
        /// Gets the database logical name.
        /// </summary>
        /// <value>The database logical name.</value>
        public override string DatabaseLogicalName
        {
            get
            {
                return "SenderFilterTrustedSender";
            }
        }

        /// <summary>
        /// Converts the database to the specified data provider.
        /// </summary>
        /// <param name="destinationDb">
        /// The destination database which should be used to transfer the data to.
        /// </param>
        /// <returns>
        /// <c>true</c> if the source database could be converted to the destination database; 
        /// otherwise <c>false</c>.
        /// </returns>
        public override bool ConvertTo(IDatabaseObject destinationDb)
        {
            return base.ConvertTo(destinationDb);
        }

        /// <summary>
        /// Sets new records in a specified table.
        /// </summary>
        /// <param name="sourceDbType">Source database type.</param>
        /// <param name="tableName">Name of the table to which to add the new records.</param>
        /// <param name="columnNames">The name of the columns in their order of occurring.</param>
        /// <param name="rows">The new rows which should be added in their order of occuring.</param>
        /// <param name="iterationStatus">The iteration status.</param>
        /// <returns>
        /// <c>true</c> if all records could be added; otherwise <c>false</c>.
        /// </returns>
        public override bool SetRecords(DatabaseTypeEnum sourceDbType, string tableName, System.Collections.Generic.List<string> columnNames, System.Collections.Generic.List<object[]> rows, DatabaseConversionIterationEnum iterationStatus)
        {
            return base.SetRecords(sourceDbType, tableName, columnNames, rows, iterationStatus);
        }

        /// <summary>
        /// Gets the module GUID.
        /// </summary>
        /// <value>The module GUID.</value>
        public Guid ModuleGUID
        {
            get { return ModuleGuid; }
        }

        /// <summary>
        /// Gets the full name of the module.
        /// </summary>
        /// <param name="languageId">The language id which should be used.</param>
        /// <returns>
        /// The full name of the module.
        /// </returns>
        public string GetModuleFullName(int languageId) {
            return "SQLite DataProvider";
        }

        /// <summary>
        /// Gets the module description.
        /// </summary>
        /// <param name="languageId">The language id which should be used.</param>
        /// <returns>
        /// The description of the module.
        /// </returns>
        public string GetModuleDescription(int languageId) {
            return "SQLite Data Provider";
        }

        /// <summary>
        /// Adds or updates the trusted sender entry.
        /// </summary>
        /// <param name="policyGuid">The policy unique identifier.</param>
        /// <param name="uniqueUserId">The unique identifier of the user.</param>
        /// <param name="recipientEmailAddress">The recipient email address.</param>
        public void AddTrustedSender(Guid policyGuid, Guid uniqueUserId, string recipientEmailAddress)
        {
            NameValueCollection errorData;
            // Validation runs lazily on first use, so every public method checks it before
            // touching the table.
            if (!IsValidated) {
                ValidateDatabase();
            }
            SQLiteConnectionEx dbConnection = null;
            try {
                // The writer lock covers the whole update-then-insert pair, so two callers cannot
                // both miss the update and insert the same user and address twice.
                AcquireWriterLock();
                dbConnection = CreateConnection();
                using (SQLiteTransaction dbTransaction = dbConnection.BeginTransaction()) {
                    // If no transaction could be started, nothing is written and no error is
                    // logged.
                    if (dbTransaction != null) {
                        using (SQLiteCommand dbCommand = dbConnection.CreateCommand()) {
                            // try to update the entry first
                            long timestamp = DateTime.UtcNow.ToFileTimeUtc();
                            // The timestamp is in FILETIME units, 100 ns ticks since 1601 UTC.
                            // CleanUp compares against the same unit, so both must keep using
                            // ToFileTimeUtc.
                            dbCommand.Parameters.Clear();
                            // The match is on user and address only, not on policy. An existing
                            // entry keeps the policyGUID it was first inserted with, and only its
                            // timestamp is refreshed.
                            dbCommand.CommandText = "UPDATE TrustedSenderData SET timestamp=@timestamp WHERE uniqueUserID=@uniqueUserID" +
                                                    " AND recipientEmailAddress=@recipientEmailAddress;";
                            SQLiteParameter parameter = new SQLiteParameter("@timestamp", DbType.Int64);
                            parameter.Value = timestamp;
                            dbCommand.Parameters.Add(parameter);
                            parameter = new SQLiteParameter("@uniqueUserID", DbType.String);
                            parameter.Value = Functions.GuidToString(uniqueUserId);
                            dbCommand.Parameters.Add(parameter);
                            parameter = new SQLiteParameter("@recipientEmailAddress", DbType.String);
                            // Addresses are stored in lower case. IsSenderTrusted lower-cases its
                            // input the same way, so the lookup ignores case. A null address
                            // throws here, and the exception is caught and logged below.
                            parameter.Value = recipientEmailAddress.ToLowerInvariant();
                            dbCommand.Parameters.Add(parameter);
                            // Zero rows updated means there is no entry yet. The INSERT reuses the
                            // three parameters already bound and adds only @policyGuid.
                            if (dbCommand.ExecuteNonQuery() == 0) {
                                // if the item is not already existing we have to add a new item
                                dbCommand.CommandText = "INSERT INTO TrustedSenderData (policyGUID, uniqueUserID, recipientEmailAddress, timestamp)" +
                                                        " VALUES " +
                                                        "(@policyGuid, @uniqueUserID, @recipientEmailAddress, @timestamp);";
                                parameter = new SQLiteParameter("@policyGuid", DbType.String);
                                parameter.Value = Functions.GuidToString(policyGuid);
                                dbCommand.Parameters.Add(parameter);
                                dbCommand.ExecuteNonQuery();
                            }
                        }
                        // Commit happens only after both statements succeed. If an exception
                        // occurs first, the transaction is disposed uncommitted and the update is
                        // rolled back.
                        dbTransaction.Commit();
                    }
                }
            }
            catch (Exception ex) {
                // Failures are logged and swallowed, so the caller gets no sign that the entry was
                // not stored.
                if (ExceptionLog.Enabled) {
                    errorData = new NameValueCollection(3);
                    errorData.Add("policyGuid", Functions.GuidToString(policyGuid));
                    errorData.Add("uniqueUserId", Functions.GuidToString(uniqueUserId));
                    errorData.Add("recipientEmailAddress", recipientEmailAddress);
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Exception, errorData);
                }
            }
            finally {
                ReleaseWriterLock();
                dbConnection = null;
            }
        }

        /// <summary>
        /// Clears the specified policy trusted sender list.
        /// </summary>
        /// <param name="policyGuid">The policy unique identifier.</param>
        public void ClearTrustedSenderList(Guid policyGuid)
        {
            NameValueCollection errorData;
            if (!IsValidated) {
                ValidateDatabase();
            }
            SQLiteConnectionEx dbConnection = null;
            try {
                AcquireWriterLock();
                dbConnection = CreateConnection();
                using (SQLiteTransaction dbTransaction = dbConnection.BeginTransaction()) {
                    if (dbTransaction != null) {
                        using (SQLiteCommand dbCommand = dbConnection.CreateCommand()) {
                            // This removes every user's entries for the policy, whatever their
                            // age.
                            dbCommand.CommandText = "DELETE FROM TrustedSenderData WHERE policyGUID=@policyGUID;";
                            SQLiteParameter parameter = new SQLiteParameter("@policyGUID", DbType.String);
                            parameter.Value = Functions.GuidToString(policyGuid);
                            dbCommand.Parameters.Add(parameter);
                            dbCommand.ExecuteNonQuery();
                        }
                        dbTransaction.Commit();
                    }
                }
            }
            catch (Exception ex) {
                if (ExceptionLog.Enabled) {
                    errorData = new NameValueCollection(1);
                    errorData.Add("policyGuid", Functions.GuidToString(policyGuid));
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Exception, errorData);
                }
            }
            finally {
                ReleaseWriterLock();
                dbConnection = null;
            }
        }

        /// <summary>
        /// Removes all trusted senders for the specified policy which are older than the retention days.
        /// </summary>
        /// <param name="policyGuid">The policy unique identifier.</param>
        /// <param name="retentionDays">The retention days.</param>
        public void CleanUp(Guid policyGuid, int retentionDays)
        {
            NameValueCollection errorData;
            if (!IsValidated) {
                ValidateDatabase();
            }
            SQLiteConnectionEx dbConnection = null;
            try {
                AcquireWriterLock();
                dbConnection = CreateConnection();
                using (SQLiteTransaction dbTransaction = dbConnection.BeginTransaction()) {
                    if (dbTransaction != null) {
                        using (SQLiteCommand dbCommand = dbConnection.CreateCommand()) {
                            // The cutoff is now minus retentionDays. For example, 30 keeps the
                            // last 30 days, and 0 deletes everything older than the current
                            // moment. Entries refreshed by AddTrustedSender get a new timestamp
                            // and survive.
                            long timestamp = DateTime.UtcNow.AddDays((retentionDays * -1)).ToFileTimeUtc();
                            // The strict less-than keeps an entry whose timestamp equals the
                            // cutoff exactly.
                            dbCommand.CommandText = "DELETE FROM TrustedSenderData WHERE policyGUID=@policyGUID AND timestamp<@timestamp;";
                            SQLiteParameter parameter = new SQLiteParameter("@policyGUID", DbType.String);
                            parameter.Value = Functions.GuidToString(policyGuid);
                            dbCommand.Parameters.Add(parameter);
                            parameter = new SQLiteParameter("@timestamp", DbType.Int64);
                            parameter.Value = timestamp;
                            dbCommand.Parameters.Add(parameter);
                            dbCommand.ExecuteNonQuery();
                        }
                        dbTransaction.Commit();
                    }
                }
            }
            catch (Exception ex) {
                if (ExceptionLog.Enabled) {
                    errorData = new NameValueCollection(2);
                    errorData.Add("policyGuid", Functions.GuidToString(policyGuid));
                    errorData.Add("retentionDays", Conversion.ToStringLookup(retentionDays));
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Exception, errorData);
                }
            }
            finally {
                ReleaseWriterLock();
                dbConnection = null;
            }
        }

        /// <summary>
        /// Deletes the specified unique user ids from all trusted sender entries of each policy.
        /// </summary>
        /// <param name="uniqueUserIdList">The unique user id list.</param>
        public void DeleteUsers(Guid[] uniqueUserIdList)
        {
            if (!IsValidated) {
                ValidateDatabase();
            }
            SQLiteConnectionEx dbConnection = null;
            try {
                AcquireWriterLock();
                dbConnection = CreateConnection();
                using (SQLiteTransaction dbTransaction = dbConnection.BeginTransaction()) {
                    if (dbTransaction != null) {
                        using (SQLiteCommand dbCommand = dbConnection.CreateCommand()) {
                            // All ids are deleted in one transaction, so either every id is
                            // removed or none is. An empty array commits an empty transaction.
                            foreach (Guid uniqueUserId in uniqueUserIdList) {
                                dbCommand.CommandText = "DELETE FROM TrustedSenderData WHERE uniqueUserID=@uniqueUserID;";
                                SQLiteParameter parameter = new SQLiteParameter("@uniqueUserID", DbType.String);
                                parameter.Value = Functions.GuidToString(uniqueUserId);
                                dbCommand.Parameters.Add(parameter);
                                dbCommand.ExecuteNonQuery();
                                // Parameters are cleared each pass so that @uniqueUserID is not
                                // added twice to the same command.
                                dbCommand.Parameters.Clear();
                            }
                        }
                        dbTransaction.Commit();
                    }
                }
            }
            catch (Exception ex) {
                if (ExceptionLog.Enabled) {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Exception);
                }
            }
            finally {
                ReleaseWriterLock();
                dbConnection = null;
            }
        }

        /// <summary>
        /// Determines whether the specified sender is set to be trusted for the unique user.
        /// </summary>
        /// <param name="receivingUniqueUserId">The receiving user unique identifier.</param>
        /// <param name="senderEmailAddress">The sender email address.</param>
        /// <returns>
        /// 	<c>true</c> if the recipient's email address of the outgoing message already is known for the user; otherwise <c>false</c>.
        /// </returns>
        public bool IsSenderTrusted(Guid receivingUniqueUserId, string senderEmailAddress)
        {
            if (!IsValidated) {
                ValidateDatabase();
            }
            SQLiteConnectionEx dbConnection = null;
            try {
                AcquireWriterLock();
                dbConnection = CreateConnection();
                using (SQLiteCommand dbCommand = dbConnection.CreateCommand()) {
                    // find the sender for the user in all policies
                    dbCommand.CommandText = "SELECT timestamp FROM TrustedSenderData WHERE uniqueUserID=@uniqueUserID AND recipientEmailAddress=@recipientEmailAddress;";
                    SQLiteParameter parameter = new SQLiteParameter("@uniqueUserID", DbType.String);
                    parameter.Value = Functions.GuidToString(receivingUniqueUserId);
                    dbCommand.Parameters.Add(parameter);
                    parameter = new SQLiteParameter("@recipientEmailAddress", DbType.String);
                    parameter.Value = senderEmailAddress.ToLowerInvariant();
                    dbCommand.Parameters.Add(parameter);
                    object timestamp = dbCommand.ExecuteScalar();
                    // ExecuteScalar gives null when no row matches and DBNull when the column is
                    // null. Both count as not trusted.
                    return (timestamp != DBNull.Value) && (timestamp != null);
                }
            }
            catch (Exception ex) {
                if (ExceptionLog.Enabled) {
                    NameValueCollection errorData = new NameValueCollection(2);
                    errorData.Add("receivingUniqueUserId", Functions.GuidToString(receivingUniqueUserId));
                    errorData.Add("senderEmailAddress", senderEmailAddress);
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Exception, errorData);
                }
            }
            finally {
                ReleaseWriterLock();
                dbConnection = null;
            }
            // Reached only after an exception, so any lookup failure reports the sender as not
            // trusted.
            return false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The task is removed before the base class disposes, so the timer will not call
            // Compact on a disposed provider.
            RemoveCompactingTask();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Adds a new weekly database compacting task.
        /// </summary>
        private void AddCompactingTask()
        {
            // Removing first ensures that at most one compacting task is scheduled per provider.
            RemoveCompactingTask();
            // No new task is scheduled once shutdown has begun.
            if (!Configuration.ShutdownFlag) {
                DateTime nextExecution;
                // The next run is the Sunday slot that TaskTimer computes from hour 0 and minute
                // 45.
                nextExecution = TaskTimer.CalculateExecutionTime(DayOfWeek.Sunday, 0, 45);
                _compactingTask = new TaskItem(nextExecution, CompactDatabaseCallback);
                TaskTimer.Current.AddTaskItem(_compactingTask);
            }
        }

        /// <summary>
        /// Removes the compacting task.
        /// </summary>
        private void RemoveCompactingTask()
        {
            // Removal is skipped during shutdown or when no timer exists.
            if (_compactingTask != null && TaskTimer.Current != null && !Configuration.ShutdownFlag) {
                TaskTimer.Current.RemoveTaskItem(ref _compactingTask, true);
            }
        }

        /// <summary>
        /// Compacting task callback method.
        /// Callback method that is being called periodically by the 
        /// <see cref="TaskTimer"/> class.
        /// </summary>
        private void CompactDatabaseCallback()
        {
            // Each task item fires once. The callback drops the spent item, compacts, and then
            // schedules the following week's run.
            RemoveCompactingTask();
            Compact();
            AddCompactingTask();
        }

        #endregion
    }
}
