/*
 * Declares the user directory contract and two byte enums, one for the login name formats and one
 * for the directory kinds. A directory is a disposable, cached, distributed and configurable
 * plug-in module that reports its kind and its administration dialog type. It holds the full user
 * list and counts of filter- and antivirus-enabled users, finds users by address or unique id, and
 * handles logins. It also checks addresses and usernames for uniqueness while leaving one given
 * user out of the check.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Net.Distributed.Messaging;

using PellaLor.SMTP.Data;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.Net.Distributed.Messaging;

namespace PellaLor.SMTP.UserDirectory
{
    /// <summary>
    /// ComputerNameSAM shares the value 3 with DomainAndUsername, so the two compare equal and
    /// ToString may return either name.
    /// </summary>
    public enum SMTPLoginTypeEnum : byte
    {
        Unknown = 0x00,
        Username = 0x01,
        UsergroupAndUsername = 0x02,
        DomainAndUsername = 0x03,
        EmailAddress = 0x04,
        // The name the configuration gives the default login, the computer (domain) and SAM account name
        ComputerNameSAM = DomainAndUsername
    }

    /// <summary>
    /// There are just two distinct values: Database, ManualDirectory, Local, LocalUsergroup,
    /// PellaLorUserDirectory and ADO are all 1, and ADAM is 2. A switch therefore cannot have
    /// separate cases for a name and its alias.
    /// </summary>
    public enum UserDirectoryTypeEnum : byte
    {
        DatabaseDirectory = 0x01,
        ActiveDirectory = 0x02,
        // The names the administration site gives the directory whose mailboxes are kept by hand in the database
        // (created, imported, deleted and given passwords there) and the Active Directory one
        Database = DatabaseDirectory,
        ManualDirectory = DatabaseDirectory,
        Local = DatabaseDirectory,
        LocalUsergroup = DatabaseDirectory,
        PellaLorUserDirectory = DatabaseDirectory,
        ADO = DatabaseDirectory,
        ADAM = ActiveDirectory
    }

    public interface IUserDirectory : IDisposable, IPluginModule, PellaLor.Common.ICachingObject, IDistributedObject, IPluginConfigurable, PellaLor.Common.Data.IConfigurable
    {
        #region Public Properties
        //---PROPERTIES---
        Type UserDirectoryAdministrationDialog { get; }
        UserDirectoryTypeEnum UserDirectoryType { get; }
        PluginUserList AllUsers { get; }
        #endregion Public Properties

        #region Public Methods

        //---METHODS---
        PluginUserList GetUserList();
        void SetUserList(PluginUserList list);

        uint FilterEnabledUsers { get; }
        uint AntivirusEnabledUsers { get; }
        ISMTPUser GetUser(String emailAddr);
        ISMTPUser GetUserFromUniqueID(Guid uniqueUserId);
        /// <summary>
        /// The longer overloads add whether to search when the id is not yet known and whether to
        /// add the user found to the cache.
        /// </summary>
        ISMTPUser GetUserFromUniqueID(Guid uniqueUserId, Boolean searchIfNotknown);
        ISMTPUser GetUserFromUniqueID(Guid uniqueUserId, Boolean searchIfNotknown, Boolean addToCache);
        LogonUserInformationEx Login(LogonUserInformationEx loginInfo);
        void UpdateUserListBasedOnCriteria(Guid usergroupID);
        void OnUserDirectoryTypeChanged();
        /// <summary>
        /// excludeUserIDInCheck leaves one user out of the check, so a user being edited does not
        /// clash with its own current address or name.
        /// </summary>
        Boolean CheckEmailExist(String email, Guid excludeUserIDInCheck);
        String[] CheckOutSMTPAddresses(String[] smtpAddresses, Guid excludeUserIDInCheck);
        Boolean ValidateUsername(String username, Guid excludeUserIDInCheck);
        #endregion Public Methods
    }
}
