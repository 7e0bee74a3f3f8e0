using System;
using System.Collections.Generic;
using System.IO;
using PellaLor.Common;
using PellaLor.Common.Core.Mail;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Filter.AddressCount;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Policy.PolicyAction.AddHeader;
using PellaLor.Common.Policy.PolicyAction.DumpToFile;
using PellaLor.Common.Policy.PolicyAction.Forward;
using PellaLor.Common.Policy.PolicyAction.Prefix;
using PellaLor.Common.Policy.PolicyAction.Quarantine;
using PellaLor.Common.Policy.PolicyAction.Signature;
using PellaLor.Common.Policy.Settings;
using PellaLor.Tests.Engine;
using Xunit;

namespace PellaLor.Tests.PolicyAction
{
	/// <summary>
	/// Each policy action of 002 applied by the engine's mail processor (see <see cref="EngineHarness"/>) to the mail its
	/// verdict names: the policy's outbound address count filter blocks the sender's mail to two recipients (and accepts
	/// a mail to one), and the action under test stands among the policy's actions for that verdict. What the actions send
	/// goes to the host's send path, which processes it as a mail of its own.
	/// </summary>
	[Collection("Process state")]
	public class PolicyActionJobTests : IDisposable
	{
		private static readonly Guid OUTBOUND_ADDRESS_COUNT_FILTER = new Guid("{937EE118-526A-48BD-B40F-99609D8FDA9B}");

		// the outbound actions of 002 (the quarantine's internal action is the one for internal and outbound mail)
		private static readonly Guid ADD_HEADER = new Guid("{C0A4293A-6725-4A64-AB00-986FB17E232B}");
		private static readonly Guid PREFIX_SUBJECT = new Guid("{F3DA53E2-12BB-4D79-B243-3E8322852949}");
		private static readonly Guid QUARANTINE = new Guid("{61871871-6795-4E5E-BFBB-C3D4F62E51D7}");
		private static readonly Guid DELETE = new Guid("{328F5172-542B-441C-B13C-A99D4B026CF0}");
		private static readonly Guid FORWARD = new Guid("{1E2B264B-D42E-4DE4-A001-798D4AAFAA7E}");
		private static readonly Guid DUMP_TO_FILE = new Guid("{98833F1C-131C-448A-9EA8-9CC0AF7115C6}");
		private static readonly Guid BLOCKED_DELIVERY = new Guid("{5AC3A79D-640A-44D7-95F2-FBB75CA91120}");
		private static readonly Guid SEND_NDR = new Guid("{2A125BF0-F25A-4a6d-85EB-9A0FA5A67985}");
		private static readonly Guid SIGNATURE = new Guid("{AEF1D070-E678-42A4-A241-14501B9FE2EA}");

		private const string SENDER = "bob@example.org";
		private const string BLOCKED_REASON = "TO field address count of 2 exceed threshold of 1";

		private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly EngineHarness _harness = new EngineHarness();
		private readonly EngineHarness.HarnessUser _user = new EngineHarness.HarnessUser(SENDER);

		public PolicyActionJobTests()
		{
			Directory.CreateDirectory(_folder);
			_harness.StoreLicense(EngineHarness.ValidLicense());
			_harness.Login();
		}

		public void Dispose()
		{
			_harness.Dispose();
			Directory.Delete(_folder, true);
		}

		/// <summary>
		/// Makes the policy whose outbound address count filter blocks a mail to more than one recipient, with the action
		/// among the actions for blocked (or for accepted) mail.
		/// </summary>
		private PolicySettings SetPolicy(PolicyActionTypeEnum verdict, Guid action, IPolicyActionSettings settings)
		{
			PolicySettings policy = _harness.NewDefaultPolicy();
			AddressCountFilterSettings filterSettings = new AddressCountFilterSettings();
			filterSettings.MailToThresholdCount = 1;
			policy.GetMailFilterSettings(MailDirectionEnum.Outbound).Add(new PolicyMailFilterSettings(OUTBOUND_ADDRESS_COUNT_FILTER, MailFilterLicenseTypeRequiredEnum.AntiSpam, filterSettings));
			(verdict == PolicyActionTypeEnum.Block ? policy.GetBlockActionsSettings(MailDirectionEnum.Outbound) : policy.GetAcceptActionsSettings(MailDirectionEnum.Outbound))
				.Add(new PolicyActionSettings(action, verdict, settings));
			_harness.SetPolicy(policy);
			return policy;
		}

