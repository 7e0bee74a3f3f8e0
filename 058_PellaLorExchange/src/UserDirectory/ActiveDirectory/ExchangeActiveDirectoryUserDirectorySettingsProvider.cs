using PellaLor.Enterprise.UserDirectory.ActiveDirectory;

namespace PellaLor.Exchange.UserDirectory.ActiveDirectory
{
	/// <summary>
	/// Provides a Active Directory user directory settings specific to Exchange
	/// </summary>
	internal sealed class ExchangeActiveDirectoryUserDirectorySettingsProvider : EnterpriseActiveDirectoryUserDirectorySettingsProvider<IExchangeUser>
	{
		/// <summary>
		/// Creates a new instance of the settings provider.
		/// </summary>
		internal ExchangeActiveDirectoryUserDirectorySettingsProvider()
			: base()
		{
		}

		/// <summary>
		/// Creates default settings for settings use
		/// </summary>
		/// <returns></returns>
		protected override EnterpriseActiveDirectoryUserDirectorySettings CreateDefaultSettings()
		{
			// Default settings are initialized against the directory at once, so creating them may
			// query Active Directory.
			ExchangeActiveDirectoryUserDirectorySettings defaultSettings = new ExchangeActiveDirectoryUserDirectorySettings();
			defaultSettings.InitializeForFirstTimeUse();
			return defaultSettings;
		}
	}
}
