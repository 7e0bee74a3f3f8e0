// Stands in for what the Exchange edition's store event sink (058 Platform/Exchange/Sink) takes of CDO for Exchange and
// its management objects (CDOEX, CDOEXM, imported under the namespace CDO): the interfaces through which the store of
// Exchange 2000/2003 calls a synchronous event sink (IExStoreSyncEvents, with the event's information), and the server,
// storage group and store objects whose data source the sink registrator opens to find the stores. No Exchange store
// exists on this machine: a data source does not open (the store's error for an object that is not found), and no
// store calls a sink.
using System;
using System.Runtime.InteropServices;
using ADODB;

namespace CDO
{
	/// <summary>The events of the store that a synchronous event sink receives.</summary>
	public interface IExStoreSyncEvents
	{
		void OnSyncSave(IExStoreEventInfo pEventInfo, string bstrURLItem, int lFlags);

		void OnSyncDelete(IExStoreEventInfo pEventInfo, string bstrURLItem, int lFlags);
	}

	/// <summary>The flags the store hands a synchronous event sink with an event (the phase of the event and what happened to the item).</summary>
	[Flags]
	public enum EVT_SINK_FLAGS
	{
		EVT_NEW_ITEM = 0x00000001,
		EVT_IS_COLLECTION = 0x00000002,
		EVT_REPLICATED_ITEM = 0x00000004,
		EVT_IS_DELIVERED = 0x00000008,
		EVT_SOFTDELETE = 0x00000010,
		EVT_HARDDELETE = 0x00000020,
		EVT_INITNEW = 0x00000040,
		EVT_MOVE = 0x00000100,
		EVT_COPY = 0x00000200,
		EVT_SYNC_BEGIN = 0x01000000,
		EVT_SYNC_COMMITTED = 0x02000000,
		EVT_SYNC_ABORTED = 0x04000000,
		EVT_INVALID_SOURCE_URL = 0x20000000,
		EVT_INVALID_URL = 0x40000000,
		EVT_ERROR = unchecked((int)0x80000000)
	}

	/// <summary>The information of one store event.</summary>
	public interface IExStoreEventInfo
	{
	}

	/// <summary>The information of one store event through its dispatch interface: the item's record and the event's data.</summary>
	public interface IExStoreDispEventInfo : IExStoreEventInfo
	{
		object EventRecord { get; }

		int Data { get; set; }
	}

	/// <summary>The source a management object is bound to, opened by its directory path.</summary>
	public interface IDataSource
	{
		void Open(string SourceURL, object ActiveConnection, ConnectModeEnum Mode, RecordCreateOptionsEnum CreateOptions, RecordOpenOptionsEnum Options, string UserName, string Password);
	}

	/// <summary>The data source of a management object, which finds nothing without an Exchange organization.</summary>
	internal sealed class DataSource : IDataSource
	{
		public void Open(string SourceURL, object ActiveConnection, ConnectModeEnum Mode, RecordCreateOptionsEnum CreateOptions, RecordOpenOptionsEnum Options, string UserName, string Password)
		{
			throw new COMException("The object " + SourceURL + " could not be found.", unchecked((int)0x80072030));
		}
	}

	public enum CdoStoreDBStatus
	{
		cdoOnline = 0,
		cdoOffline = 1,
		cdoMounting = 2,
		cdoDismounting = 3
	}

	public interface ExchangeServer
	{
		IDataSource DataSource { get; }

		string DirectoryServer { get; }

		object StorageGroups { get; }
	}

	public class ExchangeServerClass : ExchangeServer
	{
		private readonly IDataSource _dataSource = new DataSource();

		public IDataSource DataSource
		{
			get { return _dataSource; }
		}

		public string DirectoryServer
		{
			get { return null; }
		}

		public object StorageGroups
		{
			get { return new object[0]; }
		}
	}

	public interface StorageGroup
	{
		IDataSource DataSource { get; }

		object MailboxStoreDBs { get; }

		object PublicStoreDBs { get; }
	}

	public class StorageGroupClass : StorageGroup
	{
		private readonly IDataSource _dataSource = new DataSource();

		public IDataSource DataSource
		{
			get { return _dataSource; }
		}

		public object MailboxStoreDBs
		{
			get { return new object[0]; }
		}

		public object PublicStoreDBs
		{
			get { return new object[0]; }
		}
	}

	public interface MailboxStoreDB
	{
		IDataSource DataSource { get; }

		string Name { get; }

		CdoStoreDBStatus Status { get; }
	}

	public class MailboxStoreDBClass : MailboxStoreDB
	{
		private readonly IDataSource _dataSource = new DataSource();

		public IDataSource DataSource
		{
			get { return _dataSource; }
		}

		public string Name
		{
			get { return null; }
		}

		public CdoStoreDBStatus Status
		{
			get { return CdoStoreDBStatus.cdoOffline; }
		}
	}

	public interface PublicStoreDB
	{
		IDataSource DataSource { get; }

		string Name { get; }

		string FolderTree { get; }

		CdoStoreDBStatus Status { get; }
	}

	public class PublicStoreDBClass : PublicStoreDB
	{
		private readonly IDataSource _dataSource = new DataSource();

		public IDataSource DataSource
		{
			get { return _dataSource; }
		}

		public string Name
		{
			get { return null; }
		}

		/// <summary>The folder tree of the store: none, as the store is not found.</summary>
		public string FolderTree
		{
			get { return null; }
		}

		public CdoStoreDBStatus Status
		{
			get { return CdoStoreDBStatus.cdoOffline; }
		}
	}
}
