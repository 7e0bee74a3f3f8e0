/*
 * Supplies the mail gateway's single exception log. CreateLogger builds it on the first call,
 * keeps it in ExceptionLog._instance and returns that object afterwards. The constructor registers
 * it with SingletonDisposer and loads its settings.
 */
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.MailGateway.Diagnostics
{
	#region MailGatewayExceptionLog

	internal sealed class MailGatewayExceptionLog : ExceptionLog
	{
		#region Constructors

		private MailGatewayExceptionLog()
			: base()
		{
			SingletonDisposer.Current.Register(this, true);
			base.LoadSettings();
		}
		
		#endregion

		#region ExceptionLog overrides

		public override ISettings GetSettings()
		{
			ExceptionLogSettings settings = base.GetSettings() as ExceptionLogSettings;
			// Because the configuration section is loaded here, every GetSettings call refreshes
			// the values from it. That includes the call made by the constructor's LoadSettings.
			settings.LoadConfigurationSection();

			return settings;
		}
		
		public override void SetSettings(ISettings settings)
		{
			if (settings != null)
			{
				(settings as ExceptionLogSettings).SaveConfigurationSection();
				base.SetSettings(settings);
			}
		}
		
		#endregion

		#region Internal methods

		internal static IDiagnosticLog CreateLogger()
		{
			if (ExceptionLog._instance == null)
			{
				ExceptionLog._instance = new MailGatewayExceptionLog();
			}

			return ExceptionLog._instance;
		}
		
		#endregion
	}
	
	#endregion
}
