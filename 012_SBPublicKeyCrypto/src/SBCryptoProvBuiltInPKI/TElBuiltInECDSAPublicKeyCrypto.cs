/*
 * Implements ECDSA signing and verification with a built-in EC crypto key. Signing and verifying
 * each run Init, then any number of Update calls, then Final. Init checks the key and either
 * starts a hash object or clears a spool that will hold a hash the caller supplies. Update feeds
 * one of the two, and Final takes the digest, reads the curve and key properties from the key by
 * property id, and calls the SBECDSA routines. EncodeSignature and DecodeSignature convert between
 * raw R and S values and the encoded signature through SBDSA. The nested MetaClass singleton
 * creates instances and decides which OIDs and algorithm ids are accepted.
 */
using System;
using SBUtils;
using SBHashCommon;
using SBConstants;

namespace SBCryptoProvBuiltInPKI
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class TElBuiltInECDSAPublicKeyCrypto : SBCryptoProvBuiltInPKI.TElBuiltInPublicKeyCrypto
	{
		
		/// <summary>
		/// Signature algorithm OID given to the OID constructor. Reset sets it empty, and
		/// GetUsedHashFunction compares it with the known ECDSA OIDs when no hash id was set.
		/// </summary>
		protected internal byte[] FOID;
		
		/// <summary>
		/// Hash id to use. The value 32767 marks it as unset, which makes GetUsedHashFunction fall
		/// back to the OID.
		/// </summary>
		protected internal int FHashAlgorithm;
		
		/// <summary>
		/// Collects input bytes when FInputIsHash is set, so a digest the caller computed is used
		/// as-is in Final. Each Init clears it.
		/// </summary>
		protected internal byte[] FSpool;
		
		/// <summary>
		/// Hash object that SignInit or VerifyInit creates for raw input. The matching Final frees
		/// it and sets it to null.
		/// </summary>
		protected internal SBCryptoProvBuiltInHash.TElBuiltInHashFunction FHashFunction;
		
		/// <summary>
		/// Copy of the encoded signature given to VerifyInit, decoded later in VerifyFinal.
		/// </summary>
		protected internal byte[] FSignature;
		
		/// <summary>
		/// An explicit FHashAlgorithm wins; otherwise the OID decides. For the recommended OID, the
		/// curve bit size picks the first listed digest that reaches it. For example, 256 bits
		/// gives the same id as the SHA-256 OID, and 300 bits the SHA-384 one. It returns 32767
		/// when no OID matches, when there is no key, or when the size is above 512 bits.
		/// </summary>
		protected internal int GetUsedHashFunction()
		{
			int result = 0;
			int Alg = 0;
			result = 32767;
			if (FHashAlgorithm != 32767)
			{
				result = FHashAlgorithm;
			}
			else if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_SHA1))
			{
				result = 28929;
			}
			else if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_SHA224))
			{
				result = 28935;
			}
			else if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_SHA256))
			{
				result = 28932;
			}
			else if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_SHA384))
			{
				result = 28933;
			}
			else if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_SHA512))
			{
				result = 28934;
			}
			else if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_RECOMMENDED))
			{
				if (FKeyMaterial == null)
				{
					result = 32767;
					return result;
				}
				// Bits is the curve size that the thresholds below compare against.
				Alg = (FKeyMaterial as SBCryptoProvBuiltInPKI.TElBuiltInECCryptoKey).Bits;
				if (Alg <= 160)
				{
					result = 28929;
				}
				else if (Alg <= 224)
				{
					result = 28935;
				}
				else if (Alg <= 256)
				{
					result = 28932;
				}
				else if (Alg <= 384)
				{
					result = 28933;
				}
				else if (Alg <= 512)
				{
					result = 28934;
				}
				else
				{
					result = 32767;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Encryption is not offered, and EstimateOutputSize rejects encrypt and decrypt operations
		/// as well.
		/// </summary>
		protected override bool GetSupportsEncryption()
		{
			bool result = false;
			result = false;
			return result;
		}
		
		protected override bool GetSupportsSigning()
		{
			bool result = false;
			result = true;
			return result;
		}
		
		protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
		{
			// Only built-in EC keys are accepted, because the sign and verify paths read EC key
			// properties and GetUsedHashFunction casts to this type.
			if (!(Material is SBCryptoProvBuiltInPKI.TElBuiltInECCryptoKey))
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			}
			FKeyMaterial = Material;
		}
		
		protected override void WriteToOutput(byte[] Buffer, int Index, int Size)
		{
			base.WriteToOutput(Buffer, Index, Size);
		}
		
		/// <summary>
		/// Restores the unset hash id, the empty OID and raw-data input mode. The constructors call
		/// it first, so their own settings are applied afterwards and are not overwritten.
		/// </summary>
		protected override void Reset()
		{
			base.Reset();
			FHashAlgorithm = 32767;
			FOID = SBUtils.__Global.EmptyBuffer;
			FInputIsHash = false;
		}
		
		/// <summary>
		/// The OID is cloned, so later changes to the caller's array do not affect the stored copy.
		/// An unsupported OID throws after the copy is stored.
		/// </summary>
		public TElBuiltInECDSAPublicKeyCrypto(byte[] OID)
		{
			Reset();
			FOID = SBUtils.__Global.CloneBuffer(OID);
			if (!(GetMetaClass() as SBCryptoProvBuiltInPKI.TElBuiltInECDSAPublicKeyCrypto.MetaClass).IsAlgorithmSupported(OID))
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(OID)));
			}
		}
		
		/// <summary>
		/// Only 29702 passes the check. The hash id is set to the value the SHA-1 OID also maps to,
		/// so GetUsedHashFunction returns that value without looking at FOID, which Reset left
		/// empty.
		/// </summary>
		public TElBuiltInECDSAPublicKeyCrypto(int Alg)
		{
			Reset();
			FHashAlgorithm = 28929;
			if (!(GetMetaClass() as SBCryptoProvBuiltInPKI.TElBuiltInECDSAPublicKeyCrypto.MetaClass).IsAlgorithmSupported(Alg))
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(string.Format("Unsupported algorithm ({0})", Alg));
			}
		}
		
		/// <summary>
		/// Uses the one algorithm id that the int constructor accepts.
		/// </summary>
		public TElBuiltInECDSAPublicKeyCrypto() : this(29702)
		{
		}
		
		/// <summary>
		/// Size-query pattern: the encoding is built in a scratch buffer of SigSize bytes and
		/// copied into Sig only when it fits. SigSize always receives the needed length. SignFinal
		/// first calls it with size 0 to learn the length, then calls it again with a buffer that
		/// large.
		/// </summary>
		public void EncodeSignature(byte[] R, int RIndex, int RSize, byte[] S, int SIndex, int SSize, ref byte[] Sig, int SigIndex, ref int SigSize)
		{
			byte[] VR = SBUtils.__Global.Copy(R, RIndex, RSize);
			byte[] VS = SBUtils.__Global.Copy(S, SIndex, SSize);
			byte[] VSig = new byte[] {};
			SBUtils.__Global.SetLength(ref VSig, SigSize);
			int VSigSize = SigSize;
			SBDSA.__Global.EncodeSignature(VR, VS, ref VSig, ref VSigSize);
			if (VSigSize <= SigSize)
			{
				SBUtils.__Global.Move(VSig, 0, Sig, SigIndex, VSigSize);
			}
			SigSize = VSigSize;
		}
		
		/// <summary>
		/// Same size-query pattern as EncodeSignature. R and S are copied only when both fit, and
		/// RSize and SSize always report the decoded lengths.
		/// </summary>
		public void DecodeSignature(byte[] Sig, int SigIndex, int SigSize, ref byte[] R, int RIndex, ref int RSize, ref byte[] S, int SIndex, ref int SSize)
		{
			byte[] VR = new byte[] {};
			byte[] VS = new byte[] {};
			byte[] VSig = SBUtils.__Global.Copy(Sig, SigIndex, SigSize);
			SBUtils.__Global.SetLength(ref VR, RSize);
			SBUtils.__Global.SetLength(ref VS, SSize);
			int VRSize = RSize;
			int VSSize = SSize;
			SBDSA.__Global.DecodeSignature(VSig, ref VR, ref VRSize, ref VS, ref VSSize);
			if ((VRSize <= RSize) && (VSSize <= SSize))
			{
				SBUtils.__Global.Move(VR, 0, R, RIndex, VRSize);
				SBUtils.__Global.Move(VS, 0, S, SIndex, VSSize);
			}
			RSize = VRSize;
			SSize = VSSize;
		}
		
		/// <summary>
		/// Requires a secret key. Clears any spool from an earlier run and, unless the caller feeds
		/// a finished hash, creates a new hash object with the id from GetUsedHashFunction.
		/// </summary>
		public override void SignInit(bool Detached)
		{
			if ((FKeyMaterial == null) || !FKeyMaterial.IsSecret)
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			}
			SBUtils.__Global.SetLength(ref FSpool, 0);
			if (!FInputIsHash)
			{
				FHashFunction = new SBCryptoProvBuiltInHash.TElBuiltInHashFunction(GetUsedHashFunction(), (SBCryptoProv.TElCPParameters)null, (SBCryptoProv.TElCustomCryptoKey)null);
			}
		}
		
		/// <summary>
		/// Routes data according to the input mode set before SignInit: appended to the spool, or
		/// passed to the hash object.
		/// </summary>
		public override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			int Base = 0;
			if (FInputIsHash)
			{
				// The spool grows by Size bytes on each call, so a hash supplied in several pieces
				// is joined in call order.
				Base = ((FSpool != null) ? ((System.Array)FSpool).Length : 0);
				SBUtils.__Global.SetLength(ref FSpool, Base + Size);
				SBUtils.__Global.Move(Buffer, Index, FSpool, Base, Size);
			}
			else
			{
				FHashFunction.Update(Buffer, Index, Size);
			}
		}
		
		/// <summary>
		/// The signature is produced once and kept in the output through WriteToOutput, and
		/// FFinished makes later calls only hand back the stored output. With a memory output, a
		/// null Buffer asks for the output length. Otherwise Size must be at least that length, or
		/// the call throws.
		/// </summary>
		public override void SignFinal(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			byte[] HashValue = new byte[] {};
			int RSize = 0; int SSize = 0;
			byte[] R = new byte[] {}; byte[] S = new byte[] {};
			byte[] KeyN = new byte[] {};
			byte[] KeyP = new byte[] {};
			byte[] KeyD = new byte[] {};
			byte[] KeyA = new byte[] {};
			byte[] KeyB = new byte[] {};
			byte[] KeyX = new byte[] {};
			byte[] KeyY = new byte[] {};
			int FieldKind = 0;
			int FieldType = 0;
			int Len = 0;
			byte[] SignatureBuffer = new byte[] {};
			if (!FFinished)
			{
				if (FInputIsHash)
				{
					SBUtils.__Global.SetLength(ref HashValue, ((FSpool != null) ? ((System.Array)FSpool).Length : 0));
					SBUtils.__Global.Move(FSpool, 0, HashValue, 0, (FSpool != null) ? ((System.Array)FSpool).Length : 0);
				}
				else
				{
					// Finish yields the digest. The hash object is then freed, and the field stays
					// null until the next Init.
					HashValue = FHashFunction.Finish();
					object FHashFunction_ = FHashFunction;
					SBUtils.__Global.FreeAndNil(ref FHashFunction_);
					FHashFunction = FHashFunction_ as SBCryptoProvBuiltInHash.TElBuiltInHashFunction;
				}
				KeyN = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_N, null);
				KeyP = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_P, null);
				KeyD = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_D, null);
				KeyA = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_A, null);
				KeyB = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_B, null);
				KeyX = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_X, null);
				KeyY = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_Y, null);
				FieldKind = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_INT, null), 0);
				FieldType = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_TYPE_INT, null), 0);
				// Each of the seven byte properties read above must be non-empty, or signing stops
				// with bad key material.
				if (((KeyN == null) || (((System.Array)KeyN).Length == 0)) || (((KeyD == null) || (((System.Array)KeyD).Length == 0)) || (((KeyA == null) || (((System.Array)KeyA).Length == 0)) || (((KeyB == null) || (((System.Array)KeyB).Length == 0)) || (((KeyX == null) || (((System.Array)KeyX).Length == 0)) || (((KeyY == null) || (((System.Array)KeyY).Length == 0)) || ((KeyP == null) || (((System.Array)KeyP).Length == 0))))))))
				{
					throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
				}
				// The first SignEx call, made with zero sizes, only reports the R and S lengths it
				// needs, and a zero length means failure. The second call, with buffers of those
				// lengths, produces the values.
				RSize = 0; SSize = 0;
				SBECDSA.__Global.SignEx(HashValue, KeyD, KeyA, KeyB, KeyX, KeyY, KeyN, KeyP, FieldType, FieldKind, ref R, ref RSize, ref S, ref SSize);
				if ((RSize == 0) || (SSize == 0))
				{
					throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Signing failed");
				}
				SBUtils.__Global.SetLength(ref R, RSize);
				SBUtils.__Global.SetLength(ref S, SSize);
				if (!SBECDSA.__Global.SignEx(HashValue, KeyD, KeyA, KeyB, KeyX, KeyY, KeyN, KeyP, FieldType, FieldKind, ref R, ref RSize, ref S, ref SSize))
				{
					throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Signing failed");
				}
				// Same two-step sizing for the encoded form: Len 0 returns the needed length, then
				// the buffer is sized to it and filled.
				Len = 0;
				EncodeSignature(R, 0, RSize, S, 0, SSize, ref SignatureBuffer, 0, ref Len);
				SBUtils.__Global.SetLength(ref SignatureBuffer, Len);
				EncodeSignature(R, 0, RSize, S, 0, SSize, ref SignatureBuffer, 0, ref Len);
				if (Len == 0)
				{
					throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Signing failed");
				}
				WriteToOutput(SignatureBuffer, 0, Len);
				FFinished = true;
			}
			// A stream output already received the bytes through WriteToOutput, so nothing is
			// copied here.
			if (!FOutputIsStream)
			{
				if (Buffer == null)
				{
					Size = (FOutput != null) ? ((System.Array)FOutput).Length : 0;
				}
				else
				{
					if (Size >= ((FOutput != null) ? ((System.Array)FOutput).Length : 0))
					{
						Size = (FOutput != null) ? ((System.Array)FOutput).Length : 0;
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
		/// Requires a public key. Copies the encoded signature into FSignature for VerifyFinal,
		/// clears the spool, and starts a hash object unless a finished hash will be supplied.
		/// </summary>
		public override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			if ((FKeyMaterial == null) || !FKeyMaterial.IsPublic)
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			}
			SBUtils.__Global.SetLength(ref FSpool, 0);
			byte[] SigCopy = new byte[] {};
			SBUtils.__Global.SetLength(ref SigCopy, SigSize);
			SBUtils.__Global.Move(Signature, Index, SigCopy, 0, SigSize);
			int L = SigSize;
			SBUtils.__Global.SetLength(ref FSignature, L);
			SBUtils.__Global.Move(SigCopy, 0, FSignature, 0, L);
			if (!FInputIsHash)
			{
				FHashFunction = new SBCryptoProvBuiltInHash.TElBuiltInHashFunction(GetUsedHashFunction(), (SBCryptoProv.TElCPParameters)null, (SBCryptoProv.TElCustomCryptoKey)null);
			}
		}
		
		/// <summary>
		/// Mirrors SignUpdate: supplied hash bytes go to the spool, and raw data goes to the hash
		/// object.
		/// </summary>
		public override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			int Base = 0;
			if (FInputIsHash)
			{
				Base = ((FSpool != null) ? ((System.Array)FSpool).Length : 0);
				SBUtils.__Global.SetLength(ref FSpool, Base + Size);
				SBUtils.__Global.Move(Buffer, Index, FSpool, Base, Size);
			}
			else
			{
				FHashFunction.Update(Buffer, Index, Size);
			}
		}
		
		/// <summary>
		/// Returns 0 when the signature verifies. It returns 1 when the stored signature is empty,
		/// cannot be decoded, or does not verify. Missing key or curve properties throw instead of
		/// returning 1.
		/// </summary>
		public override int VerifyFinal()
		{
			int result = 0;
			byte[] R = new byte[] {}; byte[] S = new byte[] {};
			int RSize = 0; int SSize = 0;
			byte[] HashValue = new byte[] {};
			byte[] KeyN = new byte[] {};
			byte[] KeyA = new byte[] {};
			byte[] KeyB = new byte[] {};
			byte[] KeyX = new byte[] {};
			byte[] KeyY = new byte[] {};
			byte[] KeyP = new byte[] {};
			byte[] KeyQX = new byte[] {};
			byte[] KeyQY = new byte[] {};
			int FieldKind = 0;
			int FieldType = 0;
			if (!FKeyMaterial.IsPublic)
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			}
			if (!FInputIsHash)
			{
				HashValue = FHashFunction.Finish();
				object FHashFunction_ = FHashFunction;
				SBUtils.__Global.FreeAndNil(ref FHashFunction_);
				FHashFunction = FHashFunction_ as SBCryptoProvBuiltInHash.TElBuiltInHashFunction;
			}
			else
			{
				SBUtils.__Global.SetLength(ref HashValue, ((FSpool != null) ? ((System.Array)FSpool).Length : 0));
				SBUtils.__Global.Move(FSpool, 0, HashValue, 0, (FSpool != null) ? ((System.Array)FSpool).Length : 0);
				SBUtils.__Global.SetLength(ref FSpool, 0);
			}
			if (((FSignature != null) ? ((System.Array)FSignature).Length : 0) <= 0)
			{
				result = 1;
				return result;
			}
			// The first DecodeSignature call, made with zero sizes, learns the R and S lengths.
			// The second call fills buffers of those lengths, and a non-positive length on either
			// call counts as a failed verification.
			RSize = 0; SSize = 0;
			DecodeSignature(FSignature, 0, (FSignature != null) ? ((System.Array)FSignature).Length : 0, ref R, 0, ref RSize, ref S, 0, ref SSize);
			if ((RSize <= 0) || (SSize <= 0))
			{
				result = 1;
				return result;
			}
			SBUtils.__Global.SetLength(ref R, RSize);
			SBUtils.__Global.SetLength(ref S, SSize);
			DecodeSignature(FSignature, 0, (FSignature != null) ? ((System.Array)FSignature).Length : 0, ref R, 0, ref RSize, ref S, 0, ref SSize);
			if ((RSize <= 0) || (SSize <= 0))
			{
				result = 1;
				return result;
			}
			SBUtils.__Global.SetLength(ref R, RSize);
			SBUtils.__Global.SetLength(ref S, SSize);
			KeyN = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_N, null);
			KeyP = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_P, null);
			KeyA = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_A, null);
			KeyB = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_B, null);
			KeyX = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_X, null);
			KeyY = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_Y, null);
			// QX and QY are read only on this path, and like the curve properties they must be
			// non-empty.
			KeyQX = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QX, null);
			KeyQY = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QY, null);
			FieldKind = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_INT, null), 0);
			FieldType = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_TYPE_INT, null), 0);
			if ((KeyQX == null) || ((((System.Array)KeyQX).Length == 0) || ((KeyQY == null) || ((((System.Array)KeyQY).Length == 0) || ((KeyN == null) || ((((System.Array)KeyN).Length == 0) || ((KeyA == null) || ((((System.Array)KeyA).Length == 0) || ((KeyB == null) || ((((System.Array)KeyB).Length == 0) || ((KeyX == null) || ((((System.Array)KeyX).Length == 0) || ((KeyY == null) || ((((System.Array)KeyY).Length == 0) || ((KeyP == null) || (((System.Array)KeyP).Length == 0))))))))))))))))
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			}
			if (SBECDSA.__Global.VerifyEx(HashValue, KeyQX, KeyQY, R, S, KeyA, KeyB, KeyX, KeyY, KeyN, KeyP, FieldType, FieldKind))
			{
				result = 0;
			}
			else
			{
				result = 1;
			}
			return result;
		}
		
		/// <summary>
		/// Verification yields no output, so 0. For signing the estimate doubles the byte length
		/// of the curve order property and adds 16 for encoding overhead, e.g. 32 gives 80. A
		/// non-positive value is returned unchanged.
		/// </summary>
		public override long EstimateOutputSize(byte[] InBuffer, long InIndex, long InSize, SBCryptoProvBuiltInPKI.TSBBuiltInPublicKeyOperation Operation)
		{
			long result = 0;
			if ((Operation == SBCryptoProvBuiltInPKI.TSBBuiltInPublicKeyOperation.pkoEncrypt) || (Operation == SBCryptoProvBuiltInPKI.TSBBuiltInPublicKeyOperation.pkoDecrypt))
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
			}
			if (Operation == SBCryptoProvBuiltInPKI.TSBBuiltInPublicKeyOperation.pkoVerify)
			{
				result = 0;
				return result;
			}
			// Signing estimates need a secret key, which is the same rule as in SignInit.
			if ((Operation == SBCryptoProvBuiltInPKI.TSBBuiltInPublicKeyOperation.pkoSign) && ((FKeyMaterial == null) || !FKeyMaterial.IsSecret))
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			}
			byte[] KeyN = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_N, null);
			result = (KeyN != null) ? ((System.Array)KeyN).Length : 0;
			if (result > 0)
			{
				result = (result << 1) + 16;
			}
			return result;
		}
		
		/// <summary>
		/// Returns the shared singleton, which the constructors use for their support checks.
		/// </summary>
		public override SBCryptoProvBuiltInPKI.TElBuiltInPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return TElBuiltInECDSAPublicKeyCrypto.MetaClass.instance;
		}
		
		/// <summary>
		/// These static helpers forward to the same singleton, so the class can be queried without
		/// an instance.
		/// </summary>
		protected static new string GetDescription()
		{
			return ((TElBuiltInECDSAPublicKeyCrypto.MetaClass)TElBuiltInECDSAPublicKeyCrypto.MetaClass.instance).GetDescription();
		}
		
		protected static new string GetName()
		{
			return ((TElBuiltInECDSAPublicKeyCrypto.MetaClass)TElBuiltInECDSAPublicKeyCrypto.MetaClass.instance).GetName();
		}
		
		protected static new bool IsAlgorithmSupported(byte[] OID)
		{
			return ((TElBuiltInECDSAPublicKeyCrypto.MetaClass)TElBuiltInECDSAPublicKeyCrypto.MetaClass.instance).IsAlgorithmSupported(OID);
		}
		
		protected static new bool IsAlgorithmSupported(int Alg)
		{
			return ((TElBuiltInECDSAPublicKeyCrypto.MetaClass)TElBuiltInECDSAPublicKeyCrypto.MetaClass.instance).IsAlgorithmSupported(Alg);
		}
		
		/// <summary>
		/// A value other than 32767 makes GetUsedHashFunction use it instead of the OID, and Reset
		/// puts it back to 32767. Set it before SignInit or VerifyInit, because those methods read
		/// it when they create the hash object.
		/// </summary>
		public int HashAlgorithm
		{
			get { return FHashAlgorithm; }
			set { FHashAlgorithm = value; }
		}
		
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : SBCryptoProvBuiltInPKI.TElBuiltInPublicKeyCrypto.MetaClass
		{
			/// <summary>
			/// Single shared instance, created once with the type and returned by GetMetaClass and
			/// Instance.
			/// </summary>
			internal readonly static SBCryptoProvBuiltInPKI.TElBuiltInECDSAPublicKeyCrypto.MetaClass instance = new SBCryptoProvBuiltInPKI.TElBuiltInECDSAPublicKeyCrypto.MetaClass();
			
			protected internal MetaClass() : base()
			{
			}
			
			public static SBCryptoProvBuiltInPKI.TElBuiltInECDSAPublicKeyCrypto.MetaClass Instance
			{
				get { return instance; }
			}
			
			public override System.Type ActualType
			{
				get { return typeof(SBCryptoProvBuiltInPKI.TElBuiltInECDSAPublicKeyCrypto); }
			}
			
			/// <summary>
			/// Parameterless creation goes through the int constructor with 29702.
			/// </summary>
			public override object @new()
			{
				return new SBCryptoProvBuiltInPKI.TElBuiltInECDSAPublicKeyCrypto();
			}
			
			public override object @new(int Alg)
			{
				return new SBCryptoProvBuiltInPKI.TElBuiltInECDSAPublicKeyCrypto(Alg);
			}
			
			public override object @new(byte[] OID)
			{
				return new SBCryptoProvBuiltInPKI.TElBuiltInECDSAPublicKeyCrypto(OID);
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
			/// Accepts exactly five OIDs: the SHA-1, SHA-256, SHA-384 and SHA-512 ECDSA OIDs and
			/// the recommended one. CompareContent compares the OIDs byte for byte.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				bool result = false;
				result = false;
				if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA1) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA256) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA384) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA512) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_RECOMMENDED))
				{
					result = true;
				}
				return result;
			}
			
			/// <summary>
			/// Only 29702 is accepted, which is the id the parameterless constructor passes.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				bool result = false;
				result = Alg == 29702;
				return result;
			}
		}
	}
}
