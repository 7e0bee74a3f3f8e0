/*
 * Wraps DES, 3DES-EDE and RC2 block ciphers in CBC mode behind a byte-stream interface: callers
 * Write any number of bytes, Read back the processed output, and call Finish once after the last
 * Write. Each instance picks a row (FIndex) in the parallel __Global tables of algorithm ids,
 * modes, OIDs, block sizes and key sizes, either by algorithm and mode or by OID, and initializes
 * the matching cipher context. Write groups input into whole blocks, keeping any remainder in
 * FNotProcessed, and Process appends cipher output to FProcessed, which Read drains from the
 * front. Finishing adds padding when encrypting and checks and strips it when decrypting. Static
 * helpers look up OIDs and read or write the ASN.1 parameters carrying the IV.
 */
using System;
using System.Runtime.InteropServices;

namespace SBStreamCipher {
	public class TElStreamCipher {
		private const int SB_STREAM_CIPHER_DES = 28674;
		private const int SB_STREAM_CIPHER_3DES_EDE = 28675;
		private const int SB_STREAM_CIPHER_RC2 = 28676;
		/// <summary>
		/// Universal ASN.1 tag number of OCTET STRING, used to check and build the IV parameter
		/// encoding.
		/// </summary>
		private const int SB_ASN1_OCTETSTRING = 4;

		/// <summary>
		/// Table row chosen by the constructor; every per-algorithm lookup goes through it.
		/// </summary>
		private int FIndex;
		private TSBStreamCipherMode FMode;
		private TSBStreamCipherDirection FDirection;

		/// <summary>
		/// Input bytes that don't yet fill a block, waiting for more Write calls or for Finish.
		/// </summary>
		private byte[] FNotProcessed;
		/// <summary>
		/// Output produced but not yet taken by Read; while decrypting and unfinished, its last
		/// block is held back.
		/// </summary>
		private byte[] FProcessed;
		/// <summary>
		/// Counts every byte handed to Write, including bytes still waiting in FNotProcessed.
		/// </summary>
		private int FBytesWritten;
		/// <summary>
		/// Set by FinalizeCipher; once true, Read and BytesAvailable also release the held-back
		/// final block.
		/// </summary>
		private bool FFinished;
		private bool FCheckPadding;

		private SBDES.TDESContext FCtxDES;
		private SB3DES.T3DESContext FCtx3DES;
		private SBRC2.TRC2Context FCtxRC2;

		/// <summary>
		/// Returns the first of the three table rows whose OID has the same bytes as OID, or -1
		/// when none does.
		/// </summary>
		private int FindIndexByOID(byte[] OID) {
			int I, Result = -1;
			int __for_stop = 2;
			for (I = 0; I <= __for_stop; I++) {
				if (SBUtils.__Global.CompareContent(__Global.SB_STREAM_CIPHER_OIDs[I], OID)) {
					Result = I;
					break;
				}
			}
			return Result;
		}

