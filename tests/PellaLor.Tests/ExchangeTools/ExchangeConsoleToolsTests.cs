using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using PellaLor.Exchange.License;
using Xunit;

namespace PellaLor.Tests.ExchangeTools
{
	/// <summary>
	/// The Exchange edition's console tools and browser openers, each started through the launcher from the edition's
	/// assembly (`SFService.exe StartApplication name PellaLor.Exchange.dll`) in an installation of its own.
	/// </summary>
	[Collection("Process state")]
	public class ExchangeConsoleToolsTests
	{
		static ExchangeConsoleToolsTests()
		{
			ExchangeToolsInstallation.FindTheEdition();
		}

		[Theory]
		[InlineData("RegisterExchangeDLLs", "", "Success")]
		[InlineData("FirewallConfigurator", "enable", "Opened 0 TCP port(s)")]
		public void TheToolRunsFromTheEditionsAssembly(string name, string parameter, string expected)
		{
			using (ExchangeToolsInstallation installation = new ExchangeToolsInstallation())
			{
				string output;
				int exitCode = parameter.Length == 0 ? installation.Run(name, out output) : installation.Run(name, out output, parameter);

				Assert.True(exitCode == 0, output);
				// (this machine's firewall is no Windows 7 or 8 one: the edition opens none of its ports)
				Assert.Contains(expected, output);
			}
		}

		[Theory]
		[InlineData("OpenAdministrationModule", "http://localhost:8123")]
		[InlineData("SolutionAdministratorLogin", "http://localhost:8123/SolutionAdministrator/?e=")]
		public void TheToolOpensTheEditionsSiteInTheBrowser(string name, string address)
		{
			using (ExchangeToolsInstallation installation = new ExchangeToolsInstallation())
			{
				File.WriteAllText(installation.SharedConfiguration,
					"<?xml version=\"1.0\"?><Root><Webserver><NetworkInterface>127.0.0.1</NetworkInterface><Port>8123</Port><SecurityType>1</SecurityType></Webserver></Root>");
				string output;

				Assert.Equal(0, installation.Run(name, out output));

				Assert.StartsWith(address, File.ReadAllText(installation.Installation.BrowserLog));
			}
		}

		[Fact]
		public void ThePortTestMovesTheSiteOffAPortInUse()
		{
			using (ExchangeToolsInstallation installation = new ExchangeToolsInstallation())
			{
				// the site's port while none is set (5000), held here (or by another program) while the tool runs
				TcpListener listener = new TcpListener(IPAddress.Any, 5000);
				try { listener.Start(); } catch (SocketException) { }
				try
				{
					string output;
					Assert.Equal(0, installation.Run("EnterprisePortTest", out output));
				}
				finally
				{
					listener.Stop();
				}

				XmlDocument settings = new XmlDocument();
				settings.Load(installation.SharedConfiguration);
				XmlNode port = settings.SelectSingleNode("/Root/Webserver/Port");
				Assert.NotNull(port);
				Assert.True(int.Parse(port.InnerText) > 5000, port.InnerText);
			}
		}

		[Fact]
		public void IpcTcpPortConfigurationSetsTheEnginesPortInTheInstallationsRegistry()
		{
			using (ExchangeToolsInstallation installation = new ExchangeToolsInstallation())
			{
				string output;

				Assert.Equal(0, installation.Run("IpcTcpPortConfiguration", out output, "47001"));

				Assert.Contains("is 47001", output);
				string values = Path.Combine(installation.Installation.Registry, "LocalMachine", "software", "pellalor enterprise", "exchange", "installation", "values.xml");
				Assert.Contains(">47001<", File.ReadAllText(values));
			}
		}

		[Fact]
		public void LogSettingsManipulatorTurnsTheEditionsFullLoggingAndTheEventSinksLogOnAndOff()
		{
			using (ExchangeToolsInstallation installation = new ExchangeToolsInstallation())
			{
				string values = Path.Combine(installation.Installation.Registry, "LocalMachine", "software", "pellalor enterprise", "exchange", "installation", "values.xml");
				string output;

				Assert.Equal(0, installation.Run("LogSettingsManipulator", out output, "-enable"));
				XmlDocument enabled = new XmlDocument();
				enabled.Load(installation.SharedConfiguration);
				string sinkEnabled = File.ReadAllText(values);
				Assert.Equal(0, installation.Run("LogSettingsManipulator", out output, "-disable"));
				XmlDocument disabled = new XmlDocument();
				disabled.Load(installation.SharedConfiguration);

				Assert.Contains("Logging disabled.", output);
				foreach (string log in new[] { "ActivityLog", "ExceptionLog", "CoreLog" })
				{
					Assert.Equal("True", enabled.SelectSingleNode("/Root/LogSettings/" + log + "/Enabled").InnerText);
					Assert.Equal("False", disabled.SelectSingleNode("/Root/LogSettings/" + log + "/Enabled").InnerText);
				}
				// the edition's activities, all of them, and the Exchange event sink's log (the installation's registry)
				Assert.Equal(PellaLor.Exchange.Diagnostics.ExchangeActivityTypeEnum.FullLog.Value.ToString(), enabled.SelectSingleNode("/Root/LogSettings/ActivityLog/Activities").InnerText);
				Assert.Contains("name=\"EventSinkLogEnabled\"\ntype=\"string\">True<", sinkEnabled);
				Assert.Contains("name=\"EventSinkLogEnabled\"\ntype=\"string\">False<", File.ReadAllText(values));
			}
		}

		[Fact]
		public void SetUninstallFlagTellsTheLicenceServerOfTheUninstall()
		{
			using (ExchangeToolsInstallation installation = new ExchangeToolsInstallation())
			{
				// the licence server stand-in on a port of this run, as the edition's settings name it
				int port = TestEnvironment.FreePort();
				string config = Path.Combine(installation.Installation.Programs, "PellaLor.Exchange.dll.config");
				File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1:8088", "127.0.0.1:" + port));
				ProcessStartInfo startInfo = new ProcessStartInfo("mono", "LicenseServer.exe " + port);
				startInfo.UseShellExecute = false;
				startInfo.RedirectStandardOutput = true;
				startInfo.WorkingDirectory = installation.Installation.Programs;
				using (Process licenseServer = Process.Start(startInfo))
				{
					string output;
					Assert.StartsWith("Licence server stand-in", licenseServer.StandardOutput.ReadLine());

					Assert.Equal(0, installation.Run("SetUninstallFlag", out output));

					Assert.StartsWith("refused GET /enterprise/connect/license6.asmx?Login_Uninstall=1", licenseServer.StandardOutput.ReadLine());
					TestEnvironment.Kill(licenseServer);
				}
			}
		}

		[Fact]
		public void DeleteAllCoreLoginForgetsTheCoreLoginsOfTheEditionsStore()
		{
			using (ExchangeToolsInstallation installation = new ExchangeToolsInstallation())
			{
				Guid engine = Guid.NewGuid();
				installation.WithStore(store => store.SetCoreLoginID(engine, ExchangeCoreLoginTypeEnum.SEMEngine, 4711));
				string output;

				Assert.Equal(0, installation.Run("DeleteAllCoreLogin", out output));

				ulong account = 0;
				DateTime lastUsed;
				installation.WithStore(store => Assert.False(store.GetCoreLoginID(engine, ExchangeCoreLoginTypeEnum.SEMEngine, out account, out lastUsed)));
				Assert.Contains("All core logins were deleted.", output);
			}
		}
	}
}
