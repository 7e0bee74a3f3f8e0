/*
 * Produces the uninstall flag URL from the Exchange license management. Beforehand it points the
 * shared Configuration at this assembly's ".config" file and at the Exchange log folder under the
 * installation path. It tries to open the Exchange data manager along the way and disposes it when
 * done.
 */
using PellaLor.Common;
using System.Reflection;
using System.IO;
using PellaLor.Common.License;
using PellaLor.Exchange.License;
using PellaLor.Common.Windows.Applications.SetUninstallFlag;
using PellaLor.Exchange.Data;
using PellaLor.Common.Datatypes;

namespace PellaLor.Exchange.Windows.Applications.SetUninstallFlag
{
    public sealed class SetUninstallFlagApplication : PellaLor.Common.Windows.Applications.SetUninstallFlag.SetUninstallFlagApplication
    {
        public SetUninstallFlagApplication() : base()
        {
        }

        protected override void GenerateUninstallFlagInformation(out string url)
        {
            ExchangeDataManager dataManager = null;

            try
            {
                // This must run before the data manager or the license provider is touched, so
                // that they read this assembly's settings and log location.
                Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");
                Configuration.LogPath = Path.Combine(Configuration.InstallationPath, "Logs\\Exchange");

                // Any failure to obtain the data manager is swallowed, which leaves dataManager
                // null. License generation still runs in that case.
                try
                {
                    dataManager = ExchangeDataManager.Current;
                } 
                catch
                {
                }

                LicenseManagement licenseManagement = new ExchangeLicenseManagementProvider().Current;
                licenseManagement.GenerateUninstallFlagInformation(out url);
            }
            finally
            {
                // Dispose runs only when the data manager was obtained. It also runs when license
                // generation throws, in which case the exception still propagates to the caller.
                if (dataManager != null)
                {
                    dataManager.Dispose();
                    dataManager = null;
                }
            }
        }
    }
}
