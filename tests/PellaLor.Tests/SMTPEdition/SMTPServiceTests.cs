using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using PellaLor.Common;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Net.Distributed.Messaging.Transport;
using PellaLor.SMTP.Data;
using PellaLor.SMTP.Net;
using PellaLor.SMTP.UserDirectory;
using PellaLor.Tests.MailGateway;
using Xunit;

namespace PellaLor.Tests.SMTPEdition
{
	/// <summary>
	/// The SMTP edition's service SYNENOR as it runs in production: `TelbeRix.exe Launch SYNENOR.dll` under Debian's service
	/// host, from an installation of its own whose database (SMTP.dat) holds its routings (its inbound connector on a
	/// loopback port, the local domain's connector to the organisation's mail server, the connector of a domain whose
	/// server does not answer) and those domains, as the administration saves them, and whose settings retry an outbound
	/// mail once, at once. The organisation's server is the SMTP receiver stand-in (bin/SmtpReceiver.exe); the licence
	/// server is the stand-in (bin/LicenseServer.exe), which refuses, so the engine's logon fails and the service starts
	/// nothing: its mail jobs run behind the logon, the engine started as <see cref="SYNENORBehindLoginApplication"/> does.
	/// </summary>
	public sealed class SYNENORInstallation : IDisposable
	{
		public const string LocalDomain = "local.test";
		public const string DeadDomain = "dead.test";

		public readonly string Root = Path.Combine(Path.GetTempPath(), "synenor-" + Guid.NewGuid().ToString("N"));
		public readonly int SmtpPort = TestEnvironment.FreePort();
		public readonly int IpcPort = TestEnvironment.FreePort();
		private Process _service;
		private GatewayBehindLogin _behindLogin;
		private readonly Process _receiver;
		private readonly Process _licenseServer;

		public SYNENORInstallation() : this(null, true)
		{
		}

		/// <summary>
		/// An installation whose database also holds what save writes there; without the engine behind the logon when a
		/// test starts it itself.
		/// </summary>
		internal SYNENORInstallation(Action<SMTPDataManager> save, bool startBehindLogin)
		{
			string programs = Programs;
			TestEnvironment.CopyFolder(TestEnvironment.BinPath, programs, false);
			TestEnvironment.CopyFolder(Path.Combine(TestEnvironment.BinPath, "SMTP"), programs, false);
			Directory.CreateDirectory(Path.Combine(Root, "db", "Configuration"));
			Directory.CreateDirectory(Received);
			File.WriteAllText(Path.Combine(Root, "db", "Configuration", "SharedConfiguration.xml"), "<?xml version=\"1.0\"?><Root><LogSettings>"
				+ "<ActivityLog><Enabled>true</Enabled><Activities>4294967295</Activities></ActivityLog></LogSettings>"
				+ "<SMTPServer><Outbound><RetryCount>1</RetryCount><RetryIntervalMinutes>0</RetryIntervalMinutes></Outbound></SMTPServer></Root>");

			// the routings and the domains in the installation's database, as the administration saves them (in an application
			// domain of its own: the SMTP edition's data manager is made once in a domain)
			int receiverPort = TestEnvironment.FreePort();
			SYNENORDatabase.InDomain(database => database.Write(programs, Path.Combine(Root, "db", "SQLite"), SmtpPort, receiverPort, save));

			// the installation's registry: the engine's IPC port, one that is free here; the licence server stand-in of its
			// settings on a port of this run
			string installationKey = Path.Combine(Root, "registry", "LocalMachine", "software", "pellalor enterprise", "exchange", "installation");
			Directory.CreateDirectory(installationKey);
			File.WriteAllText(Path.Combine(installationKey, "values.xml"), "<values><value name=\"IpcTcpPort\" type=\"int\">" + IpcPort + "</value></values>");
			int licenseServerPort = TestEnvironment.FreePort();
			string settings = Path.Combine(programs, "SYNENOR.dll.config");
			File.WriteAllText(settings, File.ReadAllText(settings).Replace("127.0.0.1:8088", "127.0.0.1:" + licenseServerPort));
			_licenseServer = Start("mono", "LicenseServer.exe " + licenseServerPort, programs);
			_receiver = Start("mono", "SmtpReceiver.exe " + receiverPort + " \"" + Received + "\"", programs);
			if (startBehindLogin)
			{
				StartBehindLogin();
			}
		}

