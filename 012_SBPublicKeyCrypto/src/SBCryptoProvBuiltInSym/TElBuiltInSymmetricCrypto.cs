/*
 * Encrypts and decrypts byte arrays and streams with a symmetric cipher in ECB, CBC, CTR, CFB8,
 * GCM or CCM mode, built around single-block and key-schedule hooks that are empty virtual methods
 * at this level. A caller sets KeyMaterial, which fixes the block and key sizes, and any padding,
 * nonce, tag and size properties. It then calls InitializeEncryption or InitializeDecryption, any
 * number of EncryptUpdate or DecryptUpdate calls, and the matching Finalize call; the one-shot
 * Encrypt and Decrypt overloads run this sequence themselves. Between calls the object keeps the
 * chaining value in FVector, unprocessed bytes in FTail and, for padded decryption, the last
 * decrypted block in FPadBytes. GCM, and CCM when AssociatedDataSize is nonzero, treat input as
 * associated data until AssociatedData is set to false. GCM and CCM decryption hold the whole
 * ciphertext and tag until finalization, which reports a tag mismatch as an OutSize of -1.
 */
namespace SBCryptoProvBuiltInSym {
  using System;
  using System.IO;
  using System.Runtime.InteropServices;

  using SBUtils;
  using SBCryptoProv;
  using SBCryptoProvBuiltIn;
  using SBConstants;

  /// <summary>
  /// Cipher state machine whose fields are shared by the Initialize, Update and Finalize methods,
  /// so those must be called in that order on one instance. The block primitives EncryptBlock and
  /// DecryptBlock, and the key expansion methods, do nothing here and must be supplied by a
  /// subclass before any mode produces real output.
  /// </summary>
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInSymmetricCrypto {
		/// <summary>
		/// Class-level descriptor that lets the factory and capability queries be virtual.
		/// GetMetaClass returns the shared instance, and IsStreamCipher is answered through it. The
		/// answers given here are: zero default lengths, not a stream cipher, and no algorithm
		/// supported.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass {
			/// <summary>
			/// Single shared descriptor, created when the type is first used and returned by
			/// Instance, GetMetaClass and the static helpers further down.
			/// </summary>
			internal static readonly TElBuiltInSymmetricCrypto.MetaClass instance = new TElBuiltInSymmetricCrypto.MetaClass();

			protected internal MetaClass() {}

			/// <summary>
			/// Retrieves the instance of TElBuiltInSymmetricCrypto.MetaClass.
			/// </summary>
			public static TElBuiltInSymmetricCrypto.MetaClass Instance {
				get {
					return instance;
				}
			}

			public virtual Type ActualType {
				get {
					return typeof(TElBuiltInSymmetricCrypto);
				}
			}

			/// <summary>
			/// Each factory forwards to the constructor with the same parameters. The AlgID and
			/// AlgOID constructors of this class raise an error, so only the mode-only overload
			/// yields an object.
			/// </summary>
			public virtual object @new(TSBBuiltInSymmetricCryptoMode  Mode=  TSBBuiltInSymmetricCryptoMode.cmDefault) {
				return new TElBuiltInSymmetricCrypto(Mode);
			}

			public virtual object @new(byte[]  AlgOID, TSBBuiltInSymmetricCryptoMode  Mode=  TSBBuiltInSymmetricCryptoMode.cmDefault) {
				return new TElBuiltInSymmetricCrypto(AlgOID, Mode);
			}

			public virtual object @new(int  AlgID, TSBBuiltInSymmetricCryptoMode  Mode=  TSBBuiltInSymmetricCryptoMode.cmDefault) {
				return new TElBuiltInSymmetricCrypto(AlgID, Mode);
			}

			/// <summary>
			/// Both outputs are set to zero, meaning no default key or block length is known for
			/// the given OID.
			/// </summary>
			protected internal virtual void GetDefaultKeyAndBlockLengths(byte[]  OID, ref int   KeyLen, ref int   BlockLen) {
				KeyLen = 0;
				BlockLen = 0;
			}

			protected internal virtual void GetDefaultKeyAndBlockLengths(int  AlgID, ref int   KeyLen, ref int   BlockLen) {
				KeyLen = 0;
				BlockLen = 0;
			}

			/// <summary>
			/// Reports a block cipher; IsStreamCipher reaches this through GetNetIsStreamCipher and
			/// GetMetaClass, and that answer switches Update and Finalize to their pass-through
			/// paths.
			/// </summary>
			protected internal virtual bool GetIsStreamCipher() {
				return  false;
			}

			/// <summary>
			/// No OID is recognised at this level; the static IsAlgorithmSupported helpers below
			/// return this answer.
			/// </summary>
			protected internal virtual bool IsAlgorithmSupported(byte[]  AlgOID) {
				return  false;
			}

			protected internal virtual bool IsAlgorithmSupported(int  AlgID) {
				return  false;
			}

		}

		/// <summary>
		/// Key value and IV, accepted only through SetKeyMaterial after its length checks. Both
		/// Initialize methods read its IV without a null check, so key material must be assigned
		/// first.
		/// </summary>
		protected internal SBCryptoProv.TElCustomCryptoKey FKeyMaterial;
		
		/// <summary>
		/// Mode of operation, fixed by the constructor: cmDefault becomes cmCBC for block ciphers,
		/// while stream ciphers keep cmDefault.
		/// </summary>
		protected internal TSBBuiltInSymmetricCryptoMode FMode;
		
		/// <summary>
		/// True while GCM or CCM input is associated data, which is authenticated but neither
		/// encrypted nor output. InitializeGCM always sets it; InitializeCCM sets it only when
		/// AssociatedDataSize is above zero.
		/// </summary>
		protected internal bool FAssociatedData;
		
		/// <summary>
		/// GCM uses a 12-byte nonce directly and hashes any other length; CCM accepts 7 to 13
		/// bytes. It is read only when encryption or decryption is initialised.
		/// </summary>
		protected internal byte[] FNonce;
		
		/// <summary>
		/// GCM hash subkey: the encryption of an all-zero block, computed in InitializeGCM and
		/// passed to every GHASH call.
		/// </summary>
		protected internal byte[] FGCMH;
		
		/// <summary>
		/// Running authentication value: the GHASH accumulator for GCM, or the CBC-MAC chaining
		/// block for CCM. Finalization XORs it with the encrypted FAEADCtr0 to form the tag.
		/// </summary>
		protected internal byte[] FAEADY;
		
		/// <summary>
		/// Initial counter block, kept unchanged so that it can mask the tag at finalization.
		/// FVector starts one counter step past it.
		/// </summary>
		protected internal byte[] FAEADCtr0;
		
		/// <summary>
		/// Byte count of associated data passed through the Update methods. GCM finalization shifts
		/// it left by 3 to get a bit count, overwriting the byte value.
		/// </summary>
		protected internal long FAEADASize;
		
		/// <summary>
		/// Byte count of payload passed through the Update methods; in GCM and CCM decryption it
		/// also includes the trailing tag bytes.
		/// </summary>
		protected internal long FAEADPSize;
		
		/// <summary>
		/// Declared associated data length for CCM. It must be set before initialisation, because
		/// InitializeCCM encodes it, and finalization compares it with FAEADASize.
		/// </summary>
		protected internal long FAssociatedDataSize;
		
		/// <summary>
		/// Declared payload length for CCM. InitializeCCM writes it into the first MAC block, and
		/// finalization compares it with the processed count.
		/// </summary>
		protected internal long FPayloadSize;
		
		/// <summary>
		/// Number of tag bytes written after the ciphertext or expected at the end of the input.
		/// The constructor sets it to the block size at that moment, which is 0 for a block cipher,
		/// so GCM and CCM callers set TagSize themselves.
		/// </summary>
		protected internal int FTagSize;
		
		/// <summary>
		/// Set at the end of InitializeEncryption or InitializeDecryption. SetAssociatedData reads
		/// it to decide whether to flush buffered associated data through the encrypt path or the
		/// decrypt path.
		/// </summary>
		protected internal TSBBuiltInSymmetricCryptoOperation FOperation;
		
		/// <summary>
		/// Direction of the CTR counter increment. False carries from the last byte toward the
		/// first; true carries from the first byte toward the last.
		/// </summary>
		protected internal bool FCTRLittleEndian;
		
		/// <summary>
		/// Key length in bytes; 0 until key material with a non-empty value is assigned, after
		/// which later keys must match it.
		/// </summary>
		protected internal int FKeySize;
		
		/// <summary>
		/// Block length in bytes. A stream cipher fixes it at 1; for a block cipher it is 0 until a
		/// key with a non-empty IV sets it to the IV length.
		/// </summary>
		protected internal int FBlockSize;
		
		/// <summary>
		/// Only cpNone and cpPKCS5 are handled; any other value raises an internal error in the
		/// size estimate, AddPadding and decryption finalization.
		/// </summary>
		protected internal TSBBuiltInSymmetricCipherPadding FPadding;
		
		/// <summary>
		/// Working copy of the IV. Processing mutates it as the CBC chaining block, the CTR, GCM
		/// and CCM counter, or the CFB8 feedback register.
		/// </summary>
		protected internal byte[] FVector;
		
		/// <summary>
		/// Unused keystream bytes left in the current CTR or CFB8 block. A value equal to
		/// FBlockSize means no partly used block is pending.
		/// </summary>
		protected internal int FBytesLeft;
		
		/// <summary>
		/// Multipurpose buffer. It holds partial-block input for ECB, CBC, GCM and CCM encryption,
		/// the current keystream block for CTR, the CCM associated-data length prefix, and all
		/// buffered GCM or CCM ciphertext during decryption.
		/// </summary>
		protected internal byte[] FTail;
		
		/// <summary>
		/// Last decrypted block, held back while padding is active so that FinalizeDecryption can
		/// strip the pad bytes from it. It is empty before the first full block arrives.
		/// </summary>
		protected internal byte[] FPadBytes;
		
		/// <summary>
		/// Algorithm identifier; the constructor sets it to the empty buffer.
		/// </summary>
		protected internal byte[] FOID;

		protected internal SBUtils.TSBProgressEvent FOnProgress;

		/// <summary>
		/// Returns true to continue. It returns false only when a handler sets Cancel, and with no
		/// handler attached it always returns true.
		/// </summary>
		protected bool DoProgress(long Total, long Current) {
			bool Cancel = false;
			if (FOnProgress != null) {
				FOnProgress(this, Total, Current, ref Cancel);
			}
			return !Cancel;
		}

