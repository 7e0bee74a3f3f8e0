/*
 * Builds Triple-DES from the single-DES routines in SBDES. A 24-byte key is split into three
 * 8-byte keys, and SBDES expands each one into one of three stage schedules. For encryption the
 * stages are encrypt, decrypt, encrypt, and for decryption the inverse schedules are built.
 * Encrypt and Decrypt then pass one 8-byte block through the initial permutation, three DES stages
 * using the word schedules, and the final permutation.
 */
namespace SB3DES
{
	using System;
	using SBUtils;		
	using SBDES;
	
	public partial class __Global
	{		
		/// <summary>
		///   Prepares the Triple-DES key for the encryption process. 
		/// </summary>
		/// <param name="Key"> [in] 192-bit key to expand. </param>
		/// <param name="ExpandedKey"> [out] array of expanded subkeys. </param>
		public static void ExpandKeyForEncryption(byte[] Key, ref byte[][,] ExpandedKey)
		{
			byte[] key1 = new byte[8];
			byte[] key2 = new byte[8];
			byte[] key3 = new byte[8];

			// Key must hold at least 24 bytes: key1 comes from offsets 0–7, key2 from 8–15 and
			// key3 from 16–23.
			SBUtils.__Global.Move(Key, 0, key1, 0, 8);
			SBUtils.__Global.Move(Key, 8, key2, 0, 8);
			SBUtils.__Global.Move(Key, 16, key3, 0, 8);
			SB3DES.__Global.ExpandKeyForEncryption(key1, key2, key3, ref ExpandedKey);
		}

		public static void ExpandKeyForEncryption(byte[] Key1, byte[] Key2, byte[] Key3, ref byte[][,] ExpandedKey)
		{
			// Replaces ExpandedKey only when it is null or does not have three entries.
			if (((ExpandedKey != null) ? ExpandedKey.Length : 0) != 3)
			{
				ExpandedKey = new byte[3][,];
				{
					int i = 2;
					int i_ = 0;
					if (i_ <= i)
					{
						i++;
						do
						{
							ExpandedKey[i_] = new byte[16, 48];
							i_ = i_ + 1;
						} while (i_ != i);
					}
				}
			}

			// 8 * 16 * 6 = 768 bytes, the size of one 16 × 48 stage.
			SBUtils.__Global.ZeroMemory(ExpandedKey[0], 0, 8 * 16 * 6);
			SBUtils.__Global.ZeroMemory(ExpandedKey[1], 0, 8 * 16 * 6);
			SBUtils.__Global.ZeroMemory(ExpandedKey[2], 0, 8 * 16 * 6);

			// The stage order of key1 encrypt, key2 decrypt, key3 encrypt gives the
			// encrypt-decrypt-encrypt form. With all three keys equal it reduces to single DES.
			SBDES.__Global.ExpandKeyForEncryption(Key1, out ExpandedKey[0]);
			SBDES.__Global.ExpandKeyForDecryption(Key2, out ExpandedKey[1]);
			SBDES.__Global.ExpandKeyForEncryption(Key3, out ExpandedKey[2]);		
		}

		/// <summary>
		///   Prepares the Triple-DES key for the decryption process. 
		/// </summary>
		/// <param name="Key"> [in] 192-bit key to expand. </param>
		/// <param name="ExpandedKey"> [out] array of expanded subkeys. </param>
		public static void ExpandKeyForDecryption(byte[] Key, ref byte[][,] ExpandedKey)
		{
			byte[] key1 = new byte[8];
			byte[] key2 = new byte[8];
			byte[] key3 = new byte[8];

			SBUtils.__Global.Move(Key, 0, key1, 0, 8);
			SBUtils.__Global.Move(Key, 8, key2, 0, 8);
			SBUtils.__Global.Move(Key, 16, key3, 0, 8);
			SB3DES.__Global.ExpandKeyForDecryption(key1, key2, key3, ref ExpandedKey);
		}

		public static void ExpandKeyForDecryption(byte[] Key1, byte[] Key2, byte[] Key3, ref byte[][,] ExpandedKey)
		{
			if (((ExpandedKey != null) ? ExpandedKey.Length : 0) != 3)
			{
				ExpandedKey = new byte[3][,];
				{
					int i = 2;
					int i_ = 0;
					if (i_ <= i)
					{
						i++;
						do
						{
							ExpandedKey[i_] = new byte[16, 48];
							i_ = i_ + 1;
						} while (i_ != i);
					}
				}
			}

			SBUtils.__Global.ZeroMemory(ExpandedKey[0], 0, 8 * 16 * 6);
			SBUtils.__Global.ZeroMemory(ExpandedKey[1], 0, 8 * 16 * 6);
			SBUtils.__Global.ZeroMemory(ExpandedKey[2], 0, 8 * 16 * 6);

			// Stage 0 decrypts with key1, stage 1 encrypts with key2 and stage 2 decrypts with
			// key3. Decrypt runs stage 2 first, so the block goes through D(key3), E(key2),
			// D(key1), which reverses the encryption order.
			SBDES.__Global.ExpandKeyForDecryption(Key1, out ExpandedKey[0]);
			SBDES.__Global.ExpandKeyForEncryption(Key2, out ExpandedKey[1]);
			SBDES.__Global.ExpandKeyForDecryption(Key3, out ExpandedKey[2]);
		}

