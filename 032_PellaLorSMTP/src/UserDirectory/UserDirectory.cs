/*
 * Keeps a thread-guarded cache of users that concrete user directories fill through abstract
 * callbacks, all under the SyncObject reader/writer lock. Lookups by address or unique id first
 * test UseCachedValues and rebuild the cache when it is false. User lists arrive through
 * SetUserList or a solution event and are reconciled against the cached users: changed fields are
 * copied, users are deleted from the data store, database users are merged into one target, and
 * change, delete and merge events are fired. Any change makes the data manager reload its cache
 * and clears this one, so the next access rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Runtime.Serialization;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.SMTP.Data;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.Diagnostics;

namespace PellaLor.SMTP.UserDirectory
{
    public abstract class UserDirectory: IPluginModule, IUserDirectory
    {
        
        /// <summary>
        /// Event name subscribed in the constructor; a PluginUserList delivered under it is applied
        /// by SetUserListFired.
        /// </summary>
        private const string EVENTTAG_SETUSERLIST = "USRDIRSETUSERLIST"; 

        #region Abstract methods

        public abstract Type UserDirectoryAdministrationDialog
        {
            get;
        }

        /// <summary>
        /// Read by SetUserListInternal: only an ActiveDirectory directory asks GetUserFromUniqueID
        /// to search for ids it does not know yet.
        /// </summary>
        public abstract UserDirectoryTypeEnum UserDirectoryType
        {
            get;
        }

        #endregion

        #region Protected members

        /// <summary>
        /// Maps each primary and secondary SMTP address to the owning user's unique id; filled by
        /// AddUserToCache and searched by GetUser.
        /// </summary>
        protected Dictionary<string, Guid> _userEmails;
        /// <summary>
        /// Cached users keyed by unique id; kept in step with _userEmails and _userList by
        /// AddUserToCache and ClearCache.
        /// </summary>
        protected Dictionary<Guid, ISMTPUser> _users;

        /// <summary>
        /// The same cached users as a list; AllUsers hands out this instance itself, while
        /// GetUserList hands out a clone.
        /// </summary>
        protected PluginUserList _userList;
        #endregion

        public UserDirectory()
        {
            // the cache of the users by id and address, and its lock, which a thread that holds it takes again (AllUsers
            // retrieves the users under it)
            SyncObject = new MonitorReaderWriterLock();
            _userEmails = new Dictionary<string, Guid>();
            _users = new Dictionary<Guid, ISMTPUser>();
            _userList = new PluginUserList();

            // Both handlers stay subscribed for the life of the object; nothing in this class
            // unsubscribes them, not even Dispose.
            EventPool pool = SolutionEventPool.Current;
            pool.Subscribe("USERLOGGEDIN", new EventHandler(UserLoggedIn));
            pool.Subscribe(EVENTTAG_SETUSERLIST, new EventHandler(SetUserListFired));
        }

        #region Abstract methods

        public abstract string GetModuleDescription(int languageID);
        public abstract string GetModuleFullName(int languageID);
        public abstract Guid ModuleGUID
        {
            get;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Every lookup tests this flag, and false triggers a full reload; ClearCache sets it
        /// false, and so does AddUserToCache when it misses.
        /// </summary>
        protected abstract bool UseCachedValues
        {
            get;
            set;
        }
        
        /// <summary>
        /// Only called through RetrieveAllUsers, which holds the write lock around it.
        /// </summary>
        protected abstract void RetrieveAllUsersCallback();
        
        /// <summary>
        /// Called from GetUserFromUniqueID while the read lock is held.
        /// </summary>
        protected abstract ISMTPUser GetUserFromUniqueIDCallback(Guid uniqueID, bool searchIfNotknown, bool addToCache);
        
        /// <summary>
        /// Called from GetUserFromEmailAddress while the read lock is held.
        /// </summary>
        protected abstract ISMTPUser GetUserFromEmailAddressCallback(string emailAddr);

        public abstract LogonUserInformationEx Login(LogonUserInformationEx loginInfo);
        
        #endregion

        #region Destructor

        ~UserDirectory()
        {
            // Passes false, so the finalizer only drops the collection references and does not
            // take the lock to clear them.
            Dispose(false);
        }
        
        #endregion

        #region Public properties

        public uint FilterEnabledUsers
        {
            get
            {
                // Goes through AllUsers, so reading this count can trigger a full reload of the
                // cache.
                return AllUsers.FilterEnabledUsers;
            }
        }

        public uint AntivirusEnabledUsers
        {
            get
            {
                return AllUsers.AntivirusEnabledUsers;
            }
        }

        public PluginUserList AllUsers
        {
            get
            {
                // Double-checked test: the unlocked check keeps the common path free of the write
                // lock, and the second check inside the lock skips a reload another thread has
                // already done.
                if (!this.UseCachedValues)
                    using (ReaderWriterLockManager rwLockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
                    {
                        // Hashtables may have been cleared byt another thread..
                        if (!this.UseCachedValues)
                        {
                            ClearCache();

                            // A successful retrieval sets the flag when it finishes, so a
                            // concurrent reader never sees it set over a half-filled cache.
                            RetrieveAllUsers();
                        }
                    }
                // Returned outside the lock, so callers get the live list that later clears and
                // reloads will change; GetUserList should be used for a stable copy.
                return _userList;
            }
        }

        #endregion

        #region Protected methods
        

        public virtual void UpdateUserListBasedOnCriteria(Guid usergroupID)
        {
        }

        public virtual void OnUserDirectoryTypeChanged()
        {
            // The write lock is held across listing the users, firing the event and deleting, so
            // no reload or SetUserList runs in between.
            using (ReaderWriterLockManager rwLockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
            {
                PluginUserList userList = AllUsers;
                List<Guid> delIdValues = new List<Guid>(userList.Count);
                foreach(ISMTPUser user in userList)
                    delIdValues.Add(user.UniqueID);

                EventPool pool = SolutionEventPool.Current;
                // Listeners get the ids as a Guid[] before the data store deletion runs; the store
                // is then called with true, unlike the false used in SetUserListInternal.
                pool.FireEvent("USERDIRECTORYDELETEUSERS", new ObjectEventArgs(delIdValues.ToArray()));
                SMTPDataManager.Current.DeleteUsers(delIdValues, true);                
            }
        }

        public PluginUserList GetUserList()
        {
            PluginUserList userList;
            using (ReaderWriterLockManager rwLockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
            {
                // The clone is taken under the write lock, so it cannot catch the list halfway
                // through a ClearCache or reload.
                userList = AllUsers.Clone();
            }
            return userList;
        }
        
        public void SetUserList(PluginUserList list)
        {
            SetUserListInternal(list, true);
        }
            
        private void SetUserListInternal(PluginUserList list, bool distributeData)
        {
            // A null or empty list is only traced and returns before any lock is taken, so nothing
            // changes and no event fires.
            if (list == null || list.Count == 0)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish("Exiting SetUserList due to null or 0 data", ExceptionLevelEnum.Trace);
                return;
            }
            using (ReaderWriterLockManager rwLockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
            {
                try
                {
                    EventPool pool = SolutionEventPool.Current;
                    bool usersChangedFlag = false;
                    bool thisChanged = false;
                    bool bMerge = false;
                    Guid mergeId = Guid.Empty;
                    // Ids of the database users whose addresses are folded into the merge target;
                    // sent with the merge event, with the target id put first.
                    List<Guid> mergGroups = new List<Guid>(list.Count);

                    List<Guid> delIdValues = new List<Guid>(list.Count);
                    List<ISMTPUser> updUserValues = new List<ISMTPUser>(list.Count);

                    // Collects the merged users' addresses as ";addr;addr…", which is split again
                    // once the loop ends.
                    StringBuilder sb = new StringBuilder(128);
                    ISMTPUser mergeUser = null;
                    ISMTPUser userDst = null;

                    // The elements of the given list are changed in place (their UserType), which
                    // the recursive second pass after a merge relies on.
                    for (int i = 0, cnt = list.Count; i != cnt; i++)
                    {
                        ISMTPUser userSrc = list[i] as ISMTPUser;
                        // Entries that are not ISMTPUser or that carry an empty unique id are
                        // skipped.
                        if (userSrc != null && userSrc.UniqueID != Guid.Empty)
                        {
                            // Loads the matching cached user, adding it to the cache; unknown ids
                            // are searched for only when this directory is ActiveDirectory.
                            userDst = GetUserFromUniqueID(userSrc.UniqueID, (UserDirectoryType == UserDirectoryTypeEnum.ActiveDirectory), true);

                            if (userDst != null)
                            {
                                //check to remove this user
                                if (userSrc.UserType == UserTypeEnum.OLDUnknown ||
                                    (userSrc.UpdateType & SolutionUserUpdateTypeEnum.Deleted) == SolutionUserUpdateTypeEnum.Deleted)
                                {
                                    // An OLDUnknown type or a set Deleted flag marks the user for
                                    // removal; the store deletion and the event come after the
                                    // loop.
                                    delIdValues.Add(userSrc.UniqueID);
                                }
                                else if (userDst.UserDirectoryType == UserDirectoryTypeEnum.DatabaseDirectory
                                    && userSrc.UserType == UserTypeEnum.OLDKnown)
                                {
                                    //mark me to merge
                                    mergGroups.Add(userSrc.UniqueID);
                                    
                                    // A known old user on a database directory is a merge source:
                                    // all of its addresses, primary first, go into sb.
                                    sb.Append(";");
                                    sb.Append(userSrc.PrimarySMTPAddress);
                                    
                                    if (userSrc.SecondarySMTPAddresses.Length > 0)
                                    {
                                        foreach (string str in userSrc.SecondarySMTPAddresses)
                                        {
                                            sb.Append(";");
                                            sb.Append(str);
                                        }
                                    }

                                    // Retyped as OLDUnknown so that the second pass, run after the
                                    // merge, deletes this source user.
                                    userSrc.UserType = UserTypeEnum.OLDUnknown;
                                }
                                else if (userDst.UserDirectoryType == UserDirectoryTypeEnum.DatabaseDirectory
                                    && userSrc.UserType == UserTypeEnum.OLDKnownDested)
                                {
                                    // A database user typed OLDKnownDested becomes the merge
                                    // target; when several are found, the last one wins. Retyping
                                    // it as LocalDested makes the second pass skip it, so its
                                    // extended address list is not overwritten.
                                    mergeId = userSrc.UniqueID;
                                    bMerge = true;
                                    mergeUser = userDst;
                                    userSrc.UserType = UserTypeEnum.LocalDested;
                                }
                                else if (userDst.UserDirectoryType != UserDirectoryTypeEnum.DatabaseDirectory
                                    || userSrc.UserType != UserTypeEnum.LocalDested)
                                {
                                    // Reached unless the target is a database user and the source
                                    // is LocalDested; such a pair is left untouched. Each
                                    // differing field is copied onto the cached user and marks it
                                    // changed.
                                    thisChanged = false;

                                    if (userSrc.UserState != userDst.UserState)
                                    {
                                        userDst.UserState = userSrc.UserState;
                                        thisChanged = true;
                                    }

                                    if (userSrc.PolicyGUID != userDst.PolicyGUID)
                                    {
                                        userDst.PolicyGUID = userSrc.PolicyGUID;
                                        thisChanged = true;
                                    }

                                    if (userSrc.SecurityType != userDst.SecurityType)
                                    {
                                        userDst.SecurityType = userSrc.SecurityType;
                                        thisChanged = true;
                                    }

                                    if (userSrc.UsergroupID != userDst.UsergroupID)
                                    {
                                        userDst.UsergroupID = userSrc.UsergroupID;
                                        thisChanged = true;
                                    }

                                    if (userSrc.LanguageID != userDst.LanguageID)
                                    {
                                        userDst.LanguageID = userSrc.LanguageID;
                                        thisChanged = true;
                                    }

                                    // when the users are database users the smtp addresses might also changed
                                    if (userDst is IDatabaseDirectoryUser)
                                    {
                                        // Database users also carry a password, username, name and
                                        // addresses, and these are copied the same way; the source
                                        // is read through IDatabaseDirectoryUser too.
                                        if ((userDst as IDatabaseDirectoryUser).Password != (userSrc as IDatabaseDirectoryUser).Password)
                                        {
                                            (userDst as IDatabaseDirectoryUser).Password = (userSrc as IDatabaseDirectoryUser).Password;
                                            thisChanged = true;
                                        }

                                        if (userDst.Username != userSrc.Username)
                                        {
                                            userDst.Username = userSrc.Username;
                                            thisChanged = true;
                                        }

                                        if (userDst.Name != userSrc.Name)
                                        {
                                            userDst.Name = userSrc.Name;
                                            thisChanged = true;
                                        }

                                        if (userDst.PrimarySMTPAddress != userSrc.PrimarySMTPAddress)
                                        {
                                            userDst.PrimarySMTPAddress = userSrc.PrimarySMTPAddress;
                                            thisChanged = true;
                                        }
                                        // The secondary addresses are compared as a set. A
                                        // different count replaces them at once. Otherwise any
                                        // source address missing from the target replaces the
                                        // whole array. Example: [a,b] against [b,a] counts as
                                        // unchanged, while [a,c] against [a,b] is replaced.
                                        string[] src = userSrc.SecondarySMTPAddresses;
                                        List<string> dest = new List<string>(userDst.SecondarySMTPAddresses);
                                        // addresses array does not match -> fast update!
                                        if (src.Length != dest.Count)
                                        {
                                            userDst.SecondarySMTPAddresses = src;
                                            thisChanged = true;
                                        }
                                        else
                                        {
                                            // check all elements in this array - is there a new one?
                                            foreach (string str in src)
                                            {
                                                if (!dest.Contains(str))
                                                {
                                                    userDst.SecondarySMTPAddresses = src;
                                                    thisChanged = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // Each changed user is queued for the store update and
                                    // announced with its own event right away, while the store
                                    // write follows after the loop.
                                    if (thisChanged)
                                    {
                                        updUserValues.Add(userDst);
                                        usersChangedFlag = true;
                                        pool.FireEvent("USERDIRECTORYCHANGEUSER", new ObjectEventArgs(userDst));
                                    }
                                }
                            }
                            // this user was deleted -> we must re-add it with same parameters
                            else if (userSrc.UserDirectoryType == UserDirectoryTypeEnum.DatabaseDirectory
                                && userSrc.UserType != UserTypeEnum.OLDUnknown
                                && (userSrc.UpdateType & SolutionUserUpdateTypeEnum.Deleted) != SolutionUserUpdateTypeEnum.Deleted)
                            {
                                // The id is no longer found, so a live database user is put back
                                // into the store with the parameters it was sent with.
                                userDst = userSrc as DatabaseDirectoryUser;
                                updUserValues.Add(userDst);
                                usersChangedFlag = true;
                            }
                        }
                    }

                    /* save changed users to the store */
                    if (updUserValues.Count > 0)
                    {
                        // All updates go to the store in one call before the merge, delete and
                        // reload steps.
                        SMTPDataManager.Current.UpdateUserList(updUserValues, false);
                    }

                    if (bMerge)
                    {
                        // Empty pieces from the leading ';' are dropped, and the merged addresses
                        // are added after the target's own. Example: sb ";a@x;b@x" and target
                        // secondaries [m@z] give [m@z, a@x, b@x].
                        string[] arrSplitted = sb.ToString().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        string[] concatenated = new string[mergeUser.SecondarySMTPAddresses.Length + arrSplitted.Length];
                        mergeUser.SecondarySMTPAddresses.CopyTo(concatenated, 0);
                        arrSplitted.CopyTo(concatenated, mergeUser.SecondarySMTPAddresses.Length);

                        mergeUser.SecondarySMTPAddresses = concatenated;
                        // The merge target is saved on its own, because the second pass skips it.
                        mergeUser.SaveToStore(false);
                        
                        usersChangedFlag = true;
                        //now merging notification
                        mergGroups.Insert(0, mergeId);
                        // The list is a List<Guid> with the target's id first, followed by the
                        // source ids.
                        pool.FireEvent("USERDIRECTORYMERGEUSERS", new ObjectEventArgs(mergGroups));
                        // Runs the whole reconcile again over the same changed list while the
                        // write lock is still held. The sources, now OLDUnknown, are deleted
                        // there. Every OLDKnownDested entry has been retyped, so this pass starts
                        // no further merge.
                        SetUserListInternal(list, true);
                    }
                    /* remove deleted users from the store */
                    if (delIdValues.Count > 0)
                    {
                        // Deleted from the store first, then announced as a Guid[].
                        SMTPDataManager.Current.DeleteUsers(delIdValues, false);
                        pool.FireEvent("USERDIRECTORYDELETEUSERS", new ObjectEventArgs(delIdValues.ToArray()));
                        usersChangedFlag = true;
                    }

                    // After any change the data manager reloads its cache and this cache is
                    // cleared, so the next lookup rebuilds it from the callbacks.
                    if (usersChangedFlag)
                    {
                        // since we didn't destroy list, but just modified elements in it, then it is ok. 
                        SMTPDataManager.Current.ReloadUserCache();
                        this.ClearCache();                        
                    }
                }
                catch (Exception exc)
                {
                    // Any exception is only logged, and only when logging is enabled. Updates,
                    // deletes and events already done by then stay in effect.
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(exc, ExceptionLevelEnum.Exception);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the user logged in event by writing a security log entry.
        /// </summary>
        private void UserLoggedIn(object sender, EventArgs e)
        {
            // The cast fails for event args that are not ObjectEventArgs. A Guid[] result is read
            // as user id first and usergroup id second, so it needs at least two elements.
            object obj = ((ObjectEventArgs)e).Result;
            if (obj is Guid[])
            {
                Guid[] ids = obj as Guid[];
                UserLoggedIn(ids[0], ids[1]);
            }
        }

        /// <summary>
        /// Handles direct login status
        /// </summary>
        /// <param name="uniqueUserID"></param>
        /// <param name="usergroupID"></param>
        private static void UserLoggedIn(Guid uniqueUserID, Guid usergroupID)
        {
            // Logged with local time as a Login action with empty text.
            SMTPDataManager.Current.AddSecurityLogEntry(DateTime.Now, uniqueUserID, usergroupID, SecurityActionTypeEnum.Login, string.Empty);
        }

        /// <summary>
        /// Handles the set user list event by applying the received list without distributing it.
        /// </summary>
        private void SetUserListFired(object sender, EventArgs e)
        {
            object obj = ((ObjectEventArgs)e).Result;
            // Results of any other type are ignored. The list is applied with distributeData set
            // to false.
            if (obj is PluginUserList)
            {
                SetUserListInternal(obj as PluginUserList, false);
            }
        }

        #endregion

        #region Lookup methods

        //FindUser for message handling
        public ISMTPUser GetUser(string emailAddr)
        {
            ISMTPUser user = null;

            // Reloads the cache if it is not valid, but does not clear it first, unlike AllUsers.
            if (!this.UseCachedValues)
                using (ReaderWriterLockManager rwLockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
                {
                    // Hashtables may have been cleared byt another thread..
                    if (!this.UseCachedValues)
                        RetrieveAllUsers();
                }

            // Lowercased before the lookup, so a null address throws here.
            emailAddr = emailAddr.ToLower();
            using (ReaderWriterLockManager rwLockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Read))
            {
                // A cache hit returns directly from inside the read lock.
                if (_userEmails.ContainsKey(emailAddr))
                    return _users[_userEmails[emailAddr]];
            }

            if (user == null)
            {
                // On a cache miss, the data store is asked for the id of the address; an empty
                // Guid means it is not known there either.
                Guid uniqueUserId = SMTPDataManager.Current.GetUserUniqueIdByEmail(emailAddr);
                if (uniqueUserId != Guid.Empty)
                {
                    using (ReaderWriterLockManager rwLockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Read))
                    {
                        if (_users.ContainsKey(uniqueUserId))
                            return _users[uniqueUserId];
                    }
                    // The id is known to the store but not cached, so this loads it with searching
                    // and caching both on.
                    user = GetUserFromUniqueID(uniqueUserId);
                }
            }

            // Last resort: the subclass looks the address up through GetUserFromEmailAddress.
            if (user == null)
                user = GetUserFromEmailAddress(emailAddr);
            return user;
        }

        public ISMTPUser GetUserFromUniqueID(Guid uniqueUserId)
        {
            // Defaults: search for unknown ids and add what is found to the cache.
            return GetUserFromUniqueID(uniqueUserId, true, true);
        }

        public ISMTPUser GetUserFromUniqueID(Guid uniqueUserId, bool searchIfNotknown)
        {
            return GetUserFromUniqueID(uniqueUserId, searchIfNotknown, true);
        }
               
        public ISMTPUser GetUserFromUniqueID(Guid uniqueUserId, bool searchIfNotknown, bool addToCache)
        {
            ISMTPUser user;
            // Same double-checked reload as AllUsers, without clearing first; the callback then
            // runs under the read lock.
            if (!this.UseCachedValues)
                using (ReaderWriterLockManager rwLockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
                {
                    // Hashtables may have been cleared byt another thread..
                    if (!this.UseCachedValues)
                        RetrieveAllUsers();
                }

            using (ReaderWriterLockManager rwLockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Read))
            {
                user = GetUserFromUniqueIDCallback(uniqueUserId, searchIfNotknown, addToCache);
            }
            return user;            
        }

        public ISMTPUser GetUserFromEmailAddress(string emailAddr)
        {
            // The reload test here is made without the lock and without a second check.
            // RetrieveAllUsers takes the write lock itself.
            if(!this.UseCachedValues)
                RetrieveAllUsers();

            ISMTPUser user;
            using (ReaderWriterLockManager rwLockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Read))
            {
                user = GetUserFromEmailAddressCallback(emailAddr);
            }
            return user;
        }

        #endregion

        #region Settings load & save

        protected void LoadSettings()
        {
            // With the base GetSettings this passes null, which the base LoadSettings ignores;
            // subclasses override both.
            LoadSettings(GetSettings());
        }

        protected virtual void LoadSettings(ISettings settings)
        {
        }

        public virtual ISettings GetSettings()
        {
            return null;
        }

        public virtual void SetSettings(ISettings settings)
        {
            // Settings set from outside are applied through the same LoadSettings path.
            LoadSettings(settings);
        }

        [Serializable]
        public abstract class UserDirectorySettings: Settings
        {
            protected UserDirectorySettings()
            {
            }

            /// <summary>
            /// Serialization constructor, which hands the stored values to Settings.
            /// </summary>
            internal UserDirectorySettings(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }

            abstract internal void LoadFromDatastore();
            abstract internal void SaveToDatastore();
        }

        #endregion
        
        #region Private/protected methods
        
        /// <summary>
        /// Adds or replaces one user in all three collections under the write lock. A user with an
        /// empty unique id is ignored.
        /// </summary>
        protected void AddUserToCache(ISMTPUser user)
        {
            Guid uniqueUserId = user.UniqueID;
            if (uniqueUserId != Guid.Empty)
            {
                using (ReaderWriterLockManager rwLockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
                {
                    // Replacing a user first removes every address of the old entry, so addresses
                    // the user no longer has do not keep pointing at it.
                    if (_users.ContainsKey(uniqueUserId))
                    {
                        ISMTPUser userToDispose = _users[uniqueUserId];
                        foreach (string smtpAddr in userToDispose.SecondarySMTPAddresses)
                        {
                            _userEmails.Remove(smtpAddr);
                        }
                        _userEmails.Remove(userToDispose.PrimarySMTPAddress);
                        _users.Remove(uniqueUserId);
                        _userList.Remove(userToDispose);
                    }
                    else
                    {
                        // hash or array was cleared - lets do full update
                        this.UseCachedValues = false;
                    }
                    // Indexer assignment, so an address already mapped to another user is moved to
                    // this one without an exception. Example: id G with primary p and secondaries
                    // [s1, s2] adds p→G, s1→G and s2→G.
                    _users[uniqueUserId] = user;
                    _userEmails[user.PrimarySMTPAddress] = uniqueUserId;
                    foreach (string smtpAddr in user.SecondarySMTPAddresses)
                    {
                        _userEmails[smtpAddr] = uniqueUserId;
                    }
                    _userList.Add(user);
                }
            }
        }

        protected void RetrieveAllUsers()
        {
            // Holds the write lock so the subclass can fill the collections without readers seeing
            // a partial state.
            using (ReaderWriterLockManager rwLockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
            {
                RetrieveAllUsersCallback();
            }
        }

        public virtual void ClearCache()
        {
            // Clears all three collections together and sets UseCachedValues to false, so the next
            // access reloads; Dispose calls this as well.
            using (ReaderWriterLockManager rwLockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
            {
                // Clean out the cache
                _userEmails.Clear(); 
                _users.Clear();
                _userList.Clear();                
                UseCachedValues = false;
            }
        }

        public bool CheckEmailExist(string emailAddr, Guid excludeUserIDInCheck)
        {
            // Goes through GetUser, so the address is lowercased and the data store and subclass
            // may be queried too.
            ISMTPUser user = GetUser(emailAddr);
            if (user == null) return false;

            // With no excluded id, any owner counts; otherwise the owner only counts when it is
            // not the excluded user. Example: an address owned by A gives false when A is excluded
            // and true when B is excluded.
            if (excludeUserIDInCheck.Equals(Guid.Empty))
                return true;
        
            if (!user.UniqueID.Equals(excludeUserIDInCheck))
              return true;

            return false;
        }

        public string[] CheckOutSMTPAddresses(string[] smtpAddresses, Guid excludeUserIDInCheck)
        {
            // A null input gives an empty result.
            List<string> existing = new List<string>(smtpAddresses == null ? 0 : smtpAddresses.Length);
            PluginUserList list = GetUserList();
            // Addresses of every user, or of all but the excluded one, taken from a clone of the
            // user list.
            List<string> allAddreses =
                (excludeUserIDInCheck.Equals(Guid.Empty) ? list.GetAllSMTPAddresses() : list.GetAllSMTPAddressesExceptUniqueID(excludeUserIDInCheck));
            if (smtpAddresses != null)
            {

                // Matching ignores case. Each new address is added to the working list, so a
                // repeat later in the same input is also reported. Example: ["a@x", "A@X"] with
                // neither taken returns ["A@X"].
                foreach (string s in smtpAddresses)
                {
                    // check if this is already present in the container, whatever the case
                    if (allAddreses.Exists(delegate(string a) { return Functions.StringCompareIgnoreCase(a, s); }))
                        existing.Add(s);
                    else
                        // add this thing to the container..
                        allAddreses.Add(s);
                }
            }
            return existing.ToArray();
        }

        public bool ValidateUsername(string username, Guid excludeUserIDInCheck)
        {
            PluginUserList list = GetUserList();
            // Returns true when another user, or any user if no id is excluded, already has the
            // username, ignoring case.
            if(excludeUserIDInCheck.Equals(Guid.Empty))
                return !(list.Find(
                    delegate(IPluginUser u)
                    {
                        return Functions.StringCompareIgnoreCase(u.Username, username);
                    }
                    ) == null);
            else
                return !(list.Find(
                    delegate(IPluginUser u)
                    {
                        return !u.UniqueID.Equals(excludeUserIDInCheck) && Functions.StringCompareIgnoreCase(u.Username, username);
                    }
                    ) == null);
        }

        #endregion        


        #region IDisposable Members

        private bool _disposed = false;
        /// <summary>
        /// The lock shared by every cache operation in this class. The constructor's comment notes
        /// that it can be taken again by a thread that already holds it, which the nested calls
        /// here need.
        /// </summary>
        public readonly IReaderWriterLock SyncObject;

        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers. 
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Protected implementation of Dispose pattern. 
        /// </summary>
        /// <param name="disposing"></param> 
        protected virtual void Dispose(bool disposing)
        {
            // _disposed makes repeated calls do nothing. Dispose does not suppress finalization,
            // so a later finalizer call also returns here at once.
            if(!_disposed)
            {
                _disposed = true;
                if (disposing)
                {
                    // Dispose managed resources

                    // Clean out the cache
                    this.ClearCache();
                }

                // These fields are set to null on both the dispose and the finalizer path. Any use
                // of the directory after that fails on the null collections.
                _userEmails = null;
                _users = null;
                _userList = null;
            }
        }

        #endregion
    }
}
