/*
 * Sends the SMTP server's data calls to two database providers that are loaded on first use. The
 * general IDataProvider is found under the Data folder beside the assembly, and the
 * IDistributedServerDataProvider in the assembly folder itself. The static constructor builds the
 * single instance, which callers reach through Current, and nearly every public member passes its
 * arguments unchanged to one provider. Configuration, cluster, user, domain, live statistics,
 * license, notification, log and login calls go to the general provider, and historical statistics
 * go to the distributed one. User deletions go to both, general first. Creation and replacement of
 * both providers happen under one shared write lock, and SetSettings drops the general provider so
 * the next call rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;
using PellaLor.Common.License;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Policy;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Resources;
using PellaLor.Common.Threading;
using PellaLor.Common.Update;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Resources;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.Diagnostics;
using PellaLor.SMTP.Net.Distributed.Messaging.Data;
using PellaLor.SMTP.UserDirectory;

namespace PellaLor.SMTP.Data
{
    //
    // Data Provider Implementation
    //

    /// <summary>
    /// Management class for Data Providers.
    /// </summary>
    public sealed class SMTPDataManager : DataManager, ILicenseManagementProvider, IStatisticsProvider, IDataManager, IHistoricalStatisticsProvider, IDistributedServerDataManager
    {
        public static readonly string DatabaseLogicalName = "SMTP";
        /// <summary>
        /// Fixed identity of this module, returned by ModuleGUID.
        /// </summary>
        private static readonly Guid MODULE_GUID = new Guid(0x23833ccd, 0x859c, 0x45c2, 0xa5, 0xba, 0x83, 0xbd, 0x4c, 0x39, 0xe7, 0xff);

        /// <summary>
        /// Static, so every SMTPDataManager instance shares one general provider. Null means it has
        /// not been created yet, or SetSettings or DisposeProvider has dropped it.
        /// </summary>
        private static IDataProvider _currentProvider = null;
        /// <summary>
        /// One lock guards creation and replacement of both providers; the getters read the fields
        /// without taking it once they are set.
        /// </summary>
        private static readonly SpinReaderWriterLock SyncObject = new SpinReaderWriterLock();
        /// <summary>
        /// Instance field, unlike the general provider, filled on first use of
        /// CurrentDistributedProvider.
        /// </summary>
        private IDistributedServerDataProvider _distributedDataProvider;

        /// <summary>
        /// Runs before the first use of any static member such as Current, so an instance exists
        /// before anyone asks for it. The instance is not stored here; Current reads it back from
        /// DataManager.Current.
        /// </summary>
        static SMTPDataManager()
        {
            new SMTPDataManager();
        }

        /// <summary>
        /// Static accessor for Data Manager object.
        /// </summary>
        public static SMTPDataManager Current
        {
            get
            {
                // The as cast gives null rather than throwing if DataManager.Current holds a
                // DataManager of some other type.
                return DataManager.Current as SMTPDataManager;
            }
        }

        /// <summary>
        /// Indicates if the Centralized Management is implemented
        /// </summary>
        public static bool IsSupportedBySolution
        {
            get { return true; }
        }

        //
        // Implementation
        //

        /// <summary>
        /// Constructor
        /// </summary>
        private SMTPDataManager()
        {
        }

        /// <summary>
        /// Does nothing; both providers are created on demand by their getters instead.
        /// </summary>
        public void Initialize()
        {
        }

        private static IDataProvider CurrentProvider
        {
            get
            {
                // Double-checked creation. The unlocked test skips the lock once a provider
                // exists. The second test inside the write lock stops a thread that waited on the
                // lock from creating another provider after one was just made.
                if (_currentProvider == null)
                {
                    using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriteLock))
                    {
                        if (_currentProvider == null)
                        {
                            _currentProvider = CreateProvider();
                        }
                    }
                }
                return _currentProvider;
            }
        }

        private IDistributedServerDataProvider CurrentDistributedProvider
        {
            get
            {
                // Same double-checked pattern as CurrentProvider, with the same lock object.
                if (_distributedDataProvider == null)
                {
                    using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriteLock))
                    {
                        if (_distributedDataProvider == null)
                        {
                            _distributedDataProvider = CreateDistributedProvider();
                        }
                    }
                }
                return _distributedDataProvider;
            }
        }

        private static IDistributedServerDataProvider CreateDistributedProvider()
        {
            // Searches the assembly folder itself, while CreateProvider searches its Data
            // subfolder.
            return DataProviderInfo.GetDatabaseProvider<IDistributedServerDataProvider>(Configuration.AssemblyPath);
        }

        private static IDataProvider CreateProvider()
        {
            return DataProviderInfo.GetDatabaseProvider<IDataProvider>(Path.Combine(Configuration.AssemblyPath, "Data"));
        }

        /// <summary>
        /// The DatabaseProvider overrides this to return true if it can go into distributed (multi-client) mode.
        /// This allows us to avoid diferent handling for some requests when in single user mode.
        /// </summary>
        public override bool IsDistributed
        {
            get
            {
                // This and the following overrides create the general provider on their first call
                // if it doesn't exist yet, so that first call also pays for loading it.
                return CurrentProvider.IsDistributed;
            }
        }

        /// <summary>
        /// Implemented by the DatabaseProvider to allow the database to clean up log records etc.
        /// </summary>
        public override void Compact()
        {
            CurrentProvider.Compact();
        }

        public override bool ValidateDatabase()
        {
            return CurrentProvider.ValidateDatabase();
        }

        /// <summary>
        /// Values travel as object; any conversion is left to the caller and the provider.
        /// </summary>
        public override object GetConfigurationValue(string key, string name)
        {
            return CurrentProvider.GetConfigurationValue(key, name);
        }

        public override void SetConfigurationValue(string key, string name, object value)
        {
            CurrentProvider.SetConfigurationValue(key, name, value);
        }

        public override void DeleteConfigurationValue(string key, string name)
        {
            CurrentProvider.DeleteConfigurationValue(key, name);
        }

        public override void DeleteConfigurationKey(string key)
        {
            CurrentProvider.DeleteConfigurationKey(key);
        }

        public override T[] GetMultipleConfigurationValues<T>(string key, string[] names, T defaultValue)
        {
            return CurrentProvider.GetMultipleConfigurationValues<T>(key, names, defaultValue);
        }

        public override void SetConfigurationValue<T>(string key, string name, ClusterAwareData<T> data)
        {
            CurrentProvider.SetConfigurationValue<T>(key, name, data);
        }

        public override void DeleteConfigurationValue(string key, string name, string clusterObjectKey)
        {
            CurrentProvider.DeleteConfigurationValue(key, name, clusterObjectKey);
        }

        public override void DeleteConfigurationKey(string key, string clusterObjectKey)
        {
            CurrentProvider.DeleteConfigurationKey(key, clusterObjectKey);
        }

        /// <summary>
        /// Cluster master state is read and set through the general provider, like the other
        /// cluster-aware calls above and below.
        /// </summary>
        public override bool GetIsClusterMaster()
        {
            return CurrentProvider.GetIsClusterMaster();
        }

        public override void SetIsClusterMaster()
        {
            CurrentProvider.SetIsClusterMaster();
        }

        /// <summary>
        /// isMaster is filled by the same provider call that returns the key list.
        /// </summary>
        public override List<string> GetClusterAwareObjectUpdateKeys(IEnumerable<string> clusterAwareObjectKeyList, out bool isMaster)
        {
            return CurrentProvider.GetClusterAwareObjectUpdateKeys(clusterAwareObjectKeyList, out isMaster);
        }

        public override void SetClusterAwareUpdateKey<T>(ClusterAwareData<T> clusterAwareData)
        {
            CurrentProvider.SetClusterAwareUpdateKey<T>(clusterAwareData);
        }

        public override void SetClusterAwareUpdateKey(string clusterObjectKey)
        {
            CurrentProvider.SetClusterAwareUpdateKey(clusterObjectKey);
        }

        public override string GetSolutionSetting(string name)
        {
            return CurrentProvider.GetSolutionSetting(name);
        }

        public override void SetSolutionSetting(string name, string value)
        {
            CurrentProvider.SetSolutionSetting(name, value);
        }

        /// <summary>
        /// Read from the general provider, creating it first if needed.
        /// </summary>
        public override string ProviderAdmin
        {
            get
            {
                return CurrentProvider.ProviderAdmin;
            }
        }

        /// <summary>
        /// user is passed by ref so that the provider can assign it.
        /// </summary>
        public bool GetUserByUniqueId(Guid uniqueId, ref ISMTPUser user)
        {
            return CurrentProvider.GetUserByUniqueId(uniqueId, ref user);
        }

        /// <summary>
        /// Gets the unique identifier of an user given its email address.
        /// </summary>
        /// <param name="emailAddr">The email address.</param>
        public Guid GetUserUniqueIdByEmail(string emailAddr)
        {
            return CurrentProvider.GetUserUniqueIdByEmail(emailAddr);
        }

        /// <summary>
        /// Get all unique ids of all users
        /// </summary>
        public List<Guid> GetAllUserUniqueIDs()
        {
            return CurrentProvider.GetAllUserUniqueIDs();
        }

        /// <summary>
        /// GetUserStateByUniqueId
        /// </summary>
        public UserStateEnum GetUserStateByUniqueId(Guid uniqueId)
        {
            return CurrentProvider.GetUserStateByUniqueId(uniqueId);
        }

        /// <summary>
        /// SetUserInformation
        /// </summary>
		public void SetUserInformation(ISMTPUser user)
		{
		    CurrentProvider.SetUserInformation(user);
		}
		
        /// <summary>
        /// SetUserInformation
        /// </summary>
        public void SetUserInformation(ISMTPUser user, bool reloadUserCache)
        {
            CurrentProvider.SetUserInformation(user, reloadUserCache);
        }

        public void DeleteUser(Guid uniqueId)
        {
            // General provider first, then the distributed one. If the first call throws, the
            // second never runs and the distributed provider still holds the user.
            CurrentProvider.DeleteUser(uniqueId);
            CurrentDistributedProvider.DeleteUser(uniqueId);
        }

        public void DeleteUser(Guid uniqueID, bool reloadUserCache)
        {
            CurrentProvider.DeleteUser(uniqueID, reloadUserCache);
            // Same order as DeleteUser(Guid); reloadUserCache goes to both providers.
            CurrentDistributedProvider.DeleteUser(uniqueID, reloadUserCache);
        }

        public void DeleteUsers(List<Guid> uniqueIdList, bool reloadUserCache)
        {
            CurrentProvider.DeleteUsers(uniqueIdList, reloadUserCache);
            // The whole list goes to each provider in a single call, general first.
            CurrentDistributedProvider.DeleteUsers(uniqueIdList, reloadUserCache);
        }

        public void ReloadUserCache()
        {
            // Only the general provider is asked to reload; the distributed provider is not called
            // here.
            CurrentProvider.ReloadUserCache();
        }

        public void UpdateUserList(List<ISMTPUser> userList, bool reloadUserCache)
        {
            CurrentProvider.UpdateUserList(userList, reloadUserCache);
        }

        public List<IDomain> GetDomainList()
        {
            // Domain data is kept only in the general provider; no domain call reaches the
            // distributed one.
            return CurrentProvider.GetDomainList();
        }

        public void SetDomainInformation(IDomain domain)
        {
            CurrentProvider.SetDomainInformation(domain);
        }

        public void SetDomainList(List<IDomain> domainList)
        {
            CurrentProvider.SetDomainList(domainList);
        }

        public void DeleteDomain(IDomain domain)
        {
            CurrentProvider.DeleteDomain(domain);
        }

        public void IncrementStatistics(IStatisticsContainer statContainer)
        {
            // Live counters go to the general provider, while IncrementHistoricalStatistics sends
            // to the distributed one.
            CurrentProvider.IncrementStatistics(statContainer);
        }

        public void IncrementStatistics(IStatisticsContainer[] statContainerList)
        {
            CurrentProvider.IncrementStatistics(statContainerList);
        }

        public PeriodStatisticsEx GetPeriodStatistics(DateTime startDate, DateTime endDate, Guid userGroupId, Guid uniqueId)
        {
            return CurrentProvider.GetPeriodStatistics(startDate, endDate, userGroupId, uniqueId);
        }

        public TopMailboxStatisticsEx GetTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid userGroupId, ulong numberOfEntries)
        {
            return CurrentProvider.GetTopMailboxStatistics(startDate, endDate, userGroupId, numberOfEntries);
        }

        public void IncrementHistoricalStatistics(IStatisticsContainer statContainer)
        {
            // Historical statistics use the distributed provider, which is created here on first
            // use.
            CurrentDistributedProvider.IncrementHistoricalStatistics(statContainer);
        }

        public void IncrementHistoricalStatistics(IStatisticsContainer[] statContainer)
        {
            CurrentDistributedProvider.IncrementHistoricalStatistics(statContainer);
        }

        public PeriodStatisticsEx GetHistoricalPeriodStatistics(DateTime startDate, DateTime endDate, Guid userGroupId, Guid uniqueID)
        {
            return CurrentDistributedProvider.GetHistoricalPeriodStatistics(startDate, endDate, userGroupId, uniqueID);
        }

        public TopMailboxStatisticsEx GetHistoricalTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid userGroupId, ulong numberOfEntries)
        {
            return CurrentDistributedProvider.GetHistoricalTopMailboxStatistics(startDate, endDate, userGroupId, numberOfEntries);
        }

        /// <summary>
        /// The count is a byte, so it ranges from 0 to 255.
        /// </summary>
        public byte GetLoginLicenseErrors()
        {
            return CurrentProvider.GetLoginLicenseErrors();
        }

        public void SetLoginLicenseErrors(byte errorCount)
        {
            CurrentProvider.SetLoginLicenseErrors(errorCount);
        }

        public NotificationListEx GetNotificationList()
        {
            return CurrentProvider.GetNotificationList();
        }

        public void SetNotificationList(NotificationListEx list)
        {
            CurrentProvider.SetNotificationList(list);
        }

        public void AddLogMessage(DatabaseLogTypeEnum type, DatabaseLogLevelEnum level, string message, Guid userId)
        {
            CurrentProvider.AddLogMessage(type, level, message, userId);
        }

        public DataSet GetLogMessages(DatabaseLogTypeEnum type, DatabaseLogLevelEnum level)
        {
            return CurrentProvider.GetLogMessages(type, level);
        }

        public void ClearLogMessages(DatabaseLogTypeEnum type, DatabaseLogLevelEnum level)
        {
            CurrentProvider.ClearLogMessages(type, level);
        }

        public override bool GetCoreLoginID(Guid uniqueID, CoreLoginTypeEnum type, out ulong accountID, out DateTime lastUsed)
        {
            return CurrentProvider.GetCoreLoginID(uniqueID, type, out accountID, out lastUsed);
        }

        public override void SetCoreLoginID(Guid uniqueID, CoreLoginTypeEnum type, ulong accountID)
        {
            CurrentProvider.SetCoreLoginID(uniqueID, type, accountID);
        }

        public override void DeleteAllCoreLoginID()
        {
            CurrentProvider.DeleteAllCoreLoginID();
        }

		#region ISmtpModule Implementation

        public override ISettings GetSettings()
        {
            // Returns a new configuration object on each call. Changing it has no effect until it
            // is passed back to SetSettings.
            return new SMTPDataManagerProviderConfiguration();
        }

        public override void SetSettings(ISettings settings)
        {
            // A null argument or any other settings type is ignored without error.
            if (settings != null && settings is SMTPDataManagerProviderConfiguration)
            {
                // Get provider configuration
                // Disconnect and dispose current provider object
                SMTPDataManagerProviderConfiguration conf = (settings as SMTPDataManagerProviderConfiguration);
                // Saved before the provider is dropped, so the file already holds the new settings
                // when the next call rebuilds the provider.
                conf.SaveToConfigurationFile();
                // The old provider is held in a local and disposed after the lock is released, so
                // other threads wait only while the field is cleared.
                IDataProvider current = _currentProvider;
                using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriteLock))
                {
                    // The next CurrentProvider access sees null and creates a fresh provider
                    // through CreateProvider. The distributed provider is left as it is.
                    _currentProvider = null;
                }
                if (current != null)
                {
                    current.Dispose();
                }
                current = null;
            }
        }

        public string GetModuleDescription(int languageID)
        {
            // languageID is not used; both names are fixed text.
            return "PellaLor SMTP Data Manager";
        }

        public string GetModuleFullName(int languageID)
        {
            return "DataManager";
        }

        public Guid ModuleGUID
        {
            get
            {
                return MODULE_GUID;
            }
        }

        protected override void DisposeReference(bool disposing)
        {
            if (disposing)
            {
                // Disposes the static general provider, which every instance shares, and only
                // clears the reference to the distributed one.
                DisposeProvider();
                _distributedDataProvider = null;
            }

            base.DisposeReference(disposing);
        }

        #endregion //ISmtpModule Implementation

        /// <summary>
        /// Leaves the field null, so a later CurrentProvider access would create a new provider.
        /// </summary>
        private static void DisposeProvider()
        {
            if (_currentProvider != null)
            {
                _currentProvider.Dispose();
                _currentProvider = null;
            }
        }

        /// <summary>
        /// AddSecurityLogEntry
        /// </summary>
        /// <param name="createTime"></param>
        /// <param name="uniqueUserId"></param>
        /// <param name="userGroupId"></param>
        /// <param name="actionType"></param>
        /// <param name="actionText"></param>
        public void AddSecurityLogEntry(DateTime createTime, Guid uniqueUserId, Guid userGroupId, SecurityActionTypeEnum actionType, string actionText)
        {
            // createTime comes from the caller and is not taken from the clock here.
            CurrentProvider.AddSecurityLogEntry(createTime, uniqueUserId, userGroupId, actionType, actionText);
        }
    }
}
