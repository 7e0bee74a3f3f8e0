using System.Data.SQLite;

namespace PellaLor.Common.Data.SQLite
{
    /// <summary>
    /// A SQLite connection that is open from its creation. The data providers create one for each
    /// piece of work and drop it afterwards; it is closed when it is disposed or collected.
    /// </summary>
    public sealed class SQLiteConnectionEx : SQLiteConnection
    {
        /// <summary>
        /// Opens a connection to the database of the connection string.
        /// </summary>
        /// <param name="connectionString">For example "Data Source=file;" + BasicDataProvider.DEFAULT_CONNECTION_PARAMETERS.</param>
        public SQLiteConnectionEx(string connectionString)
            : base(connectionString)
        {
            Open();
        }
    }
}
