using PellaLor.Common.Windows;
using PellaLor.Common;
using PellaLor.SMTP.Resources;
using PellaLor.Common.Web;
using PellaLor.Common.Platform.Webserver;
using PellaLor.Common.Web.Windows.Applications.SolutionWebsiteAvailabilityTest;

namespace PellaLor.SMTP.Windows.Applications.WebsiteAvailabilityTest
{
    /// <summary>
    /// Startup object.
    /// </summary>
    public sealed class WebsiteAvailabilityTestApplication : SolutionWebsiteAvailabilityTestApplication
    {
        /// <summary>
        /// Standard constructor.
        /// </summary>
        public WebsiteAvailabilityTestApplication()
        {
        }

        #region Required Methods

        /// <summary>
        /// Returns a webserver configuration object.
        /// </summary>
        /// <returns>A webserver configuration object.</returns>
        protected override IWebserverConfiguration GetWebserverConfiguration()
        {
            // Licensed before anything below can reach SecureBlackbox types.
            SBUtils.__Global.SetLicenseKey("<SECUREBLACKBOX_LICENSE_KEY>");

            // The settings file is the assembly path plus ".config", e.g. "C:\App\Test.exe"
            // becomes "C:\App\Test.exe.config"; it is set before the configuration is fetched
            // below.
            Configuration.SetAppSettingsFile(System.Reflection.Assembly.GetExecutingAssembly().Location + ".config");
            return WebserverConfigurationFactory.Current.GetWebserverConfiguration();
        }

        /// <summary>
        /// The site's availability answer: the administration site's ajax handler, which asks the service.
        /// </summary>
        protected override string AjaxMethodName
        {
            get { return PellaLor.Common.Web.Controls.Ajax.AjaxHttpHandler.BuildHandlerUrl(PellaLor.Common.Web.Controls.Ajax.AjaxHttpHandler.COMMAND_WEBSITE_AVAILABILITY_TEST); }
        }

        #endregion
    }
}
