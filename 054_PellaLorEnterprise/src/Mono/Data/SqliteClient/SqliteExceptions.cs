//
// Mono.Data.SqliteClient.SqliteExceptions.cs
//

using System;

namespace Mono.Data.SqliteClient {
	/// <summary>
	/// Raised for failures while compiling a Sqlite command. The parameterless form supplies a
	/// default message.
	/// </summary>
	public class SqliteSyntaxException : ApplicationException {		
		public SqliteSyntaxException () : this("An error occurred compiling the Sqlite command.") {}
		public SqliteSyntaxException (string message) : base (message) {}
		public SqliteSyntaxException(string message, Exception cause) : base (message, cause) {}
	}

	/// <summary>
	/// This is the base for command execution failures, so catching it also catches
	/// SqliteBusyException.
	/// </summary>
	public class SqliteExecutionException : ApplicationException {
		public SqliteExecutionException () : this("An error occurred executing the Sqlite command.") {}
		public SqliteExecutionException (string message) : base (message) {}
		public SqliteExecutionException(string message, Exception cause) : base (message, cause) {}
	}

	/// <summary>
	/// Signals a locked database. The parameterless form chains to its own string constructor, so
	/// its default message replaces the base one.
	/// </summary>
	public class SqliteBusyException : SqliteExecutionException {
		public SqliteBusyException () : this("The database is locked.") {}
		public SqliteBusyException (string message) : base (message) {}
		public SqliteBusyException(string message, Exception cause) : base (message, cause) {}
	}
}
