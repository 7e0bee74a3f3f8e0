using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.License;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Data.Statistics;
using Xunit;

namespace PellaLor.Tests.Data
{
	[Collection("Process state")]
	public class SQLiteDataProviderTests : IDisposable
	{
		/// <summary>
		/// The smallest product provider: the SQLite data provider of the products, on a file of
		/// the default database folder, as a server of the given cluster name.
		/// </summary>
		private sealed class TestDataProvider : PellaLor.Enterprise.Data.SQLite.DataProvider
		{
			public TestDataProvider(string clusterName, string fileName)
				: base(clusterName)
			{
				DatabaseFileName = fileName;
			}

			public override string DatabaseFileName { get; set; }

			public override bool IsSupportedBySolution
			{
				get { return true; }
			}

			public override string DatabaseLogicalName
			{
				get { return "Test"; }
			}
		}

		/// <summary>The edition's types of core login, as each edition derives them.</summary>
		private sealed class LoginType : CoreLoginTypeEnum
		{
			public static readonly LoginType Server = new LoginType(1, "Server");
			public static readonly LoginType Web = new LoginType(2, "Web");

			private LoginType(byte value, string description)
				: base(value, description)
			{
			}
		}

		private static readonly Guid SenderFilter = new Guid("{22222222-0000-0000-0000-000000000001}");
		private static readonly Guid ContentFilter = new Guid("{22222222-0000-0000-0000-000000000002}");

		/// <summary>
		/// An inbound mail as the mail processor counts it: both filters looked at it, and the
		/// content filter decided with the verdict unless that is IsFalsePositive.
		/// </summary>
		private static IStatisticsContainer Mail(Guid user, DateTime time, MailFilterResponseEnum verdict)
		{
			List<IPair<Guid, MailFilterResponseEnum>> responses = new List<IPair<Guid, MailFilterResponseEnum>>
			{
				new Pair<Guid, MailFilterResponseEnum>(SenderFilter, MailFilterResponseEnum.IsFalsePositive),
				new Pair<Guid, MailFilterResponseEnum>(ContentFilter, MailFilterResponseEnum.IsFalsePositive)
			};
			if (verdict != MailFilterResponseEnum.IsFalsePositive)
				responses.Add(new Pair<Guid, MailFilterResponseEnum>(ContentFilter, verdict));
			return new StatisticsContainer(user, responses, MailDirectionEnum.Inbound, Guid.Empty, Guid.Empty, Guid.Empty, time);
		}

		private static PeriodStatistics AllTheTime(TestDataProvider provider)
		{
			return PeriodStatisticsList.CreateTotalStatistics(provider.GetPeriodStatistics(DateTime.MinValue, DateTime.MaxValue, Guid.Empty, Guid.Empty, Guid.Empty, MailDirectionEnum.Inbound),
				DateTime.MinValue, Guid.Empty, MailDirectionEnum.Inbound, MailFilterLicenseTypeRequiredEnum.Normal);
		}

		private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly string _originalDatabasePath = Configuration.DefaultDatabasePath;

		public SQLiteDataProviderTests()
		{
			// the folder does not exist yet: the provider creates it with the database
			Configuration.DefaultDatabasePath = Path.Combine(_folder, "db");
		}

