/*
 * Implements a 64-bit block cipher core with eight 32-bit key words and four 256-entry lookup
 * tables built from an 8x16 nibble substitution block. It also holds the partial-block buffering
 * its subclasses share. Init builds the tables and ends with Reset; SetKey loads the key;
 * int_Encrypt and int_Decrypt run 32 rounds on one 8-byte block. Convert_Data and Process_Data
 * stream input of any length through a caller-supplied block callback, keeping leftover bytes in
 * fTail between calls. They take the block size from the virtual MetaClass, a per-type singleton
 * that also holds the little-endian and array helpers.
 */
using System;
using SBUtils;

/* !!! DO NOT INSERT USINGS BELOW THIS LINE !!! SERIOUS ERRORS MIGHT OCCUR !!! */


namespace SBGOSTCommon
{
	/// <summary>
	/// GOST 28147-89 cryptographic algorithm core; Do not use. Use TElGOSTCrypto instead.
	/// </summary>
	public class TElGOSTBase
	{
		/// <summary>
		/// Key words, filled little-endian from 32 key bytes by int_SetKey.
		/// </summary>
		protected internal uint[] fKey = new uint[8];
		/// <summary>
		/// Partial block awaiting more input; Reset sizes it to the block size, and fTailLen counts
		/// its valid bytes.
		/// </summary>
		protected internal byte[] fTail;
		protected internal int fTailLen;
		/// <summary>
		/// Each table maps one byte of the round input to two substitution nibbles already placed
		/// at their bit position and rotated left by 11, so F needs four lookups per round.
		/// </summary>
		protected internal uint[] K87 = new uint[256];
		protected internal uint[] K65 = new uint[256];
		protected internal uint[] K43 = new uint[256];
		protected internal uint[] K21 = new uint[256];
		/// <summary>
		/// The four entries occupy disjoint bits, since each is the same 11-bit rotation of a
		/// distinct byte lane, so OR combines them exactly like XOR.
		/// </summary>
		protected internal uint F(uint V)
		{
			return K87[(int)V >> 24 & 255] | K65[(int)V >> 16 & 255] | K43[(int)V >> 8 & 255] | K21[(int)V & 255];
		}

		/// <summary>
		/// Reads two little-endian words from 8 bytes. Encryption runs key order 0..7 three times,
		/// then 7..0; decryption runs 0..7 once, then 7..0 three times, which undoes it. Writing n2
		/// before n1 performs the final half swap. Both words are read before any write, so InBuf
		/// and OutBuf may be the same array.
		/// </summary>
		protected internal void Process_Block(byte[] InBuf, int In_StartIdx, ref byte[] OutBuf, int Out_StartIdx, bool IsEncrypt)
		{
			uint n1 = GetMetaClass().Buf_to_UInt(InBuf, In_StartIdx);
			uint n2 = GetMetaClass().Buf_to_UInt(InBuf, In_StartIdx + 4);
			if (IsEncrypt)
			{
				ForwardRounds(ref n2, ref n1);
				ForwardRounds(ref n2, ref n1);
				ForwardRounds(ref n2, ref n1);
				BackwardRounds(ref n2, ref n1);
			}
			else
			{
				ForwardRounds(ref n2, ref n1);
				BackwardRounds(ref n2, ref n1);
				BackwardRounds(ref n2, ref n1);
				BackwardRounds(ref n2, ref n1);
			}
			GetMetaClass().UInt_To_Buf(n2, ref OutBuf, Out_StartIdx);
			GetMetaClass().UInt_To_Buf(n1, ref OutBuf, Out_StartIdx + 4);
		}
		protected internal void int_Encrypt(byte[] InBuf, int In_StartIdx, ref byte[] OutBuf, int Out_StartIdx)
		{
			Process_Block(InBuf, In_StartIdx, ref OutBuf, Out_StartIdx, true);
		}

