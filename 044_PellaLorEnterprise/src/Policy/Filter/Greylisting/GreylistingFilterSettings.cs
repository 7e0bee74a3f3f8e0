using System;
using System.Runtime.Serialization;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Enterprise.Policy.Filter.Greylisting
{
    /// <summary>
    /// Settings of the greylisting filter: the minutes a new sender is delayed in and out of
    /// office hours, the office hours of the week, and whether a delayed sender is checked
    /// against the mail exchangers its domain's SPF record allows.
    /// </summary>
    [Serializable]
    public class GreylistingFilterSettings : Settings, IMailFilterSettings
    {
        #region Constants

        private const uint VERSION = 1;

        private const int DEFAULT_ACCEPT_SENDER_MINUTES = 20;

        private const int DEFAULT_ACCEPT_SENDER_MINUTES_OFFICE_HOURS = 10;

        private const bool DEFAULT_PERFORM_SPF_LOOKUP = true;

        /// <summary>
        /// The office hours grid: a row per day (0 is Monday), a column per hour.
        /// </summary>
        private const int DAYS = 7;

        private const int HOURS = 24;

        #endregion

        #region Variables

        private int _acceptSenderMinutes = DEFAULT_ACCEPT_SENDER_MINUTES;

        private int _acceptSenderMinutesOfficeHours = DEFAULT_ACCEPT_SENDER_MINUTES_OFFICE_HOURS;

        private bool _performSPFLookup = DEFAULT_PERFORM_SPF_LOOKUP;

        private bool[,] _officeHours = new bool[DAYS, HOURS];

        #endregion

        #region Constructors

        public GreylistingFilterSettings()
        {
        }

        protected GreylistingFilterSettings(GreylistingFilterSettings clone) : this()
        {
            _acceptSenderMinutes = clone._acceptSenderMinutes;
            _acceptSenderMinutesOfficeHours = clone._acceptSenderMinutesOfficeHours;
            _performSPFLookup = clone._performSPFLookup;
            _officeHours = (bool[,]) clone._officeHours.Clone();
        }

        protected GreylistingFilterSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Minutes a new sender is delayed out of office hours; 0 turns greylisting off.
        /// </summary>
        public int AcceptSenderMinutes
        {
            get { return _acceptSenderMinutes; }
            set { _acceptSenderMinutes = value; }
        }

        /// <summary>
        /// Minutes a new sender is delayed in office hours; 0 turns greylisting off.
        /// </summary>
        public int AcceptSenderMinutesOfficeHours
        {
            get { return _acceptSenderMinutesOfficeHours; }
            set { _acceptSenderMinutesOfficeHours = value; }
        }

        /// <summary>
        /// The office hours: [day, hour], day 0 is Monday.
        /// </summary>
        public bool[,] OfficeHours
        {
            get { return _officeHours; }
            set { _officeHours = value ?? new bool[DAYS, HOURS]; }
        }

        public bool PerformSPFLookup
        {
            get { return _performSPFLookup; }
            set { _performSPFLookup = value; }
        }

        /// <summary>
        /// The delay for a sender now, in office hours or out of them, by the time of the
        /// usergroup's time zone (the server's when the usergroup is not known).
        /// </summary>
        public int GetAcceptSenderMinutes(Guid usergroupID)
        {
            DateTime now = DateTime.Now;
            try
            {
                IPluginHost pluginHost = ObjectContainer.ResolveSingleton<IPluginHost>(true);
                IPluginUsergroup usergroup = pluginHost != null && pluginHost.UsergroupList != null ? pluginHost.UsergroupList.GetUsergroup(usergroupID) : null;
                if (usergroup != null)
                {
                    now = TimeZoneEx.GetTimeZoneEx(usergroup.TimeZoneType).CurrentTime;
                }
            }
            catch (Exception)
            {
            }
            int day = ((int) now.DayOfWeek + DAYS - 1) % DAYS;
            bool officeHour = day < _officeHours.GetLength(0) && now.Hour < _officeHours.GetLength(1) && _officeHours[day, now.Hour];
            return officeHour ? _acceptSenderMinutesOfficeHours : _acceptSenderMinutes;
        }

        #endregion

        #region Settings

        public override uint Version
        {
            get { return VERSION; }
        }

        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            writer.Write(_acceptSenderMinutes);
            writer.Write(_acceptSenderMinutesOfficeHours);
            writer.Write(_performSPFLookup);
            for (int day = 0; day != DAYS; day++)
            {
                for (int hour = 0; hour != HOURS; hour++)
                {
                    writer.Write(_officeHours[day, hour]);
                }
            }
        }

        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            if (version == VERSION)
            {
                _acceptSenderMinutes = reader.ReadInt32(DEFAULT_ACCEPT_SENDER_MINUTES);
                _acceptSenderMinutesOfficeHours = reader.ReadInt32(DEFAULT_ACCEPT_SENDER_MINUTES_OFFICE_HOURS);
                _performSPFLookup = reader.ReadBoolean(DEFAULT_PERFORM_SPF_LOOKUP);
                _officeHours = new bool[DAYS, HOURS];
                for (int day = 0; day != DAYS; day++)
                {
                    for (int hour = 0; hour != HOURS; hour++)
                    {
                        _officeHours[day, hour] = reader.ReadBoolean(false);
                    }
                }
            }
        }

        #endregion

        #region IMailFilterSettings

        public void AddProcessingResultCacheKeyMemberVariables(MailFilterProcessingResultCacheKeyBuilder cacheKeyBuilder)
        {
            // The filter's results are never cached (they depend on the time and the table).
        }

        public void JsonSerialize(JsonWriter writer)
        {
            bool[] officeHours = new bool[DAYS * HOURS];
            for (int i = 0; i != officeHours.Length; i++)
            {
                officeHours[i] = _officeHours[i / HOURS, i % HOURS];
            }
            writer.Serialize(new JsonAttributeSerializer[]
                {
                    writer.CreateAttributeSerializer("AcceptSenderMinutes", _acceptSenderMinutes, true),
                    writer.CreateAttributeSerializer("AcceptSenderMinutesOfficeHours", _acceptSenderMinutesOfficeHours, true),
                    writer.CreateAttributeSerializer("PerformSPFLookup", _performSPFLookup, true),
                    writer.CreateAttributeSerializer("OfficeHours", officeHours, true),
                });
        }

        public void JsonDeserialize(JsonReader reader)
        {
            reader.Deserialize(new JsonAttributeDeserializer[]
                {
                    reader.CreateAttributeDeserializer("AcceptSenderMinutes", delegate(int v) { _acceptSenderMinutes = v; }, DEFAULT_ACCEPT_SENDER_MINUTES, true),
                    reader.CreateAttributeDeserializer("AcceptSenderMinutesOfficeHours", delegate(int v) { _acceptSenderMinutesOfficeHours = v; }, DEFAULT_ACCEPT_SENDER_MINUTES_OFFICE_HOURS, true),
                    reader.CreateAttributeDeserializer("PerformSPFLookup", delegate(bool v) { _performSPFLookup = v; }, DEFAULT_PERFORM_SPF_LOOKUP, true),
                    reader.CreateAttributeDeserializer("OfficeHours", delegate(bool[] v)
                        {
                            _officeHours = new bool[DAYS, HOURS];
                            for (int i = 0; v != null && i != Math.Min(v.Length, DAYS * HOURS); i++)
                            {
                                _officeHours[i / HOURS, i % HOURS] = v[i];
                            }
                        }, null, true),
                });
        }

        public virtual IMailFilterSettings Clone()
        {
            return new GreylistingFilterSettings(this);
        }

        /// <summary>
        /// The delays are 0 (off) or positive.
        /// </summary>
        public bool Validate()
        {
            return _acceptSenderMinutes >= 0 && _acceptSenderMinutesOfficeHours >= 0;
        }

        #endregion
    }
}
