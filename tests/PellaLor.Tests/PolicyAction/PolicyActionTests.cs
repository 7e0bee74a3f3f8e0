using System;
using System.IO;
using System.Linq;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Policy.PolicyAction.AddHeader;
using PellaLor.Common.Policy.PolicyAction.BlockedDelivery;
using PellaLor.Common.Policy.PolicyAction.DumpToFile;
using PellaLor.Common.Policy.PolicyAction.Forward;
using PellaLor.Common.Policy.PolicyAction.Quarantine;
using PellaLor.Common.Policy.PolicyAction.Quarantine.Service;
using Xunit;

namespace PellaLor.Tests.PolicyAction
{
	/// <summary>
	/// The rules the jobs of the policy actions of 002 rest on (the jobs themselves run through the engine:
	/// <see cref="PolicyActionJobTests"/>): an action created by its module class, its settings loaded with SetSettings,
	/// bound to a policy set and applied to a mail transaction (one action through ApplyAction, several through
	/// PolicyActionList.ApplyPolicyActions) with a plug-in host that records what the actions send. The quarantine's mails
	/// go to the quarantine plug-in service, which the host's plug-in method calls reach.
	/// </summary>
	[Collection("Process state")]
	public class PolicyActionTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly string _originalDatabasePath = Configuration.DefaultDatabasePath;
		private readonly RecordingPluginHost _host = new RecordingPluginHost();
		private readonly TestUser _user;

		public PolicyActionTests()
		{
			Directory.CreateDirectory(_folder);
			Configuration.DefaultDatabasePath = Path.Combine(_folder, "db");
			_user = new TestUser("bob@example.org", _host.Usergroup.UsergroupID);
		}

		public void Dispose()
		{
			Configuration.DefaultDatabasePath = _originalDatabasePath;
			Directory.Delete(_folder, true);
		}

		private static PluginMail Mail(string subject = "Cheap watches")
		{
			return new PluginMail(Encoding.ASCII.GetBytes(
				"From: \"Anna\" <anna@example.net>\r\n"
				+ "To: bob@example.org\r\n"
				+ "Subject: " + subject + "\r\n"
				+ "Message-ID: <1@example.net>\r\n"
				+ "MIME-Version: 1.0\r\n"
				+ "Content-Type: text/plain; charset=us-ascii\r\n"
				+ "\r\n"
				+ "Buy now.\r\n"));
		}

		private static TestTransaction Blocked(PluginMail mail)
		{
			TestTransaction transaction = new TestTransaction(mail, MailFilterResponseEnum.Block, "Sender is blocked", "bob@example.org");
			mail.SenderEmailAddressCollection.Add("anna@example.net");
			return transaction;
		}

		private T Action<T>(IPolicyActionSettings settings) where T : IPolicyAction, new()
		{
			T action = new T();
			action.PluginHost = _host;
			action.SetSettings(settings);
			((PellaLor.Common.Policy.PolicyAction.PolicyAction)(object)action).InitializePolicyAction(_user.PolicyGUID, PolicyActionTypeEnum.Block, Guid.Empty);
			return action;
		}

		/// <summary>
		/// The quarantine plug-in service as the plug-in service manager creates and starts it, reached by the host's plug-in
		/// method calls (the host must be registered before the plug-in manager creates the service).
		/// </summary>
		private void StartQuarantineService()
		{
			_host.Users.Add(_user);
			ObjectContainer.RegisterSingleton<IPluginHost>(_host);
			_host.Services = new PluginServiceManager(true, new PluginManager(Configuration.PluginPaths));
			_host.Services.StartPluginService(QuarantinePolicyActionService.MODULE_GUID);
		}

		private void StopQuarantineService()
		{
			_host.Services.Dispose();
			ObjectContainer.RemoveSingleton<IPluginHost>();
		}

