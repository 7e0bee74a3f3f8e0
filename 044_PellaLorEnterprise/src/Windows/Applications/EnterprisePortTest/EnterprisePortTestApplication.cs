/*
 * Checks the solution website port and moves the site when the check returns a different port.
 * This happens only for a PellaLorWebserverConfiguration whose shared configuration file is
 * missing or has no Webserver section; otherwise nothing changes. CheckPorts as written returns
 * true on every path, so ExecuteConsoleApplication returns 0 unless a subclass overrides it.
 */
using System.IO;
using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.Net;
using PellaLor.Common.Platform.Webserver;
using PellaLor.Common.Windows;

namespace PellaLor.Enterprise.Windows.Applications.EnterprisePortTest
{
	public class EnterprisePortTestApplication : ConsoleApplicationEntryPoint
	{
		#region Constants
		private const string APPLICATION_NAME = "EnterprisePortTest";
		#endregion

		#region Constructor
		protected EnterprisePortTestApplication()
			: base(APPLICATION_NAME)
		{
		}
		#endregion

		#region Overrides
		protected override string GetApplicationName()
		{
			return APPLICATION_NAME;
		}

		protected override void InitializeLanguageResources()
		{
		}

		protected override int ExecuteConsoleApplication(string[] args)
		{
			if (!CheckPorts())
			{
				return 1;
			}

			return 0;
		}
		#endregion

		#region JobFunction

		protected virtual bool CheckPorts()
		{
			int outPort = int.MinValue;
			bool newPortDetected = false;

			IWebserverConfiguration webServerConfiguration = WebserverConfigurationFactory.Current.GetWebserverConfiguration();

			if (webServerConfiguration is PellaLorWebserverConfiguration)
			{
				// Starts true, so a missing shared configuration file counts the same as a file
				// without a Webserver section.
				bool webserverSectionNotFound = true;
				string sharedConfigFile = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["SharedConfigurationFile"]);
				if (FileHelper.FileExists(sharedConfigFile))
				{
					using (var configurationManager = new Common.Data.ConfigurationFileManager(sharedConfigFile))
					{
						webserverSectionNotFound = !configurationManager.SectionExist("Webserver");
					}
				}

				if (webserverSectionNotFound)
				{
					int lastUsedPort = webServerConfiguration.GetSolutionWebsitePort();
					CheckPort(lastUsedPort, new int[0], out outPort, out newPortDetected);
					if (newPortDetected)
					{
						webServerConfiguration.SetSolutionWebsitePort(outPort);
					}
				}
			}

			return true;
		}

		/// <summary>
		/// newPortDetected is true when PortTest returns a port other than initialPort: starting at
		/// 8080 and getting back 8081 gives retPort 8081 and true.
		/// </summary>
		protected void CheckPort(int initialPort, int[] ignorePorts, out int retPort, out bool newPortDetected)
		{
			retPort = PortHelper.PortTest(initialPort, ignorePorts);
			newPortDetected = !(retPort == initialPort);
		}
		#endregion
	}
}
