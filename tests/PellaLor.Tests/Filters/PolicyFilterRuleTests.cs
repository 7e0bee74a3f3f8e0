using System;
using System.IO;
using System.Net;
using PellaLor.Common;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Common.Policy.Filter.IPAddress.Datatypes;
using PellaLor.Common.Policy.Filter.PrivacyInformation;
using PellaLor.Common.Policy.Filter.Sender;
using Xunit;

using ContentFilter = PellaLor.Common.Policy.Filter.Content.Inbound.ContentFilter;
using PrivacyInformationFilter = PellaLor.Common.Policy.Filter.PrivacyInformation.Outbound.PrivacyInformationFilter;
using SenderFilter = PellaLor.Common.Policy.Filter.Sender.Inbound.SenderFilter;
using TrustedSenderFilter = PellaLor.Common.Policy.Filter.TrustedSender.Outbound.TrustedSenderFilter;

namespace PellaLor.Tests.Filters
{
	/// <summary>
	/// The rules the filter jobs rest on: the card checksum, address ranges, whole-word phrases,
	/// attachment types recognised by their content, trusted senders learned from outbound mail and the
	/// senders a user blocks from the toolbar.
	/// </summary>
	[Collection("Process state")]
	public class PolicyFilterRuleTests
	{
		/// <summary>The United Arab Emirates ID numbers of the privacy filter, which begin with 784.</summary>
		private static readonly Guid UAE_ID_VALIDATOR = new Guid("{5D15B8D0-2E07-425A-8E1F-C55AB5782D54}");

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

		private static ContentFilter ContentFilterBlocking(string phrase)
		{
			ContentFilter filter = new ContentFilter();
			filter.SetSettings(Stored(PolicyFilterJobTests.ContentBlocking(phrase)));
			return filter;
		}

		[Fact]
		public void ALuhnCheckLetsACardNumberWithAWrongCheckDigitPass()
		{
			using (PrivacyInformationFilter filter = new PrivacyInformationFilter())
			using (FilterMailTransaction transaction = new FilterMailTransaction(
				FilterMailTransaction.TextMail("anna@example.org", "<bob@example.net>", "Details", "Please charge 4111 1111 1111 1112, thanks."), direction: MailDirectionEnum.Outbound))
			{
				filter.SetSettings(Stored(PolicyFilterJobTests.PrivacyLookingForCardsAndSSNs()));
				filter.FilterMessage(transaction);
				Assert.Equal(MailFilterResponseEnum.Positive, transaction.FilterResult.Result);
				Assert.Null(transaction.FilterResult.Reason);
			}
		}

		[Fact]
		public void AnEmiratesIDNumberStartingWithItsFixedPrefixIsCaught()
		{
			PrivacyInformationFilterSettings settings = new PrivacyInformationFilterSettings();
			settings.SocialSecurityNumberValidatorGuidList.Add(UAE_ID_VALIDATOR);
			settings.CleanType = PrivacyInformationFilterSettings.CleanTypeEnum.DeleteEmail;
			using (PrivacyInformationFilter filter = new PrivacyInformationFilter())
			using (FilterMailTransaction transaction = new FilterMailTransaction(
				FilterMailTransaction.TextMail("anna@example.org", "<bob@example.net>", "Details", "My Emirates ID is 784-1985-1234567-1, thanks."), direction: MailDirectionEnum.Outbound))
			{
				filter.SetSettings(Stored(settings));
				filter.FilterMessage(transaction);
				Assert.Equal(MailFilterResponseEnum.Negative, transaction.FilterResult.Result);
				Assert.Contains("(Social Security Number) information found", transaction.FilterResult.Reason);
			}
		}

		[Fact]
		public void AnIPAddressRangeHoldsBothEndsAndNothingBeyond()
		{
			IExIPAddressEntry range = Assert.Single(ExIPAddressEntryParser.Parse("10.0.0.10 - 10.0.0.20"));

			Assert.IsType<ExIPAddressRange>(range);
			Assert.True(range.CheckIPAddress(IPAddress.Parse("10.0.0.10")));
			Assert.True(range.CheckIPAddress(IPAddress.Parse("10.0.0.20")));
			Assert.False(range.CheckIPAddress(IPAddress.Parse("10.0.0.21")));
			Assert.False(range.CheckIPAddress(IPAddress.Parse("10.0.0.9")));
			Assert.IsType<ExIPAdressDomainName>(Assert.Single(ExIPAddressEntryParser.Parse("10.0.0.300")));
		}

		[Fact]
		public void AnIPv4AddressEntryCatchesTheSenderOfADualStackListener()
		{
			// such a listener gives an IPv4 sender as ::ffff:a.b.c.d
			IExIPAddressEntry entry = Assert.Single(ExIPAddressEntryParser.Parse("10.0.0.10"));

			Assert.True(entry.CheckIPAddress(IPAddress.Parse("::ffff:10.0.0.10")));
			Assert.False(entry.CheckIPAddress(IPAddress.Parse("::ffff:10.0.0.11")));
		}

