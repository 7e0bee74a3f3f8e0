/*
 * Declares a statistics store: counting one record or an array of them, and reading statistics for
 * a date window filtered by usergroup, policy, user and mail direction, or the top mailboxes
 * limited by numberOfEntries.
 */
using System;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Toolbar;
using PellaLor.Enterprise.Data.Statistics;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Enterprise.Data
{
    public interface IStatisticsProvider : IDistributedObject
    {
        void IncrementStatistics(IStatisticsContainer statContainer);

        void IncrementStatistics(IStatisticsContainer[] statContainer);

        PeriodStatisticsList GetPeriodStatistics(DateTime startDate, DateTime endDate, Guid usergroupID,
                                                Guid policyGUID, Guid uniqueID, MailDirectionEnum mailDirection);

        TopMailboxesStatisticsList GetTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid policyGuid,
                                                         Guid usergroupID, MailDirectionEnum mailDirection, ulong numberOfEntries);
    }
}
