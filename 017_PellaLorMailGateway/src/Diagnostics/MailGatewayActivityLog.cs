using System.Security.Principal;
using PellaLor.Common;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Data;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Threading;
using PellaLor.Enterprise.Data;

namespace PellaLor.MailGateway.Diagnostics
{
	#region Declaration

	/// <summary>
	/// Summary description for MailGatewayActivityLog.
	/// 
	/// Handles the notification process and implements IActivityLog
	/// 
	/// </summary>
	internal sealed class MailGatewayActivityLog
		: ActivityLog
	{
		#region Private constructors

		/// <summary>
		/// Registers with SingletonDisposer so the log is disposed at shutdown, then loads
		/// settings. Creation is only through CreateLogger.
		/// </summary>
		private MailGatewayActivityLog()
			: base()
		{
			SingletonDisposer singletonDisposer = SingletonDisposer.Current;

			singletonDisposer.Register(this, true);

			LoadSettings();
		}

		#endregion Private constructors

		#region Public methods

		/// <summary>
		/// Rereads the configuration section on every call, so changes made by other writers are
		/// picked up.
		/// </summary>
		public override ISettings GetSettings()
		{
			ActivityLogSettings activityLogSettings = base.GetSettings() as ActivityLogSettings;
			activityLogSettings.LoadConfigurationSection(); //be aware! this is why all threads see all changes in LogAhead settings. Even those threads with another filter have to check for changes in LogAhead settings.
			return activityLogSettings;
		}

		/// <summary>
		/// Persists to the configuration section before the base applies the settings in memory.
		/// Any non-null settings must be ActivityLogSettings, or the cast yields null and the call
		/// throws.
		/// </summary>
		public override void SetSettings(ISettings settings)
		{
			if (settings != null)
			{
				(settings as ActivityLogSettings).SaveConfigurationSection();
				base.SetSettings(settings);
			}
		}

		#endregion Public methods

		#region Internal methods

		/// <summary>
		/// Lazy creation without a lock; concurrent first calls could each construct an instance.
		/// </summary>
		internal static new IDiagnosticLog CreateLogger()
		{
			if (_instance == null)
				_instance = new MailGatewayActivityLog();
			return _instance;
		}

		#endregion Internal methods
	}

	#endregion Declaration
}
