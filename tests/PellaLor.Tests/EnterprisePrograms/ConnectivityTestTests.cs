using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using PellaLor.Tests.EnterpriseService;
using Xunit;

namespace PellaLor.Tests.EnterprisePrograms
{
	public class ConnectivityTestTests
	{
		/// <summary>
		/// The connectivity test (001) in console mode, its settings pointing at the stand-ins on 127.0.0.1: the licence test's
		/// sign-in reaches the licence server stand-in, which refuses it (exit code 1); the backend test fails while no
		/// backend answers (2) and passes once the backend stand-in answers on UDP 2409 (0).
		/// </summary>
		[Fact]
		public void TheLicenceTestReportsTheRefusalAndTheBackendTestReachesTheBackend()
		{
			string root = Path.Combine(Path.GetTempPath(), "connectivity-" + Guid.NewGuid().ToString("N"));
			List<string> licenseLog = new List<string>(), backendLog = new List<string>();
			Process licenseServer = null, backendServer = null;
			try
			{
				TestEnvironment.CopyFolder(Path.Combine(TestEnvironment.BinPath, "Enterprise"), root, true);
				Directory.CreateDirectory(Path.Combine(root, "temp"));
				int port = TestEnvironment.FreePort();
				string config = Path.Combine(root, "ConnectivityTest.exe.config");
				File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1:8088", "127.0.0.1:" + port));
				licenseServer = Start("LicenseServer.exe " + port, licenseLog);
				Assert.True(EnterpriseInstallation.WaitFor(() => Lines(licenseLog).Length > 0)); // its banner: it listens

				Assert.Equal(1, Run(root, "/silent /type=LicenseTest"));
				Assert.Contains(Lines(licenseLog), line => line.StartsWith("refused POST /Enterprise/Connect/Licencing.asmx") && line.Contains("LoginTest2"));

				Assert.Equal(2, Run(root, "/silent /type=BackendTest"));
				backendServer = Start("BackendServer.exe", backendLog);
				Assert.True(EnterpriseInstallation.WaitFor(() => Lines(backendLog).Length > 0)); // its banner: it listens
				Assert.Equal(0, Run(root, "/silent /type=BackendTest"));
				Assert.Contains(Lines(backendLog), line => line.StartsWith("answered 127.0.0.1:"));
			}
			finally
			{
				foreach (Process server in new Process[] { licenseServer, backendServer })
					if (server != null)
					{
						TestEnvironment.Kill(server);
						server.Dispose();
					}
				Directory.Delete(root, true);
			}
		}

		private static string[] Lines(List<string> log)
		{
			lock (log)
				return log.ToArray();
		}

		private static Process Start(string program, List<string> log)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnvironment.BinPath, program.Split(' ')[0]) + "\" " + string.Join(" ", program.Split(' ').Skip(1)));
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			Process process = Process.Start(start);
			process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (log) log.Add(e.Data); };
			process.BeginOutputReadLine();
			return process;
		}

		private static int Run(string root, string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", "ConnectivityTest.exe " + arguments);
			start.UseShellExecute = false;
			start.WorkingDirectory = root;
			start.EnvironmentVariables["TEMP"] = Path.Combine(root, "temp");
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process process = Process.Start(start))
			{
				Assert.True(process.WaitForExit(120000));
				return process.ExitCode;
			}
		}
	}
}
