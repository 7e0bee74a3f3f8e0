/*
 * Produces the mail gateway's uninstall flag information. It sets the configuration file and log
 * path, tries to open the data manager, and then asks the license management provider for the
 * result, which is returned through url. The data manager is disposed afterwards whether or not
 * generation succeeds.
 */
namespace PellaLor.MailGateway.Windows.Applications.SetUninstallFlag
{
    using System.IO;
    using System.Reflection;

    using PellaLor.Common;
    using CommonSetUninstallFlagApplication = PellaLor.Common.Windows.Applications.SetUninstallFlag.SetUninstallFlagApplication;

    using PellaLor.MailGateway.Data;
    using PellaLor.MailGateway.License;

    /// <summary>
    /// Sets uninstall flags for both standard and enterprise packages
    /// </summary>
    public sealed class SetUninstallFlagApplication : CommonSetUninstallFlagApplication
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetUninstallFlagApplication"/> class.
        /// </summary>
        public SetUninstallFlagApplication()
        {
        }

        /// <summary>
        /// The configuration file and log path are set before the data manager and license provider
        /// are created.
        /// </summary>
        protected override void GenerateUninstallFlagInformation(out string url)
        {
            MailGatewayDataManager mailGatewayDataManager = null;

            try
            {
                // Set configuration file
                Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");

                // Set logging paths
                Configuration.LogPath = Path.Combine(Configuration.InstallationPath, @"Logs\SMTP");

                // Initialize database
                try
                {
                    // A failure to open the data manager is ignored; license generation still runs
                    // and the manager stays null.
                    mailGatewayDataManager = MailGatewayDataManager.Current;
                }
                catch
                {
                }

                MailGatewayLicenseManagementProvider mailGatewayLicenseManagementProvider = new MailGatewayLicenseManagementProvider();
                mailGatewayLicenseManagementProvider.Current.GenerateUninstallFlagInformation(out url);
            }
            finally
            {
                // Disposes the data manager only if it was obtained.
                if (mailGatewayDataManager != null)
                {
                    mailGatewayDataManager.Dispose(); mailGatewayDataManager = null;
                }
            }
        }
    }
}
