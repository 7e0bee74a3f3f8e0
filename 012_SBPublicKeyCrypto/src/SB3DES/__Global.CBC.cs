/*
 * Runs Triple-DES in cipher block chaining mode over data that may arrive in pieces of any length.
 * An Initialize call must come first. It sizes the context's arrays, expands the 24-byte key into
 * three stage schedules, copies them into ExpandedKeyEx for the block routines, loads the 8-byte
 * vector and empties the tail. Each EncryptCBC or DecryptCBC call then joins the buffered Tail
 * bytes with the new chunk and processes every whole 8-byte block, chaining each one through
 * Context.Vector. The leftover bytes stay in Context.Tail for the next call, and no padding is
 * added, so output covers complete blocks only.
 */
namespace SB3DES
{
	using System;
	using SBUtils;

	public partial class __Global
	{
		/// <summary>
		/// Prepares for the encryption process in the CBC mode.
		/// </summary>
		/// <param name="Context">Triple-DES context </param>
		/// <param name="Key">192-bit key holding three DES keys 
		/// for the first, second, and third stages of the triple encryption, in this order.</param>
		/// <param name="InitVector">Initialization vector used to initialize 
		/// the Triple-DES context.</param>		
		public static void InitializeEncryptionCBC(ref T3DESContext Context,
												   byte[] Key, byte[] InitVector)
		{
			// Allocates the context arrays if they are missing or have the wrong length, so the
			// copies below have targets.
			Correct3DESContext(ref Context);

			ExpandKeyForEncryption(Key, ref Context.ExpandedKey);

			{
				// Copies each of the three 768-byte stage schedules (16 × 48 bytes) into its
				// 192-element word array (192 × 4 = 768). Encrypt reads only ExpandedKeyEx, so
				// without this step the previous or empty schedule would be used.
				int i = 2;
				int i_ = 0;
				if (i_ <= i)
				{
					i++;
					do
					{
						SBUtils.__Global.Move(Context.ExpandedKey[i_], 0, Context.ExpandedKeyEx[i_], 0, 768);
						i_ = i_ + 1;
					} while (i_ != i);
				}
			}

			// Only the first 8 bytes of InitVector are used, and they become the chaining value
			// for the first block. Resetting TailLen drops any bytes buffered by an earlier run on
			// this context.
			Buffer.BlockCopy(InitVector, 0, Context.Vector, 0, 8);
			Context.TailLen = 0;
		}
		
		/// <summary>
		/// Prepares for the decryption process in the CBC mode.
		/// </summary>		
		/// <param name="Context"> [in/out] Triple-DES context.</param>
		/// <param name="Key"> [in] 192-bit key holding three DES keys for the
		/// first, second, and third stages of the triple decryption, in this order.</param>
		/// <param name="InitVector"> [in] Initialization vector used to initialize 
		/// the Triple-DES context.</param>
		public static void InitializeDecryptionCBC(ref T3DESContext Context,
												   byte[] Key, byte[] InitVector)
		{
			Correct3DESContext(ref Context);

			// Decryption schedules go into the same three slots, and Decrypt applies them in
			// reverse order.
			ExpandKeyForDecryption(Key, ref Context.ExpandedKey);

			{
				int i = 2;
				int i_ = 0;
				if (i_ <= i)
				{
					i++;
					do
					{
						SBUtils.__Global.Move(Context.ExpandedKey[i_], 0, Context.ExpandedKeyEx[i_], 0, 768);
						i_ = i_ + 1;
					} while (i_ != i);
				}
			}

			Buffer.BlockCopy(InitVector, 0, Context.Vector, 0, 8);
			Context.TailLen = 0;
		}
		
