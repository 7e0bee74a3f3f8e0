using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Diagnostics
{
    /// <summary>
    /// SPF Log Settings: whether the sender policy checks are written, and how long their files are kept.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public sealed class SPFLogSettings : Settings
    {
        #region Public Variables
        public bool Enabled = false;
        public bool AutoDelete = true;
        public int RetentionDays = 10;
        #endregion Public Variables

        #region Constants
        internal const string LOG_NAME = "SPFLog";
        #endregion Constants

        #region Constructors
        public SPFLogSettings() : base()
        {
        }

        // FastSerializableObject binary serialization constructor
        private SPFLogSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region Configuration file
        /// <summary>
        /// Reads the values stored under LogSettings/SPFLog; missing values keep the current ones.
        /// </summary>
        public void LoadConfigurationSection()
        {
            DiagnosticsLogConfigurationSection.Load(LOG_NAME, section =>
            {
                Enabled = section.GetBoolean("Enabled", Enabled);
                AutoDelete = section.GetBoolean("AutoDelete", AutoDelete);
                RetentionDays = section.GetInt32("RetentionDays", RetentionDays);
            });
        }

        public void SaveConfigurationSection()
        {
            DiagnosticsLogConfigurationSection.Save(LOG_NAME, section =>
            {
                section.SetValue("Enabled", Enabled);
                section.SetValue("AutoDelete", AutoDelete);
                section.SetValue("RetentionDays", RetentionDays);
            });
        }
        #endregion

        #region Serialization Callbacks Implementation
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            writer.Write(Enabled);
            writer.Write(AutoDelete);
            writer.Write(RetentionDays);
        }

        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            // Fields are read in the order they were written; an unknown version keeps the
            // defaults.
            if (version == 1)
            {
                Enabled = reader.ReadBoolean(false);
                AutoDelete = reader.ReadBoolean(true);
                RetentionDays = reader.ReadInt32(10);
            }
        }

        public override uint Version { get { return 1; } }
        #endregion Serialization Callbacks Implementation
    }
}
