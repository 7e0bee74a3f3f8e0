/*
 * Lazily builds one core diagnostic log that borrows its data logger from the full log singleton,
 * reports fixed default settings, and hands non-null settings and log items to the base class.
 */
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Exchange.Windows.Applications.SystemDiagnostics.Diagnostics
{
    public sealed class SystemDiagnosticsCoreLog : CoreLog
    {
        private SystemDiagnosticsCoreLog()
        {
            // Global dispose.
            SingletonDisposer.Current.Register(this, true);

            LoadSettings();
        }

        protected override ILogger InitializeDataLogger()
        {
            // Reuses the data logger of the resolved SystemDiagnosticsFullLog singleton rather
            // than creating one.
            return ObjectContainer.ResolveSingleton<SystemDiagnosticsFullLog>(true).DataLogger;
        }

        public override ISettings GetSettings()
        {
            // Builds new settings on each call, so values passed to SetSettings are not reflected
            // here.
            CoreLogSettings settings = new CoreLogSettings();
            settings.Enabled = true;
            settings.AutoDelete = true;
            return settings;
        }

        public override void SetSettings(ISettings settings)
        {
            // A null argument is ignored and the current settings stay unchanged.
            if (settings != null)
            {
                base.SetSettings(settings);
            }
        }

        internal static IDiagnosticLog CreateLogger()
        {
            // Created on the first call and returned unchanged afterwards.
            if (_instance == null)
            {
                _instance = new SystemDiagnosticsCoreLog();
            }

            return _instance;
        }

        protected override void LogMessageInternal(CoreLogItem logItem)
        {
            base.LogMessageInternal(logItem);
        }
    }
}
