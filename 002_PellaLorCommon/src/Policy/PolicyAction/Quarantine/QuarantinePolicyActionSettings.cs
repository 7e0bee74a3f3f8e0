using System;
using System.Runtime.Serialization;
using System.Text;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Compression;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Web.Controls;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine
{
    /// <summary>
    /// Settings of the quarantine action of one policy: how the quarantined mail is compressed, how
    /// long it is kept, what its users may do with it and the weekly hours at which they are told
    /// about it (a 7 by 24 grid, [day, hour], day 0 is Monday, in the time zone of the usergroup).
    /// </summary>
    [Serializable]
    public sealed class QuarantinePolicyActionSettings : PellaLor.Common.Data.Settings, IPolicyActionSettings, IAutomateSerialization
    {
        #region Constants

        private const int DAYS_IN_A_WEEK = 7;

        private const int HOURS_IN_A_DAY = 24;

        private const int DEFAULT_RETENTION_DAYS = 30;

        #endregion

        #region Fields

        /// <summary>
        /// How the quarantined mail is stored; the action stores None and Deflate.
        /// </summary>
        public CompressionTypeEnum CompressionType = CompressionTypeEnum.Deflate;

        /// <summary>
        /// True when quarantined mail older than RetentionDays is deleted.
        /// </summary>
        public bool RetentionEnabled = true;

        public int RetentionDays = DEFAULT_RETENTION_DAYS;

        /// <summary>
        /// True when the users may release their quarantined mail.
        /// </summary>
        public bool AllowUserUnlockEmails = true;

        /// <summary>
        /// True when the users may delete their quarantined mail.
        /// </summary>
        public bool AllowUsersDeleteEmails = true;

        /// <summary>
        /// True when the notification mails carry the link to the administration.
        /// </summary>
        public bool ShowAdminLinkInNotificationEmails;

        /// <summary>
        /// The view the notification hours were chosen in.
        /// </summary>
        public TimeSelectionControl.ViewTypeEnum NotificationType = TimeSelectionControl.ViewTypeEnum.Advanced;

        /// <summary>
        /// The notification hours, row by row ([day * 24 + hour]); no hour is chosen by default.
        /// </summary>
        private bool[] _notificationTime = new bool[DAYS_IN_A_WEEK * HOURS_IN_A_DAY];

        #endregion

        #region Constructors

        public QuarantinePolicyActionSettings()
        {
        }

        private QuarantinePolicyActionSettings(QuarantinePolicyActionSettings clone)
        {
            CompressionType = clone.CompressionType;
            RetentionEnabled = clone.RetentionEnabled;
            RetentionDays = clone.RetentionDays;
            AllowUserUnlockEmails = clone.AllowUserUnlockEmails;
            AllowUsersDeleteEmails = clone.AllowUsersDeleteEmails;
            ShowAdminLinkInNotificationEmails = clone.ShowAdminLinkInNotificationEmails;
            NotificationType = clone.NotificationType;
            _notificationTime = (bool[])clone._notificationTime.Clone();
        }

        public QuarantinePolicyActionSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Notification time

        /// <summary>
        /// The weekly notification hours, [day, hour], in the time zone of the usergroup.
        /// </summary>
        public bool[,] NotificationTime
        {
            get
            {
                bool[,] result = new bool[DAYS_IN_A_WEEK, HOURS_IN_A_DAY];
                for (int i = 0; i != _notificationTime.Length; i++)
                {
                    result[i / HOURS_IN_A_DAY, i % HOURS_IN_A_DAY] = _notificationTime[i];
                }
                return result;
            }
            set
            {
                bool[] notificationTime = new bool[DAYS_IN_A_WEEK * HOURS_IN_A_DAY];
                if (value != null)
                {
                    for (int day = 0; day != Math.Min(DAYS_IN_A_WEEK, value.GetLength(0)); day++)
                    {
                        for (int hour = 0; hour != Math.Min(HOURS_IN_A_DAY, value.GetLength(1)); hour++)
                        {
                            notificationTime[day * HOURS_IN_A_DAY + hour] = value[day, hour];
                        }
                    }
                }
                _notificationTime = notificationTime;
            }
        }

        /// <summary>
        /// The notification hours moved from the time zone of the usergroup to the time of the server.
        /// </summary>
        public bool[,] ShiftedNotificationTime(TimeZoneTypeEnum timeZoneType)
        {
            return TimeSelectionControl.TimeShiftSelections(NotificationTime, timeZoneType);
        }

        #endregion

        #region IPolicyActionSettings

        public bool Validate()
        {
            return (CompressionType == CompressionTypeEnum.None || CompressionType == CompressionTypeEnum.Deflate)
                && (!RetentionEnabled || RetentionDays > 0);
        }

        public IPolicyActionSettings Clone()
        {
            return new QuarantinePolicyActionSettings(this);
        }

        #endregion

        #region JSON

        public void JsonSerialize(JsonWriter writer)
        {
            StringBuilder notificationTime = new StringBuilder(_notificationTime.Length);
            foreach (bool selected in _notificationTime)
            {
                notificationTime.Append(selected ? '1' : '0');
            }

            writer.Serialize(
                writer.CreateAttributeSerializer("RetentionEnabled", RetentionEnabled, true),
                writer.CreateAttributeSerializer("RetentionDays", RetentionDays, true),
                writer.CreateAttributeSerializer("AllowUserUnlockEmails", AllowUserUnlockEmails, true),
                writer.CreateAttributeSerializer("AllowUsersDeleteEmails", AllowUsersDeleteEmails, true),
                writer.CreateAttributeSerializer("ShowAdminLinkInNotificationEmails", ShowAdminLinkInNotificationEmails, true),
                writer.CreateAttributeSerializer("NotificationTime", notificationTime.ToString(), true)
                );
        }

        public void JsonDeserialize(JsonReader reader)
        {
            reader.Deserialize(
                reader.CreateAttributeDeserializer("RetentionEnabled", (bool v) => RetentionEnabled = v, true, true),
                reader.CreateAttributeDeserializer("RetentionDays", (int v) => RetentionDays = v, DEFAULT_RETENTION_DAYS, true),
                reader.CreateAttributeDeserializer("AllowUserUnlockEmails", (bool v) => AllowUserUnlockEmails = v, true, true),
                reader.CreateAttributeDeserializer("AllowUsersDeleteEmails", (bool v) => AllowUsersDeleteEmails = v, true, true),
                reader.CreateAttributeDeserializer("ShowAdminLinkInNotificationEmails", (bool v) => ShowAdminLinkInNotificationEmails = v, false, true),
                reader.CreateAttributeDeserializer("NotificationTime", (string v) =>
                {
                    bool[] notificationTime = new bool[DAYS_IN_A_WEEK * HOURS_IN_A_DAY];
                    for (int i = 0; v != null && i != Math.Min(v.Length, notificationTime.Length); i++)
                    {
                        notificationTime[i] = v[i] == '1';
                    }
                    _notificationTime = notificationTime;
                }, null, true)
                );
        }

        #endregion
    }
}
