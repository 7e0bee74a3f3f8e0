/*
 * Keeps the latest WindowsUpdateEntryList as a configuration value under a fixed path and name in
 * EnterpriseDataManager, with SyncObject serializing reads and writes. Reads are gated on
 * MicrosoftUpdateServiceEnabled, but writes are not. After each write a keep-alive ping carrying
 * "clearwinupdates" is sent so the administration module clears its cache.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Administration;

namespace PellaLor.Enterprise.Platform.MicrosoftUpdate
{
	public sealed class WindowsUpdateEntryCache : ISingleton
	{
		public const string CLEAR_ADMINISTRATION_MODULE_WINDOWS_UPDATE_CACHE = "clearwinupdates";

		#region Construction

		public WindowsUpdateEntryCache()
		{
			SingletonDisposer.Current.Register(this);
		}

		#endregion

		#region ISingleton Members

		public SingletonDisposeStrategyEnum DisposeStrategy
		{
			get
			{
				return (SingletonDisposeStrategyEnum.Default);
			}
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Only finalization is suppressed; the instance holds nothing else to release.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}

		#endregion

		private const string STORE_PATH = "Global\\Settings";
		private const string STORE_NAME = "WindowsUpdateEntryCache";

		internal readonly object SyncObject = new object();

		/// <summary>
		/// Returns false without touching the store when the service is disabled, even if a list is
		/// stored. It also returns false when the stored value is null or of another type.
		/// </summary>
		internal bool TryGet(
			out WindowsUpdateEntryList entryList
			)
		{
			if (EnterpriseConfiguration.MicrosoftUpdateServiceEnabled)
			{
				lock (SyncObject)
				{
					entryList = (
						EnterpriseDataManager.Current.GetConfigurationValue(
							STORE_PATH, STORE_NAME
							) as WindowsUpdateEntryList
						);
					return (entryList != null);
				}
			}
			entryList = null;
			return (false);
		}

		/// <summary>
		/// Stores even when the service is disabled; the ping is sent after the lock is released,
		/// so a slow ping does not block readers.
		/// </summary>
		internal void Set(
			WindowsUpdateEntryList entryList
			)
		{
			lock (SyncObject)
			{
				EnterpriseDataManager.Current.SetConfigurationValue(
					STORE_PATH, STORE_NAME, entryList
					);
			}
			// clear the administration module cache
			ClearAdministrationModuleCache();
		}

		internal static void ClearAdministrationModuleCache()
		{
			ObjectContainer.ResolveSingleton<EnterpriseKeepAlive>(true).DoPingWithFunction(CLEAR_ADMINISTRATION_MODULE_WINDOWS_UPDATE_CACHE);
		}
	}
}
