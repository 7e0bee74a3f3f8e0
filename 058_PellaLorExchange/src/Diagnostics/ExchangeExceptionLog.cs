/*
 * Gives the Exchange product one lazily created exception log whose settings are reloaded from a
 * configuration section on every read and saved to it on every write.
 */
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Exchange.Diagnostics
{
    internal sealed class ExchangeExceptionLog : ExceptionLog
    {
        /// <summary>
        /// Private, so the only way to get an instance is CreateLogger; it registers with
        /// SingletonDisposer and then loads its settings.
        /// </summary>
        private ExchangeExceptionLog()
            : base()
        {
            SingletonDisposer.Current.Register(this, true);
            LoadSettings();
        }

        public override ISettings GetSettings()
        {
            ExceptionLogSettings result = base.GetSettings() as ExceptionLogSettings;

            result.LoadConfigurationSection();

            return result;
        }

        public override void SetSettings(ISettings settings)
        {
            // A null argument is ignored. Otherwise it must be an ExceptionLogSettings, and it is
            // saved to the configuration section before the base class takes it.
            if (settings != null)
            {
                (settings as ExceptionLogSettings).SaveConfigurationSection();

                base.SetSettings(settings);
            }
        }

        #region ComponentFactory

        internal static IDiagnosticLog CreateLogger()
        {
            if (_instance == null)
            {
                _instance = new ExchangeExceptionLog();
            }

            return _instance;
        }

        #endregion
    }
}
