/*
 * Implements AES decryption of a single 16-byte block under a 256-bit key schedule, thin
 * out-parameter wrappers over the 128/192/256-bit block routines, and streaming CBC mode for
 * 128-bit keys. The CBC routines keep all state in a TAESContext128: the expanded key, the
 * chaining Vector, and a Tail buffer with TailLen for input that has not yet filled a block. A
 * context must be set up by InitializeEncryptionCBC128 or InitializeDecryptionCBC128 before its
 * first EncryptCBC128 or DecryptCBC128 call. Each later call processes whole blocks and carries
 * any remainder into the next call.
 */
using System;
using SBUtils;

namespace SBAES
{
	public partial class __Global
	{
		/// <summary>
		/// Decrypts the 16 bytes at InBuf[InIndex] into OutBuf[OutIndex] over 14 rounds. Key must
		/// hold at least 60 words, which are used from the highest group of four (56..59) down to
		/// 0..3. OutBuf is not reallocated, so it must already have room for OutIndex + 16 bytes.
		/// </summary>
		public static void Decrypt256(byte[] InBuf, int InIndex, uint[] Key, ref byte[] OutBuf, int OutIndex)
		{
			// X and Y alternate as the round input and output, so each round reads one array whole
			// before writing the other.
			var X = new uint[4];
			var Y = new uint[4];
			// Words are packed little-endian: bytes 01 02 03 04 give 0x04030201. All input is read
			// here, before any output is written, so InBuf and OutBuf may be the same array at the
			// same index.
			X[0] = ((uint)InBuf[3 + InIndex] << 24 | (uint)InBuf[2 + InIndex] << 16 | (uint)((int)InBuf[1 + InIndex] << 8) | InBuf[0 + InIndex]) ^ Key[56];
			X[1] = ((uint)InBuf[7 + InIndex] << 24 | (uint)InBuf[6 + InIndex] << 16 | (uint)((int)InBuf[5 + InIndex] << 8) | InBuf[4 + InIndex]) ^ Key[57];
			X[2] = ((uint)InBuf[11 + InIndex] << 24 | (uint)InBuf[10 + InIndex] << 16 | (uint)((int)InBuf[9 + InIndex] << 8) | InBuf[8 + InIndex]) ^ Key[58];
			X[3] = ((uint)InBuf[15 + InIndex] << 24 | (uint)InBuf[14 + InIndex] << 16 | (uint)((int)InBuf[13 + InIndex] << 8) | InBuf[12 + InIndex]) ^ Key[59];
			// In each output word n, byte k is taken from state word (n - k) mod 4. For Y[0], byte
			// 1 comes from X[3], byte 2 from X[2] and byte 3 from X[1]. The four table results are
			// XORed with one round-key word.
			Y[0] = FInv0[(byte)X[0]] ^ FInv1[(byte)(X[3] >> 8)] ^ FInv2[(byte)(X[2] >> 16)] ^ FInv3[(byte)(X[1] >> 24)] ^ Key[52];
			Y[1] = FInv0[(byte)X[1]] ^ FInv1[(byte)(X[0] >> 8)] ^ FInv2[(byte)(X[3] >> 16)] ^ FInv3[(byte)(X[2] >> 24)] ^ Key[53];
			Y[2] = FInv0[(byte)X[2]] ^ FInv1[(byte)(X[1] >> 8)] ^ FInv2[(byte)(X[0] >> 16)] ^ FInv3[(byte)(X[3] >> 24)] ^ Key[54];
			Y[3] = FInv0[(byte)X[3]] ^ FInv1[(byte)(X[2] >> 8)] ^ FInv2[(byte)(X[1] >> 16)] ^ FInv3[(byte)(X[0] >> 24)] ^ Key[55];
			// The same pattern repeats 13 times, with the key index falling by 4 each round: 52,
			// 48, 44, down to 4.
			X[0] = FInv0[(byte)Y[0]] ^ FInv1[(byte)(Y[3] >> 8)] ^ FInv2[(byte)(Y[2] >> 16)] ^ FInv3[(byte)(Y[1] >> 24)] ^ Key[48];
			X[1] = FInv0[(byte)Y[1]] ^ FInv1[(byte)(Y[0] >> 8)] ^ FInv2[(byte)(Y[3] >> 16)] ^ FInv3[(byte)(Y[2] >> 24)] ^ Key[49];
			X[2] = FInv0[(byte)Y[2]] ^ FInv1[(byte)(Y[1] >> 8)] ^ FInv2[(byte)(Y[0] >> 16)] ^ FInv3[(byte)(Y[3] >> 24)] ^ Key[50];
			X[3] = FInv0[(byte)Y[3]] ^ FInv1[(byte)(Y[2] >> 8)] ^ FInv2[(byte)(Y[1] >> 16)] ^ FInv3[(byte)(Y[0] >> 24)] ^ Key[51];
			Y[0] = FInv0[(byte)X[0]] ^ FInv1[(byte)(X[3] >> 8)] ^ FInv2[(byte)(X[2] >> 16)] ^ FInv3[(byte)(X[1] >> 24)] ^ Key[44];
			Y[1] = FInv0[(byte)X[1]] ^ FInv1[(byte)(X[0] >> 8)] ^ FInv2[(byte)(X[3] >> 16)] ^ FInv3[(byte)(X[2] >> 24)] ^ Key[45];
			Y[2] = FInv0[(byte)X[2]] ^ FInv1[(byte)(X[1] >> 8)] ^ FInv2[(byte)(X[0] >> 16)] ^ FInv3[(byte)(X[3] >> 24)] ^ Key[46];
			Y[3] = FInv0[(byte)X[3]] ^ FInv1[(byte)(X[2] >> 8)] ^ FInv2[(byte)(X[1] >> 16)] ^ FInv3[(byte)(X[0] >> 24)] ^ Key[47];
			X[0] = FInv0[(byte)Y[0]] ^ FInv1[(byte)(Y[3] >> 8)] ^ FInv2[(byte)(Y[2] >> 16)] ^ FInv3[(byte)(Y[1] >> 24)] ^ Key[40];
			X[1] = FInv0[(byte)Y[1]] ^ FInv1[(byte)(Y[0] >> 8)] ^ FInv2[(byte)(Y[3] >> 16)] ^ FInv3[(byte)(Y[2] >> 24)] ^ Key[41];
			X[2] = FInv0[(byte)Y[2]] ^ FInv1[(byte)(Y[1] >> 8)] ^ FInv2[(byte)(Y[0] >> 16)] ^ FInv3[(byte)(Y[3] >> 24)] ^ Key[42];
			X[3] = FInv0[(byte)Y[3]] ^ FInv1[(byte)(Y[2] >> 8)] ^ FInv2[(byte)(Y[1] >> 16)] ^ FInv3[(byte)(Y[0] >> 24)] ^ Key[43];
			Y[0] = FInv0[(byte)X[0]] ^ FInv1[(byte)(X[3] >> 8)] ^ FInv2[(byte)(X[2] >> 16)] ^ FInv3[(byte)(X[1] >> 24)] ^ Key[36];
			Y[1] = FInv0[(byte)X[1]] ^ FInv1[(byte)(X[0] >> 8)] ^ FInv2[(byte)(X[3] >> 16)] ^ FInv3[(byte)(X[2] >> 24)] ^ Key[37];
			Y[2] = FInv0[(byte)X[2]] ^ FInv1[(byte)(X[1] >> 8)] ^ FInv2[(byte)(X[0] >> 16)] ^ FInv3[(byte)(X[3] >> 24)] ^ Key[38];
			Y[3] = FInv0[(byte)X[3]] ^ FInv1[(byte)(X[2] >> 8)] ^ FInv2[(byte)(X[1] >> 16)] ^ FInv3[(byte)(X[0] >> 24)] ^ Key[39];
			X[0] = FInv0[(byte)Y[0]] ^ FInv1[(byte)(Y[3] >> 8)] ^ FInv2[(byte)(Y[2] >> 16)] ^ FInv3[(byte)(Y[1] >> 24)] ^ Key[32];
			X[1] = FInv0[(byte)Y[1]] ^ FInv1[(byte)(Y[0] >> 8)] ^ FInv2[(byte)(Y[3] >> 16)] ^ FInv3[(byte)(Y[2] >> 24)] ^ Key[33];
			X[2] = FInv0[(byte)Y[2]] ^ FInv1[(byte)(Y[1] >> 8)] ^ FInv2[(byte)(Y[0] >> 16)] ^ FInv3[(byte)(Y[3] >> 24)] ^ Key[34];
			X[3] = FInv0[(byte)Y[3]] ^ FInv1[(byte)(Y[2] >> 8)] ^ FInv2[(byte)(Y[1] >> 16)] ^ FInv3[(byte)(Y[0] >> 24)] ^ Key[35];
			Y[0] = FInv0[(byte)X[0]] ^ FInv1[(byte)(X[3] >> 8)] ^ FInv2[(byte)(X[2] >> 16)] ^ FInv3[(byte)(X[1] >> 24)] ^ Key[28];
			Y[1] = FInv0[(byte)X[1]] ^ FInv1[(byte)(X[0] >> 8)] ^ FInv2[(byte)(X[3] >> 16)] ^ FInv3[(byte)(X[2] >> 24)] ^ Key[29];
			Y[2] = FInv0[(byte)X[2]] ^ FInv1[(byte)(X[1] >> 8)] ^ FInv2[(byte)(X[0] >> 16)] ^ FInv3[(byte)(X[3] >> 24)] ^ Key[30];
			Y[3] = FInv0[(byte)X[3]] ^ FInv1[(byte)(X[2] >> 8)] ^ FInv2[(byte)(X[1] >> 16)] ^ FInv3[(byte)(X[0] >> 24)] ^ Key[31];
			X[0] = FInv0[(byte)Y[0]] ^ FInv1[(byte)(Y[3] >> 8)] ^ FInv2[(byte)(Y[2] >> 16)] ^ FInv3[(byte)(Y[1] >> 24)] ^ Key[24];
			X[1] = FInv0[(byte)Y[1]] ^ FInv1[(byte)(Y[0] >> 8)] ^ FInv2[(byte)(Y[3] >> 16)] ^ FInv3[(byte)(Y[2] >> 24)] ^ Key[25];
			X[2] = FInv0[(byte)Y[2]] ^ FInv1[(byte)(Y[1] >> 8)] ^ FInv2[(byte)(Y[0] >> 16)] ^ FInv3[(byte)(Y[3] >> 24)] ^ Key[26];
			X[3] = FInv0[(byte)Y[3]] ^ FInv1[(byte)(Y[2] >> 8)] ^ FInv2[(byte)(Y[1] >> 16)] ^ FInv3[(byte)(Y[0] >> 24)] ^ Key[27];
			Y[0] = FInv0[(byte)X[0]] ^ FInv1[(byte)(X[3] >> 8)] ^ FInv2[(byte)(X[2] >> 16)] ^ FInv3[(byte)(X[1] >> 24)] ^ Key[20];
			Y[1] = FInv0[(byte)X[1]] ^ FInv1[(byte)(X[0] >> 8)] ^ FInv2[(byte)(X[3] >> 16)] ^ FInv3[(byte)(X[2] >> 24)] ^ Key[21];
			Y[2] = FInv0[(byte)X[2]] ^ FInv1[(byte)(X[1] >> 8)] ^ FInv2[(byte)(X[0] >> 16)] ^ FInv3[(byte)(X[3] >> 24)] ^ Key[22];
			Y[3] = FInv0[(byte)X[3]] ^ FInv1[(byte)(X[2] >> 8)] ^ FInv2[(byte)(X[1] >> 16)] ^ FInv3[(byte)(X[0] >> 24)] ^ Key[23];
			X[0] = FInv0[(byte)Y[0]] ^ FInv1[(byte)(Y[3] >> 8)] ^ FInv2[(byte)(Y[2] >> 16)] ^ FInv3[(byte)(Y[1] >> 24)] ^ Key[16];
			X[1] = FInv0[(byte)Y[1]] ^ FInv1[(byte)(Y[0] >> 8)] ^ FInv2[(byte)(Y[3] >> 16)] ^ FInv3[(byte)(Y[2] >> 24)] ^ Key[17];
			X[2] = FInv0[(byte)Y[2]] ^ FInv1[(byte)(Y[1] >> 8)] ^ FInv2[(byte)(Y[0] >> 16)] ^ FInv3[(byte)(Y[3] >> 24)] ^ Key[18];
			X[3] = FInv0[(byte)Y[3]] ^ FInv1[(byte)(Y[2] >> 8)] ^ FInv2[(byte)(Y[1] >> 16)] ^ FInv3[(byte)(Y[0] >> 24)] ^ Key[19];
			Y[0] = FInv0[(byte)X[0]] ^ FInv1[(byte)(X[3] >> 8)] ^ FInv2[(byte)(X[2] >> 16)] ^ FInv3[(byte)(X[1] >> 24)] ^ Key[12];
			Y[1] = FInv0[(byte)X[1]] ^ FInv1[(byte)(X[0] >> 8)] ^ FInv2[(byte)(X[3] >> 16)] ^ FInv3[(byte)(X[2] >> 24)] ^ Key[13];
			Y[2] = FInv0[(byte)X[2]] ^ FInv1[(byte)(X[1] >> 8)] ^ FInv2[(byte)(X[0] >> 16)] ^ FInv3[(byte)(X[3] >> 24)] ^ Key[14];
			Y[3] = FInv0[(byte)X[3]] ^ FInv1[(byte)(X[2] >> 8)] ^ FInv2[(byte)(X[1] >> 16)] ^ FInv3[(byte)(X[0] >> 24)] ^ Key[15];
			X[0] = FInv0[(byte)Y[0]] ^ FInv1[(byte)(Y[3] >> 8)] ^ FInv2[(byte)(Y[2] >> 16)] ^ FInv3[(byte)(Y[1] >> 24)] ^ Key[8];
			X[1] = FInv0[(byte)Y[1]] ^ FInv1[(byte)(Y[0] >> 8)] ^ FInv2[(byte)(Y[3] >> 16)] ^ FInv3[(byte)(Y[2] >> 24)] ^ Key[9];
			X[2] = FInv0[(byte)Y[2]] ^ FInv1[(byte)(Y[1] >> 8)] ^ FInv2[(byte)(Y[0] >> 16)] ^ FInv3[(byte)(Y[3] >> 24)] ^ Key[10];
			X[3] = FInv0[(byte)Y[3]] ^ FInv1[(byte)(Y[2] >> 8)] ^ FInv2[(byte)(Y[1] >> 16)] ^ FInv3[(byte)(Y[0] >> 24)] ^ Key[11];
			Y[0] = FInv0[(byte)X[0]] ^ FInv1[(byte)(X[3] >> 8)] ^ FInv2[(byte)(X[2] >> 16)] ^ FInv3[(byte)(X[1] >> 24)] ^ Key[4];
			Y[1] = FInv0[(byte)X[1]] ^ FInv1[(byte)(X[0] >> 8)] ^ FInv2[(byte)(X[3] >> 16)] ^ FInv3[(byte)(X[2] >> 24)] ^ Key[5];
			Y[2] = FInv0[(byte)X[2]] ^ FInv1[(byte)(X[1] >> 8)] ^ FInv2[(byte)(X[0] >> 16)] ^ FInv3[(byte)(X[3] >> 24)] ^ Key[6];
			Y[3] = FInv0[(byte)X[3]] ^ FInv1[(byte)(X[2] >> 8)] ^ FInv2[(byte)(X[1] >> 16)] ^ FInv3[(byte)(X[0] >> 24)] ^ Key[7];
			// The last round uses the single table LFInv instead of FInv0..FInv3. Each result is
			// shifted to byte position 0, 8, 16 or 24, then XORed with Key[0..3].
			X[0] = LFInv[(byte)Y[0]] ^ LFInv[(byte)(Y[3] >> 8)] << 8 ^ LFInv[(byte)(Y[2] >> 16)] << 16 ^ LFInv[(byte)(Y[1] >> 24)] << 24 ^ Key[0];
			X[1] = LFInv[(byte)Y[1]] ^ LFInv[(byte)(Y[0] >> 8)] << 8 ^ LFInv[(byte)(Y[3] >> 16)] << 16 ^ LFInv[(byte)(Y[2] >> 24)] << 24 ^ Key[1];
			X[2] = LFInv[(byte)Y[2]] ^ LFInv[(byte)(Y[1] >> 8)] << 8 ^ LFInv[(byte)(Y[0] >> 16)] << 16 ^ LFInv[(byte)(Y[3] >> 24)] << 24 ^ Key[2];
			X[3] = LFInv[(byte)Y[3]] ^ LFInv[(byte)(Y[2] >> 8)] << 8 ^ LFInv[(byte)(Y[1] >> 16)] << 16 ^ LFInv[(byte)(Y[0] >> 24)] << 24 ^ Key[3];
			// Written back little-endian, in the same byte order that was used for reading.
			OutBuf[0 + OutIndex] = (byte)(X[0] & 0xFF);
			OutBuf[1 + OutIndex] = (byte)((X[0] & 0xFF00) >> 8);
			OutBuf[2 + OutIndex] = (byte)((X[0] & 0xFF0000) >> 16);
			OutBuf[3 + OutIndex] = (byte)((X[0] & 0xFF000000u) >> 24);
			OutBuf[4 + OutIndex] = (byte)(X[1] & 0xFF);
			OutBuf[5 + OutIndex] = (byte)((X[1] & 0xFF00) >> 8);
			OutBuf[6 + OutIndex] = (byte)((X[1] & 0xFF0000) >> 16);
			OutBuf[7 + OutIndex] = (byte)((X[1] & 0xFF000000u) >> 24);
			OutBuf[8 + OutIndex] = (byte)(X[2] & 0xFF);
			OutBuf[9 + OutIndex] = (byte)((X[2] & 0xFF00) >> 8);
			OutBuf[10 + OutIndex] = (byte)((X[2] & 0xFF0000) >> 16);
			OutBuf[11 + OutIndex] = (byte)((X[2] & 0xFF000000u) >> 24);
			OutBuf[12 + OutIndex] = (byte)(X[3] & 0xFF);
			OutBuf[13 + OutIndex] = (byte)((X[3] & 0xFF00) >> 8);
			OutBuf[14 + OutIndex] = (byte)((X[3] & 0xFF0000) >> 16);
			OutBuf[15 + OutIndex] = (byte)((X[3] & 0xFF000000u) >> 24);
		}

