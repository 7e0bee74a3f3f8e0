using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Exchange.Diagnostics
{
	/// <summary>
	/// The Exchange edition's sender-policy log, as the edition's other logs: its settings are kept in the configuration
	/// section and one shared instance is kept in SPFLog._instance.
	/// </summary>
	internal sealed class ExchangeSPFLog : SPFLog
	{
		private ExchangeSPFLog() : base()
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
			if (settings != null)
			{
				(settings as SPFLogSettings).SaveConfigurationSection();
				base.SetSettings(settings);
			}
		}

		/// <summary>
		/// Creates the shared instance on first call and returns that same instance after that.
		/// </summary>
		internal static IDiagnosticLog CreateLogger()
		{
			if (SPFLog._instance == null)
			{
				SPFLog._instance = new ExchangeSPFLog();
			}

			return SPFLog._instance;
		}
	}
}
