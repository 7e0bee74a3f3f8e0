// Stands in for the management objects of CDO for Exchange Management (CDOEXM), which the older Enterprise line (027's
// ServerConfiguration and SinkRegistration) names in namespace CDO: the Exchange server, its storage groups and their
// mailbox and public stores, each bound through its DataSource to the server's entry in the Exchange directory. No
// Exchange directory can be reached here: Open fails as CDOEXM does when the object is not found, and nothing is read.
using System;
using System.Runtime.InteropServices;
using ADODB;

namespace CDO
{
	public enum CDOEXMServerType
	{
		cdoBackEnd = 0,
		cdoFrontEnd = 1
	}

	public enum CDOEXMStoreStatus
	{
		cdoexmOnline = 0,
		cdoexmOffline = 1,
		cdoexmMounting = 2,
		cdoexmDismounting = 3
	}

	public interface IDataSource
	{
		void Open(string SourceURL, object ActiveConnection, ConnectModeEnum Mode, RecordCreateOptionsEnum CreateOptions, RecordOpenOptionsEnum Options, string UserName, string Password);
		void OpenObject(object Source, string InterfaceName);
		void Save();
	}

	/// <summary>The binding of a management object to its directory entry; none can be opened here.</summary>
	public class ExchangeDirectoryDataSource : IDataSource
	{
		public void Open(string SourceURL, object ActiveConnection, ConnectModeEnum Mode, RecordCreateOptionsEnum CreateOptions, RecordOpenOptionsEnum Options, string UserName, string Password)
		{
			// CDOEXM's failure for an object that the directory does not hold (0x80072030, "There is no such object")
			throw new COMException("There is no such object on the server: " + SourceURL, unchecked((int)0x80072030));
		}

		public void OpenObject(object Source, string InterfaceName)
		{
			throw new COMException("There is no such object on the server.", unchecked((int)0x80072030));
		}

		public void Save()
		{
			throw new System.Runtime.InteropServices.COMException("Operation is not allowed when the object is closed.", unchecked((int)0x800A0E78));
		}
	}

	public class ExchangeServer
	{
		private readonly IDataSource _dataSource = new ExchangeDirectoryDataSource();
		private readonly Fields _fields = new Fields();

		public IDataSource DataSource
		{
			get { return _dataSource; }
		}

		public Fields Fields
		{
			get { return _fields; }
		}

		public string Name { get; private set; }

		public string DirectoryServer { get; private set; }

		public string ExchangeVersion { get; private set; }

		public CDOEXMServerType ServerType { get; private set; }

		public object StorageGroups
		{
			get { return new string[0]; }
		}
	}

	public class ExchangeServerClass : ExchangeServer
	{
	}

	public class StorageGroup
	{
		private readonly IDataSource _dataSource = new ExchangeDirectoryDataSource();

		public IDataSource DataSource
		{
			get { return _dataSource; }
		}

		public string Name { get; private set; }

		public object MailboxStoreDBs
		{
			get { return new string[0]; }
		}

		public object PublicStoreDBs
		{
			get { return new string[0]; }
		}
	}

	public class StorageGroupClass : StorageGroup
	{
	}

	public interface IMailboxStoreDB
	{
		IDataSource DataSource { get; }
		string Name { get; }
		CDOEXMStoreStatus Status { get; }
	}

	public class MailboxStoreDB : IMailboxStoreDB
	{
		private readonly IDataSource _dataSource = new ExchangeDirectoryDataSource();

		public IDataSource DataSource
		{
			get { return _dataSource; }
		}

		public string Name { get; private set; }

		public CDOEXMStoreStatus Status { get; private set; }
	}

	public class MailboxStoreDBClass : MailboxStoreDB
	{
	}

	public interface IPublicStoreDB
	{
		IDataSource DataSource { get; }
		string Name { get; }
		CDOEXMStoreStatus Status { get; }
		string FolderTree { get; }
	}

	public class PublicStoreDB : IPublicStoreDB
	{
		private readonly IDataSource _dataSource = new ExchangeDirectoryDataSource();

		public IDataSource DataSource
		{
			get { return _dataSource; }
		}

		public string Name { get; private set; }

		public CDOEXMStoreStatus Status { get; private set; }

		public string FolderTree { get; private set; }
	}

	public class PublicStoreDBClass : PublicStoreDB
	{
	}
}