		/// <summary>
		/// yx through zc each forward to the out-returning overload of one block routine: yx, yy
		/// and yz call Encrypt128, Encrypt192 and Encrypt256, and za, zb and zc call Decrypt128,
		/// Decrypt192 and Decrypt256. The result goes through a local before it is assigned to
		/// OutBuf.
		/// </summary>
		public static void yx(byte[] InBuf, uint[] Key, out byte[] OutBuf)
		{
			byte[] outBufTmp;
			Encrypt128(InBuf, Key, out outBufTmp);
			OutBuf = outBufTmp;
		}

		public static void yy(byte[] InBuf, uint[] Key, out byte[] OutBuf)
		{
			byte[] outBufTmp;
			Encrypt192(InBuf, Key, out outBufTmp);
			OutBuf = outBufTmp;
		}

		public static void yz(byte[] InBuf, uint[] Key, out byte[] OutBuf)
		{
			byte[] outBufTmp;
			Encrypt256(InBuf, Key, out outBufTmp);
			OutBuf = outBufTmp;
		}

		public static void za(byte[] InBuf, uint[] Key, out byte[] OutBuf)
		{
			byte[] outBufTmp;
			Decrypt128(InBuf, Key, out outBufTmp);
			OutBuf = outBufTmp;
		}

		public static void zb(byte[] InBuf, uint[] Key, out byte[] OutBuf)
		{
			byte[] outBufTmp;
			Decrypt192(InBuf, Key, out outBufTmp);
			OutBuf = outBufTmp;
		}

