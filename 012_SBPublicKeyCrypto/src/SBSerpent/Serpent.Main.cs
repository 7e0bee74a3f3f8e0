/*
 * Implements the Serpent block cipher on 16-byte blocks, using a key schedule of 33 rows of four
 * words, plus ECB and CBC wrappers that walk a buffer one block at a time. A caller first fills
 * the context with InitializeEncryptionCBC or InitializeDecryptionCBC, or calls ExpandKey straight
 * into Context.ExpandedKey for ECB use. The buffer methods check sizes, then pass each 16-byte
 * slice to EncryptBlock or DecryptBlock. In CBC mode they go through EncryptBlockCBC or
 * DecryptBlockCBC, which read and overwrite Context.IV so the chain carries over from one call to
 * the next. Each round is built from a key XOR, one of the bitsliced SBox functions and a mixing
 * step made of rol/ror rotations, shifts and XORs.
 */
using System;

namespace SBSerpent
{
    /// <summary>
    /// Static holder for the cipher; all state lives in the caller's TSerpentContext or in arrays
    /// passed in, so the methods share no static data besides the PHI constant.
    /// </summary>
    public class __Global
    {
        /// <summary>
        /// Mixed into every prekey word in ExpandKey together with that word's index.
        /// </summary>
        internal const uint PHI = 0x9E3779B9;

        /// <summary>
        /// Prepares Context for CBC encryption and must run before EncryptCBC, because
        /// EncryptBlockCBC reads both ExpandedKey and IV on every block. An existing key array and
        /// IV buffer are reused when their sizes match; otherwise new ones are allocated. The key
        /// is then expanded into the array and the first 16 bytes of IV are copied into the
        /// context.
        /// </summary>
        public static void InitializeEncryptionCBC(ref TSerpentContext Context, byte[] Key, byte[] IV)
        {
            // A [33,4] array has Length 132, so a null field or any other shape triggers a fresh
            // allocation; the conditional reads as "null or wrong size".
            if ((Context.ExpandedKey != null) ? (Context.ExpandedKey.Length != 132) : true)
                Context.ExpandedKey = new uint[32 + 1, 0 + 3 + 1] as uint[,];
            // The IV buffer must hold exactly one 16-byte block, since EncryptBlockCBC and
            // DecryptBlockCBC index it from 0 to 15.
            if ((Context.IV != null) ? (Context.IV.Length != 16) : true)
                Context.IV = new byte[15 + 1] as byte[];
            // Key may be null or any length; ExpandKey uses at most 32 bytes and pads shorter
            // keys.
            ExpandKey(Key, ref Context.ExpandedKey);
            // Exactly 16 bytes are copied from the start of IV; this is the chaining value that
            // the first block is XORed with.
            SBUtils.__Global.Move(IV as Array, (int)0, Context.IV as Array, (int)0, (int)16);
        }

        /// <summary>
        /// Same setup as the encryption variant. One key schedule serves both directions because
        /// DecryptBlock walks the subkey rows in reverse, so no separate decryption schedule is
        /// built. For the first block to come out right, IV must match the one used when
        /// encrypting.
        /// </summary>
        public static void InitializeDecryptionCBC(ref TSerpentContext Context, byte[] Key, byte[] IV)
        {
            if ((Context.ExpandedKey != null) ? (Context.ExpandedKey.Length != 132) : true)
                Context.ExpandedKey = new uint[32 + 1, 0 + 3 + 1] as uint[,];
            if ((Context.IV != null) ? (Context.IV.Length != 16) : true)
                Context.IV = new byte[15 + 1] as byte[];
            ExpandKey(Key, ref Context.ExpandedKey);
            SBUtils.__Global.Move(IV as Array, (int)0, Context.IV as Array, (int)0, (int)16);
        }

        /// <summary>
        /// Encrypts InSize bytes in CBC mode and reports the byte count through OutSize. OutSize
        /// works as both input and output: on entry it is the caller's buffer capacity, or 0 to ask
        /// for the needed size. On return it is the number of bytes produced, or 0 on failure.
        /// Context.IV is advanced block by block, so encrypting a long message in several calls
        /// gives the same result as one call.
        /// </summary>
        public static void EncryptCBC(ref TSerpentContext Context, byte[] InBuffer, UInt32 InSize, ref byte[] OutBuffer, ref UInt32 OutSize)
        {
            // Partial blocks are refused: InSize 20 returns OutSize 0 and nothing is encrypted.
            if (InSize % 16 != 0)
            {
                OutSize = (UInt32)0;
                return;
            }
            else if (OutSize == 0)
            {
                // Size query: with OutSize 0 on entry the needed size, equal to InSize, is
                // reported, and neither the output nor Context.IV is touched.
                OutSize = (UInt32)InSize;
                return;
            }
            else if ((OutSize < InSize) || (InSize == 0))
            {
                // A too-small output or empty input is a failure. Rejecting InSize 0 here also
                // keeps the (InSize >> 4) - 1 below from wrapping around to the largest uint.
                OutSize = (UInt32)0;
                return;
            }
            // No padding is added, so the output is always exactly as long as the input.
            OutSize = (UInt32)InSize;
            int i;
            // Index of the last block: InSize 48 gives 2, so the loop handles blocks at offsets 0,
            // 16 and 32 (i << 4).
            UInt32 stop81 = (UInt32)((InSize >> 4) - 1);
            // Blocks must go in order because each EncryptBlockCBC call leaves its ciphertext in
            // Context.IV for the next block.
            for (i = (int)0; i <= stop81; i++)
                EncryptBlockCBC(ref Context, InBuffer, (int)(i << 4), ref OutBuffer, (int)(i << 4));
        }

        /// <summary>
        /// CBC decryption with the same size protocol as EncryptCBC: partial blocks, an undersized
        /// output or empty input give OutSize 0, and OutSize 0 on entry is a size query. Context.IV
        /// must hold the chaining value left by the previous call, or the initial IV for the first
        /// call.
        /// </summary>
        public static void DecryptCBC(ref TSerpentContext Context, byte[] InBuffer, UInt32 InSize, ref byte[] OutBuffer, ref UInt32 OutSize)
        {
            if (InSize % 16 != 0)
            {
                // InSize not a multiple of 16 cannot be valid CBC ciphertext from EncryptCBC, so
                // it is rejected with OutSize 0.
                OutSize = (UInt32)0;
                return;
            }
            else if (OutSize == 0)
            {
                // Size query: reports InSize without decrypting or changing Context.IV.
                OutSize = (UInt32)InSize;
                return;
            }
            else if ((OutSize < InSize) || (InSize == 0))
            {
                // Rejecting InSize 0 here keeps the stop value below from wrapping.
                OutSize = (UInt32)0;
                return;
            }
            // Plaintext length equals ciphertext length; nothing is stripped, since EncryptCBC
            // added nothing.
            OutSize = (UInt32)InSize;
            int i;
            // Index of the last block; InSize 32 gives 1, covering offsets 0 and 16.
            UInt32 stop82 = (UInt32)((InSize >> 4) - 1);
            // Order matters: each DecryptBlockCBC call stores the current ciphertext block in
            // Context.IV, and the next block needs it.
            for (i = (int)0; i <= stop82; i++)
                DecryptBlockCBC(ref Context, InBuffer, (int)(i << 4), ref OutBuffer, (int)(i << 4));
        }