		/// <summary>
		/// Clears all buffered data and counters, then checks key and IV lengths for the selected
		/// algorithm and sets up its context for the stored direction. DES needs an 8-byte key,
		/// 3DES 24 bytes and RC2 1 to 128 bytes, and CBC needs an 8-byte IV in each case; ECB and
		/// unknown algorithms raise the unsupported error.
		/// </summary>
		private void InitializeCipher(byte[] Key, byte[] IV) {
			byte[] TempKeyDES, TempIVDES;
			byte[] TempKey3DES, TempIV3DES;
			byte[] TempKeyRC2, TempIVRC2;
			FNotProcessed = SBUtils.__Global.EmptyBuffer;
			FProcessed = SBUtils.__Global.EmptyBuffer;
			FBytesWritten = 0;
			FFinished = false;
			switch (__Global.SB_STREAM_CIPHER_ALGORITHMS[FIndex]) {
				case SB_STREAM_CIPHER_DES: {
					if ((Key == null ? 0 : Key.Length) != 8) {
						RaiseInvalidParameterError("Invalid key length");
					}
					// The key is copied into a fresh array before it reaches the cipher's
					// initialization.
					TempKeyDES = new byte[Key == null ? 0 : Key.Length]; SBUtils.__Global.Move(Key, 0, TempKeyDES, 0, Key == null ? 0 : Key.Length);
					if (FMode == TSBStreamCipherMode.scmECB) {
						RaiseUnsupportedError();
					}
					else if (FMode == TSBStreamCipherMode.scmCBC) {
						if ((IV == null ? 0 : IV.Length) != 8) {
							RaiseInvalidParameterError("Invalid IV length");
						}
						TempIVDES = new byte[IV == null ? 0 : IV.Length]; SBUtils.__Global.Move(IV, 0, TempIVDES, 0, IV == null ? 0 : IV.Length);
						if (FDirection == TSBStreamCipherDirection.scdEncrypt) {
							SBDES.__Global.InitializeEncryptionCBC(ref FCtxDES, TempKeyDES, TempIVDES);
						} else {
							SBDES.__Global.InitializeDecryptionCBC(ref FCtxDES, TempKeyDES, TempIVDES);
						}
					}
					break;
				}
				case SB_STREAM_CIPHER_3DES_EDE: {
					if ((Key == null ? 0 : Key.Length) != 24) {
						RaiseInvalidParameterError("Invalid key length");
					}
					TempKey3DES = new byte[Key == null ? 0 : Key.Length]; SBUtils.__Global.Move(Key, 0, TempKey3DES, 0, Key == null ? 0 : Key.Length);
					if (FMode == TSBStreamCipherMode.scmECB) {
						RaiseUnsupportedError();
					}
					else if (FMode == TSBStreamCipherMode.scmCBC) {
						if ((IV == null ? 0 : IV.Length) != 8) {
							RaiseInvalidParameterError("Invalid IV length");
						}
						TempIV3DES = new byte[IV == null ? 0 : IV.Length]; SBUtils.__Global.Move(IV, 0, TempIV3DES, 0, IV == null ? 0 : IV.Length);
						if (FDirection == TSBStreamCipherDirection.scdEncrypt) {
							SB3DES.__Global.InitializeEncryptionCBC(ref FCtx3DES, TempKey3DES, TempIV3DES);
						} else {
							SB3DES.__Global.InitializeDecryptionCBC(ref FCtx3DES, TempKey3DES, TempIV3DES);
						}
					}
					break;
				}
				case SB_STREAM_CIPHER_RC2: {
					if (((Key == null ? 0 : Key.Length) < 1) || ((Key == null ? 0 : Key.Length) > 128)) {
						RaiseInvalidParameterError("Invalid key length");
					}
					TempKeyRC2 = new byte[Key == null ? 0 : Key.Length]; SBUtils.__Global.Move(Key, 0, TempKeyRC2, 0, Key == null ? 0 : Key.Length);
					if (FMode == TSBStreamCipherMode.scmECB) {
						RaiseUnsupportedError();
					}
					else if (FMode == TSBStreamCipherMode.scmCBC) {
						if ((IV == null ? 0 : IV.Length) != 8) {
							RaiseInvalidParameterError("Invalid IV length");
						}
						TempIVRC2 = new byte[IV == null ? 0 : IV.Length]; SBUtils.__Global.Move(IV, 0, TempIVRC2, 0, IV == null ? 0 : IV.Length);
						if (FDirection == TSBStreamCipherDirection.scdEncrypt) {
							SBRC2.__Global.InitializeEncryptionCBC(ref FCtxRC2, TempKeyRC2, TempIVRC2);
						} else {
							SBRC2.__Global.InitializeDecryptionCBC(ref FCtxRC2, TempKeyRC2, TempIVRC2);
						}
					}
					break;
				}
				default: {
					RaiseUnsupportedError();
					break;
				}
			}
		}

