/*
 * Defines the base of the process-wide activity log: the newest constructed instance is kept in a
 * static field, and static callers log through it with LogActivityEvent. An event is queued only
 * when logging is on and its activity lies wholly within the selected activity flags.
 * ProcessQueueObject later handles each queued item, writing a tab-separated line to the file
 * logger and, when the event-log flag is set, an event log entry. Settings pass in and out as
 * ActivityLogSettings, and the defaults keep logging off until SetSettings enables it.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;

using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Diagnostics
{
    [ComVisible(false)]
    public abstract class ActivityLog : DiagnosticLog<ActivityLog.ActivityLogItem>
    {
        #region Public Methods
        /// <summary>
        /// Initializes a new instance of the ActivityLog class. 
        /// </summary>
        protected ActivityLog() :
            base("ActivityLog")
        {
            // The newest constructed log becomes the one the static facade uses, replacing any
            // earlier instance.
            _instance = this;
            // This virtual call runs from the constructor, so a derived override executes before
            // the derived constructor's body and cannot rely on fields that body sets.
            InitializeDefaultSettings();
        }
        #endregion Pulic Methods

        #region Protected Overrides

        protected override ILogger InitializeDataLogger()
        {
            return new FileLogger(Path.Combine(Configuration.LogPath, "ActivityLogs"))
            {
                FilePrefix = "Activity_",
            };
        }

        #endregion Protected Overrides

        #region Private Variables
        protected ActivityTypeEnum _activityTypes;
        protected DiagnosticsLogTypeEnum _logTypes;
        protected bool _loggingEnabled;
        #endregion Private Variables

        #region Private Variables

        /// <summary>
        /// These defaults include adDisabled and keep _loggingEnabled false, so nothing is queued
        /// until SetSettings turns logging on. The three message activities match the
        /// ActivityLogSettings default.
        /// </summary>
        protected virtual void InitializeDefaultSettings()
        {
            _activityTypes = ActivityTypeEnum.MessageProcessed | ActivityTypeEnum.MessageBlocked | ActivityTypeEnum.MessageIgnored;
            _logTypes = DiagnosticsLogTypeEnum.adDisabled | DiagnosticsLogTypeEnum.adAutoDelete | DiagnosticsLogTypeEnum.adFile;
            _loggingEnabled = false;
        }
        static ActivityLog() { }

        /// <summary>
        /// Reapplies the current settings through SetSettings, so a derived log that reads them
        /// from its configuration in GetSettings starts with the stored values.
        /// </summary>
        protected void LoadSettings()
        {
            SetSettings(GetSettings());
        }
        #endregion

        #region Public factory / facade accessor / mutator methods
        protected static ActivityLog _instance = null;
        /// <summary>
        /// Throws InvalidOperationException until a log has been constructed, so LogActivityEvent
        /// throws too; callers check Enabled first.
        /// </summary>
        protected static ActivityLog Instance
        {
            get
            {
                if (_instance == null)
                    throw new InvalidOperationException();
                return _instance;
            }
        }

        /// <summary>
        /// False while no activity log exists or logging is off, so callers can skip building
        /// the message.
        /// </summary>
        public static bool Enabled
        {
            get { return (_instance != null && _instance._loggingEnabled); }
        }

        public static void LogActivityEvent(ActivityTypeEnum activity, ActivityStatusEnum status, string message)
        {
            Instance.LogActivityEventInternal(activity, status, message);
        }
        #endregion

        #region Private Methods
        private void LogActivityEventInternal(ActivityTypeEnum activity, ActivityStatusEnum status, string message)
        {
            // The activity must lie wholly inside the selected flags. With MessageProcessed,
            // MessageBlocked and MessageIgnored selected (8 | 16 | 32 = 56), MessageProcessed
            // gives 56 & 8 = 8 and is queued. MessageDeleted gives 56 & 64 = 0, which resolves to
            // Unspecified, so it is dropped.
            if (_loggingEnabled && (_activityTypes & activity) == activity)
                Enqueue(new ActivityLogItem(message, activity, status));
        }

        /// <summary>
        /// Joins with tabs the local time with milliseconds, the activity's description, the status
        /// text and the message. The time is taken when the worker formats the queued item, not
        /// when the event was logged.
        /// </summary>
        private static string FormatFileMessage(ActivityTypeEnum activity, ActivityStatusEnum status, string message)
        {
            return Functions.StringJoin("\t",
                Conversion.ToStringWithMilliseconds(DateTime.Now), // Time of activity
                activity.Description, // Activity type
                ActivityTypeStatusToString(status),
                message);
        }

        /// <summary>
        /// Known statuses map to fixed strings, and any other value falls back to EnumConverter.
        /// </summary>
        private static string ActivityTypeStatusToString(ActivityStatusEnum status)
        {
            return status switch
            {
                ActivityStatusEnum.Ok => "Ok",
                ActivityStatusEnum.Warning => "Warning",
                ActivityStatusEnum.Error => "Error",
                ActivityStatusEnum.Information => "Information",
                ActivityStatusEnum.Unspecified => "Unspecified",
                _ => EnumConverter<ActivityStatusEnum>.ToString(status),
            };
        }
        #endregion

        #region Private Overrides

        #region ActivityLogItem

        [ComVisible(false)]
        public sealed class ActivityLogItem : DiagnosticsLogItem
        {
            #region Private Variables and Constants
            readonly public string Message;
            readonly public ActivityTypeEnum ActivityType;
            readonly public ActivityStatusEnum StatusType;
            #endregion

            #region Public Methods
            /// <summary>
            /// Initializes a new instance of the ActivityLogItem class. 
            /// </summary>
            public ActivityLogItem(string message, ActivityTypeEnum activityType, ActivityStatusEnum statusType)
            {
                Message = message;
                ActivityType = activityType;
                StatusType = statusType;
            }
            #endregion
        }
        #endregion LogItem

        /// <summary>
        /// Runs once for each queued item, and flags choose the file and event-log outputs
        /// independently. Unspecified, Information, Ok and any unknown status all become
        /// Information entries.
        /// </summary>
        protected override void ProcessQueueObject(ref ActivityLogItem logItem)
        {
            if ((_logTypes & DiagnosticsLogTypeEnum.adFile) == DiagnosticsLogTypeEnum.adFile)
            {
                PublishToFile(FormatFileMessage(logItem.ActivityType, logItem.StatusType, logItem.Message));
            }

            if ((_logTypes & DiagnosticsLogTypeEnum.adEventLog) == DiagnosticsLogTypeEnum.adEventLog)
            {

                EventLogEntryType type;
                switch (logItem.StatusType)
                {
                    case ActivityStatusEnum.Error:
                        type = EventLogEntryType.Error;
                        break;
                    case ActivityStatusEnum.Warning:
                        type = EventLogEntryType.Warning;
                        break;
                    case ActivityStatusEnum.Unspecified:
                    case ActivityStatusEnum.Information:
                    case ActivityStatusEnum.Ok:
                        type = EventLogEntryType.Information;
                        break;
                    default:
                        type = EventLogEntryType.Information;
                        break;
                }

                PublishToEventLog(logItem.Message, DiagnosticsLogEventSource.EventSource, type);
            }
            // Clears the caller's reference through the ref parameter once the item has been
            // written.
            logItem = null;
        }
        #endregion Private Overrides

        #region Setting Facade
        /// <summary>
        /// RetentionDays is not filled in, so the returned settings carry that field's default of
        /// 10.
        /// </summary>
        public override ISettings GetSettings()
        {
            return new ActivityLogSettings
            {
                Enabled = (_logTypes & DiagnosticsLogTypeEnum.adDisabled) != DiagnosticsLogTypeEnum.adDisabled,
                Activities = _activityTypes,
                AutoDelete = (_logTypes & DiagnosticsLogTypeEnum.adAutoDelete) == DiagnosticsLogTypeEnum.adAutoDelete
            };
        }

        public override void SetSettings(ISettings settings)
        {
            var activitySettings = settings as ActivityLogSettings;

            // The flag set is rebuilt from adFile alone, so every call clears adEventLog and any
            // other flag set earlier.
            _logTypes = DiagnosticsLogTypeEnum.adFile;
            if (!activitySettings.Enabled) _logTypes |= DiagnosticsLogTypeEnum.adDisabled;
            if (activitySettings.AutoDelete) _logTypes |= DiagnosticsLogTypeEnum.adAutoDelete;

            _activityTypes = activitySettings.Activities;

            // With AutoDelete off, the file logger gets int.MinValue instead of a retention count.
            if (DataLogger is FileLogger)
                (DataLogger as FileLogger).RetentionDays = activitySettings.AutoDelete ? activitySettings.RetentionDays : int.MinValue;

            // Logging turns on only when enabled and when at least one activity is selected; an
            // empty selection resolves to Unspecified and keeps it off.
            _loggingEnabled = ((_logTypes & DiagnosticsLogTypeEnum.adDisabled) != DiagnosticsLogTypeEnum.adDisabled && _activityTypes != ActivityTypeEnum.Unspecified);
        }
        #endregion
    }
}
