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

		public void Open(string ConnectionString, string UserID, string Password, int Options)
		{
			throw new COMException("Provider cannot be found. It may not be properly installed (" + Provider + ").", adErrProviderNotFound);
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
}
