/*
 * Provides the SMTP product's exception log as a single shared instance: CreateLogger builds it on
 * first use into the base class's _instance field, and every later call returns that object.
 * Settings are loaded from a configuration section on read and saved to it on write, around the
 * base class's own handling.
 */
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Resources.Text;

namespace PellaLor.SMTP.Diagnostics
{
	internal sealed class SMTPExceptionLog : PellaLor.Common.Diagnostics.ExceptionLog
	{
		private SMTPExceptionLog() : base()
		{
			SingletonDisposer.Current.Register(this, true);
			base.LoadSettings();
		}

		public override PellaLor.Common.Plugin.v1.ISettings GetSettings()
		{
			PellaLor.Common.Diagnostics.ExceptionLogSettings settings=base.GetSettings() as PellaLor.Common.Diagnostics.ExceptionLogSettings;
			settings.LoadConfigurationSection();
			return settings;
		}

		public override void SetSettings(PellaLor.Common.Plugin.v1.ISettings settings)
		{
			// A null argument is ignored, so nothing is saved and the base settings stay as they
			// were.
			if(settings != null)
			{
				(settings as PellaLor.Common.Diagnostics.ExceptionLogSettings).SaveConfigurationSection();
				base.SetSettings(settings);
			}
		}

		internal static IDiagnosticLog CreateLogger()
		{
			if(PellaLor.Common.Diagnostics.ExceptionLog._instance == null)
			{
				PellaLor.Common.Diagnostics.ExceptionLog._instance=new SMTPExceptionLog();
			}
			return PellaLor.Common.Diagnostics.ExceptionLog._instance;
		}
	}
}
