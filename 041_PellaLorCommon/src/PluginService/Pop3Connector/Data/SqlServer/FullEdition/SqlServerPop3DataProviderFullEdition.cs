/*
 * SQL Server counterpart of the POP3 data provider: every data method validates the database on
 * first use, opens a connection from the base class and hands the actual SQL work to the stub
 * built in the constructor. Write methods wrap the stub call in an explicit transaction that is
 * committed only when the stub returns normally. Read methods fill typed DataSets created here,
 * bracketing the load where needed. GetUserList, SetUserList, SetUIDLList and GetUIDLList log
 * (when enabled) and rethrow errors, while SetLastRetrieval, GetStatistics and UpdateStatistics
 * only log them, so their callers see no failure.
 */
using System;
using System.Data;
using System.Reflection;
using System.Collections.Specialized;
using System.Collections.Generic;

using PellaLor.Common.IO;
using PellaLor.Common.Security;
using PellaLor.Common.Constants;
using PellaLor.Common.Data;
using PellaLor.Common.Data.SqlClient;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Diagnostics;

using SqlPopData = PellaLor.Common.PluginService.Pop3Connector.Data.Schemas;

namespace PellaLor.Common.PluginService.Pop3Connector.Data.SqlServer.FullEdition {
    /// <summary>
    /// SQL Server data provider.
    /// </summary>
    internal class SqlServerPop3DataProviderFullEdition : BasicDataProvider, IPop3DataProvider {

        #region Private constants

		/// <summary>
		/// SQL server "type" (edition).
		/// </summary>
		private const SqlServerTypeEnum SQL_SERVER_TYPE = SqlServerTypeEnum.FullEdition; 

        /// <summary>
        /// Table prefix.
        /// </summary>
        private const string TABLE_PREFIX = "POP3_";
        #endregion


        #region Private fields

        /// <summary>
        /// Contains the SQL Server data provider stub
        /// used by this module.
        /// </summary>
        private readonly ISqlServerPop3DataProviderStub _dataProviderStub;
        #endregion


        #region Constructor
        /// <summary>
        /// Constructs a new object.
        /// </summary>
        public SqlServerPop3DataProviderFullEdition() : base(SQL_SERVER_TYPE) {
            // add structure resource
            base.AddDatabaseResource(
                    "PellaLor.Common.PluginService.Pop3Connector.Data.SqlServer.Resources.DBStructure.xml",
                    "PellaLor.Common.PluginService.Pop3Connector.Data.SqlServer.Resources.DBData.xml",
                    Assembly.GetExecutingAssembly());

            // create connectionsstring
            using (SqlSecureConnectionString connStr = new SqlSecureConnectionString(this.DatabaseType)) {
                // The secure connection-string helper is created for this.DatabaseType and
                // disposed right after the string is built; only the resulting string is kept.
                this.DefaultConnectionString = connStr.BuildConnectionString();
            }


            // Instantiate data provider stub
            /// <remarks>
            /// We do this, as we have two different SQL Server 2005 modules,
            /// FullEdition and Standard, both of which share this code.
            /// </remarks>
            this._dataProviderStub = new SqlServerPop3DataProviderStub(SQL_SERVER_TYPE, this.SyncObject, this.TablePrefix);
        }
        #endregion


        #region Properties (Overridden)

        /// <seealso cref="BasicDataProvider.TablePrefix" />
        public override string TablePrefix {
            // The constructor reads this property when creating the stub, so an override must
            // return a value that does not depend on fields assigned later in construction.
            get {
                return TABLE_PREFIX;
            }
        }

        /// <seealso cref="BasicDataProvider.IsSupportedBySolution" />
        public override bool IsSupportedBySolution {
            get { return true; }
        }

        /// <seealso cref="BasicDataProvider.DatabaseType" />
        public override DatabaseTypeEnum DatabaseType {
            // Also selects the server type for the connection string built in the constructor.
            get { return DatabaseTypeEnum.SqlServer2005; }
        }

        /// <seealso cref="BasicDataProvider.DatabaseLogicalName" />
        public override string DatabaseLogicalName {
            // Same logical name as the SQLite provider, so both providers describe the same
            // logical database.
            get { return "POP3Connector"; }
        }

        #endregion


        #region Overridden methods

        /// <seealso cref="BasicDataProvider.ConvertTo" />
        public override bool ConvertTo(IDatabaseObject destinationDb) {
            // Pure pass-through to the base conversion.
            return base.ConvertTo(destinationDb);
        }

