using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PellaLor.Common;
using PellaLor.SMTP.Data;
using PellaLor.SMTP.Net;
using PellaLor.SMTP.UserDirectory;
using Xunit;

namespace PellaLor.Tests.SMTPEdition
{
	/// <summary>
	/// The SMTP edition's service SYNENOR as it runs in production: `SFService.exe Launch SYNENOR.dll` under Debian's service
	/// host, from an installation of its own whose database (SMTP.dat) holds its routings (its inbound connector on a
	/// loopback port, the local domain's connector to the organisation's mail server) and that domain, as the
	/// administration saves them. The organisation's server is the SMTP receiver stand-in (bin/SmtpReceiver.exe); the
	/// licence server is the stand-in (bin/LicenseServer.exe), which refuses, so the engine's logon fails and mails go
	/// through without the policies' filters.
	/// </summary>
	[Collection("Process state")]
	public class SMTPServiceTests : IDisposable
	{
		private const string LocalDomain = "local.test";

		private readonly string _root = Path.Combine(Path.GetTempPath(), "synenor-" + Guid.NewGuid().ToString("N"));
		private readonly int _smtpPort = FreePort();
		private Process _service;
		private Process _receiver;
		private Process _licenseServer;

		public void Dispose()
		{
			// the service host stops the service on SIGTERM
			foreach (Process process in new[] { _service, _receiver, _licenseServer })
			{
				if (process != null)
				{
					TestEnvironment.Terminate(process, 10000);
					process.Dispose();
				}
			}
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
			string programs = Path.Combine(_root, "App", "bin");
			string received = Path.Combine(_root, "received");
			CopyFolder(TestEnvironment.BinPath, programs);
			Directory.CreateDirectory(Path.Combine(_root, "db", "Configuration"));
			Directory.CreateDirectory(received);
			File.WriteAllText(Path.Combine(_root, "db", "Configuration", "SharedConfiguration.xml"), "<?xml version=\"1.0\"?><Root><LogSettings>"
				+ "<ActivityLog><Enabled>true</Enabled><Activities>4294967295</Activities></ActivityLog></LogSettings></Root>");

			// the routings and the local domain in the installation's database, as the administration saves them
			int receiverPort = FreePort();
			string originalDatabasePath = Configuration.DefaultDatabasePath;
			Configuration.DefaultDatabasePath = Path.Combine(_root, "db", "SQLite");
			SMTPDataManager dataManager = SMTPDataManager.Current;
			try
			{
				RoutingList routings = new RoutingList();
				RoutingEntry inbound = new RoutingEntry(Guid.NewGuid());
				inbound.Name = "SMTP";
				inbound.Type = RoutingTypeEnum.Inbound;
				inbound.AddressList.Add(new RoutingEntry.RouteAddressInformation("127.0.0.1", _smtpPort, RoutingStateEnum.Unknown, false));
				routings.Add(inbound);
				RoutingEntry outbound = new RoutingEntry(Guid.NewGuid());
				outbound.Name = "Organisation";
				outbound.Type = RoutingTypeEnum.Outbound;
				outbound.AddressList.Add(new RoutingEntry.RouteAddressInformation("127.0.0.1", receiverPort, RoutingStateEnum.Unknown, false));
				outbound.Domains.Add(LocalDomain);
				routings.Add(outbound);
				dataManager.SetConfigurationValue("Routings", "RoutingList", routings);
				dataManager.SetDomainInformation(new Domain(Guid.NewGuid(), LocalDomain, DomainTypeEnum.KnownMailboxes, Guid.Empty, DateTime.MinValue, Guid.Empty));
			}
			finally
			{
				// released now, so that no later finalizer clears the data manager of another test
				dataManager.Dispose();
				Configuration.DefaultDatabasePath = originalDatabasePath;
			}

			// the installation's registry: the engine's IPC port, one that is free here; the licence server stand-in of its
			// settings on a port of this run
			string installationKey = Path.Combine(_root, "registry", "LocalMachine", "software", "pellalor enterprise", "exchange", "installation");
			Directory.CreateDirectory(installationKey);
			File.WriteAllText(Path.Combine(installationKey, "values.xml"), "<values><value name=\"IpcTcpPort\" type=\"int\">" + FreePort() + "</value></values>");
			int licenseServerPort = FreePort();
			string settings = Path.Combine(programs, "SYNENOR.dll.config");
			File.WriteAllText(settings, File.ReadAllText(settings).Replace("127.0.0.1:8088", "127.0.0.1:" + licenseServerPort));
			_licenseServer = Start("mono", "LicenseServer.exe " + licenseServerPort, programs);
			_receiver = Start("mono", "SmtpReceiver.exe " + receiverPort + " \"" + received + "\"", programs);
			_service = Start("mono-service", "--no-daemon \"-l:" + Path.Combine(_root, "service.lock") + "\" SFService.exe Launch SYNENOR.dll", programs);

			using (TcpClient client = Connect())
			using (NetworkStream stream = client.GetStream())
			{
				StreamReader reader = new StreamReader(stream, Encoding.ASCII);
				Assert.StartsWith("220", reader.ReadLine());
				Assert.StartsWith("250", Command(stream, reader, "HELO sender.test"));
				Assert.StartsWith("250", Command(stream, reader, "MAIL FROM:<someone@sender.test>"));
				// the relay rule: a recipient of a domain that is not the installation's is refused
				Assert.StartsWith("5", Command(stream, reader, "RCPT TO:<someone@foreign.test>"));
				Assert.StartsWith("250", Command(stream, reader, "RCPT TO:<user@" + LocalDomain + ">"));
				Assert.StartsWith("354", Command(stream, reader, "DATA"));
				Assert.StartsWith("250", Command(stream, reader,
					"From: someone@sender.test\r\nTo: user@" + LocalDomain + "\r\nSubject: synenor test\r\n\r\nHello through the gateway.\r\n."));
				Command(stream, reader, "QUIT");
			}

			string mail = ReadReceived(received);
			Assert.StartsWith("X-Envelope-From: someone@sender.test\r\nX-Envelope-To: user@" + LocalDomain + "\r\n", mail);
			Assert.Contains("Hello through the gateway.", mail);
			Assert.DoesNotContain("foreign.test", mail);
			// the licence server refused the engine's logon
			Assert.Contains("License :: LICENSELOGINPERMANENTFAILURE", ReadLogs(Path.Combine(_root, "Logs", "SMTP", "ActivityLogs")));
		}

