using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Specialized;

using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.MailServer;

namespace PellaLor.Enterprise
{
    /// <summary>
    /// Manages the active data provider and forwards all data requests to it.
    /// </summary>
    public class DataManager : IDataManager
    { 
        
        #region Internal types

		internal struct DataProviderInfo
		{
			public string TypeName;
			public string Filename;
			public Guid GUID;
			public string Fullname;
			public string Description;
			public string ProviderAdmin;
		}

        #endregion

        #region Internal methods

		/// <summary>
		/// Internal helper method to get a list of all available data providers.
		/// </summary>
		/// <returns>An array of type <see cref="DataManager.DataProviderInfo" /> containing the information about each available provider.</returns>
		internal DataProviderInfo[] GetAvailebleProviders()
		{
			ArrayList items = new ArrayList();

			// Only assemblies in the "Data" subfolder of the assembly path that implement
			// IDataProvider are considered.
			AssemblyInspector inspector = new AssemblyInspector(Path.Combine(Configuration.AssemblyPath, "Data"),typeof(IDataProvider));
			// Providers are loaded as plain objects, so they do not need to derive from
			// MarshalByRefObject.
			inspector.RequiresMarshalByRef = false;
			
			if (inspector.PerformSearch() > 0)
			{
				foreach (AssemblyInspector.AssemblyInformation asminfo in inspector.FoundAssemblies)
				{
					foreach (string typename in asminfo.TypeNames)
					{
						try 
						{
							DataProviderInfo info = new DataProviderInfo();
							info.Filename = asminfo.Filename;
							info.TypeName = typename;

							// Each provider is instantiated only to read its identifying
							// properties and is disposed straight away in the finally block. If
							// CreateInstance returns a non-IDataProvider, provider is null and the
							// property access throws. That exception, like any other here, is
							// swallowed, so the type is simply left out of the list.
							IDataProvider provider = AssemblyInspector.CreateInstance(typename, asminfo.Filename) as IDataProvider;
							try 
							{
								info.GUID = provider.ModuleGUID;
								info.Fullname = provider.ModuleFullName;
								info.Description = provider.ModuleDescription;
								info.ProviderAdmin = provider.ProviderAdmin;
							}
							finally
							{
								// Guards Dispose on its own. A null provider has already thrown at
								// the first property read, and this block lets that exception pass
								// to the catch below.
								if(provider != null)
									provider.Dispose();	
							}

							items.Add(info);
						} 
						catch(Exception) {}
					}
				}
			}

			// Returns an empty array, never null, when nothing is found.
			return items.ToArray(typeof(DataProviderInfo)) as DataProviderInfo[];
		}

        #endregion

        #region Methods to be implemented by derived classes
        public override string ModuleFullName
        {
            get { return "DataManager";}
        }

        public override string ModuleShortName
        {
            get { return "ZalbeLia";}
        }

        public override Guid ModuleGUID
        {
            get { return new Guid("{9573293B-3E15-449f-8389-7985FD1A936A}"); }
        }

        public override string ModuleDescription
        {
            get { return "PellaLor Enterprise Data Manager"; }
        }
        
		/// <summary>
		/// Method to create the data provider selected in the settings.
		/// </summary>
		public override IDataProvider CreateProvider()
		{
			DataSet settings = GetSettings();
			
			// This is the fallback provider GUID, used when the settings are missing or empty or
			// have no "DataProviderGUID" row.
			string dataProviderId = "0F7BF885-12CA-44bf-ACCE-B0A59DB39D4C";			
			if (settings != null && settings.Tables.Count > 0 && settings.Tables[0].Rows.Count > 0)
			{
				// The settings table is expected to hold Property/Value rows. Only the first
				// matching row is used.
				DataRow[] providerKey = settings.Tables[0].Select("Property='DataProviderGUID'");
				if (providerKey.Length > 0)
				{
					dataProviderId = providerKey[0]["Value"].ToString();
				}
			}

			return CreateProvider(dataProviderId);
		}

        /// <summary>
		/// Called when settings for an data provider should be loaded.
		/// </summary>
		public override DataSet GetProviderSettings(string pProviderGuid)
		{
			// Both sides are lower-cased so that a GUID passed in upper case still selects the
			// active provider. The caller must pass the "D" format, with hyphens and no braces.
			if (CurrentProvider.ModuleGUID.ToString("D").ToLower() == pProviderGuid.ToLower())
			{
				return CurrentProvider.GetSettings();
			}
			else
			{
				// A provider other than the active one is created just to read its settings and is
				// then discarded without Close or Dispose. If no available provider has that GUID,
				// CreateProvider returns null and this call throws.
				return (new DataManager().CreateProvider(pProviderGuid)).GetSettings();
			}
		}

