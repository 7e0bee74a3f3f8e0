/*
 * Keeps an Active Directory view of Exchange mail users, distribution groups and, when the local
 * server is Exchange2000 or Exchange2003, a map of public folder paths, on top of the enterprise
 * Active Directory directory base. The constructor picks the mailbox LDAP filter by local server
 * version and subscribes to a group-expansion event. RetrieveAllUsers holds the shared writer lock
 * while the base imports users, for which this class supplies the
 * CreateUserFromActiveDirectoryUser and AddUserToCache overrides. It then rebuilds either the
 * public folder path map over ExOLEDB or the distribution group list and SMTP map over LDAP.
 * Lookups by address, group expansion and message-URI resolution take the reader lock on the same
 * SyncObject. SetUserListInternal merges changed settings into cached users, stores them and can
 * send the list to other nodes.
 */
using System;
using System.DirectoryServices;
using System.Collections.Generic;
using System.IO;

using PellaLor.Enterprise.UserDirectory.ActiveDirectory;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Reflection;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.UserDirectory.LDAP;
using PellaLor.Common.Data;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Threading;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Exchange.UserDirectory.ExtendedProperties.EWS;
using PellaLor.Exchange.UserDirectory.ExtendedProperties.ExOleDb;
using PellaLor.Exchange.Data;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB;

namespace PellaLor.Exchange.UserDirectory.ActiveDirectory
{
    /// <summary>
    /// Specifies an implemantion of an Active Directory synchronization module.
    /// </summary>
    internal sealed class ExchangeUserDirectory : EnterpriseActiveDirectoryUserDirectory<IExchangeUser>, IExchangeUserDirectory
    {

        #region Private constants

        /// <summary>
        /// Attributes read for each group found by UpdateDistributionGroupMembers: addresses,
        /// identity, and the name parts used to build a display name.
        /// </summary>
        private readonly string[] LDAP_SEARCH_DISTRIBUTION_GROUPS_PROPERTIES = new string[] { "mail", "proxyAddresses", "distinguishedName", "objectGuid", "name", "givenName", "sn" };

        /// <summary>
        /// Same as the group attributes plus objectClass, which GetGroupMembers needs so the base
        /// can tell nested groups, dynamic lists and plain members apart.
        /// </summary>
        private readonly string[] LDAP_SEARCH_DISTRIBUTION_GROUP_MEMBERS_PROPERTIES = new string[] { "mail", "proxyAddresses", "objectClass", "distinguishedName", "objectGuid", "name", "givenName", "sn" };

        #endregion

        #region Private fields

        /// <summary>
        /// Set once in the constructor from the local Exchange server. It keeps the enum's default
        /// when no server directory or local server resolves. It decides the mailbox filter, the
        /// kind of extended properties each user gets, and whether public folder paths or
        /// distribution groups are refreshed.
        /// </summary>
        private readonly ExchangeServerVersionEnum _localExchangeServerVersion;

        /// <summary>
        /// Every distribution group found in the last successful rebuild, nested ones included. It
        /// is cleared at the start of a rebuild and restored from a snapshot if the rebuild fails.
        /// </summary>
        private readonly ExchangeActiveDirectoryGroupList _distributionGroupList = new ExchangeActiveDirectoryGroupList();
        /// <summary>
        /// Maps each SMTP address of a group, primary or secondary, to that group. Keys compare
        /// case-insensitively, and when two groups share an address the first one mapped keeps it.
        /// </summary>
        private readonly Dictionary<string, IExchangeActiveDirectoryDistributionGroup> _distributionGroupMap = new Dictionary<string, IExchangeActiveDirectoryDistributionGroup>(StringComparer.InvariantCultureIgnoreCase);

        #endregion

        #region Private constants

        /// <summary>
        /// Attributes the base requests for every mailbox entry. CreateUserFromActiveDirectoryUser
        /// reads proxyAddresses, objectSid, legacyExchangeDN, msExchHomeServerName,
        /// msExchHideFromAddressLists and msExchPublicFolderEntryId from this set.
        /// </summary>
        private readonly string[] LDAP_SEARCH_MAILBOXES_PROPERTIES = new string[]
        {
            "objectGuid", "mail", "proxyAddresses", "SAMAccountName", "userPrincipalName", "name", "givenName", "sn", "objectClass", "groupType",
            "ADsPath", "legacyExchangeDN", "msExchHomeServerName", "msExchHideFromAddressLists", "objectSid", "userAccountControl",
            "msExchResourceMetaData", "displayName", "mailNickname", "msExchPublicFolderEntryId", "msExchRecipientTypeDetails"
        };

        /// <summary>
        /// Attributes requested for organizational units, handed to the base in Initialize.
        /// </summary>
        private readonly string[] LDAP_SEARCH_ORGANIZATIONAL_UNIT_PROPERTIES = new string[]
        {
            "name", "ADsPath", "objectClass"
        };

        #endregion

        #region Private fields

        /// <summary>
        /// Public folder path, relative to the "public folders" directory and lowered, mapped to
        /// the folder user's unique ID. It is filled only by the ExOLEDB walk, so it stays empty
        /// unless the local server is Exchange2000 or Exchange2003.
        /// </summary>
        private readonly Dictionary<string, Guid> _publicFolderPaths = new Dictionary<string, Guid>(0, StringComparer.InvariantCultureIgnoreCase);

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeUserDirectory"/> class.
        /// </summary>
        internal ExchangeUserDirectory()
        {
            // Default filter: every object that has a mail nickname.
            String mailboxSearch = "(mailnickname=*)";
            // The resolve result can be null, and the null checks below allow for that; the
            // default filter is then kept.
            ServerDirectory serverDirectory = ObjectContainer.ResolveSingleton<ServerDirectory>(true);
            if (serverDirectory != null)
            {
                ExchangeServerInstance localExchangeServer = serverDirectory.LocalExchangeServer;
                if (localExchangeServer != null)
                {
                    this._localExchangeServerVersion = localExchangeServer.ExchangeVersion;
                    // On these older servers the filter is narrowed to public folders plus people
                    // or users whose home server is the local server's legacy DN, so mailboxes on
                    // other servers are not imported.
                    if (this._localExchangeServerVersion == ExchangeServerVersionEnum.Exchange2003 || this._localExchangeServerVersion == ExchangeServerVersionEnum.Exchange2000)
                    {
                        mailboxSearch = String.Format("(&(mailnickname=*)(|(objectCategory=publicFolder)(&(|(objectCategory=person)(objectClass=user))(msExchHomeServerName={0}))))", localExchangeServer.LegacyExchangeDN);
                    }
                }
            }

            // The base must be initialized with the filter and attribute lists before the
            // distribution group handler is subscribed.
            base.Initialize(mailboxSearch, this.LDAP_SEARCH_MAILBOXES_PROPERTIES, this.LDAP_SEARCH_ORGANIZATIONAL_UNIT_PROPERTIES);

            this.InitializeDistributionListManager();
        }

