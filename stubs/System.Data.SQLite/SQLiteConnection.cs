// Stands in for System.Data.SQLite.SQLiteConnection: a connection to a SQLite database file,
// handing the work on to Mono.Data.Sqlite.SqliteConnection.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
	/// <summary>
	/// A connection to a SQLite database, given by a connection string such as
	/// "Data Source=file;Version=3;".
	/// </summary>
	public class SQLiteConnection : DbConnection
	{
		private readonly SqliteConnection _connection;

		public SQLiteConnection()
		{
			_connection = new SqliteConnection();
		}

		public SQLiteConnection(string connectionString)
		{
			_connection = new SqliteConnection(connectionString);
		}

		/// <summary>The Mono connection that does the work.</summary>
		internal SqliteConnection InnerConnection
		{
			get { return _connection; }
		}

		public override string ConnectionString
		{
			get { return _connection.ConnectionString; }
			set { _connection.ConnectionString = value; }
		}

		public override string Database
		{
			get { return _connection.Database; }
		}

		public override string DataSource
		{
			get { return _connection.DataSource; }
		}

		public override string ServerVersion
		{
			get { return _connection.ServerVersion; }
		}

		public override ConnectionState State
		{
			get { return _connection.State; }
		}

		public override void Open()
		{
			_connection.Open();
		}

		public override void Close()
		{
			_connection.Close();
		}

		public override void ChangeDatabase(string databaseName)
		{
			_connection.ChangeDatabase(databaseName);
		}

		/// <summary>
		/// Begins a transaction. SQLite transactions belong to the connection, so every command of
		/// the connection runs in it until it is committed or rolled back.
		/// </summary>
		public new SQLiteTransaction BeginTransaction()
		{
			return new SQLiteTransaction(this, _connection.BeginTransaction());
		}

		public new SQLiteTransaction BeginTransaction(IsolationLevel isolationLevel)
		{
			return new SQLiteTransaction(this, _connection.BeginTransaction(isolationLevel));
		}

		public new SQLiteCommand CreateCommand()
		{
			return new SQLiteCommand(this);
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return BeginTransaction(isolationLevel);
		}

		protected override DbCommand CreateDbCommand()
		{
			return CreateCommand();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_connection.Dispose();
			base.Dispose(disposing);
		}
	}
}
