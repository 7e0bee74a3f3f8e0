/*
 * Signs data and verifies signatures with GOST R 34.10-2001 key material by handing the work to a
 * crypto provider context. SignInit or VerifyInit checks the key material, empties FSpool, builds
 * context parameters that carry the hash algorithm OID, and stores a provider context in FContext.
 * Each Update call, and the Final call, appends whatever output the provider returns to FSpool.
 * Both Final calls release FContext, so every run must begin with an Init call. Encryption is
 * reported as unsupported, and the nested MetaClass acts as a factory that accepts only algorithm
 * IDs 26 and 29706.
 */
using SBCryptoProv;
using SBCustomCrypto;
using SBUtils;
using System;
using System.Runtime.InteropServices;

namespace SBPublicKeyCrypto
{
    [StructLayout(LayoutKind.Auto)]
	public partial class TElGOST2001PublicKeyCrypto : TElPublicKeyCrypto
	{
		/// <summary>
		/// Collects the provider's output over the Update and Final calls of one sign or verify
		/// run; each Init empties it, and SignFinal writes it out whole.
		/// </summary>
		protected internal byte[] FSpool;

        protected internal override void AdjustContextProps(TElCPParameters Params)
		{
			base.AdjustContextProps(Params);
			// The hash OID is taken from FHashAlg, so a change to FHashAlg made before an Init
			// call decides the hash the provider context uses.
			Params.Add((byte[])SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBUtils.__Global.GetOIDByHashAlgorithm(FHashAlg), 0);
		}

        protected internal override bool GetSupportsEncryption()
		{
			bool result;

			// No encryption path exists here, and EstimateOutputSize throws for any operation
			// other than detached signing or verifying.
			result = false;
			return result;
		}

        protected internal override bool GetSupportsSigning()
		{
			bool result;
			result = true;
			return result;
		}

        protected internal override void SetKeyMaterial(TElPublicKeyMaterial Material)
		{
			// While an operation is in progress the call is silently ignored, so the key cannot be
			// swapped in the middle of a run.
			if (FBusy)
			{
				return;
			}

			// Only GOST 2001 key material is accepted, because the Init methods pass its FKey
			// straight to the provider.
			if (!(Material is TElGOST2001KeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Invalid key material type");
			}
			FKeyMaterial = Material;
		}

        protected internal override void SignInit(bool Detached)
		{
			TElCPParameters CryptoParams;

			if (FKeyMaterial == null)
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}

			// Signing needs the private part of the key, so material that holds only a public key
			// is rejected.
			if (!FKeyMaterial.SecretKey)
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}

			// Emptying the spool keeps output left over from an earlier run out of this signature.
			SBUtils.__Global.SetLength(ref FSpool, 0);

			CryptoParams = new TElCPParameters();
			try
			{
				AdjustContextProps(CryptoParams);
				TSBPublicKeyOperation Op;
				if (Detached)
				{
					Op = TSBPublicKeyOperation.pkoSignDetached;
				}
				else
				{
					Op = TSBPublicKeyOperation.pkoSign;
				}
				// The provider is chosen from the operation and algorithm 29706 together with the
				// parameters, and the context it returns is required by every later Update and
				// Final call.
				FContext = GetSuitableCryptoProvider(Op, 29706, CryptoParams).SignInit(29706, FKeyMaterial.FKey, Detached, CryptoParams, null, null);
			}
			finally
			{
				// FreeAndNil takes a ref object, so the parameters go through a temporary variable
				// and the cast back leaves CryptoParams null; this runs even if SignInit throws.
				object tmp_CryptoParams = CryptoParams;
				SBUtils.__Global.FreeAndNil(ref tmp_CryptoParams);
				CryptoParams = tmp_CryptoParams as TElCPParameters;
			}
		}

        protected internal override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			int OutSize;
			int OutLen;
			byte[] OutBuffer = null;

			TElCustomCryptoProvider Prov;

