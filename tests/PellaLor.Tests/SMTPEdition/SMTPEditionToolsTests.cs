using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using PellaLor.Tests.MailGatewayTools;
using Xunit;

namespace PellaLor.Tests.SMTPEdition
{
	/// <summary>
	/// The SMTP edition's console tools, each started through the launcher from bin/SYNENOR.dll
	/// (`SFService.exe StartApplication name SYNENOR.dll`) in an installation of its own.
	/// </summary>
	public class SMTPEditionToolsTests
	{
		[Fact]
		public void LogSettingsManipulatorSetsTheLevelTheServiceLogsAt()
		{
			using (SYNENORInstallation installation = new SYNENORInstallation(null, false))
			{
				// full logging: the engine, started after it behind the logon, logs its exceptions at their most detailed
				// level, where the outbound queue's warning of a mail it gives up on is written
				Assert.Equal(0, installation.RunTool("LogSettingsManipulator", "-enable"));
				installation.StartBehindLogin();
				SMTPServiceTests.SendMail(installation, "user@" + SYNENORInstallation.DeadDomain);
				SMTPServiceTests.ReadLogs(Path.Combine(installation.Root, "Logs", "SMTP", "ErrorLogs"), "SMTPOutboundQueue :: ProcessQueueObject :: Could not process outbound enqueued email");

				string settings = Path.Combine(installation.Root, "db", "Configuration", "SharedConfiguration.xml");
				XmlDocument enabled = new XmlDocument();
				enabled.Load(settings);
				Assert.Equal(0, installation.RunTool("LogSettingsManipulator", "/disable"));
				XmlDocument disabled = new XmlDocument();
				disabled.Load(settings);
				foreach (string log in new[] { "ActivityLog", "ExceptionLog", "CoreLog" })
				{
					Assert.Equal("True", enabled.SelectSingleNode("/Root/LogSettings/" + log + "/Enabled").InnerText);
					Assert.Equal("False", disabled.SelectSingleNode("/Root/LogSettings/" + log + "/Enabled").InnerText);
				}
				// the level is kept when the logs are turned off
				Assert.Equal(enabled.SelectSingleNode("/Root/LogSettings/ExceptionLog/LogLevel").InnerText,
					disabled.SelectSingleNode("/Root/LogSettings/ExceptionLog/LogLevel").InnerText);
			}
		}

		/// <summary>
		/// SYNENOR under Debian's service host by the name its tools restart it by (`mono-service -n:SYNENOR`): the log
		/// settings manipulator stops its host and starts it again.
		/// </summary>
		[Fact]
		public void LogSettingsManipulatorRestartsTheServiceRunUnderItsName()
		{
			using (SYNENORInstallation installation = new SYNENORInstallation(null, false))
			{
				installation.StartService("SYNENOR");
				// the engine has started once it has asked the licence server
				SMTPServiceTests.ReadLogs(Path.Combine(installation.Root, "Logs", "SMTP", "ActivityLogs"), "LICENSELOGIN");
				int host = installation.ServiceHostID;
				Assert.NotEqual(0, host);

				Assert.Equal(0, installation.RunTool("LogSettingsManipulator", "-disable"));

				int restarted = installation.ServiceHostID;
				Assert.NotEqual(0, restarted);
				Assert.NotEqual(host, restarted);
			}
		}

		/// <summary>
		/// `LogSettingsManipulator -view` opens the log viewer through the edition's launcher (TelbeRix.exe) in the folder of
		/// its programs.
		/// </summary>
		[Fact]
		public void LogSettingsManipulatorOpensTheLogViewerThroughTheEditionsLauncher()
		{
			using (GatewayToolsInstallation installation = new GatewayToolsInstallation())
			{
				TestEnvironment.CopyFolder(Path.Combine(TestEnvironment.BinPath, "SMTP"), installation.Programs, false);
				// (its output is not read: the viewer that it starts holds it open)
				using (Process tool = TestEnvironment.StartIn(installation.Programs, installation.Registry, "mono",
					"SFService.exe StartApplicationEx LogSettingsManipulator SYNENOR.dll /-isWindowApp /parameters:-view"))
				{
					tool.WaitForExit();
					Assert.Equal(0, tool.ExitCode);
				}

				// the launcher runs the viewer (started apart, it is ended here)
				string launcher = Path.Combine(installation.Programs, "TelbeRix.exe");
				bool viewer = false;
				for (int attempt = 0; attempt != 100 && !viewer; attempt++)
				{
					Thread.Sleep(200);
					viewer = TestEnvironment.Processes(launcher).Exists(process => process.Value.Contains("\0" + launcher + "\0StartApplicationEx\0LogViewer\0"));
				}
				foreach (KeyValuePair<int, string> launched in TestEnvironment.Processes(launcher))
				{
					try
					{
						using (Process process = Process.GetProcessById(launched.Key))
						{
							TestEnvironment.Kill(process);
						}
					}
					catch (ArgumentException)
					{
						// it ended meanwhile
					}
				}
				Assert.True(viewer);
			}
		}

		[Fact]
		public void SetUninstallFlagTellsTheLicenceServerOfTheUninstall()
		{
			using (GatewayToolsInstallation installation = new GatewayToolsInstallation())
			{
				// the SMTP edition laid over the programs, as its installation is
				TestEnvironment.CopyFolder(Path.Combine(TestEnvironment.BinPath, "SMTP"), installation.Programs, false);
				int port = TestEnvironment.FreePort();
				string config = Path.Combine(installation.Programs, "SYNENOR.dll.config");
				File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1:8088", "127.0.0.1:" + port));
				ProcessStartInfo startInfo = new ProcessStartInfo("mono", "LicenseServer.exe " + port);
				startInfo.UseShellExecute = false;
				startInfo.RedirectStandardOutput = true;
				startInfo.WorkingDirectory = installation.Programs;
				using (Process licenseServer = Process.Start(startInfo))
				{
					string output;
					Assert.StartsWith("Licence server stand-in", licenseServer.StandardOutput.ReadLine());

					Assert.Equal(0, installation.RunApplicationOf("SYNENOR.dll", "SetUninstallFlag", out output));

					// the SMTP edition's product codes and language with the uninstall notice
					Assert.StartsWith("refused GET /enterprise/connect/license6.asmx?Login_Uninstall=1", licenseServer.StandardOutput.ReadLine());
					TestEnvironment.Kill(licenseServer);
				}
			}
		}
	}
}
