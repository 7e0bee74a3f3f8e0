/*
 * Manifest resource names for the quarantine feature: one web image, plus two XML files for each
 * of the SQLite and SQL Server backends, one describing the database structure and one its data.
 * Each name follows the .NET pattern of default namespace, folder path and file name joined by
 * dots, so moving or renaming a resource file changes the name it must match.
 */
namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Resources
{
	internal static class ResourcePathDefinitions
	{
		#region Internal images definitions
		internal const string Quarantine_Images_Web_SecurityInformation = "PellaLor.Common.Policy.PolicyAction.Quarantine.Resources.Images.Web.SecurityInformation.gif";
		#endregion Internal images definitions

		#region "PellaLor Server DB configuration" resource files definitions

		#region "SQlite DB configuration" resource files definitions
		/// <summary>
		/// The SQLite pair and the SQL Server pair differ only in the backend folder segment of the
		/// path.
		/// </summary>
		internal const string QUARANTINE_DATA_SQLITE_DB_DATA = "PellaLor.Common.Policy.PolicyAction.Quarantine.Data.SQLite.Resources.DBData.xml";
		internal const string QUARANTINE_DATA_SQLITE_DB_STRUCTURE = "PellaLor.Common.Policy.PolicyAction.Quarantine.Data.SQLite.Resources.DBStructure.xml";
		#endregion "SQlite DB configuration" resource files definitions

		#region "SqlServer DB configuration" resource files definitions
		internal const string QUARANTINE_DATA_SQL_SERVER_DB_DATA = "PellaLor.Common.Policy.PolicyAction.Quarantine.Data.SqlServer.Resources.DBData.xml";
		internal const string QUARANTINE_DATA_SQL_SERVER_DB_STRUCTURE = "PellaLor.Common.Policy.PolicyAction.Quarantine.Data.SqlServer.Resources.DBStructure.xml";
		#endregion "SqlServer DB configuration" resource files definitions

		#endregion "PellaLor Server DB configuration" resource files definitions

	}
}
