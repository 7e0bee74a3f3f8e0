/*
 * Wraps a Diffie-Hellman key and its operations around a crypto provider, which does the actual
 * math. TElDHPublicKeyCrypto runs encryption and decryption as an Init, Update, Final sequence
 * through a provider context held in FContext. Update calls add output to FSpool, and Final writes
 * the whole spool out once and then releases the context. Key material must be set before Init,
 * and Init must come before Update or Final. TElDHKeyMaterial holds a provider key object FKey,
 * exposes P, G, X, Y and PeerY as properties of that key, and loads or saves them as ASN.1, XML or
 * a provider secret blob. Each class has a nested MetaClass singleton that builds instances and
 * reports the name and supported algorithm id.
 */
using System;
using System.Runtime.InteropServices;
using SBConstants;
using SBUtils;
using SBCryptoProv;
using SBCustomCrypto;
using SBAlgorithmIdentifier;
using SBX509;
using SBASN1Tree;

namespace SBPublicKeyCrypto
{
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElDHPublicKeyCrypto : TElPublicKeyCrypto
	{
		
		/// <summary>
		/// Output gathered across Update and Final calls. Each Init empties it, and only Final
		/// hands it to WriteToOutput.
		/// </summary>
		protected internal byte[] FSpool;
		
		/// <summary>
		/// New instances start in the raw crypto type. The two-argument constructor sets the same
		/// default.
		/// </summary>
		public TElDHPublicKeyCrypto(TElCustomCryptoProvider CryptoProvider) : 
				base(CryptoProvider)
		{
			FCryptoType = TSBDHPublicKeyCryptoType.dhpktRaw;
		}
		
		/// <summary>
		/// The OID is not used, so this builds the same object as the provider-only constructor.
		/// </summary>
		public TElDHPublicKeyCrypto(byte[] OID, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : 
				this(CryptoProvider)
		{

		}
		
		/// <summary>
		/// The Alg value is not used, so this builds the same object as the provider-only
		/// constructor.
		/// </summary>
		public TElDHPublicKeyCrypto(int Alg, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : 
				this(CryptoProvider)
		{

		}
		
		/// <summary>
		/// The OID is not used, so this matches the manager-and-provider constructor.
		/// </summary>
		public TElDHPublicKeyCrypto(byte[] OID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : 
				this(Manager, CryptoProvider)
		{

		}
		
		/// <summary>
		/// The Alg value is not used, so this matches the manager-and-provider constructor.
		/// </summary>
		public TElDHPublicKeyCrypto(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : 
				this(Manager, CryptoProvider)
		{

		}
		
		public TElDHPublicKeyCrypto(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : 
				base(Manager, CryptoProvider)
		{
			FCryptoType = TSBDHPublicKeyCryptoType.dhpktRaw;
		}
		
		/// <summary>
		/// Encryption is reported as supported but signing is not, and EstimateOutputSize throws
		/// for sign and verify.
		/// </summary>
		protected internal override bool GetSupportsEncryption()
		{
			return true;
		}
		
		protected internal override bool GetSupportsSigning()
		{
			return false;
		}
		
		/// <summary>
		/// While an operation is busy the call returns silently and the old material stays.
		/// Material of any type other than DH throws.
		/// </summary>
		protected internal override void SetKeyMaterial(TElPublicKeyMaterial Material)
		{
			if (FBusy)
			    return;
			    
			if (!(Material is TElDHKeyMaterial))
			    throw new EElPublicKeyCryptoError("Bad key material");
			    
			FKeyMaterial = Material;
		}
		
		/// <summary>
		/// Needs material that carries a public key. The provider is chosen for algorithm id 29703
		/// using parms filled by AdjustContextProps, and it opens the context that the Update and
		/// Final calls use.
		/// </summary>
		protected internal override void EncryptInit()
		{
			if (FKeyMaterial == null)
			    throw new EElPublicKeyCryptoError("Bad key material");
			    
			if (!FKeyMaterial.PublicKey)
			    throw new EElPublicKeyCryptoError("Bad key material");
			    
			// Clears output left from an earlier run so that Final writes only this run's bytes.
			SBUtils.__Global.SetLength(ref FSpool, 0);
			TElCPParameters parms = new TElCPParameters();
			try
			{
				AdjustContextProps(parms);
				
				FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoEncrypt, 
					29703, parms).EncryptInit(
					29703, 0, FKeyMaterial.FKey,
					parms, null, null);
			}
			finally
			{
                // FreeAndNil takes a ref object, so parms goes through an object temporary and is
                // copied back as null. The finally block frees it even if provider selection or
                // init throws.
                object tempObject;
                tempObject = parms;
				SBUtils.__Global.FreeAndNil(ref tempObject);
                parms = tempObject as TElCPParameters;
			}
		}
		
		/// <summary>
		/// Uses two passes per chunk. The first call passes no output buffer and takes the size the
		/// provider reports in ProcessedSize. The spool grows by that amount, and the second call
		/// writes at OldLength. Example: a spool of 16 bytes with a reported size of 32 grows to
		/// 48, and if the second call reports 20 it is trimmed to 36.
		/// </summary>
		protected internal override void EncryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int ProcessedSize = 0, OldLength = 0;
			byte[] DummyBuf = null;
			TElCustomCryptoProvider prov = FContext.CryptoProvider;
			
			ProcessedSize = 0;
			prov.EncryptUpdate(FContext, Buffer, Index, Size, ref DummyBuf, 0, ref ProcessedSize, null, null, null);
			
			// A null spool counts as length 0.
			OldLength = FSpool == null ? 0 : FSpool.Length;
			SBUtils.__Global.SetLength(ref FSpool, OldLength + ProcessedSize);
			
			prov.EncryptUpdate(FContext, Buffer, Index, Size, ref FSpool, OldLength, ref ProcessedSize, null, null, null);
			
			// Trims the spool to the count the writing call actually reported, which can be less
			// than the first estimate.
			SBUtils.__Global.SetLength(ref FSpool, OldLength + ProcessedSize);
		}
		
		/// <summary>
		/// Flushes the provider's remaining output with the same two-pass sizing, writes the whole
		/// spool in one WriteToOutput call, and then releases the context. No output reaches
		/// WriteToOutput before this point.
		/// </summary>
		protected internal override void EncryptFinal()
		{
			int ProcessedSize = 0, OldLength = 0;
			byte[] DummyBuf = null;
			TElCustomCryptoProvider prov = FContext.CryptoProvider;
			
			ProcessedSize = 0;
			prov.EncryptFinal(FContext, ref DummyBuf, 0, ref ProcessedSize, null, null, null);
			
			OldLength = FSpool == null ? 0 : FSpool.Length;
			SBUtils.__Global.SetLength(ref FSpool, OldLength + ProcessedSize);
			
			prov.EncryptFinal(FContext, ref FSpool, OldLength, ref ProcessedSize, null, null, null);
			
			SBUtils.__Global.SetLength(ref FSpool, OldLength + ProcessedSize);
			
			this.WriteToOutput(FSpool, 0, FSpool == null ? 0 : FSpool.Length);
			// The context is released only after the output is written. Another Update or Final
			// needs a new Init.
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}
		
		/// <summary>
		/// Unlike EncryptInit, this checks only that material exists and does not test its public
		/// flag.
		/// </summary>
		protected internal override void DecryptInit()
		{
			if (FKeyMaterial == null)
			    throw new EElPublicKeyCryptoError("Bad key material");
			    
			SBUtils.__Global.SetLength(ref FSpool, 0);
			TElCPParameters parms = new TElCPParameters();
			try
			{
				AdjustContextProps(parms);
				
				FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoDecrypt,
					29703, parms).DecryptInit(
					29703, 0, FKeyMaterial.FKey,
					parms, null, null);
			}
			finally
			{
                object tempObject;
                tempObject = parms;
				SBUtils.__Global.FreeAndNil(ref tempObject);
                parms = tempObject as TElCPParameters;
			}
		}
		
		/// <summary>
		/// Same two-pass sizing as EncryptUpdate, using the provider's decrypt calls.
		/// </summary>
		protected internal override void DecryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int ProcessedSize = 0, OldLength = 0;
			byte[] DummyBuf = null;
			TElCustomCryptoProvider prov = FContext.CryptoProvider;
			
			ProcessedSize = 0;
			prov.DecryptUpdate(FContext, Buffer, Index, Size, ref DummyBuf, 0, ref ProcessedSize, null, null, null);
			
			OldLength = FSpool == null ? 0 : FSpool.Length;
			SBUtils.__Global.SetLength(ref FSpool, OldLength + ProcessedSize);
			
			prov.DecryptUpdate(FContext, Buffer, Index, Size, ref FSpool, OldLength, ref ProcessedSize, null, null, null);
			
			SBUtils.__Global.SetLength(ref FSpool, OldLength + ProcessedSize);
		}
		
		/// <summary>
		/// Same as EncryptFinal for decryption: flush, write the spool once, then release the
		/// context.
		/// </summary>
		protected internal override void DecryptFinal()
		{
			int ProcessedSize = 0, OldLength = 0;
			byte[] DummyBuf = null;
			TElCustomCryptoProvider prov = FContext.CryptoProvider;
			
			ProcessedSize = 0;
			prov.DecryptFinal(FContext, ref DummyBuf, 0, ref ProcessedSize, null, null, null);
			
			OldLength = FSpool == null ? 0 : FSpool.Length;
			SBUtils.__Global.SetLength(ref FSpool, OldLength + ProcessedSize);
			
			prov.DecryptFinal(FContext, ref FSpool, OldLength, ref ProcessedSize, null, null, null);
			
			SBUtils.__Global.SetLength(ref FSpool, OldLength + ProcessedSize);
			
			this.WriteToOutput(FSpool, 0, FSpool == null ? 0 : FSpool.Length);
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}
		
		/// <summary>
		/// Only checks the identifier type. Nothing is read from a DH identifier, and any other
		/// type throws.
		/// </summary>
		public override void LoadParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (AlgorithmIdentifier is TElDHAlgorithmIdentifier)
			{
			}
			else
				throw new EElPublicKeyCryptoError("Invalid algorithm identifier");
		}
		
		/// <summary>
		/// Only checks the identifier type. Nothing is written to a DH identifier, and any other
		/// type throws.
		/// </summary>
		public override void SaveParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (AlgorithmIdentifier is TElDHAlgorithmIdentifier)
			{
			}
			else
				throw new EElPublicKeyCryptoError("Invalid algorithm identifier");
		}
		
