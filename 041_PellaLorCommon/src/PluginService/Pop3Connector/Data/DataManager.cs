using System;
using System.Data.SQLite;
using System.IO;
using PellaLor.Common.Data;
using PellaLor.Common.PluginService.Pop3Connector.Data.Schemas;
using PellaLor.Common.Threading;

namespace PellaLor.Common.PluginService.Pop3Connector.Data
{
	/// <summary>
	/// manages data persistance for the Pop3Connector plugin
	/// </summary>
	public sealed class DataManager : IPop3DataManager, IDisposable
	{
		internal const string DATABASE_LOGICAL_NAME = "POP3Connector";

		/// <summary>
		/// One shared instance and one shared provider serve the whole process; both are created
		/// lazily on first use.
		/// </summary>
		private static DataManager _instance = null;
		private static IPop3DataProvider _currentProvider = null;
		/// <summary>
		/// Private, so instances come only from Current; the constructor also stores itself as the
		/// shared instance.
		/// </summary>
		private DataManager()
		{
			_instance = this;
		}

		~DataManager()
		{
			Dispose(false);
		}

		#region Manager provider handling
        /// <summary>
        /// One lock guards creation of both the instance and the provider.
        /// </summary>
        private static readonly SpinReaderWriterLock SyncObject = new SpinReaderWriterLock();

		/// <summary>
		/// retrieves the current instance of the provider
		/// </summary>
		private static IPop3DataProvider CurrentProvider
		{
		    get
		    {
                // The field is checked once without the lock for the common path and again under
                // the writer lock. Two racing threads therefore still create only one provider.
                if (_currentProvider == null)
                {
                    using (ReaderWriterLockManager readerWriterLockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
                    {
                        if (_currentProvider == null)
                        {
                            _currentProvider = CreatePop3DataProvider();
                        }
                    }
                }
                return _currentProvider;
		    }
		}

		/// <summary>
		/// retrieves the current instance of the DataManager
		/// </summary>
		public static DataManager Current
		{
		    get
		    {
                if (_instance == null)
                {
                    using (ReaderWriterLockManager readerWriterLockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
                    {
                        // Same double check as for the provider, so only one DataManager is built.
                        if (_instance == null)
                        {
                            _instance = new DataManager();
                        }
                    }
                }
                return _instance;
		    }
		}

        private static IPop3DataProvider CreatePop3DataProvider()
        {
            // The provider implementation is located in Configuration.AssemblyPath, the folder
            // of PellaLor.Common.dll that the connector builds into.
            return DataProviderInfo.GetDatabaseProvider<IPop3DataProvider>(Configuration.AssemblyPath, false);
        }

		#endregion Manager provider handling

		#region IPop3DataManager implementation

		/// <summary>
		/// gets the list of users to download mail from
		/// </summary>
		/// <returns>list of users</returns>
		public UserList GetUserList()
		{
			return CurrentProvider.GetUserList();
		}

		/// <summary>
		/// sets a new list of users to retrieve mail for
		/// </summary>
		/// <param name="list">new list of users</param>
		public void SetUserList(UserList list)
		{
			CurrentProvider.SetUserList(list);
		}

		public void SetUIDLList(Guid uniqueUserId, UIDLList list)
		{
			CurrentProvider.SetUIDLList(uniqueUserId, list);
		}

		public UIDLList GetUIDLList(Guid uniqueUserId)
		{
			return CurrentProvider.GetUIDLList(uniqueUserId);
		}

		public void SetLastRetrieval(Guid uniqueUserId, DateTime lastRetrieval)
		{
			CurrentProvider.SetLastRetrieval(uniqueUserId, lastRetrieval);
		}

	    public StatisticsData GetStatistics()
	    {
	        return CurrentProvider.GetStatistics();
	    }

	    public void UpdateStatistics(Guid uniqueUserId, int downloaded, int deleted)
	    {
	        CurrentProvider.UpdateStatistics(uniqueUserId, downloaded, deleted);
	    }
        #endregion IPop3DataManager implementation

		#region implementation internal

		/// <summary>
		/// Clearing the field lets the next CurrentProvider access create a new provider.
		/// </summary>
		private static void DisposeProvider()
		{
			if (_currentProvider != null)
			{
				_currentProvider.Dispose();
				_currentProvider = null;
			}
		}

		#endregion implementation internal

		#region IHasModuleGUID Members
		/// <summary>
		/// a description of the module
		/// </summary>
		public string ModuleDescription
		{
			get
			{
				return "PellaLor Pop3 Plugin Data Manager";
			}
		}

		/// <summary>
		/// the unique full name of the modue
		/// </summary>
		public string ModuleFullName
		{
			get
			{
				return "DataManager";
			}
		}

		/// <summary>
		/// retrieves the description of the module for a certain language
		/// </summary>
		/// <param name="languageId">the id of the desired language</param>
		/// <returns>a string containing the module description</returns>
		public string GetModuleDescription(int languageId)
		{
			return ModuleDescription;
		}

		/// <summary>
		/// retrieves the full name of the module for a certain language
		/// </summary>
		/// <param name="languageId">the id of the desired language</param>
		/// <returns>a string containing the full name of the module</returns>
		public string GetModuleFullName(int languageId)
		{
			return ModuleFullName;
		}

		/// <summary>
		/// the globally unique identifier of the object.
		/// no two instances must have the same guid
		/// </summary>
		public Guid ModuleGUID
		{
			get
			{
				// Built from the same literal on every call, so the value never changes.
				return new Guid("{7F696321-B749-4629-B16C-B08A35E1AB31}");
			}
		}
		#endregion IHasDescription Members

		#region IDisposable Memebers
		/// <summary>
		/// the method that does the actual disposing of the object
		/// </summary>
		/// <param name="disposing">a boolean value that specifies if the object is being disposed or it is being finalized</param>
		private void Dispose(bool disposing)
		{
			// Both fields are static, so disposing or finalizing any instance releases the shared
			// provider and resets Current. The next call builds both again.
			DisposeProvider();
			_instance = null;
		}

		/// <summary>
		/// method that implements the disposing pattern where all resources owned by the instance
		/// are released
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion IDisposable Members
	}
}