		private PolicySettings BlockWith(Guid action, IPolicyActionSettings settings)
		{
			return SetPolicy(PolicyActionTypeEnum.Block, action, settings);
		}

		/// <summary>The sender's mail to the recipients, processed for the first of them.</summary>
		private EngineHarness.Result Send(params string[] to)
		{
			using (CoreMail mail = EngineHarness.CreateMail("\"Bob\" <" + SENDER + ">", to, "Cheap watches", "Buy now."))
			{
				return _harness.Process(mail, _user, SENDER, to[0], MailDirectionEnum.Outbound);
			}
		}

		/// <summary>The sender's mail to two recipients, which the policy blocks.</summary>
		private EngineHarness.Result SendBlocked()
		{
			EngineHarness.Result result = Send("a@example.net", "c@example.net");
			Assert.Equal(MailFilterResponseEnum.Block, result.Response);
			Assert.Equal(BLOCKED_REASON, result.Reason);
			return result;
		}

		[Fact]
		public void AddHeaderWritesTheConfiguredHeaderWithTheReason()
		{
			AddHeaderPolicyActionSettings settings = new AddHeaderPolicyActionSettings();
			settings.HeaderName = "X-Spam-Verdict";
			settings.HeaderValue = "blocked: %reason%";
			BlockWith(ADD_HEADER, settings);

			EngineHarness.Result result = SendBlocked();

			Assert.Equal(PolicyActionApplyActionResultEnum.MainActionApplied, result.ActionResult);
			string headers = result.Mail.AllHeaders.GetAsText();
			Assert.Contains("X-Spam-Verdict: blocked: " + BLOCKED_REASON, headers);
			Assert.Contains("X-PellaLor-Direction: Outbound", headers);
		}

		[Fact]
		public void PrefixPutsThePrefixBeforeTheSubject()
		{
			PrefixSubjectPolicyActionSettings settings = new PrefixSubjectPolicyActionSettings();
			settings.Prefix = "[SPAM]";
			BlockWith(PREFIX_SUBJECT, settings);

			Assert.Equal("[SPAM] Cheap watches", SendBlocked().Mail.Subject);
		}

		[Fact]
		public void QuarantineStoresTheMailThroughTheQuarantineServiceWhereItIsReadBack()
		{
			PolicySettings policy = BlockWith(QUARANTINE, new QuarantinePolicyActionSettings());
			_harness.StartServices();
			try
			{
				EngineHarness.Result result = SendBlocked();
				Assert.Equal(PolicyActionApplyActionResultEnum.DELETE_EMAIL, result.ActionResult);
				Assert.False(result.Forward);

				// the quarantine as the policy's action reaches it: through the host, to the quarantine service
				IQuarantineManagerPolicyAction action = (IQuarantineManagerPolicyAction)PolicyManager.Current.GetPolicy(policy.PolicyGuid)
					.GetPolicyAction(QUARANTINE, PolicyActionTypeEnum.Block, MailDirectionEnum.Outbound);
				IQuarantineManagerInteraction quarantine = action.GetQuarantineManager();
				QuarantinedEmailInfo info = Assert.Single(quarantine.GetQuarantinedEmailList(_user.UniqueID, MailDirectionEnum.Outbound));
				Assert.Equal("Cheap watches", info.Subject);
				QuarantinedEmailContent content = quarantine.GetQuarantinedEmailContent(info.MailID, _user.UniqueID, MailDirectionEnum.Outbound);
				Assert.Equal("Buy now.", content.PlainBody);
				Assert.Contains("Subject: Cheap watches", content.Header);
				using (PluginMail quarantined = new PluginMail(quarantine.GetQuarantinedEmailData(info.MailID, _user.UniqueID, MailDirectionEnum.Outbound)))
				{
					Assert.Equal("Cheap watches", quarantined.Subject);
				}
			}
			finally
			{
				_harness.StopServices();
			}
		}

		[Fact]
		public void DeleteDeletesTheMail()
		{
			BlockWith(DELETE, null);

			EngineHarness.Result result = SendBlocked();

			Assert.Equal(PolicyActionApplyActionResultEnum.DELETE_EMAIL, result.ActionResult);
			Assert.False(result.Forward);
		}

		[Fact]
		public void ForwardHandsACopyToTheHostForTheConfiguredRecipient()
		{
			ForwardEmailPolicyActionSettings settings = new ForwardEmailPolicyActionSettings();
			settings.Receipients = new[] { " review@example.org ", "" };
			BlockWith(FORWARD, settings);

			SendBlocked();

			EngineHarness.Result forwarded = Assert.Single(_harness.HandedResults);
			Assert.Equal("review@example.org", forwarded.MailTo);
			Assert.Equal("<" + EngineHarness.SYSTEM_FROM_ADDRESS + ">", forwarded.MailFrom);
			Assert.Equal("Cheap watches", forwarded.Mail.Subject);
			Assert.Contains("Resent-From: <" + SENDER + ">", forwarded.Mail.AllHeaders.GetAsText());
		}

