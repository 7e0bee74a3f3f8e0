using System;
using System.Reflection;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.Filter.AddressCount;
using PellaLor.Common.Policy.Filter.Content;
using PellaLor.Common.Policy.Filter.IPAddress;
using PellaLor.Common.Policy.Filter.IPAddress.Datatypes;
using PellaLor.Common.Policy.Filter.PrivacyInformation;
using PellaLor.Common.Policy.Filter.Sender;
using Xunit;

using AddressCountFilter = PellaLor.Common.Policy.Filter.AddressCount.Outbound.AddressCountFilter;
using ContentFilter = PellaLor.Common.Policy.Filter.Content.Inbound.ContentFilter;
using IPAddressFilter = PellaLor.Common.Policy.Filter.IPAddress.Inbound.IPAddressFilter;
using PrivacyInformationFilter = PellaLor.Common.Policy.Filter.PrivacyInformation.Outbound.PrivacyInformationFilter;
using InternalSenderFilter = PellaLor.Common.Policy.Filter.Sender.Internal.SenderFilter;
using SenderFilter = PellaLor.Common.Policy.Filter.Sender.Inbound.SenderFilter;
using TrustedSenderFilter = PellaLor.Common.Policy.Filter.TrustedSender.Outbound.TrustedSenderFilter;

namespace PellaLor.Tests.Filters
{
	/// <summary>
	/// The jobs of the sender, IP address, address count, content and privacy information filters:
	/// each filter gets its settings as the host loads them (SetSettings) and a mail through
	/// FilterMessage, the entry the engine calls.
	/// </summary>
	[Collection("Process state")]
	public class PolicyFilterJobTests
	{
		/// <summary>
		/// The product host the test runs the filters in. The filters decide once per process whether
		/// the host allows them, so each test names the host its filters need before it first uses
		/// them: the IP address filter runs on a server host (ESKD), trusted senders on a hosted
		/// server.
		/// </summary>
		internal sealed class TestHostTypeResolver : ProductHostTypeResolver
		{
			private readonly ProductHostTypeEnum _hostType;

			public TestHostTypeResolver(ProductHostTypeEnum hostType)
			{
				_hostType = hostType;
			}

			public override ProductHostTypeEnum ProductHostType
			{
				get { return _hostType; }
			}

			protected override void Dispose(bool disposing)
			{
			}
		}

		/// <summary>
		/// Starts the filters on the host as a new process of that product would: the host's resolver
		/// registered, and the answers the filters keep once per process about the host (the plug-in
		/// hosts of other tests may have asked them under another host) not yet asked.
		/// </summary>
		internal static void RunOnHost(ProductHostTypeEnum hostType)
		{
			ObjectContainer.RegisterSingleton<ProductHostTypeResolver>(new TestHostTypeResolver(hostType));
			ForgetHostAnswer(typeof(IPAddressFilterBase), "_pluginAllowed");
			ForgetHostAnswer(typeof(TrustedSenderFilter), "_pluginAllowed");
			ForgetHostAnswer(typeof(SenderFilter), "_allowWhitelistOutboundEmailAddressesOption");
			ForgetHostAnswer(typeof(InternalSenderFilter), "_allowWhitelistOutboundEmailAddressesOption");
		}

		private static void ForgetHostAnswer(Type filterType, string field)
		{
			filterType.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, TriState.Unknown);
		}

		/// <summary>
		/// The settings as the host stores and loads them (written and read back).
		/// </summary>
		internal static T Stored<T>(T settings)
		{
			using (SerializationWriter writer = new SerializationWriter(256))
			{
				writer.WriteObject(settings);
				using (SerializationReader reader = new SerializationReader(writer.ToArray()))
				{
					return (T)reader.ReadObject();
				}
			}
		}

		internal static IPAddressFilter IPAddressFilterBlocking(string blacklistEntry, string whitelistEntry = null)
		{
			RunOnHost(ProductHostTypeEnum.ESKD);
			IPAddressFilterSettings settings = new IPAddressFilterSettings();
			settings.GlobalBlackList = ExIPAddressEntryParser.Parse(blacklistEntry);
			if (whitelistEntry != null)
			{
				settings.GlobalWhiteList = ExIPAddressEntryParser.Parse(whitelistEntry);
			}
			IPAddressFilter filter = new IPAddressFilter();
			filter.SetSettings(Stored(settings));
			return filter;
		}

