using System;
using System.Diagnostics;
using System.IO;
using PellaLor.Tests.EnterpriseService;
using PellaLor.Tests.UserDirectory;
using Xunit;

namespace PellaLor.Tests.EnterprisePrograms
{
	public class SfOOPEngineTests
	{
		/// <summary>
		/// sfOOPEngine (028) against the service PellaLor.exe under mono-service: /stopsrv stops it, /startsrv starts it again
		/// as it ran (its connector answers again), /r restarts it (another host process).
		/// </summary>
		[Fact]
		public void StopsrvAndStartsrvStopAndStartTheServiceAndRRestartsIt()
		{
			using (LdapServer directory = new LdapServer(LdapServer.User(Guid.NewGuid(), "alice", "Alice", "Smith", "alice@corp.test")))
			using (EnterpriseInstallation installation = new EnterpriseInstallation(directory.Server))
			{
				string lockFile = Path.Combine(installation.Root, "PellaLor.lock");
				try
				{
					installation.Start("PellaLor");
					Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.RemotingPort)), installation.ExceptionLog);

					Run(installation, "/stopsrv");
					Assert.True(installation.Service.WaitForExit(30000));
					Assert.False(EnterpriseInstallation.Listens(installation.RemotingPort));

					Run(installation, "/startsrv");
					Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.RemotingPort)), installation.ExceptionLog);
					string started = File.ReadAllText(lockFile).Trim();

					Run(installation, "/r");
					Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.RemotingPort) && File.Exists(lockFile) && File.ReadAllText(lockFile).Trim() != started));
				}
				finally
				{
					// the hosts that sfOOPEngine started are no children of the test
					int processID;
					if (File.Exists(lockFile) && int.TryParse(File.ReadAllText(lockFile).Trim(), out processID) && processID != installation.Service.Id)
						using (Process host = Process.GetProcessById(processID))
							TestEnvironment.Terminate(host, 30000);
					File.Delete(Path.Combine(Path.GetTempPath(), "mono-service.PellaLor.start"));
				}
			}
		}

		/// <summary>
		/// /rc given a file path alone (none of the three values it hands on after /ic) stops nothing: the service runs on.
		/// </summary>
		[Fact]
		public void RcWithAFilePathAloneLeavesTheServiceRunning()
		{
			using (LdapServer directory = new LdapServer(LdapServer.User(Guid.NewGuid(), "alice", "Alice", "Smith", "alice@corp.test")))
			using (EnterpriseInstallation installation = new EnterpriseInstallation(directory.Server))
			{
				installation.Start("PellaLor");
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.RemotingPort)), installation.ExceptionLog);

				Run(installation, "/rc setup.exe");
				Assert.False(installation.Service.WaitForExit(10000));
				Assert.True(EnterpriseInstallation.Listens(installation.RemotingPort));
			}
		}

		/// <summary>
		/// /cluster:checkstate on a server that is no cluster node (no cluster key in the registry, the cluster service's
		/// stand-in cannot be opened): the exit code has no cluster bit and the active node is unknown (8), as 055's
		/// cluster administration reports a failed lookup.
		/// </summary>
		[Fact]
		public void ClusterCheckstateReportsNoClusterAndAnUnknownActiveNode()
		{
			string registry = Path.Combine(Path.GetTempPath(), "registry-" + Guid.NewGuid().ToString("N"));
			try
			{
				ProcessStartInfo start = new ProcessStartInfo("mono", "sfOOPEngine.exe /cluster:checkstate");
				start.UseShellExecute = false;
				start.WorkingDirectory = Path.Combine(TestEnvironment.BinPath, "Enterprise");
				start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
				using (Process process = Process.Start(start))
				{
					Assert.True(process.WaitForExit(120000));
					Assert.Equal(8, process.ExitCode);
				}
			}
			finally
			{
				if (Directory.Exists(registry))
					Directory.Delete(registry, true);
			}
		}

		private static void Run(EnterpriseInstallation installation, string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", "sfOOPEngine.exe " + arguments);
			start.UseShellExecute = false;
			start.WorkingDirectory = installation.BinPath;
			using (Process process = Process.Start(start))
				Assert.True(process.WaitForExit(120000));
		}
	}
}
