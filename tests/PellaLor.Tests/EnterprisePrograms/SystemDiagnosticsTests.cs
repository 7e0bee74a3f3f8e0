using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PellaLor.Tests.EnterpriseService;
using Xunit;

namespace PellaLor.Tests.EnterprisePrograms
{
	public class SystemDiagnosticsTests
	{
		/// <summary>
		/// A diagnostics run (065) of the core engine's tests (/7) in an installation of the older line: 054's test group
		/// runs on the sterile test engine, which works on a copy of the database (sem.dat.bak), never on sem.dat itself,
		/// and the support mail form writes the run's ZIP with its logs. The community and language tests read their test
		/// mails from the program, and each row of the result page has its text.
		/// </summary>
		[Fact]
		public void ADiagnosticsRunRunsTheTestGroupOnTheSterileEngineAndWritesItsZip()
		{
			using (EnterpriseInstallation installation = new EnterpriseInstallation("127.0.0.1:1"))
			{
				string database = Path.Combine(installation.Root, "db/SQLite/sem.dat");
				File.WriteAllText(database, "live");
				// as the README lays the installation out: its Logs, and logs, where the mail form moves the ZIP, as one folder
				Directory.CreateDirectory(Path.Combine(installation.Root, "Logs"));
				using (Process link = Process.Start("ln", "-s Logs \"" + Path.Combine(installation.Root, "logs") + "\""))
					link.WaitForExit();
				string[] result = TestEnvironment.RunProbe(installation.BinPath, "sfOOPEngine.exe", typeof(DiagnosticsProbe), "RunAndSend", Path.Combine(installation.Root, "registry"), "7");

				Assert.True(result[0].Length != 0, string.Join(Environment.NewLine, result.Skip(1)));
				// the core engine's group began and ended, and no other group ran
				Assert.Equal(2, result.Count(line => line.Contains("CoreEngine") && line.EndsWith("Core Engine Test")));
				Assert.DoesNotContain(result, line => line.Contains("EnvironmentTest"));
				// the test mails are there (the installation has no antivirus definitions: its engine does not start)
				Assert.Equal(5, result.Count(line => line.Contains("Testing Community") || line.Contains("Testing Language")));
				Assert.DoesNotContain(result, line => line.Contains("Could not extract resource"));
				Assert.Contains("Result: Core engine - Antimalware filter", result);
				Assert.DoesNotContain("Result: ", result);
				// the entries' names stand in the ZIP's headers as they are
				Assert.Contains("ProgressLog.txt", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(result[0])));
				Assert.True(File.Exists(Path.Combine(installation.Root, "Logs/SystemDiagnosticsResult.zip")));
				Assert.Equal("live", File.ReadAllText(database));
				// no mail server answers: the form asks for the credentials and stays open for them
				Assert.Contains("Mail: Mail could not be send. Please enter your username and password (the form stays open)", result);
			}
		}
	}
}