		internal static ContentFilter ContentFilterBlocking(string phrase)
		{
			ContentFilterSettings settings = new ContentFilterSettings();
			settings.BlacklistPhraseList.Add(new PhraseContentEntry(phrase));
			settings.BlacklistAttachmentEnabled = ContentFilterSettings.FilterTypeEnum.Enabled;
			ContentFilter filter = new ContentFilter();
			filter.SetSettings(Stored(settings));
			return filter;
		}

		internal static string MailWithAttachment(string fileName, string contentType, byte[] content)
		{
			return "From: <anna@example.org>\r\nTo: <bob@example.net>\r\nSubject: the files\r\nMessage-ID: <2@example.org>\r\n"
				+ "MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n"
				+ "--b1\r\nContent-Type: text/plain; charset=us-ascii\r\n\r\nHere they are.\r\n"
				+ "--b1\r\nContent-Type: " + contentType + "; name=\"" + fileName + "\"\r\nContent-Transfer-Encoding: base64\r\n"
				+ "Content-Disposition: attachment; filename=\"" + fileName + "\"\r\n\r\n"
				+ Convert.ToBase64String(content) + "\r\n--b1--\r\n";
		}

		internal static readonly byte[] EXECUTABLE = { 0x4D, 0x5A, 0x90, 0x00, 0x03, 0x00, 0x00, 0x00, 0x04, 0x00, 0x00, 0x00, 0xFF, 0xFF, 0x00, 0x00, 0xB8, 0x00 };

		[Fact]
		public void AMailFromABlockedIPAddressIsRejected()
		{
			using (IPAddressFilter filter = IPAddressFilterBlocking("192.0.2.0 - 192.0.2.255"))
			using (FilterMailTransaction transaction = new FilterMailTransaction(
				FilterMailTransaction.TextMail("anna@example.org", "<bob@example.net>", "Hello", "Hi Bob"), senderIP: "192.0.2.77"))
			{
				filter.FilterMessage(transaction);

				Assert.Equal(MailFilterResponseEnum.Reject, transaction.FilterResult.Result);
				Assert.Equal(100u, transaction.FilterResult.Score);
				Assert.Contains("192.0.2.77 blacklisted", transaction.FilterResult.Reason);
			}
		}

		[Fact]
		public void AMailWithTooManyRecipientsIsBlocked()
		{
			AddressCountFilterSettings settings = new AddressCountFilterSettings();
			settings.MailToThresholdCount = 2;
			using (AddressCountFilter filter = new AddressCountFilter())
			using (FilterMailTransaction transaction = new FilterMailTransaction(
				FilterMailTransaction.TextMail("anna@example.org", "<bob@example.net>, <carl@example.net>, <dora@example.net>", "Party", "All of you"),
				direction: MailDirectionEnum.Outbound))
			{
				filter.SetSettings(Stored(settings));
				filter.FilterMessage(transaction);

				Assert.Equal(MailFilterResponseEnum.Block, transaction.FilterResult.Result);
				Assert.Equal("TO field address count of 3 exceed threshold of 2", transaction.FilterResult.Reason);
			}
		}

		[Fact]
		public void AMailWithABlockedPhraseIsDenied()
		{
			using (ContentFilter filter = ContentFilterBlocking("cheap pills"))
			using (FilterMailTransaction transaction = new FilterMailTransaction(
				FilterMailTransaction.TextMail("anna@example.org", "<bob@example.net>", "Offer", "Buy cheap pills today.")))
			{
				filter.FilterMessage(transaction);

				Assert.Equal(MailFilterResponseEnum.Deny, transaction.FilterResult.Result);
				Assert.Equal("Blacklisted content phrase no. 1 found", transaction.FilterResult.Reason);
			}
		}

		[Fact]
		public void AMailWithABlockedAttachmentTypeIsDenied()
		{
			using (ContentFilter filter = ContentFilterBlocking("cheap pills"))
			using (FilterMailTransaction transaction = new FilterMailTransaction(MailWithAttachment("setup.exe", "application/octet-stream", EXECUTABLE)))
			{
				filter.FilterMessage(transaction);

				Assert.Equal(MailFilterResponseEnum.Deny, transaction.FilterResult.Result);
				Assert.Equal("Unwanted attachment \"exe\" found", transaction.FilterResult.Reason);
			}
		}

