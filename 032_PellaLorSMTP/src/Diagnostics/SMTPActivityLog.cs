/*
 * Supplies the SMTP activity log as one lazily created instance, stored in the shared
 * ActivityLog._instance field. Building it registers the object with SingletonDisposer.Current and
 * then loads its settings. Reading settings refreshes them from the configuration section. Writing
 * settings saves them to that section before handing them to the base log.
 */
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;

namespace PellaLor.SMTP.Diagnostics
{
    internal sealed class SMTPActivityLog : ActivityLog
    {
        private SMTPActivityLog()
        {
            SingletonDisposer.Current.Register(this, true);
            LoadSettings();
        }

        #region PellaLor.Common.Diagnostics.ActivityLog Members

        /// <summary>
        /// get log settings
        /// </summary>
        /// <returns>log settings</returns>
        public override PellaLor.Common.Plugin.v1.ISettings GetSettings()
        {
            ActivityLogSettings settings = base.GetSettings() as ActivityLogSettings;
            // The base result must be an ActivityLogSettings, and it is refreshed from the
            // configuration section before being returned.
            settings.LoadConfigurationSection();
            return settings;
        }

        /// <summary>
        /// set log settings
        /// </summary>
        public override void SetSettings(PellaLor.Common.Plugin.v1.ISettings settings)
        {
            // A null argument is ignored, so nothing is saved and the base settings stay as they
            // were.
            if (settings != null)
            {
                (settings as ActivityLogSettings).SaveConfigurationSection();
                // The base log gets the settings only after they have been written to the
                // configuration section.
                base.SetSettings(settings);
            }
        }

        #endregion

        /// <summary>
        /// create log
        /// </summary>
        internal static PellaLor.Common.Diagnostics.IDiagnosticLog CreateLogger()
        {
            // The first call builds the instance, and later calls return whatever _instance
            // already holds.
            if (ActivityLog._instance == null)
                ActivityLog._instance = new SMTPActivityLog();
            return ActivityLog._instance;
        }

    }
}
