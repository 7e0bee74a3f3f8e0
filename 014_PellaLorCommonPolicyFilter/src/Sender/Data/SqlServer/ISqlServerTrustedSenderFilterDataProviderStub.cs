using System;
using System.Collections.Generic;
using PellaLor.Common.Data.SqlServer;
using System.Data;

namespace PellaLor.Common.Policy.Filter.Sender.Data.SqlServer
{
    /// <summary>
    /// SQL Server operations for trusted senders. The caller owns the connection and the
    /// transaction, and IsSenderTrusted runs without a transaction.
    /// </summary>
    internal interface ISqlServerTrustedSenderFilterDataProviderStub
    {
        #region METHODS
        /// <summary>
        /// Adds a trusted sender.
        /// </summary>
        /// <param name="policyGuid">Policy GUID</param>
        /// <param name="uniqueUserId">Unique user ID for the sender to add.</param>
        /// <param name="recipientEmailAddress">The recipient email address</param>
        /// <param name="connection">The SQL Server Connection.</param>
        /// <param name="transaction">The transaction.</param>
        void AddTrustedSender(
            Guid policyGuid,
            Guid uniqueUserId,
            string recipientEmailAddress,
            SqlServerConnection connection,
            IDbTransaction transaction
        );
        /// <summary>
        /// Clears the trusted sender list.
        /// </summary>
        /// <param name="policyGuid">The policy GUID</param>
        /// <param name="connection">The SQL Server Connection.</param>
        /// <param name="transaction">The transaction.</param>
        void ClearTrustedSenderList(
            Guid policyGuid,
            SqlServerConnection connection,
            IDbTransaction transaction
        );
        /// <summary>
        /// Remove trusted sender
        /// </summary>
        /// <param name="policyGuid">Policy GUID</param>
        /// <param name="retentionDays">The retention days.</param>
        /// <param name="connection">The SQL Server Connection.</param>
        /// <param name="transaction">The transaction.</param>
        void CleanUp(
            Guid policyGuid,
            int retentionDays,
            SqlServerConnection connection,
            IDbTransaction transaction
        );
        /// <summary>
        /// Deletes all users.
        /// </summary>
        /// <param name="uniqueUserIdList">List of unique user IDs</param>
        /// <param name="connection">The SQL Server Connection.</param>
        /// <param name="transaction">The transaction.</param>
        void DeleteUsers(
            Guid[] uniqueUserIdList,
            SqlServerConnection connection,
            IDbTransaction transaction
        );
        /// <summary>
        /// Indicates if the sender is trusted for a receiving user.
        /// </summary>
        /// <param name="receivingUniqueUserId">Unique user ID of the receiving user.</param>
        /// <param name="senderEmailAddress">The sender email address.</param>
        /// <param name="connection">The SQL Server Connection.</param>
        /// <returns></returns>
        bool IsSenderTrusted(
            Guid receivingUniqueUserId,
            string senderEmailAddress,
            SqlServerConnection connection
        );
        #endregion
    }
}