		[Fact]
		public void AReleasedMailGoesToItsUserAndLeavesTheQuarantine()
		{
			StartQuarantineService();
			try
			{
				QuarantinePolicyActionBase action = Action<PellaLor.Common.Policy.PolicyAction.Quarantine.Inbound.QuarantinePolicyAction>(new QuarantinePolicyActionSettings());
				using (TestTransaction transaction = Blocked(Mail()))
				{
					action.ApplyAction(_user, transaction);
				}
				IQuarantineManagerInteraction quarantine = action.GetQuarantineManager();
				string mailID = Assert.Single(quarantine.GetQuarantinedEmailList(_user.UniqueID, MailDirectionEnum.Inbound)).MailID;

				quarantine.UnlockQuarantinedEmails(new[] { mailID }, _user.UniqueID, MailDirectionEnum.Inbound);

				RecordingPluginHost.SentMail sent = Assert.Single(_host.Sent);
				Assert.Equal(new[] { "bob@example.org" }, sent.To);
				Assert.Equal("Cheap watches", sent.Subject);
				Assert.Contains("X-PellaLor-Quarantine: Released from quarantine", sent.Headers);
				Assert.Empty(quarantine.GetQuarantinedEmailList(_user.UniqueID, MailDirectionEnum.Inbound));
			}
			finally
			{
				StopQuarantineService();
			}
		}

		[Fact]
		public void AMailWhoseOwnerIsNoLongerKnownStaysInTheQuarantineWhenReleased()
		{
			StartQuarantineService();
			try
			{
				QuarantinePolicyActionBase action = Action<PellaLor.Common.Policy.PolicyAction.Quarantine.Inbound.QuarantinePolicyAction>(new QuarantinePolicyActionSettings());
				using (TestTransaction transaction = Blocked(Mail()))
				{
					action.ApplyAction(_user, transaction);
				}
				IQuarantineManagerInteraction quarantine = action.GetQuarantineManager();
				string mailID = Assert.Single(quarantine.GetQuarantinedEmailList(_user.UniqueID, MailDirectionEnum.Inbound)).MailID;
				_host.Users.Clear();

				quarantine.UnlockQuarantinedEmails(new[] { mailID }, _user.UniqueID, MailDirectionEnum.Inbound);

				Assert.Empty(_host.Sent);
				Assert.Equal(mailID, Assert.Single(quarantine.GetQuarantinedEmailList(_user.UniqueID, MailDirectionEnum.Inbound)).MailID);
			}
			finally
			{
				StopQuarantineService();
			}
		}

		[Fact]
		public void TheQuarantineSettingsOfTheUsersPolicyDecideWhetherTheUserMayUnlock()
		{
			QuarantinePolicyActionSettings settings = new QuarantinePolicyActionSettings();
			settings.AllowUserUnlockEmails = false;
			// the action is in its policy before the service starts: the service's start asks the actions for their settings
			Action<PellaLor.Common.Policy.PolicyAction.Quarantine.Inbound.QuarantinePolicyAction>(settings);
			TestUser other = new TestUser("carol@example.org", _host.Usergroup.UsergroupID);
			_host.Users.Add(other);
			StartQuarantineService();
			try
			{
				IPluginService service = _host.Services.GetPluginService(QuarantinePolicyActionService.MODULE_GUID);

				Assert.Equal(false, service.PluginMethodInvocation("IsUserAllowedToUnblock", new object[] { _user.UniqueID }, true));
				// a user of a policy without quarantine settings may
				Assert.Equal(true, service.PluginMethodInvocation("IsUserAllowedToUnblock", new object[] { other.UniqueID }, true));
			}
			finally
			{
				StopQuarantineService();
			}
		}

		[Fact]
		public void TheQuarantineReportListsTheNewMailsOfThePolicysUsersWithTheirReleaseLinks()
		{
			ObjectContainer.RegisterSingleton<ISolutionEmailFormatter>(new TestSolutionEmailFormatter());
			QuarantinePolicyActionSettings settings = new QuarantinePolicyActionSettings();
			settings.ShowAdminLinkInNotificationEmails = true;
			QuarantinePolicyActionBase action = Action<PellaLor.Common.Policy.PolicyAction.Quarantine.Inbound.QuarantinePolicyAction>(settings);
			StartQuarantineService();
			try
			{
				using (TestTransaction transaction = Blocked(Mail()))
				{
					action.ApplyAction(_user, transaction);
				}
				string mailID = Assert.Single(action.GetQuarantineManager().GetQuarantinedEmailList(_user.UniqueID, MailDirectionEnum.Inbound)).MailID;

				action.SendQuarantineMessage();

				RecordingPluginHost.SentMail report = Assert.Single(_host.Sent);
				Assert.Equal(new[] { "bob@example.org" }, report.To);
				Assert.Equal("Quarantine report", report.Subject);
				// the link into the administration, which the policy's settings show
				Assert.Contains("http://127.0.0.1:8080/" + LoginAssistant.AssistLoginOfUser(_user.UniqueID), report.HtmlBody);
				Assert.Contains("Cheap watches", report.HtmlBody);
				// the release link carries the mail's and the user's IDs
				string data = report.HtmlBody.Substring(report.HtmlBody.IndexOf("/QU/?d=", StringComparison.Ordinal) + 7);
				byte[] unlockCode = Convert.FromBase64String(Uri.UnescapeDataString(data.Substring(0, data.IndexOf('"'))));
				Assert.Equal(new Guid(mailID), new Guid(unlockCode.Take(16).ToArray()));
				Assert.Equal(_user.UniqueID, new Guid(unlockCode.Skip(16).Take(16).ToArray()));

				// a mail already reported is not reported again
				action.SendQuarantineMessage();
				Assert.Single(_host.Sent);
			}
			finally
			{
				StopQuarantineService();
				ObjectContainer.RemoveSingleton<ISolutionEmailFormatter>();
			}
		}