        /// <seealso cref="BasicDataProvider.SetRecords" />
        public override bool SetRecords(DatabaseTypeEnum sourceDbType, string tableName, List<string> columnNames,
            List<object[]> rows, DatabaseConversionIterationEnum iterationStatus) {

            // Unlike the SQLite provider, no destination column definitions are prepared before
            // forwarding.
            return base.SetRecords(sourceDbType, tableName, columnNames, rows, iterationStatus);
        }

        #endregion


        #region IPop3DataManager Members

        /// <summary>
        /// languageId is ignored; every language gets the same text.
        /// </summary>
        public string GetModuleFullName(int languageId) {
            return "SQL Server Full Edition DataProvider";
        }

        public string GetModuleDescription(int languageId) {
            return "SQL Server Full Edition DataProvider";
        }
        #endregion


        #region IPop3DataProvider Members

        /// <summary>
        /// BeginLoadData suspends constraint checks while the stub fills the table; the stub
        /// receives the list by ref and may replace it, so the returned object is whatever it
        /// leaves there. EndLoadData and AcceptChanges then mark every row unchanged; on an
        /// exception neither runs because the error propagates.
        /// </summary>
        public SqlPopData.UserList GetUserList() {

			// ensure we are validated
			if (!this.IsValidated)
				ValidateDatabase();

            // create data object
            SqlPopData.UserList list = new Schemas.UserList();

            // begin load
            list.User.BeginLoadData();

            // open connection
            using (SqlServerConnection connection = base.CreateConnection()) {
                // Any error is logged when logging is enabled and then passed on to the caller.
                try {
                    // delegate responsibility
                    this._dataProviderStub.GetUserList(ref list, connection);
                }
                catch (Exception exception) {
                    // log
                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(exception, ExceptionLevelEnum.Error);
                    // Rethrowing with a bare throw keeps the original stack trace; the finally
                    // closes the connection before the caller sees the error.
                    throw;
                }
                finally {
                    // close connection
                    connection.Close();
                }
            }

            // end load
            list.User.EndLoadData();

            // accept changes
            list.User.AcceptChanges();

            // return
            return list;
        }

