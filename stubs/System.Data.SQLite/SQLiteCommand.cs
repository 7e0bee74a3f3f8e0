// Stands in for System.Data.SQLite.SQLiteCommand, handing the work on to
// Mono.Data.Sqlite.SqliteCommand.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
	/// <summary>
	/// A SQL statement (or several, separated by ';') run on a SQLite connection.
	/// </summary>
	public sealed class SQLiteCommand : DbCommand
	{
		private readonly SqliteCommand _command;
		private readonly SQLiteParameterCollection _parameters;
		private SQLiteConnection _connection;
		private SQLiteTransaction _transaction;

		public SQLiteCommand()
		{
			_command = new SqliteCommand();
			_parameters = new SQLiteParameterCollection(_command.Parameters);
		}

		public SQLiteCommand(SQLiteConnection connection)
			: this()
		{
			Connection = connection;
		}

		public SQLiteCommand(string commandText, SQLiteConnection connection)
			: this(connection)
		{
			CommandText = commandText;
		}

		public override string CommandText
		{
			get { return _command.CommandText; }
			set { _command.CommandText = value; }
		}

		public override int CommandTimeout
		{
			get { return _command.CommandTimeout; }
			set { _command.CommandTimeout = value; }
		}

		public override CommandType CommandType
		{
			get { return _command.CommandType; }
			set { _command.CommandType = value; }
		}

		public override bool DesignTimeVisible
		{
			get { return _command.DesignTimeVisible; }
			set { _command.DesignTimeVisible = value; }
		}

		public override UpdateRowSource UpdatedRowSource
		{
			get { return _command.UpdatedRowSource; }
			set { _command.UpdatedRowSource = value; }
		}

		public new SQLiteConnection Connection
		{
			get { return _connection; }
			set
			{
				_connection = value;
				_command.Connection = value == null ? null : value.InnerConnection;
			}
		}

		public new SQLiteParameterCollection Parameters
		{
			get { return _parameters; }
		}

		public new SQLiteTransaction Transaction
		{
			get { return _transaction; }
			set
			{
				_transaction = value;
				_command.Transaction = value == null ? null : value.InnerTransaction;
			}
		}

		protected override DbConnection DbConnection
		{
			get { return Connection; }
			set { Connection = (SQLiteConnection)value; }
		}

		protected override DbParameterCollection DbParameterCollection
		{
			get { return _parameters; }
		}

		protected override DbTransaction DbTransaction
		{
			get { return Transaction; }
			set { Transaction = (SQLiteTransaction)value; }
		}

		public override void Cancel()
		{
			_command.Cancel();
		}

		public override int ExecuteNonQuery()
		{
			return _command.ExecuteNonQuery();
		}

		public override object ExecuteScalar()
		{
			return _command.ExecuteScalar();
		}

		public new SQLiteDataReader ExecuteReader()
		{
			return new SQLiteDataReader(_command.ExecuteReader());
		}

		public new SQLiteDataReader ExecuteReader(CommandBehavior behavior)
		{
			return new SQLiteDataReader(_command.ExecuteReader(behavior));
		}

		public override void Prepare()
		{
			_command.Prepare();
		}

		protected override DbParameter CreateDbParameter()
		{
			return new SQLiteParameter();
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return ExecuteReader(behavior);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_command.Dispose();
			base.Dispose(disposing);
		}
	}
}
