using System;
using System.Collections.Generic;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Threading;
using PellaLor.SMTP.Data;

namespace PellaLor.SMTP.UserDirectory
{
    /// <summary>
    /// The other half of the domain directory provider: it is a singleton of the object container, its directory
    /// loads the domains of the store when it is made and follows the domain, user and usergroup events, and its
    /// domains (Domain) are saved to and deleted from the store through it.
    /// </summary>
    internal sealed partial class DomainDirectoryProvider : ISingleton
    {
        internal sealed partial class DomainDirectory
        {
            internal DomainDirectory()
            {
                _domainList = new WildcardList();
                _entryList = new List<IDomain>();
                SyncObject = new ReaderWriterLock();

                Initialize();

                DistributedEventPool.Current.Publish(EVENTTAG_DOMAINDIRECTORY_ADDDOMAIN);
                DistributedEventPool.Current.Publish(EVENTTAG_DOMAINDIRECTORY_DELETEDOMAIN);
                DistributedEventPool.Current.Publish(EVENTTAG_DOMAINDIRECTORY_UPDATEDOMAIN);
                DistributedEventPool.Current.Subscribe(EVENTTAG_DOMAINDIRECTORY_ADDDOMAIN, OnAddDomainFired);
                DistributedEventPool.Current.Subscribe(EVENTTAG_DOMAINDIRECTORY_DELETEDOMAIN, OnDeleteDomainFired);
                DistributedEventPool.Current.Subscribe(EVENTTAG_DOMAINDIRECTORY_UPDATEDOMAIN, OnUpdateDomainFired);

                SolutionEventPool.Current.Subscribe("USERDIRECTORYDELETEUSERS", OnUserDeleteFired);
                SolutionEventPool.Current.Subscribe("USERGROUPDIRECTORYDELETEINTERNAL", OnDeleteUsergroupFired);
                SolutionEventPool.Current.Subscribe("USERGROUPDIRECTORYUPDATEINTERNAL", OnUserChangeFired);
            }
        }
    }

    /// <summary>
    /// A domain of the SMTP edition: its name, how mail for unknown recipients is treated (passed through, sent to
    /// the catch-all mailbox, refused, or its mailboxes detected until a date) and the usergroup it belongs to.
    /// </summary>
    [Serializable]
    public sealed class Domain : FastSerializableObject, IDomain
    {
        private Guid _uniqueID;
        private string _domainName;
        private DomainTypeEnum _domainType;
        private Guid _catchAllMailboxID;
        private DateTime _autoDetectMailboxesExpirationDateTime;
        private Guid _usergroupID;

        public Domain()
        {
        }

        public Domain(Guid uniqueID, string domainName, DomainTypeEnum domainType, Guid catchAllMailboxID, DateTime autoDetectMailboxesExpirationDateTime, Guid usergroupID)
        {
            _uniqueID = uniqueID;
            _domainName = domainName;
            _domainType = domainType;
            _catchAllMailboxID = catchAllMailboxID;
            _autoDetectMailboxesExpirationDateTime = autoDetectMailboxesExpirationDateTime;
            _usergroupID = usergroupID;
        }

        // a domain as the administration sends it over IPC (its fields read by DeserializeObjectData)
        private Domain(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public DomainTypeEnum DomainType
        {
            get { return _domainType; }
            set { _domainType = value; }
        }

        public Guid CatchAllMailboxID
        {
            get { return _catchAllMailboxID; }
            set { _catchAllMailboxID = value; }
        }

        public string DomainName
        {
            get { return _domainName; }
            set { _domainName = value; }
        }

        public Guid UsergroupID
        {
            get { return _usergroupID; }
        }

        public Guid UniqueID
        {
            get { return _uniqueID; }
        }

        public DateTime AutoDetectMailboxesExpirationDateTime
        {
            get { return _autoDetectMailboxesExpirationDateTime; }
            set { _autoDetectMailboxesExpirationDateTime = value; }
        }

        /// <summary>
        /// Writes the domain to the store; the domain directory, which holds it, calls this after it took it in or
        /// took its changes (and the mail processor after it changed an expired auto-detect domain).
        /// </summary>
        public void SaveToStore()
        {
            SMTPDataManager.Current.SetDomainInformation(this);
        }

        /// <summary>
        /// Deletes the domain from the store; the domain directory calls this after it removed it.
        /// </summary>
        public void DeleteFromStore()
        {
            SMTPDataManager.Current.DeleteDomain(this);
        }

        public override void SerializeObjectData(SerializationWriter writer)
        {
            writer.Write(_uniqueID);
            writer.Write(_domainName);
            writer.Write((byte)_domainType);
            writer.Write(_catchAllMailboxID);
            writer.Write(_autoDetectMailboxesExpirationDateTime);
            writer.Write(_usergroupID);
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            _uniqueID = reader.ReadGuid();
            _domainName = reader.ReadString();
            _domainType = (DomainTypeEnum)reader.ReadByte();
            _catchAllMailboxID = reader.ReadGuid();
            _autoDetectMailboxesExpirationDateTime = reader.ReadDateTime();
            _usergroupID = reader.ReadGuid();
        }

        public override bool Equals(object obj)
        {
            IDomain other = obj as IDomain;
            return other != null && other.UniqueID.Equals(_uniqueID);
        }

        public override int GetHashCode()
        {
            return _uniqueID.GetHashCode();
        }
    }
}
