/*
 * Active Directory user directory for the mail gateway. It searches entries that have a
 * mailNickname and turns each one into a gateway user. A user already stored in the database keeps
 * its stored settings. A new user gets the defaults of the usergroup whose criteria match its
 * path, and its security level comes from its token groups. SetUserListInternal writes changed
 * per-user settings back through MailGatewayDataManager and can send the list to the cluster.
 * _syncObject guards the cached users: readers take its reader lock, and the user-list update and
 * the cache reload take its writer lock.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;

using PellaLor.Common.UserDirectory.LDAP;

using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.UserDirectory.ActiveDirectory;

using PellaLor.MailGateway.Data;

using DateTime=System.DateTime;

namespace PellaLor.MailGateway.UserDirectory.ActiveDirectory
{
	#region	MailGatewayActiveDirectoryUserDirectory
	
	/// <summary>
	/// Summary description for MailGatewayActiveDirectoryUserDirectory.
	/// </summary>
	internal sealed class MailGatewayActiveDirectoryUserDirectory :
		EnterpriseActiveDirectoryUserDirectory<IMailGatewayActiveDirectoryUser>,
		IMailGatewayUserDirectory<IMailGatewayActiveDirectoryUser>
	{
		#region	Member Variables
		/// <summary>
		/// LDAP filter that matches every entry with any mailNickname value, which covers
		/// mail-enabled users and groups.
		/// </summary>
		private const string LDAP_SEARCH_MAILBOXES = "(mailnickname=*)";
		/// <summary>
		/// Attributes loaded for each matched entry. The user is built from these values, for
		/// example proxyAddresses for the secondary SMTP addresses.
		/// </summary>
		private readonly string[] LDAP_SEARCH_MAILBOXES_PROPERTIES = new string[] {
                                                                           	            "objectGuid",
                                                                           	            "mail",
                                                                           	            "proxyAddresses",
                                                                           	            "SAMAccountName",
                                                                           	            "userPrincipalName",
                                                                           	            "name",
                                                                           	            "givenName",
                                                                           	            "sn",
                                                                           	            "objectClass",
                                                                           	            "groupType",
                                                                           	            "ADsPath",
                                                                           	            "legacyExchangeDN",
                                                                           	            "msExchHomeServerName",
                                                                           	            "msExchHideFromAddressLists",
                                                                           	            "objectSid",
                                                                           	            "userAccountControl",
                                                                           	            "msExchResourceMetaData",
                                                                           	            "displayName",
                                                                           	            "mailNickname",
                                                                           	            "msExchRecipientTypeDetails"
                                                                           	        };
        
        
		/// <summary>
		/// Attributes loaded for organizational units.
		/// </summary>
		private readonly string[] LDAP_SEARCH_ORGANIZATIONAL_UNIT_PROPERTIES = new string[] { "name", "ADsPath", "objectClass" };
		#endregion
        
        #region Constructor & Destructor
        internal MailGatewayActiveDirectoryUserDirectory()
		{
			// Hands the mailbox filter and both attribute lists to the base class, which runs the
			// directory searches with them.
			Initialize(LDAP_SEARCH_MAILBOXES, LDAP_SEARCH_MAILBOXES_PROPERTIES, LDAP_SEARCH_ORGANIZATIONAL_UNIT_PROPERTIES);
		}
        #endregion

        #region Methods
        #region	Internal
        #endregion	// Internal
        
        #region	Private

        /// <summary>
        /// Returns the security level a new user gets from its Active Directory group membership.
        /// SolutionAdmin beats UsergroupAdmin, and UsergroupAdmin beats the configured default.
        /// </summary>
        private SecurityTypeEnum DetermineSecurityTypeFromUserGroupMembership(IMailGatewayActiveDirectoryUser user, SearchResult searchResult)
        {
            // Basic is the result when either argument is null, or when the user type is neither
            // NormalUser nor MailGroup.
            SecurityTypeEnum securityType = SecurityTypeEnum.Basic;

            try
            {
                // Any exception inside this block is logged, and the level reached so far is
                // returned.
                if (searchResult != null && user != null)
                {
                    // Only here is the level raised to the settings default. tokenGroups is then
                    // loaded explicitly with RefreshCache, and it holds the SIDs of every group
                    // the entry belongs to, nested groups included.
                    if (user.UserType == UserTypeEnum.NormalUser || user.UserType == UserTypeEnum.MailGroup)
                    {
                        // Retrieve the settings upfront
                        MailGatewayActiveDirectoryUserDirectorySettings settings = UserDirectorySettings as MailGatewayActiveDirectoryUserDirectorySettings;

                        // Set the defaultlevel
                        securityType = settings.DefaultSecurityType;

                        // Retrieve the membership
                        using (DirectoryEntry de = searchResult.GetDirectoryEntry())
                        {
                            // Refresh the cache
                            de.RefreshCache(new string[] { "tokenGroups" });

                            // Solutionadmin membership
                            foreach (byte[] copyMembershipSid in de.Properties["tokenGroups"])
                            {
                                // Either the user is a member of one of the mailgateway admins groups
                                if (settings.DefaultSolutionAdminGroups.Exists(
                                    delegate(EnterpriseActiveDirectoryGroup current)
                                        {
                                            if (current != null)
                                            {
                                                byte[] groupSid;

                                                // Each configured admin group is stored by object
                                                // GUID, so its SID is resolved before comparison. A
                                                // group whose SID cannot be resolved never matches.
                                                if (GetGroupSIDFromObjectGuid(current.ObjectGuid, out groupSid))
                                                {
                                                    // The match compares the group's SID bytes with the
                                                    // membership SID bytes.
                                                    return Functions.ByteArrayCompare(groupSid, copyMembershipSid);
                                                }
                                            }

                                            return false;
                                        }))
                                {
                                    // One matching membership is enough, and the UsergroupAdmin
                                    // pass further down is then skipped.
                                    securityType = SecurityTypeEnum.SolutionAdmin;
                                    break;
                                }
                            }

                            // No need to do the usergroupadmins if the user is assigned to the solutionadmin
                            if (securityType != SecurityTypeEnum.SolutionAdmin)
                            {
                                // or one of the mailgateway usergroup admins group
                                foreach (byte[] copyMembershipSid in de.Properties["tokenGroups"])
                                {
                                    // Check for usergroup admin
                                    if (settings.DefaultUsergroupAdminGroups.Exists(
                                        delegate(EnterpriseActiveDirectoryGroup current)
                                            {
                                                if (current != null)
                                                {
                                                    byte[] groupSid;

                                                    // Same SID resolution and byte comparison as in the
                                                    // SolutionAdmin pass, but against the usergroup
                                                    // admin groups.
                                                    if (GetGroupSIDFromObjectGuid(current.ObjectGuid, out groupSid))
                                                    {
                                                        return Functions.ByteArrayCompare(groupSid, copyMembershipSid);
                                                    }
                                                }

                                                return false;
                                            }))
                                    {
                                        // Reached only when no SolutionAdmin group matched.
                                        securityType = SecurityTypeEnum.UsergroupAdmin;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
                }
            }

            return securityType;
        }
        #endregion	// Private
        #endregion	// Methods

        #region Methods
        #region Protected
        /// <summary>
        /// Copies five per-user values from the plugin list onto the cached users: state, policy,
        /// security type, usergroup and language. Users that changed are saved in one batch. The
        /// writer lock is held for the whole comparison. Distributing the list to the cluster
        /// happens after the lock is released, and it happens even when the update threw.
        /// </summary>
        protected override void SetUserListInternal(PluginUserList userList, bool distributeData)
        {
            if (userList != null)
            {
                using (ReaderWriterLockManager syncLock = new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.WriterLock))
                {
                    try
                    {
                        int cnt = userList.Count;
                        // The batch uses USERLIST_CLUSTEROBJECTKEY, and it is filled only with
                        // users whose values differ.
                        ClusterAwareDataList<IMailGatewayUser> usersToUpdate = new ClusterAwareDataList<IMailGatewayUser>(cnt,
                            USERLIST_CLUSTEROBJECTKEY);

                        for (int i = 0; i != cnt; i++)
                        {
                            IMailGatewayUser pluginUser = userList[i] as IMailGatewayUser;

                            // Skips entries that are not IMailGatewayUser or that have an empty
                            // UniqueID.
                            if ((pluginUser != null) && (pluginUser.UniqueID != Guid.Empty))  // We do not update unvalid users
                            {
                                // Check if the antivirus engine is installed, if not remove state from user
                                if ((pluginUser.UserState & UserStateEnum.VirusCheck) == UserStateEnum.VirusCheck)
                                {
                                    if (!Configuration.AntivirusEngineAvailable)
                                    {
                                        // Subtracting the flag clears the VirusCheck bit, because
                                        // the bit is known to be set here. For example,
                                        // VirusCheck|X minus VirusCheck leaves X.
                                        pluginUser.UserState = (UserStateEnum)(pluginUser.UserState - UserStateEnum.VirusCheck);
                                    }
                                }

                                // Users that are not in the cache are skipped. The plugin list
                                // cannot add new users.
                                IMailGatewayUser currentUser = GetUserFromUniqueID(pluginUser.UniqueID, false, false);

                                if (currentUser != null)
                                {
                                    // Set when at least one of the five compared values differed,
                                    // so users with no change are not written back.
                                    bool updatedUser = false;
                                    
                                    if (pluginUser.UserState != currentUser.UserState)
                                    {
                                        currentUser.UserState = pluginUser.UserState;
                                        updatedUser = true;
                                    }

                                    if (pluginUser.PolicyGUID != currentUser.PolicyGUID)
                                    {
                                        currentUser.PolicyGUID = pluginUser.PolicyGUID;
                                        updatedUser = true;
                                    }

                                    if (pluginUser.SecurityType != currentUser.SecurityType)
                                    {
                                        currentUser.SecurityType = pluginUser.SecurityType;
                                        updatedUser = true;
                                    }

                                    if (pluginUser.UsergroupID != currentUser.UsergroupID)
                                    {
                                        currentUser.UsergroupID = pluginUser.UsergroupID;
                                        updatedUser = true;
                                    }

                                    if (pluginUser.LanguageID != currentUser.LanguageID)
                                    {
                                        currentUser.LanguageID = pluginUser.LanguageID;
                                        updatedUser = true;
                                    }

                                    // check if somethings changed
                                    if (updatedUser)
                                    {
                                        usersToUpdate.Add(currentUser);
                                    }
                                }
                            }
                        }

                        if (usersToUpdate.Count != 0)
                        {
                            // The data manager is called only when at least one user changed.
                            MailGatewayDataManager.Current.SetUserInformation(usersToUpdate, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
                        }
                    }
                }

                // The original userList is sent under the command name "USRDIRSETUSERLIST" to
                // servers and clients, and only when the caller asks for it and the data manager
                // runs distributed.
                if (distributeData && MailGatewayDataManager.Current.IsDistributed)
                {
                    DistributedEventPool.Current.DistributeCommand( 
                        new DistributedEventCommand("USRDIRSETUSERLIST", userList, CommandTypeEnum.ServerAndClients));
                }
            }
            else
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish("Exiting SetUserList due to userList is null", ExceptionLevelEnum.Debug);
                }
            }
        }

        /// <summary>
        /// The gateway user of a directory entry, as the older gateway's SMTPActiveDirectoryUserDirectory makes it:
        /// a user the database knows keeps its stored state, policy, language, security type and usergroup (its usergroup
        /// is evaluated again from the criteria when it has none, or when the criteria of its usergroup are applied again,
        /// or of another usergroup when includeUsersInOtherUsergroups is set); an unknown one becomes a user of the first
        /// usergroup whose criteria take its path, with the usergroup's defaults and default policy, and the security type
        /// its Active Directory groups give. Entries that are no mailbox, or that no usergroup takes, make no user; a known
        /// user that no usergroup takes any more comes back as DeletedUser.
        /// </summary>
        protected override bool CreateUserFromActiveDirectoryUser(SearchResult searchResult, List<Guid> knownUserIDList, Guid updateUserListBasedOnCriteriaUsergroupID, bool includeUsersInOtherUsergroups, out IMailGatewayActiveDirectoryUser user, out CreateUserResultEnum createState)
        {
            // These defaults are also what an entry that yields no user reports.
            user = null;
            createState = CreateUserResultEnum.NoChange;

            try
            {
                ResultPropertyCollection properties = searchResult.Properties;
                UserTypeEnum userType;
                Guid uniqueID;
                string adsPath, username, name, primarySMTPAddress;

                // Entries the base parser rejects, or that have no username, produce no user.
                if (!CreateUserFromActiveDirectoryUser(properties, out userType, out uniqueID, out adsPath, out username, out name, out primarySMTPAddress) ||
                    string.IsNullOrEmpty(username))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(name))
                {
                    // The display name falls back to the username.
                    name = username;
                }

                List<string> secondarySMTPAddresses;
                // The secondary addresses are built from the primary address and the
                // proxyAddresses values of the entry.
                ExpandProxyAddresses(primarySMTPAddress, ResultPropertyHelper.GetStringArray(properties, "proxyAddresses"), out secondarySMTPAddresses);

                Guid usergroupID;
                UserStateEnum userState;
                Guid policyGUID;
                Guid userConfigurationPolicyGUID = Guid.Empty;
                int languageID;
                SecurityTypeEnum securityType;
                MailGatewayUserDatabaseState storedUser;
                bool newUser = false;

                // A user counts as known only when its ID is in knownUserIDList and its stored
                // database state can be read. If either check fails, it is treated as new.
                if (knownUserIDList.Contains(uniqueID) && MailGatewayDataManager.Current.GetUserDBStateByUniqueID(uniqueID, out storedUser) && storedUser != null)
                {
                    usergroupID = storedUser.UsergroupID;
                    userState = storedUser.Userstate;
                    policyGUID = storedUser.PolicyGUID;
                    userConfigurationPolicyGUID = storedUser.UserConfigurationPolicyGUID;
                    languageID = storedUser.LanguageID;
                    securityType = storedUser.SecurityType;

                    // The usergroup is worked out again when the user has none, or when criteria
                    // are being reapplied to its own usergroup, or to any usergroup if
                    // includeUsersInOtherUsergroups is set. With stored G1 and reapplied G1, the
                    // path is evaluated again. With stored G3, reapplied G1 and the flag off,
                    // nothing is evaluated.
                    if (usergroupID == Guid.Empty ||
                        (updateUserListBasedOnCriteriaUsergroupID != Guid.Empty && (usergroupID == updateUserListBasedOnCriteriaUsergroupID || includeUsersInOtherUsergroups)))
                    {
                        Guid evaluatedUsergroupID = DetermineUsergroupFromActiveDirectoryPath(adsPath, userType);

                        // A path that no usergroup takes deletes the user only when it had no
                        // usergroup, or when its own usergroup is the one being reapplied. A user
                        // of another usergroup stays as it is.
                        if (evaluatedUsergroupID == Guid.Empty)
                        {
                            if (usergroupID == Guid.Empty || usergroupID == updateUserListBasedOnCriteriaUsergroupID)
                            {
                                createState = CreateUserResultEnum.DeletedUser;
                            }
                        }
                        else if (evaluatedUsergroupID != usergroupID &&
                            (usergroupID == updateUserListBasedOnCriteriaUsergroupID || evaluatedUsergroupID == updateUserListBasedOnCriteriaUsergroupID))
                        {
                            // the user moves to the usergroup its path now falls in, and takes its default policy
                            usergroupID = evaluatedUsergroupID;
                            // The move replaces the user's stored policy with the default policy
                            // of the new usergroup.
                            policyGUID = PolicyManager.Current.GetDefaultPolicy(usergroupID).PolicyGUID;
                            createState = CreateUserResultEnum.UpdatedUser;
                        }
                    }
                }
                else
                {
                    // A new user goes to the usergroup whose criteria accept its path and user
                    // type.
                    usergroupID = DetermineUsergroupFromActiveDirectoryPath(adsPath, userType);
                    IUsergroup usergroup = usergroupID == Guid.Empty ? null : ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current.Usergroups.GetUsergroup(usergroupID);
                    if (usergroup == null)
                    {
                        // When no usergroup takes the path, no user is made, and createState stays
                        // NoChange.
                        return false;
                    }

                    userState = usergroup.DefaultUserState;
                    policyGUID = PolicyManager.Current.GetDefaultPolicy(usergroupID).PolicyGUID;
                    languageID = usergroup.DefaultLanguageID;
                    securityType = ((MailGatewayActiveDirectoryUserDirectorySettings)UserDirectorySettings).DefaultSecurityType;
                    createState = CreateUserResultEnum.NewUser;
                    newUser = true;
                }

                // A known user carries its stored values here, even when createState is
                // DeletedUser, and the method still returns true for it.
                user = new MailGatewayActiveDirectoryUser(uniqueID, username, name, primarySMTPAddress, secondarySMTPAddresses.ToArray(),
                    usergroupID, userState, userType, policyGUID, userConfigurationPolicyGUID, languageID, securityType, adsPath);

                if (newUser)
                {
                    // Only new users are checked against group membership. Known users keep their
                    // stored security type. A new user of a type other than NormalUser or
                    // MailGroup ends up with Basic.
                    user.SecurityType = DetermineSecurityTypeFromUserGroupMembership(user, searchResult);
                }
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Error);
                }

                // On any exception the method reports no user and NoChange.
                user = null;
                createState = CreateUserResultEnum.NoChange;
            }

            return user != null;
        }
        #endregion //Protected

        #region Public
        /// <summary>
        /// languageID is ignored. The text is the same for every language and matches
        /// GetModuleFullName.
        /// </summary>
        public override string GetModuleDescription(int languageID)
        {
            return WhitelabelConfiguration.ProductName + " User Directory Module";
        }

        public override string GetModuleFullName(int languageID)
        {
            return WhitelabelConfiguration.ProductName + " User Directory Module";
        }

        /// <summary>
        /// Takes only the reader lock, because this method only reads the cached users it passes to
        /// the helper.
        /// </summary>
        public MailDirectionEnum GetMailDirectionForOutboundEmail(Guid usergroupID, string domainName)
        {
            // Do a lookup depending a clientbased mailflow
            try
            {
                _syncObject.AcquireReaderLock();

                // Call the information
                return MailGatewayUserDirectoryHelper<IMailGatewayActiveDirectoryUser>.GetMailDirectionForOutboundEmail(
                    usergroupID, domainName, _users.Values);
            }
            finally
            {
                _syncObject.ReleaseReaderLock();
            }        
        }

        /// <summary>
        /// Takes the writer lock rather than the reader lock, because the getter may clear and
        /// reload the cache.
        /// </summary>
        public override EnterpriseMailEnabledEntityList MailEnabledEntities
        {
            get
            {
                try
                {
                    _syncObject.AcquireWriterLock();

                    if (!UseCachedValues)
                    {
                        // Retrieve all users
                        ClearCache();
                        // Reloads the full user set only when the cache is marked stale. A
                        // successful retrieval marks it valid again.
                        RetrieveAllUsers(Guid.Empty, false);
                    }

                    // Returns a new list filled with the cached users, so callers do not get
                    // _userList itself.
                    EnterpriseMailEnabledEntityList userList = new EnterpriseMailEnabledEntityList(_userList.Count);

                    foreach (IPluginUser pluginUser in _userList)
                    {
                        userList.Add(pluginUser);
                    }
                    
                	return userList;
                }
                finally
                {
                    _syncObject.ReleaseWriterLock();
                }
            }
        }
        #endregion //Public

        #endregion //Methods
    }
    
    #endregion //MailGatewayActiveDirectoryUserDirectory
}
