using System;
using System.Net;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.Filter.IPAddress.Datatypes;
using Xunit;

using ContentFilter = PellaLor.Common.Policy.Filter.Content.Inbound.ContentFilter;
using PrivacyInformationFilter = PellaLor.Common.Policy.Filter.PrivacyInformation.Outbound.PrivacyInformationFilter;

namespace PellaLor.Tests.Filters
{
	/// <summary>
	/// The rules the filter jobs rest on: the card checksum, address ranges, whole-word phrases and
	/// attachment types recognised by their content.
	/// </summary>
	[Collection("Process state")]
	public class PolicyFilterRuleTests
	{
		[Fact]
		public void ALuhnCheckLetsACardNumberWithAWrongCheckDigitPass()
		{
			using (PrivacyInformationFilter filter = PolicyFilterJobTests.PrivacyFilterLookingFor(PolicyFilterJobTests.VISA_VALIDATOR, PolicyFilterJobTests.US_SSN_VALIDATOR))
			{
				string reason;
				Assert.Equal(MailFilterResponseEnum.Positive, PolicyFilterJobTests.FilterOutbound(filter, "Please charge 4111 1111 1111 1112, thanks.", out reason));
				Assert.Null(reason);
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
		public void APhraseIsFoundOnlyAsAWholeWord()
		{
			using (ContentFilter filter = PolicyFilterJobTests.ContentFilterBlocking("cat"))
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
		public void AnExecutableUnderAnInnocentNameIsFoundByItsContent()
		{
			using (ContentFilter filter = PolicyFilterJobTests.ContentFilterBlocking("cheap pills"))
			using (FilterMailTransaction transaction = new FilterMailTransaction(
				PolicyFilterJobTests.MailWithAttachment("report.txt", "text/plain", PolicyFilterJobTests.EXECUTABLE)))
			{
				filter.FilterMessage(transaction);

				// The content is recognised as a program: the first executable type of the list names it.
				Assert.Equal(MailFilterResponseEnum.Deny, transaction.FilterResult.Result);
				Assert.Equal("Unwanted attachment \"com\" found", transaction.FilterResult.Reason);
			}
		}
	}
}
