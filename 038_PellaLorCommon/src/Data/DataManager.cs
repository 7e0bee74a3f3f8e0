using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.License;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Data
{
    /// <summary>
    /// Base for the storage backends of configuration values, license logins, settings and
    /// cluster-master state. The most recently constructed instance is exposed through Current.
    /// </summary>
    [CLSCompliant(false)]
    public abstract class DataManager : ReferenceCounter, IDataProvider, ISingleton
    {
        protected static DataManager _instance;

        public static DataManager Current
        {
            // Synchronized on a static accessor locks on the type, so concurrent readers of
            // Current serialize.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                if (_instance == null)
                {
                    // Thrown before any subclass is constructed and again after DisposeReference
                    // clears the instance.
                    throw new Exception("DataManager not initialized");
                }
                return _instance;
            }
        }

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get
            {
                return SingletonDisposeStrategyEnum.SelfMaintained;
            }
        }

        protected DataManager()
        {
            // Each construction replaces the shared instance, so the last one built wins.
            _instance = this;
        }

        ~DataManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// Clears the shared instance when it is this one, so Current throws until another subclass is constructed.
        /// </summary>
        protected override void DisposeReference(bool disposing)
        {
            // All other resources should relinquish when they are removed from config table
            Interlocked.CompareExchange(ref _instance, null, this);
        }

        /// <summary>
        /// Validates the database.
        /// </summary>
        /// <returns></returns>
        public abstract bool ValidateDatabase();

        /// <summary>
        /// Gets multiple configurations.
        /// </summary>
        /// <typeparam name="T">the type of the configurations</typeparam>
        /// <param name="key">The category Key.</param>
        /// <param name="names">The configurations.</param>
        /// <param name="defaultValue">The default value in case of null (both names and key have to be non null values) </param>
        /// <returns></returns>
        public abstract T[] GetMultipleConfigurationValues<T>(string key, string[] names, T defaultValue)
            where T : class;

        /// <summary>
        /// Gets the specific configuration value.
        /// </summary>
        /// <param name="key">The key to get</param>
        /// <param name="name">The name to get</param>
        /// <returns></returns>
        public abstract object GetConfigurationValue(string key, string name);
        /// <summary>
        /// name is a solution setting name, with no configuration key.
        /// </summary>
        public abstract string GetSolutionSetting(string name);
        public abstract void SetSolutionSetting(string name, string value);

        /// <summary>
        /// Sets the configuration value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public abstract void SetConfigurationValue(string key, string name, object value);
   
        /// <summary>
        /// Overload taking cluster-aware data; the other overload takes a plain object.
        /// </summary>
        public abstract void SetConfigurationValue<T>(string key, string name, ClusterAwareData<T> data);
            
        public abstract void DeleteConfigurationValue(string key, string name);

        /// <summary>
        /// Overload with clusterObjectKey: the cluster-aware form of the delete above.
        /// </summary>
        public abstract void DeleteConfigurationValue(string key, string name, string clusterObjectKey);

        public abstract void DeleteConfigurationKey(string key);

        public abstract void DeleteConfigurationKey(string key, string clusterObjectKey);

        public abstract string ProviderAdmin { get; }

        /// <summary>
        /// Compacts the database manager.
        /// </summary>
        public abstract void Compact();

        /// <summary>
        /// Determines whether the current implementation supports a distributed configuration.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is distributed; otherwise, <c>false</c>.
        /// </value>
        [Obsolete]
        public abstract bool IsDistributed { get; }

        #region License CoreLoginIDs

        /// <summary>
        /// Gets a link to a license for
        /// </summary>
        /// <param name="uniqueID">The unique identifier.</param>
        /// <param name="type">The type.</param>
        /// <param name="accountID">The license identifier.</param>
        /// <param name="lastUsed">The last timestamp.</param>
        /// <returns>True if a object is returned, false otherwise</returns>
        public abstract bool GetCoreLoginID(Guid uniqueID, CoreLoginTypeEnum type, out ulong accountID, out DateTime lastUsed);
        public abstract void SetCoreLoginID(Guid uniqueID, CoreLoginTypeEnum type, ulong accountID);
        public abstract void DeleteAllCoreLoginID();

        #endregion

        #region Settings

        public abstract ISettings GetSettings();
        public abstract void SetSettings(ISettings settings);

        #endregion

        #region IClusterAware - Backward compatibility

        /// <summary>
        /// Kept for older callers; always reports not master. Use GetIsClusterMaster for the real
        /// state.
        /// </summary>
        [Obsolete]
        public bool IsClusterMaster
        {
            get { return false; }
        }

        [Obsolete]
        public string[] ClusterObjectKeys
        {
            // Always null, not an empty array.
            get { return null; }
        }

        [Obsolete]
        public void OnClusterObjectUpdateCallback(string clusterObjectKey)
        {}

        #endregion

        #region IClusterAwareDatabaseObject
        /// <summary>
        /// Abstract counterparts of the obsolete members above; each backend supplies the real
        /// cluster-master state.
        /// </summary>
        public abstract bool GetIsClusterMaster();
        public abstract void SetIsClusterMaster();

        /// <summary>
        /// Returns a list of one or more cluster object keys that need updating
        /// </summary>
        /// <remarks>
        /// The key is a combination of the ClusterAwareObject ClusterAwareKey,
        /// and optionanly ClusterAwareKeyAffix.
        /// </remarks>
        /// <param name="isMaster">
        /// True if the task was about setting the flag to "master", or
        /// reading but this server was master already. False if the task
        /// was about reading, but it was already in used by another server.
        /// </param>
        /// <returns>
        /// The next objects to be updated at the instance.
        /// </returns>
        public abstract List<string> GetClusterAwareObjectUpdateKeys(IEnumerable<string> clusterAwareObjectKeyList, out bool isMaster);
        public abstract void SetClusterAwareUpdateKey<T>(ClusterAwareData<T> clusterAwareData);
        public abstract void SetClusterAwareUpdateKey(string clusterObjectKey);

        #endregion
    }
}
