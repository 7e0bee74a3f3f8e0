using System;
using System.DirectoryServices;
using System.Data.SqlClient;

using PellaLor.Enterprise.Web.SEMConnect;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Web;

namespace PellaLor.Enterprise.UserDirectory
{
    /// <summary>
    /// Description of the USER_STATE enumeration.
    /// this enumeration is used when determining if the following services are
    /// enabled for the present user
    /// </summary>
    [FlagsAttribute]
    public enum USER_STATE : ushort
    {
        // state
        adFilterDisabled	= 0,
        /// <summary>
        /// The value 1 is never used; adFilterDisabled is zero, so it means none of the bits are
        /// set rather than being a flag of its own.
        /// </summary>
        adToolbarEnabled	= 2,
        adFilterEnabled		= 4,
        adAntivirusEnabled	= 8,
        // The names the Active Directory user gives the states.
        USER_STATE_TOOLBARENABLED	= adToolbarEnabled,
        USER_STATE_FILTERENABLED	= adFilterEnabled,
        USER_STATE_ANTIVIRUSENABLED	= adAntivirusEnabled,
        // The names the data providers give the states.
        MAILBOX_FILTERING_ENABLED	= adFilterEnabled,
        MailboxEnabled				= adFilterEnabled,
        TOOLBAR_ENABLED				= adToolbarEnabled,
        ToolbarEnabled				= adToolbarEnabled,
        ANTIVIRUS_FILTERING_ENABLED	= adAntivirusEnabled,
        AntivirusEnabled			= adAntivirusEnabled
    }

    /// <summary>
    /// Description of the USER_TYPE enumeration.
    /// </summary>
    [FlagsAttribute]
    public enum USER_TYPE : short
    {
        /// <summary>
        /// Although marked as flags, these are plain sequential values: adPublicFolder (3) is
        /// adUser | adDistributionGroup, so compare with equality.
        /// </summary>
        adUnspecified			= 0,
        adUser					= 1,
        adDistributionGroup		= 2,
        adPublicFolder			= 3,
        adSecurityGroup			= 4,
        // The names the Active Directory user gives the types; no directory of the line lists mail contacts.
        USER_EXCHANGE_UNKNOWN	= adUnspecified,
        USER_DISTRIBUTIONLIST	= adDistributionGroup,
        USER_CONTACT			= 8,
        // The names the Exchange connector gives the types: mailboxes are users; ALL, the lookup of any type.
        EXCHANGE2000_MAILBOX		= adUser,
        MAILBOX					= adUser,
        EXCHANGE2000_PUBLICFOLDER	= adPublicFolder,
        PublicFolder			= adPublicFolder,
        PUBLIC_FOLDER			= adPublicFolder,
        ALL						= adUser | adDistributionGroup | adPublicFolder | adSecurityGroup | USER_CONTACT,
        // The name the antivirus filter gives the lookup of a mail's recipient, of any type.
        MESSAGE_RECIPIENT		= ALL
    }

    /// <summary>
    /// Description of the MAILBOX_TYPE enumeration.
    /// </summary>
    [FlagsAttribute]
    public enum MAILBOX_TYPE : short
    {
        /// <summary>
        /// These are sequential values, and adExchange is zero; compare for equality rather than
        /// masking.
        /// </summary>
        adExchange		= 0,
        adPOP3			= 1,
        adIMAP			= 2,
        adMobileDevice	= 3,
        // The name the Active Directory user gives the type of a user not yet read.
        MAILBOX_TYPE_UNKNOWN	= adExchange,
        // The names the Exchange connector gives the types; no directory of the line gives a disabled one.
        OUTLOOK_MAILBOX		= adExchange,
        MOBILE_MAILBOX		= adMobileDevice,
        DISABLED_MAILBOX	= 4,
        EXCHANGE2000_MAILBOX	= adExchange,
        EXCHANGE2000_PUBLICFOLDER	= 5
    }

    /// <summary>
    /// Description of the GROUP_STATE enumeration.
    /// </summary>
    [FlagsAttribute]
    public enum GROUP_STATE : ushort
    {
        /// <summary>
        /// Disabled is zero, so test for Enabled and treat the absence of it as disabled.
        /// </summary>
        adAdministrationDisabled	= 0,
        adAdministrationEnabled		= 1,
        // The names the Active Directory group gives the states.
        GROUP_STATE_DISABLED		= adAdministrationDisabled,
        GROUP_STATE_ACTIVE			= adAdministrationEnabled,
        // The names the data providers give the states.
        IGNORE_ADMINISTRATION_ACCESS	= adAdministrationDisabled,
        Deactivated					= adAdministrationDisabled,
        INHERIT_ADMINISTRATION_ACCESS	= adAdministrationEnabled,
        AdministratorGroup			= adAdministrationEnabled
    }

