using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.License;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Exchange.Data;
using PellaLor.Exchange.UserDirectory.ActiveDirectory;
using PellaLor.Tests.EnterpriseService;
using PellaLor.Tests.UserDirectory;
using Xunit;

namespace PellaLor.Tests.Exchange
{
	/// <summary>
	/// The Exchange edition's service as its installer registers it: `SFService.exe Launch PellaLor.Exchange.dll` under
	/// Debian's service host, from an installation of its own (bin/ with bin/Exchange/ laid over it, its Data folder the
	/// edition's), whose database (sem.dat) names the directory server (slapd, as the gateway's tests start it) as the
	/// administration saves it, and whose settings name the licence server stand-in (bin/LicenseServer.exe) on a port of
	/// this run. The stand-in refuses every call: the licence check stays in force (the engine stops its plug-in services
	/// on the permanent failure).
	/// </summary>
	[Collection("Process state")]
	public class ExchangeServiceTests
	{
		static ExchangeServiceTests()
		{
			// the edition's assembly lies in its own folder (bin/Exchange), where only its service finds its plug-ins
			AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs args)
			{
				string file = Path.Combine(TestEnvironment.BinPath, "Exchange", new System.Reflection.AssemblyName(args.Name).Name + ".dll");
				return File.Exists(file) ? System.Reflection.Assembly.LoadFrom(file) : null;
			};
		}

		[Fact]
		public void TheServiceFindsItsDirectoryAndItsLicenceLoginIsRefused()
		{
			using (LdapServer directory = new LdapServer(LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")))
			using (ExchangeInstallation installation = new ExchangeInstallation(directory.Server))
			{
				Assert.True(EnterpriseInstallation.WaitFor(() => installation.Refused.Length != 0), "no call reached the licence server: " + installation.ErrorLog);
				Assert.True(File.Exists(Path.Combine(installation.Root, "db", "SQLite", "sem.dat")));
				Assert.False(installation.Service.HasExited, installation.ErrorLog);
				// the licence management's login (a POST of its login data) was refused, and the engine took it as final
				Assert.Contains(installation.Refused, line => line.StartsWith("refused POST /enterprise/connect/license6.asmx"));
				Assert.True(EnterpriseInstallation.WaitFor(() => installation.ActivityLog.Contains("LICENSELOGINPERMANENTFAILURE")), installation.ActivityLog);
				// the directory was read: it names no Exchange server (its configuration holds no Exchange organisation)
				Assert.DoesNotContain("ActiveDirectoryHelper.DetectActiveDirectoryServer", installation.ErrorLog);
				Assert.Contains("No Local Exchange Server found", installation.ErrorLog);
			}
		}

		/// <summary>
		/// The administration the site calls over IPC (the engine's port of the installation's registry): the service
		/// answers, and the licence data it hands the site holds no licence, as the licence server gave none.
		/// </summary>
		[Fact]
		public void TheAdministrationOverIPCAnswersTheSiteAndHoldsNoLicence()
		{
			using (LdapServer directory = new LdapServer(LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")))
			using (ExchangeInstallation installation = new ExchangeInstallation(directory.Server))
			{
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.IpcPort)), "the engine's IPC port does not answer: " + installation.ErrorLog);
				IAdminInteraction administration = IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ClientAdministrationInterface>.GetCurrent(
					() => Configuration.IpcTcpCompressionType, () => Configuration.IpcTcpServerAddress, () => installation.IpcPort);
				try
				{
					Assert.True(administration.AvailabilityTest());
					Assert.True(EnterpriseInstallation.WaitFor(() => installation.Refused.Length != 0), installation.ErrorLog);
					LicenseDataList licences = administration.GetLicenseData();
					Assert.True(licences == null || licences.Count == 0, installation.ErrorLog);
				}
				finally
				{
					IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ClientAdministrationInterface>.ReleaseObject();
				}
			}
		}

		/// <summary>
		/// The tools that restart the service run under its name (-n:SFSEM), LogSettingsManipulator and then
		/// IpcTcpPortConfiguration, in an installation that knows this machine's Exchange server (the directory's EX1,
		/// forced by the configuration), which each start integrates into: each stopping service writes into the
		/// installation's registry that it no longer runs, and the values the tools wrote stand, so that the service listens
		/// on the new port.
		/// </summary>
		[Fact]
		public void TheValuesThatTheToolsWriteOutlastTheServicesRestarts()
		{
			using (LdapServer directory = new LdapServer(ExchangeTools.ExchangeIntegrationManagerConsoleTests.Directory))
			using (ExchangeInstallation installation = new ExchangeInstallation(directory.Server, false))
			{
				installation.ForceExchangeServer("EX1");
				installation.StartService("SFSEM");
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.IpcPort)), "the engine's IPC port does not answer: " + installation.ErrorLog);
				int port = TestEnvironment.FreePort();

