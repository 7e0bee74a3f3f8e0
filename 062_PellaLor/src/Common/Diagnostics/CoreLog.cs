using System;
using System.IO;
using System.Runtime.InteropServices;

using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Diagnostics
{
    /// <summary>
    /// Log of the filter engine's traces, one entry per traced message. Reached through static
    /// methods; the most recently constructed instance becomes the one they use.
    /// </summary>
    [ComVisible(false)]
    public abstract class CoreLog : DiagnosticLog<CoreLog.CoreLogItem>
    {
        #region Delegates and Events
        public delegate void UpdateSettingsHandler(object sender, CoreLogSettings settings);

        /// <summary>
        /// Raised by SetSettings after the new settings are applied.
        /// </summary>
        public event UpdateSettingsHandler OnUpdateSettings;
        #endregion

        #region Private Variables
        protected static CoreLog _instance = null;

        protected DiagnosticsLogTypeEnum _logTypes;
        protected bool _loggingEnabled;
        protected int _retentionDays;
        #endregion Private Variables

        #region Constructors
        protected CoreLog()
            : base("CoreLog")
        {
            _instance = this;
            InitializeDefaultSettings();
        }
        #endregion

        #region Protected Overrides
        protected override ILogger InitializeDataLogger()
        {
            // Core files go into a CoreLogs folder under the configured log path, each named with
            // the Core_ prefix.
            return new FileLogger(Path.Combine(Configuration.LogPath, "CoreLogs"))
            {
                FilePrefix = "Core_",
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

        #region Public factory / facade accessor
        /// <summary>
        /// Throws NotImplementedException while no core log has been created, so a caller can
        /// run without core logging.
        /// </summary>
        public static CoreLog Current
        {
            get
            {
                if (_instance == null)
                    throw new NotImplementedException("CoreLog has not been created.");
                return _instance;
            }
        }

        public static bool Enabled
        {
            get { return (_instance != null && _instance._loggingEnabled); }
        }

        /// <summary>
        /// Queues the engine's trace of one message; dropped while core logging is off.
        /// </summary>
        public static void LogMessage(string messageID, string header, uint handle, string trace)
        {
            CoreLog instance = _instance;
            if (instance != null && instance._loggingEnabled)
                instance.LogMessageInternal(new CoreLogItem(messageID, header, handle, trace));
        }

        /// <summary>
        /// Queues one trace for the worker; a derived log may look at it first.
        /// </summary>
        protected virtual void LogMessageInternal(CoreLogItem logItem)
        {
            Enqueue(logItem);
        }
        #endregion

        #region CoreLogItem
        [ComVisible(false)]
        public sealed class CoreLogItem : DiagnosticsLogItem
        {
            readonly public string MessageID;
            readonly public string Header;
            readonly public uint Handle;
            readonly public string Trace;

            public CoreLogItem(string messageID, string header, uint handle, string trace)
            {
                MessageID = messageID;
                Header = header;
                Handle = handle;
                Trace = trace;
            }
        }
        #endregion CoreLogItem

        #region Private Overrides
        /// <summary>
        /// Runs on the queue worker thread. The entry is a tab-separated line of local time,
        /// message ID, session handle and header, followed by the trace lines.
        /// </summary>
        protected override void ProcessQueueObject(ref CoreLogItem logItem)
        {
            if ((_logTypes & DiagnosticsLogTypeEnum.adFile) == DiagnosticsLogTypeEnum.adFile)
            {
                PublishToFile(String.Join("\t", new string[] {
                    Conversion.ToStringWithMilliseconds(DateTime.Now),
                    logItem.MessageID,
                    Convert.ToString(logItem.Handle),
                    logItem.Header }) + Environment.NewLine + logItem.Trace);
            }
            logItem = null;
        }
        #endregion Private Overrides

        #region Setting Facade
        public override ISettings GetSettings()
        {
            return new CoreLogSettings
            {
                Enabled = (_logTypes & DiagnosticsLogTypeEnum.adDisabled) != DiagnosticsLogTypeEnum.adDisabled,
                AutoDelete = (_logTypes & DiagnosticsLogTypeEnum.adAutoDelete) == DiagnosticsLogTypeEnum.adAutoDelete,
                RetentionDays = _retentionDays
            };
        }

        public override void SetSettings(ISettings settings)
        {
            CoreLogSettings coreSettings = settings as CoreLogSettings;

            // The core log writes to its file only.
            _logTypes = DiagnosticsLogTypeEnum.adFile;
            if (!coreSettings.Enabled) _logTypes |= DiagnosticsLogTypeEnum.adDisabled;
            if (coreSettings.AutoDelete) _logTypes |= DiagnosticsLogTypeEnum.adAutoDelete;
            _retentionDays = coreSettings.RetentionDays;

            if (DataLogger is FileLogger)
                (DataLogger as FileLogger).RetentionDays = coreSettings.AutoDelete ? coreSettings.RetentionDays : int.MinValue;

            _loggingEnabled = coreSettings.Enabled;

            UpdateSettingsHandler handler = OnUpdateSettings;
            if (handler != null)
                handler(this, coreSettings);
        }
        #endregion
    }
}