		/// <summary>
		/// This calls the three-argument Decrypt256 overload, not the indexed one above.
		/// </summary>
		public static void zc(byte[] InBuf, uint[] Key, out byte[] OutBuf)
		{
			byte[] outBufTmp;
			Decrypt256(InBuf, Key, out outBufTmp);
			OutBuf = outBufTmp;
		}

		/// <summary>
		/// Prepares Context for CBC encryption. Calling it again on a used context restarts the
		/// chain from the given vector.
		/// </summary>
		public static void InitializeEncryptionCBC128(ref TAESContext128 Context, byte[] Key, byte[] InitVector)
		{
			// This runs before any field of Context is written, so the fields set below act on the
			// context it returns.
			CorrectAESContext128(ref Context);
			ExpandKeyForEncryption128(Key, out Context.ExpandedKey);
			// Only the first 16 bytes of InitVector are used. A shorter array makes
			// Buffer.BlockCopy throw.
			Buffer.BlockCopy(InitVector, 0, Context.Vector, 0, 16);
			// Any partial block left from earlier use is dropped.
			Context.TailLen = 0;
		}

		/// <summary>
		/// Decryption runs the encryption key expansion first and then transforms that schedule in
		/// place. ExpandKeyForDecryption128 takes the schedule by ref, so this order is required.
		/// </summary>
		public static void InitializeDecryptionCBC128(ref TAESContext128 Context, byte[] Key, byte[] InitVector)
		{
			CorrectAESContext128(ref Context);
			ExpandKeyForEncryption128(Key, out Context.ExpandedKey);
			ExpandKeyForDecryption128(ref Context.ExpandedKey);
			Buffer.BlockCopy(InitVector, 0, Context.Vector, 0, 16);
			Context.TailLen = 0;
		}