		public void Dispose()
		{
			Configuration.DefaultDatabasePath = _originalDatabasePath;
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void TheDatabaseIsCreatedFromItsSchemaAndKeepsValuesAndRecords()
		{
			Guid installation = Guid.NewGuid();
			using (TestDataProvider provider = new TestDataProvider("server1", "test.dat"))
			{
				Assert.True(provider.ValidateDatabase());
				Assert.True(File.Exists(Path.Combine(Configuration.DefaultDatabasePath, "test.dat")));

				provider.SetConfigurationValue("Configuration\\Test", "Name", "first");
				provider.SetConfigurationValue("Configuration\\Test", "Name", "second");
				provider.SetConfigurationValue("Configuration\\Test", "Count", 42);
				provider.SetSolutionSetting("Language", "en");
				provider.SetCoreLoginID(installation, LoginType.Server, 1234567890123UL);
			}

			using (TestDataProvider provider = new TestDataProvider("server1", "test.dat"))
			{
				Assert.Equal("second", provider.GetConfigurationValue("Configuration\\Test", "Name"));
				Assert.Equal(42, provider.GetConfigurationValue("Configuration\\Test", "Count"));
				Assert.Null(provider.GetConfigurationValue("Configuration\\Test", "Missing"));
				Assert.Equal(new[] { "second", "none" }, provider.GetMultipleConfigurationValues("Configuration\\Test", new[] { "Name", "Missing" }, "none"));
				Assert.Equal("en", provider.GetSolutionSetting("Language"));

				ulong accountID;
				DateTime lastUsed;
				Assert.True(provider.GetCoreLoginID(installation, LoginType.Server, out accountID, out lastUsed));
				Assert.Equal(1234567890123UL, accountID);
				Assert.Equal(DateTime.Now.Date, lastUsed.ToLocalTime().Date);
				Assert.False(provider.GetCoreLoginID(installation, LoginType.Web, out accountID, out lastUsed));

				provider.DeleteConfigurationKey("Configuration\\Test");
				Assert.Null(provider.GetConfigurationValue("Configuration\\Test", "Name"));
				Assert.Equal("en", provider.GetSolutionSetting("Language"));
			}
		}

		[Fact]
		public void AClusterAwareSettingChangedOnOneServerIsSeenOnceByTheOther()
		{
			using (TestDataProvider server1 = new TestDataProvider("server1", "cluster.dat"))
			using (TestDataProvider server2 = new TestDataProvider("server2", "cluster.dat"))
			{
				bool isMaster;
				server1.SetConfigurationValue("Configuration\\Usergroup\\Directory", "List", new ClusterAwareData<string>("groups", "USERGROUPDIRECTORY"));

				Assert.Equal(new List<string> { "USERGROUPDIRECTORY" }, server2.GetClusterAwareObjectUpdateKeys(new[] { "USERGROUPDIRECTORY" }, out isMaster));
				Assert.Equal("groups", server2.GetConfigurationValue("Configuration\\Usergroup\\Directory", "List"));
				// seen once; the server that made the change is not told about it
				Assert.Null(server2.GetClusterAwareObjectUpdateKeys(new[] { "USERGROUPDIRECTORY" }, out isMaster));
				Assert.Null(server1.GetClusterAwareObjectUpdateKeys(new[] { "USERGROUPDIRECTORY" }, out isMaster));

				// a delete with the cluster key is a change as well
				server2.DeleteConfigurationValue("Configuration\\Usergroup\\Directory", "List", "USERGROUPDIRECTORY");
				Assert.Equal(new List<string> { "USERGROUPDIRECTORY" }, server1.GetClusterAwareObjectUpdateKeys(new[] { "USERGROUPDIRECTORY" }, out isMaster));
				Assert.Null(server1.GetConfigurationValue("Configuration\\Usergroup\\Directory", "List"));
			}
		}

		[Fact]
		public void TheFirstServerBecomesClusterMasterUntilItsClaimIsTenMinutesOld()
		{
			using (TestDataProvider server1 = new TestDataProvider("server1", "master.dat"))
			using (TestDataProvider server2 = new TestDataProvider("server2", "master.dat"))
			{
				Assert.True(server1.GetIsClusterMaster());
				Assert.False(server2.GetIsClusterMaster());
				bool isMaster;
				server2.GetClusterAwareObjectUpdateKeys(new string[0], out isMaster);
				Assert.False(isMaster);

				server1.SetConfigurationValue("ClusterMaster", "timestamp", DateTime.UtcNow.AddMinutes(-11).ToFileTimeUtc());
				Assert.True(server2.GetIsClusterMaster());
				Assert.False(server1.GetIsClusterMaster());
			}
		}

		[Fact]
		public void AnOlderDatabaseGetsTheMissingColumnsAndKeepsItsRows()
		{
			string file = Path.Combine(Configuration.DefaultDatabasePath, "old.dat");
			Directory.CreateDirectory(Configuration.DefaultDatabasePath);
			using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + file + ";Version=3;"))
			{
				connection.Open();
				using (SQLiteCommand command = connection.CreateCommand())
				{
					command.CommandText = "CREATE TABLE CoreLoginData (accountID INTEGER NOT NULL, uniqueID TEXT NOT NULL, coreLoginType INTEGER NOT NULL, lastUsed INTEGER NOT NULL);" +
					                      "INSERT INTO CoreLoginData VALUES (7, @uniqueID, 1, @lastUsed);";
					command.Parameters.Add(new SQLiteParameter("@uniqueID", DbType.String)).Value = Guid.Empty.ToString("D");
					command.Parameters.Add(new SQLiteParameter("@lastUsed", DbType.Int64)).Value = DateTime.UtcNow.AddDays(-3).ToFileTimeUtc();
					command.ExecuteNonQuery();
				}
			}

