using System;
using System.Data.SQLite;
using System.IO;
using System.Net;
using PellaLor.Common;
using PellaLor.Common.Algorithms.GreyListing.Service.Data;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Settings;
using PellaLor.Enterprise.Policy.Filter.Greylisting;
using PellaLor.Enterprise.Policy.Filter.Greylisting.Inbound;
using PellaLor.Tests.Filters;
using Xunit;

namespace PellaLor.Tests.Pop3Greylist
{
	/// <summary>
	/// Greylisting: the triplets (sender IP address, sender, recipient) kept in SQLite, and the
	/// greylisting filter of a policy asked, as the engine asks it while the SMTP session names a
	/// recipient, whether to delay the mail.
	/// </summary>
	[Collection("Process state")]
	public class GreylistingTests : IDisposable
	{
		private static readonly IPAddress Sender = IPAddress.Parse("192.0.2.10");

		private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly string _originalDatabasePath = Configuration.DefaultDatabasePath;

		public GreylistingTests()
		{
			Configuration.DefaultDatabasePath = Path.Combine(_folder, "db");
			GreyListingDataManager.Close();
		}

		public void Dispose()
		{
			GreyListingDataManager.Close();
			Configuration.DefaultDatabasePath = _originalDatabasePath;
			Directory.Delete(_folder, true);
		}

		/// <summary>Moves the first sight of the triplets back in time, as if the delay had passed.</summary>
		private void AgeTriplets(int minutes)
		{
			using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Path.Combine(Configuration.DefaultDatabasePath, "greylisting.dat") + ";Version=3;"))
			{
				connection.Open();
				using (SQLiteCommand command = connection.CreateCommand())
				{
					command.CommandText = "UPDATE GreyList SET created=created-@ticks;";
					command.Parameters.Add(new SQLiteParameter("@ticks", TimeSpan.FromMinutes(minutes).Ticks));
					command.ExecuteNonQuery();
				}
			}
		}

		[Fact]
		public void TheFilterDelaysTheFirstAttemptOfATripletAndPassesARetryAfterTheDelay()
		{
			using (TestDataManager dataManager = new TestDataManager())
			using (GreylistingFilter filter = new GreylistingFilter())
			{
				PolicySettings policy = new PolicySettings(Guid.NewGuid(), PluginUsergroupConstants.DEFAULT_USERGROUPID, "Default", true);
				PolicySettingsListEx policies = new PolicySettingsListEx();
				policies.Policies.Add(policy);
				PolicyManager.Current.SetPolicyList(policies);
				try
				{
					GreylistingFilterSettings settings = new GreylistingFilterSettings();
					settings.AcceptSenderMinutes = 5;
					settings.AcceptSenderMinutesOfficeHours = 5;
					settings.PerformSPFLookup = false;
					filter.SetSettings(PolicyFilterRuleTests.Stored(settings));
					filter.InitializeMailFilter(policy.PolicyGuid);

					IPluginUser bob = new RecordingPluginHost.TestUser(Guid.NewGuid(), "bob@local.example");
					MailFilterSenderData alice = new MailFilterSenderData(Sender, "mail.sender.example", "alice@sender.example");

					Assert.Equal(MailFilterResponseEnum.Greylisted, filter.ShouldGreylist(bob, null, alice));
					Assert.Equal(MailFilterResponseEnum.Greylisted, filter.ShouldGreylist(bob, null, alice));
					AgeTriplets(6);
					Assert.Equal(MailFilterResponseEnum.Ok, filter.ShouldGreylist(bob, null, alice));
					// known from then on, also to the engines that ask through the event of the policy
					Assert.Equal(GreyListingResultEnum.MailBoxInGreylistingTable, GreylistingFilter.ShouldGreylistInternal(policy.PolicyGuid, "bob@local.example", alice));
					// another recipient is another triplet
					Assert.Equal(MailFilterResponseEnum.Greylisted, filter.ShouldGreylist(new RecordingPluginHost.TestUser(Guid.NewGuid(), "carol@local.example"), null, alice));

					// a mail that an earlier filter whitelisted is not greylisted
					Assert.False(filter.ShouldProcessMessage(MailFilterResponseEnum.Whitelisted));
					Assert.True(filter.ShouldProcessMessage(MailFilterResponseEnum.Accepted));

					filter.UninitializeMailFilter();
				}
				finally
				{
					PolicyManager.Current.Dispose();
				}
			}
		}

		[Fact]
		public void ADeliveringSenderVouchesForItsDomainAndABlockedMailIsDelayedAgain()
		{
			IGreyListingDataProvider table = GreyListingDataManager.Current;
			string[] bob = { "bob@local.example" };

			Assert.Equal(GreyListingResultEnum.MailDelayed, table.PerformLingerCheck(Sender, "alice@sender.example", bob, 5, GreyListingLingerCheckStateEnum.Pending));
			AgeTriplets(6);
			Assert.Equal(GreyListingResultEnum.MailBoxInGreylistingTable, table.PerformLingerCheck(Sender, "alice@sender.example", bob, 5, GreyListingLingerCheckStateEnum.Send));

			// another sender of the domain, from the same address, passes at once; from another address it does not
			Assert.Equal(GreyListingResultEnum.DomainInGreylistingTable, table.PerformLingerCheck(Sender, "dave@sender.example", bob, 5));
			Assert.Equal(GreyListingResultEnum.MailDelayed, table.PerformLingerCheck(IPAddress.Parse("192.0.2.99"), "erin@sender.example", bob, 5));

			// a mail of the triplet blocked by another filter takes it out of the table
			table.LingerCheckUpdateBlockedEmail(Sender, "alice@sender.example", bob);
			Assert.Equal(GreyListingResultEnum.MailDelayed, table.PerformLingerCheck(Sender, "alice@sender.example", bob, 5));
		}
	}
}
