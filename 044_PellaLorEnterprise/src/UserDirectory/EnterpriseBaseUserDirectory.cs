using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.DirectoryServices;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Threading;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Enterprise.Data;
namespace PellaLor.Enterprise.UserDirectory
{
    public abstract class EnterpriseBaseUserDirectory<TUserType> :
            Common.Net.Distributed.ClusterAwareObject,
            IEnterpriseUserDirectory<TUserType>
            where TUserType : IEnterpriseUser
    {
        #region Members

        /// <summary>
        /// the event tag for which events are given when the user list is set
        /// </summary>
        protected const string EVENTTAG_SETUSERLIST = "USRDIRSETUSERLIST";

        /// <summary>
        /// The identifier used in the cluster-aware object
        /// </summary>
        protected static string USERLIST_CLUSTEROBJECTKEY;

        /// <summary>
        /// Locking object for synchronization 
        /// </summary>
        protected volatile IReaderWriterLock _syncObject = new ReaderWriterLock();

        /// <summary>
        /// Contains a list of email-addresses mapped to RecipientID's (Guid). 
        /// This is to speed up such mappings. See the GetUserFromSMTPAddress~ 
        /// method for more information.
        /// </summary>
        protected Dictionary<string, Guid> _userEmails =
            new Dictionary<string, Guid>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// This dictionary is a cache of the users in the database.
        /// The key is the RecipientID.
        /// </summary>
        protected Dictionary<Guid, TUserType> _users =
            new Dictionary<Guid, TUserType>();

        /// <summary>
        /// A list of cached users.
        /// </summary>
        protected PluginUserList _userList = new PluginUserList();

        #endregion

        #region Constructor and Cluster management
        /// <summary>
        /// Base constructor.
        /// </summary>
        protected EnterpriseBaseUserDirectory()
            : base()
        {
            // Publishing the tag before subscribing makes this machine both a sender and a
            // receiver of user-list events across the cluster.
            DistributedEventPool.Current.Publish(EVENTTAG_SETUSERLIST);
            DistributedEventPool.Current.Subscribe(EVENTTAG_SETUSERLIST, SetUserListFired);
            DistributedEventPool.Current.Subscribe("CLEARCACHE", ClearCacheFired);
            // The key is static, so every instance shares it and the last constructed directory's
            // ModuleGUID wins; the static save and delete helpers below tag their data with this
            // key, so they are only meaningful after a directory has been constructed.
            USERLIST_CLUSTEROBJECTKEY = ModuleGUID.ToString("N");
        }

        /// <summary>
        /// Required by the cluster-aware object.
        /// </summary>
        public override string[] ClusterObjectKeys
        {
            get { return new string[] { USERLIST_CLUSTEROBJECTKEY }; }
        }

        /// <summary>
        /// Required by the cluster-aware object, gets called
        /// when a cluster-aware object has been updated elsewhere.
        /// </summary>
        public override void OnClusterObjectUpdateCallback(string clusterObjectKey)
        {
            // The cache is cleared first so that the administration module, when told to refresh,
            // reloads from the updated store and not from stale entries.
            ClearCache();
            // Send a message to the administration module caches
            // that the users have been updated.
            ClusterInvalidateAdministrationModuleCache(clusterObjectKey);
        }
        
        private void SetUserListFired(object sender, EventArgs e)
        {
            // The event arguments are cast through GenericEventArgs<object> to ObjectEventArgs; an
            // argument of any other type makes this line throw a NullReferenceException rather
            // than being ignored.
            object objectResult = ((e as GenericEventArgs<object>) as ObjectEventArgs).Result;
            // Only a PluginUserList payload is applied. It is applied with distribute set to
            // false, so a list received from another machine is not sent back out, which would
            // otherwise bounce between machines.
            if (objectResult is PluginUserList)
                SetUserListInternal(objectResult as PluginUserList, false);

            return;
        }
        #endregion

        #region IEnterpriseUserDirectory Members
        /// <summary>
        /// Gets the lock used to synchronize access to the user directory
        /// </summary>
        public IReaderWriterLock SyncObject
        {
            get { return _syncObject; }
        }

        /// <summary>
        /// Gets the amount of filtered enabled users
        /// </summary>
        public uint FilterEnabledUsers
        {
            get
            {
                // Both counters are computed on every read; reading both properties walks the
                // whole list twice.
                uint filterEnabled, antivirusEnabled;
                GetEnabledUsers(out filterEnabled, out antivirusEnabled);
                return filterEnabled;
            }
        }

        /// <summary>
        /// Gets the amount of antivirus enabled users
        /// </summary>
        public uint AntivirusEnabledUsers
        {
            get
            {
                uint filterEnabled, antivirusEnabled;
                GetEnabledUsers(out filterEnabled, out antivirusEnabled);
                return antivirusEnabled;
            }
        }

        /// <summary>
        /// Gets the enabled users of the filter and antivirus modules.
        /// </summary>
        /// <param name="filterEnabled">the filter enabled users</param>
        /// <param name="antivirusEnabled">the antivirus enabled users</param>
        public void GetEnabledUsers(out uint filterEnabled, out uint antivirusEnabled)
        {
            // Both counters start at zero, so an empty user list yields zero for each.
            filterEnabled = antivirusEnabled = 0;
            // AllUsers is read before the reader lock is taken, so the counts reflect the list
            // reference obtained here even if it is swapped afterwards.
            PluginUserList userList = AllUsers;
            using (ReaderWriterLockManager rwLock =
                new ReaderWriterLockManager(this._syncObject, ReaderWriterLockTypeEnum.ReaderLock))
            {
                // The count is captured once; the reader lock keeps writers that honour it from
                // changing the list while it is walked.
                for (int i = 0, j = userList.Count; i != j; i++)
                {
                    // Entries that are not IEnterpriseUser become null here and make the next line
                    // throw.
                    IEnterpriseUser user = userList[i] as IEnterpriseUser;

                    // A user is counted only when every bit of the flag is set, and the two flags
                    // are tested independently, so one user can raise both counters.
                    if (((int)user.UserState & (int)UserStateEnum.FilterModuleOn) == (int)UserStateEnum.FilterModuleOn)
                        filterEnabled++;

                    if (((int)user.UserState & (int)UserStateEnum.AntivirusModuleOn) == (int)UserStateEnum.AntivirusModuleOn)
                        antivirusEnabled++;
                }
            }
        }

        /// <summary>
        /// Gets the type of the user directory.
        /// </summary>
        /// <value>The type of the user directory.</value>
        public abstract UserDirectoryTypeEnum UserDirectoryType { get; }

        /// <summary>
        /// Gets the user list of this user directory.
        /// </summary>
        public abstract PluginUserList AllUsers { get; }

        /// <summary>
        /// Gets the user list.
        /// </summary>
        public virtual PluginUserList GetUserList()
        {
            PluginUserList clonedUserList;
            using (ReaderWriterLockManager rwLock =
                new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.UpgradeableReaderLock))
            {
                // The clone is taken under the upgradeable reader lock, so callers get a snapshot
                // they can change without touching the cached list.
                clonedUserList = AllUsers.Clone();
            }
            return clonedUserList;
        }

