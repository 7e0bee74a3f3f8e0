/*
 * Declares a distributed object that adds statistics containers, one or an array at a time, to
 * historical totals. It reads period totals or the top mailboxes for a date range and user group.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Net.Distributed.Messaging;

namespace PellaLor.SMTP.Data
{
    public interface IHistoricalStatisticsProvider : IDistributedObject
    {
        #region Public Methods

        //---METHODS---
        void IncrementHistoricalStatistics(IStatisticsContainer statContainer);
        void IncrementHistoricalStatistics(IStatisticsContainer[] statContainer);
        PeriodStatisticsEx GetHistoricalPeriodStatistics(DateTime startDate, DateTime endDate, Guid userGroupId, Guid uniqueID);
        TopMailboxStatisticsEx GetHistoricalTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid userGroupId, ulong numberOfEntries);
        #endregion Public Methods
    }
}