		/// <summary>
		/// Encrypts Chunk as the next part of the stream. OutSize is read as the caller's capacity.
		/// If the whole blocks available exceed it, the method stores the needed size in OutSize
		/// and returns false without changing the context. On success OutBuf is replaced by a new
		/// array unless its length already equals the output size, and OutSize is set to the number
		/// of bytes written.
		/// </summary>
		public static bool EncryptCBC(ref T3DESContext Context, byte[] Chunk, ref byte[] OutBuf, ref uint OutSize)
		{
			uint step = 0;
			uint calc_out_len = 0;
			byte[] cblock = new byte[8];
			byte[] cblock_res = new byte[8];

			// A null or empty chunk produces no output and leaves Tail unchanged.
			uint in_len = (uint)((Chunk != null) ? Chunk.Length : 0);
			if (in_len == 0)
			{
				OutSize = 0;
				return true;
			}

			// Only whole blocks are output. For example, 3 bytes in Tail plus a 10-byte chunk give
			// (3 + 10) / 8 * 8 = 8 output bytes, and the other 5 bytes are kept.
			calc_out_len = (Context.TailLen + in_len) / 8 * 8;
			if (calc_out_len > OutSize)
			{
				OutSize = calc_out_len;
				return false;
			}

			int src_offs = 0;
			int trg_offs = 0;

			if ((OutBuf != null ? OutBuf.Length : 0) != (int)calc_out_len)
			{
				OutBuf = new byte[calc_out_len];
			}

			// Completes the buffered partial block first, so block boundaries carry over from one
			// call to the next.
			if (Context.TailLen > 0)
			{
				step = 8 - Context.TailLen;

				// The chunk cannot fill the block, so it is only appended to Tail; calc_out_len is
				// 0 in this case.
				if (step > in_len)
				{
					SBUtils.__Global.Move(Chunk, src_offs, Context.Tail, (int)Context.TailLen, (int)in_len);
					Context.TailLen = Context.TailLen + in_len;
					in_len = 0;
				}
				else
				{
					SBUtils.__Global.Move(Chunk, src_offs, Context.Tail, (int)Context.TailLen, (int)step);
					in_len -= step;

					{
						int i = 7;
						int i_ = 0;
						if (i_ <= i)
						{
							i++;
							do
							{
								// CBC step: the plaintext block is XORed with the previous
								// ciphertext, or with the IV for the first block, before it is
								// encrypted.
								cblock[i_] = (byte)(Context.Tail[i_] ^ Context.Vector[i_]);
								i_ = i_ + 1;
							} while (i_ != i);
						}
					}

					SB3DES.__Global.Encrypt(cblock, Context.ExpandedKeyEx, ref cblock_res);
					// The new ciphertext becomes the chaining value for the next block.
					Buffer.BlockCopy(cblock_res, 0, Context.Vector, 0, 8);
					SBUtils.__Global.Move(cblock_res, 0, OutBuf, trg_offs, 8);
					trg_offs = trg_offs + 8;

					src_offs = src_offs + (int)step;
					Context.TailLen = 0;
				}
			}

			// Encrypts the remaining whole blocks directly from Chunk.
			while (in_len >= 8)
			{
				{
					int i = 7;
					int i_ = 0;
					if (i_ <= i)
					{
						i++;
						do
						{
							cblock[i_] = (byte)(Chunk[i_ + src_offs] ^ Context.Vector[i_]);
							i_ = i_ + 1;
						} while (i_ != i);
					}
				}

				// Together the two additions move past the 8-byte block just read.
				src_offs = src_offs + 4;
				src_offs = src_offs + 4;
				SB3DES.__Global.Encrypt(cblock, Context.ExpandedKeyEx, ref cblock_res);
				Buffer.BlockCopy(cblock_res, 0, Context.Vector, 0, 8);
				SBUtils.__Global.Move(cblock_res, 0, OutBuf, trg_offs, 8);
				trg_offs = trg_offs + 8;

				in_len -= 8;
			}

			// Leftover bytes, fewer than 8, start a new Tail at offset 0 for the next call.
			if (in_len > 0)
			{
				SBUtils.__Global.Move(Chunk, src_offs, Context.Tail, 0, (int)in_len);
				Context.TailLen = in_len;
			}

			OutSize = calc_out_len;
			return true;
		}

