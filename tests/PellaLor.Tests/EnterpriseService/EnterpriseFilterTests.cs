using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using PellaLor.Tests.UserDirectory;
using Xunit;

namespace PellaLor.Tests.EnterpriseService
{
	/// <summary>
	/// The filters of the default user group decide on mails handed to the service's connector over remoting, as 023's
	/// SMTP sink hands them, with the settings the test stores for the group before the service starts.
	/// </summary>
	[Collection("Process state")]
	public class EnterpriseFilterTests
	{
		private static readonly Guid Alice = new Guid("61616161-6262-6363-6464-656566666767");

		/// <summary>
		/// The sender filter (030) blocks a sender of its global black list (the answer is the mail with its header) and
		/// lets one of its global white list through, which ends the run before the general filter's size limit.
		/// </summary>
		[Fact]
		public void TheSenderFilterBlocksASenderOfItsBlackListAndLetsOneOfItsWhiteListThrough()
		{
			using (LdapServer directory = new LdapServer(LdapServer.User(Alice, "alice", "Alice", "Smith", "alice@corp.test")))
			using (EnterpriseInstallation installation = new EnterpriseInstallation(directory.Server))
			{
				Configure(installation, probe => probe.SetFilterSettings(-1, "{6A87ADB0-C5AD-48CF-963D-C14F71732C5F}", new string[] { "GWLE", "GWLD", "GBLE", "GBLD", "LockDown", "IgnoreInternalEmails" },
					new string[] { "friend@example.test", "", "spammer@example.test", "", "False", "True" }));
				installation.Start();
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.RemotingPort)), installation.ExceptionLog);

				string[] answers = Send(installation, "spammer@example.test", "Offer", "Buy now.");
				Assert.Equal("1", answers[0]);
				Assert.Contains("X-SEM-SENDERFILTER: GlobalBlackListEmailFound", answers[1]);