		private void FinalizeCipher() {
			int I, J, N;
			if (FDirection == TSBStreamCipherDirection.scdDecrypt) {
				// A decrypting stream must have produced at least one full block by now, or there
				// is no final block to unpad.
				if ((FProcessed == null ? 0 : FProcessed.Length) < __Global.SB_STREAM_CIPHER_BLOCK_SIZES[FIndex]) {
					throw new EElStreamCipherInternalError("Final block too small");
				}
				if (FCheckPadding) {
					// The last byte N must be 1 to 8 and the last N bytes must all equal N; for
					// example a block ending 03 03 03 loses its last three bytes.
					I = (FProcessed == null ? 0 : FProcessed.Length) - 1;
					N = FProcessed[I];
					if ((N < 1) || (N > 8)) {
						throw new EElStreamCipherInvalidPaddingError("Invalid padding");
					}
					for (J = N; J >= 1; J--) {
						if (FProcessed[I - N + J] != N) {
							throw new EElStreamCipherInvalidPaddingError("Invalid padding");
						}
					}
					SBUtils.__Global.SetLength(ref FProcessed, (FProcessed == null ? 0 : FProcessed.Length) - N);
				}
			}
			else {
				// Pads the leftover input to 8 bytes with N copies of N: 3 leftover bytes give N =
				// 5 and five bytes of 05, while an empty remainder gives a full block of eight 08
				// bytes, so padding is present even when the input length was a multiple of 8.
				N = 8 - (FNotProcessed == null ? 0 : FNotProcessed.Length);
				SBUtils.__Global.SetLength(ref FNotProcessed, 8);
				int __for_stop = N - 1;
				for (I = 0; I <= __for_stop; I++) {
					FNotProcessed[(FNotProcessed == null ? 0 : FNotProcessed.Length) - 1 - I] = (byte)N;
				}
				Process(FNotProcessed, 0, 8);
				// The remainder has now been consumed, so it is emptied.
				SBUtils.__Global.SetLength(ref FNotProcessed, 0);
			}
			FFinished = true;
		}

		/// <summary>
		/// Uses the same limits as Read, without a Count cap.
		/// </summary>
		private int GetBytesAvailable() {
			int Result;
			if (((FDirection != TSBStreamCipherDirection.scdEncrypt) && (!FFinished))) {
				Result = (int)SBUtils.__Global.Max(0, (FProcessed == null ? 0 : FProcessed.Length) - __Global.SB_STREAM_CIPHER_BLOCK_SIZES[FIndex]);
			}
			else {
				Result = (FProcessed == null ? 0 : FProcessed.Length);
			}
			return Result;
		}

		/// <summary>
		/// Runs Count bytes of InBuffer from StartIndex through the cipher and appends the result
		/// to FProcessed; Count must be a whole number of blocks, and zero returns without change.
		/// </summary>
		private void Process(byte[] InBuffer, int StartIndex, int Count) {
			int OldLen;
			uint L;
			byte[] InBuf, OutBuf;
			int BlockSize = __Global.SB_STREAM_CIPHER_BLOCK_SIZES[FIndex];
			if ((Count % BlockSize) != 0) {
				throw new EElStreamCipherInternalError("Invalid block size");
			}
			L = (uint)Count;
			if (L <= 0) {
				return;
			}
			// FProcessed is grown by Count first, so the output lands at offset OldLen behind the
			// bytes still unread.
			OldLen = FProcessed == null ? 0 : FProcessed.Length;
			if (OldLen == 0) {
				FProcessed = new byte[(int)L];
			} else {
				SBUtils.__Global.SetLength(ref FProcessed, OldLen + Count);
			}
			switch (__Global.SB_STREAM_CIPHER_ALGORITHMS[FIndex]) {
				case SB_STREAM_CIPHER_DES: {
					if (FMode == TSBStreamCipherMode.scmECB) {
						throw new EElStreamCipherUnsupportedError(string.Format("Unsupported algorithm: {0}", new object[]{SB_STREAM_CIPHER_DES}));
					}
					else if (FMode == TSBStreamCipherMode.scmCBC) {
						// Only the requested slice is cloned, so the cipher sees exactly Count
						// bytes whatever the caller's buffer length.
						InBuf = SBUtils.__Global.CloneBuffer(InBuffer, StartIndex, Count);
						L = (uint)Count;
						OutBuf = new byte[(int)L];
						if (FDirection == TSBStreamCipherDirection.scdEncrypt) {
							SBDES.__Global.EncryptCBC(ref FCtxDES, InBuf, ref OutBuf, ref L);
						}
						else {
							SBDES.__Global.DecryptCBC(ref FCtxDES, InBuf, ref OutBuf, ref L);
						}
						SBUtils.__Global.Move(OutBuf, 0, FProcessed, OldLen, (int)L);
					}
					break;
				}
				case SB_STREAM_CIPHER_3DES_EDE: {
					if (FMode == TSBStreamCipherMode.scmECB) {
						throw new EElStreamCipherUnsupportedError(string.Format("Unsupported algorithm: {0}", new object[]{SB_STREAM_CIPHER_3DES_EDE}));
					}
					else if (FMode == TSBStreamCipherMode.scmCBC) {
						InBuf = SBUtils.__Global.CloneBuffer(InBuffer, StartIndex, Count);
						L = (uint)Count;
						OutBuf = new byte[(int)L];
						if (FDirection == TSBStreamCipherDirection.scdEncrypt) {
							SB3DES.__Global.EncryptCBC(ref FCtx3DES, InBuf, ref OutBuf, ref L);
						}
						else {
							SB3DES.__Global.DecryptCBC(ref FCtx3DES, InBuf, ref OutBuf, ref L);
						}
						SBUtils.__Global.Move(OutBuf, 0, FProcessed, OldLen, (int)L);
					}
					break;
				}
				case SB_STREAM_CIPHER_RC2: {
					if (FMode == TSBStreamCipherMode.scmECB) {
						throw new EElStreamCipherUnsupportedError(string.Format("Unsupported algorithm: {0}", new object[]{SB_STREAM_CIPHER_RC2}));
					}
					else if (FMode == TSBStreamCipherMode.scmCBC) {
						InBuf = SBUtils.__Global.CloneBuffer(InBuffer, StartIndex, Count);
						L = (uint)Count;
						OutBuf = new byte[(int)L];
						if (FDirection == TSBStreamCipherDirection.scdEncrypt) {
							SBRC2.__Global.EncryptCBC(ref FCtxRC2, InBuf, ref OutBuf, ref L);
						}
						else {
							SBRC2.__Global.DecryptCBC(ref FCtxRC2, InBuf, ref OutBuf, ref L);
						}
						SBUtils.__Global.Move(OutBuf, 0, FProcessed, OldLen, (int)L);
					}
					break;
				}
				default: {
					throw new EElStreamCipherUnsupportedError(string.Format("Unsupported algorithm: {0}", new object[]{__Global.SB_STREAM_CIPHER_ALGORITHMS[FIndex]}));
				}
			}
		}

