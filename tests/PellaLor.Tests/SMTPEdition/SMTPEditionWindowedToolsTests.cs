using System;
using System.Diagnostics;
using System.IO;
using PellaLor.Common;
using PellaLor.Common.Platform;
using PellaLor.Tests.WindowsTools;
using Xunit;

namespace PellaLor.Tests.SMTPEdition
{
	/// <summary>
	/// The SMTP edition's windowed tools, started through the launcher from bin/SYNENOR.dll
	/// (`SFService.exe StartApplication name SYNENOR.dll`) in this process, on the X display of the tests, for an
	/// installation of the test's own.
	/// </summary>
	[Collection("Process state")]
	public class SMTPEditionWindowedToolsTests : IDisposable
	{
		public static readonly string Assembly = Path.Combine(TestEnvironment.BinPath, "SMTP", "SYNENOR.dll");

		private readonly string _root = Path.Combine(Path.GetTempPath(), "synenortools-" + Guid.NewGuid().ToString("N"));

		public SMTPEditionWindowedToolsTests()
		{
			Configuration.InstallationPath = _root;
			Directory.CreateDirectory(Configuration.ConfigurationPath);
		}

		public void Dispose()
		{
			Configuration.InstallationPath = null;
			Configuration.AppSettings = null;
			Directory.Delete(_root, true);
		}

		[Theory]
		[InlineData("ServiceManager")]
		[InlineData("EmailBrowser")]
		[InlineData("ErrorQueueBrowser")]
		[InlineData("SMTPServerSenderListExporter")]
		[InlineData("WebServiceSecurityConfiguration")]
		public void TheLauncherShowsTheToolsWindow(string name)
		{
			using (WindowedTool tool = WindowedTool.StartFrom(Assembly, name))
			{
				Assert.NotNull(tool);
				Assert.True(tool.OnForm(() => tool.Form.Visible));
			}
		}

		/// <summary>
		/// The sender-list exporter (`SFService.exe StartApplication SMTPServerSenderListExporter SYNENOR.dll`) in a process of
		/// its own, worked by <see cref="SenderListExporterDriverApplication"/>: it reads a sender list of the older filter
		/// server from the machine registry (Mono's under MONO_REGISTRY_PATH: a folder per key, in lower case, the 32-bit view
		/// on a 64-bit machine) and writes its addresses and domains to "SMTP Export" on the desktop (under HOME).
		/// </summary>
		[Fact]
		public void TheSenderListExporterWritesEachListOfTheFilterServerToAFileOnTheDesktop()
		{
			string list = Path.Combine(_root, "registry", "LocalMachine", "software", EnvironmentEx.Is64BitMode ? "wow6432node" : string.Empty,
				"pellalor filter server", "rules", "senders", "blocked");
			Directory.CreateDirectory(list);
			File.WriteAllText(Path.Combine(list, "values.xml"), "<values>"
				+ "<value name=\"Addresses\" type=\"string-array\"><string>spam@bad.test</string><string>junk@bad.test</string></value>"
				+ "<value name=\"Domains\" type=\"string-array\"><string>bad.test</string></value></values>");
			string home = Path.Combine(_root, "home");
			Directory.CreateDirectory(home);

			ProcessStartInfo startInfo = new ProcessStartInfo("mono", "SFService.exe StartApplication SenderListExporterDriver \""
				+ typeof(SenderListExporterDriverApplication).Assembly.Location + "\" /-isWindowApp");
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.WorkingDirectory = TestEnvironment.BinPath;
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_root, "registry");
			startInfo.EnvironmentVariables["HOME"] = home;
			startInfo.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
			string message;
			using (Process exporter = Process.Start(startInfo))
			{
				// (read as it comes: a failure of the driver ends in the launcher's error box, which waits for a click)
				System.Threading.Tasks.Task<string> output = exporter.StandardOutput.ReadToEndAsync();
				if (!exporter.WaitForExit(180000))
				{
					TestEnvironment.Kill(exporter);
				}
				message = output.Result;
			}

			string export = Path.Combine(home, "Desktop", "SMTP Export");
			Assert.Contains("blocked E-mail address list export.txt", message);
			Assert.Equal("spam@bad.test;junk@bad.test", File.ReadAllText(Path.Combine(export, "blocked E-mail address list export.txt")));
			Assert.Equal("bad.test", File.ReadAllText(Path.Combine(export, "blocked Domain list export.txt")));
		}
	}
}
