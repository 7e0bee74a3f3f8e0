/*
 * Defines the error type of the SBECMath namespace and a built-in GOST 34.10-94 provider that
 * signs and verifies but does not encrypt. A caller sets key material with algorithm code 29700,
 * then runs SignInit, SignUpdate and SignFinal, or VerifyInit, VerifyUpdate and VerifyFinal, in
 * that order. Input either gathers as a ready digest in FSpool or streams into a hash function
 * built at init time from the key's digest parameter set. The final step loads P, Q, A and the
 * secret X or public Y from the key as big integers, calls TElGOSTSigner, and frees the integers
 * in a finally block. A nested metaclass acts as a singleton factory and answers capability
 * queries.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;
using SBCryptoProvBuiltIn;
using SBCryptoProvBuiltInHash;
using SBMath;

#pragma warning disable 3008, 3009
namespace SBECMath 
{
    /// <summary>
    /// Error type of the SBECMath namespace; each constructor passes its arguments unchanged to
    /// ESecureBlackboxError.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElECError : SBUtils.ESecureBlackboxError 
    {
		public EElECError(string Message) : base(Message)
		{
		}
		
		public EElECError(string Message, int Code, [DefaultParameterValue(0)]int Fake) : base(Message, Code, Fake)
		{
		}
		
		public EElECError(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)]int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
		
	}
	
}

namespace SBCryptoProvBuiltInPKI 
{
    /// <summary>
    /// Signing and verifying provider for key material with algorithm code 29700; encryption is
    /// reported as unsupported.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInGOST94PublicKeyCrypto : TElBuiltInPublicKeyCrypto 
    {
		/// <summary>
		/// Holds the input gathered while FInputIsHash is true; SignInit and VerifyInit empty it,
		/// and the final step reads all of it.
		/// </summary>
		private byte[] FSpool;
		/// <summary>
		/// Set only between an init call made with FInputIsHash false and the matching final call,
		/// which finishes and frees it.
		/// </summary>
		private SBCryptoProvBuiltInHash.TElBuiltInHashFunction FHashFunction;
		/// <summary>
		/// Copy of the signature under check, taken in VerifyInit so later changes to the caller's
		/// buffer do not affect VerifyFinal.
		/// </summary>
		private byte[] FSignature;
		/// <summary>
		/// Hash algorithm id used to build FHashFunction; both constructors and Reset set it to
		/// 28940.
		/// </summary>
		private int FHashAlgorithm;
		
		/// <summary>
		/// Reads one key property, using an empty buffer when it is absent, and loads those bytes
		/// into the given big integer.
		/// </summary>
		protected void Param_to_PLInt(byte[] PropID, ref SBMath.TLInt Res)
		{
			byte[] PropValue = KeyMaterial.GetKeyProp(PropID, SBUtils.__Global.EmptyBuffer);
			SBUtils.__Global.PointerToLInt(ref Res, PropValue);
		}
		
		protected override bool GetSupportsEncryption()
		{
			return false;
		}
		
		protected override bool GetSupportsSigning()
		{
			return true;
		}
		
		protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
		{
			// Rejects key material of any other algorithm code and keeps the key already set.
			if (Material.Algorithm != 29700)
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			}

			FKeyMaterial = Material;
		}

		protected override void WriteToOutput(byte[] Buffer, int Index, int Size)
		{
			base.WriteToOutput(Buffer, Index, Size);
		}
		
		protected override void Reset()
		{
			base.Reset();
			// After Reset the provider expects a ready digest, so no hash function is built unless
			// a caller clears FInputIsHash again.
			FInputIsHash = true;
			FHashAlgorithm = 28940;
		}
		
		public TElBuiltInGOST94PublicKeyCrypto(byte[] OID)
		{
			// The metaclass below returns false for every OID, so this constructor always ends in
			// the unsupported-algorithm error.
			if (!((MetaClass)GetMetaClass()).IsAlgorithmSupported(OID))
			{
				string ErrorFormat = "Unsupported algorithm ({0})";
                object[] ErrorArgs = new object[1];
				ErrorArgs[0] = SBUtils.__Global.OIDToStr(OID); 
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(string.Format(ErrorFormat, ErrorArgs));
			}
			FHashAlgorithm = 28940;
		}
		
		public TElBuiltInGOST94PublicKeyCrypto(int Alg)
		{
			if (!((MetaClass)GetMetaClass()).IsAlgorithmSupported(Alg))
			{
				string ErrorFormat = "Unsupported algorithm ({0})";
				object[] ErrorArgs = new object[1];
				ErrorArgs[0] = Alg;
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(string.Format(ErrorFormat, ErrorArgs));
			}
			FHashAlgorithm = 28940;
		}
		
		/// <summary>
		/// Uses code 29700, the only code the metaclass accepts, so this constructor passes the
		/// check.
		/// </summary>
		public TElBuiltInGOST94PublicKeyCrypto() : this(29700)
		{
		}
		
		public override void SignInit(bool Detached)
		{
			// Signing needs key material that holds the secret part, because SignFinal reads the X
			// property.
			if (FKeyMaterial == null)
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			}
			if (!FKeyMaterial.IsSecret)
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			}
			// Clears input left over from an earlier operation, so each signature covers only data
			// passed after this call.
			SBUtils.__Global.SetLength(ref FSpool, 0);
			if (!FInputIsHash)
			{
				SBCryptoProv.TElCPParameters HashParams = null;
				HashParams = new SBCryptoProv.TElCPParameters();
				try
				{
					// The hash uses the digest parameter set stored on the key. The parameter list
					// is freed in the finally block whether or not the hash constructor throws.
					HashParams.Add(SBCryptoProv.__Global.SB_CTXPROP_GOSTR3411_1994_PARAMSET, ((TElBuiltInGOST341094CryptoKey)FKeyMaterial).FDigestParamSet, (byte)(0));
					FHashFunction = new SBCryptoProvBuiltInHash.TElBuiltInHashFunction(FHashAlgorithm, HashParams, null);
				}
				finally
				{
					object ParamsObj = HashParams;
					SBUtils.__Global.FreeAndNil(ref ParamsObj);
					HashParams = ParamsObj as SBCryptoProv.TElCPParameters;
				}
			}
		}
		
		public override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			if (FInputIsHash)
			{
				// Appends to the spool. For example, calls with Size 20 and then 12 leave 32 bytes
				// in FSpool.
				int OldLen = FSpool != null ? FSpool.Length : 0;
				SBUtils.__Global.SetLength(ref FSpool, OldLen + Size);
				SBUtils.__Global.Move(Buffer, Index, FSpool, OldLen, Size);
			}
			else
			{
				FHashFunction.Update(Buffer, Index, Size);
			}
		}
		
		public override void SignFinal(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			int SigLen = 0;
			byte[] FData = null;
			byte[] Signature = null;
			SBUtils.__Global.SetLength(ref Signature, 0);
			// The signature is computed only once. A later call, such as the second step of a size
			// query, skips straight to handing out the stored output.
			if (!FFinished)
			{
				SBMath.TLInt P;
				SBMath.TLInt Q;
				SBMath.TLInt A;
				SBMath.TLInt X;
				if (FInputIsHash)
				{
					// FData gets a copy of the gathered bytes, so FSpool itself is not passed to
					// ChangeByteOrder or to the signer.
					SBUtils.__Global.SetLength(ref FData, FSpool != null ? FSpool.Length : 0);
                    Array Source = FSpool;
					int SourceIndex = 0;
					Array Dest = FData;
					int DestIndex = 0;
					byte[] DataBuf = FData;
                    int CopyLen = DataBuf != null ? DataBuf.Length : 0;
                    SBUtils.__Global.Move(Source, SourceIndex, Dest, DestIndex, CopyLen);
				}
				else
				{
					// Finishing gives the digest; the hash function is then freed and the field
					// left null.
					FData = FHashFunction.Finish();
                    object HashObj = FHashFunction;
                    SBUtils.__Global.FreeAndNil(ref HashObj);
					FHashFunction = HashObj as SBCryptoProvBuiltInHash.TElBuiltInHashFunction;
				}
				// Signing and verifying both pass the digest through ChangeByteOrder, so the two
				// sides see the same byte order.
				FData = SBUtils.__Global.ChangeByteOrder(FData);
				SBMath.__Global.LCreate(out P);
				SBMath.__Global.LCreate(out Q);
				SBMath.__Global.LCreate(out A);
				SBMath.__Global.LCreate(out X);
				try
				{
					Param_to_PLInt(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_P, ref P);
					Param_to_PLInt(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Q, ref Q);
					Param_to_PLInt(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_A, ref A);
					Param_to_PLInt(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_X, ref X);
					// Each integer created above is destroyed in the finally block, even if
					// reading a property or signing throws.
					Signature = SBGOST341094.TElGOSTSigner.Sign(FData, P, Q, A, X);
					SigLen = Signature != null ? Signature.Length : 0;
					WriteToOutput(Signature, 0, SigLen);
				}
				finally
				{
					SBMath.__Global.LDestroy(ref P);
					SBMath.__Global.LDestroy(ref Q);
					SBMath.__Global.LDestroy(ref A);
					SBMath.__Global.LDestroy(ref X);
				}
				FFinished = true;
			}
			// For non-stream output, a null Buffer only reports the needed length in Size.
			// Otherwise Size must cover FOutput: 64 output bytes with Size 100 copies 64 and sets
			// Size to 64, while Size 32 throws.
			if (!FOutputIsStream)
			{
				if (Buffer == null)
				{
					Size = FOutput != null ? FOutput.Length : 0;
				}
				else
				{
					if (Size >= (FOutput != null ? FOutput.Length : 0))
					{
						Size = FOutput != null ? FOutput.Length : 0;
                        SBUtils.__Global.Move(FOutput, 0, Buffer, StartIndex, Size);
					}
					else
					{
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Buffer too small");
					}
				}
			}
		}
		
		/// <summary>
		/// Verifying needs key material with the public part, because VerifyFinal reads the Y
		/// property.
		/// </summary>
		public override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			if (FKeyMaterial == null)
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			}
            if (!FKeyMaterial.IsPublic)
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			}
			SBUtils.__Global.SetLength(ref FSpool, 0);
			// Copies SigSize bytes starting at Index, so the signature must be fully known before
			// any data is passed.
			SBUtils.__Global.SetLength(ref FSignature, SigSize);
			SBUtils.__Global.Move(Signature, Index, FSignature, 0, SigSize);
			if (!FInputIsHash)
			{
				SBCryptoProv.TElCPParameters HashParams = null;
				HashParams = new SBCryptoProv.TElCPParameters();
				try
				{
					HashParams.Add(SBCryptoProv.__Global.SB_CTXPROP_GOSTR3411_1994_PARAMSET, ((TElBuiltInGOST341094CryptoKey)FKeyMaterial).FDigestParamSet, (byte)(0));
					FHashFunction = new SBCryptoProvBuiltInHash.TElBuiltInHashFunction(FHashAlgorithm, HashParams, null);
				}
				finally
				{
					object ParamsObj = HashParams;
					SBUtils.__Global.FreeAndNil(ref ParamsObj);
					HashParams = ParamsObj as SBCryptoProv.TElCPParameters;
				}
			}
		}
		
		public override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			if (FInputIsHash)
			{
				int OldLen = FSpool != null ? FSpool.Length : 0;
				SBUtils.__Global.SetLength(ref FSpool, OldLen + Size);
				SBUtils.__Global.Move(Buffer, Index, FSpool, OldLen, Size);
			}
			else
			{
				FHashFunction.Update(Buffer, Index, Size);
			}
		}
		
		/// <summary>
		/// Returns 0 when the signature matches and 1 when it does not. Call it once per
		/// VerifyInit, because in hash mode it frees the hash function.
		/// </summary>
		public override int VerifyFinal()
		{
			int VerifyResult = 0;
			byte[] FData = null;
			SBMath.TLInt P;
			SBMath.TLInt Q;
			SBMath.TLInt A;
			SBMath.TLInt Y;
			if (!FInputIsHash)
			{
				FData = FHashFunction.Finish();
                object HashObj = FHashFunction;
                SBUtils.__Global.FreeAndNil(ref HashObj);
				FHashFunction = HashObj as SBCryptoProvBuiltInHash.TElBuiltInHashFunction;
			}
			else
			{
				SBUtils.__Global.SetLength(ref FData, FSpool != null ? FSpool.Length : 0);
                Array Source = FSpool;
				int SourceIndex = 0;
				Array Dest = FData;
				int DestIndex = 0;
				byte[] SpoolBuf = FSpool;
                int CopyLen = SpoolBuf != null ? SpoolBuf.Length : 0;
                SBUtils.__Global.Move(Source, SourceIndex, Dest, DestIndex, CopyLen);
			}
			// Applies the same byte-order change as SignFinal so that the digests match.
			FData = SBUtils.__Global.ChangeByteOrder(FData);
			SBMath.__Global.LCreate(out P);
			SBMath.__Global.LCreate(out Q);
			SBMath.__Global.LCreate(out A);
			SBMath.__Global.LCreate(out Y);
			try
			{
				Param_to_PLInt(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_P, ref P);
				Param_to_PLInt(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Q, ref Q);
				Param_to_PLInt(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_A, ref A);
				Param_to_PLInt(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_1994_Y, ref Y);
				if (SBGOST341094.TElGOSTSigner.Verify(FData, FSignature, P, Q, A, Y))
				{
					VerifyResult = 0;
				}
				else
				{
					VerifyResult = 1;
				}
			}
			finally
			{
				SBMath.__Global.LDestroy(ref P);
				SBMath.__Global.LDestroy(ref Q);
				SBMath.__Global.LDestroy(ref A);
				SBMath.__Global.LDestroy(ref Y);
			}
			return VerifyResult;
		}
		
		/// <summary>
		/// Signing returns the key size in bytes; encrypting, decrypting and verifying return 0.
		/// </summary>
		public override long EstimateOutputSize(byte[] InBuffer, long InIndex, long InSize, TSBBuiltInPublicKeyOperation Operation)
		{
			int Bits = 0;
            long __Result = 0L;
			if (KeyMaterial.Algorithm != 29700)
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			}
            // Holds a byte count despite its name. For example, a 1024-bit key gives 128.
            Bits = KeyMaterial.Bits >> 3;
			if (Operation == TSBBuiltInPublicKeyOperation.pkoEncrypt)
			{
				__Result = 0L;
			}
			else if (Operation == TSBBuiltInPublicKeyOperation.pkoSignDetached)
			{
			    __Result = Bits;
			}
			else if (Operation == TSBBuiltInPublicKeyOperation.pkoSign)
			{
                __Result = Bits;
			}
			else if (Operation == TSBBuiltInPublicKeyOperation.pkoDecrypt)
			{
                __Result = 0L;
			}
			else if (Operation == TSBBuiltInPublicKeyOperation.pkoVerify)
			{
				__Result = 0L;
			}
			return __Result;

		}
		
		/// <summary>
		/// Every instance shares the one metaclass singleton, which the constructors use for their
		/// algorithm checks.
		/// </summary>
		public override TElBuiltInPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return TElBuiltInGOST94PublicKeyCrypto.MetaClass.Instance;
		}
		
		protected static string GetDescription()
		{
			return TElBuiltInGOST94PublicKeyCrypto.MetaClass.Instance.GetDescription();
		}
		
		protected static string GetName()
		{
			return TElBuiltInGOST94PublicKeyCrypto.MetaClass.Instance.GetName();
		}
		
		protected static bool IsAlgorithmSupported(byte[] OID)
		{
			return TElBuiltInGOST94PublicKeyCrypto.MetaClass.Instance.IsAlgorithmSupported(OID);
		}
		
		protected static bool IsAlgorithmSupported(int Alg)
		{
			return TElBuiltInGOST94PublicKeyCrypto.MetaClass.Instance.IsAlgorithmSupported(Alg);
		}
		
		/// <summary>
		/// Takes effect only if set before SignInit or VerifyInit, since those build the hash from
		/// it; Reset sets it back to 28940.
		/// </summary>
		public int HashAlgorithm
		{
			get
			{
				return FHashAlgorithm;
			}
			set
			{
				FHashAlgorithm = value;
			}
		}
		
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElBuiltInPublicKeyCrypto.MetaClass 
        {
			
			internal static readonly MetaClass instance = new MetaClass();
			
			protected internal MetaClass()
			{
			}

            public static MetaClass Instance { get { return instance; } }

            public override System.Type ActualType { get { return typeof(TElBuiltInGOST94PublicKeyCrypto); } }
			
			public override object @new()
			{
				return new TElBuiltInGOST94PublicKeyCrypto();
			}
			
			public override object @new(int Alg)
			{
				return new TElBuiltInGOST94PublicKeyCrypto(Alg);
			}
			
			public override object @new(byte[] OID)
			{
				return new TElBuiltInGOST94PublicKeyCrypto(OID);
			}
			
			protected internal override string GetDescription()
			{
				return "Implements GOST 34.10-94 signing functions";
			}
			
			protected internal override string GetName()
			{
				return "GOST3410_94";
			}
			
			/// <summary>
			/// No OID is accepted, so looking up this provider by OID always fails.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
			    return false;
			}
			
			/// <summary>
			/// Accepts only algorithm code 29700, the same code that SetKeyMaterial and
			/// EstimateOutputSize require.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				return Alg == 29700;
			}
		}
		
	}
}
