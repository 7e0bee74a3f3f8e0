using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Datatypes;
using PellaLor.Enterprise.Data.SqlServer;
using PellaLor.Enterprise.UserDirectory;
using UserStateEnum = PellaLor.Common.UserDirectory.UserStateEnum;

namespace PellaLor.Exchange.Data.SqlServer
{
    /// <summary>
    /// Defines high-level API definition (stub functionality) of SQL version of data provider for Exchange.
    /// </summary>
    internal interface ISqlServerExchangeDataProviderStub : ISqlServerEnterpriseDataProviderStub
    {
        /// <summary>
        /// Reads configuration from the database.
        /// </summary>
        /// <param name="key">String which is used to find the configuration items.</param>
        /// <param name="connection">The connection.</param>
        /// <returns>Returns found configuration from database (represented as keyValue pairs).</returns>
        List<Pair<string, string>> GetSEMv3Configuration(string key, SqlServerConnection connection);

        /// <summary>
        /// Deletes users
        /// </summary>
        /// <param name="uniqueIdList">List of unique IDs</param>
        /// <param name="reloadUserCache">Whether to reload user cache</param>
        /// <param name="connection">SqlServer Database connection.</param>
        void DeleteUsers(List<Guid> uniqueIdList, bool reloadUserCache, SqlServerConnection connection);

        /// <summary>
        /// Gets all user's unique ids
        /// </summary>
        /// <param name="connection">SqlServer Database connection.</param>
        /// <returns>List of unique IDs</returns>
        List<Guid> GetAllUserUniqueIDs(SqlServerConnection connection);

        /// <summary>
        /// Gets the user state by its unique ID.
        /// </summary>
        /// <param name="uniqueId">The unique id of user.</param>
        /// <param name="connection">SqlServer Database connection.</param>
        /// <param name="userDbState">On return, contains user database state.</param>
        /// <returns>The reference to the ExchangeUserDatabaseState object.</returns>
        bool GetUserDBStateByUniqueID(Guid uniqueId, SqlServerConnection connection,
                                             out ExchangeUserDatabaseState userDbState);

        /// <summary>
        /// Gets the state of the user by its unique ID.
        /// </summary>
        /// <param name="uniqueId">The unique id of user.</param>
        /// <param name="connection">SqlServer Database connection.</param>
        /// <returns>State of the user (if the user SEM service is disabled by default AND the user is not explicitly
        /// enabled the return UserStateEnum.Disabled value).</returns>
        UserStateEnum GetUserStateByUniqueID(Guid uniqueId, SqlServerConnection connection);

        /// <summary>
        /// Updates user(s) information in the database.
        /// </summary>
        /// <param name="userList">User list.</param>
        /// <param name="reloadUserCache">Whether to reload user cache</param>
        /// <param name="connection">SqlServer Database connection.</param>
        void SetUserInformation<TUserType>(List<TUserType> userList, bool reloadUserCache, SqlServerConnection connection) where TUserType : IEnterpriseUser;
    }
}
