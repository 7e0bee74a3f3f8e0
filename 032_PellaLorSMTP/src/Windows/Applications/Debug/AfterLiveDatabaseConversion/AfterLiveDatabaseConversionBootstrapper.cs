/*
 * Points application settings at the file named after the executing assembly's path plus
 * ".config".
 */
using System.Reflection;
using PellaLor.Common;

namespace PellaLor.SMTP.Windows.Applications.Debug.AfterLiveDatabaseConversion
{
	public sealed class AfterLiveDatabaseConversionBootstrapper : IBootstrapper
	{
		#region Implementation of IBootstrapper
		public void RunBootstrapper()
		{
			Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");
		}
		#endregion
	}
}
