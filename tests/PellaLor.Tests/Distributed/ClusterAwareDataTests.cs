using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Distributed;
using PellaLor.Enterprise;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Tests.Engine;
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

		/// <summary>An object of the engine's user directories that answers only the directory type configured when it was made.</summary>
		private sealed class TypedStandIn : RealProxy
		{
			private readonly UserDirectoryTypeEnum _type = EnterpriseConfiguration.UserDirectoryType;

			public TypedStandIn(Type type)
				: base(type)
			{
			}

			public override IMessage Invoke(IMessage message)
			{
				IMethodCallMessage call = (IMethodCallMessage)message;
				return new ReturnMessage(call.MethodName == "get_UserDirectoryType" ? (object)_type : null, null, 0, call.LogicalCallContext, call);
			}
		}

		/// <summary>The engine's user directory provider, which an edition makes with its own directories.</summary>
		private sealed class DirectoryProvider : EnterpriseUserDirectoryProvider<EngineHarness.IHarnessUserDirectory, EngineHarness.HarnessUser>
		{
			protected override EngineHarness.IHarnessUserDirectory CreateEnterpriseDirectory()
			{
				return (EngineHarness.IHarnessUserDirectory)new TypedStandIn(typeof(EngineHarness.IHarnessUserDirectory)).GetTransparentProxy();
			}

			protected override IEnterpriseUserDirectorySettingsProvider CreateEnterpriseUserDirectorySettingsProvider()
			{
				return (IEnterpriseUserDirectorySettingsProvider)new TypedStandIn(typeof(IEnterpriseUserDirectorySettingsProvider)).GetTransparentProxy();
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

		[Fact]
		public void AServerTakesTheDirectoryTypeThatAnotherServerOfTheClusterStoredInTheSharedConfiguration()
		{
			NameValueCollection previousSettings = Configuration.AppSettings;
			Configuration.AppSettings = new NameValueCollection { { "ConfigurationFile", "SharedConfiguration.xml" } };
			Configuration.InstallationPath = _folder;
			Directory.CreateDirectory(Configuration.ConfigurationPath);
			try
			{
				EnterpriseConfiguration.UserDirectoryType = UserDirectoryTypeEnum.DatabaseDirectory;
				using (DirectoryProvider provider = new DirectoryProvider())
				{
					Assert.Equal(UserDirectoryTypeEnum.DatabaseDirectory, provider.Current.UserDirectoryType);

					// another server stores the new type and announces the change under the provider's key
					EnterpriseConfiguration.UserDirectoryType = UserDirectoryTypeEnum.ActiveDirectory;
					provider.OnClusterObjectUpdateCallback(provider.ClusterObjectKeys[0]);
					Assert.Equal(UserDirectoryTypeEnum.ActiveDirectory, provider.Current.UserDirectoryType);
				}
			}
			finally
			{
				ObjectContainer.RemoveSingleton<IEnterpriseUserDirectorySettingsProvider>();
				Configuration.InstallationPath = null;
				Configuration.AppSettings = previousSettings;
			}
		}
	}
}
