// Stands in for the management objects of CDO for Exchange Management (CDOEXM), which the older Enterprise line (027's
// ServerConfiguration and SinkRegistration) names in namespace CDO: the Exchange server, its storage groups and their
// mailbox and public stores, each bound through its DataSource to the server's entry in the Exchange directory. The
// directory here holds one Exchange 2003 back-end server, the machine that runs the program, which is its own directory
// server and has no storage group; every other object fails to open as CDOEXM does when the object is not found.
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

	/// <summary>The binding of an Exchange server object: only the server of this machine's name is found.</summary>
	public class ExchangeServerDataSource : IDataSource
	{
		private readonly ExchangeServer _server;

		internal ExchangeServerDataSource(ExchangeServer server)
		{
			_server = server;
		}

		public void Open(string SourceURL, object ActiveConnection, ConnectModeEnum Mode, RecordCreateOptionsEnum CreateOptions, RecordOpenOptionsEnum Options, string UserName, string Password)
		{
			if (!String.Equals(SourceURL, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
			{
				new ExchangeDirectoryDataSource().Open(SourceURL, ActiveConnection, Mode, CreateOptions, Options, UserName, Password);
			}
			_server.Bind(Environment.MachineName);
		}

		public void OpenObject(object Source, string InterfaceName)
		{
			new ExchangeDirectoryDataSource().OpenObject(Source, InterfaceName);
		}

		public void Save()
		{
			new ExchangeDirectoryDataSource().Save();
		}
	}

	public class ExchangeServer
	{
		private readonly IDataSource _dataSource;
		private readonly Fields _fields = new Fields();

		public ExchangeServer()
		{
			_dataSource = new ExchangeServerDataSource(this);
		}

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

		/// <summary>Reads the server's entry: an Exchange 2003 back-end server in the first administrative group.</summary>
		internal void Bind(string name)
		{
			string distinguishedName = "CN=" + name + ",CN=Servers,CN=First Administrative Group,CN=Administrative Groups,CN=First Organization,CN=Microsoft Exchange,CN=Services,CN=Configuration";
			Name = name;
			DirectoryServer = name;
			ExchangeVersion = "Version 6.5 (Build 7638.2)";
			ServerType = CDOEXMServerType.cdoBackEnd;
			_fields.Append("ADsPath", DataTypeEnum.adBSTR, 0, FieldAttributeEnum.adFldUnspecified, "LDAP://" + name + "/" + distinguishedName);
			_fields.Append("distinguishedName", DataTypeEnum.adBSTR, 0, FieldAttributeEnum.adFldUnspecified, distinguishedName);
			_fields.Append("msExchInstallPath", DataTypeEnum.adBSTR, 0, FieldAttributeEnum.adFldUnspecified, @"C:\Program Files\Exchsrvr");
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
