/*
 * Keeps the gateway's domains in memory as two parallel lists: `_entryList` holds the domain
 * objects and `_domainList` holds their names, position for position. Because of this, a position
 * found by a name or wildcard lookup in the name list indexes straight into the entries. Domains
 * are loaded from `MailGatewayDataManager` when the directory is built. Adds, updates and deletes
 * change both lists under `SyncObject`'s write lock, write through to the store, then send the
 * same change to server and clients as a distributed command. Handlers for user and user-group
 * events clear stale catch-all mailboxes or drop a deleted group's domains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources;
using PellaLor.Common.Threading;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.MailGateway.Data;

namespace PellaLor.MailGateway.UserDirectory
{
    /// <summary>
    /// Serialized through the `FastSerializableObject` overrides below, which write only the domain
    /// entries; the name list is rebuilt from them when read.
    /// </summary>
    [Serializable()]
    internal sealed class DomainDirectory : FastSerializableObject, IDomainDirectory
    {
      #region Internal Constants

        /// <summary>
        /// These tags name the three distributed domain events: the constructor subscribes handlers
        /// to them, and the internal add, update and delete methods send commands under them.
        /// </summary>
        internal const string EVENTTAG_DOMAINDIRECTORY_ADDDOMAIN = "DOMAINDIRADDDOMAIN";
        internal const string EVENTTAG_DOMAINDIRECTORY_DELETEDOMAIN = "DOMAINDIRDELETEDOMAIN";
        internal const string EVENTTAG_DOMAINDIRECTORY_UPDATEDOMAIN = "DOMAINDIRUPDATEDOMAIN";

      #endregion

      #region Public Methods

        /// <summary>
        /// Loads the domains first, then publishes and subscribes to the three domain tags and
        /// subscribes to three solution-wide user and user-group events.
        /// </summary>
        public DomainDirectory()
        {
            Initialize();
            DistributedEventPool.Current.Publish(EVENTTAG_DOMAINDIRECTORY_ADDDOMAIN,
                EVENTTAG_DOMAINDIRECTORY_DELETEDOMAIN,
                EVENTTAG_DOMAINDIRECTORY_UPDATEDOMAIN);
            DistributedEventPool.Current.Subscribe(EVENTTAG_DOMAINDIRECTORY_ADDDOMAIN, OnAddDomainFired);
            DistributedEventPool.Current.Subscribe(EVENTTAG_DOMAINDIRECTORY_DELETEDOMAIN, OnDeleteDomainFired);
            DistributedEventPool.Current.Subscribe(EVENTTAG_DOMAINDIRECTORY_UPDATEDOMAIN, OnUpdateDomainFired);

            SolutionEventPool.Current.Subscribe("USERDIRECTORYCHANGEUSER",
                OnUserChangeFired);
            SolutionEventPool.Current.Subscribe("USERDIRECTORYDELETEUSERS",
                OnUserDeleteFired);
            SolutionEventPool.Current.Subscribe("USERGROUPDIRECTORYDELETEINTERNAL",
                OnDeleteUsergroupFired);
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one neither loads domains from the data
        /// manager nor subscribes to any event, so an instance made this way receives no
        /// distributed or user changes.
        /// </summary>
        public DomainDirectory(SerializationInfo info, StreamingContext context)
      : base(info, context)
        {
        }

        /// <summary>
        /// Writes the entry count followed by each domain object under the read lock, which keeps
        /// add, update and delete from changing the list between the count and the loop. Names are
        /// not written; `DeserializeObjectData` derives them.
        /// </summary>
        public override void SerializeObjectData(SerializationWriter writer)
        {
            int _array_length;

            using (ReaderWriterLockManager lock_manager
                = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Read))
            {
                _array_length = _entryList.Count;
                writer.Write(_array_length);

                for (int i = 0; i != _array_length; i++)
                {
                    writer.WriteObject(_entryList[i]);
                }
            }
        }

        /// <summary>
        /// Replaces both lists with new ones sized to the stored count and fills them in stored
        /// order. Each entry's `DomainName` goes to the same position in the name list, which keeps
        /// the two aligned without a re-sort.
        /// </summary>
        public override void DeserializeObjectData(SerializationReader reader)
        {
            int _array_length;
            IDomain _domain;

            using (ReaderWriterLockManager lock_manager
              = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
            {
                _array_length = reader.ReadInt32();
                _domainList = new WildcardList(_array_length);
                _entryList = new List<IDomain>(_array_length);
                for (int i = 0; i != _array_length; i++)
                {
                    _domain = reader.ReadObject() as IDomain;
                    _entryList.Add(_domain);
                    _domainList.Add(_domain.DomainName);
                }
            }
        }

        #endregion

      #region Internal Methods

        /// <summary>
        /// Appends every domain from the data manager to both lists without checking for entries
        /// already present, then reorders the entries to match the name list.
        /// </summary>
        internal void LoadDomains()
        {
            List<IDomain> _domain_list = MailGatewayDataManager.Current.GetDomainList();
            foreach (IDomain _domain in _domain_list)
            {
                _domainList.Add(_domain.DomainName);
                _entryList.Add(_domain);
            }
            SortEntryListBasedOnDomainList();
        }

        #endregion

      #region Private Methods

        private void Initialize()
        {
            LoadDomains();
        }

        /// <summary>
        /// Rebuilds `_entryList` in the order `_domainList` enumerates its names, restoring the
        /// rule that entry i has the name at position i. For each name it moves the first remaining
        /// entry with an equal, case-sensitive `DomainName`. Example: names enumerating as a.com,
        /// b.com with entries [b.com, a.com] give [a.com, b.com]. An entry whose name is absent
        /// from the name list is left out of the result; with duplicate names, each occurrence
        /// takes one entry.
        /// </summary>
        private void SortEntryListBasedOnDomainList()
        {
            List<IDomain> _sorted_list = new List<IDomain>(_entryList.Count);
            foreach (string _domain_name in _domainList)
            {
                for (int i = 0, _array_length = _entryList.Count; i != _array_length; i++)
                {
                    IDomain _domain = _entryList[i];
                    if (_domain.DomainName.Equals(_domain_name))
                    {
                        _sorted_list.Add(_domain);
                        // Removing the match keeps a duplicate name from claiming the same entry
                        // twice; the break leaves before the cached length is used again.
                        _entryList.RemoveAt(i);
                        break;
                    }
                }
            }
            _entryList = _sorted_list;
        }

        #endregion

      #region Public Methods

        /// <summary>
        /// Defaults to wildcard matching, as does the one-argument `GetDomain`.
        /// </summary>
        public Boolean DomainExists(String name)
        {
            return DomainExists(name, true);
        }

        public Boolean DomainExists(String name, Boolean wildcardMatch)
        {
            return GetDomain(name, wildcardMatch) != null;
        }

        public void AddDomain(IDomain domain)
        {
            AddDomainInternal(domain, SetSettingsTypeEnum.Both);
        }

        public void UpdateDomain(IDomain domain)
        {
            UpdateDomainInternal(domain, SetSettingsTypeEnum.Both);
        }

        public void DeleteDomain(IDomain domain)
        {
            DeleteDomainInternal(domain, SetSettingsTypeEnum.Both);
        }

        public IDomain GetDomain(String name)
        {
            return GetDomain(name, true);
        }

        /// <summary>
        /// Uses the position returned by the name list as the entry index, which relies on the two
        /// lists being aligned; returns null when nothing matches.
        /// </summary>
        public IDomain GetDomain(String name, Boolean wildcardMatch)
        {
            using (ReaderWriterLockManager _lock_manager
                = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Read))
            {
                IDomain _domain = null;
                Int32 _domain_index = _domainList.IndexOf(name, wildcardMatch);
                if (_domain_index != -1)
                {
                    _domain = _entryList[_domain_index];
                }
                return _domain;
            }
        }

        /// <summary>
        /// Linear scan comparing `UniqueID`; returns the first match or null.
        /// </summary>
        public IDomain GetDomain(Guid uniqueID)
        {
            using (ReaderWriterLockManager _lock_manager
                = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Read))
            {
                foreach (IDomain _domain in _entryList)
                {
                    if (_domain.UniqueID.Equals(uniqueID))
                    {
                        return _domain;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Both branches return a new list, so a caller may delete the returned domains while
        /// iterating it. The global user-group ID selects every domain rather than those whose
        /// `UsergroupID` equals it.
        /// </summary>
        public List<IDomain> GetDomainsByUsergroup(Guid usergroupID)
        {
            if (usergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
            { 
                return _entryList.FindAll(delegate(IDomain d) { return d.UsergroupID.Equals(usergroupID); });
            }
            else
            {
                return new List<IDomain>(_entryList);
            }
        }

        /// <summary>
        /// Enumerates the live entry list without taking the lock, so any add, update or delete
        /// during the enumeration makes `List&lt;T&gt;`'s enumerator throw
        /// `InvalidOperationException`.
        /// </summary>
        public IEnumerator<IDomain> GetEnumerator()
        {
            return _entryList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _entryList.GetEnumerator();
        }

        #endregion

      #region Private Methods

        /// <summary>
        /// Local or Both: adds and saves the domain only if the entry list does not already contain
        /// it. Both or Remote: sends the domain to server and clients under the add tag, whether or
        /// not it was added here.
        /// </summary>
        private void AddDomainInternal(IDomain domain, SetSettingsTypeEnum distribute)
        {
            if (distribute == SetSettingsTypeEnum.Local || distribute == SetSettingsTypeEnum.Both)
            {
                using (ReaderWriterLockManager _lock_manager
                    = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
                {
                    Int32 _domain_index = _entryList.IndexOf(domain);
                    if (_domain_index == -1)
                    {
                        _entryList.Add(domain);
                        _domainList.Add(domain.DomainName);
                        domain.SaveToStore();
                    }
                    // Runs even when nothing was added; it lines the appended entry up with
                    // wherever the wildcard list placed its name.
                    SortEntryListBasedOnDomainList();
                }
            }
            

            if (distribute == SetSettingsTypeEnum.Both || distribute == SetSettingsTypeEnum.Remote)
            {
                // Distribute to other computers
                DistributedEventPool.Current.DistributeCommand(EVENTTAG_DOMAINDIRECTORY_ADDDOMAIN, domain,
                    CommandTypeEnum.ServerAndClients);
            }
        }

        /// <summary>
        /// Matches entries by `UniqueID` and copies seven settings from the incoming domain onto
        /// the stored object, keeping the stored instance in place. Swapping the name at that
        /// position leaves the lists out of step until the final re-sort. If no entry has the ID,
        /// nothing changes locally, but Both or Remote still distributes the domain.
        /// </summary>
        private void UpdateDomainInternal(IDomain domain, SetSettingsTypeEnum distribute)
        {
            if (distribute == SetSettingsTypeEnum.Local || distribute == SetSettingsTypeEnum.Both)
            {
                using (ReaderWriterLockManager _lock_manager
                    = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
                {
                    for (int i = 0, _array_length = _entryList.Count; i != _array_length; i++)
                    {
                        IDomain _current_domain = _entryList[i];
                        if (_current_domain.UniqueID.Equals(domain.UniqueID))
                        {
                            _current_domain.DomainName = domain.DomainName;
                            _current_domain.DomainType = domain.DomainType;
                            _current_domain.CatchAllMailboxID = domain.CatchAllMailboxID;
                            _current_domain.AutoDetectMailboxesExpirationDateTime = domain.AutoDetectMailboxesExpirationDateTime;
                            _current_domain.HoneypotEnabled = domain.HoneypotEnabled;
                            _current_domain.GuardAgainstDictionaryAttacks = domain.GuardAgainstDictionaryAttacks;
                            _current_domain.GreylistingEnabled = domain.GreylistingEnabled;
                            _domainList.RemoveAt(i);
                            _domainList.Add(_current_domain.DomainName);
                            domain.SaveToStore();
                        }
                    }
                    SortEntryListBasedOnDomainList();
                }
            }

            if (distribute == SetSettingsTypeEnum.Both || distribute == SetSettingsTypeEnum.Remote)
            {
                // Distribute to other computers
                DistributedEventPool.Current.DistributeCommand(EVENTTAG_DOMAINDIRECTORY_UPDATEDOMAIN, domain,
                    CommandTypeEnum.ServerAndClients);
            }
        }

        /// <summary>
        /// Finds the domain by list equality and removes the same position from both lists, which
        /// is valid only while they are aligned. Removal keeps the remaining order, so no re-sort
        /// follows. The store delete happens only when the domain was found; distribution does not
        /// depend on it.
        /// </summary>
        private void DeleteDomainInternal(IDomain domain, SetSettingsTypeEnum distribute)
        {
            if (distribute == SetSettingsTypeEnum.Local || distribute == SetSettingsTypeEnum.Both)
            {
                using (ReaderWriterLockManager _lock_manager
                    = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
                {
                    Int32 _domain_index = _entryList.IndexOf(domain);
                    if (_domain_index != -1)
                    {
                        _entryList.RemoveAt(_domain_index);
                        _domainList.RemoveAt(_domain_index);
                        domain.DeleteFromStore();
                    }
                }
            }

            if (distribute == SetSettingsTypeEnum.Both || distribute == SetSettingsTypeEnum.Remote)
            {
                // Distribute to other computers
                DistributedEventPool.Current.DistributeCommand(EVENTTAG_DOMAINDIRECTORY_DELETEDOMAIN, domain,
                    CommandTypeEnum.ServerAndClients);
            }
        }

        #endregion

      #region Private Event Handling

        /// <summary>
        /// When a user who is a catch-all mailbox leaves the domain's user group, that domain's
        /// catch-all is cleared. Only the first matching domain is changed, and the change is
        /// saved and distributed.
        /// </summary>
        private void OnUserChangeFired(object sender, EventArgs e)
        {
            using (ReaderWriterLockManager _lock_manager
                = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
            {
                ObjectEventArgs _oe = e as ObjectEventArgs;
                if (_oe != null)
                {
                    IMailGatewayUser _user = _oe.Result as IMailGatewayUser;
                    if (_user != null)
                    {
                        // Remove catch all mailbox if this mailbox is not in the domains usergroup
                        Boolean _update_domain = false;
                        foreach (IDomain _domain in _entryList)
                        {
                            if (_domain.UsergroupID != _user.UsergroupID && _domain.CatchAllMailboxID == _user.UniqueID)
                            {
                                _domain.CatchAllMailboxID = Guid.Empty;
                                _update_domain = true;
                                UpdateDomainInternal(_domain, SetSettingsTypeEnum.Both);
                                // Leaving the loop is needed: `UpdateDomainInternal` re-sorts,
                                // which removes items from the list this foreach is walking, and
                                // its next step would throw.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accepts either one Guid or an array of them. For each deleted user, the first domain
        /// using that user as its catch-all is cleared, saved and distributed.
        /// </summary>
        private void OnUserDeleteFired(object sender, EventArgs e)
        {
            using (ReaderWriterLockManager _lock_manager
                = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
            {
                ObjectEventArgs _oe = e as ObjectEventArgs;
                if (_oe != null)
                {
                    // Any other `Result` type leaves `_user_ids` null and the event is ignored.
                    Guid[] _user_ids = null;
                    if (_oe.Result is Guid[])
                    {
                        _user_ids = (Guid[])_oe.Result;
                    }
                    else if (_oe.Result is Guid) 
                    {
                        _user_ids = new Guid[] { (Guid)_oe.Result };
                    }

                    if (_user_ids != null)
                    {
                        Boolean _update_domain = false;
                        // Each user's inner scan reads the `_entryList` field afresh, so after a
                        // re-sort replaces the list, the next user is checked against the new one.
                        // The break after a match is needed for the same reason as in
                        // `OnUserChangeFired`.
                        foreach (Guid _user_id in _user_ids)
                        {
                            // Remove catch all mailbox
                            foreach (IDomain _domain in _entryList)
                            {
                                if (_domain.CatchAllMailboxID == _user_id)
                                {
                                    _domain.CatchAllMailboxID = Guid.Empty;
                                    _update_domain = true;
                                    UpdateDomainInternal(_domain, SetSettingsTypeEnum.Both);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies an add received as a distributed command with Local only, so it is stored here
        /// but not sent on again; a `Result` that is not an `IDomain` is ignored.
        /// </summary>
        private void OnAddDomainFired(object sender, EventArgs e)
        {
            using (ReaderWriterLockManager _lock_manager
                = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
            {
                ObjectEventArgs _oe = e as ObjectEventArgs;
                if (_oe != null && _oe.Result is IDomain)
                {
                    AddDomainInternal(_oe.Result as IDomain, SetSettingsTypeEnum.Local);
                }
            }
        }

        /// <summary>
        /// Same pattern as `OnAddDomainFired`, for deletes.
        /// </summary>
        private void OnDeleteDomainFired(object sender, EventArgs e)
        {
            using (ReaderWriterLockManager _lock_manager
                = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
            {
                ObjectEventArgs _oe = e as ObjectEventArgs;
                if (_oe != null && _oe.Result is IDomain)
                {
                    DeleteDomainInternal(_oe.Result as IDomain, SetSettingsTypeEnum.Local);
                }
            }
        }

        /// <summary>
        /// Same pattern as `OnAddDomainFired`, for updates.
        /// </summary>
        private void OnUpdateDomainFired(object sender, EventArgs e)
        {
            using (ReaderWriterLockManager _lock_manager
                = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
            {
                ObjectEventArgs _oe = e as ObjectEventArgs;
                if (_oe != null && _oe.Result is IDomain)
                {
                    UpdateDomainInternal(_oe.Result as IDomain, SetSettingsTypeEnum.Local);
                }
            }
        }

        /// <summary>
        /// Deletes the deleted group's domains locally only; these deletions are not distributed.
        /// Iterating the copy from `GetDomainsByUsergroup` lets `DeleteDomainInternal` shrink
        /// `_entryList` during the loop. If the ID equals the global user-group ID, that copy holds
        /// every domain, so all are removed.
        /// </summary>
        private void OnDeleteUsergroupFired(object sender, EventArgs e)
        {
            using (ReaderWriterLockManager _lock_manager
                = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
            {
                ObjectEventArgs _oe = e as ObjectEventArgs;
                if (_oe != null && _oe.Result is Guid)
                {
                    Guid _usergroup_id = (Guid)_oe.Result;
                    foreach (IDomain _domain in GetDomainsByUsergroup(_usergroup_id))
                    {
                        DeleteDomainInternal(_domain, SetSettingsTypeEnum.Local);
                    }
                }
            }
        }

        #endregion

      #region Private Data

        /// <summary>
        /// Names that answer name and wildcard lookups; position i names the entry at `_entryList`
        /// position i.
        /// </summary>
        private WildcardList _domainList = new WildcardList();
        /// <summary>
        /// Domain objects, in the same order as `_domainList`.
        /// </summary>
        private List<IDomain> _entryList = new List<IDomain>();

      #endregion

      #region Public Data
      
        /// <summary>
        /// Guards both lists. The event handlers hold its write lock while calling methods that
        /// acquire it again, so the same thread must be able to re-enter it.
        /// </summary>
        public readonly ReaderWriterLock SyncObject = new ReaderWriterLock();

      #endregion
    }
}
