using System;
using System.Collections.Generic;
using PellaLor.Common.Data;
using PellaLor.Common.License;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Tests.Pop3Greylist
{
	/// <summary>
	/// The edition's data manager (DataManager.Current) for the tests, over the products' SQLite
	/// data provider on a file of the default database folder; the policy manager keeps the
	/// policies in it.
	/// </summary>
	internal sealed class TestDataManager : DataManager
	{
		private sealed class Provider : PellaLor.Enterprise.Data.SQLite.DataProvider
		{
			public Provider() : base("server1") { DatabaseFileName = "engine.dat"; }
			public override string DatabaseFileName { get; set; }
			public override bool IsSupportedBySolution { get { return true; } }
			public override string DatabaseLogicalName { get { return "Test"; } }
		}

		private readonly Provider _provider = new Provider();

		public override bool ValidateDatabase() { return _provider.ValidateDatabase(); }
		public override T[] GetMultipleConfigurationValues<T>(string key, string[] names, T defaultValue) { return _provider.GetMultipleConfigurationValues(key, names, defaultValue); }
		public override object GetConfigurationValue(string key, string name) { return _provider.GetConfigurationValue(key, name); }
		public override string GetSolutionSetting(string name) { return _provider.GetSolutionSetting(name); }
		public override void SetSolutionSetting(string name, string value) { _provider.SetSolutionSetting(name, value); }
		public override void SetConfigurationValue(string key, string name, object value) { _provider.SetConfigurationValue(key, name, value); }
		public override void SetConfigurationValue<T>(string key, string name, ClusterAwareData<T> data) { _provider.SetConfigurationValue(key, name, data); }
		public override void DeleteConfigurationValue(string key, string name) { _provider.DeleteConfigurationValue(key, name); }
		public override void DeleteConfigurationValue(string key, string name, string clusterObjectKey) { _provider.DeleteConfigurationValue(key, name, clusterObjectKey); }
		public override void DeleteConfigurationKey(string key) { _provider.DeleteConfigurationKey(key); }
		public override void DeleteConfigurationKey(string key, string clusterObjectKey) { _provider.DeleteConfigurationKey(key, clusterObjectKey); }
		public override string ProviderAdmin { get { return _provider.ProviderAdmin; } }
		public override void Compact() { _provider.Compact(); }
		public override bool IsDistributed { get { return false; } }
		public override bool GetCoreLoginID(Guid uniqueID, CoreLoginTypeEnum type, out ulong accountID, out DateTime lastUsed) { return _provider.GetCoreLoginID(uniqueID, type, out accountID, out lastUsed); }
		public override void SetCoreLoginID(Guid uniqueID, CoreLoginTypeEnum type, ulong accountID) { _provider.SetCoreLoginID(uniqueID, type, accountID); }
		public override void DeleteAllCoreLoginID() { _provider.DeleteAllCoreLoginID(); }
		public override ISettings GetSettings() { return _provider.GetSettings(); }
		public override void SetSettings(ISettings settings) { _provider.SetSettings(settings); }
		public override bool GetIsClusterMaster() { return _provider.GetIsClusterMaster(); }
		public override void SetIsClusterMaster() { _provider.SetIsClusterMaster(); }
		public override List<string> GetClusterAwareObjectUpdateKeys(IEnumerable<string> clusterAwareObjectKeyList, out bool isMaster) { return _provider.GetClusterAwareObjectUpdateKeys(clusterAwareObjectKeyList, out isMaster); }
		public override void SetClusterAwareUpdateKey<T>(ClusterAwareData<T> clusterAwareData) { _provider.SetClusterAwareUpdateKey(clusterAwareData); }
		public override void SetClusterAwareUpdateKey(string clusterObjectKey) { _provider.SetClusterAwareUpdateKey(clusterObjectKey); }
	}
}