		[Fact]
		public void APhraseIsFoundOnlyAsAWholeWord()
		{
			using (ContentFilter filter = ContentFilterBlocking("cat"))
			{
				using (FilterMailTransaction transaction = new FilterMailTransaction(
					FilterMailTransaction.TextMail("anna@example.org", "<bob@example.net>", "Code", "Please concatenate the files.")))
				{
					filter.FilterMessage(transaction);
					Assert.Equal(MailFilterResponseEnum.Pass, transaction.FilterResult.Result);
				}
				using (FilterMailTransaction transaction = new FilterMailTransaction(
					FilterMailTransaction.TextMail("anna@example.org", "<bob@example.net>", "Pets", "Our cat, Tom.")))
				{
					filter.FilterMessage(transaction);
					Assert.Equal(MailFilterResponseEnum.Deny, transaction.FilterResult.Result);
				}
			}
		}

		[Fact]
		public void APhraseIsFoundAsAWholeWordAfterItStoodInsideAnotherWord()
		{
			using (ContentFilter filter = ContentFilterBlocking("cat"))
			using (FilterMailTransaction transaction = new FilterMailTransaction(
				FilterMailTransaction.TextMail("anna@example.org", "<bob@example.net>", "Pets", "Please concatenate the notes about our cat, Tom.")))
			{
				filter.FilterMessage(transaction);
				Assert.Equal(MailFilterResponseEnum.Deny, transaction.FilterResult.Result);
			}
		}

		[Fact]
		public void AnExecutableUnderAnInnocentNameIsFoundByItsContent()
		{
			using (ContentFilter filter = ContentFilterBlocking("cheap pills"))
			using (FilterMailTransaction transaction = new FilterMailTransaction(
				FilterEngine.MailWithAttachment("report.txt", "text/plain", PolicyFilterJobTests.EXECUTABLE)))
			{
				filter.FilterMessage(transaction);

				// The content is recognised as a program: the first executable type of the list names it.
				Assert.Equal(MailFilterResponseEnum.Deny, transaction.FilterResult.Result);
				Assert.Equal("Unwanted attachment \"com\" found", transaction.FilterResult.Reason);
			}
		}

		[Fact]
		public void TheToolbarsBlockButtonsPutTheSenderOnTheUsersBlacklist()
		{
			SenderFilterUserSettings settings = new SenderFilterUserSettings();
			settings.UserWhiteListDomains = new[] { "bad.example" };

			Assert.True(settings.FireToolbarEvents(ToolbarCommandTypeEnum.BlockDomainButton, new[] { "bad.example" }));
			Assert.True(settings.FireToolbarEvents(ToolbarCommandTypeEnum.BlockSenderButton, new[] { "spam@other.example" }));
			Assert.Equal(new[] { "bad.example" }, settings.UserBlackListDomains);
			Assert.Empty(settings.UserWhiteListDomains);
			Assert.Equal(new[] { "spam@other.example" }, settings.UserBlackListEmails);
			Assert.Empty(settings.UserWhiteListEmails);
		}

		[Fact]
		public void ARecipientOfOutboundMailBecomesATrustedSender()
		{
			string folder = Path.Combine(Path.GetTempPath(), "pellalor-trusted-" + Guid.NewGuid().ToString("N"));
			string originalDatabasePath = Configuration.DefaultDatabasePath;
			Configuration.DefaultDatabasePath = folder;
			Directory.CreateDirectory(folder);
			FilterEngine.RunOnHost(ProductHostTypeEnum.HostedServer);
			Guid policy = Guid.NewGuid();
			TestPluginUser bob = new TestPluginUser(Guid.NewGuid(), "bob@example.net");
			string fromCarol = FilterMailTransaction.TextMail("carol@partner.example", "<bob@example.net>", "Re: offer", "Thanks, Bob");
			try
			{
				using (SenderFilter senderFilter = new SenderFilter())
				using (TrustedSenderFilter trustedSenderFilter = new TrustedSenderFilter())
				{
					senderFilter.InitializeMailFilter(policy);
					trustedSenderFilter.InitializeMailFilter(policy);
					SenderFilterSettings settings = Stored(new SenderFilterSettings());
					senderFilter.SetSettings(settings);
					trustedSenderFilter.SetSettings(settings);

					using (FilterMailTransaction before = new FilterMailTransaction(fromCarol, mailFrom: "carol@partner.example", user: bob))
					{
						senderFilter.FilterMessage(before);
						Assert.Equal(MailFilterResponseEnum.PassOnAsNeutral, before.FilterResult.Result);
					}

					using (FilterMailTransaction outbound = new FilterMailTransaction(
						FilterMailTransaction.TextMail("bob@example.net", "<carol@partner.example>", "Offer", "Hello Carol"),
						mailFrom: "bob@example.net", mailTo: new[] { "carol@partner.example" }, user: bob, direction: MailDirectionEnum.Outbound))
					{
						trustedSenderFilter.FilterMessage(outbound);
					}

					using (FilterMailTransaction after = new FilterMailTransaction(fromCarol, mailFrom: "carol@partner.example", user: bob))
					{
						senderFilter.FilterMessage(after);
						Assert.Equal(MailFilterResponseEnum.Whitelisted, after.FilterResult.Result);
						Assert.Equal("Whitelisted: Trusted sender <carol@partner.example>", after.FilterResult.Reason);
					}

					trustedSenderFilter.UninitializeMailFilter();
					senderFilter.UninitializeMailFilter();
				}
			}
			finally
			{
				Configuration.DefaultDatabasePath = originalDatabasePath;
				try
				{
					Directory.Delete(folder, true);
				}
				catch (IOException)
				{
				}
			}
		}
	}
}
