/*
 * Computes a 160-bit RIPEMD digest, either in one call or step by step through a context that
 * holds five chaining words, a 64-byte block buffer and a 64-bit byte count. InitializeRMD160 must
 * run first. HashRMD160 then fills the buffer and compresses each full 64-byte block with
 * HashBlockRMD160, keeping any remainder buffered between calls. FinalizeRMD160 pads the last
 * block, appends the bit length and copies the chaining words into the digest. The one-shot
 * overloads wrap these three steps around a fresh context.
 */
using System;
using System.Runtime.InteropServices;
using SBRIPEMD;
using SBUtils;
namespace SBRIPEMD
{
	public struct TRMD160Context
	{
		/// <summary>
		/// Sixteen words that hold up to 64 message bytes, written byte by byte with
		/// Buffer.BlockCopy, so the bytes land in each word in memory order.
		/// </summary>
		public uint[] Buffer;
		/// <summary>
		/// Counts the bytes in Buffer, and stays below 64 between calls because every full block is
		/// compressed at once.
		/// </summary>
		public uint BufSize;
		public uint h1;
		public uint h2;
		public uint h3;
		public uint h4;
		public uint h5;
		/// <summary>
		/// Total bytes absorbed so far, kept as a 64-bit count; MessageSizeHi takes the carry when
		/// MessageSizeLo wraps.
		/// </summary>
		public uint MessageSizeLo;
		public uint MessageSizeHi;
		/// <summary>
		/// Only allocates the buffer; the chaining words and counters are still zero until
		/// InitializeRMD160 runs.
		/// </summary>
		public void Initialize()
		{
			Buffer = new uint[16];
		} 
	}
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		
		/// <summary>
		/// One additive constant per group of 16 steps for the left line; RMD_Kd serves the
		/// parallel right line.
		/// </summary>
		internal static readonly uint[] RMD_K = new uint[] { 0x00000000, 0x5A827999, 0x6ED9EBA1, 0x8F1BBCDC, 0xA953FD4E };
		
		internal static readonly uint[] RMD_Kd = new uint[] { 0x50A28BE6, 0x5C4DD124, 0x6D703EF3, 0x7A6D76E9, 0x00000000 };
		