        /// <summary>
        /// Sets the user list.
        /// </summary>
        /// <param name="list"></param>
        public void SetUserList(PluginUserList list)
        {
            // Public callers always distribute, unlike the event handler, which applies a received
            // list locally only.
            SetUserListInternal(list, true);
        }

        /// <summary>
        /// Sets the user list internal.
        /// </summary>
        /// <param name="userList">The user list.</param>
        /// <param name="distribute">if set to <c>true</c>, the method will distribute the user list to the other cluster machines.</param>
        protected abstract void SetUserListInternal(PluginUserList userList, bool distribute);

        /// <summary>
        /// Called when the user source has changed. This will delete
        /// all the existing users.
        /// </summary>
        public void OnUserDirectoryTypeChanged()
        {
            // An upgradeable lock allows only one such holder at a time, so two type changes
            // cannot build delete lists concurrently, while plain readers still proceed.
            using (ReaderWriterLockManager rwLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.UpgradeableReaderLock))
            {
                PluginUserList curList = AllUsers;
                using (ClusterAwareDataList<Guid> list = new ClusterAwareDataList<Guid>(curList.Count, USERLIST_CLUSTEROBJECTKEY))
                {
                    // The foreach casts each entry to EnterpriseUser and throws on any other
                    // type.
                    foreach (EnterpriseUser user in curList)
                    {
                        list.Add(user.UniqueID);
                    }
                    // Listeners are told which IDs are going before the store delete runs, so they
                    // can still act on users that exist.
                    Common.Threading.SolutionEventPool.Current.FireEvent(
                        "USERDIRECTORYDELETEUSERS",
                        new Common.ObjectEventArgs(list.ToArray()));

                    // The list carries the cluster object key, so the delete is tied to this
                    // directory's cluster object.
                    PellaLor.Enterprise.Data.EnterpriseDataManager.Current.DeleteUsers(list, true);

                }
            }
        }

        /// <summary>
        /// Gets a single user by a e-mail as a basic account. This includes the 
        /// catch-all scenario where the e-mail can be a catch-all address.
        /// </summary>
        /// <param name="emailAddr">E-mailadres en principe</param>
        /// <returns>Any user with that basic account</returns>
        public abstract TUserType GetUserFromSMTPAddress(string emailAddr);

        /// <summary>
        /// Gets a single user from an e-mail-address.
        /// </summary>
        /// <param name="emailAddr">E-mail-address in principe</param>
        /// <param name="searchIfNotKnown"></param>
        /// <returns></returns>
        public abstract TUserType GetUserFromSMTPAddress(string emailAddr, bool searchIfNotKnown);

        /// <summary>
        /// Gets a single user by its unique ID.
        /// </summary>
        /// <param name="uniqueUserId">Unique ID van de gewenste gebruiker</param>
        /// <returns>Any user with that unique ID</returns>
        public abstract TUserType GetUserFromUniqueID(Guid uniqueUserId);

        /// <summary>
        /// Gets a single user as specified by the user's unique ID.
        /// </summary>
        /// <param name="uniqueUserId">The user's unique ID</param>
        /// <param name="searchIfNotknown"></param>
        /// <returns>The user with the specified recipient ID</returns>
        public abstract TUserType GetUserFromUniqueID(Guid uniqueUserId, bool searchIfNotknown);

        /// <summary>
        /// Gets a single user as specified by the user's unique ID.
        /// </summary>
        /// <param name="uniqueUserId">The user's unique ID</param>
        /// <param name="searchIfNotknown"></param>
        /// <param name="addToCache"></param>
        /// <returns>The user with the specified recipient ID</returns>
        public abstract TUserType GetUserFromUniqueID(Guid uniqueUserId, bool searchIfNotknown, bool addToCache);

        /// <summary>
        /// Updates the user-list by a specified criteria.
        /// </summary>
        /// <param name="usergroupID"></param>
        /// <param name="includeUsersInOtherUsergroups"></param>
        public abstract void UpdateUserListBasedOnCriteria(Guid usergroupID, bool includeUsersInOtherUsergroups);

        /// <summary>
        /// Gets a list of all users this user directory contains, 
        /// and is currently mail-enabled.
        /// </summary>
        public abstract EnterpriseMailEnabledEntityList MailEnabledEntities { get; }

        /// <summary>
        /// Updates *AspNetMaxHttpCollectionKeys* to protect us against high levels of traffic
        /// The recommended value is 8 for each domain we have defined, therefore we have 
        /// used the amount of unique EmailAddress, plus, just to be safe, add another 100.
        /// Only to be called when a list of users has been fetched. 
        /// If the current value is below the recommended values, recalculate (changing .xml configuration)
        /// </summary>
        protected void UpdateAspNetMaxHttpCollectionKeys()
        {
            // The path is relative to the installation folder; when no web.config exists there,
            // nothing is written.
            string webConfigPath = Path.Combine(Configuration.InstallationPath, "App\\web.config");

            if (Common.IO.FileHelper.FileExists(webConfigPath))
            {
                // Count unique users
                int uniqueUsers = this._userList.Count;

                // Calculate new value with a pad of 100
                int newValue = uniqueUsers * 8 + 100;
                // Current value 
                string currentValue = Configuration.ReadWebConfigAppSettingsValue(webConfigPath, "aspnet:MaxHttpCollectionKeys");

                bool change = false;
                // With no setting present, the default limit is taken as 1000, so a value is
                // written only when the computed limit exceeds it. Example: 112 users give 996 and
                // nothing is written, while 113 give 1004 and the setting is written.
                if (currentValue == null)
                {
                    if (newValue > 1000) change = true;
                }
                else 
                {
                    int CurrentValueInt;
                    // An unparsable value is overwritten. The limit is only ever raised, never
                    // lowered, when the user count drops.
                    if (!int.TryParse(currentValue, out CurrentValueInt) || CurrentValueInt < newValue)
                        change = true;
                }

                if (change)
                {
                    // Invariant culture keeps the number free of group separators whatever the
                    // server locale is.
                    Configuration.WriteWebConfigAppSettingsValue(webConfigPath, "aspnet:MaxHttpCollectionKeys", newValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }

            }
            return;
        }
        #endregion

        #region IModule Members

        /// <summary>
        /// Gets a description of the module
        /// </summary>
        /// <param name="languageID">The language of the description</param>
        /// <returns></returns>
        public abstract string GetModuleDescription(int languageID);

        /// <summary>
        /// Gets the name of the module.
        /// </summary>
        /// <param name="languageID">The language of the description</param>
        /// <returns></returns>
        public abstract string GetModuleFullName(int languageID);

        /// <summary>
        /// Gets the GUID of the module.
        /// </summary>
        public abstract Guid ModuleGUID { get; }

        /// <summary>
        /// Log the user into the module
        /// </summary>
        /// <param name="logonInfo">Information about the logon method</param>
        /// <returns>object containing rights and user information</returns>
        public abstract LogonUserInformationUserInfo Login(LogonUserInformationLogonInfo logonInfo);

        #endregion

        #region Cache management

        /// <summary>
        /// Clears the internal cache
        /// </summary>
        public abstract void ClearCache();


        /// <summary>
        /// Handles the <see cref="E:ClearCacheFired"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ClearCacheFired(object sender, EventArgs e)
        {
            ClearCache();
        }

        #endregion

        /// <summary>
        /// Handles saving a user to store, making sure the cluster management is taken care of as well.
        /// </summary>
        /// <param name="user">The user.</param>
        public static void SaveUserToStore(TUserType user)
        {
            // Wrapping the user with the cluster key lets the data layer notify other machines,
            // which then run OnClusterObjectUpdateCallback.
            EnterpriseDataManager.Current.SetUserInformation(
                new Common.Data.ClusterAwareData<TUserType>(user, USERLIST_CLUSTEROBJECTKEY));
        }
        /// <summary>
        /// Handles saving a user to store, making sure the cluster management is taken care of as well.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="reloadUserCache">Indicates whether the users after saving this should be fetched again, updating the cache.</param>
        public static void SaveUserToStore(TUserType user, bool reloadUserCache)
        {
            EnterpriseDataManager.Current.SetUserInformation(
                new Common.Data.ClusterAwareData<TUserType>(user, USERLIST_CLUSTEROBJECTKEY), reloadUserCache);
        }

        /// <summary>
        /// Deletes the user from store.
        /// </summary>
        /// <param name="uniqueUserID">The unique user ID.</param>
        public static void DeleteUserFromStore(Guid uniqueUserID)
        {
            // The delete is wrapped with the same cluster key, so other machines clear their
            // caches just as they do for saves.
            EnterpriseDataManager.Current.DeleteUser(
                new Common.Data.ClusterAwareData<Guid>(uniqueUserID, USERLIST_CLUSTEROBJECTKEY));
        }

        protected override void Dispose(bool disposing)
        {
            // The base class is disposed before the lock is released, so base cleanup still finds
            // a working lock.
            base.Dispose(disposing);
            // The null check and the reset make repeated Dispose calls harmless; after disposal,
            // SyncObject returns null.
            if (_syncObject != null)
            {
                _syncObject.Dispose();
                _syncObject = null;
            }
        }
    }
}
