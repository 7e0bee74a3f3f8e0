using System;
using System.Collections.Generic;
using System.IO;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.License;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Net.Distributed;
using PellaLor.Enterprise.Net.Distributed.Messaging.Data;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.UserDirectory.DatabaseDirectory;

namespace PellaLor.Enterprise.Data
{
    /// <summary>
    /// Abstract base implementation of enterprise data manager.
    /// </summary>
    abstract class EnterpriseDataManager
        : DataManager, IEnterpriseDataManager
    {
        /// <summary>
        /// This field is static, so every manager instance shares one provider, while the
        /// distributed provider below belongs to a single instance.
        /// </summary>
        static IEnterpriseDataProvider _currentProvider = null;
        IDistributedServerDataProvider _distributedDataProvider = null;

        /// <summary>
        /// Thread synchronization object, which will be used for multithread synchronization when using instances of IEnterpriseDataProvider or the current database setting.
        /// </summary>
        protected static readonly PellaLor.Common.Threading.SpinReaderWriterLock SyncObject = new SpinReaderWriterLock();

        /// <summary>
        /// Standard constructor.
        /// </summary>
        protected EnterpriseDataManager()
        {
            // The instance registers itself as a singleton while it is being constructed, so
            // Current can resolve it before any derived constructor has run.
            ObjectContainer.RegisterSingleton(this);
        }

        /// <summary>
        /// Gets the static instance of this type.
        /// </summary>
        public static EnterpriseDataManager Current
        {
            // Yields null when the registered DataManager is some other type, so callers must not
            // assume a value.
            get { return DataManager.Current as EnterpriseDataManager; }
        }

        /// <summary>
        /// Gets the current instance of the data provider for distributed query.
        /// </summary>
        protected IDistributedServerDataProvider CurrentDistributedProvider
        {
            get
            {
                // Checked once without the lock so later reads skip locking; it is checked again
                // under the lock, so only one provider is ever created.
                if (_distributedDataProvider == null)
                {
                    try
                    {
                        // The writer lock is taken inside try, so the finally releases it even
                        // when creation throws.
                        SyncObject.AcquireWriterLock();

                        // Another thread may have created the provider while this one waited for
                        // the lock.
                        if (_distributedDataProvider == null)
                        {
                            // If creation throws, the field stays null and the next access tries
                            // again.
                            _distributedDataProvider = CreateDistributedDataProvider();
                        }
                    }
                    finally
                    {
                        SyncObject.ReleaseWriterLock();
                    }
                }

                return _distributedDataProvider;
            }
        }

        /// <summary>
        /// Create an instance of the distributed data provider.
        /// </summary>
        /// <returns>Specific IDistributedServerDataProvider implementation.</returns>
        static IDistributedServerDataProvider CreateDistributedDataProvider()
        {
            // Chosen by the configured database type and looked up in the assembly path itself,
            // not in its "Data" subfolder.
            return DataProviderInfo.GetDatabaseProvider<IDistributedServerDataProvider>(Configuration.DatabaseType, Configuration.AssemblyPath);
        }

        /// <summary>
        /// Gets the current instance of the data provider, from the configuration to the current user.
        /// </summary>
        protected IEnterpriseDataProvider CurrentProvider
        {
            get
            {
                // Same double-checked creation as the distributed provider, but this result is
                // shared through the static field.
                if (_currentProvider == null)
                {
                    try
                    {
                        SyncObject.AcquireWriterLock();

                        if (_currentProvider == null)
                        {
                            _currentProvider = CreateProvider();
                        }
                    }
                    finally
                    {
                        SyncObject.ReleaseWriterLock();
                    }
                }

                return _currentProvider;
            }
            // Assigned without taking SyncObject.
            set
            {
                // The call to this setter should be synchronized with the related getter.
                // Normally this will not be an issue since it is only used in the test code.

                _currentProvider = value;
            }
        }

        /// <summary>
        /// Create an instance of the provider from the configuration.
        /// </summary>
        /// <returns>Returns an instances of the appropriate provider implementation inheriting from IEnterpriseDataProvider.</returns>
        static IEnterpriseDataProvider CreateProvider()
        {
            // Providers are loaded from the "Data" folder under the assembly path.
            return DataProviderInfo.GetDatabaseProvider<IEnterpriseDataProvider>(Path.Combine(Configuration.AssemblyPath, "Data"));
        }

        #region ForwardedMethods
        /// <summary>
        /// Determine whether the DataManager instance is the cluster master.
        /// </summary>
        /// <returns>True if the instance is the cluster master, false otherwise.</returns>
        public override bool GetIsClusterMaster()
        {
            return CurrentProvider.GetIsClusterMaster();
        }

        /// <summary>
        /// Sets the DataManager instance to be the cluster master.
        /// </summary>
        public override void SetIsClusterMaster()
        {
            CurrentProvider.SetIsClusterMaster();
        }

        /// <summary>
        /// Gets the cluster objects (types / instances) which should be updated by the cluster.
        /// </summary>
        /// <param name="clusterAwareObjectKeyList">List of registered cluster aware object keys.</param>
        /// <param name="isMaster">Indicates whether the instance of the DataManager is the current master.</param>
        /// <returns>List of keys of the providers to be updated.</returns>
        public override List<string> GetClusterAwareObjectUpdateKeys(IEnumerable<string> clusterAwareObjectKeyList, out bool isMaster)
        {
            return CurrentProvider.GetClusterAwareObjectUpdateKeys(clusterAwareObjectKeyList, out isMaster);
        }

        /// <summary>
        /// Sets the configuration data for a specific cluster object instance.
        /// </summary>
        /// <typeparam name="T">Value type which implements ISerializable and for which the Configuration Provider is instantiated.</typeparam>
        /// <param name="clusterAwareData">General data which will be queued in the cluster update queue.</param>
        public override void SetClusterAwareUpdateKey<T>(ClusterAwareData<T> clusterAwareData)
        {
            // Queued only when the resolved manager reports a cluster; a standalone instance skips
            // the call. The 'as' cast gives null, and so a NullReferenceException, if the
            // singleton is not an EnterpriseClusterAwareObjectManager.
            if ((ObjectContainer.ResolveSingleton<Common.Net.Distributed.IClusterAwareObjectManager>(true) as EnterpriseClusterAwareObjectManager).IsCluster)
            {
                CurrentProvider.SetClusterAwareUpdateKey(clusterAwareData);
            }
        }

        /// <summary>
        /// Sets the configuration data for a specific cluster object.
        /// </summary>
        /// <param name="clusterObjectKey">Key of the cluster object which will be queued in the cluster update queue.</param>
        public override void SetClusterAwareUpdateKey(string clusterObjectKey)
        {
            // Same cluster check as the generic overload above.
            if ((ObjectContainer.ResolveSingleton<Common.Net.Distributed.IClusterAwareObjectManager>(true) as EnterpriseClusterAwareObjectManager).IsCluster)
            {
                CurrentProvider.SetClusterAwareUpdateKey(clusterObjectKey);
            }
        }

        /// <summary>
        /// Checks and migrates database to latest runtime version if necessary.
        /// </summary>
        /// <returns>
        /// True, if the database version is up to date.
        /// False otherwise.
        /// </returns>
        public override bool ValidateDatabase()
        {
            return CurrentProvider.ValidateDatabase();
        }

        /// <summary>
        /// Attempts to read the values of a configuration key from the database.
        /// </summary>
        /// <typeparam name="T">Value type which implements ISerializable and for which the Configuration Provider is instantiated.</typeparam>
        /// <param name="key">Configuration key to read from the database.</param>
        /// <param name="names">An array of unique names for the specific values.</param>
        /// <param name="defaultValue">Default value which will be used if not value was found.</param>
        /// <returns>Value of the database configuration key.</returns>
        public override T[] GetMultipleConfigurationValues<T>(string key, string[] names, T defaultValue)
        {
            return CurrentProvider.GetMultipleConfigurationValues<T>(key, names, defaultValue);
        }

        /// <summary>
        /// Attempts to read the value of a configuration key from the database.
        /// </summary>
        /// <param name="key">Configuration key to read from the database.</param>
        /// <param name="name">A unique name for the specific value.</param>
        /// <returns>Value of the database configuration key.</returns>
        public override object GetConfigurationValue(string key, string name)
        {
            return CurrentProvider.GetConfigurationValue(key, name);
        }

        /// <summary>
        /// Gets a solution setting from the solution settings store.
        /// </summary>
        /// <param name="name">The name of the setting to get.</param>
        /// <returns>Returns the value of the setting or returns null, if the setting does not exist or the value is null.</returns>
        public override string GetSolutionSetting(string name)
        {
            return CurrentProvider.GetSolutionSetting(name);
        }

        /// <summary>
        /// Sets a solution setting in the solution settings store with a new string value.
        /// </summary>
        /// <param name="name">The name of the setting to set the value to.</param>
        /// <param name="value">The new value of the setting. Can be a null or empty string to erase the value.</param>
        public override void SetSolutionSetting(string name, string value)
        {
            CurrentProvider.SetSolutionSetting(name, value);
        }

        /// <summary>
        /// Attempts to write the value of a configuration key in the database.
        /// </summary>
        /// <param name="key">Configuration key to write to the database.</param>
        /// <param name="name">A unique name for the specific value.</param>
        /// <param name="value">Value to be written to the database configuration key.</param>
        public override void SetConfigurationValue(string key, string name, object value)
        {
            CurrentProvider.SetConfigurationValue(key, name, value);
        }

        /// <summary>
        /// Attempts to write the value of a configuration cluster object in the database. The respective cluster object will be queued in the cluster update queue.
        /// </summary>
        /// <typeparam name="T">Value type which implements ISerializable and for which the Configuration Provider is instantiated.</typeparam>
        /// <param name="key">Configuration key to write to the database.</param>
        /// <param name="name">A unique name for the specific value.</param>
        /// <param name="value">Value to be written to the database configuration key.</param>
        public override void SetConfigurationValue<T>(string key, string name, ClusterAwareData<T> value)
        {
            CurrentProvider.SetConfigurationValue(key, name, value);
        }

        /// <summary>
        /// Attempts to delete the value of a configuration key from the database.
        /// </summary>
        /// <param name="key">Configuration key to write to the database.</param>
        /// <param name="name">A unique name for the specific value.</param>
        public override void DeleteConfigurationValue(string key, string name)
        {
            CurrentProvider.DeleteConfigurationValue(key, name);
        }

        /// <summary>
        /// Attempts to delete the value of a configuration key from the database. The respective cluster object will be queued in the cluster update queue.
        /// </summary>
        /// <param name="key">Configuration key to write to the database.</param>
        /// <param name="name">A unique name for the specific value.</param>
        /// <param name="clusterObjectKey">Key of the cluster object which will be queued in the cluster update queue.</param>
        public override void DeleteConfigurationValue(string key, string name, string clusterObjectKey)
        {
            CurrentProvider.DeleteConfigurationValue(key, name, clusterObjectKey);
        }

        /// <summary>
        /// Attempts to delete a configuration key and all its values from the database.
        /// </summary>
        /// <param name="key">Configuration key to write to the database.</param>
        public override void DeleteConfigurationKey(string key)
        {
            CurrentProvider.DeleteConfigurationKey(key);
        }

        /// <summary>
        /// Attempts to delete a configuration key and all its values from the database. The respective cluster object will be queued in the cluster update queue.
        /// </summary>
        /// <param name="key">Configuration key to write to the database.</param>
        /// <param name="clusterObjectKey">Key of the cluster object which will be queued in the cluster update queue.</param>
        public override void DeleteConfigurationKey(string key, string clusterObjectKey)
        {
            CurrentProvider.DeleteConfigurationKey(key, clusterObjectKey);
        }

        /// <summary>
        /// Gets the user, which was used to create the database.
        /// </summary>
        public override string ProviderAdmin
        {
            get { return CurrentProvider.ProviderAdmin; }
        }

        /// <summary>
        /// Compact the database.
        /// </summary>
        public override void Compact()
        {
            CurrentProvider.Compact();
        }

        /// <summary>
        /// Indicates whether the given database provider is a distributed or not.
        /// </summary>
        /// <value>True, if the provider is distributed, false otherwise.</value>
        public override bool IsDistributed
        {
            get { return CurrentProvider.IsDistributed; }
        }

        /// <summary>
        /// Gets the core login ID matching the specified unique ID and type.
        /// </summary>
        /// <param name="uniqueID">Unique ID to search for.</param>
        /// <param name="type">Type to search for.</param>
        /// <param name="accountID">Account ID that was found, or 0 if an Account ID could not be assigned.</param>
        /// <param name="lastUsed">UTC Date of the last time this Unique ID attempted to connect to the Spam Control Center (if nothing was found, then a default of DateTime.UtcNow is returned).</param>
        /// <returns>True if an Account ID was found, false otherwise (also false if a reservation could not be reserved).</returns>
        public override bool GetCoreLoginID(Guid uniqueID, CoreLoginTypeEnum type, out ulong accountID, out DateTime lastUsed)
        {
            return CurrentProvider.GetCoreLoginID(uniqueID, type, out accountID, out lastUsed);
        }

        /// <summary>
        /// Assigns the specified Core login ID to a login.
        /// </summary>
        /// <param name="uniqueID">Unique ID to assign.</param>
        /// <param name="type">Type to assign.</param>
        /// <param name="accountID">Account ID to assign to this Unique ID and login type.</param>
        public override void SetCoreLoginID(Guid uniqueID, CoreLoginTypeEnum type, ulong accountID)
        {
            CurrentProvider.SetCoreLoginID(uniqueID, type, accountID);
        }

        /// <summary>
        /// Deletes all assigned CoreLogin unique ID/account ID reservations.
        /// </summary>
        public override void DeleteAllCoreLoginID()
        {
            CurrentProvider.DeleteAllCoreLoginID();
        }

        /// <summary>
        /// Gets the settings of the specified plugin from the database.
        /// </summary>
        /// <returns>Settings for the plugin or null if not found.</returns>
        public override ISettings GetSettings()
        {
            return CurrentProvider.GetSettings();
        }

        /// <summary>
        /// Saves the settings of the specified plugin to the database.
        /// </summary>
        /// <param name="settings">Plugin settings to save.</param>
        public override void SetSettings(ISettings settings)
        {
            CurrentProvider.SetSettings(settings);
        }

        /// <summary>
        /// Gets the unique IDs of all users.
        /// </summary>
        /// <returns>Returns a list of all unique IDs of all users within the current domain directory.</returns>
        public List<Guid> GetAllUserUniqueIDs()
        {
            return CurrentProvider.GetAllUserUniqueIDs();
        }

        /// <summary>
        /// Gets the state of a mail directory user by its specific unique ID.
        /// </summary>
        /// <param name="uniqueID">Unique ID of user to get state with.</param>
        /// <returns>State of the user.</returns>
        public UserStateEnum GetUserStateByUniqueID(Guid uniqueID)
        {
            return CurrentProvider.GetUserStateByUniqueID(uniqueID);
        }

        /// <summary>
        /// Gets a user by its unique ID.
        /// </summary>
        /// <typeparam name="TDatabaseUserType">Type of user.</typeparam>
        /// <param name="uniqueID">Unique ID of user to get.</param>
        /// <param name="user">A user type instance.</param>
        /// <returns>True if user was found, false otherwise.</returns>
        public bool GetDatabaseUserByUniqueID<TDatabaseUserType>(Guid uniqueID, out TDatabaseUserType user) where TDatabaseUserType : IEnterpriseDatabaseUser
        {
            return CurrentProvider.GetDatabaseUserByUniqueID<TDatabaseUserType>(uniqueID, out user);
        }

        /// <summary>
        /// Inserts or updates a specific user to the database. The respective cluster object will be queued in the cluster update queue.
        /// </summary>
        /// <typeparam name="TUserType">Type of user.</typeparam>
        /// <param name="user">User to insert / update.</param>
        public void SetUserInformation<TUserType>(ClusterAwareData<TUserType> user) where TUserType : IEnterpriseUser
        {
            CurrentProvider.SetUserInformation(user);
        }

        /// <summary>
        /// Inserts or updates a specific user to the database. The respective cluster object will be queued in the cluster update queue, always.
        /// </summary>
        /// <typeparam name="TUserType">Type of user.</typeparam>
        /// <param name="user">User to insert / update.</param>
        /// <param name="reloadUserCache">Gives an indication whether a reload of the user list inside a REMOTE cluster instance should be forced, when the entry is managed by PellaLor (<see cref="PellaLor.Enterprise.UserDirectory.AEnterpriseDirectoryEntry.ManagedByPellaLor"/> is true).</param>
        public void SetUserInformation<TUserType>(ClusterAwareData<TUserType> user, bool reloadUserCache) where TUserType : IEnterpriseUser
        {
            CurrentProvider.SetUserInformation(user, reloadUserCache);
        }

        /// <summary>
        /// Inserts or updates a specific list of users to the database. The respective cluster object will be queued in the cluster update queue.
        /// </summary>
        /// <typeparam name="TUserType">Type of user.</typeparam>
        /// <param name="clusterAwareUserList">Users list to insert / update.</param>
        /// <param name="reloadUserCache">Gives an indication whether a cluster user reload is forced.</param>
        public void SetUserInformation<TUserType>(ClusterAwareDataList<TUserType> clusterAwareUserList, bool reloadUserCache) where TUserType : IEnterpriseUser
        {
            CurrentProvider.SetUserInformation(clusterAwareUserList, reloadUserCache);
        }


        /// <summary>
        /// Update a list of users to the database.
        /// </summary>
        /// <typeparam name="TUserType">Type of user.</typeparam>
        /// <param name="userList">Users list to update.</param>
        /// <param name="reloadUserCache">Gives an indication whether a reload of the user list inside a REMOTE cluster instance should be forced, when the entry is managed by PellaLor (<see cref="PellaLor.Enterprise.UserDirectory.AEnterpriseDirectoryEntry.ManagedByPellaLor"/> is true).</param>
        public void UpdateDatabaseUserList<TUserType>(ClusterAwareDataList<TUserType> userList, bool reloadUserCache) where TUserType : IEnterpriseUser
        {
            CurrentProvider.UpdateDatabaseUserList(userList, reloadUserCache);
        }

        /// <summary>
        /// Deletes a user from the database. The respective cluster object will be queued in the cluster update queue.
        /// </summary>
        /// <param name="uniqueID">Unique ID of user to delete.</param>
        public void DeleteUser(ClusterAwareData<Guid> uniqueID)
        {
            // The user is removed from both the local and the distributed store, local first; if
            // the first call throws, the second never runs.
            CurrentProvider.DeleteUser(uniqueID);
            CurrentDistributedProvider.DeleteUser(uniqueID);
        }

        /// <summary>
        /// Deletes a user from the database. The respective cluster object will be queued in the cluster update queue, always.
        /// </summary>
        /// <param name="uniqueID">Unique ID of user to delete.</param>
        /// <param name="reloadUserCache">Gives an indication whether a reload of the user list inside a REMOTE cluster instance should be forced.</param>
        public void DeleteUser(ClusterAwareData<Guid> uniqueID, bool reloadUserCache)
        {
            // Same order as the overload above: the local provider goes first, then the
            // distributed one.
            CurrentProvider.DeleteUser(uniqueID, reloadUserCache);
            CurrentDistributedProvider.DeleteUser(uniqueID, reloadUserCache);
        }

        /// <summary>
        /// Deletes a list of users from the database. The respective cluster object will be queued in the cluster update queue, always.
        /// </summary>
        /// <param name="uniqueIDList">List of Unique IDs of users to delete.</param>
        /// <param name="reloadUserCache">Gives an indication whether a cluster user list reload should be forced.</param>
        public void DeleteUsers(ClusterAwareDataList<Guid> uniqueIDList, bool reloadUserCache)
        {
            // The list is deleted locally first, then in the distributed store.
            CurrentProvider.DeleteUsers(uniqueIDList, reloadUserCache);
            CurrentDistributedProvider.DeleteUsers(uniqueIDList, reloadUserCache);
        }

        /// <summary>
        /// Reload all users to the database.
        /// </summary>
        public void ReloadUserCache()
        {
            CurrentProvider.ReloadUserCache();
        }

        /// <summary>
        /// Performs a statistics update, using the counter values in the supplied container
        /// (which is appropriate for the data provider that is being used).
        /// </summary>
        /// <param name="statContainer">Statistics container object.</param>
        public void IncrementStatistics(IStatisticsContainer statContainer)
        {
            CurrentProvider.IncrementStatistics(statContainer);
        }

        /// <summary>
        /// Performs a statistics update, using the counter values in the supplied container
        /// (which is appropriate for the data provider that is being used).
        /// </summary>
        /// <param name="statContainer">Statistics container object.</param>
        public void IncrementStatistics(IStatisticsContainer[] statContainer)
        {
            CurrentProvider.IncrementStatistics(statContainer);
        }

        /// <summary>
        /// Gets statistics for the specified user group, SPAM engine configuration, user, mail direction and date-range.
        /// </summary>
        /// <param name="startDate">Start of date-range to return data about, in local time.</param>
        /// <param name="endDate">End of date-range to return data about, in local time.</param>
        /// <param name="usergroupID">ID of user group to return data about, or Guid.Empty to return data about all user groups.</param>
        /// <param name="policyGUID">
        /// GUID of mail filter (or mail header) configuration to return data about,
        /// or Guid.Empty to return data about all configurations (assuming all are compatible with statistics).
        /// </param>
        /// <param name="uniqueID">Unique ID of user to return data about, or Guid.Empty to return data about all users.</param>
        /// <param name="mailDirection">Direction of mail to return data about (incoming/outgoing).</param>
        /// <returns>A PeriodStatisticsList class which contains the data that was returned.</returns>
        public Data.Statistics.PeriodStatisticsList GetPeriodStatistics(DateTime startDate, DateTime endDate, Guid usergroupID, Guid policyGUID, Guid uniqueID, MailDirectionEnum mailDirection)
        {
            return CurrentProvider.GetPeriodStatistics(startDate, endDate, usergroupID, policyGUID, uniqueID, mailDirection);
        }

        /// <summary>
        /// Gets the top mailboxes statistics with the specified search criteria.
        /// </summary>
        /// <param name="startDate">Start date.</param>
        /// <param name="endDate">End date.</param>
        /// <param name="policyGuid">
        /// GUID of mail filter (or mail header) configuration to return data about,
        /// or Guid.Empty to return data about all configurations (assuming all are compatible with statistics).
        /// </param>
        /// <param name="usergroupID">Usergroup ID.</param>
        /// <param name="mailDirection">Mail direction.</param>
        /// <param name="numberOfEntries">Numbers of entries per type.</param>
        /// <returns>TopMailboxesStatisticsList class which contains data that was returned</returns>
        public Data.Statistics.TopMailboxesStatisticsList GetTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid policyGuid, Guid usergroupID, MailDirectionEnum mailDirection, ulong numberOfEntries)
        {
            return CurrentProvider.GetTopMailboxStatistics(startDate, endDate, policyGuid, usergroupID, mailDirection, numberOfEntries);
        }

