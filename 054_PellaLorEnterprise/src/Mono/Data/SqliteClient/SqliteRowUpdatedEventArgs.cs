/*
 * Event arguments for a SQLite row-update event; the constructor passes row, command, statement
 * type and table mapping unchanged to RowUpdatedEventArgs.
 */
using System.Data;
using System.Data.Common;


namespace Mono.Data.SqliteClient
{
    public sealed class SqliteRowUpdatedEventArgs :  RowUpdatedEventArgs
    {
        public SqliteRowUpdatedEventArgs(DataRow row, IDbCommand command,
                    StatementType statementType, DataTableMapping tableMapping)
                : base(row, command, statementType, tableMapping)
        {
        }
    }
}
