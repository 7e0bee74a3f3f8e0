/*
 * Signs and verifies ECDSA data by passing each step to a crypto provider and keeping the
 * provider's output in a byte spool. A sign runs SignInit, then any number of SignUpdate calls,
 * then SignFinal; a verify runs VerifyInit, VerifyUpdate and VerifyFinal in the same order. The
 * init method stores the provider context in FContext, each step after it reads that context, and
 * the final step releases it. Each provider step is called twice: first with no buffer to learn
 * how many bytes to reserve, then again to append that many bytes to FSpool. The nested MetaClass
 * singleton builds instances and says which OIDs and integer algorithm codes count as supported,
 * and the constructors check their OID against it.
 */
namespace SBPublicKeyCrypto
{
	using System;
	
	 using SBAlgorithmIdentifier;
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public partial class TElECDSAPublicKeyCrypto : TElPublicKeyCrypto
	{
		/// <summary>
		/// OID given at construction; AdjustContextProps compares it with the recommended-hash OID
		/// to decide whether the key material picks the hash.
		/// </summary>
		protected internal byte[] FOID;
		/// <summary>
		/// Output collected across update and final calls; each init method empties it, and the
		/// final method writes it out in one piece.
		/// </summary>
		protected internal byte[] FSpool;
		
		/// <summary>
		/// Encryption is not supported here, and EstimateOutputSize also rejects the encrypt and
		/// decrypt operations.
		/// </summary>
		protected internal override bool GetSupportsEncryption()
		{
			return false;
		}
		
		protected internal override bool GetSupportsSigning()
		{
			return true;
		}
		
		protected internal override void SetKeyMaterial(TElPublicKeyMaterial Material)
		{
			// While an operation is running, new key material is ignored without an error rather
			// than replacing the key in use.
			if (FBusy)
				return;
			
			if (!(Material is TElECKeyMaterial))
				throw new EElPublicKeyCryptoError("Bad key material");
			
			this.FKeyMaterial = Material;
		}
		
		protected internal override void SignInit(bool Detached)
		{
			if (!(FKeyMaterial is TElECKeyMaterial))
				throw new EElPublicKeyCryptoError("Bad key material");
			
			// Signing needs the secret part of the EC key; a key with only the public part is
			// rejected here.
			if (!(FKeyMaterial.SecretKey))
				throw new EElPublicKeyCryptoError("Bad key material");
			
			// Emptying the spool keeps output left by an earlier operation from being put in front
			// of this signature.
			SBUtils.__Global.SetLength(ref FSpool, 0);
			
			SBCryptoProv.TElCPParameters @params = new SBCryptoProv.TElCPParameters();
			try
			{
				// The hash algorithm property is added before a provider is chosen, so the choice
				// and the new context both see it.
				this.AdjustContextProps(@params);
				// The context returned here is what SignUpdate and SignFinal read through
				// FContext.
				FContext = this.GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoSignDetached, 29702, @params).SignInit(29702, FKeyMaterial.FKey, Detached, @params, null as SBUtils.TSBProgressFunc, null);
			}
			finally
			{
				// FreeAndNil takes an object by reference, so the parameters are moved through an
				// object variable and cast back afterward.
				object freeAndNil = @params;
				SBUtils.__Global.FreeAndNil(ref freeAndNil);
				@params = freeAndNil as SBCryptoProv.TElCPParameters;
			}
		}
		
		protected internal override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			byte[] tmpSignature = null;
			SBCryptoProv.TElCustomCryptoProvider prov = FContext.CryptoProvider;
			int tmpSigSize = 0;
			
			// With a null buffer and offset 0, this call only fills tmpSigSize with the number of
			// bytes to reserve.
			prov.SignUpdate(FContext, Buffer, Index, Size, ref tmpSignature, 0, ref tmpSigSize, null, null, null);
			
