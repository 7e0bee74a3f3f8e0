/*
 * Declares an Active Directory user that one Populate call fills with its ids, its primary and
 * secondary SMTP addresses, and its group, state, type, policies, language and security type. It
 * also exposes an AdsPath string.
 */
using System;
using System.DirectoryServices;

using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.SMTP.UserDirectory
{
    public interface IActiveDirectoryUser : PellaLor.Common.UserDirectory.IUser, ISMTPUser
    {
        #region Methods
        //---METHODS---
        void Populate(Guid uniqueID,
                      String primarySMTPAddress,
                      String[] secondarySMTPAddresses,
                      Guid usergroupID,
                      PellaLor.Common.UserDirectory.UserStateEnum userState,
                      PellaLor.Common.UserDirectory.UserTypeEnum userType,
                      Guid policyGUID,
                      Guid userConfigurationPolicyGUID,
                      Int32 languageID, SecurityTypeEnum securityType);

        String AdsPath { get; }
        #endregion Methods
    }
}