		/// <summary>
		/// Encrypts Chunk in CBC mode, continuing from the state in Context, and outputs only
		/// complete blocks. On entry, OutSize is the caller's capacity. If the capacity is too
		/// small, it returns false with OutSize set to the needed size, and the context is left
		/// unchanged. A null or empty Chunk returns true with OutSize 0.
		/// </summary>
		public static bool EncryptCBC128(ref TAESContext128 Context, byte[] Chunk, ref byte[] OutBuf, ref uint OutSize)
		{
			uint a;
			uint EncryptSize;
			var d = new byte[16];
			var e = new byte[16];
			long q = 0L;
			if (Chunk != null)
				q = Chunk.Length;

			var p = (uint)q;
			// An empty call returns before the capacity check, so it never touches Tail or Vector.
			if (p == 0L)
			{
				OutSize = 0;
				return true;
			}

			// Counts buffered plus new bytes, rounded down to whole blocks. With TailLen 5 and 30
			// new bytes: 35 / 16 * 16 = 32, so two blocks are written and 3 bytes are kept.
			EncryptSize = (Context.TailLen + p) / 16 * 16;
			if (EncryptSize > OutSize)
			{
				OutSize = EncryptSize;
				return false;
			}

			int i = 0;
			int outI = 0;
			// On success, OutBuf's length always equals EncryptSize. A buffer of any other length,
			// larger ones included, is replaced, and a zero-length array is produced when no block
			// completes.
			if ((OutBuf == null ? 0 : OutBuf.Length) != EncryptSize)
				OutBuf = new byte[(int)EncryptSize];
			// Finish the pending partial block first, so that output order follows input order.
			if (Context.TailLen > 0)
			{
				a = 16 - Context.TailLen;
				// The new bytes still don't fill the block. For example, TailLen 5 and 4 new bytes
				// give TailLen 9 and no output.
				if (a > p)
				{
					SBUtils.__Global.Move(Chunk, i, Context.Tail, (int)Context.TailLen, (int)p);
					Context.TailLen += p;
					p = 0;
				}
				else
				{
					SBUtils.__Global.Move(Chunk, i, Context.Tail, (int)Context.TailLen, (int)a);
					p -= a;
					// CBC step: the plaintext is XORed with Vector, which holds the IV or the
					// previous ciphertext block.
					for (int j = 0, loopTo2 = 15; j <= loopTo2; j++)
						d[j] = (byte)(Context.Tail[j] ^ Context.Vector[j]);
					Encrypt128(d, Context.ExpandedKey, out e);
					// That ciphertext becomes the Vector for the next block, including the next
					// call's first block.
					Buffer.BlockCopy(e, 0, Context.Vector, 0, 16);
					SBUtils.__Global.Move(e, 0, OutBuf, outI, 16);
					outI += 16;
					i += (int)a;
					Context.TailLen = 0;
				}
			}

			// Here i indexes Chunk, and outI indexes OutBuf. Both advance by 16 per block.
			while (p >= 16L)
			{
				for (int k = 0, loopTo3 = 15; k <= loopTo3; k++)
					d[k] = (byte)(Chunk[k + i] ^ Context.Vector[k]);
				i += 16;
				Encrypt128(d, Context.ExpandedKey, out e);
				Buffer.BlockCopy(e, 0, Context.Vector, 0, 16);
				SBUtils.__Global.Move(e, 0, OutBuf, outI, 16);
				outI += 16;
				p -= 16;
			}

			// The remainder, always under 16 bytes, starts a new Tail, because TailLen was either
			// zero or emptied above.
			if (p > 0L)
			{
				SBUtils.__Global.Move(Chunk, i, Context.Tail, 0, (int)p);
				Context.TailLen = p;
			}

			OutSize = EncryptSize;
			return true;
		}

