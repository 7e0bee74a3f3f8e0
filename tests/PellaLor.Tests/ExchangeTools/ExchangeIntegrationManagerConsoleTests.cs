using System.IO;
using PellaLor.Tests.UserDirectory;
using Xunit;

namespace PellaLor.Tests.ExchangeTools
{
	/// <summary>
	/// The Exchange integration manager's console (`SFService.exe StartApplication ExchangeIntegrationManagerConsole
	/// PellaLor.Exchange.dll /addintegration`), as the edition's installer runs it, in an installation whose store names the
	/// directory server of the test (slapd), whose configuration holds the organisation's Exchange 2016 server EX1, and whose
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
			"serialNumber: Version 15.1 (Build 30.0)\nlegacyExchangeDN: /o=Corp/ou=Exchange Administrative Group/cn=Configuration/cn=Servers/cn=EX1\n" +
			"distinguishedName: CN=EX1,CN=Servers," + Organisation + "\n\n";

		/// <summary>
		/// `/addintegration` and `/removeintegration` find this machine's Exchange server in the directory and hand its
		/// integration (the transport agents, installed and removed through the Exchange Management Shell) to the transport
		/// registration provider that the edition's settings name. That provider (060's TransportRegistrationProvider) is not
		/// in the build yet (issue 16): the settings name none, so both end there: the addition fails (exit code 1), the removal, which then finds the server not integrated,
		/// succeeds (0).
		/// </summary>
		[Fact]
		public void AddAndRemoveIntegrationHandThisMachinesExchangeServerToTheTransportRegistrationProvider()
		{
			using (LdapServer directory = new LdapServer(Directory))
			using (ExchangeToolsInstallation installation = Installation(directory))
			{
				string output;

				Assert.Equal(1, installation.Run("ExchangeIntegrationManagerConsole", out output, "/addintegration"));
				string addLog = installation.Logs("ExchangeIntegrator");
				Assert.Equal(0, installation.Run("ExchangeIntegrationManagerConsole", out output, "/removeintegration"));
				string removeLog = installation.Logs("ExchangeIntegrator").Substring(addLog.Length);

				// the directory's Exchange 2016 server, this machine's by the configuration file
				Assert.Contains("Name :: EX1", addLog);
				Assert.Contains("ExchangeVersion :: Exchange2016", addLog);
				Assert.Contains("AddIntegration() ; success = False", addLog);
				// (the removal counts as done: the server's integration status, which the provider gives, is not integrated)
				Assert.Contains("RemoveIntegration() ; success = True", removeLog);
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
				+ "<Exchange><Servers><Server><DirectorySettings><name>EX1</name><Forced>True</Forced></DirectorySettings></Server></Servers></Exchange></Root>");
			return installation;
		}
	}
}
