using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PellaLor.Tests.ExchangeTools
{
	[Collection("Process state")]
	public class SystemDiagnosticsTests
	{
		/// <summary>
		/// The system diagnostics (`SFService.exe StartApplication SystemDiagnostics PellaLor.Exchange.dll`) in an
		/// installation of the edition, with its environment and update tests checked: the environment test finds neither
		/// service installed on this machine (no service manager knows them), reads the IPC type, this machine's system and
		/// no Exchange server, and offers the finding on the result page; the update test asks the update server of the
		/// configuration, which does not answer.
		/// </summary>
		[Fact]
		public void TheEnvironmentAndUpdateTestsReportThisMachine()
		{
			using (ExchangeToolsInstallation installation = new ExchangeToolsInstallation())
			{
				string config = Path.Combine(installation.Installation.Programs, "PellaLor.Exchange.dll.config");
				File.WriteAllText(config, File.ReadAllText(config).Replace("</appSettings>",
					"<add key=\"ProductUpdateServerUrl\" value=\"http://127.0.0.1:" + TestEnvironment.FreePort() + "/update\" /></appSettings>"));
				string[] report = Diagnose(installation, "EnvironmentTest", "UpdateTest");
				string text = string.Join(Environment.NewLine, report);

				// each test's report under its title, the environment test's failed (no service installed), the update
				// test's with a warning (no update server answered)
				int environment = Array.IndexOf(report, "Environment Test"), update = Array.IndexOf(report, "Update Test");
				Assert.True(environment != -1 && update > environment, text);
				string[] environmentReport = report.Skip(environment).Take(update - environment).ToArray();
				foreach (string line in new[] { "\tEngine service is not installed", "\tWebserver service is not installed", "\tIPC type: Tcp",
					"\tExchange server version: Unknown", "\tEnvironment Test failed" })
					Assert.True(environmentReport.Contains(line), line + " not in " + text);
				Assert.Contains("\tFound SEM version 5.0.7.6 installed", report);
				Assert.Contains("\tNo new Core Engine update is available", report);
				Assert.Equal("\tUpdate Test warning", report[Array.IndexOf(report, "") - 1]);
				// the result page offers the environment test's finding, which only an installation mends (no repair link)
				Assert.Equal(new[] { "Services are not installed", "\tThe engine service or the webserver service is not installed.", "\tPlease reinstall the product." },
					report.Skip(Array.IndexOf(report, "") + 1).ToArray());
			}
		}

		/// <summary>
		/// The reports of the tests given, run by the system diagnostics in a process of the installation's programs.
		/// </summary>
		private static string[] Diagnose(ExchangeToolsInstallation installation, params string[] tests)
		{
			return TestEnvironment.RunProbe(installation.Installation.Programs, null, typeof(SystemDiagnosticsProbe), "Run", installation.Installation.Registry, string.Join(",", tests));
		}
	}
}
