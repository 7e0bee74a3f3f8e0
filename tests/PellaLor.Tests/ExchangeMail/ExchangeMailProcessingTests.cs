using System;
using System.Text.RegularExpressions;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Policy.PolicyAction.Prefix;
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
			return Policy(InboundMoveToFolderPolicyAction.MODULEGUID, moveToFolderSettings);
		}

		/// <summary>The policy's sender filter, which blocks spam.test, and its block action with the settings given.</summary>
		private static PolicySettings Policy(Guid blockAction, IPolicyActionSettings settings)
		{
			SenderFilterSettings senderFilter = new SenderFilterSettings();
			senderFilter.GlobalBlackListDomains = new[] { "spam.test" };
			return ExchangeMailInstallation.Policy(new PolicyMailFilterSettings(InboundSenderFilter.MODULE_GUID, MailFilterLicenseTypeRequiredEnum.SenderFilter, senderFilter),
				new PolicyActionSettings(blockAction, PolicyActionTypeEnum.Block, settings));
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
					// the site lists it among the mailbox's blocked mails (the administration over IPC asks the action, which reads the folder)
					IAdminInteraction administration = IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ClientAdministrationInterface>.GetCurrent(
						() => PellaLor.Common.Configuration.IpcTcpCompressionType, () => PellaLor.Common.Configuration.IpcTcpServerAddress, () => installation.IpcPort);
					try
					{
						QuarantinedEmailInfoList blocked = administration.GetQuarantinedEmailList(MailboxID, MailDirectionEnum.Inbound);
						Assert.True(blocked != null && blocked.Count == 1, installation.Logs("ErrorLogs"));
						Assert.Equal("Cheap watches", blocked[0].Subject);
						// and deletes it there
						administration.DeleteQuarantinedEmails(new[] { blocked[0].MailID }, MailboxID, MailDirectionEnum.Inbound);
						Assert.Empty(installation.Mails(Mailbox, "PellaLor"));
						// where it is no longer found, its content is none
						Assert.Null(administration.GetQuarantinedEmailContent(blocked[0].MailID, MailboxID, MailDirectionEnum.Inbound));
					}
					finally
					{
						IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ClientAdministrationInterface>.ReleaseObject();
					}

					// a mail from another sender passes unchanged
					output = installation.Deliver(Mail("friend@good.test", "Lunch"), "friend@good.test", Mailbox);
					Assert.Contains("delivered to " + Mailbox, output);
					Assert.Empty(installation.Mails(Mailbox, "PellaLor"));
				}
			}
		}

		/// <summary>
		/// The site's button that empties the action's folder of a mailbox: the folder loses all its mails, also those
		/// beyond the first batch of 500 deletions.
		/// </summary>
		[Fact]
		public void TheFolderOfTheMailboxIsEmptiedFromTheSiteBeyondTheFirstBatchOfDeletions()
		{
			using (LdapServer directory = Directory())
			using (ExchangeMailInstallation installation = new ExchangeMailInstallation(directory, Mailbox))
			{
				PolicySettings policy = Policy(new PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.MoveToFolderPolicyActionSettings());
				installation.SavePolicy(policy);
				installation.SaveMailbox(MailboxID, Mailbox, policy.PolicyGuid);
				using (installation.BehindLogin())
				{
					installation.Deliver(Mail("offers@spam.test", "Cheap watches"), "offers@spam.test", Mailbox);
					for (int i = 0; i != 520; i++)
						System.IO.File.WriteAllText(System.IO.Path.Combine(installation.Store, Mailbox, "PellaLor", "older-" + i + ".eml"), Mail("offers@spam.test", "Offer " + i));

					IAdminInteraction administration = IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ClientAdministrationInterface>.GetCurrent(
						() => PellaLor.Common.Configuration.IpcTcpCompressionType, () => PellaLor.Common.Configuration.IpcTcpServerAddress, () => installation.IpcPort);
					try
					{
						administration.PolicyPluginMethodInvocation(policy.PolicyGuid, InboundMoveToFolderPolicyAction.MODULEGUID, MailDirectionEnum.Inbound, "EmptyMoveToFolder", new object[] { MailboxID });
						Assert.Empty(installation.Mails(Mailbox, "PellaLor"));
					}
					finally
					{
						IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ClientAdministrationInterface>.ReleaseObject();
					}
				}
			}
		}

		/// <summary>
		/// The action's settings: a custom folder is looked for in the Inbox by its name whatever its case (the folder of the
		/// mailbox is used, none is made), the mail is marked read when the settings say so, and the next mail goes there too.
		/// </summary>
		[Fact]
		public void ACustomFolderOfTheInboxIsFoundByItsNameAndTheMailMarkedRead()
		{
			using (LdapServer directory = Directory())
			using (ExchangeMailInstallation installation = new ExchangeMailInstallation(directory, Mailbox))
			{
				System.IO.Directory.CreateDirectory(System.IO.Path.Combine(installation.Store, Mailbox, "Inbox", "Junk Review"));
				PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.MoveToFolderPolicyActionSettings settings = new PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.MoveToFolderPolicyActionSettings();
				settings.MailboxMoveToFolderType = PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.FolderTypeEnum.Custom;
				settings.MailboxMoveToFolderName = "junk review";
				settings.MailboxMarkAsRead = true;
				PolicySettings policy = Policy(settings);
				installation.SavePolicy(policy);
				installation.SaveMailbox(MailboxID, Mailbox, policy.PolicyGuid);
				using (installation.BehindLogin())
				{
					installation.Deliver(Mail("offers@spam.test", "First offer"), "offers@spam.test", Mailbox);
					installation.Deliver(Mail("deals@spam.test", "Second offer"), "deals@spam.test", Mailbox);

					string folder = System.IO.Path.Combine(installation.Store, Mailbox, "Inbox", "Junk Review");
					string[] moved = System.IO.Directory.GetFiles(folder, "*.eml");
					Assert.True(moved.Length == 2, installation.EwsOperations + installation.Logs("ErrorLogs"));
					// (the stand-in keeps a mail saved as read under .read.eml)
					Assert.All(moved, file => Assert.EndsWith(".read.eml", file));
					Assert.DoesNotContain("CreateFolder", installation.EwsOperations);
					Assert.Empty(installation.Mails(Mailbox, "PellaLor"));
				}
			}
		}

		/// <summary>
		/// A mail whose subject alice's policy prefixes (its block action), and that carol's policy lets pass: the agents split
		/// it, so that carol's copy stays as it came.
		/// </summary>
		[Fact]
		public void AMailChangedForOneMailboxOnlyReachesTheOtherUnchanged()
		{
			Guid carolID = new Guid("63636363-6262-6363-6464-656566666767");
			using (LdapServer directory = new LdapServer(ExchangeIntegrationManagerConsoleTests.Directory + LdapServer.User(MailboxID, "alice", "Alice", "Smith", Mailbox)
				+ LdapServer.User(carolID, "carol", "Carol", "Jones", "carol@corp.test")))
			using (ExchangeMailInstallation installation = new ExchangeMailInstallation(directory, Mailbox, "carol@corp.test"))
			{
				PrefixSubjectPolicyActionSettings prefix = new PrefixSubjectPolicyActionSettings();
				prefix.Prefix = "[SPAM]";
				PolicySettings tagging = Policy(new Guid(PellaLor.Common.Policy.PolicyAction.Prefix.Inbound.PrefixSubjectPolicyAction.SW_MODULE_GUID), prefix);
				PolicySettings passing = ExchangeMailInstallation.Policy(new PolicyMailFilterSettings(InboundSenderFilter.MODULE_GUID, MailFilterLicenseTypeRequiredEnum.SenderFilter, new SenderFilterSettings()),
					new PolicyActionSettings(InboundMoveToFolderPolicyAction.MODULEGUID, PolicyActionTypeEnum.Block, new PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.MoveToFolderPolicyActionSettings()));
				installation.SavePolicy(tagging, passing);
				installation.SaveMailbox(MailboxID, Mailbox, tagging.PolicyGuid);
				installation.SaveMailbox(carolID, "carol@corp.test", passing.PolicyGuid);
				using (installation.BehindLogin())
				{
					string output = installation.Deliver(Mail("offers@spam.test", "Cheap watches"), "offers@spam.test", Mailbox, "carol@corp.test");

					Assert.True(Regex.IsMatch(output, "delivered to " + Mailbox + "\n(.*\n)*?Subject: \\[SPAM\\] Cheap watches"), output);
					Assert.True(Regex.IsMatch(output, "delivered to carol@corp.test\n(.*\n)*?Subject: Cheap watches"), output);
				}
			}
		}

		/// <summary>
		/// A mailbox that the Exchange server does not have (its web services answer ErrorNonExistentMailbox): the move fails,
		/// and the mail is not lost: the agents deliver it as it came.
		/// </summary>
		[Fact]
		public void AMailForAMailboxTheServerDoesNotHaveIsDeliveredWhenTheMoveFails()
		{
			using (LdapServer directory = Directory())
			using (ExchangeMailInstallation installation = new ExchangeMailInstallation(directory))
			{
				PolicySettings policy = Policy(new PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.MoveToFolderPolicyActionSettings());
				installation.SavePolicy(policy);
				installation.SaveMailbox(MailboxID, Mailbox, policy.PolicyGuid);
				using (installation.BehindLogin())
				{
					string output = installation.Deliver(Mail("offers@spam.test", "Cheap watches"), "offers@spam.test", Mailbox);

					Assert.True(output.Contains("delivered to " + Mailbox), output + installation.EwsOperations + installation.Logs("ErrorLogs"));
					Assert.Contains("ErrorNonExistentMailbox", installation.EwsOperations);
					Assert.Contains("MoveToExchangeFolder failed for user \"alice\"", installation.Logs("ActivityLogs"));
				}
			}
		}
	}
}
