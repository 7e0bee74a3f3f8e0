using System;
using System.Collections.Generic;

namespace PellaLor.Common.Policy.Filter.Sender.Data
{
    /// <summary>
    /// Storage for trusted senders, one list per policy. Disposable, so callers must dispose it to
    /// release the store.
    /// </summary>
    internal interface ITrustedSenderFilterDataManager :
        IDisposable
    {
        #region METHODS
        /// <summary>
        /// Adds a trusted sender to the policy.
        /// </summary>
        /// <param name="policyGuid">Policy GUID</param>
        /// <param name="uniqueUserId">Unique user ID for the sender to be trusted.</param>
        /// <param name="recipientEmailAddress">The recipient email address</param>
        void AddTrustedSender(Guid policyGuid, Guid uniqueUserId, string recipientEmailAddress);
        /// <summary>
        /// Clears the trusted sender list in the policy.
        /// </summary>
        /// <param name="policyGuid">Policy GUID</param>
        void ClearTrustedSenderList(Guid policyGuid);
        /// <summary>
        /// Remove trusted sender
        /// </summary>
        /// <param name="policyGuid">Policy GUID</param>
        /// <param name="retentionDays">The retention days.</param>
        void CleanUp(Guid policyGuid, int retentionDays);
        /// <summary>
        /// Deletes all trusted senders for a given user ID.
        /// </summary>
        /// <param name="uniqueUserIdList">List of unique user IDs</param>
        void DeleteUsers(Guid[] uniqueUserIdList);
        /// <summary>
        /// Indicates if the sender is trustd for a receiving user.
        /// </summary>
        /// <param name="receivingUniqueUserId">Unique user ID of the receiving user.</param>
        /// <param name="senderEmailAddress">The sender email address.</param>
        /// <returns></returns>
        bool IsSenderTrusted(Guid receivingUniqueUserId, string senderEmailAddress);
        #endregion
    }
}
