using System;
using System.Runtime.Serialization;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Update;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.RescanService
{
    /// <summary>
    /// The rescan setting of one usergroup: whether its mailboxes are rescanned, whether only unread mails are, and the
    /// hours of the week the rescan runs ([day, hour], day 0 being Monday).
    /// </summary>
    [Serializable]
    public sealed class RescanServiceUsergroupSetting : Settings, IJSONSerializableObject, ICloneable<RescanServiceUsergroupSetting>
    {
        private const uint VERSION = 1;
        private const int DAYS_IN_A_WEEK = 7;
        private const int HOURS_IN_A_DAY = 24;

        private Guid _usergroupID = Guid.Empty;
        private bool _enabled;
        private bool _onlyScanUnread;
        private bool[,] _rescanTime = new bool[DAYS_IN_A_WEEK, HOURS_IN_A_DAY];

        public RescanServiceUsergroupSetting()
        {
        }

        internal RescanServiceUsergroupSetting(Guid usergroupID)
        {
            _usergroupID = usergroupID;
        }

        private RescanServiceUsergroupSetting(RescanServiceUsergroupSetting clone)
        {
            _usergroupID = clone._usergroupID;
            _enabled = clone._enabled;
            _onlyScanUnread = clone._onlyScanUnread;
            _rescanTime = (bool[,])clone._rescanTime.Clone();
        }

        private RescanServiceUsergroupSetting(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            if (version == VERSION)
            {
                _usergroupID = reader.ReadGuid(Guid.Empty);
                _enabled = reader.ReadBoolean(false);
                _onlyScanUnread = reader.ReadBoolean(false);
                string rescanTime = reader.ReadString(null);
                if (rescanTime != null)
                {
                    _rescanTime = UpdateManagerService.UpdateSettings.ParseUpdateTime(rescanTime);
                }
            }
        }

        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            writer.Write(_usergroupID);
            writer.Write(_enabled);
            writer.Write(_onlyScanUnread);
            writer.Write(UpdateManagerService.UpdateSettings.FormatUpdateTime(_rescanTime));
        }

        public override uint Version
        {
            get { return VERSION; }
        }

        internal Guid UsergroupID
        {
            get { return _usergroupID; }
        }

        internal bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        internal bool OnlyScanUnread
        {
            get { return _onlyScanUnread; }
            set { _onlyScanUnread = value; }
        }

        internal bool[,] RescanTime
        {
            get { return _rescanTime; }
            set { _rescanTime = value ?? new bool[DAYS_IN_A_WEEK, HOURS_IN_A_DAY]; }
        }

        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("UsergroupID", _usergroupID),
                writer.CreateAttributeSerializer("Enabled", _enabled),
                writer.CreateAttributeSerializer("OnlyScanUnread", _onlyScanUnread),
                writer.CreateAttributeSerializer("RescanTime", UpdateManagerService.UpdateSettings.FormatUpdateTime(_rescanTime)));
        }

        public void JsonDeserialize(JsonReader reader)
        {
            reader.Deserialize(
                reader.CreateAttributeDeserializer("UsergroupID", v => _usergroupID = v, Guid.Empty),
                reader.CreateAttributeDeserializer("Enabled", v => _enabled = v, false),
                reader.CreateAttributeDeserializer("OnlyScanUnread", v => _onlyScanUnread = v, false),
                reader.CreateAttributeDeserializer("RescanTime", (string v) => { if (v != null) _rescanTime = UpdateManagerService.UpdateSettings.ParseUpdateTime(v); }, null));
        }

        public RescanServiceUsergroupSetting Clone()
        {
            return new RescanServiceUsergroupSetting(this);
        }
    }
}
