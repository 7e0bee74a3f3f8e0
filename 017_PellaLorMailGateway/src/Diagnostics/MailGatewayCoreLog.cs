/*
 * Supplies the mail gateway's single core diagnostic log. CreateLogger builds it on the first
 * call, stores it in the shared CoreLog._instance slot and returns that same object afterwards.
 * The constructor registers it with SingletonDisposer and loads its settings, and the settings
 * overrides read from and save to the configuration section.
 */
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.MailGateway.Diagnostics
{
	#region MailGatewayCoreLog

	internal sealed class MailGatewayCoreLog : CoreLog
	{
		#region Constructors

		private MailGatewayCoreLog() : base()
		{
			SingletonDisposer.Current.Register(this, true);
			base.LoadSettings();
		}

		#endregion

		#region CoreLog overrides

		public override ISettings GetSettings()
		{
			CoreLogSettings settings = base.GetSettings() as CoreLogSettings;
			settings.LoadConfigurationSection();

			return settings;
		}
	
		public override void SetSettings(ISettings settings)
		{
			// A null settings object is ignored, so nothing is saved.
			if (settings != null)
			{
				(settings as CoreLogSettings).SaveConfigurationSection();
				base.SetSettings(settings);
			}
		}
	
		#endregion

		#region Internal methods

		internal static IDiagnosticLog CreateLogger()
		{
			if (CoreLog._instance == null)
			{
				CoreLog._instance = new MailGatewayCoreLog();
			}

			return CoreLog._instance;
		}

		#endregion
	}
	
	#endregion
}
