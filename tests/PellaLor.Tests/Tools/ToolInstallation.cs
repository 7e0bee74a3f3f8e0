using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace PellaLor.Tests.Tools
{
	/// <summary>
	/// An installation of its own for the tools: the programs in App/bin (the installation is bin/../..), the shared
	/// configuration in db/Configuration, and Mono's machine registry in a folder of its own (MONO_REGISTRY_PATH).
	/// </summary>
	internal sealed class ToolInstallation : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "tools-" + Guid.NewGuid().ToString("N"));

		public ToolInstallation()
		{
			Directory.CreateDirectory(Programs);
			Directory.CreateDirectory(ConfigurationPath);
			foreach (string file in Directory.GetFiles(TestEnvironment.BinPath))
			{
				string name = Path.GetFileName(file);
				if (!name.StartsWith("PellaLor.Tests.", StringComparison.Ordinal) && !name.StartsWith("xunit.", StringComparison.Ordinal))
				{
					File.Copy(file, Path.Combine(Programs, name));
				}
			}
		}

		public string Programs
		{
			get { return Path.Combine(Root, "App", "bin"); }
		}

		public string ConfigurationPath
		{
			get { return Path.Combine(Root, "db", "Configuration"); }
		}

		public string SharedConfiguration
		{
			get { return Path.Combine(ConfigurationPath, "SharedConfiguration.xml"); }
		}

		/// <summary>Starts a program of the installation under Mono and returns the process, its output read into output.</summary>
		public Process Start(string program, string arguments, DataReceivedEventHandler output)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo("mono", program + " " + arguments);
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;
			startInfo.WorkingDirectory = Programs;
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
			Process process = Process.Start(startInfo);
			process.OutputDataReceived += output;
			process.ErrorDataReceived += output;
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			return process;
		}

		/// <summary>Runs `SFService.exe StartApplication name assembly` in this process (/-isWindowApp), with its parameters.</summary>
		public int StartApplication(string name, string assembly, out string output, params string[] parameters)
		{
			string arguments = "StartApplication " + name + " " + assembly + " /-isWindowApp";
			foreach (string parameter in parameters)
			{
				arguments += " /parameters:" + parameter;
			}

			System.Text.StringBuilder received = new System.Text.StringBuilder();
			using (Process process = Start("SFService.exe", arguments, (sender, e) => { if (e.Data != null) lock (received) received.AppendLine(e.Data); }))
			{
				process.WaitForExit();
				lock (received)
				{
					output = received.ToString();
				}
				return process.ExitCode;
			}
		}

		/// <summary>A value of the product's installation key (HKLM\…\Installation) in Mono's registry, or null.</summary>
		public string InstallationValue(string name)
		{
			string values = Path.Combine(Root, "registry", "LocalMachine", "software", "pellalor enterprise", "exchange", "installation", "values.xml");
			if (!File.Exists(values))
			{
				return null;
			}
			foreach (XElement value in XDocument.Load(values).Root.Elements("value"))
			{
				if ((string)value.Attribute("name") == name)
				{
					return value.Value;
				}
			}
			return null;
		}

		public void Dispose()
		{
			try
			{
				Directory.Delete(Root, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
