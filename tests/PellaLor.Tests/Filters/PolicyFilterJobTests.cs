using System;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.Filter.Content;
using PellaLor.Common.Policy.Filter.IPAddress;
using PellaLor.Common.Policy.Filter.IPAddress.Datatypes;
using PellaLor.Common.Policy.Filter.PrivacyInformation;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Tests.Engine;
using Xunit;

using ContentFilter = PellaLor.Common.Policy.Filter.Content.Inbound.ContentFilter;
using IPAddressFilter = PellaLor.Common.Policy.Filter.IPAddress.Inbound.IPAddressFilter;
using InternalSenderFilter = PellaLor.Common.Policy.Filter.Sender.Internal.SenderFilter;

namespace PellaLor.Tests.Filters
{
	/// <summary>
	/// The jobs of the sender, IP address, content and privacy information filters, through the
	/// engine's processing of a mail (<see cref="FilterEngine"/>): each filter set in the default
	/// policy through the product's settings classes.
	/// </summary>
	[Collection("Process state")]
	public class PolicyFilterJobTests
	{
		/// <summary>The outbound privacy information filter.</summary>
		private static readonly Guid PRIVACY_INFORMATION_FILTER = new Guid(PellaLor.Common.Policy.Filter.PrivacyInformation.Outbound.PrivacyInformationFilter.SW_MODULE_GUID);

		/// <summary>The Visa card scheme and the United States social security numbers of the privacy filter.</summary>
		internal static readonly Guid VISA_VALIDATOR = new Guid("{3C234F08-DBEA-4B54-A793-381EC7EA16B4}");
		internal static readonly Guid US_SSN_VALIDATOR = new Guid("{0F0F3369-2EDE-430F-906C-0FA92C760E43}");

		internal static readonly byte[] EXECUTABLE = { 0x4D, 0x5A, 0x90, 0x00, 0x03, 0x00, 0x00, 0x00, 0x04, 0x00, 0x00, 0x00, 0xFF, 0xFF, 0x00, 0x00, 0xB8, 0x00 };

		/// <summary>Content filter settings that block the phrase and unwanted attachments.</summary>
		internal static ContentFilterSettings ContentBlocking(string phrase)
		{
			ContentFilterSettings settings = new ContentFilterSettings();
			settings.BlacklistPhraseList.Add(new PhraseContentEntry(phrase));
			settings.BlacklistAttachmentEnabled = ContentFilterSettings.FilterTypeEnum.Enabled;
			return settings;
		}

		/// <summary>Privacy filter settings looking for Visa cards and US social security numbers; a caught mail is deleted.</summary>
		internal static PrivacyInformationFilterSettings PrivacyLookingForCardsAndSSNs()
		{
			PrivacyInformationFilterSettings settings = new PrivacyInformationFilterSettings();
			settings.CreditcardValidatorGuidList.Add(VISA_VALIDATOR);
			settings.SocialSecurityNumberValidatorGuidList.Add(US_SSN_VALIDATOR);
			settings.CleanType = PrivacyInformationFilterSettings.CleanTypeEnum.DeleteEmail;
			return settings;
		}

		[Fact]
		public void AMailFromABlockedSenderIsBlocked()
		{
			SenderFilterSettings settings = new SenderFilterSettings();
			settings.GlobalBlackListDomains = new[] { "bad.example" };
			settings.WhitelistOutboundEmailAddresses = false;
			using (FilterEngine engine = new FilterEngine(ProductHostTypeEnum.HostedServer))
			{
				engine.SetPolicy(MailDirectionEnum.Internal, FilterEngine.Filter(InternalSenderFilter.MODULE_GUID, settings));

				EngineHarness.Result result = engine.Process(FilterEngine.TextMail("Win", "You won", from: "offers@bad.example"), mailFrom: "offers@bad.example", direction: MailDirectionEnum.Internal);
				Assert.Equal(MailFilterResponseEnum.Block, result.Response);
				Assert.Equal(InternalSenderFilter.MODULE_GUID, result.ReasonFilterGuid);
				Assert.Equal("Blacklisted: GlobalBlackListDomainFound <bad.example>", result.Reason);
			}
		}

		[Fact]
		public void AMailFromABlockedIPAddressIsRejected()
		{
			IPAddressFilterSettings settings = new IPAddressFilterSettings();
			settings.GlobalBlackList = ExIPAddressEntryParser.Parse("192.0.2.0 - 192.0.2.255");
			using (FilterEngine engine = new FilterEngine(ProductHostTypeEnum.ESKD))
			{
				engine.SetPolicy(MailDirectionEnum.Inbound, FilterEngine.Filter(IPAddressFilter.MODULE_GUID, settings));

				EngineHarness.Result result = engine.Process(FilterEngine.TextMail("Hello", "Hi Bob"), senderIP: "192.0.2.77");
				Assert.Equal(MailFilterResponseEnum.Reject, result.Response);
				Assert.Equal(IPAddressFilter.MODULE_GUID, result.ReasonFilterGuid);
				Assert.Contains("192.0.2.77 blacklisted", result.Reason);
			}
		}

		[Fact]
		public void AMailWithABlockedPhraseOrAttachmentTypeIsDenied()
		{
			using (FilterEngine engine = new FilterEngine(ProductHostTypeEnum.ESKD))
			{
				engine.SetPolicy(MailDirectionEnum.Inbound, FilterEngine.Filter(ContentFilter.MODULE_GUID, ContentBlocking("cheap pills")));

				EngineHarness.Result phrase = engine.Process(FilterEngine.TextMail("Offer", "Buy cheap pills today."));
				Assert.Equal(MailFilterResponseEnum.Deny, phrase.Response);
				Assert.Equal(ContentFilter.MODULE_GUID, phrase.ReasonFilterGuid);
				Assert.Equal("Blacklisted content phrase no. 1 found", phrase.Reason);

				EngineHarness.Result attachment = engine.Process(FilterEngine.MailWithAttachment("setup.exe", "application/octet-stream", EXECUTABLE));
				Assert.Equal(MailFilterResponseEnum.Deny, attachment.Response);
				Assert.Equal("Unwanted attachment \"exe\" found", attachment.Reason);
			}
		}

		[Fact]
		public void AnOutboundMailCarryingACardOrNationalIDNumberIsCaught()
		{
			using (FilterEngine engine = new FilterEngine(ProductHostTypeEnum.ESKD))
			{
				engine.SetPolicy(MailDirectionEnum.Outbound, FilterEngine.Filter(PRIVACY_INFORMATION_FILTER, PrivacyLookingForCardsAndSSNs()));

				EngineHarness.Result card = engine.Process(FilterEngine.TextMail("Details", "Please charge 4111 1111 1111 1111, thanks."), direction: MailDirectionEnum.Outbound);
				Assert.Equal(MailFilterResponseEnum.Block, card.Response);
				Assert.Equal(PRIVACY_INFORMATION_FILTER, card.ReasonFilterGuid);
				Assert.Equal("Private [Visa] (Credit card) information found", card.Reason);

				EngineHarness.Result ssn = engine.Process(FilterEngine.TextMail("Details", "My social security number is 123-45-6789."), direction: MailDirectionEnum.Outbound);
				Assert.Equal(MailFilterResponseEnum.Block, ssn.Response);
				Assert.Contains("(Social Security Number) information found", ssn.Reason);
			}
		}
	}
}
