using System;
using System.IO;
using System.Runtime.InteropServices;

using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Diagnostics
{
    /// <summary>
    /// Log of the sender policy (SPF) checks, one line per check. Reached through static methods;
    /// the most recently constructed instance becomes the one they use. Each edition derives its
    /// own log, which reads its settings from its configuration file.
    /// </summary>
    [ComVisible(false)]
    public abstract class SPFLog : DiagnosticLog<SPFLog.SPFLogItem>
    {
        #region Private Variables
        protected static SPFLog _instance = null;

        protected DiagnosticsLogTypeEnum _logTypes;
        protected bool _loggingEnabled;
        protected int _retentionDays;
        #endregion Private Variables

        #region Constructors
        protected SPFLog()
            : base("SPFLog")
        {
            _instance = this;
            InitializeDefaultSettings();
        }
        #endregion

        #region Protected Overrides
        protected override ILogger InitializeDataLogger()
        {
            // SPF files go into an SPFLogs folder under the configured log path, each named with
            // the SPF_ prefix.
            return new FileLogger(Path.Combine(Configuration.LogPath, "SPFLogs"))
            {
                FilePrefix = "SPF_",
            };
        }

        /// <summary>
        /// Nothing is logged until SetSettings turns logging on.
        /// </summary>
        protected virtual void InitializeDefaultSettings()
        {
            _logTypes = DiagnosticsLogTypeEnum.adDisabled | DiagnosticsLogTypeEnum.adAutoDelete | DiagnosticsLogTypeEnum.adFile;
            _retentionDays = 10;
            _loggingEnabled = false;
        }

        /// <summary>
        /// Reapplies the current settings through SetSettings, so a derived log that reads them
        /// from its configuration in GetSettings starts with the stored values.
        /// </summary>
        protected void LoadSettings()
        {
            SetSettings(GetSettings());
        }
        #endregion Protected Overrides

        #region Public facade
        /// <summary>
        /// False while no SPF log exists or logging is off, so callers can skip the call.
        /// </summary>
        public static bool Enabled
        {
            get { return (_instance != null && _instance._loggingEnabled); }
        }

        /// <summary>
        /// Queues the result of one check for the sender; dropped while SPF logging is off.
        /// </summary>
        public static void LogMessage(MailFilterSenderData senderData, string result)
        {
            SPFLog instance = _instance;
            if (instance != null && instance._loggingEnabled)
                instance.Enqueue(new SPFLogItem(senderData.SenderIPAddress.ToString(), senderData.HeloName, senderData.MailFrom.EmailAddress, result));
        }
        #endregion

        #region SPFLogItem
        [ComVisible(false)]
        public sealed class SPFLogItem : DiagnosticsLogItem
        {
            readonly public string SenderIPAddress;
            readonly public string HeloName;
            readonly public string MailFrom;
            readonly public string Result;

            public SPFLogItem(string senderIPAddress, string heloName, string mailFrom, string result)
            {
                SenderIPAddress = senderIPAddress;
                HeloName = heloName;
                MailFrom = mailFrom;
                Result = result;
            }
        }
        #endregion SPFLogItem

        #region Private Overrides
        /// <summary>
        /// Runs on the queue worker thread. The entry is a tab-separated line of local time,
        /// sender IP address, HELO name, MAIL FROM and result.
        /// </summary>
        protected override void ProcessQueueObject(ref SPFLogItem logItem)
        {
            if ((_logTypes & DiagnosticsLogTypeEnum.adFile) == DiagnosticsLogTypeEnum.adFile)
            {
                PublishToFile(String.Join("\t", new string[] {
                    Conversion.ToStringWithMilliseconds(DateTime.Now),
                    logItem.SenderIPAddress,
                    logItem.HeloName,
                    logItem.MailFrom,
                    logItem.Result }));
            }
            logItem = null;
        }
        #endregion Private Overrides

        #region Setting Facade
        public override ISettings GetSettings()
        {
            return new SPFLogSettings
            {
                Enabled = (_logTypes & DiagnosticsLogTypeEnum.adDisabled) != DiagnosticsLogTypeEnum.adDisabled,
                AutoDelete = (_logTypes & DiagnosticsLogTypeEnum.adAutoDelete) == DiagnosticsLogTypeEnum.adAutoDelete,
                RetentionDays = _retentionDays
            };
        }

        public override void SetSettings(ISettings settings)
        {
            SPFLogSettings spfSettings = settings as SPFLogSettings;

            // The SPF log writes to its file only.
            _logTypes = DiagnosticsLogTypeEnum.adFile;
            if (!spfSettings.Enabled) _logTypes |= DiagnosticsLogTypeEnum.adDisabled;
            if (spfSettings.AutoDelete) _logTypes |= DiagnosticsLogTypeEnum.adAutoDelete;
            _retentionDays = spfSettings.RetentionDays;

            if (DataLogger is FileLogger)
                (DataLogger as FileLogger).RetentionDays = spfSettings.AutoDelete ? spfSettings.RetentionDays : int.MinValue;

            _loggingEnabled = spfSettings.Enabled;
        }
        #endregion
    }
}
