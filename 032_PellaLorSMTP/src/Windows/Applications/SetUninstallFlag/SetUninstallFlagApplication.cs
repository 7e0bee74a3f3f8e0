/*
 * Produces the uninstall information for the SMTP product. It prepares the settings file and log
 * path, opens the data manager if it can, and asks the licence factory for the URL. Whatever data
 * manager was opened is disposed at the end, even on failure.
 */
using System.IO;
using System.Reflection;

using PellaLor.SMTP.License;
using PellaLor.SMTP.Data;

using PellaLor.Common;

namespace PellaLor.SMTP.Windows.Applications.SetUninstallFlag;

public sealed class SetUninstallFlagApplication: PellaLor.Common.Windows.Applications.SetUninstallFlag.SetUninstallFlagApplication
{
	public SetUninstallFlagApplication()
	{
	}
	protected override void GenerateUninstallFlagInformation(out string url)
	{
		IDataManager dataManager = null;

		try
		{
            Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");

            Configuration.LogPath = Path.Combine(Configuration.InstallationPath, "Logs\\SMTP");

            try
			{
				// A data manager that fails to open is ignored, so the licence step below still
				// runs.
				dataManager = PellaLor.SMTP.Data.SMTPDataManager.Current;
			}
			catch
			{
			}

			SMTPLicenseManagementFactory.Current.GenerateUninstallFlagInformation(out url);
		}
		finally
		{
			if (dataManager != null)
			{
				dataManager.Dispose();
				dataManager = null;
			}
		}
	}
}
