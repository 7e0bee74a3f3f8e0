using System;
using System.Data;

using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.PluginService.Pop3Connector.Data.Schemas;

namespace PellaLor.Common.PluginService.Pop3Connector.Data.SqlServer
{
    /// <summary>
    /// SQL Server counterpart of IPop3DataManager, where every call takes the connection to work on
    /// instead of opening its own. Each write method also takes an IDbTransaction, so the caller
    /// can group several writes, such as the UIDL list, the last retrieval time and the statistics,
    /// and commit or roll them back together. Read methods take no transaction and fill a ref
    /// argument rather than returning a value; the caller passes the instance to fill, and the
    /// method may assign a new one to that variable. Without a transaction, reads run on the given
    /// connection alone.
    /// </summary>
    interface ISqlServerPop3DataProviderStub
    {
        /// <summary>
        /// Gets a pop3 user list retrieving module configuration
        /// </summary>
        /// <param name="list">The pop3 user list to save configuration</param>
        /// <param name="connection">Database connection to operate on</param>
        void GetUserList(ref UserList list, SqlServerConnection connection);

        /// <summary>
        /// Updates a pop3 user list with a given value
        /// </summary>
        /// <param name="list">The user list</param>
        /// <param name="connection">Database connection to operate on</param>
        /// <param name="transaction">The transaction to use</param>
        void SetUserList(UserList list, SqlServerConnection connection, IDbTransaction transaction);

        /// <summary>
        /// Updates a pop3 UIDL list with a given value
        /// </summary>
        /// <param name="uniqueUserId">Unique identifier of the user updating list for</param>
        /// <param name="list">The UIDL list</param>
        /// <param name="connection">Database connection to operate on</param>
        /// <param name="transaction">The transaction to use</param>
        void SetUIDLList(Guid uniqueUserId, UIDLList list, SqlServerConnection connection, IDbTransaction transaction);

        /// <summary>
        /// Read the pop3 UIDL list from the database
        /// </summary>
        /// <param name="uniqueUserId">The user unique identifier to get list for</param>
        /// <param name="list">Reference to the list to read into</param>
        /// <param name="connection">Database connection to operate on</param>
        void GetUIDLList(Guid uniqueUserId, ref UIDLList list, SqlServerConnection connection);

        /// <summary>
        /// Updates the last retrieval date and time for the specified user
        /// </summary>
        /// <param name="uniqueUserId">The unique idettifier of the user to update for</param>
        /// <param name="lastRetrieval">The last retrieval date and time</param>
        /// <param name="connection">The database connection to work on</param>
        /// <param name="transaction">The transaction to use</param>
        void SetLastRetrieval(Guid uniqueUserId, DateTime lastRetrieval, SqlServerConnection connection, IDbTransaction transaction);

        /// <summary>
        /// Reads the retrieval progress statistics
        /// </summary>
        /// <param name="data">Reference to the data to read into</param>
        /// <param name="connection">Database connection to operate on</param>
        void GetStatistics(ref StatisticsData data, SqlServerConnection connection);

        /// <summary>
        /// Updates the statistics with the number of newly downloaded/deleted pop3-messages
        /// </summary>
        /// <param name="uniqueUserId">The unique identifier of the user updating statistics for</param>
        /// <param name="downloaded">The number of retrieved messages</param>
        /// <param name="deleted">The number of deleted messages</param>
        /// <param name="connection">The sql server connection to be used</param>
        /// <param name="transaction">The transaction to use</param>
        void UpdateStatistics(Guid uniqueUserId, int downloaded, int deleted, SqlServerConnection connection, IDbTransaction transaction);
    }
}
