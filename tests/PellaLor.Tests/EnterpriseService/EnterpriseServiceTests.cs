using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using PellaLor.Tests.UserDirectory;
using Xunit;

namespace PellaLor.Tests.EnterpriseService
{
	public class EnterpriseServiceTests
	{
		/// <summary>
		/// The service PellaLor.exe under mono-service: its engine, not in limbo, loads the directory, the mail-server
		/// connector and the user groups its settings name and starts them (the connector's remoting server answers, the
		/// database is made); the licence sign-in goes to the licence server, which refuses it, and the service runs on
		/// with no product key, as the licence's code leaves it until its failures add up.
		/// </summary>
		[Fact]
		public void TheServiceStartsItsPluginsAndItsLicenceSignInIsRefused()
		{
			using (LdapServer directory = new LdapServer(LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")))
			using (EnterpriseInstallation installation = new EnterpriseInstallation(directory.Server))
			{
				installation.Start();

				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.RemotingPort)), "the connector's remoting server does not answer: " + installation.ExceptionLog);
				Assert.True(EnterpriseInstallation.WaitFor(() => installation.Refused.Any(line => line.Contains("SignIn"))), "no sign-in reached the licence server: " + installation.ExceptionLog);
				Assert.True(File.Exists(Path.Combine(installation.Root, "db/SQLite/sem.dat")));
				Assert.False(installation.Service.HasExited);
				Assert.DoesNotContain("PellaLor failed to start", installation.ExceptionLog);
				Assert.False(Directory.Exists(Path.Combine(installation.Root, "registry/LocalMachine/software/pellalor/enterprise/licensing")) &&
					File.Exists(Path.Combine(installation.Root, "registry/LocalMachine/software/pellalor/enterprise/licensing/values.xml")));
			}
		}

		/// <summary>
		/// The service past its first minutes: a minute after its start the connector's toolbar timer prepares the users'
		/// toolbars, whose item paths come from the configuration of the Exchange server (ServerConfiguration, read through
		/// CDO for the server the installation names); the service still answers a mail handed to its connector after its
		/// third minute. (This test waits that long.)
		/// </summary>
		[Fact]
		public void TheServiceStillAnswersMailsPastItsThirdMinute()
		{
			using (LdapServer directory = new LdapServer(LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")))
			using (EnterpriseInstallation installation = new EnterpriseInstallation(directory.Server))
			{
				installation.Start();
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.RemotingPort)), installation.ExceptionLog);

				Assert.False(installation.Service.WaitForExit(190000), "the service ended: " + installation.ExceptionLog);
				string[] answers = EnterpriseInstallation.Probe(installation.BinPath, false).HandToConnector("tcp://127.0.0.1:" + installation.RemotingPort + "/PellaLorExServer", "<m3@example.test>",
					"Message-ID: <m3@example.test>\r\nFrom: bob@example.test\r\nTo: alice@corp.test\r\nSubject: Later\r\n\r\nStill there?\r\n", installation.Root, "bob@example.test", new string[] { "alice@corp.test" });
				Assert.Equal(new string[] { "1", "" }, answers);
				Assert.DoesNotContain("ServerConfiguration", installation.ExceptionLog);
			}
		}

		/// <summary>
		/// A mail to a user of the directory, handed to the service's connector (PellaLorExServer) over remoting as 023's SMTP
		/// sink hands it: the check finds a local recipient, the engine runs the mail through the filters of his user
		/// group (each counts it in his statistics) and its answer comes back: none for a mail that no filter blocks, the
		/// mail that takes its place for one that a filter blocks (the general filter's size limit).
		/// </summary>
		[Fact]
		public void AMailHandedToTheConnectorRunsThroughTheUsersFiltersAndTheVerdictComesBack()
		{
			Guid alice = new Guid("61616161-6262-6363-6464-656566666767");
			using (LdapServer directory = new LdapServer(LdapServer.User(alice, "alice", "Alice", "Smith", "alice@corp.test")))
			using (EnterpriseInstallation installation = new EnterpriseInstallation(directory.Server))
			{
				installation.Start();
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.RemotingPort)), installation.ExceptionLog);

				EnterpriseDataProbe sink = EnterpriseInstallation.Probe(installation.BinPath, false);
				string mail = "Message-ID: <m1@example.test>\r\nFrom: bob@example.test\r\nTo: alice@corp.test\r\nSubject: Lunch\r\n\r\nAt noon?\r\n";
				string[] answers = sink.HandToConnector("tcp://127.0.0.1:" + installation.RemotingPort + "/PellaLorExServer", "<m1@example.test>", mail,
					installation.Root, "bob@example.test", new string[] { "alice@corp.test" });

				Assert.Equal(new string[] { "1", "" }, answers);

				// the general filter (024) of the default user group blocks mail above 250 KB: the answer replaces the mail
				string large = "Message-ID: <m2@example.test>\r\nFrom: bob@example.test\r\nTo: alice@corp.test\r\nSubject: Photos\r\n\r\n" +
					string.Join("\r\n", Enumerable.Repeat(new string('x', 998), 300)) + "\r\n";
				answers = sink.HandToConnector("tcp://127.0.0.1:" + installation.RemotingPort + "/PellaLorExServer", "<m2@example.test>", large,
					installation.Root, "bob@example.test", new string[] { "alice@corp.test" });
				Assert.Equal("1", answers[0]);
				Assert.Contains("Subject: Photos", answers[1]);
				using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Path.Combine(installation.Root, "db/SQLite/sem.dat") + ";Version=3;"))
				{
					connection.Open();
					using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(DISTINCT filterGUID) FROM Statistic WHERE uniqueID=@user AND processed > 0", connection))
					{
						command.Parameters.Add(new SQLiteParameter("@user", alice.ToString("D")));
						Assert.True(Convert.ToInt32(command.ExecuteScalar()) >= 1, installation.ExceptionLog);
					}
				}
			}
		}
	}
}