		/// <summary>
		/// Message word index for each of the 80 left-line steps; RMD_rd gives the right line's
		/// order.
		/// </summary>
		internal static readonly byte[] RMD_r = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 7, 4, 13, 1, 10, 6, 15, 3, 12, 0, 9, 5, 2, 14, 11, 8, 3, 10, 14, 4, 9, 15, 8, 1, 2, 7, 0, 6, 13, 11, 5, 12, 1, 9, 11, 10, 0, 8, 12, 4, 13, 3, 7, 15, 14, 5, 6, 2, 4, 0, 5, 9, 7, 12, 2, 10, 14, 1, 3, 8, 11, 6, 15, 13 };
		
		internal static readonly byte[] RMD_rd = new byte[] { 5, 14, 7, 0, 9, 2, 11, 4, 13, 6, 15, 8, 1, 10, 3, 12, 6, 11, 3, 7, 0, 13, 5, 10, 14, 15, 8, 12, 4, 9, 1, 2, 15, 5, 1, 3, 7, 14, 6, 9, 11, 8, 12, 2, 10, 0, 4, 13, 8, 6, 4, 1, 3, 11, 15, 0, 5, 12, 2, 13, 9, 7, 10, 14, 12, 15, 10, 4, 1, 5, 8, 7, 6, 2, 13, 14, 0, 3, 9, 11 };
		
		/// <summary>
		/// Left-rotation amounts per step, all between 5 and 15, so the paired right shift of 32
		/// minus the amount stays between 17 and 27.
		/// </summary>
		internal static readonly byte[] RMD_s = new byte[] { 11, 14, 15, 12, 5, 8, 7, 9, 11, 13, 14, 15, 6, 7, 9, 8, 7, 6, 8, 13, 11, 9, 7, 15, 7, 12, 15, 9, 11, 7, 13, 12, 11, 13, 6, 7, 14, 9, 13, 15, 14, 8, 13, 6, 5, 12, 7, 5, 11, 12, 14, 15, 14, 15, 9, 8, 9, 14, 5, 6, 8, 6, 5, 12, 9, 15, 5, 11, 6, 8, 13, 12, 5, 12, 13, 14, 11, 8, 5, 6 };
		
		internal static readonly byte[] RMD_sd = new byte[] { 8, 9, 9, 11, 13, 15, 15, 5, 7, 7, 8, 11, 14, 14, 12, 6, 9, 13, 15, 7, 12, 8, 9, 11, 7, 7, 12, 7, 6, 15, 13, 11, 9, 7, 15, 11, 8, 6, 6, 14, 12, 13, 5, 14, 13, 13, 7, 5, 15, 5, 8, 11, 14, 14, 6, 14, 6, 9, 12, 9, 12, 5, 15, 8, 8, 5, 12, 9, 12, 5, 14, 6, 8, 13, 6, 5, 15, 13, 11, 11 };
		
		internal const int RMD_BLOCKSIZE = 64;
		
		public static void InitializeRMD160(ref TRMD160Context Context)
		{
			// An existing 16-word buffer is reused; a missing or wrongly sized one is replaced.
			if (Context.Buffer != null) {
				if (Context.Buffer.Length != 16) {
					Context.Buffer = new uint[16];
				}
			}
			else {
				Context.Buffer = new uint[16];
			}
			Context.BufSize = 0;
			Context.MessageSizeLo = 0;
			Context.MessageSizeHi = 0;
			Context.h1 = 0x67452301;
			Context.h2 = 0xEFCDAB89;
			Context.h3 = 0x98BADCFE;
			Context.h4 = 0x10325476;
			Context.h5 = 0xC3D2E1F0;
		}
		
		public static void HashRMD160(ref TRMD160Context Context, byte[] Chunk, uint Size)
		{
			int x;
			x = 0;
			// Fills and compresses blocks while buffered plus unread bytes reach 64; with BufSize
			// 10 and Size 100, the first pass copies 54 bytes and leaves 46 for the tail copy.
			while ((int)Size - x + (int)Context.BufSize >= RMD_BLOCKSIZE) {
				Buffer.BlockCopy(Chunk, x, Context.Buffer, (int)Context.BufSize, (int)(RMD_BLOCKSIZE - Context.BufSize));
				HashBlockRMD160(ref Context, ref Context.Buffer);
				Context.MessageSizeLo += RMD_BLOCKSIZE;
				// The sum is smaller than 64 only when MessageSizeLo wrapped, so the carry goes
				// into the high word.
				if (Context.MessageSizeLo < RMD_BLOCKSIZE) {
					Context.MessageSizeHi += 1;
				}
				x += RMD_BLOCKSIZE - (int)Context.BufSize;
				Context.BufSize = 0;
			}
			if (x < (int)Size) {
				Buffer.BlockCopy(Chunk, x, Context.Buffer, (int)Context.BufSize, (int)Size - x);
				Context.BufSize += (uint)((int)Size - x);
			}
		}
		
		public static void HashRMD160(ref TRMD160Context Context, byte[] Chunk)
		{
			// A null chunk becomes a zero-length update, which leaves the context unchanged.
			HashRMD160(ref Context, Chunk, Chunk != null ? (uint)Chunk.Length : (uint)0);
		}
		
		public static TMessageDigest160 HashRMD160(byte[] Buffer, uint Size)
		{
			TRMD160Context Context = default(TRMD160Context);
			InitializeRMD160(ref Context);
			HashRMD160(ref Context, Buffer, Size);
			return FinalizeRMD160(ref Context);
		}
		
		public static TMessageDigest160 HashRMD160(byte[] Buffer)
		{
			return HashRMD160(Buffer, Buffer != null ? (uint)Buffer.Length : (uint)0);
		}
		
		public static TMessageDigest160 HashRMD160(string Buffer)
		{
			return HashRMD160(SBUtils.__Global.BytesOfString(Buffer));
		}
		
		public static TMessageDigest160 FinalizeRMD160(ref TRMD160Context Context)
		{
			TMessageDigest160 result;
			// Adds the buffered bytes to the count, with the same wrap check as HashRMD160.
			Context.MessageSizeLo += Context.BufSize;
			if (Context.MessageSizeLo < Context.BufSize) {
				Context.MessageSizeHi += 1;
			}
			// Zeroes the unused tail of the block; the BlockCopy offsets count bytes, not words.
			byte[] ByteBuffer = new byte[(int)(RMD_BLOCKSIZE - Context.BufSize)];
			Buffer.BlockCopy(ByteBuffer, 0, Context.Buffer, (int)Context.BufSize, (int)(RMD_BLOCKSIZE - Context.BufSize));
			if ((ByteBuffer != null ? ByteBuffer.Length : 0) < 1) {
				ByteBuffer = new byte[1];
			}
			// The marker byte goes right after the last data byte.
			ByteBuffer[0] = 0x80;
			Buffer.BlockCopy(ByteBuffer, 0, Context.Buffer, (int)Context.BufSize, 1);
			// From 56 buffered bytes on, the length no longer fits in the last 8 bytes, so this
			// block is compressed and a zeroed block carries the length.
			if (Context.BufSize >= 56) {
				HashBlockRMD160(ref Context, ref Context.Buffer);
				SBUtils.__Global.FillChar(Context.Buffer, Context.Buffer != null ? Context.Buffer.Length : 0, (uint)0, 0);
			}
			// Turns the byte count into a bit count across words 14 and 15; a count of 0x20000000
			// bytes gives word 14 = 0 and word 15 = 1.
			Context.Buffer[14] = Context.MessageSizeLo << 3;
			Context.Buffer[15] = Context.MessageSizeLo >> 29 | Context.MessageSizeHi << 3;
			HashBlockRMD160(ref Context, ref Context.Buffer);
			{
				var Digest = default(TMessageDigest160);
				Digest.A = Context.h1;
				Digest.B = Context.h2;
				Digest.C = Context.h3;
				Digest.D = Context.h4;
				Digest.E = Context.h5;
				result = Digest;
			}
			return result;
		}
		
		internal static void HashBlockRMD160(ref TRMD160Context Context, ref uint[] Chunk)
		{
			// Both lines start from the same chaining words and read the same 16 message words.
			uint AL = Context.h1;
			uint BL = Context.h2;
			uint CL = Context.h3;
			uint DL = Context.h4;
			uint EL = Context.h5;
			uint AR = Context.h1;
			uint BR = Context.h2;
			uint CR = Context.h3;
			uint DR = Context.h4;
			uint ER = Context.h5;
			uint J, K;
			
			K = 15;
			for (int KK = 0; KK <= K; KK++) {
				// Each step adds a round function, a message word and a constant, rotates the sum,
				// adds E, rotates C left by 10 into D and shifts the registers along.
				J = AL + (BL ^ CL ^ DL) + Chunk[RMD_r[KK]] + RMD_K[0];
				J = (J << RMD_s[KK] | J >> 32-RMD_s[KK]) + EL;
				AL = EL;
				EL = DL;
				DL = (uint)(CL << 10 | CL >> 32-10);
				CL = BL;
				BL = J;
				// The right line uses the five round functions in reverse order from the left
				// line.
				J = AR + (BR ^ (CR | ~DR)) + Chunk[RMD_rd[KK]] + RMD_Kd[0];
				J = (J << RMD_sd[KK] | J >> 32-RMD_sd[KK]) + ER;
				AR = ER;
				ER = DR;
				DR = (uint)(CR << 10 | CR >> 32-10);
				CR = BR;
				BR = J;
			}
			
			K = 31;
			for (int KK = 16; KK <= K; KK++) {
				J = AL + ((BL & CL) | (~BL & DL)) + Chunk[RMD_r[KK]] + RMD_K[1];
				J = (J << RMD_s[KK] | J >> 32-RMD_s[KK]) + EL;
				AL = EL;
				EL = DL;
				DL = (uint)(CL << 10 | CL >> 32-10);
				CL = BL;
				BL = J;
				J = AR + ((BR & DR) | (CR & ~DR)) + Chunk[RMD_rd[KK]] + RMD_Kd[1];
				J = (J << RMD_sd[KK] | J >> 32-RMD_sd[KK]) + ER;
				AR = ER;
				ER = DR;
				DR = (uint)(CR << 10 | CR >> 32-10);
				CR = BR;
				BR = J;
			}
			K = 47;
			for (int KK = 32; KK <= K; KK++) {
				J = AL + ((BL | ~CL) ^ DL) + Chunk[RMD_r[KK]] + RMD_K[2];
				J = (J << RMD_s[KK] | J >> 32-RMD_s[KK]) + EL;
				AL = EL;
				EL = DL;
				DL = (uint)(CL << 10 | CL >> 32-10);
				CL = BL;
				BL = J;
				J = AR + ((BR | ~CR) ^ DR) + Chunk[RMD_rd[KK]] + RMD_Kd[2];
				J = (J << RMD_sd[KK] | J >> 32-RMD_sd[KK]) + ER;
				AR = ER;
				ER = DR;
				DR = (uint)(CR << 10 | CR >> 32-10);
				CR = BR;
				BR = J;
			}
			K = 63;
			for (int KK = 48; KK <= K; KK++) {
				J = AL + ((BL & DL) | (CL & ~DL)) + Chunk[RMD_r[KK]] + RMD_K[3];
				J = (J << RMD_s[KK] | J >> 32-RMD_s[KK]) + EL;
				AL = EL;
				EL = DL;
				DL = (uint)(CL << 10 | CL >> 32-10);
				CL = BL;
				BL = J;
				J = AR + ((BR & CR) | (~BR & DR)) + Chunk[RMD_rd[KK]] + RMD_Kd[3];
				J = (J << RMD_sd[KK] | J >> 32-RMD_sd[KK]) + ER;
				AR = ER;
				ER = DR;
				DR = (uint)(CR << 10 | CR >> 32-10);
				CR = BR;
				BR = J;
			}
			K = 79;
			for (int KK = 64; KK <= K; KK++) {
				J = AL + (BL ^ (CL | ~DL)) + Chunk[RMD_r[KK]] + RMD_K[4];
				J = (J << RMD_s[KK] | J >> 32-RMD_s[KK]) + EL;
				AL = EL;
				EL = DL;
				DL = (uint)(CL << 10 | CL >> 32-10);
				CL = BL;
				BL = J;
				J = AR + (BR ^ CR ^ DR) + Chunk[RMD_rd[KK]] + RMD_Kd[4];
				J = (J << RMD_sd[KK] | J >> 32-RMD_sd[KK]) + ER;
				AR = ER;
				ER = DR;
				DR = (uint)(CR << 10 | CR >> 32-10);
				CR = BR;
				BR = J;
			}
			// The new h1 waits in J because the old h1 is still needed for h5; each new word adds
			// one left and one right register to a different old chaining word.
			J = Context.h2 + CL + DR;
			Context.h2 = Context.h3 + DL + ER;
			Context.h3 = Context.h4 + EL + AR;
			Context.h4 = Context.h5 + AL + BR;
			Context.h5 = Context.h1 + BL + CR;
			Context.h1 = J;
		}
	}
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
