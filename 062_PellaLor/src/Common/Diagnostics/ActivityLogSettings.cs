/*
 * Holds the activity log's options: whether it is on, which activity flags it records, whether
 * AutoDelete is set, and the retention days passed to the file logger. The values load from and
 * save to a named configuration section with the same four keys. They also round-trip through the
 * fast binary serializer, where version 2 adds RetentionDays to the fields of version 1.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Diagnostics
{
    /// <summary>
    /// Activity Log Settings
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public sealed class ActivityLogSettings : BaseSettings
    {
        #region Public Variables
        /// <summary>
        /// Defaults are used for new settings and as the fallback values when reading older or
        /// shorter data (Enabled and AutoDelete: see BaseSettings).
        /// </summary>
        public ActivityTypeEnum Activities = DEFAULT_ACTIVITYLOG_ACTIVITIES;
        /// <summary>
        /// Matches the fallback that ReadInt32 uses for a version 2 stream; version 1 data leaves
        /// this field unchanged.
        /// </summary>
        public int RetentionDays = 10;
        #endregion Private Variables

        #region Constructors
        public ActivityLogSettings() : base()
        {
        }

        // FastSerializableObject binary serialization constructor
        private ActivityLogSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region Constants
        /// <summary>
        /// Static, so it is initialized before any instance's Activities initializer uses it.
        /// </summary>
        private static readonly ActivityTypeEnum DEFAULT_ACTIVITYLOG_ACTIVITIES = ActivityTypeEnum.MessageProcessed | ActivityTypeEnum.MessageBlocked | ActivityTypeEnum.MessageIgnored;
        #endregion Constants

        #region Configuration file
        /// <summary>
        /// Reads the values stored under LogSettings/ActivityLog; missing values keep the current
        /// ones.
        /// </summary>
        public void LoadConfigurationSection()
        {
            DiagnosticsLogConfigurationSection.Load("ActivityLog", section =>
            {
                Enabled = section.GetBoolean("Enabled", Enabled);
                // Activities is stored as its uint value. Casting back resolves a combination of
                // flags to a new ActivityTypeEnum instance, not to one of the named ones.
                Activities = (ActivityTypeEnum)section.GetUInt32("Activities", (uint)Activities);
                AutoDelete = section.GetBoolean("AutoDelete", AutoDelete);
                RetentionDays = section.GetInt32("RetentionDays", RetentionDays);
            });
        }

        public void SaveConfigurationSection()
        {
            DiagnosticsLogConfigurationSection.Save("ActivityLog", section =>
            {
                section.SetValue("Enabled", Enabled);
                section.SetValue("Activities", (uint)Activities);
                section.SetValue("AutoDelete", AutoDelete);
                section.SetValue("RetentionDays", RetentionDays);
            });
        }
        #endregion

        #region Serialization Callbacks Implementation
        // Implementation of IFastSerializableObject
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            // Both versions read the fields back in this order. A new field goes at the end,
            // together with a new Version and a new case.
            writer.Write(Enabled);
            writer.Write((uint)Activities);
            writer.Write(AutoDelete);
            writer.Write(RetentionDays);
        }
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            // Versions other than 1 and 2 read nothing and leave every field at its current value.
            switch (version)
            {
                case 2:
                    {
                        Enabled = reader.ReadBoolean(false);
                        Activities = (ActivityTypeEnum)reader.ReadUInt32(DEFAULT_ACTIVITYLOG_ACTIVITIES);
                        AutoDelete = reader.ReadBoolean(true);
                        RetentionDays = reader.ReadInt32(10);
                        break;
                    }
                // Version 1 streams end after AutoDelete, so RetentionDays keeps its current
                // value.
                case 1:
                    {
                        Enabled = reader.ReadBoolean(false);
                        Activities = (ActivityTypeEnum)reader.ReadUInt32(DEFAULT_ACTIVITYLOG_ACTIVITIES);
                        AutoDelete = reader.ReadBoolean(true);
                        break;
                    }
            }
        }
        // Implementation of IFastSerializableObject
        public override uint Version { get { return 2; } }
        #endregion Serialization Callbacks Implementation
    }
}
