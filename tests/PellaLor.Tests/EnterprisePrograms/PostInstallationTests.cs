using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PellaLor.Tests.EnterpriseService;
using Xunit;

namespace PellaLor.Tests.EnterprisePrograms
{
	public class PostInstallationTests
	{
		/// <summary>
		/// The post-installation wizard (019) of an installation whose licence server is the stand-in: its pages open in
		/// their order (welcome, proxy, registration), and the registration, sent to the licence server, is refused, so the
		/// wizard stays on that page and shows the refusal.
		/// </summary>
		[Fact]
		public void TheWizardsPagesOpenInOrderAndTheRegistrationIsRefused()
		{
			using (EnterpriseInstallation installation = new EnterpriseInstallation("127.0.0.1:1"))
			{
				string[] shown = TestEnvironment.RunProbe(installation.BinPath, null, typeof(WizardProbe), "PressNext", Path.Combine(installation.Root, "registry"), "3");

				Assert.Equal(new string[] { "Welcome", "Proxy", "Registration", "Registration" }, shown.Take(4).ToArray());
				Assert.Contains("Refused", shown[4]);
				// (the stand-in's output is read as it comes: its line may follow the wizard's answer)
				Assert.True(EnterpriseInstallation.WaitFor(() => installation.Refused.Any(line => line.Contains("/Register"))));
			}
		}

		/// <summary>
		/// The wizard's pages have the size of its page panel: the proxy page's three options lie within the page, and the
		/// page within the panel.
		/// </summary>
		[Fact]
		public void TheProxyPagesOptionsLieWithinThePage()
		{
			using (EnterpriseInstallation installation = new EnterpriseInstallation("127.0.0.1:1"))
			{
				string[] options = TestEnvironment.RunProbe(installation.BinPath, null, typeof(WizardProbe), "ProxyOptions", Path.Combine(installation.Root, "registry"));

				Assert.Equal(new string[] { "_rdbNoProxy in", "_rdbYesCustom in", "_rdbYesWindows in" }, options.OrderBy(option => option).ToArray());
			}
		}

		/// <summary>
		/// A cluster switch of the post-installation program on a server that is no cluster node (the cluster service's
		/// stand-in): /silent /cluster:install is refused with the exit code -1.
		/// </summary>
		[Fact]
		public void TheClusterInstallSwitchIsRefusedOnAServerThatIsNoClusterNode()
		{
			string registry = Path.Combine(Path.GetTempPath(), "registry-" + Guid.NewGuid().ToString("N"));
			try
			{
				ProcessStartInfo start = new ProcessStartInfo("mono", "PostInstallation.exe /silent /cluster:install");
				start.UseShellExecute = false;
				start.WorkingDirectory = Path.Combine(TestEnvironment.BinPath, "Enterprise");
				start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
				start.EnvironmentVariables["MONO_IOMAP"] = "all";
				using (Process process = Process.Start(start))
				{
					Assert.True(process.WaitForExit(120000));
					Assert.Equal(255, process.ExitCode);
				}
			}
			finally
			{
				if (Directory.Exists(registry))
					Directory.Delete(registry, true);
			}
		}
	}
}
