using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Reflection;
using PellaLor.Common.Data;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Common.Policy.Filter.Sender.Data.SqlServer.FullEdition
{
    /// <summary>
    /// SqlServerTrustedSenderFilterDataProviderFullEdition
    /// </summary>
    internal class SqlServerTrustedSenderFilterDataProviderFullEdition :
        BasicDataProvider,
        ITrustedSenderFilterDataProvider
    {
        #region Constants and Fields

        /// <summary>
        /// The same edition value is passed to the base class and to the stub, so both address the
        /// same server type.
        /// </summary>
        private const SqlServerTypeEnum SQL_SERVER_TYPE = SqlServerTypeEnum.SqlServer;
        /// <summary>
        /// Table names for this module carry this prefix. It is returned by TablePrefix and handed
        /// to the stub.
        /// </summary>
        private const string TABLE_PREFIX = "TRUSTEDSENDER_";
        private static readonly Guid ModuleGuid = new Guid(0xa87ec949, 0x447f, 0x4b10, 0x8b, 0x51, 0xd0, 0xab, 0x29, 0x32, 0x35, 0x5c);
        private readonly ISqlServerTrustedSenderFilterDataProviderStub _dataProviderStub;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="SqlServerTrustedSenderFilterDataProviderFullEdition"/> class.
        /// </summary>
        public SqlServerTrustedSenderFilterDataProviderFullEdition()
            : base(SQL_SERVER_TYPE)
        {
            AddDatabaseResource("PellaLor.Common.Policy.Filter.Sender.Data.SqlServer.Resources.DBStructure.xml", "PellaLor.Common.Policy.Filter.Sender.Data.SqlServer.Resources.DBData.xml", Assembly.GetExecutingAssembly());
            // The stub runs the SQL on the connection and transaction it is given. It receives the
            // base class's SyncObject, so both use one lock object.
            _dataProviderStub = new SqlServerTrustedSenderFilterDataProviderStub(SQL_SERVER_TYPE, SyncObject, TablePrefix);
            DefaultConnectionString = "Data Source=LOCALHOST;initial catalog=SEM;User Id=sa;Password=<password>;";
        }

        #endregion

        #region ITrustedSenderFilterDataProvider Members

        /// <summary>
        /// Gets the table prefix.
        /// </summary>
        /// <value>The table prefix.</value>
        public override string TablePrefix
        {
            get { return TABLE_PREFIX; }
        }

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
        /// Gets the type of the database.
        /// </summary>
        /// <value>The type of the database.</value>
        public override DatabaseTypeEnum DatabaseType
        {
            get
            {
                // This identifies the source type when data is converted to or from this provider.
                return DatabaseTypeEnum.SQLServer;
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
                // This is the same logical name as the SQLite provider uses for this module.
                return "SenderFilterTrustedSender";
            }
        }

        /// <summary>
        /// Converts the database to the specified data provider.
        /// </summary>
        /// <param name="destinationDb">The destination database which should be used to transfer the data to.</param>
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
        public override bool SetRecords(DatabaseTypeEnum sourceDbType, string tableName, List<string> columnNames, List<object[]> rows, DatabaseConversionIterationEnum iterationStatus)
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
            return "SQL Server Full Edition DataProvider";
        }

        /// <summary>
        /// Gets the module description.
        /// </summary>
        /// <param name="languageId">The language id which should be used.</param>
        /// <returns>
        /// The description of the module.
        /// </returns>
        public string GetModuleDescription(int languageId) {
            return "SQL Server Full Edition DataProvider";
        }

        /// <summary>
        /// Adds or updates the trusted sender entry.
        /// </summary>
        /// <param name="policyGuid">The policy unique identifier.</param>
        /// <param name="uniqueUserId">The unique identifier of the user.</param>
        /// <param name="recipientEmailAddress">The recipient email address.</param>
        public void AddTrustedSender(Guid policyGuid, Guid uniqueUserId, string recipientEmailAddress)
        {
            if (!IsValidated) {
                ValidateDatabase();
            }
            try {
                // The connection is disposed when the block ends. If CreateConnection returns
                // null, the call does nothing and logs nothing.
                using (SqlServerConnection dbConnection = CreateConnection()) {
                    if (dbConnection != null) {
                        using (IDbTransaction dbTransaction = dbConnection.BeginTransaction()) {
                            _dataProviderStub.AddTrustedSender(policyGuid, uniqueUserId, recipientEmailAddress, dbConnection, dbTransaction);
                            // Commit happens only after the stub returns. If the stub throws, the
                            // transaction is disposed uncommitted and its changes are rolled back.
                            dbTransaction.Commit();
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Failures are logged and swallowed, so callers see no error.
                if (ExceptionLog.Enabled) {
                    NameValueCollection errorData = new NameValueCollection(3);
                    errorData.Add("policyGuid", Functions.GuidToString(policyGuid));
                    errorData.Add("uniqueUserId", Functions.GuidToString(uniqueUserId));
                    errorData.Add("recipientEmailAddress", recipientEmailAddress);
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Exception, errorData);
                }
            }
        }

        /// <summary>
        /// Clears the specified policy trusted sender list.
        /// </summary>
        /// <param name="policyGuid">The policy unique identifier.</param>
        public void ClearTrustedSenderList(Guid policyGuid)
        {
            if (!IsValidated) {
                ValidateDatabase();
            }
            try {
                using (SqlServerConnection dbConnection = CreateConnection()) {
                    if (dbConnection != null) {
                        using (IDbTransaction dbTransaction = dbConnection.BeginTransaction()) {
                            // Removes the policy's entries for all users, whatever their age.
                            _dataProviderStub.ClearTrustedSenderList(policyGuid, dbConnection, dbTransaction);
                            dbTransaction.Commit();
                        }
                    }
                }
            }
            catch (Exception ex) {
                if (ExceptionLog.Enabled) {
                    NameValueCollection errorData = new NameValueCollection(1);
                    errorData.Add("policyGuid", Functions.GuidToString(policyGuid));
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Exception, errorData);
                }
            }
        }

        /// <summary>
        /// Removes all trusted senders for the specified policy which are older than the retention days.
        /// </summary>
        /// <param name="policyGuid">The policy unique identifier.</param>
        /// <param name="retentionDays">The retention days.</param>
        public void CleanUp(Guid policyGuid, int retentionDays)
        {
            if (!IsValidated) {
                ValidateDatabase();
            }
            try {
                using (SqlServerConnection dbConnection = CreateConnection()) {
                    if (dbConnection != null) {
                        using (IDbTransaction dbTransaction = dbConnection.BeginTransaction()) {
                            // Retention is applied by the stub, using the same policy and days as
                            // the SQLite provider receives.
                            _dataProviderStub.CleanUp(policyGuid, retentionDays, dbConnection, dbTransaction);
                            dbTransaction.Commit();
                        }
                    }
                }
            }
            catch (Exception ex) {
                if (ExceptionLog.Enabled) {
                    NameValueCollection errorData = new NameValueCollection(2);
                    errorData.Add("policyGuid", Functions.GuidToString(policyGuid));
                    errorData.Add("retentionDays", Conversion.ToStringLookup(retentionDays));
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Exception, errorData);
                }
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
            try {
                using (SqlServerConnection dbConnection = CreateConnection()) {
                    if (dbConnection != null) {
                        using (IDbTransaction dbTransaction = dbConnection.BeginTransaction()) {
                            // All ids go through one transaction, so they are committed together
                            // or not at all.
                            _dataProviderStub.DeleteUsers(uniqueUserIdList, dbConnection, dbTransaction);
                            dbTransaction.Commit();
                        }
                    }
                }
            }
            catch (Exception ex) {
                if (ExceptionLog.Enabled) {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Exception);
                }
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
            // This stays false when no connection is available or the lookup throws, so errors
            // report the sender as not trusted.
            bool result = false;
            try {
                using (SqlServerConnection dbConnection = CreateConnection()) {
                    if (dbConnection != null) {
                        // The read runs without a transaction.
                        result = _dataProviderStub.IsSenderTrusted(receivingUniqueUserId, senderEmailAddress, dbConnection);
                    }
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
            return result;
        }

        #endregion
    }
}
