using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace PellaLor.Tests.WindowsTools
{
	/// <summary>
	/// An installation of its own for a tool run as a program: a copy of bin/ in App/bin (the installation is
	/// bin/../..), with Mono's machine registry (MONO_REGISTRY_PATH) and the user's home (its registry) in it too.
	/// </summary>
	internal sealed class ToolsInstallation : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "windowstools-" + Guid.NewGuid().ToString("N"));

		public ToolsInstallation()
		{
			Directory.CreateDirectory(Programs);
			Directory.CreateDirectory(Home);
			foreach (string file in Directory.GetFiles(TestEnvironment.BinPath))
			{
				File.Copy(file, Path.Combine(Programs, Path.GetFileName(file)));
			}
		}

		public string Programs
		{
			get { return Path.Combine(Root, "App", "bin"); }
		}

		public string Home
		{
			get { return Path.Combine(Root, "home"); }
		}

		/// <summary>Starts `SFService.exe StartApplicationEx name PellaLor.Common.Windows.dll /-isWindowApp` with the parameters.</summary>
		public Process StartApplication(string name, params string[] parameters)
		{
			StringBuilder arguments = new StringBuilder("SFService.exe StartApplicationEx " + name + " PellaLor.Common.Windows.dll /-isWindowApp");
			foreach (string parameter in parameters)
			{
				arguments.Append(" \"/parameters:").Append(parameter).Append('"');
			}
			ProcessStartInfo startInfo = new ProcessStartInfo("mono", arguments.ToString());
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.WorkingDirectory = Programs;
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
			startInfo.EnvironmentVariables["HOME"] = Home;
			return Process.Start(startInfo);
		}

		/// <summary>Runs the tool to its end and gives its exit code.</summary>
		public int RunApplication(string name, params string[] parameters)
		{
			using (Process process = StartApplication(name, parameters))
			{
				process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return process.ExitCode;
			}
		}

		public void Dispose()
		{
			Directory.Delete(Root, true);
		}
	}
}