		/// <summary>
		/// Called when settings for a data provider should be saved.
		/// </summary>
		public override void SetProviderSettings(string pProviderGuid, DataSet pNewSettings)
		{
			if (CurrentProvider.ModuleGUID.ToString("D").ToLower() == pProviderGuid.ToLower())
			{
				CurrentProvider.SetSettings(pNewSettings);
			}
			else
			{
				(new DataManager().CreateProvider(pProviderGuid)).SetSettings(pNewSettings);
			}
		}
		#endregion

		/// <summary>
		/// Method to create an specific provider.
		/// </summary>
		public override IDataProvider CreateProvider(string pProviderGuid)
		{
			DataProviderInfo[] providers = GetAvailebleProviders();
			
			foreach (DataProviderInfo info in providers)
			{
				// Case-insensitive match against the "D" format. A GUID given with braces or
				// without hyphens never matches, and then null is returned.
				if (info.GUID.ToString("D").ToUpper() == pProviderGuid.ToUpper()) 
					return AssemblyInspector.CreateInstance(info.TypeName, info.Filename) as IDataProvider;		
			}

			return null;
		}

		/// <summary>
		/// Called when settings for this instance should be loaded.
		/// </summary> 
		public override DataSet GetSettings()
		{
			DataSet settings;
			using (Configuration.ConfigurationSection section = Configuration.GetSection(this.ModuleGUID, true))
			{
				// The configuration section is disposed before the provider table is built. Only
				// the returned DataSet outlives the using block.
				settings = section.BuildDataSet(false);
			}

			// This is a read-only list of the installed providers, added so a settings editor can
			// offer choices. SetSettings removes it again before saving, so it is never written to
			// configuration.
			DataTable providers = new DataTable("Providers");
			providers.BeginInit();
			providers.Columns.Add("GUID", typeof(string));
			providers.Columns.Add("Fullname", typeof(string));
			providers.Columns.Add("Description", typeof(string));
			providers.Columns.Add("ProviderAdmin", typeof(string));
			providers.EndInit();

			providers.BeginLoadData();
			{
				DataProviderInfo[] items = GetAvailebleProviders();
				foreach (DataProviderInfo info in items)
					providers.Rows.Add(new object[] { info.GUID.ToString("D"), info.Fullname, info.Description, info.ProviderAdmin });
				
				providers.EndLoadData();
				// The DataSet is accepted below, so callers see no pending changes. Only their own
				// edits show up as changes when the DataSet is passed back.
				providers.AcceptChanges();
			}
			
			settings.Tables.Add(providers);

			settings.AcceptChanges();

			return settings;
		}
		
		/// <summary>
		/// Called when settings for this instance should be saved.
		/// </summary>
		public override void SetSettings(DataSet pSettings)
		{
			// Removes the derived "Providers" table from the caller's DataSet itself, not from a
			// copy.
			if (pSettings.Tables.Contains("Providers")) 
				pSettings.Tables.Remove("Providers");

			using (Configuration.ConfigurationSection section = Configuration.GetSection(this.ModuleGUID, false))
			{
				section.UpdateFromDataSet(ref pSettings, false);
			}

			// Saving restarts the service so that the changed settings take effect.
			EngineBase.Current.RestartService();
		}

        #region IDataProvider Members
        
		public override string ProviderAdmin
		{
			get
			{
				return this.CurrentProvider.ProviderAdmin;
			}
		}
		#endregion

		#region Class members private - NOT PUBLIC INTERFACE!
		/// <summary>
		/// Global property to get the cached instance of the data provider
		/// </summary>
		/// <value>The current data provider</value>
		protected override IDataProvider CurrentProvider
		{
			get 
			{
				// Double-checked creation: the outer test skips the lock once a provider exists.
				// The inner test stops a second thread that was waiting on the lock from creating
				// another instance. The field is shared by every DataManager instance because it
				// is static.
				if (DataManager._currentProvider == null)
				{
					// Ensure that no more than one provider is created
					lock(typeof(DataManager)) 
					{
						if (DataManager._currentProvider == null)
							DataManager._currentProvider = this.CreateProvider();
					}
				}

				return DataManager._currentProvider;
			}
		}
		#endregion

