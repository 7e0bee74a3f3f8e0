/*
 * Holds the exception log's settings and moves them between three forms: the
 * LogSettings/ExceptionLog configuration section, a versioned binary serialized form, and the
 * object that ExceptionLog.GetSettings and SetSettings exchange. Enabled and AutoDelete are
 * inherited from BaseSettings. The fields declared here are the log flags, the minimum level and
 * the retention in days.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;


using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;


namespace PellaLor.Common.Diagnostics
{
    [ComVisible(false)]
    [Serializable]
    public sealed class ExceptionLogSettings : BaseSettings
    {
        public DiagnosticsLogTypeEnum LogType = DEFAULT_EXCEPTIONLOG_TYPE;
        public ExceptionLevelEnum LogLevel = ExceptionLevelEnum.Important;
        public int RetentionDays = 10;

        private static readonly DiagnosticsLogTypeEnum DEFAULT_EXCEPTIONLOG_TYPE = DiagnosticsLogTypeEnum.adUnspecified;

        public ExceptionLogSettings()
        {
        }

        private ExceptionLogSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Reads the values stored under LogSettings/ExceptionLog; missing values keep the current
        /// ones.
        /// </summary>
        public void LoadConfigurationSection()
        {
            DiagnosticsLogConfigurationSection.Load("ExceptionLog", section =>
            {
                Enabled = section.GetBoolean("Enabled", Enabled);
                // The cast goes through DiagnosticsLogTypeEnum's implicit conversion, so a stored
                // combination such as 24 (file and event log) becomes a new instance described as
                // "Resolved:24".
                LogType = (DiagnosticsLogTypeEnum)section.GetUInt32("LogType", (uint)LogType);
                LogLevel = (ExceptionLevelEnum)section.GetUInt32("LogLevel", (uint)LogLevel);
                AutoDelete = section.GetBoolean("AutoDelete", AutoDelete);
                RetentionDays = section.GetInt32("RetentionDays", RetentionDays);
            });
        }

        public void SaveConfigurationSection()
        {
            DiagnosticsLogConfigurationSection.Save("ExceptionLog", section =>
            {
                section.SetValue("Enabled", Enabled);
                section.SetValue("LogType", (uint)LogType);
                section.SetValue("LogLevel", (uint)LogLevel);
                section.SetValue("AutoDelete", AutoDelete);
                section.SetValue("RetentionDays", RetentionDays);
            });
        }

        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            // The write order here must match the read order in DeserializeObjectDataCallback;
            // changing one without the other, or without raising Version, misreads stored data.
            writer.Write(Enabled);
            writer.Write((uint)LogType);
            writer.Write((uint)LogLevel);
            writer.Write(AutoDelete);
            writer.Write(RetentionDays);
        }

        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            if (version == 2)
            {
                Enabled = reader.ReadBoolean(false);
                LogType = (DiagnosticsLogTypeEnum)reader.ReadUInt32((uint)DEFAULT_EXCEPTIONLOG_TYPE);
                LogLevel = (ExceptionLevelEnum)reader.ReadUInt32((uint)ExceptionLevelEnum.Important);
                AutoDelete = reader.ReadBoolean(true);
                RetentionDays = reader.ReadInt32(10);
            } 
            else if (version == 1)
            {
                // Version 1 data has no retention, so RetentionDays is not read and keeps its
                // current value; a version other than 1 or 2 reads nothing at all.
                Enabled = reader.ReadBoolean(false);
                LogType = (DiagnosticsLogTypeEnum)reader.ReadUInt32((uint)DEFAULT_EXCEPTIONLOG_TYPE);
                LogLevel = (ExceptionLevelEnum)reader.ReadUInt32((uint)ExceptionLevelEnum.Important);
                AutoDelete = reader.ReadBoolean(true);
            }
        }

        public override uint Version
        {
            // Must name the newest layout that DeserializeObjectDataCallback handles, which is
            // currently the one with RetentionDays.
            get { return 2; }
        }
    }
}
