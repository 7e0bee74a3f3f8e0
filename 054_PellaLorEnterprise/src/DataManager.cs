/*
 * Routes the enterprise's data-access requests to one pluggable provider that is chosen at run
 * time from assemblies found under the Data folder of the configured assembly path. To choose, it
 * reads the DataProviderGUID row from this module's own configuration section, or falls back to a
 * built-in GUID when there is none. That GUID is matched, ignoring case, against the GUIDs
 * reported by throwaway probe instances of each discovered type. The chosen provider is created
 * lazily and kept in _currentProvider, which SetManagerSettings can close and replace when the
 * saved GUID changes. Most other members pass their arguments unchanged to that current provider.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Web.Services;
using System.Xml.XPath;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Tools;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Besides forwarding, it holds the module's own settings, which include a Providers table
	/// rebuilt on every read. It also reads or writes the settings of any provider by GUID without
	/// switching the active one.
	/// </summary>
	public class DataManager : IDataManager
	{
		#region IDataManager members
		/// <summary>
		/// The first access builds the provider through CreateProvider(), so the settings read at
		/// that moment decide which provider serves every later forwarded call. After that the
		/// cached instance is returned until SetManagerSettings replaces it.
		/// </summary>
		protected override IDataProvider CurrentProvider
		{
			get
			{
				if (_currentProvider == null)
					lock (typeof(DataManager))
						_currentProvider = this.CreateProvider();
				return _currentProvider;
			}
		}

		/// <summary>
		/// Picks the provider GUID from this module's settings and returns whatever
		/// CreateProvider(string) gives for it, which is null when no discovered provider matches.
		/// </summary>
		public override IDataProvider CreateProvider()
		{
			DataSet settings = this.GetSettings();
			string providerGuid = "0F7BF885-12CA-44bf-ACCE-B0A59DB39D4C"; // SQLite is default datacontainer!
			// Each guard short-circuits, so a null DataSet, a DataSet with no tables or an empty
			// first table leaves the default GUID in place.
			if ( (settings != null)
				&& (settings.Tables.Count > 0)
				&& (settings.Tables[0].Rows.Count > 0) )
			{
				DataRow[] sfrows = settings.Tables[0].Select("Property='DataProviderGUID'");
				if ( sfrows.Length > 0 )
				{
					// Only the first matching row counts; any further DataProviderGUID rows are
					// ignored.
					providerGuid = sfrows[0]["Value"].ToString();							
				}
			}
			return this.CreateProvider(providerGuid);
		}

		/// <summary>
		/// Walks the discovered providers and instantiates the first one whose GUID, written in "D"
		/// form and upper-cased, equals the upper-cased argument. Example: "0f7bf885-12ca-..."
		/// matches a provider reporting that GUID in any case. A braced or unhyphenated string
		/// never matches, because "D" form is hyphenated without braces. Returns null when nothing
		/// matches or when the created object is not an IDataProvider.
		/// </summary>
		public override IDataProvider CreateProvider(string pProviderGuid)
		{
			DataProviderInfo[] availebleProviders = GetAvailebleProviders();
			foreach (DataProviderInfo pmi in availebleProviders)
			{
				if ( pmi.GUID.ToString("D").ToUpper() == pProviderGuid.ToUpper() )
				{
					// A new instance is created here, separate from the probe that
					// GetAvailebleProviders already disposed.
					object provider = AssemblyInspector.CreateInstance(pmi.TypeName,pmi.Filename);
					return provider as IDataProvider;
				}
			}
			return null;
		}
		#endregion

		#region internal members
		/// <summary>
		/// Metadata copied from one probe instance of a provider type, so lookups and the Providers
		/// table need no live instance.
		/// </summary>
		internal struct DataProviderInfo
		{
			public string TypeName;
			public string Filename;
			public Guid GUID;
			public string Fullname;
			public string Description;
			public string ProviderAdmin;
		}
		/// <summary>
		/// Searches the Data subfolder for IDataProvider types and instantiates each type once to
		/// read its GUID, names and admin value, then disposes it. The result has one entry per
		/// type that succeeded, and an empty array when none did. Each call repeats the search and
		/// the instantiation.
		/// </summary>
		internal DataProviderInfo[] GetAvailebleProviders()
		{
			ArrayList lReturn = new ArrayList();
			AssemblyInspector ai = new AssemblyInspector(Path.Combine(Configuration.AssemblyPath,"Data"), typeof(IDataProvider));
			ai.RequiresMarshalByRef = false;
			if ( ai.PerformSearch() > 0)
			{
				foreach (AssemblyInspector.AssemblyInformation aninfo in ai.FoundAssemblies)
				{
					foreach ( string typename in aninfo.TypeNames )
					{
						try
						{
							DataProviderInfo lInfo = new DataProviderInfo();
							lInfo.Filename = aninfo.Filename;
							lInfo.TypeName = typename;
							// If the cast yields null, reading ModuleGUID throws inside the inner
							// try; the finally then skips Dispose, and the outer catch drops this
							// type.
							IDataProvider lModule = AssemblyInspector.CreateInstance(typename,aninfo.Filename) as IDataProvider;
							try
							{
								//GetInfo
								lInfo.GUID =  lModule.ModuleGUID;
								lInfo.Fullname = lModule.ModuleFullName;
								lInfo.Description = lModule.ModuleDescription;
								lInfo.ProviderAdmin = lModule.ProviderAdmin;
							}
							finally
							{
								// Dispose runs even when one of the property getters throws, so no
								// probe instance outlives discovery.
								if ( lModule != null)
									lModule.Dispose(); //destroying data object
							}
							
							// An entry is added only after all four properties were read, so a
							// type that fails part-way leaves no half-filled entry.
							lReturn.Add(lInfo);
						}
						catch(Exception)
						{}
					}
				}
			}
			// ToArray with an element type produces a typed DataProviderInfo[], so the cast also
			// succeeds for an empty list.
			return lReturn.ToArray(typeof(DataProviderInfo)) as DataProviderInfo[];
		}
		#endregion

		#region IModuleSettings members
		/// <summary>
		/// Builds the DataSet from this module's configuration section keyed by ModuleGUID, then
		/// appends a freshly computed Providers table. Because of that table, every call runs
		/// provider discovery again.
		/// </summary>
		public override DataSet GetSettings()
		{
			DataSet lReturn;
			
			using( Configuration.ConfigurationSection section = Configuration.GetSection(this.ModuleGUID,true) )
				lReturn = section.BuildDataSet(false);

			//add available providers
			DataTable dtProviders = new DataTable("Providers");
			// BeginInit/EndInit bracket the column definitions, and BeginLoadData suspends
			// notifications and constraint checks while the rows are added.
			dtProviders.BeginInit();
			dtProviders.Columns.Add("GUID",typeof(string));
			dtProviders.Columns.Add("Fullname",typeof(string));
			dtProviders.Columns.Add("Description",typeof(string));
			dtProviders.Columns.Add("ProviderAdmin",typeof(string));
			dtProviders.EndInit();
			dtProviders.BeginLoadData();
			DataProviderInfo[] availebleProviders = GetAvailebleProviders();
			foreach (DataProviderInfo pmi in availebleProviders)
			{
				// Each GUID is stored in "D" form, the same form that CreateProvider(string)
				// compares against.
				dtProviders.Rows.Add(new object[]{pmi.GUID.ToString("D"),pmi.Fullname, pmi.Description, pmi.ProviderAdmin });
			}
			dtProviders.EndLoadData();
			// AcceptChanges marks the rows as unchanged, so callers that inspect row state see no
			// pending edits.
			dtProviders.AcceptChanges();
			lReturn.Tables.Add(dtProviders);
			lReturn.AcceptChanges();
			return lReturn;

		}
		public override string ModuleFullName
		{
			get
			{
				return "DataManager";
			}
		}
		/// <summary>
		/// Removes the generated Providers table from the caller's DataSet first, so only real
		/// configuration rows are written back. The caller's object is therefore changed by this
		/// call. The section is then saved and the engine service restarted. pSettings is passed by
		/// ref, but a replacement would only change this method's parameter.
		/// </summary>
		public override void SetSettings(DataSet pSettings)
		{
			//Providers table will be used only in the Get operation, not for SetSettings
			if ( pSettings.Tables.Contains("Providers"))
				pSettings.Tables.Remove("Providers");

			using( Configuration.ConfigurationSection section = Configuration.GetSection(this.ModuleGUID,false) )
				section.UpdateFromDataSet(ref pSettings,false);
			EngineBase.Current.RestartService();
		}
		#endregion

		#region IModule members
		public override string ModuleShortName
		{
			get
			{
				return "SFEDm";
			}
		}

		/// <summary>
		/// A new Guid value is built on every read. It keys this module's configuration section in
		/// GetSettings and SetSettings.
		/// </summary>
		public override Guid ModuleGUID
		{
			// {9573293B-3E15-449f-8389-7985FD1A936A}
			get { return new System.Guid
					  (0x9573293b, 0x3e15, 0x449f, 0x83, 0x89, 0x79, 0x85, 0xfd, 0x1a, 0x93, 0x6a); }
		}

		public override string ModuleDescription
		{
			get { return "PellaLor Enterprise Data Manager"; }
		}

		#endregion

		#region protected members

		/// <summary>
		/// Like every forwarding member below, it resolves CurrentProvider on each call. A provider
		/// swapped in by SetManagerSettings therefore serves the next call, and the first call made
		/// by any of these members can trigger provider discovery.
		/// </summary>
		public override UserDirectory.GROUP_STATE GetADGroupStateByID(string pUniqueGroupID)
		{
			return this.CurrentProvider.GetADGroupStateByID(pUniqueGroupID);
		}

		public override void SetADGroupState(string pUniqueGroupID, string name, UserDirectory.GROUP_STATE state, string group ,string domain)
		{
			this.CurrentProvider.SetADGroupState(pUniqueGroupID, name, state , group , domain);
		}

		public override UserDirectory.MAILBOX_TYPE GetMailboxTypeById(string pUniqueUserID)
		{
			return this.CurrentProvider.GetMailboxTypeById(pUniqueUserID);
		}
		
		public override UserDirectory.USER_STATE GetUserStateById(string pUniqueUserId)
		{
			return this.CurrentProvider.GetUserStateById(pUniqueUserId);

		}
		public override UserDirectory.USER_STATE GetUserStateByEmail(string pEmail)
		{
			return this.CurrentProvider.GetUserStateByEmail(pEmail);
		}

		public override int GetUserGroupIDById(string pUniqueUserId)
		{
			return this.CurrentProvider.GetUserGroupIDById(pUniqueUserId);
		}
		public override void SetUserState(string pUniqueUserId, UserDirectory.USER_STATE pState)
		{
			this.CurrentProvider.SetUserState(pUniqueUserId, pState);
		}
		public override void SetUserEmails(string pUniqueUserId, string[] emailAddresses)
		{
			this.CurrentProvider.SetUserEmails(pUniqueUserId, emailAddresses);
		}
		public override void SetUserInformation(UserDirectory.IUser user)
		{
			this.CurrentProvider.SetUserInformation(user);
		}
		public override void SetUserInformation(UserDirectory.IUser user, bool reloadUserCache)
		{
			this.CurrentProvider.SetUserInformation(user, reloadUserCache);
		}
		public override void SaveUsers(UserDirectory.IUser[] users)
		{
			this.CurrentProvider.SaveUsers(users);
		}
		public override void SaveUsers(UserDirectory.IUser[] users, bool reloadUserCache)
		{
			this.CurrentProvider.SaveUsers(users, reloadUserCache);
		}
		public override StringCollection GetAllUniqueIDs()
		{
			return this.CurrentProvider.GetAllUniqueIDs();
		}
		public override void ReloadUserCache()
		{
			this.CurrentProvider.ReloadUserCache();
		}
		public override string GetUserUniqueIdByEmail(string pEmail)
		{
			return this.CurrentProvider.GetUserUniqueIdByEmail(pEmail);
		}
		public override void DeleteUser(string pUniqueUserId)
		{
			this.CurrentProvider.DeleteUser(pUniqueUserId);
		}
		public override void DeleteUser(string pUniqueUserId, bool reloadUserCache)
		{
			this.CurrentProvider.DeleteUser(pUniqueUserId, reloadUserCache);
		}
		/// <summary>
		/// lFilterGUIDs is passed by ref, so the provider may replace the caller's collection.
		/// </summary>
		public override StringDictionary[] GetUserSettings(string pUniqueUserId, ref StringCollection lFilterGUIDs)
		{
			return this.CurrentProvider.GetUserSettings(pUniqueUserId, ref lFilterGUIDs);
		}
		/// <summary>
		/// Returns with an empty StringDictionary when there is no user settings for the specified filter.
		/// </summary>
		/// <param name="pUniqueUserId"></param>
		/// <param name="pFilterGuid"></param>
		/// <returns></returns>
		public override StringDictionary GetUserSettings(string pUniqueUserId, string pFilterGuid)
		{
			return this.CurrentProvider.GetUserSettings(pUniqueUserId, pFilterGuid);
		}
		public override void SetUserSettings(string pUniqueUserId, string pFilterGuid, StringDictionary pSettings)
		{
			this.CurrentProvider.SetUserSettings(pUniqueUserId, pFilterGuid, pSettings);
		}
		public override void ClearUserSettings(string pUniqueUserId)
		{
			this.CurrentProvider.ClearUserSettings(pUniqueUserId);
		}

		public override void ClearUserSettings(string pUniqueUserId, string pFilterGUID)
		{
			this.CurrentProvider.ClearUserSettings(pUniqueUserId, pFilterGUID);
		}
		/// <summary>
		/// Gets the aggregated top spammer and top virus mail recipients of the specified period.
		/// start &lt;= period &lt; end
		/// </summary>
		/// <returns>Ordered list of user GUIDs.</returns>
		public override TopListsEx GetPeriodTopStatistics(DateTime pStartDate, DateTime pEndDate, int count, int usergroupID)
		{
			// The provider's result is returned unchanged, with no caching or post-processing
			// here.
			TopListsEx lReturn = this.CurrentProvider.GetPeriodTopStatistics(pStartDate, pEndDate, count, usergroupID);
			return lReturn;
		}
		/// <summary>
		/// Gets the current aggregated values of the specified period.
		/// start &lt;= period &lt; end.
		/// </summary>
		/// <returns></returns>
		public override PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, int userGroupID)
		{
			PeriodicalStatisticsEx lReturn = this.CurrentProvider.GetPeriodStatistics(pStartDate, pEndDate, userGroupID);
			return lReturn;
		}
		public override PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, bool useCachedValues, int userGroupID)
		{
			PeriodicalStatisticsEx lReturn = this.CurrentProvider.GetPeriodStatistics(pStartDate, pEndDate, useCachedValues, userGroupID);
			return lReturn;
		}
		public override PeriodicalStatisticsEx GetPeriodUserStatistics(string pUniqueUserId, DateTime pStartDate, DateTime pEndDate, int userGroupID)
		{
			return this.CurrentProvider.GetPeriodUserStatistics(pUniqueUserId, pStartDate, pEndDate, userGroupID);
		}
		
		public override void ClearGlobalStatistics(int userGroupID)
		{
			this.CurrentProvider.ClearGlobalStatistics(userGroupID);
		}
		
		/// <summary>
		/// Passed by ref, so the caller may receive a different array from the provider.
		/// </summary>
		public override void IncrementStatistics(ref StatisticsUpdateContainer[] statContainer)
		{
			this.CurrentProvider.IncrementStatistics(ref statContainer);
		}
		
		public override void IncrementStatistics(STATISTICS_TYPE pStatisticsType, string pUniqueUserId, string pSenderSMTPEmail, string pFilterId, int userGroupID)
		{
			this.CurrentProvider.IncrementStatistics(pStatisticsType, pUniqueUserId, pSenderSMTPEmail, pFilterId, userGroupID);
		}
		/// <summary>
		/// Updates the global statistics to current.
		/// </summary>
		/// <param name="pUniqueUserId"></param>
		/// <param name="pSenderSMTPEmail"></param>
		/// <param name="mailSizeInBytes"></param>
		public override void IncrementStatistics(string pUniqueUserId, string pSenderSMTPEmail, long mailSizeInBytes, ArrayList filterResults, int userGroupID)
		{
			this.CurrentProvider.IncrementStatistics(pUniqueUserId, pSenderSMTPEmail, mailSizeInBytes, filterResults, userGroupID);
		}
		
		/// <summary>
		/// Accepts any size and records nothing.
		/// </summary>
		public override void IncrementScannedMailSize(long sizeInBytes)
		{
			// no longer in use
		}
		#endregion

		/// <summary>
		/// Returns with the DataManager's module settings. It is NOT the current provider module's 
		/// settings.
		/// </summary>
		/// <returns></returns>
		public override DataSet GetManagerSettings()
		{
			return new DataManager().GetSettings();
		}
		/// <summary>
		/// Saves through a new DataManager, which also restarts the service. It then compares the
		/// saved DataProviderGUID with the active provider's GUID, both lower-cased and trimmed.
		/// Only when they differ is the active provider replaced. Example: saving the active GUID
		/// in upper case changes nothing.
		/// </summary>
		public override void SetManagerSettings(DataSet pNewSettings)
		{
			new DataManager().SetSettings(pNewSettings);

			// Tables[0] is the caller's first table after SetSettings has removed any Providers
			// table from it.
			DataRow[] dr = pNewSettings.Tables[0].Select("Property='DataProviderGUID'");
			if ( dr.Length > 0)
			{
				// The check reads _currentProvider directly; if no provider has been created yet,
				// nothing is swapped and lazy creation later reads the saved settings.
				if ( _currentProvider != null && dr[0]["Value"].ToString().ToLower().Trim() != _currentProvider.ModuleGUID.ToString("D").ToLower().Trim() )
				{
					// Close comes before Dispose, and the replacement is opened explicitly,
					// because the lazy CurrentProvider getter only creates a provider and never
					// calls Open. CreateProvider reads the settings that were just saved.
					lock( _currentProvider )
					{
						_currentProvider.Close();
						_currentProvider.Dispose();
						_currentProvider = this.CreateProvider();
						_currentProvider.Open();
					}
				}
			}
		}
		/// <summary>
		/// Compares GUIDs in lower-case "D" form. For the active provider it returns the live
		/// instance's settings; otherwise it builds a temporary instance through a new DataManager.
		/// An unknown GUID makes CreateProvider return null, so the following GetSettings call
		/// throws a NullReferenceException.
		/// </summary>
		public override DataSet GetProviderSettings(string pProviderGuid)
		{
			if ( CurrentProvider.ModuleGUID.ToString("D").ToLower() == pProviderGuid.ToLower() )
				return CurrentProvider.GetSettings();
			else
				return new DataManager().CreateProvider(pProviderGuid).GetSettings();
		}
		/// <summary>
		/// Settings for an inactive provider are written through a temporary instance and do not
		/// change which provider is active; only SetManagerSettings does that.
		/// </summary>
		public override void SetProviderSettings(string pProviderGuid, DataSet pNewSettings)
		{
			if ( CurrentProvider.ModuleGUID.ToString("D").ToLower() == pProviderGuid.ToLower() )
				CurrentProvider.SetSettings(pNewSettings);
			else
				new DataManager().CreateProvider(pProviderGuid).SetSettings(pNewSettings);
		}
		public override String ProviderAdmin
		{
			get
			{
				return CurrentProvider.ProviderAdmin;
			}
		}

		#region TrustedSenderFilter members
		/// <summary>
		/// Address and timestamp go by ref, so any change the provider makes to them reaches the
		/// caller.
		/// </summary>
		public override void TrustedSenderFilter_AppendEmailAddress(ref string emailAddress, ref DateTime receivedTimeStamp)
		{
			this.CurrentProvider.TrustedSenderFilter_AppendEmailAddress(ref emailAddress, ref receivedTimeStamp);
		}

		public override void TrustedSenderFilter_RemoveEmailAddress(ref string emailAddress)
		{
			this.CurrentProvider.TrustedSenderFilter_RemoveEmailAddress(ref emailAddress);
		}

		/// <summary>
		/// The provider's bool is returned as is; the count and the timestamp come back through the
		/// ref parameters.
		/// </summary>
		public override bool Trusted_SenderFilter_GetEmailData(ref string emailAddress, ref int count, ref DateTime receivedTimestamp)
		{
			return this.CurrentProvider.Trusted_SenderFilter_GetEmailData(ref emailAddress, ref count, ref receivedTimestamp);
		}
		#endregion

		#region PellaLor Enterprise Serialkeys / Registration Data
		/// <summary>
		/// Adding a serial key to the system to work as a base license for PellaLor.
		/// </summary>
		/// <param name="serialKey">Serial key without dash or any other formatting.</param>
		/// <param name="serialKeyType">Base or unlock serial key type.</param>
		public override void AddSerialKey(String serialKey, SERIALKEY_TYPE serialKeyType)
		{
			this.CurrentProvider.AddSerialKey(serialKey, serialKeyType);
		}
		/// <summary>
		/// Gets registered serial keys from the settings.
		/// </summary>
		/// <returns></returns>
		public override DataSet GetSerialKeys()
		{
			return this.CurrentProvider.GetSerialKeys();
		}
		/// <summary>
		/// The key material is stored by the current provider, so after a provider switch the new
		/// provider's stored values apply.
		/// </summary>
		public override RSAParameters GetRSAParameters()
		{
			return this.CurrentProvider.GetRSAParameters();
		}
		public override void SetRSAPameters(RSAParameters rsaParams)
		{
			this.CurrentProvider.SetRSAPameters(rsaParams);
		}
		#endregion 

		#region Common Sected configuration items
		public override DataSet GetUserAccountCredentials()
		{		
			return this.CurrentProvider.GetUserAccountCredentials();
		}
		public override void SetUserAccountCredentials(String username, String password, String domain)
		{
			this.CurrentProvider.SetUserAccountCredentials(username, password, domain);
		}

		public override String GetSEMSetting(String name)
		{
			return this.CurrentProvider.GetSEMSetting(name);
		}
		public override void SetSEMSetting(String name, String value)
		{
			this.CurrentProvider.SetSEMSetting(name, value);
		}

		public override DataSet GetNotificationEntities()
		{			
			return this.CurrentProvider.GetNotificationEntities();
		}
		public override void SetNotificationEntities(DataSet ds)
		{
			this.CurrentProvider.SetNotificationEntities(ds);
		}
		#endregion

		#region Log Entries
		public override void InsertLogEntry(DateTime createtime, int logType, string logtxt)
		{
			this.CurrentProvider.InsertLogEntry(createtime, logType, logtxt);
		}

		public override void InsertLogEntry(DateTime createtime, int logType, string logtxt, String userID)
		{
			this.CurrentProvider.InsertLogEntry(createtime, logType, logtxt, userID);
		}

		public override DataSet GetLogEntries(int logType)
		{
			return this.CurrentProvider.GetLogEntries(logType);
		}

		public override void ClearLog(int logType)
		{
			this.CurrentProvider.ClearLog(logType);
		}
		#endregion

		#region Key-Value members		
		public override DataSet GetConfigurationKey(string key, bool includeSubKeys)
		{
			return this.CurrentProvider.GetConfigurationKey(key, includeSubKeys);
		}

		public override object GetConfigurationValue(string key, string name)
		{
			return this.CurrentProvider.GetConfigurationValue(key, name);
		}

		public override void SetConfigurationKey(string key, DataSet data)
		{
			this.CurrentProvider.SetConfigurationKey(key, data);
		}

		public override void SetConfigurationValue(string key, string name, object value)
		{
			this.CurrentProvider.SetConfigurationValue(key, name, value);
		}

		public override void DeleteConfigurationKey(string key)
		{
			this.CurrentProvider.DeleteConfigurationKey(key);
		}

		public override void DeleteConfigurationValue(string key, string name)
		{
			this.CurrentProvider.DeleteConfigurationValue(key, name);
		}

		public override StringCollection GetConfigurationValueNames(string key)
		{
			return this.CurrentProvider.GetConfigurationValueNames(key);
		}
		#endregion

		#region Hosted Exchange specifics
		/// <summary>
		/// Both accessors go to the current provider and this class keeps no copy of the flag, so
		/// after a provider switch the new provider's value applies.
		/// </summary>
		public override bool IsHostedExchange
		{
			get
			{
				return this.CurrentProvider.IsHostedExchange;
			}
			set
			{
				this.CurrentProvider.IsHostedExchange = value;
			}
		}
		#endregion

		#region UserGroups
		public override UserGroupListEx GetUserGroups()
		{
			return CurrentProvider.GetUserGroups();
		}

		public override void SetUserGroups(UserGroupListEx ds)
		{
			CurrentProvider.SetUserGroups(ds);
		}
		#endregion

		#region Toolbar User Credentials
		/// <summary>
		/// accountID and lastDayUsed are out parameters filled by the provider; the bool result
		/// passes through unchanged.
		/// </summary>
		public override Boolean GetToolbarUserCredentials(String uniqueID, ToolbarTypeEnum toolbarType, out Int32 accountID, out DateTime lastDayUsed)
		{
			return CurrentProvider.GetToolbarUserCredentials(uniqueID, toolbarType, out accountID, out lastDayUsed);
		}

		public override Boolean SetToolbarUserCredentials(String uniqueID, ToolbarTypeEnum toolbarType, Int32 accountID)
		{
			return CurrentProvider.SetToolbarUserCredentials(uniqueID, toolbarType, accountID);
		}
		#endregion

		#region Clear Cache
		/// <summary>
		/// Clears the cache of the active provider only.
		/// </summary>
		public override void ClearCache()
		{
			CurrentProvider.ClearCache();
		}
		#endregion
	}
}
