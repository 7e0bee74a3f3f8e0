using System;
using System.Collections.Generic;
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

		/// <summary>
		/// A mail-enabled group of the directory is a security group when its groupType has the security-enabled bit
		/// (0x80000000), else a distribution group.
		/// </summary>
		[Fact]
		public void TheActiveDirectoryDirectoryTypesAGroupByTheSecurityBitOfItsGroupType()
		{
			using (LdapServer directory = new LdapServer(
				LdapServer.Group(new Guid("41424344-4546-4748-494a-4b4c4d4e4f50"), "staff", "staff@corp.test", unchecked((int)0x80000002)) +
				LdapServer.Group(new Guid("51525354-5556-5758-595a-5b5c5d5e5f60"), "newsletter", "newsletter@corp.test", 2)))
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
					Assert.StartsWith("250", smtp.Command("RCPT TO:<staff@corp.test>"));
				}

				List<object[]> stored = gateway.Query("SELECT username, userType FROM Users ORDER BY username;");
				Assert.Equal(2, stored.Count);
				Assert.Equal("newsletter", stored[0][0]);
				Assert.Equal((long)UserTypeEnum.DistributionGroup, Convert.ToInt64(stored[0][1]));
				Assert.Equal("staff", stored[1][0]);
				Assert.Equal((long)UserTypeEnum.SecurityGroup, Convert.ToInt64(stored[1][1]));
			}
		}
	}
}
