using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace PellaLor.Tests.MailGatewayTools
{
	/// <summary>
	/// An installation of its own for the gateway's tools run as programs: a copy of bin/ in App/bin (the installation
	/// is bin/../..) with its configuration folder, Mono's machine registry (MONO_REGISTRY_PATH) and the user's home in
	/// it, and a desktop opener of addresses (xdg-open, which Mono runs for a browser) that writes each address it is
	/// given to Browser.log.
	/// </summary>
	internal sealed class GatewayToolsInstallation : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "gatewaytools-" + Guid.NewGuid().ToString("N"));

		public GatewayToolsInstallation()
		{
			TestEnvironment.CopyFolder(TestEnvironment.BinPath, Programs, true);
			Directory.CreateDirectory(ConfigurationPath);
			Directory.CreateDirectory(Path.Combine(Root, "home"));
			string opener = Path.Combine(Root, "desktop", "xdg-open");
			Directory.CreateDirectory(Path.GetDirectoryName(opener));
			File.WriteAllText(opener, "#!/bin/sh\necho \"$1\" >> \"" + BrowserLog + "\"\n");
			Process.Start("chmod", "+x \"" + opener + "\"").WaitForExit();
		}

		public string Programs
		{
			get { return Path.Combine(Root, "App", "bin"); }
		}

		public string ConfigurationPath
		{
			get { return Path.Combine(Root, "db", "Configuration"); }
		}

		/// <summary>More variables of the tools' environment (a stand-in's file, as the Exchange tools' tests give it).</summary>
		public readonly System.Collections.Generic.Dictionary<string, string> Environment = new System.Collections.Generic.Dictionary<string, string>();

		/// <summary>The folder of Mono's machine registry of the installation (a folder per key, its values in values.xml).</summary>
		public string Registry
		{
			get { return Path.Combine(Root, "registry"); }
		}

		/// <summary>The addresses the tools opened in a browser, one a line.</summary>
		public string BrowserLog
		{
			get { return Path.Combine(Root, "Browser.log"); }
		}

		/// <summary>
		/// Runs `SFService.exe StartApplication name SFSMTP.dll` with the parameters to its end and gives its exit code and
		/// what it wrote.
		/// </summary>
		public int RunApplication(string name, out string output, params string[] parameters)
		{
			return RunApplicationOf("SFSMTP.dll", name, out output, parameters);
		}

		/// <summary>Runs a tool of another assembly of bin/ as <see cref="RunApplication"/> does.</summary>
		public int RunApplicationOf(string assembly, string name, out string output, params string[] parameters)
		{
			StringBuilder arguments = new StringBuilder("SFService.exe StartApplicationEx " + name + " " + assembly + " /-isWindowApp");
			foreach (string parameter in parameters)
			{
				arguments.Append(" \"/parameters:").Append(parameter).Append('"');
			}
			ProcessStartInfo startInfo = new ProcessStartInfo("mono", arguments.ToString());
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.WorkingDirectory = Programs;
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
			startInfo.EnvironmentVariables["HOME"] = Path.Combine(Root, "home");
			startInfo.EnvironmentVariables["PATH"] = Path.Combine(Root, "desktop") + ":" + System.Environment.GetEnvironmentVariable("PATH");
			foreach (System.Collections.Generic.KeyValuePair<string, string> variable in Environment)
				startInfo.EnvironmentVariables[variable.Key] = variable.Value;
			using (Process process = Process.Start(startInfo))
			{
				output = process.StandardOutput.ReadToEnd();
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
