using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using PellaLor.Common;
using PellaLor.Common.Security;
using Xunit;

namespace PellaLor.Tests.MailGatewayTools
{
	/// <summary>
	/// The Mail Gateway's console tools and browser openers, each started through the launcher from bin/SFSMTP.dll
	/// (`SFService.exe StartApplication name SFSMTP.dll`) in an installation of its own.
	/// </summary>
	public class MailGatewayConsoleToolsTests
	{
		[Fact]
		public void IpcTcpPortConfigurationSetsThePortOfTheServiceAndOfTheAdministrationSite()
		{
			using (GatewayToolsInstallation installation = new GatewayToolsInstallation())
			{
				string webConfig = Path.Combine(installation.Root, "App", "web.config");
				File.Copy(Path.Combine(installation.Programs, "App", "web.config"), webConfig);
				string output;

				Assert.Equal(0, installation.RunApplication("IpcTcpPortConfiguration", out output, "47001"));
				Assert.Equal(1, installation.RunApplication("IpcTcpPortConfiguration", out output));

				Assert.Contains("(now 47001)", output);
				Assert.Contains("<add key=\"IpcTcpPort\" value=\"47001\" />", File.ReadAllText(webConfig));
			}
		}

		[Fact]
		public void SolutionAdministratorLoginOpensTheSitesSignInOfTheSolutionAdministrator()
		{
			using (GatewayToolsInstallation installation = new GatewayToolsInstallation())
			{
				File.WriteAllText(Path.Combine(installation.ConfigurationPath, "SharedConfiguration.xml"),
					"<?xml version=\"1.0\"?><Root><Webserver><NetworkInterface>127.0.0.1</NetworkInterface><Port>8123</Port><SecurityType>1</SecurityType></Webserver></Root>");
				string output;

				Assert.Equal(0, installation.RunApplication("SolutionAdministratorLogin", out output));

				// the address of the site's sign-in of the solution administrator (045 EnterpriseSolutionAdministratorLoginUrlRewrite),
				// whose token the site reads as a request of this tool made now
				Match address = Regex.Match(File.ReadAllText(installation.BrowserLog), "^http://localhost:8123/SolutionAdministrator/\\?e=(\\w+)&s=(\\w+)");
				Assert.True(address.Success);
				string[] token = Cryptography.SymmetricDecryptStringSF(address.Groups[1].Value, Conversion.ConvertHexToString(address.Groups[2].Value)).Split(':');
				Assert.Equal("SolutionAdministratorLogin", token[1]);
				Assert.InRange(DateTime.UtcNow - DateTime.FromFileTimeUtc(long.Parse(token[0])), TimeSpan.Zero, TimeSpan.FromMinutes(5));
			}
		}

		[Fact]
		public void OpenAdministrationModuleOpensTheSiteInTheBrowser()
		{
			using (GatewayToolsInstallation installation = new GatewayToolsInstallation())
			{
				File.WriteAllText(Path.Combine(installation.ConfigurationPath, "SharedConfiguration.xml"),
					"<?xml version=\"1.0\"?><Root><Webserver><NetworkInterface>127.0.0.1</NetworkInterface><Port>8123</Port><SecurityType>1</SecurityType></Webserver></Root>");
				string output;

				Assert.Equal(0, installation.RunApplication("OpenAdministrationModule", out output));

				Assert.Equal("http://localhost:8123", File.ReadAllText(installation.BrowserLog).Trim());
			}
		}

		[Fact]
		public void LogSettingsManipulatorTurnsTheGatewaysFullLoggingOnAndOff()
		{
			using (GatewayToolsInstallation installation = new GatewayToolsInstallation())
			{
				string settings = Path.Combine(installation.ConfigurationPath, "SharedConfiguration.xml");
				string output;

				Assert.Equal(0, installation.RunApplication("LogSettingsManipulator", out output, "-enable"));
				XmlDocument enabled = new XmlDocument();
				enabled.Load(settings);
				Assert.Equal(0, installation.RunApplication("LogSettingsManipulator", out output, "-disable"));
				XmlDocument disabled = new XmlDocument();
				disabled.Load(settings);

				foreach (string log in new[] { "ActivityLog", "ExceptionLog", "CoreLog" })
				{
					Assert.Equal("True", enabled.SelectSingleNode("/Root/LogSettings/" + log + "/Enabled").InnerText);
					Assert.Equal("False", disabled.SelectSingleNode("/Root/LogSettings/" + log + "/Enabled").InnerText);
				}
			}
		}

		[Fact]
		public void SetUninstallFlagTellsTheLicenceServerOfTheUninstall()
		{
			using (GatewayToolsInstallation installation = new GatewayToolsInstallation())
			{
				// the licence server stand-in on a port of this run, as the tool's settings name it
				int port = TestEnvironment.FreePort();
				string config = Path.Combine(installation.Programs, "SFSMTP.dll.config");
				File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1:8088", "127.0.0.1:" + port));
				ProcessStartInfo startInfo = new ProcessStartInfo("mono", "LicenseServer.exe " + port);
				startInfo.UseShellExecute = false;
				startInfo.RedirectStandardOutput = true;
				startInfo.WorkingDirectory = installation.Programs;
				using (Process licenseServer = Process.Start(startInfo))
				{
					string output;
					Assert.StartsWith("Licence server stand-in", licenseServer.StandardOutput.ReadLine());

					Assert.Equal(0, installation.RunApplication("SetUninstallFlag", out output));

					Assert.Equal("refused GET /enterprise/connect/license6.asmx?Login_Uninstall=1", licenseServer.StandardOutput.ReadLine());
					TestEnvironment.Kill(licenseServer);
				}
			}
		}
	}
}
