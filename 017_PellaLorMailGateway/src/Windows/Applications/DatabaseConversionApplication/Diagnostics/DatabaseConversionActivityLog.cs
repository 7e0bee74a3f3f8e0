/*
 * Activity log for the database conversion tool. It writes through the file logger of the
 * DatabaseConversionFullLog singleton, so it shares one output with the conversion exception log.
 * Its settings are fixed in code: GetSettings always reports the same enabled, auto-deleting
 * activity set that InitializeDefaultSettings applies.
 */
using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Datatypes;

namespace PellaLor.MailGateway.Windows.Applications.DatabaseConversionApplication.Diagnostics
{
    public sealed class DatabaseConversionActivityLog : ActivityLog
    {
        private DatabaseConversionActivityLog()
            : base()
        {
        }

        protected override ILogger InitializeDataLogger()
        {
            return ObjectContainer.ResolveSingleton<DatabaseConversionFullLog>(true).DataLogger;
        }


        public override ISettings GetSettings()
        {
            return new ActivityLogSettings()
            {
                Enabled = true,
                AutoDelete = true,
                Activities = ActivityTypeEnum.Unspecified | ActivityTypeEnum.MessageBlocked | ActivityTypeEnum.MessageDeleted | ActivityTypeEnum.MessageIgnored | ActivityTypeEnum.MessageProcessed | ActivityTypeEnum.Plugin | ActivityTypeEnum.Shutdown | ActivityTypeEnum.Startup
            };
        }

        /// <summary>
        /// A null argument is ignored, which leaves the current settings unchanged.
        /// </summary>
        public override void SetSettings(ISettings settings)
        {
            if (settings != null)
            {
                base.SetSettings(settings);
            }
        }

        internal static IDiagnosticLog CreateLogger()
        {

            // The instance is kept in the base class's static field. If any ActivityLog is already
            // stored there, that object is returned instead of a new conversion log.
            if (ActivityLog._instance == null)
            {
                ActivityLog._instance = new DatabaseConversionActivityLog();
            }

            return ActivityLog._instance;
        }

        /// <summary>
        /// This method loads the default settings.
        /// </summary>
        protected override void InitializeDefaultSettings()
        {
            base.InitializeDefaultSettings();

            _activityTypes = ActivityTypeEnum.Unspecified | ActivityTypeEnum.MessageBlocked | ActivityTypeEnum.MessageDeleted | ActivityTypeEnum.MessageIgnored | ActivityTypeEnum.MessageProcessed | ActivityTypeEnum.Plugin | ActivityTypeEnum.Shutdown | ActivityTypeEnum.Startup;
            _loggingEnabled = true;
        }
    }
}
