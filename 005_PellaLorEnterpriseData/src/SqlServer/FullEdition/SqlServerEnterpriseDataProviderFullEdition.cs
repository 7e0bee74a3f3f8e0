/*
 * Defines an abstract SQL Server-backed enterprise data provider that reads, aggregates and
 * archives mail statistics and leaves user storage to derived classes. The constructor registers
 * the embedded database structure and data resources, builds the default connection string, and
 * asks the derived class for a stub object through an abstract factory. Every statistics method
 * follows the same order: validate the database on first use, open a connection for that call
 * only, do the work inside a transaction, then close the connection. Most statistics SQL is
 * delegated to that stub, while the top-mailbox query and the archiving of old rows are built here
 * as raw SQL. A per-instance cache of global totals, keyed by user group and mail direction, is
 * shared between the period-statistics overloads and the stub.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;

using System.Text;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Security;
using PellaLor.Common.Net.Http;
using PellaLor.Enterprise.UserDirectory.DatabaseDirectory;

using PellaLor.Common.Data.SqlServer;
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Net.Distributed;
using System.Collections.Specialized;
using System.Security.Cryptography.X509Certificates;
using SQL = PellaLor.Common.Data.SqlServer.BasicDataProvider;
using SqlCommand = PellaLor.Common.Data.SqlServer.SqlServerCommand;
using SqlDataReader = PellaLor.Common.Data.SqlServer.SqlServerDataReader;
using SqlConnection = PellaLor.Common.Data.SqlServer.SqlServerConnection;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Data.Statistics;
using PellaLor.Enterprise.Diagnostics;

namespace PellaLor.Enterprise.Data.SqlServer.FullEdition
{
    /// <summary>
    /// An enterprise data provider, which uses a SQL Server database file for data behind the scenes
    /// </summary>
    internal abstract class SqlServerEnterpriseDataProviderFullEdition<TDataProviderStub> : SqlServerDataProvider, IEnterpriseDataProvider
        where TDataProviderStub : ISqlServerEnterpriseDataProviderStub
    {


        #region Fields

        /// <summary>
        /// Created once in the constructor from InitializeDataProviderStup and never replaced;
        /// every stub-backed statistics call and the Guid-to-map-id lookups in
        /// GetTopMailboxStatistics go through it.
        /// </summary>
        private TDataProviderStub _dataProviderStub;
        #endregion


        /// <summary>
        /// Called exactly once, from this base constructor. C# runs the override before the derived
        /// constructor body, so an override may only rely on field initializers and base state, not
        /// on anything the derived constructor sets.
        /// </summary>
        protected abstract TDataProviderStub InitializeDataProviderStup();

        /// <summary>
        /// Gets or sets the name of the database file.
        /// </summary>
        public abstract string DatabaseFileName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the unique IDs of all users.
        /// </summary>
        public abstract List<Guid> GetAllUserUniqueIDs();

        /// <summary>
        /// Gets the state of the user with the given unique ID.
        /// </summary>
        public abstract PellaLor.Common.UserDirectory.UserStateEnum GetUserStateByUniqueID(Guid uniqueId);

        /// <summary>
        /// Gets the database user with the given unique ID.
        /// </summary>
        public abstract bool GetDatabaseUserByUniqueID<TUserType>(Guid uniqueID, out TUserType user) where TUserType : IEnterpriseDatabaseUser;

        /// <summary>
        /// Updates the database user list.
        /// </summary>
        public abstract void UpdateDatabaseUserList<TUserType>(ClusterAwareDataList<TUserType> userList, bool reloadUserCache) where TUserType : IEnterpriseUser;

        /// <summary>
        /// Deletes the user with the specified unique ID.
        /// </summary>
        public abstract void DeleteUser(ClusterAwareData<Guid> uniqueId, bool reloadUserCache);

        /// <summary>
        /// Deletes the users with the specified unique IDs.
        /// </summary>
        public abstract void DeleteUsers(ClusterAwareDataList<Guid> uniqueIDList, bool reloadUserCache);

        /// <summary>
        /// Sets the detailed information for a list of users.
        /// </summary>
        public abstract void SetUserInformation<TUserType>(ClusterAwareDataList<TUserType> clusterAwareUserList, bool reloadUserCache) where TUserType : IEnterpriseUser;



        /// <summary>
        /// Initializes a new instance of the <see cref="SqlServerEnterpriseDataProviderFullEdition&lt;SqlServerEnterpriseDataProviderStub&gt;"/> class.
        /// </summary>
        /// <param name="sqlServerType">Type of SQL Server to use.</param>
        protected SqlServerEnterpriseDataProviderFullEdition(SqlServerTypeEnum sqlServerType)
            : base(sqlServerType, EnterpriseConfiguration.ClusterName)
        {
            //Add database data and structure
            AddDatabaseResource("PellaLor.Enterprise.Data.SqlServer.Resources.DBStructure.xml", "PellaLor.Enterprise.Data.SqlServer.Resources.DBData.xml", System.Reflection.Assembly.GetExecutingAssembly());

            // The builder is disposed as soon as the string is produced; only the resulting
            // connection string is kept, as the default used by CreateConnection.
            using (SqlSecureConnectionString builder = new SqlSecureConnectionString(this.DatabaseType))
            {
                this.DefaultConnectionString = builder.BuildConnectionString();
            }
            // Runs last so the stub is created after the resources and the default connection
            // string are in place.
            _dataProviderStub = InitializeDataProviderStup();
        }



        #region Properties


        /// <summary>
        /// Gets the provider admin username.
        /// </summary>
        /// <value>The provider admin.</value>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public override string ProviderAdmin
        {
            get
            {               
                return string.Empty;
            }
        }



        /// <summary>
        /// Gives derived classes read access to the stub that the constructor stored; there is no
        /// setter, so the instance cannot be swapped after construction.
        /// </summary>
        protected TDataProviderStub DataProviderStub
        {
            get
            {
                return _dataProviderStub;
            }
        }

        #endregion

        #region Statistics management

        /// <summary>
        /// Increment a statistics report in the database
        /// </summary>
        /// <param name="statContainer">The statistics container containing the increments to statistics</param>
        public void IncrementStatistics(IStatisticsContainer statContainer)
        {
            // Wraps the single container in a one-element array so both overloads share one
            // validation and connection path.
            IncrementStatistics(new IStatisticsContainer[] { statContainer });
        }
        /// <summary>
        /// Increment a statistics report in the database
        /// </summary>
        /// <param name="statContainer">The statistics container containing the increments to statistics</param>
        public void IncrementStatistics(IStatisticsContainer[] statContainer)
        {
            // Validation is lazy: the first database call on an instance triggers it, and later
            // calls skip it once IsValidated is true. The same guard opens every database method
            // in this class.
            if (!IsValidated)
            {
                this.ValidateDatabase();
            }
            // A new connection is opened per call and disposed when the stub returns, so nothing
            // connection-bound outlives the call.
            using (SqlConnection con = this.CreateConnection())
            {
                _dataProviderStub.IncrementStatistics(statContainer, con);
            }

        }

        /// <summary>
        /// Per-instance cache shared by the period-statistics overloads and the stub; entries are
        /// keyed by user group and mail direction and are created empty on first lookup.
        /// </summary>
        private readonly GlobalStatisticsCache _globalStatCache = new GlobalStatisticsCache();

        /// <summary>
        /// Retrieves period statistics containing the total number of processed, blocked and ignored mails for the time period. Only mails corresponding to the parameters are included in the statistics.
        /// </summary>
        /// <param name="startDate">The start date of the period</param>
        /// <param name="endDate">The end date of the period</param>
        /// <param name="usergroupId">The UserGroupId to retrieve statistics for</param>
        /// <param name="policyGUID">The Policy GUID to retrieve statistics for</param>
        /// <param name="uniqueId">The UniqueID to retrieve statistics for</param>
        /// <param name="mailDirection">The direction of mail to retrieve statistics for</param>
        /// <returns>A period statistics list are returned</returns>
        public PeriodStatisticsList GetPeriodStatistics(DateTime startDate, DateTime endDate, Guid usergroupId, Guid policyGUID, Guid uniqueId, MailDirectionEnum mailDirection)
        {
            // The public entry point always enables the cache; the private overload decides
            // whether the request is global and whether the start date can be moved forward.
            return GetPeriodStatistics(startDate, endDate, true, usergroupId, policyGUID, uniqueId, mailDirection);
        }

        /// <summary>
        /// Retrieves the top mailbox statistics for all combinations containing at least the most blocked, mosty ignored and the most processed mail
        /// </summary>
        /// <param name="startDate">The start date of the period</param>
        /// <param name="endDate">The end date of the period</param>
        /// <param name="policyGuid">The policy GUID</param>
        /// <param name="usergroupId">The usergroupId</param>
        /// <param name="mailDirection">The direction of mail for the statistics</param>
        /// <param name="numberOfEntries">The number of combinations to return</param>
        /// <returns>The top mailbox statistics</returns>
        public TopMailboxesStatisticsList GetTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid policyGuid, Guid usergroupId, MailDirectionEnum mailDirection, ulong numberOfEntries)
        {
            // The result list is built in three passes, one per counter: processed, then blocked,
            // then ignored. Row k of each pass is merged into entry k of the list, so each entry
            // pairs the k-th ranked user for every counter.
            if (!IsValidated)
            {
                this.ValidateDatabase();
            }

            // Created before the try block so it is returned even when a query fails; in that case
            // the caller gets whatever rows were merged before the exception, possibly none.
            TopMailboxesStatisticsList returnList = new TopMailboxesStatisticsList();

            using (SqlConnection connection = this.CreateConnection())
            {
                try
                {
                    // One transaction covers the GuidMap lookups and all three passes, and every
                    // pass uses the same session-scoped temporary table.
                    using (IDbTransaction transaction = connection.BeginTransaction())
                    {
                        // The createtime columns are compared as file-time integers, so both
                        // bounds are converted the same way before being written into the SQL.
                        long startDateFileTime = Conversion.ToFileTimeUtc(startDate);
                        long endDateFileTime = Conversion.ToFileTimeUtc(endDate);

                        // Builds a temp table of per-user, per-filter totals for one counter: {0}
                        // is later replaced by the column name, for example SUM(s.Processed).
                        // GuidMap joins turn stored numeric ids back into GUIDs. The LEFT OUTER
                        // JOIN keeps rows whose user is missing from Users and labels them
                        // '[UNKNOWNDBUSER]'. A user group or policy filter is added only when its
                        // GUID is not Guid.Empty, after being translated to its map id through the
                        // stub.
                        string statsInsertQuery = "CREATE TABLE #" + TablePrefix + "TEMP_TOP_STATS " +
                            "(uniqueID [UNIQUEIDENTIFIER], " +
                            "userName [NVARCHAR](256), " +
                            "filterGUID [UNIQUEIDENTIFIER], " +
                            "total [BIGINT]);" +
                            "INSERT INTO #" + TablePrefix + "TEMP_TOP_STATS " +
                            "SELECT " +
                            "gmUniqueID.guid AS uniqueID, " +
                            "(CASE WHEN u.userName IS NULL THEN '[UNKNOWNDBUSER]' ELSE u.username END), " +
                            "gmFilterGUID.guid AS filterGUID, " +
                            "SUM(s.{0}) AS {0} " +
                            "FROM [" + TablePrefix + "UserStatistics] AS s " +
                            "INNER JOIN [" + TablePrefix + "GuidMap] AS gmUniqueID ON s.uniqueID=gmUniqueID.id " +
                            "INNER JOIN [" + TablePrefix + "GuidMap] AS gmFilterGUID ON s.filterGUID=gmFilterGUID.id " +
                            "LEFT OUTER JOIN [" + TablePrefix + "Users] AS u ON gmUniqueID.guid=u.uniqueID " +
                            "WHERE s.mailDirection=" + MailDirectionEnumIndexMapper.GetIndex(mailDirection) + " " +
                            "AND s.createtime>=" + startDateFileTime + " " +
                            "AND s.createtime<=" + endDateFileTime + " " +
                            (usergroupId != Guid.Empty ? "AND s.usergroupID=" + _dataProviderStub.GetGuidMapId(usergroupId, connection, transaction) + " " : string.Empty) +
                            (policyGuid != Guid.Empty ? "AND s.policyGUID=" + _dataProviderStub.GetGuidMapId(policyGuid, connection, transaction) + " " : string.Empty) +
                            "GROUP BY gmUniqueID.guid, u.username, gmFilterGUID.guid;";

                        // {0} becomes either a TOP(n) clause or nothing. MAX(total) takes each
                        // user's largest single-filter total, not the sum across filters. For
                        // example, a user with 10 processed under one filter and 7 under another
                        // is reported with 10, and users are ordered from highest to lowest.
                        string selectQuery = "SELECT {0}uniqueID, userName, MAX(total) AS total " +
                            "FROM #" + TablePrefix + "TEMP_TOP_STATS " +
                            "GROUP BY uniqueID, userName " +
                            "ORDER BY total DESC;";

                        // The temp table must be dropped before each later pass recreates it under
                        // the same name. The two later passes prepend this statement to their
                        // create-and-insert batch.
                        string dropQuery = "DROP TABLE #" + TablePrefix + "TEMP_TOP_STATS;";

                        using (SqlCommand command = new SqlCommand(connection))
                        {
                            // Assigning the transaction makes every statement issued through this
                            // command run inside it.
                            command.Transaction = transaction as DbTransaction;

                            // First pass: fill the temp table with processed totals.
                            // SQL.StringFormatter performs the {0} substitution.
                            command.CommandText = SQL.StringFormatter.Format(statsInsertQuery, "Processed");
                            command.ExecuteNonQuery();

                            // ulong.MaxValue means no limit, so the TOP clause is left out and
                            // every user row is returned.
                            command.CommandText = SQL.StringFormatter.Format(selectQuery, numberOfEntries != ulong.MaxValue ? " TOP(" + numberOfEntries + ") " : string.Empty);
                            using (SqlDataReader reader = command.ExecuteReader() as SqlDataReader)
                            {
                                // The `as` cast yields null if the reader is not the aliased
                                // SqlDataReader type, and in that case the pass adds no rows.
                                if (reader != null)
                                {
                                    while (reader.Read())
                                    {
                                        // Each processed row starts a new entry with only the
                                        // processed slot filled; the blocking and ignoring slots
                                        // stay empty until the later passes merge into them.
                                        returnList.Add(new TopMailboxesStatistics(
                                            reader.GetGuid(0),
                                            reader.GetString(1),
                                            reader.GetUInt64(2),

                                            Guid.Empty,
                                            string.Empty,
                                            0,

                                            Guid.Empty,
                                            string.Empty,
                                            0));
                                    }
                                }
                            }

                            // Marks how many entries exist before the blocked pass. For example,
                            // if 3 processed rows were read, startIndex is 3.
                            int startIndex = returnList.Count;

                            // Drops the processed-pass table and rebuilds it with blocked totals
                            // in a single batch.
                            command.CommandText = dropQuery + SQL.StringFormatter.Format(statsInsertQuery, "Blocked");
                            command.ExecuteNonQuery();

                            command.CommandText = SQL.StringFormatter.Format(selectQuery, numberOfEntries != ulong.MaxValue ? " TOP(" + numberOfEntries + ") " : string.Empty);
                            using (SqlDataReader reader = command.ExecuteReader() as SqlDataReader)
                            {
                                if (reader != null)
                                {
                                    // Walks the existing entries in rank order. With startIndex 3
                                    // and 5 blocked rows, rows 1 to 3 fill the blocking slots of
                                    // entries 0 to 2. Once returnIndex reaches 3 it stops
                                    // advancing, so rows 4 and 5 are appended as new entries.
                                    int returnIndex = 0;
                                    while (reader.Read())
                                    {
                                        if (returnIndex != startIndex)
                                        {
                                            TopMailboxesStatistics stats = returnList[returnIndex];
                                            // Entries are only created by this method, so this
                                            // null check only guards against a null slot in the
                                            // list.
                                            if (stats != null)
                                            {
                                                stats.BlockingUniqueID = reader.GetGuid(0);
                                                stats.BlockingUsername = reader.GetString(1);
                                                stats.BlockingTotal = reader.GetUInt64(2);
                                            }
                                            returnIndex++;
                                        }
                                        else
                                        {
                                            // Appended entries carry only blocking data; their
                                            // processed slot stays Guid.Empty, an empty string and
                                            // 0.
                                            returnList.Add(new TopMailboxesStatistics(
                                                Guid.Empty,
                                                string.Empty,
                                                0,
                                                reader.GetGuid(0),
                                                reader.GetString(1),
                                                reader.GetUInt64(2),

                                                Guid.Empty,
                                                string.Empty,
                                                0));

                                        }
                                    }
                                }
                            }

                            // Recomputed after the blocked pass. Continuing the example, 3
                            // processed entries plus 2 appended blocked entries make startIndex 5.
                            startIndex = returnList.Count;
                            
                            // Third pass: rebuild the temp table with ignored totals, using the
                            // same drop-then-create order as the blocked pass.
                            command.CommandText = dropQuery + SQL.StringFormatter.Format(statsInsertQuery, "Ignored");
                            command.ExecuteNonQuery();

                            command.CommandText = SQL.StringFormatter.Format(selectQuery, numberOfEntries != ulong.MaxValue ? " TOP(" + numberOfEntries + ") " : string.Empty);
                            using (SqlDataReader reader = command.ExecuteReader() as SqlDataReader)
                            {
                                if (reader != null)
                                {
                                    int returnIndex = 0;
                                    while (reader.Read())
                                    {
                                        // Same rank-wise merge as the blocked pass, filling the
                                        // ignoring slots of existing entries first and appending
                                        // ignore-only entries once every existing entry has been
                                        // filled.
                                        if (returnIndex != startIndex)
                                        {
                                            TopMailboxesStatistics stats = returnList[returnIndex];
                                            if (stats != null)
                                            {
                                                stats.IgnoringUniqueID = reader.GetGuid(0);
                                                stats.IgnoringUsername = reader.GetString(1);
                                                stats.IgnoringTotal = reader.GetUInt64(2);
                                            }
                                            returnIndex++;
                                        }
                                        else
                                        {
                                            returnList.Add(new TopMailboxesStatistics(
                                                Guid.Empty,
                                                string.Empty,
                                                0,
                                                Guid.Empty,
                                                string.Empty,
                                                0,
                                                reader.GetGuid(0),
                                                reader.GetString(1),
                                                reader.GetUInt64(2)));
                                        }
                                    }
                                }
                            }
                        }

                        // Commit is reached only if all three passes finished without throwing.
                        transaction.Commit();
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are not rethrown: they are published when the exception log is
                    // enabled, and the method still returns the partly filled list.
                    if (ExceptionLog.Enabled)
                    {
                        NameValueCollection parameters = new NameValueCollection();
                        parameters.Add("startDate", startDate.ToString());
                        parameters.Add("endDate", endDate.ToString());
                        parameters.Add("usergroupId", Functions.GuidToString(usergroupId));
                        parameters.Add("numberOfEntries", numberOfEntries.ToString());
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, parameters);
                    }

                }
                finally
                {
                    try
                    {
                        // Errors from Close are swallowed so that a failing close cannot replace
                        // the result or the exception already handled.
                        connection.Close();
                    }
                    catch
                    {  }
                }

            }

            // The list length is the largest of the three pass row counts. With a TOP(n) limit
            // that means at most n entries.
            return returnList;
        }        

        #endregion        
               

        #region Enterprise specific

        /// <summary>
        /// Sets the detailed user information.
        /// </summary>
        /// <typeparam name="TUserType">The type of the user type.</typeparam>
        /// <param name="user">The user to set information for.</param>
        public void SetUserInformation<TUserType>(ClusterAwareData<TUserType> user) where TUserType : IEnterpriseUser
        {
            // Defaults reloadUserCache to true.
            SetUserInformation<TUserType>(user, true);
        }

        public void SetUserInformation<TUserType>(ClusterAwareData<TUserType> user, bool reloadUserCache) where TUserType : IEnterpriseUser
        {
            // Wraps the single item in a one-element list that carries the item's own
            // ClusterObjectKey, so the list-based abstract overload does the actual work.
            ClusterAwareDataList<TUserType> userList = new ClusterAwareDataList<TUserType>(1, user.ClusterObjectKey);
            userList.Add(user);

            SetUserInformation<TUserType>(userList, reloadUserCache);
        }

        /// <summary>
        /// Deletes the specified unique ID.
        /// </summary>
        /// <param name="uniqueId">The unique ID.</param>
        public void DeleteUser(ClusterAwareData<Guid> uniqueId)
        {
            // Defaults reloadUserCache to true and forwards to the abstract overload that takes
            // the flag.
            DeleteUser(uniqueId, true);
        }

        public void ReloadUserCache()
        {
            //No cache implemented
        }

        /// <summary>
        /// Adds a log message.
        /// </summary>
        /// <param name="type">The log entry type.</param>
        /// <param name="level">The log entry level.</param>
        /// <param name="message">The log entry message.</param>
        /// <param name="userId">The user id.</param>
        public void AddLogMessage(DatabaseLogTypeEnum type, DatabaseLogLevelEnum level, string message, Guid userId)
        {
            
        }

        /// <summary>
        /// Clears the log messages.
        /// </summary>
        /// <param name="type">The type of log message to remove.</param>
        /// <param name="level">The log level.</param>
        public void ClearLogMessages(DatabaseLogTypeEnum type, DatabaseLogLevelEnum level)
        {
           
        }

        #endregion

        #region IEnterpriseDataProvider Members

        /// <summary>
        /// Validates the database if needed, then hands the user, the container to fill, the
        /// direction and a per-call connection to the stub. The connection is disposed when the
        /// stub returns.
        /// </summary>
        public void GetToolbarUserStatistics<TUserType>(TUserType user, ToolbarUserStatisticsContainer statisticsContainer, MailDirectionEnum mailDirection) where TUserType : IEnterpriseUser
        {
            if (!IsValidated)
            {
                ValidateDatabase();
            }

            using (SqlConnection connection = CreateConnection())
            {
                _dataProviderStub.GetToolbarUserStatistics<TUserType>(user, statisticsContainer, mailDirection, connection);
            }
        }

        #endregion

              
        #region Statistics helpers

        /// <summary>
        /// Provides statistics from the user, filter and usergroup tables
        /// for the grand totals
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="useCachedValues"></param>
        /// <param name="usergroupId"></param>
        /// <param name="policyGUID"></param>
        /// <param name="uniqueId"></param>
        /// <param name="mailDirection"></param>
        /// <returns></returns>
        private PeriodStatisticsList GetPeriodStatistics(DateTime startDate, DateTime endDate, bool useCachedValues, Guid usergroupId, Guid policyGUID, Guid uniqueId, MailDirectionEnum mailDirection)
        {
            // A request counts as global only when the range is unbounded on both ends and no
            // single user is specified. User group and policy filters do not affect this test.
            bool isGlobal = startDate == DateTime.MinValue && endDate == DateTime.MaxValue && uniqueId == Guid.Empty;
            if (useCachedValues)
            {
                // The cache key combines only user group and mail direction, so requests that
                // differ only by policy share an entry.
                Pair<Guid, int> key = GlobalStatisticsCache.CreateKey(usergroupId, mailDirection);
                DataStatisticsContainer slist;
                // A missing entry is created empty and stored right away, so later calls with the
                // same key find it.
                if (!_globalStatCache.TryGetValue(key, out slist))
                {
                    slist = new DataStatisticsContainer();
                    _globalStatCache.Add(key, slist);
                }
                // When the cached global totals are stamped with today, the start date is moved to
                // today so that only today's rows need to be read. The cache is passed on to the
                // stub together with the flags.
                if (isGlobal && slist.Timestamp == DateTime.Today)
                {
                    startDate = DateTime.Today;
                }
            }

            // Passes the computed isGlobal flag to the overload that does the database work.
            return GetPeriodStatistics(startDate, endDate, isGlobal, useCachedValues, usergroupId, policyGUID, uniqueId, mailDirection);
        }

        /// <summary>
        /// Provides statistics from the user, filter and usergroup tables
        /// for the grand totals, comparing the total results to information
        /// in cache
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="isGlobal"></param>
        /// <param name="useCachedValues"></param>
        /// <param name="usergroupId"></param>
        /// <param name="policyGUID"></param>
        /// <param name="uniqueId"></param>
        /// <param name="mailDirection"></param>
        /// <returns></returns>
        private PeriodStatisticsList GetPeriodStatistics(DateTime startDate, DateTime endDate, bool isGlobal,
            bool useCachedValues, Guid usergroupId, Guid policyGUID, Guid uniqueId, MailDirectionEnum mailDirection)
        {
            if (!IsValidated)
            {
                this.ValidateDatabase();
            }

            // The archive stamp is read and written through the DataStatisticsContainer type
            // rather than through this instance, so archiving runs at most once per day across
            // instances reading the same stamp. It runs before the statistics are read.
            if (DataStatisticsContainer.ArchivedTimeStamp != DateTime.Today)
            {
                ArchiveStatistics();
                // ArchiveStatistics logs failures instead of throwing, so the stamp is set for
                // today either way and archiving is not tried again until the date changes.
                DataStatisticsContainer.ArchivedTimeStamp = DateTime.Today;
            }

            // Stays null if the stub call throws, so callers can receive null rather than an empty
            // list.
            PeriodStatisticsList statsList = null;
            using (SqlConnection con = CreateConnection())
            {
                try
                {
                    using (IDbTransaction transaction = con.BeginTransaction())
                    {
                        // The stub does the period query and any cache use. It receives the cache,
                        // connection and transaction so that everything runs under this method's
                        // transaction.
                        statsList = _dataProviderStub.GetPeriodStatistics(startDate, endDate, isGlobal, useCachedValues, usergroupId, policyGUID, uniqueId, mailDirection, _globalStatCache, con, transaction);
                        transaction.Commit();
                    }

                }
                catch (Exception ex)
                {
                    // The failure is published with the request parameters when the exception log
                    // is enabled and is not rethrown.
                    if (ExceptionLog.Enabled)
                    {
                        NameValueCollection parameters = new NameValueCollection();
                        parameters.Add("startDate", startDate.ToString());
                        parameters.Add("endDate", endDate.ToString());
                        parameters.Add("isGlobal", isGlobal ? "True" : "False");
                        parameters.Add("useCachedValues", useCachedValues ? "True" : "False");
                        parameters.Add("usergroupId", Functions.GuidToString(usergroupId));
                        parameters.Add("uniqueId", Functions.GuidToString(uniqueId));
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, parameters);
                    }
                }
                finally
                {
                    try
                    {
                        // Close errors are ignored so that cleanup cannot throw out of the method.
                        con.Close();
                    }
                    catch
                    {
                    }

                }
            }
            return statsList;
        }
        /// <summary>
        /// Archives the statistics by copying, and removing
        /// old statistics to another part of the database
        /// </summary>
        private void ArchiveStatistics()
        {
            // Consolidates the Statistics and UserStatistics rows older than the cut-off into one
            // row per grouping, all in one batch inside one transaction.
            if (!IsValidated)
            {
                this.ValidateDatabase();
            }

            using (SqlConnection con = this.CreateConnection())
            {
                try
                {
                    using (IDbTransaction transaction = con.BeginTransaction())
                    {
                        using (SqlCommand cmd = new SqlCommand(con))
                        {
                            cmd.Transaction = transaction as DbTransaction;

                            // {0} becomes the file time of 32 days before today. Older rows are
                            // summed into a temp table, grouped by filter, user group, policy,
                            // processing server, direction and license type, with uniqueID added
                            // for user statistics. The old rows are then deleted and the sums
                            // reinserted with the first two columns written as 0. For example,
                            // three matching old rows with processed 5, 2 and 4 become one row
                            // with processed 11.
                            cmd.CommandText = SQL.StringFormatter.Format(
                                "CREATE TABLE #" + TablePrefix + "TEMP_STATS " +
                                "(filterGUID BIGINT, " +
                                "processed BIGINT, " +
                                "blocked BIGINT, " +
                                "ignored BIGINT, " +
                                "userBlocked BIGINT, " +
                                "userUnBlocked BIGINT, " +
                                "usergroupID BIGINT, " +
                                "policyGUID BIGINT, " +
                                "processingServerID BIGINT, " +
                                "mailDirection TINYINT, " +
                                "licenseType TINYINT);" +
                                "INSERT INTO #" + TablePrefix + "TEMP_STATS " +
                                "SELECT filterGUID, " +
                                "SUM(processed), " +
                                "SUM(blocked), " +
                                "SUM(ignored), " +
                                "SUM(userBlocked), " +
                                "SUM(userUnblocked), " +
                                "usergroupID, " +
                                "policyGUID, " +
                                "processingServerID, " +
                                "mailDirection, " +
                                "licenseType " +
                                "FROM [" + TablePrefix + "Statistics] " +
                                "WHERE createtime<{0} " +
                                "GROUP BY filterGUID, usergroupID, policyGUID, processingServerID, mailDirection, licenseType;" +
                                "DELETE FROM [" + TablePrefix + "Statistics] WHERE createtime<{0};" +
                                "INSERT INTO [" + TablePrefix + "Statistics] " +
                                "SELECT " +
                                "0," +
                                "0," +
                                "filterGUID, " +
                                "processed, " +
                                "blocked, " +
                                "ignored, " +
                                "userBlocked, " +
                                "userUnBlocked, " +
                                "usergroupid, " +
                                "policyGUID, " +
                                "processingServerID, " +
                                "mailDirection, " +
                                "licenseType " +
                                "FROM #" + TablePrefix + "TEMP_STATS;" +
                                "DROP TABLE #" + TablePrefix + "TEMP_STATS;" +
                                "CREATE TABLE #" + TablePrefix + "TEMP_USER_STATS " +
                                "(uniqueID BIGINT, " +
                                "filterGUID BIGINT, " +
                                "processed BIGINT, " +
                                "blocked BIGINT, " +
                                "ignored BIGINT, " +
                                "userBlocked BIGINT, " +
                                "userUnBlocked BIGINT, " +
                                "usergroupID BIGINT, " +
                                "policyGUID BIGINT, " +
                                "processingServerID BIGINT, " +
                                "mailDirection TINYINT, " +
                                "licenseType TINYINT);" +
                                "INSERT INTO #" + TablePrefix + "TEMP_USER_STATS " +
                                "SELECT uniqueID," +
                                "filterGUID, " +
                                "SUM(processed), " +
                                "SUM(blocked), " +
                                "SUM(ignored), " +
                                "SUM(userBlocked), " +
                                "SUM(userUnblocked), " +
                                "usergroupID, " +
                                "policyGUID, " +
                                "processingServerID, " +
                                "mailDirection, " +
                                "licenseType " +
                                "FROM [" + TablePrefix + "UserStatistics] " +
                                "WHERE createtime<{0} " +
                                "GROUP BY uniqueID, filterGUID, usergroupID, policyGUID, processingServerID, mailDirection, licenseType;" +
                                "DELETE FROM [" + TablePrefix + "UserStatistics] WHERE createtime<{0};" +
                                "INSERT INTO [" + TablePrefix + "UserStatistics] " +
                                "SELECT " +
                                "0," +
                                "0," +
                                "uniqueID," +
                                "filterGUID, " +
                                "processed, " +
                                "blocked, " +
                                "ignored, " +
                                "userBlocked, " +
                                "userUnBlocked, " +
                                "usergroupid, " +
                                "policyGUID, " +
                                "processingServerID, " +
                                "mailDirection, " +
                                "licenseType " +
                                "FROM #" + TablePrefix + "TEMP_USER_STATS;" +
                                "DROP TABLE #" + TablePrefix + "TEMP_USER_STATS;",
                                Conversion.ToFileTimeUtc(DateTime.Today.AddDays(-32)),
                                Conversion.ToFileTimeUtc(DateTime.Today)
                                );

                            // Start and end activity events bracket the batch when the activity
                            // log is enabled. If the batch throws, the end event is not written.
                            if (ActivityLog.Enabled)
                            {
                                ActivityLog.LogActivityEvent(
                                    ActivityTypeEnum.Startup,
                                    ActivityStatusEnum.Statistic,
                                    "Archiving statistics running");
                            }

                            // The whole consolidation runs as one batch. Its temp tables are
                            // session-scoped and dropped within the batch itself.
                            cmd.ExecuteNonQuery();

                            if (ActivityLog.Enabled)
                            {
                                ActivityLog.LogActivityEvent(
                                    ActivityTypeEnum.Shutdown,
                                    ActivityStatusEnum.Statistic,
                                    "Archiving statistics ended");
                            }

                        }
                        // Committing together makes the deletes and reinserts take effect as one
                        // unit.
                        transaction.Commit();
                    }

                }
                catch (Exception ex)
                {
                    // Failures are only published, never rethrown, so the caller goes on to read
                    // statistics whether or not archiving succeeded.
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex);
                    }
                }
                finally
                {
                    try
                    {
                        con.Close();
                    }
                    catch
                    {
                    }
                }
            }
        }

        #endregion


        /// <summary>
        /// Returns true for run-once numbers 26 and 27 without doing any work, and false for any
        /// other number.
        /// </summary>
        public bool PerformRunOnceAction(int runOnceNumber, object data) 
        {
            if (runOnceNumber == 26)
            {
                //Nothing in here right now
                return true;                
            }
            else if (runOnceNumber == 27)
            {
                //Nothing in here right now
                return true;                
            }

            
            
            return false;  
        }
    }
}
