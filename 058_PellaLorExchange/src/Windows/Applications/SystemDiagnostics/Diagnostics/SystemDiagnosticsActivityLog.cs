/*
 * Provides the system diagnostics activity log. CreateLogger builds one instance lazily, and that
 * instance writes through the DataLogger of the SystemDiagnosticsFullLog singleton that
 * ObjectContainer resolves. Logging is on by default. The defaults and GetSettings select the same
 * eleven activity types. SetSettings hands non-null settings to the base class.
 */
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.IO;
using PellaLor.Common.Diagnostics;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Common.Datatypes;

namespace PellaLor.Exchange.Windows.Applications.SystemDiagnostics.Diagnostics
{
    public sealed class SystemDiagnosticsActivityLog : ActivityLog
    {
        /// <summary>
        /// The constructor is private, so instances come only from CreateLogger.
        /// </summary>
        SystemDiagnosticsActivityLog() : base(){ }

        protected override ILogger InitializeDataLogger()
        {
            // The exception log resolves the same container singleton, so both logs write into
            // this DataLogger.
            return ObjectContainer.ResolveSingleton<SystemDiagnosticsFullLog>(true).DataLogger;
        }

        public override ISettings GetSettings()
        {
            // Each call builds a new settings object from fixed values and does not read the
            // current fields. Its activity mask repeats the one in InitializeDefaultSettings, so a
            // change to one list belongs in the other too.
            BaseSettings retVal = new ActivityLogSettings();
            retVal.Enabled = true;
            retVal.AutoDelete = true;
            ((ActivityLogSettings)retVal).Activities = ActivityTypeEnum.Unspecified |
                                                 ActivityTypeEnum.MessageBlocked |
                                                 ActivityTypeEnum.MessageDeleted |
                                                 ActivityTypeEnum.MessageIgnored |
                                                 ActivityTypeEnum.MessageProcessed |
                                                 ActivityTypeEnum.Plugin |
                                                 ActivityTypeEnum.Shutdown |
                                                 ActivityTypeEnum.Startup |
                                                 EnterpriseActivityTypeEnum.MessageBypassed |
                                                 EnterpriseActivityTypeEnum.NotificationEmail |
                                                 EnterpriseActivityTypeEnum.MessageRetry;
            return retVal;
        }

        public override void SetSettings(ISettings settings)
        {
            // A null argument leaves the current settings unchanged.
            if (null != settings) base.SetSettings(settings);
            return;
        }

        internal new static IDiagnosticLog CreateLogger()
        {
            // The first call creates the instance and later calls return that same object. Because
            // of `new`, this hides the base CreateLogger, so callers must name this type to get
            // it.
            if (null == _instance) _instance = new SystemDiagnosticsActivityLog();
            return _instance;
        }

        protected override void InitializeDefaultSettings()
        {
            // Base defaults are applied first, so the mask and enabled flag set below replace
            // whatever the base assigned.
            base.InitializeDefaultSettings();
            _activityTypes = ActivityTypeEnum.Unspecified |
                             ActivityTypeEnum.MessageBlocked |
                             ActivityTypeEnum.MessageDeleted |
                             ActivityTypeEnum.MessageIgnored |
                             ActivityTypeEnum.MessageProcessed |
                             ActivityTypeEnum.Plugin |
                             ActivityTypeEnum.Shutdown |
                             ActivityTypeEnum.Startup |
                             EnterpriseActivityTypeEnum.MessageBypassed |
                             EnterpriseActivityTypeEnum.NotificationEmail |
                             EnterpriseActivityTypeEnum.MessageRetry;
            _loggingEnabled = true;
        }
    }
}
