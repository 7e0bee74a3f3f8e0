/*
 * Supplies the availability test with the diagnostics handler's AJAX path, "wm/" plus the
 * handler's command constant, and with the webserver configuration. The settings file is pointed
 * at the executing assembly's .config before the factory is asked for that configuration.
 */
using System.Reflection;
using PellaLor.Common;
using PellaLor.Common.Platform.Webserver;
using PellaLor.Common.Web.Windows.Applications.SolutionWebsiteAvailabilityTest;
using PellaLor.Enterprise.Windows.Applications.SystemDiagnostics.Web.Controls.HttpHandler;

namespace PellaLor.Enterprise.Windows.Applications.WebsiteAvailabilityTest
{
	public sealed class WebsiteAvailabilityTestApplication :
		SolutionWebsiteAvailabilityTestApplication
	{
		public WebsiteAvailabilityTestApplication()
		{
		}

		protected override string AjaxMethodName
		{
			get { return "wm/" + WebsiteSystemDiagnosticsTestHttpHandler.COMMAND_WEBSITE_SYSTEM_DIAGNOSTICS_TEST; }
		}

		protected override IWebserverConfiguration GetWebserverConfiguration()
		{
			Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");
			return WebserverConfigurationFactory.Current.GetWebserverConfiguration();
		}
	}
}
