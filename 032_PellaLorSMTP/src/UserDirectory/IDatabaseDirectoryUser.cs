/*
 * Declares an SMTP user kept in the database directory. One Populate call fills its username,
 * name, password, addresses, group, state, type, policies, language and security type, and its
 * password can be set or checked.
 */
using System;

using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.SMTP.UserDirectory
{
    public interface IDatabaseDirectoryUser : PellaLor.Common.UserDirectory.IUser, ISMTPUser
    {
        #region Public Properties
        //---PROPERTIES---
        String Password { get; set; }
        #endregion Public Properties

        #region Public Methods

        //---METHODS---
        void Populate(Guid uniqueID,
                      String username,
                      String name,
                      String password,
                      String primarySMTPAddres,
                      String[] secondarySMTPAddresses,
                      Guid usergroupID,
                      PellaLor.Common.UserDirectory.UserStateEnum userState,
                      PellaLor.Common.UserDirectory.UserTypeEnum userType,
                      Guid policyGUID,
                      Guid userConfigurationPolicyGUID,
                      Int32 languageID,
                      SecurityTypeEnum securityType);

        /// <summary>
        /// Returns whether the given password is accepted, leaving the comparison with the stored
        /// Password to the implementation.
        /// </summary>
        Boolean ValidatePassword(String password);
        #endregion Public Methods
    }
}
