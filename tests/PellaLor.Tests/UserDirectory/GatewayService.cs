using System;
using System.Collections.Generic;
using System.Data.SQLite;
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

namespace PellaLor.Tests.UserDirectory
{
	/// <summary>
	/// The Mail Gateway's service (`SFService.exe Launch SFSMTP.dll` under mono-service) in an installation of its own:
	/// its settings (the inbound connector on a loopback port, a routing connector of the given domains to the SMTP
	/// receiver stand-in, and what the test stores) in its database as the administration saves them, the configuration
	/// file's sections the test gives, and Mono's machine registry in a folder of its own.
	/// </summary>
	internal sealed class GatewayService : IDisposable
	{
		private readonly Process _service;
		private readonly Process _receiver;

		public GatewayService(string[] routedDomains, string configurationSections, Action<MailGatewayDataManager> storeSettings)
		{
			Root = Path.Combine(Path.GetTempPath(), "gateway-" + Guid.NewGuid().ToString("N"));
			Received = Path.Combine(Root, "received");
			SmtpPort = TestEnvironment.FreePort();
			int receiverPort = TestEnvironment.FreePort();
			string programs = Path.Combine(Root, "App", "bin");
			TestEnvironment.CopyFolder(TestEnvironment.BinPath, programs, false);
			Directory.CreateDirectory(Path.Combine(Root, "db", "Configuration"));
			Directory.CreateDirectory(Received);
			File.WriteAllText(Path.Combine(Root, "db", "Configuration", "SharedConfiguration.xml"), "<?xml version=\"1.0\"?><Root>" + configurationSections + "</Root>");

			string originalDatabasePath = Configuration.DefaultDatabasePath;
			Configuration.DefaultDatabasePath = Path.Combine(Root, "db", "SQLite");
			MailGatewayDataManager dataManager = new MailGatewayDataManager();
			try
			{
				RoutingList routings = new RoutingList();
				RoutingEntry inbound = new RoutingEntry(Guid.NewGuid());
				inbound.Name = "SMTP";
				inbound.Type = RoutingTypeEnum.Inbound;
				inbound.AddressList.Add(new RoutingEntry.RouteAddressInformation("127.0.0.1", SmtpPort, RoutingStateEnum.Unknown, false));
				routings.Add(inbound);
				RoutingEntry organisation = new RoutingEntry(Guid.NewGuid());
				organisation.Name = "Organisation";
				organisation.Type = RoutingTypeEnum.Outbound;
				organisation.AddressList.Add(new RoutingEntry.RouteAddressInformation("127.0.0.1", receiverPort, RoutingStateEnum.Unknown, false));
				organisation.Domains.AddRange(routedDomains);
				routings.Add(organisation);
				dataManager.SetConfigurationValue("Routings", "RoutingList", routings);
				storeSettings(dataManager);
			}
			finally
			{
				ObjectContainer.RemoveSingleton<MailGatewayDataManager>();
				dataManager.Dispose();
				Configuration.DefaultDatabasePath = originalDatabasePath;
			}

			// the IPC port of the service, which its administration tool sets, is one of this run's
			using (Process tool = Start("mono", "SFService.exe StartApplicationEx IpcTcpPortConfiguration SFSMTP.dll /-isWindowApp /parameters:" + TestEnvironment.FreePort(), programs))
			{
				tool.WaitForExit();
			}
			_receiver = Start("mono", "SmtpReceiver.exe " + receiverPort + " \"" + Received + "\"", programs);
			_service = Start("mono-service", "--no-daemon \"-l:" + Path.Combine(Root, "service.lock") + "\" SFService.exe Launch SFSMTP.dll", programs);
		}

		public string Root { get; private set; }

		/// <summary>
		/// The rows of a query of the gateway's database (db/SQLite/SMTP.dat), read from the file while the service runs (the
		/// data managers of the test process share one provider, which other tests' threads may hold).
		/// </summary>
		public List<object[]> Query(string sql)
		{
			List<object[]> rows = new List<object[]>();
			using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Path.Combine(Root, "db", "SQLite", "SMTP.dat") + ";Version=3;"))
			{
				connection.Open();
				using (SQLiteCommand command = connection.CreateCommand())
				{
					command.CommandText = sql;
					using (SQLiteDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							object[] row = new object[reader.FieldCount];
							reader.GetValues(row);
							rows.Add(row);
						}
					}
				}
			}
			return rows;
		}

		/// <summary>The folder the SMTP receiver stand-in writes each mail it accepts to.</summary>
		public string Received { get; private set; }

		public int SmtpPort { get; private set; }

		public void Dispose()
		{
			Stop(_service);
			Stop(_receiver);
			try
			{
				Directory.Delete(Root, true);
			}
			catch (IOException)
			{
			}
		}

		/// <summary>Connects to the gateway's SMTP server once it listens, and reads its greeting.</summary>
		public SmtpSession Connect()
		{
			for (int attempt = 0; attempt != 300; attempt++)
			{
				try
				{
					TcpClient client = new TcpClient();
					client.Connect(IPAddress.Loopback, SmtpPort);
					client.ReceiveTimeout = 60000;
					return new SmtpSession(client);
				}
				catch (SocketException)
				{
					Thread.Sleep(200);
				}
			}
			throw new InvalidOperationException("The gateway does not listen on port " + SmtpPort);
		}

		/// <summary>Waits for the given number of mails in the receiver's folder and reads them.</summary>
		public string[] WaitForMails(int count)
		{
			for (int attempt = 0; attempt != 300; attempt++)
			{
				string[] files = Directory.GetFiles(Received);
				if (files.Length >= count)
				{
					Thread.Sleep(500);
					files = Directory.GetFiles(Received);
					string[] mails = new string[files.Length];
					for (int i = 0; i != files.Length; i++)
					{
						mails[i] = File.ReadAllText(files[i]);
					}
					return mails;
				}
				Thread.Sleep(200);
			}
			return Directory.GetFiles(Received);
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

		private static void Stop(Process process)
		{
			// the service host stops the service on SIGTERM
			TestEnvironment.Terminate(process, 30000);
			process.Dispose();
		}
	}

	/// <summary>An SMTP conversation with the gateway, one command and its last answer line at a time.</summary>
	internal sealed class SmtpSession : IDisposable
	{
		private readonly TcpClient _client;
		private readonly NetworkStream _stream;
		private readonly StreamReader _reader;

		public SmtpSession(TcpClient client)
		{
			_client = client;
			_stream = client.GetStream();
			_reader = new StreamReader(_stream, Encoding.ASCII);
			Greeting = _reader.ReadLine();
		}

		public string Greeting { get; private set; }

		public string Command(string line)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(line + "\r\n");
			_stream.Write(bytes, 0, bytes.Length);
			string answer;
			do
			{
				answer = _reader.ReadLine();
			}
			while (answer != null && answer.Length > 3 && answer[3] == '-');
			return answer;
		}

		public void Dispose()
		{
			Command("QUIT");
			_client.Close();
		}
	}
}
