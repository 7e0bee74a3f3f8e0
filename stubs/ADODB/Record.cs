// Stands in for ADO's Record and Recordset (ADODB), the items and folder searches of the Exchange 2000/2003 store that the
// Exchange edition (058) opens through an ExOLEDB connection. Without the provider (see Connection.cs) no record opens:
// Open fails as ADO does when its source cannot be reached through an open connection.
namespace ADODB
{
	public class Record
	{
		private readonly Fields _fields = new Fields();

		public Fields Fields
		{
			get { return _fields; }
		}

		public ObjectStateEnum State
		{
			get { return ObjectStateEnum.adStateClosed; }
		}

		public void Open(object Source, object ActiveConnection, ConnectModeEnum Mode, RecordCreateOptionsEnum CreateOptions, RecordOpenOptionsEnum Options, string UserName = "", string Password = "")
		{
			throw Connection.NotOpen();
		}

		public void Close()
		{
		}

		public void DeleteRecord(string Source = "", bool Async = false)
		{
			throw Connection.NotOpen();
		}

		public string MoveRecord(string Source, string Destination, string UserName, string Password, MoveRecordOptionsEnum Options, bool Async)
		{
			throw Connection.NotOpen();
		}
	}

	/// <summary>The record's coclass, which the older Enterprise line (023's ADOHelper) creates.</summary>
	public class RecordClass : Record
	{
	}

	public interface _Recordset
	{
		Fields Fields { get; }
		bool EOF { get; }
		int State { get; }
		void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType, LockTypeEnum LockType, int Options);
		void MoveNext();
		void Delete(AffectEnum AffectRecords);
		void Close();
	}

	public class Recordset : _Recordset
	{
		private readonly Fields _fields = new Fields();

		public Fields Fields
		{
			get { return _fields; }
		}

		public bool EOF
		{
			get { return true; }
		}

		public int State
		{
			get { return (int)ObjectStateEnum.adStateClosed; }
		}

		public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType, LockTypeEnum LockType, int Options)
		{
			throw Connection.NotOpen();
		}

		public void MoveNext()
		{
			throw Connection.NotOpen();
		}

		public void Delete(AffectEnum AffectRecords)
		{
			throw Connection.NotOpen();
		}

		public void Close()
		{
		}
	}

	/// <summary>The record set's coclass, which the older Enterprise line (023's ADOHelper) creates.</summary>
	public class RecordsetClass : Recordset
	{
	}
}