		/// <summary>
		/// Picks the first of the three table rows whose algorithm and mode both match, fails with
		/// the unsupported error otherwise, then prepares the cipher; Mode defaults to CBC.
		/// </summary>
		public TElStreamCipher(int Alg, byte[] Key, byte[] IV, TSBStreamCipherDirection Direction, [DefaultParameterValue(TSBStreamCipherMode.scmCBC)] TSBStreamCipherMode Mode) {
			// Padding is checked by default; clearing CheckPadding before Finish leaves decrypted
			// padding bytes in the output.
			FCheckPadding = true;
			int I;
			FIndex = -1;
			int __for_stop = 2;
			for (I = 0; I <= __for_stop; I++) {
				if ((((__Global.SB_STREAM_CIPHER_ALGORITHMS[I] == Alg) && (__Global.SB_STREAM_CIPHER_MODES[I] == Mode)))) {
					FIndex = I;
					break;
				}
			}
			if (FIndex == -1) {
				throw new EElStreamCipherUnsupportedError(string.Format("Unsupported algorithm: {0}", new object[]{Alg}));
			}
			FMode = __Global.SB_STREAM_CIPHER_MODES[FIndex];
			FDirection = Direction;
			InitializeCipher(Key, IV);
		}

		/// <summary>
		/// Same as the other constructor, but the row and its mode come from the OID alone.
		/// </summary>
		public TElStreamCipher(byte[] OID, byte[] Key, byte[] IV, TSBStreamCipherDirection Direction) {
			FCheckPadding = true;
			FIndex = FindIndexByOID(OID);
			if (FIndex == -1) {
				throw new EElStreamCipherUnsupportedError(string.Format("Unsupported algorithm: {0}", new object[]{SBUtils.__Global.OIDToStr(OID)}));
			}
			FMode = __Global.SB_STREAM_CIPHER_MODES[FIndex];
			FDirection = Direction;
			InitializeCipher(Key, IV);
		}

