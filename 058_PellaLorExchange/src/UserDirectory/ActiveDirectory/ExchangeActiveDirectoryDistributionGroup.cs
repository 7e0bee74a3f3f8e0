/*
 * Models a distribution group as a group with one primary SMTP address, optional secondary
 * addresses, a case-insensitive set of member SMTP addresses and a combined member user state. The
 * member set may be null after deserialization, so every member accessor first runs
 * EnsureMemberSMTPAddresses. Serialization appends a versioned block after the base class data,
 * and the reader must consume fields in exactly the order the writer emits them. Version 2 and
 * version 1 blocks are read; version 1 has no combined state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.UserDirectory;

namespace PellaLor.Exchange.UserDirectory.ActiveDirectory
{
    [Serializable]
    public sealed class ExchangeActiveDirectoryDistributionGroup : ExchangeActiveDirectoryGroup, IExchangeActiveDirectoryDistributionGroup
    {
        /// <summary>
        /// Written after the base data and compared on read to pick the field layout.
        /// </summary>
        private const uint VERSION = 2;

        private HashSet<string> _memberSMTPAddresses = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

        private string _primarySMTPAddress;
        private string[] _secondarySMTPAddresses;

        private UserStateEnum _combinedMemberUserState;

        public ExchangeActiveDirectoryDistributionGroup() { }

        public ExchangeActiveDirectoryDistributionGroup(Guid uniqueID, string name, string distinguishedName, string primarySMTPAddress, string[] secondarySMTPAddresses)
            : base(uniqueID, name, distinguishedName)
        {
            _primarySMTPAddress = primarySMTPAddress;
            // The array is stored as passed, so later changes by the caller show through
            // SecondarySMTPAddresses.
            _secondarySMTPAddresses = secondarySMTPAddresses;
        }

        public ExchangeActiveDirectoryDistributionGroup(SerializationReader reader)
            : base(reader) { }

        private ExchangeActiveDirectoryDistributionGroup(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        #region ISerializationObject Members

        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            base.SerializeObjectDataCallback(writer);

            // The block layout is version, primary address, secondary count and entries, member
            // count and entries, then the combined state as an int.
            writer.Write(VERSION);

            writer.Write(_primarySMTPAddress);

            // A null array is written as count 0, so it is read back as an empty array, not null.
            int count = (_secondarySMTPAddresses == null ? 0 : _secondarySMTPAddresses.Length);
            writer.Write(count);

            for (int i = 0; i != count; i++)
            {
                writer.Write(_secondarySMTPAddresses[i]);
            }

            count = (_memberSMTPAddresses == null ? 0 : _memberSMTPAddresses.Count);
            writer.Write(count);

            if (_memberSMTPAddresses != null)
            {
                foreach (string memberSMTPAddress in _memberSMTPAddresses)
                {
                    writer.Write(memberSMTPAddress);
                }
            }

            writer.Write((int)_combinedMemberUserState);
        }

        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            base.DeserializeObjectDataCallback(reader, version);

            // The version read from the stream replaces the parameter passed in. Any value other
            // than 2 or 1 reads nothing further and leaves the fields unchanged.
            version = reader.ReadUInt32();

            if (version == VERSION)
            {
                _primarySMTPAddress = reader.ReadString();

                int count = reader.ReadInt32(0);
                _secondarySMTPAddresses = new string[count];

                for (int i = 0; i != count; i++)
                {
                    _secondarySMTPAddresses[i] = reader.ReadString();
                }

                count = reader.ReadInt32(0);

                // A count of 0 leaves the set null; EnsureMemberSMTPAddresses recreates it on
                // first use.
                _memberSMTPAddresses = (count == 0 ? null : new HashSet<string>(StringComparer.InvariantCultureIgnoreCase));

                if (_memberSMTPAddresses != null)
                {
                    for (int i = 0; i != count; i++)
                    {
                        _memberSMTPAddresses.Add(reader.ReadString());
                    }
                }

                // Only the low byte is kept, so a stored 257 becomes state 1.
                _combinedMemberUserState = (UserStateEnum)((byte)(reader.ReadInt32(0)));
            }
            else if (version == 1)
            {
                _primarySMTPAddress = reader.ReadString();

                int count = reader.ReadInt32(0);
                _secondarySMTPAddresses = new string[count];

                for (int i = 0; i != count; i++)
                {
                    _secondarySMTPAddresses[i] = reader.ReadString();
                }

                count = reader.ReadInt32(0);

                _memberSMTPAddresses = (count == 0 ? null : new HashSet<string>(StringComparer.InvariantCultureIgnoreCase));

                if (_memberSMTPAddresses != null)
                {
                    for (int i = 0; i != count; i++)
                    {
                        _memberSMTPAddresses.Add(reader.ReadString());
                    }
                }
            }
        }

        #endregion

        #region IExchangeActiveDirectoryDistributionGroup Members

        public UserStateEnum CombinedMemberUserState
        {
            get { return _combinedMemberUserState; }
            set { _combinedMemberUserState = value; }
        }

        #endregion

        #region IPluginMailEnabledEntity Members

        public string PrimarySMTPAddress
        {
            get { return _primarySMTPAddress; }
        }

        public string[] SecondarySMTPAddresses
        {
            get { return _secondarySMTPAddresses; }
        }

        #endregion

        #region IPluginUserDirectoryEntity Members

        public override UserTypeEnum UserType
        {
            get { return UserTypeEnum.DistributionGroup; }
        }

        #endregion

        /// <summary>
        /// Returns the live set rather than a copy, so changes made by callers alter this group.
        /// </summary>
        public HashSet<string> MemberSMTPAddresses
        {
            get
            {
                EnsureMemberSMTPAddresses();
                return _memberSMTPAddresses;
            }
        }

        /// <summary>
        /// The index starts at -1 so the primary address comes first. With two secondary addresses
        /// it yields three values: the primary address, then secondary 0, then secondary 1.
        /// </summary>
        public IEnumerable<string> EnumerateGroupSMTPAddresses()
        {
            for (int i = -1, len = (_secondarySMTPAddresses == null ? 0 : _secondarySMTPAddresses.Length); i != len; i++)
            {
                yield return (i == -1 ? _primarySMTPAddress : _secondarySMTPAddresses[i]);
            }
        }

        public void AddMemberSMTPAddress(string smtpAddress)
        {
            EnsureMemberSMTPAddresses();

            // The Contains check is redundant with HashSet.Add, which already ignores duplicates
            // under the case-insensitive comparer.
            if (!_memberSMTPAddresses.Contains(smtpAddress))
            {
                _memberSMTPAddresses.Add(smtpAddress);
            }
        }

        /// <summary>
        /// The list must not be null, because the foreach over it would throw.
        /// </summary>
        public void AddMemberSMTPAddresses(string primarySMTPAddress, List<string> secondarySMTPAddresses)
        {
            AddMemberSMTPAddress(primarySMTPAddress);

            foreach (string addr in secondarySMTPAddresses)
            {
                AddMemberSMTPAddress(addr);
            }
        }

        public void GetMemberSMTPAddresses(HashSet<string> smtpAddressSet)
        {
            EnsureMemberSMTPAddresses();
            // Duplicates are judged by the comparer of the caller's set, not by this group's
            // case-insensitive comparer.
            smtpAddressSet.UnionWith(_memberSMTPAddresses);
        }

        private void EnsureMemberSMTPAddresses()
        {
            if (_memberSMTPAddresses == null)
            {
                _memberSMTPAddresses = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Equality is decided entirely by the base group; addresses and state play no part.
        /// </summary>
        public bool Equals(ExchangeActiveDirectoryDistributionGroup other)
        {
            return base.Equals((ExchangeActiveDirectoryGroup)other);
        }
    }
}
