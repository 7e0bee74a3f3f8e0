// Stands in for System.Data.SQLite.SQLiteFactory: the provider factory that DbProviderFactories
// hands out for the invariant name "System.Data.SQLite" (registered in a program's .config).
using System.Data.Common;

namespace System.Data.SQLite
{
	/// <summary>
	/// Creates the SQLite provider's connections.
	/// </summary>
	public sealed class SQLiteFactory : DbProviderFactory
	{
		/// <summary>The one factory, which DbProviderFactories looks up by this name.</summary>
		public static readonly SQLiteFactory Instance = new SQLiteFactory();

		public override DbConnection CreateConnection()
		{
			return new SQLiteConnection();
		}
	}
}
