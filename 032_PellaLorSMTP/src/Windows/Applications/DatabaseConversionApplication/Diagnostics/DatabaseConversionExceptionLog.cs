/*
 * Supplies a single, lazily created exception log for the database conversion application. Entries
 * are written through the data logger of the resolved DatabaseConversionFullLog singleton.
 * Construction registers the instance with the singleton disposer and then loads settings.
 */
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.SMTP.Windows.Applications.DatabaseConversionApplication.Diagnostics
{
    public sealed class DatabaseConversionExceptionLog : ExceptionLog
    {
        /// <summary>
        /// Private, so the only way to get an instance is CreateLogger.
        /// </summary>
        private DatabaseConversionExceptionLog()
        {
            SingletonDisposer.Current.Register(this, true);
            LoadSettings();
        }

        protected override ILogger InitializeDataLogger()
        {
            return ObjectContainer.ResolveSingleton<DatabaseConversionFullLog>().DataLogger;
        }

        public override ISettings GetSettings()
        {
            // A fresh object is returned on each call: enabled, detailed level, auto-deleting,
            // file logging.
            return new ExceptionLogSettings
                       {
                           Enabled = true,
                           AutoDelete = true,
                           LogLevel = ExceptionLevelEnum.Detailed,
                           LogType = DiagnosticsLogTypeEnum.adUnspecified | DiagnosticsLogTypeEnum.adAutoDelete |
                                     DiagnosticsLogTypeEnum.adFile
                       };
        }

        public override void SetSettings(ISettings settings)
        {
            // A null argument is ignored, so the current settings stay in place.
            if (settings != null)
            {
                base.SetSettings(settings);
            }
        }

        internal static IDiagnosticLog CreateLogger()
        {
            // The first call constructs the log, and later calls return that same instance.
            if (_instance == null)
            {
                _instance = new DatabaseConversionExceptionLog();
            }

            return _instance;
        }
    }
}
