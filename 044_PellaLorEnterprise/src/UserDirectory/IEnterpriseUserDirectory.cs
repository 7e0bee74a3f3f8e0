using System;

using PellaLor.Common;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Threading;
using PellaLor.Enterprise.Data;

namespace PellaLor.Enterprise.UserDirectory
{
    /// <summary>
    /// Covariant in TUserType, so a directory of a derived user type can be used where a base user
    /// type is expected.
    /// </summary>
    public interface IEnterpriseUserDirectory<out TUserType> : IModule, IPluginModule, ICachingObject
        where TUserType : IEnterpriseUser
    {
        #region Property

        UserDirectoryTypeEnum UserDirectoryType { get; }

        /// <summary>
        /// Lock shared by callers touching the user lists.
        /// </summary>
        IReaderWriterLock SyncObject { get; }

        PluginUserList AllUsers { get; }

        /// <summary>
        /// Counts are unsigned; GetEnabledUsers returns both in one call.
        /// </summary>
        uint FilterEnabledUsers { get; }
        uint AntivirusEnabledUsers { get; }

        #endregion

        #region Function

        void GetEnabledUsers(out uint filterEnabled, out uint antivirusEnabled);
        TUserType GetUserFromSMTPAddress(string emailAddr);
        /// <summary>
        /// searchIfNotKnown lets a lookup go past the cache to the backing store.
        /// </summary>
        TUserType GetUserFromSMTPAddress(string emailAddr, bool searchIfNotKnown);
        TUserType GetUserFromUniqueID(Guid uniqueUserId);
        TUserType GetUserFromUniqueID(Guid uniqueUserId, bool searchIfNotknown);
        /// <summary>
        /// addToCache controls whether a user found by search is kept in the cache.
        /// </summary>
        TUserType GetUserFromUniqueID(Guid uniqueUserId, bool searchIfNotknown, bool addToCache);

        PluginUserList GetUserList();
        void SetUserList(PluginUserList list);
        LogonUserInformationUserInfo Login(LogonUserInformationLogonInfo logonInfo);
        /// <summary>
        /// includeUsersInOtherUsergroups widens the list beyond the given group.
        /// </summary>
        void UpdateUserListBasedOnCriteria(Guid usergroupID, bool includeUsersInOtherUsergroups);

        void OnUserDirectoryTypeChanged();

        EnterpriseMailEnabledEntityList MailEnabledEntities { get; }

        #endregion
    }
    /// <summary>
    /// Explicit values start at 1, so a zero value matches no directory type.
    /// </summary>
    public enum UserDirectoryTypeEnum : byte
    {
        DatabaseDirectory = 1,

        ActiveDirectory = 2,

        /// <summary>
        /// The name the administration's legacy dialogs give <see cref="ActiveDirectory"/>
        /// </summary>
        Active_Directory = ActiveDirectory,

        /// <summary>
        /// The name the administration's advanced page gives <see cref="DatabaseDirectory"/>: the directory that is not Active
        /// Directory, the other choice of its user directory panel
        /// </summary>
        Ldap = DatabaseDirectory,

        /// <summary>
        /// The names the administration's console gives <see cref="DatabaseDirectory"/>: the product's own directory (the workgroup
        /// choice beside Active Directory, the single directory whose mailboxes may be deleted, the internal directory
        /// whose passwords can be reset)
        /// </summary>
        Workgroup = DatabaseDirectory,
        SingleLDAP = DatabaseDirectory,
        Internal = DatabaseDirectory,
        /// <summary>
        /// The name the Mail Gateway's mail processor gives <see cref="DatabaseDirectory"/>: the product's own directory
        /// </summary>
        PellaLor = DatabaseDirectory,

        /// <summary>
        /// The names the Mail Gateway's site gives <see cref="DatabaseDirectory"/>: the product's own directory,
        /// whose mailboxes may be imported and merged and whose passwords can be reset
        /// </summary>
        Database = DatabaseDirectory,
        InternalDatabase = DatabaseDirectory,
    }
}