			Prov = FContext.CryptoProvider;
			OutLen = 0;
			// The first call passes a null buffer with OutLen 0 to get the needed output length in
			// OutLen. The spool then grows by that much, and the second call writes at its old
			// end. For example, with 10 spooled bytes and a reported 4, the spool becomes 14 bytes
			// and output starts at offset 10.
			Prov.SignUpdate(FContext, Buffer, Index, Size, ref OutBuffer, 0, ref OutLen, null, null, null);
			OutSize = (FSpool != null ? FSpool.Length : 0);
			SBUtils.__Global.SetLength(ref FSpool, OutSize + OutLen);
			Prov.SignUpdate(FContext, Buffer, Index, Size, ref FSpool, OutSize, ref OutLen, null, null, null);
			// Trims the spool to what the provider actually wrote, which can be less than the size
			// it reported.
			SBUtils.__Global.SetLength(ref FSpool, OutSize + OutLen);
		}

        protected internal override void SignFinal()
		{
			int OutSize;
			int OutLen;
			byte[] OutBuffer = null;

			TElCustomCryptoProvider Prov;

			Prov = FContext.CryptoProvider;
			OutLen = 0;
			Prov.SignFinal(FContext, ref OutBuffer, 0, ref OutLen, null, null, null);
			OutSize = (FSpool != null ? FSpool.Length : 0);
			SBUtils.__Global.SetLength(ref FSpool, OutSize + OutLen);
			// The final output goes through the same size-query-then-write steps as SignUpdate
			// before the whole spool is written out.
			Prov.SignFinal(FContext, ref FSpool, OutSize, ref OutLen, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, OutSize + OutLen);
			WriteToOutput(FSpool, 0, (FSpool != null ? FSpool.Length : 0));
			// Once the context is released, another SignInit is needed before any further signing.
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}

        protected internal override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			TElCPParameters CryptoParams;

			if (FKeyMaterial == null)
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}

			// Verifying needs only the public part of the key; the signature itself is handed to
			// the provider here, not at VerifyFinal.
			if (!FKeyMaterial.PublicKey)
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}

			SBUtils.__Global.SetLength(ref FSpool, 0);

			CryptoParams = new TElCPParameters();
			try
			{
				AdjustContextProps(CryptoParams);
				TSBPublicKeyOperation Op;
				if (Detached)
				{
					Op = TSBPublicKeyOperation.pkoVerifyDetached;
				}
				else
				{
					Op = TSBPublicKeyOperation.pkoVerify;
				}
				// A failure here leaves FContext unchanged, and the parameters are still freed in
				// the finally block.
				FContext = GetSuitableCryptoProvider(Op, 29706, CryptoParams).VerifyInit(29706, FKeyMaterial.FKey, Signature, Index, SigSize, CryptoParams, null, null);
			}
			finally
			{
				object tmp_CryptoParams = CryptoParams;
				SBUtils.__Global.FreeAndNil(ref tmp_CryptoParams);
				CryptoParams = tmp_CryptoParams as TElCPParameters;
			}
		}

        protected internal override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			int OutSize;
			int OutLen;
			byte[] OutBuffer = null;

			TElCustomCryptoProvider Prov;

			Prov = FContext.CryptoProvider;
			OutLen = 0;
			// Uses the same two-call pattern as SignUpdate, so FSpool collects any bytes the
			// provider returns while verifying.
			Prov.VerifyUpdate(FContext, Buffer, Index, Size, ref OutBuffer, 0, ref OutLen, null, null, null);
			OutSize = (FSpool != null ? FSpool.Length : 0);
			SBUtils.__Global.SetLength(ref FSpool, OutSize + OutLen);
			Prov.VerifyUpdate(FContext, Buffer, Index, Size, ref FSpool, OutSize, ref OutLen, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, OutSize + OutLen);
		}

        protected internal override TSBPublicKeyVerificationResult VerifyFinal()
		{
			TSBPublicKeyVerificationResult result;
			int OutSize;
			int OutLen;
			byte[] OutBuffer = null;

			TElCustomCryptoProvider Prov;
			int Res;

			Prov = FContext.CryptoProvider;
			OutLen = 0;
			Prov.VerifyFinal(FContext, ref OutBuffer, 0, ref OutLen, null, null, null);
			OutSize = (FSpool != null ? FSpool.Length : 0);
			SBUtils.__Global.SetLength(ref FSpool, OutSize + OutLen);
			// The integer returned by the second call, not the spooled bytes, decides the
			// verification result.
			Res = Prov.VerifyFinal(FContext, ref FSpool, OutSize, ref OutLen, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, OutSize + OutLen);

			// Provider code 0 means success, 1 an invalid signature and 2 a missing key; any other
			// value, negative ones included, maps to a general failure.
			switch (Res)
			{
				case 0:
					result = TSBPublicKeyVerificationResult.pkvrSuccess;
					break;
				case 1:
					result = TSBPublicKeyVerificationResult.pkvrInvalidSignature;
					break;
				case 2:
					result = TSBPublicKeyVerificationResult.pkvrKeyNotFound;
					break;
				default:
					result = TSBPublicKeyVerificationResult.pkvrFailure;
					break;
			}

			// Released only after the result is mapped, so a new VerifyInit is needed for the next
			// verification.
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);

			return result;
		}

        protected internal override int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, TSBPublicKeyOperation Operation)
		{
			int result;
			// Looks at the public KeyMaterial property, so a call made before key material is set
			// throws.
			if (!(KeyMaterial is TElGOST2001KeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			
			if (Operation == TSBPublicKeyOperation.pkoSignDetached)
			{
				// A detached signature is estimated at a fixed 64 bytes whatever the input size;
				// verifying produces no output.
				result = 64;
			}
			else if (Operation == TSBPublicKeyOperation.pkoVerify)
			{
				result = 0;
			}
			else
			{
				// Attached signing, encryption and decryption all end here.
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}

			return result;
		}

		/// <summary>
		/// Reinitializes the object.
		/// </summary>
		protected internal void Reset()
		{
			// Input is taken as an already computed hash, both encodings are binary, and the hash
			// algorithm gets the same default the constructors set.
			FInputIsHash = true;
			FInputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FOutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FHashAlg = 28940;
		}

        /// <summary>
        /// This method releases the unmanaged resources allocated by this object and optionally releases the managed resources.
        /// </summary>
        /// <param name="Disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool Disposing)
		{
			base.Dispose(Disposing);
		}

		public TElGOST2001PublicKeyCrypto(byte[] OID, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
			// The OID is turned into an algorithm number by the metaclass, and anything other than
			// 26 or 29706 is rejected before any state is set.
			if (!(GetMetaClass() as TElGOST2001PublicKeyCrypto.MetaClass).IsAlgorithmSupported(OID))
			{
				throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
			}

			// This default is what AdjustContextProps turns into the hash OID for every later
			// context.
			FHashAlg = 28940;
		}

		public TElGOST2001PublicKeyCrypto(int Alg, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
			if (!(GetMetaClass() as TElGOST2001PublicKeyCrypto.MetaClass).IsAlgorithmSupported(Alg))
			{
				throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
			}

			FHashAlg = 28940;
		}

		/// <summary>
		/// Constructors without an algorithm argument fall back to algorithm 26, which passes the
		/// support check.
		/// </summary>
		public TElGOST2001PublicKeyCrypto(TElCustomCryptoProvider CryptoProvider) : this(26, CryptoProvider)
		{
		}

		public TElGOST2001PublicKeyCrypto(byte[] OID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(Manager, CryptoProvider)
		{
			if (!(GetMetaClass() as TElGOST2001PublicKeyCrypto.MetaClass).IsAlgorithmSupported(OID))
			{
				throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
			}

			FHashAlg = 28940;
		}

		public TElGOST2001PublicKeyCrypto(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(Manager, CryptoProvider)
		{
			if (!(GetMetaClass() as TElGOST2001PublicKeyCrypto.MetaClass).IsAlgorithmSupported(Alg))
			{
				throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
			}

			FHashAlg = 28940;
		}

		public TElGOST2001PublicKeyCrypto(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : this(26, Manager, CryptoProvider)
		{
		}

		public override TElPublicKeyCrypto.MetaClass GetMetaClass()
		{
			// Returns a single shared instance, and the constructors use it to check the requested
			// algorithm.
			return TElGOST2001PublicKeyCrypto.MetaClass.instance;
		}
			
		/// <summary>
		/// These static helpers just forward to the shared metaclass instance, so they give the
		/// same answers as its overrides.
		/// </summary>
		protected internal static string GetDescription()
		{
			return TElGOST2001PublicKeyCrypto.MetaClass.instance.GetDescription();
		}

		protected internal static string GetName()
		{
			return TElGOST2001PublicKeyCrypto.MetaClass.instance.GetName();
		}

		protected internal static bool IsAlgorithmSupported(byte[] OID)
		{
			return TElGOST2001PublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(OID);
		}

		protected internal static bool IsAlgorithmSupported(int Alg)
		{
			return TElGOST2001PublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(Alg);
		}
		
		[StructLayout(LayoutKind.Auto)]
		public class MetaClass : TElPublicKeyCrypto.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}
			
			public new static TElGOST2001PublicKeyCrypto.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			/// <summary>
			/// Created once when the class is first used and shared by GetMetaClass and the static
			/// helpers.
			/// </summary>
			internal static new readonly TElGOST2001PublicKeyCrypto.MetaClass instance = new TElGOST2001PublicKeyCrypto.MetaClass();

			public override Type ActualType
			{
				get
				{
					return typeof(TElGOST2001PublicKeyCrypto);
				}
			}
			
			public override Object @new()
			{
				return new TElGOST2001PublicKeyCrypto();
			}
			
			public override Object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElGOST2001PublicKeyCrypto(Manager, CryptoProvider);
			}

			public override Object @new(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElGOST2001PublicKeyCrypto(Alg, Manager, CryptoProvider);
			}

			public override Object @new(byte[] OID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElGOST2001PublicKeyCrypto(OID, Manager, CryptoProvider);
			}

			public override Object @new(TElCustomCryptoProvider CryptoProvider)
			{
				return new TElGOST2001PublicKeyCrypto(CryptoProvider);
			}

			public override Object @new(int Alg, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElGOST2001PublicKeyCrypto(Alg, CryptoProvider);
			}

			public override Object @new(byte[] OID, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElGOST2001PublicKeyCrypto(OID, CryptoProvider);
			}

			protected internal override string GetDescription()
			{
				return "Implements GOST 34.10-2001 digital signature operations.";
			}

			protected internal override string GetName()
			{
				return ("GOST R 34.10-2001");
			}

			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				// Looks up the algorithm number for the OID and checks it against the integer
				// list, so an OID passes only if its lookup result is 26 or 29706.
				return IsAlgorithmSupported(SBUtils.__Global.GetAlgorithmByOID(OID, false));
			}

			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				switch (Alg)
				{
					// Both IDs are accepted; 29706 is also the ID passed to the provider lookup in
					// both Init methods.
					case 26:
					case 29706:
						return true;
					default:
						return false;
				}
			}
		}
	}
}
