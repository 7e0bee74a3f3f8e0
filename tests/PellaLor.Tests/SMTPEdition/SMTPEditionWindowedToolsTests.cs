using System;
using System.IO;
using PellaLor.Common;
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
		public static readonly string Assembly = Path.Combine(TestEnvironment.BinPath, "SYNENOR.dll");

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
	}
}
