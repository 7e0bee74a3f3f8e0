using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Platform;
using PellaLor.Tests.UserDirectory;
using PellaLor.Tests.WindowsTools;
using Xunit;

namespace PellaLor.Tests.ExchangeTools
{
	/// <summary>
	/// The Exchange edition's windowed tools, started through the launcher from the edition's assembly
	/// (`SFService.exe StartApplication name PellaLor.Exchange.dll`) in this process, on the X display of the tests, for
	/// an installation of the test's own; what their bootstrapper registers in this process is taken back after.
	/// </summary>
	[Collection("Process state")]
	public class ExchangeWindowedToolsTests
	{
		static ExchangeWindowedToolsTests()
		{
			ExchangeToolsInstallation.FindTheEdition();
		}

		/// <summary>
		/// The integration manager's window reads, as it opens, this machine's Exchange server (EX1 of the directory, forced
		/// by the configuration file) and whether it is integrated (through the transport registration provider, which is
		/// not in the build yet: not integrated): integration can be added, not removed.
		/// </summary>
		[Fact]
		public void TheIntegrationManagerOffersToIntegrateThisMachinesExchangeServer()
		{
			using (LdapServer directory = new LdapServer(ExchangeIntegrationManagerConsoleTests.Directory))
			using (ExchangeToolsInstallation installation = ExchangeIntegrationManagerConsoleTests.Installation(directory))
			{
				ActivityLog activityLog = ObjectContainer.ResolveSingleton<ActivityLog>(true);
				ExceptionLog exceptionLog = ObjectContainer.ResolveSingleton<ExceptionLog>(true);
				ProductHostTypeResolver hostTypeResolver = ObjectContainer.ResolveSingleton<ProductHostTypeResolver>(true);
				Configuration.InstallationPath = installation.Root;
				try
				{
					// the installation's store open, as the tool's bootstrapper finds it (the edition's data manager)
					installation.WithStore(store =>
					{
						using (WindowedTool tool = WindowedTool.StartFrom(Path.Combine(TestEnvironment.BinPath, "Exchange", "PellaLor.Exchange.dll"), "ExchangeIntegrationManager"))
						{
							// (its splash screen first)
							Form window = WindowedTool.WaitFor(f => f.GetType().Name == "ExchangeIntegrationManagerApplication" && f.Visible, TimeSpan.FromSeconds(30));
							Assert.NotNull(window);
							ToolStripItem status = (ToolStripItem)window.GetType().GetField("_toolStripStatusLabel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(window);
							Func<string, bool> enabled = name => (bool)window.Invoke(new Func<bool>(() => window.Controls.Find(name, true)[0].Enabled));
							for (int attempt = 0; attempt != 600 && (string)window.Invoke(new Func<string>(() => status.Text)) != "Ready"; attempt++)
								Thread.Sleep(100);

							Assert.Equal("Ready", (string)window.Invoke(new Func<string>(() => status.Text)));
							Assert.True(enabled("_btnAddIntegration"));
							Assert.False(enabled("_btnRemoveIntegration"));
							window.Invoke(new MethodInvoker(window.Dispose));
						}
					});
				}
				finally
				{
					installation.ForgetTheEdition();
					Configuration.InstallationPath = null;
					Configuration.AppSettings = null;
					Restore(activityLog);
					Restore(exceptionLog);
					Restore(hostTypeResolver);
				}
			}
		}

		private static void Restore<T>(T singleton) where T : class, ISingleton
		{
			ObjectContainer.RemoveSingleton<T>();
			if (singleton != null)
				ObjectContainer.RegisterSingleton<T>(singleton);
		}
	}
}
