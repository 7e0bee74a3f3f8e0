/*
 * Implements a byte-at-a-time Triple DES feedback stream mode over a T3DESContext. Vector serves
 * as both keystream and shift register, and BytesLeft counts the unused keystream bytes in it.
 * Each byte is XORed with Vector[0], the register shifts left, and the ciphertext byte enters at
 * the end. Every eight bytes, the register is re-encrypted to make the next keystream block.
 */
namespace SB3DES
{
	using System;
	using SBUtils;

	public partial class __Global
	{
		/// <summary>
		/// Prepares for the encryption process in the CFB8 mode.
		/// </summary>
		public static bool InitializeEncryptionCFB8(ref T3DESContext Context,
			                                              byte[] Key, byte[] InitVector)
		{			
			InitializeEncryptionCBC(ref Context, Key, InitVector);
			// The IV is encrypted to form the first keystream block, so all eight of its bytes are
			// still unused.
			Encrypt(InitVector, Context.ExpandedKeyEx, ref Context.Vector);
			Context.BytesLeft = 8;
			return true;
		}		
		
		public static bool InitializeDecryptionCFB8(ref T3DESContext Context,
			                                              byte[] Key, byte[] InitVector)
		{						
			InitializeEncryptionCBC(ref Context, Key, InitVector);
			// Decryption also uses the forward Encrypt, because it XORs with the same keystream as
			// encryption.
			Encrypt(InitVector, Context.ExpandedKeyEx, ref Context.Vector);
			Context.BytesLeft = 8;
			return true;
		}

		public static bool EncryptCFB8(ref T3DESContext Context, byte[] Chunk, ref byte[] OutBuf, ref uint OutSize)
		{
			uint i;
			int j;
			uint InSize = (uint)((Chunk != null) ? Chunk.Length : 0);
			byte[] enc_src = new byte[8];

			// A null Chunk gives InSize 0, so the call succeeds with OutSize 0.
			if (OutSize < InSize)
			{
				OutSize = 0;
				return false;
			}

			for (i = 0; i < InSize; i++)
			{
				OutBuf[i] = (byte)(Chunk[i] ^ Context.Vector[0]);
				for (j = 0; j <= 6; j += 1)
				{
					Context.Vector[j] = Context.Vector[j + 1];
				}
				// After three bytes, BytesLeft is 5: Vector[0..4] still hold keystream and
				// Vector[5..7] hold ciphertext.
				Context.Vector[7] = OutBuf[i];
				Context.BytesLeft -= 1;
				if (Context.BytesLeft == 0)
				{
					// Vector now holds the last eight ciphertext bytes.
					SB3DES.__Global.Encrypt(Context.Vector, Context.ExpandedKeyEx, ref enc_src);
					Buffer.BlockCopy(enc_src, 0, Context.Vector, 0, 8);
					Context.BytesLeft = 8;
				}
			}
			OutSize = InSize;
			return true;
		}

		public static bool DecryptCFB8(ref T3DESContext Context, byte[] Chunk, ref byte[] OutBuf, ref uint OutSize)
		{
			uint i;
			int j;
			uint InSize = (uint)((Chunk != null) ? Chunk.Length : 0);
			byte[] enc_src = new byte[8];

			if (OutSize < InSize)
			{
				OutSize = 0;
				return false;
			}

			for (i = 0; i < InSize; i++)
			{
				// The ciphertext byte is kept before decryption, because it, not the plaintext,
				// feeds the register.
				byte CipherByte = Chunk[i];
				OutBuf[i] = (byte)(CipherByte ^ Context.Vector[0]);
				for (j = 0; j <= 6; j += 1)
				{
					Context.Vector[j] = Context.Vector[j + 1];
				}
				Context.Vector[7] = CipherByte;
				Context.BytesLeft -= 1;
				if (Context.BytesLeft == 0)
				{
					SB3DES.__Global.Encrypt(Context.Vector, Context.ExpandedKeyEx, ref enc_src);
					Buffer.BlockCopy(enc_src, 0, Context.Vector, 0, 8);
					Context.BytesLeft = 8;
				}
			}
			OutSize = InSize;
			return true;
		}

		public static bool FinalizeEncryptionCFB8(ref T3DESContext Context, ref byte[] OutBuf, ref uint OutSize)
		{
			// Every byte was already output during EncryptCFB8, so nothing remains to flush.
			return true;
		}

		public static bool FinalizeDecryptionCFB8(ref T3DESContext Context, ref byte[] OutBuf, ref uint OutSize)
		{
			return true;
		}
	}
}
