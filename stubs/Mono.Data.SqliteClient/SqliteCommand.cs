// Stands in for Mono.Data.SqliteClient.SqliteCommand, handing the work on to Mono.Data.Sqlite.SqliteCommand.
using System.Data;

namespace Mono.Data.SqliteClient
{
	public sealed class SqliteCommand : IDbCommand
	{
		private readonly Mono.Data.Sqlite.SqliteCommand _command = new Mono.Data.Sqlite.SqliteCommand();
		private SqliteConnection _connection;

		public SqliteCommand()
		{
		}

		public SqliteCommand(SqliteConnection connection)
		{
			Connection = connection;
		}

		public IDbConnection Connection
		{
			get { return _connection; }
			set
			{
				_connection = (SqliteConnection)value;
				_command.Connection = _connection == null ? null : _connection.Connection;
			}
		}

		/// <summary>SQLite runs the statements of the connection's open transaction; nothing is passed on.</summary>
		public IDbTransaction Transaction { get; set; }

		public string CommandText
		{
			get { return _command.CommandText; }
			set { _command.CommandText = value; }
		}

		public int CommandTimeout
		{
			get { return _command.CommandTimeout; }
			set { _command.CommandTimeout = value; }
		}

		public CommandType CommandType
		{
			get { return _command.CommandType; }
			set { _command.CommandType = value; }
		}

		public IDataParameterCollection Parameters
		{
			get { return _command.Parameters; }
		}

		public UpdateRowSource UpdatedRowSource
		{
			get { return _command.UpdatedRowSource; }
			set { _command.UpdatedRowSource = value; }
		}

		public void Cancel()
		{
			_command.Cancel();
		}

		public IDbDataParameter CreateParameter()
		{
			return _command.CreateParameter();
		}

		public int ExecuteNonQuery()
		{
			return _command.ExecuteNonQuery();
		}

		public IDataReader ExecuteReader()
		{
			return new SqliteDataReader(_command.ExecuteReader());
		}

		public IDataReader ExecuteReader(CommandBehavior behavior)
		{
			return new SqliteDataReader(_command.ExecuteReader(behavior));
		}

		public object ExecuteScalar()
		{
			return _command.ExecuteScalar();
		}

		public void Prepare()
		{
			_command.Prepare();
		}

		public void Dispose()
		{
			_command.Dispose();
		}
	}
}
