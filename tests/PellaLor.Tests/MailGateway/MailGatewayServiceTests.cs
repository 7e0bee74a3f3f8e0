using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.MailGateway.Data;
using PellaLor.MailGateway.Net.Routing;
using PellaLor.MailGateway.UserDirectory;
using Xunit;

namespace PellaLor.Tests.MailGateway
{
	/// <summary>
	/// The Mail Gateway as it runs in production: `SFService.exe Launch SFSMTP.dll` under Debian's service host, from an
	/// installation of its own whose database holds the gateway's settings (its inbound connector on a loopback port, the
	/// routing connector of the local domain to the organisation's mail server, and that domain), as the administration
	/// saves them. The organisation's mail server is the SMTP receiver stand-in (bin/SmtpReceiver.exe); the licence server
	/// is none, so the engine's login fails and mails go through as the gateway sends them without processing.
	/// </summary>
	[Collection("Process state")]
	public class MailGatewayServiceTests : IDisposable
	{
		private const string LocalDomain = "local.test";

		private readonly string _root = Path.Combine(Path.GetTempPath(), "mailgateway-" + Guid.NewGuid().ToString("N"));
		private readonly string _received;
		private readonly int _smtpPort = FreePort();
		private readonly int _receiverPort = FreePort();
		private Process _service;
		private Process _receiver;

		public MailGatewayServiceTests()
		{
			_received = Path.Combine(_root, "received");
			string programs = Path.Combine(_root, "App", "bin");
			CopyFolder(TestEnvironment.BinPath, programs);
			Directory.CreateDirectory(Path.Combine(_root, "db", "Configuration"));
			Directory.CreateDirectory(_received);
			File.WriteAllText(Path.Combine(_root, "db", "Configuration", "SharedConfiguration.xml"), "<?xml version=\"1.0\"?><Root><LogSettings><ExceptionLog><Enabled>true</Enabled><LogType>8</LogType><LogLevel>0</LogLevel></ExceptionLog><ActivityLog><Enabled>true</Enabled><Activities>4294967295</Activities></ActivityLog><MailGatewayInboundLog><Enabled>8</Enabled></MailGatewayInboundLog><MailGatewayOutboundLog><Enabled>8</Enabled></MailGatewayOutboundLog><CoreLog><Enabled>true</Enabled></CoreLog></LogSettings></Root>");

			// the gateway's settings in its database, as the administration saves them
			string originalDatabasePath = Configuration.DefaultDatabasePath;
			Configuration.DefaultDatabasePath = Path.Combine(_root, "db", "SQLite");
			MailGatewayDataManager dataManager = new MailGatewayDataManager();
			try
			{
				RoutingList routings = new RoutingList();
				RoutingEntry inbound = new RoutingEntry(Guid.NewGuid());
				inbound.Name = "SMTP";
				inbound.Type = RoutingTypeEnum.Inbound;
				inbound.AddressList.Add(new RoutingEntry.RouteAddressInformation("127.0.0.1", _smtpPort, RoutingStateEnum.Unknown, false));
				routings.Add(inbound);
				RoutingEntry organisation = new RoutingEntry(Guid.NewGuid());
				organisation.Name = "Organisation";
				organisation.Type = RoutingTypeEnum.Outbound;
				organisation.AddressList.Add(new RoutingEntry.RouteAddressInformation("127.0.0.1", _receiverPort, RoutingStateEnum.Unknown, false));
				organisation.Domains.Add(LocalDomain);
				routings.Add(organisation);
				dataManager.SetConfigurationValue("Routings", "RoutingList", routings);
				new DomainDirectory().AddDomain(new Domain(Guid.NewGuid(), LocalDomain, DomainTypeEnum.PassThrough, Guid.Empty, DateTime.MinValue, false, false, false, Guid.Empty));
			}
			finally
			{
				ObjectContainer.RemoveSingleton<MailGatewayDataManager>();
				dataManager.Dispose();
				Configuration.DefaultDatabasePath = originalDatabasePath;
			}

			_receiver = Start("mono", "SmtpReceiver.exe " + _receiverPort + " \"" + _received + "\"", programs);
			_service = Start("mono-service", "--no-daemon \"-l:" + Path.Combine(_root, "service.lock") + "\" SFService.exe Launch SFSMTP.dll", programs);
		}

		public void Dispose()
		{
			Stop(_service);
			Stop(_receiver);
			try
			{
				Directory.Delete(_root, true);
			}
			catch (IOException)
			{
			}
		}

		[Fact]
		public void AMailForTheLocalDomainIsHandedToTheOrganisationsServerAndOneForAForeignDomainIsRefused()
		{
			// the relay rule: a recipient of a domain that is not local is taken as a honeypot address (the answer a
			// valid mailbox gets), and the mail is never relayed to it
			string mail = SendMail("someone@foreign.test", "user@" + LocalDomain);

			Assert.StartsWith("X-Envelope-From: someone@sender.test\r\nX-Envelope-To: user@" + LocalDomain + "\r\n", mail);
			Assert.Contains("Subject: gateway test", mail);
			Assert.Contains("Hello through the gateway.", mail);
			Assert.DoesNotContain("foreign.test", mail);
		}