			int prevSize = FSpool != null ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, prevSize + tmpSigSize);
			// The second call writes at offset prevSize, so new bytes are added after what the
			// spool already holds.
			prov.SignUpdate(FContext, Buffer, Index, Size, ref FSpool, prevSize, ref tmpSigSize, null, null, null);
			// Trims the spool to the size reported by the writing call; for example, with 0 bytes
			// already in the spool and 0 reported, the spool stays empty.
			SBUtils.__Global.SetLength(ref FSpool, prevSize + tmpSigSize);
		}

		protected internal override void SignFinal()
		{
			byte[] tmpSignature = null;
			SBCryptoProv.TElCustomCryptoProvider prov = FContext.CryptoProvider;
			int tmpSigSize = 0;
			prov.SignFinal(FContext, ref tmpSignature, 0, ref tmpSigSize, null, null, null);
			
			int prevSize = FSpool != null ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, prevSize + tmpSigSize);
			
			// Same two-pass pattern as SignUpdate; for example, if the spool is empty and the
			// final call reports 72 bytes, the spool ends at 72 bytes.
			prov.SignFinal(FContext, ref FSpool, (int)prevSize, ref tmpSigSize, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, (int)prevSize + (int)tmpSigSize);
			
			// The whole spool is written out only here, then the context is released, so signing
			// again needs a new SignInit.
			WriteToOutput(FSpool, 0, FSpool != null ? FSpool.Length : 0);
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}
		
		
		protected internal override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			if (!(FKeyMaterial is TElECKeyMaterial))
				throw new EElPublicKeyCryptoError("Bad key material");
			
			// Verification needs the public part of the key.
			if (!(FKeyMaterial.PublicKey))
				throw new EElPublicKeyCryptoError("Bad key material");
			
			SBUtils.__Global.SetLength(ref FSpool, 0);
			
			SBCryptoProv.TElCPParameters @params = new SBCryptoProv.TElCPParameters();
			try
			{
				this.AdjustContextProps(@params);
				// The signature to check is handed to the provider at init time, and the update
				// calls supply only the data.
				FContext = this.GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoVerifyDetached, 29702, @params).VerifyInit(29702, FKeyMaterial.FKey, Signature, (int)Index, (int)SigSize, @params, null as SBUtils.TSBProgressFunc, null);
			}
			finally
			{
				object freeAndNil = @params;
				SBUtils.__Global.FreeAndNil(ref freeAndNil);
				@params = freeAndNil as SBCryptoProv.TElCPParameters;
			}
		}
		
		protected internal override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			byte[] tmpSignature = null;
			SBCryptoProv.TElCustomCryptoProvider prov = FContext.CryptoProvider;
			int tmpSigSize = 0;
			
			prov.VerifyUpdate(FContext, Buffer, Index, Size, ref tmpSignature, 0, ref tmpSigSize, null, null, null);
			
			int prevSize = FSpool != null ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, prevSize + tmpSigSize);
			prov.VerifyUpdate(FContext, Buffer, Index, Size, ref FSpool, (int)prevSize, ref tmpSigSize, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, (int)prevSize + (int)tmpSigSize);
		}

		protected internal override TSBPublicKeyVerificationResult VerifyFinal()
		{
			byte[] tmpSignature = null;
			SBCryptoProv.TElCustomCryptoProvider prov = FContext.CryptoProvider;
			int tmpSigSize = 0;
			
			prov.VerifyFinal(FContext, ref tmpSignature, 0, ref tmpSigSize, null, null, null);
			int prevSize = FSpool != null ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, (int)prevSize + (int)tmpSigSize);
			
			// The second call both writes into the spool and returns the status code that the
			// switch below maps.
			int res = prov.VerifyFinal(FContext, ref FSpool, (int)prevSize, ref tmpSigSize, null, null, null);
			
			TSBPublicKeyVerificationResult result;
			// Status 0 is success, 1 an invalid signature, 2 a missing key, and any other code a
			// general failure.
			switch (res)
			{
				case 0 :
					result = TSBPublicKeyVerificationResult.pkvrSuccess;
					break;
				case 1 :
					result = TSBPublicKeyVerificationResult.pkvrInvalidSignature;
					break;
				case 2 :
					result = TSBPublicKeyVerificationResult.pkvrKeyNotFound;
					break;
				default :
					result = TSBPublicKeyVerificationResult.pkvrFailure;
					break;
			}

			// The spool is trimmed to the reported size after the status is mapped.
			SBUtils.__Global.SetLength(ref FSpool, (int)prevSize + (int)tmpSigSize);
			
			// Spool contents are written out whatever the status, and then the context is
			// released.
			WriteToOutput(FSpool, 0, FSpool != null ? FSpool.Length : 0);
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
			
			return result;
		}

		protected internal override int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, TSBPublicKeyOperation Operation)
		{
			int result = 0;
			TSBPublicKeyOperation __case0 = Operation;
			// Only the detached sign and verify operations get past this check; the attached
			// pkoSign and pkoVerify are rejected.
			if (__case0 == TSBPublicKeyOperation.pkoEncrypt ||
				__case0 == TSBPublicKeyOperation.pkoDecrypt ||
				__case0 == TSBPublicKeyOperation.pkoSign ||
				__case0 == TSBPublicKeyOperation.pkoVerify ) 
					throw new EElPublicKeyCryptoError("Unsupported operation");
			
			if (!(KeyMaterial is TElECKeyMaterial))
				throw new EElPublicKeyCryptoError("Invalid key material type");
			
			// A detached-sign estimate needs the secret key, just as SignInit does.
			if ((Operation == TSBPublicKeyOperation.pkoSignDetached) && !(FKeyMaterial.SecretKey))
				throw new EElPublicKeyCryptoError("Bad key material");
			
			// The estimate is twice the byte length of N plus 16; a 32-byte N gives 80, and a null
			// N gives 16. Verification estimates 0 bytes.
			if (Operation == TSBPublicKeyOperation.pkoSignDetached)
				result = (int)((((int)(((TElECKeyMaterial)(FKeyMaterial)).N != null ? ((TElECKeyMaterial)(FKeyMaterial)).N.Length : 0)) * 2) + 16);
			else
				result = 0;
			
			return result;
		}
		
		/// <summary>
		/// Sets the input back to a message rather than a hash, with binary encoding for both input
		/// and output.
		/// </summary>
		protected internal void Reset()
		{
			FInputIsHash = false;
			FInputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FOutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
		}
		
		protected internal override void AdjustContextProps(SBCryptoProv.TElCPParameters Params)
		{
			base.AdjustContextProps(Params);
			
			// Only for the recommended OID with key material present is the hash taken from the
			// key; otherwise the hash chosen by the constructor or the HashAlgorithm property is
			// kept.
			if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_RECOMMENDED) && (FKeyMaterial != null))
				FHashAlg = ((TElECKeyMaterial)(FKeyMaterial)).RecommendedHashAlgorithm;
			
			// The hash algorithm goes to the provider as its OID.
			Params.Add(SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBUtils.__Global.GetOIDByAlgorithm(FHashAlg), (Byte)(0));
		}	
		
		protected override void Dispose(bool Disposing)
		{
			base.Dispose(Disposing);
		}
		
		/// <summary>
		/// Overloads without a manager pass null for it and call the three-argument constructor.
		/// </summary>
		public TElECDSAPublicKeyCrypto(byte[] OID, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : this(OID, null as SBCryptoProv.TElCustomCryptoProviderManager, CryptoProvider)
		{
		}
		
		public TElECDSAPublicKeyCrypto(int Alg, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : this(Alg, null as SBCryptoProv.TElCustomCryptoProviderManager, CryptoProvider)
		{
		}

		/// <summary>
		/// With no OID given, the SHA-1 ECDSA OID is used.
		/// </summary>
		public TElECDSAPublicKeyCrypto(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : this(SBConstants.__Global.SB_OID_ECDSA_SHA1, CryptoProvider)
		{
		}
		
		
		public TElECDSAPublicKeyCrypto(byte[] OID, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Manager, CryptoProvider)
		{
			// The OID is checked through the metaclass before anything is stored; an unsupported
			// OID throws with the OID shown as a string.
			if (!(this.GetMetaClass() as TElECDSAPublicKeyCrypto.MetaClass).IsAlgorithmSupported(OID))
				throw new EElPublicKeyCryptoError(System.String.Format("Unsupported algorithm: {0}", SBUtils.__Global.OIDToStr(OID)));
			
			FOID = OID;
			
			// The hash algorithm is found from the OID by first mapping it to a signature
			// algorithm.
			FHashAlg = SBUtils.__Global.GetHashAlgorithmBySigAlgorithm(SBUtils.__Global.GetSigAlgorithmByOID(OID));
		}

		public TElECDSAPublicKeyCrypto(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : this(SBConstants.__Global.SB_OID_ECDSA_SHA1, Manager, CryptoProvider)
		{
		}
		
		/// <summary>
		/// Only an ECDSA algorithm identifier is accepted, and its hash algorithm becomes this
		/// object's hash algorithm.
		/// </summary>
		public override void LoadParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (AlgorithmIdentifier is TElECDSAAlgorithmIdentifier)
				this.HashAlgorithm = (((TElECDSAAlgorithmIdentifier)AlgorithmIdentifier).HashAlgorithm);
			else
				throw new EElPublicKeyCryptoError("Invalid algorithm identifier");
		}

		/// <summary>
		/// Writes this object's hash algorithm into an ECDSA algorithm identifier; any other
		/// identifier type throws.
		/// </summary>
		public override void SaveParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (AlgorithmIdentifier is TElECDSAAlgorithmIdentifier)
				(((TElECDSAAlgorithmIdentifier)AlgorithmIdentifier).HashAlgorithm) = this.HashAlgorithm;
			else
				throw new EElPublicKeyCryptoError("Invalid algorithm identifier");
		}

		/// <summary>
		/// R and S are copied out and encoded by SBDSA into a scratch buffer of SigSize bytes. The
		/// result goes into Sig only when it fits, but SigSize always becomes the encoded length,
		/// so a caller can retry; with SigSize 10 and a 70-byte encoding, nothing is copied and
		/// SigSize becomes 70.
		/// </summary>
		public void EncodeSignature(byte[] R, int RIndex, int RSize, byte[] S, int SIndex, int SSize, ref byte[] Sig, int SigIndex, ref int SigSize)
		{
			byte[] r = SBUtils.__Global.Copy(R, RIndex, RSize);
			byte[] s = SBUtils.__Global.Copy(S, SIndex, SSize);
			
			byte[] sig = null;
			SBUtils.__Global.SetLength(ref sig, SigSize);
			int sigSize = System.Convert.ToInt32(SigSize);
			
			SBDSA.__Global.EncodeSignature(r, s, ref sig, ref sigSize);
			
			if (sigSize <= SigSize)
				SBUtils.__Global.Move(sig, 0, Sig, SigIndex, (int)sigSize);
			
			SigSize = (int)sigSize;
		}

		/// <summary>
		/// The signature is decoded by SBDSA into scratch buffers of RSize and SSize bytes. R and S
		/// are copied only when both fit, and both sizes are always set to the decoded lengths, so
		/// if one part is too large neither part is copied.
		/// </summary>
		public void DecodeSignature(byte[] Sig, int SigIndex, int SigSize, ref byte[] R, int RIndex, ref int RSize, ref byte[] S, int SIndex, ref int SSize)
		{
			byte[] buf = SBUtils.__Global.Copy(Sig, SigIndex, SigSize);
			byte[] r = null;
			byte[] s = null;
			SBUtils.__Global.SetLength(ref r, RSize);
			SBUtils.__Global.SetLength(ref s, SSize);
			int rsize = System.Convert.ToInt32(RSize);
			int ssize = System.Convert.ToInt32(SSize);
			
			SBDSA.__Global.DecodeSignature(buf, ref r, ref rsize, ref s, ref ssize);
			
			if ((rsize <= RSize) && (ssize <= SSize))
			{
				SBUtils.__Global.Move(r, 0, R, RIndex, (int)rsize);
				SBUtils.__Global.Move(s, 0, S, SIndex, (int)ssize);
			}
			
			RSize = (int)rsize;
			SSize = (int)ssize;
		}
		
		/// <summary>
		/// Every instance returns the same singleton metaclass.
		/// </summary>
		public override TElPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return TElECDSAPublicKeyCrypto.MetaClass.instance;
		}
		
		/// <summary>
		/// Static helpers pass the call on to the singleton metaclass.
		/// </summary>
		protected internal static string GetDescription()
		{
			return TElECDSAPublicKeyCrypto.MetaClass.instance.GetDescription();
		}
		
		protected internal static string GetName()
		{
			return TElECDSAPublicKeyCrypto.MetaClass.instance.GetName();
		}
		
		protected internal static bool IsAlgorithmSupported(byte[] OID)
		{
			return TElECDSAPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(OID);
		}
		
		protected internal static bool IsAlgorithmSupported(int Alg)
		{
			return TElECDSAPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(Alg);
		}
		
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public class MetaClass : TElPublicKeyCrypto.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}
			
			/// <summary>
			/// Single shared metaclass, created when the type is first used and returned by
			/// Instance and GetMetaClass.
			/// </summary>
			internal static readonly TElECDSAPublicKeyCrypto.MetaClass instance = new TElECDSAPublicKeyCrypto.MetaClass();
			
			public static TElECDSAPublicKeyCrypto.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElECDSAPublicKeyCrypto);
				}
			}
			
			public override object @new()
			{
				return new TElECDSAPublicKeyCrypto();
			}
			
			public override object @new(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElECDSAPublicKeyCrypto(Manager, CryptoProvider);
			}
			
			public override object @new(int Alg, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElECDSAPublicKeyCrypto(Alg, Manager, CryptoProvider);
			}
			
			public override object @new(byte[] OID, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElECDSAPublicKeyCrypto(OID, Manager, CryptoProvider);
			}
			
			public override object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElECDSAPublicKeyCrypto(CryptoProvider);
			}
			
			public override object @new(int Alg, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElECDSAPublicKeyCrypto(Alg, CryptoProvider);
			}
			
			public override object @new(byte[] OID, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElECDSAPublicKeyCrypto(OID, CryptoProvider);
			}
			
			protected internal override string GetDescription()
			{
				return "Implements ECDSA signing functionality";
			}
			
			protected internal override string GetName()
			{
				return "ECDSA";
			}
			
			/// <summary>
			/// Eight OIDs are accepted: the recommended, specified and five fixed-hash ECDSA OIDs,
			/// plus the plain EC key OID.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				return SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA1) ||
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_RECOMMENDED) ||
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA224) ||
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA256) ||
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA384) ||
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA512) ||
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SPECIFIED) ||
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_KEY);
			}
			
			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				// Integer codes 15 through 20 and 22 are accepted; 21 and every other value are
				// not.
				return (Alg >= 15 && Alg <= 20) || Alg == 22;
			}
		}
	}
}
