/*
 * Exposes an Exchange organization's configuration to COM callers, and installs or removes
 * transport agents, through the Exchange management PowerShell snap-in. RetrieveData runs five
 * cmdlets in a private runspace and caches their results in the instance fields. The count methods
 * and GetExchangeServer start that load on first use. The indexed getters only read what is
 * already cached, so a caller should get a count first and then ask for indexes 0 to count-1. No
 * method throws to its caller: each returns false or -1 and stores the exception text for
 * GetLastErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using PellaLor.Enterprise.Tools.Service;

namespace PellaLor.Enterprise.Exchange.v8
{
	/// <summary>
	/// Gives the class a fixed CLSID and ProgId for COM activation, and AutoDual makes its public
	/// methods callable through both early and late binding; results come back through ref
	/// parameters and bool or int status values.
	/// </summary>
	[
	Guid("ed0dee76-0a6f-4030-8d40-578653505c73"),
	ProgId("PellaLor.ExchangeServer2007"),
	ClassInterface(ClassInterfaceType.AutoDual)
	]
	public class ExchangeServer : ServicedComponent
	{
		/// <summary>
		/// Set by any failing call and never cleared by a later success, so it can describe an
		/// older failure.
		/// </summary>
		private string _lastErrorMessage = null;
		/// <summary>
		/// Becomes true only after every query in RetrieveData finishes, and stays true even when
		/// no complete server record was found.
		/// </summary>
		private bool _initialized = false;
		/// <summary>
		/// Holds the last Get-ExchangeServer object that had all five properties; null until a load
		/// finds such an object.
		/// </summary>
		private ExchangeServerInfo _exchangeServerInfo = null;
		List<string> _storageGroupPaths = new List<string>();
		/// <summary>
		/// Keys are 0, 1, 2 and so on, given only to complete records, so they are contiguous and
		/// the index getters can compare idx with Count.
		/// </summary>
		Dictionary<int, StoreInfo> _mailboxStores = new Dictionary<int, StoreInfo>();
		Dictionary<int, StoreInfo> _publicFolderStores = new Dictionary<int, StoreInfo>();
		List<string> _domainNames = new List<string>();

		public ExchangeServer() { }

		/// <summary>
		/// One mailbox or public folder database; Path holds its DistinguishedName.
		/// </summary>
		private struct StoreInfo
		{
			public readonly string Name;
			public readonly string Guid;
			public readonly string Path;
			public readonly string ServerName;

			public StoreInfo(string name, string guid, string path, string serverName)
			{
				Name = name;
				Guid = guid;
				Path = path;
				ServerName = serverName;
			}
		}

		/// <summary>
		/// ADSPath is filled from ExchangeLegacyDN, DirectoryServer from OriginatingServer and
		/// DistinguisedName from DistinguishedName.
		/// </summary>
		private class ExchangeServerInfo
		{
			public string DirectoryServer;
			public string ExchangeVersion;
			public string ServerName;
			public string ADSPath;
			public string DistinguisedName;

			public ExchangeServerInfo(string directoryServer, string exchangeVersion, string serverName,
				string adsPath, string distinguishedName)
			{
				DirectoryServer = directoryServer;
				ExchangeVersion = exchangeVersion;
				ServerName = serverName;
				ADSPath = adsPath;
				DistinguisedName = distinguishedName;
			}
		}

		/// <summary>
		/// Loads all cached data once. Returns true when the data is loaded or was already loaded.
		/// Returns false after a failure, which leaves every collection empty so that the next call
		/// tries again.
		/// </summary>
		private bool RetrieveData()
		{
			if (_initialized)
			{
				return _initialized;
			}

			// The lock is on the type, so loads in all instances of the class run one at a time;
			// the second check keeps a thread that waited on the lock from reloading data another
			// thread has just loaded.
			lock (typeof(ExchangeServer))
			{
				if (_initialized)
				{
					return _initialized;
				}

				bool ret = true;
				_initialized = false;

				_exchangeServerInfo = null;

				_mailboxStores.Clear();
				_publicFolderStores.Clear();
				_storageGroupPaths.Clear();
				_domainNames.Clear();

				// Holds the last step passed, for the error text: 1 to 6 during runspace setup,
				// then the same numbers are reused for the queries. So 3 can mean that
				// CreateRunspace, Get-StorageGroup or Get-MailboxDatabase failed.
				int stage = 0;

				try
				{
					int i = 0;

					RunspaceConfiguration rsConfig = RunspaceConfiguration.Create();
					stage = 1;
					PSSnapInException snapException = null;
					stage = 2;
					rsConfig.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out snapException);
					stage = 3;
					Runspace runSpace = RunspaceFactory.CreateRunspace(rsConfig);
					stage = 4;
					runSpace.Open();
					stage = 5;

					RunspaceInvoke scriptInvoker = new RunspaceInvoke(runSpace);
					stage = 6;

					System.Collections.ICollection results = scriptInvoker.Invoke("Get-ExchangeServer");
					// An object missing any of the five properties is ignored; if several servers
					// come back complete, each overwrites the previous one and the last one is
					// kept.
					foreach (PSObject psObject in results)
					{
						string directoryServer = null;
						string exchangeVersion = null;
						string serverName = null;
						string adsPath = null;
						string distinguishedName = null;

						// Enumerate the returned properties
						PSMemberInfoCollection<PSPropertyInfo> propertyInfoCollection = psObject.Properties;
						PSPropertyInfo propertyInfo = propertyInfoCollection["OriginatingServer"];
						if (propertyInfo != null)
						{
							directoryServer = Convert.ToString(propertyInfo.Value);
						}

						propertyInfo = propertyInfoCollection["ExchangeVersion"];
						if (propertyInfo != null)
						{
							exchangeVersion = Convert.ToString(propertyInfo.Value);
						}

						propertyInfo = propertyInfoCollection["Name"];
						if (propertyInfo != null)
						{
							serverName = Convert.ToString(propertyInfo.Value);
						}

						propertyInfo = propertyInfoCollection["ExchangeLegacyDN"];
						if (propertyInfo != null)
						{
							adsPath = Convert.ToString(propertyInfo.Value);
						}

						propertyInfo = propertyInfoCollection["DistinguishedName"];
						if (propertyInfo != null)
						{
							distinguishedName = Convert.ToString(propertyInfo.Value);
						}

						if (directoryServer != null &&
							exchangeVersion != null &&
							serverName != null &&
							adsPath != null &&
							distinguishedName != null)
						{
							_exchangeServerInfo = new ExchangeServerInfo(directoryServer,
								exchangeVersion, serverName, adsPath, distinguishedName);
						}
					}

					stage = 2;
					results = scriptInvoker.Invoke("Get-AcceptedDomain");
					foreach (PSObject psObject in results)
					{

						string domainName = null;

						// Enumerate the returned properties
						PSMemberInfoCollection<PSPropertyInfo> propertyInfoCollection = psObject.Properties;
						PSPropertyInfo propertyInfo = propertyInfoCollection["DomainName"];
						if (propertyInfo != null)
						{
							domainName = Convert.ToString(propertyInfo.Value);
						}
						if (domainName != null)
						{
							_domainNames.Add(domainName);
						}
					}


					stage = 3;
					results = scriptInvoker.Invoke("Get-StorageGroup");
					foreach (PSObject psObject in results)
					{
						string storageGroupPath = null;

						// Enumerate the returned properties
						PSMemberInfoCollection<PSPropertyInfo> propertyInfoCollection = psObject.Properties;
						PSPropertyInfo propertyInfo = propertyInfoCollection["DistinguishedName"];
						if (propertyInfo != null)
						{
							storageGroupPath = Convert.ToString(propertyInfo.Value);
						}
						if (storageGroupPath != null)
						{
							_storageGroupPaths.Add(storageGroupPath);
						}
					}

					results = scriptInvoker.Invoke("Get-MailboxDatabase");
					stage = 4;
					i = 0;
					// Example: if the second of three databases lacks ServerName, the first and
					// third are stored under keys 0 and 1, and MailboxStoreCount returns 2.
					foreach (PSObject psObject in results)
					{
						string sName = null;
						string sGuid = null;
						string sPath = null;
						string sServerName = null;

						// Enumerate the returned properties
						PSMemberInfoCollection<PSPropertyInfo> propertyInfoCollection = psObject.Properties;
						PSPropertyInfo propertyInfo = propertyInfoCollection["Name"];
						if (propertyInfo != null)
						{
							sName = Convert.ToString(propertyInfo.Value);
						}

						propertyInfo = propertyInfoCollection["Guid"];
						if (propertyInfo != null)
						{
							sGuid = Convert.ToString(propertyInfo.Value);
						}

						propertyInfo = propertyInfoCollection["DistinguishedName"];
						if (propertyInfo != null)
						{
							sPath = Convert.ToString(propertyInfo.Value);
						}

						propertyInfo = propertyInfoCollection["ServerName"];
						if (propertyInfo != null)
						{
							sServerName = Convert.ToString(propertyInfo.Value);
						}

						if (sName != null && sGuid != null && sPath != null && sServerName != null)
						{
							_mailboxStores.Add(i++, new StoreInfo(sName, sGuid, sPath, sServerName));
						}
					}


					stage = 5;
					results = scriptInvoker.Invoke("Get-PublicFolderDatabase");
					i = 0;
					foreach (PSObject psObject in results)
					{
						string sName = null;
						string sGuid = null;
						string sPath = null;
						string sServerName = null;

						// Enumerate the returned properties
						PSMemberInfoCollection<PSPropertyInfo> propertyInfoCollection = psObject.Properties;
						PSPropertyInfo propertyInfo = propertyInfoCollection["Name"];
						if (propertyInfo != null)
						{
							sName = Convert.ToString(propertyInfo.Value);
						}

						propertyInfo = propertyInfoCollection["Guid"];
						if (propertyInfo != null)
						{
							sGuid = Convert.ToString(propertyInfo.Value);
						}

						propertyInfo = propertyInfoCollection["DistinguishedName"];
						if (propertyInfo != null)
						{
							sPath = Convert.ToString(propertyInfo.Value);
						}

						propertyInfo = propertyInfoCollection["ServerName"];
						if (propertyInfo != null)
						{
							sServerName = Convert.ToString(propertyInfo.Value);
						}

						if (sName != null && sGuid != null && sPath != null && sServerName != null)
						{
							_publicFolderStores.Add(i++, new StoreInfo(sName, sGuid, sPath, sServerName));
						}
					}

					stage = 6;
					scriptInvoker.Dispose();
					runSpace.Close();
					runSpace.Dispose();

					// Set last, so a throw anywhere above leaves the instance unloaded.
					_initialized = true;
				}
				catch (Exception ex)
				{
					// Example text: "<message> ; methodPosition=4" when reading a mailbox database
					// result failed.
					_lastErrorMessage = ex.Message + " ; methodPosition=" + stage;

                    ret = false;

					// Results from the queries that did succeed are discarded, so callers see
					// either everything or nothing.
					_mailboxStores.Clear();
					_publicFolderStores.Clear();
					_storageGroupPaths.Clear();
					_domainNames.Clear();

					_exchangeServerInfo = null;

					_initialized = false;
				}
				return ret;
			}
		}

		/// <summary>
		/// Returns false both when loading fails and when no server object had all five properties;
		/// the ref arguments are left unchanged in either case.
		/// </summary>
		public bool GetExchangeServer(ref string directoryServer, ref string exchangeVersion, ref string serverName,
			ref string adsPath, ref string distinguishedName)
		{
			bool gotData = true;
			if (!_initialized)
			{
				gotData = RetrieveData();
			}
			if (gotData && _exchangeServerInfo != null)
			{
				directoryServer = _exchangeServerInfo.DirectoryServer;
				exchangeVersion = _exchangeServerInfo.ExchangeVersion;
				serverName = _exchangeServerInfo.ServerName;
				adsPath = _exchangeServerInfo.ADSPath;
				distinguishedName = _exchangeServerInfo.DistinguisedName;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Loads on first use; -1 means the load failed, which is distinct from 0 accepted domains.
		/// The other three count methods follow the same rule.
		/// </summary>
		public int DomainNameCount()
		{
			bool gotData = true;
			if (!_initialized)
			{
				gotData = RetrieveData();
			}
			if (gotData)
			{
				return _domainNames.Count;
			}
			return -1;
		}

		public int StorageGroupCount()
		{
			bool gotData = true;
			if (!_initialized)
			{
				gotData = RetrieveData();
			}
			if (gotData)
			{
				return _storageGroupPaths.Count;
			}
			return -1;
		}

		public int MailboxStoreCount()
		{
			bool gotData = true;
			if (!_initialized)
			{
				gotData = RetrieveData();
			}
			if (gotData)
			{
				return _mailboxStores.Count;
			}
			return -1;
		}

		public int PublicFolderStoreCount()
		{
			bool gotData = true;
			if (!_initialized)
			{
				gotData = RetrieveData();
			}
			if (gotData)
			{
				return _publicFolderStores.Count;
			}
			return -1;
		}

		/// <summary>
		/// Does not load data: before a successful count or GetExchangeServer call the list is
		/// empty, so this returns false. idx follows the order returned by Get-AcceptedDomain.
		/// </summary>
		public bool GetDomainName(int idx, ref string domainName)
		{
			if (idx < _domainNames.Count)
			{
				domainName = _domainNames[idx];
				return true;
			}
			return false;
		}

		public bool GetStorageGroup(int idx, ref string path)
		{
			if (idx < _storageGroupPaths.Count)
			{
				path = _storageGroupPaths[idx];
				return true;
			}
			return false;
		}

		/// <summary>
		/// idx is used directly as a dictionary key, which works because the keys run contiguously
		/// from 0.
		/// </summary>
		public bool GetMailboxStore(int idx, ref string name, ref string guid, ref string path, ref string serverName)
		{
			if (idx < _mailboxStores.Count)
			{
				StoreInfo storeInfo = _mailboxStores[idx];

				name = storeInfo.Name;
				guid = storeInfo.Guid;
				path = storeInfo.Path;
				serverName = storeInfo.ServerName;
				return true;
			}
			return false;
		}

		public bool GetPublicFolderStore(int idx, ref string name, ref string guid, ref string path, ref string serverName)
		{
			if (idx < _publicFolderStores.Count)
			{
				StoreInfo storeInfo = _publicFolderStores[idx];

				name = storeInfo.Name;
				guid = storeInfo.Guid;
				path = storeInfo.Path;
				serverName = storeInfo.ServerName;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Runs one command in a new pipeline and discards its output; a cmdlet exception
		/// propagates to the caller's handler.
		/// </summary>
		private static void InvokeCommand(Runspace runSpace, Command command)
		{
			Pipeline pipeline = runSpace.CreatePipeline();
			pipeline.Commands.Add(command);
			pipeline.Invoke();
		}

		/// <summary>
		/// Stops MSExchangeTransport, installs the agent assembly with the given factory type,
		/// enables it and starts the service again; returns false with the error stored if any step
		/// throws.
		/// </summary>
		public bool InstallTransportAgent(string name, string path, string factory)
		{
			bool ret = true;

			try
			{
				RunspaceConfiguration rsConfig = RunspaceConfiguration.Create();
				PSSnapInException snapException = null;
				rsConfig.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out snapException);
				using (Runspace runSpace = RunspaceFactory.CreateRunspace(rsConfig))
				{
					runSpace.Open();
					{
                        //Install the SEM agent.
						ServiceHelper.StopService("MSExchangeTransport");

						try
						{
							Command installCommand = new Command("install-transportagent");
							installCommand.Parameters.Add("Name", name);
							installCommand.Parameters.Add("AssemblyPath", path);
							installCommand.Parameters.Add("TransportAgentFactory", factory);
							InvokeCommand(runSpace, installCommand);

							// Runs only after install succeeds; if it fails, the agent stays
							// installed but not enabled.
							Command enableCommand = new Command("enable-transportagent");
							enableCommand.Parameters.Add("Identity", name);
							InvokeCommand(runSpace, enableCommand);
						}
						catch (Exception ex)
						{
							_lastErrorMessage = ex.Message;
							ret = false;
						}
						finally
						{
							// Runs whether or not the cmdlets succeeded, so the service is started
							// again even after a failed install.
							ServiceHelper.StartService("MSExchangeTransport");
						}

					}
					runSpace.Close();
				}
			}
            catch(Exception ex)
            {
                _lastErrorMessage = ex.Message;
				ret = false;
			}
			return ret;
		}

		public bool UninstallTransportAgent(string name)
		{
			bool ret = true;

			try
			{
				RunspaceConfiguration rsConfig = RunspaceConfiguration.Create();
				PSSnapInException snapException = null;
				rsConfig.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out snapException);
				using (Runspace runSpace = RunspaceFactory.CreateRunspace(rsConfig))
				{
					runSpace.Open();
					{
						//Stop the service before we make changes to executable components.
						ServiceHelper.StopService("MSExchangeTransport");

						try
						{
							//Uninstall the SEM agent.
							Command disableCommand = new Command("disable-transportagent");
							disableCommand.Parameters.Add("Identity", name);
							// Confirm set to false stops the cmdlet from asking for confirmation.
							disableCommand.Parameters.Add("Confirm", false);
							InvokeCommand(runSpace, disableCommand);

							// Disable runs first; if it throws, the uninstall is skipped.
							Command uninstallCommand = new Command("uninstall-transportagent");
							uninstallCommand.Parameters.Add("Identity", name);
							uninstallCommand.Parameters.Add("Confirm", false);
							InvokeCommand(runSpace, uninstallCommand);
						}
						catch (Exception ex)
						{
							_lastErrorMessage = ex.Message;
							ret = false;
						}
						finally
						{
							ServiceHelper.StartService("MSExchangeTransport");
						}
					}
					runSpace.Close();
				}
			}
			catch (Exception ex)
			{
				_lastErrorMessage = ex.Message;
				ret = false;
			}
			return ret;
		}

		/// <summary>
		/// Returns null if nothing has failed yet on this instance.
		/// </summary>
		public string GetLastErrorMessage()
		{
			return _lastErrorMessage;
		}
	}
}