			using (TestDataProvider provider = new TestDataProvider("server1", "old.dat"))
			{
				Assert.True(provider.ValidateDatabase());
				ulong accountID;
				DateTime lastUsed;
				// the added 'uninstalled' column reads as false; the row is refreshed as used today
				Assert.True(provider.GetCoreLoginID(Guid.Empty, LoginType.Server, out accountID, out lastUsed));
				Assert.Equal(7UL, accountID);
				Assert.Equal(DateTime.Now.Date, lastUsed.Date);
			}
		}

		[Fact]
		public void ConvertingCopiesTheSettingsAndRecordsToAnotherDatabase()
		{
			Guid installation = Guid.NewGuid();
			using (TestDataProvider source = new TestDataProvider("server1", "source.dat"))
			using (TestDataProvider destination = new TestDataProvider("server1", "destination.dat"))
			{
				source.SetConfigurationValue("License", "Key", "ABC");
				source.SetCoreLoginID(installation, LoginType.Server, 99UL);
				destination.SetConfigurationValue("License", "Old", "gone");

				Assert.True(source.ConvertTo(destination));

				Assert.Equal("ABC", destination.GetConfigurationValue("License", "Key"));
				Assert.Null(destination.GetConfigurationValue("License", "Old"));
				ulong accountID;
				DateTime lastUsed;
				Assert.True(destination.GetCoreLoginID(installation, LoginType.Server, out accountID, out lastUsed));
				Assert.Equal(99UL, accountID);
			}
		}

		[Fact]
		public void ProcessedMailsAreCountedAndReadBackByPeriodAndAsTopMailboxes()
		{
			Guid alice = Guid.NewGuid();
			Guid bob = Guid.NewGuid();
			DateTime nine = DateTime.Today.AddHours(9);
			List<IStatisticsContainer> mails = new List<IStatisticsContainer>
			{
				Mail(alice, nine.AddMinutes(5), MailFilterResponseEnum.IsSpam),
				Mail(bob, nine.AddMinutes(10), MailFilterResponseEnum.IsWhitelist),
				Mail(alice, nine.AddMinutes(20), MailFilterResponseEnum.IsFalsePositive),
				Mail(alice, nine.AddHours(2), MailFilterResponseEnum.IsSpam)
			};
			// as StatisticsManager hands them on: sorted, in one batch
			mails.Sort();
			using (TestDataProvider provider = new TestDataProvider("server1", "statistics.dat"))
			{
				provider.IncrementStatistics(mails.ToArray());

				// a period of one day: a row per filter and hour
				PeriodStatisticsList day = provider.GetPeriodStatistics(DateTime.Today, DateTime.Today.AddHours(23), Guid.Empty, Guid.Empty, Guid.Empty, MailDirectionEnum.Inbound);
				Assert.Equal(4, day.Count);
				PeriodStatistics contentAtNine = day.Single(p => p.FilterGUID == ContentFilter && p.TimeStamp == nine.ToUniversalTime());
				Assert.Equal(new long[] { 3, 1, 1 }, new[] { contentAtNine.Processed, contentAtNine.Blocked, contentAtNine.Ignored });
				Assert.Empty(provider.GetPeriodStatistics(DateTime.Today, DateTime.Today.AddHours(23), Guid.Empty, Guid.Empty, Guid.Empty, MailDirectionEnum.Outbound));

				// the totals count each mail once, though two filters looked at it
				PeriodStatistics total = AllTheTime(provider);
				Assert.Equal(new long[] { 4, 2, 1 }, new[] { total.Processed, total.Blocked, total.Ignored });

				TopMailboxesStatistics top = Assert.Single(provider.GetTopMailboxStatistics(DateTime.Today, DateTime.Today.AddDays(1), Guid.Empty, Guid.Empty, MailDirectionEnum.Inbound, 1));
				Assert.Equal(alice, top.ProcessingUniqueID);
				Assert.Equal(3UL, top.ProcessingTotal);
				Assert.Equal(alice, top.BlockingUniqueID);
				Assert.Equal(2UL, top.BlockingTotal);
				Assert.Equal(bob, top.IgnoringUniqueID);
				Assert.Equal("[UNKNOWNDBUSER]", top.IgnoringUsername);
			}
		}

