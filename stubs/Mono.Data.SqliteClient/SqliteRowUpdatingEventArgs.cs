// Stands in for Mono.Data.SqliteClient.SqliteRowUpdatingEventArgs, the event of a row the data adapter (054's fragment of
// the library) is about to write; its counterpart SqliteRowUpdatedEventArgs stands in that fragment.
using System.Data;
using System.Data.Common;

namespace Mono.Data.SqliteClient
{
	public sealed class SqliteRowUpdatingEventArgs : RowUpdatingEventArgs
	{
		public SqliteRowUpdatingEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
			: base(row, command, statementType, tableMapping)
		{
		}
	}
}
