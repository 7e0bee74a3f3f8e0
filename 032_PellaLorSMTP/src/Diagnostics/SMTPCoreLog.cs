/*
 * Supplies the SMTP component's single diagnostic log, which CreateLogger builds lazily through
 * the private constructor. Reading settings refreshes the base settings from their configuration
 * section before returning them, and writing settings saves them to that section before handing
 * them to the base log.
 */
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Datatypes;

namespace PellaLor.SMTP.Diagnostics
{
    internal sealed class SMTPCoreLog : CoreLog
    {
        private SMTPCoreLog()
        {
            // The instance is registered with the singleton disposer before its settings are
            // loaded.
            SingletonDisposer.Current.Register(this, true);

            LoadSettings();
        }

        public override ISettings GetSettings()
        {
            CoreLogSettings settings = base.GetSettings() as CoreLogSettings;
            settings.LoadConfigurationSection();

            return settings;
        }

        public override void SetSettings(ISettings settings)
        {
            // A null argument is ignored, so the current settings stay unchanged.
            if (settings != null)
            {
                (settings as CoreLogSettings).SaveConfigurationSection();
                base.SetSettings(settings);
            }
        }

        #region Static members of class SMTPCoreLog

        /// <summary>
        /// Gets the SMTP logger instance.
        /// </summary>
        /// <returns>
        /// The SMTP logger instance.
        /// </returns>
        internal static IDiagnosticLog CreateLogger()
        {
            // Later calls return the instance created by the first call.
            if (_instance == null)
            {
                _instance = new SMTPCoreLog();
            }

            return _instance;
        }

        #endregion Static members of class SMTPCoreLog
    }
}
