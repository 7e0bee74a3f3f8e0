using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Threading;
using PellaLor.MailGateway.Data;
using PellaLor.MailGateway.Net.Routing;
using PellaLor.MailGateway.UserDirectory;
using Xunit;

namespace PellaLor.Tests.MailGateway
{
	/// <summary>
	/// The gateway service and the site served by the web server beside it, and a solution administrator set up as the
	/// product sets one up: the SolutionAdministratorLogin tool's link signs the browser in as the solution administrator,
	/// who adds the administrator's mailbox (the internal user directory's, with its password). The gateway's database
	/// holds a domain of the global usergroup beside the default usergroup's, as an administration of the whole solution
	/// saves it.
	/// </summary>
	public sealed class GatewaySite : IDisposable
	{
		public const string AdministratorName = "administrator";
		public const string AdministratorPassword = "Secret-4711";

		internal readonly GatewayInstallation Installation = new GatewayInstallation();
		internal readonly Guid GlobalDomainID = Guid.NewGuid();

		public GatewaySite()
		{
			try
			{
				Installation.SaveSettings(delegate
				{
					new DomainDirectory().AddDomain(new Domain(GlobalDomainID, "global.test", DomainTypeEnum.PassThrough, Guid.Empty, DateTime.MinValue,
						false, false, false, PluginUsergroupConstants.GLOBAL_USERGROUPID));
				});
				Installation.Start();
				SiteClient solutionAdministrator = new SiteClient(Installation);
				Assert.Equal(HttpStatusCode.Found, solutionAdministrator.OpenSolutionAdministratorLogin());
				Assert.Equal(HttpStatusCode.NoContent, solutionAdministrator.AddMailbox(AdministratorName, AdministratorPassword,
					"administrator@company.test", (int)SecurityTypeEnum.SolutionAdministration));
			}
			catch
			{
				Installation.Dispose();
				throw;
			}
		}

		/// <summary>A browser signed in through the login page as the administrator.</summary>
		internal SiteClient SignedIn()
		{
			SiteClient client = new SiteClient(Installation);
			Assert.Equal(HttpStatusCode.NoContent, client.SignIn(null, AdministratorName, AdministratorPassword));
			return client;
		}

		public void Dispose()
		{
			Installation.Dispose();
		}
	}