        /// <summary>
        /// Initializes the distribution list manager.
        /// </summary>
        private void InitializeDistributionListManager()
        {
            // Other components fire this event with a FeedbackObjectEventArgs whose Result is a
            // list of addresses. They get the expanded set back in FeedbackResult.
            SolutionEventPool.Current.Subscribe("EXPANDDISTRIBUTIONGROUPLIST", GetDistributionListMemberCount);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the local exchange server version.
        /// </summary>
        /// <value>The local exchange server version.</value>
        private ExchangeServerVersionEnum LocalExchangeServerVersion
        {
            // Private despite the region name; it only returns the value captured in the
            // constructor.
            get { return this._localExchangeServerVersion; }
        }

        #endregion

        #region Private operations

        /// <summary>
        /// Retrieves the all distribution groups.
        /// </summary>
        private void RetrieveAllDistributionGroups()
        {
            // Only RetrieveAllUsers calls this, and only for servers other than Exchange2000 and
            // Exchange2003, while it holds the writer lock.
            this.UpdateDistributionGroupMembers();
        }

        /// <summary>
        /// Gets the distribution group from SMTP address.
        /// </summary>
        /// <param name="smtpAddress">The SMTP address.</param>
        /// <returns></returns>
        public IExchangeActiveDirectoryDistributionGroup GetDistributionGroupFromSMTPAddress(String smtpAddress)
        {
            // The reader lock guards the map against a concurrent rebuild, which runs under the
            // writer lock.
            try
            {
                // Aquire reader lock on synchronization object
                base.SyncObject.AcquireReaderLock();

                IExchangeActiveDirectoryDistributionGroup group;
                // Lookup ignores case. An address with no group, or a map that has not been built
                // yet, gives null.
                return this._distributionGroupMap.TryGetValue(smtpAddress, out group) ? group : null;
            }
            finally
            {
                // Release reader lock on synchronization object
                base.SyncObject.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Gets the distribution group SMTP addresses.
        /// </summary>
        /// <returns></returns>
        public List<String> GetDistributionGroupSMTPAddresses()
        {
            try
            {
                // Aquire reader lock on synchronization object
                base.SyncObject.AcquireReaderLock();

                // Returns a copy taken under the read lock, so callers can enumerate it while a
                // later rebuild changes the map.
                return new List<String>(this._distributionGroupMap.Keys);
            }
            finally
            {
                // Release reader lock on synchronization object
                base.SyncObject.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Gets the distribution groups.
        /// </summary>
        /// <value>The distribution groups.</value>
        public ExchangeActiveDirectoryGroupList DistributionGroups
        {
            // Hands out the live list without taking the lock. A rebuild clears and refills this
            // same instance, and a failed rebuild restores it from its snapshot.
            get { return this._distributionGroupList; }
        }

        /// <summary>
        /// Gets the distribution list member count.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void GetDistributionListMemberCount(Object sender, EventArgs args)
        {
            // Any other argument type, or a Result that is not a List<String>, leaves
            // FeedbackResult untouched.
            FeedbackObjectEventArgs feedbackObjectEventArgs = args as FeedbackObjectEventArgs;
            if (feedbackObjectEventArgs != null)
            {
                List<String> smtpAddressList = feedbackObjectEventArgs.Result as List<String>;
                if (smtpAddressList != null)
                {
                    try
                    {
                        // Aquire reader lock on synchronization object
                        base.SyncObject.AcquireReaderLock();

                        // The set removes duplicates without regard to case, so a member reached
                        // through two groups appears once.
                        HashSet<String> resultSmtpAddressSet = new HashSet<String>(StringComparer.InvariantCultureIgnoreCase);

                        for (int i = 0, l = smtpAddressList.Count; i != l; i++)
                        {
                            String smtpAddress = smtpAddressList[i];

                            IExchangeActiveDirectoryDistributionGroup group;
                            if (this._distributionGroupMap.TryGetValue(smtpAddress, out group))
                            {
                                resultSmtpAddressSet.UnionWith(group.MemberSMTPAddresses);
                            }
                            else
                            {
                                if (!resultSmtpAddressSet.Contains(smtpAddress))
                                {
                                    resultSmtpAddressSet.Add(smtpAddress);
                                }
                            }
                        }

                        // The caller receives a HashSet, not a list, so the result has no order.
                        feedbackObjectEventArgs.FeedbackResult = resultSmtpAddressSet;
                    }
                    finally
                    {
                        // Release reader lock on synchronization object
                        base.SyncObject.ReleaseReaderLock();
                    }
                }
            }
        }

        /// <summary>
        /// Clears the cache.
        /// </summary>
        public override void ClearCache()
        {
            // The base cache is cleared first. The group map is emptied, but
            // _distributionGroupList is left as it is until the next rebuild refills it.
            base.ClearCache();
            this._distributionGroupMap.Clear();
        }

        /// <summary>
        /// Gets information about the distribution group
        /// </summary>
        /// <param name="group">Distribution group</param>
        /// <returns>Connection to active directory is available</returns>
        private Boolean GetGroupMembers(IExchangeActiveDirectoryGroup group)
        {
            // Searches for every object whose memberOf chain contains this group and files each
            // one under the group. It returns false only when the directory search fails. Entries
            // without a mail attribute are skipped, except nested groups of type
            // DistributionGroup.
            SearchResultList searchResult = null;
            try
            {
                // OID 1.2.840.113556.1.4.1941 is Active Directory's transitive "in chain" matching
                // rule, so members of nested groups match as well. The distinguished name is
                // escaped before it goes into the filter.
                if (!ActiveDirectoryHelper.TrySearchObjectsEx(base.ContextInformation, String.Format("(memberof:1.2.840.113556.1.4.1941:={0})", EscapeLdapFilterValue(group.DistinguishedName)), this.LDAP_SEARCH_DISTRIBUTION_GROUP_MEMBERS_PROPERTIES, out searchResult))
                {
                    return false;
                }

                foreach (SearchResult result in searchResult)
                {
                    ResultPropertyCollection properties = result.Properties;
                    String distinguishedName = ResultPropertyHelper.GetString(properties, "distinguishedName");
                    Guid objectGuid = ResultPropertyHelper.GetObjectGuid(properties, "objectGuid");
                    // The display name is given name and surname joined by one space. For example,
                    // "Ann" and "Lee" give "Ann Lee", and only "Lee" gives "Lee". When both are
                    // missing, the entry's name is used.
                    String displayName = String.Empty;
                    String givenName = ResultPropertyHelper.GetString(properties, "givenName");
                    if (givenName != null)
                    {
                        displayName += givenName;
                    }
                    String surname = ResultPropertyHelper.GetString(properties, "sn");
                    if (surname != null)
                    {
                        displayName += (displayName.Length == 0 ? String.Empty : " ") + surname;
                    }
                    if (displayName.Length == 0)
                    {
                        displayName = ResultPropertyHelper.GetString(properties, "name");
                    }

                    UserTypeEnum userType = base.GetUserTypeFromObjectClass(properties);

                    // A nested group of type DistributionGroup becomes an address-less
                    // ExchangeActiveDirectoryGroup subgroup. UpdateDistributionGroupMembers
                    // expands it in a later pass if its DN is new.
                    if (userType == UserTypeEnum.DistributionGroup)
                    {
                        group.AddSubGroup(new ExchangeActiveDirectoryGroup(objectGuid, displayName, distinguishedName));
                    }
                    else
                    {
                        // Only dynamic distribution lists become address-bearing subgroups. Every
                        // other mail-enabled member adds its addresses to the group.
                        Boolean isDistributionGroup = userType == UserTypeEnum.DynamicDistributionGroup;

                        String primarySMTPAddress = ResultPropertyHelper.GetString(properties, "mail");
                        if (primarySMTPAddress != null)
                        {
                            List<String> secondarySMTPAddresses;
                            List<String> x400Addresses;
                            ExpandProxyAddresses(primarySMTPAddress, ResultPropertyHelper.GetStringArray(properties, "proxyAddresses"), out secondarySMTPAddresses, out x400Addresses);
                            if (isDistributionGroup)
                            {
                                group.AddSubGroup(new ExchangeActiveDirectoryDistributionGroup(objectGuid, displayName, distinguishedName, primarySMTPAddress, secondarySMTPAddresses.ToArray()));
                            }
                            else if (group is ExchangeActiveDirectoryDistributionGroup)
                            {
                                (group as ExchangeActiveDirectoryDistributionGroup).AddMemberSMTPAddresses(primarySMTPAddress, secondarySMTPAddresses);
                            }
                        }
                    }
                }
            }
            finally
            {
                // The search result is disposed on every path, including an early return or an
                // exception from the loop.
                if (searchResult != null)
                {
                    searchResult.Dispose();
                    searchResult = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Updates the distribution group members.
        /// </summary>
        private void UpdateDistributionGroupMembers()
        {
            // Snapshots of the list and map, so a failed rebuild can put back the last good state.
            ExchangeActiveDirectoryGroupList saveDistributionGroupList = new ExchangeActiveDirectoryGroupList(this._distributionGroupList);
            Dictionary<String, IExchangeActiveDirectoryDistributionGroup> saveDistributionGroupMap = new Dictionary<String, IExchangeActiveDirectoryDistributionGroup>(this._distributionGroupMap, StringComparer.InvariantCultureIgnoreCase);
            SearchResultList searchResult = null;
            try
            {
                // Clear data in advance
                this._distributionGroupList.Clear();

                // Every group seen so far, keyed by DN. Keys compare with the default comparer, so
                // two DNs that differ only in case count as two groups.
                Dictionary<String, IExchangeActiveDirectoryGroup> distributionGroupBaseMap = new Dictionary<String, IExchangeActiveDirectoryGroup>();
                // Work queue of groups not yet expanded. It always holds a subset of
                // distributionGroupBaseMap.
                Dictionary<String, IExchangeActiveDirectoryGroup> subDistributionGroupBaseMap = new Dictionary<String, IExchangeActiveDirectoryGroup>();

                // Finds every security or distribution group and dynamic distribution list that
                // has a mail nickname.
                if (!ActiveDirectoryHelper.TrySearchObjectsEx(base.ContextInformation, "(&(|(objectCategory=group)(objectCategory=msexchdynamicdistributionlist))(mailnickname=*))", this.LDAP_SEARCH_DISTRIBUTION_GROUPS_PROPERTIES, out searchResult))
                {
                    throw new Exception("Failed to communicate with Active Directory");
                }
                foreach (SearchResult result in searchResult)
                {
                    ResultPropertyCollection properties = result.Properties;
                    String primarySMTPAddress = ResultPropertyHelper.GetString(properties, "mail");
                    String distinguishedName = ResultPropertyHelper.GetString(properties, "distinguishedName");
                    Guid objectGuid = ResultPropertyHelper.GetObjectGuid(properties, "objectGuid");
                    String displayName = String.Empty;
                    String givenName = ResultPropertyHelper.GetString(properties, "givenName");
                    if (givenName != null)
                    {
                        displayName += givenName;
                    }
                    String surname = ResultPropertyHelper.GetString(properties, "sn");
                    if (surname != null)
                    {
                        displayName += (displayName.Length == 0 ? String.Empty : " ") + surname;
                    }
                    if (displayName.Length == 0)
                    {
                        displayName = ResultPropertyHelper.GetString(properties, "name");
                    }

                    List<String> secondarySMTPAddresses;
                    List<String> x400Addresses;
                    ExpandProxyAddresses(primarySMTPAddress, ResultPropertyHelper.GetStringArray(properties, "proxyAddresses"), out secondarySMTPAddresses, out x400Addresses);
                    ExchangeActiveDirectoryDistributionGroup activeDirectoryDistributionGroup = new ExchangeActiveDirectoryDistributionGroup(objectGuid, displayName, distinguishedName, primarySMTPAddress, secondarySMTPAddresses.ToArray());
                    // Groups without a DN are dropped, and a DN seen twice keeps its first object.
                    if (!String.IsNullOrEmpty(distinguishedName) && !distributionGroupBaseMap.ContainsKey(distinguishedName))
                    {
                        distributionGroupBaseMap.Add(distinguishedName, activeDirectoryDistributionGroup);
                        subDistributionGroupBaseMap.Add(distinguishedName, activeDirectoryDistributionGroup);
                    }
                }
                // Collect searchResult
                if (searchResult != null)
                {
                    // Disposed here and set to null so the finally block does not dispose it a
                    // second time.
                    searchResult.Dispose();
                    searchResult = null;
                }
        
                // Breadth-first expansion. Each pass expands the queued groups and queues only
                // subgroups whose DN has not been seen, so cycles in nested groups end the loop
                // instead of repeating it.
                while (subDistributionGroupBaseMap.Count != 0)
                {
                    // The queue is copied before it is cleared, because the inner loop adds newly
                    // found subgroups to it.
                    Dictionary<String, IExchangeActiveDirectoryGroup> tempMap = new Dictionary<String, IExchangeActiveDirectoryGroup>(subDistributionGroupBaseMap);
                    subDistributionGroupBaseMap.Clear();

                    foreach (KeyValuePair<String, IExchangeActiveDirectoryGroup> distributionGroupBase in tempMap)
                    {
                        // Try to expand groups recursively
                        if (!this.GetGroupMembers(distributionGroupBase.Value))
                        {
                            // Any failed member search aborts the whole rebuild, and the catch
                            // below restores the snapshots.
                            throw new Exception("Failed to communicate with Active Directory");
                        }

                        foreach (IExchangeActiveDirectoryGroup subGroup in distributionGroupBase.Value.SubGroups)
                        {
                            if (!String.IsNullOrEmpty(subGroup.DistinguishedName) && !distributionGroupBaseMap.ContainsKey(subGroup.DistinguishedName))
                            {
                                distributionGroupBaseMap.Add(subGroup.DistinguishedName, subGroup);
                                subDistributionGroupBaseMap.Add(subGroup.DistinguishedName, subGroup);
                            }
                        }
                    }
                }

                // Set distribution list map
                this._distributionGroupMap.Clear();
                // Only address-bearing groups reach the list and the map. Address-less
                // ExchangeActiveDirectoryGroup nodes only serve as paths to members.
                foreach (KeyValuePair<String, IExchangeActiveDirectoryGroup> distributionGroupBase in distributionGroupBaseMap)
                {
                    ExchangeActiveDirectoryDistributionGroup activeDirectoryDistributionGroup = distributionGroupBase.Value as ExchangeActiveDirectoryDistributionGroup;
                    if (activeDirectoryDistributionGroup != null)
                    {
                        if (!this._distributionGroupList.Contains(activeDirectoryDistributionGroup))
                        {
                            this._distributionGroupList.Add(activeDirectoryDistributionGroup);
                        }

                        // Retrieve member list of the distribution group
                        HashSet<String> smtpAddressSet = new HashSet<String>(StringComparer.InvariantCultureIgnoreCase);
                        // Collects the addresses of this group and of all its subgroups, at any
                        // depth, into one case-insensitive set.
                        SumMembers(activeDirectoryDistributionGroup, smtpAddressSet);

                        foreach (String smtpAddress in activeDirectoryDistributionGroup.EnumerateGroupSMTPAddresses())
                        {
                            // Mapping distribution group to each members'smtp address
                            if (!String.IsNullOrEmpty(smtpAddress) && !this._distributionGroupMap.ContainsKey(smtpAddress))
                            {
                                // The combined state is computed, and stored on the group, only
                                // when one of the group's addresses is newly mapped. A group whose
                                // addresses were all taken by earlier groups keeps its old
                                // CombinedMemberUserState.
                                UserStateEnum userState = this.GetDistributionGroupUserState(smtpAddressSet);
                                
                                activeDirectoryDistributionGroup.CombinedMemberUserState = userState;

                                this._distributionGroupMap.Add(smtpAddress, activeDirectoryDistributionGroup);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged but not rethrown, so RetrieveAllUsers carries on and the last good group
                // data stays in place.
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
                }

                // Restore saved values
                if (saveDistributionGroupList != null)
                {
                    // AddRange copies back the group objects held by the snapshot, so the list
                    // again holds the same objects as before the rebuild.
                    this._distributionGroupList.Clear();
                    this._distributionGroupList.AddRange(saveDistributionGroupList);

                }
                if (saveDistributionGroupMap != null)
                {
                    this._distributionGroupMap.Clear();
                    foreach (KeyValuePair<String, IExchangeActiveDirectoryDistributionGroup> keyValue in saveDistributionGroupMap)
                    {
                        this._distributionGroupMap.Add(keyValue.Key, keyValue.Value);
                    }
                }
            }
            finally
            {
                // Covers the case where the first search threw before its result was disposed
                // inside the try.
                if (searchResult != null)
                {
                    searchResult.Dispose();
                    searchResult = null;
                }
            }
        }

        /// <summary>
        /// Sums the members.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="smtpAddressSet">The SMTP address set.</param>
        private static void SumMembers(IExchangeActiveDirectoryGroup group, HashSet<String> smtpAddressSet)
        {
            // Depth-first: the subgroups' addresses are added before the group's own. Duplicates
            // collapse in the case-insensitive set.
            foreach (IExchangeActiveDirectoryGroup subGroup in group.SubGroups)
            {
                SumMembers(subGroup, smtpAddressSet);
            }

            // Plain ExchangeActiveDirectoryGroup nodes add no addresses of their own, only those
            // of their subgroups.
            if (group is IExchangeActiveDirectoryDistributionGroup)
            {
                (group as IExchangeActiveDirectoryDistributionGroup).GetMemberSMTPAddresses(smtpAddressSet);
            }
        }

        /// <summary>
        /// Gets the distribution group user state.
        /// </summary>
        /// <param name="smtpAddressSet">The SMTP address set.</param>
        /// <returns></returns>
        private UserStateEnum GetDistributionGroupUserState(HashSet<String> smtpAddressSet)
        {
            // ORs together the state flags of every member the cache already knows. Members not in
            // the cache add nothing, so a group with no known members gets UserStateEnum.Unknown.
            UserStateEnum userState = UserStateEnum.Unknown;

            foreach (String smtpAddress in smtpAddressSet)
            {
                // false keeps this lookup on the cache, so a group rebuild never starts a
                // directory search per member.
                IExchangeUser user = base.GetUserFromSMTPAddress(smtpAddress, false);

                if (user != null)
                {
                    userState |= user.UserState;
                    // Stops early once the combined value equals exactly Inbound|Outbound, since
                    // no further member can change it.
                    if (userState == (UserStateEnum.Inbound | UserStateEnum.Outbound))
                    {
                        break;
                    }
                }
            }
            return userState;
        }

        #endregion

        #region Private static methods

        /// <summary>
        /// Expands the proxy addresses into sencondary SMTP addresses and X400 addresses
        /// </summary>
        /// <param name="primarySMTPAddress"></param>
        /// <param name="proxyAddresses"></param>
        /// <param name="secondarySMTPAddresses"></param>
        /// <param name="x400Addresses"></param>
        /// <exception cref="FormatException"><paramref name="primarySMTPAddress"/> is <see langword="null"/></exception>
        private static void ExpandProxyAddresses(String primarySMTPAddress, String[] proxyAddresses, out List<String> secondarySMTPAddresses, out List<String> x400Addresses)
        {
            // X400 addresses are lowered and lose their five-character "x400:" prefix. For
            // example, "X400:C=XX;A= ;" becomes "c=xx;a= ;".
            x400Addresses = new List<String>();
            if (proxyAddresses != null)
            {
                // Retrieve X400 addresses
                foreach (String proxyAddress in proxyAddresses)
                {
                    string proxyAddressLower = proxyAddress.ToLowerInvariant();
                    if (proxyAddressLower.StartsWith("x400:", StringComparison.InvariantCulture))
                    {
                        x400Addresses.Add(proxyAddressLower.Substring(5));
                    }
                }
                // Dispatch default members
                EnterpriseActiveDirectoryUserDirectory<IExchangeUser>.ExpandProxyAddresses(primarySMTPAddress, proxyAddresses, out secondarySMTPAddresses);
            }
            else
            {
                // With no proxy addresses both lists are empty, never null, so callers can call
                // ToArray on them.
                secondarySMTPAddresses = new List<String>(0);
            }
        }

        #endregion

        #region Public module operations

        /// <summary>
        /// The Exchange user of a directory entry, as the gateway's directory makes its users: a user the database knows
        /// keeps its stored state, policy, language, security type and usergroup (its usergroup is evaluated again from the
        /// criteria when it has none, or when the criteria of its usergroup are applied again, or of another usergroup when
        /// includeUsersInOtherUsergroups is set); an unknown one becomes a user of the first usergroup whose criteria take its
        /// path, with the usergroup's defaults and default policy, and the security type its groups give. The Exchange
        /// attributes (legacy DN, home server, hidden from the address lists, SID) come from the entry. Entries that are no
        /// mailbox, or that no usergroup takes, make no user; a known user that no usergroup takes any more comes back as DeletedUser.
        /// </summary>
        protected override bool CreateUserFromActiveDirectoryUser(SearchResult searchResult, List<Guid> knownUserIDList, Guid updateUserListBasedOnCriteriaUsergroupID, bool includeUsersInOtherUsergroups, out IExchangeUser user, out CreateUserResultEnum createState)
        {
            // Defaults cover every early return: no user and no change.
            user = null;
            createState = CreateUserResultEnum.NoChange;

            try
            {
                ResultPropertyCollection properties = searchResult.Properties;
                UserTypeEnum userType;
                Guid uniqueID;
                string adsPath, username, name, primarySMTPAddress;

                // The base overload pulls out type, ID, path, account name, display name and
                // primary address. An entry it rejects, or one without an account name, makes no
                // user.
                if (!CreateUserFromActiveDirectoryUser(properties, out userType, out uniqueID, out adsPath, out username, out name, out primarySMTPAddress) ||
                    string.IsNullOrEmpty(username))
                {
                    return false;
                }
                // A missing display name falls back to the account name.
                if (string.IsNullOrEmpty(name))
                {
                    name = username;
                }

                List<string> secondarySMTPAddresses, x400Addresses;
                ExpandProxyAddresses(primarySMTPAddress, ResultPropertyHelper.GetStringArray(properties, "proxyAddresses"), out secondarySMTPAddresses, out x400Addresses);

                Guid usergroupID;
                UserStateEnum userState;
                Guid policyGUID;
                Guid userConfigurationPolicyGUID = Guid.Empty;
                int languageID;
                SecurityTypeEnum securityType;
                ExchangeUserDatabaseState storedUser;
                bool newUser = false;

                // A user counts as known only if its ID is in the known list and the database also
                // returns a stored state. Otherwise it is handled as new.
                if (knownUserIDList.Contains(uniqueID) && ExchangeDataManager.Current.GetUserDBStateByUniqueID(uniqueID, out storedUser) && storedUser != null)
                {
                    usergroupID = storedUser.UsergroupID;
                    userState = storedUser.Userstate;
                    policyGUID = storedUser.PolicyGUID;
                    userConfigurationPolicyGUID = storedUser.UserConfigurationPolicyGUID;
                    languageID = storedUser.LanguageID;
                    securityType = storedUser.SecurityType;

                    // The usergroup is evaluated again only when the user has none, or when a
                    // criteria update runs for the user's own usergroup, or for any usergroup with
                    // includeUsersInOtherUsergroups set.
                    if (usergroupID == Guid.Empty ||
                        (updateUserListBasedOnCriteriaUsergroupID != Guid.Empty && (usergroupID == updateUserListBasedOnCriteriaUsergroupID || includeUsersInOtherUsergroups)))
                    {
                        Guid evaluatedUsergroupID = DetermineUsergroupFromActiveDirectoryPath(adsPath, userType);

                        if (evaluatedUsergroupID == Guid.Empty)
                        {
                            // A user whose path now matches no usergroup is reported deleted only
                            // if it had no usergroup or belonged to the usergroup being updated. A
                            // user of another usergroup keeps NoChange.
                            if (usergroupID == Guid.Empty || usergroupID == updateUserListBasedOnCriteriaUsergroupID)
                            {
                                createState = CreateUserResultEnum.DeletedUser;
                            }
                        }
                        else if (evaluatedUsergroupID != usergroupID &&
                            (usergroupID == updateUserListBasedOnCriteriaUsergroupID || evaluatedUsergroupID == updateUserListBasedOnCriteriaUsergroupID))
                        {
                            usergroupID = evaluatedUsergroupID;
                            policyGUID = PellaLor.Common.Policy.PolicyManager.Current.GetDefaultPolicy(usergroupID).PolicyGUID;
                            createState = CreateUserResultEnum.UpdatedUser;
                        }
                    }
                }
                else
                {
                    // A new user takes the first usergroup whose criteria match its path. If there
                    // is none, or the usergroup no longer exists, no user is made.
                    usergroupID = DetermineUsergroupFromActiveDirectoryPath(adsPath, userType);
                    IUsergroup usergroup = usergroupID == Guid.Empty ? null : ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current.Usergroups.GetUsergroup(usergroupID);
                    if (usergroup == null)
                    {
                        return false;
                    }

                    userState = usergroup.DefaultUserState;
                    policyGUID = PellaLor.Common.Policy.PolicyManager.Current.GetDefaultPolicy(usergroupID).PolicyGUID;
                    languageID = usergroup.DefaultLanguageID;
                    // This default is replaced further down by
                    // DetermineSecurityTypeFromUserGroupMembership, which starts from the same
                    // setting.
                    securityType = ((ExchangeActiveDirectoryUserDirectorySettings)UserDirectorySettings).DefaultSecurityType;
                    createState = CreateUserResultEnum.NewUser;
                    newUser = true;
                }

                // The binary SID is turned into its string form through SecurityIdentifier.Value,
                // for example "S-1-5-21-…"; a missing SID stays null.
                byte[] sid = ResultPropertyHelper.GetBytes(properties, "objectSid");
                // Only the string "TRUE", in any case, marks the user as hidden from the address
                // lists; a missing value means not hidden.
                string hidden = ResultPropertyHelper.GetString(properties, "msExchHideFromAddressLists");
                user = new ExchangeUser(uniqueID, username, name, primarySMTPAddress, secondarySMTPAddresses.ToArray(),
                    usergroupID, userState, userType, policyGUID, userConfigurationPolicyGUID, languageID, securityType, adsPath,
                    ResultPropertyHelper.GetString(properties, "legacyExchangeDN"), ResultPropertyHelper.GetString(properties, "msExchHomeServerName"),
                    string.Equals(hidden, "TRUE", StringComparison.OrdinalIgnoreCase),
                    sid == null ? null : new System.Security.Principal.SecurityIdentifier(sid, 0).Value);
                // what the edition keeps of the mailbox between its accesses (the folder of the move-to-folder action, the junk
                // mail stamp): over ExOleDB on Exchange 2000/2003, else over Exchange Web Services, with the public folder's entry ID
                if (_localExchangeServerVersion == ExchangeServerVersionEnum.Exchange2000 || _localExchangeServerVersion == ExchangeServerVersionEnum.Exchange2003)
                    user.ExtendedProperties = new ExchangeUserExtendedPropertiesExOleDb();
                else
                    user.ExtendedProperties = new ExchangeUserExtendedPropertiesEWS { PublicFolderEntryID = ResultPropertyHelper.GetString(properties, "msExchPublicFolderEntryId") };

                // Known users keep their stored security type; only new users get one from their
                // group membership.
                if (newUser)
                {
                    user.SecurityType = DetermineSecurityTypeFromUserGroupMembership(user, searchResult);
                }
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Error);
                }

                // Any failure in the steps above, including the usergroup or policy lookups, gives
                // no user and NoChange instead of a half-built user.
                user = null;
                createState = CreateUserResultEnum.NoChange;
            }

            return user != null;
        }

        private SecurityTypeEnum DetermineSecurityTypeFromUserGroupMembership(IExchangeUser user, SearchResult searchResult)
        {
            // User is the result for null arguments and for user types other than
            // LdapActiveDirectoryUser and ExoleDBMailbox. For those two types the start value is
            // the configured default.
            SecurityTypeEnum securityType = SecurityTypeEnum.User;
            try
            {
                if (searchResult != null && user != null && (user.UserType == UserTypeEnum.LdapActiveDirectoryUser || user.UserType == UserTypeEnum.ExoleDBMailbox))
                {
                    ExchangeActiveDirectoryUserDirectorySettings settings = base.UserDirectorySettings as ExchangeActiveDirectoryUserDirectorySettings;
                    securityType = settings.DefaultSecurityType;
                    using (DirectoryEntry userEntry = searchResult.GetDirectoryEntry())
                    {
                        // tokenGroups lists the SIDs of all groups the user belongs to, nested
                        // ones included. It has to be loaded explicitly with RefreshCache before
                        // it can be read.
                        userEntry.RefreshCache(new String[] { "tokenGroups" });
                        // Solution admin groups are checked against every SID before any usergroup
                        // admin group, so a user in both kinds of group becomes Administrator.
                        foreach (Byte[] sid in userEntry.Properties["tokenGroups"])
                        {
                            Byte[] copyMembershipSid = sid;
                            if (settings.DefaultSolutionAdminGroups.Exists(delegate (EnterpriseActiveDirectoryGroup current)
                            {
                                Byte[] groupSID;
                                // Each configured group is matched by resolving its object GUID to
                                // a SID and comparing the bytes with the membership SID. A group
                                // whose SID cannot be resolved never matches.
                                return current != null && this.GetGroupSIDFromObjectGuid(current.ObjectGuid, out groupSID) && Functions.ByteArrayCompare(groupSID, copyMembershipSid);
                            }))
                            {
                                return SecurityTypeEnum.Administrator;
                            }
                        }
                        // Second pass over the same SIDs, reached only when no solution admin
                        // group matched.
                        foreach (Byte[] sid in userEntry.Properties["tokenGroups"])
                        {
                            Byte[] copyMembershipSid = sid;
                            if (settings.DefaultUsergroupAdminGroups.Exists(delegate (EnterpriseActiveDirectoryGroup current)
                            {
                                Byte[] groupSID;
                                return current != null && this.GetGroupSIDFromObjectGuid(current.ObjectGuid, out groupSID) && Functions.ByteArrayCompare(groupSID, copyMembershipSid);
                            }))
                            {
                                return SecurityTypeEnum.ServerGroupAdministrator;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On a failure the security type found so far is returned, which is User or the
                // configured default.
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
                }
            }
            return securityType;
        }

        /// <summary>
        /// Gets a readonly collection of members on the directory
        /// </summary>
        /// <exception cref="UnableToConnectToLocalActiveDirectoryException">Unable to connect to localized directory</exception>
        /// <exception cref="LDAPException">Communication error between solution and active directory</exception>
        public override EnterpriseMailEnabledEntityList MailEnabledEntities
        {
            // Takes the writer lock, not the reader lock, because the getter may reload the whole
            // directory when cached values are off.
            get
            {
                EnterpriseMailEnabledEntityList mailEnabledEntityList;
                try
                {
                    // Aquire writer lock on synchronization object
                    base._syncObject.AcquireWriterLock();

                    // If cached values are not in use then retrieve all users
                    if (!base.UseCachedValues)
                    {
                        // Without caching, every read clears the cache and imports again.
                        // RetrieveAllUsers takes the same lock again inside this writer section.
                        this.ClearCache();
                        this.RetrieveAllUsers(Guid.Empty, false);
                    }

                    // Build list of mail enabled entities
                    mailEnabledEntityList = new EnterpriseMailEnabledEntityList(base._userList.Count + this._distributionGroupList.Count);
                    foreach (IPluginUser user in base._userList)
                    {
                        mailEnabledEntityList.Add(user);
                    }
                    foreach (IExchangeActiveDirectoryGroup group in this._distributionGroupList)
                    {
                        if (group is IExchangeActiveDirectoryDistributionGroup)
                        {
                            mailEnabledEntityList.Add(group as IExchangeActiveDirectoryDistributionGroup);
                        }
                    }
                }
                finally
                {
                    // Release writer lock on synchronization object
                    base._syncObject.ReleaseWriterLock();
                }
                return mailEnabledEntityList;
            }
        }
        #endregion

        #region Public extended operations

        /// <summary>
        /// Gets the user from unknown address.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <returns></returns>
        public IExchangeUser GetUserFromUnknownAddress(String address)
        {
            // Tries an SMTP lookup that may search the directory first, then the X500 lookup, then
            // the X400 lookup. The first non-null result wins.
            return
                this.GetUserFromSMTPAddress(address, true) ??
                this.GetUserFromX500Address(address) ??
                this.GetUserFromX400Address(address);
        }

        /// <summary>
        /// Gets the user from ADO message URI.
        /// </summary>
        /// <param name="messageUri">The message URI.</param>
        /// <returns></returns>
        public IExchangeUser GetUserFromAdoMessageUri(String messageUri)
        {
            // Resolves from the cache only, without a directory search.
            return this.GetUserFromAdoMessageUri(messageUri, false);
        }

        /// <summary>
        /// Gets the user from ADO message URI.
        /// </summary>
        /// <param name="messageUri">The message URI.</param>
        /// <param name="searchIfNotKnown">If set to <see langword="true"/> then search in directory after user.</param>
        /// <returns></returns>
        public IExchangeUser GetUserFromAdoMessageUri(String messageUri, Boolean searchIfNotKnown)
        {
            String[] mbDbSplit = messageUri.Split(new Char[] { '/' });
            // Compares the store segment without regard to case. Anything other than "public
            // folders" is treated as a mailbox.
            if (!Functions.StringCompareIgnoreCase(mbDbSplit[5], "public folders"))
            {
                String smtpAddress = mbDbSplit[6] + "@" + mbDbSplit[4];
                return base.GetUserFromSMTPAddress(smtpAddress, searchIfNotKnown);
            }

            // For a public folder the last segment, the message itself, is cut off, and the folder
            // path is looked up instead.
            Int32 index = messageUri.LastIndexOf('/');
            if (index == -1)
            {
                return null;
            }
            return this.GetUserFromPublicFolderPath(messageUri.Substring(0, index));
        }

        /// <summary>
        /// Gets the user from public folder path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        private IExchangeUser GetUserFromPublicFolderPath(String path)
        {
            // Double-checked load: the flag is tested again under the writer lock, so only one of
            // several waiting threads reloads the directory.
            if (!base.UseCachedValues)
            {
                using (ReaderWriterLockManager rwlManager = new ReaderWriterLockManager(base._syncObject, ReaderWriterLockTypeEnum.Writer))
                {
                    if (!base.UseCachedValues)
                    {
                        this.RetrieveAllUsers(Guid.Empty, false);
                    }
                }
            }

            // 16 is the length of "/public folders/", so the key is the path after that directory.
            // For example, ".../public folders/Team/Sales" looks up "Team/Sales", and the map's
            // case-insensitive keys accept any case.
            Int32 publicFolderIndex = path.IndexOf("/public folders/", StringComparison.InvariantCultureIgnoreCase);
            if (publicFolderIndex != -1)
            {
                using (ReaderWriterLockManager rwlManager = new ReaderWriterLockManager(base._syncObject, ReaderWriterLockTypeEnum.Reader))
                {
                    Guid uniqueID;
                    if (_publicFolderPaths.TryGetValue(path.Substring(publicFolderIndex + 16), out uniqueID))
                    {
                        IExchangeUser user;
                        // The folder's user must still be in the cache; a path that is mapped but
                        // has no cached user gives null.
                        if (base._users.TryGetValue(uniqueID, out user))
                        {
                            return user;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the user from X500 address.
        /// </summary>
        /// <param name="X500Address">The X500 address.</param>
        /// <returns></returns>
        public IExchangeUser GetUserFromX500Address(String X500Address)
        {
            using (ReaderWriterLockManager rwlManager = new ReaderWriterLockManager(base._syncObject, ReaderWriterLockTypeEnum.Reader))
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the user from X400 address.
        /// </summary>
        /// <param name="X400Address">The X400 address.</param>
        /// <returns></returns>
        public IExchangeUser GetUserFromX400Address(String X400Address)
        {
            using (ReaderWriterLockManager rwlManager = new ReaderWriterLockManager(base._syncObject, ReaderWriterLockTypeEnum.Reader))
            {
                return null;
            }
        }

        #endregion

        #region Public override methods

        /// <summary>
        /// Gets the module description.
        /// </summary>
        /// <param name="languageID">The language ID.</param>
        /// <returns></returns>
        public override String GetModuleDescription(Int32 languageID)
        {
            // languageID is not used; both the description and the full name are the same
            // product-prefixed text.
            return WhitelabelConfiguration.ProductName + " User Directory Module";
        }

        /// <summary>
        /// Gets the module full name.
        /// </summary>
        /// <param name="languageID">The language ID.</param>
        /// <returns></returns>
        public override String GetModuleFullName(Int32 languageID)
        {
            return WhitelabelConfiguration.ProductName + " User Directory Module";
        }

        /// <summary>
        /// Sets the user information in the local collection.
        /// </summary>
        /// <param name="userList">List of users to update.</param>
        /// <param name="distributeData">if set to <see langword="true"/> the data is distributed.</param>
        protected override void SetUserListInternal(PluginUserList userList, Boolean distributeData)
        {
            // A null list is logged at debug level and is also not forwarded to other nodes.
            if (userList == null)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish("Exiting SetUserList due to userList is null", ExceptionLevelEnum.Debug);
                }
                return;
            }
            using (ReaderWriterLockManager rwlManager = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.Writer))
            {
                try
                {
                    Int32 userCount = userList.Count;
                    // Collects only the cached users that actually changed, so the store call
                    // below writes just those users.
                    ClusterAwareDataList<IExchangeUser> list = new ClusterAwareDataList<IExchangeUser>(userCount, USERLIST_CLUSTEROBJECTKEY);

                    for (Int32 i = 0; i != userCount; i++)
                    {
                        IExchangeUser newUserInformation = userList[i] as IExchangeUser;
                        // Entries that are not Exchange users, or that have an empty ID, are
                        // skipped.
                        if (newUserInformation != null && newUserInformation.UniqueID != Guid.Empty)
                        {
                            // Cleaning is kept only when an antivirus engine is available. Since
                            // the bit is known to be set, subtracting it clears it; for example,
                            // Inbound|Cleaning becomes Inbound.
                            if ((newUserInformation.UserState & UserStateEnum.Cleaning) == UserStateEnum.Cleaning && !Configuration.AntivirusEngineAvailable)
                            {
                                newUserInformation.UserState -= UserStateEnum.Cleaning;
                            }

                            ExchangeUserExtendedPropertiesEWS newUserEwsExtendedProperties = newUserInformation.ExtendedProperties as ExchangeUserExtendedPropertiesEWS;
                            ExchangeUserExtendedPropertiesExOleDb newUserExOleDbExtendedProperties = newUserInformation.ExtendedProperties as ExchangeUserExtendedPropertiesExOleDb;

                            // Only users already in the cache are updated. An ID the cache does
                            // not hold is ignored rather than added.
                            IExchangeUser storedUserInformation = this.GetUserFromUniqueID(newUserInformation.UniqueID, false, false);
                            if (storedUserInformation != null)
                            {
                                ExchangeUserExtendedPropertiesEWS storedUserEwsExtendedProperties = storedUserInformation.ExtendedProperties as ExchangeUserExtendedPropertiesEWS;
                                ExchangeUserExtendedPropertiesExOleDb storedUserExOleDbExtendedProperties = storedUserInformation.ExtendedProperties as ExchangeUserExtendedPropertiesExOleDb;

                                bool hasModifications = false;

                                // The move-to-folder settings are copied from whichever kind of
                                // extended properties the incoming user carries, EWS or ExOLEDB.
                                if (newUserEwsExtendedProperties != null)
                                {
                                    if (newUserEwsExtendedProperties.MoveToFolderID != storedUserEwsExtendedProperties.MoveToFolderID)
                                    {
                                        storedUserEwsExtendedProperties.MoveToFolderID = newUserEwsExtendedProperties.MoveToFolderID;
                                        hasModifications = true;
                                    }
                                    if (newUserEwsExtendedProperties.MoveToFolderParentID != storedUserEwsExtendedProperties.MoveToFolderParentID)
                                    {
                                        storedUserEwsExtendedProperties.MoveToFolderParentID = newUserEwsExtendedProperties.MoveToFolderParentID;
                                        hasModifications = true;
                                    }
                                }
                                else if (newUserExOleDbExtendedProperties != null)
                                {
                                    if (newUserExOleDbExtendedProperties.MoveToFolderPath != storedUserExOleDbExtendedProperties.MoveToFolderPath)
                                    {
                                        storedUserExOleDbExtendedProperties.MoveToFolderPath = newUserExOleDbExtendedProperties.MoveToFolderPath;
                                        hasModifications = true;
                                    }
                                }

                                if (newUserInformation.UserState != storedUserInformation.UserState)
                                {
                                    storedUserInformation.UserState = newUserInformation.UserState;
                                    hasModifications = true;
                                }
                                
                                // A policy change clears the move-to-folder settings of the stored
                                // user. Because this runs after the copy above, a new folder sent
                                // together with a new policy is cleared as well.
                                if (newUserInformation.PolicyGUID != storedUserInformation.PolicyGUID)
                                {
                                    storedUserInformation.PolicyGUID = newUserInformation.PolicyGUID;
                                    if (storedUserEwsExtendedProperties != null)
                                    {
                                        storedUserEwsExtendedProperties.MoveToFolderID = null;
                                        storedUserEwsExtendedProperties.MoveToFolderParentID = null;
                                    }
                                    else if (storedUserExOleDbExtendedProperties != null)
                                    {
                                        storedUserExOleDbExtendedProperties.MoveToFolderPath = null;
                                    }
                                    hasModifications = true;
                                }

                                if (newUserInformation.SecurityType != storedUserInformation.SecurityType)
                                {
                                    storedUserInformation.SecurityType = newUserInformation.SecurityType;
                                    hasModifications = true;
                                }

                                if (newUserInformation.UsergroupID != storedUserInformation.UsergroupID)
                                {
                                    storedUserInformation.UsergroupID = newUserInformation.UsergroupID;
                                    hasModifications = true;
                                }

                                if (newUserInformation.LanguageID != storedUserInformation.LanguageID)
                                {
                                    storedUserInformation.LanguageID = newUserInformation.LanguageID;
                                    hasModifications = true;
                                }

                                // The stored object itself is changed, so the cache reflects the
                                // new values even before they are stored.
                                if (hasModifications)
                                {
                                    list.Add(storedUserInformation);
                                }
                            }
                        }
                    }

                    if (list.Count != 0)
                    {
                        // Changed users are handed to the data manager with true as the second
                        // argument.
                        ExchangeDataManager.Current.SetUserInformation(list, true);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and the lock is released by the using block, so the
                    // distribution step below still runs.
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
                    }
                }
            }

            // Forwarding happens after the writer lock is released, sends the list as it was
            // received, and happens only when the data manager is distributed.
            if (distributeData && ExchangeDataManager.Current.IsDistributed)
            {
                DistributedEventPool.Current.DistributeCommand(new DistributedEventCommand("USRDIRSETUSERLIST", userList, CommandTypeEnum.ServerAndClients));
            }
        }

        /// <summary>
        /// Adds a user to the local cache.
        /// </summary>
        /// <param name="user"><see cref="IUser"/> to be added.</param>
        protected override void AddUserToCache(IExchangeUser user)
        {
            // Users with an empty ID are never cached.
            using (ReaderWriterLockManager rwlManager = new ReaderWriterLockManager(this._syncObject, ReaderWriterLockTypeEnum.Writer))
            {
                Guid key = user.UniqueID;
                if (key != Guid.Empty)
                {
                    base.AddUserToCacheInternal(user, key);
                    // Retrieve public folder paths if a public folder has been added and the local Exchange server version is 2003 or lower.
                    if (user.UserType == UserTypeEnum.ExoleDBPublicFolder)
                    {
                        // On Exchange2000 and Exchange2003 each added public folder triggers a
                        // full rebuild of the path map. That rebuild also drops cached public
                        // folders the hierarchy does not list.
                        if (this.LocalExchangeServerVersion == ExchangeServerVersionEnum.Exchange2003 || this.LocalExchangeServerVersion == ExchangeServerVersionEnum.Exchange2000)
                        {
                            this.GetPublicFolderPaths(ExchangeConfiguration.PublicFolderWebsiteRootPath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves all the users from the user directory.
        /// </summary>
        /// <param name="updateUserListBasedOnCriteriaUsergroupID">When set to <see cref="Guid.Empty"/> all users are imported according to the criteria filter. When set to a usergroup id then only the users in the specified usergroup are imported according to the criteria filter.</param>
        /// <param name="includeUsersInOtherUsergroups">When set to <see langword="true"/> users in other usergroups with settings inherited from the usergroup in question are imported.</param>
        protected override void RetrieveAllUsers(Guid updateUserListBasedOnCriteriaUsergroupID, Boolean includeUsersInOtherUsergroups)
        {
            try
            {
                // The import and the path or group rebuild run under one writer lock, so readers
                // never see users from a new import mixed with groups or paths from the previous
                // one.
                base.SyncObject.AcquireWriterLock();
                
                base.RetrieveAllUsersInternal(updateUserListBasedOnCriteriaUsergroupID, includeUsersInOtherUsergroups);

                // Only one of the two rebuilds runs. The distribution groups are never refreshed
                // on Exchange2000 or Exchange2003 servers, and the public folder map only on
                // those.
                if (this.LocalExchangeServerVersion == ExchangeServerVersionEnum.Exchange2003 || this.LocalExchangeServerVersion == ExchangeServerVersionEnum.Exchange2000)
                {
                    this.GetPublicFolderPaths(ExchangeConfiguration.PublicFolderWebsiteRootPath);
                }
                else
                {
                    this.RetrieveAllDistributionGroups();
                }
            }
            finally
            {
                base.SyncObject.ReleaseWriterLock();
            }

            // The update event is handed to FireAndForget only after the writer lock is released.
            AsynchroniousInvoke.FireAndForget(delegate
            {
                SolutionEventPool.Current.FireEvent("USERDIRECTORYUPDATED");
            });
        }

        /// <summary>
        /// Performs a lookup for public folder paths and saved them in the dictionary.
        /// </summary>
        /// <param name="rootPath">The path of the folder to do a lookup for.</param>
        private void GetPublicFolderPaths(String rootPath)
        {
            // Empty credentials make the connection open with empty user name and password.
            this.GetPublicFolderPaths(rootPath, String.Empty, String.Empty, String.Empty);
        }

        /// <summary>
        /// Performs a lookup for public folder paths and saved them in the dictionary.
        /// </summary>
        /// <param name="rootPath">The path of the folder to do a lookup for.</param>
        /// <param name="domain">The domain for the ADO connection. (if <see langword="string"/>.Empty, then use Process Identity)</param>
        /// <param name="username">The domain for the ADO connection. (if <see langword="string"/>.Empty, then use Process Identity)</param>
        /// <param name="password">The domain for the ADO connection. (if <see langword="string"/>.Empty, then use Process Identity)</param>
        private void GetPublicFolderPaths(String rootPath, String domain, String username, String password)
        {
            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Information, "GetPublicFolderPaths started ; rootpah=\"" + rootPath + "\"");
            }
            ADODB.Connection myConn = null;
            try
            {
                // The map is emptied before connecting, so a failed connection leaves it empty
                // instead of stale.
                this._publicFolderPaths.Clear();

                myConn = ADOObjectPool.Current.GetConnectionObject();
                ((ADODB._Connection)myConn).Provider = "ExOLEDB.DataSource";
                if (!String.IsNullOrEmpty(domain) && !String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
                {
                    myConn.Open(rootPath, domain + "\\" + username, password, -1);
                }
                else
                {
                    myConn.Open(rootPath, String.Empty, String.Empty, -1);
                }

                this.GetPublicFolderPaths(myConn, rootPath);

                // Remove public folders from cached collection without any URIs
                foreach (Guid uniqueID in new IterationIsolate<Guid>(base._users.Keys))
                {
                    IExchangeUser user = base._users[uniqueID];
                    if (user.UserType == UserTypeEnum.ExoleDBPublicFolder && String.IsNullOrEmpty((user.ExtendedProperties as ExchangeUserExtendedPropertiesExOleDb).PublicFolderPrefixPath))
                    {
                        base.RemoveFromCacheInternal(user, uniqueID);
                    }
                }
            }
            catch (Exception ex)
            {
                // Just log the exception and exit. This is not a fatal error.
                if (ExceptionLog.Enabled)
                {
                    // Logged at the Fatal level but swallowed, so a failed walk does not stop
                    // RetrieveAllUsers or AddUserToCache.
                    ExceptionLog.Publish(new Exception("ExchangeUserDirectory.GetPublicFolderPaths(string,string,string,string) failed", ex), ExceptionLevelEnum.Fatal, false);
                }
            }
            finally
            {
                // The connection is closed on every path, and a second log entry marks the end of
                // the walk.
                ADOHelper.CloseConnection(ref myConn, true);
                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Information, "GetPublicFolderPaths ended");
                }
            }
        }

        /// <summary>
        /// Performs a lookup for public folder paths and saved them in the dictionary.
        /// </summary>
        /// <param name="connection">The connection object to user for the lookup.</param>
        /// <param name="rootPath">The path of the folder to do a lookup for.</param>
        private void GetPublicFolderPaths(ADODB.Connection connection, String rootPath)
        {
            ADODB.Recordset myRS = null;
            ADODB.Fields fields = null;
            try
            {
                // Query the folder hierarchy below the root path
                String query = StringFormatter.SharedInstance.Format("SELECT \"DAV:hassubs\", \"http://schemas.microsoft.com/exchange/publicfolderemailaddress\", \"DAV:href\" FROM SCOPE('hierarchical traversal of \"{0}\"')", rootPath);

                myRS = ADOObjectPool.Current.GetRecordSetObject();
                ((ADODB._Recordset)myRS).Open(query, connection, ADODB.CursorTypeEnum.adOpenForwardOnly, ADODB.LockTypeEnum.adLockReadOnly, -1);
                while (!((ADODB._Recordset)myRS).EOF)
                {
                    fields = ((ADODB._Recordset)myRS).Fields;

                    // Retrieve the e-mail address of the public folder
                    String primarySMTPAddress = ADOHelper.GetString(fields, "http://schemas.microsoft.com/exchange/publicfolderemailaddress");
                    // Retrieve information
                    String href = ADOHelper.GetString(fields, "DAV:href");
                    // Uri has public folders under it?
                    Boolean hasSub = ADOHelper.GetBoolean(fields, "DAV:hassubs");

                    // Rows without an href are skipped. Subfolders are walked before the current
                    // row is mapped, so deeper paths go into the map first.
                    if (!String.IsNullOrEmpty(href))
                    {
                        // Get public folders under it
                        if (hasSub)
                        {
                            this.GetPublicFolderPaths(connection, href);
                        }

                        // Check if Url is a public folder
                        Guid uniqueID;
                        IExchangeUser user;
                        // A folder is mapped only when its e-mail address belongs to a user
                        // already in the cache, found through the address index and then the user
                        // table.
                        if (!String.IsNullOrEmpty(primarySMTPAddress) && base._userEmails.TryGetValue(primarySMTPAddress, out uniqueID) && base._users.TryGetValue(uniqueID, out user))
                        {
                            // Unescape href to avoid %20 in url's
                            href = Functions.UrlDecode(href).ToLowerInvariant();

                            Boolean isHttp = href.StartsWith("http://", StringComparison.InvariantCulture);
                            Boolean isHttps = !isHttp && href.StartsWith("https://", StringComparison.InvariantCulture);
                            if (isHttp || isHttps)
                            {
                                ExchangeUserExtendedPropertiesExOleDb extendedProperties = user.ExtendedProperties as ExchangeUserExtendedPropertiesExOleDb;
                                // The prefix path is the full decoded href, port included. The
                                // pruning step keeps only folders that have this value.
                                extendedProperties.PublicFolderPrefixPath = href;

                                // href is in format: <protocol>://<server>[:<port>]/<directory>/<mailbox>/<whatever>/...
                                // Removing [:<port>]
                                Int32 firstVirgulPos = href.IndexOf(':', 7); //Position after the 6th char (for ://)
                                if (firstVirgulPos != -1)
                                {
                                    Int32 startPos = firstVirgulPos + 1;
                                    if (startPos != href.Length)
                                    {
                                        Char currentChar = href[startPos];
                                        while (currentChar >= '0' && currentChar <= '9') // We handle the port here because we have already removed the starting http://
                                        {
                                            if (++startPos == href.Length)
                                            {
                                                break;
                                            }
                                            currentChar = href[startPos];
                                        }
                                    }
                                    href = href.Remove(firstVirgulPos, startPos - firstVirgulPos);
                                }

                                // Drops the protocol, server and directory segments from the
                                // lowered, port-stripped href, and the remainder becomes the key.
                                // Lookups in GetUserFromPublicFolderPath strip everything up to
                                // "/public folders/" and must produce the same key.
                                Int32 directoryEndPos = href.IndexOf('/', href.IndexOf('/', isHttp ? 7 : 8) + 1);
                                href = href.Substring(directoryEndPos + 1);

                                // Add throws on a key that is already present. The catch below
                                // then logs the error and ends the walk at this level.
                                this._publicFolderPaths.Add(href, uniqueID);
                            }
                        }
                    }

                    ((ADODB._Recordset)myRS).MoveNext();
                }
            }
            catch (Exception ex)
            {
                // Just log the exception and exit. This is not a fatal error.
                if (ExceptionLog.Enabled)
                {
                    // Errors are logged with the path that failed and are not rethrown, so the
                    // caller's walk continues with its next row.
                    ExceptionLog.Publish(new Exception("ExchangeUserDirectory.GetPublicFolderPaths(Connection,string,Dictionary) failed for path \"" + rootPath + "\"", ex), ExceptionLevelEnum.Fatal, false);
                }
            }
            finally
            {
                fields = null;
                // The recordset is closed on every path; the field reference is dropped first.
                ADOHelper.CloseRecordSet(ref myRS, true);
            }
        }

        #endregion
    }
}
