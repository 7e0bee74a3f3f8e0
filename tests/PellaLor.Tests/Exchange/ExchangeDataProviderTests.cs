using System;
using System.IO;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Exchange.Data;
using PellaLor.Exchange.UserDirectory;
using Xunit;

namespace PellaLor.Tests.Exchange
{
	/// <summary>
	/// The Exchange edition's SQLite store (059, sem.dat): found as its data manager finds it, by the provider interface in the
	/// edition's Data folder (inspected in this domain, which resolves the edition's assembly from bin/Exchange, where an
	/// installation has it beside the library), it keeps the directory's users and hands their database state back.
	/// </summary>
	[Collection("Process state")]
	public class ExchangeDataProviderTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly string _originalDatabasePath = Configuration.DefaultDatabasePath;

		// bin/, where the tests lie (the runner's application domain has no entry assembly to locate it by)
		private static readonly string BinPath = Path.GetDirectoryName(typeof(ExchangeDataProviderTests).Assembly.Location);

		static ExchangeDataProviderTests()
		{
			// the edition's assembly lies in its own folder (bin/Exchange), where only its service finds its plug-ins
			AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs args)
			{
				string file = Path.Combine(BinPath, "Exchange", new System.Reflection.AssemblyName(args.Name).Name + ".dll");
				return File.Exists(file) ? System.Reflection.Assembly.LoadFrom(file) : null;
			};
		}

		public ExchangeDataProviderTests()
		{
			Directory.CreateDirectory(_folder);
			Configuration.DefaultDatabasePath = _folder;
		}

		public void Dispose()
		{
			Configuration.DefaultDatabasePath = _originalDatabasePath;
			if (Directory.Exists(_folder))
				Directory.Delete(_folder, true);
		}

		[Fact]
		public void TheStoreKeepsADirectoryUserAndHandsBackItsDatabaseState()
		{
			IExchangeDataProvider provider = DataProviderInfo.GetDatabaseProvider<IExchangeDataProvider>(Path.Combine(BinPath, "Exchange", "Data"), false);
			Assert.NotNull(provider);

			Guid uniqueID = Guid.NewGuid(), usergroupID = Guid.NewGuid(), policyGUID = Guid.NewGuid();
			ExchangeUser user = new ExchangeUser(uniqueID, "alice", "Alice", "alice@company.test", new[] { "a@company.test" }, usergroupID,
				UserStateEnum.FilterEnabled, UserTypeEnum.User, policyGUID, Guid.Empty, 1031, SecurityTypeEnum.User,
				"LDAP://127.0.0.1/CN=alice,DC=company,DC=test", "/o=Company/cn=alice", "EXCH1", false, null);
			provider.SetUserInformation(new ClusterAwareData<IExchangeUser>(user, "Users"), false);

			Assert.True(File.Exists(Path.Combine(_folder, "sem.dat")));
			ExchangeUserDatabaseState state;
			Assert.True(provider.GetUserDBStateByUniqueID(uniqueID, out state));
			Assert.Equal(usergroupID, state.UsergroupID);
			Assert.Equal(policyGUID, state.PolicyGUID);
			Assert.Equal(1031, state.LanguageID);
			Assert.Equal(UserStateEnum.FilterEnabled, state.Userstate);

			Assert.False(provider.GetUserDBStateByUniqueID(Guid.NewGuid(), out state));
		}

		/// <summary>
		/// Where the installation's database is SQL Server, the data manager's search of the Data folder finds the edition's
		/// SQL Server provider (its SEM tables; no server is reached here).
		/// </summary>
		[Fact]
		public void TheDataFolderHoldsTheSQLServerProviderForSQLServer()
		{
			DatabaseTypeEnum originalType = Configuration.DatabaseType;
			Configuration.DatabaseType = DatabaseTypeEnum.SQLServer;
			try
			{
				IExchangeDataProvider provider = DataProviderInfo.GetDatabaseProvider<IExchangeDataProvider>(Path.Combine(BinPath, "Exchange", "Data"), false);
				Assert.Equal("PellaLor.Exchange.Data.SqlServer.FullEdition.SqlServerExchangeDataProviderFullEdition", provider.GetType().FullName);
				Assert.Equal("SEM", ((IDatabaseObject)provider).DatabaseLogicalName);
			}
			finally
			{
				Configuration.DatabaseType = originalType;
			}
		}
	}
}
