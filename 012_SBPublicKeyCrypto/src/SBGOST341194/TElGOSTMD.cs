/*
 * Computes a 32-byte digest on top of the block core inherited from TElGOSTBase, with a 32-byte
 * block size. Update hands data to the base class's Process_Data, which buffers partial input in
 * fTail and passes each full block to Hash_Block. Hash_Block runs Process_Block on the block, adds
 * the block into the running checksum fSum and counts its bytes. Final pads and processes the
 * leftover tail, then processes a block holding the total length in bits, then the checksum, and
 * copies out fH. Reset must come before each new message; the Calculate overloads run Reset,
 * Update and Final in one call.
 */
using System;
using System.IO;
using SBGOSTCommon;
using SBUtils;
using System.Runtime.InteropServices;

/* !!! DO NOT INSERT USINGS BELOW THIS LINE !!! SERIOUS ERRORS MIGHT OCCUR !!! */

namespace SBGOST341194
{
	/// <summary>
	/// GOST 34.11-94 cryptographic algorithm core; Do not use. Use TElGOSTHash instead.
	/// </summary>
	public partial class TElGOSTMD : TElGOSTBase
	{
		/// <summary>
		/// Working buffers, each sized to 32 bytes by the constructor; fH holds the value that
		/// Final copies out as the digest.
		/// </summary>
		protected internal byte[] fH;
		protected internal byte[] fS;
		protected internal byte[] fM;
		protected internal byte[] fU;
		protected internal byte[] fV;
		protected internal byte[] fW;
		protected internal byte[] fTmp;
		/// <summary>
		/// Every hashed block is added into this sum by Sum_Blocks, and it is passed to
		/// Process_Block last in Final.
		/// </summary>
		protected internal byte[] fSum;
		/// <summary>
		/// Count of message bytes taken in so far; Final turns it into a bit count.
		/// </summary>
		protected internal long fTotalLen;

		/// <summary>
		/// Callback for Process_Data, called once for each full 32-byte block.
		/// </summary>
		protected internal void Hash_Block(byte[] InBuf, int In_StartIdx)
		{
			Process_Block(InBuf, In_StartIdx); __Global.Sum_Blocks(ref fSum, InBuf, In_StartIdx); fTotalLen += 32;
		}

		/// <summary>
		/// Uses a built-in substitution block given as 128 hex digits, parsed into an 8x16 table by
		/// MakeSubstBlock.
		/// </summary>
		public TElGOSTMD() : this(SBGOSTCommon.TElGOSTBase.MakeSubstBlock("A57477D14FFA66E354C7424A60ECB41982909D751D4FC90B3B122F547908A0AFD13E1A38C7B181C6E65605870325EBFE9C6DF86D2EABDE20BA893C92F8D353BC"))
		{
			
		}
		public TElGOSTMD(byte[,] SubstBlock) : base(SubstBlock)
		{
			// The base constructor has already run Init and Reset with this block; here the nine
			// 32-byte working buffers are allocated.
			__Global.Init_C(); GetMetaClass().SetLength_BA(ref fS, 32); GetMetaClass().SetLength_BA(ref fH, 32); GetMetaClass().SetLength_BA(ref fM, 32); GetMetaClass().SetLength_BA(ref fU, 32); GetMetaClass().SetLength_BA(ref fV, 32); GetMetaClass().SetLength_BA(ref fW, 32); GetMetaClass().SetLength_BA(ref fTmp, 32); GetMetaClass().SetLength_BA(ref fSum, 32); GetMetaClass().SetLength_BA(ref fTail, 32);
		}

		/// <summary>
		/// Clears the buffered tail through the base, then zeros the chaining value, checksum and
		/// length so a new message starts from a clean state.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			GetMetaClass().FillArray(ref fH, 0);
			GetMetaClass().FillArray(ref fSum, 0);
			fTotalLen = 0L;
		}

		public override void Clone(SBGOSTCommon.TElGOSTBase Source)
		{
			base.Clone(Source);
			// A plain TElGOSTBase source carries no hash state, so only the base fields are
			// copied.
			if (!(Source is TElGOSTMD))
			{
				return;
			}
			TElGOSTMD other = Source as TElGOSTMD;
			// Each buffer is cloned rather than shared, so the two objects can go on hashing
			// independently.
			fH = SBUtils.__Global.CloneArray(other.fH);
			fS = SBUtils.__Global.CloneArray(other.fS);
			fM = SBUtils.__Global.CloneArray(other.fM);
			fU = SBUtils.__Global.CloneArray(other.fU);
			fV = SBUtils.__Global.CloneArray(other.fV);
			fW = SBUtils.__Global.CloneArray(other.fW);
			fTmp = SBUtils.__Global.CloneArray(other.fTmp);
			fSum = SBUtils.__Global.CloneArray(other.fSum);
			fTotalLen = other.fTotalLen;
		}

		
		/// <summary>
		/// Any partial block stays in fTail until more data or Final arrives; Len 0 adds nothing.
		/// </summary>
		public void Update(byte[] In_Buf, uint StartIndex, uint Len)
		{
			Process_Data(In_Buf, (int)StartIndex, (int)Len, Hash_Block);
		}
		
