using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Xunit;

namespace PellaLor.Tests.Tools
{
	/// <summary>
	/// The console tools of 039, 044 and 035, each started as `SFService.exe StartApplication <name> <assembly>` in an
	/// installation of its own, acting on its registry and configuration files. They restart the services of their
	/// names (SFSEM, SFSEMW3) that run on the machine, so they run apart from the tests that start such services.
	/// </summary>
	[Collection("Process state")]
	public class ConsoleToolTests
	{
		[Fact]
		public void TheAntivirusEnableStateModifierOfPellaLorCommonCoreSwitchesTheEngineOffAndOn()
		{
			using (ToolInstallation installation = new ToolInstallation())
			{
				string output;
				Assert.Equal(0, installation.StartApplication("AntivirusEnableStateModifier", "PellaLor.Common.Core.dll", out output, "disable"));
				Assert.Equal("2", installation.InstallationValue("AntivirusEngineEnabled")); // Disabled

				Assert.Equal(0, installation.StartApplication("AntivirusEnableStateModifier", "PellaLor.Common.Core.dll", out output, "/Enable"));
				Assert.Equal("1", installation.InstallationValue("AntivirusEngineEnabled")); // Enabled, Disabled taken away

				// only one leading '-' or '/' is taken off
				Assert.Equal(1, installation.StartApplication("AntivirusEnableStateModifier", "PellaLor.Common.Core.dll", out output, "--disable"));
				Assert.Equal("Parameter missing or unknown (disable / enable is valid parameters)", output.Trim());
				Assert.Equal("1", installation.InstallationValue("AntivirusEngineEnabled"));
			}
		}

		[Fact]
		public void TheClusterManagerJoinsAndLeavesTheClusterAndIgnoresAnythingButOneArgument()
		{
			using (ToolInstallation installation = new ToolInstallation())
			{
				string output;
				Assert.Equal(0, installation.StartApplication("EnterpriseClusterManager", "PellaLor.Common.dll", out output, "join", "now"));
				Assert.Null(installation.InstallationValue("IsCluster"));

				Assert.Equal(0, installation.StartApplication("EnterpriseClusterManager", "PellaLor.Common.dll", out output, "-JOIN"));
				Assert.Equal("True", installation.InstallationValue("IsCluster"));
				Assert.Contains("Joining cluster - restarting SFSEM service", output);

				Assert.Equal(0, installation.StartApplication("EnterpriseClusterManager", "PellaLor.Common.dll", out output, "leave"));
				Assert.Equal("False", installation.InstallationValue("IsCluster"));
				Assert.Contains("Leaving cluster - restarting SFSEM service", output);
			}
		}

		[Fact]
		public void TheWindowsUpdateEnableStateModifierSetsAndClearsTheUsersDisabledFlag()
		{
			using (ToolInstallation installation = new ToolInstallation())
			{
				string output;
				Assert.Equal(0, installation.StartApplication("WindowsUpdateEnableStateModifier", "PellaLor.Common.dll", out output, "disable"));
				Assert.Equal("3", installation.InstallationValue("MicrosoftUpdateMonitorEnabled")); // Default | UserDisabled

				Assert.Equal(0, installation.StartApplication("WindowsUpdateEnableStateModifier", "PellaLor.Common.dll", out output, "-enable"));
				Assert.Equal("1", installation.InstallationValue("MicrosoftUpdateMonitorEnabled"));

				Assert.Equal(1, installation.StartApplication("WindowsUpdateEnableStateModifier", "PellaLor.Common.dll", out output));
				Assert.Contains("Parameter missing or unknown", output);
			}
		}

