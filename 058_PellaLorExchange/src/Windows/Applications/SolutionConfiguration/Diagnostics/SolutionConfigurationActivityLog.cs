/*
 * Activity log singleton for the solution configuration tool. Its output goes through the
 * FileLogger owned by the shared SolutionConfigurationFullLog, so it writes to the same files as
 * the exception log. By default it is enabled and records a fixed set of message, plugin, startup,
 * shutdown and enterprise activity types. GetSettings and InitializeDefaultSettings both carry
 * this mask, so they must be changed together.
 */
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1;
using PellaLor.Enterprise.Diagnostics;

namespace PellaLor.Exchange.Windows.Applications.SolutionConfiguration.Diagnostics
{
    public sealed class SolutionConfigurationActivityLog : ActivityLog
    {
        /// <summary>
        /// The constructor is private, so the only way to get an instance is CreateLogger.
        /// </summary>
        private SolutionConfigurationActivityLog() : base()
        {
        }

        protected override ILogger InitializeDataLogger()
        {
            // Resolves the shared SolutionConfigurationFullLog singleton and borrows its
            // FileLogger rather than creating a separate one.
            return ObjectContainer.ResolveSingleton<SolutionConfigurationFullLog>(true).DataLogger;
        }

        /// <summary>
        /// Returns a new settings object with fixed values each time, not the log's current state.
        /// </summary>
        public override ISettings GetSettings()
        {
            return new ActivityLogSettings()
            {
                Enabled = true,
                AutoDelete = true,
                Activities = ActivityTypeEnum.Unspecified | ActivityTypeEnum.MessageBlocked | ActivityTypeEnum.MessageDeleted | ActivityTypeEnum.MessageIgnored | ActivityTypeEnum.MessageProcessed | ActivityTypeEnum.Plugin | ActivityTypeEnum.Shutdown | ActivityTypeEnum.Startup | EnterpriseActivityTypeEnum.MessageBypassed | EnterpriseActivityTypeEnum.NotificationEmail | EnterpriseActivityTypeEnum.MessageRetry
            };
        }

        /// <summary>
        /// A null argument is ignored and the current settings stay in place.
        /// </summary>
        public override void SetSettings(ISettings settings)
        {
            if (settings != null)
                base.SetSettings(settings);
        }

        /// <summary>
        /// The instance is stored in ActivityLog's static _instance field. If that field already
        /// holds an instance, that existing instance is returned instead of a new
        /// SolutionConfigurationActivityLog.
        /// </summary>
        internal static IDiagnosticLog CreateLogger()
        {
            if (ActivityLog._instance == null)
                ActivityLog._instance = new SolutionConfigurationActivityLog();

            return ActivityLog._instance;
        }

        protected override void InitializeDefaultSettings()
        {
            // The base defaults are applied first, and then the activity mask and enabled flag are
            // overwritten.
            base.InitializeDefaultSettings();

            _activityTypes = ActivityTypeEnum.Unspecified | ActivityTypeEnum.MessageBlocked | ActivityTypeEnum.MessageDeleted | ActivityTypeEnum.MessageIgnored | ActivityTypeEnum.MessageProcessed | ActivityTypeEnum.Plugin | ActivityTypeEnum.Shutdown | ActivityTypeEnum.Startup | EnterpriseActivityTypeEnum.MessageBypassed | EnterpriseActivityTypeEnum.NotificationEmail | EnterpriseActivityTypeEnum.MessageRetry;
            _loggingEnabled = true;
        }
    }
}
