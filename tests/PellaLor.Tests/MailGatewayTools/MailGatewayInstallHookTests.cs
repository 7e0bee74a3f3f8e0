using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace PellaLor.Tests.MailGatewayTools
{
	/// <summary>
	/// The installer's hooks of 043 (OnInstall, OnUninstall in PellaLor.Common.Windows.dll) find the Mail Gateway's
	/// install processor (MailGatewaySolutionInstallAwareProcessor in SFSMTP.dll) by type and run it: a new installation
	/// registers the antivirus COM server's class, and its removal unregisters it.
	/// </summary>
	public class MailGatewayInstallHookTests
	{
		[Fact]
		public void OnInstallRegistersTheAntivirusComServerAndOnUninstallRemovesIt()
		{
			using (GatewayToolsInstallation installation = new GatewayToolsInstallation())
			{
				string localServer = Path.Combine(installation.Registry, "ClassesRoot", "clsid", "{12e27b42-17c9-43b9-b143-1ad721de8cc7}", "localserver32", "values.xml");
				string output;
				// definitions in place and their updates off: no updater's window to wait for
				Directory.CreateDirectory(Path.Combine(installation.Root, "Antivirus"));
				File.WriteAllText(Path.Combine(installation.Root, "Antivirus", "definitions.dat"), "");
				Directory.CreateDirectory(Path.Combine(installation.Registry, "LocalMachine", "software", "pellalor enterprise", "exchange", "installation"));
				File.WriteAllText(Path.Combine(installation.Registry, "LocalMachine", "software", "pellalor enterprise", "exchange", "installation", "values.xml"),
					"<values><value name=\"AntivirusUpdateEnabled\" type=\"int\">0</value></values>");

				Assert.Equal(0, installation.RunApplicationOf("PellaLor.Common.Windows.dll", "OnInstall", out output, "0.0.0.0"));
				Assert.Contains(Path.Combine(installation.Programs, "QuameZa.exe"), File.ReadAllText(localServer));

				Assert.Equal(0, installation.RunApplicationOf("PellaLor.Common.Windows.dll", "OnUninstall", out output, "before", installation.Root, "4.1.0.0"));
				Assert.False(File.Exists(localServer));
			}
		}

		[Fact]
		public void OnInstallOfAFreshInstallationRunsTheDefinitionUpdaterOfTheLaunchersX86NameAndGoesOnToItsEnd()
		{
			using (GatewayToolsInstallation installation = new GatewayToolsInstallation())
			{
				string installationKey = Path.Combine(installation.Registry, "LocalMachine", "software", "pellalor enterprise", "exchange", "installation");
				Directory.CreateDirectory(installationKey);
				// a port kept as text, which the processor writes back as a number
				File.WriteAllText(Path.Combine(installationKey, "values.xml"), "<values><value name=\"IpcTcpPort\" type=\"string\">5002</value></values>");

				Task<int> onInstall = Task.Run(() =>
				{
					string output;
					return installation.RunApplicationOf("PellaLor.Common.Windows.dll", "OnInstall", out output, "0.0.0.0");
				});

				// The definitions are missing: the updater's window; the antivirus stand-in has no update server, so the window
				// shows the failure and stays until the user closes it.
				List<KeyValuePair<int, string>> updaters = null;
				for (int wait = 0; wait != 600 && (updaters = TestEnvironment.Processes(Path.Combine(installation.Programs, "SFServiceX86.exe"), "AntivirusDefinitionUpdater", "/-isWindowApp")).Count == 0; wait++)
					Thread.Sleep(100);
				Assert.NotEmpty(updaters);
				// the updater writes the date of the definitions it found into the installation's key, which the
				// processor's later writes keep
				string keyValues = Path.Combine(installationKey, "values.xml");
				for (int wait = 0; wait != 600 && !File.ReadAllText(keyValues).Contains("AntivirusDefinitionDate"); wait++)
					Thread.Sleep(100);
				Assert.False(onInstall.Wait(1000));
				Process.GetProcessById(updaters[0].Key).Kill();

				Assert.True(onInstall.Wait(60000));
				Assert.Equal(0, onInstall.Result);
				string values = File.ReadAllText(keyValues);
				Assert.Contains("<value name=\"AntivirusDefinitionDate\"", values);
				Assert.Contains("<value name=\"SMTP3220AutoDomain\"\ntype=\"string\">True</value>", values);
				Assert.Contains("<value name=\"IpcTcpPort\"\ntype=\"int\">5002</value>", values);
			}
		}
	}
}
