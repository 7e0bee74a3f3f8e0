using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Principal;

using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Exchange.UserDirectory.ActiveDirectory
{
    /// <summary>
    /// Represents a group as found in a user directory.
    /// </summary>
    [Serializable]
    public class ExchangeActiveDirectoryGroup : Settings, IExchangeActiveDirectoryGroup, IPluginUserDirectoryEntity, IEqualityComparer<IExchangeActiveDirectoryGroup>
    {
        #region Variables

        /// <summary>
        /// Written through Version. DeserializeObjectDataCallback reads data only for this value,
        /// so change it whenever the field layout below changes.
        /// </summary>
        private const uint VERSION = 1;

        /// <summary>
        /// The unique ID.
        /// </summary>
        private Guid _uniqueID;

        /// <summary>
        /// The name.
        /// </summary>
        private string _name;

        /// <summary>
        /// The distinguished name.
        /// </summary>
        private string _distinguishedName;

        /// <summary>
        /// The sub groups.
        /// </summary>
        private HashSet<IExchangeActiveDirectoryGroup> _subGroups;

        #endregion

        /// <summary>
        /// Creates a new standard instance.
        /// </summary>
        public ExchangeActiveDirectoryGroup()
        {
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="uniqueID">The unique ID</param>
        /// <param name="name">The name</param>
        /// <param name="distinguishedName">The distinguished name</param>
        public ExchangeActiveDirectoryGroup(Guid uniqueID, string name, string distinguishedName)
        {
            _uniqueID = uniqueID;
            _name = name;
            _distinguishedName = distinguishedName;
        }

        /// <summary>
        /// For de-serialization.
        /// </summary>
        /// <param name="reader">The reader</param>
        public ExchangeActiveDirectoryGroup(SerializationReader reader) : base(reader) { }

        /// <summary>
        /// For de-serialization.
        /// </summary>
        /// <param name="info">The info</param>
        /// <param name="context">The context</param>
        protected ExchangeActiveDirectoryGroup(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// The field order here must match DeserializeObjectDataCallback. A null sub-group set is
        /// written as a count of 0.
        /// </summary>
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            writer.Write(_uniqueID);
            writer.Write(_name);
            writer.Write(_distinguishedName);
            int subGroupsSize = _subGroups == null ? 0 : _subGroups.Count;
            writer.Write(subGroupsSize);

            if (_subGroups != null)
            {
                foreach (IExchangeActiveDirectoryGroup subGroup in _subGroups)
                {
                    writer.WriteObject(subGroup);
                }
            }
        }

        /// <summary>
        /// Any other version leaves every field at its default.
        /// </summary>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            if (version == VERSION)
            {
                _uniqueID = reader.ReadGuid();
                _name = reader.ReadString();
                _distinguishedName = reader.ReadString();
                int subGroupsSize = reader.ReadInt32();
                // A count of 0 gives a null set. SubGroups and AddSubGroup create it on demand.
                _subGroups = subGroupsSize == 0 ? null : new HashSet<IExchangeActiveDirectoryGroup>();

                for (int i = 0; i != subGroupsSize; i++)
                {
                    // ReadObject runs for every counted entry so the reader stays aligned. Entries
                    // of another type are dropped, so the set can end up smaller than the count.
                    IExchangeActiveDirectoryGroup item = reader.ReadObject() as IExchangeActiveDirectoryGroup;
                    if (item != null)
                    {
                        _subGroups.Add(item);
                    }
                }
            }
        }

        public Guid UniqueID
        {
            get { return _uniqueID; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string DistinguishedName
        {
            get { return _distinguishedName; }
        }

        public virtual UserTypeEnum UserType
        {
            get { return UserTypeEnum.Group; }
        }

        /// <summary>
        /// Gets a list of the sub groups of this group.
        /// </summary>
        public HashSet<IExchangeActiveDirectoryGroup> SubGroups
        {
            get
            {
                // Never returns null. The first access creates an empty set.
                EnsureSubGroups();
                return _subGroups;
            }
        }

        /// <summary>
        /// Adds a sub group to the group.
        /// </summary>
        /// <param name="group">The sub group.</param>
        public void AddSubGroup(IExchangeActiveDirectoryGroup group)
        {
            EnsureSubGroups();

            // Duplicates are judged by the set's default comparer. With the overrides below,
            // groups of the same type with the same distinguished name count as one.
            if (!_subGroups.Contains(group))
            {
                _subGroups.Add(group);
            }
        }

        /// <summary>
        /// Gets the version of the object data serialized format (used when deserializing).
        /// </summary>
        public override uint Version
        {
            get { return VERSION; }
        }

        /// <summary>
        /// Returns false if either side is null, even when both are. Otherwise the comparison is
        /// x's own Equals(object).
        /// </summary>
        public bool Equals(IExchangeActiveDirectoryGroup x, IExchangeActiveDirectoryGroup y)
        {
            // Use the distinguished name as this is the same from all nodes.
            // The unique ID is not the same. It differs from node to node.
            if (ReferenceEquals(null, x) || ReferenceEquals(null, y))
            {
                return false;
            }

            if (ReferenceEquals(x, y))
            {
                return true;
            }

            return x.Equals(y);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            // The exact runtime type must match, so a subclass instance never equals a base
            // instance with the same distinguished name.
            return
                obj.GetType() == GetType() &&
                Equals(obj as ExchangeActiveDirectoryGroup);
        }

        public bool Equals(ExchangeActiveDirectoryGroup other)
        {
            // Use the distinguished name as this is the same from all nodes.
            // The unique ID is not the same. It differs from node to node.

            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Ordinal, case-sensitive comparison of distinguished names. Two null names compare
            // equal.
            return object.Equals(other._distinguishedName, _distinguishedName);
        }

        public int GetHashCode(IExchangeActiveDirectoryGroup obj)
        {
            // Delegates to the group's own hash so that it agrees with Equals(x, y).
            return obj.GetHashCode();
        }

        public override int GetHashCode()
        {
            // Needs a non-null distinguished name. It hashes the same field Equals compares, so
            // equal groups hash alike.
            return _distinguishedName.GetHashCode();
        }

        private void EnsureSubGroups()
        {
            if (_subGroups == null)
            {
                _subGroups = new HashSet<IExchangeActiveDirectoryGroup>();
            }
        }
    }
}
