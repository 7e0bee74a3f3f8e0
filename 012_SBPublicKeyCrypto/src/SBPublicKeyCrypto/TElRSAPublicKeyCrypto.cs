/*
 * Implements RSA signing, verification, encryption and decryption by handing the work to a crypto
 * provider, with a choice of PKCS#1, PSS, OAEP or SSL3-style handling. Settings such as the crypto
 * type, salt size, label and MGF are cached in fields. Each setter does nothing while FBusy is
 * set; otherwise it also pushes the value into the live provider context, and some getters read
 * the value back from that context. Every operation runs Init, then Update, then Final. Init
 * checks the key and the capability flags, builds parameters through AdjustContextProps and opens
 * a context; Update and Final collect output in FSpool, and Final writes it out and releases the
 * context.
 */
using System;
using System.Runtime.InteropServices;

using SBConstants;
using SBUtils;
using SBCryptoProv;
using SBCryptoProvUtils;
using SBAlgorithmIdentifier;

namespace SBPublicKeyCrypto
{


	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElRSAPublicKeyCrypto : TElPublicKeyCrypto 
	{
		/// <summary>
		/// OID this instance was built for, either the one passed in or one looked up from an
		/// algorithm number.
		/// </summary>
		protected internal byte[] FOID;
		/// <summary>
		/// Capability flags derived from the crypto type; the Init methods throw "Unsupported
		/// operation" when the needed flag is false.
		/// </summary>
		protected internal bool FSupportsEncryption;
		protected internal bool FSupportsSigning;
		/// <summary>
		/// Padding style sent to the provider; PSS turns encryption off and OAEP turns signing off.
		/// </summary>
		protected internal TSBRSAPublicKeyCryptoType FCryptoType;
		protected internal bool FUseAlgorithmPrefix;
		/// <summary>
		/// Output buffer for the current operation, emptied at each Init and grown by every Update
		/// and Final call.
		/// </summary>
		protected internal byte[] FSpool;
		protected internal byte[] FHashFuncOID;
		/// <summary>
		/// Optional PSS/OAEP settings; zero or an empty label means the value is not sent, so the
		/// provider's own default applies.
		/// </summary>
		protected internal int FSaltSize;
		protected internal int FTrailerField;
		protected internal int FMGFAlgorithm;
		protected internal string FStrLabel;
		/// <summary>
		/// Builds the parameter list used at each Init from the cached fields, after the base class
		/// adds its own entries. The prefix flag and hash-function OID are always added. SSL3 sends
		/// only its fixed hash OID and no scheme; every other type sends the OID of FHashAlg plus
		/// its padding scheme. Optional OAEP/PSS values are added only when set, e.g. a salt size
		/// of 0 adds no salt entry.
		/// </summary>
		protected internal override void	AdjustContextProps(TElCPParameters Params)
		{
			base.AdjustContextProps(Params);
			Params.Add(SBCryptoProv.__Global.SB_CTXPROP_USE_ALGORITHM_PREFIX, SBCryptoProvUtils.__Global.GetBufferFromBool(FUseAlgorithmPrefix), 0);
			Params.Add(SBCryptoProv.__Global.SB_CTXPROP_HASH_FUNC_OID, FHashFuncOID, 0);
			switch (FCryptoType)
			{
				case TSBRSAPublicKeyCryptoType.rsapktSSL3:
					Params.Add(SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBConstants.__Global.SB_OID_SSL3, 0);
					break;
				default:
					Params.Add(SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBUtils.__Global.GetOIDByHashAlgorithm(FHashAlg), 0);
					switch (FCryptoType)
					{
						case TSBRSAPublicKeyCryptoType.rsapktOAEP:
							Params.Add(SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME, __Global.SB_ALGSCHEME_OAEP, 0);
							// A null or empty label is left out instead of being sent as an empty
							// byte string.
							if (!string.IsNullOrEmpty(FStrLabel))
							{
								Params.Add(SBCryptoProv.__Global.SB_CTXPROP_STR_LABEL, SBUtils.__Global.BytesOfString(FStrLabel), 0);
							}
							if (FMGFAlgorithm != 0)
							{
								Params.Add(SBCryptoProv.__Global.SB_CTXPROP_MGF_ALGORITHM, SBUtils.__Global.GetOIDByAlgorithm(FMGFAlgorithm), 0);
							}
							break;
						case TSBRSAPublicKeyCryptoType.rsapktPSS:
							Params.Add(SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME, __Global.SB_ALGSCHEME_PSS, 0);
							// PSS extras are added one by one, so a caller can set only the salt
							// size and leave the trailer field and MGF to the provider.
							if (FSaltSize != 0)
							{
								Params.Add(SBCryptoProv.__Global.SB_CTXPROP_SALT_SIZE, SBCryptoProvUtils.__Global.GetBufferFromInteger(FSaltSize), 0);
							}
							if (FTrailerField != 0)
							{
								Params.Add(SBCryptoProv.__Global.SB_CTXPROP_TRAILER_FIELD, SBCryptoProvUtils.__Global.GetBufferFromInteger(FTrailerField), 0);
							}
							if (FMGFAlgorithm != 0)
							{
								Params.Add(SBCryptoProv.__Global.SB_CTXPROP_MGF_ALGORITHM, SBUtils.__Global.GetOIDByAlgorithm(FMGFAlgorithm), 0);
							}
							break;
						case TSBRSAPublicKeyCryptoType.rsapktPKCS1:
							Params.Add(SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME, __Global.SB_ALGSCHEME_PKCS1, 0);
							break;
					}
					break;
			}
		}
		protected internal override bool GetSupportsEncryption()
		{
			return FSupportsEncryption;
		}
		protected internal override bool GetSupportsSigning()
		{
			return FSupportsSigning;
		}
		/// <summary>
		/// Ignored while an operation runs. Otherwise only RSA key material is accepted. Whether it
		/// holds a public or a secret part is checked later, by each Init.
		/// </summary>
		protected internal override void SetKeyMaterial(TElPublicKeyMaterial Material)
		{
			if (FBusy)
			{
				return;
			}
			if (!(Material is TElRSAKeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			FKeyMaterial = Material;
		}
		/// <summary>
		/// Both flags are first set to true and then one is cleared, so switching from PSS to PKCS1
		/// restores encryption. When a context is already open, the new scheme is written into it
		/// too. SSL3 writes its hash OID instead and adds no scheme entry.
		/// </summary>
		protected internal void SetCryptoType(TSBRSAPublicKeyCryptoType Value)
		{
			if (FBusy)
			{
				return;
			}
			FCryptoType = Value;
			FSupportsEncryption = true;
			FSupportsSigning = true;
			if (Value == TSBRSAPublicKeyCryptoType.rsapktPSS)
			{
				FSupportsEncryption = false;
			}
			else if (Value == TSBRSAPublicKeyCryptoType.rsapktOAEP)
			{
				FSupportsSigning = false;
			}
			else if (Value == TSBRSAPublicKeyCryptoType.rsapktSSL3 && FContext != null)
			{
				FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBConstants.__Global.SB_OID_SSL3);
			}
			if (FContext != null)
			{
				switch (FCryptoType)
				{
					case TSBRSAPublicKeyCryptoType.rsapktOAEP:
						FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME, __Global.SB_ALGSCHEME_OAEP);
						break;
					case TSBRSAPublicKeyCryptoType.rsapktPSS:
						FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME, __Global.SB_ALGSCHEME_PSS);
						break;
					case TSBRSAPublicKeyCryptoType.rsapktPKCS1:
						FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_ALGORITHM_SCHEME, __Global.SB_ALGSCHEME_PKCS1);
						break;
				}
			}
		}
		/// <summary>
		/// Caches the flag and mirrors it into an open context as a boolean buffer.
		/// </summary>
		protected internal void SetUseAlgorithmPrefix(bool Value)
		{
			if (FBusy)
			{
				return;
			}
			FUseAlgorithmPrefix = Value;
			if (FContext != null)
			{
				FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_USE_ALGORITHM_PREFIX, SBCryptoProvUtils.__Global.GetBufferFromBool(Value));
			}
		}
		/// <summary>
		/// Keeps a private copy, so later changes to the caller's array do not alter the cached
		/// OID.
		/// </summary>
		protected internal void SetHashFuncOID(byte[] Value)
		{
			if (FBusy)
			{
				return;
			}
			FHashFuncOID = SBUtils.__Global.CloneBuffer(Value);
			if (FContext != null)
			{
				FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_HASH_FUNC_OID, Value);
			}
		}
		/// <summary>
		/// While not busy and a context exists, re-reads the salt size from the context and
		/// refreshes the cache. An absent property reads as the default 0. While busy, the cached
		/// value is returned as it is.
		/// </summary>
		protected internal int GetSaltSize()
		{
			int result = FSaltSize;
			if (FBusy)
			{
				return result;
			}
			if (FContext != null)
			{
				FSaltSize = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FContext.GetContextProp(SBCryptoProv.__Global.SB_CTXPROP_SALT_SIZE, null), 0);
				result = FSaltSize;
			}
			return result;
		}
		/// <summary>
		/// Caches the salt size and, when a context exists, writes it into that context as an
		/// integer buffer.
		/// </summary>
		protected internal void SetSaltSize(int Value)
		{
			if (FBusy)
			{
				return;
			}
			FSaltSize = Value;
			if (FContext != null)
			{
				FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_SALT_SIZE, SBCryptoProvUtils.__Global.GetBufferFromInteger(FSaltSize));
			}
		}
		/// <summary>
		/// Works the same way as GetSaltSize: the label bytes stored in the context replace the
		/// cached string when a context exists.
		/// </summary>
		protected internal string GetStrLabel()
		{
			string result = FStrLabel;
			if (FBusy)
			{
				return result;
			}
			if (FContext != null)
			{
				FStrLabel = SBUtils.__Global.StringOfBytes(FContext.GetContextProp(SBCryptoProv.__Global.SB_CTXPROP_STR_LABEL, null));
				result = FStrLabel;
			}
			return result;
		}
		/// <summary>
		/// Caches the label and, when a context exists, writes its bytes into that context.
		/// </summary>
		protected internal void SetStrLabel(string Value)
		{
			if (FBusy)
			{
				return;
			}
			FStrLabel = Value;
			if (FContext != null)
			{
				FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_STR_LABEL, SBUtils.__Global.BytesOfString(FStrLabel));
			}
		}
		/// <summary>
		/// Refreshes the trailer field from the context when not busy, reading 0 if the property is
		/// absent.
		/// </summary>
		protected internal int GetTrailerField()
		{
			int result = FTrailerField;
			if (FBusy)
			{
				return result;
			}
			if (FContext != null)
			{
				FTrailerField = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FContext.GetContextProp(SBCryptoProv.__Global.SB_CTXPROP_TRAILER_FIELD, null), 0);
				result = FTrailerField;
			}
			return result;
		}
		/// <summary>
		/// Caches the trailer field and, when a context exists, writes it into that context as an
		/// integer buffer.
		/// </summary>
		protected internal void SetTrailerField(int Value)
		{
			if (FBusy)
			{
				return;
			}
			FTrailerField = Value;
			if (FContext != null)
			{
				FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_TRAILER_FIELD, SBCryptoProvUtils.__Global.GetBufferFromInteger(FTrailerField));
			}
		}
		/// <summary>
		/// Turns the MGF OID stored in the context back into an algorithm number before caching it.
		/// </summary>
		protected internal int GetMGFAlgorithm()
		{
			int result = FMGFAlgorithm;
			if (FBusy)
			{
				return result;
			}
			if (FContext != null)
			{
				FMGFAlgorithm = SBUtils.__Global.GetAlgorithmByOID(FContext.GetContextProp(SBCryptoProv.__Global.SB_CTXPROP_MGF_ALGORITHM, null), false);
				result = FMGFAlgorithm;
			}
			return result;
		}
		/// <summary>
		/// Caches the MGF algorithm and, when a context exists, writes its OID into that context.
		/// </summary>
		protected internal void SetMGFAlgorithm(int Value)
		{
			if (FBusy)
			{
				return;
			}
			FMGFAlgorithm = Value;
			if (FContext != null)
			{
				FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_MGF_ALGORITHM, SBUtils.__Global.GetOIDByAlgorithm(FMGFAlgorithm));
			}
		}
		/// <summary>
		/// Signing needs the signing flag, RSA key material with a secret part, and detached mode;
		/// each missing condition throws before any provider is touched. A context is then opened
		/// with the parameters from AdjustContextProps.
		/// </summary>
		protected internal override void SignInit(bool Detached)
		{
			if (!FSupportsSigning)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (!(FKeyMaterial is TElRSAKeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			if (!FKeyMaterial.SecretKey)
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			if (!Detached)
			{
				throw new EElPublicKeyCryptoError("Only detached signatures are supported");
			}
			// Empties the spool so that output left from an earlier operation does not lead this
			// one.
			SBUtils.__Global.SetLength(ref FSpool, 0);
			TElCPParameters Parameters = new TElCPParameters();
			try
			{
				AdjustContextProps(Parameters);
				FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoSignDetached, 29697, Parameters).SignInit(29697, ((TElRSAKeyMaterial)FKeyMaterial).FKey, Detached, Parameters, null, null);
			}
			finally
			{
				object tempObj = Parameters;
				SBUtils.__Global.FreeAndNil(ref  tempObj);
				Parameters = tempObj as TElCPParameters;
			}
		}
		/// <summary>
		/// Two-call pattern. The first call, with a null buffer, asks how many bytes this chunk may
		/// produce. The spool is grown by that many bytes, and the second call writes at the old
		/// end. Example: a spool of 10 bytes and an estimate of 5 gives 15 bytes, with writing
		/// starting at index 10.
		/// </summary>
		protected internal override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			int PrevLen = 0;
			byte[] Dummy = null;
			TElCustomCryptoProvider CPMethods = FContext.CryptoProvider;
			PrevLen = 0;
			CPMethods.SignUpdate(FContext, Buffer, Index, Size, ref Dummy, 0, ref PrevLen, null, null, null);
			int InIndex = (FSpool != null) ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, InIndex + PrevLen);
			CPMethods.SignUpdate(FContext, Buffer, Index, Size, ref FSpool, InIndex, ref PrevLen, null, null, null);
			// Trims the spool to the count the provider really wrote, which can be smaller than
			// the estimate.
			SBUtils.__Global.SetLength(ref FSpool, InIndex + PrevLen);
		}
		/// <summary>
		/// Uses the same size-then-write pattern for the final block, then writes the whole spool,
		/// from updates and final together, in one output call. The context is released afterwards,
		/// so a new SignInit is needed before signing again.
		/// </summary>
		protected internal override void SignFinal()
		{
			TElCustomCryptoProvider CPMethods;
			SBUtils.TSBProgressFunc ProgressFn;
			int OutIndex = 0;
			byte[] Dummy = null;
			if (FWorkingThread != null)
			{
				ProgressFn = ((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).ProgressHandler;
			}
			else
			{
				ProgressFn = null;
			}
			CPMethods = FContext.CryptoProvider;
			OutIndex = 0;
			CPMethods.SignFinal(FContext, ref Dummy, 0, ref OutIndex, null, null, null);
			int Offset = (FSpool != null) ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, Offset + OutIndex);
			CPMethods.SignFinal(FContext, ref FSpool, Offset, ref OutIndex, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, Offset + OutIndex);
			WriteToOutput(FSpool, 0, Offset + OutIndex);
			CPMethods.ReleaseCryptoContext(ref FContext);
		}
		/// <summary>
		/// Encryption needs only RSA key material and the encryption flag; no secret part is
		/// required.
		/// </summary>
		protected internal override void EncryptInit()
		{
			if (!(FKeyMaterial is TElRSAKeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			if (!FSupportsEncryption)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			SBUtils.__Global.SetLength(ref FSpool, 0);
			TElCPParameters Parameters = new TElCPParameters();
			try
			{
				AdjustContextProps(Parameters);
				// The context is opened for encryption with the RSA key and the parameters built
				// above.
				FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoEncrypt, 29697, Parameters).EncryptInit(29697, 0, ((TElRSAKeyMaterial)FKeyMaterial).FKey, Parameters, null, null);
			}
			finally
			{
				object tempObj = Parameters;
				SBUtils.__Global.FreeAndNil(ref  tempObj);
				Parameters = tempObj as TElCPParameters;
			}
		}
		/// <summary>
		/// Same grow, write and trim steps as SignUpdate, but through the provider's encryption
		/// entry point.
		/// </summary>
		protected internal override void EncryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int PrevLen = 0;
			byte[] Dummy = null;
			TElCustomCryptoProvider CPMethods = FContext.CryptoProvider;
			PrevLen = 0;
			CPMethods.EncryptUpdate(FContext, Buffer, Index, Size, ref Dummy, 0, ref PrevLen, null, null, null);
			int InIndex = (FSpool != null) ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, InIndex + PrevLen);
			CPMethods.EncryptUpdate(FContext, Buffer, Index, Size, ref FSpool, InIndex, ref PrevLen, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, InIndex + PrevLen);
		}
		/// <summary>
		/// Appends the last encrypted bytes, emits the whole spool and releases the context.
		/// </summary>
		protected internal override void EncryptFinal()
		{
			TElCustomCryptoProvider CPMethods;
			SBUtils.TSBProgressFunc ProgressFn;
			int OutIndex = 0;
			byte[] Dummy = null;
			if (FWorkingThread != null)
			{
				ProgressFn = ((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).ProgressHandler;
			}
			else
			{
				ProgressFn = null;
			}
			CPMethods = FContext.CryptoProvider;
			OutIndex = 0;
			CPMethods.EncryptFinal(FContext, ref Dummy, 0, ref OutIndex, null, null, null);
			int Offset = (FSpool != null) ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, Offset + OutIndex);
			CPMethods.EncryptFinal(FContext, ref FSpool, Offset, ref OutIndex, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, Offset + OutIndex);
			WriteToOutput(FSpool, 0, Offset + OutIndex);
			CPMethods.ReleaseCryptoContext(ref FContext);
		}
		/// <summary>
		/// Decryption needs the encryption flag and RSA key material that holds a secret part.
		/// </summary>
		protected internal override void DecryptInit()
		{
			if (!FSupportsEncryption)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			if (!(FKeyMaterial is TElRSAKeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			if (!FKeyMaterial.SecretKey)
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			SBUtils.__Global.SetLength(ref FSpool, 0);
			TElCPParameters Parameters = new TElCPParameters();
			try
			{
				AdjustContextProps(Parameters);
				FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoDecrypt, 29697, Parameters).DecryptInit(29697, 0, ((TElRSAKeyMaterial)FKeyMaterial).FKey, Parameters, null, null);
			}
			finally
			{
				object tempObj = Parameters;
				SBUtils.__Global.FreeAndNil(ref  tempObj);
				Parameters = tempObj as TElCPParameters;
			}
		}
		/// <summary>
		/// Same grow, write and trim steps as SignUpdate, through the decryption entry point.
		/// </summary>
		protected internal override void DecryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int PrevLen = 0;
			byte[] Dummy = null;
			TElCustomCryptoProvider CPMethods = FContext.CryptoProvider;
			PrevLen = 0;
			CPMethods.DecryptUpdate(FContext, Buffer, Index, Size, ref Dummy, 0, ref PrevLen, null, null, null);
			int InIndex = (FSpool != null) ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, InIndex + PrevLen);
			CPMethods.DecryptUpdate(FContext, Buffer, Index, Size, ref FSpool, InIndex, ref PrevLen, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, InIndex + PrevLen);
		}
		/// <summary>
		/// Appends the remaining plaintext, writes the full spool to output, then releases the
		/// context.
		/// </summary>
		protected internal override void DecryptFinal()
		{
			TElCustomCryptoProvider CPMethods;
			SBUtils.TSBProgressFunc ProgressFn;
			int OutIndex = 0;
			byte[] Dummy = null;
			if (FWorkingThread != null)
			{
				ProgressFn = ((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).ProgressHandler;
			}
			else
			{
				ProgressFn = null;
			}
			CPMethods = FContext.CryptoProvider;
			OutIndex = 0;
			CPMethods.DecryptFinal(FContext, ref Dummy, 0, ref OutIndex, null, null, null);
			int Offset = (FSpool != null) ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, Offset + OutIndex);
			CPMethods.DecryptFinal(FContext, ref FSpool, Offset, ref OutIndex, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, Offset + OutIndex);
			WriteToOutput(FSpool, 0, Offset + OutIndex);
			CPMethods.ReleaseCryptoContext(ref FContext);
		}
		/// <summary>
		/// Verification needs RSA key material with a public part and the signing flag. The
		/// signature is given to the provider here, at Init, and Update only feeds the signed data.
		/// </summary>
		protected internal override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			if (!(FKeyMaterial is TElRSAKeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			if (!FKeyMaterial.PublicKey)
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			if (!FSupportsSigning)
			{
				throw new EElPublicKeyCryptoError("Unsupported operation");
			}
			SBUtils.__Global.SetLength(ref FSpool, 0);
			TElCPParameters Parameters = new TElCPParameters();
			try
			{
				AdjustContextProps(Parameters);
				FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoVerifyDetached, 29697, Parameters).VerifyInit(29697, ((TElRSAKeyMaterial)FKeyMaterial).FKey, Signature, Index, SigSize, Parameters, null, null);
			}
			finally
			{
				object tempObj = Parameters;
				SBUtils.__Global.FreeAndNil(ref  tempObj);
				Parameters = tempObj as TElCPParameters;
			}
		}
		/// <summary>
		/// Feeds signed data through the same two-call pattern; any bytes the provider returns are
		/// kept in the spool.
		/// </summary>
		protected internal override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			int PrevLen = 0;
			byte[] Dummy = null;
			TElCustomCryptoProvider CPMethods = FContext.CryptoProvider;
			PrevLen = 0;
			CPMethods.VerifyUpdate(FContext, Buffer, Index, Size, ref Dummy, 0, ref PrevLen, null, null, null);
			int InIndex = (FSpool != null) ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, InIndex + PrevLen);
			CPMethods.VerifyUpdate(FContext, Buffer, Index, Size, ref FSpool, InIndex, ref PrevLen, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, InIndex + PrevLen);
		}
		/// <summary>
		/// Queries and reserves the final output size like the other Final methods, then turns the
		/// provider's integer result into a verification result and releases the context.
		/// </summary>
		protected internal override TSBPublicKeyVerificationResult VerifyFinal()
		{
			TSBPublicKeyVerificationResult result = default(TSBPublicKeyVerificationResult);
			TElCustomCryptoProvider CPMethods;
			SBUtils.TSBProgressFunc ProgressFn;
			int OutIndex = 0;
			byte[] Dummy = null;
			int InIndex = 0;
			int Res = 0;
			if (FWorkingThread != null)
			{
				ProgressFn = ((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).ProgressHandler;
			}
			else
			{
				ProgressFn = null;
			}
			CPMethods = FContext.CryptoProvider;
			OutIndex = 0;
			CPMethods.VerifyFinal(FContext, ref Dummy, 0, ref OutIndex, null, null, null);
			InIndex = (FSpool != null) ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, InIndex + OutIndex);
			Res = CPMethods.VerifyFinal(FContext, ref FSpool, InIndex, ref OutIndex, null, null, null);
			// 0 means success, 1 a bad signature and 2 a missing key; any other code becomes a
			// general failure.
			switch (Res)
			{
				case 0:
					{
						result = TSBPublicKeyVerificationResult.pkvrSuccess;
					}
					break;
				case 1:
					{
						result = TSBPublicKeyVerificationResult.pkvrInvalidSignature;
					}
					break;
				case 2:
					{
						result = TSBPublicKeyVerificationResult.pkvrKeyNotFound;
					}
					break;
				default:
					{
						result = TSBPublicKeyVerificationResult.pkvrFailure;
					}
					break;
			}
			CPMethods.ReleaseCryptoContext(ref FContext);
			return result;
		}
		/// <summary>
		/// Output size is the key length in bytes, Bits &gt;&gt; 3. Example: with a 2048-bit key
		/// this returns 256. Encrypt or decrypt input over 256 bytes throws. Signing a ready hash
		/// throws above 256 - 11 = 245 bytes, leaving room for PKCS#1 padding.
		/// </summary>
		protected internal override int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, TSBPublicKeyOperation Operation)
		{
			bool SignatureMode = (Operation == TSBPublicKeyOperation.pkoSign | Operation == TSBPublicKeyOperation.pkoVerify) && (CryptoType == TSBRSAPublicKeyCryptoType.rsapktPKCS1 | CryptoType == TSBRSAPublicKeyCryptoType.rsapktPSS);
			if (SignatureMode)
			{
				throw new EElPublicKeyCryptoError("Only detached signatures are supported");
			}
			if (!(KeyMaterial is TElRSAKeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Bad key material");
			}
			if ((Operation == TSBPublicKeyOperation.pkoEncrypt | Operation == TSBPublicKeyOperation.pkoDecrypt) &&
				InSize > KeyMaterial.Bits >> 3)
			{
				throw new EElPublicKeyCryptoError("Input is too long");
			}
			if ((Operation == TSBPublicKeyOperation.pkoSign) &&
				InputIsHash &&
				InSize > (KeyMaterial.Bits >> 3) - 11)
			{
				throw new EElPublicKeyCryptoError("Input is too long");
			}
			return KeyMaterial.Bits >> 3;
		}
		/// <summary>
		/// Default state: PKCS1, binary encodings, algorithm prefix on, optional PSS/OAEP values
		/// cleared, and both capability flags false. The constructors then set the flags for the
		/// chosen algorithm.
		/// </summary>
		protected internal void Reset()
		{
			FSupportsEncryption = false;
			FSupportsSigning = false;
			FInputIsHash = false;
			FUseAlgorithmPrefix = true;
			FCryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
			FInputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FOutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FHashFuncOID = SBUtils.__Global.EmptyBuffer;
			FSaltSize = 0;
			FMGFAlgorithm = 0;
			FTrailerField = 0;
			FStrLabel = "";
		}
		protected override void Dispose(bool Disposing)
		{
			base.Dispose(Disposing);
		}

		/// <summary>
		/// Convenience overloads that pass a null manager through to the main constructors.
		/// </summary>
		public TElRSAPublicKeyCrypto(byte[] OID, TElCustomCryptoProvider CryptoProvider = null) : this(OID, null, CryptoProvider)
		{
		}

		public TElRSAPublicKeyCrypto(int Alg, TElCustomCryptoProvider CryptoProvider = null) : this(Alg, null, CryptoProvider)
		{
		}

		/// <summary>
		/// With no algorithm given, defaults to the plain RSA encryption OID, that is, PKCS1 with
		/// both capabilities.
		/// </summary>
		public TElRSAPublicKeyCrypto(TElCustomCryptoProvider CryptoProvider) : this(SBConstants.__Global.SB_OID_RSAENCRYPTION, CryptoProvider)
		{
			FHashFuncOID = SBUtils.__Global.EmptyBuffer;
		}

		/// <summary>
		/// Maps the OID to a crypto type. The PKCS#1 family enables both operations, RSA-PSS allows
		/// signing only and RSA-OAEP encryption only. Any other OID throws, with the OID shown as
		/// text in the message.
		/// </summary>
		public TElRSAPublicKeyCrypto(byte[] OID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(Manager, CryptoProvider)
		{
			Reset();
			FHashFuncOID = SBUtils.__Global.EmptyBuffer;
			FOID = OID;
			FSaltSize = 0;
			FMGFAlgorithm = 0;
			FTrailerField = 0;
			if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAENCRYPTION) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD2_RSAENCRYPTION) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD5_RSAENCRYPTION) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSA) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA224_RSAENCRYPTION) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA384_RSAENCRYPTION) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA512_RSAENCRYPTION))
			{
				FSupportsSigning = true;
				FSupportsEncryption = true;
				FCryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
			}
			else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAPSS))
			{
				FSupportsSigning = true;
				FSupportsEncryption = false;
				FCryptoType = TSBRSAPublicKeyCryptoType.rsapktPSS;
			}
			else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAOAEP))
			{
				FSupportsSigning = false;
				FSupportsEncryption = true;
				FCryptoType = TSBRSAPublicKeyCryptoType.rsapktOAEP;
			}
			else
			{
				throw new EElPublicKeyCryptoError(string.Format("Unsupported algorithm: {0}", SBUtils.__Global.OIDToStr(OID)));
			}
			// The hash algorithm is derived from the signature algorithm the OID names.
			FHashAlg = SBUtils.__Global.GetHashAlgorithmBySigAlgorithm(SBUtils.__Global.GetAlgorithmByOID(OID, false));
		}

		/// <summary>
		/// Maps an algorithm number to a crypto type and an OID. 11 and 12 select PSS and OAEP; the
		/// other listed numbers select PKCS1. Any unlisted number leaves FOID empty, and the check
		/// after the switch turns that into an exception.
		/// </summary>
		public TElRSAPublicKeyCrypto(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(Manager, CryptoProvider)
		{
			Reset();
			FHashFuncOID = SBUtils.__Global.EmptyBuffer;
			FOID = SBUtils.__Global.EmptyBuffer;
			switch (Alg)
			{
				case 0:
				case 1:
				case 2:
				case 3:
				case 7:
				case 8:
				case 9:
				case 10:
				case 13:
				{
					FSupportsSigning = true;
					FSupportsEncryption = true;
					FOID = SBUtils.__Global.GetOIDByPKAlgorithm(Alg);
					// The PKCS1 group first looks for a public-key OID and, if none is found,
					// falls back to a signature-algorithm OID.
					if ((FOID != null ? FOID.Length : 0) == 0)
					{
						FOID = SBUtils.__Global.GetOIDBySigAlgorithm(Alg);
					}
					FCryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
					break;
				}
				case 11:
				{
					FSupportsSigning = true;
					FSupportsEncryption = false;
					FOID = SBConstants.__Global.SB_OID_RSAPSS;
					FCryptoType = TSBRSAPublicKeyCryptoType.rsapktPSS;
					break;
				}
				case 12:
				{
					FSupportsSigning = false;
					FSupportsEncryption = true;
					FOID = SBConstants.__Global.SB_OID_RSAOAEP;
					FCryptoType = TSBRSAPublicKeyCryptoType.rsapktOAEP;
					break;
				}
			}
			// An empty FOID means no branch matched or no OID was found, so the algorithm is
			// rejected.
			if (SBUtils.__Global.CompareContent(FOID, SBUtils.__Global.EmptyBuffer))
			{
				throw new EElPublicKeyCryptoError(string.Format("Unsupported algorithm: {0}", Alg));
			}
			FHashAlg = SBUtils.__Global.GetHashAlgorithmBySigAlgorithm(Alg);
		}

		public TElRSAPublicKeyCrypto(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : this(SBConstants.__Global.SB_OID_RSAENCRYPTION, Manager, CryptoProvider)
		{
			FHashFuncOID = SBUtils.__Global.EmptyBuffer;
		}

		/// <summary>
		/// Copies settings from an RSA, OAEP or PSS identifier through the public properties, so
		/// the FBusy checks and the context updates in the setters apply. Any other identifier type
		/// throws.
		/// </summary>
		public override void LoadParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (AlgorithmIdentifier is TElRSAAlgorithmIdentifier)
			{
				HashAlgorithm = (AlgorithmIdentifier as TElRSAAlgorithmIdentifier).HashAlgorithm;
			}
			else if (AlgorithmIdentifier is TElRSAOAEPAlgorithmIdentifier)
			{
				HashAlgorithm = (AlgorithmIdentifier as TElRSAOAEPAlgorithmIdentifier).HashAlgorithm;
				StrLabel = (AlgorithmIdentifier as TElRSAOAEPAlgorithmIdentifier).StrLabel;
				MGFAlgorithm = (AlgorithmIdentifier as TElRSAOAEPAlgorithmIdentifier).MGF;
			}
			else if (AlgorithmIdentifier is TElRSAPSSAlgorithmIdentifier)
			{
				HashAlgorithm = (AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).HashAlgorithm;
				SaltSize = (AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).SaltSize;
				TrailerField = (AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).TrailerField;
				MGFAlgorithm = (AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).MGF;
			}
			else
			{
				throw new EElPublicKeyCryptoError("Invalid algorithm identifier");
			}
		}
		/// <summary>
		/// Writes the current settings into the matching identifier type. The getters used here may
		/// first refresh values from an open context.
		/// </summary>
		public override void SaveParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (AlgorithmIdentifier is TElRSAAlgorithmIdentifier)
			{
				(AlgorithmIdentifier as TElRSAAlgorithmIdentifier).HashAlgorithm = HashAlgorithm;
			}
			else if (AlgorithmIdentifier is TElRSAOAEPAlgorithmIdentifier)
			{
				(AlgorithmIdentifier as TElRSAOAEPAlgorithmIdentifier).HashAlgorithm = HashAlgorithm;
				(AlgorithmIdentifier as TElRSAOAEPAlgorithmIdentifier).StrLabel = StrLabel;
				(AlgorithmIdentifier as TElRSAOAEPAlgorithmIdentifier).MGF = MGFAlgorithm;
			}
			else if (AlgorithmIdentifier is TElRSAPSSAlgorithmIdentifier)
			{
				(AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).HashAlgorithm = HashAlgorithm;
				(AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).SaltSize = SaltSize;
				(AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).TrailerField = TrailerField;
				(AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).MGF = MGFAlgorithm;
			}
			else
			{
				throw new EElPublicKeyCryptoError("Invalid algorithm identifier");
			}
		}
		/// <summary>
		/// Asks a suitable provider to unwrap EncKey with this instance's RSA key. The result is
		/// wrapped as symmetric key material only when the provider reports algorithm class 1 or 2;
		/// otherwise the unwrapped key is released and an error is thrown.
		/// </summary>
		public override SBCustomCrypto.TElKeyMaterial DecryptKey(byte[] EncKey, int EncKeyStartIndex, int EncKeySize, byte[] EncKeyAlgOID, byte[] EncKeyAlgParams)
		{
			TElCustomCryptoProvider Prov = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoDecryptKey, 29697, null);
			TElCustomCryptoKey Key = Prov.DecryptKey(EncKey, EncKeyStartIndex, EncKeySize, EncKeyAlgOID, EncKeyAlgParams, KeyMaterial.FKey, SBUtils.__Global.GetOIDByAlgorithm(KeyMaterial.FKey.Algorithm), SBUtils.__Global.EmptyBuffer, null, null, null);
			SBCustomCrypto.TElKeyMaterial Result;
			int AlgorithmClass = Key.CryptoProvider.GetAlgorithmClass(Key.Algorithm);
			if (AlgorithmClass == 1 || AlgorithmClass == 2)
			{
				Result = new SBSymmetricCrypto.TElSymmetricKeyMaterial(Key, null);
			}
			else
			{
				// Releases the provider key before throwing, because no key material object will
				// own it.
				Key.CryptoProvider.ReleaseKey(ref Key);
				throw new EElPublicKeyCryptoError("Unsupported key material");
			}
			return Result;
		}
		public override TElPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return TElRSAPublicKeyCrypto.MetaClass.instance;
		}
		/// <summary>
		/// Static lookups hand the work to the singleton MetaClass instance.
		/// </summary>
		protected internal static string GetDescription()
		{
			return TElRSAPublicKeyCrypto.MetaClass.instance.GetDescription();
		}
		protected internal static string GetName()
		{
			return TElRSAPublicKeyCrypto.MetaClass.instance.GetName();
		}
		protected internal static bool IsAlgorithmSupported(byte[] OID)
		{
			return TElRSAPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(OID);
		}
		protected internal static bool IsAlgorithmSupported(int Alg)
		{
			return TElRSAPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(Alg);
		}
		/// <summary>
		/// Reading returns the cached type; writing goes through SetCryptoType, which also resets
		/// the capability flags.
		/// </summary>
		public TSBRSAPublicKeyCryptoType CryptoType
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
		public bool UseAlgorithmPrefix
		{
			get
			{
				return FUseAlgorithmPrefix;
			}
			set
			{
				SetUseAlgorithmPrefix(value);
			}
		}
		public byte[] HashFuncOID
		{
			get
			{
				return FHashFuncOID;
			}
			set
			{
				SetHashFuncOID(value);
			}
		}
		/// <summary>
		/// These four properties read through getters that may refresh from the live context,
		/// unlike CryptoType, UseAlgorithmPrefix and HashFuncOID, which return cached fields.
		/// </summary>
		public int SaltSize
		{
			get
			{
				return GetSaltSize();
			}
			set
			{
				SetSaltSize(value);
			}
		}
		public string StrLabel
		{
			get
			{
				return GetStrLabel();
			}
			set
			{
				SetStrLabel(value);
			}
		}
		public int TrailerField
		{
			get
			{
				return GetTrailerField();
			}
			set
			{
				SetTrailerField(value);
			}
		}
		public int MGFAlgorithm
		{
			get
			{
				return GetMGFAlgorithm();
			}
			set
			{
				SetMGFAlgorithm(value);
			}
		}
		
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElPublicKeyCrypto.MetaClass 
		{
			protected internal MetaClass() : base()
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
			/// Single shared instance, returned by Instance and used by the static helpers of the
			/// outer class.
			/// </summary>
			internal static readonly TElRSAPublicKeyCrypto.MetaClass instance = new TElRSAPublicKeyCrypto.MetaClass();
			public override Type ActualType
			{
				get
				{
					return typeof(TElRSAPublicKeyCrypto);
				}
			}
			/// <summary>
			/// Creates an instance through the parameterless constructor.
			/// </summary>
			public override object @new()
			{
				return new TElRSAPublicKeyCrypto();
			}
			public override object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRSAPublicKeyCrypto(Manager, CryptoProvider);
			}
			public override object @new(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRSAPublicKeyCrypto(Alg, Manager, CryptoProvider);
			}
			public override object @new(byte[] OID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRSAPublicKeyCrypto(OID, Manager, CryptoProvider);
			}
			public override object @new(TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRSAPublicKeyCrypto(CryptoProvider);
			}
			public override object @new(int Alg, TElCustomCryptoProvider CryptoProvider = null)
			{
				return new TElRSAPublicKeyCrypto(Alg, CryptoProvider);
			}
			public override object @new(byte[] OID, TElCustomCryptoProvider CryptoProvider = null)
			{
				return new TElRSAPublicKeyCrypto(OID, CryptoProvider);
			}
			protected internal override string GetDescription()
			{
				return "Implements base RSA encrypting and signing functionality";
			}
			protected internal override string GetName()
			{
				return "RSA";
			}
			/// <summary>
			/// Accepts the RSA encryption OID, the hash-with-RSA OIDs listed here, RSA-PSS and
			/// RSA-OAEP.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				return SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAENCRYPTION) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD2_RSAENCRYPTION) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD5_RSAENCRYPTION) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA224_RSAENCRYPTION) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA384_RSAENCRYPTION) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA512_RSAENCRYPTION) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAPSS) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAOAEP);
			}
			/// <summary>
			/// Accepts the number ranges 0–3, 7–10 and 11–12, plus the single value 29697.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				return Alg >= 0 && Alg <= 3 || Alg >= 7 && Alg <= 10 || Alg >= 11 && Alg <= 12 || Alg == 29697;
			}
		}
	}

} // Namespace
