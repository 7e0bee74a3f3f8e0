using System;
using System.Linq;
using PellaLor.Tests.UserDirectory;
using Xunit;

namespace PellaLor.Tests.EnterpriseService
{
	/// <summary>The older line's Exchange connectors on their stand-ins, with the service running.</summary>
	public class EnterpriseExchangeTests
	{
		/// <summary>
		/// 053's routing agent SFExAgent, raised by the Exchange transport host stand-in for a mail submitted to a user of the
		/// directory, hands the mail to the service's connector over remoting and applies the verdict: a mail that no filter
		/// blocks goes on as it came, stamped as handled (X-SEM-SMTP 1); one above the general filter's size limit goes on
		/// with the answer the engine puts in its place, stamped as replaced (2).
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
			}
		}
	}
}