		#region Class members protected - AVAILABLE AS INTERFACE
		/// <summary>
		/// Method to find the state of a user group.
		/// </summary>
		public override PellaLor.Enterprise.UserDirectory.GROUP_STATE GetADGroupStateByID(string pUniqueGroupID)
		{
			return CurrentProvider.GetADGroupStateByID(pUniqueGroupID);
		}

		public override void SetADGroupState(string pUniqueGroupID, string name, PellaLor.Enterprise.UserDirectory.GROUP_STATE state, string group, string domain)
		{
			CurrentProvider.SetADGroupState(pUniqueGroupID, name, state, group, domain);
		}

		public override PellaLor.Enterprise.UserDirectory.MAILBOX_TYPE GetMailboxTypeById(string pUniqueUserID)
		{
			return CurrentProvider.GetMailboxTypeById(pUniqueUserID);
		}
		
		public override PellaLor.Enterprise.UserDirectory.USER_STATE GetUserStateById(string pUniqueUserId)
		{
			return CurrentProvider.GetUserStateById(pUniqueUserId);
		}

		public override PellaLor.Enterprise.UserDirectory.USER_STATE GetUserStateByEmail(string pEmail)
		{
			return CurrentProvider.GetUserStateByEmail(pEmail);
		}

		public override int GetUserGroupIDById(string pUniqueUserId)
		{
			return CurrentProvider.GetUserGroupIDById(pUniqueUserId);
		}

		public override void SetUserState(string pUniqueUserId, PellaLor.Enterprise.UserDirectory.USER_STATE pState)
		{
			CurrentProvider.SetUserState(pUniqueUserId, pState);
		}

		public override void SetUserEmails(string pUniqueUserId, string[] emailAddresses)
		{
			CurrentProvider.SetUserEmails(pUniqueUserId, emailAddresses);
		}

		public override void SetUserInformation(PellaLor.Enterprise.UserDirectory.IUser user)
		{
			CurrentProvider.SetUserInformation(user);
		}

        public override void SetUserInformation(PellaLor.Enterprise.UserDirectory.IUser user, bool reloadUserCache)
        {
            CurrentProvider.SetUserInformation(user, reloadUserCache);
        }

        /// <summary>
        /// Adds a list of users to the specification.
        /// </summary>
        /// <param name="users">The User objects to save.</param>
        public override void SaveUsers(IUser[] users)
        {
            CurrentProvider.SaveUsers(users);
        }

        public override void SaveUsers(IUser[] users, bool reloadUserCache)
        {
            CurrentProvider.SaveUsers(users, reloadUserCache);
        }

		/// <summary>
		/// Called when all unique user IDs should be loaded.
		/// </summary>
		public override System.Collections.Specialized.StringCollection GetAllUniqueIDs()
		{
			return CurrentProvider.GetAllUniqueIDs();
		}
		
		/// <summary>
		/// Called when the user directory cache should be reloaded.
		/// </summary>
		public override void ReloadUserCache()
		{
			CurrentProvider.ReloadUserCache();
		}

		/// <summary>
		/// Called when a unique user ID should be loaded by email address.
		/// </summary>
		public override string GetUserUniqueIdByEmail(string pEmail)
		{
			return CurrentProvider.GetUserUniqueIdByEmail(pEmail);
		}

		/// <summary>
		/// Called when a user should be deleted from user directory.
		/// </summary>
		public override void DeleteUser(string pUniqueUserId)
		{
			CurrentProvider.DeleteUser(pUniqueUserId);
		}

        /// <summary>
        /// Called when a user should be deleted from user directory.
        /// </summary>
        public override void DeleteUser(string pUniqueUserId, bool reloadUserCache)
        {
            CurrentProvider.DeleteUser(pUniqueUserId, reloadUserCache);
        }

		/// <summary>
		/// Called when all available settings should be loaded.
		/// </summary>
		public override StringDictionary[] GetUserSettings(string pUniqueUserId, ref StringCollection lFilterGUIDs)
		{
			return CurrentProvider.GetUserSettings(pUniqueUserId, ref lFilterGUIDs);
		}