		/// <summary>
		///   Single block Triple-DES encryption. 
		/// </summary>
		/// <param name="InBuf"> [in] Plain block 64 bits long. </param>
		/// <param name="ExpandedKey"> [in] Array of expanded Triple-DES subkeys. </param>
		/// <param name="OutBuf"> [out] Encrypted 64-bit block. </param>
		public static void Encrypt(byte[] InBuf, uint[][] ExpandedKey, ref byte[] OutBuf)
		{
			// Loads the block as two big-endian 32-bit halves: bytes 0–3 go into l and bytes 4–7
			// into r.
			uint l = (uint)(InBuf[0] << 24 | InBuf[1] << 16 | InBuf[2] << 8 | InBuf[3]);
			uint r = (uint)(InBuf[4] << 24 | InBuf[5] << 16 | InBuf[6] << 8 | InBuf[7]);

			SBDES.__Global.IPERM(ref l, ref r);
			SBDES.__Global.RawProcessBlock(ref l, ref r, ExpandedKey[0]);
			// The middle stage receives the halves in swapped order.
			SBDES.__Global.RawProcessBlock(ref r, ref l, ExpandedKey[1]);
			SBDES.__Global.RawProcessBlock(ref l, ref r, ExpandedKey[2]);
			SBDES.__Global.FPERM(ref l, ref r);

			// Writes r before l, each big-endian, to form the 8-byte result; OutBuf must already
			// hold at least 8 bytes.
			OutBuf[0] = (byte)(r >> 24);
			OutBuf[1] = (byte)(((r >> 16) & 0xff));
			OutBuf[2] = (byte)(((r >> 8) & 0xff));
			OutBuf[3] = (byte)(r & 0xff);

			OutBuf[4] = (byte)(l >> 24);
			OutBuf[5] = (byte)(((l >> 16) & 0xff));
			OutBuf[6] = (byte)(((l >> 8) & 0xff));
			OutBuf[7] = (byte)(l & 0xff);
		}

		/// <summary>
		///   Single block Triple-DES decryption. 
		/// </summary>
		/// <param name="InBuf"> [in] Encrypted block 64 bits long. </param>
		/// <param name="ExpandedKey"> [in] Array of expanded Triple-DES subkeys. </param>
		/// <param name="OutBuf"> [out] Decrypted 64-bit block. </param>
		public static void Decrypt(byte[] InBuf, uint[][] ExpandedKey, ref byte[] OutBuf)
		{
			uint l = (uint)(InBuf[0] << 24 | InBuf[1] << 16 | InBuf[2] << 8 | InBuf[3]);
			uint r = (uint)(InBuf[4] << 24 | InBuf[5] << 16 | InBuf[6] << 8 | InBuf[7]);

			SBDES.__Global.IPERM(ref l, ref r);
			// Applies the stage schedules in reverse order: 2, then 1, then 0.
			SBDES.__Global.RawProcessBlock(ref l, ref r, ExpandedKey[2]);
			SBDES.__Global.RawProcessBlock(ref r, ref l, ExpandedKey[1]);
			SBDES.__Global.RawProcessBlock(ref l, ref r, ExpandedKey[0]);
			SBDES.__Global.FPERM(ref l, ref r);

			OutBuf[0] = (byte)(r >> 24);
			OutBuf[1] = (byte)(((r >> 16) & 0xff));
			OutBuf[2] = (byte)(((r >> 8) & 0xff));
			OutBuf[3] = (byte)(r & 0xff);

			OutBuf[4] = (byte)(l >> 24);
			OutBuf[5] = (byte)(((l >> 16) & 0xff));
			OutBuf[6] = (byte)(((l >> 8) & 0xff));
			OutBuf[7] = (byte)(l & 0xff);
		}

		/// <summary>
		/// Passes OutBuf through a local variable to Encrypt; the effect is the same as calling
		/// Encrypt directly.
		/// </summary>
		internal static void EncryptBlock(byte[] InBuf, uint[][] ExpandedKey, ref byte[] OutBuf)
		{
			byte[] result = OutBuf;
			SB3DES.__Global.Encrypt(InBuf, ExpandedKey, ref result);
			OutBuf = result;
		}

		internal static void DecryptBlock(byte[] InBuf, uint[][] ExpandedKey, ref byte[] OutBuf)
		{
			byte[] result = OutBuf;
			SB3DES.__Global.Decrypt(InBuf, ExpandedKey, ref result);
			OutBuf = result;
		}
	}
}
