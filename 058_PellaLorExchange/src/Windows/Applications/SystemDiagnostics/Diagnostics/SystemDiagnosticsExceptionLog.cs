/*
 * Provides the system diagnostics exception log as a single lazily created instance. Like the
 * activity log, it writes through the SystemDiagnosticsFullLog data logger. GetSettings reports
 * fixed values: enabled, auto-delete, Exception level and a file-based log type.
 */
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.IO;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Datatypes;

namespace PellaLor.Exchange.Windows.Applications.SystemDiagnostics.Diagnostics
{
    public sealed class SystemDiagnosticsExceptionLog : ExceptionLog
    {
        SystemDiagnosticsExceptionLog() : base()
        {
            // Unlike the activity log, this constructor registers the object with
            // SingletonDisposer.Current and then loads its settings itself.
            SingletonDisposer.Current.Register(this, true);
            LoadSettings();
        }

        protected override ILogger InitializeDataLogger()
        {
            return ObjectContainer.ResolveSingleton<SystemDiagnosticsFullLog>(true).DataLogger;
        }

        public override ISettings GetSettings()
        {
            BaseSettings retVal = new ExceptionLogSettings();
            retVal.Enabled = true;
            retVal.AutoDelete = true;
            ((ExceptionLogSettings)retVal).LogLevel = ExceptionLevelEnum.Exception;
            ((ExceptionLogSettings)retVal).LogType = DiagnosticsLogTypeEnum.adUnspecified |
                                                    DiagnosticsLogTypeEnum.adAutoDelete |
                                                    DiagnosticsLogTypeEnum.adFile;
            return retVal;
        }

        public override void SetSettings(ISettings settings)
        {
            // Null settings are ignored and the current ones are kept.
            if (null != settings) base.SetSettings(settings);
            return;
        }

        internal new static IDiagnosticLog CreateLogger()
        {
            // Built on the first call and reused after that.
            if (null == _instance) _instance = new SystemDiagnosticsExceptionLog();
            return _instance;
        }
    }
}
