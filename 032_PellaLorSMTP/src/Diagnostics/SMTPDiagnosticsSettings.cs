/*
 * Extends the common diagnostics settings with SMTP protocol log settings, which are serialized
 * after the base data.
 */
using System;
using System.Runtime.Serialization;

using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Diagnostics;



namespace PellaLor.SMTP.Diagnostics
{
    [Serializable]
    public sealed class SMTPDiagnosticsSettings :
        DiagnosticsSettings,
        ISMTPDiagnosticsSettings
    {
        private ISettings _protocolLogSettings;

        public SMTPDiagnosticsSettings()
            : base()
        {
            _protocolLogSettings = new SMTPProtocolLogSettings();
        }

        public SMTPDiagnosticsSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Both constructors start with fresh protocol log settings, so the property is
            // non-null until deserialization or the setter replaces it.
            _protocolLogSettings = new SMTPProtocolLogSettings();
        }

        public override void SerializeObjectData(SerializationWriter writer)
        {
            base.SerializeObjectData(writer);

            writer.WriteObject(_protocolLogSettings);
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            base.DeserializeObjectData(reader);

            // The as cast yields null when the stored object is not an SMTPProtocolLogSettings.
            _protocolLogSettings = reader.ReadObject() as SMTPProtocolLogSettings;
        }

        #region ISMTPDiagnosticsSettings Members

        public ISettings ProtocolLogSettings
        {
            get
            {
                return _protocolLogSettings;
            }
            set
            {
                // Accepts any ISettings, which SerializeObjectData then writes unchanged.
                _protocolLogSettings = value;
            }
        }

        #endregion
    }
}
