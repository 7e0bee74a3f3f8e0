/*
 * Stores and reads historical mail statistics and deletes per-user statistics in a SQL Server
 * database for a distributed server module. The constructor registers the embedded database
 * structure and data resources, builds the default connection string, and creates a stub that does
 * most of the SQL work with the same sync object and table prefix. Each data method calls
 * ValidateDatabase when IsValidated is false, then opens a connection, runs its work in one
 * transaction and commits it. Exceptions are caught and published to ExceptionLog when logging is
 * enabled, not rethrown, and the connection is closed in a finally block. The cluster and module
 * members return fixed values.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Reflection;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Security;
using PellaLor.Common.Threading;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Data.Statistics;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.License;
using PellaLor.Common.Net.Distributed;

namespace PellaLor.Enterprise.Net.Distributed.Messaging.Data.SqlServer.FullEdition
{
    /// <summary>
    /// Abstract, so a derived class chooses the SqlServerTypeEnum that is handed to the base
    /// provider and to the stub.
    /// </summary>
    internal abstract class SqlServerEnterpriseDistributedServerDataProviderFullEdition : BasicDataProvider, IDistributedServerDataProvider
    {
        /* Module unique guid */
        private static readonly Guid ModuleGuid = new Guid("{A87EC949-447F-4B10-8B51-D0AB2932355C}");

        /* Stub provider */
        private readonly ISqlServerDistributedServerDataProviderStub _dataProviderStub;

        protected SqlServerEnterpriseDistributedServerDataProviderFullEdition(SqlServerTypeEnum sqlServerType)
            : base(sqlServerType)
        {
            this.AddDatabaseResource(
                "PellaLor.Enterprise.Net.Distributed.Messaging.Data.SqlServer.Resources.DBStructure.xml",
                "PellaLor.Enterprise.Net.Distributed.Messaging.Data.SqlServer.Resources.DBData.xml",
                Assembly.GetExecutingAssembly()
            );

            // The helper is disposed as soon as the string is built, so only the resulting string
            // is kept on the provider.
            using (var secureConnectionString = new SqlSecureConnectionString(this.DatabaseType))
            {
                this.DefaultConnectionString = secureConnectionString.BuildConnectionString();
            }


            // The stub gets the same SyncObject and TablePrefix as this provider, so its SQL
            // targets the same prefixed tables and its locking uses the same object.
            _dataProviderStub = new SqlServerDistributedServerDataProviderStub(
                sqlServerType,
                this.SyncObject,
                this.TablePrefix
            );
        }

        #region IDistributedServerDataManager Members
        public bool IsClusterMaster
        {
            // Always false, so this provider never acts as cluster master.
            get
            {
                /* Master role is not used by this provider */
                return false;
            }
        }

        public string[] ClusterObjectKeys
        {
            // Returns null rather than an empty array, so callers must check for null before
            // enumerating.
            get { return null; /* not used by current data provider */ }
        }

        /// <summary>
        /// Deliberately empty, since ClusterObjectKeys exposes no keys to update.
        /// </summary>
        public void OnClusterObjectUpdateCallback(string clusterObjectKey)
        {
            /* No cluster objects are uses by this data provider*/
        }

        #endregion

        #region IDistributedObject Members
        public Guid ModuleGUID
        {
            get { return ModuleGuid; }
        }

        /// <summary>
        /// languageId is ignored; every language gets the same English name.
        /// </summary>
        public string GetModuleFullName(int languageId)
        {
            /* Module name */
            return "SQL Server Full Edition DataProvider";
        }

        public string GetModuleDescription(int languageId)
        {
            /* Module description */
            return "SQL Server Full Edition DataProvider";
        }

        #endregion

        #region IHistoricalStatisticsProvider Members

        public void IncrementHistoricalStatistics(IStatisticsContainer statContainer)
        {
            // Wraps the single container in a one-element array so both overloads share the same
            // validation, transaction and logging path.
            this.IncrementHistoricalStatistics(new IStatisticsContainer[] { statContainer });
        }

        public void IncrementHistoricalStatistics(IStatisticsContainer[] statContainer)
        {
            // Validation runs before the empty check, so even a null or empty call can trigger
            // ValidateDatabase.
            if (!this.IsValidated)
            {
                this.ValidateDatabase();
            }

            if (statContainer == null || statContainer.Length == 0)
            {
                return;
            }

            using (SqlServerConnection connection = this.CreateConnection())
            {
                try
                {
                    // All containers are written in one transaction; if the stub throws for any of
                    // them, Commit is never reached.
                    using (IDbTransaction transaction = connection.BeginTransaction())
                    {
                        _dataProviderStub.IncrementHistoricalStatistics(statContainer, connection, transaction);
                        transaction.Commit();
                    }
                }
                catch (Exception ex)
                {
                    // The failure is published at Warning level and swallowed, so the caller
                    // cannot tell whether the statistics were stored.
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Warning);
                    }
                }
                finally
                {
                    connection.Close();
                }
            }

        }

        public PeriodStatisticsList GetHistoricalPeriodStatistics(DateTime startDate, DateTime endDate, Guid usergroupId, Guid policyGUID, Guid uniqueId, MailDirectionEnum mailDirection)
        {
            if (!this.IsValidated)
            {
                this.ValidateDatabase();
            }

            // Stays null if anything throws, so a null return means the read failed.
            PeriodStatisticsList periodStatisticsList = null;

            using (SqlServerConnection connection = this.CreateConnection())
            {
                try
                {
                    using (IDbTransaction transaction = connection.BeginTransaction())
                    {
                        periodStatisticsList = _dataProviderStub.GetHistoricalPeriodStatistics(startDate, endDate, usergroupId, policyGUID, uniqueId, mailDirection, connection, transaction);
                        transaction.Commit();
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                    {
                        // Only the dates, usergroupId and uniqueId are logged; policyGUID and
                        // mailDirection are not added to the log info.
                        NameValueCollection additionalInfo = new NameValueCollection();
                        additionalInfo.Add("startDate", startDate.ToString());
                        additionalInfo.Add("endDate", endDate.ToString());
                        additionalInfo.Add("usergroupId", Functions.GuidToString(usergroupId));
                        additionalInfo.Add("uniqueId", Functions.GuidToString(uniqueId));

                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, additionalInfo);
                    }
                }
                finally
                {
                    // The Close call has its own empty catch, so an error while closing cannot
                    // replace the result or escape the finally block.
                    try
                    {
                        connection.Close();
                    }
                    catch
                    {
                    }
                }


            }

            return periodStatisticsList;
        }

        public TopMailboxesStatisticsList GetHistoricalTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid policyGuid, Guid usergroupId, MailDirectionEnum mailDirection, ulong numberOfEntries)
        {
            if (!this.IsValidated)
            {
                this.ValidateDatabase();
            }

            // Created up front, so on failure the caller gets an empty or partly filled list,
            // never null.
            TopMailboxesStatisticsList topLists = new TopMailboxesStatisticsList();

            // Both bounds become UTC file-time integers and are written straight into the SQL
            // text, where they are compared inclusively with createtime.
            long startDateFTime = Conversion.ToFileTimeUtc(startDate);
            long endDateFTime = Conversion.ToFileTimeUtc(endDate);

            // A read lock on the shared SyncObject is held for the whole query, including the
            // stub's GuidMap lookup.
            using (var readLocker = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.Read))
            using (SqlServerConnection connection = this.CreateConnection())
            {
                try
                {
                    using (IDbTransaction transaction = connection.BeginTransaction())
                    {

                        // {0} is later replaced by the statistics column to sum: Processed,
                        // Blocked or Ignored. The temp table holds one total per (user guid,
                        // filter guid) pair; GuidMap is joined twice to turn the stored ids back
                        // into guids. The usergroup condition is added only when usergroupId is
                        // not Guid.Empty, after the stub maps it to its GuidMap id inside the same
                        // transaction.
                        string queryTemplate = "CREATE TABLE #tmpTopStat " +
                            "(uniqueID [UNIQUEIDENTIFIER], filterGUID [UNIQUEIDENTIFIER], total [BIGINT]);" +
                            "INSERT INTO #tmpTopStat SELECT gmUser.guid, gmFilter.guid, SUM(s.{0}) FROM [" +
                            TablePrefix + "HistoricalStatistics] s, [" +
                            TablePrefix + "GuidMap] gmUser, [" +
                            TablePrefix + "GuidMap] gmFilter " +
                            "WHERE s.mailDirection=" + MailDirectionEnumIndexMapper.GetIndex(mailDirection) +
                            " AND s.createtime>=" + startDateFTime +
                            " AND s.createtime<=" + endDateFTime +
                            ((usergroupId != Guid.Empty) ? " AND s.usergroupID=" + _dataProviderStub.GetGuidMapId(usergroupId, connection, transaction) : string.Empty) +
                            " AND s.uniqueGuidID=gmUser.id AND s.filterGuidID=gmFilter.id GROUP BY gmUser.guid,gmFilter.guid;";

                        using (SqlServerCommand command = new SqlServerCommand(connection))
                        {
                            // The command must join the open transaction, because the connection
                            // already has a transaction in progress.
                            command.Transaction = transaction as DbTransaction;

                            command.CommandText = StringFormatter.Format(queryTemplate, "Processed");
                            command.ExecuteNonQuery();
                            // When numberOfEntries is UInt64.MaxValue, the TOP clause is left out
                            // and every user is returned. Otherwise, for 10, the text becomes
                            // "SELECT  TOP(10)uniqueID, MAX(total)..." This first pass takes each
                            // user's largest per-filter total, while the Blocked and Ignored
                            // passes sum them.
                            command.CommandText = StringFormatter.Format("SELECT {0}uniqueID, MAX(total) AS total FROM #tmpTopStat GROUP BY uniqueID ORDER BY total DESC;", (numberOfEntries != UInt64.MaxValue) ? " TOP(" + numberOfEntries + ")" : string.Empty);
                            using (SqlServerDataReader reader = command.ExecuteReader() as SqlServerDataReader)
                            {
                                if (reader != null)
                                {
                                    while (reader.Read())
                                    {
                                        // User names are not resolved here, so the placeholder
                                        // "[UNKNOWNDBUSER]" is stored. The blocking and ignoring
                                        // slots stay empty until the later passes fill them.
                                        topLists.Add(new TopMailboxesStatistics(reader.GetGuid(0), "[UNKNOWNDBUSER]", reader.GetUInt64(1), Guid.Empty, string.Empty, 0, Guid.Empty, string.Empty, 0));
                                    }
                                }
                            }

                            // The number of Processed entries marks how many existing rows the
                            // Blocked pass can fill before it has to append.
                            int processedRequestsCount = topLists.Count;

                            // The temp table is dropped before being rebuilt with the same name on
                            // the same connection, because creating it again while it exists would
                            // fail.
                            command.CommandText = "DROP TABLE #tmpTopStat;" + StringFormatter.Format(queryTemplate, "Blocked");
                            command.ExecuteNonQuery();
                            command.CommandText = StringFormatter.Format("SELECT {0}uniqueID, SUM(total) AS total FROM #tmpTopStat GROUP BY uniqueID ORDER BY total DESC;", (numberOfEntries != UInt64.MaxValue) ? " TOP(" + numberOfEntries + ")" : string.Empty);
                            using (SqlServerDataReader reader = command.ExecuteReader() as SqlServerDataReader)
                            {
                                if (reader != null)
                                {
                                    int index = 0;

                                    while (reader.Read())
                                    {
                                        // Rows are paired by rank, not by user. For example, with
                                        // 3 processed entries and 5 blocked rows, blocked rows 0–2
                                        // fill entries 0–2 and rows 3–4 are appended. After index
                                        // reaches the count it stops growing, so every later row
                                        // is appended.
                                        if (index != processedRequestsCount)
                                        {
                                            TopMailboxesStatistics item = topLists[index];

                                            if (item != null)
                                            {
                                                item.BlockingUniqueID = reader.GetGuid(0);
                                                item.BlockingUsername = "[UNKNOWNDBUSER]";
                                                item.BlockingTotal = reader.GetUInt64(1);
                                            }

                                            index++;
                                        }
                                        else
                                        {
                                            // Appended entries carry only blocking data; their
                                            // processed fields are Guid.Empty, an empty name and
                                            // 0.
                                            topLists.Add(new TopMailboxesStatistics(Guid.Empty, string.Empty, 0, reader.GetGuid(0), "[UNKNOWNDBUSER]", reader.GetUInt64(1), Guid.Empty, string.Empty, 0));
                                        }
                                    }
                                }
                            }

                            // Includes the entries appended by the Blocked pass, so Ignored rows
                            // can fill any of them before appending.
                            int blockedRequestsCount = topLists.Count;

                            command.CommandText = "DROP TABLE #tmpTopStat;" + StringFormatter.Format(queryTemplate, "Ignored");
                            command.ExecuteNonQuery();
                            command.CommandText = StringFormatter.Format("SELECT {0}uniqueID, SUM(total) AS total FROM #tmpTopStat GROUP BY uniqueID ORDER BY total DESC;", (numberOfEntries != UInt64.MaxValue) ? " TOP(" + numberOfEntries + ")" : string.Empty);
                            using (SqlServerDataReader reader = command.ExecuteReader() as SqlServerDataReader)
                            {
                                if (reader != null)
                                {
                                    int index = 0;

                                    while (reader.Read())
                                    {
                                        // Same rank pairing as the Blocked pass. For example, with
                                        // 5 entries and 2 ignored rows, entries 0–1 get ignoring
                                        // data and nothing is appended.
                                        if (index != blockedRequestsCount)
                                        {
                                            TopMailboxesStatistics item = topLists[index];

                                            if (item != null)
                                            {
                                                item.IgnoringUniqueID = reader.GetGuid(0);
                                                item.IgnoringUsername = "[UNKNOWNDBUSER]";
                                                item.IgnoringTotal = reader.GetUInt64(1);
                                            }

                                            index++;
                                        }
                                        else
                                        {
                                            topLists.Add(new TopMailboxesStatistics(Guid.Empty, string.Empty, 0, Guid.Empty, string.Empty, 0, reader.GetGuid(0), "[UNKNOWNDBUSER]", reader.GetUInt64(1)));
                                        }
                                    }
                                }
                            }
                        }

                        // Commit is reached only after all three passes succeed.
                        transaction.Commit();
                    }
                }
                catch (Exception ex)
                {
                    // An exception in a later pass still returns the entries collected so far,
                    // together with this Warning log.
                    if (ExceptionLog.Enabled)
                    {
                        NameValueCollection additionalInfo = new NameValueCollection();
                        additionalInfo.Add("startDate", startDate.ToString());
                        additionalInfo.Add("endDate", endDate.ToString());
                        additionalInfo.Add("usergroupId", Functions.GuidToString(usergroupId));
                        additionalInfo.Add("numberOfEntries", numberOfEntries.ToString());

                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Warning, additionalInfo);
                    }
                }
                finally
                {
                    try
                    {
                        connection.Close();
                    }
                    catch
                    {
                    }
                }
            }

            return topLists;
        }

        public void DeleteUser(ClusterAwareData<Guid> uniqueID)
        {
            // The single guid is wrapped in a one-element list with the same cluster key, so the
            // bulk path handles it.
            var idList = new ClusterAwareDataList<Guid>(1, uniqueID.ClusterObjectKey);
            idList.Add((Guid)uniqueID);

            /* Delete user statistics */
            this.DeleteUsers(idList, false);
        }

        public void DeleteUser(ClusterAwareData<Guid> uniqueID, bool reloadUserCache)
        {
            // DeleteUsers is called with false whatever reloadUserCache holds, so both single-user
            // overloads behave the same.
            var idList = new ClusterAwareDataList<Guid>(1, uniqueID.ClusterObjectKey);
            idList.Add((Guid)uniqueID);

            /* Delete user statistics */
            this.DeleteUsers(idList, false);
        }

        public void DeleteUsers(ClusterAwareDataList<Guid> uniqueIDList, bool reloadUserCache)
        {
            // An empty list returns before validation or connecting, unlike
            // IncrementHistoricalStatistics.
            if (uniqueIDList.Count == 0)
            {
                return;
            }

            if (!this.IsValidated)
            {
                this.ValidateDatabase();
            }

            using (SqlServerConnection connection = this.CreateConnection())
            {
                try
                {
                    using (IDbTransaction transaction = connection.BeginTransaction())
                    {
                        // Every id in the list is deleted in one transaction through the stub.
                        _dataProviderStub.DeleteUsers(uniqueIDList, connection, transaction);
                        transaction.Commit();
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Warning, false);
                    }
                }
                finally
                {
                    connection.Close();
                }
            }

        }

        #endregion

        #region IRunOnceActor Members
        /// <summary>
        /// Reports success with no work for run-once number 26 and false for every other number.
        /// </summary>
        public bool PerformRunOnceAction(int runOnceNumber, object data)
        {
            if (runOnceNumber == 26)
            {
                /* do nothing */
                return true;
            }

            return false;
        }

        #endregion
    }
}