		/// <summary>
		/// Feeds input in whole blocks in three steps: top up any partial block held from earlier,
		/// process full blocks straight from Buffer, and keep the tail. With block size 8, 3 bytes
		/// held and Count 20, 5 bytes complete the held block, one 8-byte block follows, and the
		/// last 7 bytes are kept. Count of zero or below does nothing.
		/// </summary>
		public void Write(byte[] Buffer, int StartIndex, int Count) {
			int BlockSize, Ptr, OldCount, Available;
			if (Count <= 0) {
				return;
			}
			FBytesWritten += Count;
			BlockSize = __Global.SB_STREAM_CIPHER_BLOCK_SIZES[FIndex];
			Ptr = StartIndex;
			if ((FNotProcessed == null ? 0 : FNotProcessed.Length) > 0) {
				OldCount = FNotProcessed == null ? 0 : FNotProcessed.Length;
				Available = (int)SBUtils.__Global.Min((long)(BlockSize - OldCount), (long)Count);
				SBUtils.__Global.SetLength(ref FNotProcessed, OldCount + Available);
				SBUtils.__Global.Move(Buffer, Ptr, FNotProcessed, OldCount, Available);
				Ptr += Available;
				Count -= Available;
				if ((FNotProcessed == null ? 0 : FNotProcessed.Length) == BlockSize) {
					Process(FNotProcessed, 0, BlockSize);
					SBUtils.__Global.SetLength(ref FNotProcessed, 0);
				}
			}
			while (true) {
				if (Count < BlockSize) {
					break;
				}
				Process(Buffer, Ptr, BlockSize);
				Ptr += BlockSize;
				Count -= BlockSize;
			}
			if (Count > 0) {
				// Reached only when the held buffer was just emptied or was already empty, so
				// replacing it loses nothing.
				FNotProcessed = new byte[Count];
				SBUtils.__Global.Move(Buffer, Ptr, FNotProcessed, 0, Count);
			}
		}

		/// <summary>
		/// Copies up to Count processed bytes into Buffer and removes them from the front of
		/// FProcessed. While decrypting and unfinished, the last block stays back for padding
		/// removal: with 24 bytes ready and block size 8, at most 16 are returned. Returns the
		/// number copied, possibly 0.
		/// </summary>
		public int Read(byte[] Buffer, int StartIndex, int Count) {
			int Result;
			if (((FDirection != TSBStreamCipherDirection.scdEncrypt) && (!FFinished))) {
				Result = (int)SBUtils.__Global.Max(0, SBUtils.__Global.Min(Count, (FProcessed == null ? 0 : FProcessed.Length) - __Global.SB_STREAM_CIPHER_BLOCK_SIZES[FIndex]));
			}
			else {
				Result = (int)SBUtils.__Global.Min(Count, (FProcessed == null ? 0 : FProcessed.Length));
			}
			if (Result <= 0) {
				return Result;
			}
			SBUtils.__Global.Move(FProcessed, 0, Buffer, StartIndex, Result);
			SBUtils.__Global.Move(FProcessed, Result, FProcessed, 0, (FProcessed == null ? 0 : FProcessed.Length) - Result);
			SBUtils.__Global.SetLength(ref FProcessed, (FProcessed == null ? 0 : FProcessed.Length) - Result);
			return Result;
		}

		/// <summary>
		/// Call after the last Write: it flushes padding when encrypting and validates and strips
		/// it when decrypting, after which Read can return everything.
		/// </summary>
		public void Finish() {
			FinalizeCipher();
		}

		/// <summary>
		/// Reports whether any of the three table rows has this algorithm with this mode.
		/// </summary>
		public static bool IsAlgorithmSupported(int Alg, TSBStreamCipherMode Mode) {
			int I;
			bool Result = false;
			int __for_stop = 2;
			for (I = 0; I <= __for_stop; I++) {
				if ((((__Global.SB_STREAM_CIPHER_ALGORITHMS[I] == Alg) && (__Global.SB_STREAM_CIPHER_MODES[I] == Mode)))) {
					Result = true;
					break;
				}
			}
			return Result;
		}

		public static bool IsAlgorithmSupported(byte[] OID) {
			int I;
			bool Result = false;
			int __for_stop = 2;
			for (I = 0; I <= __for_stop; I++) {
				if (SBUtils.__Global.CompareContent(__Global.SB_STREAM_CIPHER_OIDs[I], OID)) {
					Result = true;
					break;
				}
			}
			return Result;
		}

