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
				File.Copy(typeof(WizardProbe).Assembly.Location, Path.Combine(installation.BinPath, Path.GetFileName(typeof(WizardProbe).Assembly.Location)), true);
				AppDomain domain = AppDomain.CreateDomain("PostInstallation", null, new AppDomainSetup { ApplicationBase = installation.BinPath });
				try
				{
					WizardProbe wizard = (WizardProbe)domain.CreateInstanceAndUnwrap(typeof(WizardProbe).Assembly.FullName, typeof(WizardProbe).FullName);
					string[] shown = wizard.PressNext(Path.Combine(installation.Root, "registry"), 3);

					Assert.Equal(new string[] { "Welcome", "Proxy", "Registration", "Registration" }, shown.Take(4).ToArray());
					Assert.Contains("Refused", shown[4]);
					// (the stand-in's output is read as it comes: its line may follow the wizard's answer)
					Assert.True(EnterpriseInstallation.WaitFor(() => installation.Refused.Any(line => line.Contains("/Register"))));
				}
				finally
				{
					AppDomain.Unload(domain);
				}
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
