#region Imports

using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;

#endregion

namespace PellaLor.Common.Plugin.v1.UserDirectory
{
    /// <summary>
    /// The read-only list of usergroups that the plug-in host hands to plug-ins (and the remoting
    /// interface to the administration): the host fills it through AddInternal.
    /// </summary>
    [Serializable]
    public sealed class PluginUsergroupList : Settings, IPluginUsergroupList
    {
        #region constants
        private const uint VERSION = 1;
        #endregion

        #region members
        private List<IPluginUsergroup> _usergroups = new List<IPluginUsergroup>();
        #endregion

        #region constructor
        public PluginUsergroupList()
        {
        }

        private PluginUsergroupList(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region methods
        /// <summary>
        /// Adds a usergroup; only the host that builds the list calls it.
        /// </summary>
        internal void AddInternal(IPluginUsergroup usergroup)
        {
            _usergroups.Add(usergroup);
        }

        /// <summary>
        /// Returns the usergroup with the given ID, or null when the list does not hold it.
        /// </summary>
        public IPluginUsergroup GetUsergroup(Guid usergroupID)
        {
            return _usergroups.Find(delegate(IPluginUsergroup usergroup) { return usergroup.UsergroupID == usergroupID; });
        }

        public int Count
        {
            get { return _usergroups.Count; }
        }

        public IEnumerator<IPluginUsergroup> GetEnumerator()
        {
            return _usergroups.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _usergroups.GetEnumerator();
        }

        public override uint Version
        {
            get { return VERSION; }
        }

        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            writer.Write(_usergroups.Count);
            foreach (IPluginUsergroup usergroup in _usergroups)
            {
                writer.WriteObject(usergroup);
            }
        }

        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            _usergroups = new List<IPluginUsergroup>();
            if (version == VERSION)
            {
                int count = reader.ReadInt32(0);
                for (int i = 0; i != count; ++i)
                {
                    _usergroups.Add(reader.ReadObject(null) as IPluginUsergroup);
                }
            }
        }
        #endregion
    }
}
