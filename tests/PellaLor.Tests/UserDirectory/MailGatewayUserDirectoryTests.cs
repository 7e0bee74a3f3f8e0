using System;
using PellaLor.Common.Data;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.MailGateway.UserDirectory;
using PellaLor.MailGateway.UserDirectory.DatabaseDirectory;
using Xunit;

namespace PellaLor.Tests.UserDirectory
{
	/// <summary>
	/// The gateway's user directories as its engine reads them: the service, started from its installation, takes a
	/// mail for a mailbox of its directory and refuses one for an unknown mailbox of a domain that rejects unknown
	/// recipients.
	/// </summary>
	[Collection("Process state")]
	public class MailGatewayUserDirectoryTests
	{
		[Fact]
		public void TheDatabaseDirectoryGivesTheGatewayTheMailboxesStoredInItsDatabase()
		{
			using (GatewayService gateway = new GatewayService(new string[] { "local.test" }, string.Empty, dataManager =>
			{
				new DomainDirectory().AddDomain(new Domain(Guid.NewGuid(), "local.test", DomainTypeEnum.RejectUnknownRecipients, Guid.Empty, DateTime.MinValue, false, false, false, Guid.Empty));
				ClusterAwareDataList<IMailGatewayDatabaseUser> users = new ClusterAwareDataList<IMailGatewayDatabaseUser>(1, "test");
				users.Add(new MailGatewayDatabaseUser(Guid.NewGuid(), "alice", "Alice Smith", "secret", "alice@local.test", new string[] { "a.smith@local.test" },
					PluginUsergroupConstants.DEFAULT_USERGROUPID, UserStateEnum.FilterEnabled, UserTypeEnum.NormalUser, Guid.Empty, Guid.Empty, 1033, SecurityTypeEnum.Normal));
				dataManager.SetUserInformation(users, false);
			}))
			using (SmtpSession smtp = gateway.Connect())
			{
				Assert.StartsWith("250", smtp.Command("HELO sender.test"));
				Assert.StartsWith("250", smtp.Command("MAIL FROM:<someone@sender.test>"));
				Assert.StartsWith("250", smtp.Command("RCPT TO:<a.smith@local.test>"));
				Assert.StartsWith("550", smtp.Command("RCPT TO:<nobody@local.test>"));
			}
		}
	}
}
