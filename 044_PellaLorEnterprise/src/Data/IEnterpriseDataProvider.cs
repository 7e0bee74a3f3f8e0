/*
 * Declares the enterprise database provider: user records addressed by unique GUID, user writes
 * and deletes wrapped in ClusterAwareData types, a user cache reloaded on request or through
 * reloadUserCache overloads, and database log messages. Through its base interfaces it also
 * carries statistics, run-once and dispose duties.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Plugin.v1.Client.Toolbar;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.UserDirectory.DatabaseDirectory;

namespace PellaLor.Enterprise.Data
{
    internal interface IEnterpriseDataProvider : IDataProvider, IStatisticsProvider, IRunOnceActor, IDisposable
    {
        List<Guid> GetAllUserUniqueIDs();

        UserStateEnum GetUserStateByUniqueID(Guid uniqueID);

        /// <summary>
        /// Has the Try shape: a Boolean result next to an out user, with TDatabaseUserType chosen
        /// by the caller and required to implement IEnterpriseDatabaseUser.
        /// </summary>
        Boolean GetDatabaseUserByUniqueID<TDatabaseUserType>(Guid uniqueID, out TDatabaseUserType user)
            where TDatabaseUserType : IEnterpriseDatabaseUser;

        void SetUserInformation<TUserType>(ClusterAwareData<TUserType> user) where TUserType : IEnterpriseUser;

        void SetUserInformation<TUserType>(ClusterAwareData<TUserType> user, bool reloadUserCache) where TUserType : IEnterpriseUser;

        void UpdateDatabaseUserList<TUserType>(ClusterAwareDataList<TUserType> userList, Boolean reloadUserCache)
            where TUserType : IEnterpriseUser;

        void DeleteUser(ClusterAwareData<Guid> uniqueID);

        void DeleteUser(ClusterAwareData<Guid> uniqueID, bool reloadUserCache);

        /// <summary>
        /// Unlike DeleteUser, the list delete has no overload without reloadUserCache, so callers
        /// always choose.
        /// </summary>
        void DeleteUsers(ClusterAwareDataList<Guid> uniqueIDList, Boolean reloadUserCache);

        void ReloadUserCache();

        void SetUserInformation<TUserType>(ClusterAwareDataList<TUserType> clusterAwareUserList, bool reloadUserCache) where TUserType : IEnterpriseUser;

        void AddLogMessage(DatabaseLogTypeEnum type, DatabaseLogLevelEnum level, String message, Guid userID);

        void ClearLogMessages(DatabaseLogTypeEnum type, DatabaseLogLevelEnum level);

        /// <summary>
        /// Fills the container passed in rather than returning one; MailDirectionEnum is written in
        /// full because its namespace is not imported here.
        /// </summary>
        void GetToolbarUserStatistics<TUserType>(TUserType user, ToolbarUserStatisticsContainer statisticsContainer, PellaLor.Common.Plugin.v1.MailDirectionEnum mailDirection) where TUserType : IEnterpriseUser;
    }
}