		/// <summary>
		/// Sign and verify throw. Encrypt, decrypt and any other operation fall through to the key
		/// checks.
		/// </summary>
		protected internal override int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, TSBPublicKeyOperation Operation)
		{
			switch(Operation)
			{
				case TSBPublicKeyOperation.pkoEncrypt : 
				case TSBPublicKeyOperation.pkoDecrypt :  
					break;
				case TSBPublicKeyOperation.pkoSign : 
				case TSBPublicKeyOperation.pkoVerify :  
					throw new EElPublicKeyCryptoError("Algorithm does not support signing");
				default:
					break;
			}
			
			// The material must be DH key material, which is checked through the KeyMaterial
			// property.
			if (!(this.KeyMaterial is TElDHKeyMaterial))
				throw new EElPublicKeyCryptoError("Bad key material");
			
			// For encrypt and decrypt, input longer than the key's byte length throws. Example: a
			// 2048-bit key allows 256 bytes, so 257 bytes throws.
			if ((Operation == TSBPublicKeyOperation.pkoEncrypt || Operation == TSBPublicKeyOperation.pkoDecrypt) && 
				InSize > (FKeyMaterial.Bits >> 3))
				throw new EElPublicKeyCryptoError("Input is too long");
			
			// Reports the key length in whole bytes, with any remainder bits dropped. Example:
			// 1025 bits gives 128.
			return (FKeyMaterial.Bits >> 3);
		}

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TElPublicKeyCrypto.MetaClass
        {
            protected internal MetaClass()
            {
            }

            public static MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            /// <summary>
            /// Created once, when the type is initialized, and shared by Instance, GetMetaClass and
            /// the static helpers.
            /// </summary>
            internal static readonly MetaClass instance = new MetaClass();

            public override Type ActualType
            {
                get
                {
                    return typeof(TElDHPublicKeyCrypto);
                }
            }

            public override object @new()
            {
                return new TElDHPublicKeyCrypto();
            }

            public override object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
            {
                return new TElDHPublicKeyCrypto(Manager, CryptoProvider);
            }

            public override object @new(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
            {
                return new TElDHPublicKeyCrypto(Alg, Manager, CryptoProvider);
            }

            public override object @new(byte[] OID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
            {
                return new TElDHPublicKeyCrypto(OID, Manager, CryptoProvider);
            }

            public override object @new(int Alg, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
            {
                return new TElDHPublicKeyCrypto(Alg, CryptoProvider);
            }

            public override object @new(byte[] OID, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
            {
                return new TElDHPublicKeyCrypto(OID, CryptoProvider);
            }

            public override object @new(TElCustomCryptoProvider CryptoProvider)
            {
                return new TElDHPublicKeyCrypto(CryptoProvider);
            }

            protected internal override string GetDescription()
            {
                return "Implements base DH key exchange functionality";
            }

            protected internal override string GetName()
            {
                return "DH";
            }

            /// <summary>
            /// Lookup by OID is always false here, so this class is matched only by integer id.
            /// </summary>
            protected internal override bool IsAlgorithmSupported(byte[] OID)
            {
                return false;
            }

            protected internal override bool IsAlgorithmSupported(int Alg)
            {
                // Only algorithm id 29703 is accepted, the same id used in EncryptInit and
                // DecryptInit.
                return Alg == 29703;
            }
        }

        public override TElPublicKeyCrypto.MetaClass GetMetaClass()
        {
            return MetaClass.instance;
        }

        /// <summary>
        /// The static helpers below pass through to the singleton MetaClass, so both give the same
        /// answers.
        /// </summary>
        protected internal static string GetDescription()
        {
            return TElDHPublicKeyCrypto.MetaClass.instance.GetDescription();
        }

        protected internal static string GetName()
        {
            return TElDHPublicKeyCrypto.MetaClass.instance.GetName();
        }

        protected internal static bool IsAlgorithmSupported(byte[] OID)
        {
            return TElDHPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(OID);
        }

        protected internal static bool IsAlgorithmSupported(int Alg)
        {
            return TElDHPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(Alg);
        }
		
		/// <summary>
		/// Selected operation mode, set to the raw type by both constructors.
		/// </summary>
		protected internal TSBDHPublicKeyCryptoType FCryptoType;
		/// <summary>
		/// Changes are ignored silently while an operation is busy.
		/// </summary>
		protected internal void  SetCryptoType(TSBDHPublicKeyCryptoType Value)
		{
			if (FBusy)
			    return ;
			    
			FCryptoType = Value;
		}

		public TSBDHPublicKeyCryptoType CryptoType
		{
			get
			{
				return FCryptoType;
			}
			set
			{
				SetCryptoType(value);
			}
		}
	}
	

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElDHKeyMaterial : TElPublicKeyMaterial
	{
		
		/// <summary>
		/// Set only by Reset and by Assign.
		/// </summary>
		protected internal TSBDHKeyFormat FKeyFormat;
		
		/// <summary>
		/// Asks the provider to create an empty key for algorithm id 29703, then resets the formats
		/// to raw. FProvider has already been set by the base constructor.
		/// </summary>
		public TElDHKeyMaterial(TElCustomCryptoProvider Prov) : 
				base(Prov)
		{
			FKey = FProvider.CreateKey(29703, 0, null);
			Reset();
		}
		
		/// <summary>
		/// Same as the provider-only constructor, but the base also records the manager.
		/// </summary>
		public TElDHKeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : 
				base(Manager, Prov)
		{
			FKey = FProvider.CreateKey(29703, 0, null);
			Reset();
		}
		
		/// <summary>
		/// Adds nothing beyond the base cleanup.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			base.Dispose(Disposing);
		}
		
		/// <summary>
		/// Copies P and G from a DH identifier into the provider key. Any other identifier type
		/// throws.
		/// </summary>
		public override void  LoadParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (AlgorithmIdentifier is TElDHAlgorithmIdentifier)
			{
				this.P = (AlgorithmIdentifier as TElDHAlgorithmIdentifier).P;
				this.G = (AlgorithmIdentifier as TElDHAlgorithmIdentifier).G;
			}
			else
				throw new EElPublicKeyCryptoError("Invalid key parameters");
		}
		
		/// <summary>
		/// Writes P and G into the identifier and sets Q to a single byte of value 2.
		/// </summary>
		public override void  SaveParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			byte[] Q = null;
			if (AlgorithmIdentifier is TElDHAlgorithmIdentifier)
			{
				(AlgorithmIdentifier as TElDHAlgorithmIdentifier).P = this.P;
				(AlgorithmIdentifier as TElDHAlgorithmIdentifier).G = this.G;
				SBUtils.__Global.SetLength(ref Q, 1);
				Q[0] = 2;
				(AlgorithmIdentifier as TElDHAlgorithmIdentifier).Q = Q;
			}
			else
				throw new EElPublicKeyCryptoError("Invalid key parameters");
		}
		
		/// <summary>
		/// The getters read the value from the provider key by property id on every call. No copy
		/// is cached in this object.
		/// </summary>
		protected internal byte[] GetP()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_P, null);
		}
		
		protected internal byte[] GetG()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_G, null);
		}
		
		protected internal byte[] GetX()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_X, null);
		}
		
		protected internal byte[] GetY()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_Y, null);
		}
		
		protected internal byte[] GetPeerY()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_PEER_Y, null);
		}
		
		/// <summary>
		/// The setters store the value straight into the provider key under the matching property
		/// id.
		/// </summary>
		protected internal void  SetP(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_P, Value);
		}
		
		protected internal void  SetG(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_G, Value);
		}
		
		protected internal void  SetX(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_X, Value);
		}
		
		protected internal void  SetY(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_Y, Value);
		}
		
		protected internal void  SetPeerY(byte[] Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_PEER_Y, Value);
		}
		
		/// <summary>
		/// Read-only here, and changed only through Reset or Assign.
		/// </summary>
		public TSBDHKeyFormat KeyFormat
		{
			get
			{
				return FKeyFormat;
			}
		}
		
		public byte[] P
		{
			get
			{
				return GetP();
			}
			set
			{
				SetP(value);
			}
		}
		
		public byte[] G
		{
			get
			{
				return GetG();
			}
			set
			{
				SetG(value);
			}
		}

		public byte[] X
		{
			get
			{
				return GetX();
			}
			set
			{
				SetX(value);
			}
		}
		
		public byte[] Y
		{
			get
			{
				return GetY();
			}
			set
			{
				SetY(value);
			}
		}

		/// <summary>
		/// This is the other party's public value, kept separately from this key's own Y.
		/// </summary>
		public byte[] PeerY
		{
			get
			{
				return GetPeerY();
			}
			set
			{
				SetPeerY(value);
			}
		}
		
		/// <summary>
		/// Sets both the DH key format and the store format back to raw.
		/// </summary>
		protected internal void  Reset()
		{
			FKeyFormat = TSBDHKeyFormat.dhRaw;
			FStoreFormat = TSBKeyStoreFormat.ksfRaw;
		}
		
		/// <summary>
		/// Resets the formats, then asks the provider key to generate a key of the requested bit
		/// size.
		/// </summary>
		protected internal override void  InternalGenerate(int Bits)
		{
			SBUtils.TSBProgressFunc ProgressFunc;
			if (FWorkingThread != null)
				ProgressFunc = (FWorkingThread as TElPublicKeyMaterialWorkingThread).ProgressHandler;
			else
				ProgressFunc = null;
			
			Reset();
			FKey.Generate(Bits, null, null, null);
		}
		
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : TElPublicKeyMaterial.MetaClass
		{
			protected internal MetaClass(): base()
			{

			}

			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			internal static readonly MetaClass instance = new MetaClass();

			public override Type ActualType
			{
				get
				{
					return typeof(TElDHKeyMaterial);
				}
			}

			public override object @new()
			{
				return new TElDHKeyMaterial();
			}

			public override object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
			{
				return new TElDHKeyMaterial(Manager, Prov);
			}

			public override object @new(TElCustomCryptoProvider Prov)
			{
				return new TElDHKeyMaterial(Prov);
			}

		}

        public override TElPublicKeyMaterial.MetaClass GetMetaClass()
        {
            return MetaClass.instance;
        }

		/// <summary>
		/// Always reports the material as valid. The key contents are not checked.
		/// </summary>
		protected override bool GetValid()
		{
			return true;
		}
		
		/// <summary>
		/// The size is taken from the provider key.
		/// </summary>
		protected override int GetBits()
		{
			return FKey.Bits;
		}
		/// <summary>
		/// Clones each slice into a new buffer. The Y argument is stored as the peer's Y, not as
		/// this key's own Y.
		/// </summary>
		public void  LoadPublic(byte[] P, int PStartIndex, int PSize, byte[] G, int GStartIndex, int GSize, byte[] Y, int YStartIndex, int YSize)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_P, SBUtils.__Global.CloneBuffer(P, PStartIndex, PSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_G, SBUtils.__Global.CloneBuffer(G, GStartIndex, GSize));
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_PEER_Y, SBUtils.__Global.CloneBuffer(Y, YStartIndex, YSize));
		}
		
		/// <summary>
		/// Clones the slice and stores it as the peer's public value.
		/// </summary>
		public void  LoadPeerY(byte[] Y, int YStartIndex, int YSize)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_PEER_Y, SBUtils.__Global.CloneBuffer(Y, YStartIndex, YSize));
		}
		
		/// <summary>
		/// Encodes this key's own Y (not the peer's) as an ASN.1 INTEGER tag (id 2). A first save
		/// with an empty buffer and size 0 gives the needed length in TagSize. If the caller passes
		/// Size 0 or a null buffer, only that length is returned. If the output fits, an Index of 0
		/// writes directly, and any other Index encodes into a temporary buffer and copies it to
		/// Buffer at Index. Otherwise it throws.
		/// </summary>
		public override void  SavePublic(ref byte[] Buffer, int Index, ref int Size)
		{
			TElASN1SimpleTag Tag = new TElASN1SimpleTag();
			byte[] TagContent;
			int TagSize;
			byte[] TagContent2 = default(byte[]);
			
			try
			{

				Tag.TagId = 2;
				
				TagContent = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_Y, null);
				Tag.Content = TagContent;
				TagSize = 0;
				Tag.SaveToBuffer(ref TagContent2, ref TagSize);
				if (Size == 0 || Buffer == null)
				    Size = TagSize;
				else
				    if (TagSize <= Size)
				{
				    if (Index != 0)
				    {
					SBUtils.__Global.SetLength(ref TagContent2, TagSize);
				        Tag.SaveToBuffer(ref TagContent2, ref TagSize);
				        if (TagSize <= Size)
                            SBUtils.__Global.Move(TagContent2, 0, Buffer, Index, TagSize);
                        // Reports the encoded length back to the caller.
                        Size = TagSize;
					}
					else
					    Tag.SaveToBuffer(ref Buffer, ref Size);
				}
				else
					throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			finally
			{
                // The tag is freed through an object temporary, because FreeAndNil takes a ref
                // object.
                object tempObject;
                tempObject = Tag;
				SBUtils.__Global.FreeAndNil(ref tempObject);
                Tag = tempObject as TElASN1SimpleTag;
			}
		}
		
		/// <summary>
		/// Export and import of the secret are left entirely to the provider key.
		/// </summary>
		public override void  SaveSecret(ref byte[] Buffer, int Index, ref int Size)
		{
			FKey.ExportSecret(ref Buffer, Index, ref Size, null);
		}
		
		public override void  LoadSecret(byte[] Buffer, int Index, int Size)
		{
			FKey.ImportSecret(Buffer, Index, Size, null);
		}
		
		/// <summary>
		/// Clears existing values, then expects exactly six parsed values. Empty slots 1 and 2 fall
		/// back to slots 4 and 5, and slots 0, 1 and 2 must then be non-empty. A non-empty slot 4
		/// is rejected. Slots 0, 1 and 2 go to LoadPublic as P, G and the peer's Y.
		/// </summary>
		public override void  LoadFromXML(string Str)
		{
			Clear();
			byte[][] Params = __Global.ParseXmlString(Str, "DHKeyValue", __Global.xmlDSAParamNames);
			if (Params == null || Params.Length != 6)
			    throw new EElPublicKeyCryptoError("Invalid XML string");
			if (Params[1] == null || Params[1].Length == 0)
			    Params[1] = Params[4];
			if (Params[2] == null || Params[2].Length == 0)
			    Params[2] = Params[5];
			if (Params[0] == null || Params[0].Length == 0 || Params[1] == null || Params[1].Length == 0 || Params[2] == null || Params[2].Length == 0)
			    throw new EElPublicKeyCryptoError("Invalid XML string");
			if (Params[4] != null && Params[4].Length > 0)
			    throw new EElPublicKeyCryptoError("Unsupported operation");
			LoadPublic(Params[0], 0, Params[0] == null ? 0 : Params[0].Length, 
				Params[1], 0, Params[1] == null ? 0 : Params[1].Length, 
				Params[2], 0, Params[2] == null ? 0 : Params[2].Length);
		}
		
		/// <summary>
		/// Includes X only when it is requested and a secret key is present. Otherwise it writes P,
		/// G and Y when a public key is present, and returns an empty string when there is neither.
		/// Values are Base64-encoded.
		/// </summary>
		public override string SaveToXML([DefaultParameterValue(false)] bool IncludePrivateKey)
		{
			string result = "";
			if (IncludePrivateKey && SecretKey)
			{
				result = string.Format("<DHKeyValue><P>{0}</P><G>{1}</G><Y>{2}</Y><X>{3}</X></DHKeyValue>", 
					__Global.ConvertToBase64String(P), 
					__Global.ConvertToBase64String(G), 
					__Global.ConvertToBase64String(Y), 
					__Global.ConvertToBase64String(X));
			}
			else
			if (PublicKey)
			{
				result = string.Format("<DHKeyValue><P>{0}</P><G>{1}</G><Y>{2}</Y></DHKeyValue>", 
					__Global.ConvertToBase64String(P), 
					__Global.ConvertToBase64String(G), 
					__Global.ConvertToBase64String(Y));
			}
			return result;
		}
		
		/// <summary>
		/// A type mismatch throws before anything changes. Otherwise this key is released and
		/// replaced with a clone made by the source key's own provider, and the format, provider
		/// and manager are taken from the source.
		/// </summary>
		public override void  Assign(TElKeyMaterial Source)
		{
			if (!(Source is TElDHKeyMaterial))
			    throw new EElPublicKeyCryptoError("Invalid key material type");
			TElDHKeyMaterial src = Source as TElDHKeyMaterial;
			FProvider.ReleaseKey(ref FKey);
			FKey = src.FKey.CryptoProvider.CloneKey(src.FKey);
			FKeyFormat = src.FKeyFormat;
			FProvider = (Source as TElDHKeyMaterial).FProvider;
			FProviderManager = (Source as TElDHKeyMaterial).FProviderManager;
		}
		
		/// <summary>
		/// Builds a copy with the same provider, then Assign swaps in a clone of this key.
		/// </summary>
		public override TElKeyMaterial Clone()
		{
			TElKeyMaterial R = new TElDHKeyMaterial(FProvider);
			R.Assign(this);
			return R;
		}
		
		/// <summary>
		/// Returns false for material other than DH or when the public flags differ. If both keys
		/// are secret and PublicOnly is false, the provider's key comparison decides. Otherwise G,
		/// P and Y are compared in turn, each needing equal lengths and bytes, and once one fails
		/// the result stays false. A null buffer counts as length 0.
		/// </summary>
		public override bool Equals(TElKeyMaterial Source, bool PublicOnly)
		{
			byte[] Buf1 = null, Buf2 = null;
			bool result = false;
			SBUtils.__Global.SetLength(ref Buf1, 0);
			SBUtils.__Global.SetLength(ref Buf2, 0);
			if (!(Source is TElDHKeyMaterial))
			    return result;
			if (this.Key.IsPublic != Source.Key.IsPublic)
			    return result;
			if (this.Key.IsSecret && Source.Key.IsSecret && !PublicOnly)
			{
				result = this.Key.Equals(Source.Key, false, null);
				return result;
			}
			else
				result = true;
			Buf1 = (Source as TElDHKeyMaterial).GetG();
			Buf2 = GetG();
			if (result && (Buf1 == null ? 0 : Buf1.Length) == (Buf2 == null ? 0 : Buf2.Length) && SBUtils.__Global.CompareMem(Buf2, 0, Buf1, 0, Buf2 == null ? 0 : Buf2.Length))
			    result = true;
			else
				result = false;
			Buf1 = (Source as TElDHKeyMaterial).GetP();
			Buf2 = GetP();
			if (result && (Buf1 == null ? 0 : Buf1.Length) == (Buf2 == null ? 0 : Buf2.Length) && SBUtils.__Global.CompareMem(Buf2, 0, Buf1, 0, Buf2 == null ? 0 : Buf2.Length))
			    result = true;
			else
				result = false;
			Buf1 = (Source as TElDHKeyMaterial).GetY();
			Buf2 = GetY();
			if (result && (Buf1 == null ? 0 : Buf1.Length) == (Buf2 == null ? 0 : Buf2.Length) && SBUtils.__Global.CompareMem(Buf2, 0, Buf1, 0, Buf2 == null ? 0 : Buf2.Length))
			    result = true;
			else
				result = false;
			return result;
		}
		
		/// <summary>
		/// Clearing is left to the provider key.
		/// </summary>
		public override void  ClearSecret()
		{
			FKey.ClearSecret();
		}
		
		public override void  ClearPublic()
		{
			FKey.ClearPublic();
		}
	}
}