		/// <summary>Starts the engine behind the logon (<see cref="SYNENORBehindLoginApplication"/>), once.</summary>
		public void StartBehindLogin()
		{
			_behindLogin = new GatewayBehindLogin("SYNENORBehindLogin", Programs, Root);
		}

		/// <summary>
		/// Starts the service (of an installation made without it) under Debian's service host; with a name, under that name
		/// (-n:), by which the product's tools find it.
		/// </summary>
		public void StartService(string name = null)
		{
			_service = Start("mono-service", "--no-daemon " + (name == null ? "" : "-n:" + name + " ") + "\"-l:" + Path.Combine(Root, "service.lock") + "\" TelbeRix.exe Launch SYNENOR.dll", Programs);
		}

		/// <summary>The id of the service host that runs with the installation's lock file (a tool may have started it); 0 when none runs.</summary>
		public int ServiceHostID
		{
			get
			{
				List<KeyValuePair<int, string>> hosts = TestEnvironment.Processes("-l:" + Path.Combine(Root, "service.lock"));
				return hosts.Count == 0 ? 0 : hosts[0].Key;
			}
		}

		/// <summary>Runs a tool of SYNENOR.dll through the launcher (`SFService.exe StartApplicationEx name SYNENOR.dll`) and returns its exit code.</summary>
		public int RunTool(string name, params string[] parameters)
		{
			StringBuilder arguments = new StringBuilder("SFService.exe StartApplicationEx " + name + " SYNENOR.dll /-isWindowApp");
			foreach (string parameter in parameters)
			{
				arguments.Append(" \"/parameters:").Append(parameter).Append('"');
			}
			using (Process tool = Start("mono", arguments.ToString(), Programs))
			{
				tool.WaitForExit();
				return tool.ExitCode;
			}
		}

		/// <summary>The installation's programs (App\bin).</summary>
		public string Programs
		{
			get { return Path.Combine(Root, "App", "bin"); }
		}

		/// <summary>Where the organisation's server writes the mails it receives.</summary>
		public string Received
		{
			get { return Path.Combine(Root, "received"); }
		}

		public void Dispose()
		{
			if (_behindLogin != null)
			{
				_behindLogin.Dispose();
			}
			// the service host stops the service on SIGTERM
			foreach (Process process in new[] { _service, _receiver, _licenseServer })
			{
				if (process == null)
				{
					continue;
				}
				TestEnvironment.Terminate(process, 30000);
				process.Dispose();
			}
			// a host that a tool restarted
			int restarted = ServiceHostID;
			if (restarted != 0)
			{
				using (Process process = Process.GetProcessById(restarted))
				{
					TestEnvironment.Terminate(process, 30000);
				}
			}
			try
			{
				Directory.Delete(Root, true);
			}
			catch (IOException)
			{
			}
		}

