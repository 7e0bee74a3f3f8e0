namespace PellaLor.Common.Policy.Filter.Sender.Resources
{
    /// <summary>
    /// Names of embedded resources holding the trusted sender database schema and seed data. The
    /// names must match the resource namespace of each data package or the resource lookup fails.
    /// </summary>
    internal static class ResourcePathDefinitions
    {
        #region CONSTANTS
        /// <summary>
        /// Trusted sender filter SQLite DB structure file (Namespace of PellaLor.Common.Policy.Filter.Sender.Data.SQLite package.)
        /// </summary>
        internal const string TRUSTEDSENDERFILTER_DATA_SQLITE_DB_STRUCTURE = "PellaLor.Common.Policy.Filter.Sender.Data.SQLite.Resources.DBStructure.xml";
        /// <summary>
        /// Trusted sender filter SQLite DB data file (Namespace of PellaLor.Common.Policy.Filter.Sender.Data.SQLite package.)
        /// </summary>
        internal const string TRUSTEDSENDERFILTER_DATA_SQLITE_DB_DATA = "PellaLor.Common.Policy.Filter.Sender.Data.SQLite.Resources.DBData.xml";
        /// <summary>
        /// Trusted sender filter SQL Server DB structure file (Namespace of PellaLor.Common.Policy.Filter.Sender.Data.SqlServer package.)
        /// </summary>
        internal const string TRUSTEDSENDERFILTER_DATA_SQL_SERVER_DB_STRUCTURE = "PellaLor.Common.Policy.Filter.Sender.Data.SqlServer.Resources.DBStructure.xml";
        /// <summary>
        /// Trusted sender filter SQL Server DB data file (Namespace of PellaLor.Common.Policy.Filter.Sender.Data.SqlServer package.)
        /// </summary>
        internal const string TRUSTEDSENDERFILTER_DATA_SQL_SERVER_DB_DATA = "PellaLor.Common.Policy.Filter.Sender.Data.SqlServer.Resources.DBData.xml";
        #endregion
    }
}
