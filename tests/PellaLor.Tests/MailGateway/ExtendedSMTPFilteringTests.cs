using System;
using System.Linq;
using PellaLor.Common.Data;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.MailGateway.UserDirectory;
using PellaLor.MailGateway.UserDirectory.DatabaseDirectory;
using PellaLor.Tests.UserDirectory;
using Xunit;

namespace PellaLor.Tests.MailGateway
{
	/// <summary>
	/// The gateway's extended SMTP filtering (017 Algorithms/ExtendedSMTPFiltering) as its service runs it.
	/// </summary>
	[Collection("Process state")]
	public class ExtendedSMTPFilteringTests
	{
		[Fact]
		public void TheDictionaryAttackGuardAnswersKnownAndUnknownRecipientsAlikeAndDefersAMailWithAnUnknownOne()
		{
			using (GatewayService gateway = new GatewayService(new string[] { "guarded.test" }, string.Empty, dataManager =>
			{
				// a domain that rejects unknown recipients and guards against dictionary attacks
				new DomainDirectory().AddDomain(new Domain(Guid.NewGuid(), "guarded.test", DomainTypeEnum.RejectUnknownRecipients, Guid.Empty, DateTime.MinValue, false, true, false, Guid.Empty));
				ClusterAwareDataList<IMailGatewayDatabaseUser> users = new ClusterAwareDataList<IMailGatewayDatabaseUser>(1, "test");
				users.Add(new MailGatewayDatabaseUser(Guid.NewGuid(), "bob", "Bob", "secret", "bob@guarded.test", new string[0],
					PluginUsergroupConstants.DEFAULT_USERGROUPID, UserStateEnum.FilterEnabled, UserTypeEnum.NormalUser, Guid.Empty, Guid.Empty, 1033, SecurityTypeEnum.Normal));
				dataManager.SetUserInformation(users, false);
			}))
			{
				using (SmtpSession smtp = gateway.Connect())
				{
					Assert.StartsWith("250", smtp.Command("HELO sender.test"));

					// the guard does not tell a dictionary attack which addresses exist: both recipients are taken,
					// and the mail with the unknown one is deferred as a greylisted one at its end
					Assert.StartsWith("250", smtp.Command("MAIL FROM:<someone@sender.test>"));
					Assert.Equal("250 OK", smtp.Command("RCPT TO:<bob@guarded.test>"));
					Assert.Equal("250 OK", smtp.Command("RCPT TO:<nobody@guarded.test>"));
					Assert.StartsWith("354", smtp.Command("DATA"));
					Assert.Equal("450 Please retry at a later time", smtp.Command(Mail("probe")));
				}
				using (SmtpSession smtp = gateway.Connect())
				{
					// a mail of known recipients only goes through
					Assert.StartsWith("250", smtp.Command("HELO sender.test"));
					Assert.StartsWith("250", smtp.Command("MAIL FROM:<someone@sender.test>"));
					Assert.Equal("250 OK", smtp.Command("RCPT TO:<bob@guarded.test>"));
					Assert.StartsWith("354", smtp.Command("DATA"));
					Assert.StartsWith("250", smtp.Command(Mail("known")));
				}

				string mail = gateway.WaitForMails(1).Single();
				Assert.Contains("Subject: known\r\n", mail);
				Assert.Contains("X-Envelope-To: bob@guarded.test\r\n", mail);
			}
		}

		private static string Mail(string subject)
		{
			return "From: someone@sender.test\r\nTo: bob@guarded.test\r\nSubject: " + subject + "\r\nMessage-ID: <" + subject + "@sender.test>\r\n\r\nHello Bob.\r\n.";
		}
	}
}
