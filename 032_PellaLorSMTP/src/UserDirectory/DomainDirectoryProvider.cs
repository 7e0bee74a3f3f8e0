/*
 * Keeps an in-memory directory of mail domains that stays in step with the data store and with the
 * other nodes of a distributed setup. DomainDirectoryProvider owns one DomainDirectory and hands
 * it out through Current. The directory holds two parallel lists: domain names in a WildcardList,
 * used for matching, and the IDomain objects at the same positions, so a name's index picks its
 * object. Each public add, update or delete changes both lists under the write lock, saves to or
 * deletes from the store, and broadcasts a tagged command. The matching On...Fired handlers apply
 * incoming commands locally only, so the change is not broadcast again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Threading;
using PellaLor.SMTP.Data;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.SMTP.UserDirectory
{
    internal sealed partial class DomainDirectoryProvider : IObjectProvider<IDomainDirectory>
    {
        /// <summary>
        /// The single directory instance; it lives as long as the provider.
        /// </summary>
        readonly DomainDirectory _domainDirectory;

        internal DomainDirectoryProvider()
        {
            _domainDirectory = new DomainDirectory();
        }

        /// <summary>
        /// Returns the same instance on every call.
        /// </summary>
        public IDomainDirectory Current
        {
            get
            {
                return _domainDirectory;
            }
        }

        /// <summary>
        /// Tells the plugin host to unload the object once it has been disposed.
        /// </summary>
        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get
            {
                return SingletonDisposeStrategyEnum.UnloadObjectAfterDispose;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing branch is empty, so disposal does nothing beyond suppressing finalization.
        /// </summary>
        static void Dispose(bool disposing)
        {
            if (disposing)
            {
            }
        }

        #region InnerClass DomainDirectory

        [Serializable]
        internal sealed partial class DomainDirectory : FastSerializableObject, IDomainDirectory
        {
            /// <summary>
            /// Command tags passed to DistributedEventPool.DistributeCommand to mark an add, delete
            /// or update sent to server and clients.
            /// </summary>
            internal const string EVENTTAG_DOMAINDIRECTORY_ADDDOMAIN = "DOMAINDIRADDDOMAIN";
            internal const string EVENTTAG_DOMAINDIRECTORY_DELETEDOMAIN = "DOMAINDIRDELETEDOMAIN";
            internal const string EVENTTAG_DOMAINDIRECTORY_UPDATEDOMAIN = "DOMAINDIRUPDATEDOMAIN";

            /// <summary>
            /// Domain names used for lookup; position i here must describe _entryList[i].
            /// </summary>
            WildcardList _domainList;
            /// <summary>
            /// Domain objects kept in the same order as _domainList by
            /// SortEntryListBasedOnDomainList.
            /// </summary>
            List<IDomain> _entryList;

            /// <summary>
            /// Guards both lists; writers take it in Write mode, lookups and serialization in Read
            /// mode.
            /// </summary>
            public readonly ReaderWriterLock SyncObject;

            /// <summary>
            /// Serialization constructor. The lists are filled by DeserializeObjectData, which the base constructor
            /// calls; they start empty only where it read none.
            /// </summary>
            public DomainDirectory(
                System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
                _domainList = _domainList ?? new WildcardList();
                _entryList = _entryList ?? new List<IDomain>();
                SyncObject = new ReaderWriterLock();
            }

            /// <summary>
            /// Writes the entry count and then each domain object, the layout DeserializeObjectData
            /// reads back; names are not written and are rebuilt from the objects.
            /// </summary>
            public override void SerializeObjectData(SerializationWriter writer)
            {
                using (ReaderWriterLockManager readerLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Read))
                {
                    int count = _entryList.Count;
                    writer.Write(count);

                    for (int i = 0; i != count; ++i)
                    {
                        writer.WriteObject(_entryList[i]);
                    }
                }
            }

            /// <summary>
            /// Replaces both lists with new ones sized to the stored count, rebuilding each name
            /// from its domain object.
            /// </summary>
            public override void DeserializeObjectData(SerializationReader reader)
            {
                using (ReaderWriterLockManager writerLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
                {
                    int count = reader.ReadInt32();

                    _domainList = new WildcardList(count);
                    _entryList = new List<IDomain>(count);

                    for (int i = 0; i != count; ++i)
                    {
                        IDomain domain = reader.ReadObject() as IDomain;
                        _entryList.Add(domain);
                        _domainList.Add(domain.DomainName);
                    }

                    // Realigns the objects with whatever order the name list ended up in.
                    SortEntryListBasedOnDomainList();
                }
            }

            /// <summary>
            /// Fills the lists from the domains held by SMTPDataManager and aligns them.
            /// </summary>
            void Initialize()
            {
                // This local _entryList hides the field; the loop adds to the field through
                // this._entryList.
                List<IDomain> _entryList = SMTPDataManager.Current.GetDomainList();
                foreach (IDomain domain in _entryList)
                {
                    _domainList.Add(domain.DomainName);
                    this._entryList.Add(domain);
                }
                SortEntryListBasedOnDomainList();
            }

            /// <summary>
            /// Rebuilds _entryList in the order of _domainList, taking for each name the first
            /// remaining entry whose DomainName is equal (case-sensitive String.Equals). Example:
            /// names [a.com, b.com] with entries [b.com, a.com] gives [a.com, b.com].
            /// </summary>
            void SortEntryListBasedOnDomainList()
            {
                List<IDomain> newEntryList = new List<IDomain>(_entryList.Count);

                foreach (String domainName in _domainList)
                {
                    for (int i = 0, count = _entryList.Count; i != count; ++i)
                    {
                        IDomain d = _entryList[i];
                        if (d.DomainName.Equals(domainName))
                        {
                            newEntryList.Add(d);
                            // Removing the matched entry means that when two names are equal, each
                            // one takes a different entry. Entries whose name matches no slot are
                            // left out of the new list.
                            _entryList.RemoveAt(i);
                            break;
                        }
                    }
                }

                _entryList = newEntryList;
            }

            public bool DomainExists(String name)
            {
                return DomainExists(name, true);
            }

            /// <summary>
            /// True when GetDomain finds a match. The one-argument overload uses wildcard matching.
            /// </summary>
            public bool DomainExists(String name, bool wildcardMatch)
            {
                return GetDomain(name, wildcardMatch) != null;
            }

            public void AddDomain(IDomain domain)
            {
                AddDomainInternal(domain, SetSettingsTypeEnum.LocalAndDistribute);
            }

            /// <summary>
            /// Local changes only this node, Distribute only broadcasts, and LocalAndDistribute
            /// does both.
            /// </summary>
            void AddDomainInternal(IDomain domain, SetSettingsTypeEnum distribute)
            {
                if (distribute == SetSettingsTypeEnum.Local
                    || distribute == SetSettingsTypeEnum.LocalAndDistribute)
                {
                    using (ReaderWriterLockManager writerLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
                    {
                        // Uses the domain's Equals to find it; an entry that is already present is
                        // not added or saved again.
                        int index = _entryList.IndexOf(domain);
                        if (index == -1)
                        {
                            _entryList.Add(domain);
                            _domainList.Add(domain.DomainName);
                            domain.SaveToStore();
                        }
                        // Runs even when nothing was added, keeping the two lists aligned after
                        // the append.
                        SortEntryListBasedOnDomainList();
                    }
                }

                // The broadcast carries the domain object itself under the add tag.
                if (distribute == SetSettingsTypeEnum.LocalAndDistribute
                    || distribute == SetSettingsTypeEnum.Distribute)
                {
                    DistributedEventPool.Current.DistributeCommand(EVENTTAG_DOMAINDIRECTORY_ADDDOMAIN, domain, CommandTypeEnum.adServerAndClients);
                }
            }

            public void UpdateDomain(IDomain domain)
            {
                UpdateDomainInternal(domain, SetSettingsTypeEnum.LocalAndDistribute);
            }

            /// <summary>
            /// Finds entries by UniqueID and copies name, type, catch-all mailbox and expiry into
            /// the held object, so references to it elsewhere see the new values.
            /// </summary>
            void UpdateDomainInternal(IDomain domain, SetSettingsTypeEnum distribute)
            {
                if (distribute == SetSettingsTypeEnum.Local
                    || distribute == SetSettingsTypeEnum.LocalAndDistribute)
                {
                    using (ReaderWriterLockManager writerLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
                    {
                        for (int i = 0, count = _entryList.Count; i != count; ++i)
                        {
                            IDomain d = _entryList[i];
                            if (d.UniqueID.Equals(domain.UniqueID))
                            {
                                d.DomainName = domain.DomainName;
                                d.DomainType = domain.DomainType;
                                d.CatchAllMailboxID = domain.CatchAllMailboxID;
                                d.AutoDetectMailboxesExpirationDateTime = domain.AutoDetectMailboxesExpirationDateTime;
                                // Drops the old name at the entry's position and appends the new
                                // one. The lists are out of step until the sort below runs.
                                _domainList.RemoveAt(i);
                                _domainList.Add(d.DomainName);
                                // The store is written from the incoming object, not from the held
                                // entry.
                                domain.SaveToStore();
                            }
                        }
                        // Moves the updated entry to the position its new name now has in
                        // _domainList.
                        SortEntryListBasedOnDomainList();
                    }
                }

                if (distribute == SetSettingsTypeEnum.LocalAndDistribute
                    || distribute == SetSettingsTypeEnum.Distribute)
                {
                    DistributedEventPool.Current.DistributeCommand(EVENTTAG_DOMAINDIRECTORY_UPDATEDOMAIN, domain, CommandTypeEnum.adServerAndClients);
                }
            }

            public void DeleteDomain(IDomain domain)
            {
                DeleteDomainInternal(domain, SetSettingsTypeEnum.LocalAndDistribute);
            }

            void DeleteDomainInternal(IDomain domain, SetSettingsTypeEnum distribute)
            {

                if (distribute == SetSettingsTypeEnum.Local
                    || distribute == SetSettingsTypeEnum.LocalAndDistribute)
                {
                    using (ReaderWriterLockManager writerLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
                    {
                        // Deleting at the same index in both lists keeps them aligned, so no sort
                        // is needed. An unknown domain is not deleted locally but is still
                        // broadcast.
                        int index = _entryList.IndexOf(domain);
                        if (index != -1)
                        {
                            _entryList.RemoveAt(index);
                            _domainList.RemoveAt(index);
                            domain.DeleteFromStore();
                        }
                    }
                }

                if (distribute == SetSettingsTypeEnum.LocalAndDistribute
                    || distribute == SetSettingsTypeEnum.Distribute)
                {
                    DistributedEventPool.Current.DistributeCommand(EVENTTAG_DOMAINDIRECTORY_DELETEDOMAIN, domain, CommandTypeEnum.adServerAndClients);
                }
            }

            /// <summary>
            /// Defaults to wildcard matching.
            /// </summary>
            public IDomain GetDomain(String name)
            {
                return GetDomain(name, true);
            }

            public IDomain GetDomain(String name, bool wildcardMatch)
            {
                using (ReaderWriterLockManager readerLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Read))
                {
                    IDomain domain = null;
                    // WildcardList resolves the name, with or without wildcards, to a position;
                    // that position is valid for _entryList only because the lists are aligned.
                    int i = _domainList.IndexOf(name, wildcardMatch);
                    if (i != -1)
                    {
                        domain = _entryList[i];
                    }
                    return domain;
                }
            }

            /// <summary>
            /// Linear scan by UniqueID; returns null when no entry has it.
            /// </summary>
            public IDomain GetDomain(Guid uniqueID)
            {
                using (ReaderWriterLockManager readerLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Read))
                {
                    foreach (IDomain domain in _entryList)
                    {
                        if (domain.UniqueID.Equals(uniqueID))
                        {
                            return domain;
                        }
                    }
                    return null;
                }
            }

            /// <summary>
            /// Always returns a new list, so callers can change the directory while they go through
            /// the result.
            /// </summary>
            public List<IDomain> GetDomainsByUsergroup(Guid usergroupID)
            {
                // The global user group sees every domain; other groups get only the domains whose
                // UsergroupID matches.
                if (usergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
                {
                    return new List<IDomain>(_entryList);
                }
                else
                {
                    return _entryList.FindAll(delegate(IDomain d)
                    {
                        return d.UsergroupID.Equals(usergroupID);
                    });
                }
            }

            /// <summary>
            /// Enumerates the stored entries directly, in name-list order, without copying them.
            /// </summary>
            public IEnumerator<IDomain> GetEnumerator()
            {
                return _entryList.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return _entryList.GetEnumerator();
            }

            /// <summary>
            /// For a changed user, looks for a domain outside the user's group whose catch-all
            /// mailbox is this user, clears that catch-all, and saves and broadcasts the change. It
            /// stops after the first such domain.
            /// </summary>
            void OnUserChangeFired(object sender, EventArgs e)
            {
                using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
                {
                    PellaLor.Common.ObjectEventArgs e2 = e as PellaLor.Common.ObjectEventArgs;
                    if (e2 != null)
                    {
                        ISMTPUser user = e2.Result as ISMTPUser;
                        if (user != null)
                        {
                            bool hasChanges = false;
                            foreach (IDomain domain in _entryList)
                            {
                                if (domain.UsergroupID != user.UsergroupID)
                                {
                                    if (domain.CatchAllMailboxID == user.UniqueID)
                                    {
                                        domain.CatchAllMailboxID = Guid.Empty;
                                        hasChanges = true;
                                        // Called while this handler already holds the write lock;
                                        // UpdateDomainInternal requests it again.
                                        UpdateDomainInternal(domain, SetSettingsTypeEnum.LocalAndDistribute);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                } // using readerWriterLock
            }

            /// <summary>
            /// The deleted-user event carries either one Guid or an array of Guids; any other
            /// payload is ignored.
            /// </summary>
            void OnUserDeleteFired(object sender, EventArgs e)
            {
                using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
                {
                    PellaLor.Common.ObjectEventArgs e2 = e as PellaLor.Common.ObjectEventArgs;
                    if (e2 != null)
                    {
                        Guid[] userIDs = null;
                        if (e2.Result is Guid[])
                        {
                            userIDs = (Guid[])e2.Result;
                        }
                        else if (e2.Result is Guid)
                        {
                            userIDs = new Guid[] { (Guid)e2.Result };
                        }

                        if (userIDs != null)
                        {
                            bool hasChanges = false;
                            foreach (Guid userID in userIDs)
                            {
                                foreach (IDomain domain in _entryList)
                                {
                                    if (domain.CatchAllMailboxID == userID)
                                    {
                                        domain.CatchAllMailboxID = Guid.Empty;
                                        hasChanges = true;
                                        UpdateDomainInternal(domain, SetSettingsTypeEnum.LocalAndDistribute);
                                        break; // each userID is associated with unique catchall
                                    }
                                }
                            }
                        }
                    }
                } // using readerWriterLock
            }

            /// <summary>
            /// Applies an add received from another node; Local keeps it from being broadcast
            /// again.
            /// </summary>
            void OnAddDomainFired(object sender, EventArgs e)
            {
                using (ReaderWriterLockManager writerLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
                {
                    PellaLor.Common.ObjectEventArgs e2 = e as PellaLor.Common.ObjectEventArgs;
                    if (e2 != null && e2.Result is IDomain)
                    {
                        AddDomainInternal(e2.Result as IDomain, SetSettingsTypeEnum.Local);
                    }
                }
            }

            /// <summary>
            /// Applies a delete received from another node, locally only.
            /// </summary>
            void OnDeleteDomainFired(object sender, EventArgs e)
            {
                using (ReaderWriterLockManager writerLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
                {
                    PellaLor.Common.ObjectEventArgs e2 = e as PellaLor.Common.ObjectEventArgs;
                    if (e2 != null && e2.Result is IDomain)
                    {
                        DeleteDomainInternal(e2.Result as IDomain, SetSettingsTypeEnum.Local);
                    }
                }
            }

            /// <summary>
            /// Applies an update received from another node, locally only; entries are matched by
            /// UniqueID.
            /// </summary>
            void OnUpdateDomainFired(object sender, EventArgs e)
            {
                using (ReaderWriterLockManager writerLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
                {
                    PellaLor.Common.ObjectEventArgs e2 = e as PellaLor.Common.ObjectEventArgs;
                    if (e2 != null && e2.Result is IDomain)
                    {
                        UpdateDomainInternal(e2.Result as IDomain, SetSettingsTypeEnum.Local);
                    }
                }
            }

            /// <summary>
            /// Removes every domain of a deleted user group from this node and the store, without
            /// broadcasting. The global group ID would select every domain.
            /// </summary>
            void OnDeleteUsergroupFired(object sender, EventArgs e)
            {
                using (ReaderWriterLockManager writerLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
                {
                    PellaLor.Common.ObjectEventArgs e2 = e as PellaLor.Common.ObjectEventArgs;
                    if (e2 != null && e2.Result is Guid)
                    {
                        Guid usergroupID = (Guid)((PellaLor.Common.ObjectEventArgs)e).Result;
                        // GetDomainsByUsergroup returns a separate list, so deleting from
                        // _entryList does not disturb this loop.
                        foreach (IDomain domain in GetDomainsByUsergroup(usergroupID))
                        {
                            DeleteDomainInternal(domain, SetSettingsTypeEnum.Local);
                        }
                    }
                }
            }
        } // DomainDirectory

        #endregion // DomainDirectory
    } // DomainDirectoryProvider
}