		[Fact]
		public void TopMailboxesOfAPolicyCountOnlyTheMailsOfThatPolicy()
		{
			Guid alice = Guid.NewGuid();
			Guid bob = Guid.NewGuid();
			Guid policy = Guid.NewGuid();
			Guid otherPolicy = Guid.NewGuid();
			DateTime nine = DateTime.Today.AddHours(9);
			List<IPair<Guid, MailFilterResponseEnum>> spam = new List<IPair<Guid, MailFilterResponseEnum>>
			{
				new Pair<Guid, MailFilterResponseEnum>(ContentFilter, MailFilterResponseEnum.IsSpam)
			};
			List<IStatisticsContainer> mails = new List<IStatisticsContainer>
			{
				new StatisticsContainer(alice, spam, MailDirectionEnum.Inbound, policy, Guid.Empty, Guid.Empty, nine),
				new StatisticsContainer(bob, spam, MailDirectionEnum.Inbound, otherPolicy, Guid.Empty, Guid.Empty, nine.AddMinutes(1)),
				new StatisticsContainer(bob, spam, MailDirectionEnum.Inbound, otherPolicy, Guid.Empty, Guid.Empty, nine.AddMinutes(2))
			};
			mails.Sort();
			using (TestDataProvider provider = new TestDataProvider("server1", "policies.dat"))
			{
				provider.IncrementStatistics(mails.ToArray());

				TopMailboxesStatistics top = Assert.Single(provider.GetTopMailboxStatistics(DateTime.Today, DateTime.Today.AddDays(1), policy, Guid.Empty, MailDirectionEnum.Inbound, 1));
				Assert.Equal(alice, top.BlockingUniqueID);
				Assert.Equal(1UL, top.BlockingTotal);
			}
		}

		[Fact]
		public void DaysMoreThan32DaysAgoAreFoldedIntoTheTotalsAndLeaveThePeriods()
		{
			Guid alice = Guid.NewGuid();
			DateTime old = DateTime.Today.AddDays(-40);
			using (TestDataProvider provider = new TestDataProvider("server1", "archive.dat"))
			{
				provider.IncrementStatistics(new[] { Mail(alice, old.AddHours(9), MailFilterResponseEnum.IsSpam), Mail(alice, old.AddDays(1).AddHours(9), MailFilterResponseEnum.IsSpam),
				                                     Mail(alice, DateTime.Today.AddHours(9), MailFilterResponseEnum.IsFalsePositive) });
				// the first period query of a day archives; another test may have run it today
				DataStatisticsContainer.ArchivedTimeStamp = DateTime.MinValue;

				Assert.Empty(provider.GetPeriodStatistics(old, old.AddHours(23), Guid.Empty, Guid.Empty, Guid.Empty, MailDirectionEnum.Inbound));
				PeriodStatistics total = AllTheTime(provider);
				Assert.Equal(new long[] { 3, 2 }, new[] { total.Processed, total.Blocked });
			}
		}
	}
}
