using System;
using System.IO;
using Microsoft.Win32;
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

		[Fact]
		public void TheSenderListExporterWritesEachListOfTheFilterServerToAFileOnTheDesktop()
		{
			// a sender list of the older filter server, in the registry view the exporter reads
			string senders = (EnvironmentEx.Is64BitMode ? @"SOFTWARE\Wow6432Node" : "SOFTWARE") + @"\PellaLor Filter Server\Rules\Senders";
			// (Mono's registry keeps key names in lower case)
			string list = "blocked " + Guid.NewGuid().ToString("N");
			string export = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "SMTP Export");
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(senders + @"\" + list))
			{
				key.SetValue("Addresses", new[] { "spam@bad.test", "junk@bad.test" }, RegistryValueKind.MultiString);
				key.SetValue("Domains", new[] { "bad.test" }, RegistryValueKind.MultiString);
			}
			try
			{
				using (WindowedTool tool = WindowedTool.StartFrom(Assembly, "SMTPServerSenderListExporter"))
				{
					tool.Click("_btnStep1Export");

					Assert.Contains(list + " E-mail address list export.txt", tool.CloseMessageBox(TimeSpan.FromSeconds(20)));
				}
				Assert.Equal("spam@bad.test;junk@bad.test", File.ReadAllText(Path.Combine(export, list + " E-mail address list export.txt")));
				Assert.Equal("bad.test", File.ReadAllText(Path.Combine(export, list + " Domain list export.txt")));
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(senders + @"\" + list, false);
				foreach (string file in Directory.Exists(export) ? Directory.GetFiles(export, list + "*") : new string[0])
				{
					File.Delete(file);
				}
				if (Directory.Exists(export) && Directory.GetFileSystemEntries(export).Length == 0)
				{
					Directory.Delete(export);
				}
			}
		}
	}
}
