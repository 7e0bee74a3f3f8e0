using System;
using System.IO;
using System.Linq;
using PellaLor.Tests.UserDirectory;
using Xunit;

namespace PellaLor.Tests.EnterpriseService
{
	/// <summary>The older line's Exchange connectors on their stand-ins.</summary>
	[Collection("Process state")]
	public class EnterpriseExchangeTests
	{
		/// <summary>
		/// 053's routing agent SFExAgent, raised by the Exchange transport host stand-in for a mail submitted to a user of the
		/// directory, hands the mail to the service's connector over remoting and applies the verdict: a mail that no filter
		/// blocks goes on as it came, stamped as handled (X-SEM-SMTP 1); one above the general filter's size limit goes on
		/// with the answer the engine puts in its place, stamped as replaced (2); one already stamped is not handed on.
		/// </summary>
		[Fact]
		public void TheTransportAgentHandsASubmittedMailToTheServiceAndAppliesTheVerdict()
		{
			using (LdapServer directory = new LdapServer(LdapServer.User(new Guid("61616161-6262-6363-6464-656566666767"), "alice", "Alice", "Smith", "alice@corp.test")))
			using (EnterpriseInstallation installation = new EnterpriseInstallation(directory.Server))
			{
				installation.Start();
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.RemotingPort)), installation.ExceptionLog);

				string head = "Content-class: urn:content-classes:message\r\nFrom: bob@example.test\r\nTo: alice@corp.test\r\n";
				string clean = installation.Transport("Message-ID: <t1@example.test>\r\n" + head + "Subject: Lunch\r\n\r\nAt noon?\r\n", "bob@example.test", "alice@corp.test");
				Assert.Contains("delivered to alice@corp.test", clean);
				Assert.Contains("X-SEM-SMTP: 1", clean);
				Assert.Contains("At noon?", clean);

				string large = installation.Transport("Message-ID: <t2@example.test>\r\n" + head + "Subject: Photos\r\n\r\n" +
					string.Join("\r\n", Enumerable.Repeat(new string('x', 998), 300)) + "\r\n", "bob@example.test", "alice@corp.test");
				Assert.Contains("delivered to alice@corp.test", large);
				Assert.Contains("X-SEM-SMTP: 2", large);

				// a mail without a Message-ID is given one, under which it is handed on
				string unnamed = installation.Transport(head + "Subject: Lunch\r\n\r\nAt one?\r\n", "bob@example.test", "alice@corp.test");
				Assert.Contains("X-SEM-SMTP: 1", unnamed);
				Assert.Contains("Message-ID: <SEM-", unnamed);