		[Fact]
		public void TheProtocolAndActivityLogsAreWrittenWhereTheLogSettingsName()
		{
			SendMail("user@" + LocalDomain);

			// the logs of the settings' LogSettings section, under the installation's Logs\SMTP (the gateway's log path)
			string logs = Path.Combine(_root, "Logs", "SMTP");
			string inbound = ReadLog(Path.Combine(logs, "SMTPInbound"), "RCPT TO:<user@" + LocalDomain + ">");
			Assert.Contains("MAIL FROM:<someone@sender.test>", inbound);
			string outbound = ReadLog(Path.Combine(logs, "SMTPOutbound"), "RCPT TO:<user@" + LocalDomain + ">");
			Assert.Contains("MAIL FROM:<someone@sender.test>", outbound);
			ReadLog(Path.Combine(logs, "ActivityLogs"), "Mail dequeued from outbound queue");
		}

		/// <summary>
		/// Sends a mail from someone@sender.test to the recipients through the gateway and gives what the organisation's
		/// server received.
		/// </summary>
		private string SendMail(params string[] recipients)
		{
			using (TcpClient client = Connect())
			using (NetworkStream stream = client.GetStream())
			{
				StreamReader reader = new StreamReader(stream, Encoding.ASCII);
				Assert.StartsWith("220", reader.ReadLine());
				Assert.StartsWith("250", Command(stream, reader, "HELO sender.test"));
				Assert.StartsWith("250", Command(stream, reader, "MAIL FROM:<someone@sender.test>"));
				foreach (string recipient in recipients)
				{
					Assert.StartsWith("250", Command(stream, reader, "RCPT TO:<" + recipient + ">"));
				}
				Assert.StartsWith("354", Command(stream, reader, "DATA"));
				Assert.StartsWith("250", Command(stream, reader,
					"From: someone@sender.test\r\nTo: user@" + LocalDomain + "\r\nSubject: gateway test\r\nMessage-ID: <gateway-test@sender.test>\r\n\r\nHello through the gateway.\r\n."));
				Command(stream, reader, "QUIT");
			}

			for (int attempt = 0; attempt != 300; attempt++)
			{
				string[] files = Directory.GetFiles(_received);
				Thread.Sleep(200);
				if (files.Length != 0)
				{
					return File.ReadAllText(files[0]);
				}
			}
			throw new InvalidOperationException("The organisation's server received no mail");
		}

		/// <summary>
		/// The text of the log files in the folder once one of them holds the text (the logs write from their queues).
		/// </summary>
		private static string ReadLog(string folder, string text)
		{
			string content = string.Empty;
			for (int attempt = 0; attempt != 100 && content.IndexOf(text, StringComparison.Ordinal) == -1; attempt++)
			{
				Thread.Sleep(100);
				content = string.Empty;
				foreach (string file in Directory.GetFiles(folder))
				{
					using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
					{
						content += reader.ReadToEnd();
					}
				}
			}
			Assert.Contains(text, content);
			return content;
		}

		private TcpClient Connect()
		{
			// the service listens once its engine has started
			for (int attempt = 0; attempt != 300; attempt++)
			{
				try
				{
					TcpClient client = new TcpClient();
					client.Connect(IPAddress.Loopback, _smtpPort);
					client.ReceiveTimeout = 60000;
					return client;
				}
				catch (SocketException)
				{
					Thread.Sleep(200);
				}
			}
			throw new InvalidOperationException("The gateway does not listen on port " + _smtpPort);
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

		private static Process Start(string program, string arguments, string folder)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(program, arguments);
			startInfo.UseShellExecute = false;
			startInfo.WorkingDirectory = folder;
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			return Process.Start(startInfo);
		}

		private static void Stop(Process process)
		{
			if (process == null)
			{
				return;
			}
			// the service host stops the service on SIGTERM
			Process.Start("kill", "-TERM " + process.Id).WaitForExit();
			if (!process.WaitForExit(30000))
			{
				process.Kill();
			}
			process.Dispose();
		}

		private static void CopyFolder(string source, string destination)
		{
			Directory.CreateDirectory(destination);
			foreach (string file in Directory.GetFiles(source))
			{
				// the test assembly's own plug-in doubles stay out of the installation
				if (Path.GetFileName(file).StartsWith("PellaLor.Tests.", StringComparison.Ordinal))
				{
					continue;
				}
				File.Copy(file, Path.Combine(destination, Path.GetFileName(file)));
			}
			foreach (string folder in Directory.GetDirectories(source))
			{
				CopyFolder(folder, Path.Combine(destination, Path.GetFileName(folder)));
			}
		}

		private static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
