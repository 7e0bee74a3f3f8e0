/*
 * Declares the historical counterpart of IStatisticsProvider: adding one or many statistics
 * records and reading period and top-mailbox statistics. Its member names differ from those of
 * IStatisticsProvider, so one class can implement both without explicit interface implementation.
 */
using System;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Toolbar;
using PellaLor.Enterprise.Data.Statistics;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Enterprise.Data
{
    public interface IHistoricalStatisticsProvider : IDistributedObject
    {
        void IncrementHistoricalStatistics(IStatisticsContainer statContainer);

        void IncrementHistoricalStatistics(IStatisticsContainer[] statContainer);

        /// <summary>
        /// Takes usergroupID before policyGUID, the reverse of the top-mailbox query.
        /// </summary>
        PeriodStatisticsList GetHistoricalPeriodStatistics(DateTime startDate, DateTime endDate, Guid usergroupID,
                                                Guid policyGUID, Guid uniqueID, MailDirectionEnum mailDirection);

        TopMailboxesStatisticsList GetHistoricalTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid policyGuid,
                                                         Guid usergroupID, MailDirectionEnum mailDirection, ulong numberOfEntries);
    }
}
