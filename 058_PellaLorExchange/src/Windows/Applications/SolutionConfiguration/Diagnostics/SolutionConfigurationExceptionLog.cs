/*
 * Exception log singleton for the solution configuration tool. It writes through the FileLogger of
 * the shared SolutionConfigurationFullLog. Its fixed settings are enabled, auto-delete, DEBUG
 * level and file output.
 */
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Exchange.Windows.Applications.SolutionConfiguration.Diagnostics
{
    public sealed class SolutionConfigurationExceptionLog : ExceptionLog
    {
        #region Constructors and Destructors
        /// <summary>
        /// Registers with SingletonDisposer before loading settings, so the instance is tracked for
        /// disposal even if loading fails later.
        /// </summary>
        private SolutionConfigurationExceptionLog() : base()
        {
            SingletonDisposer.Current.Register(this, true);
            LoadSettings();
        }
        #endregion

        #region Protected Methods
        protected override ILogger InitializeDataLogger()
        {
            return ObjectContainer.ResolveSingleton<SolutionConfigurationFullLog>(true).DataLogger;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Builds new fixed settings on every call and does not reflect anything loaded or set
        /// earlier.
        /// </summary>
        public override ISettings GetSettings()
        {
            return new ExceptionLogSettings()
            {
                Enabled = true,
                AutoDelete = true,
                LogLevel = ExceptionLevelEnum.DEBUG,
                LogType = DiagnosticsLogTypeEnum.adUnspecified | DiagnosticsLogTypeEnum.adAutoDelete | DiagnosticsLogTypeEnum.adFile
            };
        }

        /// <summary>
        /// Null settings are skipped, which keeps the current values.
        /// </summary>
        public override void SetSettings(ISettings settings)
        {
            if (settings != null)
                base.SetSettings(settings);
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// The instance is kept in ExceptionLog's static _instance field. If an instance already
        /// exists there, it is returned unchanged.
        /// </summary>
        internal static IDiagnosticLog CreateLogger()
        {
            if (ExceptionLog._instance == null)
                ExceptionLog._instance = new SolutionConfigurationExceptionLog();

            return ExceptionLog._instance;
        }
        #endregion
    }
}