	/// <summary>
	/// An installation of the Mail Gateway of its own, laid out as the README's: the programs in App/bin (the installation
	/// is bin/../..), the site's files of bin/App in App, the shared configuration in db/Configuration and Mono's machine
	/// registry in a folder of its own (MONO_REGISTRY_PATH). The gateway service (`SFService.exe Launch SFSMTP.dll`) and
	/// the web server serving the site (`SFService.exe Launch SFW3C.dll`) run under mono-service on 127.0.0.1 and free
	/// ports: the web server's in the Webserver section of the shared configuration, the IPC port in the installation key of
	/// the registry (the service) and in the site's web.config (the site), where the IPC port tool writes them, and the
	/// gateway's inbound connector in its database, as the administration saves it (else the first start listens on port
	/// 25). Its set-up changes the process's Configuration for a moment: its users run in the "Process state" collection.
	/// </summary>
	internal sealed class GatewayInstallation : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "gateway-" + Guid.NewGuid().ToString("N"));
		public readonly int WebPort = TestEnvironment.FreePort();
		public readonly int IpcPort = TestEnvironment.FreePort();
		public readonly int SmtpPort = TestEnvironment.FreePort();
		private readonly List<Process> _processes = new List<Process>();

		public GatewayInstallation()
		{
			foreach (string file in Directory.GetFiles(TestEnvironment.BinPath, "*", SearchOption.AllDirectories))
			{
				string name = file.Substring(TestEnvironment.BinPath.Length + 1);
				if (!name.StartsWith("PellaLor.Tests.", StringComparison.Ordinal) && !name.StartsWith("xunit.", StringComparison.Ordinal))
				{
					// bin/App holds the site's files, the installation's App folder
					string copy = name.StartsWith("App" + Path.DirectorySeparatorChar, StringComparison.Ordinal)
						? Path.Combine(Root, name) : Path.Combine(Programs, name);
					Directory.CreateDirectory(Path.GetDirectoryName(copy));
					File.Copy(file, copy);
				}
			}
			// the helper that the update monitor starts from the installation's WUA folder
			TestEnvironment.CopyFolder(Path.Combine(TestEnvironment.BinPath, "WUA"), Path.Combine(Root, "WUA"), false);
			Directory.CreateDirectory(ConfigurationPath);
			// the antivirus engine's definitions folder, without which the engine (and the antivirus filter) is not created
			Directory.CreateDirectory(Path.Combine(Root, "Antivirus"));
			File.WriteAllText(Path.Combine(ConfigurationPath, "SharedConfiguration.xml"),
				"<?xml version=\"1.0\"?><Root><Webserver><NetworkInterface>127.0.0.1</NetworkInterface><Port>" + WebPort
				+ "</Port><SecurityType>1</SecurityType></Webserver><LogSettings><ExceptionLog><Enabled>true</Enabled><LogType>8</LogType><LogLevel>0</LogLevel>"
				+ "</ExceptionLog></LogSettings></Root>");
			string installationKey = Path.Combine(Root, "registry", "LocalMachine", "software", "pellalor enterprise", "exchange", "installation");
			Directory.CreateDirectory(installationKey);
			File.WriteAllText(Path.Combine(installationKey, "values.xml"),
				"<values><value name=\"IpcTcpPort\" type=\"int\">" + IpcPort + "</value></values>");
			Configuration.WriteWebConfigAppSettingsValue(Path.Combine(Site, "web.config"), "IpcTcpPort", IpcPort.ToString());

			SaveSettings(delegate(MailGatewayDataManager dataManager)
			{
				RoutingList routings = new RoutingList();
				RoutingEntry inbound = new RoutingEntry(Guid.NewGuid());
				inbound.Name = "SMTP";
				inbound.Type = RoutingTypeEnum.Inbound;
				inbound.AddressList.Add(new RoutingEntry.RouteAddressInformation("127.0.0.1", SmtpPort, RoutingStateEnum.Unknown, false));
				routings.Add(inbound);
				dataManager.SetConfigurationValue("Routings", "RoutingList", routings);
			});
		}

		/// <summary>Saves settings into the gateway's database before the service starts, through its data manager.</summary>
		public void SaveSettings(Action<MailGatewayDataManager> save)
		{
			string originalDatabasePath = Configuration.DefaultDatabasePath;
			Configuration.DefaultDatabasePath = Path.Combine(Root, "db", "SQLite");
			MailGatewayDataManager dataManager = new MailGatewayDataManager();
			try
			{
				save(dataManager);
			}
			finally
			{
				ObjectContainer.RemoveSingleton<MailGatewayDataManager>();
				dataManager.Dispose();
				Configuration.DefaultDatabasePath = originalDatabasePath;
			}
		}

		public string Site
		{
			get { return Path.Combine(Root, "App"); }
		}

		public string Programs
		{
			get { return Path.Combine(Site, "bin"); }
		}

		public string ConfigurationPath
		{
			get { return Path.Combine(Root, "db", "Configuration"); }
		}

		public string SiteUrl
		{
			get { return "http://127.0.0.1:" + WebPort; }
		}

		/// <summary>Starts a program of the installation's bin folder; it is stopped with the installation.</summary>
		public Process Start(string program, string arguments)
		{
			Process process = TestEnvironment.StartIn(Programs, Path.Combine(Root, "registry"), program, arguments);
			_processes.Add(process);
			return process;
		}

		/// <summary>Starts `SFService.exe Launch assembly` under mono-service and waits until it listens on the port.</summary>
		public void Launch(string assembly, int port)
		{
			Process service = Start("mono-service", "--no-daemon \"-l:" + Path.Combine(Root, assembly + ".lock") + "\" SFService.exe Launch " + assembly);
			TestEnvironment.WaitUntilListening(service, assembly, port);
		}

		/// <summary>Starts the SMTP receiver stand-in on a free port, as the organisation's mail server; the folder it writes to.</summary>
		public string StartReceiver(out int port)
		{
			port = TestEnvironment.FreePort();
			string folder = Path.Combine(Root, "received-" + port);
			Directory.CreateDirectory(folder);
			Start("mono", "SmtpReceiver.exe " + port + " \"" + folder + "\"");
			return folder;
		}

		/// <summary>The first mail the receiver wrote to the folder, waited for.</summary>
		public static string WaitForMail(string folder)
		{
			for (int attempt = 0; attempt != 600; attempt++)
			{
				string[] files = Directory.GetFiles(folder);
				Thread.Sleep(200);
				if (files.Length != 0)
				{
					return File.ReadAllText(files[0]);
				}
			}
			throw new InvalidOperationException("No mail was received in " + folder);
		}

		/// <summary>Sends a mail (of the body) to the gateway's inbound connector over SMTP; the answer to its data.</summary>
		public string SendMail(string sender, string recipient, string subject, string body = "A mail through the gateway.")
		{
			using (TcpClient client = new TcpClient())
			{
				client.Connect(IPAddress.Loopback, SmtpPort);
				client.ReceiveTimeout = 120000;
				NetworkStream stream = client.GetStream();
				StreamReader reader = new StreamReader(stream, Encoding.ASCII);
				reader.ReadLine();
				SmtpCommand(stream, reader, "HELO sender.test");
				SmtpCommand(stream, reader, "MAIL FROM:<" + sender + ">");
				SmtpCommand(stream, reader, "RCPT TO:<" + recipient + ">");
				SmtpCommand(stream, reader, "DATA");
				string answer = SmtpCommand(stream, reader, "From: " + sender + "\r\nTo: " + recipient + "\r\nSubject: " + subject
					+ "\r\nMessage-ID: <" + Guid.NewGuid().ToString("N") + "@sender.test>\r\n\r\n" + body + "\r\n.");
				SmtpCommand(stream, reader, "QUIT");
				return answer;
			}
		}

		private static string SmtpCommand(NetworkStream stream, StreamReader reader, string line)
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

		/// <summary>The gateway service and, beside it, the web server serving the site.</summary>
		public void Start()
		{
			Launch("SFSMTP.dll", IpcPort);
			Launch("SFW3C.dll", WebPort);
		}

		public void Dispose()
		{
			// the service host stops the service on SIGTERM
			foreach (Process process in _processes)
			{
				TestEnvironment.Terminate(process, 30000);
				process.Dispose();
			}
			try
			{
				Directory.Delete(Root, true);
			}
			catch (IOException)
			{
			}
		}
	}

	/// <summary>
	/// The gateway's engine (the MailGatewayEngine that the service SMTPService runs) in a process of its own started by the
	/// launcher from the installation's bin folder, as the service is (`SFService.exe StartApplication GatewayBehindLogin`
	/// with this assembly): in its process the test's own call does what a successful licence login does once the licence
	/// server has refused the engine's login (it refuses every login), which a test begins behind. It runs until the test
	/// closes its standard input.
	/// </summary>
	internal sealed class GatewayBehindLogin : IDisposable
	{
		private readonly Process _process;

		/// <summary>The exit code of the engine's process, once it has ended.</summary>
		public int ExitCode { get; private set; }

		public GatewayBehindLogin(GatewayInstallation installation) : this("GatewayBehindLogin", installation.Programs, installation.Root)
		{
		}

		/// <summary>Runs the application of the name (one of this kind, in this assembly) in the installation.</summary>
		public GatewayBehindLogin(string applicationName, string programs, string root)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo("mono", "SFService.exe StartApplication " + applicationName + " \""
				+ typeof(GatewayBehindLogin).Assembly.Location + "\" /-isWindowApp");
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardInput = true;
			startInfo.RedirectStandardOutput = true;
			startInfo.WorkingDirectory = programs;
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "registry");
			_process = Process.Start(startInfo);
			// the application tells when the engine runs behind the login
			string line;
			while ((line = _process.StandardOutput.ReadLine()) != null && line != GatewayBehindLoginApplication.LoggedIn)
			{
			}
			if (line == null)
			{
				throw new InvalidOperationException("The gateway's engine did not start");
			}
		}

		public void Dispose()
		{
			_process.StandardInput.Close();
			if (!_process.WaitForExit(60000))
			{
				TestEnvironment.Kill(_process);
			}
			ExitCode = _process.ExitCode;
			_process.Dispose();
		}
	}

	/// <summary>
	/// The application of <see cref="GatewayBehindLogin"/>: it starts the gateway's engine as the service does, and each
	/// time the licence server has refused the login (the engine's start may ask it more than once), fires what a
	/// successful login fires; it stops the engine when its standard input closes.
	/// </summary>
	public sealed class GatewayBehindLoginApplication : PellaLor.Common.Windows.IApplicationEntryPoint
	{
		public const string LoggedIn = "behind the licence login";

		public PellaLor.Common.Windows.ApplicationTypeEnum ApplicationType
		{
			get { return PellaLor.Common.Windows.ApplicationTypeEnum.ConsoleApplication; }
		}

		public int LanguageID { get; set; }

		public string ApplicationName
		{
			get { return "GatewayBehindLogin"; }
		}

		public bool Started { get; set; }

		public bool ShowSplashScreen { get; set; }

		public int Execute(string[] args)
		{
			using (ManualResetEvent loginRefused = new ManualResetEvent(false))
			using (PellaLor.MailGateway.MailGatewayEngine engine = new PellaLor.MailGateway.MailGatewayEngine())
			{
				SolutionEventPool.Current.Subscribe("LICENSELOGINPERMANENTFAILURE", delegate
				{
					SolutionEventPool.Current.FireEvent("LICENSELOGINSUCCESSFULL");
					loginRefused.Set();
				});
				engine.Start();
				loginRefused.WaitOne(120000);
				Console.WriteLine(LoggedIn);
				Console.In.ReadToEnd();
				engine.Stop();
			}
			return 0;
		}
	}

	/// <summary>
	/// The solution administrator's login link as the SolutionAdministratorLogin tool makes it (044's base of 017's tool),
	/// which the tool hands to the browser.
	/// </summary>
	internal sealed class SolutionAdministratorLoginLink : PellaLor.Enterprise.Windows.Applications.SolutionAdministratorLogin.SolutionAdministratorLoginApplication
	{
		public string GetUrl(int port)
		{
			return GetAdministrationUrl("127.0.0.1", port, new string[0]);
		}
	}

	/// <summary>
	/// A browser of the site: it keeps the site's cookies and calls the web methods as the site's script does (JSON
	/// bodies; the login's fields and passwords encrypted with the key of the "publickey" web method).
	/// </summary>
	internal sealed class SiteClient
	{
		private readonly string _siteUrl;
		private readonly int _webPort;
		private readonly CookieContainer _cookies = new CookieContainer();

		public SiteClient(GatewayInstallation installation) : this(installation.SiteUrl, installation.WebPort)
		{
		}

		/// <summary>A browser of the site at the address, served on the port (the Exchange edition's site too).</summary>
		public SiteClient(string siteUrl, int webPort)
		{
			_siteUrl = siteUrl;
			_webPort = webPort;
		}

		/// <summary>Sends the request and gives the status code; body is the answer's text.</summary>
		public HttpStatusCode Send(string method, string path, string json, out string body)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(path.StartsWith("http", StringComparison.Ordinal) ? path : _siteUrl + path);
			request.Method = method;
			request.CookieContainer = _cookies;
			request.AllowAutoRedirect = false;
			request.Timeout = 180000;
			// the product's server keeps a connection only for a request that asks for it with "Connection: Keep-Alive"
			// (HttpServerClientHandler) and closes it after its answer without saying so; Mono's client would send the next
			// request on it, and a request written while the server closes is cancelled
			request.KeepAlive = false;
			if (json != null)
			{
				byte[] data = Encoding.UTF8.GetBytes(json);
				request.ContentType = "application/json; charset=utf-8";
				request.ContentLength = data.Length;
				using (Stream stream = request.GetRequestStream())
				{
					stream.Write(data, 0, data.Length);
				}
			}
			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e)
			{
				response = e.Response as HttpWebResponse;
				if (response == null)
				{
					throw;
				}
			}
			using (response)
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				body = reader.ReadToEnd();
				return response.StatusCode;
			}
		}

		public HttpStatusCode Send(string method, string path, string json)
		{
			string body;
			return Send(method, path, json, out body);
		}

		/// <summary>A GET that must answer 200; its text.</summary>
		public string Get(string path)
		{
			string body;
			HttpStatusCode status = Send("GET", path, null, out body);
			if (status != HttpStatusCode.OK)
			{
				throw new InvalidOperationException("GET " + path + " answered " + (int)status + ": " + body);
			}
			return body;
		}

		/// <summary>The text as the site's script sends a secret: encrypted with the site's public key, hexadecimal.</summary>
		public string Encrypt(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}
			string key = Get("/wm/publickey");
			RSAParameters parameters = new RSAParameters();
			parameters.Exponent = HexToBytes(Regex.Match(key, "\"Exponent\":\"(\\w+)\"").Groups[1].Value);
			parameters.Modulus = HexToBytes(Regex.Match(key, "\"Modulus\":\"(\\w+)\"").Groups[1].Value);
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
			{
				rsa.ImportParameters(parameters);
				return BitConverter.ToString(rsa.Encrypt(Encoding.UTF8.GetBytes(text), false)).Replace("-", string.Empty);
			}
		}

		/// <summary>The login form's submit: its fields encrypted, posted to the "login" web method; its status.</summary>
		public HttpStatusCode SignIn(string usergroupName, string username, string password)
		{
			return Send("POST", "/wm/login", "{\"UsergroupName\":\"" + Encrypt(usergroupName) + "\",\"Username\":\"" + Encrypt(username)
				+ "\",\"Password\":\"" + Encrypt(password) + "\",\"RememberMe\":false}");
		}

		/// <summary>Opens the SolutionAdministratorLogin tool's link, which signs the browser in as the solution administrator.</summary>
		public HttpStatusCode OpenSolutionAdministratorLogin()
		{
			return Send("GET", new SolutionAdministratorLoginLink().GetUrl(_webPort), null);
		}

		/// <summary>
		/// Adds a mailbox of the internal user directory to the usergroup the browser administers, through the mailbox
		/// dialog's web methods (its template, then the mailbox with the password encrypted; its state 0 leaves its mail
		/// unfiltered, 6 filters it); the status of the adding.
		/// </summary>
		public HttpStatusCode AddMailbox(string username, string password, string address, int securityType, int userState = 0)
		{
			string answer;
			return AddMailbox(username, password, address, securityType, out answer, userState);
		}

		/// <summary>Adds a mailbox as <see cref="AddMailbox(string, string, string, int, int)"/> does; answer is the site's text.</summary>
		public HttpStatusCode AddMailbox(string username, string password, string address, int securityType, out string answer, int userState = 0)
		{
			string template = Get("/wm/mailboxtemplate");
			string usergroupID = Regex.Match(template, "\"UsergroupID\":\"([^\"]+)\"").Groups[1].Value;
			string policyGuid = Regex.Match(template, "\"PolicyGUID\":\"([^\"]+)\"").Groups[1].Value;
			return Send("POST", "/wm/mailboxdata", "{\"Password\":\"" + Encrypt(password) + "\",\"Username\":\"" + username + "\",\"Name\":\"" + username
				+ "\",\"PrimarySMTPAddress\":\"" + address + "\",\"SecondarySMTPAddresses\":[],\"UserType\":1,\"UserState\":" + userState + ",\"SecurityType\":" + securityType
				+ ",\"PolicyGUID\":\"" + policyGuid + "\",\"UserConfigurationPolicyGUID\":\"" + Guid.Empty + "\",\"LanguageID\":1033,\"UsergroupID\":\"" + usergroupID
				+ "\",\"UniqueID\":\"" + Guid.Empty + "\"}", out answer);
		}

		private static byte[] HexToBytes(string hex)
		{
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i != bytes.Length; i++)
			{
				bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			}
			return bytes;
		}
	}
}
