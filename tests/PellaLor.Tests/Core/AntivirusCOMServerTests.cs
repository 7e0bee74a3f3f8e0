using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PellaLor.Tests.WindowsTools;
using Xunit;

namespace PellaLor.Tests.Core
{
	/// <summary>
	/// The antivirus COM server QuameZa.exe (011) started as a program in an installation of its own (Mono's registry in
	/// it too), its verbs acting on the antivirus stand-in's settings and definitions.
	/// </summary>
	public class AntivirusCOMServerTests
	{
		private static Process Start(ToolsInstallation installation, string argument)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo("mono", "QuameZa.exe " + argument);
			startInfo.UseShellExecute = false;
			startInfo.WorkingDirectory = installation.Programs;
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(installation.Root, "registry");
			startInfo.EnvironmentVariables["HOME"] = installation.Home;
			return Process.Start(startInfo);
		}

		private static int Run(ToolsInstallation installation, string argument)
		{
			using (Process process = Start(installation, argument))
			{
				Assert.True(process.WaitForExit(60000));
				return process.ExitCode;
			}
		}

		private static bool WaitFor(Func<bool> condition)
		{
			for (int wait = 0; wait != 300 && !condition(); wait++)
			{
				Thread.Sleep(100);
			}
			return condition();
		}

		[Fact]
		public void RegisterWritesTheAntivirusClassServedByQuameZaAndUnregisterRemovesIt()
		{
			using (ToolsInstallation installation = new ToolsInstallation())
			{
				// Mono keeps HKEY_CLASSES_ROOT as folders, a key's values in its values.xml.
				string classKey = Path.Combine(installation.Root, "registry", "ClassesRoot", "clsid", "{12e27b42-17c9-43b9-b143-1ad721de8cc7}");

				Assert.Equal(0, Run(installation, "register"));
				Assert.Contains(">" + Path.Combine(installation.Programs, "QuameZa.exe") + "<", File.ReadAllText(Path.Combine(classKey, "localserver32", "values.xml")));
				Assert.Contains(">PellaLor.Common.Core.Antivirus.COM.AntivirusCOMServerObject<", File.ReadAllText(Path.Combine(classKey, "progid", "values.xml")));

				Assert.Equal(0, Run(installation, "/unregister"));
				Assert.False(Directory.Exists(classKey));
				Assert.False(Directory.Exists(Path.Combine(installation.Root, "registry", "ClassesRoot", "pellalor.common.core.antivirus.com.antiviruscomserverobject")));
			}
		}

		[Fact]
		public void StartedByComTheServerEndsAtItsShutdownCheckWhenNoClientHoldsAnObject()
		{
			using (ToolsInstallation installation = new ToolsInstallation())
			using (Process server = Start(installation, "-Embedding"))
			{
				// Its class factory is registered (stubs/Win32's ole32); Linux has no COM activation, so no client comes.
				Assert.False(server.WaitForExit(3000));
				Assert.True(server.WaitForExit(30000));
				Assert.Equal(0, server.ExitCode);
			}
		}

		[Fact]
		public void GivenItsParentsProcessIdTheServerEndsWithTheParent()
		{
			using (ToolsInstallation installation = new ToolsInstallation())
			using (Process parent = Process.Start("sleep", "60"))
			using (Process server = Start(installation, parent.Id.ToString()))
			{
				Assert.False(server.WaitForExit(2000));
				parent.Kill();
				Assert.True(server.WaitForExit(8000));
				Assert.Equal(0, server.ExitCode);
			}
		}

		[Fact]
		public void DisableAndEnableSetTheAntivirusEnginesStateThroughTheLauncher()
		{
			using (ToolsInstallation installation = new ToolsInstallation())
			{
				// the installation key of Mono's machine registry, where Configuration keeps AntivirusEngineEnabled
				string values = Path.Combine(installation.Root, "registry", "LocalMachine", "software", "pellalor enterprise", "exchange", "installation", "values.xml");
				Func<string, bool> stateIs = state =>
				{
					try
					{
						return File.ReadAllText(values).Contains(">" + state + "<");
					}
					catch (IOException)
					{
						return false;
					}
				};

				// QuameZa.exe hands the verb to `SFService.exe startapplication AntivirusEnableStateModifier` and returns.
				Assert.Equal(0, Run(installation, "disable"));
				Assert.True(WaitFor(() => stateIs("2")));
				Assert.Equal(0, Run(installation, "enable"));
				Assert.True(WaitFor(() => stateIs("1")));
			}
		}

		[Fact]
		public void UpdatePreparesTheDefinitionsAndTheUpdaterStaysOpenOnTheStandInsFailedUpdate()
		{
			using (ToolsInstallation installation = new ToolsInstallation())
			using (Process server = Start(installation, "update"))
			{
				try
				{
					Assert.True(WaitFor(() => Directory.Exists(Path.Combine(installation.Root, "Antivirus"))));
					Assert.False(server.WaitForExit(5000));
				}
				finally
				{
					TestEnvironment.Kill(server);
				}
			}
		}

		[Fact]
		public void FullUpdateStartsFromEmptyDefinitions()
		{
			using (ToolsInstallation installation = new ToolsInstallation())
			{
				string definitions = Path.Combine(installation.Root, "Antivirus");
				Directory.CreateDirectory(definitions);
				File.WriteAllText(Path.Combine(definitions, "old.def"), "old");
				using (Process server = Start(installation, "full"))
				{
					try
					{
						Assert.True(WaitFor(() => Directory.Exists(definitions) && !File.Exists(Path.Combine(definitions, "old.def"))));
						Assert.False(server.HasExited);
					}
					finally
					{
						TestEnvironment.Kill(server);
					}
				}
			}
		}
	}
}
