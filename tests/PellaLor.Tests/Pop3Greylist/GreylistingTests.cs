using System;
using System.Data.SQLite;
using System.IO;
using System.Net;
using PellaLor.Common;
using PellaLor.Common.Algorithms.GreyListing.Service.Data;
using PellaLor.Common.Net.Mail;
using Xunit;

namespace PellaLor.Tests.Pop3Greylist
{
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

		/// <summary>Moves the first sight of the sender's triplets back in time, as if the delay had passed.</summary>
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
		public void TheFirstAttemptOfATripletIsDelayedAndARetryAfterTheDelayPasses()
		{
			IGreyListingDataProvider table = GreyListingDataManager.Current;
			MailStrategy.EmailAddressData from = MailStrategy.SplitEmailAddress("alice@sender.example");

			Assert.Equal(GreyListingResultEnum.MailDelayed, table.PerformLingerCheck(Sender, from, "bob@local.example", 5));
			Assert.Equal(GreyListingResultEnum.MailDelayed, table.PerformLingerCheck(Sender, from, "bob@local.example", 5));
			AgeTriplets(6);
			Assert.Equal(GreyListingResultEnum.MailBoxInGreylistingTable, table.PerformLingerCheck(Sender, from, "bob@local.example", 5));
			// known from now on
			Assert.Equal(GreyListingResultEnum.MailBoxInGreylistingTable, table.PerformLingerCheck(Sender, from, "BOB@local.example", 5));
			// another recipient is another triplet
			Assert.Equal(GreyListingResultEnum.MailDelayed, table.PerformLingerCheck(Sender, from, "carol@local.example", 5));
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
