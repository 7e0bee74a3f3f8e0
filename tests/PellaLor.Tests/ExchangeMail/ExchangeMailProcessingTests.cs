using System;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Policy.Settings;
using PellaLor.Tests.ExchangeTools;
using PellaLor.Tests.UserDirectory;
using Xunit;

using InboundSenderFilter = PellaLor.Common.Policy.Filter.Sender.Inbound.SenderFilter;
using InboundMoveToFolderPolicyAction = PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Inbound.MoveToFolderPolicyAction;

namespace PellaLor.Tests.ExchangeMail
{
	/// <summary>
	/// The Exchange edition's mail processing behind the licence login (see <see cref="ExchangeMailInstallation"/>): a
	/// mail that the transport agents hand to the engine over its IPC, as the Exchange transport service runs them (its
	/// stand-in), is run through the recipient's policy, whose inbound sender filter blocks the senders of spam.test and
	/// whose block action moves what it blocks to a folder of the recipient's mailbox, through Exchange Web Services (the
	/// stand-in's store of mailboxes).
	/// </summary>
	[Collection("Process state")]
	public class ExchangeMailProcessingTests
	{
		private const string Mailbox = "alice@corp.test";
		private static readonly Guid MailboxID = new Guid("61616161-6262-6363-6464-656566666767");

		static ExchangeMailProcessingTests()
		{
			ExchangeToolsInstallation.FindTheEdition();
		}

		private static LdapServer Directory()
		{
			return new LdapServer(ExchangeIntegrationManagerConsoleTests.Directory + LdapServer.User(MailboxID, "alice", "Alice", "Smith", Mailbox));
		}

		private static string Mail(string from, string subject)
		{
			return "From: " + from + "\r\nTo: " + Mailbox + "\r\nSubject: " + subject + "\r\nMessage-ID: <" + Guid.NewGuid().ToString("N") + "@sender.test>\r\n\r\n" + subject + "!\r\n";
		}

		/// <summary>The policy's sender filter, which blocks spam.test, and its move-to-folder action with the settings given.</summary>
		private static PolicySettings Policy(IPolicyActionSettings moveToFolderSettings)
		{
			SenderFilterSettings senderFilter = new SenderFilterSettings();
			senderFilter.GlobalBlackListDomains = new[] { "spam.test" };
			return ExchangeMailInstallation.Policy(new PolicyMailFilterSettings(InboundSenderFilter.MODULE_GUID, MailFilterLicenseTypeRequiredEnum.SenderFilter, senderFilter),
				new PolicyActionSettings(InboundMoveToFolderPolicyAction.MODULEGUID, PolicyActionTypeEnum.Block, moveToFolderSettings));
		}

		[Fact]
		public void AMailFromABlockedSenderHandedOverIPCIsMovedToThePellaLorFolderOfTheMailbox()
		{
			using (LdapServer directory = Directory())
			using (ExchangeMailInstallation installation = new ExchangeMailInstallation(directory, Mailbox))
			{
				PolicySettings policy = Policy(new PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.MoveToFolderPolicyActionSettings());
				installation.SavePolicy(policy);
				installation.SaveMailbox(MailboxID, Mailbox, policy.PolicyGuid);
				using (installation.BehindLogin())
				{
					string output = installation.Deliver(Mail("offers@spam.test", "Cheap watches"), "offers@spam.test", Mailbox);

					// the filter blocked it; the action made the folder PellaLor beside the Inbox and put the mail in it
					string[] moved = installation.Mails(Mailbox, "PellaLor");
					Assert.True(moved.Length == 1, output + installation.EwsOperations + installation.Logs("ErrorLogs"));
					Assert.Contains("Subject: Cheap watches", moved[0]);
					Assert.Contains("CreateFolder " + Mailbox + "/PellaLor", installation.EwsOperations);
					// and the agents do not deliver it (the mail of its one recipient is deleted)
					Assert.DoesNotContain("delivered to", output);

					// a mail from another sender passes unchanged
					output = installation.Deliver(Mail("friend@good.test", "Lunch"), "friend@good.test", Mailbox);
					Assert.Contains("delivered to " + Mailbox, output);
					Assert.Single(installation.Mails(Mailbox, "PellaLor"));
				}
			}
		}
	}
}