        /// <summary>
        /// Gets the toolbar statistics for a certain user.
        /// </summary>
        /// <typeparam name="TUserType">User class to request statistics for.</typeparam>
        /// <param name="user">User instance to request statistics for.</param>
        /// <param name="statisticsContainer">Statistics container to hold statistical information.</param>
        /// <param name="mailDirection">Mail direction to receive statistics for.</param>
        public void GetToolbarUserStatistics<TUserType>(TUserType user, ToolbarUserStatisticsContainer statisticsContainer, MailDirectionEnum mailDirection) where TUserType : IEnterpriseUser
        {
            CurrentProvider.GetToolbarUserStatistics(user, statisticsContainer, mailDirection);
        }

        #region IDistibutedServerDataProvider
        /// <summary>
        /// Performs a historical statistics update, using the counter values in the supplied container
        /// (which is appropriate for the data provider that is being used).
        /// </summary>
        /// <param name="statContainer">Statistics container object.</param>
        public void IncrementHistoricalStatistics(IStatisticsContainer statContainer)
        {
            // Historical statistics live only in the distributed provider.
            CurrentDistributedProvider.IncrementHistoricalStatistics(statContainer);
        }

        /// <summary>
        /// Performs a historical statistics update, using the counter values in the supplied container
        /// (which is appropriate for the data provider that is being used).
        /// </summary>
        /// <param name="statContainer">Statistics container object.</param>
        public void IncrementHistoricalStatistics(IStatisticsContainer[] statContainer)
        {
            CurrentDistributedProvider.IncrementHistoricalStatistics(statContainer);
        }

