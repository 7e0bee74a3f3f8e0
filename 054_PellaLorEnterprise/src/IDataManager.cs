/*
 * Base class for the engine's data manager: it keeps one static instance and one static current
 * provider, and declares abstract members for user state, settings, statistics, trusted-sender
 * data, serial keys, RSA parameters, credentials, logs, a configuration key tree, user groups and
 * toolbar credentials. The constructor registers each new manager as Current, and Dispose closes
 * and disposes the shared provider and then clears Current. Both fields are static, so they are
 * shared by every subclass and instance: creating a second manager replaces the first, and
 * disposing any of them clears Current and the provider for all.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.Security.Cryptography;

using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise
{
    public abstract class IDataManager : IDataProvider
    {

        #region Static stuff
        #region Fields

        /// <summary>
        /// Static, so every subclass writes the same slot.
        /// </summary>
        protected static IDataManager _instance;	//Holds a pointer to the current instance of the DataManager.
        /// <summary>
        /// Within this class it is only ever reset to null, by DisposeProvider; assigning it is
        /// left to subclasses.
        /// </summary>
        protected static IDataProvider _currentProvider;
        //_currentProvider holds the currently used DataProvider.
        //The DataManager might switch between different DataProviders during its life time.	

        #endregion

        #region Constructor

        /// <summary>
        /// Constructs a new DataManager and hooks it as the current instance.
        /// </summary>
        protected IDataManager()
        {
            // Each construction overwrites the previous registration, so Current points at the
            // most recently created manager until Dispose clears it.
            _instance = this;
        }
        #endregion

        /// <summary>
        /// Gets the current instance of the DataManager.
        /// </summary>
        public static IDataManager Current
        {
            get
            {
                // Returns null before any manager has been constructed and after Dispose.
                return _instance;
            }
        }

        #region Factory method

        protected abstract IDataProvider CurrentProvider { get; }

        public abstract IDataProvider CreateProvider();

        /// <summary>
        /// Takes the provider GUID as a string, the same key form used by GetProviderSettings and
        /// SetProviderSettings.
        /// </summary>
        public abstract IDataProvider CreateProvider(string pProviderGuid);

        #endregion
        #endregion

        public abstract GROUP_STATE GetADGroupStateByID(string pUniqueGroupID);

        public abstract void SetADGroupState(string pUniqueGroupID, string name, GROUP_STATE state, string group, string domain);
        
        public abstract MAILBOX_TYPE GetMailboxTypeById(string pUniqueUserID);

		public abstract USER_STATE GetUserStateById(string pUniqueUserId);

		public abstract USER_STATE GetUserStateByEmail(string pEmail);

        public abstract int GetUserGroupIDById(string pUniqueUserId);

        public abstract void SetUserState(string pUniqueUserId, USER_STATE pState);

        public abstract void SetUserEmails(string pUniqueUserId, string[] emailAddresses);
		
		public abstract void SetUserInformation(IUser user);
		
		/// <summary>
		/// The overloads with reloadUserCache let the caller choose whether the user cache is
		/// reloaded after the write; what the shorter overload does is up to each subclass.
		/// </summary>
		public abstract void SetUserInformation(IUser user, bool reloadUserCache);

        public abstract void SaveUsers(IUser[] users);
        
        public abstract void SaveUsers(IUser[] users, bool reloadUserCache);

        public abstract StringCollection GetAllUniqueIDs();
        
        public abstract void ReloadUserCache();

        public abstract string GetUserUniqueIdByEmail(string pEmail);
		
		public abstract void DeleteUser(string pUniqueUserId);
		
		public abstract void DeleteUser(string pUniqueUserId, bool reloadUserCache);

        /// <summary>
        /// Returns an array of setting dictionaries together with a ref collection of filter GUIDs,
        /// while the overload below reads the settings of a single filter by its GUID.
        /// </summary>
        public abstract StringDictionary[] GetUserSettings(string pUniqueUserId, ref StringCollection lFilterGUIDs);
		
		public abstract StringDictionary GetUserSettings(string pUniqueUserId, string pFilterGuid);

        public abstract void SetUserSettings(string pUniqueUserId, string pFilterGuid, StringDictionary pSettings);

        public abstract void ClearUserSettings(string pUniqueUserId);

		public abstract void ClearUserSettings(string pUniqueUserId, string filterGUID);

        public abstract TopListsEx GetPeriodTopStatistics(DateTime pStartDate, DateTime pEndDate, int count, int userGroupID);

        public abstract PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, int userGroupID);

        /// <summary>
        /// This overload adds a useCachedValues flag to choose between cached and freshly read
        /// statistics.
        /// </summary>
        public abstract PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, bool useCachedValues, int userGroupID);

        public abstract PeriodicalStatisticsEx GetPeriodUserStatistics(string pUniqueUserId, DateTime pStartDate, DateTime pEndDate, int userGroupID);

        public abstract void ClearGlobalStatistics(int userGroupID);

        /// <summary>
        /// The batch overload takes the containers by ref, so an implementation may replace the
        /// array the caller holds.
        /// </summary>
        public abstract void IncrementStatistics(ref StatisticsUpdateContainer[] statContainer);

        public abstract void IncrementStatistics(STATISTICS_TYPE pStatisticsType, string pUniqueUserId, string pSenderSMTPEmail, string pFilterId, int userGroupID);

		public abstract void IncrementStatistics(string pUniqueUserId, string pSenderSMTPEmail, long mailSizeInBytes, ArrayList filterResults, int userGroupID);

        public abstract void IncrementScannedMailSize(long sizeInBytes);

        public abstract DataSet GetManagerSettings();

        public abstract void SetManagerSettings(DataSet pNewSettings);

        public abstract DataSet GetProviderSettings(string pProviderGuid);

        public abstract void SetProviderSettings(string pProviderGuid, DataSet pNewSettings);

		public abstract void TrustedSenderFilter_AppendEmailAddress(ref string emailAddress, ref DateTime receivedTimeStamp);
		public abstract void TrustedSenderFilter_RemoveEmailAddress(ref string emailAddress);
		/// <summary>
		/// Returns a bool and hands back the count and timestamp through ref parameters, so the
		/// caller must supply variables for both.
		/// </summary>
		public abstract bool Trusted_SenderFilter_GetEmailData(ref string emailAddress, ref int count, ref DateTime receivedTimestamp);

        public abstract void AddSerialKey(string serialKey, SERIALKEY_TYPE serialKeyType);
        public abstract DataSet GetSerialKeys();

        /// <summary>
        /// Passes the whole RSAParameters structure from System.Security.Cryptography, which holds
        /// the modulus and exponent and can also hold private key components.
        /// </summary>
        public abstract RSAParameters GetRSAParameters();
        public abstract void SetRSAPameters(RSAParameters rsaParams);

        public abstract DataSet GetUserAccountCredentials();
        public abstract void SetUserAccountCredentials(string username, string password, string domain);

        public abstract string GetSEMSetting(string name);
        public abstract void SetSEMSetting(string name, string value);

        public abstract DataSet GetNotificationEntities();
        public abstract void SetNotificationEntities(DataSet ds);

        public abstract void InsertLogEntry(DateTime createtime, int logType, string logtxt);
        public abstract void InsertLogEntry(DateTime createtime, int logType, string logtxt, string userID);

        public abstract DataSet GetLogEntries(int logType);
        public abstract void ClearLog(int logType);

        /// <summary>
        /// Configuration is a keyed tree: a key can be read as a DataSet, with or without its
        /// subkeys, or read value by value through the members that follow.
        /// </summary>
        public abstract DataSet GetConfigurationKey(string key, bool includeSubKeys);
        public abstract object GetConfigurationValue(string key, string name);
        public abstract void SetConfigurationKey(string key, DataSet data);
        public abstract void SetConfigurationValue(string key, string name, object value);
        public abstract void DeleteConfigurationKey(string key);
        public abstract void DeleteConfigurationValue(string key, string name);
        public abstract StringCollection GetConfigurationValueNames(string key);

        public abstract bool IsHostedExchange
        {
            get;
            set;
        }
        
        public abstract UserGroupListEx GetUserGroups();

        public abstract void SetUserGroups(UserGroupListEx ds);

        /// <summary>
        /// Returns a bool and hands back the account id and last day used through out parameters.
        /// </summary>
        public abstract bool GetToolbarUserCredentials(string uniqueID, ToolbarTypeEnum toolbarType, out int accountID, out DateTime lastDayUsed);
        public abstract bool SetToolbarUserCredentials(string uniqueID, ToolbarTypeEnum toolbarType, int accountID);
        
		#region IModule Members

        public abstract string ProviderAdmin
        {
            get;
        }

		public abstract void ClearCache();

        public abstract DataSet GetSettings();

        public abstract void SetSettings(DataSet pSettings);

        #endregion

        #region IModule Members

        public abstract string ModuleDescription
        {
            get;
        }

        public abstract string ModuleFullName
        {
            get;
        }

        public abstract Guid ModuleGUID
        {
            get;
        }

        public abstract string ModuleShortName
        {
            get;
        }

        #endregion

        #region IModuleBase Members

        /// <summary>
        /// Called by EngineBase to signal that the component should start.
        /// Components must not start doing work in the constructor, 
        /// since the EngineBase isnt necessarily in a runnable state at that time.
        /// Also there is no need for each component to start its own thread, due to
        /// that EngineBase use different execution threads, from the thread pool, that 
        /// all components can use for the work they need to do.
        /// </summary>
        public void Open()
        {
        }

        /// <summary>
        /// Called by EngineBase to signal that the component should close.
        /// In here all threads that has been launched in the Open() method,
        /// should be safely terminated.
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        /// Disposes the component, launches the resource cleanup.
        /// May be called by EngineBase after closing it.
        /// </summary>
        public void Dispose()
        {
            // The provider is closed and disposed before Current is cleared; because both are
            // static, this affects every manager.
            DisposeProvider();
            _instance = null;
        }

        private void DisposeProvider()
        {
            // The null check lets Dispose be called more than once, since a second call finds no
            // provider and does nothing.
            if (_currentProvider != null)
            {
                // Close comes before Dispose, matching the Close-then-Dispose order described on
                // the module methods.
                _currentProvider.Close();
                _currentProvider.Dispose();
                // Clearing the field stops a later Dispose from closing the same provider again.
                _currentProvider = null;
            }
        }
        #endregion
    }
}
