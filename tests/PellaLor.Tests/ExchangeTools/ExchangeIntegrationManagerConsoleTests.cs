using System;
using System.IO;
using System.Threading;
using PellaLor.Tests.UserDirectory;
using Xunit;

namespace PellaLor.Tests.ExchangeTools
{
	/// <summary>
	/// The Exchange integration manager's console (`SFService.exe StartApplication ExchangeIntegrationManagerConsole
	/// PellaLor.Exchange.dll /addintegration`), as the edition's installer runs it, in an installation whose store names the
	/// directory server of the test (slapd), whose configuration holds the organisation's Exchange 2007 server EX1, and whose
	/// configuration file forces EX1 as this machine's server.
	/// </summary>
	[Collection("Process state")]
	public class ExchangeIntegrationManagerConsoleTests
	{
		private const string Organisation = "CN=Microsoft Exchange,CN=Configuration," + LdapServer.NamingContext;

		internal static readonly string Directory =
			"dn: CN=Configuration," + LdapServer.NamingContext + "\nobjectClass: container\ncn: Configuration\n\n" +
			"dn: " + Organisation + "\nobjectClass: container\ncn: Microsoft Exchange\nobjectCategory: msExchConfigurationContainer\n\n" +
			"dn: CN=Servers," + Organisation + "\nobjectClass: container\ncn: Servers\n\n" +
			"dn: CN=EX1,CN=Servers," + Organisation + "\nobjectClass: msExchExchangeServer\ncn: EX1\nname: EX1\n" +
			"objectCategory: msExchExchangeServer\nserverRole: 0\nnetworkAddress: ncacn_ip_tcp:ex1.corp.test\n" +
			"serialNumber: Version 8.1 (Build 240.6)\nlegacyExchangeDN: /o=Corp/ou=Exchange Administrative Group/cn=Configuration/cn=Servers/cn=EX1\n" +
			"distinguishedName: CN=EX1,CN=Servers," + Organisation + "\n\n";

		static ExchangeIntegrationManagerConsoleTests()
		{
			ExchangeToolsInstallation.FindTheEdition();
		}

		/// <summary>
		/// `/addintegration` and `/removeintegration` find this machine's Exchange server (EX1, Exchange 2007) in the directory
		/// and hand its integration to the transport registration provider that the edition's settings name (060's), which
		/// installs and enables the transport agents through the Exchange Management Shell (its stand-in's journal) with the
		/// service account of the installation's configuration, checks them, and disables and uninstalls them again.
		/// </summary>
		[Fact]
		public void AddAndRemoveIntegrationInstallAndUninstallTheTransportAgentsThroughTheShell()
		{
			using (LdapServer directory = new LdapServer(Directory))
			using (ExchangeToolsInstallation installation = Installation(directory))
			{
				installation.SaveServiceAccount("svc", "secret", "CORP");
				string output;

				Assert.Equal(0, installation.Run("ExchangeIntegrationManagerConsole", out output, "/addintegration"));
				string added = File.ReadAllText(installation.Journal);
				Assert.Equal(0, installation.Run("ExchangeIntegrationManagerConsole", out output, "/removeintegration"));
				string removed = File.ReadAllText(installation.Journal).Substring(added.Length);

				// the agents' factories of the transport folder, installed, enabled and then found enabled (the console's check)
				Assert.Contains("TransportAgentFactory \"PellaLor.Exchange.Platform.Exchange.Transport.Factory.Agent.RoutingAgentFactory\"", added);
				Assert.Contains("TransportAgentFactory \"PellaLor.Exchange.Platform.Exchange.Transport.Factory.Agent.SmtpReceiveAgentFactory\"", added);
				Assert.Contains("enable-transportagent -Identity \"PellaLorRouting\"", added);
				Assert.Contains("Get-TransportAgent -Identity \"PellaLorReceive\"", added);
				Assert.Contains("disable-transportagent -Identity \"PellaLorRouting\" -Confirm $false", removed);
				Assert.Contains("uninstall-transportagent -Identity \"PellaLorReceive\" -Confirm $false", removed);
			}
		}

		/// <summary>
		/// `/serviceaccount user password domain` checks the account against the directory before it configures the
		/// Exchange server with it: an account of the directory whose password does not bind is refused (exit code 5).
		/// </summary>
		[Fact]
		public void ServiceAccountRefusesAnAccountWhosePasswordTheDirectoryDoesNotTake()
		{
			using (LdapServer directory = new LdapServer(Directory + LdapServer.User(new System.Guid("61616161-6262-6363-6464-656566666767"), "svc", "Service", "Account", "svc@corp.test")))
			using (ExchangeToolsInstallation installation = Installation(directory))
			{
				// the company's address, as the installer writes it into the installation's registry
				string key = Path.Combine(installation.Installation.Registry, "LocalMachine", "software", "pellalor enterprise", "exchange", "installation");
				System.IO.Directory.CreateDirectory(key);
				File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"CompanyEmail\" type=\"string\">admin@corp.test</value></values>");
				string output;

				Assert.Equal(5, installation.Run("ExchangeIntegrationManagerConsole", out output, "/serviceaccount", "svc", "wrong", "corp"));
			}
		}

