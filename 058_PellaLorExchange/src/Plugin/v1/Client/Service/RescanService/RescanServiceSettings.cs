/*
 * Holds the rescan settings as a list of per-usergroup entries and carries them through binary
 * serialization, JSON and cloning. The service reads and edits the list through AllSettings,
 * GetUsergroupSetting and SetUsergroupSetting. These keep at most one entry per usergroup ID, as
 * long as entries are added only through SetUsergroupSetting.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Resources.Text;
using SFReader = PellaLor.Common.IO.Serialization.SerializationReaderProxy;
using SFWriter = PellaLor.Common.IO.Serialization.SerializationWriter;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.RescanService
{
    [Serializable]
    public sealed class RescanServiceSettings : Settings, IPluginServiceSettings, IJSONSerializableObject, ICloneable<IPluginServiceSettings>
    {
        /// <summary>
        /// Returned by Version; DeserializeObjectDataCallback reads data only when the stored
        /// version equals this value.
        /// </summary>
        private const UInt32 VERSION = 1;

        private List<RescanServiceUsergroupSetting> _usergroupSettingsList = new List<RescanServiceUsergroupSetting>();

        public RescanServiceSettings()
        { }

        private RescanServiceSettings(RescanServiceSettings clone)
        {
            // The list is copied through CloneableHelper rather than assigned by reference.
            _usergroupSettingsList = CloneableHelper.Clone(clone._usergroupSettingsList);
        }

        private RescanServiceSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public override void DeserializeObjectDataCallback(SFReader reader, UInt32 version)
        {
            // Data of any other version is skipped, and the list keeps its initial empty value.
            if (VERSION == version)
            {
                // The count comes first, followed by that many objects, matching the order
                // SerializeObjectDataCallback writes them in; both sides must change together.
                Int32 count = reader.ReadInt32();
                _usergroupSettingsList = new List<RescanServiceUsergroupSetting>(count);

                for (int i = 0; i != count; ++i)
                {
                    var setting = reader.ReadObject(null) as RescanServiceUsergroupSetting;
                    // Objects that are not usergroup settings are dropped, so the list can end up
                    // shorter than count.
                    if (setting != null)
                    {
                        _usergroupSettingsList.Add(setting);
                    }
                }
            }
        }

        public override void SerializeObjectDataCallback(SFWriter writer)
        {
            int count = _usergroupSettingsList.Count;
            writer.Write(count);

            for (int i = 0; i != count; ++i)
            {
                writer.WriteObject(_usergroupSettingsList[i]);
            }
        }

        #region Methods used by service

        /// <summary>
        /// Returns the live list, so changes made through it change these settings directly.
        /// </summary>
        internal List<RescanServiceUsergroupSetting> AllSettings
        {
            get { return _usergroupSettingsList; }
        }

        internal RescanServiceUsergroupSetting GetUsergroupSetting(Guid usergroupID)
        {
            int index = GetRescanServiceUsergroupSettingIndex(usergroupID);
            if (index != -1)
            {
                return _usergroupSettingsList[index];
            }

            // The default for a missing usergroup is returned but not stored, so repeated calls
            // give separate objects.
            return new RescanServiceUsergroupSetting(usergroupID);
        }

        internal void SetUsergroupSetting(RescanServiceUsergroupSetting setting)
        {
            // Matches by usergroup ID, so a setting for a known group replaces the old entry in
            // place and keeps its position.
            int index = GetRescanServiceUsergroupSettingIndex(setting.UsergroupID);

            if (index != -1)
            {
                _usergroupSettingsList[index] = setting;
            }
            else
            {
                _usergroupSettingsList.Add(setting);
            }
        }

        /// <summary>
        /// Linear search that returns the first match, or -1 when no entry has the ID.
        /// </summary>
        private int GetRescanServiceUsergroupSettingIndex(Guid usergroupID)
        {
            int count = _usergroupSettingsList.Count;

            for (int i = 0; i != count; ++i)
            {
                if (_usergroupSettingsList[i].UsergroupID.Equals(usergroupID))
                {
                    return i;
                }
            }

            return -1;
        }

        #endregion //Methods used by service

        public override uint Version
        {
            get { return VERSION; }
        }

        public void JsonSerialize(JsonWriter writer)
        {
            JsonWriterExtensions.Serialize(writer, new JsonAttributeSerializer[]
            {
                JsonWriterExtensions.CreateAttributeSerializer(writer, "UsergroupSettingsList", _usergroupSettingsList, true)
            });
        }

        public void JsonDeserialize(JsonReader reader)
        {
            JsonReaderExtensions.Deserialize(reader, new JsonAttributeDeserializer[]
            {
                JsonReaderExtensions.CreateAttributeDeserializer<RescanServiceUsergroupSetting>(reader, "UsergroupSettingsList", list => _usergroupSettingsList = list, null, true)
            });

            // If the JSON holds no list, this field can be null; replacing it keeps AllSettings
            // from returning null.
            if (_usergroupSettingsList == null)
            {
                _usergroupSettingsList = new List<RescanServiceUsergroupSetting>();
            }
        }

        public IPluginServiceSettings Clone()
        {
            return new RescanServiceSettings(this);
        }

        public bool Validate()
        {
            return true;
        }
    }
}
