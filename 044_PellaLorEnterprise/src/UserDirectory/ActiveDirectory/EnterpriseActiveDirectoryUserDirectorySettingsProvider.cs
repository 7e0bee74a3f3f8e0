/*
 * Supplies the single current Active Directory settings object. It loads the object lazily from
 * the enterprise configuration store under UserDirectory\ActiveDirectory, key Settings, or builds
 * defaults through the subclass when nothing of the right type is stored. Activity is announced on
 * the solution event pool. UPDATED fires whenever a settings object is adopted, and GET fires on
 * every read of Current, carrying the settings. The Ex subclass supplies defaults by constructing
 * the settings type and running its first-time initialization.
 */
using PellaLor.Common.IO.Serialization;

using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Threading;

using PellaLor.Enterprise.Data;

namespace PellaLor.Enterprise.UserDirectory.ActiveDirectory
{
	/// <summary>
	/// Centralized provider to obtain settings for AD access
	/// </summary>
	internal abstract class EnterpriseActiveDirectoryUserDirectorySettingsProvider<TUserType> : ExDisposable, IEnterpriseUserDirectorySettingsProvider where TUserType : IEnterpriseUser
	{
		#region Constants (2)

		public const string EVENTTAG_ACTIVEDIRECTORYSETTINGS_UPDATED = "ADSETTINGS_UPDATED";
		public const string EVENTTAG_ACTIVEDIRECTORYSETTINGS_GET = "ADSETTINGS_GET";

		#endregion Constants

		#region Instance Variables (1)

		/// <summary>
		/// Caches the current settings; null means they have not been loaded yet, or were cleared
		/// by Dispose.
		/// </summary>
		private EnterpriseActiveDirectoryUserDirectorySettings _settings;

		#endregion Instance Variables

		#region Constructors (1)

		/// <summary>
		/// Both tags are published ahead of LoadSettings, which fires them. On a first load,
		/// construction fires UPDATED, then GET, then UPDATED again.
		/// </summary>
		protected EnterpriseActiveDirectoryUserDirectorySettingsProvider()
			: base()
		{
			SolutionEventPool.Current.Publish(EVENTTAG_ACTIVEDIRECTORYSETTINGS_UPDATED);
			SolutionEventPool.Current.Publish(EVENTTAG_ACTIVEDIRECTORYSETTINGS_GET);

			LoadSettings();
		}

		#endregion Constructors

		private void LoadSettings()
		{
			LoadSettings(Current as EnterpriseActiveDirectoryUserDirectorySettings);
		}

		/// <summary>
		/// A null argument is ignored, which keeps the previous settings and fires no event.
		/// </summary>
		private void LoadSettings(
			EnterpriseActiveDirectoryUserDirectorySettings settings
			)
		{
			if(settings == null)
				return;

			_settings = settings;
			SolutionEventPool.Current.FireEvent(EVENTTAG_ACTIVEDIRECTORYSETTINGS_UPDATED);
		}

		protected abstract EnterpriseActiveDirectoryUserDirectorySettings CreateDefaultSettings();

		#region ISingleton Members (1)

		public SingletonDisposeStrategyEnum DisposeStrategy
		{
			get { return SingletonDisposeStrategyEnum.ExplicitDispose; }
		}

		#endregion

		#region ExDisposable Members (1)

		/// <summary>
		/// Only clears the cache, so a later read of Current loads the settings again.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			_settings = null;
		}

		#endregion ExDisposable Members

		#region IUserDirectorySettingsProvider Members (2)

		public IEnterpriseUserDirectorySettings Current
		{
			get
			{
				if(_settings == null)
				{
					// A stored value of any other type becomes null here and falls through to the
					// defaults. The defaults are not written back to the store.
					_settings = EnterpriseDataManager.Current.GetConfigurationValue(@"UserDirectory\ActiveDirectory", "Settings") as EnterpriseActiveDirectoryUserDirectorySettings;

					if(_settings == null)
						_settings = CreateDefaultSettings();

					LoadSettings(_settings);
				}

				// Allow the plugin exchange server to fetch the update
				SolutionEventPool.Current.FireEvent(EVENTTAG_ACTIVEDIRECTORYSETTINGS_GET, new ObjectEventArgs(_settings));

				return _settings;
			}
			set
			{
				// Null values and values of any other settings type are ignored. The store is
				// written before the cache is updated and UPDATED is fired.
				if(value != null && value is EnterpriseActiveDirectoryUserDirectorySettings)
				{
					EnterpriseDataManager.Current.SetConfigurationValue(@"UserDirectory\ActiveDirectory", "Settings", value as EnterpriseActiveDirectoryUserDirectorySettings);

					LoadSettings(value as EnterpriseActiveDirectoryUserDirectorySettings);
				}
			}
		}

		#endregion IUserDirectorySettingsProvider Members
	}


	internal class EnterpriseActiveDirectoryUserDirectorySettingsProviderEx<TUserType, TActiveDirectoryUserDirectorySettings> : EnterpriseActiveDirectoryUserDirectorySettingsProvider<TUserType> where TUserType : IEnterpriseUser where TActiveDirectoryUserDirectorySettings : EnterpriseActiveDirectoryUserDirectorySettingsEx, new()
	{
		#region Methods (1)

		protected EnterpriseActiveDirectoryUserDirectorySettingsProviderEx()
			: base()
		{
		}

		/// <summary>
		/// The new() constraint guarantees a public parameterless constructor.
		/// InitializeForFirstTimeUse then queries the directory to fill the default admin groups.
		/// </summary>
		protected override EnterpriseActiveDirectoryUserDirectorySettings CreateDefaultSettings()
		{
			TActiveDirectoryUserDirectorySettings settings = new TActiveDirectoryUserDirectorySettings();
			settings.InitializeForFirstTimeUse();

			return settings;
		}

		#endregion Methods
	}
}
