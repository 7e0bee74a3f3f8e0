/*
 * Implements single DES: key expansion, single-block encryption through masked bit-swap
 * permutations and SpBox round lookups, and a streaming CBC mode that keeps its state in a
 * TDESContext. The two key-expansion methods turn an 8-byte key into 16 round subkeys packed as 32
 * words. The decryption variant stores those subkeys in reverse round order, which is why Decrypt
 * simply calls Encrypt. Encrypt splits a block into two 32-bit halves, applies IPERM, 16 Feistel
 * rounds and FPERM, then writes the halves back in swapped order. CBC use runs in this order:
 * Initialize, any number of EncryptCBC or DecryptCBC chunks, then FinalizeEncryptionCBC. Between
 * calls, partial blocks wait in Context.Tail and Context.Vector carries the chaining block.
 */
using System;
using System.Runtime.InteropServices;

namespace SBDES
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		/// <summary>
		/// Table of 1-based key bit positions counted from the most significant bit of Key[0]; the
		/// key expansion reads its 56 entries with PC1[i] - 1.
		/// </summary>
		internal static readonly byte[] PC1 = new byte[]{57, 49, 41, 33, 25, 17, 9, 1, 58, 50, 42, 34, 26, 18, 10, 2, 59, 51, 43, 35, 27, 19, 11, 3, 60, 52, 44, 36, 63, 55, 47, 39, 31, 23, 15, 7, 62, 54, 46, 38, 30, 22, 14, 6, 61, 53, 45, 37, 29, 21, 13, 5, 28, 20, 12, 4};
		
		/// <summary>
		/// Table of 1-based positions into the 56 rotated key bits; its 48 picks form one round
		/// subkey.
		/// </summary>
		internal static readonly byte[] PC2 = new byte[]{14, 17, 11, 24, 1, 5, 3, 28, 15, 6, 21, 10, 23, 19, 12, 4, 26, 8, 16, 7, 27, 20, 13, 2, 41, 52, 31, 37, 47, 55, 30, 40, 51, 45, 33, 48, 44, 49, 39, 56, 34, 53, 46, 42, 50, 36, 29, 32};
		
		/// <summary>
		/// Single-bit masks indexed from the most significant bit; shifted right by 2 they give the
		/// 6-bit masks 32 down to 1 used when packing subkey groups.
		/// </summary>
		internal static readonly uint[] bytebit = new uint[]{128, 64, 32, 16, 8, 4, 2, 1};
		
		/// <summary>
		/// Cumulative left-rotation count for each of the 16 rounds: each round rotates the
		/// original PC1 output by this total rather than rotating the previous round's bits. The
		/// single wrap step in the key loops needs every entry to be at most 28.
		/// </summary>
		internal static readonly byte[] totrot = new byte[]{1, 2, 4, 6, 8, 10, 12, 14, 15, 17, 19, 21, 23, 25, 27, 28};
		
		public const int TDESBufferSize = 8;
		
		public const int TDESKeySize = 8;
		
		/// <summary>
		/// Size of the byte[16, 48] schedule (16 × 48); the key expansion moves only 32 × 4 = 128
		/// bytes into it.
		/// </summary>
		public const int TDESExpandedKeySize = 768;
		
		public const int T3DESBufferSize = 8;
		
		/// <summary>
		/// Besides its name, this 24 serves throughout as the shift count that isolates or places
		/// the top byte of a word.
		/// </summary>
		public const int T3DESKeySize = 24;
		
		/// <summary>
		/// Three times TDESExpandedKeySize.
		/// </summary>
		public const int T3DESExpandedKeySize = 2304;
		
		/// <summary>
		/// Initial permutation done in place with five masked swaps between the halves plus
		/// rotations, instead of moving bits one at a time. It leaves both halves in a rotated
		/// layout that the rounds and FPERM work with, so IPERM and FPERM must always bracket the
		/// rounds as a pair.
		/// </summary>
		public static void IPERM(ref uint left, ref uint right)
		{
			right = rotlFixed(right, 4);
			
			// work marks the masked bits where left and right differ; XORing it into both halves
			// swaps those bits. Example: a masked position with left bit 1 and right bit 0 gives
			// work bit 1, after which left holds 0 and right holds 1.
			uint work = (left ^ right) & 0xf0f0f0f0U;
			left = left ^ work;
			right = rotrFixed(right ^ work, 20);
			
			work = (left ^ right) & 0xffff0000U;
			left = left ^ work;
			right = rotrFixed(right ^ work, 18);
			
			work = (left ^ right) & 0x33333333U;
			left = left ^ work;
			right = rotrFixed(right ^ work, 6);
			
			work = (left ^ right) & 0x00ff00ffU;
			left = left ^ work;
			right = rotlFixed(right ^ work, 9);
			
			work = (left ^ right) & 0xaaaaaaaaU;
			left = rotlFixed(left ^ work, 1);
			right = right ^ work;
		}
		
		/// <summary>
		/// Runs IPERM's swap steps in reverse order with the roles of left and right exchanged,
		/// undoing the rotated layout; callers then write right before left to finish the block.
		/// </summary>
		public static void FPERM(ref uint left, ref uint right)
		{
			right = rotrFixed(right, 1);
			
			uint work = (left ^ right) & 0xaaaaaaaaU;
			right = right ^ work;
			left = rotrFixed(left ^ work, 9);
			
			work = (left ^ right) & 0x00ff00ffU;
			right = right ^ work;
			left = rotlFixed(left ^ work, 6);
			
			work = (left ^ right) & 0x33333333U;
			right = right ^ work;
			left = rotlFixed(left ^ work, 18);
			
			work = (left ^ right) & 0xffff0000U;
			right = right ^ work;
			left = rotlFixed(left ^ work, 20);
			
			work = (left ^ right) & 0xf0f0f0f0U;
			right = right ^ work;
			left = rotrFixed(left ^ work, 4);
		}
		
		/// <summary>
		/// Runs the 16 rounds on halves already passed through IPERM and returns them unswapped,
		/// leaving FPERM, the final half swap and byte conversion to the caller; ExpandedKey needs
		/// at least 32 words.
		/// </summary>
		public static void RawProcessBlock(ref uint l_, ref uint r_, uint[] ExpandedKey)
		{
			uint left = l_;
			uint right = r_;
			
			// Eight passes of two rounds each make 16 rounds; round r uses words 2r and 2r + 1.
			int numRounds = 7;
			for (int i = 0; i <= numRounds; i++)
			{
				// First round of the pair: the 6-bit fields of rotrFixed(right, 4) feed the even
				// SpBox tables, and those of right itself feed the odd ones, after XOR with the
				// subkey words; the results go into left. The shift by 24 reaches the top byte and
				// & 0x3f keeps 6 bits.
				uint work = rotrFixed(right, 4) ^ ExpandedKey[4 * i + 0];
				left = left ^ SpBox[6][(int)work & 0x3f] ^ SpBox[4][(int)(work >> 8) & 0x3f] ^ SpBox[2][(int)(work >> 16) & 0x3f] ^ SpBox[0][(int)(work >> T3DESKeySize) & 0x3f];
				
				work = right ^ ExpandedKey[4 * i + 1];
				left = left ^ SpBox[7][(int)work & 0x3f] ^ SpBox[5][(int)(work >> 8) & 0x3f] ^ SpBox[3][(int)(work >> 16) & 0x3f] ^ SpBox[1][(int)(work >> T3DESKeySize) & 0x3f];
				
				// The second round reads the freshly updated left and changes right, so the halves
				// alternate without an explicit swap.
				work = rotrFixed(left, 4) ^ ExpandedKey[4 * i + 2];
				right = right ^ SpBox[6][(int)work & 0x3f] ^ SpBox[4][(int)(work >> 8) & 0x3f] ^ SpBox[2][(int)(work >> 16) & 0x3f] ^ SpBox[0][(int)(work >> T3DESKeySize) & 0x3f];
				
				work = left ^ ExpandedKey[4 * i + 3];
				right = right ^ SpBox[7][(int)work & 0x3f] ^ SpBox[5][(int)(work >> 8) & 0x3f] ^ SpBox[3][(int)(work >> 16) & 0x3f] ^ SpBox[1][(int)(work >> T3DESKeySize) & 0x3f];
			}
			
			l_ = left;
			r_ = right;
		}
		
		/// <summary>
		/// Builds the 16 encryption subkeys from the first 8 bytes of Key: PC1 bit selection,
		/// cumulative rotation of each 28-bit half, PC2 selection, then packing each 48-bit subkey
		/// into two words of 6-bit groups.
		/// </summary>
		public static void ExpandKeyForEncryption(byte[] Key, out byte[,] ExpandedKey)
		{
			uint[] PerKey = new uint[32];
			// Scratch space: 56 bytes of PC1 output with one bit per byte, 56 bytes for the
			// rotated copy, and 8 bytes for the current subkey's 6-bit groups.
			byte[] BitBuff = new byte[56 + 56 + 8];
			
			ExpandedKey = new byte[16, 48];
			
			SBUtils.__Global.ZeroMemory(BitBuff, 0, ((Array)BitBuff).Length);
			SBUtils.__Global.ZeroMemory(PerKey, 0, ((Array)PerKey).Length);
			
			uint PCBitsOffs = 0;
			uint PC0Offs = PCBitsOffs + 56;
			uint PC1Offs = PC0Offs + 56;
			
			// Copy the input key
			uint i;
			uint k;
			uint bit;
			
			for (i = 0; i < 56; i++)
			{
				// Example: a table entry of 10 gives bit 9, read from Key[1] with mask bytebit[1]
				// = 64.
				bit = (uint)(PC1[i] - 1);
				k = (uint)(bit & 0x07);
				if ((Key[bit >> 3] & bytebit[k]) > 0) BitBuff[PCBitsOffs + i] = 1; else BitBuff[PCBitsOffs + i] = 0;
			}
			
			// Generate the keys
			uint j;
			uint next;
			
			for (uint OrdNum = 0; OrdNum < 16; OrdNum++)
			{
				// The packed bytes are built up with OR, so they must be cleared before each
				// round.
				SBUtils.__Global.ZeroMemory(BitBuff, (int)PC1Offs, 8);
				
				for (i = 0; i < 56; i++)
				{
					// j is the end of the 28-bit half that holds bit i, so each half rotates on
					// its own. Example: i = 27 with a total rotation of 2 gives k = 29, which
					// wraps to bit 1.
					if (i < 28) j = 28; else j = 56;
					
					// Rotate left once or twice, through the bit string {PCBits0 + PCBits1}
					k = i + totrot[(int)OrdNum];
					if (k < j) next = k; else next = k - 28;
					BitBuff[PC0Offs + i] = BitBuff[PCBitsOffs + next];
				}
				
				// Convert the keys to a form applicable for the expanded form of the algo
				for (i = 0; i < 48; i++)
				{
					// Subkey bit i goes to byte i / 6 with mask bytebit[i % 6] >> 2, so each byte
					// holds one 6-bit group in its low bits. Example: i = 13 ORs 16 (64 >> 2) into
					// byte 2.
					if (BitBuff[PC0Offs + (int)PC2[i] - 1] > 0)
					{
						next = i % 6;
						BitBuff[PC1Offs + i / 6] = (byte)(BitBuff[PC1Offs + i / 6] | bytebit[next] >> 2);
					}
				}
				
				// Groups 0, 2, 4, 6 go into word 2n and groups 1, 3, 5, 7 into word 2n + 1,
				// highest byte first, so that in the rounds group g is looked up in SpBox[g].
				PerKey[2 * OrdNum] = ((uint)BitBuff[PC1Offs + 0] << T3DESKeySize) | ((uint)BitBuff[PC1Offs + 2] << 16) | ((uint)BitBuff[PC1Offs + 4] << 8) | (uint)BitBuff[PC1Offs + 6];
				PerKey[2 * OrdNum + 1] = ((uint)BitBuff[PC1Offs + 1] << T3DESKeySize) | ((uint)BitBuff[PC1Offs + 3] << 16) | ((uint)BitBuff[PC1Offs + 5] << 8) | (uint)BitBuff[PC1Offs + 7];
			}
			
			// The remaining bytes of the 768-byte array stay zero.
			SBUtils.__Global.Move(PerKey, 0, ExpandedKey, 0, ((Array)PerKey).Length * 4);
		}
		
		/// <summary>
		/// Builds the same schedule as ExpandKeyForEncryption, then puts the subkey pairs in
		/// reverse round order, which lets Decrypt run the encryption routine unchanged.
		/// </summary>
		public static void ExpandKeyForDecryption(byte[] Key, out byte[,] ExpandedKey)
		{
			uint[] PerKey = new uint[32];
			byte[] BitBuff = new byte[56 + 56 + 8];
			
			ExpandedKey = new byte[16, 48];
			
			SBUtils.__Global.ZeroMemory(BitBuff, 0, ((Array)BitBuff).Length);
			SBUtils.__Global.ZeroMemory(PerKey, 0, ((Array)PerKey).Length);
			
			uint PCBitsOffs = 0;
			uint PC0Offs = PCBitsOffs + 56;
			uint PC1Offs = PC0Offs + 56;
			
			// Copy the input key
			uint i;
			uint k;
			uint bit;
			
			for (i = 0; i < 56; i++)
			{
				bit = (uint)(PC1[i] - 1);
				k = (uint)(bit & 0x07);
				if ((Key[bit >> 3] & bytebit[k]) > 0) BitBuff[PCBitsOffs + i] = 1; else BitBuff[PCBitsOffs + i] = 0;
			}
			
			// Generate the keys
			uint j;
			uint next;
			
			for (uint OrdNum = 0; OrdNum < 16; OrdNum++)
			{
				SBUtils.__Global.ZeroMemory(BitBuff, (int)PC1Offs, 8);
				
				for (i = 0; i < 56; i++)
				{
					if (i < 28) j = 28; else j = 56;
					
					// Rotate left once or twice, through the bit string {PCBits0 + PCBits1}
					k = i + totrot[(int)OrdNum];
					if (k < j) next = k; else next = k - 28;
					BitBuff[PC0Offs + i] = BitBuff[PCBitsOffs + next];
				}
				
				// Convert the keys to a form applicable for the expanded form of the algo
				for (i = 0; i < 48; i++)
				{
					if (BitBuff[PC0Offs + (int)PC2[i] - 1] > 0)
					{
						next = i % 6;
						BitBuff[PC1Offs + i / 6] = (byte)(BitBuff[PC1Offs + i / 6] | bytebit[next] >> 2);
					}
				}
				
				PerKey[2 * OrdNum] = ((uint)BitBuff[PC1Offs + 0] << T3DESKeySize) | ((uint)BitBuff[PC1Offs + 2] << 16) | ((uint)BitBuff[PC1Offs + 4] << 8) | (uint)BitBuff[PC1Offs + 6];
				PerKey[2 * OrdNum + 1] = ((uint)BitBuff[PC1Offs + 1] << T3DESKeySize) | ((uint)BitBuff[PC1Offs + 3] << 16) | ((uint)BitBuff[PC1Offs + 5] << 8) | (uint)BitBuff[PC1Offs + 7];
			}
			
			uint offs = 0;
			uint hold;
			// Swaps pair i (words 2i and 2i + 1) with pair 15 - i (words 30 - 2i and 31 - 2i);
			// eight swaps cover all 16 pairs. Example: i = 7 swaps words 14 and 15 with words 16
			// and 17.
			for (i = 0; i < 8; i++)
			{
				offs = 2 * i;
				
				hold = PerKey[offs + 0];
				PerKey[offs + 0] = PerKey[30 - offs];
				PerKey[30 - offs] = hold;

				hold = PerKey[offs + 1];
				PerKey[offs + 1] = PerKey[31 - offs];
				PerKey[31 - offs] = hold;
			}
			
			SBUtils.__Global.Move(PerKey, 0, ExpandedKey, 0, ((Array)PerKey).Length * 4);
		}
		
		/// <summary>
		/// Encrypts one 8-byte block with the byte[16, 48] schedule, copying it into a fresh word
		/// array on every call; the rounds read only words 0 to 31. OutBuf is always a new array.
		/// </summary>
		public static void Encrypt(byte[] InBuf, byte[,] ExpandedKey, out byte[] OutBuf)
		{
			OutBuf = new byte[TDESBufferSize];
			
			uint[] ExpKey = new uint[TDESExpandedKeySize / 4];

            SBUtils.__Global.Move(ExpandedKey, 0, ExpKey, 0, TDESExpandedKeySize);
			
			// Only the first 8 bytes of InBuf are read.
			uint left = SBUtils.__Global.SwapUInt32(BitConverter.ToUInt32(InBuf, 0));
			uint right = SBUtils.__Global.SwapUInt32(BitConverter.ToUInt32(InBuf, 4));

			IPERM(ref left, ref right);
			
			uint round;
			uint work;
			ushort i = 7;
			
			for (round = 0; round <= i; round++)
			{
				work = rotrFixed(right, 4) ^ ExpKey[4 * round + 0];
				left = left ^ SpBox[6][(int)work & 0x3f] ^ SpBox[4][(int)(work >> 8) & 0x3f] ^ SpBox[2][(int)(work >> 16) & 0x3f] ^ SpBox[0][(int)(work >> T3DESKeySize) & 0x3f];

				work = right ^ ExpKey[4 * round + 1];
				left = left ^ SpBox[7][(int)work & 0x3f] ^ SpBox[5][(int)(work >> 8) & 0x3f] ^ SpBox[3][(int)(work >> 16) & 0x3f] ^ SpBox[1][(int)(work >> T3DESKeySize) & 0x3f];

				work = rotrFixed(left, 4) ^ ExpKey[4 * round + 2];
				right = right ^ SpBox[6][(int)work & 0x3f] ^ SpBox[4][(int)(work >> 8) & 0x3f] ^ SpBox[2][(int)(work >> 16) & 0x3f] ^ SpBox[0][(int)(work >> T3DESKeySize) & 0x3f];

				work = left ^ ExpKey[4 * round + 3];
				right = right ^ SpBox[7][(int)work & 0x3f] ^ SpBox[5][(int)(work >> 8) & 0x3f] ^ SpBox[3][(int)(work >> 16) & 0x3f] ^ SpBox[1][(int)(work >> T3DESKeySize) & 0x3f];
			}
			
			FPERM(ref left, ref right);

			// Right is written first; this is the final half swap of the Feistel structure.
			SBUtils.__Global.Move(BitConverter.GetBytes(SBUtils.__Global.SwapUInt32(right)), 0, OutBuf, 0, 4);
			SBUtils.__Global.Move(BitConverter.GetBytes(SBUtils.__Global.SwapUInt32(left)), 0, OutBuf, 4, 4);
		}
		
		/// <summary>
		/// This is the same computation as Encrypt; it decrypts only when ExpandedKey came from
		/// ExpandKeyForDecryption.
		/// </summary>
		public static void Decrypt(byte[] InBuf, byte[,] ExpandedKey, out byte[] OutBuf)
		{
			OutBuf = new byte[TDESBufferSize];
			
			Encrypt(InBuf, ExpandedKey, out OutBuf);
		}

		/// <summary>
		/// Same block operation with the packed word schedule. Byte 0 becomes the high byte of
		/// left, so input is read big-endian.
		/// </summary>
		public static void Encrypt(byte[] InBuf, uint[] ExpandedKey, out byte[] OutBuf)
		{
			OutBuf = new byte[TDESBufferSize];
			
			uint left = (uint)(InBuf[0] << T3DESKeySize | InBuf[1] << 16 | InBuf[2] << 8 | InBuf[3]);
			uint right = (uint)(InBuf[4] << T3DESKeySize | InBuf[5] << 16 | InBuf[6] << 8 | InBuf[7]);
			
			IPERM(ref left, ref right);
			
			ushort i = 7;
			ushort round;
			uint work;
			
			for (round = 0; round <= i; round++)
			{
				work = rotrFixed(right, 4) ^ ExpandedKey[4 * round + 0];
				left = left ^ SpBox[6][(int)work & 0x3f] ^ SpBox[4][(int)(work >> 8) & 0x3f] ^ SpBox[2][(int)(work >> 16) & 0x3f] ^ SpBox[0][(int)(work >> T3DESKeySize) & 0x3f];

				work = right ^ ExpandedKey[4 * round + 1];
				left = left ^ SpBox[7][(int)work & 0x3f] ^ SpBox[5][(int)(work >> 8) & 0x3f] ^ SpBox[3][(int)(work >> 16) & 0x3f] ^ SpBox[1][(int)(work >> T3DESKeySize) & 0x3f];
				
				work = rotrFixed(left, 4) ^ ExpandedKey[4 * round + 2];
				right = right ^ SpBox[6][(int)work & 0x3f] ^ SpBox[4][(int)(work >> 8) & 0x3f] ^ SpBox[2][(int)(work >> 16) & 0x3f] ^ SpBox[0][(int)(work >> T3DESKeySize) & 0x3f];
				
				work = left ^ ExpandedKey[4 * round + 3];
				right = right ^ SpBox[7][(int)work & 0x3f] ^ SpBox[5][(int)(work >> 8) & 0x3f] ^ SpBox[3][(int)(work >> 16) & 0x3f] ^ SpBox[1][(int)(work >> T3DESKeySize) & 0x3f];
			}

			FPERM(ref left, ref right);
			
			// Writes right first and each word high byte first, which matches the read order above
			// together with the half swap.
			OutBuf[0] = (byte)(right >> T3DESKeySize & 0xFF);
			OutBuf[1] = (byte)(right >> 16 & 0xFF);
			OutBuf[2] = (byte)(right >> 8 & 0xFF);
			OutBuf[3] = (byte)(right & 0xFF);
			OutBuf[4] = (byte)(left >> T3DESKeySize & 0xFF);
			OutBuf[5] = (byte)(left >> 16 & 0xFF);
			OutBuf[6] = (byte)(left >> 8 & 0xFF);
			OutBuf[7] = (byte)(left & 0xFF);
		}

		public static void Decrypt(byte[] InBuf, uint[] ExpandedKey, out byte[] OutBuf)
		{
			OutBuf = new byte[TDESBufferSize];
			
			Encrypt(InBuf, ExpandedKey, out OutBuf);
		}
		
		//=============== additional methods overloaded for .NET ==============
		
		public static void EncryptBlock(byte[] InBuf, byte[,] ExpandedKey, ref byte[] OutBuf)
		{
			// Encrypt always assigns a new array, so the caller's OutBuf is replaced, not filled
			// in.
			byte[] _OutBuf = OutBuf;
			Encrypt(InBuf, ExpandedKey, out _OutBuf);
			OutBuf = _OutBuf;
		}

		public static void DecryptBlock(byte[] InBuf, byte[,] ExpandedKey, ref byte[] OutBuf)
		{
			// As in EncryptBlock, the caller's buffer is replaced by a new array.
			byte[] _OutBuf = OutBuf;
			Decrypt(InBuf, ExpandedKey, out _OutBuf);
			OutBuf = _OutBuf;
		}

		public static void EncryptBlock(byte[] InBuf, uint[] ExpandedKey, out byte[] OutBuf)
		{
			byte[] _OutBuf;
			Encrypt(InBuf, ExpandedKey, out _OutBuf);
			OutBuf = _OutBuf;
		}

		public static void DecryptBlock(byte[] InBuf, uint[] ExpandedKey, out byte[] OutBuf)
		{
			byte[] _OutBuf;
			Decrypt(InBuf, ExpandedKey, out _OutBuf);
			OutBuf = _OutBuf;
		}
		
		//=============== Proper encrypting =================
		
		public static void InitializeEncryptionCBC(ref TDESContext Context, byte[] Key, byte[] InitVector)
		{
			// Buffers of the wrong size are replaced first.
			CorrectDESContext(ref Context);

			// Replaces Context.ExpandedKey with a newly built schedule. ExpandedKeyEx then
			// receives the same 768 bytes as words, so both forms hold one schedule and EncryptCBC
			// can use either.
			ExpandKeyForEncryption(Key, out Context.ExpandedKey);

            SBUtils.__Global.Move(Context.ExpandedKey, 0, Context.ExpandedKeyEx, 0, TDESExpandedKeySize);
			
			// InitVector must supply at least 8 bytes; Buffer.BlockCopy throws otherwise.
			Buffer.BlockCopy(InitVector, 0, Context.Vector, 0, 8);
			
			// Discards any partial block buffered by earlier use of the context.
			Context.TailLen = 0;
		}
		
		/// <summary>
		/// Same setup as InitializeEncryptionCBC, but with the reversed schedule for DecryptCBC.
		/// </summary>
		public static void InitializeDecryptionCBC(ref TDESContext Context, byte[] Key, byte[] InitVector)
		{
			CorrectDESContext(ref Context);

			ExpandKeyForDecryption(Key, out Context.ExpandedKey);

			SBUtils.__Global.Move(Context.ExpandedKey, 0, Context.ExpandedKeyEx, 0, TDESExpandedKeySize);
			
			Buffer.BlockCopy(InitVector, 0, Context.Vector, 0, 8);
			
			Context.TailLen = 0;
		}
		
		/// <summary>
		/// Encrypts a chunk in CBC mode, emits only whole blocks and keeps up to 7 leftover bytes
		/// in Context.Tail for the next call. OutSize must hold the caller's capacity; if that is
		/// too small, OutSize receives the needed size and false is returned with the context
		/// unchanged.
		/// </summary>
		public static bool EncryptCBC(ref TDESContext Context, byte[] Chunk, ref byte[] OutBuf, ref uint OutSize)
		{
			byte[] crypt = new byte[8];
			byte[] tmp = new byte[8];
			
			uint ChunkSize = ((Chunk == null) ? 0U : ((uint)((Array)Chunk).Length));
			
			// A null or empty chunk produces no output and leaves the tail untouched.
			if (ChunkSize == 0)
			{
				OutSize = 0;
				return true;
			}
			
			// Counts the whole blocks that tail plus chunk can fill. Example: 3 buffered bytes and
			// a 10-byte chunk give 13, so 8 bytes go out and 5 stay buffered.
			uint NeedOut = (((uint)Context.TailLen + ChunkSize) / TDESBufferSize) * TDESBufferSize;
			if (NeedOut > OutSize)
			{
				OutSize = NeedOut;
				return false;
			}

			uint copyLen;
			int BufOffs = 0;
			int OutOffs = 0;
			uint i;
			
			// OutBuf is replaced whenever its length is not exactly NeedOut, even when it is
			// larger.
			if (OutBuf == null || ((Array)OutBuf).Length != NeedOut)
			{
				OutBuf = new byte[NeedOut];
			}
			
			if (Context.TailLen > 0)
			{
				copyLen = TDESBufferSize - (uint)Context.TailLen;
				// When the chunk cannot complete the tail it is only appended, and NeedOut is then
				// 0.
				if (copyLen > ChunkSize)
				{
					SBUtils.__Global.Move(Chunk, BufOffs, Context.Tail, (int)Context.TailLen, (int)ChunkSize);
					Context.TailLen += ChunkSize;
					ChunkSize = 0;
				}
				else
				{
					SBUtils.__Global.Move(Chunk, BufOffs, Context.Tail, (int)Context.TailLen, (int)copyLen);
					ChunkSize -= copyLen;
					
					// CBC step: XOR the plaintext with the previous ciphertext (or the IV),
					// encrypt, and keep the ciphertext as the next Vector.
					for (i = 0; i < TDESBufferSize; i++)
						crypt[i] = (byte)(Context.Tail[i] ^ Context.Vector[i]);

					Encrypt(crypt, Context.ExpandedKey, out tmp);
					Buffer.BlockCopy(tmp, 0, Context.Vector, 0, 8);
					
					SBUtils.__Global.Move(tmp, 0, OutBuf, OutOffs, TDESBufferSize);
					
					OutOffs += TDESBufferSize;
					BufOffs += (int)copyLen;
					
					Context.TailLen = 0;
				}
			}
			
			while (ChunkSize >= TDESBufferSize)
			{
				for (i = 0; i < TDESBufferSize; i++)
					crypt[i] = (byte)(Chunk[i + BufOffs] ^ Context.Vector[i]);
				// Together these two steps advance BufOffs by one block.
				BufOffs += TDESBufferSize / 2;
				BufOffs += TDESBufferSize / 2;

				Encrypt(crypt, Context.ExpandedKeyEx, out tmp);
				Buffer.BlockCopy(tmp, 0, Context.Vector, 0, 8);
				
				SBUtils.__Global.Move(tmp, 0, OutBuf, OutOffs, TDESBufferSize);
				
				OutOffs += TDESBufferSize;
				ChunkSize -= TDESBufferSize;
			}
			
			// Fewer than 8 bytes remain. They start a new tail at offset 0, because the tail has
			// either been emptied above or was empty from the start.
			if (ChunkSize > 0)
			{
				SBUtils.__Global.Move(Chunk, BufOffs, Context.Tail, 0, (int)ChunkSize);
				Context.TailLen = ChunkSize;
			}
			
			OutSize = NeedOut;

			return true;
		}
		
		/// <summary>
		/// Same as the overload above, but it processes only the first ChunkSize bytes of Chunk,
		/// which must hold at least that many; Chunk is not checked for null.
		/// </summary>
		public static bool EncryptCBC(ref TDESContext Context, byte[] Chunk, uint ChunkSize, ref byte[] OutBuf, ref uint OutSize)
		{
			byte[] crypt = new byte[8];
			byte[] tmp = new byte[8];
			
			if (ChunkSize == 0)
			{
				OutSize = 0;
				return true;
			}
			
			uint NeedOut = (((uint)Context.TailLen + ChunkSize) / 8U) * 8U;
			if (NeedOut > OutSize)
			{
				OutSize = NeedOut;
				return false;
			}

			uint copyLen;
			int BufOffs = 0;
			int OutOffs = 0;
			uint i;
			
			if (OutBuf == null || ((Array)OutBuf).Length != NeedOut)
			{
				OutBuf = new byte[NeedOut];
			}

			if (Context.TailLen > 0)
			{
				copyLen = 8U - (uint)Context.TailLen;
				if (copyLen > ChunkSize)
				{
					SBUtils.__Global.Move(Chunk, BufOffs, Context.Tail, (int)Context.TailLen, (int)ChunkSize);
					Context.TailLen += ChunkSize;
					ChunkSize = 0;
				}
				else
				{
					SBUtils.__Global.Move(Chunk, BufOffs, Context.Tail, (int)Context.TailLen, (int)copyLen);
					ChunkSize -= copyLen;
					
					for (i = 0; i < TDESBufferSize; i++)
						crypt[i] = (byte)(Context.Tail[i] ^ Context.Vector[i]);

					Encrypt(crypt, Context.ExpandedKey, out tmp);
					Buffer.BlockCopy(tmp, 0, Context.Vector, 0, 8);
					
					SBUtils.__Global.Move(tmp, 0, OutBuf, OutOffs, TDESBufferSize);
					
					OutOffs += TDESBufferSize;
					BufOffs += (int)copyLen;

					Context.TailLen = 0;
				}
			}
			
			while (ChunkSize >= TDESBufferSize)
			{
				for (i = 0; i < TDESBufferSize; i++)
					crypt[i] = (byte)(Chunk[i + BufOffs] ^ Context.Vector[i]);
				BufOffs += TDESBufferSize;

				Encrypt(crypt, Context.ExpandedKeyEx, out tmp);
				Buffer.BlockCopy(tmp, 0, Context.Vector, 0, 8);
				
				SBUtils.__Global.Move(tmp, 0, OutBuf, OutOffs, TDESBufferSize);
				
				OutOffs += TDESBufferSize;
				ChunkSize -= TDESBufferSize;
			}
			
			if (ChunkSize > 0)
			{
				SBUtils.__Global.Move(Chunk, BufOffs, Context.Tail, 0, (int)ChunkSize);
				Context.TailLen = ChunkSize;
			}
			
			OutSize = NeedOut;

			return true;
		}
		
		/// <summary>
		/// Reverses EncryptCBC using the same tail buffering and OutSize protocol; the context must
		/// come from InitializeDecryptionCBC.
		/// </summary>
		public static bool DecryptCBC(ref TDESContext Context, byte[] Chunk, ref byte[] OutBuf, ref uint OutSize)
		{
			byte[] oldvec = new byte[TDESBufferSize];
			
			uint i;
			int BufOffs, OutOffs;
			
			uint ChunkSize = ((Chunk == null) ? 0U : ((uint)((Array)Chunk).Length));
			
			if (ChunkSize == 0)
			{
				OutSize = 0;
				return true;
			}
			
			uint NeedOut = (((uint)Context.TailLen + ChunkSize) / 8U) * 8U;
			if (NeedOut > OutSize)
			{
				OutSize = NeedOut;
				return false;
			}

			byte[] crypt = new byte[8];
			uint copyLen;
			
			BufOffs = 0;
			OutOffs = 0;
			if (OutBuf == null || ((Array)OutBuf).Length != NeedOut)
			{
				OutBuf = new byte[NeedOut];
			}
			
			if (Context.TailLen > 0)
			{
				copyLen = 8U - (uint)Context.TailLen;
				if (copyLen > ChunkSize)
				{
					SBUtils.__Global.Move(Chunk, BufOffs, Context.Tail, (int)Context.TailLen, (int)ChunkSize);
					Context.TailLen += ChunkSize;
					ChunkSize = 0;
				}
				else
				{
					SBUtils.__Global.Move(Chunk, BufOffs, Context.Tail, (int)Context.TailLen, (int)copyLen);
					BufOffs += (int)copyLen;
					ChunkSize -= copyLen;
					
					// The ciphertext block is saved before decrypting because it becomes the next
					// Vector, but only after the current Vector has been XORed into the plaintext.
					Buffer.BlockCopy(Context.Tail, 0, oldvec, 0, 8);
					
					// Decrypt assigns a fresh array to crypt.
					Decrypt(Context.Tail, Context.ExpandedKeyEx, out crypt);
					for (i = 0; i < 8; i++)
						crypt[i] = (byte)(crypt[i] ^ Context.Vector[i]);
					
					SBUtils.__Global.Move(crypt, 0, OutBuf, OutOffs, TDESBufferSize);
					OutOffs += TDESBufferSize;
					
					Buffer.BlockCopy(oldvec, 0, Context.Vector, 0, 8);
					
					Context.TailLen = 0;
				}
			}
			
			while (ChunkSize >= TDESBufferSize)
			{
				// oldvec holds this ciphertext block both as the decrypt input and as the next
				// chaining value.
				SBUtils.__Global.Move(Chunk, BufOffs, oldvec, 0, TDESBufferSize);
				Decrypt(oldvec, Context.ExpandedKey, out crypt);
				
				for (i = 0; i < 8; i++)
					crypt[i] = (byte)(crypt[i] ^ Context.Vector[i]);
				
				SBUtils.__Global.Move(crypt, 0, OutBuf, OutOffs, TDESBufferSize);
				OutOffs += TDESBufferSize;
				
				// Vector may change only after the XOR above; in the other order the plaintext
				// would be XORed with the wrong block.
				Buffer.BlockCopy(oldvec, 0, Context.Vector, 0, 8);
				
				BufOffs += TDESBufferSize;
				ChunkSize -= TDESBufferSize;
			}
			
			if (ChunkSize > 0)
			{
				SBUtils.__Global.Move(Chunk, BufOffs, Context.Tail, 0, (int)ChunkSize);
				Context.TailLen = ChunkSize;
			}
			
			OutSize = NeedOut;
			
			return true;
		}
		
		/// <summary>
		/// Length-explicit variant, with the same ChunkSize rules as the matching EncryptCBC
		/// overload.
		/// </summary>
		public static bool DecryptCBC(ref TDESContext Context, byte[] Chunk, uint ChunkSize, ref byte[] OutBuf, ref uint OutSize)
		{
			byte[] oldvec = new byte[TDESBufferSize];
			
			uint i;
			int BufOffs, OutOffs;
			
			if (ChunkSize == 0)
			{
				OutSize = 0;
				return true;
			}
			
			uint NeedOut = (((uint)Context.TailLen + ChunkSize) / TDESBufferSize) * TDESBufferSize;
			if (NeedOut > OutSize)
			{
				OutSize = NeedOut;
				return false;
			}

			byte[] crypt = new byte[8];
			uint copyLen;
			
			BufOffs = 0;
			OutOffs = 0;
			
			if (OutBuf == null || ((Array)OutBuf).Length != NeedOut)
			{
				OutBuf = new byte[NeedOut];
			}

			if (Context.TailLen > 0)
			{
				copyLen = 8U - (uint)Context.TailLen;
				if (copyLen > ChunkSize)
				{
					SBUtils.__Global.Move(Chunk, BufOffs, Context.Tail, (int)Context.TailLen, (int)ChunkSize);
					Context.TailLen += ChunkSize;
					ChunkSize = 0;
				}
				else
				{
					SBUtils.__Global.Move(Chunk, BufOffs, Context.Tail, (int)Context.TailLen, (int)copyLen);
					BufOffs += (int)copyLen;
					ChunkSize -= copyLen;
					
					Buffer.BlockCopy(Context.Tail, 0, oldvec, 0, 8);
					
					Decrypt(Context.Tail, Context.ExpandedKeyEx, out crypt);
					for (i = 0; i < 8; i++)
						crypt[i] = (byte)(crypt[i] ^ Context.Vector[i]);
					
					SBUtils.__Global.Move(crypt, 0, OutBuf, OutOffs, TDESBufferSize);
					OutOffs += TDESBufferSize;
					
					Buffer.BlockCopy(oldvec, 0, Context.Vector, 0, 8);
					
					Context.TailLen = 0;
				}
			}
			
			while (ChunkSize >= TDESBufferSize)
			{
				SBUtils.__Global.Move(Chunk, BufOffs, oldvec, 0, TDESBufferSize);
				Decrypt(oldvec, Context.ExpandedKey, out crypt);
				
				for (i = 0; i < TDESBufferSize; i++)
					crypt[i] = (byte)(crypt[i] ^ Context.Vector[i]);
				
				SBUtils.__Global.Move(crypt, 0, OutBuf, OutOffs, TDESBufferSize);
				OutOffs += TDESBufferSize;
				
				Buffer.BlockCopy(oldvec, 0, Context.Vector, 0, 8);
				
				BufOffs += TDESBufferSize;
				ChunkSize -= TDESBufferSize;
			}
			
			if (ChunkSize > 0)
			{
				SBUtils.__Global.Move(Chunk, BufOffs, Context.Tail, 0, (int)ChunkSize);
				Context.TailLen = ChunkSize;
			}
			
			OutSize = NeedOut;
			
			return true;
		}
		
		/// <summary>
		/// Flushes a partial tail as one zero-padded CBC block. If no bytes are buffered it emits
		/// nothing, so input whose total length was a multiple of 8 gets no extra block. Returns
		/// false with OutSize = 8 when the caller's capacity is too small.
		/// </summary>
		public static bool FinalizeEncryptionCBC(ref TDESContext Context, ref byte[] OutBuf, ref uint OutSize)
		{
			if (Context.TailLen > 0)
			{
				if (OutSize < TDESBufferSize)
				{
					OutSize = TDESBufferSize;
					return false;
				}
				
				// Bytes past TailLen are set to zero as padding.
				for (int j = (int)Context.TailLen; j < TDESBufferSize; j++)
					Context.Tail[j] = 0;

				// XORs four bytes at a time; reading and writing with the same BitConverter byte
				// order makes this equal to a bytewise XOR with Vector.
				SBUtils.__Global.Move(BitConverter.GetBytes(BitConverter.ToUInt32(Context.Tail, 0) ^ BitConverter.ToUInt32(Context.Vector, 0)), 0, Context.Tail, 0, 4);
				SBUtils.__Global.Move(BitConverter.GetBytes(BitConverter.ToUInt32(Context.Tail, 4) ^ BitConverter.ToUInt32(Context.Vector, 4)), 0, Context.Tail, 4, 4);
				
				byte[] tmp = new byte[8];
				// Tail, Vector and TailLen are not reset here, so InitializeEncryptionCBC must run
				// before the context encrypts a new message.
				Encrypt(Context.Tail, Context.ExpandedKey, out tmp);

				OutSize = TDESBufferSize;
				if (OutBuf == null || ((Array)OutBuf).Length != OutSize)
				{
					OutBuf = new byte[OutSize];
				}
				SBUtils.__Global.Move(tmp, 0, OutBuf, 0, TDESBufferSize);
			}
			else
			{
				OutSize = 0;
			}
			
			return true;
		}
		
		#region " Helpers "

		/// <summary>
		/// Makes sure every context buffer exists at its expected size: 768 elements for
		/// ExpandedKey (16 × 48), 192 words for ExpandedKeyEx, and 8 bytes each for Vector and
		/// Tail. Arrays of the wrong size are replaced and their contents are lost.
		/// </summary>
		internal static void CorrectDESContext(ref TDESContext Context)
		{
			if (Context.ExpandedKey == null || ((Array)Context.ExpandedKey).Length != TDESExpandedKeySize)
			{
				Context.ExpandedKey = new byte[16, 48];
			}

			if (Context.ExpandedKeyEx == null || ((Array)Context.ExpandedKeyEx).Length != TDESExpandedKeySize / 4)
			{
				Context.ExpandedKeyEx = new uint[TDESExpandedKeySize / 4];
			}

			if (Context.Vector == null || ((Array)Context.Vector).Length != T3DESBufferSize)
			{
				Context.Vector = new byte[T3DESBufferSize];
			}

			if (Context.Tail == null || ((Array)Context.Tail).Length != T3DESBufferSize)
			{
				Context.Tail = new byte[T3DESBufferSize];
			}
		}

		/// <summary>
		/// Rotates left by y bits, meant for y from 1 to 31. C# masks shift counts to 5 bits, so y
		/// = 0 or 32 returns x unchanged; calls in this code use 1 to 20.
		/// </summary>
		internal static uint rotlFixed(uint x, ushort y)
		{
			return (x << y) | (x >> 32 - y);
		}

		/// <summary>
		/// Right rotation, the mirror of rotlFixed with the same shift-count behaviour.
		/// </summary>
		internal static uint rotrFixed(uint x, ushort y)
		{
			return (x >> y) | (x << 32 - y);
		}
		
		/// <summary>
		/// Reverses byte order. Example: for 0x11223344, rotrFixed gives 0x44112233, masked to
		/// 0x44002200; rotlFixed gives 0x22334411, masked to 0x00330011; the OR is 0x44332211.
		/// </summary>
		internal static uint byteReverse(uint value)
		{
			return (rotrFixed(value, 8) & 0xFF00FF00) | (rotlFixed(value, 8) & 0x00FF00FF);
		}

        #endregion
    }
}
