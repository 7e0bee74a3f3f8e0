using System.ServiceProcess;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Policy;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Net.Distributed.Messaging;
using PellaLor.Enterprise.Policy;

namespace PellaLor.Exchange.Diagnostics
{
	/// <summary>
    /// Handles core logging.
	/// </summary>
	internal sealed class ExchangeCoreLog : CoreLog
	{
		#region Constructing and Destructing this class
		/// <summary>
		/// Default constructor.
		/// </summary>
		private ExchangeCoreLog() {
			SingletonDisposer.Current.Register(this, true);

			LoadSettings();
		}
        #endregion

		#region Public methods and properties

		/// <summary>
		/// Gets the settings of this instance.
		/// </summary>
		/// <returns>Settings for this class.</returns>		
		public override PellaLor.Common.Plugin.v1.ISettings GetSettings() {
            // If the base settings are not CoreLogSettings, the cast gives null and the next line
            // throws. The section is loaded before returning so callers see the stored
            // configuration.
            CoreLogSettings settings = base.GetSettings() as CoreLogSettings;
            settings.LoadConfigurationSection();

            return settings;
		}
 
		/// <summary>
		/// Sets the settings of this instance.
		/// </summary>
		/// <param name="settings">Settings for this class.</param>
		public override void SetSettings(PellaLor.Common.Plugin.v1.ISettings settings) {
			// Null settings are ignored. The configuration section is saved before the base class
			// takes the settings.
			if(settings != null) {
				(settings as CoreLogSettings).SaveConfigurationSection();
				base.SetSettings(settings);
			}
		}
		#endregion

		/// <summary>
		/// Gets the instance of this class.
		/// </summary>
		/// <returns>The instance of this class.</returns>
		internal static IDiagnosticLog CreateLogger() {
			// Builds the instance on the first call only. Later calls return whatever
			// CoreLog._instance already holds.
			if(CoreLog._instance == null) {
				CoreLog._instance = new ExchangeCoreLog();
			}

			return CoreLog._instance;
		}
	}
}