		/// <summary>
		/// Performs the same stream encryption as the overload above, but reads InSize bytes from
		/// Chunk and never reallocates OutBuf. The caller's buffer must therefore already hold at
		/// least the returned OutSize bytes.
		/// </summary>
		public static bool EncryptCBC(ref T3DESContext Context, byte[] Chunk, uint InSize, ref byte[] OutBuf, ref uint OutSize)
		{
			uint step = 0;
			uint calc_out_len = 0;
			byte[] cblock = new byte[8];
			byte[] cblock_res = new byte[8];

			uint in_len = InSize;
			if (in_len == 0)
			{
				OutSize = 0;
				return true;
			}

			// Example: TailLen 6 and InSize 2 give 8 bytes; the two new bytes fill Tail and one
			// block is written.
			calc_out_len = (Context.TailLen + in_len) / 8 * 8;
			if (calc_out_len > OutSize)
			{
				OutSize = calc_out_len;
				return false;
			}

			int src_offs = 0;
			int trg_offs = 0;

			if (Context.TailLen > 0)
			{
				step = 8 - Context.TailLen;

				if (step > in_len)
				{
					SBUtils.__Global.Move(Chunk, src_offs, Context.Tail, (int)Context.TailLen, (int)in_len);
					Context.TailLen = Context.TailLen + in_len;
					in_len = 0;
				}
				else
				{
					SBUtils.__Global.Move(Chunk, src_offs, Context.Tail, (int)Context.TailLen, (int)step);
					in_len -= step;

					{
						int i = 7;
						int i_ = 0;
						if (i_ <= i)
						{
							i++;
							do
							{
								cblock[i_] = (byte)(Context.Tail[i_] ^ Context.Vector[i_]);
								i_ = i_ + 1;
							} while (i_ != i);
						}
					}


					SB3DES.__Global.Encrypt(cblock, Context.ExpandedKeyEx, ref cblock_res);
					Buffer.BlockCopy(cblock_res, 0, Context.Vector, 0, 8);
					SBUtils.__Global.Move(cblock_res, 0, OutBuf, trg_offs, 8);
					trg_offs = trg_offs + 8;

					src_offs = src_offs + (int)step;
					Context.TailLen = 0;
				}
			}

			while (in_len >= 8)
			{
				{
					int i = 7;
					int i_ = 0;
					if (i_ <= i)
					{
						i++;
						do
						{
							cblock[i_] = (byte)(Chunk[i_ + src_offs] ^ Context.Vector[i_]);
							i_ = i_ + 1;
						} while (i_ != i);
					}
				}

				src_offs = src_offs + 4;
				src_offs = src_offs + 4;
				SB3DES.__Global.Encrypt(cblock, Context.ExpandedKeyEx, ref cblock_res);
				Buffer.BlockCopy(cblock_res, 0, Context.Vector, 0, 8);
				SBUtils.__Global.Move(cblock_res, 0, OutBuf, trg_offs, 8);

				trg_offs = trg_offs + 8;
				in_len -= 8;
			}

			if (in_len > 0)
			{
				SBUtils.__Global.Move(Chunk, src_offs, Context.Tail, 0, (int)in_len);
				Context.TailLen = in_len;
			}

			OutSize = calc_out_len;
			return true;
		}

		/// <summary>
		/// Decrypts Chunk as the next part of a CBC stream, with the same capacity check, OutBuf
		/// replacement and Tail buffering as EncryptCBC.
		/// </summary>
		public static bool DecryptCBC(ref T3DESContext Context, byte[] Chunk, ref byte[] OutBuf, ref uint OutSize)
		{
			uint step = 0;
			uint calc_out_len = 0;
			int ip = 0;
			int op = 0;

			byte[] c_acc = new byte[8];
			byte[] cblock = new byte[8];
			uint in_len = (uint)((Chunk != null) ? Chunk.Length : 0);

			if (in_len == 0)
			{
				OutSize = 0;
				return true;
			}

			calc_out_len = (Context.TailLen + in_len) / 8 * 8;
			if (calc_out_len > OutSize)
			{
				OutSize = calc_out_len;
				return false;
			}

			int src_offs = 0;
			int trg_offs = 0;
			if ((OutBuf != null ? OutBuf.Length : 0) != (int)calc_out_len)
			{
				OutBuf = new byte[calc_out_len];
			}

			if (Context.TailLen > 0)
			{
				step = 8 - Context.TailLen;

				if (step > in_len)
				{
					SBUtils.__Global.Move(Chunk, src_offs, Context.Tail, (int)Context.TailLen, (int)in_len);
					Context.TailLen = Context.TailLen + in_len;
					in_len = 0;
				}
				else
				{
					SBUtils.__Global.Move(Chunk, src_offs, Context.Tail, (int)Context.TailLen, (int)step);
					src_offs = src_offs + (int)step;
					in_len -= step;
					// The ciphertext block is saved in c_acc before decryption. After the XOR with
					// the old Vector, this saved copy becomes the next chaining value.
					Buffer.BlockCopy(Context.Tail, 0, c_acc, 0, 8);
					SB3DES.__Global.Decrypt(Context.Tail, Context.ExpandedKeyEx, ref cblock);
					// XORs the decrypted block with the previous ciphertext four bytes at a time.
					// ToUInt32 and GetBytes use the same byte order, so the result equals a
					// bytewise XOR; ip and op stay 0.
					SBUtils.__Global.Move(BitConverter.GetBytes(BitConverter.ToUInt32(cblock, 0) ^ BitConverter.ToUInt32(Context.Vector, 0)), ip, cblock, op, 4);
					SBUtils.__Global.Move(BitConverter.GetBytes(BitConverter.ToUInt32(cblock, 4) ^ BitConverter.ToUInt32(Context.Vector, 4)), ip, cblock, op + 4, 4);
					SBUtils.__Global.Move(cblock, 0, OutBuf, trg_offs, 8);

					trg_offs = trg_offs + 8;
					Buffer.BlockCopy(c_acc, 0, Context.Vector, 0, 8);
					Context.TailLen = 0;
				}
			}

			// Each ciphertext block is first copied to c_acc, which serves as both the Decrypt
			// input and the next Vector.
			while (in_len >= 8)
			{
				SBUtils.__Global.Move(Chunk, src_offs, c_acc, 0, 8);

				SB3DES.__Global.Decrypt(c_acc, Context.ExpandedKeyEx, ref cblock);
				SBUtils.__Global.Move(BitConverter.GetBytes(BitConverter.ToUInt32(cblock, 0) ^ BitConverter.ToUInt32(Context.Vector, 0)), ip, cblock, op, 4);
				SBUtils.__Global.Move(BitConverter.GetBytes(BitConverter.ToUInt32(cblock, 4) ^ BitConverter.ToUInt32(Context.Vector, 4)), ip, cblock, op + 4, 4);
				SBUtils.__Global.Move(cblock, 0, OutBuf, trg_offs, 8);

				trg_offs = trg_offs + 8;

				// Vector is updated only after the XOR, because the XOR still needs the previous
				// ciphertext.
				Buffer.BlockCopy(c_acc, 0, Context.Vector, 0, 8);
				src_offs = src_offs + 8;
				in_len -= 8;
			}

			// Leftover ciphertext bytes wait in Tail for the next call.
			if (in_len > 0)
			{
				SBUtils.__Global.Move(Chunk, src_offs, Context.Tail, 0, (int)in_len);
				Context.TailLen = in_len;
			}

			OutSize = calc_out_len;
			return true;
		}

