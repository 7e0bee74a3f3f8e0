/*
 * Exception log for the database conversion tool. It writes errors through the shared
 * DatabaseConversionFullLog file logger, and GetSettings reports fixed values (enabled,
 * auto-deleting, error level, file output) whatever SetSettings has received.
 */
using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Datatypes;

namespace PellaLor.MailGateway.Windows.Applications.DatabaseConversionApplication.Diagnostics
{
    public sealed class DatabaseConversionExceptionLog : ExceptionLog
    {
        private DatabaseConversionExceptionLog()
            : base()
        {
            // The new log is registered with the singleton disposer before its stored settings are
            // loaded.
            SingletonDisposer.Current.Register(this, true);
            base.LoadSettings();
        }

        protected override ILogger InitializeDataLogger()
        {
            return ObjectContainer.ResolveSingleton<DatabaseConversionFullLog>(true).DataLogger;
        }


        public override ISettings GetSettings()
        {
            return new ExceptionLogSettings()
            {
                Enabled = true,
                AutoDelete = true,
                LogLevel = ExceptionLevelEnum.Error,
                LogType = DiagnosticsLogTypeEnum.adUnspecified | DiagnosticsLogTypeEnum.adAutoDelete | DiagnosticsLogTypeEnum.adFile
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
            // Created lazily into the static _instance field and reused on every later call.
            if (_instance == null)
            {
                _instance = new DatabaseConversionExceptionLog();
            }

            return _instance;
        }
    }
}
