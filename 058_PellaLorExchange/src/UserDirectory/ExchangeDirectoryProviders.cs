using PellaLor.Common.Plugin.v1;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Exchange.UserDirectory.ActiveDirectory;

namespace PellaLor.Exchange.UserDirectory
{
	#region internal sealed class ExchangeUserDirectoryProvider : EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>
	/// <summary>
	/// Provides user directory for Exchange server on basis of enterprise implementation and supports factory for creating user directories
	/// It implements a Singleton pattern.
	/// </summary>
	internal sealed class ExchangeUserDirectoryProvider : EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>
	{
		/// <summary>
		/// Creates a new instance of the user directory provider for Enterprise.
		/// </summary>
		internal ExchangeUserDirectoryProvider()
			: base()
		{
		}

		/// <summary>
		/// Creates an underlying user directory, i.e. an Active Directory
		/// </summary>
		protected override IExchangeUserDirectory CreateEnterpriseDirectory()
		{
			// Each call builds a new directory; the base provider decides when it is called.
			return new ExchangeUserDirectory();
		}

		/// <summary>
		/// Overrides the method for creating user directory settings
		/// </summary>
		protected override IEnterpriseUserDirectorySettingsProvider CreateEnterpriseUserDirectorySettingsProvider()
		{
			// Exchange always uses Active Directory settings; no other directory type is offered
			// here.
			IEnterpriseUserDirectorySettingsProvider provider = null;

			// create Active Directory related settings
			provider = new ExchangeActiveDirectoryUserDirectorySettingsProvider();

			return provider;
		}

		/// <summary>
		/// SetUserDirectoryType overrided method
		/// We can't change user directory type in SEM
		/// </summary>
		/// <param name="type"></param>
		/// <param name="distributeType"></param>
		protected override void SetUserDirectoryType(UserDirectoryTypeEnum type, SetSettingsTypeEnum distributeType)
		{
			// Throws so a caller can't switch the directory type through this provider; callers of
			// the base method must expect NotImplementedException.
			throw new System.NotImplementedException("This method is not implemented - as you can't change user directory type in SEM");
		}

	}
	#endregion

	#region internal sealed class ExchangeUsergroupDirectoryProvider : EnterpriseUsergroupDirectoryProvider
	/// <summary>
	/// Provides usergroup directory for Exchange server on basis of enterprise implementation and supports factory for creating usergroup directories
	/// It implements a Singleton pattern.
	/// </summary>
	internal sealed class ExchangeUsergroupDirectoryProvider : EnterpriseUsergroupDirectoryProvider
	{
		/// <summary>
		/// Creates a new instance of the usergroup directory provider for Enterprise.
		/// </summary>
		internal ExchangeUsergroupDirectoryProvider()
			: base()
		{
		}

		/// <summary>
		/// Creates an underlying usergroup directory
		/// </summary>
		protected override IUsergroupDirectory CreateUsergroupDirectoryInstance()
		{
			// Creates the Exchange-specific group directory each time the base provider asks for
			// one.
			return new ExchangeUsergroupDirectory();
		}
	}
	#endregion
}
