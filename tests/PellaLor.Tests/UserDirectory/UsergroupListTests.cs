using System;
using System.IO;
using System.Linq;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using Xunit;

namespace PellaLor.Tests.UserDirectory
{
	[Collection("Process state")]
	public class UsergroupListTests : IDisposable
	{
		/// <summary>
		/// The SQLite data provider of the products, on a file of the default database folder.
		/// </summary>
		private sealed class TestDataProvider : PellaLor.Enterprise.Data.SQLite.DataProvider
		{
			public TestDataProvider()
				: base("server1")
			{
				DatabaseFileName = "usergroups.dat";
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

		private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly string _originalDatabasePath = Configuration.DefaultDatabasePath;

		public UsergroupListTests()
		{
			Configuration.DefaultDatabasePath = Path.Combine(_folder, "db");
		}

		public void Dispose()
		{
			Configuration.DefaultDatabasePath = _originalDatabasePath;
			if (Directory.Exists(_folder))
				Directory.Delete(_folder, true);
		}

		[Fact]
		public void TheUsergroupListStoredAsTheDirectoryDoesComesBackWithItsGroups()
		{
			Guid pluginID = Guid.NewGuid();
			Guid groupID = Guid.NewGuid();
			UsergroupList list = new UsergroupList();
			Usergroup global = new Usergroup();
			global.SetUsergroupID(PluginUsergroupConstants.GLOBAL_USERGROUPID);
			global.Name = "All usergroups";
			global.PluginsAllowed = new[] { pluginID };
			list.Add(global);
			Usergroup group = new Usergroup();
			group.SetUsergroupID(groupID);
			group.Name = "Sales";
			group.CompanyContactEmail = "boss@example.com";
			group.StatisticalMoneyRatio = 1.5f;
			group.TopDomains.Add("*.example.com");
			group.ExtendedProperties.City = "Oslo";
			list.Add(group);

			// as UsergroupDirectory.SaveSettings and LoadSettings
			using (TestDataProvider provider = new TestDataProvider())
			{
				provider.SetConfigurationValue(@"Configuration\Usergroup\Directory", "List", new ClusterAwareData<IUsergroupList>(list, "USERGROUPDIRECTORY"));
			}
			IUsergroupList loaded;
			using (TestDataProvider provider = new TestDataProvider())
			{
				loaded = provider.GetConfigurationValue(@"Configuration\Usergroup\Directory", "List") as IUsergroupList;
			}

			Assert.NotNull(loaded);
			Assert.Equal(2, loaded.Count);
			Assert.Equal(new[] { pluginID }, loaded.GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID).PluginsAllowed);
			IUsergroup sales = loaded.GetUsergroup(groupID);
			Assert.Equal("Sales", sales.Name);
			Assert.Equal("boss@example.com", sales.CompanyContactEmail);
			Assert.Equal(1.5f, sales.StatisticalMoneyRatio);
			Assert.Equal(new[] { "*.example.com" }, sales.TopDomains.ToArray());
			Assert.Equal("Oslo", sales.ExtendedProperties.City);
			Assert.True(sales.Validate());
			Assert.Null(loaded.GetUsergroup(Guid.NewGuid()));
		}

		[Fact]
		public void AnEditOfAUsergroupRaisesOneUpdate()
		{
			// the usergroup directory saves its whole list on every update a group raises
			Usergroup group = new Usergroup();
			int updates = 0;
			group.OnUpdate += delegate { updates++; };

			group.Name = "Sales";
			Assert.Equal(1, updates);

			group.BeginEdit();
			group.Name = "Support";
			group.CompanyName = "Example";
			group.EndEdit();
			Assert.Equal(2, updates);
		}
	}
}
