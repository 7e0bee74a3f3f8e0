using System;
using PellaLor.Common.Data;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.MailGateway.UserDirectory;
using PellaLor.MailGateway.UserDirectory.ActiveDirectory;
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
				new DomainDirectory().AddDomain(new Domain(Guid.NewGuid(), "local.test", DomainTypeEnum.RejectUnknownRecipients, Guid.Empty, DateTime.MinValue, false, false, false, PluginUsergroupConstants.DEFAULT_USERGROUPID));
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

		[Fact]
		public void TheActiveDirectoryDirectoryGivesTheGatewayTheMailboxesOfTheDirectory()
		{
			Guid carol = new Guid("31323334-3536-3738-3940-414243444546");
			Guid systemMailbox = new Guid("61626364-6566-6768-6970-717273747576");
			using (LdapServer directory = new LdapServer(
				LdapServer.User(carol, "carol", "Carol", "Jones", "carol@corp.test", "smtp:c.jones@corp.test", "X400:c=US;a= ;p=Corp;o=Exchange;s=Jones;") +
				// a mailbox of the system, which the gateway leaves out
				LdapServer.User(systemMailbox, "SystemMailbox{1f05a927}", "SystemMailbox{1f05a927}", "Store", "systemmailbox{1f05a927}@corp.test")))
			using (GatewayService gateway = new GatewayService(new string[] { "corp.test" }, "<UserDirectory><Type>2</Type></UserDirectory>", dataManager =>
			{
				new DomainDirectory().AddDomain(new Domain(Guid.NewGuid(), "corp.test", DomainTypeEnum.RejectUnknownRecipients, Guid.Empty, DateTime.MinValue, false, false, false, PluginUsergroupConstants.DEFAULT_USERGROUPID));
				MailGatewayActiveDirectoryUserDirectorySettings settings = new MailGatewayActiveDirectoryUserDirectorySettings();
				settings.AutoDetectSettings = false;
				settings.LookupTrustedDomains = false;
				settings.Server = directory.Server;
				dataManager.SetConfigurationValue(@"UserDirectory\ActiveDirectory", "Settings", settings);
			}))
			{
				using (SmtpSession smtp = gateway.Connect())
				{
					Assert.StartsWith("250", smtp.Command("HELO sender.test"));
					Assert.StartsWith("250", smtp.Command("MAIL FROM:<someone@sender.test>"));
					Assert.StartsWith("250", smtp.Command("RCPT TO:<c.jones@corp.test>"));
					Assert.StartsWith("250", smtp.Command("RCPT TO:<Carol@corp.test>"));
					Assert.StartsWith("550", smtp.Command("RCPT TO:<systemmailbox{1f05a927}@corp.test>"));
					Assert.StartsWith("550", smtp.Command("RCPT TO:<nobody@corp.test>"));
				}

				// the directory's users are stored as the gateway's users, of the default usergroup whose criteria take the domain
				object[] stored = Assert.Single(gateway.Query("SELECT uniqueID, usergroupID, username FROM Users;"));
				Assert.Equal(carol, new Guid((string)stored[0]));
				Assert.Equal(PluginUsergroupConstants.DEFAULT_USERGROUPID, new Guid((string)stored[1]));
				Assert.Equal("carol", stored[2]);
			}
		}
	}
}
