using System.IO;
using System.Text.RegularExpressions;
using PellaLor.Tests.MailGatewayTools;
using Xunit;

namespace PellaLor.Tests.ExchangeAgents
{
	/// <summary>
	/// The OWA toolbar's registration provider (062's OWAToolbarRegistrationProvider), started as the installer starts it
	/// (`SFService.exe StartApplication OWAToolbarRegistrationProvider PellaLor.Exchange.Toolbar.OWA.dll i`) in an
	/// installation whose registry says Exchange 2016 and IIS 10 are installed: it keeps the toolbar's IPC settings and
	/// then fails where it looks for OWA's site in IIS's metabase, which cannot be had here; its exit codes are those of
	/// RegistrationErrorCodes (Success 0, ExceptionThrown 1).
	/// </summary>
	public class OWAToolbarRegistrationTests
	{
		private const int ExceptionThrown = 1;

		[Fact]
		public void TheProviderKeepsTheToolbarsSettingsAndFailsAtIISsMetabaseWithItsErrorCode()
		{
			using (GatewayToolsInstallation installation = new GatewayToolsInstallation())
			{
				TestEnvironment.CopyFolder(Path.Combine(TestEnvironment.BinPath, "Exchange"), installation.Programs, false);
				string software = Path.Combine(installation.Registry, "LocalMachine", "software");
				WriteRegistryKey(Path.Combine(software, "microsoft", "exchangeserver", "v15"), "");
				WriteRegistryKey(Path.Combine(software, "microsoft", "exchangeserver", "v15", "setup"),
					"<value name=\"MsiProductMajor\" type=\"int\">15</value><value name=\"MsiProductMinor\" type=\"int\">1</value>");
				WriteRegistryKey(Path.Combine(software, "microsoft", "inetstp"), "<value name=\"MajorVersion\" type=\"int\">10</value>");

				string output;
				Assert.Equal(ExceptionThrown, installation.RunApplicationOf("PellaLor.Exchange.Toolbar.OWA.dll", "OWAToolbarRegistrationProvider", out output));
				Assert.Contains("Missing parameter - need either 'i' or 'u'", output);

				Assert.Equal(ExceptionThrown, installation.RunApplicationOf("PellaLor.Exchange.Toolbar.OWA.dll", "OWAToolbarRegistrationProvider", out output, "i"));
				Assert.Contains("Found Exchange Server version: Exchange2016", output);
				Assert.Contains("Found IIS version: IIS10", output);
				// no toolbar service answers at the configured address: the settings are kept all the same
				Assert.Contains("Testing communication with server\nFailed", output.Replace("\r", ""));
				string settings = Regex.Replace(File.ReadAllText(Path.Combine(software, "pellalor enterprise", "exchange", "owatoolbar", "values.xml")), "\\s", "");
				Assert.Contains("name=\"IpcTcpAddress\"type=\"string\">127.0.0.1<", settings);
				Assert.Contains("name=\"IpcTcpPort\"type=\"int\">5001<", settings);
				// OWA's site is looked for in IIS's metabase, which Mono's directory services cannot open
				Assert.Contains("Please ensure that the Event Log application is closed", output);
				Assert.DoesNotContain("OWA Toolbar successfully installed", output);
			}
		}

		private static void WriteRegistryKey(string key, string values)
		{
			Directory.CreateDirectory(key);
			File.WriteAllText(Path.Combine(key, "values.xml"), "<values>" + values + "</values>");
		}
	}
}
