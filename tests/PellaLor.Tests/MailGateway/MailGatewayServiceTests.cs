using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.UserDirectory;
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
	/// of its settings is the stand-in (bin/LicenseServer.exe), which refuses, so the engine's login fails and mails go
	/// through as the gateway sends them without processing.
	/// </summary>
	[Collection("Process state")]
	public class MailGatewayServiceTests : IDisposable
	{
		private const string LocalDomain = "local.test";

		private readonly string _root = Path.Combine(Path.GetTempPath(), "mailgateway-" + Guid.NewGuid().ToString("N"));
		private readonly string _received;
		private readonly int _smtpPort = TestEnvironment.FreePort();
		private readonly int _receiverPort = TestEnvironment.FreePort();
		private readonly int _licenseServerPort = TestEnvironment.FreePort();
		private Process _service;
		private Process _receiver;
		private Process _licenseServer;

		private const string Logs = "<LogSettings><ExceptionLog><Enabled>true</Enabled><LogType>8</LogType><LogLevel>0</LogLevel></ExceptionLog>"
			+ "<ActivityLog><Enabled>true</Enabled><Activities>4294967295</Activities></ActivityLog><MailGatewayInboundLog><Enabled>8</Enabled></MailGatewayInboundLog>"
			+ "<MailGatewayOutboundLog><Enabled>8</Enabled></MailGatewayOutboundLog></LogSettings>";

		public MailGatewayServiceTests()
		{
			_received = Path.Combine(_root, "received");
			TestEnvironment.CopyFolder(TestEnvironment.BinPath, Path.Combine(_root, "App", "bin"), false);
			Directory.CreateDirectory(Path.Combine(_root, "db", "Configuration"));
			Directory.CreateDirectory(_received);
		}

		/// <summary>
		/// Starts the organisation's server and the gateway with its settings in its database, as the administration saves
		/// them: the inbound connector, the outbound connectors (ports and domains) and the local domain; and the
		/// configuration file's sections.
		/// </summary>
		private void StartGateway(string configurationSections, params KeyValuePair<int[], string[]>[] outboundConnectors)
		{
			File.WriteAllText(Path.Combine(_root, "db", "Configuration", "SharedConfiguration.xml"), "<?xml version=\"1.0\"?><Root>" + Logs + configurationSections + "</Root>");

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
				foreach (KeyValuePair<int[], string[]> connector in outboundConnectors)
				{
					RoutingEntry outbound = new RoutingEntry(Guid.NewGuid());
					outbound.Name = "Connector " + connector.Key[0];
					outbound.Type = RoutingTypeEnum.Outbound;
					foreach (int port in connector.Key)
					{
						outbound.AddressList.Add(new RoutingEntry.RouteAddressInformation("127.0.0.1", port, RoutingStateEnum.Unknown, false));
					}
					foreach (string domain in connector.Value)
					{
						outbound.Domains.Add(domain);
					}
					routings.Add(outbound);
				}
				dataManager.SetConfigurationValue("Routings", "RoutingList", routings);
				new DomainDirectory().AddDomain(new Domain(Guid.NewGuid(), LocalDomain, DomainTypeEnum.PassThrough, Guid.Empty, DateTime.MinValue, false, false, false, PluginUsergroupConstants.DEFAULT_USERGROUPID));
			}
			finally
			{
				ObjectContainer.RemoveSingleton<MailGatewayDataManager>();
				dataManager.Dispose();
				Configuration.DefaultDatabasePath = originalDatabasePath;
			}

			// the installation's registry (Mono's store of its own for it): the engine's IPC port, one that is free here, so
			// that the service does not share the machine's with another gateway
			string installationKey = Path.Combine(_root, "registry", "LocalMachine", "software", "pellalor enterprise", "exchange", "installation");
			Directory.CreateDirectory(installationKey);
			File.WriteAllText(Path.Combine(installationKey, "values.xml"), "<values><value name=\"IpcTcpPort\" type=\"int\">" + TestEnvironment.FreePort() + "</value></values>");

			// the licence server of the gateway's settings: the stand-in, which refuses every login
			string programs = Path.Combine(_root, "App", "bin");
			string settings = Path.Combine(programs, "PellaLor.Common.dll.config");
			File.WriteAllText(settings, File.ReadAllText(settings).Replace("</appSettings>",
				"<add key=\"LicenseServerUrl\" value=\"http://127.0.0.1:" + _licenseServerPort + "/enterprise/connect/license6.asmx\" /></appSettings>"));
			_licenseServer = Start("mono", "LicenseServer.exe " + _licenseServerPort, programs);
			_receiver = Start("mono", "SmtpReceiver.exe " + _receiverPort + " \"" + _received + "\"", programs);
			_service = Start("mono-service", "--no-daemon \"-l:" + Path.Combine(_root, "service.lock") + "\" SFService.exe Launch SFSMTP.dll", programs);
		}

		private static KeyValuePair<int[], string[]> Connector(int port, params string[] domains)
		{
			return new KeyValuePair<int[], string[]>(new[] { port }, domains);
		}

		public void Dispose()
		{
			Stop(_service);
			Stop(_receiver);
			Stop(_licenseServer);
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
			StartGateway(string.Empty, Connector(_receiverPort, LocalDomain));
			// the relay rule: a recipient of a domain that is not local is taken as a honeypot address (the answer a
			// valid mailbox gets), and the mail is never relayed to it
			string mail = SendMail("someone@foreign.test", "user@" + LocalDomain);

			Assert.StartsWith("X-Envelope-From: someone@sender.test\r\nX-Envelope-To: user@" + LocalDomain + "\r\n", mail);
			Assert.Contains("Subject: gateway test", mail);
			Assert.Contains("Hello through the gateway.", mail);
			Assert.DoesNotContain("foreign.test", mail);
			// the licence server refused the engine's login: the mail went through without the policy's filters
			ReadLog(Path.Combine(_root, "Logs", "SMTP", "ActivityLogs"), "License :: LICENSELOGINPERMANENTFAILURE");
			Assert.DoesNotContain("X-PellaLor", mail);
		}

		[Fact]
		public void TheProtocolAndActivityLogsAreWrittenWhereTheLogSettingsName()
		{
			StartGateway(string.Empty, Connector(_receiverPort, LocalDomain));
			SendMail("user@" + LocalDomain);

			// the logs of the settings' LogSettings section, under the installation's Logs\SMTP (the gateway's log path)
			string logs = Path.Combine(_root, "Logs", "SMTP");
			string inbound = ReadLog(Path.Combine(logs, "SMTPInbound"), "RCPT TO:<user@" + LocalDomain + ">");
			Assert.Contains("MAIL FROM:<someone@sender.test>", inbound);
			string outbound = ReadLog(Path.Combine(logs, "SMTPOutbound"), "RCPT TO:<user@" + LocalDomain + ">");
			Assert.Contains("MAIL FROM:<someone@sender.test>", outbound);
			ReadLog(Path.Combine(logs, "ActivityLogs"), "Mail dequeued from outbound queue");
		}

		[Fact]
		public void AMailThatCannotBeDeliveredIsRetriedAndPastItsLimitEndsInTheErrorQueueWithANonDeliveryReport()
		{
			// the organisation's server does not answer (nothing listens on its port); the sender's domain is routed to
			// the SMTP receiver; one retry, at once
			StartGateway("<SMTPServer><Outbound><RetryCount>1</RetryCount><RetryIntervalMinutes>0</RetryIntervalMinutes></Outbound></SMTPServer>",
				Connector(TestEnvironment.FreePort(), LocalDomain), Connector(_receiverPort, "sender.test"));

			string report = SendMail("user@" + LocalDomain);

			Assert.StartsWith("X-Envelope-From: \r\nX-Envelope-To: someone@sender.test\r\n", report);
			Assert.Contains("user@" + LocalDomain, report);
			Assert.NotEmpty(Directory.GetFiles(Path.Combine(_root, "Work", "Queue", "Errors", "Outbound")));
			string activity = ReadLog(Path.Combine(_root, "Logs", "SMTP", "ActivityLogs"), "moved to");
			Assert.Contains("Could not process outbound enqueued email", activity);
		}

		[Fact]
		public void AMailThatAConnectorsSecondServerTakesWhenItsFirstDoesNotAnswerLeavesTheQueue()
		{
			// the organisation's first server does not answer (nothing listens on its port), its second is the SMTP receiver
			StartGateway(string.Empty, new KeyValuePair<int[], string[]>(new[] { TestEnvironment.FreePort(), _receiverPort }, new[] { LocalDomain }));

			Assert.Contains("Hello through the gateway.", SendMail("user@" + LocalDomain));
			ReadLog(Path.Combine(_root, "Logs", "SMTP", "ActivityLogs"), "Mail dequeued from outbound queue");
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
			startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(folder, "..", "..", "registry");
			return Process.Start(startInfo);
		}

		private static void Stop(Process process)
		{
			if (process == null)
			{
				return;
			}
			// the service host stops the service on SIGTERM
			TestEnvironment.Terminate(process, 30000);
			process.Dispose();
		}
	}
}
