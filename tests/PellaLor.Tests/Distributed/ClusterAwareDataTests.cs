using System;
using System.Collections.Generic;
using System.IO;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Net.Distributed;
using Xunit;

namespace PellaLor.Tests.Distributed
{
	[Collection("Process state")]
	public class ClusterAwareDataTests : IDisposable
	{
		/// <summary>The products' SQLite data provider on a file of the default database folder.</summary>
		private sealed class TestDataProvider : PellaLor.Enterprise.Data.SQLite.DataProvider
		{
			public TestDataProvider(string clusterName)
				: base(clusterName)
			{
				DatabaseFileName = "distributed.dat";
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

		/// <summary>A cluster aware object that announces its changes under two keys, as a licence manager does.</summary>
		private sealed class Owner : IClusterAwareObject
		{
			public bool IsClusterMaster
			{
				get { return false; }
			}

			public string[] ClusterObjectKeys
			{
				get { return new[] { "LICENSE", "OTHER" }; }
			}

			public void OnClusterObjectUpdateCallback(string clusterObjectKey)
			{
			}
		}

		private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly string _originalDatabasePath = Configuration.DefaultDatabasePath;

		public ClusterAwareDataTests()
		{
			Configuration.DefaultDatabasePath = _folder;
		}

		public void Dispose()
		{
			Configuration.DefaultDatabasePath = _originalDatabasePath;
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void DataOfAnObjectIsAnnouncedUnderItsFirstKeyAndAListOfItemsUnderTheListsKey()
		{
			using (TestDataProvider server1 = new TestDataProvider("server1"))
			using (TestDataProvider server2 = new TestDataProvider("server2"))
			{
				bool isMaster;
				server1.SetConfigurationValue("License", "List", new ClusterAwareData<string>("keys", new Owner()));
				Assert.Equal(new List<string> { "LICENSE" }, server2.GetClusterAwareObjectUpdateKeys(new[] { "LICENSE", "OTHER" }, out isMaster));
				Assert.Equal("keys", server2.GetConfigurationValue("License", "List"));

				// a user written alone joins a list of the same key, which is announced once
				using (ClusterAwareDataList<Guid> users = new ClusterAwareDataList<Guid>(2, "USERLIST"))
				{
					users.Add(Guid.NewGuid());
					users.Add(new ClusterAwareData<Guid>(Guid.NewGuid(), "USERLIST"));
					server1.SetClusterAwareUpdateKey(users);
					Assert.Equal(2, users.Data.Count);
				}
				Assert.Equal(new List<string> { "USERLIST" }, server2.GetClusterAwareObjectUpdateKeys(new[] { "LICENSE", "USERLIST" }, out isMaster));
			}
		}
	}
}