		private static string ReadReceived(string folder)
		{
			for (int attempt = 0; attempt != 300; attempt++)
			{
				string[] files = Directory.GetFiles(folder);
				Thread.Sleep(200);
				if (files.Length != 0)
				{
					return File.ReadAllText(files[0]);
				}
			}
			throw new InvalidOperationException("The organisation's server received no mail");
		}

		private static string ReadLogs(string folder)
		{
			StringBuilder content = new StringBuilder();
			foreach (string file in Directory.GetFiles(folder))
			{
				using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				{
					content.Append(reader.ReadToEnd());
				}
			}
			return content.ToString();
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
			throw new InvalidOperationException("SYNENOR does not listen on port " + _smtpPort);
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

		private Process Start(string program, string arguments, string folder)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(program, arguments);
			startInfo.UseShellExecute = false;
			startInfo.WorkingDirectory = folder;
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_root, "registry");
			return Process.Start(startInfo);
		}

		private static void CopyFolder(string source, string destination)
		{
			Directory.CreateDirectory(destination);
			foreach (string file in Directory.GetFiles(source))
			{
				// the test assembly's own plug-in doubles stay out of the installation
				if (!Path.GetFileName(file).StartsWith("PellaLor.Tests.", StringComparison.Ordinal))
				{
					File.Copy(file, Path.Combine(destination, Path.GetFileName(file)));
				}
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