        /// <summary>
        /// The stub's delete and insert work all runs inside one transaction, so the table is
        /// replaced entirely or not at all.
        /// </summary>
        public void SetUserList(SqlPopData.UserList list) {

			// ensure we are validated
			if (!this.IsValidated)
				ValidateDatabase();

            // open connection
            using (SqlServerConnection connection = base.CreateConnection()) {
                // If the stub throws, Commit is skipped and disposing the uncommitted transaction
                // rolls it back before the error is logged and rethrown.
                try {
                    // begin explicit transaction
                    using (IDbTransaction transaction = connection.BeginTransaction()) {
                        // delegate responsibility
                        this._dataProviderStub.SetUserList(list, connection, transaction);

                        // commit
                        transaction.Commit();
                    }
                }
                catch (Exception exception) {
                    // log
                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(exception, ExceptionLevelEnum.Error);
                    // Callers must handle the failure; nothing was committed.
                    throw;
                }
                finally {
                    // close connection
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// The stub's replacement of this account's message IDs is committed as a single unit.
        /// </summary>
        public void SetUIDLList(Guid uniqueUserId, SqlPopData.UIDLList list) {

			// ensure we are validated
			if (!this.IsValidated)
				ValidateDatabase();

            // open connection
            using (SqlServerConnection connection = this.CreateConnection()) {
                try {
                    // begin explicit transaction
                    using (IDbTransaction transaction = connection.BeginTransaction()) {
                        // delegate responsibility
                        this._dataProviderStub.SetUIDLList(uniqueUserId, list, connection, transaction);

                        // commit
                        transaction.Commit();
                    }
                }
                catch (Exception exception) {
                    // log
                    NameValueCollection nvc = new NameValueCollection();
                    // The collection is built even when logging is disabled; it only adds the
                    // account id as context to the log entry.
                    nvc.Add("UniqueUserId", Functions.GuidToString(uniqueUserId));

                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(exception, ExceptionLevelEnum.Error, nvc);
                    throw;
                }
                finally {
                    // close connection
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Same load bracketing as GetUserList, but limited to one account's message IDs.
        /// </summary>
        public SqlPopData.UIDLList GetUIDLList(Guid uniqueUserId) {

			// ensure we are validated
			if (!this.IsValidated)
				ValidateDatabase();

            // create data object
            SqlPopData.UIDLList list = new Schemas.UIDLList();

            // begin load
            list.UIDL.BeginLoadData();

            // open connection
            using (SqlServerConnection connection = this.CreateConnection()) {
                // Connection is closed in finally whether or not the stub succeeds.
                try {
                    // delegate responsibility
                    this._dataProviderStub.GetUIDLList(uniqueUserId, ref list, connection);
                }
                catch (Exception exception) {
                    // log
                    NameValueCollection nvc = new NameValueCollection();
                    nvc.Add("UniqueUserId", Functions.GuidToString(uniqueUserId));

                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(exception, ExceptionLevelEnum.Error, nvc);
                    // A failed read does not return a partial list; the exception reaches the
                    // caller.
                    throw;
                }
                finally {
                    // close connection
                    connection.Close();
                }
            }

            // end load
            list.UIDL.EndLoadData();

            // accept changes
            list.UIDL.AcceptChanges();

            // return
            return list;
        }

        /// <summary>
        /// Errors here are logged but not rethrown, so a caller cannot tell whether the timestamp
        /// was stored; on failure the transaction is discarded uncommitted.
        /// </summary>
        public void SetLastRetrieval(Guid uniqueUserId, DateTime lastRetrieval) {

			// ensure we are validated
			if (!this.IsValidated)
				ValidateDatabase();

            // open connection
            using (SqlServerConnection connection = this.CreateConnection()) {
                try {
                    // begin explicit transaction
                    using (IDbTransaction transaction = connection.BeginTransaction()) {
                        // delegate responsibility
                        this._dataProviderStub.SetLastRetrieval(uniqueUserId, lastRetrieval, connection, transaction);

                        // commit
                        transaction.Commit();
                    }
                }
                catch (Exception exception) {
                    // log
                    NameValueCollection nvc = new NameValueCollection();
                    nvc.Add("UniqueUserId", Functions.GuidToString(uniqueUserId));
                    // DateTime.ToString uses the current culture, so the logged text format
                    // depends on the machine settings.
                    nvc.Add("LastRetrieval", lastRetrieval.ToString());

                    // Without logging enabled the failure leaves no trace at all.
                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(exception, ExceptionLevelEnum.Error, nvc);
                }
                finally {
                    // close connection
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// No BeginLoadData or AcceptChanges here, unlike the other reads. Because errors are
        /// swallowed, the returned object may be empty or only partly filled after a failure.
        /// </summary>
        public SqlPopData.StatisticsData GetStatistics() {

			// ensure we are validated
			if (!this.IsValidated)
				ValidateDatabase();

            // create data object
            SqlPopData.StatisticsData list = new Schemas.StatisticsData();

            // open connection
            using (SqlServerConnection connection = this.CreateConnection()) {
                // The stub fills the list by ref; any exception stops filling at that point.
                try {
                    // delegate responsibility
                    this._dataProviderStub.GetStatistics(ref list, connection);
                }
                catch (Exception exception) {
                    // log
                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(exception, ExceptionLevelEnum.Error);
                }
                finally {
                    // close connection
                    connection.Close();
                }
            }

            // return
            return list;
        }

        /// <summary>
        /// Updates statistic counters for one account inside a transaction; like SetLastRetrieval,
        /// failures are logged and dropped, so callers always continue.
        /// </summary>
        public void UpdateStatistics(Guid uniqueUserId, int downloaded, int deleted) {

            // ensure we are validated
            if (!this.IsValidated)
                ValidateDatabase();

            // open connection
            using (SqlServerConnection connection = this.CreateConnection()) {
                // Commit happens only after the stub returns, so a failed update leaves stored
                // counts unchanged.
                try {
                    // begin explicit transaction
                    using (IDbTransaction transaction = connection.BeginTransaction()) {
                        // delegate responsibility
                        this._dataProviderStub.UpdateStatistics(uniqueUserId, downloaded, deleted, connection, transaction);

                        // commit
                        transaction.Commit();
                    }
                }
                catch (Exception exception) {
                    // log
                    NameValueCollection nvc = new NameValueCollection();
                    nvc.Add("UniqueUserId", Functions.GuidToString(uniqueUserId));
                    // Counts are logged as plain text alongside the account id so a failed update
                    // can be matched to its input.
                    nvc.Add("Downloaded", downloaded.ToString());
                    nvc.Add("Deleted", deleted.ToString());

                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(exception, ExceptionLevelEnum.Error, nvc);
                }
                finally {
                    // close connection
                    connection.Close();
                }
            }
        }
        #endregion
    }
}