		/// <summary>
		/// Same as the overload above, but it takes the byte count from InSize and reads Chunk from
		/// index 0. OutBuf is written as given and never reallocated, so it must already hold
		/// EncryptSize bytes.
		/// </summary>
		public static bool EncryptCBC128(ref TAESContext128 Context, byte[] Chunk, uint InSize, ref byte[] OutBuf, ref uint OutSize)
		{
			uint a;
			uint EncryptSize;
			var d = new byte[16];
			var e = new byte[16];
			// Chunk must hold at least InSize bytes, because p drives every index into it.
			uint p = InSize;
			if (p == 0L)
			{
				OutSize = 0;
				return true;
			}

			EncryptSize = (Context.TailLen + p) / 16 * 16;
			if (EncryptSize > OutSize)
			{
				OutSize = EncryptSize;
				return false;
			}

			int i = 0;
			int outI = 0;
			// The tail, block and remainder handling matches the first overload step for step.
			if (Context.TailLen > 0)
			{
				a = 16 - Context.TailLen;
				if (a > p)
				{
					SBUtils.__Global.Move(Chunk, i, Context.Tail, (int)Context.TailLen, (int)p);
					Context.TailLen += p;
					p = 0;
				}
				else
				{
					SBUtils.__Global.Move(Chunk, i, Context.Tail, (int)Context.TailLen, (int)a);
					p -= a;
					for (int j = 0, loopTo2 = 15; j <= loopTo2; j++)
						d[j] = (byte)(Context.Tail[j] ^ Context.Vector[j]);
					Encrypt128(d, Context.ExpandedKey, out e);
					Buffer.BlockCopy(e, 0, Context.Vector, 0, 16);
					SBUtils.__Global.Move(e, 0, OutBuf, outI, 16);
					outI += 16;
					i += (int)a;
					Context.TailLen = 0;
				}
			}

			while (p >= 16L)
			{
				for (int k = 0, loopTo3 = 15; k <= loopTo3; k++)
					d[k] = (byte)(Chunk[k + i] ^ Context.Vector[k]);
				i += 16;
				Encrypt128(d, Context.ExpandedKey, out e);
				Buffer.BlockCopy(e, 0, Context.Vector, 0, 16);
				SBUtils.__Global.Move(e, 0, OutBuf, outI, 16);
				outI += 16;
				p -= 16;
			}

			if (p > 0L)
			{
				SBUtils.__Global.Move(Chunk, i, Context.Tail, 0, (int)p);
				Context.TailLen = p;
			}

			OutSize = EncryptSize;
			return true;
		}

