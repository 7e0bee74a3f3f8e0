using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SQLite;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
using PellaLor.Enterprise.UserDirectory;
using Xunit;

namespace PellaLor.Tests.Enterprise
{
	/// <summary>The provider interface an edition names for its honeypot store (as 017's IMailGatewayHoneypotDataProvider).</summary>
	public interface ITestHoneypotDataProvider : IExtendedSMTPFilteringDataProvider<IEnterpriseUser, byte[], EventSinkExtendedSMTPFilteringReportEmailData>
	{
	}

	/// <summary>An edition's honeypot data manager (as 017's MailGatewayHoneypotDataManager).</summary>
	public sealed class TestHoneypotDataManager : ExtendedSMTPFilteringDataManager<IEnterpriseUser, byte[], EventSinkExtendedSMTPFilteringReportEmailData, TestHoneypotDataManager, ITestHoneypotDataProvider>
	{
	}

	/// <summary>An edition's SQLite honeypot provider (as 017's MailGatewayHoneypotManagerDataProvider).</summary>
	internal sealed class TestHoneypotDataProvider : ExtendedSMTPFilteringDataProvider<IEnterpriseUser, byte[], EventSinkExtendedSMTPFilteringReportEmailData, TestHoneypotDataManager, ITestHoneypotDataProvider>, ITestHoneypotDataProvider
	{
	}

	/// <summary>
	/// The process-wide honeypot data manager over an esmtp.dat in a temp folder: the manager finds the
	/// edition's provider among the assemblies of the program folder, as the editions start it.
	/// </summary>
	public sealed class HoneypotStore : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

		public HoneypotStore()
		{
			string originalDatabasePath = Configuration.DefaultDatabasePath;
			Configuration.DefaultDatabasePath = _folder;
			try
			{
				Manager = TestHoneypotDataManager.Current;
			}
			finally
			{
				Configuration.DefaultDatabasePath = originalDatabasePath;
			}
		}

		public TestHoneypotDataManager Manager { get; private set; }

		public string DatabaseFile
		{
			get { return Path.Combine(_folder, "esmtp.dat"); }
		}