		[Fact]
		public void DumpToFileWritesTheMailIntoTheFolder()
		{
			DumpToFileStorePolicyActionSettings settings = new DumpToFileStorePolicyActionSettings();
			settings.DumpPath = _folder;
			BlockWith(DUMP_TO_FILE, settings);

			SendBlocked();

			string file = Assert.Single(Directory.GetFiles(_folder, "*.eml"));
			using (PluginMail dumped = new PluginMail(File.ReadAllBytes(file)))
			{
				Assert.Equal("Cheap watches", dumped.Subject);
			}
		}

		[Fact]
		public void BlockedDeliveryHoldsTheMailAndTellsTheSenderAfterTheActions()
		{
			ObjectContainer.RegisterSingleton<ISolutionEmailFormatter>(new TestSolutionEmailFormatter());
			try
			{
				BlockWith(BLOCKED_DELIVERY, null);

				EngineHarness.Result result = SendBlocked();

				Assert.Equal(PolicyActionApplyActionResultEnum.MainActionAppliedStopCurrentPolicyCollection, result.ActionResult);
				Assert.False(result.Forward);
				EngineHarness.Result notification = Assert.Single(_harness.HandedResults);
				Assert.Equal(SENDER, notification.MailTo);
				Assert.Equal(EngineHarness.SYSTEM_FROM_ADDRESS, notification.MailFrom);
				Assert.Contains(BLOCKED_REASON, notification.Mail.HtmlBody);
			}
			finally
			{
				ObjectContainer.RemoveSingleton<ISolutionEmailFormatter>();
			}
		}

		[Fact]
		public void SendNDRSendsANonDeliveryReportToTheSender()
		{
			if (!ObjectContainer.IsSingletonRegistered<MailFactory>())
			{
				ObjectContainer.RegisterSingleton<MailFactory>(new MailFactory());
			}
			BlockWith(SEND_NDR, null);

			SendBlocked();

			EngineHarness.Result report = Assert.Single(_harness.HandedResults);
			Assert.Equal("<>", report.MailFrom);
			Assert.Equal(SENDER, report.MailTo);
			Assert.Equal("Undelivered Mail Returned to Sender", report.Mail.Subject);
			Assert.Contains("E-mail blocked (" + BLOCKED_REASON + ")", report.Mail.TextBody);
			Assert.Contains("a@example.net", report.Mail.TextBody);
		}

		[Fact]
		public void SignatureIsAddedToTheTextOfAnAcceptedMail()
		{
			SetPolicy(PolicyActionTypeEnum.Accept, SIGNATURE, null);

			EngineHarness.Result result = Send("a@example.net");

			Assert.Equal(MailFilterResponseEnum.IsFalsePositive, result.Response);
			Assert.Equal(PolicyActionApplyActionResultEnum.MainActionApplied, result.ActionResult);
			Assert.True(result.Forward);
			// the default signature names the product (and its anti-spam/anti-virus parts where the engines are there)
			Assert.Contains("This e-mail has been scanned by PellaLor Mail Gateway", result.Mail.TextBody);
			Assert.StartsWith("Buy now.", result.Mail.TextBody);
		}

		[Fact]
		public void ASignatureWhoseImageListHoldsAnEmptyImageIsStoredWithThePolicyAndAdded()
		{
			SignaturePolicyActionSettings settings = new SignaturePolicyActionSettings();
			settings.PlainSignature = "\r\n-- Bob, Example Org";
			settings.Images = new List<SignaturePolicyActionSettings.EmbeddedImageData>
			{
				new SignaturePolicyActionSettings.EmbeddedImageData("logo", new byte[] { 1, 2, 3 }, "image/png"),
				new SignaturePolicyActionSettings.EmbeddedImageData("empty", new byte[0], "image/png")
			};
			SetPolicy(PolicyActionTypeEnum.Accept, SIGNATURE, settings);

			EngineHarness.Result result = Send("a@example.net");

			Assert.Equal(PolicyActionApplyActionResultEnum.MainActionApplied, result.ActionResult);
			Assert.Contains("-- Bob, Example Org", result.Mail.TextBody);
		}
	}
}