		[Fact]
		public void ThePortTestMovesTheWebsiteToTheNextFreePortWhenItsPortIsTaken()
		{
			using (ToolInstallation installation = new ToolInstallation())
			{
				// the administration port of the whitelabel defaults, 5000, held here (or by another program of the machine);
				// a test or program that holds it for a moment only is waited for, so that the port stays taken during the test
				TcpListener holder = null;
				for (int attempt = 0; holder == null && attempt != 100; attempt++)
				{
					holder = new TcpListener(IPAddress.Loopback, 5000);
					try
					{
						holder.Start();
					}
					catch (SocketException)
					{
						holder = null;
						Thread.Sleep(100);
					}
				}
				try
				{
					File.WriteAllText(installation.SharedConfiguration, "<?xml version=\"1.0\"?><Root></Root>");
					string output;
					Assert.Equal(0, installation.StartApplication("EnterprisePortTest", "PellaLor.Common.dll", out output));
					Assert.Equal("", output);
				}
				finally
				{
					if (holder != null)
						holder.Stop();
				}

				XmlDocument configuration = new XmlDocument();
				configuration.Load(installation.SharedConfiguration);
				Assert.True(int.Parse(configuration.SelectSingleNode("/Root/Webserver/Port").InnerText) > 5000);
			}
		}

		[Fact]
		public void ThePortTestLeavesAConfiguredWebServerAlone()
		{
			using (ToolInstallation installation = new ToolInstallation())
			{
				// its port is taken, but the configuration has a Webserver section, so nothing is probed
				TcpListener holder = new TcpListener(IPAddress.Loopback, 0);
				holder.Start();
				try
				{
					string configuration = "<?xml version=\"1.0\"?><Root><Webserver><Port>" + ((IPEndPoint)holder.LocalEndpoint).Port + "</Port></Webserver></Root>";
					File.WriteAllText(installation.SharedConfiguration, configuration);
					string output;
					Assert.Equal(0, installation.StartApplication("EnterprisePortTest", "PellaLor.Common.dll", out output));
					Assert.Equal(configuration, File.ReadAllText(installation.SharedConfiguration));
				}
				finally
				{
					holder.Stop();
				}
			}
		}

		[Fact]
		public void TheWebServersLogSettingsToolTurnsItsLogsOnAndOffAndKeepsItsOtherSettings()
		{
			using (ToolInstallation installation = new ToolInstallation())
			{
				File.WriteAllText(installation.SharedConfiguration, "<?xml version=\"1.0\"?><Root><Webserver><NetworkInterface>127.0.0.1</NetworkInterface><Port>8123</Port></Webserver></Root>");
				string output;
				Assert.Equal(0, installation.StartApplication("LogSettingsManipulator", "SFW3C.dll", out output, "-Enable"));
				Assert.StartsWith("Full logging enabled in webserver.", output);
				XmlDocument configuration = new XmlDocument();
				configuration.Load(installation.SharedConfiguration);
				Assert.Equal("True", configuration.SelectSingleNode("/Root/LogSettings/ActivityLog/Enabled").InnerText);
				Assert.Equal("True", configuration.SelectSingleNode("/Root/LogSettings/ExceptionLog/Enabled").InnerText);
				Assert.Equal("8123", configuration.SelectSingleNode("/Root/Webserver/Port").InnerText);
				Assert.Equal("127.0.0.1", configuration.SelectSingleNode("/Root/Webserver/NetworkInterface").InnerText);

				Assert.Equal(0, installation.StartApplication("LogSettingsManipulator", "SFW3C.dll", out output, "disable"));
				configuration.Load(installation.SharedConfiguration);
				Assert.Equal("False", configuration.SelectSingleNode("/Root/LogSettings/ActivityLog/Enabled").InnerText);
				Assert.Equal("False", configuration.SelectSingleNode("/Root/LogSettings/ExceptionLog/Enabled").InnerText);
				// the old log files are still deleted
				Assert.Equal("True", configuration.SelectSingleNode("/Root/LogSettings/ActivityLog/AutoDelete").InnerText);

				// anything else shows the usage, and the exit code is 0 all the same
				Assert.Equal(0, installation.StartApplication("LogSettingsManipulator", "SFW3C.dll", out output, "view"));
				Assert.StartsWith("Invalid command", output);
			}
		}
	}
}
