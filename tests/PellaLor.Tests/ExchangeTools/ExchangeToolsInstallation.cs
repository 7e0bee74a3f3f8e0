using System;
using System.IO;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Exchange.Data;
using PellaLor.Exchange.UserDirectory.ActiveDirectory;
using PellaLor.Tests.MailGatewayTools;

namespace PellaLor.Tests.ExchangeTools
{
	/// <summary>
	/// An installation of the Exchange edition for its tools run as programs: the gateway tools' installation (bin/ in
	/// App/bin, its registry, home and browser log) with bin/Data removed and bin/Exchange laid over, as the edition's
	/// installation is; its tools start through the launcher from PellaLor.Exchange.dll. The Exchange Management Shell's
	/// stand-in keeps its journal in the installation (Journal).
	/// </summary>
	internal sealed class ExchangeToolsInstallation : IDisposable
	{
		public readonly GatewayToolsInstallation Installation = new GatewayToolsInstallation();

		static ExchangeToolsInstallation()
		{
			// the edition's assembly lies in its own folder (bin/Exchange)
			AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs args)
			{
				string file = Path.Combine(TestEnvironment.BinPath, "Exchange", new System.Reflection.AssemblyName(args.Name).Name + ".dll");
				return File.Exists(file) ? System.Reflection.Assembly.LoadFrom(file) : null;
			};
		}

		/// <summary>Lets this process find the edition's assembly (a test class that names its types calls it first).</summary>
		public static void FindTheEdition()
		{
		}

		public ExchangeToolsInstallation()
		{
			Directory.Delete(Path.Combine(Installation.Programs, "Data"), true);
			TestEnvironment.CopyFolder(Path.Combine(TestEnvironment.BinPath, "Exchange"), Installation.Programs, false);
			foreach (string file in Directory.GetFiles(Installation.Programs, "PellaLor.Tests.*"))
				File.Delete(file);
			Installation.Environment["EXCHANGE_MANAGEMENT_SHELL_JOURNAL"] = Journal;
			// the user's key store of this process, whose keys encrypt what the tests write into the store for the tools
			if (System.Environment.GetEnvironmentVariable("HOME") != null)
				Installation.Environment["HOME"] = System.Environment.GetEnvironmentVariable("HOME");
		}

		public string Root
		{
			get { return Installation.Root; }
		}

		/// <summary>The edition's configuration file (SharedConfiguration.xml of db/Configuration).</summary>
		public string SharedConfiguration
		{
			get { return Path.Combine(Installation.ConfigurationPath, "SharedConfiguration.xml"); }
		}

		/// <summary>The commands the Exchange Management Shell's stand-in was given, one a line.</summary>
		public string Journal
		{
			get { return Path.Combine(Root, "ExchangeManagementShell.journal"); }
		}

		/// <summary>Runs `SFService.exe StartApplication name PellaLor.Exchange.dll` with the parameters to its end.</summary>
		public int Run(string name, out string output, params string[] parameters)
		{
			return Installation.RunApplicationOf("PellaLor.Exchange.dll", name, out output, parameters);
		}

		/// <summary>What the edition's logs of a kind hold (ErrorLogs, ActivityLogs, or a tool's own folder).</summary>
		public string Logs(string kind)
		{
			string text = "";
			foreach (string folder in new[] { Path.Combine(Root, "Logs", kind), Path.Combine(Root, "Logs", "Exchange", kind) })
				if (Directory.Exists(folder))
					foreach (string file in Directory.GetFiles(folder))
						using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
							text += reader.ReadToEnd();
			return text;
		}

