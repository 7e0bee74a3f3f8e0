using System;
using System.Data.SqlClient;
using System.IO;
using Microsoft.Win32;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Data.SqlServer;
using PellaLor.MailGateway.Data;
using Xunit;

namespace PellaLor.Tests.Data
{
	/// <summary>
	/// The gateway's SQL Server provider (063 over 005 and 040), as its data manager finds it in bin/Data; no SQL Server
	/// runs here, so it is created and not connected.
	/// </summary>
	[Collection("Process state")]
	public class SqlServerDataProviderTests : IDisposable
	{
		private readonly string _storeKeyPath = WhitelabelConfiguration.RegistryRootPath + @"Database\" + DatabaseTypeEnum.SQLServer;
		private readonly bool _storeKeyExisted;

		public SqlServerDataProviderTests()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_storeKeyPath))
			{
				_storeKeyExisted = key != null;
			}
		}

		public void Dispose()
		{
			if (!_storeKeyExisted)
			{
				Registry.LocalMachine.DeleteSubKeyTree(_storeKeyPath, false);
			}
		}

		[Fact]
		public void TheSqlServerProviderIsChosenForSqlServerAndConnectsWithTheStoredConnectionProperties()
		{
			using (SqlSecureConnectionString stored = new SqlSecureConnectionString(DatabaseTypeEnum.SQLServer))
			{
				stored.Server = "sql.example.test";
				stored.Database = "Security";
				stored.IntegratedSecurity = false;
				stored.UserID = "gateway";
				stored.SetPassword("pass word");
				stored.SaveToStore();
			}
			string dataPath = Path.Combine(TestEnvironment.BinPath, "Data");

			SqlServerDataProvider provider = DataProviderInfo.GetDatabaseProvider<IMailGatewayDataProvider>(DatabaseTypeEnum.SQLServer, dataPath) as SqlServerDataProvider;
			IDatabaseObject sqlite = DataProviderInfo.GetDatabaseProvider<IMailGatewayDataProvider>(DatabaseTypeEnum.SQLite, dataPath) as IDatabaseObject;

			Assert.NotNull(provider);
			Assert.Equal("SMG_", provider.TablePrefix);
			SqlConnectionStringBuilder connection = new SqlConnectionStringBuilder(provider.DefaultConnectionString);
			Assert.Equal("sql.example.test", connection.DataSource);
			Assert.Equal("Security", connection.InitialCatalog);
			Assert.False(connection.IntegratedSecurity);
			Assert.Equal("gateway", connection.UserID);
			Assert.Equal("pass word", connection.Password);
			Assert.Equal(DatabaseTypeEnum.SQLite, sqlite.DatabaseType);
			provider.Dispose();
			((IDisposable)sqlite).Dispose();
		}
	}
}