		public void Dispose()
		{
			Manager.Dispose();
			if (Directory.Exists(_folder))
				Directory.Delete(_folder, true);
		}
	}

	[Collection("Process state")]
	public class HoneypotStoreTests : IClassFixture<HoneypotStore>
	{
		private readonly HoneypotStore _store;

		public HoneypotStoreTests(HoneypotStore store)
		{
			_store = store;
		}

		private static EventSinkExtendedSMTPFilteringReportEmailData Candidate(string text, params string[] recipients)
		{
			EventSinkExtendedSMTPFilteringReportEmailData data = new EventSinkExtendedSMTPFilteringReportEmailData(recipients.Length, recipients.Length);
			data.MailDataAsBytes = Encoding.ASCII.GetBytes(text);
			data.HoneypotOriginalRecipientAddresses.AddRange(recipients);
			return data;
		}

		[Fact]
		public void CandidatesAreReportedOnceAfterTheirTimeoutAndRevokedMailsNever()
		{
			TestHoneypotDataManager manager = _store.Manager;
			const string spam = "Subject: offer\r\n\r\nbuy now\r\n";
			const string revoked = "Subject: resent\r\n\r\nhello\r\n";
			DateTime due = DateTime.UtcNow.AddMinutes(10);
			manager.LogHoneypotCandidateEmail(Candidate(spam, "a@example.org", "b@example.org"), due);
			// the same mail again only adds its new recipients
			manager.LogHoneypotCandidateEmail(Candidate(spam, "b@example.org", "c@example.org"), due);
			manager.LogHoneypotCandidateEmail(Candidate(revoked, "d@example.org"), due);
			manager.RevokeEmail(Encoding.ASCII.GetBytes(revoked));

			Assert.Null(manager.GetReportCandidates(DateTime.UtcNow));

			EventSinkExtendedSMTPFilteringReportEmailData report = manager.GetReportCandidates(due.AddMinutes(1));
			Assert.NotNull(report);
			Assert.Equal(spam, Encoding.ASCII.GetString(report.MailDataAsBytes));
			Assert.Equal(new[] { "a@example.org", "b@example.org", "c@example.org" }, report.HoneypotOriginalRecipientAddresses.ToArray());
			// handed out once; the revoked mail is not there either
			Assert.Null(manager.GetReportCandidates(due.AddMinutes(1)));
			Assert.True(File.Exists(_store.DatabaseFile));
		}

		[Fact]
		public void GreylistingDefersATripletUntilItsAcceptTimeThenAcceptsOneRetry()
		{
			TestHoneypotDataManager manager = _store.Manager;
			MailFilterSenderData sender = new MailFilterSenderData(IPAddress.Parse("192.0.2.7"), "mail.example.net", "Sender@Example.net");

			// a sender that must wait an hour is deferred on its retry too
			Assert.True(manager.ShouldGreylist("waiting@example.org", sender, 60));
			Assert.True(manager.ShouldGreylist("waiting@example.org", sender, 60));

			// an accept time already passed: the retry is accepted and the entry removed, so the next mail starts again
			Assert.True(manager.ShouldGreylist("due@example.org", sender, -1));
			Assert.False(manager.ShouldGreylist("due@example.org", new MailFilterSenderData(IPAddress.Parse("192.0.2.7"), "mail.example.net", "sender@example.NET"), -1));
			Assert.True(manager.ShouldGreylist("due@example.org", sender, -1));
		}

		[Fact]
		public void RoutedMailsAreCountedPerRouteTypeAndSummedPerDayForARedirectAddress()
		{
			TestHoneypotDataManager manager = _store.Manager;
			manager.LogRoutedEmail("typo@example.org", "routing-target@example.org", ExtendedSMTPFilteringStateEnum.IntelligentRouting);
			manager.LogRoutedEmail("typo@example.org", "routing-target@example.org", ExtendedSMTPFilteringStateEnum.IntelligentRouting);
			manager.LogRoutedEmail("typo@example.org", "routing-target@example.org", ExtendedSMTPFilteringStateEnum.CatchAll);
			manager.LogRoutedEmail("other@example.org", "elsewhere@example.org", ExtendedSMTPFilteringStateEnum.WildcardAddress);

			ExtendedSMTPFilteringStatisticList<IEnterpriseUser> statistics = manager.GetRoutedEmailStatistics(DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1), "routing-target@example.org");

			ExtendedSMTPFilteringStatisticsEntry entry = Assert.IsType<ExtendedSMTPFilteringStatisticsEntry>(Assert.Single(statistics));
			Assert.Equal("typo@example.org", entry.OriginalRecipientAddress);
			Assert.Equal(2UL, entry.IntelligentRoutingCount);
			Assert.Equal(1UL, entry.CatchAllCount);
			Assert.Equal(0UL, entry.WildcardAddressCount);
			Assert.Equal(DateTime.Today.ToUniversalTime(), entry.CreateTimeUTC);
			Assert.Empty(manager.GetRoutedEmailStatistics(DateTime.Today.AddDays(1), DateTime.MaxValue, "routing-target@example.org"));
		}

		[Fact]
		public void GroupingByOriginalRecipientSumsTheRowsAndLeavesTheListAsItWas()
		{
			DateTime today = DateTime.Today.ToUniversalTime();
			ExtendedSMTPFilteringStatisticList<IEnterpriseUser> statistics = new ExtendedSMTPFilteringStatisticList<IEnterpriseUser>();
			statistics.Add(new ExtendedSMTPFilteringStatisticsEntry { CreateTimeUTC = today, OriginalRecipientAddress = "typo@example.org", RedirectAddress = "routing-target@example.org", IntelligentRoutingCount = 2 });
			statistics.Add(new ExtendedSMTPFilteringStatisticsEntry { CreateTimeUTC = today.AddDays(1), OriginalRecipientAddress = "typo@example.org", RedirectAddress = "routing-target@example.org", IntelligentRoutingCount = 3 });
			IPluginMailEnabledEntity target = new PellaLor.Tests.Filters.TestPluginUser(Guid.NewGuid(), "routing-target@example.org");

			Assert.Equal(5UL, Assert.Single(statistics.GroupByOriginalRecipientAddress(today, today.AddDays(2), target)).IntelligentRoutingCount);
			// grouped again, the rows give the same sum
			Assert.Equal(5UL, Assert.Single(statistics.GroupByOriginalRecipientAddress(today, today.AddDays(2), target)).IntelligentRoutingCount);
			Assert.Equal(2UL, statistics[0].IntelligentRoutingCount);
		}

		[Fact]
		public void KnownAddressesOfDeletedOrMissingUsersAreDeprecated()
		{
			TestHoneypotDataManager manager = _store.Manager;
			Guid kept = Guid.NewGuid(), deleted = Guid.NewGuid(), dropped = Guid.NewGuid();
			manager.UpdateKnownEmailAddresses(new List<Pair<Guid, string>>
			{
				new Pair<Guid, string>(kept, "kept@example.org"),
				new Pair<Guid, string>(deleted, "deleted@example.org"),
				new Pair<Guid, string>(dropped, "dropped@example.org")
			});
			Assert.False(manager.IsDeprecatedEmailAddress("deleted@example.org"));

			manager.DeprecateUserEmailAddresses(new[] { deleted });
			Assert.True(manager.IsDeprecatedEmailAddress("deleted@example.org"));
			Assert.False(manager.IsDeprecatedEmailAddress("kept@example.org"));

			// a mailbox missing from the next full list stays known, as deprecated
			manager.UpdateKnownEmailAddresses(new List<Pair<Guid, string>> { new Pair<Guid, string>(kept, "kept@example.org") });
			Assert.True(manager.IsDeprecatedEmailAddress("dropped@example.org"));
			Assert.False(manager.IsDeprecatedEmailAddress("kept@example.org"));
			Assert.False(manager.IsDeprecatedEmailAddress("never@example.org"));
		}

		[Fact]
		public void EveryAddressOfAUserIsKnownAndOneTheUserNoLongerHasStaysDeprecated()
		{
			TestHoneypotDataManager manager = _store.Manager;
			Guid user = Guid.NewGuid();
			manager.UpdateKnownEmailAddresses(new List<Pair<Guid, string>> { new Pair<Guid, string>(user, "old@example.org") });
			manager.UpdateKnownEmailAddresses(new List<Pair<Guid, string>>
			{
				new Pair<Guid, string>(user, "new@example.org"),
				new Pair<Guid, string>(user, "alias@example.org")
			});
			Assert.True(manager.IsDeprecatedEmailAddress("old@example.org"));

			// the user's second address was stored too, so it is known as deprecated once it is gone
			manager.UpdateKnownEmailAddresses(new List<Pair<Guid, string>> { new Pair<Guid, string>(user, "alias@example.org") });
			Assert.True(manager.IsDeprecatedEmailAddress("new@example.org"));
			Assert.False(manager.IsDeprecatedEmailAddress("alias@example.org"));
		}
	}
}
