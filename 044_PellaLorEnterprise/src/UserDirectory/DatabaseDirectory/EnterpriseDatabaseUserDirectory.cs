/*
 * Keeps an in-memory cache of database-backed users, indexed by unique ID, by SMTP address and as
 * a plain list, and serves lookups, logins and mail-enabled entity lists from it. The constructor
 * fills the cache through RetrieveAllUsers. ClearCache empties it and clears UseCachedValues,
 * after which AllUsers, Login, MailEnabledEntities and GetUserFromSMTPAddress reload everything on
 * their next call. GetUserFromUniqueID falls back to the database for unknown IDs and adds what it
 * finds to all three structures. SetUserListInternal applies an incoming list of changed, merged
 * and deleted users to the database, fires directory events, and then drops the cache so it is
 * rebuilt lazily. Lookups take a reader lock on the sync object, and every cache change takes a
 * writer lock.
 */
#region

using System;
using System.Collections.Generic;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Security;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Data;
using System.Text;
#endregion

namespace PellaLor.Enterprise.UserDirectory.DatabaseDirectory
{
    /// <summary>
    /// Generic over the concrete database user type. The cache fields _users, _userEmails and
    /// _userList are not declared here and come from the base class.
    /// </summary>
    public abstract class EnterpriseDatabaseUserDirectory<TUserType> : EnterpriseBaseUserDirectory<TUserType> where TUserType : IEnterpriseDatabaseUser
    {
        #region Constructors (1) 

        /// <summary>
        /// Fills the cache when the object is built, so a new instance already holds every user in
        /// the database. If Configuration.ShutdownFlag is set, it starts empty with UseCachedValues
        /// false.
        /// </summary>
        protected EnterpriseDatabaseUserDirectory()
        {
            RetrieveAllUsers();
        }

        #endregion Constructors 

        #region Methods (10) 

        // Public Methods (10) 

        public static string EncryptPassword(string password)
        {
            // Returns a one-way SHA-256 hash from Hashing.SHA256Hash, not a reversible encryption.
            return Hashing.SHA256Hash(password);
        }

        /// <summary>
        /// Always throws NotImplementedException, so callers must not use this call with this
        /// directory type.
        /// </summary>
        public override void UpdateUserListBasedOnCriteria(Guid usergroupID, bool includeUsersInOtherUsergroups)
        {
            throw new NotImplementedException("This feature is not available in Database User Directory ; no point in implementing it");
        }

        // Protected Methods (3) 

        private bool _useCachedValues;
        /// <summary>
        /// True once RetrieveAllUsers has finished a load, and set back to false by ClearCache.
        /// Callers test it once without a lock and again under the writer lock, so that only the
        /// first of several concurrent callers does the reload.
        /// </summary>
        private bool UseCachedValues
        {
            get { return _useCachedValues; }
            set { _useCachedValues = value; }
        }

        protected void RetrieveAllUsers()
        {
            // During shutdown nothing is loaded and UseCachedValues keeps its current value.
            if (!Configuration.ShutdownFlag)
            {
                using (ReaderWriterLockManager rwlock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
                {
                    // Only the IDs are fetched in bulk. Each user is then loaded one at a time
                    // through GetUserFromUniqueID with search and caching on, which also registers
                    // its primary and secondary SMTP addresses.
                    List<Guid> uids = (EnterpriseDataManager.Current).GetAllUserUniqueIDs();
                    foreach (Guid id in uids)
                    {
                        // Guid.Empty is skipped, and IDs already in _users are not loaded again,
                        // so running this on a partly filled cache only adds the missing users.
                        if ((id != Guid.Empty) && (!_users.ContainsKey(id)))
                            this.GetUserFromUniqueID(id, true, true);//this will take care of SMTPAddresses too
                    }

                    UpdateAspNetMaxHttpCollectionKeys();
                    UseCachedValues = true;
                }
            }
        }


        #endregion Methods 

        #region Overloads (1) 

        public override UserDirectoryTypeEnum UserDirectoryType
        {
            get
            {
                return UserDirectoryTypeEnum.DatabaseDirectory;
            }
        }

        public override PluginUserList AllUsers
        {
            get
            {
                // Takes the writer lock even when the cache is current, because it may have to
                // clear and reload it.
                using (ReaderWriterLockManager rwlock = new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.WriterLock))
                {
                    if (!UseCachedValues)
                    {
                        ClearCache();
                        RetrieveAllUsers();
                    }
                }                

                // Returns the live cached list rather than a copy; MailEnabledEntities, by
                // contrast, builds a snapshot.
                return _userList;
            }
        }

