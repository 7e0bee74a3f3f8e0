// Stands in for System.Data.SQLite.SQLiteTransaction, handing the work on to
// Mono.Data.Sqlite.SqliteTransaction.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
	/// <summary>
	/// A transaction on a SQLite connection. Disposed without a commit, it rolls back.
	/// </summary>
	public sealed class SQLiteTransaction : DbTransaction
	{
		private readonly SQLiteConnection _connection;
		private readonly SqliteTransaction _transaction;

		internal SQLiteTransaction(SQLiteConnection connection, SqliteTransaction transaction)
		{
			_connection = connection;
			_transaction = transaction;
		}

		internal SqliteTransaction InnerTransaction
		{
			get { return _transaction; }
		}

		public new SQLiteConnection Connection
		{
			get { return _connection; }
		}

		protected override DbConnection DbConnection
		{
			get { return _connection; }
		}

		public override IsolationLevel IsolationLevel
		{
			get { return _transaction.IsolationLevel; }
		}

		public override void Commit()
		{
			_transaction.Commit();
		}

		public override void Rollback()
		{
			_transaction.Rollback();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_transaction.Dispose();
			base.Dispose(disposing);
		}
	}
}