		/// <summary>
		/// Called when user settings for a spesific user and filter should be loaded.
		/// </summary>
		public override StringDictionary GetUserSettings(string pUniqueUserId, string pFilterGuid)
		{
			return CurrentProvider.GetUserSettings(pUniqueUserId, pFilterGuid);
		}

		/// <summary>
		/// Called when user settings for a spesific filter should be saved.
		/// </summary>
		public override void SetUserSettings(string pUniqueUserId, string pFilterGuid, System.Collections.Specialized.StringDictionary pSettings)
		{
			CurrentProvider.SetUserSettings(pUniqueUserId, pFilterGuid, pSettings);
		}

		/// <summary>
		/// Called when all settings for a spesific user should be removed.
		/// </summary>
		public override void ClearUserSettings(string pUniqueUserId)
		{
			CurrentProvider.ClearUserSettings(pUniqueUserId);
		}

		/// <summary>
		/// Called when all settings for a spesific user and filter should be removed.
		/// </summary>
		public override void ClearUserSettings(string pUniqueUserId, string pFilterGUID)
		{
			CurrentProvider.ClearUserSettings(pUniqueUserId, pFilterGUID);
		}

		/// <summary>
		/// Method to get top statistics list.
		/// </summary>
		/// <param name="pStartDate">Lower date limit for the statistics list.</param>
		/// <param name="pEndDate">Top date limit for the statistics list.</param>
		/// <param name="count">Number of top users to load.</param>
		/// <returns>An <see cref="PellaLor.Enterprise.Data.TopListsEx">TopListsEx</see> that contains all statistics.</returns>
		public override TopListsEx GetPeriodTopStatistics(DateTime pStartDate, DateTime pEndDate, int count, int usergroupID)
		{
			return CurrentProvider.GetPeriodTopStatistics(pStartDate, pEndDate, count, usergroupID);
		}

		/// <summary>
		/// Method to get the statistics for a period.
		/// </summary>
		/// <param name="pStartDate">Lower date limit for the statistics.</param>
		/// <param name="pEndDate">Top date limit for the statistics.</param>
		/// <param name="userGroupID">Specify group id to filter statistics on group.</param>
		/// <returns>An <see cref="PellaLor.Enterprise.Data.PeriodicalStatisticsEx">PeriodicalStatisticsEx</see>instance containing the statistics requested.</returns>
		public override PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, int userGroupID)
		{
			return CurrentProvider.GetPeriodStatistics(pStartDate, pEndDate, userGroupID);
		}