				Assert.Equal(0, installation.RunTool("LogSettingsManipulator", "-disable"));
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.IpcPort)), installation.ErrorLog);
				Assert.Equal(0, installation.RunTool("IpcTcpPortConfiguration", port.ToString()));

				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(port)), "the engine does not answer on the new port: " + installation.ErrorLog);
				string values = File.ReadAllText(Path.Combine(installation.Root, "registry", "LocalMachine", "software", "pellalor enterprise", "exchange", "installation", "values.xml"));
				Assert.Contains("name=\"IpcTcpPort\"\ntype=\"int\">" + port + "<", values);
				Assert.Contains("name=\"EventSinkLogEnabled\"\ntype=\"string\">False<", values);
			}
		}
	}

	/// <summary>An installation of the Exchange edition with its service running (see <see cref="ExchangeServiceTests"/>).</summary>
	internal sealed class ExchangeInstallation : IDisposable
	{
		private readonly List<string> _refused = new List<string>();
		private readonly Process _licenseServer;
		private Process _webServer;

		/// <param name="installationValues">further values of the installation's registry key (values.xml elements)</param>
		/// <param name="behindLogin">the engine runs behind the licence login (ExchangeServices.ExchangeEngineBehindLoginApplication) instead of the service</param>
		/// <param name="prepare">what the test adds to the installation (its Root and programs' folder are made) before its programs start</param>
		public ExchangeInstallation(string directoryServer, string installationValues = "", bool behindLogin = false, Action<ExchangeInstallation> prepare = null)
			: this(directoryServer, true, installationValues, behindLogin, prepare)
		{
		}

		/// <summary>The installation; its service runs at once, or when <see cref="StartService"/> starts it.</summary>
		public ExchangeInstallation(string directoryServer, bool startService, string installationValues = "", bool behindLogin = false, Action<ExchangeInstallation> prepare = null)
		{
			string programs = Path.Combine(Root, "App", "bin");
			TestEnvironment.CopyFolder(TestEnvironment.BinPath, programs, true);
			Directory.Delete(Path.Combine(programs, "Data"), true);
			TestEnvironment.CopyFolder(Path.Combine(TestEnvironment.BinPath, "Exchange"), programs, true);
			// (the tests are no part of an installation: their plug-ins would join the service's)
			foreach (string file in Directory.GetFiles(programs, "PellaLor.Tests.*").Concat(Directory.GetFiles(programs, "xunit.*")))
				File.Delete(file);
			// the site's files (bin/App with the edition's bin/Exchange/App laid over them) in the installation's App folder,
			// whose bin folder the programs are; its web.config names the engine's IPC port, as the IPC port tool writes it
			TestEnvironment.CopyFolder(Path.Combine(programs, "App"), Path.Combine(Root, "App"), false);
			Configuration.WriteWebConfigAppSettingsValue(Path.Combine(Root, "App", "web.config"), "IpcTcpPort", IpcPort.ToString());
			Directory.CreateDirectory(Path.Combine(Root, "Antivirus"));
			Directory.CreateDirectory(Path.Combine(Root, "db", "Configuration"));
			File.WriteAllText(Path.Combine(Root, "db", "Configuration", "SharedConfiguration.xml"), "<?xml version=\"1.0\"?><Root><Webserver><NetworkInterface>127.0.0.1</NetworkInterface><Port>" + WebPort
				+ "</Port><SecurityType>1</SecurityType></Webserver><LogSettings><ExceptionLog><Enabled>True</Enabled><LogType>8</LogType><LogLevel>0</LogLevel></ExceptionLog>"
				+ "<ActivityLog><Enabled>true</Enabled><Activities>4294967295</Activities></ActivityLog></LogSettings></Root>");

			// the directory server in the installation's database, as the administration saves it
			Store(delegate(ExchangeDataManager dataManager)
			{
				ExchangeActiveDirectoryUserDirectorySettings settings = new ExchangeActiveDirectoryUserDirectorySettings();
				settings.AutoDetectSettings = false;
				settings.LookupTrustedDomains = false;
				settings.Server = directoryServer;
				dataManager.SetConfigurationValue(@"UserDirectory\ActiveDirectory", "Settings", settings);
			});

			// the installation's registry: the engine's IPC port, one that is free here
			string installationKey = Path.Combine(Root, "registry", "LocalMachine", "software", "pellalor enterprise", "exchange", "installation");
			Directory.CreateDirectory(installationKey);
			File.WriteAllText(Path.Combine(installationKey, "values.xml"), "<values><value name=\"IpcTcpPort\" type=\"int\">" + IpcPort + "</value>" + installationValues + "</values>");
			int licensePort = TestEnvironment.FreePort();
			string settingsFile = Path.Combine(programs, "PellaLor.Exchange.dll.config");
			File.WriteAllText(settingsFile, File.ReadAllText(settingsFile).Replace("127.0.0.1:8088", "127.0.0.1:" + licensePort));
			string serviceSettings = Path.Combine(programs, "SFService.exe.config");
			File.WriteAllText(serviceSettings, File.ReadAllText(serviceSettings).Replace("127.0.0.1:8088", "127.0.0.1:" + licensePort));
			if (prepare != null)
				prepare(this);
			_licenseServer = Start("mono", "LicenseServer.exe " + licensePort, programs, true);
			_licenseServer.OutputDataReceived += (sender, e) => { if (e.Data != null && e.Data.StartsWith("refused")) lock (_refused) _refused.Add(e.Data); };
			_licenseServer.BeginOutputReadLine();
			_behindLogin = behindLogin;
			if (startService)
				StartService();
		}

		/// <summary>Writes into the installation's database (sem.dat) through the edition's data manager, as its programs do.</summary>
		public void Store(Action<ExchangeDataManager> store)
		{
			string originalDatabasePath = Configuration.DefaultDatabasePath;
			string originalAssemblyPath = Configuration.AssemblyPath;
			Configuration.DefaultDatabasePath = Path.Combine(Root, "db", "SQLite");
			Configuration.AssemblyPath = Path.Combine(Root, "App", "bin");
#pragma warning disable 618
			// (the application domain that looks into its Data folder finds the edition beside the programs, as the service's does)
			AppDomain.CurrentDomain.AppendPrivatePath("Exchange");
#pragma warning restore 618
			ExchangeDataManager dataManager = new ExchangeDataManager();
			try
			{
				store(dataManager);
			}
			finally
			{
				ObjectContainer.RemoveSingleton<ExchangeDataManager>();
				dataManager.Dispose();
				Configuration.DefaultDatabasePath = originalDatabasePath;
				Configuration.AssemblyPath = originalAssemblyPath;
			}
		}

		/// <summary>The installation's configuration forces the directory's Exchange server of the name as this machine's.</summary>
		public void ForceExchangeServer(string name)
		{
			string sharedConfiguration = Path.Combine(Root, "db", "Configuration", "SharedConfiguration.xml");
			File.WriteAllText(sharedConfiguration, File.ReadAllText(sharedConfiguration).Replace("</Root>",
				"<Exchange><Servers><Server><DirectorySettings><name>" + name + "</name><Forced>True</Forced></DirectorySettings></Server></Servers></Exchange></Root>"));
		}

		private readonly bool _behindLogin;
		private MailGateway.GatewayBehindLogin _engineBehindLogin;

		/// <summary>
		/// The edition's service (`SFService.exe Launch PellaLor.Exchange.dll`) under mono-service, with the service name
		/// by which its tools restart it when one is given, or the engine behind the login.
		/// </summary>
		public void StartService(string name = null)
		{
			string programs = Path.Combine(Root, "App", "bin");
			if (_behindLogin)
			{
				_engineBehindLogin = new MailGateway.GatewayBehindLogin(ExchangeServices.ExchangeEngineBehindLoginApplication.Name, programs, Root);
				return;
			}
			Service = Start("mono-service", "--no-daemon " + (name == null ? "" : "-n:" + name + " ") + "\"-l:" + Path.Combine(Root, "service.lock") + "\" SFService.exe Launch PellaLor.Exchange.dll", programs, false);
		}

		public string Root { get; } = Path.Combine(Path.GetTempPath(), "exchange-" + Guid.NewGuid().ToString("N"));

		public Process Service { get; private set; }

		/// <summary>The engine's IPC port (the installation's registry), where the administration site reaches it.</summary>
		public int IpcPort { get; } = TestEnvironment.FreePort();

		/// <summary>The port of the web server that serves the site (the shared configuration's).</summary>
		public int WebPort { get; } = TestEnvironment.FreePort();

		/// <summary>The site's address.</summary>
		public string SiteUrl
		{
			get { return "http://127.0.0.1:" + WebPort; }
		}

		/// <summary>The web server serving the site (`SFService.exe Launch SFW3C.dll`) under mono-service, once it listens.</summary>
		public void StartSite()
		{
			_webServer = Start("mono-service", "--no-daemon \"-l:" + Path.Combine(Root, "webserver.lock") + "\" SFService.exe Launch SFW3C.dll", Path.Combine(Root, "App", "bin"), false);
			TestEnvironment.WaitUntilListening(_webServer, "SFW3C.dll", WebPort);
		}

		/// <summary>Runs a tool of the edition through the launcher (`SFService.exe StartApplicationEx name PellaLor.Exchange.dll`) and returns its exit code.</summary>
		public int RunTool(string name, string parameter)
		{
			using (Process tool = Start("mono", "SFService.exe StartApplicationEx " + name + " PellaLor.Exchange.dll /-isWindowApp \"/parameters:" + parameter + "\"", Path.Combine(Root, "App", "bin"), false))
			{
				tool.WaitForExit();
				return tool.ExitCode;
			}
		}

		/// <summary>The calls the licence server stand-in refused.</summary>
		public string[] Refused
		{
			get { lock (_refused) return _refused.ToArray(); }
		}

		/// <summary>What the edition's error logs hold.</summary>
		public string ErrorLog
		{
			get { return ReadLogs("ErrorLogs"); }
		}

		/// <summary>What the edition's activity logs hold.</summary>
		public string ActivityLog
		{
			get { return ReadLogs("ActivityLogs"); }
		}

		/// <summary>What the site's error logs hold (the installation's own Logs folder, not the edition's).</summary>
		public string SiteErrorLog
		{
			get { return ReadFolder(Path.Combine(Root, "Logs", "ErrorLogs")); }
		}

		private string ReadLogs(string kind)
		{
			return ReadFolder(Path.Combine(Root, "Logs", "Exchange", kind));
		}

		private static string ReadFolder(string folder)
		{
			string text = "";
			if (Directory.Exists(folder))
				foreach (string file in Directory.GetFiles(folder))
					using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
						text += reader.ReadToEnd();
			return text;
		}

		public void Dispose()
		{
			if (_webServer != null)
			{
				TestEnvironment.Terminate(_webServer, 30000);
				_webServer.Dispose();
			}
			if (_engineBehindLogin != null)
				_engineBehindLogin.Dispose();
			if (Service != null)
			{
				TestEnvironment.Terminate(Service, 30000);
				Service.Dispose();
			}
			// (the service as a tool started it again)
			foreach (KeyValuePair<int, string> host in TestEnvironment.Processes("-l:" + Path.Combine(Root, "service.lock")))
				using (Process process = Process.GetProcessById(host.Key))
					TestEnvironment.Terminate(process, 30000);
			TestEnvironment.Kill(_licenseServer);
			_licenseServer.Dispose();
			try
			{
				Directory.Delete(Root, true);
			}
			catch (IOException)
			{
			}
		}

		private Process Start(string program, string arguments, string folder, bool readOutput)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(program, arguments);
			startInfo.UseShellExecute = false;
			startInfo.WorkingDirectory = folder;
			startInfo.RedirectStandardOutput = readOutput;
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
			startInfo.EnvironmentVariables["EXCHANGE_MANAGEMENT_SHELL_JOURNAL"] = Path.Combine(Root, "ExchangeManagementShell.journal");
			return Process.Start(startInfo);
		}
	}
}
