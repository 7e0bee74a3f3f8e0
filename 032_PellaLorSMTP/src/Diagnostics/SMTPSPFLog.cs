/*
 * Exposes one shared SPF log created on first request; reading its settings reloads them from the
 * configuration section, and applying settings saves that section first.
 */
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Datatypes;

namespace PellaLor.SMTP.Diagnostics
{
    internal sealed class SMTPSPFLog : SPFLog
    {
        private SMTPSPFLog()
        {
            SingletonDisposer.Current.Register(this, true);
            LoadSettings();
        }
        public override ISettings GetSettings()
        {
            SPFLogSettings settings = base.GetSettings() as SPFLogSettings;
            // Expects SPFLogSettings from the base; any other type leaves settings null.
            settings.LoadConfigurationSection();
            return settings;
        }
        public override void SetSettings(ISettings settings)
        {
            // Null input is ignored, keeping current settings.
            if (settings != null)
            {
                (settings as SPFLogSettings).SaveConfigurationSection();
                base.SetSettings(settings);
            }
        }
        internal static IDiagnosticLog CreateLogger()
        {
            // Later calls reuse the stored instance.
            if (_instance == null)
            {
                _instance = new SMTPSPFLog();
            }
            return _instance;
        }
    }
}
