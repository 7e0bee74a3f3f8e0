using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.SMTP.Windows.Applications.DatabaseConversionApplication.Diagnostics
{
    /// <summary>
    /// The conversion tool's activity log: it writes through the logger of DatabaseConversionFullLog, as the
    /// exception log beside it does.
    /// </summary>
    public sealed class DatabaseConversionActivityLog : ActivityLog
    {
        private DatabaseConversionActivityLog()
        {
        }

        protected override ILogger InitializeDataLogger()
        {
            return ObjectContainer.ResolveSingleton<DatabaseConversionFullLog>().DataLogger;
        }

        public override ISettings GetSettings()
        {
            return new ActivityLogSettings
                       {
                           Enabled = true,
                           AutoDelete = true,
                           Activities = ActivityTypeEnum.Unspecified | ActivityTypeEnum.MessageBlocked | ActivityTypeEnum.MessageDeleted |
                                        ActivityTypeEnum.MessageIgnored | ActivityTypeEnum.MessageProcessed | ActivityTypeEnum.Plugin |
                                        ActivityTypeEnum.Shutdown | ActivityTypeEnum.Startup
                       };
        }

        public override void SetSettings(ISettings settings)
        {
            if (settings != null)
            {
                base.SetSettings(settings);
            }
        }

        internal static IDiagnosticLog CreateLogger()
        {
            if (_instance == null)
            {
                _instance = new DatabaseConversionActivityLog();
            }

            return _instance;
        }
    }
}
