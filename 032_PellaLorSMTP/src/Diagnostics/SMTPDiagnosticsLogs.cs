using System;
using System.IO;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;

namespace PellaLor.SMTP.Diagnostics
{
    /// <summary>
    /// Base class of all logs producer
    /// </summary>
    public abstract partial class SMTPLog : DiagnosticLog<SMTPLog.SMTPLogItem>
    {
        /// <summary>
        /// Picks the log folder and the file prefix used by InitializeDataLogger.
        /// </summary>
        protected enum SMTPLogTypeEnum : byte
        {
            Inbound  = 0,
            Outbound = 1
        }

        /// <summary>
        /// Direction for communications
        /// </summary>
        public enum CommunicationDirectoryEnum : byte
        {
            /// <summary>
            /// Connection goes to PellaLor from clients
            /// </summary>            
            Inbound = 0,
            /// <summary>
            /// Connection goes from PellaLor to outside
            /// </summary>
            Outbound = 1,
            // The names of the outbound client's log lines: what it sends to the server (OutboundServer) and what the server answers (InboundServer)
            OutboundServer = Outbound,
            InboundServer = Inbound
        }

        /// <summary>
        /// Each log entry has some required fileds:
        /// date, transactionID, direction, message
        /// </summary>
        public class SMTPLogItem : DiagnosticsLogItem
        {
            protected string _message;
            protected long _transactionID;
            protected CommunicationDirectoryEnum _direction;
            public SMTPLogItem(string message, long transactionID, CommunicationDirectoryEnum direction)
            {
                _message = message;
                _transactionID = transactionID;
                _direction = direction;
            }

            /// <summary>
            /// The timestamp is taken when the item is formatted, which happens at write time in
            /// ProcessQueueObject, not when it is queued. Inbound shows as "&gt;", anything else as
            /// "&lt;". Each line break gets five tabs so continuation lines stay out of the date
            /// column, e.g. "a\r\nb" becomes "a\r\n\t\t\t\t\tb".
            /// </summary>
            public override string ToString()
            {
                return
                    DateTime.Now.ToString("yyyyMMdd HH:mm:ss.fff") + "\t" +
                    _transactionID + "\t" +
                    (_direction == CommunicationDirectoryEnum.Inbound ? ">" : "<") + "\t" +
                    (_message.Replace("\r\n", "\r\n\t\t\t\t\t"));
            }
        }

		protected DiagnosticsLogTypeEnum _logTypes;

        /// <summary>
        /// Kind of communication this log records
        /// </summary>
        protected abstract SMTPLogTypeEnum SMTPLogType { get; }

        /// <summary>
        /// Creates the file logger writing into the log folder of this log type
        /// </summary>
        /// <returns></returns>
        protected override ILogger InitializeDataLogger()
        {
            // The same name is used for the folder and the prefix, e.g. outbound files go under
            // LogPath\SMTPOutbound with names starting "SMTPOutbound_".
            string name = SMTPLogType == SMTPLogTypeEnum.Inbound ? "SMTPInbound" : "SMTPOutbound";
            return new FileLogger(Path.Combine(Configuration.LogPath, name)) { FilePrefix = name + "_" };
        }
		
		/// <summary>
		/// Config file can change for log settings. Refresh setting logging options
		/// </summary>
		private void LoadSettings()
		{
			// The "as" cast yields null for any other settings type, and LoadSettings(null) keeps
			// the current options.
			LoadSettings(GetSettings() as SMTPLogSettings);
		}

		/// <summary>
		/// Refresh setting logging options
		/// </summary>
		/// <param name="settings"></param>
		protected virtual void LoadSettings(SMTPLogSettings settings)
		{
			if (settings != null)
			{
				// When the adAutoDelete flag is absent, RetentionDays is set to int.MinValue
				// instead of the configured number of days.
				_logTypes = settings.LogTypes;
				(DataLogger as FileLogger).RetentionDays = (uint)(_logTypes & DiagnosticsLogTypeEnum.adAutoDelete) == (uint)DiagnosticsLogTypeEnum.adAutoDelete ? settings.RetentionDays : int.MinValue;
			}
		}

		/// <summary>
		/// Queues an item for writing
		/// </summary>
		/// <param name="item"></param>
		protected void LogSMTPEventInternal(SMTPLogItem item)
		{
			Enqueue(item);
		}

		/// <summary>
		/// Write log to the file
		/// </summary>
		/// <param name="item"></param>
		protected override void ProcessQueueObject(ref SMTPLogItem item)
		{
			// Formatting runs here, on the queue side, so the line carries the write time. The
			// reference is then cleared through ref.
			PublishToFile(item.ToString());
			item = null;
		}
    }

    /// <summary>
    /// Contains the result of each item log recorded from PellaLor system
    /// </summary>
    public sealed class SMTPOutboundLog : SMTPLog
    {
        /// <summary>
        /// This is the only instance, created eagerly because the constructor is private.
        /// </summary>
        private static readonly SMTPOutboundLog _instance = new SMTPOutboundLog();
        private bool _enabled;
		
        /// <summary>
        /// Each log entry has some required fileds:
        /// date, transactionID, outboundTransactionID, direction, message
        /// </summary>
        private sealed class SMTPOutboundLogItem : SMTPLogItem
        {
            private readonly long _outboundTransactionID;
            public SMTPOutboundLogItem(string message, long transactionID, long outboundTransactionID, CommunicationDirectoryEnum direction)
                : base(message, transactionID, direction)
            {
                _outboundTransactionID = outboundTransactionID;
            }

