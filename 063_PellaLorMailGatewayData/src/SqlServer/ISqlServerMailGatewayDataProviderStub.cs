/*
 * Declares the SQL Server operations the mail gateway's data layer calls for security logging,
 * domains, users and legacy notification lists, extending the enterprise provider contract. Every
 * member takes its connection from the caller, so opening and closing it stays with the caller.
 * The domain and user writes and deletes also take a transaction, so several calls can commit or
 * roll back together.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Data.SqlServer;
using System.Data;
using System.Data.Common;
using PellaLor.MailGateway.Diagnostics;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Data;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.MailGateway.UserDirectory;
using NotificationList = PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager.NotificationList;

namespace PellaLor.MailGateway.Data.SqlServer
{
    internal interface ISqlServerMailGatewayDataProviderStub : ISqlServerEnterpriseDataProviderStub
    {
        /// <summary>
        /// Unlike the domain and user writes, this takes no transaction, so the entry cannot be
        /// tied to one the caller holds.
        /// </summary>
        void AddSecurityLogEntry(DateTime createTime, Guid uniqueUserId, Guid userGroupId, SecurityActionTypeEnum actionType, string actionText, SqlServerConnection connection);
        void DeleteDomain(ClusterAwareData<IDomain> domain, SqlServerConnection connection, IDbTransaction transaction);
        List<IDomain> GetDomainList(SqlServerConnection connection);
        void SetDomainInformation(ClusterAwareData<IDomain> domain, SqlServerConnection connection, IDbTransaction transaction);
        void SetDomainList(ClusterAwareDataList<IDomain> domainList, SqlServerConnection connection, IDbTransaction transaction);
        bool GetDatabaseUserByUniqueID<TUserType>(Guid uniqueID, out TUserType user, SqlServerConnection connection);
        /// <summary>
        /// Callers must pass a DbTransaction here, not the IDbTransaction the domain and update
        /// members accept.
        /// </summary>
        bool DeleteUsers(ClusterAwareDataList<Guid> uniqueIdList, bool reloadUserCache, SqlServerConnection connection, DbTransaction transaction);
        List<Guid> GetAllUserUniqueIDs(SqlServerConnection connection);
        bool GetUserDBStateByUniqueID(Guid uniqueId, SqlServerConnection connection, out MailGatewayUserDatabaseState userDbState);
        UserStateEnum GetUserStateByUniqueID(Guid uniqueId, SqlServerConnection connection);
        /// <summary>
        /// Only this member constrains its type argument to IEnterpriseUser; the generic lookup by
        /// unique ID puts no constraint on its type argument.
        /// </summary>
        void UpdateUserInformation<TUserType>(ClusterAwareDataList<TUserType> userList, bool reloadUserCache, SqlServerConnection connection, IDbTransaction transaction) where TUserType : IEnterpriseUser;
        PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager.NotificationList GetLegacyNotificationList(SqlServerConnection connection);
    }
}