		[Fact]
		public void AReportHourEarlierOnTodaysWeekdayIsNextSentAWeekLater()
		{
			// the policy's report goes out on Mondays at 8:00 only
			bool[,] hours = new bool[7, 24];
			hours[0, 8] = true;
			var times = new System.Collections.Generic.Dictionary<Guid, bool[,]> { { _user.PolicyGUID, hours } };

			// the service plans it on Monday 15 January 2024 at 10:00
			var next = PellaLor.Common.Web.Controls.TimeSelectionControl.SortTimeSelections(times, PellaLor.Common.Web.Controls.TimeSelectionControl.ViewTypeEnum.SystemTime, new DateTime(2024, 1, 15, 10, 0, 0));

			Assert.Equal(new DateTime(2024, 1, 22, 8, 0, 0), Assert.Single(next).Second);
		}

		[Fact]
		public void ABlockedDeliveryThatDeletesEndsTheListAndOneThatDoesNotLetsTheNextActionsRun()
		{
			AddHeaderPolicyActionSettings header = new AddHeaderPolicyActionSettings();
			header.HeaderName = "X-After-Block";
			foreach (bool deleteEmail in new[] { true, false })
			{
				BlockedDeliveryPolicyActionSettings block = new BlockedDeliveryPolicyActionSettings();
				block.DeleteEmail = deleteEmail;
				using (TestTransaction transaction = Blocked(Mail()))
				{
					// the list orders the actions: blocked delivery (999) before the header (2000)
					PolicyActionList actions = new PolicyActionList
					{
						Action<PellaLor.Common.Policy.PolicyAction.AddHeader.Outbound.AddHeaderPolicyAction>(header),
						Action<PellaLor.Common.Policy.PolicyAction.BlockedDelivery.Outbound.BlockedDeliveryPolicyAction>(block)
					};

					PolicyActionApplyActionResult result = actions.ApplyPolicyActions(_user, transaction, null);

					Assert.Equal(deleteEmail, result.StopsDelivery);
					Assert.Equal(!deleteEmail, transaction.Mail.AllHeaders.Contains("X-After-Block"));
				}
			}
		}

		[Fact]
		public void ForwardLeavesAcceptedMailAlone()
		{
			ForwardEmailPolicyActionSettings settings = new ForwardEmailPolicyActionSettings();
			settings.Receipients = new[] { "review@example.org" };
			using (TestTransaction transaction = new TestTransaction(Mail(), MailFilterResponseEnum.Accept, null, "bob@example.org"))
			{
				Action<PellaLor.Common.Policy.PolicyAction.Forward.Inbound.ForwardEmailPolicyAction>(settings).ApplyAction(_user, transaction);

				Assert.Empty(_host.Sent);
			}
		}

		[Fact]
		public void DumpToAFolderThatWentAwayFailsWithTheModuleOfTheAction()
		{
			string folder = Path.Combine(_folder, "dump");
			Directory.CreateDirectory(folder);
			DumpToFileStorePolicyActionSettings settings = new DumpToFileStorePolicyActionSettings();
			settings.DumpPath = folder;
			IPolicyAction action = Action<PellaLor.Common.Policy.PolicyAction.DumpToFile.Inbound.DumpToFileStorePolicyAction>(settings);
			Directory.Delete(folder);
			using (TestTransaction transaction = Blocked(Mail()))
			{
				PolicyActionException exception = Assert.Throws<PolicyActionException>(() => action.ApplyAction(_user, transaction));
				Assert.Equal(action.ModuleGUID, exception.ModuleGUID);
			}
		}
	}
}
