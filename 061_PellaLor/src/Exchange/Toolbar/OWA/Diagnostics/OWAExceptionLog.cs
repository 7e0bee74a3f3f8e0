/*
 * Provides the OWA toolbar's exception log as a lazily created single instance. The instance is
 * registered with SingletonDisposer and loads its settings during construction. Its settings
 * enable logging per OWAToolbarConfiguration.LogEnabled, record every exception level and target
 * only the event log. Data goes to a null logger.
 */
namespace PellaLor.Exchange.Toolbar.OWA.Diagnostics
{
	#region Using Directives

	using System;
	using System.Runtime.InteropServices;

	using PellaLor.Common;
	using PellaLor.Common.Datatypes;
	using PellaLor.Common.Diagnostics;
	using PellaLor.Common.License;
	using PellaLor.Common.IO;
	using PellaLor.Common.Net.Mail;
	using PellaLor.Common.Plugin.v1;

	#endregion

	[ComVisible(false)]
	internal sealed class OWAExceptionLog : ExceptionLog {
		static OWAExceptionLog() {
			DiagnosticsLogEventSource.EventSource = "SEMOWA";
		}

		private OWAExceptionLog():
			base() {
			// Registration precedes LoadSettings, so the instance is already registered if loading
			// throws.
			SingletonDisposer.Current.Register (this, true);
			LoadSettings ();
		}
		#region Control Flow

		protected override ILogger InitializeDataLogger() {
			return new NullLogger ();
		}

		public override ISettings GetSettings() {
			// Override the default settings's value.
			ExceptionLogSettings settings = new ExceptionLogSettings ();

			settings.Enabled = OWAToolbarConfiguration.LogEnabled;
			settings.AutoDelete = true;
			settings.LogLevel = ExceptionLevelEnum.Any;
			settings.LogType = DiagnosticsLogTypeEnum.adUnspecified | DiagnosticsLogTypeEnum.adEventLog;

			return settings;
		}

		/// <summary>
		/// Non-null settings go straight to the base; a null argument is ignored rather than
		/// resetting anything.
		/// </summary>
		public override void SetSettings(ISettings settings) {
			if (settings != null)
				// No hidden option in OWA Exception Log .. for now.
				base.SetSettings (settings);
		}

		internal static IDiagnosticLog CreateLogger() {
			if (_instance == null)
				_instance = new OWAExceptionLog ();

			return _instance;
		}
		#endregion
	}
}
