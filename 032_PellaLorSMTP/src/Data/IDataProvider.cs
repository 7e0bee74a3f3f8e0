/*
 * Declares the SMTP data provider contract, which joins the common data provider, license,
 * statistics and configuration contracts with storage operations for users, domains, notifications
 * and logs. It also defines a byte flags enum of notification kinds that can be combined.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.UserDirectory;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.Diagnostics;
using PellaLor.SMTP.UserDirectory;

namespace PellaLor.SMTP.Data
{
    /// <summary>
    /// Values are single bits, so they combine with bitwise OR: DailyStatistics | UpdateAvailable
    /// is 0x09, and Nothing (0) selects no notification.
    /// </summary>
    [Flags]
    public enum NotificationTypeEnum : byte
    {
        Nothing = 0x00,
        DailyStatistics = 0x01,
        WeeklyStatistics = 0x02,
        MonthlyStatistics = 0x04,
        UpdateAvailable = 0x08,
        ImportantInformation = 0x10,
        LatestNews = 0x20
    }

    public interface IDataProvider : PellaLor.Common.Data.IDataProvider, ILicenseManagementProvider, IStatisticsProvider, PellaLor.Common.Data.IConfigurable
    {
        #region Methods
        //---METHODS---

        #region User Directories
        Guid GetUserUniqueIdByEmail(String emailAddr);
        List<Guid> GetAllUserUniqueIDs();
        UserStateEnum GetUserStateByUniqueId(Guid uniqueId);
        /// <summary>
        /// The Boolean result and the ref argument together carry the outcome, so callers pass a
        /// variable that the method may replace.
        /// </summary>
        Boolean GetUserByUniqueId(Guid uniqueId, ref ISMTPUser user);
        void SetUserInformation(ISMTPUser user);
        /// <summary>
        /// The overloads with reloadUserCache let the caller choose whether the user cache is
        /// refreshed after the change. ReloadUserCache can also be called on its own.
        /// </summary>
        void SetUserInformation(ISMTPUser user, Boolean reloadUserCache);
        void DeleteUser(Guid uniqueId);
        void DeleteUser(Guid uniqueId, Boolean reloadUserCache);
        /// <summary>
        /// Bulk forms take a whole list in one call, with the same cache-reload choice as the
        /// single-user overloads.
        /// </summary>
        void DeleteUsers(List<Guid> uniqueIdList, Boolean reloadUserCache);
        void UpdateUserList(List<ISMTPUser> userList, Boolean reloadUserCache);
        void ReloadUserCache();

        List<IDomain> GetDomainList();
        void SetDomainInformation(IDomain domain);
        void SetDomainList(List<IDomain> domainList);
        void DeleteDomain(IDomain domain);
        #endregion User Directories

        #region Notifications
        NotificationListEx GetNotificationList();
        void SetNotificationList(NotificationListEx list);
        #endregion Notifications

        #region Logging
        void AddLogMessage(DatabaseLogTypeEnum type, DatabaseLogLevelEnum level, String message, Guid userId);
        DataSet GetLogMessages(DatabaseLogTypeEnum type, DatabaseLogLevelEnum level);
        void ClearLogMessages(DatabaseLogTypeEnum type, DatabaseLogLevelEnum level);
        void AddSecurityLogEntry(DateTime createTime, Guid uniqueUserId, Guid userGroupId, SecurityActionTypeEnum actionType, String actionText);
        #endregion
        #endregion Methods
    }
}