		protected internal void int_Decrypt(byte[] InBuf, int In_StartIdx, ref byte[] OutBuf, int Out_StartIdx)
		{
			Process_Block(InBuf, In_StartIdx, ref OutBuf, Out_StartIdx, false);
		}

		/// <summary>
		/// Reads as many little-endian words as fKey holds (8), so V needs at least 32 bytes.
		/// </summary>
		protected internal void int_SetKey(byte[] V)
		{
			int i;
			int offset = 0;
			uint[] key = fKey;
			int keyLen;
			if (key != null)
			{
				keyLen = ((System.Array)key).Length;
			}
			else
			{
				keyLen = 0;
			}

			int limit = keyLen - 1;
			i = 0;
			if (i <= limit)
			{
				limit++;
				do
				{
					fKey[i] = GetMetaClass().Buf_to_UInt(V, offset);
					offset += 4;
					i++;
				}
				while (i != limit);
			}
		}

		/// <summary>
		/// Copies V to exactly 32 bytes first: a shorter key is zero-padded and a longer one
		/// truncated, so int_SetKey never reads past the buffer.
		/// </summary>
		protected internal void SetKey(byte[] V)
		{
			byte[] keyBuf = default(byte[]);
			GetMetaClass().Copy_BA(V, ref keyBuf, 32); int_SetKey(keyBuf);
		}

		/// <summary>
		/// Inverse of int_SetKey: writes the key words back as 32 little-endian bytes.
		/// </summary>
		protected internal byte[] GetKey()
		{
			int i, offset;
			byte[] result = default(byte[]);
			GetMetaClass().SetLength_BA(ref result, 32);
			offset = 0;
			uint[] key = fKey;
			int keyLen;
			if (key != null)
			{
				keyLen = ((System.Array)key).Length;
			}
			else
			{
				keyLen = 0;
			}

			int limit = keyLen - 1;
			i = 0;
			if (i <= limit)
			{
				limit++;
				do
				{
					GetMetaClass().UInt_To_Buf(fKey[i], ref result, offset);
					offset += 4;
					i++;
				}
				while (i != limit);
			}

			return result;
		}

		/// <summary>
		/// Tops up fTail from the input and advances the caller's index and length. Returns true
		/// only when the tail is exactly full or at least one whole block remains in the input, so
		/// on true the tail is either empty or one complete block. Example with block size 8: a
		/// tail of 5 plus 10 new bytes takes 3, fills the tail, leaves 7 and returns true. A tail
		/// of 5 plus 2 bytes buffers both and returns false. An empty tail plus 20 bytes takes
		/// nothing and returns true.
		/// </summary>
		protected internal bool Check_Tail(byte[] InBuf, ref int In_StartIdx, ref int In_Len)
		{
			// Zero or negative length changes nothing.
			if (In_Len <= 0)
			{
				return false;
			}

			int blockSize = (int)GetMetaClass().GetBlockSize();
			int count;
			if (fTailLen > 0)
			{
				if (fTailLen + In_Len >= blockSize)
				{
					count = blockSize - fTailLen;
				}
				else
				{
					count = In_Len;
				}
			}
			else if (In_Len < blockSize)
			{
				count = In_Len;
			}
			else
			{
				count = 0;
			}

			if (count > 0)
			{
				for (int i = 0; i < count; i++)
				{
					fTail[fTailLen + i] = InBuf[In_StartIdx + i];
				}
				fTailLen += count;
				In_StartIdx += count;
				In_Len -= count;
			}

			return fTailLen == blockSize || In_Len >= blockSize;
		}

