/*
 * Holds an HMAC key as a provider key object, exposing the key's value as Key and its IV as Nonce.
 * Constructors either create a fresh key through a provider or adopt an existing key. The creating
 * provider is the one passed in, or else one chosen by the given manager or the default manager;
 * adopted keys use their own provider unless another is given. Disposal releases the key through
 * the provider that owns it.
 */
using System;
using SBRDN;
using SBCryptoProv;
using SBCustomCrypto;

namespace SBHashFunction
{
	#region TElHMACKeyMaterial
	public class TElHMACKeyMaterial : TElKeyMaterial
	{
		internal TElCustomCryptoKey FKey;
		internal TElCustomCryptoProvider FCryptoProvider;
		internal TElCustomCryptoProviderManager FCryptoProviderManager;
		internal bool FDisposed;
		
		internal byte[] GetKey() { return FKey.Value; }
		/// <summary>
		/// Stores a copy, so later changes to the caller's array do not reach the key.
		/// </summary>
		internal void SetKey(byte[] Value)
		{
			FKey.Value = SBUtils.__Global.CloneArray(Value);
		}
		
		internal byte[] GetNonce() { return FKey.IV; }
		internal void SetNonce(byte[] Value)
		{
			FKey.IV = SBUtils.__Global.CloneArray(Value);
		}
		
		protected override void Dispose(bool Disposing)
		{
			// FDisposed makes any later Dispose call do nothing.
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						// The key is released even when the caller passed it in, so handing a key
						// to this class hands over its release as well.
						if (FKey != null)
							FKey.CryptoProvider.ReleaseKey(ref FKey);
						
						GC.SuppressFinalize(this);
					}
					
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElHMACKeyMaterial(TElCustomCryptoProvider Prov = null)
		{
			// With no provider given, the default manager picks one, and GetSuitableProvider
			// throws before any key is created if none fits.
			if (Prov == null)
				Prov = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().GetSuitableProvider(11, 29448, 0, null, null);

			FKey = Prov.CreateKey(29448, 0, null);
			FCryptoProvider = Prov;
			FDisposed = false;
		}

		public TElHMACKeyMaterial(TElCustomCryptoKey Key, TElCustomCryptoProvider Prov = null)
		{
			if (Prov == null)
				Prov = Key.CryptoProvider;

			FKey = Key;
			FCryptoProvider = Prov;
			FDisposed = false;
		}

		public TElHMACKeyMaterial(TElCustomCryptoProviderManager Manager,
			TElCustomCryptoProvider Prov)
		{
			// The default manager is used only when no provider is given; if a provider is given,
			// a null Manager is stored as null.
			if (Prov == null)
			{
				if (Manager == null)
					Manager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();

				Prov = Manager.GetSuitableProvider(11, 29448, 0, null, null);
			}

			FKey = Prov.CreateKey(29448, 0, null);
			FCryptoProvider = Prov;
			FCryptoProviderManager = Manager;
			FDisposed = false;
		}

		public TElHMACKeyMaterial(TElCustomCryptoKey Key, TElCustomCryptoProviderManager Manager,
			TElCustomCryptoProvider Prov)
		{
			if (Prov == null)
				Prov = Key.CryptoProvider;
			
			FKey = Key;
			FCryptoProvider = Prov;
			FCryptoProviderManager = Manager;
			FDisposed = false;
		}

		public byte[] Key
		{
			get { return GetKey(); }
			set { SetKey(value); }
		}
		
		public byte[] Nonce
		{
			get { return GetNonce(); }
			set { SetNonce(value); }
		}
		
		public TElCustomCryptoProvider CryptoProvider
		{
			get { return FCryptoProvider; }
		}			
	}
	#endregion
}
