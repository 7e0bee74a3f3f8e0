using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Windows.Applications.InstallAware.Diagnostics
{
    /// <summary>
    /// InstallAwareActivityLog is used by the InstallAware plugin when it is run as part of the Maintenance
    /// Wizard.  It is implemented as a Singleton like most other Diagnostics classes.
    /// </summary>
    public sealed class InstallAwareActivityLog : ActivityLog
    {
        #region ** constructors **

        /// <summary>
        /// Prevents unwanted external instancing of this class.
        /// </summary>
        private InstallAwareActivityLog()
        {
        }

        #endregion

        #region ** instance management **

        /// <summary>
        /// Returns the data logger of the InstallAwareFullLog object from the ObjectContainer.
        /// </summary>
        /// <returns>Returns the data logger of the object returned by ObjectContainer.ResolveSingleton().</returns>
        protected override PellaLor.Common.IO.ILogger InitializeDataLogger()
        {
            // Takes its data logger from the InstallAwareFullLog singleton, so this log writes to
            // the same place as that log.
            return ObjectContainer.ResolveSingleton<InstallAwareFullLog>(true).DataLogger;
        }

        #endregion

        #region ** public methods **

        /// <summary>
        /// Gets the settings for InstallAwareActivityLog.
        /// </summary>
        /// <returns>Returns a ISettings.</returns>
        public override ISettings GetSettings()
        {
            // Returns a fresh settings object with fixed values each call. They match the defaults
            // set in InitializeDefaultSettings.
            return new ActivityLogSettings()
            {
                Enabled = true,
                AutoDelete = true,
                Activities = (ActivityTypeEnum.Unspecified | ActivityTypeEnum.Plugin |
                ActivityTypeEnum.Shutdown | ActivityTypeEnum.Startup)
            };
        }

        /// <summary>
        /// Applies the given settings, if any, through ActivityLog.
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
            // The instance is kept in the shared ActivityLog field. If that field is already set,
            // that existing instance is returned, even if it is of another type.
            if (ActivityLog._instance == null)
            {
                ActivityLog._instance = new InstallAwareActivityLog();
            }

            return ActivityLog._instance;
        }

        /// <summary>
        /// Setup default values, when no propeties are set.
        /// </summary>
        protected override void InitializeDefaultSettings()
        {
            // The base defaults are applied first, and then the activity types and enabled flag
            // are overridden.
            base.InitializeDefaultSettings();
            this._activityTypes = ActivityTypeEnum.Unspecified | ActivityTypeEnum.Plugin |
                ActivityTypeEnum.Shutdown | ActivityTypeEnum.Startup;
            this._loggingEnabled = true;
        }

        #endregion
    }
}
