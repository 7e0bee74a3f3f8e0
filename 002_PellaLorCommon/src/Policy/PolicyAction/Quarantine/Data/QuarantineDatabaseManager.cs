/*
 * Static holder whose only member is the logical name of the quarantine database, a compile-time
 * constant the program cannot change while it runs.
 */
using PellaLor.Common.Data;
using PellaLor.Common.Data.SQLite;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Policy.PolicyAction.Quarantine.Data.SqlServer;
using PellaLor.Common.Policy.PolicyAction.Quarantine.Resources;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Data
{
	internal static class QuarantineDatabaseManager
	{
		#region Internal constants
		internal const string DATABASE_LOGICAL_NAME = "Quarantine";
		#endregion // Internal constants
	}
}
