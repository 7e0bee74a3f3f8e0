/*
 * Test data manager whose CreateProvider always returns a new SQLite test provider, bypassing
 * settings and discovery, and which exposes the lazily cached instance.
 */
using System.Data.Common;
using PellaLor.Enterprise.Data.SQLite;

namespace PellaLor.Enterprise
{
	public class DataManagerTest : PellaLor.Enterprise.DataManager
	{
		public DataManagerTest() : base()
		{
		}

		#region IDataManager members
		public override PellaLor.Enterprise.Data.IDataProvider CreateProvider()
		{
			return new SQLiteDataProviderTest();
		}
		public PellaLor.Enterprise.Data.IDataProvider CurrentTestProvider
		{
			get
			{
				return this.CurrentProvider;
			}
		}
		#endregion


	}
}