        /// <summary>
        /// Encrypts each 16-byte block on its own with Context.ExpandedKey. Context.IV is neither
        /// read nor changed, so identical plaintext blocks give identical ciphertext blocks.
        /// Partial blocks, empty input and an undersized output give OutSize 0, and OutSize 0 on
        /// entry returns the needed size, just as in EncryptCBC.
        /// </summary>
        public static void EncryptECB(ref TSerpentContext Context, byte[] InBuffer, UInt32 InSize, ref byte[] OutBuffer, ref UInt32 OutSize)
        {
            if (InSize % 16 != 0)
            {
                OutSize = (UInt32)0;
                return;
            }
            else if (OutSize == 0)
            {
                OutSize = (UInt32)InSize;
                return;
            }
            else if ((OutSize < InSize) || (InSize == 0))
            {
                OutSize = (UInt32)0;
                return;
            }
            int i;
            // Index of the last block; InSize 16 gives 0, so exactly one block is processed.
            UInt32 stop83 = (UInt32)((InSize >> 4) - 1);
            // Each block depends only on its own bytes and the key, so no state passes between
            // iterations.
            for (i = (int)0; i <= stop83; i++)
                EncryptBlock(InBuffer, (int)(i << 4), ref OutBuffer, (int)(i << 4), Context.ExpandedKey);
        }

        /// <summary>
        /// Decrypts each 16-byte block on its own with Context.ExpandedKey, undoing EncryptECB. It
        /// has the same size checks and size query as the other buffer methods and never touches
        /// Context.IV.
        /// </summary>
        public static void DecryptECB(ref TSerpentContext Context, byte[] InBuffer, UInt32 InSize, ref byte[] OutBuffer, ref UInt32 OutSize)
        {
            if (InSize % 16 != 0)
            {
                OutSize = (UInt32)0;
                return;
            }
            else if (OutSize == 0)
            {
                OutSize = (UInt32)InSize;
                return;
            }
            else if ((OutSize < InSize) || (InSize == 0))
            {
                OutSize = (UInt32)0;
                return;
            }
            int i;
            // Index of the last block; blocks start at multiples of 16 from offset 0.
            UInt32 stop84 = (UInt32)((InSize >> 4) - 1);
            for (i = (int)0; i <= stop84; i++)
                DecryptBlock(InBuffer, (int)(i << 4), ref OutBuffer, (int)(i << 4), Context.ExpandedKey);
        }

