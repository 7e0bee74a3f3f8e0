using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Enterprise.Diagnostics;

namespace PellaLor.Exchange.Diagnostics
{
	/// <summary>
    /// Handles logging of activity records.
	/// </summary>
	internal sealed class ExchangeActivityLog : ActivityLog
	{
		#region Constructing and Destructing this class

		/// <summary>
		/// Private default constructor.
		/// </summary>
		private ExchangeActivityLog() {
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
            // If the base settings are not ActivityLogSettings, the cast gives null and the next
            // line throws. The section is loaded before returning so callers see the stored
            // configuration.
            ActivityLogSettings settings = base.GetSettings() as ActivityLogSettings;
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
				(settings as ActivityLogSettings).SaveConfigurationSection();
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
			// ActivityLog._instance already holds.
			if(ActivityLog._instance == null) {
				ActivityLog._instance = new ExchangeActivityLog();
			}

			return ActivityLog._instance;
		}
	}
}