		[Fact]
		public void ACleanMailPassesTheFilters()
		{
			using (IPAddressFilter ipFilter = IPAddressFilterBlocking("192.0.2.0 - 192.0.2.255"))
			using (ContentFilter contentFilter = ContentFilterBlocking("cheap pills"))
			using (AddressCountFilter addressCountFilter = new AddressCountFilter())
			using (FilterMailTransaction transaction = new FilterMailTransaction(
				MailWithAttachment("minutes.pdf", "application/pdf", new byte[] { 0x25, 0x50, 0x44, 0x46, 0x2D, 0x31, 0x2E, 0x34 }), senderIP: "198.51.100.20"))
			{
				ipFilter.FilterMessage(transaction);
				Assert.Equal(MailFilterResponseEnum.Accept, transaction.FilterResult.Result);
				contentFilter.FilterMessage(transaction);
				Assert.Equal(MailFilterResponseEnum.Pass, transaction.FilterResult.Result);
				addressCountFilter.FilterMessage(transaction);
				Assert.Equal(MailFilterResponseEnum.Allow, transaction.FilterResult.Result);
				Assert.Equal(0u, transaction.FilterResult.Score);
			}
		}

		/// <summary>The Visa card scheme and the United States social security numbers of the privacy filter.</summary>
		internal static readonly Guid VISA_VALIDATOR = new Guid("{3C234F08-DBEA-4B54-A793-381EC7EA16B4}");
		internal static readonly Guid US_SSN_VALIDATOR = new Guid("{0F0F3369-2EDE-430F-906C-0FA92C760E43}");

		internal static PrivacyInformationFilter PrivacyFilterLookingFor(Guid creditCardValidator, Guid socialSecurityNumberValidator)
		{
			PrivacyInformationFilterSettings settings = new PrivacyInformationFilterSettings();
			settings.CreditcardValidatorGuidList.Add(creditCardValidator);
			settings.SocialSecurityNumberValidatorGuidList.Add(socialSecurityNumberValidator);
			settings.CleanType = PrivacyInformationFilterSettings.CleanTypeEnum.DeleteEmail;
			PrivacyInformationFilter filter = new PrivacyInformationFilter();
			filter.SetSettings(Stored(settings));
			return filter;
		}

		internal static MailFilterResponseEnum FilterOutbound(PrivacyInformationFilter filter, string body, out string reason)
		{
			using (FilterMailTransaction transaction = new FilterMailTransaction(
				FilterMailTransaction.TextMail("anna@example.org", "<bob@example.net>", "Details", body), direction: MailDirectionEnum.Outbound))
			{
				filter.FilterMessage(transaction);
				reason = transaction.FilterResult.Reason;
				return transaction.FilterResult.Result;
			}
		}

		[Fact]
		public void AMailFromABlockedSenderIsBlocked()
		{
			RunOnHost(ProductHostTypeEnum.HostedServer);
			SenderFilterSettings settings = new SenderFilterSettings();
			settings.GlobalBlackListDomains = new[] { "bad.example" };
			settings.WhitelistOutboundEmailAddresses = false;
			using (InternalSenderFilter filter = new InternalSenderFilter())
			using (FilterMailTransaction transaction = new FilterMailTransaction(
				FilterMailTransaction.TextMail("offers@bad.example", "<bob@example.net>", "Win", "You won"),
				mailFrom: "offers@bad.example", direction: MailDirectionEnum.Internal))
			{
				filter.SetSettings(Stored(settings));
				filter.FilterMessage(transaction);

				Assert.Equal(MailFilterResponseEnum.Block, transaction.FilterResult.Result);
				Assert.Equal(100u, transaction.FilterResult.Score);
				Assert.Equal("Blacklisted: GlobalBlackListDomainFound <bad.example>", transaction.FilterResult.Reason);
			}
		}

		[Fact]
		public void AMailCarryingACreditCardNumberIsCaught()
		{
			using (PrivacyInformationFilter filter = PrivacyFilterLookingFor(VISA_VALIDATOR, US_SSN_VALIDATOR))
			{
				string reason;
				Assert.Equal(MailFilterResponseEnum.Block, FilterOutbound(filter, "Please charge 4111 1111 1111 1111, thanks.", out reason));
				Assert.Equal("Private [Visa] (Credit card) information found", reason);
			}
		}

		[Fact]
		public void AMailCarryingANationalIDNumberIsCaught()
		{
			using (PrivacyInformationFilter filter = PrivacyFilterLookingFor(VISA_VALIDATOR, US_SSN_VALIDATOR))
			{
				string reason;
				Assert.Equal(MailFilterResponseEnum.Block, FilterOutbound(filter, "My social security number is 123-45-6789.", out reason));
				Assert.Contains("(Social Security Number) information found", reason);
			}
		}
	}
}
