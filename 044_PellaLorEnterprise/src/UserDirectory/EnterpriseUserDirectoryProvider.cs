/*
 * Owns one user directory per provider. It is created on the first read of Current, after the
 * settings provider singleton is registered, and rebuilt when the directory type changes. A local
 * change comes through SetUserDirectoryType, which stores the new type in EnterpriseConfiguration.
 * A change from another cluster node comes through OnClusterObjectUpdateCallback, which compares
 * the live directory's type with the stored one. Creation, replacement and the init flag all run
 * under SyncObject, and a replaced directory is disposed only after the new one is in place.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Enterprise.UserDirectory
{
	internal abstract class EnterpriseUserDirectoryProvider<TUserDirectory, TUserType> :
		ClusterAwareObject, 
		IObjectProvider<TUserDirectory>, ISingleton
		where TUserDirectory : IEnterpriseUserDirectory<TUserType>
		where TUserType : IEnterpriseUser
	{
		#region Members
		#region Constant
		private const string SW_MODULE_GUID = "{CE13D1CA-35D7-474E-BDF2-54165A86C10E}";
		private const int NOT_INITIALIZED = 0;
		private const int INITIALIZED = 1;
		#endregion // Constant
		#region Members
		/// <summary>
		/// Volatile so that the unlocked check in Current sees the INITIALIZED write. That write
		/// comes after _currentUserDirectory is assigned; swapping the two would let another thread
		/// return the default value.
		/// </summary>
		private volatile int _initialized = NOT_INITIALIZED;
		private TUserDirectory _currentUserDirectory = default(TUserDirectory);
		protected readonly object SyncObject = new object();
		#endregion // Members
		#endregion // Members

		#region Abstract methods
		protected abstract TUserDirectory CreateEnterpriseDirectory();

		protected abstract IEnterpriseUserDirectorySettingsProvider CreateEnterpriseUserDirectorySettingsProvider();
		#endregion // Abstract methods

		#region Implementation of ClusterAwareObject
		public override string[] ClusterObjectKeys
		{
			get
			{
				// Parsing and then formatting with "N" gives 32 hex digits without braces or
				// hyphens, so the key does not depend on how the constant is written.
				return new string[] { new Guid(SW_MODULE_GUID).ToString("N") };
			}
		}

		public override void OnClusterObjectUpdateCallback(string clusterObjectKey)
		{
			// Current, read inside this lock, takes SyncObject again. C# locks are reentrant, so
			// this does not block, and on first use Current creates a directory before the
			// comparison.
			lock (SyncObject)
			{
				// The server that changed the type has stored it in the shared configuration and
				// removed the old directory's users, so here only a directory of another type is
				// replaced by one of the stored type.
				if (Current.UserDirectoryType != EnterpriseConfiguration.UserDirectoryType)
				{
					TUserDirectory previousUserDirectory = _currentUserDirectory;
					_currentUserDirectory = CreateEnterpriseDirectory();
					previousUserDirectory.Dispose();
				}
			}
		}
		#endregion

		#region Properties
		public void RegisterEnterpriseUserDirectorySettingsProvider()
		{
			if (!ObjectContainer.IsSingletonRegistered<IEnterpriseUserDirectorySettingsProvider>())
			{
				// The cast throws InvalidCastException if the created settings provider does not
				// implement ISingleton. When one is already registered, it is kept and none is
				// created.
				ObjectContainer.RegisterSingleton<IEnterpriseUserDirectorySettingsProvider>((ISingleton)CreateEnterpriseUserDirectorySettingsProvider());
			}
		}
		#endregion

		#region Implementation of ISingleton
		public SingletonDisposeStrategyEnum DisposeStrategy
		{
			get { return SingletonDisposeStrategyEnum.Dispose; }
		}
		#endregion // Implementation of ISingleton

		#region Implementation of IObjectProvider<TInstanceType>
		/// <summary>
		/// Returns the current object instance
		/// </summary>
		public TUserDirectory Current
		{
			get
			{
				if (_initialized == NOT_INITIALIZED)
				{
					lock (SyncObject)
					{
						if (_initialized == NOT_INITIALIZED)
						{
							RegisterEnterpriseUserDirectorySettingsProvider();
							_currentUserDirectory = CreateEnterpriseDirectory();
							_initialized = INITIALIZED;
						}
					}
				}
				return _currentUserDirectory;
			}
		}
		#endregion // Implementation of IObjectProvider<TInstanceType>

		#region IEnterpriseUserDirectory members
		public void SetUserDirectoryType(UserDirectoryTypeEnum type)
		{
			SetUserDirectoryType(type, SetSettingsTypeEnum.Cluster);
		}

		/// <summary>
		/// An unchanged type does nothing. The old directory is told of the change while it is
		/// still current; then the new type is stored; only then is the replacement created and the
		/// old one disposed.
		/// </summary>
		protected virtual void SetUserDirectoryType(UserDirectoryTypeEnum type, SetSettingsTypeEnum distributeType)
		{
			lock (SyncObject)
			{
				if (EnterpriseConfiguration.UserDirectoryType != type)
				{
					Current.OnUserDirectoryTypeChanged();
					EnterpriseConfiguration.UserDirectoryType = type;

					// Recreate user directory - to reinitialize provider
					TUserDirectory previousUserDirectory = _currentUserDirectory;
					_currentUserDirectory = CreateEnterpriseDirectory();
					previousUserDirectory.Dispose();
				}
			}
		}
		#endregion // IEnterpriseUserDirectory members

		#region Overrides
		#region Implementation of System.IDisposable

		/// <summary>
		/// Runs whether or not disposing is true. Clearing the field makes a second call a no-op,
		/// and the EqualityComparer test works whether TUserDirectory is a class or a struct.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!EqualityComparer<TUserDirectory>.Default.Equals(_currentUserDirectory, default(TUserDirectory)))
			{
				_currentUserDirectory.Dispose();
				_currentUserDirectory = default(TUserDirectory);
			}
		}
		#endregion // Implementation of System.IDisposable
		#endregion // Overrides

	}
}