		private Process Start(string program, string arguments, string folder)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(program, arguments);
			startInfo.UseShellExecute = false;
			startInfo.WorkingDirectory = folder;
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
			return Process.Start(startInfo);
		}
	}

	/// <summary>
	/// Writes an installation's database through the SMTP edition's data manager.
	/// </summary>
	internal sealed class SYNENORDatabase : MarshalByRefObject
	{
		public void Write(string programs, string databasePath, int smtpPort, int receiverPort, Action<SMTPDataManager> save)
		{
			Save(programs, databasePath, delegate(SMTPDataManager dataManager)
			{
				RoutingList routings = new RoutingList();
				routings.Add(Route("SMTP", RoutingTypeEnum.Inbound, smtpPort, null));
				routings.Add(Route("Organisation", RoutingTypeEnum.Outbound, receiverPort, SYNENORInstallation.LocalDomain));
				routings.Add(Route("Nobody", RoutingTypeEnum.Outbound, TestEnvironment.FreePort(), SYNENORInstallation.DeadDomain));
				dataManager.SetConfigurationValue("Routings", "RoutingList", routings);
				foreach (string domain in new[] { SYNENORInstallation.LocalDomain, SYNENORInstallation.DeadDomain })
				{
					dataManager.SetDomainInformation(new Domain(Guid.NewGuid(), domain, DomainTypeEnum.KnownMailboxes, Guid.Empty, DateTime.MinValue, Guid.Empty));
				}
				if (save != null)
				{
					save(dataManager);
				}
			});
		}

		/// <summary>Runs the call on a database writer in an application domain of its own.</summary>
		internal static void InDomain(Action<SYNENORDatabase> call)
		{
			AppDomain domain = AppDomain.CreateDomain("SYNENOR database", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				call((SYNENORDatabase)domain.CreateInstanceAndUnwrap(typeof(SYNENORDatabase).Assembly.FullName, typeof(SYNENORDatabase).FullName));
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		public void Write(string programs, string databasePath, Action<SMTPDataManager> save)
		{
			Save(programs, databasePath, save);
		}

		/// <summary>
		/// Saves into the database of the installation whose programs are given, through the edition's data manager of this
		/// application domain.
		/// </summary>
		internal static void Save(string programs, string databasePath, Action<SMTPDataManager> save)
		{
			string originalDatabasePath = Configuration.DefaultDatabasePath;
			string originalAssemblyPath = Configuration.AssemblyPath;
			Configuration.DefaultDatabasePath = databasePath;
			// the data manager finds the edition's provider in the Data folder of the programs, as the service does, and the
			// application domain that looks into it finds the edition beside the programs
			Configuration.AssemblyPath = programs;
#pragma warning disable 618
			AppDomain.CurrentDomain.AppendPrivatePath("SMTP");
#pragma warning restore 618
			SMTPDataManager dataManager = SMTPDataManager.Current;
			try
			{
				save(dataManager);
			}
			finally
			{
				dataManager.Dispose();
				Configuration.DefaultDatabasePath = originalDatabasePath;
				Configuration.AssemblyPath = originalAssemblyPath;
			}
		}

		internal static RoutingEntry Route(string name, RoutingTypeEnum type, int port, string domain)
		{
			RoutingEntry route = new RoutingEntry(Guid.NewGuid());
			route.Name = name;
			route.Type = type;
			route.AddressList.Add(new RoutingEntry.RouteAddressInformation("127.0.0.1", port, RoutingStateEnum.Unknown, false));
			if (domain != null)
			{
				route.Domains.Add(domain);
			}
			return route;
		}
	}

	/// <summary>
	/// SYNENOR's mail jobs behind the logon, over SMTP to its inbound connector.
	/// </summary>
	[Collection("Process state")]
	public class SMTPServiceTests : IClassFixture<SYNENORInstallation>
	{
		private readonly SYNENORInstallation _installation;

		public SMTPServiceTests(SYNENORInstallation installation)
		{
			_installation = installation;
		}

		[Fact]
		public void AMailForTheLocalDomainIsHandedToTheOrganisationsServerAndOneForAForeignDomainIsRefused()
		{
			SendMail(_installation, "someone@foreign.test", "user@" + SYNENORInstallation.LocalDomain);

			string mail = ReadReceived(_installation.Received, "user@" + SYNENORInstallation.LocalDomain);
			Assert.StartsWith("X-Envelope-From: someone@sender.test\r\nX-Envelope-To: user@" + SYNENORInstallation.LocalDomain + "\r\n", mail);
			Assert.Contains("Hello through the gateway.", mail);
			Assert.DoesNotContain("foreign.test", mail);
			// the licence server refused the engine's logon
			Assert.Contains("License :: LICENSELOGINPERMANENTFAILURE", ReadLogs(Path.Combine(_installation.Root, "Logs", "SMTP", "ActivityLogs"), "LICENSELOGIN"));
		}

		[Fact]
		public void AMailThatCannotBeDeliveredIsRetriedAndPastItsLimitEndsInTheErrorQueue()
		{
			SendMail(_installation, "user@" + SYNENORInstallation.DeadDomain);

			// the activity log tells where the outbound queue moved it, and the transaction lies there
			string activity = ReadLogs(Path.Combine(_installation.Root, "Logs", "SMTP", "ActivityLogs"), "Could not process outbound enqueued email");
			Assert.Contains("moved to", activity);
			Assert.NotEmpty(Directory.GetFiles(Path.Combine(_installation.Root, "Work", "Queue", "Errors", "Outbound")));
		}

		/// <summary>
		/// SYNENOR as the README starts it (`TelbeRix.exe Launch SYNENOR.dll` under mono-service): the licence server refuses
		/// the logon, so the engine starts nothing (neither its SMTP listener nor its IPC) and its activity log says so.
		/// </summary>
		[Fact]
		public void WithTheLogonRefusedTheServiceStartsNothing()
		{
			using (SYNENORInstallation installation = new SYNENORInstallation(null, false))
			{
				installation.StartService();

				ReadLogs(Path.Combine(installation.Root, "Logs", "SMTP", "ActivityLogs"), "License :: logon failed");
				foreach (int port in new[] { installation.SmtpPort, installation.IpcPort })
				{
					Assert.False(EnterpriseService.EnterpriseInstallation.Listens(port), "something listens on " + port);
				}
			}
		}

		/// <summary>The grid ID of the installation of <see cref="ADirectoryTypeThatAnotherServerOfTheGridDistributesIsAppliedHere"/>.</summary>
		private static readonly Guid GridMember = new Guid("{6E0B5C1A-2D4F-4A7B-9C3E-81F2D5A0B7C4}");

		/// <summary>
		/// SYNENOR as the server of its grid, on a loopback port, which another member of the grid tells that the directory
		/// type was changed to Active Directory: SYNENOR applies the change, and its configuration then holds that type.
		/// </summary>
		[Fact]
		public void ADirectoryTypeThatAnotherServerOfTheGridDistributesIsAppliedHere()
		{
			using (SYNENORInstallation installation = new SYNENORInstallation(dataManager => dataManager.SetConfigurationValue("Instance", "clientID", GridMember), false))
			{
				Guid other = Guid.NewGuid();
				DistributedServerConfigurationEx grid = new DistributedServerConfigurationEx();
				grid.Server.AddServerRow(GridMember, "127.0.0.1", TestEnvironment.FreePort(), typeof(BinaryCommandTransportHandler).ToString(), false, true, "synenor");
				grid.Client.AddClientRow(GridMember, true, "synenor");
				grid.Client.AddClientRow(other, true, "other");
				grid.WriteXml(Path.Combine(installation.Root, "db", "Configuration", "DistributedConfiguration.xml"), System.Data.XmlWriteMode.IgnoreSchema);
				installation.StartBehindLogin();

				using (DistributedClient client = new DistributedClient(grid, other))
				{
					client.Start();
					Assert.True(client.SendCommand(new DistributedEventCommand("USRDIRSETUSERDIRECTORYTYPE", UserDirectoryTypeEnum.ActiveDirectory, CommandTypeEnum.adServerAndClients)));
					string type = null;
					for (DateTime end = DateTime.Now.AddSeconds(30); type == null && DateTime.Now < end; Thread.Sleep(500))
					{
						XmlDocument settings = new XmlDocument();
						try
						{
							settings.Load(Path.Combine(installation.Root, "db", "Configuration", "SharedConfiguration.xml"));
						}
						catch (XmlException)
						{
							continue;
						}
						XmlNode node = settings.SelectSingleNode("/Root/UserDirectory/Type");
						type = node == null ? null : node.InnerText;
					}
					Assert.Equal(((byte)UserDirectoryTypeEnum.ActiveDirectory).ToString(), type);
				}
			}
		}

		/// <summary>
		/// The e-mail browser (`SFService.exe StartApplication EmailBrowser SYNENOR.dll`) over the service's IPC, in a process of
		/// the installation (its registry names the IPC port), worked by <see cref="EmailBrowserDriverApplication"/>; closing
		/// its window resumes the queue it paused.
		/// </summary>
		[Fact]
		public void TheEmailBrowserPausesTheOutboundQueueListsAndShowsTheMailQueuedInItAndResumesTheQueueWhenClosed()
		{
			// the engine runs (and serves its IPC) once it listens
			Connect(_installation).Close();
			ProcessStartInfo startInfo = new ProcessStartInfo("mono", "SFService.exe StartApplication EmailBrowserDriver \""
				+ typeof(EmailBrowserDriverApplication).Assembly.Location + "\" /-isWindowApp");
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardInput = true;
			startInfo.RedirectStandardOutput = true;
			startInfo.WorkingDirectory = _installation.Programs;
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_installation.Root, "registry");
			using (Process browser = Process.Start(startInfo))
			{
				try
				{
					Assert.Equal(EmailBrowserDriverApplication.Paused, browser.StandardOutput.ReadLine());
					SendMail(_installation, "browsed@" + SYNENORInstallation.LocalDomain);
					browser.StandardInput.WriteLine();

					List<string> listed = new List<string>();
					string line;
					while ((line = browser.StandardOutput.ReadLine()) != null && line != EmailBrowserDriverApplication.End)
					{
						listed.Add(line);
					}
					// the paused queue holds the mail: the browser lists its transaction
					string[] queued = Directory.GetFiles(Path.Combine(_installation.Root, "Work", "Queue", "Outbound"));
					Assert.NotEmpty(queued);
					Assert.Contains(Path.GetFileNameWithoutExtension(queued[0]), listed);
					// the mail picked shows
					Assert.Contains("browsed@" + SYNENORInstallation.LocalDomain, listed);
					Assert.Contains("Hello through the gateway.", listed);
					// the closed window resumed the queue: the mail is delivered
					browser.StandardInput.WriteLine();
					Assert.Contains("Hello through the gateway.", ReadReceived(_installation.Received, "browsed@" + SYNENORInstallation.LocalDomain));
				}
				finally
				{
					if (!browser.WaitForExit(30000))
					{
						TestEnvironment.Kill(browser);
					}
				}
			}
		}

		/// <summary>
		/// Sends a mail from someone@sender.test to the recipients through SYNENOR: a recipient of a foreign domain is
		/// refused, the others are taken.
		/// </summary>
		internal static void SendMail(SYNENORInstallation installation, params string[] recipients)
		{
			using (TcpClient client = Connect(installation))
			using (NetworkStream stream = client.GetStream())
			{
				StreamReader reader = new StreamReader(stream, Encoding.ASCII);
				Assert.StartsWith("220", reader.ReadLine());
				Assert.StartsWith("250", Command(stream, reader, "HELO sender.test"));
				Assert.StartsWith("250", Command(stream, reader, "MAIL FROM:<someone@sender.test>"));
				foreach (string recipient in recipients)
				{
					// the relay rule: a recipient of a domain that is not the installation's is refused
					Assert.StartsWith(recipient.EndsWith("@foreign.test", StringComparison.Ordinal) ? "5" : "250", Command(stream, reader, "RCPT TO:<" + recipient + ">"));
				}
				Assert.StartsWith("354", Command(stream, reader, "DATA"));
				Assert.StartsWith("250", Command(stream, reader,
					"From: someone@sender.test\r\nSubject: synenor test\r\n\r\nHello through the gateway.\r\n."));
				Command(stream, reader, "QUIT");
			}
		}

		/// <summary>The mail the organisation's server received for the recipient.</summary>
		internal static string ReadReceived(string folder, string recipient)
		{
			for (int attempt = 0; attempt != 300; attempt++)
			{
				Thread.Sleep(200);
				foreach (string file in Directory.GetFiles(folder))
				{
					string mail = File.ReadAllText(file);
					if (mail.Contains("X-Envelope-To: " + recipient + "\r\n"))
					{
						return mail;
					}
				}
			}
			throw new InvalidOperationException("The organisation's server received no mail for " + recipient);
		}

		/// <summary>The text of the log files in the folder once one of them holds the text (the logs write from their queues).</summary>
		internal static string ReadLogs(string folder, string text)
		{
			StringBuilder content = new StringBuilder();
			for (int attempt = 0; attempt != 300 && content.ToString().IndexOf(text, StringComparison.Ordinal) == -1; attempt++)
			{
				Thread.Sleep(200);
				content.Length = 0;
				foreach (string file in Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0])
				{
					using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
					{
						content.Append(reader.ReadToEnd());
					}
				}
			}
			Assert.Contains(text, content.ToString());
			return content.ToString();
		}

		private static TcpClient Connect(SYNENORInstallation installation)
		{
			// the service listens once its engine has started
			for (int attempt = 0; attempt != 300; attempt++)
			{
				try
				{
					TcpClient client = new TcpClient();
					client.Connect(IPAddress.Loopback, installation.SmtpPort);
					client.ReceiveTimeout = 60000;
					return client;
				}
				catch (SocketException)
				{
					Thread.Sleep(200);
				}
			}
			throw new InvalidOperationException("SYNENOR does not listen on port " + installation.SmtpPort);
		}

		private static string Command(NetworkStream stream, StreamReader reader, string line)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(line + "\r\n");
			stream.Write(bytes, 0, bytes.Length);
			string answer;
			do
			{
				answer = reader.ReadLine();
			}
			while (answer != null && answer.Length > 3 && answer[3] == '-');
			return answer;
		}
	}
}