		/// <summary>
		/// The edition's store (db/SQLite/sem.dat) of the installation, opened here as its programs open it (given as
		/// the framework's data provider, so that the tests' methods name no type of the edition).
		/// </summary>
		public void WithStore(Action<PellaLor.Common.Data.IDataProvider> action)
		{
			string originalDatabasePath = Configuration.DefaultDatabasePath;
			string originalAssemblyPath = Configuration.AssemblyPath;
			Configuration.DefaultDatabasePath = Path.Combine(Root, "db", "SQLite");
			Configuration.AssemblyPath = Installation.Programs;
#pragma warning disable 618
			AppDomain.CurrentDomain.AppendPrivatePath("Exchange");
#pragma warning restore 618
			ExchangeDataManager store = new ExchangeDataManager();
			try
			{
				action(store);
			}
			finally
			{
				ObjectContainer.RemoveSingleton<ExchangeDataManager>();
				store.Dispose();
				Configuration.DefaultDatabasePath = originalDatabasePath;
				Configuration.AssemblyPath = originalAssemblyPath;
			}
		}

		/// <summary>The directory server (host:port) in the store's Active Directory settings, as the administration saves it.</summary>
		public void SetDirectoryServer(string server)
		{
			WithStore(store =>
			{
				ExchangeActiveDirectoryUserDirectorySettings settings = new ExchangeActiveDirectoryUserDirectorySettings();
				settings.AutoDetectSettings = false;
				settings.LookupTrustedDomains = false;
				settings.Server = server;
				((ExchangeDataManager)store).SetConfigurationValue(@"UserDirectory\ActiveDirectory", "Settings", settings);
			});
		}

		/// <summary>
		/// The service account in the installation's configuration file, as the integration manager saves it, with the
		/// domain as given for each of its uses.
		/// </summary>
		public void SaveServiceAccount(string username, string password, string domain)
		{
			SaveServiceAccount(Root, Installation.Programs, username, password, domain);
		}

		/// <summary>The service account in the configuration file of the installation at root whose programs are in the folder.</summary>
		internal static void SaveServiceAccount(string root, string programs, string username, string password, string domain)
		{
			string installationPath = Configuration.InstallationPath;
			Configuration.InstallationPath = root;
			Configuration.SetAppSettingsFile(Path.Combine(programs, "PellaLor.Exchange.dll.config"));
			try
			{
				PellaLor.Exchange.Security.SystemUserAccount account = new PellaLor.Exchange.Security.SystemUserAccount();
				account.Username = username;
				account.Password = Conversion.ConvertToSecureString(password);
				account.Domain = domain;
				// the domain as given (this machine is in no Windows domain, whose trusts would give its DNS or NetBIOS name)
				account.PowerShellDomainNameType = PellaLor.Exchange.Security.SystemUserAccountDomainNameTypeEnum.DomainName;
				account.EWSDomainNameType = PellaLor.Exchange.Security.SystemUserAccountDomainNameTypeEnum.DomainName;
				account.SMTPDomainNameType = PellaLor.Exchange.Security.SystemUserAccountDomainNameTypeEnum.DomainName;
				if (!account.SaveToStore())
					throw new InvalidOperationException("the service account was not saved");
			}
			finally
			{
				Configuration.AppSettings = null;
				Configuration.InstallationPath = installationPath;
			}
		}

		/// <summary>
		/// Takes back what an edition's tool run in this process registered (its store, directory settings, Exchange
		/// servers, service account and logs of the integration manager).
		/// </summary>
		public void ForgetTheEdition()
		{
			ObjectContainer.RemoveSingleton<ExchangeDataManager>();
			ObjectContainer.RemoveSingleton<PellaLor.Enterprise.UserDirectory.IEnterpriseUserDirectorySettingsProvider>();
			ObjectContainer.RemoveSingleton<PellaLor.Exchange.Platform.Exchange.Server.ServerDirectory>();
			ObjectContainer.RemoveSingleton<PellaLor.Exchange.Security.SystemUserAccountProvider>();
			ObjectContainer.RemoveSingleton<PellaLor.Exchange.Windows.Applications.SolutionConfiguration.Diagnostics.SolutionConfigurationFullLog>();
		}

		public void Dispose()
		{
			Installation.Dispose();
		}
	}
}