        /// <summary>
        /// Builds the Serpent key schedule: 33 rows of four words, one row per round plus a final
        /// row that EncryptBlock XORs in after the last round. The key is truncated or padded to 32
        /// bytes and loaded as eight words. A recurrence then stretches these into 132 prekey
        /// words, and each group of four is passed through an S-box to become one row of
        /// ExpandedKey.
        /// </summary>
        public static void ExpandKey(byte[] Key, ref uint[,] ExpandedKey)
        {
            // 140 words: 8 taken from the padded key followed by 132 prekeys, which is four words
            // for each of the 33 rows.
            UInt32[] w = new UInt32[139 + 1];
            // A new byte array starts all zero, so any byte not written below stays zero.
            byte[] tempKey = new byte[31 + 1];
            // The output array is allocated here when the caller's is null or not 132 words, which
            // is why ExpandedKey is a ref parameter.
            if ((ExpandedKey != null) ? (ExpandedKey.Length != 132) : true)
                ExpandedKey = new uint[32 + 1, 0 + 3 + 1] as uint[,];
            // A null key counts as length 0 and takes the padding path below.
            UInt32 KeyLen = (UInt32)(Key != null ? Key.Length : 0);
            // Only the first 32 bytes of a longer key are used; a 40-byte key gives the same
            // schedule as its first 32 bytes.
            if (KeyLen > 32)
                KeyLen = (UInt32)32;
            if (KeyLen > 0)
                SBUtils.__Global.Move(Key as Array, (int)0, tempKey as Array, (int)0, (int)KeyLen);
            // Short keys get a single 1 byte right after the last key byte. A 16-byte key gives
            // tempKey[16] = 1 with bytes 17 to 31 zero; a null or empty key gives tempKey[0] = 1
            // and zeros after it.
            if (KeyLen < 32)
                tempKey[(int)KeyLen] = (byte)1;
            // Zeroes the bytes after the 1 marker. At KeyLen 31 the marker fills the last byte and
            // nothing is left to clear, so the call is skipped.
            if (KeyLen < 32 - 1)
                SBUtils.__Global.FillChar(tempKey, (int)(32 - KeyLen - 1), (byte)0, (int)(KeyLen + 1));
            // Packs the 32 key bytes into eight little-endian words; leading bytes 01 02 03 04
            // give w[0] = 0x04030201.
            w[(int)(0)] = ((((UInt32)tempKey[(int)(0)] | ((UInt32)tempKey[(int)(1)] << 8)) | ((UInt32)tempKey[(int)(2)] << 16)) | ((UInt32)tempKey[(int)(3)] << 24));
            w[(int)(1)] = ((((UInt32)tempKey[(int)(4)] | ((UInt32)tempKey[(int)(5)] << 8)) | ((UInt32)tempKey[(int)(6)] << 16)) | ((UInt32)tempKey[(int)(7)] << 24));
            w[(int)(2)] = ((((UInt32)tempKey[(int)(8)] | ((UInt32)tempKey[(int)(9)] << 8)) | ((UInt32)tempKey[(int)(10)] << 16)) | ((UInt32)tempKey[(int)(11)] << 24));
            w[(int)(3)] = ((((UInt32)tempKey[(int)(12)] | ((UInt32)tempKey[(int)(13)] << 8)) | ((UInt32)tempKey[(int)(14)] << 16)) | ((UInt32)tempKey[(int)(15)] << 24));
            w[(int)(4)] = ((((UInt32)tempKey[(int)(16)] | ((UInt32)tempKey[(int)(17)] << 8)) | ((UInt32)tempKey[(int)(18)] << 16)) | ((UInt32)tempKey[(int)(19)] << 24));
            w[(int)(5)] = ((((UInt32)tempKey[(int)(20)] | ((UInt32)tempKey[(int)(21)] << 8)) | ((UInt32)tempKey[(int)(22)] << 16)) | ((UInt32)tempKey[(int)(23)] << 24));
            w[(int)(6)] = ((((UInt32)tempKey[(int)(24)] | ((UInt32)tempKey[(int)(25)] << 8)) | ((UInt32)tempKey[(int)(26)] << 16)) | ((UInt32)tempKey[(int)(27)] << 24));
            w[(int)(7)] = ((((UInt32)tempKey[(int)(28)] | ((UInt32)tempKey[(int)(29)] << 8)) | ((UInt32)tempKey[(int)(30)] << 16)) | ((UInt32)tempKey[(int)(31)] << 24));
            UInt32 i;
            // 139 is the last index of w.
            UInt32 stop85 = (UInt32)(140 - 1);
            // Fills w[8] through w[139] in ascending order; each word depends on earlier words at
            // distances 8, 5, 3 and 1, so the loop cannot be reordered or run in parallel.
            for (i = (UInt32)8; i <= stop85; i++)
            {
                // Subtraction binds tighter than XOR in C#, so the last term is the prekey index i
                // - 8: w[8] mixes in 0 and w[139] mixes in 131.
                w[(int)(i)] = w[(int)(i - 8)] ^ w[(int)(i - 5)] ^ w[(int)(i - 3)] ^ w[(int)(i - 1)] ^ PHI ^ (UInt32)i - 8;
                // Rotating the mixed value left by 11 completes each prekey.
                w[(int)(i)] = rol(w[(int)(i)], (int)11);
            }
            // Row k takes prekeys w[8+4k] to w[11+4k] through S-box (3 - k) mod 8, so the boxes
            // run 3, 2, 1, 0, 7, 6, 5, 4 and repeat; row 5, for example, uses SBox6. The results
            // are written straight into row k of ExpandedKey through ref arguments.
            SBox3(w[8 + 4 * 0], w[9 + 4 * 0], w[10 + 4 * 0], w[11 + 4 * 0], ref ExpandedKey[0, 0], ref ExpandedKey[0, 1], ref ExpandedKey[0, 2], ref ExpandedKey[0, 3]);
            SBox2(w[8 + 4 * 1], w[9 + 4 * 1], w[10 + 4 * 1], w[11 + 4 * 1], ref ExpandedKey[1, 0], ref ExpandedKey[1, 1], ref ExpandedKey[1, 2], ref ExpandedKey[1, 3]);
            SBox1(w[8 + 4 * 2], w[9 + 4 * 2], w[10 + 4 * 2], w[11 + 4 * 2], ref ExpandedKey[2, 0], ref ExpandedKey[2, 1], ref ExpandedKey[2, 2], ref ExpandedKey[2, 3]);
            SBox0(w[8 + 4 * 3], w[9 + 4 * 3], w[10 + 4 * 3], w[11 + 4 * 3], ref ExpandedKey[3, 0], ref ExpandedKey[3, 1], ref ExpandedKey[3, 2], ref ExpandedKey[3, 3]);
            SBox7(w[8 + 4 * 4], w[9 + 4 * 4], w[10 + 4 * 4], w[11 + 4 * 4], ref ExpandedKey[4, 0], ref ExpandedKey[4, 1], ref ExpandedKey[4, 2], ref ExpandedKey[4, 3]);
            SBox6(w[8 + 4 * 5], w[9 + 4 * 5], w[10 + 4 * 5], w[11 + 4 * 5], ref ExpandedKey[5, 0], ref ExpandedKey[5, 1], ref ExpandedKey[5, 2], ref ExpandedKey[5, 3]);
            SBox5(w[8 + 4 * 6], w[9 + 4 * 6], w[10 + 4 * 6], w[11 + 4 * 6], ref ExpandedKey[6, 0], ref ExpandedKey[6, 1], ref ExpandedKey[6, 2], ref ExpandedKey[6, 3]);
            SBox4(w[8 + 4 * 7], w[9 + 4 * 7], w[10 + 4 * 7], w[11 + 4 * 7], ref ExpandedKey[7, 0], ref ExpandedKey[7, 1], ref ExpandedKey[7, 2], ref ExpandedKey[7, 3]);
            // The eight-box cycle starts again at row 8, and again at rows 16, 24 and 32.
            SBox3(w[8 + 4 * 8], w[9 + 4 * 8], w[10 + 4 * 8], w[11 + 4 * 8], ref ExpandedKey[8, 0], ref ExpandedKey[8, 1], ref ExpandedKey[8, 2], ref ExpandedKey[8, 3]);
            SBox2(w[8 + 4 * 9], w[9 + 4 * 9], w[10 + 4 * 9], w[11 + 4 * 9], ref ExpandedKey[9, 0], ref ExpandedKey[9, 1], ref ExpandedKey[9, 2], ref ExpandedKey[9, 3]);
            SBox1(w[8 + 4 * 10], w[9 + 4 * 10], w[10 + 4 * 10], w[11 + 4 * 10], ref ExpandedKey[10, 0], ref ExpandedKey[10, 1], ref ExpandedKey[10, 2], ref ExpandedKey[10, 3]);
            SBox0(w[8 + 4 * 11], w[9 + 4 * 11], w[10 + 4 * 11], w[11 + 4 * 11], ref ExpandedKey[11, 0], ref ExpandedKey[11, 1], ref ExpandedKey[11, 2], ref ExpandedKey[11, 3]);
            SBox7(w[8 + 4 * 12], w[9 + 4 * 12], w[10 + 4 * 12], w[11 + 4 * 12], ref ExpandedKey[12, 0], ref ExpandedKey[12, 1], ref ExpandedKey[12, 2], ref ExpandedKey[12, 3]);
            SBox6(w[8 + 4 * 13], w[9 + 4 * 13], w[10 + 4 * 13], w[11 + 4 * 13], ref ExpandedKey[13, 0], ref ExpandedKey[13, 1], ref ExpandedKey[13, 2], ref ExpandedKey[13, 3]);
            SBox5(w[8 + 4 * 14], w[9 + 4 * 14], w[10 + 4 * 14], w[11 + 4 * 14], ref ExpandedKey[14, 0], ref ExpandedKey[14, 1], ref ExpandedKey[14, 2], ref ExpandedKey[14, 3]);
            SBox4(w[8 + 4 * 15], w[9 + 4 * 15], w[10 + 4 * 15], w[11 + 4 * 15], ref ExpandedKey[15, 0], ref ExpandedKey[15, 1], ref ExpandedKey[15, 2], ref ExpandedKey[15, 3]);
            SBox3(w[8 + 4 * 16], w[9 + 4 * 16], w[10 + 4 * 16], w[11 + 4 * 16], ref ExpandedKey[16, 0], ref ExpandedKey[16, 1], ref ExpandedKey[16, 2], ref ExpandedKey[16, 3]);
            SBox2(w[8 + 4 * 17], w[9 + 4 * 17], w[10 + 4 * 17], w[11 + 4 * 17], ref ExpandedKey[17, 0], ref ExpandedKey[17, 1], ref ExpandedKey[17, 2], ref ExpandedKey[17, 3]);
            SBox1(w[8 + 4 * 18], w[9 + 4 * 18], w[10 + 4 * 18], w[11 + 4 * 18], ref ExpandedKey[18, 0], ref ExpandedKey[18, 1], ref ExpandedKey[18, 2], ref ExpandedKey[18, 3]);
            SBox0(w[8 + 4 * 19], w[9 + 4 * 19], w[10 + 4 * 19], w[11 + 4 * 19], ref ExpandedKey[19, 0], ref ExpandedKey[19, 1], ref ExpandedKey[19, 2], ref ExpandedKey[19, 3]);
            SBox7(w[8 + 4 * 20], w[9 + 4 * 20], w[10 + 4 * 20], w[11 + 4 * 20], ref ExpandedKey[20, 0], ref ExpandedKey[20, 1], ref ExpandedKey[20, 2], ref ExpandedKey[20, 3]);
            SBox6(w[8 + 4 * 21], w[9 + 4 * 21], w[10 + 4 * 21], w[11 + 4 * 21], ref ExpandedKey[21, 0], ref ExpandedKey[21, 1], ref ExpandedKey[21, 2], ref ExpandedKey[21, 3]);
            SBox5(w[8 + 4 * 22], w[9 + 4 * 22], w[10 + 4 * 22], w[11 + 4 * 22], ref ExpandedKey[22, 0], ref ExpandedKey[22, 1], ref ExpandedKey[22, 2], ref ExpandedKey[22, 3]);
            SBox4(w[8 + 4 * 23], w[9 + 4 * 23], w[10 + 4 * 23], w[11 + 4 * 23], ref ExpandedKey[23, 0], ref ExpandedKey[23, 1], ref ExpandedKey[23, 2], ref ExpandedKey[23, 3]);
            SBox3(w[8 + 4 * 24], w[9 + 4 * 24], w[10 + 4 * 24], w[11 + 4 * 24], ref ExpandedKey[24, 0], ref ExpandedKey[24, 1], ref ExpandedKey[24, 2], ref ExpandedKey[24, 3]);
            SBox2(w[8 + 4 * 25], w[9 + 4 * 25], w[10 + 4 * 25], w[11 + 4 * 25], ref ExpandedKey[25, 0], ref ExpandedKey[25, 1], ref ExpandedKey[25, 2], ref ExpandedKey[25, 3]);
            SBox1(w[8 + 4 * 26], w[9 + 4 * 26], w[10 + 4 * 26], w[11 + 4 * 26], ref ExpandedKey[26, 0], ref ExpandedKey[26, 1], ref ExpandedKey[26, 2], ref ExpandedKey[26, 3]);
            SBox0(w[8 + 4 * 27], w[9 + 4 * 27], w[10 + 4 * 27], w[11 + 4 * 27], ref ExpandedKey[27, 0], ref ExpandedKey[27, 1], ref ExpandedKey[27, 2], ref ExpandedKey[27, 3]);
            SBox7(w[8 + 4 * 28], w[9 + 4 * 28], w[10 + 4 * 28], w[11 + 4 * 28], ref ExpandedKey[28, 0], ref ExpandedKey[28, 1], ref ExpandedKey[28, 2], ref ExpandedKey[28, 3]);
            SBox6(w[8 + 4 * 29], w[9 + 4 * 29], w[10 + 4 * 29], w[11 + 4 * 29], ref ExpandedKey[29, 0], ref ExpandedKey[29, 1], ref ExpandedKey[29, 2], ref ExpandedKey[29, 3]);
            SBox5(w[8 + 4 * 30], w[9 + 4 * 30], w[10 + 4 * 30], w[11 + 4 * 30], ref ExpandedKey[30, 0], ref ExpandedKey[30, 1], ref ExpandedKey[30, 2], ref ExpandedKey[30, 3]);
            SBox4(w[8 + 4 * 31], w[9 + 4 * 31], w[10 + 4 * 31], w[11 + 4 * 31], ref ExpandedKey[31, 0], ref ExpandedKey[31, 1], ref ExpandedKey[31, 2], ref ExpandedKey[31, 3]);
            // Row 32 closes the cycle with SBox3. It is the extra row that EncryptBlock XORs in
            // after round 31 and that DecryptBlock removes first.
            SBox3(w[8 + 4 * 32], w[9 + 4 * 32], w[10 + 4 * 32], w[11 + 4 * 32], ref ExpandedKey[32, 0], ref ExpandedKey[32, 1], ref ExpandedKey[32, 2], ref ExpandedKey[32, 3]);
        }