        public override TUserType GetUserFromSMTPAddress(string emailAddr)
        {
            // Passes searchIfNotKnown as false.
            return GetUserFromSMTPAddress(emailAddr, false);

        }

        public override TUserType GetUserFromSMTPAddress(string emailAddr, bool searchIfNotKnown)
        {


            // Double-checked: the unlocked test skips the writer lock in the common case, and the
            // locked re-test stops a second thread from reloading after the first one has
            // finished.
            if (!UseCachedValues)
            {
                using(ReaderWriterLockManager rwlock=new ReaderWriterLockManager(_syncObject,ReaderWriterLockTypeEnum.WriterLock))
                {
                    if(!UseCachedValues)
                        RetrieveAllUsers();
                }
                
            }

            using (ReaderWriterLockManager rwlock = new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.ReaderLock))
            {       
                // The lookup has two steps: address to unique ID through _userEmails, then ID to
                // user through _users. An address that is not registered gives default(TUserType),
                // which is null for reference types.
                if (_userEmails.ContainsKey(emailAddr))
                    return _users[_userEmails[emailAddr]];
                            
                return default(TUserType);
            }
            
        }

        public override TUserType GetUserFromUniqueID(Guid uniqueUserId)
        {
            // Both flags default to true, so a cache miss goes to the database and the result is
            // cached.
            return (GetUserFromUniqueID(uniqueUserId, true, true));
        }

        public override TUserType GetUserFromUniqueID(Guid uniqueUserId, bool searchIfNotknown)
        {
            return (GetUserFromUniqueID(uniqueUserId, searchIfNotknown, true));
        }

        /// <summary>
        /// First looks in the cache under a reader lock. On a miss, and only if searchIfNotknown is
        /// set, it loads the user through GetDatabaseUserByUniqueID. With addToCache, the loaded
        /// user is registered under its ID, under every SMTP address and in the list. The loaded
        /// user is returned even when addToCache is false, so the call (id, true, false) goes to
        /// the database every time.
        /// </summary>
        public override TUserType GetUserFromUniqueID(Guid uniqueUserId, bool searchIfNotknown, bool addToCache)
        {
            TUserType user;
            using (
                    ReaderWriterLockManager rwlock = new ReaderWriterLockManager(_syncObject,
                                                                               ReaderWriterLockTypeEnum.ReaderLock))
            {

                // The reader lock is released before the database call, so the slow lookup does
                // not block other readers.
                if (_users.ContainsKey(uniqueUserId)) return _users[uniqueUserId];
            }

            if (searchIfNotknown)
            {
                if ((EnterpriseDataManager.Current).GetDatabaseUserByUniqueID(uniqueUserId, out user))
                {
                    if (addToCache)
                    {
                        using (ReaderWriterLockManager rwlock = new ReaderWriterLockManager(_syncObject, ReaderWriterLockTypeEnum.WriterLock))
                        {
                            // Checks again under the writer lock, because another thread may have
                            // cached the same ID between the reader lock and this point. In that
                            // case the instance already cached is returned and the one just loaded
                            // is discarded.
                            if (_users.ContainsKey(uniqueUserId)) return _users[uniqueUserId];
                            _users.Add(uniqueUserId, user);
                            _userEmails.Add(user.PrimarySMTPAddress, uniqueUserId);
                            foreach (string add in user.SecondarySMTPAddresses)
                            {
                                _userEmails.Add(add, uniqueUserId);
                            }
                            _userList.Add(user);
                        }
                    }
                }
                // Reached both on success and when the database lookup fails. On failure it
                // returns whatever GetDatabaseUserByUniqueID left in the out parameter.
                return user;
            }
            return default(TUserType);
        }