		/// <summary>
		/// Decrypts Chunk in CBC mode, using the same capacity protocol, sizing and tail buffering
		/// as EncryptCBC128. The last ciphertext bytes that do not fill a block stay in Tail until
		/// a later call completes them. Only whole blocks are written, and the output is the plain
		/// XOR result with no bytes removed.
		/// </summary>
		public static bool DecryptCBC128(ref TAESContext128 Context, byte[] Chunk, ref byte[] OutBuf, ref uint OutSize)
		{
			uint a;
			uint b1;
			var b = new byte[16];
			int i;
			int outI;
			uint p;
			long q = 0L;
			if (Chunk != null)
				q = Chunk.Length;

			p = (uint)q;
			var s = new byte[16];
			if (p == 0L)
			{
				OutSize = 0;
				return true;
			}

			// With TailLen 0 and 40 bytes, b1 is 32: two blocks are decrypted and 8 bytes go to
			// Tail.
			b1 = (Context.TailLen + p) / 16 * 16;
			if (b1 > OutSize)
			{
				OutSize = b1;
				return false;
			}

			i = 0;
			outI = 0;
			if ((OutBuf == null ? 0 : OutBuf.Length) != b1)
				OutBuf = new byte[(int)b1];
			if (Context.TailLen > 0)
			{
				a = 16 - Context.TailLen;
				if (a > p)
				{
					SBUtils.__Global.Move(Chunk, i, Context.Tail, (int)Context.TailLen, (int)p);
					Context.TailLen += p;
					p = 0;
				}
				else
				{
					SBUtils.__Global.Move(Chunk, i, Context.Tail, (int)Context.TailLen, (int)a);
					i += (int)a;
					p -= a;
					// b keeps the ciphertext block. It becomes the next Vector only after the old
					// Vector has been used in the XOR below.
					Buffer.BlockCopy(Context.Tail, 0, b, 0, 16);
					Decrypt128(Context.Tail, Context.ExpandedKey, out s);
					for (int j = 0, loopTo2 = 15; j <= loopTo2; j++)
						OutBuf[outI + j] = (byte)(s[j] ^ Context.Vector[j]);
					outI += 16;
					// Updating Vector before the XOR would chain with the wrong block and corrupt
					// the plaintext.
					Buffer.BlockCopy(b, 0, Context.Vector, 0, 16);
					Context.TailLen = 0;
				}
			}

			while (p >= 16L)
			{
				SBUtils.__Global.Move(Chunk, i, b, 0, 16);
				Decrypt128(b, Context.ExpandedKey, out s);
				for (int k = 0, loopTo3 = 15; k <= loopTo3; k++)
					OutBuf[k + outI] = (byte)(s[k] ^ Context.Vector[k]);
				outI += 16;
				Buffer.BlockCopy(b, 0, Context.Vector, 0, 16);
				i += 16;
				p -= 16;
			}

			// The leftover ciphertext is held back rather than decrypted, since a block can only
			// be processed whole.
			if (p > 0L)
			{
				SBUtils.__Global.Move(Chunk, i, Context.Tail, 0, (int)p);
				Context.TailLen = p;
			}

			OutSize = b1;
			return true;
		}
	}
}