		/// <summary>
		/// Checks the new key against known sizes, then adopts its lengths. Example: with FKeySize
		/// 0 and FBlockSize 0, a 32-byte value with a 16-byte IV is accepted and sets FKeySize 32
		/// and FBlockSize 16. A later 24-byte key then fails the key size check.
		/// </summary>
		protected virtual void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey  Material) {
			int ValueLen = (Material.Value != null) ? Material.Value.Length : 0;
			int IVLen = (Material.IV != null) ? Material.IV.Length : 0;
			if ((FKeySize > 0)) {
				if ((ValueLen != FKeySize)) {
					throw new EElSymmetricCryptoError("Invalid key material");
				}
			}
			// Stream ciphers skip every IV check, because their FBlockSize is fixed at 1.
			if ((!IsStreamCipher)) {
				if ((FBlockSize > 0)) {
					if (!((IVLen == FBlockSize) || (IVLen == 0))) {
						throw new EElSymmetricCryptoError("Invalid key material");
					}
				}
				// Only ECB, GCM, CCM and cmDefault may run without an IV. CBC, CTR and CFB8 need
				// FVector to be exactly one block long when data is processed.
				if (((IVLen == 0) && !((FMode == TSBBuiltInSymmetricCryptoMode.cmDefault) || (FMode == TSBBuiltInSymmetricCryptoMode.cmECB) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCCM) || (FMode == TSBBuiltInSymmetricCryptoMode.cmGCM)))) {
					throw new EElSymmetricCryptoError("Invalid key material");
				}
			}
			// The material is stored before the sizes are updated, so the checks above always
			// compare against the sizes from earlier keys.
			FKeyMaterial = Material;
			if ((!IsStreamCipher) && (IVLen > 0)) {
				FBlockSize = IVLen;
			}
			// An empty or null key value leaves the previous FKeySize in place.
			if ((ValueLen > 0)) {
				FKeySize = ValueLen;
			}
		}

		/// <summary>
		/// Valid only in GCM and CCM mode. Changing from true to false ends the associated-data
		/// phase and flushes its buffered bytes. Changing from false to true is rejected, and
		/// setting the current value again does nothing.
		/// </summary>
		protected void SetAssociatedData(bool  Value) {
			if (((FMode == TSBBuiltInSymmetricCryptoMode.cmGCM) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCCM))) {
				if ((FAssociatedData && !(Value))) {
					int TailLen = (FTail != null) ? FTail.Length : 0;
					if ((TailLen > 0)) {
						int i;
						// During encryption FTail holds less than one block. It is zero-filled to
						// a full block and passed to InternalEncrypt, which in the associated-data
						// phase only hashes or MACs it and writes no output. Example: 5 leftover
						// bytes receive 11 zero bytes.
						if ((FOperation == TSBBuiltInSymmetricCryptoOperation.coEncryption)) {
							SBUtils.__Global.SetLength(ref FTail, FBlockSize);
							for (i = TailLen; i < FBlockSize; i++) {
								FTail[i] = 0;
							}
							InternalEncrypt(FTail, 0, ref FTail, 0, FBlockSize);
							SBUtils.__Global.SetLength(ref FTail, 0);
						}
						else if ((FOperation == TSBBuiltInSymmetricCryptoOperation.coDecryption)) {
							int AlignedLen = (((TailLen + FBlockSize) - 1) / FBlockSize) * FBlockSize;
							SBUtils.__Global.SetLength(ref FTail, AlignedLen);
							for (i = TailLen; i < AlignedLen; i++) {
								FTail[i] = 0;
							}
							InternalDecrypt(FTail, 0, ref FTail, 0, AlignedLen);
							SBUtils.__Global.SetLength(ref FTail, 0);
						}
					}
					// Cleared only after the flush, so the flush above still takes the
					// associated-data branch of InternalEncrypt or InternalDecrypt.
					FAssociatedData = false;
				}
				else {
					if (((!FAssociatedData) && Value)) {
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid property value");
					}
				}
			}
			else {
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid cipher mode of operation");
			}
		}

		/// <summary>
		/// Size must be below the block size. With cpNone the result is just the Size input bytes.
		/// With PKCS5 it is one full block, padded with bytes equal to the pad length. Example:
		/// block 16 and Size 13 give three bytes of value 3; Size 0 gives sixteen bytes of value
		/// 16.
		/// </summary>
		protected byte[] AddPadding(byte[] Block, int BlockIndex, int Size) {
			byte[] result = default(byte[]);
			if ((Size >= FBlockSize)) {
				throw new EElSymmetricCryptoError("Internal error");
			}
			int i;
			if ((FPadding == TSBBuiltInSymmetricCipherPadding.cpNone)) {
				SBUtils.__Global.SetLength(ref result, Size);
				if ((Size > 0)) {
					SBUtils.__Global.Move(Block, BlockIndex, result, 0, Size);
				}
			}
			else {
				if ((FPadding == TSBBuiltInSymmetricCipherPadding.cpPKCS5)) {
					SBUtils.__Global.SetLength(ref result, FBlockSize);
					SBUtils.__Global.Move(Block, BlockIndex, result, 0, Size);
					for (i = Size; i < FBlockSize; i++) {
						result[i] = ((byte)((FBlockSize - Size)));
					}
				}
				else {
					throw new EElSymmetricCryptoError("Internal error");
				}
			}
			return result;
		}

		/// <summary>
		/// Upper bound of output bytes for a one-shot call. Stream ciphers, CTR and CFB8 preserve
		/// the length. PKCS5 encryption rounds up to the next whole block, always adding padding:
		/// 30 bytes give 32 and 32 bytes give 48. Decryption returns the input size because padding
		/// is removed later.
		/// </summary>
		protected int EstimatedOutputSize(int InputSize, bool Encrypt) {
			int result;
			if (IsStreamCipher) {
				result = InputSize;
				return result;
			}
			if (((FMode == TSBBuiltInSymmetricCryptoMode.cmCTR) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8))) {
				result = InputSize;
				return result;
			}
			if (Encrypt) {
				if ((FPadding == TSBBuiltInSymmetricCipherPadding.cpPKCS5)) {
					result = ((InputSize + FBlockSize) - (InputSize % FBlockSize));
				}
				else {
					if ((FPadding == TSBBuiltInSymmetricCipherPadding.cpNone)) {
						result = InputSize;
					}
					else {
						throw new EElSymmetricCryptoError("Internal exception");
					}
				}
			}
			else {
				if ((FPadding == TSBBuiltInSymmetricCipherPadding.cpPKCS5)) {
					result = InputSize;
				}
				else {
					if ((FPadding == TSBBuiltInSymmetricCipherPadding.cpNone)) {
						result = InputSize;
					}
					else {
						throw new EElSymmetricCryptoError("Internal exception");
					}
				}
			}
			// GCM and CCM encryption also write the tag.
			if ((Encrypt && ((FMode == TSBBuiltInSymmetricCryptoMode.cmGCM) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCCM)))) {
				result = (result + FTagSize);
			}
			return result;
		}

		/// <summary>
		/// Processes Size bytes starting at InIndex in the current mode, updating FVector and the
		/// AEAD state. ECB, CBC, GCM and CCM handle only whole blocks (Size / FBlockSize) and
		/// ignore any remainder, so callers pass aligned sizes. CTR and CFB8 accept any length and
		/// carry partial-block state across calls in FBytesLeft and FTail.
		/// </summary>
		protected virtual void InternalEncrypt(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size) {
			byte[] EncryptTemporaryBlock = default(byte[]);
			int i;
			int j;
			int Count;
			int BytesCopied;
			int BlockOffset;
			BlockOffset = OutIndex;
			BytesCopied = InIndex;
			Count = (Size / FBlockSize);
			if ((FMode == TSBBuiltInSymmetricCryptoMode.cmECB)) {
				for (i = 0; i < Count; i++) {
					EncryptBlock(Buffer, BytesCopied, ref OutBuffer, BlockOffset);
					BytesCopied = (BytesCopied + FBlockSize);
					BlockOffset = (BlockOffset + FBlockSize);
				}
			}
			else if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCBC)) {
				// CBC needs a chaining value exactly one block long, taken from the IV by
				// InitializeEncryption.
				if (((FVector != null ? FVector.Length : 0) != FBlockSize)) {
					throw new EElSymmetricCryptoError("Invalid key material");
				}
				for (i = 0; i < Count; i++) {
					// Each plaintext block is XORed into FVector and encrypted, and the ciphertext
					// is then copied back into FVector as the chaining value for the next block.
					for (j = 0; j < FBlockSize; j++) {
						FVector[j] = ((byte)((FVector[j] ^ Buffer[BytesCopied + j])));
					}
					EncryptBlock(FVector, 0, ref OutBuffer, BlockOffset);
					SBUtils.__Global.Move(OutBuffer, BlockOffset, FVector, 0, FBlockSize);
					BytesCopied = (BytesCopied + FBlockSize);
					BlockOffset = (BlockOffset + FBlockSize);
				}
			}
			else if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCTR)) {
				if (((FVector != null ? FVector.Length : 0) != FBlockSize)) {
					throw new EElSymmetricCryptoError("Invalid key material");
				}
				// First uses the keystream left in FTail by the previous call. Example: block 16
				// with 5 bytes already used leaves FBytesLeft 11, so reading starts at FTail[16 -
				// 11] = FTail[5]. A 3-byte input then leaves FBytesLeft at 8.
				if ((FBytesLeft < FBlockSize)) {
					Count = ((int)(SBUtils.__Global.Min(((long)(FBytesLeft)), ((long)(Size)))));
					for (i = 0; i < Count; i++) {
						OutBuffer[BlockOffset + i] = ((byte)((Buffer[BytesCopied + i] ^ FTail[(FBlockSize - FBytesLeft) + i])));
					}
					FBytesLeft = (FBytesLeft - Count);
					BlockOffset = (BlockOffset + Count);
					BytesCopied = (BytesCopied + Count);
					Size = (Size - Count);
					// The counter advances only once a keystream block is fully used. In this
					// big-endian branch the carry runs from the last byte, so a counter ending 00
					// FF becomes 01 00.
					if ((FBytesLeft == 0)) {
						if ((!(FCTRLittleEndian))) {
							for (i = FBlockSize - 1; i >= 0; i--) {
								if ((FVector[i] == 255)) {
									FVector[i] = 0;
								}
								else {
									FVector[i] = ((byte)((FVector[i] + 1)));
									break;
								}
							}
						}
						else {
							// Little-endian branch: the carry runs from the first byte upward.
							for (i = 0; i < FBlockSize; i++) {
								if ((FVector[i] == 255)) {
									FVector[i] = 0;
								}
								else {
									FVector[i] = ((byte)((FVector[i] + 1)));
									break;
								}
							}
						}
						FBytesLeft = FBlockSize;
					}
				}
				// Whole blocks: each counter value is encrypted into a temporary keystream block,
				// XORed with the input, and the counter is incremented.
				Count = (Size / FBlockSize);
				SBUtils.__Global.SetLength(ref EncryptTemporaryBlock, FBlockSize);
				for (i = 0; i < Count; i++) {
					EncryptBlock(FVector, 0, ref EncryptTemporaryBlock, 0);
					for (j = 0; j < FBlockSize; j++) {
						OutBuffer[BlockOffset + j] = ((byte)((EncryptTemporaryBlock[j] ^ Buffer[BytesCopied + j])));
					}
					BlockOffset = (BlockOffset + FBlockSize);
					BytesCopied = (BytesCopied + FBlockSize);
					if ((!(FCTRLittleEndian))) {
						for (j = FBlockSize - 1; j >= 0; j--) {
							if ((FVector[j] == 255)) {
								FVector[j] = 0;
							}
							else {
								FVector[j] = ((byte)((FVector[j] + 1)));
								break;
							}
						}
					}
					else {
						for (j = 0; j < FBlockSize; j++) {
							if ((FVector[j] == 255)) {
								FVector[j] = 0;
							}
							else {
								FVector[j] = ((byte)((FVector[j] + 1)));
								break;
							}
						}
					}
				}
				// A trailing partial block generates a fresh keystream block into FTail and uses
				// it from offset 0. FBytesLeft equals FBlockSize at this point, because the first
				// step either consumed all pending bytes or found none. The unused rest stays in
				// FTail for the next call.
				Size = (Size - (Count * FBlockSize));
				if ((Size > 0)) {
					SBUtils.__Global.SetLength(ref FTail, FBlockSize);
					EncryptBlock(FVector, 0, ref FTail, 0);
					Count = Size;
					for (i = 0; i < Count; i++) {
						OutBuffer[BlockOffset + i] = ((byte)((Buffer[BytesCopied + i] ^ FTail[(FBlockSize - FBytesLeft) + i])));
					}
					FBytesLeft = (FBytesLeft - Count);
					if ((FBytesLeft == 0)) {
						if ((!(FCTRLittleEndian))) {
							for (i = FBlockSize - 1; i >= 0; i--) {
								if ((FVector[i] == 255)) {
									FVector[i] = 0;
								}
								else {
									FVector[i] = ((byte)((FVector[i] + 1)));
									break;
								}
							}
						}
						else {
							for (i = 0; i < FBlockSize; i++) {
								if ((FVector[i] == 255)) {
									FVector[i] = 0;
								}
								else {
									FVector[i] = ((byte)((FVector[i] + 1)));
									break;
								}
							}
						}
						FBytesLeft = FBlockSize;
					}
				}
			}
			else if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8)) {
				if (((FVector != null ? FVector.Length : 0) != FBlockSize)) {
					throw new EElSymmetricCryptoError("Invalid key material");
				}
				// Leading partial step. FVector[0..FBytesLeft) still holds unused keystream, so
				// the input is XORed with its front bytes. The register is then shifted left by
				// Count, and the ciphertext just produced is appended at its end.
				if ((FBytesLeft < FBlockSize)) {
					Count = ((int)(SBUtils.__Global.Min(((long)(FBytesLeft)), ((long)(Size)))));
					for (i = 0; i < Count; i++) {
						OutBuffer[BlockOffset + i] = ((byte)((Buffer[BytesCopied + i] ^ FVector[i])));
					}
					for (i = 0; i < FBlockSize - Count; i++) {
						FVector[i] = FVector[i + Count];
					}
					for (i = FBlockSize - Count; i < FBlockSize; i++) {
						// The index works out to OutBuffer[BlockOffset + (i - (FBlockSize -
						// Count))], that is, the Count ciphertext bytes written by the loop above,
						// in order.
						FVector[i] = OutBuffer[((BlockOffset + i) - FBlockSize) + Count];
					}
					FBytesLeft = (FBytesLeft - Count);
					BlockOffset = (BlockOffset + Count);
					BytesCopied = (BytesCopied + Count);
					Size = (Size - Count);
					// Once all keystream is used, FVector holds exactly the previous ciphertext
					// block, which becomes the input to the next block encryption.
					if ((FBytesLeft == 0)) {
						FBytesLeft = FBlockSize;
					}
				}
				Count = (Size / FBlockSize);
				SBUtils.__Global.SetLength(ref EncryptTemporaryBlock, FBlockSize);
				for (i = 0; i < Count; i++) {
					EncryptBlock(FVector, 0, ref EncryptTemporaryBlock, 0);
					for (j = 0; j < FBlockSize; j++) {
						OutBuffer[BlockOffset + j] = ((byte)((EncryptTemporaryBlock[j] ^ Buffer[BytesCopied + j])));
					}
					// Full-block feedback: the ciphertext block just written replaces the whole
					// register.
					SBUtils.__Global.Move(OutBuffer, BlockOffset, FVector, 0, FBlockSize);
					BlockOffset = (BlockOffset + FBlockSize);
					BytesCopied = (BytesCopied + FBlockSize);
				}
				Size = (Size - (Count * FBlockSize));
				// A trailing partial block encrypts the register in place and uses its first Size
				// bytes. Example: with block 16 and 5 bytes, FVector becomes keystream bytes 5..15
				// followed by the 5 ciphertext bytes, and FBytesLeft becomes 11.
				if ((Size > 0)) {
					EncryptBlock(FVector, 0, ref EncryptTemporaryBlock, 0);
					SBUtils.__Global.Move(EncryptTemporaryBlock, 0, FVector, 0, FBlockSize);
					Count = Size;
					for (i = 0; i < Count; i++) {
						OutBuffer[BlockOffset + i] = ((byte)((Buffer[BytesCopied + i] ^ FVector[i])));
					}
					for (i = 0; i < FBlockSize - Count; i++) {
						FVector[i] = FVector[i + Count];
					}
					for (i = FBlockSize - Count; i < FBlockSize; i++) {
						FVector[i] = OutBuffer[((BlockOffset + i) - FBlockSize) + Count];
					}
					FBytesLeft = (FBytesLeft - Count);
					if ((FBytesLeft == 0)) {
						FBytesLeft = FBlockSize;
					}
				}
			}
			else if ((FMode == TSBBuiltInSymmetricCryptoMode.cmGCM)) {
				Count = (Size / FBlockSize);
				SBUtils.__Global.SetLength(ref EncryptTemporaryBlock, FBlockSize);
				BytesCopied = InIndex;
				BlockOffset = OutIndex;
				// Payload phase: counter-mode encryption with GCMInc32 stepping FVector. The
				// ciphertext block is copied into the temporary buffer so that GHASH covers the
				// ciphertext rather than the plaintext.
				if ((!(FAssociatedData))) {
					for (i = 0; i < Count; i++) {
						EncryptBlock(FVector, 0, ref EncryptTemporaryBlock, 0);
						for (j = 0; j < FBlockSize; j++) {
							OutBuffer[BlockOffset + j] = ((byte)((EncryptTemporaryBlock[j] ^ Buffer[BytesCopied + j])));
						}
						SBUtils.__Global.Move(OutBuffer, BlockOffset, EncryptTemporaryBlock, 0, FBlockSize);
						BlockOffset = (BlockOffset + FBlockSize);
						BytesCopied = (BytesCopied + FBlockSize);
						__Global.GCMInc32(ref FVector, ref FVector);
						__Global.GHASH(FAEADY, EncryptTemporaryBlock, FGCMH, ref FAEADY);
					}
				}
				else {
					// Associated-data phase: input blocks are only folded into FAEADY, and nothing
					// is written to OutBuffer.
					BytesCopied = InIndex;
					for (i = 0; i < Count; i++) {
						SBUtils.__Global.Move(Buffer, BytesCopied, EncryptTemporaryBlock, 0, FBlockSize);
						__Global.GHASH(FAEADY, EncryptTemporaryBlock, FGCMH, ref FAEADY);
						BytesCopied = (BytesCopied + FBlockSize);
					}
				}
			}
			else if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCCM)) {
				// CBC-MAC over every input block, whether associated data or payload, with FAEADY
				// as the chaining value. This runs before encryption because the MAC is taken over
				// the plaintext.
				Count = (Size / FBlockSize);
				SBUtils.__Global.SetLength(ref EncryptTemporaryBlock, FBlockSize);
				BytesCopied = InIndex;
				for (i = 0; i < Count; i++) {
					for (j = 0; j < FBlockSize; j++) {
						EncryptTemporaryBlock[j] = ((byte)((FAEADY[j] ^ Buffer[BytesCopied + j])));
					}
					EncryptBlock(EncryptTemporaryBlock, 0, ref FAEADY, 0);
					BytesCopied = (BytesCopied + FBlockSize);
				}
				BytesCopied = InIndex;
				BlockOffset = OutIndex;
				// Payload phase only: counter-mode encryption, with CCMInc24 stepping FVector.
				if ((!(FAssociatedData))) {
					for (i = 0; i < Count; i++) {
						EncryptBlock(FVector, 0, ref EncryptTemporaryBlock, 0);
						for (j = 0; j < FBlockSize; j++) {
							OutBuffer[BlockOffset + j] = ((byte)((EncryptTemporaryBlock[j] ^ Buffer[BytesCopied + j])));
						}
						BlockOffset = (BlockOffset + FBlockSize);
						BytesCopied = (BytesCopied + FBlockSize);
						__Global.CCMInc24(ref FVector, ref FVector);
					}
				}
			}
			else {
				throw new EElSymmetricCryptoError("Unsupported operation");
			}
		}

		/// <summary>
		/// Single-block primitive: encrypts FBlockSize bytes at Index into OutBuffer at OutIndex.
		/// Every mode and the GCM and CCM setup call it, including CTR, CFB8, GCM and CCM
		/// decryption.
		/// </summary>
		protected virtual void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex) {
		}

		/// <summary>
		/// Length-taking form, used only for stream ciphers by EncryptUpdate.
		/// </summary>
		protected virtual void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size) {
		}

		/// <summary>
		/// Mirror of InternalEncrypt, with the same whole-block and partial-block rules. CTR, CFB8,
		/// GCM and CCM call EncryptBlock here, and only ECB and CBC call DecryptBlock.
		/// </summary>
		protected virtual void InternalDecrypt(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size) {
			byte[] DecryptTemporaryBlock = default(byte[]);
			int i;
			int j;
			int Count;
			int BytesCopied;
			int BlockOffset;
			BlockOffset = OutIndex;
			BytesCopied = InIndex;
			Count = (Size / FBlockSize);
			if ((FMode == TSBBuiltInSymmetricCryptoMode.cmECB)) {
				for (i = 0; i < Count; i++) {
					DecryptBlock(Buffer, BytesCopied, ref OutBuffer, BlockOffset);
					BytesCopied = (BytesCopied + FBlockSize);
					BlockOffset = (BlockOffset + FBlockSize);
				}
			}
			else if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCBC)) {
				if (((FVector != null ? FVector.Length : 0) != FBlockSize)) {
					throw new EElSymmetricCryptoError("Invalid key material");
				}
				// Each block is decrypted into a temporary buffer and XORed with the previous
				// ciphertext. The input ciphertext is saved into FVector before the plaintext is
				// written, so the chain stays correct when OutBuffer is the same array and
				// position as Buffer.
				SBUtils.__Global.SetLength(ref DecryptTemporaryBlock, FBlockSize);
				for (i = 0; i < Count; i++) {
					DecryptBlock(Buffer, BytesCopied, ref DecryptTemporaryBlock, 0);
					for (j = 0; j < FBlockSize; j++) {
						DecryptTemporaryBlock[j] = ((byte)((FVector[j] ^ DecryptTemporaryBlock[j])));
					}
					SBUtils.__Global.Move(Buffer, BytesCopied, FVector, 0, FBlockSize);
					SBUtils.__Global.Move(DecryptTemporaryBlock, 0, OutBuffer, BlockOffset, FBlockSize);
					BlockOffset = (BlockOffset + FBlockSize);
					BytesCopied = (BytesCopied + FBlockSize);
				}
			}
			else if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCTR)) {
				if (((FVector != null ? FVector.Length : 0) != FBlockSize)) {
					throw new EElSymmetricCryptoError("Invalid key material");
				}
				// Same keystream handling as CTR encryption: leftover bytes in FTail are used
				// first, and the counter is incremented when a block is exhausted.
				if ((FBytesLeft < FBlockSize)) {
					Count = ((int)(SBUtils.__Global.Min(((long)(FBytesLeft)), ((long)(Size)))));
					for (i = 0; i < Count; i++) {
						OutBuffer[BlockOffset + i] = ((byte)((Buffer[BytesCopied + i] ^ FTail[(FBlockSize - FBytesLeft) + i])));
					}
					FBytesLeft = (FBytesLeft - Count);
					BlockOffset = (BlockOffset + Count);
					BytesCopied = (BytesCopied + Count);
					Size = (Size - Count);
					if ((FBytesLeft == 0)) {
						if ((!(FCTRLittleEndian))) {
							for (i = FBlockSize - 1; i >= 0; i--) {
								if ((FVector[i] == 255)) {
									FVector[i] = 0;
								}
								else {
									FVector[i] = ((byte)((FVector[i] + 1)));
									break;
								}
							}
						}
						else {
							for (i = 0; i < FBlockSize; i++) {
								if ((FVector[i] == 255)) {
									FVector[i] = 0;
								}
								else {
									FVector[i] = ((byte)((FVector[i] + 1)));
									break;
								}
							}
						}
						FBytesLeft = FBlockSize;
					}
				}
				SBUtils.__Global.SetLength(ref DecryptTemporaryBlock, FBlockSize);
				Count = (Size / FBlockSize);
				for (i = 0; i < Count; i++) {
					EncryptBlock(FVector, 0, ref DecryptTemporaryBlock, 0);
					for (j = 0; j < FBlockSize; j++) {
						OutBuffer[BlockOffset + j] = ((byte)((DecryptTemporaryBlock[j] ^ Buffer[BytesCopied + j])));
					}
					BlockOffset = (BlockOffset + FBlockSize);
					BytesCopied = (BytesCopied + FBlockSize);
					if ((!(FCTRLittleEndian))) {
						for (j = FBlockSize - 1; j >= 0; j--) {
							if ((FVector[j] == 255)) {
								FVector[j] = 0;
							}
							else {
								FVector[j] = ((byte)((FVector[j] + 1)));
								break;
							}
						}
					}
					else {
						for (j = 0; j < FBlockSize; j++) {
							if ((FVector[j] == 255)) {
								FVector[j] = 0;
							}
							else {
								FVector[j] = ((byte)((FVector[j] + 1)));
								break;
							}
						}
					}
				}
				Size = (Size - (Count * FBlockSize));
				if ((Size > 0)) {
					SBUtils.__Global.SetLength(ref FTail, FBlockSize);
					EncryptBlock(FVector, 0, ref FTail, 0);
					Count = Size;
					for (i = 0; i < Count; i++) {
						OutBuffer[BlockOffset + i] = ((byte)((Buffer[BytesCopied + i] ^ FTail[(FBlockSize - FBytesLeft) + i])));
					}
					FBytesLeft = (FBytesLeft - Count);
					if ((FBytesLeft == 0)) {
						if ((!(FCTRLittleEndian))) {
							for (i = FBlockSize - 1; i >= 0; i--) {
								if ((FVector[i] == 255)) {
									FVector[i] = 0;
								}
								else {
									FVector[i] = ((byte)((FVector[i] + 1)));
									break;
								}
							}
						}
						else {
							for (i = 0; i < FBlockSize; i++) {
								if ((FVector[i] == 255)) {
									FVector[i] = 0;
								}
								else {
									FVector[i] = ((byte)((FVector[i] + 1)));
									break;
								}
							}
						}
						FBytesLeft = FBlockSize;
					}
				}
			}
			else if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8)) {
				if (((FVector != null ? FVector.Length : 0) != FBlockSize)) {
					throw new EElSymmetricCryptoError("Invalid key material");
				}
				// CFB8 decryption differs from encryption only in its feedback. The input
				// ciphertext, not the output, is shifted into FVector, which keeps both sides'
				// registers equal.
				if ((FBytesLeft < FBlockSize)) {
					Count = ((int)(SBUtils.__Global.Min(((long)(FBytesLeft)), ((long)(Size)))));
					for (i = 0; i < Count; i++) {
						OutBuffer[BlockOffset + i] = ((byte)((Buffer[BytesCopied + i] ^ FVector[i])));
					}
					for (i = 0; i < FBlockSize - Count; i++) {
						FVector[i] = FVector[i + Count];
					}
					for (i = FBlockSize - Count; i < FBlockSize; i++) {
						FVector[i] = Buffer[((BytesCopied + i) - FBlockSize) + Count];
					}
					FBytesLeft = (FBytesLeft - Count);
					BlockOffset = (BlockOffset + Count);
					BytesCopied = (BytesCopied + Count);
					Size = (Size - Count);
					if ((FBytesLeft == 0)) {
						FBytesLeft = FBlockSize;
					}
				}
				Count = (Size / FBlockSize);
				SBUtils.__Global.SetLength(ref DecryptTemporaryBlock, FBlockSize);
				for (i = 0; i < Count; i++) {
					EncryptBlock(FVector, 0, ref DecryptTemporaryBlock, 0);
					for (j = 0; j < FBlockSize; j++) {
						OutBuffer[BlockOffset + j] = ((byte)((DecryptTemporaryBlock[j] ^ Buffer[BytesCopied + j])));
					}
					// Full-block feedback comes from the received ciphertext block.
					SBUtils.__Global.Move(Buffer, BytesCopied, FVector, 0, FBlockSize);
					BlockOffset = (BlockOffset + FBlockSize);
					BytesCopied = (BytesCopied + FBlockSize);
				}
				Size = (Size - (Count * FBlockSize));
				if ((Size > 0)) {
					EncryptBlock(FVector, 0, ref DecryptTemporaryBlock, 0);
					SBUtils.__Global.Move(DecryptTemporaryBlock, 0, FVector, 0, FBlockSize);
					Count = Size;
					for (i = 0; i < Count; i++) {
						OutBuffer[BlockOffset + i] = ((byte)((Buffer[BytesCopied + i] ^ FVector[i])));
					}
					for (i = 0; i < FBlockSize - Count; i++) {
						FVector[i] = FVector[i + Count];
					}
					for (i = FBlockSize - Count; i < FBlockSize; i++) {
						FVector[i] = Buffer[((BytesCopied + i) - FBlockSize) + Count];
					}
					FBytesLeft = (FBytesLeft - Count);
					if ((FBytesLeft == 0)) {
						FBytesLeft = FBlockSize;
					}
				}
			}
			else if ((FMode == TSBBuiltInSymmetricCryptoMode.cmGCM)) {
				Count = (Size / FBlockSize);
				SBUtils.__Global.SetLength(ref DecryptTemporaryBlock, FBlockSize);
				BytesCopied = InIndex;
				// Payload phase: the ciphertext block is hashed before the temporary buffer is
				// reused for keystream, because GHASH covers ciphertext. The counter then advances
				// with GCMInc32.
				if ((!(FAssociatedData))) {
					BlockOffset = OutIndex;
					for (i = 0; i < Count; i++) {
						SBUtils.__Global.Move(Buffer, BytesCopied, DecryptTemporaryBlock, 0, FBlockSize);
						__Global.GHASH(FAEADY, DecryptTemporaryBlock, FGCMH, ref FAEADY);
						EncryptBlock(FVector, 0, ref DecryptTemporaryBlock, 0);
						for (j = 0; j < FBlockSize; j++) {
							OutBuffer[BlockOffset + j] = ((byte)((DecryptTemporaryBlock[j] ^ Buffer[BytesCopied + j])));
						}
						BlockOffset = (BlockOffset + FBlockSize);
						BytesCopied = (BytesCopied + FBlockSize);
						__Global.GCMInc32(ref FVector, ref FVector);
					}
				}
				else {
					// Associated-data phase: blocks are only hashed into FAEADY.
					for (i = 0; i < Count; i++) {
						SBUtils.__Global.Move(Buffer, BytesCopied, DecryptTemporaryBlock, 0, FBlockSize);
						__Global.GHASH(FAEADY, DecryptTemporaryBlock, FGCMH, ref FAEADY);
						BytesCopied = (BytesCopied + FBlockSize);
					}
				}
			}
			else if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCCM)) {
				Count = (Size / FBlockSize);
				SBUtils.__Global.SetLength(ref DecryptTemporaryBlock, FBlockSize);
				BytesCopied = InIndex;
				// Payload phase: the block is decrypted first, because CCM authenticates the
				// plaintext. The plaintext just written to OutBuffer is XORed with FAEADY and
				// encrypted to continue the CBC-MAC, so OutBuffer must not be changed between
				// these steps.
				if ((!(FAssociatedData))) {
					BlockOffset = OutIndex;
					for (i = 0; i < Count; i++) {
						EncryptBlock(FVector, 0, ref DecryptTemporaryBlock, 0);
						for (j = 0; j < FBlockSize; j++) {
							OutBuffer[BlockOffset + j] = ((byte)((DecryptTemporaryBlock[j] ^ Buffer[BytesCopied + j])));
							DecryptTemporaryBlock[j] = ((byte)((OutBuffer[BlockOffset + j] ^ FAEADY[j])));
						}
						BlockOffset = (BlockOffset + FBlockSize);
						BytesCopied = (BytesCopied + FBlockSize);
						EncryptBlock(DecryptTemporaryBlock, 0, ref FAEADY, 0);
						__Global.CCMInc24(ref FVector, ref FVector);
					}
				}
				else {
					// Associated-data phase: CBC-MAC only, with no output.
					for (i = 0; i < Count; i++) {
						for (j = 0; j < FBlockSize; j++) {
							DecryptTemporaryBlock[j] = ((byte)((FAEADY[j] ^ Buffer[BytesCopied + j])));
						}
						EncryptBlock(DecryptTemporaryBlock, 0, ref FAEADY, 0);
						BytesCopied = (BytesCopied + FBlockSize);
					}
				}
			}
			else {
				throw new EElSymmetricCryptoError("Unsupported operation");
			}
		}

		protected virtual void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex) {
		}

		protected virtual void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size) {
		}

		/// <summary>
		/// Key schedule hooks. InitializeDecryption uses the decryption schedule only for ECB and
		/// CBC; every other mode, decryption included, uses only the forward cipher.
		/// </summary>
		protected virtual void ExpandKeyForEncryption() {
		}

		protected virtual void ExpandKeyForDecryption() {
		}

		/// <summary>
		/// Sets up GCM for a 16-byte block cipher. It computes H as the encryption of zero, clears
		/// FAEADY and derives the initial counter FAEADCtr0 from the nonce. FVector then starts one
		/// GCMInc32 step later, the byte counters are reset, and the associated-data phase begins.
		/// </summary>
		protected virtual void InitializeGCM() {
			byte[] ZeroBlock = default(byte[]);
			int i;
			int j;
			if ((FBlockSize != 16)) {
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid cipher mode of operation");
			}
			SBUtils.__Global.SetLength(ref FGCMH, 16);
			SBUtils.__Global.SetLength(ref ZeroBlock, 16);
			SBUtils.__Global.SetLength(ref FAEADY, 16);
			SBUtils.__Global.FillChar(ZeroBlock, 16, 0, 0);
			// Needs the encryption key schedule, so both Initialize methods expand the key before
			// calling this.
			EncryptBlock(ZeroBlock, 0, ref FGCMH, 0);
			SBUtils.__Global.FillChar(FAEADY, 16, 0, 0);
			SBUtils.__Global.SetLength(ref FAEADCtr0, 16);
			int NonceLen = (FNonce != null) ? FNonce.Length : 0;
			// A 12-byte nonce becomes the initial counter directly: the nonce, then bytes 00 00 00
			// 01.
			if ((NonceLen == 12)) {
				for (i = 0; i < 12; i++) {
					FAEADCtr0[i] = FNonce[i];
				}
				for (i = 12; i < 15; i++) {
					FAEADCtr0[i] = 0;
				}
				FAEADCtr0[15] = 1;
			}
			else {
				// Any other nonce length is zero-padded to a multiple of 16, followed by a 16-byte
				// block ending in the nonce bit length, and hashed. Example: a 20-byte nonce gives
				// j = 32 and a 48-byte buffer whose last byte holds 160.
				j = ((((NonceLen + 15) >> 4)) << 4);
				SBUtils.__Global.SetLength(ref ZeroBlock, j + 16);
				SBUtils.__Global.Move(FNonce, 0, ZeroBlock, 0, NonceLen);
				for (i = NonceLen; i < j + 16; i++) {
					ZeroBlock[i] = 0;
				}
				// Writes NonceLen * 8 big-endian into the final bytes, one byte per shift of 8,
				// until no bits remain.
				i = (ZeroBlock.Length - 1);
				j = (NonceLen << 3);
				while (j > 0) {
					ZeroBlock[i] = ((byte)((j & 255)));
					i--;
					j = (j >> 8);
				}
				__Global.GHASHData(ZeroBlock, FGCMH, ref FAEADCtr0);
			}
			SBUtils.__Global.SetLength(ref FVector, 16);
			__Global.GCMInc32(ref FAEADCtr0, ref FVector);
			FAEADASize = 0;
			FAEADPSize = 0;
			FAssociatedData = true;
		}

		/// <summary>
		/// Sets up CCM for a 16-byte block cipher. It validates the nonce, tag and payload length,
		/// builds the first MAC block B0 and encrypts it into FAEADY, prepares the associated-data
		/// length prefix, and derives the counter blocks. Nonce, TagSize, AssociatedDataSize and
		/// PayloadSize must all be set before initialisation.
		/// </summary>
		protected virtual void InitializeCCM() {
			byte[] B0 = default(byte[]);
			int i;
			if ((FBlockSize != 16)) {
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid cipher mode of operation");
			}
			int NonceLen = (FNonce != null) ? FNonce.Length : 0;
			if (((NonceLen < 7) || (NonceLen > 13))) {
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material");
			}
			if (!((FTagSize == 4) || (FTagSize == 6) || (FTagSize == 8) || (FTagSize == 10) || (FTagSize == 12) || (FTagSize == 14) || (FTagSize == 16))) {
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid property value");
			}
			// The bit count of PayloadSize must fit into the 15 - NonceLen length bytes written
			// into B0 below; with a 13-byte nonce that leaves 16 bits.
			if ((__Global.BitCount(FPayloadSize) > ((15 - NonceLen) * 8))) {
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid input block size");
			}
			SBUtils.__Global.SetLength(ref B0, 16);
			// Flags byte: ((TagSize - 2) << 2) | (14 - NonceLen). Example: tag 16 and nonce 12
			// give 56 | 2 = 58. Bit 64 is added below when associated data is present.
			B0[0] = ((byte)((((FTagSize - 2) << 2) | (14 - NonceLen))));
			for (i = 0; i < NonceLen; i++) {
				B0[i + 1] = FNonce[i];
			}
			// The payload length fills the bytes after the nonce, big-endian; with a 12-byte
			// nonce, bytes 13 to 15 hold bits 16..23, 8..15 and 0..7.
			for (i = NonceLen + 1; i <= 15; i++) {
				B0[i] = ((byte)((FPayloadSize >> ((15 - i) * 8))));
			}
			if ((FAssociatedDataSize > 0)) {
				B0[0] = ((byte)((B0[0] | 64)));
				FAssociatedData = true;
				// The associated data length prefix is placed in FTail so that the Update tail
				// logic MACs it together with the first associated data bytes. Below 65280 the
				// prefix is two bytes (20 becomes 00 14); up to 32 bits it is six bytes starting
				// 255 254; above that it is ten bytes starting 255 255.
				if ((FAssociatedDataSize < 65280)) {
					SBUtils.__Global.SetLength(ref FTail, 2);
					FTail[0] = ((byte)(((FAssociatedDataSize >> 8) & 255)));
					FTail[1] = ((byte)((FAssociatedDataSize & 255)));
				}
				else {
					if ((FAssociatedDataSize <= 4294967295L)) {
						SBUtils.__Global.SetLength(ref FTail, 6);
						FTail[0] = 255;
						FTail[1] = 254;
						FTail[2] = ((byte)(((FAssociatedDataSize >> 24) & 255)));
						FTail[3] = ((byte)(((FAssociatedDataSize >> 16) & 255)));
						FTail[4] = ((byte)(((FAssociatedDataSize >> 8) & 255)));
						FTail[5] = ((byte)((FAssociatedDataSize & 255)));
					}
					else {
						SBUtils.__Global.SetLength(ref FTail, 10);
						FTail[0] = 255;
						FTail[1] = 255;
						FTail[2] = ((byte)(((FAssociatedDataSize >> 56) & 255)));
						FTail[3] = ((byte)(((FAssociatedDataSize >> 48) & 255)));
						FTail[4] = ((byte)(((FAssociatedDataSize >> 40) & 255)));
						FTail[5] = ((byte)(((FAssociatedDataSize >> 32) & 255)));
						FTail[6] = ((byte)(((FAssociatedDataSize >> 24) & 255)));
						FTail[7] = ((byte)(((FAssociatedDataSize >> 16) & 255)));
						FTail[8] = ((byte)(((FAssociatedDataSize >> 8) & 255)));
						FTail[9] = ((byte)((FAssociatedDataSize & 255)));
					}
				}
			}
			else {
				// Without associated data the payload phase starts at once, and FTail stays empty.
				FAssociatedData = false;
			}
			FAEADASize = 0;
			FAEADPSize = 0;
			SBUtils.__Global.SetLength(ref FAEADY, 16);
			EncryptBlock(B0, 0, ref FAEADY, 0);
			SBUtils.__Global.SetLength(ref FAEADCtr0, 16);
			// The counter block keeps only the low three flag bits, 14 - NonceLen, followed by the
			// nonce and a zero counter. FVector starts one CCMInc24 step later, while FAEADCtr0 is
			// kept to mask the tag.
			FAEADCtr0[0] = ((byte)((B0[0] & 7)));
			for (i = 0; i < NonceLen; i++) {
				FAEADCtr0[i + 1] = FNonce[i];
			}
			for (i = NonceLen + 1; i <= 15; i++) {
				FAEADCtr0[i] = 0;
			}
			SBUtils.__Global.SetLength(ref FVector, 16);
			__Global.CCMInc24(ref FAEADCtr0, ref FVector);
		}

		/// <summary>
		/// Resolved through GetMetaClass so that the capability answer follows the meta class the
		/// instance reports.
		/// </summary>
		protected virtual bool GetNetIsStreamCipher() {
			return GetMetaClass().GetIsStreamCipher();
		}

		/// <summary>
		/// Recognises no algorithm ID, so construction always fails with the ID in the message.
		/// </summary>
		public TElBuiltInSymmetricCrypto(int  AlgID, TSBBuiltInSymmetricCryptoMode  Mode=  TSBBuiltInSymmetricCryptoMode.cmDefault) {
			throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", AlgID));
		}

		/// <summary>
		/// Recognises no OID, so construction always fails with the OID rendered as text in the
		/// message.
		/// </summary>
		public TElBuiltInSymmetricCrypto(byte[]  AlgOID, TSBBuiltInSymmetricCryptoMode  Mode=  TSBBuiltInSymmetricCryptoMode.cmDefault) {
			throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
		}

		/// <summary>
		/// A stream cipher is given block size 1 and no mode. A block cipher maps cmDefault to CBC
		/// and leaves the block size at 0 until key material supplies an IV. The tag size copies
		/// that block size, and the operation starts as coNone.
		/// </summary>
		public TElBuiltInSymmetricCrypto(TSBBuiltInSymmetricCryptoMode  Mode=  TSBBuiltInSymmetricCryptoMode.cmDefault) {
			if (IsStreamCipher) {
				FMode = TSBBuiltInSymmetricCryptoMode.cmDefault;
				FBlockSize = 1;
			}
			else {
				if ((Mode == TSBBuiltInSymmetricCryptoMode.cmDefault)) {
					Mode = TSBBuiltInSymmetricCryptoMode.cmCBC;
				}
				FMode = Mode;
				FBlockSize = 0;
			}
			FAssociatedData = false;
			FTagSize = FBlockSize;
			FKeyMaterial = null;
			FOID = SBUtils.__Global.EmptyBuffer;
			FKeySize = 0;
			FCTRLittleEndian = false;
			FOperation = TSBBuiltInSymmetricCryptoOperation.coNone;
		}

		/// <summary>
		/// Copies the IV into FVector so that processing never alters the key object. It then
		/// clears buffered input and marks CTR and CFB8 as having no leftover keystream. The key is
		/// expanded before the GCM or CCM setup because that setup calls EncryptBlock.
		/// </summary>
		public virtual void InitializeEncryption() {
			SBUtils.__Global.SetLength(ref FVector, (FKeyMaterial.IV != null ? ((FKeyMaterial.IV)).Length : 0));
			if ((FVector != null ? ((FVector)).Length : 0) > 0) {
				SBUtils.__Global.Move(FKeyMaterial.IV, 0, FVector, 0, (FVector != null ? ((FVector)).Length : 0));
			}
			SBUtils.__Global.SetLength(ref FTail, 0);
			if (((FMode == TSBBuiltInSymmetricCryptoMode.cmCTR) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8))) {
				FBytesLeft = FBlockSize;
			}
			ExpandKeyForEncryption();
			if ((FMode == TSBBuiltInSymmetricCryptoMode.cmGCM)) {
				InitializeGCM();
			}
			else {
				if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCCM)) {
					InitializeCCM();
				}
			}
			FOperation = TSBBuiltInSymmetricCryptoOperation.coEncryption;
		}

		/// <summary>
		/// Same reset as for encryption, and it also discards any held-back padded block. Only ECB
		/// and CBC use the decryption key schedule.
		/// </summary>
		public virtual void InitializeDecryption() {
			SBUtils.__Global.SetLength(ref FVector, (FKeyMaterial.IV != null ? ((FKeyMaterial.IV)).Length : 0));
			if ((FVector != null ? ((FVector)).Length : 0) > 0) {
				SBUtils.__Global.Move(FKeyMaterial.IV, 0, FVector, 0, (FVector != null ? ((FVector)).Length : 0));
			}
			if (((FMode == TSBBuiltInSymmetricCryptoMode.cmCTR) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8))) {
				FBytesLeft = FBlockSize;
			}
			SBUtils.__Global.SetLength(ref FTail, 0);
			SBUtils.__Global.SetLength(ref FPadBytes, 0);
			if (((FMode == TSBBuiltInSymmetricCryptoMode.cmECB) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCBC))) {
				ExpandKeyForDecryption();
			}
			else {
				ExpandKeyForEncryption();
			}
			if ((FMode == TSBBuiltInSymmetricCryptoMode.cmGCM)) {
				InitializeGCM();
			}
			else {
				if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCCM)) {
					InitializeCCM();
				}
			}
			FOperation = TSBBuiltInSymmetricCryptoOperation.coDecryption;
		}

		/// <summary>
		/// One-shot encryption. An OutSize of 0 is a size query: it returns the estimate from
		/// EstimatedOutputSize and processes nothing. Example: 100 bytes in CBC with PKCS5 and
		/// 16-byte blocks give 112. The update writes 96 bytes and keeps 4 in FTail, then
		/// finalization pads those 4 into one more block.
		/// </summary>
		public void Encrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize) {
			// ECB and CBC without padding accept only whole blocks, because the leftover would
			// otherwise stay in FTail and fail at finalization.
			if (((((!IsStreamCipher && ((InSize % FBlockSize) != 0)) && (FPadding == TSBBuiltInSymmetricCipherPadding.cpNone)) && ((FMode == TSBBuiltInSymmetricCryptoMode.cmECB) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCBC))))) {
				throw new EElSymmetricCryptoError("Invalid symmetric cipher padding");
			}
			int EstimatedOutSize = EstimatedOutputSize(InSize, true);
			if ((OutSize == 0)) {
				OutSize = EstimatedOutSize;
				return;
			}
			if ((OutSize < EstimatedOutSize)) {
				throw new EElSymmetricCryptoError("Buffer too small");
			}
			InitializeEncryption();
			int InSizeTemp;
			int OutSizeTemp;
			int BytesCopied;
			int BlockOffset;
			int TotalInBytes;
			TotalInBytes = InSize;
			BytesCopied = InIndex;
			BlockOffset = OutIndex;
			while ((InSize > 0)) {
				// Input is fed in pieces of at most 65536 bytes. Partial blocks carry between
				// pieces in FTail, and progress is reported after each piece; cancelling raises an
				// error.
				InSizeTemp = ((int)(SBUtils.__Global.Min(65536L, ((long)(InSize)))));
				OutSizeTemp = OutSize;
				EncryptUpdate(InBuffer, BytesCopied, InSizeTemp, ref OutBuffer, BlockOffset, ref OutSizeTemp);
				BytesCopied = (BytesCopied + InSizeTemp);
				BlockOffset = (BlockOffset + OutSizeTemp);
				InSize = (InSize - InSizeTemp);
				OutSize = (OutSize - OutSizeTemp);
				if (!(DoProgress(((long)(TotalInBytes)), ((long)(TotalInBytes - InSize))))) {
					throw new EElSymmetricCryptoError("Interrupted by user");
				}
			}
			// Remaining capacity before finalization, used to detect a final write larger than the
			// space left.
			int FinalAvailable = OutSize;
			FinalizeEncryption(ref OutBuffer, BlockOffset, ref OutSize);
			if ((OutSize > FinalAvailable)) {
				throw new EElSymmetricCryptoError("Buffer too small");
			}
			BlockOffset = (BlockOffset + OutSize);
			// Converts the end offset back into the total bytes written from OutIndex.
			OutSize = (BlockOffset - OutIndex);
		}

		/// <summary>
		/// Stream form: reads the remaining input in chunks of up to 16384 bytes and writes each
		/// chunk's output at once, then writes the finalization output. Unlike the array form, it
		/// reports no progress, and the input length is cast to int.
		/// </summary>
		public void Encrypt(System.IO.Stream InStream, System.IO.Stream OutStream) {
			int InSizeTemp;
			int OutSizeTemp;
			int MaxBufferSize;
			byte[] TempBufferIn = default(byte[]);
			byte[] TempBufferOut = default(byte[]);
			int TotalInBytes;
			TotalInBytes = ((int)((InStream.Length - InStream.Position)));
			if (!(IsStreamCipher)) {
				if ((((((TotalInBytes % FBlockSize) != 0) && (FPadding == TSBBuiltInSymmetricCipherPadding.cpNone)) && ((FMode == TSBBuiltInSymmetricCryptoMode.cmECB) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCBC))))) {
					throw new EElSymmetricCryptoError("Invalid symmetric cipher padding");
				}
			}
			MaxBufferSize = 16384;
			SBUtils.__Global.SetLength(ref TempBufferIn, MaxBufferSize);
			SBUtils.__Global.SetLength(ref TempBufferOut, MaxBufferSize);
			InitializeEncryption();
			while ((TotalInBytes > 0)) {
				InSizeTemp = InStream.Read(TempBufferIn, 0, ((int)(SBUtils.__Global.Min(((long)(MaxBufferSize)), ((long)(TotalInBytes))))));
				TotalInBytes = (TotalInBytes - InSizeTemp);
				OutSizeTemp = MaxBufferSize;
				EncryptUpdate(TempBufferIn, 0, InSizeTemp, ref TempBufferOut, 0, ref OutSizeTemp);
				OutStream.Write(TempBufferOut, 0, OutSizeTemp);
			}
			OutSizeTemp = MaxBufferSize;
			FinalizeEncryption(ref TempBufferOut, 0, ref OutSizeTemp);
			if ((OutSizeTemp > 0)) {
				OutStream.Write(TempBufferOut, 0, OutSizeTemp);
			}
		}

		/// <summary>
		/// Encrypts as many whole blocks as the pending tail plus new input allow, and keeps the
		/// rest in FTail. Example: block 16, 10 bytes pending and 25 new give 35 bytes in total, so
		/// 32 bytes are output. The tail is completed with 6 bytes, one more block is encrypted,
		/// and 3 bytes remain.
		/// </summary>
		public void EncryptUpdate(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize) {
			int EstimatedOutSize;
			if (((IsStreamCipher || (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8)) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCTR))) {
				EstimatedOutSize = InSize;
			}
			else if ((((FMode == TSBBuiltInSymmetricCryptoMode.cmGCM) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCCM)) && FAssociatedData)) {
				EstimatedOutSize = 0;
			}
			else {
				int TotalLen = (InSize + (FTail != null ? ((FTail)).Length : 0));
				EstimatedOutSize = TotalLen - (TotalLen % FBlockSize);
			}
			// With a null buffer or an OutSize of 0, the call only reports the needed size,
			// provided any output is expected.
			if (((EstimatedOutSize > 0) && ((OutBuffer == null) || (OutSize == 0)))) {
				OutSize = EstimatedOutSize;
				return;
			}
			if ((OutSize < EstimatedOutSize)) {
				throw new EElSymmetricCryptoError("Buffer too small");
			}
			// AEAD byte counters are updated before processing; GCM uses them for its final length
			// block and CCM checks them against the declared sizes.
			if ((((FMode == TSBBuiltInSymmetricCryptoMode.cmGCM) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCCM)))) {
				if (FAssociatedData) {
					FAEADASize = (FAEADASize + InSize);
				}
				else {
					FAEADPSize = (FAEADPSize + InSize);
				}
			}
			// Stream ciphers, CTR and CFB8 produce output for every input byte at once, so they
			// bypass the block tail logic.
			if (IsStreamCipher) {
				EncryptBlock(InBuffer, InIndex, ref OutBuffer, OutIndex, InSize);
				OutSize = InSize;
				return;
			}
			if (((FMode == TSBBuiltInSymmetricCryptoMode.cmCTR) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8))) {
				InternalEncrypt(InBuffer, InIndex, ref OutBuffer, OutIndex, InSize);
				OutSize = InSize;
				return;
			}
			int CopyLen;
			int BytesCopied;
			int BlockOffset;
			int BlocksToEncrypt;
			int TailLen;
			BytesCopied = InIndex;
			BlockOffset = OutIndex;
			TailLen = (FTail != null ? ((FTail)).Length : 0);
			// Too little for a block: the input is only appended to FTail.
			if (((InSize + TailLen) < FBlockSize)) {
				SBUtils.__Global.SetLength(ref FTail, (TailLen + InSize));
				SBUtils.__Global.Move(InBuffer, BytesCopied, FTail, TailLen, InSize);
				BlocksToEncrypt = 0;
			}
			else {
				// A pending tail is completed from the front of the input and encrypted first. The
				// remaining input is then split into whole blocks and a new tail, taken from its
				// end.
				if ((TailLen > 0)) {
					SBUtils.__Global.SetLength(ref FTail, FBlockSize);
					CopyLen = (FBlockSize - TailLen);
					SBUtils.__Global.Move(InBuffer, BytesCopied, FTail, TailLen, CopyLen);
					InternalEncrypt(FTail, 0, ref OutBuffer, BlockOffset, FBlockSize);
					BytesCopied = (BytesCopied + CopyLen);
					BlockOffset = (BlockOffset + FBlockSize);
					BlocksToEncrypt = (((InSize - CopyLen)) / FBlockSize);
					SBUtils.__Global.SetLength(ref FTail, (((InSize - CopyLen)) % FBlockSize));
					if (((FTail != null ? ((FTail)).Length : 0) > 0)) {
						SBUtils.__Global.Move(InBuffer, (BytesCopied + (BlocksToEncrypt * FBlockSize)), FTail, 0, ((FTail)).Length);
					}
				}
				else {
					// In the associated-data phase the estimate is 0, so the block count comes
					// from InSize instead.
					if (FAssociatedData) {
						BlocksToEncrypt = (InSize / FBlockSize);
					}
					else {
						BlocksToEncrypt = (EstimatedOutSize / FBlockSize);
					}
					SBUtils.__Global.SetLength(ref FTail, (InSize % FBlockSize));
					if (((FTail != null ? ((FTail)).Length : 0) > 0)) {
						SBUtils.__Global.Move(InBuffer, (BytesCopied + (BlocksToEncrypt * FBlockSize)), FTail, 0, ((FTail)).Length);
					}
				}
			}
			if ((BlocksToEncrypt > 0)) {
				InternalEncrypt(InBuffer, BytesCopied, ref OutBuffer, BlockOffset, BlocksToEncrypt * FBlockSize);
			}
			// Reports the estimate as written; in the associated-data phase that is 0, even though
			// blocks were hashed or MACed.
			OutSize = EstimatedOutSize;
		}

		/// <summary>
		/// Ends an encryption and writes any final bytes and tag. Stream ciphers, CTR and CFB8
		/// write nothing and only drop leftover keystream. GCM and CCM write the last ciphertext
		/// bytes and the tag, and padded ECB or CBC writes the padding block.
		/// </summary>
		public virtual void FinalizeEncryption(ref byte[] OutBuffer, int OutIndex, ref int OutSize) {
			int TagOffset;
			byte[] TempTail = SBUtils.__Global.EmptyArray;
			if (IsStreamCipher) {
				OutSize = 0;
				return;
			}
			if (((FMode == TSBBuiltInSymmetricCryptoMode.cmCTR) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8))) {
				SBUtils.__Global.SetLength(ref FTail, 0);
				OutSize = 0;
				return;
			}
			byte[] ZeroBlock = default(byte[]);
			int TailLen;
			int i;
			if ((FMode == TSBBuiltInSymmetricCryptoMode.cmGCM)) {
				// Space needed: the tag, plus the buffered payload bytes when the payload phase is
				// active. A null or too-small buffer only receives this size.
				TagOffset = FTagSize;
				if ((!(FAssociatedData))) {
					TagOffset = (TagOffset + (FTail != null ? ((FTail)).Length : 0));
				}
				if (((OutBuffer == null) || (OutSize < TagOffset))) {
					OutSize = TagOffset;
					return;
				}
				if (((FTail != null ? ((FTail)).Length : 0) > 0)) {
					TailLen = (FTail != null ? ((FTail)).Length : 0);
					SBUtils.__Global.SetLength(ref FTail, 16);
					SBUtils.__Global.SetLength(ref ZeroBlock, 16);
					for (i = TailLen; i < 16; i++) {
						FTail[i] = 0;
					}
					// Still in the associated-data phase: the payload is empty, and the
					// zero-padded associated data is hashed with no output.
					if (FAssociatedData) {
						__Global.GHASH(FAEADY, FTail, FGCMH, ref FAEADY);
						TailLen = 0;
					}
					else {
						// Payload tail: the current counter block is encrypted, XORed with the
						// tail and written out. The zero-padded ciphertext block is then hashed.
						EncryptBlock(FVector, 0, ref ZeroBlock, 0);
						for (i = 0; i < TailLen; i++) {
							FTail[i] = ((byte)((FTail[i] ^ ZeroBlock[i])));
						}
						SBUtils.__Global.Move(FTail, 0, OutBuffer, OutIndex, TailLen);
						for (i = TailLen; i < 16; i++) {
							FTail[i] = 0;
						}
						__Global.GHASH(FAEADY, FTail, FGCMH, ref FAEADY);
					}
				}
				else {
					TailLen = 0;
				}
				SBUtils.__Global.SetLength(ref ZeroBlock, 16);
				// The counters become bit lengths and fill the final GHASH block as two 64-bit
				// big-endian values. Example: 20 associated bytes and 40 payload bytes give 160
				// and 320.
				FAEADASize = (FAEADASize << 3);
				FAEADPSize = (FAEADPSize << 3);
				ZeroBlock[0] = ((byte)((FAEADASize >> 56)));
				ZeroBlock[1] = ((byte)(((FAEADASize >> 48) & 255)));
				ZeroBlock[2] = ((byte)(((FAEADASize >> 40) & 255)));
				ZeroBlock[3] = ((byte)(((FAEADASize >> 32) & 255)));
				ZeroBlock[4] = ((byte)(((FAEADASize >> 24) & 255)));
				ZeroBlock[5] = ((byte)(((FAEADASize >> 16) & 255)));
				ZeroBlock[6] = ((byte)(((FAEADASize >> 8) & 255)));
				ZeroBlock[7] = ((byte)((FAEADASize & 255)));
				ZeroBlock[8] = ((byte)((FAEADPSize >> 56)));
				ZeroBlock[9] = ((byte)(((FAEADPSize >> 48) & 255)));
				ZeroBlock[10] = ((byte)(((FAEADPSize >> 40) & 255)));
				ZeroBlock[11] = ((byte)(((FAEADPSize >> 32) & 255)));
				ZeroBlock[12] = ((byte)(((FAEADPSize >> 24) & 255)));
				ZeroBlock[13] = ((byte)(((FAEADPSize >> 16) & 255)));
				ZeroBlock[14] = ((byte)(((FAEADPSize >> 8) & 255)));
				ZeroBlock[15] = ((byte)((FAEADPSize & 255)));
				__Global.GHASH(FAEADY, ZeroBlock, FGCMH, ref FAEADY);
				// The tag is the GHASH result XORed with the encrypted initial counter; only the
				// first FTagSize bytes are written, after the tail.
				EncryptBlock(FAEADCtr0, 0, ref ZeroBlock, 0);
				for (i = 0; i < 16; i++) {
					FAEADY[i] = ((byte)((FAEADY[i] ^ ZeroBlock[i])));
				}
				SBUtils.__Global.Move(FAEADY, 0, OutBuffer, OutIndex + TailLen, FTagSize);
				OutSize = TailLen + FTagSize;
				FOperation = TSBBuiltInSymmetricCryptoOperation.coNone;
			}
			else {
				if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCCM)) {
					// The associated data and payload byte counts must equal the sizes declared
					// before InitializeCCM.
					if (((FAEADASize != FAssociatedDataSize) || (FAEADPSize != FPayloadSize))) {
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid input block size");
					}
					TagOffset = FTagSize;
					if ((!(FAssociatedData))) {
						TagOffset = (TagOffset + (FTail != null ? ((FTail)).Length : 0));
					}
					if (((OutBuffer == null) || (OutSize < TagOffset))) {
						OutSize = TagOffset;
						return;
					}
					if (((FTail != null ? ((FTail)).Length : 0) > 0)) {
						TailLen = (FTail != null ? ((FTail)).Length : 0);
						SBUtils.__Global.SetLength(ref FTail, 16);
						SBUtils.__Global.SetLength(ref ZeroBlock, 16);
						for (i = TailLen; i < FBlockSize; i++) {
							FTail[i] = 0;
						}
						// The zero-padded tail goes through InternalEncrypt, which always MACs it
						// and, in the payload phase, encrypts it. Only the first TailLen output
						// bytes are real ciphertext and copied out.
						InternalEncrypt(FTail, 0, ref ZeroBlock, 0, FBlockSize);
						if ((!(FAssociatedData))) {
							SBUtils.__Global.Move(ZeroBlock, 0, OutBuffer, OutIndex, TailLen);
						}
						else {
							TailLen = 0;
						}
					}
					else {
						TailLen = 0;
					}
					SBUtils.__Global.SetLength(ref ZeroBlock, 16);
					// The tag is the CBC-MAC in FAEADY XORed with the encrypted FAEADCtr0,
					// truncated to FTagSize bytes.
					EncryptBlock(FAEADCtr0, 0, ref ZeroBlock, 0);
					for (i = 0; i < 16; i++) {
						FAEADY[i] = ((byte)((FAEADY[i] ^ ZeroBlock[i])));
					}
					SBUtils.__Global.Move(FAEADY, 0, OutBuffer, OutIndex + TailLen, FTagSize);
					OutSize = TailLen + FTagSize;
					FOperation = TSBBuiltInSymmetricCryptoOperation.coNone;
				}
				else {
					// With PKCS5 the tail is always shorter than a block, so padding yields
					// exactly one block. FTail is cleared first so that EncryptUpdate sees only
					// the padded block; an empty tail becomes a full block of pad bytes.
					if ((FPadding == TSBBuiltInSymmetricCipherPadding.cpPKCS5)) {
						if ((OutBuffer == null)) {
							OutSize = BlockSize;
							return;
						}
						TempTail = AddPadding(FTail, 0, (FTail != null ? ((FTail)).Length : 0));
						SBUtils.__Global.SetLength(ref FTail, 0);
						EncryptUpdate(TempTail, 0, (TempTail != null ? ((TempTail)).Length : 0), ref OutBuffer, OutIndex, ref OutSize);
					}
					else {
						// Without padding, leftover bytes cannot form a block, so any tail is an
						// error.
						if (((FTail != null ? ((FTail)).Length : 0) == 0)) {
							OutSize = 0;
						}
						else {
							throw new EElSymmetricCryptoError("Invalid symmetric cipher padding");
						}
					}
					FOperation = TSBBuiltInSymmetricCryptoOperation.coNone;
				}
			}
		}

		/// <summary>
		/// One-shot decryption: one DecryptUpdate and one finalization into the remaining space.
		/// Example: CBC with PKCS5 and 32 bytes. The update writes 16 bytes and holds the last
		/// block back, and finalization adds 16 minus the pad length. For GCM and CCM the update
		/// writes 0, so a tag mismatch leaves OutSize at -1.
		/// </summary>
		public void Decrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize) {
			if ((((!IsStreamCipher && ((InSize % FBlockSize) != 0)) && ((FMode == TSBBuiltInSymmetricCryptoMode.cmECB) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCBC))))) {
				throw new EElSymmetricCryptoError("Invalid input block size");
			}
			int EstimatedOutSize = EstimatedOutputSize(InSize, false);
			if ((OutSize == 0)) {
				OutSize = EstimatedOutSize;
				return;
			}
			if ((OutSize < EstimatedOutSize)) {
				throw new EElSymmetricCryptoError("Buffer too small");
			}
			InitializeDecryption();
			int PartialOutSize = OutSize;
			DecryptUpdate(InBuffer, InIndex, InSize, ref OutBuffer, OutIndex, ref PartialOutSize);
			OutSize = (OutSize - PartialOutSize);
			FinalizeDecryption(ref OutBuffer, OutIndex + PartialOutSize, ref OutSize);
			OutSize = (OutSize + PartialOutSize);
		}

		/// <summary>
		/// Stream form. An InCount of 0 means all remaining input, and any other value is capped at
		/// what remains. Progress is reported before the loop, after each chunk and after
		/// finalization, with a constant total of the original count.
		/// </summary>
		public void Decrypt(System.IO.Stream InStream, System.IO.Stream OutStream, int InCount = 0) {
			if (InCount == 0) {
				InCount = ((int)((InStream.Length - InStream.Position)));
			}
			else {
				InCount = ((int)(SBUtils.__Global.Min(((long)(InCount)), (InStream.Length - InStream.Position))));
			}
			if ((((!IsStreamCipher && ((InCount % FBlockSize) != 0)) && ((FMode == TSBBuiltInSymmetricCryptoMode.cmECB) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCBC))))) {
				throw new EElSymmetricCryptoError("Invalid symmetric cipher padding");
			}
			int MaxBufferSize;
			int InSizeTemp;
			int OutSizeTemp;
			byte[] TempBufferIn = default(byte[]);
			byte[] TempBufferOut = default(byte[]);
			int ProcessedBytes;
			MaxBufferSize = 16384;
			SBUtils.__Global.SetLength(ref TempBufferIn, 16384);
			SBUtils.__Global.SetLength(ref TempBufferOut, 16384);
			ProcessedBytes = 0;
			InitializeDecryption();
			if ((!(DoProgress(((long)((InCount + ProcessedBytes))), ((long)(ProcessedBytes)))))) {
				throw new EElSymmetricCryptoError("Interrupted by user");
			}
			while ((InCount > 0)) {
				InSizeTemp = InStream.Read(TempBufferIn, 0, ((int)(SBUtils.__Global.Min(((long)(MaxBufferSize)), ((long)(InCount))))));
				InCount = (InCount - InSizeTemp);
				OutSizeTemp = MaxBufferSize;
				DecryptUpdate(TempBufferIn, 0, InSizeTemp, ref TempBufferOut, 0, ref OutSizeTemp);
				OutStream.Write(TempBufferOut, 0, OutSizeTemp);
				ProcessedBytes = (ProcessedBytes + InSizeTemp);
				if ((!(DoProgress(((long)((InCount + ProcessedBytes))), ((long)(ProcessedBytes)))))) {
					throw new EElSymmetricCryptoError("Interrupted by user");
				}
			}
			OutSizeTemp = MaxBufferSize;
			FinalizeDecryption(ref TempBufferOut, 0, ref OutSizeTemp);
			// Only a positive final size is written, so a finalization result of 0 or -1 writes
			// nothing here.
			if ((OutSizeTemp > 0)) {
				OutStream.Write(TempBufferOut, 0, OutSizeTemp);
			}
			if ((!(DoProgress(((long)(ProcessedBytes)), ((long)(ProcessedBytes)))))) {
				throw new EElSymmetricCryptoError("Interrupted by user");
			}
		}

		/// <summary>
		/// Decrypts whole blocks, keeping partial input in FTail. With padding, the last full block
		/// is always withheld in FPadBytes and emitted by the next call or stripped at
		/// finalization.
		/// </summary>
		public void DecryptUpdate(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize) {
			int EstimatedOutSize;
			int TailLen;
			int BlocksToDecrypt;
			if (IsStreamCipher) {
				EstimatedOutSize = InSize;
			}
			else if (((FMode == TSBBuiltInSymmetricCryptoMode.cmCTR) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8))) {
				EstimatedOutSize = InSize;
			}
			else if (((FMode == TSBBuiltInSymmetricCryptoMode.cmCCM) || (FMode == TSBBuiltInSymmetricCryptoMode.cmGCM))) {
				EstimatedOutSize = 0;
			}
			else {
				int TotalLen = (InSize + (FTail != null ? ((FTail)).Length : 0));
				EstimatedOutSize = TotalLen - (TotalLen % FBlockSize);
			}
			// The size query here tests only OutSize, not a null buffer, and happens only when
			// output is expected.
			if (((OutSize == 0) && (EstimatedOutSize > 0))) {
				OutSize = EstimatedOutSize;
				return;
			}
			if ((OutSize < EstimatedOutSize)) {
				throw new EElSymmetricCryptoError("Buffer too small");
			}
			// For decryption FAEADPSize also counts the trailing tag bytes, which finalization
			// allows for.
			if ((((FMode == TSBBuiltInSymmetricCryptoMode.cmGCM) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCCM)))) {
				if (FAssociatedData) {
					FAEADASize = (FAEADASize + InSize);
				}
				else {
					FAEADPSize = (FAEADPSize + InSize);
				}
			}
			if (IsStreamCipher) {
				DecryptBlock(InBuffer, InIndex, ref OutBuffer, OutIndex, InSize);
				OutSize = InSize;
				return;
			}
			if (((FMode == TSBBuiltInSymmetricCryptoMode.cmCTR) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8))) {
				InternalDecrypt(InBuffer, InIndex, ref OutBuffer, OutIndex, InSize);
				OutSize = InSize;
				return;
			}
			// Appends to whatever FTail already holds, including the CCM length prefix, until
			// associated data is flushed or finalization runs.
			if (((FMode == TSBBuiltInSymmetricCryptoMode.cmCCM) || (FMode == TSBBuiltInSymmetricCryptoMode.cmGCM))) {
				TailLen = (FTail != null ? ((FTail)).Length : 0);
				SBUtils.__Global.SetLength(ref FTail, TailLen + InSize);
				SBUtils.__Global.Move(InBuffer, InIndex, FTail, TailLen, InSize);
				OutSize = 0;
				return;
			}
			TailLen = (FTail != null ? ((FTail)).Length : 0);
			int CopyLen;
			int OtputBufferedBytesLength;
			OtputBufferedBytesLength = 0;
			int BytesCopied;
			int BlockOffset;
			BytesCopied = InIndex;
			BlockOffset = OutIndex;
			if (((InSize + TailLen) < FBlockSize)) {
				SBUtils.__Global.SetLength(ref FTail, ((TailLen + InSize)));
				SBUtils.__Global.Move(InBuffer, BytesCopied, FTail, TailLen, InSize);
				BlocksToDecrypt = 0;
			}
			else {
				if ((TailLen > 0)) {
					SBUtils.__Global.SetLength(ref FTail, FBlockSize);
					CopyLen = (FBlockSize - TailLen);
					SBUtils.__Global.Move(InBuffer, BytesCopied, FTail, TailLen, CopyLen);
					// The completed tail block replaces FPadBytes after the previously withheld
					// block, if any, is written out.
					if ((FPadding != TSBBuiltInSymmetricCipherPadding.cpNone)) {
						if (((FPadBytes != null ? ((FPadBytes)).Length : 0) > 0)) {
							SBUtils.__Global.Move(FPadBytes, 0, OutBuffer, BlockOffset, FBlockSize);
							OtputBufferedBytesLength = (OtputBufferedBytesLength + FBlockSize);
						}
						else {
							SBUtils.__Global.SetLength(ref FPadBytes, FBlockSize);
						}
						InternalDecrypt(FTail, 0, ref FPadBytes, 0, FBlockSize);
					}
					else {
						InternalDecrypt(FTail, 0, ref OutBuffer, BlockOffset, FBlockSize);
						OtputBufferedBytesLength = (OtputBufferedBytesLength + FBlockSize);
					}
					BytesCopied = (BytesCopied + CopyLen);
					BlockOffset = (BlockOffset + OtputBufferedBytesLength);
					BlocksToDecrypt = (((InSize - CopyLen)) / FBlockSize);
					SBUtils.__Global.SetLength(ref FTail, (((InSize - CopyLen)) % FBlockSize));
					if (((FTail != null ? ((FTail)).Length : 0) > 0)) {
						SBUtils.__Global.Move(InBuffer, (BytesCopied + (BlocksToDecrypt * FBlockSize)), FTail, 0, ((FTail)).Length);
					}
				}
				else {
					BytesCopied = InIndex;
					BlockOffset = OutIndex;
					// No pending tail: the estimate is already a whole number of blocks, so it
					// gives the block count.
					BlocksToDecrypt = (EstimatedOutSize / FBlockSize);
					SBUtils.__Global.SetLength(ref FTail, (InSize % FBlockSize));
					if (((FTail != null ? ((FTail)).Length : 0) > 0)) {
						SBUtils.__Global.Move(InBuffer, (BytesCopied + (BlocksToDecrypt * FBlockSize)), FTail, 0, ((FTail)).Length);
					}
				}
			}
			if ((BlocksToDecrypt > 0)) {
				// Example with padding, block 16, one held block and 32 new bytes: the held block
				// is written, one block is decrypted straight to output, and the last goes into
				// FPadBytes. Output is 32. On the very first call the same input yields 16.
				if ((FPadding != TSBBuiltInSymmetricCipherPadding.cpNone)) {
					if (((FPadBytes != null ? ((FPadBytes)).Length : 0) > 0)) {
						SBUtils.__Global.Move(FPadBytes, 0, OutBuffer, BlockOffset, FBlockSize);
						BlockOffset = (BlockOffset + FBlockSize);
						OtputBufferedBytesLength = (OtputBufferedBytesLength + FBlockSize);
					}
					else {
						SBUtils.__Global.SetLength(ref FPadBytes, FBlockSize);
					}
					if ((BlocksToDecrypt > 1)) {
						InternalDecrypt(InBuffer, BytesCopied, ref OutBuffer, BlockOffset, (BlocksToDecrypt - 1) * FBlockSize);
						BytesCopied = (BytesCopied + (BlocksToDecrypt - 1) * FBlockSize);
						OtputBufferedBytesLength = (OtputBufferedBytesLength + (BlocksToDecrypt - 1) * FBlockSize);
					}
					InternalDecrypt(InBuffer, BytesCopied, ref FPadBytes, 0, FBlockSize);
				}
				else {
					InternalDecrypt(InBuffer, BytesCopied, ref OutBuffer, BlockOffset, BlocksToDecrypt * FBlockSize);
					OtputBufferedBytesLength = (OtputBufferedBytesLength + BlocksToDecrypt * FBlockSize);
				}
			}
			OutSize = OtputBufferedBytesLength;
		}

		/// <summary>
		/// Ends a decryption and returns the last plaintext bytes. For GCM and CCM it decrypts the
		/// buffered ciphertext and checks the tag; an OutSize of -1 means the tag did not match,
		/// and then no plaintext is copied.
		/// </summary>
		public virtual void FinalizeDecryption(ref byte[] OutBuffer, int OutIndex, ref int OutSize) {
			if (IsStreamCipher) {
				OutSize = 0;
				return;
			}
			if (((FMode == TSBBuiltInSymmetricCryptoMode.cmCTR) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8))) {
				SBUtils.__Global.SetLength(ref FTail, 0);
				OutSize = 0;
				return;
			}
			int ByteCount;
			int BytesToProcess;
			int i;
			byte[] FinalByte = default(byte[]);
			byte[] Tag = default(byte[]);
			byte[] ReceivedTag = default(byte[]);
			if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCCM)) {
				// FTail holds ciphertext followed by the tag; a smaller OutSize only receives the
				// plaintext length.
				ByteCount = ((((FTail != null ? ((FTail)).Length : 0)) - FTagSize));
				if ((OutSize < ByteCount)) {
					OutSize = ByteCount;
					return;
				}
				// The payload count includes the tag bytes, so it is compared with PayloadSize +
				// TagSize; a mismatch fails like a bad tag.
				if (((FAEADASize != FAssociatedDataSize) || (FAEADPSize != (FPayloadSize + FTagSize)))) {
					OutSize = -1;
					return;
				}
				SBUtils.__Global.SetLength(ref ReceivedTag, FTagSize);
				SBUtils.__Global.SetLength(ref Tag, FBlockSize);
				SBUtils.__Global.Move(FTail, ByteCount, ReceivedTag, 0, FTagSize);
				BytesToProcess = (ByteCount - (ByteCount % FBlockSize));
				SBUtils.__Global.SetLength(ref FinalByte, ByteCount);
				// Whole blocks are decrypted and MACed by InternalDecrypt. A partial last block is
				// XORed with the next counter block, and its plaintext is folded into the MAC with
				// implicit zero padding.
				InternalDecrypt(FTail, 0, ref FinalByte, 0, BytesToProcess);
				if ((ByteCount % FBlockSize) > 0) {
					EncryptBlock(FVector, 0, ref Tag, 0);
					for (i = 0; i < ByteCount % FBlockSize; i++) {
						FinalByte[BytesToProcess + i] = ((byte)((FTail[BytesToProcess + i] ^ Tag[i])));
						Tag[i] = ((byte)((FAEADY[i] ^ FinalByte[BytesToProcess + i])));
					}
					for (i = ByteCount % FBlockSize; i < FBlockSize; i++) {
						Tag[i] = FAEADY[i];
					}
					EncryptBlock(Tag, 0, ref FAEADY, 0);
				}
				// The expected tag is the MAC masked with the encrypted FAEADCtr0; only FTagSize
				// bytes are compared.
				EncryptBlock(FAEADCtr0, 0, ref Tag, 0);
				for (i = 0; i < FBlockSize; i++) {
					FAEADY[i] = ((byte)((FAEADY[i] ^ Tag[i])));
				}
				if (SBUtils.__Global.CompareMem(FAEADY, 0, ReceivedTag, 0, FTagSize)) {
					SBUtils.__Global.Move(FinalByte, 0, OutBuffer, OutIndex, ByteCount);
					OutSize = ByteCount;
				}
				else {
					OutSize = -1;
				}
			}
			else {
				if ((FMode == TSBBuiltInSymmetricCryptoMode.cmGCM)) {
					ByteCount = ((((FTail != null ? ((FTail)).Length : 0)) - FTagSize));
					if ((OutSize < ByteCount)) {
						OutSize = ByteCount;
						return;
					}
					SBUtils.__Global.SetLength(ref ReceivedTag, FTagSize);
					SBUtils.__Global.SetLength(ref Tag, FBlockSize);
					SBUtils.__Global.Move(FTail, ByteCount, ReceivedTag, 0, FTagSize);
					// Ciphertext is zero-padded to whole blocks because GHASH covers the padded
					// block. Example: 37 buffered bytes with a 16-byte tag give ByteCount 21 and
					// BytesToProcess 32; only 21 plaintext bytes are returned.
					BytesToProcess = ((((((ByteCount + FBlockSize) - 1)) / FBlockSize) * FBlockSize));
					SBUtils.__Global.SetLength(ref FTail, BytesToProcess);
					for (i = ByteCount; i < BytesToProcess; i++) {
						FTail[i] = 0;
					}
					SBUtils.__Global.SetLength(ref FinalByte, BytesToProcess);
					InternalDecrypt(FTail, 0, ref FinalByte, 0, BytesToProcess);
					FAEADASize = (FAEADASize << 3);
					// The tag bytes are removed from the payload count before it is turned into
					// bits for the length block.
					FAEADPSize = ((FAEADPSize - FTagSize) << 3);
					Tag[0] = ((byte)((FAEADASize >> 56)));
					Tag[1] = ((byte)(((FAEADASize >> 48) & 255)));
					Tag[2] = ((byte)(((FAEADASize >> 40) & 255)));
					Tag[3] = ((byte)(((FAEADASize >> 32) & 255)));
					Tag[4] = ((byte)(((FAEADASize >> 24) & 255)));
					Tag[5] = ((byte)(((FAEADASize >> 16) & 255)));
					Tag[6] = ((byte)(((FAEADASize >> 8) & 255)));
					Tag[7] = ((byte)((FAEADASize & 255)));
					Tag[8] = ((byte)((FAEADPSize >> 56)));
					Tag[9] = ((byte)(((FAEADPSize >> 48) & 255)));
					Tag[10] = ((byte)(((FAEADPSize >> 40) & 255)));
					Tag[11] = ((byte)(((FAEADPSize >> 32) & 255)));
					Tag[12] = ((byte)(((FAEADPSize >> 24) & 255)));
					Tag[13] = ((byte)(((FAEADPSize >> 16) & 255)));
					Tag[14] = ((byte)(((FAEADPSize >> 8) & 255)));
					Tag[15] = ((byte)((FAEADPSize & 255)));
					__Global.GHASH(FAEADY, Tag, FGCMH, ref FAEADY);
					EncryptBlock(FAEADCtr0, 0, ref Tag, 0);
					for (i = 0; i < 16; i++) {
						FAEADY[i] = ((byte)((FAEADY[i] ^ Tag[i])));
					}
					if (SBUtils.__Global.CompareMem(FAEADY, 0, ReceivedTag, 0, FTagSize)) {
						SBUtils.__Global.Move(FinalByte, 0, OutBuffer, OutIndex, ByteCount);
						OutSize = ByteCount;
					}
					else {
						OutSize = -1;
					}
				}
				else {
					// ECB, CBC or any padded mode must end on a block boundary, so leftover
					// partial bytes raise a padding error.
					if ((((FTail != null ? ((FTail)).Length : 0) > 0) && ((FPadding != TSBBuiltInSymmetricCipherPadding.cpNone) || (FMode == TSBBuiltInSymmetricCryptoMode.cmCBC) || (FMode == TSBBuiltInSymmetricCryptoMode.cmECB)))) {
						throw new EElSymmetricCryptoError("Invalid symmetric cipher padding");
					}
					if ((FPadding == TSBBuiltInSymmetricCipherPadding.cpNone)) {
						if (((FTail != null ? ((FTail)).Length : 0) > 0)) {
							if ((OutSize == 0)) {
								OutSize = ((FTail)).Length;
								return;
							}
							if ((OutSize < ((FTail)).Length)) {
								throw new EElSymmetricCryptoError("Buffer too small");
							}
							OutSize = ((FTail)).Length;
							SBUtils.__Global.SetLength(ref FTail, FBlockSize);
							SBUtils.__Global.SetLength(ref FinalByte, FBlockSize);
							InternalDecrypt(FTail, 0, ref FinalByte, 0, FBlockSize);
							SBUtils.__Global.Move(FinalByte, 0, OutBuffer, OutIndex, OutSize);
						}
						else {
							OutSize = 0;
						}
					}
					else {
						if (((FPadBytes != null ? ((FPadBytes)).Length : 0) > 0)) {
							if ((FPadding == TSBBuiltInSymmetricCipherPadding.cpNone)) {
								ByteCount = FBlockSize;
							}
							else {
								if ((FPadding == TSBBuiltInSymmetricCipherPadding.cpPKCS5)) {
									// PKCS5: the last byte gives the pad length. Example: a final
									// byte of 4 returns the first 12 bytes; a value above the
									// block size makes ByteCount negative and is rejected.
									ByteCount = (FBlockSize - FPadBytes[FBlockSize - 1]);
								}
								else {
									throw new EElSymmetricCryptoError("Internal exception");
								}
							}
							if (((ByteCount < 0) || (ByteCount > FBlockSize))) {
								throw new EElSymmetricCryptoError("Invalid symmetric cipher padding");
							}
							// An OutSize of 0 is a size query; FPadBytes is kept so that a second
							// call can fetch the bytes.
							if ((OutSize == 0)) {
								OutSize = ByteCount;
								return;
							}
							if ((OutSize < ByteCount)) {
								throw new EElSymmetricCryptoError("Buffer too small");
							}
							OutSize = ByteCount;
							SBUtils.__Global.Move(FPadBytes, 0, OutBuffer, OutIndex, ByteCount);
							SBUtils.__Global.SetLength(ref FPadBytes, 0);
						}
						else {
							OutSize = 0;
						}
					}
					FOperation = TSBBuiltInSymmetricCryptoOperation.coNone;
				}
			}
		}

		/// <summary>
		/// Returns the shared descriptor of this class; IsStreamCipher is answered through it.
		/// </summary>
		public virtual TElBuiltInSymmetricCrypto.MetaClass GetMetaClass() {
			return TElBuiltInSymmetricCrypto.MetaClass.instance;
		}

		/// <summary>
		/// The static helpers call the shared base MetaClass instance directly instead of going
		/// through GetMetaClass, so they return that instance's answers: zero lengths and false.
		/// </summary>
		protected static void GetDefaultKeyAndBlockLengths(byte[]  OID, ref int   KeyLen, ref int   BlockLen) {
			MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
		}

		protected static void GetDefaultKeyAndBlockLengths(int  AlgID, ref int   KeyLen, ref int   BlockLen) {
			MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
		}

		protected static bool GetIsStreamCipher() {
			return MetaClass.instance.GetIsStreamCipher();
		}

		protected static bool IsAlgorithmSupported(byte[]  AlgOID) {
			return MetaClass.instance.IsAlgorithmSupported(AlgOID);
		}

		protected static bool IsAlgorithmSupported(int  AlgID) {
			return MetaClass.instance.IsAlgorithmSupported(AlgID);
		}

		/// <summary>
		/// Assignment goes through SetKeyMaterial, which validates lengths and may set BlockSize
		/// and KeySize.
		/// </summary>
		public SBCryptoProv.TElCustomCryptoKey KeyMaterial {
			get {
				return FKeyMaterial;
			}
			set {
				SetKeyMaterial(value);
			}
		}
		
		/// <summary>
		/// Only a change from true to false has an effect: it flushes buffered associated data and
		/// starts the payload phase.
		/// </summary>
		public bool AssociatedData {
			get {
				return FAssociatedData;
			}
			set {
				SetAssociatedData(value);
			}
		}
		
		/// <summary>
		/// Read by InitializeCCM and checked at CCM finalization, so it must be set before
		/// initialising.
		/// </summary>
		public long AssociatedDataSize {
			get {
				return FAssociatedDataSize;
			}
			set {
				FAssociatedDataSize = value;
			}
		}
		
		/// <summary>
		/// CCM only: it must fit the length field left by the nonce and must match the payload
		/// actually processed.
		/// </summary>
		public long PayloadSize {
			get {
				return FPayloadSize;
			}
			set {
				FPayloadSize = value;
			}
		}
		
		/// <summary>
		/// The array is stored as given and read when encryption or decryption is initialised.
		/// </summary>
		public byte[] Nonce {
			get {
				return FNonce;
			}
			set {
				FNonce = value;
			}
		}
		
		/// <summary>
		/// Not validated here; InitializeCCM accepts only even values from 4 to 16.
		/// </summary>
		public int TagSize {
			get {
				return FTagSize;
			}
			set {
				FTagSize = value;
			}
		}

		/// <summary>
		/// Read-only; the mode is fixed by the constructor.
		/// </summary>
		public TSBBuiltInSymmetricCryptoMode Mode {
			get {
				return FMode;
			}
		}
		
		/// <summary>
		/// For a block cipher this is 0 until key material with an IV is assigned.
		/// </summary>
		public int BlockSize {
			get {
				return FBlockSize;
			}
		}
		
		public int KeySize {
			get {
				return FKeySize;
			}
		}
		
		public TSBBuiltInSymmetricCipherPadding Padding {
			get {
				return FPadding;
			}
			set {
				FPadding = value;
			}
		}
		
		/// <summary>
		/// Affects only CTR; both sides must use the same setting, or their counters diverge after
		/// the first block.
		/// </summary>
		public bool CTRLittleEndian {
			get {
				return FCTRLittleEndian;
			}
			set {
				FCTRLittleEndian = value;
			}
		}

		public bool IsStreamCipher {
			get {
				return GetNetIsStreamCipher();
			}
		}

		/// <summary>
		/// Multicast event. Every attached handler receives the same Cancel flag, and DoProgress
		/// checks it once all have run.
		/// </summary>
		public event SBUtils.TSBProgressEvent OnProgress {
			add {
				FOnProgress = (SBUtils.TSBProgressEvent)Delegate.Combine(FOnProgress, value);
			}
			remove {
				FOnProgress = (SBUtils.TSBProgressEvent)Delegate.Remove(FOnProgress, value);
			}
		}
	}
}