        /// <summary>
        /// Encrypts one block, reading Input[InIndex] to Input[InIndex+15] and writing
        /// Output[OutIndex] to Output[OutIndex+15]. Rounds 0 to 30 each XOR in key row r, apply
        /// SBox r mod 8, then mix the four words. Round 31 uses row 31 and SBox7, then XORs in row
        /// 32 instead of mixing. All input bytes are read before any output byte is written, so
        /// Input and Output may be the same region. ExpandedKey must be the [33,4] array filled by
        /// ExpandKey.
        /// </summary>
        public static void EncryptBlock(byte[] Input, int InIndex, ref byte[] Output, int OutIndex, UInt32[,] ExpandedKey)
        {
            // w to z receive S-box results through ref. They are set to 0 only because C# needs a
            // variable to be definitely assigned before passing it by ref.
            UInt32 a, b, c, d, w = 0, x = 0, y = 0, z = 0;
            // Little-endian load: Input[InIndex] becomes the low byte of a, and Input[InIndex+3]
            // its high byte.
            a = ((((UInt32)((int)Input[0 + InIndex]) | ((UInt32)((int)Input[1 + InIndex]) << 8)) | ((UInt32)((int)Input[2 + InIndex]) << 16)) | ((UInt32)((int)Input[3 + InIndex]) << 24));
            b = ((((UInt32)((int)Input[4 + InIndex]) | ((UInt32)((int)Input[5 + InIndex]) << 8)) | ((UInt32)((int)Input[6 + InIndex]) << 16)) | ((UInt32)((int)Input[7 + InIndex]) << 24));
            c = ((((UInt32)((int)Input[8 + InIndex]) | ((UInt32)((int)Input[9 + InIndex]) << 8)) | ((UInt32)((int)Input[10 + InIndex]) << 16)) | ((UInt32)((int)Input[11 + InIndex]) << 24));
            d = ((((UInt32)((int)Input[12 + InIndex]) | ((UInt32)((int)Input[13 + InIndex]) << 8)) | ((UInt32)((int)Input[14 + InIndex]) << 16)) | ((UInt32)((int)Input[15 + InIndex]) << 24));
            // Round 0 key mixing with row 0.
            a ^= (UInt32)ExpandedKey[0, 0];
            b ^= (UInt32)ExpandedKey[0, 1];
            c ^= (UInt32)ExpandedKey[0, 2];
            d ^= (UInt32)ExpandedKey[0, 3];
            // SBox0 handles all 32 bit positions at once: bit j of a, b, c and d form one 4-bit
            // input, and the result goes to bit j of w, x, y and z.
            SBox0(a, b, c, d, ref w, ref x, ref y, ref z);
            // The mixing step spreads each S-box result across the four words. The << 3 and << 7
            // are plain shifts, not rotations, so the bits shifted out are dropped. DecryptBlock
            // undoes these lines in reverse order.
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            // Round 1 repeats the pattern with row 1 and SBox1; later rounds differ only in the
            // row index and the box number.
            a ^= (UInt32)ExpandedKey[1, 0];
            b ^= (UInt32)ExpandedKey[1, 1];
            c ^= (UInt32)ExpandedKey[1, 2];
            d ^= (UInt32)ExpandedKey[1, 3];
            SBox1(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[2, 0];
            b ^= (UInt32)ExpandedKey[2, 1];
            c ^= (UInt32)ExpandedKey[2, 2];
            d ^= (UInt32)ExpandedKey[2, 3];
            SBox2(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[3, 0];
            b ^= (UInt32)ExpandedKey[3, 1];
            c ^= (UInt32)ExpandedKey[3, 2];
            d ^= (UInt32)ExpandedKey[3, 3];
            SBox3(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            // Round 4 uses row 4 and SBox4, following the rule that round r uses SBox r mod 8.
            a ^= (UInt32)ExpandedKey[4, 0];
            b ^= (UInt32)ExpandedKey[4, 1];
            c ^= (UInt32)ExpandedKey[4, 2];
            d ^= (UInt32)ExpandedKey[4, 3];
            SBox4(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[5, 0];
            b ^= (UInt32)ExpandedKey[5, 1];
            c ^= (UInt32)ExpandedKey[5, 2];
            d ^= (UInt32)ExpandedKey[5, 3];
            SBox5(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[6, 0];
            b ^= (UInt32)ExpandedKey[6, 1];
            c ^= (UInt32)ExpandedKey[6, 2];
            d ^= (UInt32)ExpandedKey[6, 3];
            SBox6(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[7, 0];
            b ^= (UInt32)ExpandedKey[7, 1];
            c ^= (UInt32)ExpandedKey[7, 2];
            d ^= (UInt32)ExpandedKey[7, 3];
            SBox7(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            // Round 8 starts the box cycle again at SBox0; rounds 16 and 24 do the same.
            a ^= (UInt32)ExpandedKey[8, 0];
            b ^= (UInt32)ExpandedKey[8, 1];
            c ^= (UInt32)ExpandedKey[8, 2];
            d ^= (UInt32)ExpandedKey[8, 3];
            SBox0(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[9, 0];
            b ^= (UInt32)ExpandedKey[9, 1];
            c ^= (UInt32)ExpandedKey[9, 2];
            d ^= (UInt32)ExpandedKey[9, 3];
            SBox1(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[10, 0];
            b ^= (UInt32)ExpandedKey[10, 1];
            c ^= (UInt32)ExpandedKey[10, 2];
            d ^= (UInt32)ExpandedKey[10, 3];
            SBox2(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[11, 0];
            b ^= (UInt32)ExpandedKey[11, 1];
            c ^= (UInt32)ExpandedKey[11, 2];
            d ^= (UInt32)ExpandedKey[11, 3];
            SBox3(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[12, 0];
            b ^= (UInt32)ExpandedKey[12, 1];
            c ^= (UInt32)ExpandedKey[12, 2];
            d ^= (UInt32)ExpandedKey[12, 3];
            SBox4(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[13, 0];
            b ^= (UInt32)ExpandedKey[13, 1];
            c ^= (UInt32)ExpandedKey[13, 2];
            d ^= (UInt32)ExpandedKey[13, 3];
            SBox5(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[14, 0];
            b ^= (UInt32)ExpandedKey[14, 1];
            c ^= (UInt32)ExpandedKey[14, 2];
            d ^= (UInt32)ExpandedKey[14, 3];
            SBox6(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[15, 0];
            b ^= (UInt32)ExpandedKey[15, 1];
            c ^= (UInt32)ExpandedKey[15, 2];
            d ^= (UInt32)ExpandedKey[15, 3];
            SBox7(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            // Round 16, the start of the third pass through the eight boxes.
            a ^= (UInt32)ExpandedKey[16, 0];
            b ^= (UInt32)ExpandedKey[16, 1];
            c ^= (UInt32)ExpandedKey[16, 2];
            d ^= (UInt32)ExpandedKey[16, 3];
            SBox0(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[17, 0];
            b ^= (UInt32)ExpandedKey[17, 1];
            c ^= (UInt32)ExpandedKey[17, 2];
            d ^= (UInt32)ExpandedKey[17, 3];
            SBox1(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[18, 0];
            b ^= (UInt32)ExpandedKey[18, 1];
            c ^= (UInt32)ExpandedKey[18, 2];
            d ^= (UInt32)ExpandedKey[18, 3];
            SBox2(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[19, 0];
            b ^= (UInt32)ExpandedKey[19, 1];
            c ^= (UInt32)ExpandedKey[19, 2];
            d ^= (UInt32)ExpandedKey[19, 3];
            SBox3(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[20, 0];
            b ^= (UInt32)ExpandedKey[20, 1];
            c ^= (UInt32)ExpandedKey[20, 2];
            d ^= (UInt32)ExpandedKey[20, 3];
            SBox4(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[21, 0];
            b ^= (UInt32)ExpandedKey[21, 1];
            c ^= (UInt32)ExpandedKey[21, 2];
            d ^= (UInt32)ExpandedKey[21, 3];
            SBox5(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[22, 0];
            b ^= (UInt32)ExpandedKey[22, 1];
            c ^= (UInt32)ExpandedKey[22, 2];
            d ^= (UInt32)ExpandedKey[22, 3];
            SBox6(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[23, 0];
            b ^= (UInt32)ExpandedKey[23, 1];
            c ^= (UInt32)ExpandedKey[23, 2];
            d ^= (UInt32)ExpandedKey[23, 3];
            SBox7(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            // Round 24 starts the last pass through the boxes.
            a ^= (UInt32)ExpandedKey[24, 0];
            b ^= (UInt32)ExpandedKey[24, 1];
            c ^= (UInt32)ExpandedKey[24, 2];
            d ^= (UInt32)ExpandedKey[24, 3];
            SBox0(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[25, 0];
            b ^= (UInt32)ExpandedKey[25, 1];
            c ^= (UInt32)ExpandedKey[25, 2];
            d ^= (UInt32)ExpandedKey[25, 3];
            SBox1(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[26, 0];
            b ^= (UInt32)ExpandedKey[26, 1];
            c ^= (UInt32)ExpandedKey[26, 2];
            d ^= (UInt32)ExpandedKey[26, 3];
            SBox2(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[27, 0];
            b ^= (UInt32)ExpandedKey[27, 1];
            c ^= (UInt32)ExpandedKey[27, 2];
            d ^= (UInt32)ExpandedKey[27, 3];
            SBox3(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[28, 0];
            b ^= (UInt32)ExpandedKey[28, 1];
            c ^= (UInt32)ExpandedKey[28, 2];
            d ^= (UInt32)ExpandedKey[28, 3];
            SBox4(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[29, 0];
            b ^= (UInt32)ExpandedKey[29, 1];
            c ^= (UInt32)ExpandedKey[29, 2];
            d ^= (UInt32)ExpandedKey[29, 3];
            SBox5(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            a ^= (UInt32)ExpandedKey[30, 0];
            b ^= (UInt32)ExpandedKey[30, 1];
            c ^= (UInt32)ExpandedKey[30, 2];
            d ^= (UInt32)ExpandedKey[30, 3];
            SBox6(a, b, c, d, ref w, ref x, ref y, ref z);
            a = rol(w, (int)13);
            c = rol(y, (int)3);
            b = (UInt32)x ^ a ^ c;
            d = (UInt32)z ^ c ^ (a << 3);
            b = rol(b, (int)1);
            d = rol(d, (int)7);
            a ^= (UInt32)b ^ d;
            c ^= (UInt32)d ^ (b << 7);
            a = rol(a, (int)5);
            c = rol(c, (int)22);
            // Last round: key row 31 and SBox7, with no mixing step afterwards.
            a ^= (UInt32)ExpandedKey[31, 0];
            b ^= (UInt32)ExpandedKey[31, 1];
            c ^= (UInt32)ExpandedKey[31, 2];
            d ^= (UInt32)ExpandedKey[31, 3];
            SBox7(a, b, c, d, ref w, ref x, ref y, ref z);
            // The XOR with row 32 takes the place of the mixing step; DecryptBlock begins by
            // undoing exactly this XOR.
            a = w ^ ExpandedKey[32, 0];
            b = x ^ ExpandedKey[32, 1];
            c = y ^ ExpandedKey[32, 2];
            d = z ^ ExpandedKey[32, 3];
            // Little-endian store, the mirror of the load above: the low byte of a goes to
            // Output[OutIndex].
            Output[0 + OutIndex] = (byte)(a & 0xFF);
            Output[1 + OutIndex] = (byte)((a >> 8) & 0xFF);
            Output[2 + OutIndex] = (byte)((a >> 16) & 0xFF);
            Output[3 + OutIndex] = (byte)(a >> 24);
            Output[4 + OutIndex] = (byte)(b & 0xFF);
            Output[5 + OutIndex] = (byte)((b >> 8) & 0xFF);
            Output[6 + OutIndex] = (byte)((b >> 16) & 0xFF);
            Output[7 + OutIndex] = (byte)(b >> 24);
            Output[8 + OutIndex] = (byte)(c & 0xFF);
            Output[9 + OutIndex] = (byte)((c >> 8) & 0xFF);
            Output[10 + OutIndex] = (byte)((c >> 16) & 0xFF);
            Output[11 + OutIndex] = (byte)(c >> 24);
            Output[12 + OutIndex] = (byte)(d & 0xFF);
            Output[13 + OutIndex] = (byte)((d >> 8) & 0xFF);
            Output[14 + OutIndex] = (byte)((d >> 16) & 0xFF);
            Output[15 + OutIndex] = (byte)(d >> 24);
        }

        /// <summary>
        /// Decrypts one block, undoing EncryptBlock step by step in reverse: XOR row 32, SBox7Inv,
        /// XOR row 31. After that, each earlier round is undone by reversing the mixing step,
        /// applying the inverse box, then XORing that round's key row, working down to row 0. Input
        /// is fully read before Output is written, so the two may overlap. It uses the same
        /// ExpandedKey that ExpandKey built for encryption.
        /// </summary>
        public static void DecryptBlock(byte[] Input, int InIndex, ref byte[] Output, int OutIndex, UInt32[,] ExpandedKey)
        {
            UInt32 a, b, c, d, w = 0, x = 0, y = 0, z = 0;
            // Same little-endian load as EncryptBlock.
            a = ((((UInt32)((int)Input[0 + InIndex]) | ((UInt32)((int)Input[1 + InIndex]) << 8)) | ((UInt32)((int)Input[2 + InIndex]) << 16)) | ((UInt32)((int)Input[3 + InIndex]) << 24));
            b = ((((UInt32)((int)Input[4 + InIndex]) | ((UInt32)((int)Input[5 + InIndex]) << 8)) | ((UInt32)((int)Input[6 + InIndex]) << 16)) | ((UInt32)((int)Input[7 + InIndex]) << 24));
            c = ((((UInt32)((int)Input[8 + InIndex]) | ((UInt32)((int)Input[9 + InIndex]) << 8)) | ((UInt32)((int)Input[10 + InIndex]) << 16)) | ((UInt32)((int)Input[11 + InIndex]) << 24));
            d = ((((UInt32)((int)Input[12 + InIndex]) | ((UInt32)((int)Input[13 + InIndex]) << 8)) | ((UInt32)((int)Input[14 + InIndex]) << 16)) | ((UInt32)((int)Input[15 + InIndex]) << 24));
            // Removes the final row-32 XOR first, since EncryptBlock applied it last.
            a ^= (UInt32)ExpandedKey[32, 0];
            b ^= (UInt32)ExpandedKey[32, 1];
            c ^= (UInt32)ExpandedKey[32, 2];
            d ^= (UInt32)ExpandedKey[32, 3];
            // SBox7Inv undoes round 31's SBox7; the XOR with row 31 that follows removes that
            // round's key.
            SBox7Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[31, 0];
            b = x ^ ExpandedKey[31, 1];
            c = y ^ ExpandedKey[31, 2];
            d = z ^ ExpandedKey[31, 3];
            // Reverse mixing: the forward steps run in reverse order, with ror in place of rol,
            // and each XOR is applied again because XOR undoes itself. The forward c ^= d ^ (b <<
            // 7) used the final b and d, which are still unchanged at this point, so repeating it
            // restores c.
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            // In the forward direction d and b were changed after a and c were set, so they are
            // undone here, before a and c are rotated back.
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            // Each group of fifteen lines undoes one round: inverse box, key row, reverse mixing.
            // Here the inverse box is SBox6Inv for round 30.
            SBox6Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[30, 0];
            b = x ^ ExpandedKey[30, 1];
            c = y ^ ExpandedKey[30, 2];
            d = z ^ ExpandedKey[30, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox5Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[29, 0];
            b = x ^ ExpandedKey[29, 1];
            c = y ^ ExpandedKey[29, 2];
            d = z ^ ExpandedKey[29, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox4Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[28, 0];
            b = x ^ ExpandedKey[28, 1];
            c = y ^ ExpandedKey[28, 2];
            d = z ^ ExpandedKey[28, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox3Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[27, 0];
            b = x ^ ExpandedKey[27, 1];
            c = y ^ ExpandedKey[27, 2];
            d = z ^ ExpandedKey[27, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox2Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[26, 0];
            b = x ^ ExpandedKey[26, 1];
            c = y ^ ExpandedKey[26, 2];
            d = z ^ ExpandedKey[26, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox1Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[25, 0];
            b = x ^ ExpandedKey[25, 1];
            c = y ^ ExpandedKey[25, 2];
            d = z ^ ExpandedKey[25, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            // SBox0Inv undoes round 24; the inverse boxes count down from 7 to 0 four times in
            // all.
            SBox0Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[24, 0];
            b = x ^ ExpandedKey[24, 1];
            c = y ^ ExpandedKey[24, 2];
            d = z ^ ExpandedKey[24, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            // SBox7Inv again, now for round 23, starting the second countdown.
            SBox7Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[23, 0];
            b = x ^ ExpandedKey[23, 1];
            c = y ^ ExpandedKey[23, 2];
            d = z ^ ExpandedKey[23, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox6Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[22, 0];
            b = x ^ ExpandedKey[22, 1];
            c = y ^ ExpandedKey[22, 2];
            d = z ^ ExpandedKey[22, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox5Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[21, 0];
            b = x ^ ExpandedKey[21, 1];
            c = y ^ ExpandedKey[21, 2];
            d = z ^ ExpandedKey[21, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox4Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[20, 0];
            b = x ^ ExpandedKey[20, 1];
            c = y ^ ExpandedKey[20, 2];
            d = z ^ ExpandedKey[20, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox3Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[19, 0];
            b = x ^ ExpandedKey[19, 1];
            c = y ^ ExpandedKey[19, 2];
            d = z ^ ExpandedKey[19, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox2Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[18, 0];
            b = x ^ ExpandedKey[18, 1];
            c = y ^ ExpandedKey[18, 2];
            d = z ^ ExpandedKey[18, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox1Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[17, 0];
            b = x ^ ExpandedKey[17, 1];
            c = y ^ ExpandedKey[17, 2];
            d = z ^ ExpandedKey[17, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox0Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[16, 0];
            b = x ^ ExpandedKey[16, 1];
            c = y ^ ExpandedKey[16, 2];
            d = z ^ ExpandedKey[16, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            // Round 15 is undone here, starting the third countdown.
            SBox7Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[15, 0];
            b = x ^ ExpandedKey[15, 1];
            c = y ^ ExpandedKey[15, 2];
            d = z ^ ExpandedKey[15, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox6Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[14, 0];
            b = x ^ ExpandedKey[14, 1];
            c = y ^ ExpandedKey[14, 2];
            d = z ^ ExpandedKey[14, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox5Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[13, 0];
            b = x ^ ExpandedKey[13, 1];
            c = y ^ ExpandedKey[13, 2];
            d = z ^ ExpandedKey[13, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox4Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[12, 0];
            b = x ^ ExpandedKey[12, 1];
            c = y ^ ExpandedKey[12, 2];
            d = z ^ ExpandedKey[12, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox3Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[11, 0];
            b = x ^ ExpandedKey[11, 1];
            c = y ^ ExpandedKey[11, 2];
            d = z ^ ExpandedKey[11, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox2Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[10, 0];
            b = x ^ ExpandedKey[10, 1];
            c = y ^ ExpandedKey[10, 2];
            d = z ^ ExpandedKey[10, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox1Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[9, 0];
            b = x ^ ExpandedKey[9, 1];
            c = y ^ ExpandedKey[9, 2];
            d = z ^ ExpandedKey[9, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox0Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[8, 0];
            b = x ^ ExpandedKey[8, 1];
            c = y ^ ExpandedKey[8, 2];
            d = z ^ ExpandedKey[8, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            // Round 7 is undone here, starting the last countdown.
            SBox7Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[7, 0];
            b = x ^ ExpandedKey[7, 1];
            c = y ^ ExpandedKey[7, 2];
            d = z ^ ExpandedKey[7, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox6Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[6, 0];
            b = x ^ ExpandedKey[6, 1];
            c = y ^ ExpandedKey[6, 2];
            d = z ^ ExpandedKey[6, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox5Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[5, 0];
            b = x ^ ExpandedKey[5, 1];
            c = y ^ ExpandedKey[5, 2];
            d = z ^ ExpandedKey[5, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox4Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[4, 0];
            b = x ^ ExpandedKey[4, 1];
            c = y ^ ExpandedKey[4, 2];
            d = z ^ ExpandedKey[4, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox3Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[3, 0];
            b = x ^ ExpandedKey[3, 1];
            c = y ^ ExpandedKey[3, 2];
            d = z ^ ExpandedKey[3, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox2Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[2, 0];
            b = x ^ ExpandedKey[2, 1];
            c = y ^ ExpandedKey[2, 2];
            d = z ^ ExpandedKey[2, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            SBox1Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[1, 0];
            b = x ^ ExpandedKey[1, 1];
            c = y ^ ExpandedKey[1, 2];
            d = z ^ ExpandedKey[1, 3];
            c = ror(c, (int)22);
            a = ror(a, (int)5);
            c ^= (UInt32)d ^ (b << 7);
            a ^= (UInt32)b ^ d;
            d = ror(d, (int)7);
            b = ror(b, (int)1);
            d ^= (UInt32)c ^ (a << 3);
            b ^= (UInt32)a ^ c;
            c = ror(c, (int)3);
            a = ror(a, (int)13);
            // The reverse mixing just above undid round 0's mixing; SBox0Inv and the XOR with row
            // 0 finish the block.
            SBox0Inv(a, b, c, d, ref w, ref x, ref y, ref z);
            a = w ^ ExpandedKey[0, 0];
            b = x ^ ExpandedKey[0, 1];
            c = y ^ ExpandedKey[0, 2];
            d = z ^ ExpandedKey[0, 3];
            // Little-endian store, matching the byte layout EncryptBlock read.
            Output[0 + OutIndex] = (byte)(a & 0xFF);
            Output[1 + OutIndex] = (byte)((a >> 8) & 0xFF);
            Output[2 + OutIndex] = (byte)((a >> 16) & 0xFF);
            Output[3 + OutIndex] = (byte)(a >> 24);
            Output[4 + OutIndex] = (byte)(b & 0xFF);
            Output[5 + OutIndex] = (byte)((b >> 8) & 0xFF);
            Output[6 + OutIndex] = (byte)((b >> 16) & 0xFF);
            Output[7 + OutIndex] = (byte)(b >> 24);
            Output[8 + OutIndex] = (byte)(c & 0xFF);
            Output[9 + OutIndex] = (byte)((c >> 8) & 0xFF);
            Output[10 + OutIndex] = (byte)((c >> 16) & 0xFF);
            Output[11 + OutIndex] = (byte)(c >> 24);
            Output[12 + OutIndex] = (byte)(d & 0xFF);
            Output[13 + OutIndex] = (byte)((d >> 8) & 0xFF);
            Output[14 + OutIndex] = (byte)((d >> 16) & 0xFF);
            Output[15 + OutIndex] = (byte)(d >> 24);
        }

        /// <summary>
        /// Left rotation; callers pass shifts from 1 to 22. C# masks uint shift counts to their low
        /// five bits, so a shift of 0 turns the right shift by 32 into a shift by 0 and the result
        /// is value unchanged.
        /// </summary>
        internal static UInt32 rol(UInt32 value, int shift)
        {
            return (value << shift) | (value >> (32 - shift));
        }

        /// <summary>
        /// Right rotation, the inverse of rol with the same shift: ror(rol(v, 13), 13) == v. Only
        /// DecryptBlock uses it.
        /// </summary>
        internal static UInt32 ror(UInt32 value, int shift)
        {
            return (value >> shift) | (value << (32 - shift));
        }

        /// <summary>
        /// Bitsliced S-box 0, used in rounds 0, 8, 16 and 24 and for key rows 3, 11, 19 and 27.
        /// Every operator is bitwise, so each of the 32 bit positions is mapped on its own. Inputs
        /// arrive by value, so writing the ref outputs cannot change them partway through.
        /// </summary>
        internal static void SBox0(UInt32 a, UInt32 b, UInt32 c, UInt32 d, ref UInt32 w, ref UInt32 x, ref UInt32 y, ref UInt32 z)
        {
            UInt32 p, r, t;
            // z is computed first because the line for y reads it.
            z = b ^ c ^ (a | d);
            p = a ^ d;
            r = b | c;
            t = (a ^ b) & r;
            // C# gives & higher precedence than ^, and ^ higher than |, so this reads t ^ (d & (c
            // | z)). Changing the grouping with parentheses would change the box.
            y = t ^ d & (c | z);
            w = ~(p ^ r ^ t & y);
            x = c ^ d ^ w ^ b & p;
        }

        /// <summary>
        /// Inverse of SBox0 as used by DecryptBlock to undo rounds 0, 8, 16 and 24.
        /// </summary>
        internal static void SBox0Inv(UInt32 a, UInt32 b, UInt32 c, UInt32 d, ref UInt32 w, ref UInt32 x, ref UInt32 y, ref UInt32 z)
        {
            UInt32 p, q, r, t, u;
            p = c ^ d;
            r = b | c;
            t = a | b;
            q = t ^ p;
            y = ~(q);
            x = r & (b ^ d) ^ (a | c & p);
            u = x ^ (a | q);
            // r is overwritten here, and z and w below must see the new value, so these lines
            // cannot be reordered.
            r = r ^ (d | y);
            z = r ^ u;
            w = a ^ c ^ (r | q & u);
        }

        /// <summary>
        /// Bitsliced S-box 1, used in rounds 1, 9, 17 and 25 and for key rows 2, 10, 18 and 26.
        /// </summary>
        internal static void SBox1(UInt32 a, UInt32 b, UInt32 c, UInt32 d, ref UInt32 w, ref UInt32 x, ref UInt32 y, ref UInt32 z)
        {
            UInt32 p, q, r, t;
            p = a | d;
            r = c ^ d;
            q = a | ~b;
            y = r ^ q;
            t = p & r ^ (b | d & (a ^ c));
            // z is the complement of t; t itself is still needed for x and w below.
            z = ~t;
            x = b & d ^ y ^ p ^ t;
            // x must already be set, because it feeds w here.
            w = c ^ q & (t | x);
        }

        /// <summary>
        /// Inverse of SBox1, used by DecryptBlock for rounds 1, 9, 17 and 25; y and x are written
        /// first and read when computing w.
        /// </summary>
        internal static void SBox1Inv(UInt32 a, UInt32 b, UInt32 c, UInt32 d, ref UInt32 w, ref UInt32 x, ref UInt32 y, ref UInt32 z)
        {
            UInt32 p, r, t, u;
            p = a ^ b;
            t = a & c;
            r = c ^ (b | d);
            u = p & (a | r);
            y = ~((d | t) ^ u);
            x = (r | t) ^ d & (b ^ u);
            z = p ^ r;
            w = (a | y) ^ c ^ u ^ x;
        }

        /// <summary>
        /// Bitsliced S-box 2, used in rounds 2, 10, 18 and 26 and for key rows 1, 9, 17 and 25.
        /// </summary>
        internal static void SBox2(UInt32 a, UInt32 b, UInt32 c, UInt32 d, ref UInt32 w, ref UInt32 x, ref UInt32 y, ref UInt32 z)
        {
            UInt32 p, q, r, t, u;
            p = a | c;
            q = a ^ b;
            r = d ^ p;
            // w is an output that also feeds t, so it has to be set before the following lines.
            w = q ^ r;
            t = c ^ w;
            u = r ^ (b | t);
            x = (q | u) ^ p & (b ^ t);
            z = ~u;
            y = (a | d) ^ b ^ u ^ x;
        }

        /// <summary>
        /// Inverse of SBox2. The output parameters double as temporaries: w and z are written
        /// first, then read by x and y.
        /// </summary>
        internal static void SBox2Inv(UInt32 a, UInt32 b, UInt32 c, UInt32 d, ref UInt32 w, ref UInt32 x, ref UInt32 y, ref UInt32 z)
        {
            UInt32 p, q, r;
            p = c ^ d;
            w = a ^ d ^ (b | p);
            r = a | c;
            q = ~d | a & c;
            z = b & r ^ q;
            x = r & p ^ b & (d | w);
            y = w ^ x ^ q ^ c & z;
        }

        /// <summary>
        /// Bitsliced S-box 3, used in rounds 3, 11, 19 and 27 and for key rows 0, 8, 16, 24 and 32.
        /// </summary>
        internal static void SBox3(UInt32 a, UInt32 b, UInt32 c, UInt32 d, ref UInt32 w, ref UInt32 x, ref UInt32 y, ref UInt32 z)
        {
            UInt32 p, q, r, t, u;
            p = a | d;
            q = (a ^ c) & p;
            r = b | a & d;
            t = d ^ q;
            u = c | a & b;
            z = u ^ b ^ t;
            y = u ^ p ^ d & r;
            // z from two lines up is read here, so its line must stay above this one.
            w = (a | t) ^ b & (d | z);
            x = r ^ q;
        }

        /// <summary>
        /// Inverse of SBox3, used by DecryptBlock for rounds 3, 11, 19 and 27.
        /// </summary>
        internal static void SBox3Inv(UInt32 a, UInt32 b, UInt32 c, UInt32 d, ref UInt32 w, ref UInt32 x, ref UInt32 y, ref UInt32 z)
        {
            UInt32 p, q, r, t;
            p = c | d;
            r = a | d;
            t = a ^ d;
            q = c ^ r;
            y = t ^ (b ^ r) & q;
            w = b & p ^ q;
            x = b ^ (a ^ q) & (w | t);
            // y, computed first, feeds z here.
            z = p ^ t ^ (b | a & y);
        }

        /// <summary>
        /// Bitsliced S-box 4, used in rounds 4, 12, 20 and 28 and for key rows 7, 15, 23 and 31.
        /// </summary>
        internal static void SBox4(UInt32 a, UInt32 b, UInt32 c, UInt32 d, ref UInt32 w, ref UInt32 x, ref UInt32 y, ref UInt32 z)
        {
            UInt32 m, p, q, r, t, u;
            p = a ^ (b | c);
            q = b ^ d;
            r = d | p;
            t = d & (a | b);
            z = p ^ t;
            u = z & q;
            // m holds b & c, which both y and x use.
            m = b & c;
            y = (m | p) ^ u;
            // By C# precedence, m | q ^ u means m | (q ^ u), and the & is applied before the outer
            // ^.
            x = a & r ^ (m | q ^ u);
            w = ~(c ^ t ^ q & r);
        }

        /// <summary>
        /// Inverse of SBox4, used by DecryptBlock for rounds 4, 12, 20 and 28.
        /// </summary>
        internal static void SBox4Inv(UInt32 a, UInt32 b, UInt32 c, UInt32 d, ref UInt32 w, ref UInt32 x, ref UInt32 y, ref UInt32 z)
        {
            UInt32 p, q, r, s, t, u;
            p = b | d;
            q = c | d;
            r = a & p;
            t = b ^ q;
            u = a & t;
            x = c ^ d ^ u;
            // s needs x from the line above, and w and y both use s afterwards.
            s = x | ~r;
            z = r ^ d ^ t;
            y = p ^ s ^ (c | a ^ u);
            w = a ^ t ^ s;
        }

        /// <summary>
        /// Bitsliced S-box 5, used in rounds 5, 13, 21 and 29 and for key rows 6, 14, 22 and 30.
        /// </summary>
        internal static void SBox5(UInt32 a, UInt32 b, UInt32 c, UInt32 d, ref UInt32 w, ref UInt32 x, ref UInt32 y, ref UInt32 z)
        {
            UInt32 p, q, r, t, u;
            p = b ^ d;
            q = a & p;
            r = q ^ c ^ (b | d);
            w = ~r;
            t = a ^ p;
            u = d | w;
            y = (b | r) ^ (t | d ^ u);
            x = t ^ u;
            // z is built in two steps: first q | w, which needs w to already be ~r, then the XOR
            // on the next line.
            z = q | w;
            z = z ^ p ^ (b | t);
        }

        /// <summary>
        /// Inverse of SBox5, used by DecryptBlock for rounds 5, 13, 21 and 29; w feeds t, x and y,
        /// so it is computed early.
        /// </summary>
        internal static void SBox5Inv(UInt32 a, UInt32 b, UInt32 c, UInt32 d, ref UInt32 w, ref UInt32 x, ref UInt32 y, ref UInt32 z)
        {
            UInt32 p, q, r, t;
            p = a & d;
            q = c ^ p;
            w = a ^ d ^ b & q;
            x = p ^ w ^ (b | (a & c));
            r = ~b;
            t = a & w;
            z = q ^ (r | t);
            y = b ^ d ^ q ^ (w | x);
        }

        /// <summary>
        /// Bitsliced S-box 6, used in rounds 6, 14, 22 and 30 and for key rows 5, 13, 21 and 29.
        /// </summary>
        internal static void SBox6(UInt32 a, UInt32 b, UInt32 c, UInt32 d, ref UInt32 w, ref UInt32 x, ref UInt32 y, ref UInt32 z)
        {
            UInt32 p, q;
            p = a ^ d;
            // x is produced before y and w because both read it.
            x = ~(a & d ^ b ^ c);
            q = p & (b | c);
            y = ~((a | c) ^ q ^ (b & x));
            z = c ^ (b | d) ^ q;
            w = a ^ b ^ y ^ x & p;
        }

        /// <summary>
        /// Inverse of SBox6, used by DecryptBlock for rounds 6, 14, 22 and 30.
        /// </summary>
        internal static void SBox6Inv(UInt32 a, UInt32 b, UInt32 c, UInt32 d, ref UInt32 w, ref UInt32 x, ref UInt32 y, ref UInt32 z)
        {
            UInt32 p, q, r, t, u;
            p = a ^ c;
            q = ~c;
            r = d | b & p;
            t = a & (b | q);
            x = b ^ d ^ (a | q);
            u = t ^ r;
            // w is the complement of u and is read again by y on the last line.
            w = ~u;
            z = a ^ x ^ t ^ (p & r);
            y = (d | q) ^ p ^ (b & w);
        }

        /// <summary>
        /// Bitsliced S-box 7, used in rounds 7, 15, 23 and 31 and for key rows 4, 12, 20 and 28. z
        /// feeds x, and x feeds w and y, which fixes the order of the lines.
        /// </summary>
        internal static void SBox7(UInt32 a, UInt32 b, UInt32 c, UInt32 d, ref UInt32 w, ref UInt32 x, ref UInt32 y, ref UInt32 z)
        {
            UInt32 p, q, r, t;
            p = a & c;
            q = ~d;
            r = b | p;
            t = a & b;
            z = a & q ^ c ^ r;
            x = (d | t) ^ a ^ (c | z);
            w = c ^ t ^ (q | p ^ x);
            y = a ^ (r & z | b ^ x);
        }

        /// <summary>
        /// Inverse of SBox7, used by DecryptBlock for rounds 31, 23, 15 and 7.
        /// </summary>
        internal static void SBox7Inv(UInt32 a, UInt32 b, UInt32 c, UInt32 d, ref UInt32 w, ref UInt32 x, ref UInt32 y, ref UInt32 z)
        {
            UInt32 p, q, r, t, u;
            p = a & b;
            q = d & (a | b);
            r = c | p;
            t = q ^ r;
            // z equals t directly; t is still read when computing x.
            z = t;
            u = b ^ q;
            x = a ^ (u | ~(d ^ t));
            w = c ^ u ^ (d | x);
            y = c & (a | d) ^ (p | b ^ d);
        }

        /// <summary>
        /// CBC step for one block. The plaintext is XORed with Context.IV into a new 16-byte
        /// buffer, that buffer is encrypted into Output, and the ciphertext is copied into
        /// Context.IV for the next block. Because TMP holds the mixed input, Output may be the same
        /// array and offset as Input. Always returns true; EncryptCBC ignores the result.
        /// </summary>
        internal static bool EncryptBlockCBC(ref TSerpentContext Context, byte[] Input, int InIndex, ref byte[] Output, int OutIndex)
        {
            int i;
            byte[] TMP = default(byte[]);
            // A fresh 16-byte buffer for each block keeps the caller's Input unmodified.
            SBUtils.__Global.SetLength(ref TMP, 16);
            for (i = 0; i <= 15; i++)
                TMP[i] = (byte)((int)Input[i + InIndex] ^ Context.IV[i]);
            EncryptBlock(TMP, 0, ref Output, OutIndex, Context.ExpandedKey);
            // The ciphertext just written is read back from Output and becomes the chaining value
            // for the next block.
            SBUtils.__Global.Move(Output as Array, OutIndex, Context.IV as Array, 0, 16);
            return true;
        }

        /// <summary>
        /// CBC decryption of one block. The block is decrypted into a temporary buffer and XORed
        /// with Context.IV. The ciphertext block is then saved as the next chaining value, and
        /// finally the plaintext is copied to Output. Always returns true; DecryptCBC ignores the
        /// result.
        /// </summary>
        internal static bool DecryptBlockCBC(ref TSerpentContext Context, byte[] Input, int InIndex, ref byte[] Output, int OutIndex)
        {
            int i;
            byte[] TMP = default(byte[]);
            SBUtils.__Global.SetLength(ref TMP, 16);
            // Decrypting into TMP rather than Output keeps the ciphertext in Input intact for the
            // IV update below, even when Output and Input overlap.
            DecryptBlock(Input, InIndex, ref TMP, 0, Context.ExpandedKey);
            for (i = 0; i <= 15; i++)
                TMP[i] = (byte)((int)TMP[i] ^ Context.IV[i]);
            // The ciphertext becomes the next IV. This copy must come before the write to Output,
            // because when decrypting in place that write would overwrite the ciphertext.
            SBUtils.__Global.Move(Input as Array, InIndex, Context.IV as Array, 0, 16);
            // Only now is the plaintext written to the caller's buffer.
            SBUtils.__Global.Move(TMP as Array, 0, Output as Array, OutIndex, 16);
            return true;
        }
    }
}
