using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.License;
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
	}
}
