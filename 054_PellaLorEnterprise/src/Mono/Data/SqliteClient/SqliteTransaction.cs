using System;
using System.Data;

namespace Mono.Data.SqliteClient
{
	/// <summary>
	/// One instance covers one BEGIN on its connection and accepts exactly one successful Commit or
	/// Rollback.
	/// </summary>
	public sealed class SqliteTransaction : IDbTransaction
	{
		#region Fields

		IsolationLevel _isolationLevel;
		SqliteConnection _connection;
		bool _open;

		#endregion // Fields

		#region Constructors and destructors

		// The SQLite C API does not have any notion of
		// transaction objects, so we cannot implement those
		// semantics here.  In particular, nested
		// transactions are not supported, but statements
		// executed outside of the current transaction will
		// be part of the current transaction if they are
		// executed on the transaction connection.
		internal SqliteTransaction ()
		{
			// Cleared only after COMMIT or ROLLBACK succeeds. After a failed statement the
			// transaction stays pending and can be retried or rolled back.
			_open = true;
		}
		
		#endregion // Constructors and destructors

		#region Base implementation of IDisposable

		/// <summary>
		/// Disposing does nothing. A pending transaction is neither committed nor rolled back here.
		/// </summary>
		void IDisposable.Dispose ()
		{
		}
		#endregion

		#region IDbTransaction implementation

		public IDbConnection Connection {
			get { return _connection; }
			set {
				// A connection of any other type throws InvalidCastException.
				_connection = (SqliteConnection) value;
			}
		}

		public IsolationLevel IsolationLevel {
			get { return _isolationLevel; }
			// Stored only; nothing here passes it to SQLite.
			set { _isolationLevel = value; }
		}

		public void Commit ()
		{ 
			if (_connection == null || _connection.State != ConnectionState.Open) {
				throw new InvalidOperationException 
					("Connection must be valid and open to commit transaction");
			}			

			if (!_open) {
				throw new InvalidOperationException
					("Transaction has already been committed or is not pending");
			}

			// Start up a command to commit
			try {
				SqliteCommand cmd = _connection.CreateCommand();
				cmd.CommandText = "COMMIT";
				cmd.ExecuteNonQuery ();
				_open = false;
			} catch (Exception e) {
				throw e;
			}
		}

		public void Rollback ()
		{
			if (_connection == null || _connection.State != ConnectionState.Open) {
				throw new InvalidOperationException 
					("Connection must be valid and open to commit transaction");
			}			

			if (!_open) {
				throw new InvalidOperationException
					("Transaction has already been rolled back or is not pending");
			}

			// Start up a command to roll back
			try {
				SqliteCommand cmd = _connection.CreateCommand();
				cmd.CommandText = "ROLLBACK";
				cmd.ExecuteNonQuery ();
				_open = false;
			} catch (Exception e) {
				throw e;
			}
		}
		#endregion // IDbTransaction implementation
	}
}