            /// <summary>
            /// This format has one more column (outboundTransactionID), so continuation lines get
            /// six tabs instead of five.
            /// </summary>
            public override string ToString()
            {
                return
                    DateTime.Now.ToString("yyyyMMdd HH:mm:ss.fff") + "\t" +
                    _transactionID + "\t" +
                    _outboundTransactionID + "\t" +
                    (_direction == CommunicationDirectoryEnum.Inbound ? ">" : "<") + "\t" +
                    (_message.Replace("\r\n", "\r\n\t\t\t\t\t\t"));
            }
        }
        private SMTPOutboundLog() : base(SMTPLogTypeEnum.Outbound)
        {
        }

        protected override SMTPLogTypeEnum SMTPLogType
        {
            get { return SMTPLogTypeEnum.Outbound; }
        }

        /// <summary>
        /// Whether outbound logging is enabled
        /// </summary>
        public static bool Enabled
        {
            // Reflects the adDisabled bit from the last GetSettings or SetSettings call.
            // LogSMTPEvent does not read it; it checks the adFile flag instead.
            get { return _instance._enabled; }
        }
        
        /// <summary>
        /// Logs a part of a buffer, without its trailing line break
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        /// <param name="transactionID"></param>
        /// <param name="outboundTransactionID"></param>
        /// <param name="direction"></param>
        public static void LogSMTPEvent(byte[] buffer, int offset, int length, long transactionID, long outboundTransactionID, CommunicationDirectoryEnum direction)
        {
            // Nothing is queued unless the adFile flag is set in the flags loaded by LoadSettings.
            if (((_instance._logTypes) & DiagnosticsLogTypeEnum.adFile) == DiagnosticsLogTypeEnum.adFile)
            {
                // Only a trailing CRLF is dropped, e.g. "QUIT\r\n" (6 bytes) is logged as 4 bytes.
                // A buffer that is exactly "\r\n" (length 2) is logged unchanged.
                if (length > 2 && buffer[offset + length - 1] == '\n' && buffer[offset + length - 2] == '\r')
                {
                    length -= 2;
                }
				// The bytes are decoded as UTF-8 before queuing, so later reuse of the buffer does
				// not affect the entry.
				_instance.LogSMTPEventInternal(new SMTPOutboundLogItem(Encoding.UTF8.GetString(buffer, offset, length), transactionID, outboundTransactionID, direction));
            }
        }		

        /// <summary>
        /// Logs a message
        /// </summary>
        /// <param name="message"></param>
        /// <param name="transactionID"></param>
        /// <param name="outboundTransactionID"></param>
        /// <param name="direction"></param>
        public static void LogSMTPEvent(string message, long transactionID, long outboundTransactionID, CommunicationDirectoryEnum direction)
        {
            if (((_instance._logTypes) & DiagnosticsLogTypeEnum.adFile) == DiagnosticsLogTypeEnum.adFile)
            {
                _instance.LogSMTPEventInternal(new SMTPOutboundLogItem(message, transactionID, outboundTransactionID, direction));
            }
        }

        /// <summary>
        /// Reads the log settings from the configuration file
        /// </summary>
        /// <returns></returns>
        public override PellaLor.Common.Plugin.v1.ISettings GetSettings()
        {
            SMTPLogSettings settings = new SMTPLogSettings();
            string configFilePath;
            configFilePath = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
            // If the configuration file is missing, the defaults of a new SMTPLogSettings are
            // returned.
            if (FileHelper.FileExists(configFilePath))
            {
                using (ConfigurationFileManager config = new ConfigurationFileManager(configFilePath))
                {
                    // Only the first LogSettings section and the first SMTPOutboundLog section
                    // inside it are read.
                    ConfigurationFileManager.ConfigurationFileSection
                        logSection = config.GetSection("LogSettings")[0].GetSection("SMTPOutboundLog")[0];
                    // "Enabled" holds the whole LogTypes flag set as a uint, not a boolean. A
                    // missing key keeps the default.
                    settings.LogTypes = (DiagnosticsLogTypeEnum)logSection.GetUInt32("Enabled", (uint)settings.LogTypes);
                }
            }

            // Reading settings also updates Enabled; it is false only when the adDisabled bit is
            // set.
            _enabled = ((settings.LogTypes) & DiagnosticsLogTypeEnum.adDisabled) != DiagnosticsLogTypeEnum.adDisabled;

            return settings;
        }

        /// <summary>
        /// Writes the log settings to the configuration file and applies them
        /// </summary>
        /// <param name="settings"></param>
        public override void SetSettings(PellaLor.Common.Plugin.v1.ISettings settings)
        {
			// A null or non-SMTPLogSettings argument is ignored, so nothing is written and nothing
			// changes.
			if (settings != null && settings is SMTPLogSettings)
			{
                string configFilePath;
                SMTPLogSettings logSettings = settings as SMTPLogSettings;
                configFilePath = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
                // Unlike GetSettings, there is no check that the file exists before opening it.
                using (ConfigurationFileManager config = new ConfigurationFileManager(configFilePath))
                {
                    ConfigurationFileManager.ConfigurationFileSection
                        logSection = config.GetSection("LogSettings")[0].GetSection("SMTPOutboundLog")[0];

                    logSection.SetValue("Enabled", (uint)logSettings.LogTypes);
                }
                _enabled = ((logSettings.LogTypes) & DiagnosticsLogTypeEnum.adDisabled) != DiagnosticsLogTypeEnum.adDisabled;

                // Applies the new flags and retention to the running logger at once, without
                // rereading the file.
                LoadSettings(settings as SMTPLogSettings);
			}
		}

        /// <summary>
        /// Returns the single outbound log instance
        /// </summary>
        /// <returns></returns>
        internal static IDiagnosticLog CreateLogger()
        {
            return _instance;
        }
    }
}