		/// <summary>
		/// Out_Len counts whole blocks only; since fTailLen is 0 or one full block after
		/// Check_Tail, the tail and the input blocks are both covered. Example with block size 8:
		/// an empty tail and 20 input bytes give Out_Len 16, two converted blocks and 4 bytes kept
		/// in fTail. OutBuf is resized to Out_StartIdx + Out_Len. When Check_Tail returns false,
		/// Out_Len stays 0 and the bytes it moved into fTail stay buffered.
		/// </summary>
		protected internal void Convert_Data(byte[] InBuf, int In_StartIdx, int In_Len, ref byte[] OutBuf, out int Out_Len, int Out_StartIdx, bool Flag, TElBlockConvert_proc Cnv_proc)
		{
			Out_Len = 0;
			if (Cnv_proc == null || !Check_Tail(InBuf, ref In_StartIdx, ref In_Len))
			{
				return;
			}

			int blockSize = (int)GetMetaClass().GetBlockSize();
			Out_Len = (fTailLen + In_Len) / blockSize * blockSize;
			GetMetaClass().SetLength_BA(ref OutBuf, Out_StartIdx + Out_Len);
			int done = 0;
			if (fTailLen > 0)
			{
				// The full tail is converted first so output keeps input order.
				Cnv_proc(fTail, 0, ref OutBuf, Out_StartIdx, Flag);
				done = blockSize;
				fTailLen = 0;
			}

			while (done < Out_Len)
			{
				Cnv_proc(InBuf, In_StartIdx, ref OutBuf, Out_StartIdx + done, Flag);
				done += blockSize;
				In_StartIdx += blockSize;
				In_Len -= blockSize;
			}

			// Fewer than one block is left; it is kept for the next call.
			if (In_Len > 0)
			{
				fTailLen = In_Len;
				for (int i = 0; i < In_Len; i++)
				{
					fTail[i] = InBuf[In_StartIdx + i];
				}
			}
		}

		/// <summary>
		/// Same buffering as Convert_Data, but each whole block is handed to Process_proc, with no
		/// output buffer.
		/// </summary>
		protected internal void Process_Data(byte[] InBuf, int In_StartIdx, int In_Len, TElBlockProcess_proc Process_proc)
		{
			if (Process_proc == null || !Check_Tail(InBuf, ref In_StartIdx, ref In_Len))
			{
				return;
			}

			int blockSize = (int)GetMetaClass().GetBlockSize();
			if (fTailLen > 0)
			{
				Process_proc(fTail, 0);
				fTailLen = 0;
			}

			int blockCount = In_Len / blockSize;
			for (int i = 0; i < blockCount; i++)
			{
				Process_proc(InBuf, In_StartIdx);
				In_StartIdx += blockSize;
				In_Len -= blockSize;
			}

			if (In_Len > 0)
			{
				fTailLen = In_Len;
				for (int i = 0; i < In_Len; i++)
				{
					fTail[i] = InBuf[In_StartIdx + i];
				}
			}
		}

		/// <summary>
		/// Leaves every table zeroed; Reset treats K87[0] == K87[1] as not built and loads its
		/// built-in block. fTail is allocated only once Reset runs.
		/// </summary>
		public TElGOSTBase()
		{
			K87[0] = 0; K87[1] = 0;
		}

		public TElGOSTBase(byte[,] SubstBlock)
		{
			Init(SubstBlock);
		}

		/// <summary>
		/// For each byte value i, the high nibble goes through rows 7, 5, 3 and 1 of SubstBlock and
		/// the low nibble through rows 6, 4, 2 and 0 (0-based). Example: for i = 0x3A, K87 looks up
		/// row 7 at 3 and row 6 at 10.
		/// </summary>
		public void Init(byte[,] SubstBlock)
		{
			int i;
			uint entry = default(uint);
			int hi, lo;
			int limit = 255;
			i = 0;
			if (i <= limit)
			{
				limit++;
				do
				{
					hi = i >> 4;
					lo = i & 15;
					K87[i] = unchecked(MakeTableEntry(SubstBlock[8 - 1, hi], SubstBlock[7 - 1, lo], 24, ref entry));
					K65[i] = unchecked(MakeTableEntry(SubstBlock[6 - 1, hi], SubstBlock[5 - 1, lo], 16, ref entry));
					K43[i] = unchecked(MakeTableEntry(SubstBlock[4 - 1, hi], SubstBlock[3 - 1, lo], 8, ref entry));
					K21[i] = unchecked(MakeTableEntry(SubstBlock[2 - 1, hi], SubstBlock[1 - 1, lo], 0, ref entry));
					i++;
				}
				while (i != limit);
			}

			Reset();
		}

