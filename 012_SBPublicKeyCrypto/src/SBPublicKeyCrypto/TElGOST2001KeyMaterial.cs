using SBCryptoProv;
using SBCustomCrypto;
using SBAlgorithmIdentifier;
using SBUtils;
using System;
using System.Runtime.InteropServices;

namespace SBPublicKeyCrypto
{
	/// <summary>
	/// An instance of TElGOST2001KeyMaterial class represents a key for processing with GOST 34.10-2001 (GOST R 34.10-2001) algorithm.
	/// </summary>
	public partial class TElGOST2001KeyMaterial : TElPublicKeyMaterial
	{
		protected internal void Reset()
		{
			FStoreFormat = TSBKeyStoreFormat.ksfRaw;
		}

		/// <summary>
		/// Specifies the number of bits in this key.
		/// </summary>
		protected override int GetBits()
		{
			int result;
			result = FKey.Bits;
			return result;
		}

		/// <summary>
		/// Specifies if this key is semantically valid.
		/// </summary>
		protected override bool GetValid()
		{
			bool result;
			result = FKey.IsValid;
			return result;
		}

		/// <summary>
		/// Specifies GOST 34.10-2001 public key.
		/// </summary>
		protected internal byte[] GetQ()
		{
			byte[] result;
			result = FKey.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_Q, SBUtils.__Global.EmptyBuffer);
			return result;
		}