        /// <summary>
        /// Returns null for a null loginInfo, an unknown username or a wrong password, with nothing
        /// to tell these cases apart. On success it returns the user's ID, username, security type,
        /// usergroup and language.
        /// </summary>
        public override LogonUserInformationUserInfo Login(LogonUserInformationLogonInfo loginInfo)
        {
            if (loginInfo != null)
            {
                if (!UseCachedValues)
                {
                    using (ReaderWriterLockManager rwlock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
                    {
                        if (!UseCachedValues)
                        {
                            ClearCache();
                            RetrieveAllUsers();
                        }
                    }

                }



                string username = loginInfo.Username;
                string password = loginInfo.Password;
                // When Encrypted is set, the username and password each arrive public-key
                // encrypted and are decrypted separately. Empty values are passed through
                // unchanged.
                if (loginInfo.Encrypted)
                {
                    if (!string.IsNullOrEmpty(username))
                        username = Cryptography.PublicKeyDecryptString(username);

                    if (!string.IsNullOrEmpty(password))
                        password = Cryptography.PublicKeyDecryptString(password);

                }
                // Whitespace is trimmed after decryption, so " admin " matches the stored username
                // "admin".
                username = username.Trim();
                password = password.Trim();

                // A non-empty UsergroupID restricts the search to that group; Guid.Empty searches
                // every group.
                TUserType tmp = GetUserFromUsername(username, loginInfo.UsergroupID);
                if (!Functions.IsNull(tmp))
                {
                    if (tmp.ValidatePassword(password))
                    {
                        return new LogonUserInformationUserInfo(tmp.UniqueID, null, tmp.Username,tmp.SecurityType, tmp.UsergroupID, tmp.LanguageID);
                    }
                }
            }
            return null;
        }

        public override EnterpriseMailEnabledEntityList MailEnabledEntities
        {
            get
            {
                try
                {
                    // Uses an explicit acquire with a release in finally rather than the lock
                    // manager, so the lock is released on every exit path.
                    SyncObject.AcquireWriterLock();
                    if (!UseCachedValues)
                    {
                        ClearCache();

                        RetrieveAllUsers();

                        UseCachedValues = true;
                    }

                    // Copies into a new list sized to the user count. The caller gets its own list
                    // that later cache changes do not alter, although the user objects in it are
                    // shared with the cache.
                    EnterpriseMailEnabledEntityList returnList = new EnterpriseMailEnabledEntityList(_userList.Count);
                    foreach (IPluginUser user in _userList)
                        returnList.Add(user);

                    return returnList;
                }
                finally 
                {
                    SyncObject.ReleaseWriterLock();
                }
            }
        }
        /// <summary>
        /// Linear scan of _userList that returns the first match and compares usernames without
        /// regard to case. For example, with "admin" in two usergroups and usergroupID Guid.Empty,
        /// the one earlier in the list is returned.
        /// </summary>
        private TUserType GetUserFromUsername(string username, Guid usergroupID)
        {
            TUserType user;
            using (ReaderWriterLockManager rwlock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
            {

                foreach (IPluginUser puser in _userList)
                {
                    user = (TUserType)puser;
                    if ((usergroupID == Guid.Empty) || (user.UsergroupID == usergroupID))
                    {
                        if (Functions.StringCompareIgnoreCase(username, user.Username))
                            return user;
                    }
                }
            }

            return default(TUserType);
        }
        

        /// <summary>
        /// Applies an incoming change list in one pass under the writer lock. Each entry is
        /// classified as a deletion, an SMTP-only user to be merged, the target of a merge, or an
        /// ordinary update, and the outcomes are written to the database in batches afterwards. Any
        /// exception is logged and swallowed, including an InvalidCastException from an entry that
        /// is not TUserType. Entries after it are not processed, and the lock is still released.
        /// </summary>
        protected override void SetUserListInternal(PluginUserList userList, bool distribute)
        {
            // A null or empty list logs a warning and returns before the lock is taken.
            if (userList == null)
            {
                if (ExceptionLog.Enabled) ExceptionLog.Publish("Exiting SetUserList due to null data", ExceptionLevelEnum.Warning);
                return;
            }

            int userCount = userList.Count;
            if (userCount == 0)
            {
                if(ExceptionLog.Enabled)ExceptionLog.Publish("Exiting SetUserList due to 0 length data", ExceptionLevelEnum.Warning);
                return;
            }

            try
            {
                SyncObject.AcquireWriterLock();
                bool atLeastOneChanged = false;


                bool mergeOperation = false;
                Guid newMergedUserID = Guid.Empty;

                // Collects the IDs of the SMTP-only users being merged. The merged user's ID is
                // inserted in front of them later.
                List<Guid> combinedUserIDList = new List<Guid>(userCount);//combined operations need the gui to update their displays afterwards
                ClusterAwareDataList<Guid> usersForDeletion = new ClusterAwareDataList<Guid>(userCount, USERLIST_CLUSTEROBJECTKEY);

                //if the directory page entities need to have their sorting changes, they need to be tracked
                ClusterAwareDataList<TUserType> usersForUpdate = new ClusterAwareDataList<TUserType>(userCount, USERLIST_CLUSTEROBJECTKEY);

                // Collects the addresses of the SMTP-only users, each prefixed with ';'.
                StringBuilder secondarySMTPAddresses = new StringBuilder(128);

                TUserType mergingUser = default(TUserType);

                for (int i = 0; i != userCount; i++)
                {//Parse updated list.
                    TUserType userDostuff = (TUserType)userList[i];
                    // Null entries and entries with a Guid.Empty ID are skipped without a log
                    // entry.
                    if (!Functions.IsNull(userDostuff))
                    {
                        if (userDostuff.UniqueID != Guid.Empty)
                        {
                            // This overload searches the database and caches the result on a miss,
                            // so "unknown" below means the ID is in neither the cache nor the
                            // database.
                            TUserType user = GetUserFromUniqueID(userDostuff.UniqueID);
                            if (!Functions.IsNull(user))
                            {
                                //know about this user
                                //is the it a "removed entry"?
                                if ((userDostuff.UserType == UserTypeEnum.Empty) || (((userDostuff.UpdateType & SolutionUserUpdateTypeEnum.Deleted) == SolutionUserUpdateTypeEnum.Deleted)))
                                {
                                    usersForDeletion.Add(userDostuff.UniqueID);//add to removal list
                                }
                                else //this is a user that we either need to merge, or update
                                {
                                    if (userDostuff.UserType == UserTypeEnum.SMTPEmailOnly)
                                    {//this user needs to be merged with an existing one; its SMTP addresses are collected for the merged user
                                        combinedUserIDList.Add(userDostuff.UniqueID);
                                        //merge this data
                                        secondarySMTPAddresses.Append(';');
                                        secondarySMTPAddresses.Append(userDostuff.PrimarySMTPAddress);
                                        if (userDostuff.SecondarySMTPAddresses.Length > 0)
                                            foreach (string address in userDostuff.SecondarySMTPAddresses)
                                            {
                                                secondarySMTPAddresses.Append(';');
                                                secondarySMTPAddresses.Append(address);
                                            }

                                        // Rewriting the incoming entry to Empty is what puts this
                                        // ID on the deletion list in the recursive pass after the
                                        // merge.
                                        userDostuff.UserType = UserTypeEnum.Empty;//change to nonexistant, so that the calling directory sees the change

                                    }
                                    else if (userDostuff.UserType == UserTypeEnum.MergeResult)
                                    {//this user is the result of the merge
                                        newMergedUserID = userDostuff.UniqueID;
                                        mergeOperation = true;
                                        // mergingUser is the cached instance, not the incoming
                                        // entry, and it is this instance that receives the
                                        // collected addresses.
                                        mergingUser = user; //merged user -> will result in UPDATING on the data!
                                        // Rewritten to MergeResultConfirmed so that the recursive
                                        // pass skips this entry.
                                        userDostuff.UserType = UserTypeEnum.MergeResultConfirmed;//change to normal, so that the calling directory sees the change
                                    }
                                    else if (userDostuff.UserType != UserTypeEnum.MergeResultConfirmed)
                                    {//normal user update!
                                        // Every field that differs is copied from the incoming
                                        // entry onto the cached user object itself, so the cache
                                        // shows the change before the database write.
                                        bool monitorUser = false; //should we update the monitor when all is done
                                        if (userDostuff.UserState != user.UserState)
                                        {
                                            user.UserState = userDostuff.UserState;
                                            monitorUser = true;
                                        }
                                        if (userDostuff.PolicyGUID != user.PolicyGUID)
                                        {
                                            user.PolicyGUID = userDostuff.PolicyGUID;
                                            monitorUser = true;
                                        }

                                        if (userDostuff.SecurityType != user.SecurityType)
                                        {
                                            user.SecurityType = userDostuff.SecurityType;
                                            monitorUser = true;
                                        }

                                        if (userDostuff.UsergroupID != user.UsergroupID)
                                        {
                                            user.UsergroupID = userDostuff.UsergroupID;
                                            monitorUser = true;
                                        }

                                        if (userDostuff.LanguageID != user.LanguageID)
                                        {
                                            user.LanguageID = userDostuff.LanguageID;
                                            monitorUser = true;
                                        }

                                        if (user.Password != userDostuff.Password)
                                        {
                                            user.Password = userDostuff.Password;
                                            monitorUser = true;
                                        }

                                        if (user.Username != userDostuff.Username)
                                        {
                                            user.Username = userDostuff.Username;
                                            monitorUser = true;
                                        }

                                        if (user.Name != userDostuff.Name)
                                        {

                                            user.Name = userDostuff.Name;
                                            monitorUser = true;
                                        }

                                        if (user.PrimarySMTPAddress != userDostuff.PrimarySMTPAddress)
                                        {
                                            user.PrimarySMTPAddress = userDostuff.PrimarySMTPAddress;
                                            monitorUser = true;
                                        }

                                        //the secondary ones are the trickier ones.
                                        string[] newSecondaryAddresses = userDostuff.SecondarySMTPAddresses;
                                        List<string> oldSecondaryAddresses = new List<string>(user.SecondarySMTPAddresses);

                                        // The comparison ignores order. Old [a, b] against new [b,
                                        // a] counts as unchanged. New [a, c] has the same length,
                                        // but c is missing from the old list, so the whole array
                                        // is replaced.
                                        if (newSecondaryAddresses.Length != oldSecondaryAddresses.Count)
                                        {
                                            user.SecondarySMTPAddresses = newSecondaryAddresses;
                                            monitorUser = true;
                                        }
                                        else
                                            foreach (string addr in newSecondaryAddresses)
                                            {
                                                if (!oldSecondaryAddresses.Contains(addr))
                                                {
                                                    user.SecondarySMTPAddresses = newSecondaryAddresses;
                                                    monitorUser = true;
                                                    break;
                                                }
                                            }

                                        //now do we update the user cache
                                        if (monitorUser)
                                        {
                                            //add to collection to save off at the end
                                            usersForUpdate.Add(user);
                                            atLeastOneChanged = true;
                                            // The change event fires for each user as soon as it
                                            // is detected, before the batched database write.
                                            SolutionEventPool.Current.FireEvent("USERDIRECTORYCHANGEUSER", new ObjectEventArgs(user));
                                        }


                                    }
                                }

                            }
                            else //unknown user update
                            {
                                // An unknown user is treated as new and queued for the batched
                                // write as given. If it is marked Empty or Deleted it is ignored.
                                if ((userDostuff.UserType != UserTypeEnum.Empty) && ((userDostuff.UpdateType & SolutionUserUpdateTypeEnum.Deleted) != SolutionUserUpdateTypeEnum.Deleted))
                                {
                                    user = userDostuff;
                                    usersForUpdate.Add(user);
                                    atLeastOneChanged = true;
                                }
                            }
                        }

                    }

                }

                //do user updates in a single block operation in SQL
                if (usersForUpdate.Count > 0)
                {
                    (EnterpriseDataManager.Current).UpdateDatabaseUserList(usersForUpdate, false);

                }

                

                {//scoping/critical section

                    // Only set when a MergeResult entry was seen in this pass.
                    if (mergeOperation)
                    {
                        // Each address was prefixed with ';', which leaves an empty first piece
                        // that RemoveEmptyEntries drops. For example, ";x@a;y@a" gives [x@a, y@a].
                        string[] addresses = secondarySMTPAddresses.ToString().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                        // The new array holds the merging user's existing secondary addresses
                        // followed by the collected ones; duplicates are kept.
                        string[] tmp = new string[mergingUser.SecondarySMTPAddresses.Length + addresses.Length];
                        mergingUser.SecondarySMTPAddresses.CopyTo(tmp, 0);
                        addresses.CopyTo(tmp, mergingUser.SecondarySMTPAddresses.Length);

                        mergingUser.SecondarySMTPAddresses = tmp;
                        // Saved on its own, outside the batched update above.
                        mergingUser.SaveToStore(false);
                        atLeastOneChanged = true;

                        // The event receives the merged user's ID first, followed by the IDs of
                        // the SMTP-only users folded into it.
                        combinedUserIDList.Insert(0, newMergedUserID);
                        SolutionEventPool.Current.FireEvent("USERDIRECTORYMERGEUSERS", new ObjectEventArgs(combinedUserIDList));//replace SMTP user input with real users
                        // Runs the same list again now that its entries have been rewritten:
                        // SMTP-only entries are Empty and go to deletion, and the merge result is
                        // MergeResultConfirmed and is skipped. For example, [A SMTP-only with x@a,
                        // B MergeResult] gives B the address x@a, fires the event with [B, A], and
                        // the second pass deletes A and runs its own reload and ClearCache.
                        SetUserListInternal(userList, true);

                    }

                    // Holds the deletions found in this pass only; the SMTP-only users of a merge
                    // are deleted by the recursive call.
                    if (usersForDeletion.Count > 0)
                    {
                        (EnterpriseDataManager.Current).DeleteUsers(usersForDeletion, false);
                        SolutionEventPool.Current.FireEvent("USERDIRECTORYDELETEUSERS", new ObjectEventArgs(usersForDeletion.ToArray()));
                        atLeastOneChanged = true;
                    }

                    // Reloads the data manager's user cache, then empties this directory's cache
                    // and clears UseCachedValues, so the next read rebuilds it from the database.
                    if (atLeastOneChanged)
                    {
                        (EnterpriseDataManager.Current).ReloadUserCache();
                        ClearCache();
                    }
                }

            }
            catch (Exception ex)
            {

                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
            }
            finally
            {
                SyncObject.ReleaseWriterLock();
            }
        }



        public override string GetModuleDescription(int languageID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override string GetModuleFullName(int languageID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override Guid ModuleGUID
        {
            // Returns the same fixed identifier on every call.
            get { return new Guid("{5BE1000F-0ED4-4030-8C93-2070C8373512}"); }
        }

        /// <summary>
        /// Empties all three lookup structures together, so the ID, address and list views never
        /// disagree. Clearing UseCachedValues makes the cache-checking readers reload on their next
        /// call.
        /// </summary>
        public override void ClearCache()
        {

            using (ReaderWriterLockManager rwlock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                _userEmails.Clear();
                _users.Clear();
                _userList.Clear();
                UseCachedValues = false;
            }
        }
        #endregion Overloads 
    }


    // used for generic arguments where the generic type
    // cannot match the default IUserDirectorySettings
    public class EnterpriseDatabaseUserDirectorySettingsProvider<TUserType> : ExDisposable,IEnterpriseUserDirectorySettingsProvider where TUserType : IEnterpriseUser
    {
        protected EnterpriseDatabaseUserDirectorySettingsProvider()
        {
        }

        #region IUserDirectorySettings Members

        /// <summary>
        /// The getter always returns null and the setter discards the value it is given.
        /// </summary>
        public IEnterpriseUserDirectorySettings Current
        {
            get
            {
                return null;
            }
            set
            {
                
            }
        }

        #endregion
        #region ISingleton Members

        public PellaLor.Common.Datatypes.SingletonDisposeStrategyEnum DisposeStrategy => PellaLor.Common.Datatypes.SingletonDisposeStrategyEnum.Throw;
        #endregion

        #region ExDisposable Members

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            
        }

        #endregion
    }
}