				answers = Send(installation, "friend@example.test", "Photos", string.Join("\r\n", Enumerable.Repeat(new string('x', 998), 300)));
				Assert.Equal(new string[] { "1", "" }, answers);
				Assert.Equal(1, Statistics(installation, "6f90b3a8-d3a2-4a69-9adf-103910ea4b27", "blocked"));
				Assert.Equal(1, Statistics(installation, "6f90b3a8-d3a2-4a69-9adf-103910ea4b27", "ignored"));
			}
		}

		/// <summary>
		/// With its lock-down on, the sender filter (030) lets a mail through whose From is on no list but whose Reply-To is
		/// on its global white list, and blocks one whose addresses are on no list.
		/// </summary>
		[Fact]
		public void InLockDownTheSenderFilterLetsThroughAMailWithAWhiteListedAddressAfterItsFrom()
		{
			using (LdapServer directory = new LdapServer(LdapServer.User(Alice, "alice", "Alice", "Smith", "alice@corp.test")))
			using (EnterpriseInstallation installation = new EnterpriseInstallation(directory.Server))
			{
				Configure(installation, probe => probe.SetFilterSettings(-1, "{6A87ADB0-C5AD-48CF-963D-C14F71732C5F}", new string[] { "GWLE", "GWLD", "GBLE", "GBLD", "LockDown", "IgnoreInternalEmails" },
					new string[] { "friend@example.test", "", "", "", "True", "True" }));
				installation.Start();
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.RemotingPort)), installation.ExceptionLog);

				Assert.Equal(new string[] { "1", "" }, Send(installation, "stranger@example.test", "Photos", "Here they are.", headers: "Reply-To: friend@example.test\r\n"));
				Assert.Contains("X-SEM-SENDERFILTER: LockDownEnabled", Send(installation, "stranger@example.test", "Offer", "Buy now.")[1]);
			}
		}

		/// <summary>
		/// The trusted sender filter (033), on for all users, lets a sender it has learned more often than its settings ask,
		/// and longer ago than its standby time, through before the general filter's size limit.
		/// </summary>
		[Fact]
		public void TheTrustedSenderFilterLetsASenderItHasLearnedThrough()
		{
			using (LdapServer directory = new LdapServer(LdapServer.User(Alice, "alice", "Alice", "Smith", "alice@corp.test")))
			using (EnterpriseInstallation installation = new EnterpriseInstallation(directory.Server))
			{
				Configure(installation, probe => probe.SetFilterSettings(-1, "{C8D043F0-9B95-4556-9DFB-C7371EC947A4}", new string[] { "filterEnableStatus", "noEmailsBeforeTrust", "standbyMinutes" },
					new string[] { "2", "1", "0" }));
				Configure(installation, probe => probe.LearnTrustedSender("carol@example.test", DateTime.Now.AddHours(-1)));
				installation.Start();
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.RemotingPort)), installation.ExceptionLog);

				string[] answers = Send(installation, "carol@example.test", "Photos", string.Join("\r\n", Enumerable.Repeat(new string('x', 998), 300)));
				Assert.Equal(new string[] { "1", "" }, answers);
				Assert.Equal(1, Statistics(installation, "b5913849-9333-4b35-8bc0-52d04ce19dd1", "ignored"));
			}
		}

		/// <summary>
		/// The language filter (026) of a group that lets all languages through but German blocks a German mail (the
		/// stand-in engine finds its language) and lets an English one through; a user whose own settings block all
		/// languages but German has the English mail blocked and the German one let through.
		/// </summary>
		[Fact]
		public void TheLanguageFilterBlocksTheLanguagesItsSettingsBlock()
		{
			Guid dave = new Guid("64646464-6262-6363-6464-656566666767");
			using (LdapServer directory = new LdapServer(LdapServer.User(Alice, "alice", "Alice", "Smith", "alice@corp.test") + LdapServer.User(dave, "dave", "Dave", "Jones", "dave@corp.test")))
			using (EnterpriseInstallation installation = new EnterpriseInstallation(directory.Server))
			{
				// blocktype 1: all languages pass but those listed; Dave's MODE 0: all are blocked but those listed
				Configure(installation, probe => probe.SetFilterSettings(-1, "{7505D15D-07D7-4860-A95D-98E8E7BFA5AA}", new string[] { "blocktype", "lcid", "mailProcessType", "mailMaxSize", "threshold" },
					new string[] { "1", "1031", "0", "100", "60" }));
				Configure(installation, probe => probe.SetUserSettings(dave.ToString("D"), "4dc71038-18b1-4b1d-a656-f5e83bb555ba", new string[] { "MODE", "LCIDS" }, new string[] { "0", "1031" }));
				installation.Start();
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.RemotingPort)), installation.ExceptionLog);
				const string german = "Der Termin ist morgen und wir haben die Unterlagen nicht, aber das ist nicht so schlimm. Ich bin auch nicht da, weil ich mit dem Zug fahre.";
				const string english = "The meeting is tomorrow and we have the papers with the report, but that is not so bad. I will be there in the morning.";

				string[] answers = Send(installation, "bob@example.test", "Termin", german);
				Assert.Equal("1", answers[0]);
				Assert.Contains("Subject: Termin", answers[1]);
				Assert.Equal(new string[] { "1", "" }, Send(installation, "bob@example.test", "Meeting", english));
				Assert.Equal(1, Statistics(installation, "4dc71038-18b1-4b1d-a656-f5e83bb555ba", "blocked"));

				Assert.Contains("Subject: Meeting", Send(installation, "bob@example.test", "Meeting", english, "dave@corp.test")[1]);
				Assert.Equal(new string[] { "1", "" }, Send(installation, "bob@example.test", "Termin", german, "dave@corp.test"));
			}
		}

		/// <summary>
		/// Without a licence the service has no community account and no antivirus key: the community filter (021) sees
		/// the mail and gives no verdict, and the antivirus filter (020), though its engine is there, stays off (its use
		/// state "AVTP" is set only by an antivirus key from the licence server), so the EICAR test mail goes through.
		/// </summary>
		[Fact]
		public void WithoutALicenceTheCommunityFilterGivesNoVerdictAndTheAntivirusStaysOff()
		{
			using (LdapServer directory = new LdapServer(LdapServer.User(Alice, "alice", "Alice", "Smith", "alice@corp.test")))
			using (EnterpriseInstallation installation = new EnterpriseInstallation(directory.Server))
			{
				Directory.CreateDirectory(Path.Combine(installation.Root, "db/AVDefinitions"));
				installation.Start();
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.RemotingPort)), installation.ExceptionLog);

				string[] answers = Send(installation, "bob@example.test", "Test", "X5O!P%@AP[4\\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*");

				Assert.Equal(new string[] { "1", "" }, answers);
				Assert.Equal(1, Statistics(installation, "1b712b77-dd83-433c-80c5-87990e6cce25", "processed"));
				Assert.Equal(0, Statistics(installation, "1b712b77-dd83-433c-80c5-87990e6cce25", "blocked"));
				Assert.Equal(0, Statistics(installation, "c020d21d-b871-4940-9975-1caa75c9f36d", "processed"));
			}
		}

		/// <summary>Stores settings in the installation's database before the service starts, through the probe's work.</summary>
		private static void Configure(EnterpriseInstallation installation, Action<EnterpriseDataProbe> work)
		{
			string registry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
			try
			{
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(installation.Root, "registry"));
				work(EnterpriseInstallation.Probe(installation.BinPath, true));
			}
			finally
			{
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
			}
		}

		/// <summary>A mail from the sender to alice (or another), with the headers given, handed to the connector: the SMTP check's answer and the verdict's.</summary>
		private static string[] Send(EnterpriseInstallation installation, string from, string subject, string body, string to = "alice@corp.test", string headers = "")
		{
			string messageID = "<" + Guid.NewGuid().ToString("N") + "@example.test>";
			string mail = "Message-ID: " + messageID + "\r\nFrom: " + from + "\r\nTo: " + to + "\r\nSubject: " + subject + "\r\n" + headers + "\r\n" + body + "\r\n";
			return EnterpriseInstallation.Probe(installation.BinPath, false).HandToConnector("tcp://127.0.0.1:" + installation.RemotingPort + "/PellaLorExServer",
				messageID, mail, installation.Root, from, new string[] { to });
		}

		/// <summary>Alice's count of the kind given (processed, blocked, ignored) for the filter.</summary>
		private static long Statistics(EnterpriseInstallation installation, string filterGuid, string column)
		{
			using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Path.Combine(installation.Root, "db/SQLite/sem.dat") + ";Version=3;"))
			using (SQLiteCommand command = new SQLiteCommand("SELECT TOTAL(" + column + ") FROM Statistic WHERE uniqueID=@user AND filterGUID=@filter", connection))
			{
				connection.Open();
				command.Parameters.Add(new SQLiteParameter("@user", Alice.ToString("D")));
				command.Parameters.Add(new SQLiteParameter("@filter", filterGuid));
				return Convert.ToInt64(command.ExecuteScalar());
			}
		}
	}
}
