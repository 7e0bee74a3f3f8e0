namespace PellaLor.Common.Data
{
    /// <summary>
    /// The database system a data provider stores its data in.
    /// </summary>
    public enum DatabaseTypeEnum
    {
        /// <summary>
        /// A local SQLite database file.
        /// </summary>
        SQLite = 0,

        /// <summary>
        /// A Microsoft SQL Server database.
        /// </summary>
        SQLServer = 1
    }
}