		/// <summary>
		/// Drops buffered bytes and sizes fTail to the block size from the virtual MetaClass, so
		/// subclasses get their own size. Init itself ends with Reset.
		/// </summary>
		public virtual void Reset()
		{
			fTailLen = 0;
			GetMetaClass().SetLength_BA(ref fTail, (int)GetMetaClass().GetBlockSize());
			if (K87[0] == K87[1])
			{
				Init(GetMetaClass().MakeSubstBlock("93EEB31B67475ADA3E6A1D2F292C9C9588BD8170BA31D2AC1FD3F06E70890B08A5C0E78642F245C2E65B2943FCA43459CB0FC8F104787F37DD15AEBD519666E4"));
			}
		}

		/// <summary>
		/// Copies key words, all four tables (sized by K87's length) and the tail from Source;
		/// Source's arrays must be at least as long.
		/// </summary>
		public virtual void Clone(TElGOSTBase Source)
		{
			uint[] key = fKey;
			int keyLen;
			if (key != null)
			{
				keyLen = ((System.Array)key).Length;
			}
			else
			{
				keyLen = 0;
			}

			int i;
			int keyLimit = keyLen - 1;
			i = 0;
			if (i <= keyLimit)
			{
				keyLimit++;
				do
				{
					fKey[i] = Source.fKey[i]; i++;
				}
				while (i != keyLimit);
			}

			uint[] table = K87;
			int tableLen;
			if (table != null)
			{
				tableLen = ((System.Array)table).Length;
			}
			else
			{
				tableLen = 0;
			}

			int tableLimit = tableLen - 1;
			i = 0;
			if (i <= tableLimit)
			{
				tableLimit++;
				do
				{
					K87[i] = Source.K87[i]; K65[i] = Source.K65[i]; K43[i] = Source.K43[i]; K21[i] = Source.K21[i]; i++;
				}
				while (i != tableLimit);
			}
			fTail = SBUtils.__Global.CloneArray(Source.fTail);
			fTailLen = Source.fTailLen;
		}

		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		/// <summary>
		/// These static wrappers forward to the base MetaClass instance rather than the virtual
		/// one, so the static GetBlockSize here returns 0.
		/// </summary>
		public static byte[,] MakeSubstBlock(string GostSubstBlockHex)
		{
			return MetaClass.instance.MakeSubstBlock(GostSubstBlockHex);
		}

		protected internal static uint GetBlockSize()
		{
			return MetaClass.instance.GetBlockSize();
		}

		protected internal static void ArrayCopy(byte[] Src, int Src_Idx, ref byte[] Dst, int Dst_Idx, int Count)
		{
			MetaClass.instance.ArrayCopy(Src, Src_Idx, ref Dst, Dst_Idx, Count);
		}

		protected internal static void FillArray(ref byte[] Arr, byte V)
		{
			MetaClass.instance.FillArray(ref Arr, V);
		}

		protected internal static void UInt_To_Buf(uint V, ref byte[] OutBuf, int Out_StartIdx)
		{
			MetaClass.instance.UInt_To_Buf(V, ref OutBuf, Out_StartIdx);
		}

		protected internal static uint Buf_to_UInt(byte[] InBuf, int In_StartIdx)
		{
			return MetaClass.instance.Buf_to_UInt(InBuf, In_StartIdx);
		}

		protected internal static void Copy_BA(byte[] Src, ref byte[] Dst, int DstSize)
		{
			MetaClass.instance.Copy_BA(Src, ref Dst, DstSize);
		}

