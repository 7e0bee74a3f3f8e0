/*
 * Provides the library's standard provider manager, which registers the built-in provider and the
 * Win32 provider. It switches between a default engine and a FIPS engine by toggling each
 * provider's Enabled flag and its Win32 options. The lookups inherited from the base class then
 * see only the enabled providers, and IsProviderAllowed follows the current engine. Shared manager
 * instances are created on first request and registered as global objects.
 */
using SBUtils;
using SBConstants;
using SBCryptoProv;
using SBCryptoProvBuiltIn;
using SBCryptoProvWin32;

namespace SBCryptoProvManager
{
	#region TElBuiltInCryptoProviderManager
	public class TElBuiltInCryptoProviderManager : TElCustomCryptoProviderManager
	{
		private TSBCryptoEngineType FEngineType;
		
		/// <summary>
		/// Returns the first enabled built-in provider, or null when none is enabled, which is the
		/// case after switching to FIPS.
		/// </summary>
		private TElCustomCryptoProvider GetBuiltInCryptoProvider()
		{
		    TElCustomCryptoProvider Result = null;
		    FLock.WaitToRead();
		    try
		    {
				for (int i = 0; i <= FProviders.Count - 1; i++)
					if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider) is TElBuiltInCryptoProvider)
					{
						Result = FProviders[i] as TElCustomCryptoProvider;
						break;
					}
			}
			finally
			{
				FLock.Done();
			}
			
		    return Result;
		}
		
		private TElCustomCryptoProvider GetWin32CryptoProvider()
		{
		    TElCustomCryptoProvider Result = null;
		    FLock.WaitToRead();
		    try
		    {
				for (int i = 0; i <= FProviders.Count - 1; i++)
					if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider) is TElWin32CryptoProvider)
					{
						Result = FProviders[i] as TElCustomCryptoProvider;
						break;
					}
			}
			finally
			{
				FLock.Done();
			}
			
		    return Result;
		}
		
		/// <summary>
		/// Setting the current value does nothing. cetDefault enables every provider, limits Win32
		/// to public-key operations with FIPS mode off, and makes the built-in provider the
		/// default. cetFIPS turns on FIPS mode and all operation kinds for Win32, disables every
		/// other provider, and makes the global Win32 instance the default. Any other value only
		/// updates FEngineType.
		/// </summary>
		private void SetEngineType(TSBCryptoEngineType Value)
		{
		    if (Value != FEngineType)
		    {
		        if (Value == TSBCryptoEngineType.cetDefault)
		        {
					for (int i = 0; i <= FProviders.Count - 1; i++)
					{
						var Prov = FProviders[i] as TElCustomCryptoProvider;
		            	if (Prov is TElWin32CryptoProvider)
		            	{
		    		    	(Prov.Options as TElWin32CryptoProviderOptions).FIPSMode = false;
							(Prov.Options as TElWin32CryptoProviderOptions).UseForPublicKeyOperations = true;
							(Prov.Options as TElWin32CryptoProviderOptions).UseForSymmetricKeyOperations = false;
							(Prov.Options as TElWin32CryptoProviderOptions).UseForHashingOperations = false;
							(Prov.Options as TElWin32CryptoProviderOptions).UseForNonPrivateOperations = false;
						}
						Prov.Enabled = true;
					}


		            // Reads through the property, so this is the first enabled built-in provider;
		            // the loop above has just enabled all of them.
		            FDefaultProvider = BuiltInCryptoProvider;
		        }
		        else
		        if (Value == TSBCryptoEngineType.cetFIPS)
		        {
					for (int i = 0; i <= FProviders.Count - 1; i++)
					{
						var Prov = FProviders[i] as TElCustomCryptoProvider;
						if (Prov is TElWin32CryptoProvider)
		            	{
						    Prov.Enabled = true;
		    		    	(Prov.Options as TElWin32CryptoProviderOptions).FIPSMode = true;
							(Prov.Options as TElWin32CryptoProviderOptions).UseForPublicKeyOperations = true;
							(Prov.Options as TElWin32CryptoProviderOptions).UseForSymmetricKeyOperations = true;
							(Prov.Options as TElWin32CryptoProviderOptions).UseForHashingOperations = true;
							(Prov.Options as TElWin32CryptoProviderOptions).UseForNonPrivateOperations = true;
						}
						else
					    	Prov.Enabled = false;
					}

		            FDefaultProvider = SBCryptoProvWin32.__Global.Win32CryptoProvider();
		        }
		
		        FEngineType = Value;
		    }
		}
		
		/// <summary>
		/// Runs from within the base constructor, before this class's constructor body. The
		/// built-in provider is registered first, so it heads the list and wins list scans over
		/// Win32 for algorithms both support. The engine starts as cetDefault, so a later set to
		/// that value does nothing.
		/// </summary>
		public override void Init()
		{
			base.Init();
			RegisterCryptoProvider(SBCryptoProvBuiltIn.__Global.BuiltInCryptoProvider());
			RegisterCryptoProvider(SBCryptoProvWin32.__Global.Win32CryptoProvider());
			FDefaultProvider = BuiltInCryptoProvider;
			FEngineType = TSBCryptoEngineType.cetDefault;

		}
		
		public override void Deinit()
		{
			base.Deinit();
		}
		
		/// <summary>
		/// In FIPS mode only a Win32 provider whose options have FIPSMode set is allowed; in any
		/// other mode every provider is allowed.
		/// </summary>
		public override bool IsProviderAllowed(TElCustomCryptoProvider Prov)
		{
			bool Result;
	        if (FEngineType == TSBCryptoEngineType.cetFIPS)
	            Result = (Prov is TElWin32CryptoProvider) && (Prov.Options as TElWin32CryptoProviderOptions).FIPSMode;
	        else
	            Result = true;
	
	        return Result;
	    }

		public TElBuiltInCryptoProviderManager()
		{
		}
		
		public TSBCryptoEngineType EngineType
		{
			get { return FEngineType; }
			set { SetEngineType(value); }
		}
		
		public TElCustomCryptoProvider BuiltInCryptoProvider
		{
			get { return GetBuiltInCryptoProvider(); }
		}
		
		public TElCustomCryptoProvider Win32CryptoProvider
		{
			get { return GetWin32CryptoProvider(); }
		}
	}
	#endregion
	
	#region Global
	public class __Global
	{
		internal static TElBuiltInCryptoProviderManager G_DefaultManager;
		internal static TElFIPSCompliantCryptoProviderManager G_FIPSCompliantManager;

		/// <summary>
		/// Creates the manager on the first call and registers it through RegisterGlobalObject;
		/// later calls return that same instance.
		/// </summary>
		public static TElBuiltInCryptoProviderManager DefaultCryptoProviderManager()
		{
			if (G_DefaultManager == null)
			{
				G_DefaultManager = new TElBuiltInCryptoProviderManager();
				SBUtils.__Global.RegisterGlobalObject(G_DefaultManager);
			}
			
			return G_DefaultManager;
		}
		
		public static TElFIPSCompliantCryptoProviderManager FIPSCompliantCryptoProviderManager()
		{
			if (G_FIPSCompliantManager == null)
			{
				G_FIPSCompliantManager = new TElFIPSCompliantCryptoProviderManager();
				SBUtils.__Global.RegisterGlobalObject(G_FIPSCompliantManager);
			}
			
			return G_FIPSCompliantManager;
		}
	}
	#endregion
}
