/*
 * Opens the solution's web-based administration module in a browser. Execute shows a splash
 * screen, points configuration at the assembly's .config file, reads the solution website host and
 * port, and makes sure the site is running. It then launches a browser at that address. If
 * launching fails, the user is shown the URL to open by hand and Execute returns 1; otherwise it
 * returns 0.
 */
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Platform.Webserver;
using PellaLor.Common.Resources;
using PellaLor.Common.Windows.Controls;
namespace PellaLor.SMTP.Windows.Applications.SolutionAdministratorLogin
{
    using System;
    using System.Reflection;
    using System.Windows.Forms;
    using PellaLor.Common;
    using PellaLor.Common.Windows;
    using PellaLor.SMTP.Resources;

    public sealed class OpenAdministrationModuleApplication : IApplicationEntryPoint
    {
        private const string APPLICATION_NAME = "OpenAdministrationModule";

        private bool _started;

        /// <summary>
        /// The setter discards assignments and the getter always returns true, so Execute always
        /// shows and later closes the splash screen.
        /// </summary>
        public bool ShowSplashScreen
        {
            get { return true; }
            set { }
        }

        public bool Started
        {
            get { return _started; }
            set { _started = value; }
        }

        public ApplicationTypeEnum ApplicationType
        {
            get
            {
                return ApplicationTypeEnum.OpenAdministrationModule;
            }
        }

        /// <summary>
        /// The value is fixed; assignments are discarded.
        /// </summary>
        public int LanguageID
        {
            get { return 2057; }
            set { }
        }

        public string ApplicationName
        {
            get { return APPLICATION_NAME; }
        }

        public int Execute(string[] args)
        {
            string sLicKey = "YOUR_SECUREBLACKBOX_LICENSE_KEY";
            // This is set before the try block, so it runs ahead of every other call in Execute.
            SBUtils.__Global.SetLicenseKey(sLicKey);
            try
            {
                if (ShowSplashScreen)
                {
                    SplashscreenForm.ShowSplashScreen(5000);
                }
                // The settings file is the executing assembly's path with ".config" appended, so
                // Admin.exe becomes Admin.exe.config. It is set before the webserver configuration
                // is obtained.
                PellaLor.Common.Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");
                IWebserverConfiguration webserverConfiguration = WebserverConfigurationFactory.Current.GetWebserverConfiguration();
                int webPort = webserverConfiguration.GetSolutionWebsitePort();
                string webHost = webserverConfiguration.GetSolutionWebsiteLocation();
                webserverConfiguration.EnsureSolutionWebsiteRunning();
                
                string url = string.Format("http://{0}:{1}", webHost, webPort);
                if (!ProcessHelper.LaunchBrowser(url))
                {
                    MessageBox.Show(
                        "Could not locate path of browser." + Environment.NewLine +
                        "Please open the Administration Module manually by typing the following url in a browser:" +
                        Environment.NewLine + Environment.NewLine + url, "Could not find default default browser",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return 1;
                }
                return 0;
            }
            finally
            {
                // The finally block closes the splash screen after success, after the failure
                // return, and when an exception is thrown.
                if (ShowSplashScreen)
                {
                    SplashscreenForm.CloseForm();
                }
            }
        }
    }
}