		/// <summary>
		/// `/v3update user password domain key`, as the installer of the edition's third version runs it over an older
		/// installation: the account arrives encrypted with the key given (after the console's placeholder prefix), as the
		/// installer encrypts it, and is taken, decrypted, through the path of /serviceaccount: the account is found in the
		/// directory (a name decrypted wrongly would be created, 3), its password is refused (5).
		/// </summary>
		[Fact]
		public void V3UpdateDecryptsTheAccountAndChecksItAgainstTheDirectory()
		{
			using (LdapServer directory = new LdapServer(Directory + LdapServer.User(new System.Guid("61616161-6262-6363-6464-656566666767"), "svc", "Service", "Account", "svc@corp.test")))
			using (ExchangeToolsInstallation installation = Installation(directory))
			{
				string key = "0123456789abcdef";
				string password = "<PASSWORD_PREFIX>" + key;
				string output;

				Assert.Equal(5, installation.Run("ExchangeIntegrationManagerConsole", out output, "/v3update", Encrypt("svc", password), Encrypt("wrong", password),
					Encrypt("corp", password), PellaLor.Common.Conversion.ConvertStringToHexString(key)));
				Assert.Contains("SEM v3 update", installation.Logs("ExchangeIntegrator"));
			}
		}

		/// <summary>
		/// This machine's Exchange server, asked for by several threads at once while the directory's servers are still to
		/// be read (as the service's threads ask once the list has expired or been cleared): each thread reads the list in
		/// its turn and gets its answer; none waits for ever on the lock of another.
		/// </summary>
		[Fact]
		public void ThreadsAskingForThisMachinesServerAtOnceAllGetAnAnswer()
		{
			using (PellaLor.Exchange.Platform.Exchange.Server.ServerDirectory serverDirectory = new PellaLor.Exchange.Platform.Exchange.Server.ServerDirectory())
			{
				Thread[] threads = new Thread[8];
				Barrier start = new Barrier(threads.Length);
				for (int i = 0; i != threads.Length; i++)
				{
					threads[i] = new Thread(() =>
					{
						try
						{
							start.SignalAndWait();
							for (int round = 0; round != 20; round++)
							{
								serverDirectory.ClearCache();
								GC.KeepAlive(serverDirectory.LocalExchangeServer);
							}
						}
						catch (Exception)
						{
						}
					});
					threads[i].IsBackground = true;
					threads[i].Start();
				}
				DateTime end = DateTime.Now.AddMinutes(1);
				foreach (Thread thread in threads)
					Assert.True(thread.Join(end - DateTime.Now > TimeSpan.Zero ? end - DateTime.Now : TimeSpan.Zero), "a thread still waits for the server list");
			}
		}

		/// <summary>A text encrypted as the installer hands it to /v3update (hexadecimal).</summary>
		private static string Encrypt(string text, string password)
		{
			using (System.Security.Cryptography.PasswordDeriveBytes derived = new System.Security.Cryptography.PasswordDeriveBytes(password, System.Text.Encoding.ASCII.GetBytes(password.Length.ToString())))
			using (System.Security.Cryptography.RijndaelManaged rijndael = new System.Security.Cryptography.RijndaelManaged())
			using (System.Security.Cryptography.ICryptoTransform encryptor = rijndael.CreateEncryptor(derived.GetBytes(32), derived.GetBytes(16)))
			{
				byte[] plain = System.Text.Encoding.Unicode.GetBytes(text);
				return PellaLor.Common.Conversion.ConvertToHexString(encryptor.TransformFinalBlock(plain, 0, plain.Length));
			}
		}

		/// <summary>
		/// An installation whose store names the directory server, whose logs are on and whose configuration file forces
		/// EX1 as this machine's Exchange server.
		/// </summary>
		internal static ExchangeToolsInstallation Installation(LdapServer directory)
		{
			ExchangeToolsInstallation installation = new ExchangeToolsInstallation();
			installation.SetDirectoryServer(directory.Server);
			File.WriteAllText(installation.SharedConfiguration, "<?xml version=\"1.0\"?><Root><LogSettings><ExceptionLog><Enabled>True</Enabled><LogType>8</LogType><LogLevel>0</LogLevel></ExceptionLog>"
				+ "<ActivityLog><Enabled>true</Enabled><Activities>4294967295</Activities></ActivityLog></LogSettings>"
				+ "<UserDirectory /><Exchange><Servers><Server><DirectorySettings><name>EX1</name><Forced>True</Forced></DirectorySettings></Server></Servers></Exchange></Root>");
			return installation;
		}
	}
}
