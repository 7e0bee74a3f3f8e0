using System;

using PellaLor.Common;
using PellaLor.Common.Policy;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Net.Distributed.Messaging;

using PellaLor.SMTP.Data;
using PellaLor.SMTP.UserDirectory;
using PellaLor.SMTP.Net.Distributed.Messaging;

namespace PellaLor.SMTP.UserDirectory
{
    /// <summary>
    /// A user with SMTP addresses, a user group, a policy and store operations.
    /// </summary>
    public interface ISMTPUser : PellaLor.Common.UserDirectory.IUser
    {
        #region Public Properties
        //---PROPERTIES---
        String Username { get; set; }
        String Name { get; set; }
        String PrimarySMTPAddress { get; set; }
        /// <summary>
        /// Addresses beyond the primary one; mail to these also maps to the user.
        /// </summary>
        String[] SecondarySMTPAddresses { get; set; }
        Guid UsergroupID { get; set; }
        /// <summary>
        /// Only a getter: fixed by the directory the user comes from.
        /// </summary>
        UserDirectoryTypeEnum UserDirectoryType { get; }
        void SaveToStore();
        /// <summary>
        /// reloadUserCache chooses whether the cache is refreshed after saving.
        /// </summary>
        void SaveToStore(Boolean reloadUserCache);
        void DeleteFromStore();
        PellaLor.Common.UserDirectory.UserStateEnum UserState { get; set; }
        PellaLor.Common.Plugin.v1.UserDirectory.SecurityTypeEnum SecurityType { get; set; }
        /// <summary>
        /// PolicyGUID and UserConfigurationPolicyGUID are separate policies.
        /// </summary>
        Guid PolicyGUID { get; set; }
        Guid UserConfigurationPolicyGUID { get; set; }
        Int32 LanguageID { get; set; }
        PellaLor.Common.UserDirectory.UserTypeEnum UserType { get; set; }
        // the changes made to the user that its directory applies when the user list is saved (User)
        SolutionUserUpdateTypeEnum UpdateType { get; }
        // marks the user for deletion when the user list is saved (User; the site's mailbox list deletes so)
        void SetDeleteFlag();
        #endregion Public Properties
    }
}
