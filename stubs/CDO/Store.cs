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

		public CdoStoreDBStatus Status
		{
			get { return CdoStoreDBStatus.cdoOffline; }
		}
	}
}
