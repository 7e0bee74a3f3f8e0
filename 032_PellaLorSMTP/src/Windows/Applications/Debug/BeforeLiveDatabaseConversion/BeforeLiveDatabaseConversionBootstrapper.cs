namespace PellaLor.SMTP.Windows.Applications.Debug.BeforeLiveDatabaseConversion
{
	using System.Reflection;

	using PellaLor.Common;

	/// <summary>
	/// The bootstrapper for the debug database conversion console application.
	/// </summary>
	public sealed class BeforeLiveDatabaseConversionBootstrapper : IBootstrapper
	{
		/// <summary>
		/// Bootstrapped to the application interface.
		/// </summary>
		public void RunBootstrapper()
		{
			// Settings come from the executing assembly's path plus ".config", so Tool.exe reads
			// Tool.exe.config.
			Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");
		}
	}
}
