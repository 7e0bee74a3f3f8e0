using System;
using System.Runtime.Serialization;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.SMTP.Diagnostics
{
    /// <summary>
    /// Represents the user settings of an SMTP log file.
    /// </summary>
    [Serializable]
    public sealed class SMTPLogSettings : Settings
    {
        /// <summary>
        /// The serialization version.
        /// </summary>
        /// <remarks>
        /// <para>
        /// <b>Revision Information:</b><br/>
        /// <b>Since:</b> 2.2.0 (September 23, 2004)<br/>
        /// <b>Revision:</b> 1
        /// </para>
        /// </remarks>
        [NonSerialized]
        private const int VERSION = 2;
        /// <summary>
        /// The default retention days.
        /// </summary>
        /// <remarks>
        /// <para>
        /// <b>Revision Information:</b><br/>
        /// <b>Since:</b> 4.5.0 (October 12, 2006)<br/>
        /// <b>Revision:</b> 1
        /// </para>
        /// </remarks>
        [NonSerialized]
        private const int DEFAULT_RETENTION_DAYS = 10;
        /// <summary>
        /// The default log types.
        /// </summary>
        private static readonly DiagnosticsLogTypeEnum DEFAULT_LOG_TYPES;
        /// <summary>
        /// The log types.
        /// </summary>
        public DiagnosticsLogTypeEnum LogTypes;

        /// <summary>
        /// The retention days.
        /// </summary>
        public int RetentionDays;


        /// <summary>
        /// Initializes a new instance of the <see cref="SMTPLogSettings"/> class.
        /// </summary>
        /// <remarks>
        /// <para>
        /// <b>Revision Information:</b><br/>
        /// <b>Since:</b> 3.2.0 (June 24, 2004)<br/>
        /// <b>Revision:</b> 1
        /// </para>
        /// </remarks>
        public SMTPLogSettings()
        {
            // New settings start with adUnspecified log types and 10 retention days.
            LogTypes = DEFAULT_LOG_TYPES;
            RetentionDays = DEFAULT_RETENTION_DAYS;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SMTPLogSettings"/> class for serialization.
        /// </summary>
        /// <param name="info">The serialization information.</param>
        /// <param name="context">The stream context.</param>
        /// <remarks>
        /// <para>
        /// <b>Revision Information:</b><br/>
        /// <b>Since:</b> 3.2.0 (June 24, 2004)<br/>
        /// <b>Revision:</b> 1
        /// </para>
        /// </remarks>
        public SMTPLogSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            LogTypes = DEFAULT_LOG_TYPES;
            RetentionDays = DEFAULT_RETENTION_DAYS;
        }

        /// <summary>
        /// Deserializes the setting.
        /// </summary>
        /// <param name="reader">The serialization reader.</param>
        /// <param name="version">The revision of this instance.</param>
        /// <remarks>
        /// <para>
        /// <b>Revision Information:</b><br/>
        /// <b>Since:</b> 3.2.0 (May 6, 2005)<br/>
        /// <b>Revision:</b> 1
        /// </para>
        /// </remarks>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            // Version 2 data holds the log types as a uint followed by the retention days as an
            // int. Any version other than 1 or 2 reads nothing, and both fields keep the values
            // they had.
            if (version == VERSION)
            {
                LogTypes = (DiagnosticsLogTypeEnum)reader.ReadUInt32(((ExEnum<uint>)DEFAULT_LOG_TYPES).Value);
                RetentionDays = reader.ReadInt32(DEFAULT_RETENTION_DAYS);
            }
            else if (version == 1)
            {
                // Version 1 data holds only the log types, so RetentionDays keeps the value it had
                // before this call.
                LogTypes = (DiagnosticsLogTypeEnum)reader.ReadUInt32(((ExEnum<uint>)DEFAULT_LOG_TYPES).Value);
            }
        }

        /// <summary>
        /// Serializes the setting.
        /// </summary>
        /// <param name="writer">The serialization writer.</param>
        /// <remarks>
        /// <para>
        /// <b>Revision Information:</b><br/>
        /// <b>Since:</b> 3.2.0 (May 6, 2005)<br/>
        /// <b>Revision:</b> 1
        /// </para>
        /// </remarks>
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            // The write order must match the version 2 read order. Changing this layout means
            // raising VERSION and keeping a read branch for every older value in
            // DeserializeObjectDataCallback.
            writer.Write(((ExEnum<uint>)LogTypes).Value);
            writer.Write(RetentionDays);
        }

        /// <summary>
        /// Gets the version of this instance.
        /// </summary>
        /// <remarks>
        /// <para>
        /// <b>Revision Information:</b><br/>
        /// <b>Since:</b> 3.2.0 (May 6, 2005)<br/>
        /// <b>Revision:</b> 1
        /// </para>
        /// </remarks>
        public override uint Version
        {
            get
            {
                // This value must match the newest branch in DeserializeObjectDataCallback and the
                // layout written by SerializeObjectDataCallback.
                return VERSION;
            }
        }

        /// <summary>
        /// Initializes the static members of the <see cref="SMTPLogSettings"/> class.
        /// </summary>
        /// <remarks>
        /// <para>
        /// <b>Revision Information:</b><br/>
        /// <b>Since:</b> 4.0.0 (May 19, 2005)<br/>
        /// <b>Revision:</b> 1
        /// </para>
        /// </remarks>
        static SMTPLogSettings()
        {
            // Every new instance starts with adUnspecified log types, and the same value is passed
            // to ReadUInt32 when loading.
            DEFAULT_LOG_TYPES = DiagnosticsLogTypeEnum.adUnspecified;
        }
    }
}
