/*
 * Supplies the gateway's single SPF log. CreateLogger builds it on the first call into
 * SPFLog._instance, and the constructor registers it for disposal and loads its settings. The
 * settings overrides load from and save to the configuration section.
 */
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.MailGateway.Diagnostics
{
	#region MailGatewaySPFLog

	internal sealed class MailGatewaySPFLog: SPFLog
	{
		#region Constructors

		private MailGatewaySPFLog() : base()
		{
			SingletonDisposer.Current.Register(this, true);
			base.LoadSettings();
		}

		public override ISettings GetSettings()
		{
			SPFLogSettings settings = base.GetSettings() as SPFLogSettings;
			settings.LoadConfigurationSection();

			return settings;
		}
		
		public override void SetSettings(ISettings settings)
		{
			// A null settings object is ignored and nothing is saved.
			if (settings != null)
			{
				(settings as SPFLogSettings).SaveConfigurationSection();
				base.SetSettings(settings);
			}
		}
		#endregion


		#region Internal methods

		internal static IDiagnosticLog CreateLogger()
		{
			if (SPFLog._instance == null)
			{
				SPFLog._instance = new MailGatewaySPFLog();
			}

			return SPFLog._instance;
		}
		#endregion
	}
	
	#endregion
}
