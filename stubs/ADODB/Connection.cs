// Stands in for ADO's Connection (ADODB), through which the Exchange edition (058) opens the store of Exchange
// 2000/2003 with the Exchange OLE DB provider ("ExOLEDB.DataSource"). No OLE DB provider exists on this machine: Open
// fails as ADO fails when the named provider is not installed (error 0x800A0E7A, "Provider cannot be found").
using System.Runtime.InteropServices;

namespace ADODB
{
	public interface _Connection
	{
		string Provider { get; set; }
		int State { get; }
		void Open(string ConnectionString, string UserID, string Password, int Options);
		void Close();
		void Cancel();
		int BeginTrans();
		void CommitTrans();
		void RollbackTrans();
	}

	public class Connection : _Connection
	{
		/// <summary>ADO's error when the provider of a connection is not installed.</summary>
		internal const int adErrProviderNotFound = unchecked((int)0x800A0E7A);

		private int _state = (int)ObjectStateEnum.adStateClosed;

		public string Provider { get; set; } = "MSDASQL";

		public int State
		{
			get { return _state; }
		}

		/// <summary>The errors of the provider's last failure on this connection.</summary>
		public Errors Errors { get; } = new Errors();

		public void Open(string ConnectionString, string UserID, string Password, int Options)
		{
			Errors.Clear();
			Errors.Add(new Error("Provider cannot be found. It may not be properly installed.", adErrProviderNotFound, Provider));
			throw new COMException("Provider cannot be found. It may not be properly installed (" + Provider + ").", adErrProviderNotFound);
		}

		/// <summary>Runs a command (the store's SQL) on the open connection; a closed one fails.</summary>
		public Recordset Execute(string CommandText, out object RecordsAffected, int Options)
		{
			RecordsAffected = 0;
			throw NotOpen();
		}

		public void Close()
		{
			_state = (int)ObjectStateEnum.adStateClosed;
		}

		public void Cancel()
		{
		}

		public int BeginTrans()
		{
			throw NotOpen();
		}

		public void CommitTrans()
		{
			throw NotOpen();
		}

		public void RollbackTrans()
		{
			throw NotOpen();
		}

		/// <summary>ADO's error for an operation on a closed object (0x800A0E78).</summary>
		internal static COMException NotOpen()
		{
			return new COMException("Operation is not allowed when the object is closed.", unchecked((int)0x800A0E78));
		}
	}

	/// <summary>The connection's coclass, which the older Enterprise line (023's ADOHelper) creates.</summary>
	public class ConnectionClass : Connection
	{
	}

	public class Error
	{
		internal Error(string description, int number, string source)
		{
			Description = description;
			Number = number;
			Source = source;
		}

		public string Description { get; private set; }

		public int Number { get; private set; }

		public int NativeError { get; private set; }

		public string Source { get; private set; }

		public string SQLState { get; private set; }
	}

	public class Errors
	{
		private readonly System.Collections.Generic.List<Error> _errors = new System.Collections.Generic.List<Error>();

		public int Count
		{
			get { return _errors.Count; }
		}

		public Error this[object Index]
		{
			get { return _errors[System.Convert.ToInt32(Index)]; }
		}

		public void Clear()
		{
			_errors.Clear();
		}

		internal void Add(Error error)
		{
			_errors.Add(error);
		}
	}
}