		/// <summary>
		/// Method to get the statistics for a period.
		/// </summary>
		/// <param name="pStartDate">Lower date limit for the statistics.</param>
		/// <param name="pEndDate">Top date limit for the statistics.</param>
		/// <param name="useCachedValues">bool value indicating whether we should cache this statistics.</param>
		/// <param name="userGroupID">Specify group id to filter statistics on group.</param>
		/// <returns>An <see cref="PellaLor.Enterprise.Data.PeriodicalStatisticsEx">PeriodicalStatisticsEx</see>instance containing the statistics requested.</returns>
		public override PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate,
			bool useCachedValues, int userGroupID)
		{
			return CurrentProvider.GetPeriodStatistics(pStartDate, pEndDate, useCachedValues, userGroupID);
		}

		/// <summary>
		/// Method to get the statistics for a period for a specific user.
		/// </summary>
		/// <param name="pUniqueUserId">The user to retrieve information about.</param>
		/// <param name="pStartDate">Lower date limit for the statistics.</param>
		/// <param name="pEndDate">Top date limit for the statistics.</param>
		/// <returns>An <see cref="PellaLor.Enterprise.Data.PeriodicalStatisticsEx">PeriodicalStatisticsEx</see>instance containing the statistics requested.</returns>
		public override PeriodicalStatisticsEx GetPeriodUserStatistics(string pUniqueUserId, DateTime pStartDate, DateTime pEndDate, int userGroupID)
		{
			return CurrentProvider.GetPeriodUserStatistics(pUniqueUserId, pStartDate, pEndDate, userGroupID);
		}

		/// <summary>
		/// Method to clear (reset) the global statistics.
		/// </summary>
		public override void ClearGlobalStatistics(int userGroupID)
		{
			CurrentProvider.ClearGlobalStatistics(userGroupID);
		}

		/// <summary>
		/// Method to increment statistics with excisting values for a number of statistic actions.
		/// </summary>
		/// <param name="statContainer">A statistics container that contains all statistics to storage.
		/// For more information, please refer to <see cref="PellaLor.Enterprise.Data.StatisticsUpdateContainer">StatisticsUpdateContainer</see></param>
		public override void IncrementStatistics(ref StatisticsUpdateContainer[] statContainer)
		{
			CurrentProvider.IncrementStatistics(ref statContainer);
		}

		/// <summary>
		/// Method to increment statistics with excisting values.
		/// </summary>
		/// <param name="pStatisticsType">Type to increment statistics on.
		/// Value from enum STATISTICS_TYPE.</param>
		/// <param name="pUniqueUserId">The user to increment for.</param>
		/// <param name="pSenderSMTPEmail">The sender of the mail.</param>
		/// <param name="pFilterId">The filter that released this email.</param>
		public override void IncrementStatistics(STATISTICS_TYPE pStatisticsType, string pUniqueUserId,
			string pSenderSMTPEmail, string pFilterId, int userGroupID)
		{
				CurrentProvider.IncrementStatistics(pStatisticsType, pUniqueUserId, pSenderSMTPEmail, pFilterId, userGroupID);
		}
        #endregion

        #region New Statistics methods for Intercept 2006 Release

        /// <summary>
        /// Sends a whole message's filter results in one call, unlike the per-filter overload
        /// above.
        /// </summary>
        public override void IncrementStatistics(string pUniqueUserId, string pSenderSMTPEmail, long mailSizeInBytes,
			ArrayList filterResults, int userGroupID)
		{
			CurrentProvider.IncrementStatistics(pUniqueUserId, pSenderSMTPEmail, mailSizeInBytes, filterResults,
				userGroupID);
		}

		/// <summary>
		/// Intentionally empty: the scanned mail size is not passed on to the provider.
		/// </summary>
		public override void IncrementScannedMailSize(long sizeInBytes)
        {
        }
        #endregion

        #region Implemented interface methods

		/// <summary>
		/// Called when settings for the data manager should be loaded.
		/// </summary>
		public override DataSet GetManagerSettings()
		{
			// Uses a new instance, but the provider cache is static, so the active provider is
			// shared between instances either way.
			return (new DataManager()).GetSettings();
		}
		
		/// <summary>
		/// Called when settings for the data manager should be saved..
		/// </summary>
		public override void SetManagerSettings(DataSet pNewSettings)
		{
			(new DataManager()).SetSettings(pNewSettings);
			// The settings were just saved above, so the new provider GUID is read from the
			// caller's DataSet rather than reloaded. Tables[0] must exist; SetSettings has already
			// removed any "Providers" table, so table 0 is the configuration section's own table.
			DataRow[] providerKey = pNewSettings.Tables[0].Select("Property='DataProviderGUID'");
			if (providerKey.Length > 0)
			{
				// Compared as trimmed lower-case "D"-format text, so a stored GUID with different
				// case, surrounding spaces or no braces still matches the running provider. A
				// value in another GUID format would count as a change and reload the provider. If
				// this branch runs before any CurrentProvider access, _currentProvider is null
				// here and nothing is reloaded; the next access creates it from the saved settings.
				if (DataManager._currentProvider != null && providerKey[0]["Value"].ToString().ToLower().Trim() != DataManager._currentProvider.ModuleGUID.ToString("D").ToLower().Trim())
				{
					// Close current provider object and reinit.
					lock(DataManager._currentProvider)
					{
						// The old provider is closed and disposed before its replacement exists,
						// so any other thread that already holds the old reference is using a
						// closed object. Calls that enter CurrentProvider after the swap get the
						// new one.
						DataManager._currentProvider.Close();
						DataManager._currentProvider.Dispose();
						// CreateProvider() rereads the saved settings, so it picks up the GUID
						// that was just written. It returns null when no assembly in the Data
						// folder reports that GUID, and then Open() below throws with
						// _currentProvider left null.
						DataManager._currentProvider = this.CreateProvider();
						DataManager._currentProvider.Open();
					}
				}
			}
		}

		public override void TrustedSenderFilter_AppendEmailAddress(ref string emailAddress, ref DateTime receivedTimeStamp)
		{
			CurrentProvider.TrustedSenderFilter_AppendEmailAddress(ref emailAddress, ref receivedTimeStamp);
		}

		public override void TrustedSenderFilter_RemoveEmailAddress(ref string emailAddress)
		{
			CurrentProvider.TrustedSenderFilter_RemoveEmailAddress(ref emailAddress);
		}

		public override bool Trusted_SenderFilter_GetEmailData(ref string emailAddress, ref int count, ref DateTime receivedTimestamp)
		{
			return CurrentProvider.Trusted_SenderFilter_GetEmailData(ref emailAddress, ref count, ref receivedTimestamp);
		}

		public override void AddSerialKey(string serialKey, SERIALKEY_TYPE serialKeyType)
		{
			CurrentProvider.AddSerialKey(serialKey, serialKeyType);
		}

		public override DataSet GetSerialKeys()
		{
			return CurrentProvider.GetSerialKeys();
		}
 
 		public override RSAParameters GetRSAParameters()
		{
			return CurrentProvider.GetRSAParameters();
		}

		public override void SetRSAPameters(RSAParameters rsaParams)
		{
			CurrentProvider.SetRSAPameters(rsaParams);
		}

		public override DataSet GetUserAccountCredentials()
		{
			return CurrentProvider.GetUserAccountCredentials();
		}

		public override void SetUserAccountCredentials(string username, string password, string domain)
		{
			CurrentProvider.SetUserAccountCredentials(username, password, domain);
		}

		public override string GetSEMSetting(string name)
		{
			return CurrentProvider.GetSEMSetting(name);
		}

		public override void SetSEMSetting(string name, string value)
		{
			CurrentProvider.SetSEMSetting(name, value);
		}

		public override DataSet GetNotificationEntities()
		{
			return CurrentProvider.GetNotificationEntities();
		}
		
		public override void SetNotificationEntities(DataSet ds)
		{
			CurrentProvider.SetNotificationEntities(ds);
		}

		public override void InsertLogEntry(DateTime createtime, int logType, string logtxt)
		{
			CurrentProvider.InsertLogEntry(createtime, logType, logtxt);
		}

		public override void InsertLogEntry(DateTime createtime, int logType, string logtxt, string userID)
		{
			CurrentProvider.InsertLogEntry(createtime, logType, logtxt, userID);
		}
		
		public override DataSet GetLogEntries(int logType)
		{
			return CurrentProvider.GetLogEntries(logType);
		}

		public override void ClearLog(int logType)
		{
			CurrentProvider.ClearLog(logType);
		}

		public override DataSet GetConfigurationKey(string key, bool includeSubKeys)
		{
			return CurrentProvider.GetConfigurationKey(key, includeSubKeys);
		}

		public override object GetConfigurationValue(string key, string name)
		{
			return CurrentProvider.GetConfigurationValue(key, name);
		}

		public override void SetConfigurationKey(string key, DataSet data)
		{
			CurrentProvider.SetConfigurationKey(key, data);
		}

		public override void SetConfigurationValue(string key, string name, object value)
		{
			CurrentProvider.SetConfigurationValue(key, name, value);
		}
		
		public override void DeleteConfigurationKey(string key)
		{
			CurrentProvider.DeleteConfigurationKey(key);
		}

		public override void DeleteConfigurationValue(string key, string name)
		{
			CurrentProvider.DeleteConfigurationValue(key, name);
		}

		public override StringCollection GetConfigurationValueNames(string key)
		{
			return CurrentProvider.GetConfigurationValueNames(key);
		}

		public override bool IsHostedExchange
		{
			get
			{
				return CurrentProvider.IsHostedExchange;
			}
			set
			{
				CurrentProvider.IsHostedExchange = value;
			}
		}

		public override UserGroupListEx GetUserGroups()
		{
			return CurrentProvider.GetUserGroups();
		}

		public override void SetUserGroups(UserGroupListEx ds)
		{
			CurrentProvider.SetUserGroups(ds);
		}

		public override bool GetToolbarUserCredentials(string uniqueID, ToolbarTypeEnum toolbarType, out int accountID, out DateTime lastDayUsed)
		{
			return CurrentProvider.GetToolbarUserCredentials(uniqueID, toolbarType, out accountID, out lastDayUsed);
		}

		public override bool SetToolbarUserCredentials(string uniqueID, ToolbarTypeEnum toolbarType, int accountID)
		{
			return CurrentProvider.SetToolbarUserCredentials(uniqueID, toolbarType, accountID);
		}

		#endregion

		public override void ClearCache()
		{
			this.CurrentProvider.ClearCache();
		}
	}
}