		public void Final(out byte[] Digest)
		{
			int i; if (fTailLen > 0)
			{
				// Zero-pads the partial block up to 32 bytes, but only the real byte count is
				// added to fTotalLen.
				int last = 31; i = fTailLen; if (i <= last) { last++; do { fTail[i] = 0; i++; } while (i != last); }
				Process_Block(fTail, 0);
				__Global.Sum_Blocks(ref fSum, fTail, 0); fTotalLen += fTailLen;
			}
			// The length goes in as bits, little-endian, in a zeroed 32-byte block. Example: 40
			// input bytes leave 8 in the tail, and fTotalLen becomes 320 (0x140), so fTail[0] =
			// 0x40 and fTail[1] = 0x01. An empty message gives an all-zero block. The loop
			// consumes fTotalLen down to 0.
			fTotalLen <<= 3; GetMetaClass().FillArray(ref fTail, 0); i = 0; while (true)
			{
				if (fTotalLen <= 0)
				{
					break;
				}
				fTail[i] = (byte)(fTotalLen & 255); fTotalLen >>= 8; i++;
			}
			Process_Block(fTail, 0);
			// The checksum is processed after the length block, and the digest is whatever fH
			// holds afterwards.
			Process_Block(fSum, 0);
			Digest = null;
			GetMetaClass().Copy_BA(fH, ref Digest, 32);
		}

		
		public void Calculate(byte[] In_Buf, uint StartIndex, uint Len, out byte[] Digest)
		{
			Reset(); Update(In_Buf, StartIndex, Len); Final(out Digest);
		}

		
		/// <summary>
		/// Count 0 means the whole stream length. Reads in chunks of at most 16384 bytes and stops
		/// early if Read returns nothing. Example: Count 20000 reads 16384, then shrinks the chunk
		/// to the remaining 3616, so nothing past Count is read.
		/// </summary>
		public void Calculate(System.IO.Stream Source, uint Count, out byte[] Digest)
		{
			Reset(); if (Count == 0)
			{
				Count = (uint)Source.Length;
			}
			byte[] buffer = default(byte[]); uint processed, chunk; if (Count > 16384)
			{
				chunk = 16384;
			}
			else
			{
				chunk = Count;
			}
			GetMetaClass().SetLength_BA(ref buffer, (int)chunk); processed = 0;
			while (true)
			{
				if (processed >= Count)
				{
					break;
				}
				int got = Source.Read(buffer, 0, (int)chunk); if (got <= 0) { break; } Update(buffer, 0, (uint)got); processed += (uint)got; if (processed + 16384 > Count)
				{
					chunk = Count - processed;
				}
			}
			Final(out Digest);
		}

		
		public override SBGOSTCommon.TElGOSTBase.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : SBGOSTCommon.TElGOSTBase.MetaClass
		{
			protected internal MetaClass() { }
			public new static MetaClass Instance { get { return instance; } }
			 
			internal new static readonly MetaClass instance = new MetaClass();
			public override System.Type ActualType { get { return typeof(TElGOSTMD); } }
			public new object @new(byte[,] SubstBlock)
			{
				return new TElGOSTMD(SubstBlock);
			}
			public new object @new()
			{
				return new TElGOSTMD();
			}
			/// <summary>
			/// Digest and block are both 32 bytes; GetBlockSize sets the base class's tail
			/// buffering to 32.
			/// </summary>
			public int DigestSize() { return 32; }
			protected internal override uint GetBlockSize() { return 32; }
		}

		public static int DigestSize() { return MetaClass.instance.DigestSize(); }
		protected internal new static uint GetBlockSize() { return MetaClass.instance.GetBlockSize(); }

		/// <summary>
		/// Writes V[8..31] to Res[0..23] and V[0..7] XOR V[8..15] to Res[24..31]. The XOR is stored
		/// first in its own array, so the result stays right even when Res and V are the same
		/// array.
		/// </summary>
		private void TransformA(ref byte[] Res, byte[] V)
		{
			byte[] xored = new byte[8];
			int i; int limit = 7; i = 0; if (i <= limit) { limit++; do { xored[i] = (byte)(V[i] ^ V[i + 8]); i++; } while (i != limit); }
			GetMetaClass().ArrayCopy(V, 8, ref Res, 0, 24);
			int lastLimit = 7; i = 0; if (i <= lastLimit) { lastLimit++; do { Res[i + 24] = xored[i]; i++; } while (i != lastLimit); }
		}
		/// <summary>
		/// Byte transposition: Res[4*i + j] = V[i + 8*j] for i 0..7 and j 0..3, e.g. Res[5] = V[9].
		/// Res must be a separate array, because V is still being read while Res is written.
		/// </summary>
		private void TransformP(ref byte[] Res, byte[] V)
		{
			int i, offset; int limit = 7; i = 0; if (i <= limit) { limit++; do { offset = i * 4; Res[offset] = V[i]; Res[offset + 1] = V[i + 8]; Res[offset + 2] = V[i + 16]; Res[offset + 3] = V[i + 24]; i++; } while (i != limit); }
		}
		/// <summary>
		/// Shifts the 32 bytes left by one 16-bit word. It then stores in the last word the XOR of
		/// the words at byte offsets 0, 2, 4, 6, 24 and 30, all taken before the shift. The
		/// in-place copy works because ArrayCopy copies in ascending order and the source lies
		/// ahead of the destination.
		/// </summary>
		private void TransformPsi(ref byte[] Arr)
		{
			ushort word = (ushort)(__Global.Get_Short(Arr, 0) ^ __Global.Get_Short(Arr, 2) ^ __Global.Get_Short(Arr, 4) ^ __Global.Get_Short(Arr, 6) ^ __Global.Get_Short(Arr, 24) ^ __Global.Get_Short(Arr, 30));
			GetMetaClass().ArrayCopy(Arr, 2, ref Arr, 0, 30);
			__Global.Save_Short(ref Arr, 30, word);
		}
	}
}