    /// <summary>
    /// Description of the IUser interface.
    /// </summary>
    public interface IUser : IDisposable
    {
        bool IncludeUser { get; }
        string ADSPath { get; }
        string UniqueID { get; }
        string Username { get; }
        string MailboxUsername { get; }
        string MailboxDomainName { get; }
        string Fullname { get; }
        string DisplayName { get; }

        bool FilterEnabled { get; set; }
        bool ToolbarEnabled { get; set; }
        bool AntivirusEnabled { get; set; }

        void SetEnabledStatus(bool filterEnabled, bool antiviruEnabled, bool toolbarEnabled);
        /// <summary>
        /// The extra flag says whether the user cache is reloaded after the change; the overload
        /// above does not take it.
        /// </summary>
        void SetEnabledStatus(bool filterEnabled, bool antiviruEnabled, bool toolbarEnabled, bool reloadUserCache);

        MAILBOX_TYPE MailboxType { get; set; }
        string[] SMTPAdddresses { get; }
        USER_TYPE UserType { get; }
        bool HideFromAddressList { get; }
        bool AccountDisabled { get; }
        string MailboxPrefixPath { get; set; }
        int UserGroupID { get; set; }
        string InboxPath { get; set; }
        string MailboxServer { get; set; }
        /// <summary>
        /// Uses a three-state value so that "not yet known" stays apart from true and false.
        /// </summary>
        TriState MailboxServerIsLocalServer { get; }

        /// <summary>
        /// Returns false when no credentials are stored; the out values are set anyway, as C#
        /// requires.
        /// </summary>
        bool GetToolbarUserCredentials(MailServer.ToolbarTypeEnum toolbarType, out int accountID, out DateTime lastDayUsed);
        bool SetToolbarUserCredentials(MailServer.ToolbarTypeEnum toolbarType, int accountID);
    }

    /// <summary>
    /// Description of the IUserDirectory interface.
    /// </summary>
    public interface IUserDirectory : IModule, IDisposable, ICaching, IConfigurable
    {
        bool DisableSearchForPublicFolders { get; set; }
        bool DisableSearchForDistributionGroups { get; set; }

        bool IncludeUser(IUser user);
        void SetWebDAVCredentials(string domain, string username, string password);
        void RebuildPublicFolderPaths(string storePath);

        IUser[] AllUsers { get; }
        int FilterEnabledUsers { get; }
        int AntivirusEnabledUsers { get; }

        /// <summary>
        /// A user is found by name, domain and type together, so the same name may appear under
        /// several types.
        /// </summary>
        IUser this[string mailboxUsername, string mailboxDomainName, USER_TYPE userType] { get; }

        IUser GetUserFromUniqueID(string uniqueID);
        IUser GetUserFromUniqueID(string pUniqueUserId, bool searchIfNotknown);
        /// <summary>
        /// searchIfNotknown lets the call go beyond the cache; addToCache says whether the user it
        /// finds is stored there.
        /// </summary>
        IUser GetUserFromUniqueID(string pUniqueUserId, bool searchIfNotknown, bool addToCache);
        IUser GetUserFromUsername(string username);
        bool ValidateCredentials(string username, string password, string domain);
        IUser GetUserFromPublicFolderPath(string path);
        bool SMTPAddressExists(string emailAddress);
        ADMINISTRATION_STATUS GetAdministrationStatus(string username);
        LogonUserInformation LogonUser(string username, string password, string domain);
    }

    /// <summary>
    /// Description of the IUserGroup interface.
    /// </summary>
    public interface IUserGroup
    {
        int GetUserGroupFromPrimaryEmail(string primaryEmail);
        int GetUserGroupFromDomain(string domain);
        int GetUserGroupByUniqueID(string uniqueID);
        int GetUserGroupByGroupMembership(string username);
        UserGroupListEx GetUserGroups();
        void SetUserGroups(UserGroupListEx ds);
        void UpdateUserUserGroupIDs();
    }

    /// <summary>
    /// Description of the IGroup interface.
    /// </summary>
    public interface IGroup : IDisposable
    {
        string UniqueID { get; }
        string Name { get; }
        string Group { get; }
        string Domain { get; }
        bool AdministrationAccess { get; set; }
        /// <summary>
        /// The name is spelled "Allways"; callers bind to it as it stands.
        /// </summary>
        bool AllwaysAllow { get; set; }
    }

    /// <summary>
    /// Description of the IGroupDirectory interface.
    /// </summary>
    public interface IGroupDirectory : IModule, IDisposable, ICaching, IConfigurable
    {
        /// <summary>
        /// The setter replaces the whole array at once.
        /// </summary>
        IGroup[] AllGroups { get; set; }
        IGroup GetGroupFromUniqueID(string uniqueID);
    }
}
