/*
 * Stores and reads hourly mail-filter counters in SQL Server tables whose names begin with a
 * configured prefix. GuidMap turns GUIDs into numeric ids, and the Statistics and UserStatistics
 * tables store those ids instead of the GUIDs. IncrementStatistics tallies batches of filter
 * results and writes them as update-else-insert rows in both tables. GetPeriodStatistics and
 * GetToolbarUserStatistics read the rows back, and GetPeriodStatistics can merge a per-day cache
 * of older totals with a live query for today. Every GuidMap lookup, insert and delete runs inside
 * a write-mode ReaderWriterLockManager scope on the one lock object passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Threading;
using PellaLor.Enterprise.Data.Statistics;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Data.SqlServer
{
    /// <summary>
    /// Holds the table prefix, the shared lock and four prebuilt statistics statements, all fixed
    /// in the constructor. The constructor is protected, so only this class or a derived class can
    /// create an instance.
    /// </summary>
    internal class SqlServerEnterpriseDataProviderStub : ISqlServerEnterpriseDataProviderStub
    {
        #region public

        /// <summary>
        /// Wraps the GUID in a one-element list, so a single delete takes the same lock and builds
        /// the same IN statement as a batch.
        /// </summary>
        public void DeleteGuidMapId(Guid guid, SqlServerConnection connection, IDbTransaction transaction)
        {
            var lstGuid = new List<Guid>(1);
            lstGuid.Add(guid);
            DeleteGuidMapId(lstGuid, connection, transaction);
        }

        /// <summary>
        /// Removes GuidMap rows with one DELETE that has one parameter per GUID. An empty list
        /// returns before the lock is taken or any command is built. A null list throws at Count.
        /// GUIDs with no row are simply not matched, and the affected-row count is ignored. Rows in
        /// Statistics or UserStatistics that still hold the deleted ids are not touched here.
        /// </summary>
        public void DeleteGuidMapId(List<Guid> guidList, SqlServerConnection connection, IDbTransaction transaction)
        {
            int cnt = guidList.Count;
            if (cnt == 0)
            {
                return;
            }
            // The GuidMap change runs inside the write-mode scope on the shared lock, the same
            // scope that GetGuidMapId uses for its lookup and insert.
            using (new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.Write))
            {
                using (var command = new SqlServerCommand(connection))
                {
                    // The `as` cast yields null when the caller's transaction is not a
                    // DbTransaction.
                    command.Transaction = transaction as DbTransaction;

                    var strguid = new StringBuilder(1024);
                    strguid.Append("DELETE FROM [" + _tablePrefix + "GuidMap] WHERE guid in (");
                    // The counter is advanced inside the comma check, so no comma follows the last
                    // name. For three GUIDs the text becomes "DELETE FROM [<prefix>GuidMap] WHERE
                    // guid in (@guid0,@guid1,@guid2);".
                    for (int i = 0; i != cnt; )
                    {
                        var paramguid = new SqlServerParameter("@guid" + i, SqlDbType.UniqueIdentifier, connection);
                        paramguid.Value = guidList[i];
                        command.Parameters.Add(paramguid);
                        strguid.Append("@guid" + i);
                        if ((++i) != cnt)
                        {
                            strguid.Append(',');
                        }
                    }
                    strguid.Append(");");
                    command.CommandText = strguid.ToString();

                    // The number of deleted rows is not checked.
                    command.ExecuteNonQuery();
                    
                }
            }
        }

        /// <summary>
        /// Returns the numeric id of a GUID and creates the GuidMap row on first use. A SELECT runs
        /// first. When it finds no id, the same command inserts the GUID and then reads the new
        /// identity. The lookup and the insert both happen inside one write-mode lock scope, so two
        /// callers that share the lock cannot both miss and both insert. Callers such as
        /// GetPeriodStatistics therefore add GuidMap rows even when they only read.
        /// </summary>
        public long GetGuidMapId(Guid guid, SqlServerConnection connection, IDbTransaction transaction)
        {
            object idvalue = null;
            using (new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.Write))
            {
                using (var command = new SqlServerCommand(connection))
                {
                    command.Transaction = transaction as DbTransaction;
                    command.CommandText = "SELECT id FROM [" + _tablePrefix + "GuidMap] WHERE guid=@guid;";

                    var paramguid = new SqlServerParameter("@guid", SqlDbType.UniqueIdentifier, connection);
                    paramguid.Value = guid;
                    command.Parameters.Add(paramguid);

                    // ExecuteScalar returns null when the SELECT matches no row, and that case
                    // leads into the insert branch.
                    idvalue = command.ExecuteScalar();

                    if (Functions.IsDbNull(idvalue))
                    {
                        string strguids = "INSERT INTO [" + _tablePrefix + "GuidMap] (guid) VALUES (@guid);";                       
                        command.CommandText = strguids;
                        command.ExecuteNonQuery();
                        // The @guid parameter is cleared because SELECT @@IDENTITY takes no
                        // parameters.
                        command.Parameters.Clear();
                        
                        // @@IDENTITY returns the last identity value generated on this connection,
                        // which here is the one the INSERT just produced.
                        strguids = "SELECT @@IDENTITY;";
                       
                        command.CommandText = strguids;

                        idvalue = command.ExecuteScalar();
                    }
                }
            }
            // @@IDENTITY comes back as a numeric value, so Convert.ToInt64 brings both the
            // looked-up id and the new id to a long.
            return Convert.ToInt64(idvalue);
        }

        /// <summary>
        /// Builds one SQL text, runs it and turns each row into a PeriodStatistics. There are two
        /// routes. When isGlobal and useCachedValues are both set, the query is a two-row UNION:
        /// one row holds the cached totals and the other a live aggregate. Otherwise the query
        /// groups the rows of Statistics or UserStatistics by day (and hour for a full day), filter
        /// and policy. An exception is logged, and the list is returned as far as it was filled,
        /// possibly empty.
        /// </summary>
        public PeriodStatisticsList GetPeriodStatistics(DateTime startDate, DateTime endDate, bool isGlobal,
            bool useCachedValues, Guid usergroupId, Guid policyGUID, Guid uniqueId, MailDirectionEnum mailDirection,
            GlobalStatisticsCache globalStatCache, SqlServerConnection connection, IDbTransaction transaction)
        {
            var strSQL = new StringBuilder(1024);
            // A full period is exactly 23 hours from start to end. For example, start at 00:00 and
            // end at 23:00 on the same day gives true, so rows are grouped and returned per hour.
            // Start at 00:00 and end at 22:00 gives false, so there is one row per day.
            bool isFullPeriod = (endDate == startDate.AddHours(23));
            var retval = new PeriodStatisticsList();
            try
            {
                if (isGlobal && useCachedValues)
                {
                    DataStatisticsContainer dataStatCont;
                    // The cache is keyed by usergroup and direction. A miss falls to the else
                    // branch, which repeats the call with useCachedValues false.
                    if (globalStatCache.TryGetValue(usergroupId, mailDirection, out dataStatCont))
                    {
                        // A stale entry is cleared and stamped with today before the recursive
                        // calls, so those calls find a current entry and do not refill again. The
                        // inner call for MinValue up to one second before today finds both lists
                        // null and sums nothing. Its cached result is therefore a zero row plus
                        // the live total of all rows before today. The outer call for today onward
                        // then adds that cache to a live total from today.
                        if (dataStatCont.Timestamp != DateTime.Today)
                        {
                            dataStatCont.GlobalStatisticsCache = null;
                            dataStatCont.UserGlobalStatisticsCache = null;
                            dataStatCont.Timestamp = DateTime.Today;

                            if (uniqueId != Guid.Empty)
                            {
                                dataStatCont.UserGlobalStatisticsCache = GetPeriodStatistics(DateTime.MinValue, DateTime.Today.AddSeconds(-1),
                                                                                             true, true, usergroupId, policyGUID, uniqueId, mailDirection, globalStatCache, connection, transaction);
                            }
                            else
                            {
                                dataStatCont.GlobalStatisticsCache = GetPeriodStatistics(DateTime.MinValue, DateTime.Today.AddSeconds(-1),
                                                                                        true, true, usergroupId, policyGUID, uniqueId, mailDirection, globalStatCache, connection, transaction);
                            }

                            return GetPeriodStatistics(DateTime.Today, DateTime.MaxValue, true, true, usergroupId,
                                                       policyGUID, uniqueId, mailDirection, globalStatCache, connection, transaction);
                        }

                        // These totals sum every cached row, and start at zero when the matching
                        // cached list is null.
                        long processed = 0;
                        long blocked = 0;
                        long ignored = 0;
                        long userBlocked = 0;
                        long userUnblocked = 0;
                        long whitelisted = 0;
                        long blacklisted = 0;
                        long userWhitelisted = 0;
                        long userBlacklisted = 0;

                        // A call with no user reads the global list, and a call with a user reads
                        // the per-user list.
                        if ((uniqueId == Guid.Empty && dataStatCont.GlobalStatisticsCache != null) || (uniqueId != Guid.Empty && dataStatCont.UserGlobalStatisticsCache != null))
                        {
                            foreach (var tmp in uniqueId == Guid.Empty && dataStatCont.GlobalStatisticsCache != null ? dataStatCont.GlobalStatisticsCache : dataStatCont.UserGlobalStatisticsCache)
                            {
                                processed += tmp.Processed;
                                blocked += tmp.Blocked;
                                ignored += tmp.Ignored;
                                userBlocked += tmp.UserBlocked;
                                userUnblocked += tmp.UserUnblocked;
                                whitelisted += tmp.Whitelisted;
                                blacklisted += tmp.Blacklisted;
                                userWhitelisted += tmp.UserWhitelisted;
                                userBlacklisted += tmp.UserBlacklisted;
                            }
                        }

                        // The first UNION row carries the cached totals as literal numbers. Its
                        // createTime is the file time of one second before today, and its filter
                        // and policy columns are Guid.Empty. The column order here is the one the
                        // reader indexes below depend on.
                        strSQL.AppendFormat("SELECT 1 as licenseType, CONVERT(BIGINT,{0}) AS createTime, CONVERT(UNIQUEIDENTIFIER, '" + Guid.Empty + "') AS filterGUID, CONVERT(UNIQUEIDENTIFIER, '" + Guid.Empty + "') AS policyGUID, {1} AS processed, {2} AS blocked, {3} AS ignored, {4} AS userBlocked, {5} AS userUnblocked, {6} AS whitelisted, {7} AS blacklisted, {8} AS userWhitelisted, {9} AS userBlacklisted, CONVERT(UNIQUEIDENTIFIER, '{10}') AS usergroupID",
                                            Conversion.ToFileTimeUtc(DateTime.Today.AddSeconds(-1)),
                                            processed,
                                            blocked,
                                            ignored,
                                            userBlocked,
                                            userUnblocked,
                                            whitelisted,
                                            blacklisted,
                                            userWhitelisted,
                                            userBlacklisted,
                                            usergroupId);

                        // The second row's createTime is the file time of the midnight that starts
                        // endDate's day. With endDate at MaxValue this is the last day DateTime
                        // can hold.
                        strSQL.Append(" UNION SELECT 1 as licenseType, CONVERT(BIGINT,");
                        strSQL.Append(Conversion.ToFileTimeUtc(new DateTime(endDate.Year, endDate.Month, endDate.Day, 0, 0, 0)));
                        // COALESCE turns an empty match into zeros. processed takes the MAX over
                        // the filter and policy groups, while every other counter takes the SUM.
                        // For example, groups with processed 10 and 7 and blocked 2 and 3 give
                        // processed 10 and blocked 5.
                        strSQL.AppendFormat(") AS createTime, CONVERT(UNIQUEIDENTIFIER, '" + Guid.Empty + "') AS filterGUID, CONVERT(UNIQUEIDENTIFIER, '" + Guid.Empty + "') AS policyGUID, COALESCE(MAX(t.processed), 0) AS processed, COALESCE(SUM(t.blocked), 0) AS blocked, COALESCE(SUM(t.ignored), 0) AS ignored, COALESCE(SUM(t.userBlocked), 0) AS userBlocked, COALESCE(SUM(t.userUnblocked), 0) AS userUnblocked, COALESCE(SUM(t.whitelisted), 0) AS whitelisted, COALESCE(SUM(t.blacklisted), 0) AS blacklisted, COALESCE(SUM(t.userWhitelisted), 0) AS userWhitelisted, COALESCE(SUM(t.userBlacklisted), 0) AS userBlacklisted, CONVERT(UNIQUEIDENTIFIER, '{0}') AS usergroupID", usergroupId);
                        strSQL.Append(" FROM (SELECT SUM(processed) AS processed, SUM(blocked) AS blocked, SUM(ignored) AS ignored, SUM(userBlocked) AS userBlocked, SUM(userUnBlocked) AS userUnBlocked, SUM(whitelisted) AS whitelisted, SUM(blacklisted) AS blacklisted, SUM(userWhitelisted) AS userWhitelisted, SUM(userBlacklisted) AS userBlacklisted FROM ");

                        // Without a user the rows come from Statistics, and with a user they come
                        // from UserStatistics. This route adds no uniqueID condition.
                        strSQL.Append((uniqueId == Guid.Empty) ? "[" + _tablePrefix + "Statistics]" : "[" + _tablePrefix + "UserStatistics]");

                        var sqlCondition = new StringBuilder(64);
                        // Rows store the day as the file time of its midnight plus a separate
                        // hour. A start at 14:00 on some day therefore keeps that day's hours from
                        // 14 on, and every later day in full.
                        if (startDate != DateTime.MinValue)
                        {
                            long startDateFileTime = Conversion.ToFileTimeUtc(new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0));
                            sqlCondition.AppendFormat("((createTime={0} AND hour>={1}) OR createTime>{0})",
                                                      startDateFileTime,
                                                      startDate.Hour);
                        }
                        // The end bound mirrors the start bound with <=, and it is joined with AND
                        // only when a start condition was written.
                        if (endDate != DateTime.MaxValue)
                        {
                            long endDateFileTime = Conversion.ToFileTimeUtc(new DateTime(endDate.Year, endDate.Month, endDate.Day, 0, 0, 0));
                            sqlCondition.AppendFormat("{0}((createTime={1} AND Hour<={2}) OR createTime<{1})",
                                                      (sqlCondition.Length > 0 ? " AND " : String.Empty),
                                                      endDateFileTime,
                                                      endDate.Hour);
                        }
                        // The group and policy GUIDs are turned into GuidMap ids and placed into
                        // the text as numbers. A GUID not yet mapped is inserted by GetGuidMapId.
                        if (usergroupId != Guid.Empty)
                        {
                            sqlCondition.AppendFormat("{0}usergroupID={1}",
                                                      (sqlCondition.Length > 0 ? " AND " : String.Empty),
                                                      GetGuidMapId(usergroupId, connection, transaction));
                        }
                        if (policyGUID != Guid.Empty)
                        {
                            sqlCondition.AppendFormat("{0}policyGUID={1}",
                                                      (sqlCondition.Length > 0 ? " AND " : String.Empty),
                                                      GetGuidMapId(policyGUID, connection, transaction));
                        }
                        // Both means no direction condition. Any other direction is matched
                        // against the number MailDirectionEnumIndexMapper gives for it.
                        if (mailDirection != MailDirectionEnum.Both)
                        {
                            sqlCondition.AppendFormat("{0}mailDirection={1}",
                                                      (sqlCondition.Length > 0 ? " AND " : String.Empty),
                                                      MailDirectionEnumIndexMapper.GetIndex(mailDirection));
                        }
                        // The inner grouping by filter and policy is what the outer MAX and SUM
                        // above work on.
                        strSQL.AppendFormat("{0} GROUP BY filterGUID, policyGUID) t", (sqlCondition.Length > 0 ? " WHERE " + sqlCondition : string.Empty));
                    }
                    else
                    {
                        // A group and direction that are not cached are read from the tables directly.
                        return GetPeriodStatistics(startDate, endDate, isGlobal, false, usergroupId, policyGUID,
                                                   uniqueId, mailDirection, globalStatCache, connection, transaction);
                    }
                }
                else
                {
                    // hour is selected only for a full period and uniqueID only for a user. These
                    // optional columns move the later column positions the reader computes.
                    strSQL.Append("SELECT licenseType, createTime,");
                    if (isFullPeriod)
                    {
                        strSQL.Append("hour,");
                    }
                    if (uniqueId != Guid.Empty)
                    {
                        strSQL.Append("uniqueID,");
                    }
                    // GuidMap is joined twice, once to turn the stored filter id back into a GUID
                    // and once for the policy id. The usergroupID column is the caller's GUID as a
                    // literal, not a value read from the table.
                    strSQL.AppendFormat("gmFilterID.guid AS filterGuid, gmPolicyID.guid AS policyGuid, SUM(processed) AS processed, SUM(blocked) AS blocked, SUM(ignored) AS ignored, SUM(userBlocked) AS userBlocked, SUM(userUnBlocked) AS userUnBlocked, SUM(whitelisted) AS whitelisted, SUM(blacklisted) AS blacklisted, SUM(userWhitelisted) AS userWhitelisted, SUM(userBlacklisted) AS userBlacklisted, CONVERT(UNIQUEIDENTIFIER, '{0}') AS usergroupID FROM {1} AS s, {2}GuidMap AS gmFilterID, {2}GuidMap AS gmPolicyID", 
                        usergroupId,
                        ((uniqueId == Guid.Empty) ? "[" + _tablePrefix + "Statistics]" : "[" + _tablePrefix + "UserStatistics]"),
                        _tablePrefix);

                    var sqlCondition1 = new StringBuilder(512);
                    // The join conditions always start the WHERE text, so every later condition is
                    // joined with AND and the WHERE clause is never empty here.
                    sqlCondition1.Append("s.filterGUID = gmFilterID.id AND s.policyGUID = gmPolicyID.id");
                    // MinValue or MaxValue as a bound means that side of the range is open.
                    if (startDate > DateTime.MinValue)
                    {
                        int startHour = startDate.Hour;
                        long startDateFileTime = Conversion.ToFileTimeUtc(new DateTime(startDate.Year, startDate.Month, startDate.Day));
                        sqlCondition1.AppendFormat(" AND ((createTime={0} AND hour>={1}) OR createTime>{0})",
                                                  startDateFileTime,
                                                  startHour);
                    }

                    if (endDate < DateTime.MaxValue)
                    {
                        int endHour = endDate.Hour;
                        long endDateFileTime = Conversion.ToFileTimeUtc(new DateTime(endDate.Year, endDate.Month, endDate.Day));
                        sqlCondition1.AppendFormat("{0}((createTime={1} AND hour<={2}) OR createTime<{1})",
                                                  (sqlCondition1.Length != 0 ? " AND " : String.Empty),
                                                  endDateFileTime,
                                                  endHour);
                    }

                    if (usergroupId != Guid.Empty)
                    {
                        sqlCondition1.AppendFormat("{0}usergroupID={1}",
                                                  (sqlCondition1.Length > 0 ? " AND " : String.Empty),
                                                  GetGuidMapId(usergroupId, connection, transaction));
                    }

                    if (policyGUID != Guid.Empty)
                    {
                        sqlCondition1.AppendFormat("{0}policyGUID={1}",
                                                  (sqlCondition1.Length > 0 ? " AND " : String.Empty),
                                                  GetGuidMapId(policyGUID, connection, transaction));
                    }

                    if (mailDirection != MailDirectionEnum.Both)
                    {
                        sqlCondition1.AppendFormat("{0}mailDirection={1}",
                                                  (sqlCondition1.Length > 0 ? " AND " : String.Empty),
                                                  MailDirectionEnumIndexMapper.GetIndex(mailDirection));
                    }

                    // Only this uncached route limits the rows to one user's mapped id.
                    if (uniqueId != Guid.Empty)
                    {
                        sqlCondition1.AppendFormat("{0}uniqueID={1}",
                                                  (sqlCondition1.Length > 0 ? " AND " : String.Empty),
                                                  GetGuidMapId(uniqueId, connection, transaction));
                    }

                    strSQL.Append(sqlCondition1.Length != 0 ? " WHERE " + sqlCondition1 : string.Empty);

                    // The grouping mirrors the selected columns. usergroupID is grouped only when
                    // it is filtered to one id, so it never splits rows.
                    strSQL.Append(" GROUP BY licenseType, createTime, gmFilterID.guid, gmPolicyID.guid");
                    if (isFullPeriod)
                    {
                        strSQL.Append(", hour");
                    }
                    if (uniqueId != Guid.Empty)
                    {
                        strSQL.Append(", uniqueID");
                    }
                    if (usergroupId != Guid.Empty)
                    {
                        strSQL.Append(", usergroupID");
                    }
                }

                using (var command = new SqlServerCommand(connection))
                {
                    // The ORDER BY is added here so it applies to the text of both routes. A full
                    // period is ordered by hour within each day.
                    strSQL.Append(isFullPeriod ? " ORDER BY createtime,hour;" : " ORDER BY createtime;");

                    command.Transaction = transaction as DbTransaction;
                    command.CommandText = strSQL.ToString();

                    // When ExecuteReader does not return a SqlServerDataReader, the cast yields
                    // null and the list stays empty.
                    using (var dataReader = command.ExecuteReader() as SqlServerDataReader)
                    {
                        if (dataReader != null)
                        {
                            // Reader columns are licenseType 0 and createTime 1, then hour at 2
                            // when it is a full period, then uniqueID when it is an uncached user request.
                            // The filter GUID follows those and the counters follow the policy
                            // GUID. For example, a full period for one user puts the filter at 4,
                            // the policy at 5 and processed at 6.
                            int addIndex = isFullPeriod ? 3 : 2;
                            int addIndex2 = isFullPeriod ? 3 : 2;
                            // The cached UNION has no uniqueID column even when a user was given,
                            // so the shift applies only to the uncached route.
                            if (uniqueId != Guid.Empty && !(isGlobal && useCachedValues))
                            {
                                addIndex2 = addIndex + 1;
                            }
                            int policyIndex = addIndex2 + 1;
                            int processedIndex = policyIndex + 1;
                            int blockedIndex = processedIndex + 1;
                            int ignoredIndex = blockedIndex + 1;
                            int userBlockedIndex = ignoredIndex + 1;
                            int userUnBlockedIndex = userBlockedIndex + 1;
                            int whitelistedIndex = userUnBlockedIndex + 1;
                            int blacklistedIndex = whitelistedIndex + 1;
                            int userWhitelistedIndex = blacklistedIndex + 1;
                            int userBlacklistedIndex = userWhitelistedIndex + 1;
                            // usergroupID is always the last column, one past userBlacklisted.
                            int usergroupIndex = userBlacklistedIndex + 1;
                            while (dataReader.Read())
                            {
                                // createTime is the midnight of the stored day. In a full period
                                // the stored hour, read as an Int32, is added back.
                                DateTime createTime = dataReader.GetInt64(1).FromFileTimeUtc(); // just one day
                                if (isFullPeriod)
                                {
                                    // add hour part
                                    createTime = createTime.AddHours(dataReader.GetInt32(2));
                                }

                                // The constructor takes whitelisted and blacklisted before
                                // userBlocked and userUnBlocked, which differs from the column
                                // order. The direction is the caller's value, not one read from
                                // the row, and license type comes from column 0, which is a
                                // literal 1 on the cached route.
                                retval.Add(
                                    new PeriodStatistics(
                                        createTime,
                                        dataReader.GetInt64(processedIndex),
                                        dataReader.GetInt64(blockedIndex),
                                        dataReader.GetInt64(ignoredIndex),
                                        dataReader.GetInt64(whitelistedIndex),
                                        dataReader.GetInt64(blacklistedIndex),
                                        dataReader.GetInt64(userBlockedIndex),
                                        dataReader.GetInt64(userUnBlockedIndex),
                                        dataReader.GetInt64(userWhitelistedIndex),
                                        dataReader.GetInt64(userBlacklistedIndex),
                                        dataReader.GetGuid(addIndex2),
                                        dataReader.GetGuid(policyIndex),
                                        dataReader.GetGuid(usergroupIndex),
                                        mailDirection,
                                        (MailFilterLicenseTypeRequiredEnum) dataReader.GetInt32(0)));
                            }
                        }
                    }
                }
                // Results are returned from inside the try block. Only the exception path reaches
                // the return at the end of the method.
                return retval;
            }
            catch (Exception ex)
            {
                // Logging happens only when ExceptionLog is enabled, and it records the dates, the
                // two flags and the group and user GUIDs.
                if (PellaLor.Common.Diagnostics.ExceptionLog.Enabled)
                {
                    var paramEx = new NameValueCollection();
                    paramEx.Add("startDate", startDate.ToString());
                    paramEx.Add("endDate", endDate.ToString());
                    paramEx.Add("isGlobal", ((isGlobal) ? "True" : "False"));
                    paramEx.Add("useCachedValues", ((useCachedValues) ? "True" : "False"));
                    paramEx.Add("usergroupId", Functions.GuidToString(usergroupId));
                    paramEx.Add("uniqueId", Functions.GuidToString(uniqueId));
                    PellaLor.Common.Diagnostics.ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, paramEx);
                }
            }

            // After a failure this returns whatever rows were added before the exception.
            return retval;
        }

        /// <summary>
        /// Fills the toolbar's counts of all the time in the direction: the totals of all users
        /// (Statistics) and those of the user (UserStatistics), each the largest processed count
        /// and the blocked and ignored sums of its filter and policy groups, as the cached totals
        /// of GetPeriodStatistics.
        /// </summary>
        public void GetToolbarUserStatistics<TUserType>(TUserType user, ToolbarUserStatisticsContainer statisticsContainer, MailDirectionEnum mailDirection, SqlServerConnection connection)
            where TUserType : IEnterpriseUser
        {
            try
            {
                // Both passes run in one transaction of this method's own, which the method
                // commits. Any GuidMap row created for the user is committed along with it.
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    using (var command = new SqlServerCommand(connection))
                    {
                        command.Transaction = transaction as DbTransaction;
                        // Pass 0 reads the totals of all users from Statistics. Pass 1 reads the
                        // user's totals from UserStatistics.
                        for (int i = 0; i != 2; i++)
                        {
                            bool global = i == 0;
                            // Parameters are cleared each pass, because the user pass adds
                            // @uniqueID and the global pass must not carry it over.
                            command.Parameters.Clear();
                            var sqlCondition = new StringBuilder(64);
                            if (!global)
                            {
                                var paramUnique = new SqlServerParameter("@uniqueID", SqlDbType.BigInt, connection);
                                // The user's GUID goes through GetGuidMapId under this
                                // transaction, so an unmapped user is inserted before the read.
                                paramUnique.Value = GetGuidMapId(user.UniqueID, connection, transaction);
                                command.Parameters.Add(paramUnique);
                                sqlCondition.Append("uniqueID=@uniqueID");
                            }
                            if (mailDirection != MailDirectionEnum.Both)
                            {
                                var paramDirection = new SqlServerParameter("@mailDirection", SqlDbType.TinyInt, connection);
                                // The direction is passed as a TinyInt byte, the same type
                                // IncrementStatistics writes it with.
                                paramDirection.Value = (byte)MailDirectionEnumIndexMapper.GetIndex(mailDirection);
                                command.Parameters.Add(paramDirection);
                                sqlCondition.Append((sqlCondition.Length > 0 ? " AND " : String.Empty) + "mailDirection=@mailDirection");
                            }
                            command.CommandText = "SELECT COALESCE(MAX(t.processed), 0), COALESCE(SUM(t.blocked), 0), COALESCE(SUM(t.ignored), 0) " +
                                "FROM (SELECT SUM(processed) AS processed, SUM(blocked) AS blocked, SUM(ignored) AS ignored FROM " +
                                (global ? "[" + _tablePrefix + "Statistics]" : "[" + _tablePrefix + "UserStatistics]") +
                                (sqlCondition.Length > 0 ? " WHERE " + sqlCondition : String.Empty) +
                                " GROUP BY filterGUID, policyGUID) t;";
                            // The outer aggregate has no GROUP BY and uses COALESCE, so it yields
                            // one row of numbers even when no rows match.
                            using (var dataReader = command.ExecuteReader() as SqlServerDataReader)
                            {
                                if (dataReader != null && dataReader.Read())
                                {
                                    if (global)
                                    {
                                        // The signed counts are cast to ulong for the container.
                                        statisticsContainer.GlobalProcessed = (ulong)dataReader.GetInt64(0);
                                        statisticsContainer.GlobalBlocked = (ulong)dataReader.GetInt64(1);
                                        statisticsContainer.GlobalIgnored = (ulong)dataReader.GetInt64(2);
                                    }
                                    else
                                    {
                                        statisticsContainer.UserProcessed = (ulong)dataReader.GetInt64(0);
                                        statisticsContainer.UserBlocked = (ulong)dataReader.GetInt64(1);
                                        statisticsContainer.UserIgnored = (ulong)dataReader.GetInt64(2);
                                    }
                                }
                            }
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged. Totals already set from the global pass stay in the
                // container, and Commit is skipped.
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex);
            }
        }

        /// <summary>
        /// Merges consecutive containers that share user, policy, processing server, usergroup,
        /// timestamp and direction. It counts their filter responses per filter GUID, then writes
        /// one update-else-insert into Statistics and one into UserStatistics for each filter.
        /// Everything happens in one transaction. The connection is closed in finally once the try
        /// is entered, whether the writes succeed or fail. A null or empty array returns before
        /// that, and the connection is left as it was.
        /// </summary>
        public void IncrementStatistics(IStatisticsContainer[] statContainer, SqlServerConnection connection)
        {
            if (statContainer == null || statContainer.Length == 0)
            {
                return;
            }
            try
            {
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    using (SqlServerCommand command = new SqlServerCommand(connection))
                    {
                        command.Transaction = transaction as DbTransaction;
                        // GUID-to-id results are kept for the whole batch, so each distinct GUID
                        // reaches GetGuidMapId once per call.
                        Dictionary<Guid, long> dictionaryMap = new Dictionary<Guid, long>();
                        // Counters are kept per filter GUID and direction for the current run of
                        // equal containers, and are cleared after each write.
                        Dictionary<Pair<Guid, MailDirectionEnum>, uint[]> statistics =
                            new Dictionary<Pair<Guid, MailDirectionEnum>, uint[]>();

                        IStatisticsContainer current = null;
                        IStatisticsContainer next = null;

                        // currentIndex is advanced in the body, after the look-ahead at the next
                        // container.
                        for (int currentIndex = 0, cnt = statContainer.Length; currentIndex != cnt; )
                        {
                            current = statContainer[currentIndex];
                            for (int i = 0, cnt2 = current.FilterResponses.Count; i != cnt2; ++i)
                            {
                                IPair<Guid, MailFilterResponseEnum> statItem = current.FilterResponses[i];
                                Pair<Guid, MailDirectionEnum> mapKey =
                                    new Pair<Guid, MailDirectionEnum>(statItem.First, current.MailDirection);
                                uint[] countersContainer;
                                if (!statistics.TryGetValue(mapKey, out countersContainer))
                                {
                                    // Index 0 holds processed, 1 ignored and 2 blocked, the order
                                    // in which the parameters below read them.
                                    countersContainer = new uint[3];
                                    statistics.Add(mapKey, countersContainer);
                                }
                                // A passed mail (also with a change) counts as processed, a
                                // whitelisted one as ignored, and a caught one (also one handled
                                // as caught) as blocked, as the SQLite provider counts them. Any
                                // other response still creates the entry but leaves its counters
                                // at zero.
                                switch (statItem.Second)
                                {
                                    case MailFilterResponseEnum.IsFalsePositive:
                                    case MailFilterResponseEnum.EmailManipulated:
                                        ++countersContainer[0];
                                        break;
                                    case MailFilterResponseEnum.IsWhitelist:
                                        ++countersContainer[1];
                                        break;
                                    case MailFilterResponseEnum.IsSpam:
                                    case MailFilterResponseEnum.IgnoreContinueMailProcessing:
                                        ++countersContainer[2];
                                        break;
                                }
                            }
                            
                            ++currentIndex;
                            // The next container is compared with the current one. While the keys
                            // match, the loop continues and counts keep adding up in the same
                            // dictionary. For A, A, B with equal A keys, the first A continues,
                            // the second A writes the A totals, and B writes at the end.
                            next = currentIndex == cnt ? null : statContainer[currentIndex];
                            // Only adjacent equal containers merge. The same key appearing again
                            // later is written again, and the UPDATE adds to the stored counters
                            // rather than replacing them.
                            if (currentIndex != cnt &&
                                (next == null ||
                                 (current.UniqueUserID.Equals(next.UniqueUserID) &&
                                  current.PolicyGUID.Equals(next.PolicyGUID) &&
                                  current.ProcessingServerID.Equals(next.ProcessingServerID) &&
                                  current.UsergroupID.Equals(next.UsergroupID) &&
                                  current.CreateTimestamp.Equals(next.CreateTimestamp) &&
                                  current.MailDirection == next.MailDirection)))
                            {
                                continue;
                            }
                            foreach (KeyValuePair<Pair<Guid, MailDirectionEnum>, uint[]> entry in statistics)
                            {
                                Guid filterGUID = entry.Key.First;
                                uint[] countersContainer = entry.Value;
                                // The ids of the group's user, filter, server, policy and
                                // usergroup are resolved lazily. An unmapped GUID is inserted into
                                // GuidMap inside this transaction.
                                if (!dictionaryMap.ContainsKey(current.UniqueUserID))
                                {
                                    dictionaryMap.Add(current.UniqueUserID, GetGuidMapId(current.UniqueUserID, connection, transaction));
                                }
                                if (!dictionaryMap.ContainsKey(filterGUID))
                                {
                                    dictionaryMap.Add(filterGUID, GetGuidMapId(filterGUID, connection, transaction));
                                }
                                if (!dictionaryMap.ContainsKey(current.ProcessingServerID))
                                {
                                    dictionaryMap.Add(current.ProcessingServerID, GetGuidMapId(current.ProcessingServerID, connection, transaction));
                                }
                                if (!dictionaryMap.ContainsKey(current.PolicyGUID))
                                {
                                    dictionaryMap.Add(current.PolicyGUID, GetGuidMapId(current.PolicyGUID, connection, transaction));
                                }
                                if (!dictionaryMap.ContainsKey(current.UsergroupID))
                                {
                                    dictionaryMap.Add(current.UsergroupID, GetGuidMapId(current.UsergroupID, connection, transaction));
                                }

                                // The UPDATE runs first. An existing row for the same day, hour,
                                // filter, usergroup, server, policy and direction has the counts
                                // added to it.
                                command.CommandText = _statisticUpdate;
                                command.Parameters.Clear();

                                SqlServerParameter param = new SqlServerParameter("@blocked", SqlDbType.BigInt, connection);
                                param.Value = countersContainer[2];
                                command.Parameters.Add(param);
                                param = new SqlServerParameter("@ignored", SqlDbType.BigInt, connection);
                                param.Value = countersContainer[1];
                                command.Parameters.Add(param);
                                param = new SqlServerParameter("@processed", SqlDbType.BigInt, connection);
                                param.Value = countersContainer[0];
                                command.Parameters.Add(param);
                                param = new SqlServerParameter("@createTime", SqlDbType.BigInt, connection);
                                // The day is stored as the file time of the timestamp's date and
                                // the hour as 0 to 23, the same split that GetPeriodStatistics
                                // filters on.
                                param.Value = Conversion.ToFileTimeUtc(current.CreateTimestamp.Date);
                                command.Parameters.Add(param);
                                param = new SqlServerParameter("@hour", SqlDbType.TinyInt, connection);
                                param.Value = current.CreateTimestamp.Hour;
                                command.Parameters.Add(param);
                                param = new SqlServerParameter("@filterGuidID", SqlDbType.BigInt, connection);
                                param.Value = dictionaryMap[filterGUID];
                                command.Parameters.Add(param);
                                param = new SqlServerParameter("@usergroupGuidID", SqlDbType.BigInt, connection);
                                param.Value = dictionaryMap[current.UsergroupID];
                                command.Parameters.Add(param);
                                param = new SqlServerParameter("@processingServerGuidID", SqlDbType.BigInt, connection);
                                param.Value = dictionaryMap[current.ProcessingServerID];
                                command.Parameters.Add(param);
                                param = new SqlServerParameter("@policyGuidID", SqlDbType.BigInt, connection);
                                param.Value = dictionaryMap[current.PolicyGUID];
                                command.Parameters.Add(param);
                                param = new SqlServerParameter("@mailDirection", SqlDbType.TinyInt, connection);
                                param.Value = (byte) MailDirectionEnumIndexMapper.GetIndex(current.MailDirection);
                                command.Parameters.Add(param);

                                // Zero updated rows means no row exists yet. The INSERT reuses
                                // every parameter of the UPDATE, whose names match, and adds
                                // userBlocked and userUnBlocked as 0.
                                if (command.ExecuteNonQuery() == 0)
                                {
                                    command.CommandText = _statisticsInsert;
                                    param = new SqlServerParameter("@userBlocked", SqlDbType.BigInt, connection);
                                    param.Value = 0;
                                    command.Parameters.Add(param);
                                    param = new SqlServerParameter("@userUnBlocked", SqlDbType.BigInt, connection);
                                    param.Value = 0;
                                    command.Parameters.Add(param);
                                    command.ExecuteNonQuery();
                                }

                                // The same counts are written again to the per-user table, keyed
                                // additionally by the mapped user id.
                                command.CommandText = _userstatisticUpdate;
                                command.Parameters.Clear();
                                param = new SqlServerParameter("@blocked", SqlDbType.BigInt, connection);
                                param.Value = countersContainer[2];
                                command.Parameters.Add(param);
                                param = new SqlServerParameter("@ignored", SqlDbType.BigInt, connection);
                                param.Value = countersContainer[1];
                                command.Parameters.Add(param);
                                param = new SqlServerParameter("@processed", SqlDbType.BigInt, connection);
                                param.Value = countersContainer[0];
                                command.Parameters.Add(param);
                                param = new SqlServerParameter("@createTime", SqlDbType.BigInt, connection);
                                param.Value = Conversion.ToFileTimeUtc(current.CreateTimestamp.Date);
                                command.Parameters.Add(param);
                                param = new SqlServerParameter("@hour", SqlDbType.TinyInt, connection);
                                param.Value = current.CreateTimestamp.Hour;
                                command.Parameters.Add(param);
                                param = new SqlServerParameter("@filterGuidID", SqlDbType.BigInt, connection);
                                param.Value = dictionaryMap[filterGUID];
                                command.Parameters.Add(param);
                                param = new SqlServerParameter("@uniqueGuidID", SqlDbType.BigInt, connection);
                                param.Value = dictionaryMap[current.UniqueUserID];
                                command.Parameters.Add(param);
                                param = new SqlServerParameter("@usergroupGuidID", SqlDbType.BigInt, connection);
                                param.Value = dictionaryMap[current.UsergroupID];
                                command.Parameters.Add(param);
                                param = new SqlServerParameter("@processingServerGuidID", SqlDbType.BigInt, connection);
                                param.Value = dictionaryMap[current.ProcessingServerID];
                                command.Parameters.Add(param);
                                param = new SqlServerParameter("@policyGuidID", SqlDbType.BigInt, connection);
                                param.Value = dictionaryMap[current.PolicyGUID];
                                command.Parameters.Add(param);
                                param = new SqlServerParameter("@mailDirection", SqlDbType.TinyInt, connection);
                                param.Value = (byte) MailDirectionEnumIndexMapper.GetIndex(current.MailDirection);
                                command.Parameters.Add(param);

                                // The per-user table has the same fallback: the INSERT runs only
                                // when the UPDATE matched no row.
                                if (command.ExecuteNonQuery() == 0)
                                {
                                    command.CommandText = _userstatisticInsert;
                                    param = new SqlServerParameter("@userBlocked", SqlDbType.BigInt, connection);
                                    param.Value = 0;
                                    command.Parameters.Add(param);
                                    param = new SqlServerParameter("@userUnBlocked", SqlDbType.BigInt, connection);
                                    param.Value = 0;
                                    command.Parameters.Add(param);
                                    command.ExecuteNonQuery();
                                }
                            }
                            // Clearing the counters starts the next run of equal containers from
                            // zero. The id map is kept.
                            statistics.Clear();
                        }
                    }
                    // Commit is reached only after every group is written. An exception skips it
                    // and is only logged.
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
                // The connection is closed even after success, so a caller must open it again
                // before further use.
                connection.Close();
            }
        }

        #endregion //public

        #region protected & private

        /// <summary>
        /// The four statistics statements are built once with the prefix. Each INSERT uses the same
        /// parameter names as its UPDATE, which lets IncrementStatistics keep the update's
        /// parameter set and add only two.
        /// </summary>
        protected SqlServerEnterpriseDataProviderStub(SqlServerTypeEnum sqlServerType, IReaderWriterLock syncObject, string tablePrefix)
        {
            _sqlServerType = sqlServerType;
            _syncObject = syncObject;
            _tablePrefix = tablePrefix;
            _statisticUpdate = "UPDATE [" + _tablePrefix + "Statistics] SET blocked=blocked+@blocked, ignored=ignored+@ignored, processed=processed+@processed WHERE createTime=@createTime AND hour=@hour AND filterGUID=@filterGuidID AND usergroupID=@usergroupGuidID AND processingServerID=@processingServerGuidID AND policyGUID=@policyGuidID AND mailDirection=@mailDirection;";
            _statisticsInsert = "INSERT INTO [" + _tablePrefix + "Statistics] (createTime, hour, filterGUID, processed, blocked, ignored, userBlocked, userUnBlocked, usergroupID, processingServerID, policyGUID, mailDirection) VALUES (@createTime, @hour, @filterGuidID, @processed, @blocked, @ignored, @userBlocked, @userUnBlocked, @usergroupGuidID, @processingServerGuidID, @policyGuidID, @mailDirection);";
            _userstatisticUpdate = "UPDATE [" + _tablePrefix + "UserStatistics] SET blocked=blocked+@blocked, ignored=ignored+@ignored, processed=processed+@processed WHERE createTime=@createTime AND hour=@hour AND filterGUID=@filterGuidID AND uniqueID=@uniqueGuidID AND usergroupID=@usergroupGuidID AND processingServerID=@processingServerGuidID AND policyGUID=@policyGuidID AND mailDirection=@mailDirection;";
            _userstatisticInsert = "INSERT INTO [" + _tablePrefix + "UserStatistics] (createTime, hour, uniqueID, filterGUID, processed, blocked, ignored, userBlocked, userUnBlocked, usergroupID, processingServerID, policyGUID, mailDirection) VALUES (@createTime, @hour, @uniqueGuidID, @filterGuidID, @processed, @blocked, @ignored, @userBlocked, @userUnBlocked, @usergroupGuidID, @processingServerGuidID, @policyGuidID, @mailDirection);";
        }

        protected string TablePrefix
        {
            get { return _tablePrefix; }
        }

        protected SqlServerTypeEnum SqlServerType
        {
            get { return _sqlServerType; }
        }

        //statistics
        //key statements
        private readonly string _statisticUpdate;
        /// <summary>
        /// Used only when _statisticUpdate matched no row. It also sets userBlocked and
        /// userUnBlocked.
        /// </summary>
        private readonly string _statisticsInsert;
        private readonly string _userstatisticUpdate;
        /// <summary>
        /// Used only when _userstatisticUpdate matched no row. It adds uniqueID to the Statistics
        /// columns.
        /// </summary>
        private readonly string _userstatisticInsert;

        private readonly SqlServerTypeEnum _sqlServerType;
        /// <summary>
        /// One lock object serves every GuidMap operation of this instance. DeleteGuidMapId and
        /// GetGuidMapId both use it in write mode.
        /// </summary>
        private readonly IReaderWriterLock _syncObject;
        /// <summary>
        /// Prepended to the Statistics, UserStatistics and GuidMap names in every statement this
        /// class builds.
        /// </summary>
        private readonly string _tablePrefix;

        #endregion //protected & private
    }
}