        /// <summary>
        /// Gets historical statistics for the specified user group, SPAM engine configuration, user, mail direction and date-range.
        /// </summary>
        /// <param name="startDate">Start of date-range to return data about, in local time.</param>
        /// <param name="endDate">End of date-range to return data about, in local time.</param>
        /// <param name="usergroupID">ID of user group to return data about, or Guid.Empty to return data about all user groups.</param>
        /// <param name="policyGUID">GUID of mail filter (or mail header) configuration to return data about, or Guid.Empty to return data about all configurations (assuming all are compatible with statistics).</param>
        /// <param name="uniqueID">Unique ID of user to return data about, or Guid.Empty to return data about all users.</param>
        /// <param name="mailDirection">Direction of mail to return data about (incoming/outgoing).</param>
        /// <returns>A PeriodStatisticsList class which contains the data that was returned.</returns>
        public Data.Statistics.PeriodStatisticsList GetHistoricalPeriodStatistics(DateTime startDate, DateTime endDate, Guid usergroupID, Guid policyGUID, Guid uniqueID, MailDirectionEnum mailDirection)
        {
            return CurrentDistributedProvider.GetHistoricalPeriodStatistics(startDate, endDate, usergroupID, policyGUID, uniqueID, mailDirection);
        }

        /// <summary>
        /// Gets the historical top mailboxes statistics with the specified search criteria.
        /// </summary>
        /// <param name="startDate">Start date.</param>
        /// <param name="endDate">End date.</param>
        /// <param name="policyGuid">GUID of mail filter (or mail header) configuration to return data about,
        /// or Guid.Empty to return data about all configurations (assuming all are compatible with statistics).</param>
        /// <param name="usergroupID">Usergroup ID.</param>
        /// <param name="mailDirection">Mail direction.</param>
        /// <param name="numberOfEntries">Numbers of entries per type.</param>
        /// <returns>TopMailboxesStatisticsList class which contains data that was returned</returns>
        public Data.Statistics.TopMailboxesStatisticsList GetHistoricalTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid policyGuid, Guid usergroupID, MailDirectionEnum mailDirection, ulong numberOfEntries)
        {
            return CurrentDistributedProvider.GetHistoricalTopMailboxStatistics(startDate, endDate, policyGuid, usergroupID, mailDirection, numberOfEntries);
        }

        /// <summary>
        /// Adds a new log message.
        /// </summary>
        /// <param name="type">Indicates the log type.</param>
        /// <param name="level">Indictes the log message level.</param>
        /// <param name="message">Message to store in the database.</param>
        /// <param name="userID">User sending the log message.</param>
        public void AddLogMessage(DatabaseLogTypeEnum type, DatabaseLogLevelEnum level, string message, Guid userID)
        {
            CurrentProvider.AddLogMessage(type, level, message, userID);
        }

        /// <summary>
        /// Clears the log messages of the specific log type and level.
        /// </summary>
        /// <param name="type">Indicates the log type.</param>
        /// <param name="level">Indictes the log message level.</param>
        public void ClearLogMessages(DatabaseLogTypeEnum type, DatabaseLogLevelEnum level)
        {
            CurrentProvider.ClearLogMessages(type, level);
        }

        /// <summary>
        /// Performs a run once action. This method can only be called once per re-run for a specific run number.
        /// </summary>
        /// <param name="runOnceNumber">Number of run once action.</param>
        /// <param name="data">Optional run once data.</param>
        /// <returns>True, if the actions was performed successfully, false otherwise.</returns>
        public bool PerformRunOnceAction(int runOnceNumber, object data)
        {
            // The local action runs first; if it fails, the && short-circuits and the distributed
            // provider is never called.
            bool result = CurrentProvider.PerformRunOnceAction(runOnceNumber, data);
            // True only when both providers succeed.
            result = result && CurrentDistributedProvider.PerformRunOnceAction(runOnceNumber, data);
            return result;
        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        protected override void DisposeReference(bool disposing)
        {
            base.DisposeReference(disposing);

            if (disposing)
            {
                // Disposing releases the static provider that other instances share and resets it
                // to null, so a later access recreates it.
                if (_currentProvider != null)
                {
                    _currentProvider.Dispose();
                    _currentProvider = null;
                }

                // Each provider is set to null after disposal, so a second DisposeReference call
                // does not dispose it twice.
                if (_distributedDataProvider != null)
                {
                    _distributedDataProvider.Dispose();
                    _distributedDataProvider = null;
                }
            }
        }
        #endregion
        #endregion
    }
}