		/// <summary>
		/// Specifies GOST 34.10-2001 public key.
		/// </summary>
		protected internal void SetQ(byte[] Value)
		{
			FKey.SetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_Q, Value);
		}

		/// <summary>
		/// Specifies GOST 34.10-2001 private key.
		/// </summary>
		protected internal byte[] GetD()
		{
			byte[] result;
			result = FKey.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_D, SBUtils.__Global.EmptyBuffer);
			return result;
		}

		/// <summary>
		/// Specifies GOST 34.10-2001 private key.
		/// </summary>
		protected internal void SetD(byte[] Value)
		{
			FKey.SetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_EC_D, Value);
		}

		/// <summary>
		/// Specifies GOST 34.10-2001 key parameters OID upon which generation is performed.
		/// </summary>
		protected internal byte[] GetParamSet()
		{
			byte[] result;
			result = FKey.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_PARAMSET, null);
			return result;
		}

		/// <summary>
		/// Specifies GOST 34.10-2001 key parameters OID upon which generation is performed.
		/// </summary>
		protected internal void SetParamSet(byte[] Value)
		{
			FKey.SetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_PARAMSET, Value);
		}
	
		/// <summary>
		/// Specifies GOST 34.10-2001 key parameters used for digesting operations.
		/// </summary>
		protected internal byte[] GetDigestParamSet()
		{
			byte[] result;
			result = FKey.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_DIGEST_PARAMSET, null);
			return result;
		}

		/// <summary>
		/// Specifies GOST 34.10-2001 key parameters used for digesting operations.
		/// </summary>
		protected internal void SetDigestParamSet(byte[] Value)
		{
			FKey.SetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_DIGEST_PARAMSET, Value);
		}

		/// <summary>
		/// Specifies GOST 34.10-2001 key parameters used for encrypting operations.
		/// </summary>
		protected internal byte[] GetEncryptionParamSet()
		{
			byte[] result;
			result = FKey.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_ENCRYPTION_PARAMSET, null);
			return result;
		}

		/// <summary>
		/// Specifies GOST 34.10-2001 key parameters used for encrypting operations.
		/// </summary>
		protected internal void SetEncryptionParamSet(byte[] Value)
		{
			FKey.SetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_ENCRYPTION_PARAMSET, Value);
		}
		
		/// <summary>
		/// Generates a keypair.
		/// </summary>
		protected internal override void InternalGenerate(int Bits)
		{
			TSBProgressFunc ProgressFunc;

			if (FWorkingThread != null)
			{
				ProgressFunc = ((object)FWorkingThread as TElPublicKeyMaterialWorkingThread).ProgressHandler;
			}
			else
			{
				ProgressFunc = null;
			}
			FKey.Generate(Bits, null, ProgressFunc, null);
		}

		/// <summary>
		/// This method releases the unmanaged resources allocated by this object and optionally releases the managed resources.
		/// </summary>
		/// <param name="Disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool Disposing)
		{
			base.Dispose(Disposing);
		}

		/// <summary>
		/// Creates new instance of TElGOST2001KeyMaterial class.
		/// </summary>
		public TElGOST2001KeyMaterial(TElCustomCryptoProvider Prov) : base(Prov)
		{
			Reset();
			FKey = FProvider.CreateKey(29706, 0, null);
		}

		/// <summary>
		/// Creates new instance of TElGOST2001KeyMaterial class.
		/// </summary>
		public TElGOST2001KeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
			Reset();
			FKey = FProvider.CreateKey(29706, 0, null);
		}

		/// <summary>
		/// Copies the specified key into the current key.
		/// </summary>
		/// <exception cref="EElPublicKeyCryptoError"></exception>
		public override void Assign(TElKeyMaterial Source)
		{
			if (!(Source is TElGOST2001KeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Invalid key material type");
			}

			FProvider.ReleaseKey(ref FKey);
			FKey = (Source as TElGOST2001KeyMaterial).FKey.CryptoProvider.CloneKey((Source as TElGOST2001KeyMaterial).FKey);
		}

		/// <summary>
		/// Generates a random key.
		/// </summary>
		public virtual void Generate()
		{
			InternalGenerate(0);
		}

		/// <summary>
		/// Retrieves the key parameters from the specified algorithm identifier.
		/// </summary>
		/// <exception cref="EElPublicKeyCryptoError"></exception>
		public override void LoadParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (AlgorithmIdentifier is TElGOST3411WithGOST3410AlgorithmIdentifier)
			{
				return;
			}
			if (!(AlgorithmIdentifier is TElGOST3410AlgorithmIdentifier))
			{
				throw new EElPublicKeyCryptoError("Invalid key parameters");
			}
			ParamSet = (AlgorithmIdentifier as TElGOST3410AlgorithmIdentifier).PublicKeyParamSet;
			DigestParamSet = (AlgorithmIdentifier as TElGOST3410AlgorithmIdentifier).DigestParamSet;
			EncryptionParamSet = (AlgorithmIdentifier as TElGOST3410AlgorithmIdentifier).EncryptionParamSet;
		}

		/// <summary>
		/// Saves the key parameters to the specified algorithm identifier.
		/// </summary>
		/// <exception cref="EElPublicKeyCryptoError"></exception>
		public override void SaveParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (!(AlgorithmIdentifier is TElGOST3410AlgorithmIdentifier))
			{
				throw new EElPublicKeyCryptoError("Invalid key parameters");
			}
			(AlgorithmIdentifier as TElGOST3410AlgorithmIdentifier).PublicKeyParamSet = ParamSet;
			(AlgorithmIdentifier as TElGOST3410AlgorithmIdentifier).DigestParamSet = DigestParamSet;
			(AlgorithmIdentifier as TElGOST3410AlgorithmIdentifier).EncryptionParamSet = EncryptionParamSet;
		}

		/// <summary>
		/// Loads the private part of the key from the specified buffer.
		/// </summary>
		public override void LoadSecret(byte[] Buffer, int Index, int Size)
		{
			FKey.ImportSecret(Buffer, Index, Size, null);
		}

		/// <summary>
		/// Saves the secret part of the key to the specified buffer.
		/// </summary>
		public override void SaveSecret(ref byte[] Buffer, int Index, ref int Size)
		{
			FKey.ExportSecret(ref Buffer, Index, ref Size, null);
		}

		/// <summary>
		/// Loads the public part of the key from the specified buffer.
		/// </summary>
		public override void LoadPublic(byte[] Buffer, int Index, int Size)
		{
			FKey.ImportPublic(Buffer, Index, Size, null);
		}

		/// <summary>
		/// Saves the public part of the key to the specified buffer.
		/// </summary>
		public override void SavePublic(ref byte[] Buffer, int Index, ref int Size)
		{
			FKey.ExportPublic(ref Buffer, Index, ref Size, null);
		}

		/// <summary>
		/// This method returns a copy of the object.
		/// </summary>
		/// <returns>Returns a copy of the object.</returns>
		public override TElKeyMaterial Clone()
		{
			TElKeyMaterial result;
			result = new TElGOST2001KeyMaterial(FProvider);
			result.Assign(this);
			return result;
		}

		/// <summary>
		/// Compares two keys.
		/// </summary>
		public override bool Equals(TElKeyMaterial Source, bool PublicOnly)
		{
			bool result;
			result = FKey.Equals(Source.Key, PublicOnly, null);
			return result;
		}

		/// <summary>
		/// Clears the private part of the key.
		/// </summary>
		public override void ClearSecret()
		{
			FKey.ClearSecret();
		}

		/// <summary>
		/// Clears the public part of the key.
		/// </summary>
		public override void ClearPublic()
		{
			FKey.ClearPublic();
		}

			
		public override TElPublicKeyMaterial.MetaClass GetMetaClass()
		{
			return TElGOST2001KeyMaterial.MetaClass.instance;
		}

		/// <summary>
		/// This property specifies GOST 34.10-2001 public key.
		/// </summary>
		public byte[] Q
		{
			get
			{
				return GetQ();
			}

			set
			{
				SetQ(value);
			}
		}
	
		/// <summary>
		/// This property specifies GOST 34.10-2001 private key.
		/// </summary>
		public byte[] D
		{
			get
			{
				return GetD();
			}
			set
			{
				SetD(value);
			}
		}
	
		/// <summary>
		/// This property specifies GOST 34.10-2001 key parameters OID upon which generation is performed.
		/// </summary>
		public byte[] ParamSet
		{
			get
			{
				return GetParamSet();
			}
			set
			{
				SetParamSet(value);
			}
		}
	
		/// <summary>
		/// This property specifies GOST 34.10-2001 key parameters used for digesting operations.
		/// </summary>
		public byte[] DigestParamSet
		{
			get
			{
				return GetDigestParamSet();
			}
			set
			{
				SetDigestParamSet(value);
			}
		}
	
		/// <summary>
		/// This property specifies GOST 34.10-2001 key parameters used for encrypting operations.
		/// </summary>
		public byte[] EncryptionParamSet
		{
			get
			{
				return GetEncryptionParamSet();
			}
			set
			{
				SetEncryptionParamSet(value);
			}
		}
		
		[StructLayout(LayoutKind.Auto)]
		public class MetaClass : TElPublicKeyMaterial.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}
			
			public new static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			internal static new readonly TElGOST2001KeyMaterial.MetaClass instance = new TElGOST2001KeyMaterial.MetaClass();
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElGOST2001KeyMaterial);
				}
			}
			
			public override Object @new()
			{
				return new TElGOST2001KeyMaterial();
			}
			
			public override Object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
			{
				return new TElGOST2001KeyMaterial(Manager, Prov);
			}
			
			public override Object @new(TElCustomCryptoProvider Prov)
			{
				return new TElGOST2001KeyMaterial(Prov);
			}
		}
	}
}
