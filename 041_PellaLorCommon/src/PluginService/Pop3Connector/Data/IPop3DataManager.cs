using System;

using PellaLor.Common.Data;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.PluginService.Pop3Connector.Data.Schemas;

namespace PellaLor.Common.PluginService.Pop3Connector.Data
{
    /// <summary>
    /// Data access for the POP3 connector, keyed per mailbox user by the user row's unique
    /// identifier. It extends IDisposable, so callers should dispose it, typically with a using
    /// block. The user list and the statistics are read in one piece, while the seen-UIDL list,
    /// last retrieval time and counts are handled per user.
    /// </summary>
    public interface IPop3DataManager : IDisposable
    {
        /// <summary>
        /// Reads the user list
        /// </summary>
        /// <returns>A list of users</returns>
        UserList GetUserList();

        /// <summary>
        /// Updates the user list
        /// </summary>
        /// <param name="list">The user list</param>
        void SetUserList(UserList list);

        /// <summary>
        /// Updates the list of retrieved mails
        /// </summary>
        /// <param name="uniqueUserId">The user datarow unique identifier to update list for</param>
        /// <param name="list">The set of UIDLs linked to a user passed as a parameter</param>
        void SetUIDLList(Guid uniqueUserId, UIDLList list);

        /// <summary>
        /// Reads the user's retrieved mails UIDL-list
        /// </summary>
        /// <param name="uniqueUserId">The unique user identifier to get list for</param>
        ///  <returns>A set of retrieved mails UIDLs</returns>
        UIDLList GetUIDLList(Guid uniqueUserId);

        /// <summary>
        /// Records when the given user's mailbox was last fetched. The same Guid that keys the
        /// user's UIDL list and statistics is expected here.
        /// </summary>
        void SetLastRetrieval(Guid uniqueUserId, DateTime lastRetrieval);

        /// <summary>
        /// Reads the progress statistics
        /// </summary>
        /// <returns>Retrieval progress statistics</returns>
        StatisticsData GetStatistics();

        /// <summary>
        /// Updates the statistics with the number of newly downloaded/deleted pop3-messages
        /// </summary>
        /// <param name="uniqueUserId">The unique identifier of the user updating statistics for</param>
        /// <param name="downloaded">The number of retrieved messages</param>
        /// <param name="deleted">The number of deleted messages</param>
        void UpdateStatistics(Guid uniqueUserId, int downloaded, int deleted);
    }
}
