using PellaLor.Common.Diagnostics;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Windows.Applications.InstallAware.Diagnostics
{
    /// <summary>
    /// InstallAwareExceptionLog is used by the InstallAware plugin to log exceptions.
    /// InstallAwareExceptionLog is implemented as a singleton like most other
    /// Diagnostics classes.
    /// </summary>
    public sealed class InstallAwareExceptionLog : ExceptionLog
    {
        #region ** constructors **

        /// <summary>
        /// Prevents unwanted external instancing of this class.
        /// </summary>
        private InstallAwareExceptionLog()
        {
            // Registers with SingletonDisposer before loading settings.
            SingletonDisposer.Current.Register(this, true);
            this.LoadSettings();
        }

        #endregion

        #region ** instance management **

        /// <summary>
        /// Returns the data logger of the InstallAwareFullLog object from the ObjectContainer.
        /// </summary>
        /// <returns>Returns the data logger of the object returned by ObjectContainer.ResolveSingleton().</returns>
        protected override PellaLor.Common.IO.ILogger InitializeDataLogger()
        {
            // Shares the InstallAwareFullLog data logger, so exceptions and activities go to the
            // same log.
            return ObjectContainer.ResolveSingleton<InstallAwareFullLog>(true).DataLogger;
        }

        #endregion

        #region ** public methods **

        /// <summary>
        /// Gets the settings for InstallAwareExceptionLog.
        /// </summary>
        /// <returns>Returns a ISettings.</returns>
        public override ISettings GetSettings()
        {
            // Returns a fresh settings object each call. LogLevel is the enum's zero value.
            return new ExceptionLogSettings()
            {
                Enabled = true,
                AutoDelete = true,
                LogLevel = default(ExceptionLevelEnum),
                LogType = DiagnosticsLogTypeEnum.adUnspecified | DiagnosticsLogTypeEnum.adAutoDelete | DiagnosticsLogTypeEnum.adFile
            };
        }

        /// <summary>
        /// Applies the given settings, if any, through ExceptionLog.
        /// </summary>
        /// <param name="settings">An instance of ISettings.</param>
        public override void SetSettings(ISettings settings)
        {
            // A null argument leaves the current settings unchanged.
            if (settings != null)
            {
                base.SetSettings(settings);
            }
        }

        /// <summary>
        /// This class overrides the standard behavior of CreateLogger.  It is used to indirectly
        /// instantiate this singleton class.
        /// </summary>
        /// <returns></returns>
        internal static IDiagnosticLog CreateLogger()
        {
            // The instance is kept in the shared ExceptionLog field. If that field is already set,
            // the existing instance is returned unchanged.
            if (ExceptionLog._instance == null)
            {
                ExceptionLog._instance = new InstallAwareExceptionLog();
            }

            return ExceptionLog._instance;
        }

        #endregion
    }
}
