/*
 * Provides the embedded resource names for the database structure and seed-data XML files, one
 * pair each for the SQLite and SQL Server stores, along with the assembly that holds them.
 */
using System.Reflection;

namespace PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data
{
    internal static class ResourcePathDefinitions
    {
        internal const string EXTENDEDSMTPFILTERINGSERVICE_DATA_SQLITE_DB_STRUCTURE =
            "PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SQLite.Resources.DBStructure.xml";

        internal const string EXTENDEDSMTPFILTERINGSERVICE_DATA_SQLITE_DB_DATA =
            "PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SQLite.Resources.DBData.xml";


        internal const string EXTENDEDSMTPFILTERINGSERVICE_DATA_SQLSERVER_DB_STRUCTURE =
            "PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SqlServer.Resources.DBStructure.xml";

        internal const string EXTENDEDSMTPFILTERINGSERVICE_DATA_SQLSERVER_DB_DATA =
            "PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SqlServer.Resources.DBData.xml";


        /// <summary>
        /// Returns the assembly containing this class, so the resources named above must be
        /// embedded in that same assembly to be found.
        /// </summary>
        internal static Assembly ResourceAssembly
        {
            get
            {
                return (Assembly.GetExecutingAssembly());
            }
        }
    }
}
