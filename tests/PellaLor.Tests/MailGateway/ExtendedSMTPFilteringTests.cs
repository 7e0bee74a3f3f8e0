using System;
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
		public void TheDictionaryAttackGuardAnswersKnownAndUnknownRecipientsAlikeAndBouncesTheUnknownOnesAfterwards()
		{
			using (GatewayService gateway = new GatewayService(new string[] { "guarded.test", "sender.test" }, string.Empty, dataManager =>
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

					// the guard does not tell a dictionary attack which addresses exist: both recipients are taken, and so is
					// the mail
					Assert.StartsWith("250", smtp.Command("MAIL FROM:<someone@sender.test>"));
					Assert.Equal("250 OK", smtp.Command("RCPT TO:<bob@guarded.test>"));
					Assert.Equal("250 OK", smtp.Command("RCPT TO:<nobody@guarded.test>"));
					Assert.StartsWith("354", smtp.Command("DATA"));
					Assert.StartsWith("250", smtp.Command(Mail("probe")));
				}

				// the known recipient gets the mail, and the sender a non-delivery report of the unknown one
				string[] mails = gateway.WaitForMails(2);
				string delivered = Assert.Single(mails, mail => mail.Contains("X-Envelope-To: bob@guarded.test\r\n"));
				Assert.Contains("Subject: probe\r\n", delivered);
				string report = Assert.Single(mails, mail => mail.StartsWith("X-Envelope-From: \r\nX-Envelope-To: someone@sender.test\r\n", StringComparison.Ordinal));
				Assert.Contains("nobody@guarded.test", report);
			}
		}

		private static string Mail(string subject)
		{
			return "From: someone@sender.test\r\nTo: bob@guarded.test\r\nSubject: " + subject + "\r\nMessage-ID: <" + subject + "@sender.test>\r\n\r\nHello Bob.\r\n.";
		}
	}
}