		/// <summary>
		/// Finds the row for OID, sets KeySize from the table, then reads the IV from Params. RC2
		/// parameters are parsed by the RC2 unit and its key size turned from bits to bytes (128
		/// becomes 16); other algorithms need Params to be exactly one ASN.1 OCTET STRING whose
		/// content becomes the IV. Returns false for an unknown OID or unparsable Params, with
		/// KeySize possibly already overwritten.
		/// </summary>
		public static bool GetAlgorithmParameters(byte[] OID, byte[] Params, ref int KeySize, ref byte[] IV) {
			int I;
			int Index = -1;
			SBASN1Tree.TElASN1ConstrainedTag Container;
			bool Result = false;
			int __for_stop = 2;
			for (I = 0; I <= __for_stop; I++) {
				if (SBUtils.__Global.CompareContent(__Global.SB_STREAM_CIPHER_OIDs[I], OID)) {
					Index = I;
					break;
				}
			}
			if (Index < 0) {
				return Result;
			}
			KeySize = __Global.SB_STREAM_CIPHER_KEY_SIZES[Index];
			if (__Global.SB_STREAM_CIPHER_ALGORITHMS[Index] == SB_STREAM_CIPHER_RC2) {
				if (!SBRC2.__Global.ParseASN1Params(Params, ref IV, ref KeySize)) {
					return Result;
				}
				KeySize = KeySize >> 3;
			} else {
				Container = new SBASN1Tree.TElASN1ConstrainedTag();
				try {
					if (!Container.LoadFromBuffer(Params, 0, Params == null ? 0 : Params.Length)) {
						return Result;
					}
					if ((Container.Count != 1) || !(Container.GetField(0).CheckType(SB_ASN1_OCTETSTRING, false))) {
						return Result;
					}
					IV = ((Container.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content);
				}
				finally {
					// The container is released on the early returns above as well.
					object ContainerObj = Container;
					SBUtils.__Global.FreeAndNil(ref ContainerObj);
				}
			}
			return true;
		}

		/// <summary>
		/// Inverse of GetAlgorithmParameters: RC2 gets its key size in bits, other algorithms get
		/// tag 4, one length byte and the IV, so an 8-byte IV becomes 10 bytes. Returns false only
		/// for an unknown OID.
		/// </summary>
		public static bool SaveAlgorithmParameters(byte[] OID, int KeySize, byte[] IV, ref byte[] Params) {
			int I, Index;
			bool Result = false;
			Index = -1;
			int __for_stop = 2;
			for (I = 0; I <= __for_stop; I++) {
				if (SBUtils.__Global.CompareContent(__Global.SB_STREAM_CIPHER_OIDs[I], OID)) {
					Index = I;
					break;
				}
			}
			if (Index < 0) {
				return Result;
			}
			if (__Global.SB_STREAM_CIPHER_ALGORITHMS[Index] == SB_STREAM_CIPHER_RC2) {
				SBRC2.__Global.WriteASN1Params(IV, KeySize * 8, ref Params);
			} else {
				Params = new byte[2 + (IV == null ? 0 : IV.Length)];
				Params[0] = (byte)SB_ASN1_OCTETSTRING;
				Params[1] = (byte)(IV == null ? 0 : IV.Length);
				if (IV != null) {
					SBUtils.__Global.Move(IV, 0, Params, 2, IV.Length);
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the algorithm id of the first row whose OID matches, or 0x7FFF when none does.
		/// </summary>
		public static int GetAlgorithmByOID(byte[] OID) {
			int I, Result = 0x7FFF;
			int __for_stop = 2;
			for (I = 0; I <= __for_stop; I++) {
				if (SBUtils.__Global.CompareContent(OID, __Global.SB_STREAM_CIPHER_OIDs[I])) {
					Result = __Global.SB_STREAM_CIPHER_ALGORITHMS[I];
					break;
				}
			}
			return Result;
		}

		public int BytesWritten {
			get { return FBytesWritten; }
		}

		public int BytesAvailable {
			get { return GetBytesAvailable(); }
		}

		public bool CheckPadding {
			get { return FCheckPadding; }
			set { FCheckPadding = value; }
		}

		/// <summary>
		/// Both helpers always throw, so code after a failed check in InitializeCipher is not
		/// reached.
		/// </summary>
		private void RaiseUnsupportedError() {
			throw new EElStreamCipherUnsupportedError("Unsupported algorithm or mode");
		}

		private void RaiseInvalidParameterError(string Msg) {
			throw new EElStreamCipherInvalidParameterError(Msg);
		}
	}
}
