/*
 * Writes inbound SMTP traffic to a diagnostic log through one shared instance, which both the
 * static entry points and CreateLogger hand out. The static LogSMTPEvent overloads first check the
 * file flag in the inherited log types, so no SMTPLogItem is built and no bytes are decoded when
 * file logging is off. GetSettings reads the log types from the first SMTPInboundLog child of the
 * first LogSettings section of the configuration file. SetSettings writes them there and reloads
 * the instance. Both refresh the Enabled flag from the disabled bit.
 */
using System;
using System.Text;
using System.IO;

using PellaLor.Common;
using PellaLor.Common.Web;
using PellaLor.Common.Data;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.SMTP.Diagnostics
{
    public sealed class SMTPInboundLog : SMTPLog
    {
        /* MEMBER VARIABLES */
        private static readonly SMTPInboundLog _instance = new SMTPInboundLog();
        /// <summary>
        /// True when the adDisabled bit is clear in the last settings read or written; it stays
        /// false until GetSettings or SetSettings runs.
        /// </summary>
        private bool _enabled;

        /* INITIALIZATION */
        private SMTPInboundLog()
            : base(SMTPLogTypeEnum.Inbound)
        {
        }

        protected override SMTPLogTypeEnum SMTPLogType
        {
            get { return SMTPLogTypeEnum.Inbound; }
        }

        /* METHODS */
        public static void LogSMTPEvent(string message, Int64 transactionID, CommunicationDirectoryEnum direction)
        {
            if ((_instance._logTypes & DiagnosticsLogTypeEnum.adFile) == DiagnosticsLogTypeEnum.adFile)
            {
                _instance.LogSMTPEventInternal(new SMTPLogItem(message, transactionID, direction));
            }
        }
        public static void LogSMTPEvent(byte[] buffer, int offset, int length, Int64 transactionID, CommunicationDirectoryEnum direction)
        {
            if ((_instance._logTypes & DiagnosticsLogTypeEnum.adFile) == DiagnosticsLogTypeEnum.adFile)
            {
                // Drops a trailing CR LF pair so the logged text has no line break; e.g. length 7
                // ending in CR LF logs 5 bytes, while a 2-byte buffer is logged unchanged because
                // length must exceed 2.
                if (length > 2 && buffer[offset + length - 1] == 0x0A && buffer[offset + length - 2] == 0x0D)
                    length -= 2;

                // Only the bytes inside the offset/length window are decoded, as UTF-8.
                _instance.LogSMTPEventInternal(new SMTPLogItem(Encoding.UTF8.GetString(buffer, offset, length), transactionID, direction));
            }
        }
        /* MEMBERS */
        public static bool Enabled
        {
            get { return _instance._enabled; }
        }

        public override ISettings GetSettings()
        {
            SMTPLogSettings settings = new SMTPLogSettings();
            string configurationFilePath = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
            // Without a configuration file, the defaults of a new SMTPLogSettings are returned
            // unchanged.
            if (PellaLor.Common.IO.FileHelper.FileExists(configurationFilePath))
            {
                using (ConfigurationFileManager cfm = new ConfigurationFileManager(configurationFilePath))
                {
                    ConfigurationFileManager.ConfigurationFileSection cfSection = cfm.GetSection("LogSettings")[0].GetSection("SMTPInboundLog")[0];
                    // The stored Enabled value is the raw flag set; the default LogTypes of a new
                    // SMTPLogSettings is passed as the default for the read.
                    settings.LogTypes = (DiagnosticsLogTypeEnum)cfSection.GetUInt32("Enabled", (uint)settings.LogTypes);
                }
            }
            _enabled = (settings.LogTypes & DiagnosticsLogTypeEnum.adDisabled) != DiagnosticsLogTypeEnum.adDisabled;
            return settings;
        }
        public override void SetSettings(ISettings settings)
        {
            if (settings != null
                && settings is SMTPLogSettings)
            {
                SMTPLogSettings smtpLogSetting = settings as SMTPLogSettings;
                string configurationFilePath = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
                using (ConfigurationFileManager cfm = new ConfigurationFileManager(configurationFilePath))
                {
                    ConfigurationFileManager.ConfigurationFileSection cfSection = cfm.GetSection("LogSettings")[0].GetSection("SMTPInboundLog")[0];
                    cfSection.SetValue("Enabled", (uint)smtpLogSetting.LogTypes);
                }
                _enabled = (smtpLogSetting.LogTypes & DiagnosticsLogTypeEnum.adDisabled) != DiagnosticsLogTypeEnum.adDisabled;
                // Applies the new values to the running instance after they have been written to
                // the file.
                this.LoadSettings(settings as SMTPLogSettings);
            }
        }

        internal static IDiagnosticLog CreateLogger()
        {
            return _instance;
        }
    }
}
