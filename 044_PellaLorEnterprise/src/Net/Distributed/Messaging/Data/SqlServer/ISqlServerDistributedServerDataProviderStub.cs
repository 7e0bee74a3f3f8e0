/*
 * Declares the SQL Server work behind the distributed server data: looking up and deleting the
 * Int64 ids mapped to GUIDs, reading historical period statistics, adding an array of statistics
 * records and deleting users. Every method takes the caller's SqlServerConnection and
 * IDbTransaction, so the calls can share one transaction. Users come in here as a plain
 * List<Guid>, not as a ClusterAwareDataList.
 */
using System;
using System.Collections.Generic;
using System.Data;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Enterprise.Data.Statistics;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Enterprise.Net.Distributed.Messaging.Data.SqlServer
{
    internal interface ISqlServerDistributedServerDataProviderStub
    {
        void DeleteGuidMapId(Guid guid, SqlServerConnection connection, IDbTransaction transaction);

        void DeleteGuidMapId(List<Guid> guidList, SqlServerConnection connection, IDbTransaction transaction);

        Int64 GetGuidMapId(Guid guid, SqlServerConnection connection, IDbTransaction transaction);

        PeriodStatisticsList GetHistoricalPeriodStatistics(DateTime startDate, DateTime endDate, Guid userGroupId,
                                                Guid policyGUID, Guid uniqueId, MailDirectionEnum mailDirection, SqlServerConnection connection, IDbTransaction transaction);

        void IncrementHistoricalStatistics(PellaLor.Enterprise.Data.IStatisticsContainer[] statContainer, SqlServerConnection connection, IDbTransaction transaction);

        void DeleteUsers(List<Guid> uniqueIDList, SqlServerConnection connection, IDbTransaction transaction);
    }
}
