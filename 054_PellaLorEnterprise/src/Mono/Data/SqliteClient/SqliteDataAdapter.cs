/*
 * Plugs SQLite commands into the ADO.NET data adapter: the base DbDataAdapter runs Fill and Update
 * with the four commands held here. During Update it asks the two Create methods for event
 * arguments and hands them to the On methods, which raise this class's own typed RowUpdating and
 * RowUpdated events to any subscribers.
 */
namespace Mono.Data.SqliteClient
{
    using System.Data;
    using System.Data.Common;

    /// <summary>
    /// Listing IDbDataAdapter again re-implements it, so its command properties bind to the members
    /// declared below rather than to the base class's.
    /// </summary>
    public class SqliteDataAdapter : DbDataAdapter, IDbDataAdapter, IDataAdapter
    {
		private IDbCommand _deleteCommand;
		private IDbCommand _insertCommand;
		private IDbCommand _selectCommand;
		private IDbCommand _updateCommand;

        public event SqliteRowUpdatedEventHandler RowUpdated;

        public event SqliteRowUpdatingEventHandler RowUpdating;

        public SqliteDataAdapter()
        {
        }

        public SqliteDataAdapter(IDbCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public SqliteDataAdapter(string selectCommandText, IDbConnection connection)
        {
			// The command comes from the given connection, which is not opened here.
			IDbCommand cmd = connection.CreateCommand();
			cmd.CommandText = selectCommandText;
            SelectCommand = cmd;
        }

        /// <summary>
        /// Wraps the connection string in a new SqliteConnection and reuses the constructor above.
        /// </summary>
        public SqliteDataAdapter(string selectCommandText, string connectionString) : this(selectCommandText, new SqliteConnection(connectionString))
        {
        }

		public IDbCommand DeleteCommand
		{
			set { _deleteCommand = value; }
			get { return _deleteCommand; }
		}

		public IDbCommand InsertCommand
		{
			set { _insertCommand = value; }
			get { return _insertCommand; }
		}

		public IDbCommand SelectCommand
		{
			set { _selectCommand = value; }
			get { return _selectCommand; }
		}

		public IDbCommand UpdateCommand
		{
			set { _updateCommand = value; }
			get { return _updateCommand; }
		}

        protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
        {
            return new SqliteRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
        }

        protected override RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
        {
            return new SqliteRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
        }

        /// <summary>
        /// With no subscriber, nothing is raised.
        /// </summary>
        protected override void OnRowUpdating(RowUpdatingEventArgs args)
        {
            if (RowUpdating != null) {
                // The cast holds only because Update builds args through CreateRowUpdatingEvent,
                // which always returns the SQLite subtype.
                RowUpdating(this, (SqliteRowUpdatingEventArgs)args);
            }
        }

        protected override void OnRowUpdated(RowUpdatedEventArgs args)
        {
            if (RowUpdated != null) {
                // Same cast rule as above, relying on CreateRowUpdatedEvent.
                RowUpdated(this, (SqliteRowUpdatedEventArgs)args);
            }
        }
    }
}
