using System;
using System.Collections.Generic;
using PellaLor.Common.License;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Data
{
    /// <summary>
    /// A storage backend of the product settings: configuration values, solution settings,
    /// licence core logins and the cluster state. DataManager hands its calls on to one.
    /// </summary>
    [CLSCompliant(false)]
    public interface IDataProvider : IClusterAwareDatabaseObject, IDisposable
    {
        bool ValidateDatabase();

        T[] GetMultipleConfigurationValues<T>(string key, string[] names, T defaultValue)
            where T : class;

        object GetConfigurationValue(string key, string name);

        string GetSolutionSetting(string name);

        void SetSolutionSetting(string name, string value);

        void SetConfigurationValue(string key, string name, object value);

        void SetConfigurationValue<T>(string key, string name, ClusterAwareData<T> data);

        void DeleteConfigurationValue(string key, string name);

        void DeleteConfigurationValue(string key, string name, string clusterObjectKey);

        void DeleteConfigurationKey(string key);

        void DeleteConfigurationKey(string key, string clusterObjectKey);

        string ProviderAdmin { get; }

        void Compact();

        bool IsDistributed { get; }

        bool GetCoreLoginID(Guid uniqueID, CoreLoginTypeEnum type, out ulong accountID, out DateTime lastUsed);

        void SetCoreLoginID(Guid uniqueID, CoreLoginTypeEnum type, ulong accountID);

        void DeleteAllCoreLoginID();

        ISettings GetSettings();

        void SetSettings(ISettings settings);
    }
}