				// a mail that the line has handled already (stamped) goes on untouched, whatever its size
				string stamped = installation.Transport("Message-ID: <t3@example.test>\r\nX-SEM-SMTP: 1\r\n" + head + "Subject: Photos\r\n\r\n" +
					string.Join("\r\n", Enumerable.Repeat(new string('x', 998), 300)) + "\r\n", "bob@example.test", "alice@corp.test");
				Assert.Contains("X-SEM-SMTP: 1", stamped);
				Assert.DoesNotContain("X-SEM-SMTP: 2", stamped);
			}
		}

		/// <summary>
		/// 052's COM+ helper, called as the line's sink registration calls it, runs its shell calls on the Exchange Management
		/// Shell's stand-in: the transport agent installed under the name, assembly and factory that 027 gives and enabled, the
		/// server and the accepted domains read from what the shell holds, the agent disabled and uninstalled.
		/// </summary>
		[Fact]
		public void TheExchange2007HelperInstallsTheAgentThroughTheShell()
		{
			using (EnterpriseInstallation installation = new EnterpriseInstallation("127.0.0.1:1"))
			{
				string journal = Path.Combine(installation.Root, "ExchangeManagementShell.journal");
				File.WriteAllText(journal, "New-ExchangeServer -Name EX1 -OriginatingServer dc1.corp.test -ExchangeVersion \"0.1 (8.0.535.0)\" -ExchangeLegacyDN /o=Corp/cn=EX1 -DistinguishedName \"CN=EX1,DC=corp,DC=test\"\r\n" +
					"New-AcceptedDomain -Name Corp -DomainName corp.test\r\n");
				string agent = Path.Combine(installation.BinPath, "PellaLor.Enterprise.Exchange.v8.Agent.dll");

				string[] answers = EnterpriseInstallation.Probe(installation.BinPath, false).CallExchangeServer2007(journal, "SFExAgent", agent, "PellaLor.Enterprise.Exchange.v8.AntivirusAgentFactory");

				Assert.Equal(new string[] { "True", "True", "dc1.corp.test", "EX1", "1", "corp.test", "True", "" }, answers);
				string[] commands = File.ReadAllLines(journal).Skip(2).ToArray();
				Assert.Equal(new string[] { "install-transportagent", "enable-transportagent", "Get-ExchangeServer", "Get-AcceptedDomain", "Get-StorageGroup", "Get-MailboxDatabase", "Get-PublicFolderDatabase", "disable-transportagent", "uninstall-transportagent" },
					commands.Select(line => line.Split(' ')[0]).ToArray());
				Assert.Contains("-Name \"SFExAgent\"", commands[0]);
				Assert.Contains("-TransportAgentFactory \"PellaLor.Enterprise.Exchange.v8.AntivirusAgentFactory\"", commands[0]);
			}
		}

		/// <summary>
		/// A mail delivered to a user's mailbox, handed to the service's connector as 023's store sink hands it (the sink itself
		/// is raised only by the Exchange store, and its ADO record can't be released on Mono): the connector finds the user
		/// from the item's store address and takes the mail over, the engine runs it through his filters and the actions come
		/// back as the sink reads them.
		/// </summary>
		[Fact]
		public void AMailDeliveredToAMailboxIsHandedToTheServiceAsTheStoreSinkHandsIt()
		{
			Guid alice = new Guid("61616161-6262-6363-6464-656566666767");
			using (LdapServer directory = new LdapServer(LdapServer.User(alice, "alice", "Alice", "Smith", "alice@corp.test")))
			using (EnterpriseInstallation installation = new EnterpriseInstallation(directory.Server))
			{
				installation.Start();
				Assert.True(EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(installation.RemotingPort)), installation.ExceptionLog);

				EnterpriseDataProbe sink = EnterpriseInstallation.Probe(installation.BinPath, false);
				string[] answers = sink.HandToStoreSink("tcp://127.0.0.1:" + installation.RemotingPort + "/PellaLorExServer", "file://./backofficestorage/corp.test/MBX/alice/Inbox/Lunch.EML",
					"<s1@example.test>", "Message-ID: <s1@example.test>\r\nFrom: bob@example.test\r\nTo: alice@corp.test\r\nSubject: Lunch\r\n\r\nAt noon?\r\n", installation.Root);
				string[] large = sink.HandToStoreSink("tcp://127.0.0.1:" + installation.RemotingPort + "/PellaLorExServer", "file://./backofficestorage/corp.test/MBX/alice/Inbox/Photos.EML",
					"<s2@example.test>", "Message-ID: <s2@example.test>\r\nFrom: bob@example.test\r\nTo: alice@corp.test\r\nSubject: Photos\r\n\r\n" + string.Join("\r\n", Enumerable.Repeat(new string('x', 998), 300)) + "\r\n", installation.Root);

				// the check names the user the store address gives and takes the mail over (to be saved); a mail that no filter
				// blocks stays as delivered (no answer), one above the general filter's size limit is blocked and its subject marked
				Assert.Equal(new string[] { alice.ToString("D") + "||1", null }, answers);
				Assert.Equal(alice.ToString("D") + "||1", large[0]);
				Assert.StartsWith("processresult|block||subject|", large[1]);
				Assert.EndsWith("Photos|", large[1]);
			}
		}
	}
}