		/// <summary>
		/// Decrypts InSize bytes of Chunk like the overload above, but writes into OutBuf as given.
		/// That buffer must hold at least the returned OutSize bytes.
		/// </summary>
		public static bool DecryptCBC(ref T3DESContext Context, byte[] Chunk, uint InSize, ref byte[] OutBuf, ref uint OutSize)
		{
			uint step = 0;
			uint calc_out_len = 0;
			int ip = 0;
			int op = 0;

			byte[] c_acc = new byte[8];
			byte[] cblock = new byte[8];
			uint in_len = InSize;

			if (in_len == 0)
			{
				OutSize = 0;
				return true;
			}

			calc_out_len = (Context.TailLen + in_len) / 8 * 8;
			if (calc_out_len > OutSize)
			{
				OutSize = calc_out_len;
				return false;
			}

			int src_offs = 0;
			int trg_offs = 0;
			if (Context.TailLen > 0)
			{
				step = 8 - Context.TailLen;

				if (step > in_len)
				{
					SBUtils.__Global.Move(Chunk, src_offs, Context.Tail, (int)Context.TailLen, (int)in_len);
					Context.TailLen = Context.TailLen + in_len;
					in_len = 0;
				}
				else
				{
					SBUtils.__Global.Move(Chunk, src_offs, Context.Tail, (int)Context.TailLen, (int)step);
					src_offs = src_offs + (int)step;
					in_len -= step;
					Buffer.BlockCopy(Context.Tail, 0, c_acc, 0, 8);
					SB3DES.__Global.Decrypt(Context.Tail, Context.ExpandedKeyEx, ref cblock);
					SBUtils.__Global.Move(BitConverter.GetBytes(BitConverter.ToUInt32(cblock, 0) ^ BitConverter.ToUInt32(Context.Vector, 0)), ip, cblock, op, 4);
					SBUtils.__Global.Move(BitConverter.GetBytes(BitConverter.ToUInt32(cblock, 4) ^ BitConverter.ToUInt32(Context.Vector, 4)), ip, cblock, op + 4, 4);
					SBUtils.__Global.Move(cblock, 0, OutBuf, trg_offs, 8);
					trg_offs = trg_offs + 8;
					Buffer.BlockCopy(c_acc, 0, Context.Vector, 0, 8);
					Context.TailLen = 0;
				}
			}

			while (in_len >= 8)
			{
				SBUtils.__Global.Move(Chunk, src_offs, c_acc, 0, 8);

				SB3DES.__Global.Decrypt(c_acc, Context.ExpandedKeyEx, ref cblock);
				SBUtils.__Global.Move(BitConverter.GetBytes(BitConverter.ToUInt32(cblock, 0) ^ BitConverter.ToUInt32(Context.Vector, 0)), ip, cblock, op, 4);
				SBUtils.__Global.Move(BitConverter.GetBytes(BitConverter.ToUInt32(cblock, 4) ^ BitConverter.ToUInt32(Context.Vector, 4)), ip, cblock, op + 4, 4);
				SBUtils.__Global.Move(cblock, 0, OutBuf, trg_offs, 8);
				trg_offs = trg_offs + 8;
				Buffer.BlockCopy(c_acc, 0, Context.Vector, 0, 8);
				src_offs = src_offs + 8;
				in_len -= 8;
			}

			if (in_len > 0)
			{
				SBUtils.__Global.Move(Chunk, src_offs, Context.Tail, 0, (int)in_len);
				Context.TailLen = in_len;
			}

			OutSize = calc_out_len;
			return true;
		}
	}
}
