/*
 * Provides the OWA toolbar's activity log as a lazily created single instance. It writes to the
 * event log under the source set in the static constructor and sends data to a null logger. Both
 * the default settings and GetSettings take the enabled flag from
 * OWAToolbarConfiguration.LogEnabled and record unspecified activities. Default initialisation and
 * SetSettings both remove the file target and force the event-log target.
 */
namespace PellaLor.Exchange.Toolbar.OWA.Diagnostics
{
	#region Using Directives

	using System.Diagnostics;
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
	public sealed class OWAActivityLog : ActivityLog {
		/// <summary>
		/// Static constructors run before any instance is created, so the event source is set
		/// first.
		/// </summary>
		static OWAActivityLog() {
			DiagnosticsLogEventSource.EventSource = "SEMOWA";
		}

		private OWAActivityLog ():
			base () {
			this._logTypes = DiagnosticsLogTypeEnum.adEventLog;
		}

		#region Control Flow

		protected override ILogger InitializeDataLogger() {
			return new NullLogger ();
		}

		public override ISettings GetSettings() {
			// Override the default settings's value.
			ActivityLogSettings settings = new ActivityLogSettings ();

			settings.Enabled = OWAToolbarConfiguration.LogEnabled;
			settings.AutoDelete = true;
			settings.Activities = ActivityTypeEnum.Unspecified;

			return settings;
		}

		public override void SetSettings(ISettings settings) {
			if (settings != null) {
				// No hidden option in Activity Log .. for now.
				base.SetSettings (settings);

        // Runs after base.SetSettings, so whatever targets the incoming settings chose, file
        // output is removed and event-log output kept. The subtraction happens only when the file
        // bit is set, so other bits are not disturbed.
        if ( ( this._logTypes & DiagnosticsLogTypeEnum.adFile ) == DiagnosticsLogTypeEnum.adFile )
					this._logTypes -= DiagnosticsLogTypeEnum.adFile;
				this._logTypes |= DiagnosticsLogTypeEnum.adEventLog;
			}
		}

		/// <summary>
		/// Creates the instance on the first call and returns that same instance afterwards.
		/// </summary>
		internal static IDiagnosticLog CreateLogger() {
			if (_instance == null)
				_instance = new OWAActivityLog ();

			return _instance;
		}
		#endregion

		#region Accessors

		protected override void InitializeDefaultSettings() {
			base.InitializeDefaultSettings ();

			this._activityTypes = ActivityTypeEnum.Unspecified;

			// Same target adjustment as SetSettings, applied to the defaults after the base fills
			// them.
			if ( ( this._logTypes & DiagnosticsLogTypeEnum.adFile ) == DiagnosticsLogTypeEnum.adFile )
				this._logTypes -= DiagnosticsLogTypeEnum.adFile;
			this._logTypes |= DiagnosticsLogTypeEnum.adEventLog;

			this._loggingEnabled = OWAToolbarConfiguration.LogEnabled;
		}

		#endregion
	}
}