		protected internal static void SetLength_BA(ref byte[] Arr, int Size)
		{
			MetaClass.instance.SetLength_BA(ref Arr, Size);
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public class MetaClass
		{
			protected internal MetaClass() { }
			public static MetaClass Instance { get { return instance; } }
			internal static readonly MetaClass instance = new MetaClass();
			public virtual System.Type ActualType { get { return typeof(TElGOSTBase); } }
			/// <summary>
			/// Constructs GOST Algo from Block of Substitution of 64 bytes length expressed as HEX-string.
			/// </summary>
			public byte[,] MakeSubstBlock(string GostSubstBlockHex)
			{
				// Requires exactly 128 hex characters; null counts as length 0 and throws. Each of
				// the 64 bytes fills two rows of one column, high nibble first: byte i goes to
				// column i / 4, rows 2*(i % 4) and 2*(i % 4) + 1 (0-based). Example: byte 5 fills
				// rows 2 and 3 of column 1.
				byte[] raw = default(byte[]); int rawLen, i, row, col; byte[,] result = new byte[8, 16];
				string hex = GostSubstBlockHex; int hexLen;
				if (GostSubstBlockHex != null)
				{
					hexLen = hex.Length;
				}
				else
				{
					hexLen = 0;
				}

				if (hexLen != 128)
				{
					throw new SBUtils.EZalreNoError("Invalid size. 128 is expected ");
				}

				rawLen = 64;
				SetLength_BA(ref raw, rawLen);
				SBUtils.__Global.StringToBinary(GostSubstBlockHex, ref raw, ref rawLen);
				row = 1; col = 0; int limit = 63; i = 0;
				if (i <= limit)
				{
					limit++;
					do
					{
						result[row - 1, col] = (byte)(raw[i] >> 4 & 15); result[row + 1 - 1, col] = (byte)(raw[i] & 15); row += 2; if (row > 8)
						{
							row = 1; col++;
						}
						i++;
					}
					while (i != limit);
				}

				return result;
			}

			public object @new(byte[,] SubstBlock)
			{
				return new TElGOSTBase(SubstBlock);
			}

			public object @new()
			{
				return new TElGOSTBase();
			}

			/// <summary>
			/// Base block size is 0; subclasses override it, and every buffering step reads it
			/// through GetMetaClass.
			/// </summary>
			protected internal virtual uint GetBlockSize()
			{
				return 0;
			}

			/// <summary>
			/// Copies in ascending order without resizing Dst; Count 0 or less copies nothing.
			/// Overlapping ranges work when the source index is above the destination index.
			/// </summary>
			protected internal void ArrayCopy(byte[] Src, int Src_Idx, ref byte[] Dst, int Dst_Idx, int Count)
			{
				int i; int last = Count - 1; int limit = last; i = 0; if (i <= limit) { limit++; do { Dst[Dst_Idx + i] = Src[Src_Idx + i]; i++; } while (i != limit); }
			}
			
			/// <summary>
			/// A null array is left untouched.
			/// </summary>
			protected internal void FillArray(ref byte[] Arr, byte V)
			{
				byte[] arr = Arr; int len;
				if (arr != null)
				{
					len = ((System.Array)arr).Length;
				}
				else
				{
					len = 0;
				}

				int i;
				int limit = len - 1;
				i = 0;
				if (i <= limit)
				{
					limit++;
					do
					{
						Arr[i] = V; i++;
					}
					while (i != limit);
				}
			}

			/// <summary>
			/// Little-endian: 0x11223344 becomes the bytes 44 33 22 11; Buf_to_UInt reverses it.
			/// </summary>
			protected internal void UInt_To_Buf(uint V, ref byte[] OutBuf, int Out_StartIdx)
			{
				OutBuf[Out_StartIdx + 0] = (byte)(V & 255); OutBuf[Out_StartIdx + 1] = (byte)(V >> 8 & 255); OutBuf[Out_StartIdx + 2] = (byte)(V >> 16 & 255); OutBuf[Out_StartIdx + 3] = (byte)(V >> 24 & 255);
			}
			
			protected internal uint Buf_to_UInt(byte[] InBuf, int In_StartIdx)
			{
				return (uint)(InBuf[In_StartIdx + 0] | InBuf[In_StartIdx + 1] << 8 | InBuf[In_StartIdx + 2] << 16 | InBuf[In_StartIdx + 3] << 24);
			}
			
			/// <summary>
			/// Dst ends up exactly DstSize long: the first min(Src length, DstSize) bytes are
			/// copied and the rest are zeroed. The zeroing also clears stale bytes when
			/// SetLength_BA keeps an existing array. A null Src yields all zeros.
			/// </summary>
			protected internal void Copy_BA(byte[] Src, ref byte[] Dst, int DstSize)
			{
				SetLength_BA(ref Dst, DstSize); byte[] src = Src; int srcLen; if (Src != null) { srcLen = ((System.Array)src).Length; } else { srcLen = 0; }
				int i; int count = srcLen; if (count > DstSize) { count = DstSize; }
				int limit = count - 1; i = 0; if (i <= limit) { limit++; do { Dst[i] = Src[i]; i++; } while (i != limit); }
				if (count < DstSize)
				{
					int padLimit = DstSize - 1; i = count; if (i <= padLimit) { padLimit++; do { Dst[i] = 0; i++; } while (i != padLimit); }
				}
			}
			
			/// <summary>
			/// A null array becomes a new zeroed array; an array already of the right length is
			/// kept as it is, contents included.
			/// </summary>
			protected internal void SetLength_BA(ref byte[] Arr, int Size)
			{
				byte[] arr = Arr; int len; if (arr != null) { len = ((System.Array)arr).Length; } else { len = 0; }
				if (len != Size) { if (Arr == null) { Arr = new byte[Size]; } else { SBUtils.__Global.SetLength(ref Arr, Size); } }
			}
		}

		/// <summary>
		/// Returns the entry rotated left by 11 and leaves the unrotated value in X. Example:
		/// nibbles 3 and 10 with Shift 0 give 0x3A, rotated to 0x1D000.
		/// </summary>
		private uint MakeTableEntry(byte B1, byte B2, int Shift, ref uint X)
		{
			X = (uint)((B1 << 4 | B2) << Shift); return X << 11 | X >> 21;
		}
		/// <summary>
		/// One round: the other half plus a key word (uint sum) goes through F and is XORed into
		/// this half.
		/// </summary>
		private void RoundN1(int Idx, ref uint N1, uint N2)
		{
			N1 = N1 ^ F(N2 + fKey[Idx]);
		}

		private void RoundN2(int Idx, ref uint N2, uint N1)
		{
			N2 = N2 ^ F(N1 + fKey[Idx]);
		}
		/// <summary>
		/// Eight rounds with key words 0..7, alternately updating N2 and N1; BackwardRounds uses
		/// 7..0.
		/// </summary>
		private void ForwardRounds(ref uint N2, ref uint N1)
		{
			RoundN2(0, ref N2, N1); RoundN1(1, ref N1, N2); RoundN2(2, ref N2, N1); RoundN1(3, ref N1, N2); RoundN2(4, ref N2, N1); RoundN1(5, ref N1, N2); RoundN2(6, ref N2, N1); RoundN1(7, ref N1, N2);
		}
		private void BackwardRounds(ref uint N2, ref uint N1)
		{
			RoundN2(7, ref N2, N1); RoundN1(6, ref N1, N2); RoundN2(5, ref N2, N1); RoundN1(4, ref N1, N2); RoundN2(3, ref N2, N1); RoundN1(2, ref N1, N2); RoundN2(1, ref N2, N1); RoundN1(0, ref N1, N2);
		}
	}
}
