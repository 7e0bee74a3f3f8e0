// Stands in for Mono.Data.SqliteClient.SqliteConnection: a connection to a SQLite database file given as
// "URI=file:<path>,version=3[,busy_timeout=<ms>]", handing the work on to Mono.Data.Sqlite.SqliteConnection.
using System;
using System.Data;

namespace Mono.Data.SqliteClient
{
	public sealed class SqliteConnection : IDbConnection
	{
		private readonly Mono.Data.Sqlite.SqliteConnection _connection = new Mono.Data.Sqlite.SqliteConnection();
		private string _connectionString = "";
		private int _busyTimeout;

		public SqliteConnection()
		{
		}

		public SqliteConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		/// <summary>The library's own form of the connection string; the file, the version and the busy timeout are taken.</summary>
		public string ConnectionString
		{
			get { return _connectionString; }
			set
			{
				_connectionString = value ?? "";
				string file = null;
				string version = "3";
				foreach (string part in _connectionString.Split(','))
				{
					int equals = part.IndexOf('=');
					if (equals < 0)
						continue;
					string name = part.Substring(0, equals).Trim().ToLowerInvariant();
					string setting = part.Substring(equals + 1).Trim();
					if (name == "uri")
						file = setting.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? setting.Substring(5) : setting;
					else if (name == "version")
						version = setting;
					else if (name == "busy_timeout")
						Int32.TryParse(setting, out _busyTimeout);
				}
				_connection.ConnectionString = file == null ? "" : "Data Source=" + file + ";Version=" + version;
			}
		}

		public int ConnectionTimeout
		{
			get { return _busyTimeout / 1000; }
		}

		public string Database
		{
			get { return _connection.Database; }
		}

		public ConnectionState State
		{
			get { return _connection.State; }
		}

		internal Mono.Data.Sqlite.SqliteConnection Connection
		{
			get { return _connection; }
		}

		/// <summary>Opens the connection; one that is open already stays as it is.</summary>
		public void Open()
		{
			if (_connection.State == ConnectionState.Open)
			{
				return;
			}
			_connection.Open();
			if (_busyTimeout > 0)
			{
				SqliteCommand command = CreateCommand();
				command.CommandText = "PRAGMA busy_timeout=" + _busyTimeout;
				command.ExecuteNonQuery();
			}
		}

		public void Close()
		{
			_connection.Close();
		}

		public void ChangeDatabase(string databaseName)
		{
			throw new NotSupportedException();
		}

		public SqliteCommand CreateCommand()
		{
			return new SqliteCommand(this);
		}

		IDbCommand IDbConnection.CreateCommand()
		{
			return CreateCommand();
		}

		/// <summary>Begins a transaction of the connection (SQLite has one at a time); its Commit or Rollback ends it.</summary>
		public IDbTransaction BeginTransaction()
		{
			SqliteCommand command = CreateCommand();
			command.CommandText = "BEGIN";
			command.ExecuteNonQuery();
			SqliteTransaction transaction = new SqliteTransaction();
			transaction.Connection = this;
			return transaction;
		}

		public IDbTransaction BeginTransaction(IsolationLevel il)
		{
			IDbTransaction transaction = BeginTransaction();
			((SqliteTransaction)transaction).IsolationLevel = il;
			return transaction;
		}

		public void Dispose()
		{
			_connection.Dispose();
		}
	}
}
