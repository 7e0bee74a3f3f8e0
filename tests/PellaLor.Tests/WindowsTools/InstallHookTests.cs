using System;
using System.IO;
using PellaLor.Common;
using PellaLor.Common.Windows.Applications.InstallAware;
using Xunit;

namespace PellaLor.Tests.WindowsTools
{
	/// <summary>
	/// The installer's hooks OnInstall and OnUninstall find the editions' install processors by type in the product's
	/// assemblies and run them; the processor below, in bin/PellaLor.Tests.dll, writes what it is asked to a file of
	/// the installation.
	/// </summary>
	public class InstallHookTests
	{
		[Fact]
		public void OnInstallRunsEachInstallProcessorWithThePreviousVersionAndGivesTheServiceItsProgram()
		{
			using (ToolsInstallation installation = new ToolsInstallation())
			{
				// the Mail Gateway's processor, in the programs too, finds the antivirus definitions in place and starts no updater
				Directory.CreateDirectory(Path.Combine(installation.Root, "Antivirus"));
				File.WriteAllText(Path.Combine(installation.Root, "Antivirus", "definitions.dat"), "");
				Assert.Equal(0, installation.RunApplication("OnInstall", "4.0.0.0"));

				Assert.Equal(new[] { "OnInstall 4.0.0.0", "CreateSolutionServiceExe" }, File.ReadAllLines(Path.Combine(installation.Root, RecordingInstallProcessor.LOG)));
			}
		}

		[Fact]
		public void OnUninstallRunsTheProcessorsOfTheProductFolderBeforeOrAfterTheRemoval()
		{
			using (ToolsInstallation installation = new ToolsInstallation())
			{
				Assert.Equal(0, installation.RunApplication("OnUninstall", "before", installation.Root, "4.1.0.0"));
				Assert.Equal(0, installation.RunApplication("OnUninstall", "AFTER", installation.Root, "4.1.0.0"));

				Assert.Equal(new[] { "OnBeforeUninstall " + installation.Root + " 4.1.0.0", "OnAfterUninstall " + installation.Root + " 4.1.0.0" },
					File.ReadAllLines(Path.Combine(installation.Root, RecordingInstallProcessor.LOG)));
			}
		}

		[Fact]
		public void TheHooksRefuseAnotherNumberOfArgumentsAndRunNoProcessor()
		{
			using (ToolsInstallation installation = new ToolsInstallation())
			{
				Assert.Equal(1, installation.RunApplication("OnInstall"));
				Assert.Equal(1, installation.RunApplication("OnUninstall", "before", installation.Root));

				Assert.False(File.Exists(Path.Combine(installation.Root, RecordingInstallProcessor.LOG)));
			}
		}
	}

	/// <summary>An install processor that writes each call to InstallProcessor.log in the installation.</summary>
	public sealed class RecordingInstallProcessor : SolutionInstallAwareProcessor
	{
		public const string LOG = "InstallProcessor.log";

		private static void Record(string call)
		{
			File.AppendAllText(Path.Combine(Configuration.InstallationPath, LOG), call + Environment.NewLine);
		}

		public override void OnInstall(string previousVersionNumber)
		{
			Record("OnInstall " + previousVersionNumber);
		}

		public override void OnBeforeUninstall(string installationPath, string uninstallVersion)
		{
			Record("OnBeforeUninstall " + installationPath + " " + uninstallVersion);
		}

		public override void OnAfterUninstall(string installationPath, string uninstallVersion)
		{
			Record("OnAfterUninstall " + installationPath + " " + uninstallVersion);
		}

		public override void CreateSolutionServiceExe()
		{
			Record("CreateSolutionServiceExe");
		}
	}
}
