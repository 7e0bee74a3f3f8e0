/*
 * Declares a distributed object that adds one container or an array of them to the current totals.
 * It returns period totals or top mailboxes for a date range and user group, matching the
 * historical provider's methods.
 */
using System;
using System.Data.SqlClient;
using PellaLor.Common;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Net.Distributed.Messaging;

namespace PellaLor.SMTP.Data
{
    public interface IStatisticsProvider : IDistributedObject
    {
        #region Public Methods

        //---METHODS---
        void IncrementStatistics(IStatisticsContainer statContainer);
        void IncrementStatistics(IStatisticsContainer[] statContainer);
        PeriodStatisticsEx GetPeriodStatistics(DateTime startDate, DateTime endDate, Guid userGroupId, Guid uniqueId);
        TopMailboxStatisticsEx GetTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid userGroupId, ulong numberOfEntries);
        #endregion Public Methods
    }
}
