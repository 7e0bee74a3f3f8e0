/*
 * Implements the CAST128 64-bit block cipher with a 128-bit key, plus ECB, CBC and byte-at-a-time
 * CFB8 wrappers that work on a caller-owned TCAST128Context. A caller first runs one of the
 * Initialize methods, which sizes the context arrays through CorrectCAST128Context, fills
 * Context.ExpandedKey through ExpandKey and, for chained modes, loads Context.Vector from the IV.
 * The Encrypt/Decrypt mode methods then split the data into 8-byte blocks or single bytes and pass
 * them to Encrypt16 or Decrypt16. Those run 16 Feistel rounds, cycling through the three round
 * functions CAST128Type1/2/3, which read the S1–S4 tables. Context.Vector and Context.BytesLeft
 * carry chaining and keystream state from one call to the next, so calls on one context must
 * follow the data in order. ExpandKey alone uses S5–S8 and the ll byte picker to derive the 32
 * subkeys.
 */
using System;

namespace SBCAST128
{
    [System.Runtime.InteropServices.StructLayout(
        System.Runtime.InteropServices.LayoutKind.Auto,
        CharSet = System.Runtime.InteropServices.CharSet.Auto
    )]
    /// <exclude />
    public class __Global
    {
        /// <summary>
        /// Cipher block length in bytes; every ECB and CBC size check and every Vector copy works
        /// in units of this many bytes.
        /// </summary>
        public const int TCAST128BufferSize = 8;
        /// <summary>
        /// Number of uint entries in Context.ExpandedKey: entries 0–15 are the 32-bit masking
        /// subkeys and entries 16–31 are the rotation subkeys, one of each per round.
        /// </summary>
        public const int TCAST128ExpandedKeyLength = 32;
        /// <summary>
        /// Byte size of the expanded key, since 32 uint entries of 4 bytes each give 128 bytes.
        /// </summary>
        public const int TCAST128ExpandedKeySize = 128;

        /// <summary>
        /// Initializes CAST128 context for encryption in ECB mode.
        /// </summary>
        /// <param name="Context">Context to initialize</param>
        /// <param name="Key">CAST128 key</param>
        public static void InitializeEncryptionECB(ref TCAST128Context Context, byte[] Key)
        {
            // The context arrays are checked or allocated first, so that later steps can rely on
            // Context.Vector holding exactly 8 bytes.
            CorrectCAST128Context(ref Context);
            // ExpandKey always assigns a freshly allocated 32-entry array through its out
            // parameter, so any schedule from an earlier key is replaced rather than merged.
            ExpandKey(Key, out Context.ExpandedKey);
        }

        /// <summary>
        /// Initializes CAST128 context for decryption in ECB mode.
        /// </summary>
        /// <param name="Context">Context to initialize</param>
        /// <param name="Key">CAST128 key</param>
        public static void InitializeDecryptionECB(ref TCAST128Context Context, byte[] Key)
        {
            // Identical to the encryption setup because the key schedule is the same in both
            // directions; only Decrypt16 differs, walking the same subkeys in reverse round order.
            CorrectCAST128Context(ref Context);
            ExpandKey(Key, out Context.ExpandedKey);
        }

        /// <summary>
        /// Initializes CAST128 context for encryption in CBC mode.
        /// </summary>
        /// <param name="Context">Context to initialize</param>
        /// <param name="Key">CAST128 key</param>
        /// <param name="IV">Initialization vector</param>
        public static void InitializeEncryptionCBC(ref TCAST128Context Context, byte[] Key, byte[] IV)
        {
            CorrectCAST128Context(ref Context);
            ExpandKey(Key, out Context.ExpandedKey);
            // Places the first 8 IV bytes in Context.Vector as the first chaining block; an IV
            // shorter than 8 bytes cannot supply this block.
            SBUtils.__Global.Move(IV, 0, Context.Vector, 0, 8);
        }

        /// <summary>
        /// Initializes CAST128 context for decryption in CBC mode.
        /// </summary>
        /// <param name="Context">Context to initialize</param>
        /// <param name="Key">CAST128 key</param>
        /// <param name="IV">Initialization vector</param>
        public static void InitializeDecryptionCBC(ref TCAST128Context Context, byte[] Key, byte[] IV)
        {
            CorrectCAST128Context(ref Context);
            ExpandKey(Key, out Context.ExpandedKey);
            // As with encryption, the IV becomes the value XORed into the first decrypted block,
            // and DecryptBlockCBC replaces it with each ciphertext block in turn.
            SBUtils.__Global.Move(IV, 0, Context.Vector, 0, 8);
        }

        /// <summary>
        /// Encrypts a block of data using CAST128 in ECB mode.
        /// </summary>
        /// <param name="Context">CAST128 context.</param>
        /// <param name="InBuffer">Input buffer.</param>
        /// <param name="InSize">Input buffer size.</param>
        /// <param name="OutBuffer">Output buffer.</param>
        /// <param name="OutSize">Output buffer size.</param>
        public static void EncryptECB(ref TCAST128Context Context, byte[] InBuffer, uint InSize, ref byte[] OutBuffer, ref uint OutSize)
        {
            // Scratch blocks so each 8-byte slice is handled in isolation; Encrypt16 reads all of
            // InData before writing OutData.
            byte[] InData = new byte[8];
            byte[] OutData = new byte[8];

            int TempInBuffer;
            int TempOutBuffer;
            int I;

            // Only whole blocks are accepted, because no padding is applied: InSize 16 passes,
            // while InSize 20 throws before any byte is written.
            if ((InSize % 8) != 0)
            {
                throw (new Exception("Invalid input size"));
            }

            // The comparison uses the caller-supplied OutSize, not OutBuffer.Length, so OutSize
            // must honestly reflect the buffer's capacity.
            if (OutSize < InSize)
            {
                throw (new Exception("Output buffer size too small"));
            }

            TempInBuffer = 0;
            TempOutBuffer = 0;

            // Index of the last block. For InSize 24 this is 24/8−1 = 2, so blocks 0, 1 and 2 run.
            // For InSize 0 the unsigned 0−1 wraps and the unchecked cast yields −1, so the loop
            // body never runs and OutSize becomes 0.
            int _stop1 = unchecked((int)((InSize / 8) - 1));
            for (I = 0; I <= _stop1; I += 1)
            {
                // Each block is processed independently with the same subkeys, so identical input
                // blocks give identical output blocks.
                SBUtils.__Global.Move(InBuffer, TempInBuffer, InData, 0, 8);
                // Encrypt16 reads the schedule that InitializeEncryptionECB stored in
                // Context.ExpandedKey; a context that was never initialized has no valid schedule
                // here.
                Encrypt16(OutData, InData, ref Context.ExpandedKey);
                SBUtils.__Global.Move(OutData, 0, OutBuffer, TempOutBuffer, 8);
                TempInBuffer += 8;
                TempOutBuffer += 8;
            }

            // On success OutSize is overwritten with the number of bytes written, which always
            // equals InSize.
            OutSize = InSize;

        }

        /// <summary>
        /// Decrypts a block of data using CAST128 in ECB mode.
        /// </summary>
        /// <param name="Context">CAST128 context.</param>
        /// <param name="InBuffer">Input buffer.</param>
        /// <param name="InSize">Input buffer size.</param>
        /// <param name="OutBuffer">Output buffer.</param>
        /// <param name="OutSize">Output buffer size.</param>
        public static void DecryptECB(ref TCAST128Context Context, byte[] InBuffer, uint InSize, ref byte[] OutBuffer, ref uint OutSize)
        {
            byte[] InData = new byte[8];
            byte[] OutData = new byte[8];

            int TempInBuffer;
            int TempOutBuffer;
            int I;

            if ((InSize % 8) != 0)
            {
                throw (new Exception("Invalid input size"));
            }

            if (OutSize < InSize)
            {
                throw (new Exception("Output buffer size too small"));
            }

            TempInBuffer = 0;
            TempOutBuffer = 0;

            // Same block count arithmetic as EncryptECB; a zero-length input leaves the loop
            // empty.
            int _stop1 = unchecked((int)((InSize / 8) - 1));
            for (I = 0; I <= _stop1; I += 1)
            {
                SBUtils.__Global.Move(InBuffer, TempInBuffer, InData, 0, 8);
                // Decrypt16 applies the rounds with subkey indices counting down from 15/31,
                // undoing Encrypt16 with the same schedule.
                Decrypt16(OutData, InData, ref Context.ExpandedKey);
                SBUtils.__Global.Move(OutData, 0, OutBuffer, TempOutBuffer, 8);
                TempInBuffer += 8;
                TempOutBuffer += 8;
            }

            // Reports the bytes produced, equal to InSize.
            OutSize = InSize;

        }

        /// <summary>
        /// Encrypts a block of data using CAST128 in CBC mode.
        /// </summary>
        /// <param name="Context">CAST128 context.</param>
        /// <param name="InBuffer">Input buffer.</param>
        /// <param name="InSize">Input buffer size.</param>
        /// <param name="OutBuffer">Output buffer.</param>
        /// <param name="OutSize">Output buffer size.</param>
        public static void EncryptCBC(ref TCAST128Context Context, byte[] InBuffer, uint InSize, ref byte[] OutBuffer, ref uint OutSize)
        {
            byte[] InData = new byte[8];
            byte[] OutData = new byte[8];

            int TempInBuffer;
            int TempOutBuffer;
            int I;

            // CBC likewise accepts only whole 8-byte blocks and pads nothing.
            if ((InSize % 8) != 0)
            {
                throw (new Exception("Invalid input size"));
            }

            if (OutSize < InSize)
            {
                throw (new Exception("Output buffer size too small"));
            }

            TempInBuffer = 0;
            TempOutBuffer = 0;

            // Block count from InSize, with the same empty-input behaviour as ECB.
            int _stop1 = unchecked((int)((InSize / 8) - 1));
            for (I = 0; I <= _stop1; I += 1)
            {
                // The plaintext block is taken from InBuffer at the running offset, which advances
                // by 8 per iteration.
                SBUtils.__Global.Move(InBuffer, TempInBuffer, InData, 0, 8);
                SBUtils.__Global.Move(OutBuffer, TempOutBuffer, OutData, 0, 8);
                // EncryptBlockCBC XORs the block with Context.Vector and then stores the
                // ciphertext back into Context.Vector, so chaining continues into the next block
                // and into the next call on the same context.
                EncryptBlockCBC(ref Context, InData, OutData);
                SBUtils.__Global.Move(OutData, 0, OutBuffer, TempOutBuffer, 8);
                TempInBuffer += 8;
                TempOutBuffer += 8;
            }

            // Reports the bytes produced, equal to InSize.
            OutSize = InSize;

        }

        /// <summary>
        /// Decrypts a block of data using CAST128 in CBC mode.
        /// </summary>
        /// <param name="Context">CAST128 context.</param>
        /// <param name="InBuffer">Input buffer.</param>
        /// <param name="InSize">Input buffer size.</param>
        /// <param name="OutBuffer">Output buffer.</param>
        /// <param name="OutSize">Output buffer size.</param>
        public static void DecryptCBC(ref TCAST128Context Context, byte[] InBuffer, uint InSize, ref byte[] OutBuffer, ref uint OutSize)
        {
            byte[] InData = new byte[8];
            byte[] OutData = new byte[8];

            int TempInBuffer;
            int TempOutBuffer;
            int I;

            // Decryption also rejects partial blocks before touching any output.
            if ((InSize % 8) != 0)
            {
                throw (new Exception("Invalid input size"));
            }

            if (OutSize < InSize)
            {
                throw (new Exception("Output buffer size too small"));
            }

            TempInBuffer = 0;
            TempOutBuffer = 0;

            // Block count from InSize, as in the other modes.
            int _stop1 = unchecked((int)((InSize / 8) - 1));
            for (I = 0; I <= _stop1; I += 1)
            {
                SBUtils.__Global.Move(InBuffer, TempInBuffer, InData, 0, 8);
                SBUtils.__Global.Move(OutBuffer, TempOutBuffer, OutData, 0, 8);
                // DecryptBlockCBC decrypts the block, XORs it with the previous ciphertext held in
                // Context.Vector, then saves this ciphertext block as the next Vector.
                DecryptBlockCBC(ref Context, InData, OutData);
                SBUtils.__Global.Move(OutData, 0, OutBuffer, TempOutBuffer, 8);
                TempInBuffer += 8;
                TempOutBuffer += 8;
            }

            // Reports the bytes produced, equal to InSize.
            OutSize = InSize;

        }

        /// <summary>
        /// Initializes CAST128 context for encryption (Cipher Feedback) mode with a parameter of 8 bit.
        /// </summary>
        /// <param name="Context">CAST128 context.</param>
        /// <param name="Key">Encryption key.</param>
        /// <param name="IV">Initialization vector.</param>
        public static bool InitializeEncryptionCFB8(ref TCAST128Context Context, byte[] Key, byte[] IV)
        {
            // Holds the encrypted IV before it is placed in Context.Vector.
            byte[] OutData;
            bool Result = true;

            // InitializeEncryptionCBC repeats this correction, so the call is redundant but
            // harmless.
            CorrectCAST128Context(ref Context);
            // Reuses the CBC setup to expand the key and load IV into Context.Vector; the next
            // lines then overwrite Vector with keystream.
            InitializeEncryptionCBC(ref Context, Key, IV);
            OutData = new byte[8];
            // Encrypts the IV argument itself, not Context.Vector, yielding the first 8 keystream
            // bytes.
            Encrypt16(OutData, IV, ref Context.ExpandedKey);
            // From here on Context.Vector is a shift register whose front byte is the next
            // keystream byte.
            SBUtils.__Global.Move(OutData, 0, Context.Vector, 0, 8);
            // BytesLeft counts the keystream bytes still unused in Vector; EncryptCFB8 refreshes
            // Vector once this reaches 0.
            Context.BytesLeft = 8;
            // Initialization has no failure path that returns false; the result is always true,
            // and bad input surfaces as an exception instead.
            return Result;

        }

        /// <summary>
        /// Initializes CAST128 context for decryption using the (Cipher Feedback) mode with a parameter of 8 bit.
        /// </summary>
        /// <param name="Context">CAST128 context.</param>
        /// <param name="Key">Decryption key.</param>
        /// <param name="IV">Initialization vector.</param>
        public static bool InitializeDecryptionCFB8(ref TCAST128Context Context, byte[] Key, byte[] IV)
        {
            bool Result = true;

            CorrectCAST128Context(ref Context);
            // Sets up the key schedule and context arrays the same way as for encryption, since
            // CFB only ever runs the cipher forward.
            InitializeDecryptionCBC(ref Context, Key, IV);
            // Writes straight into Context.Vector. This is valid even if IV were that same array,
            // because Encrypt16 reads all 8 input bytes into L and R before it writes any output.
            Encrypt16(Context.Vector, IV, ref Context.ExpandedKey);
            // Starts the decryption keystream with all 8 bytes available, matching
            // InitializeEncryptionCFB8 so both sides stay in step.
            Context.BytesLeft = 8;
            // Always true, as in the encryption setup.
            return Result;

        }

        /// <summary>
        /// Encrypts a block of data using CAST128 in 8-bit CFB mode.
        /// </summary>
        /// <param name="Context">CAST128 context.</param>
        /// <param name="InBuffer">Input buffer.</param>
        /// <param name="OutBuffer">Output buffer.</param>
        /// <param name="OutSize">Output buffer size.</param>
        public static bool EncryptCFB8(ref TCAST128Context Context, byte[] InBuffer, ref byte[] OutBuffer, ref uint OutSize)
        {
            uint I;
            int J;
            uint BufferSize;

            byte[] TempBuffer = new byte[8];

            // The whole of InBuffer is processed, with no separate length argument; a null
            // InBuffer counts as 0 bytes and the call succeeds with OutSize 0.
            BufferSize = (uint)(InBuffer != null ? InBuffer.Length : 0);

            // When the caller's capacity is too small, nothing is written and no state changes;
            // OutSize is zeroed and false returned, so the same data can be retried.
            if (OutSize < BufferSize)
            {
                OutSize = 0;
                return false;
            }

            bool Result = true;
            I = 0;
            while (I < BufferSize)
            {
                // Vector[0] is always the next unused keystream byte, XORed with the plaintext
                // byte.
                OutBuffer[((int)(I))] = (byte)(InBuffer[((int)(I))] ^ Context.Vector[0]);

                int _stop2 = 6;
                // Shifts Vector left one byte: J runs 0..6 copying Vector[J+1] into Vector[J], so
                // the next keystream byte moves to the front.
                for (J = 0; J <= _stop2; J += 1)
                {
                    Context.Vector[J] = Context.Vector[J + 1];
                }

                // The ciphertext byte just produced is pushed in at the back. After 8 bytes Vector
                // holds exactly the last 8 ciphertext bytes, the block that the refresh below
                // encrypts.
                Context.Vector[7] = OutBuffer[((int)(I))];
                // BytesLeft lives in the context, so a run split across several calls picks up
                // where the last call stopped, for example 3 bytes, then 5, then a refresh.
                Context.BytesLeft -= 1;
                if (Context.BytesLeft == 0)
                {
                    // With all 8 keystream bytes used, the register of the last 8 ciphertext bytes
                    // is encrypted into TempBuffer and copied back as the next 8 keystream bytes.
                    Encrypt16(TempBuffer, Context.Vector, ref Context.ExpandedKey);
                    Buffer.BlockCopy(TempBuffer, 0, Context.Vector, 0, 8);
                    Context.BytesLeft = 8;
                }

                I += 1;
            }

            // Reports the bytes written, one output byte per input byte.
            OutSize = BufferSize;
            return Result;
        }

        /// <summary>
        /// Decrypts a block of data using CAST128 in 8-bit CFB mode.
        /// </summary>
        /// <param name="Context">CAST128 context.</param>
        /// <param name="InBuffer">Input buffer.</param>
        /// <param name="OutBuffer">Output buffer.</param>
        /// <param name="OutSize">Output buffer size.</param>
        public static bool DecryptCFB8(ref TCAST128Context Context, byte[] InBuffer, ref byte[] OutBuffer, ref uint OutSize)
        {
            uint I;
            int J;
            uint BufferSize;

            byte[] TempBuffer = new byte[8];

            // A null InBuffer counts as zero bytes, so the call returns true and writes nothing.
            BufferSize = (uint)(InBuffer != null ? InBuffer.Length : 0);

            // Same all-or-nothing capacity check as EncryptCFB8: OutSize becomes 0, false is
            // returned and the context is untouched.
            if (OutSize < BufferSize)
            {
                OutSize = 0;
                return false;
            }

            bool Result = true;
            I = 0;
            while (I < BufferSize)
            {
                // The ciphertext byte is saved before OutBuffer is written, so the feedback below
                // still sees ciphertext when OutBuffer and InBuffer are the same array.
                byte CipherByte = InBuffer[((int)(I))];
                // XOR with the same keystream byte the encryptor used at this position recovers
                // the plaintext.
                OutBuffer[((int)(I))] = (byte)(CipherByte ^ Context.Vector[0]);

                int _stop2 = 6;
                for (J = 0; J <= _stop2; J += 1)
                {
                    Context.Vector[J] = Context.Vector[J + 1];
                }

                // Decryption feeds back the ciphertext it received, the same bytes the encryptor
                // fed back, which keeps both registers identical.
                Context.Vector[7] = CipherByte;
                Context.BytesLeft -= 1;
                if (Context.BytesLeft == 0)
                {
                    // The refresh runs the cipher forward (Encrypt16), exactly as on the
                    // encryption side, so CFB decryption never calls Decrypt16.
                    Encrypt16(TempBuffer, Context.Vector, ref Context.ExpandedKey);
                    Buffer.BlockCopy(TempBuffer, 0, Context.Vector, 0, 8);
                    Context.BytesLeft = 8;
                }

                I += 1;
            }

            // Reports the bytes written, equal to the input length.
            OutSize = BufferSize;
            return Result;
        }

        /// <summary>
        /// No data is held back between calls, so finishing needs no work and always reports
        /// success.
        /// </summary>
        public static bool FinalizeEncryptionCFB8(ref TCAST128Context Context)
        {
            return true;
        }

        /// <summary>
        /// Like FinalizeEncryptionCFB8, there is nothing to flush and the method always returns
        /// true.
        /// </summary>
        public static bool FinalizeDecryptionCFB8(ref TCAST128Context Context)
        {
            return true;
        }

        /// <summary>
        /// Expands the 128-bit key into the round subkeys.
        /// </summary>
        /// <param name="Key">Key for expanding.</param>
        public static void ExpandKey(byte[] Key, out uint[] ExpandedKey)
        {
            // Working state of the schedule: entries 0–3 hold the key words and later values
            // derived from them, and entries 4–7 hold the values derived back from 0–3; ll indices
            // 0–15 address bytes of entries 0–3 and indices 16–31 address bytes of entries 4–7.
            uint[] TempKey = new uint[8];

            // Always a new array, so the caller's previous array is never written through.
            ExpandedKey = new uint[TCAST128ExpandedKeyLength];

            // Packs Key bytes big-endian, four per word: Key 01 02 03 04 gives 0x01020304. Exactly
            // Key[0..15] are read, so bytes past 16 are ignored and a shorter key throws
            // IndexOutOfRangeException.
            TempKey[0] = (uint)((Key[0] << 24) | (Key[1] << 16) | (Key[2] << 8) | Key[3]);
            TempKey[1] = (uint)((Key[4] << 24) | (Key[5] << 16) | (Key[6] << 8) | Key[7]);
            TempKey[2] = (uint)((Key[8] << 24) | (Key[9] << 16) | (Key[10] << 8) | Key[11]);
            TempKey[3] = (uint)((Key[12] << 24) | (Key[13] << 16) | (Key[14] << 8) | Key[15]);
            // Each TempKey[4..7] line reads bytes through ll that may come from entries already
            // updated on earlier lines. For example, TempKey[5] uses indices 16–19, which is the
            // new TempKey[4], so the four lines must stay in this order.
            TempKey[4] = TempKey[0] ^ S5[ll(13, TempKey)] ^ S6[ll(15, TempKey)] ^ S7[ll(12, TempKey)] ^ S8[ll(14, TempKey)] ^ S7[ll(8, TempKey)];
            TempKey[5] = TempKey[2] ^ S5[ll(16, TempKey)] ^ S6[ll(18, TempKey)] ^ S7[ll(17, TempKey)] ^ S8[ll(19, TempKey)] ^ S8[ll(10, TempKey)];
            TempKey[6] = TempKey[3] ^ S5[ll(23, TempKey)] ^ S6[ll(22, TempKey)] ^ S7[ll(21, TempKey)] ^ S8[ll(20, TempKey)] ^ S5[ll(9, TempKey)];
            TempKey[7] = TempKey[1] ^ S5[ll(26, TempKey)] ^ S6[ll(25, TempKey)] ^ S7[ll(27, TempKey)] ^ S8[ll(24, TempKey)] ^ S6[ll(11, TempKey)];
            // The first four masking subkeys come from bytes of TempKey[4..7] (indices 16–31)
            // through S5–S8, and are used unmasked as full 32-bit values.
            ExpandedKey[0] = S5[ll(24, TempKey)] ^ S6[ll(25, TempKey)] ^ S7[ll(23, TempKey)] ^ S8[ll(22, TempKey)] ^ S5[ll(18, TempKey)];
            ExpandedKey[1] = S5[ll(26, TempKey)] ^ S6[ll(27, TempKey)] ^ S7[ll(21, TempKey)] ^ S8[ll(20, TempKey)] ^ S6[ll(22, TempKey)];
            ExpandedKey[2] = S5[ll(28, TempKey)] ^ S6[ll(29, TempKey)] ^ S7[ll(19, TempKey)] ^ S8[ll(18, TempKey)] ^ S7[ll(25, TempKey)];
            ExpandedKey[3] = S5[ll(30, TempKey)] ^ S6[ll(31, TempKey)] ^ S7[ll(17, TempKey)] ^ S8[ll(16, TempKey)] ^ S8[ll(28, TempKey)];
            // Derives TempKey[0..3] back from TempKey[4..7]. Again each line reads entries updated
            // just before it; TempKey[1] uses indices 0–3, the new TempKey[0].
            TempKey[0] = TempKey[6] ^ S5[ll(21, TempKey)] ^ S6[ll(23, TempKey)] ^ S7[ll(20, TempKey)] ^ S8[ll(22, TempKey)] ^ S7[ll(16, TempKey)];
            TempKey[1] = TempKey[4] ^ S5[ll(0, TempKey)] ^ S6[ll(2, TempKey)] ^ S7[ll(1, TempKey)] ^ S8[ll(3, TempKey)] ^ S8[ll(18, TempKey)];
            TempKey[2] = TempKey[5] ^ S5[ll(7, TempKey)] ^ S6[ll(6, TempKey)] ^ S7[ll(5, TempKey)] ^ S8[ll(4, TempKey)] ^ S5[ll(17, TempKey)];
            TempKey[3] = TempKey[7] ^ S5[ll(10, TempKey)] ^ S6[ll(9, TempKey)] ^ S7[ll(11, TempKey)] ^ S8[ll(8, TempKey)] ^ S6[ll(19, TempKey)];
            // Masking subkeys 4–7 come from bytes of the refreshed TempKey[0..3].
            ExpandedKey[4] = S5[ll(3, TempKey)] ^ S6[ll(2, TempKey)] ^ S7[ll(12, TempKey)] ^ S8[ll(13, TempKey)] ^ S5[ll(8, TempKey)];
            ExpandedKey[5] = S5[ll(1, TempKey)] ^ S6[ll(0, TempKey)] ^ S7[ll(14, TempKey)] ^ S8[ll(15, TempKey)] ^ S6[ll(13, TempKey)];
            ExpandedKey[6] = S5[ll(7, TempKey)] ^ S6[ll(6, TempKey)] ^ S7[ll(8, TempKey)] ^ S8[ll(9, TempKey)] ^ S7[ll(3, TempKey)];
            ExpandedKey[7] = S5[ll(5, TempKey)] ^ S6[ll(4, TempKey)] ^ S7[ll(10, TempKey)] ^ S8[ll(11, TempKey)] ^ S8[ll(7, TempKey)];
            // The same update of TempKey[4..7] as before runs again on the new words, so each
            // round of updates drives the next group of four subkeys.
            TempKey[4] = TempKey[0] ^ S5[ll(13, TempKey)] ^ S6[ll(15, TempKey)] ^ S7[ll(12, TempKey)] ^ S8[ll(14, TempKey)] ^ S7[ll(8, TempKey)];
            TempKey[5] = TempKey[2] ^ S5[ll(16, TempKey)] ^ S6[ll(18, TempKey)] ^ S7[ll(17, TempKey)] ^ S8[ll(19, TempKey)] ^ S8[ll(10, TempKey)];
            TempKey[6] = TempKey[3] ^ S5[ll(23, TempKey)] ^ S6[ll(22, TempKey)] ^ S7[ll(21, TempKey)] ^ S8[ll(20, TempKey)] ^ S5[ll(9, TempKey)];
            TempKey[7] = TempKey[1] ^ S5[ll(26, TempKey)] ^ S6[ll(25, TempKey)] ^ S7[ll(27, TempKey)] ^ S8[ll(24, TempKey)] ^ S6[ll(11, TempKey)];
            // Masking subkeys 8–11 use a byte selection different from subkeys 0–3 even though the
            // preceding update is the same.
            ExpandedKey[8] = S5[ll(19, TempKey)] ^ S6[ll(18, TempKey)] ^ S7[ll(28, TempKey)] ^ S8[ll(29, TempKey)] ^ S5[ll(25, TempKey)];
            ExpandedKey[9] = S5[ll(17, TempKey)] ^ S6[ll(16, TempKey)] ^ S7[ll(30, TempKey)] ^ S8[ll(31, TempKey)] ^ S6[ll(28, TempKey)];
            ExpandedKey[10] = S5[ll(23, TempKey)] ^ S6[ll(22, TempKey)] ^ S7[ll(24, TempKey)] ^ S8[ll(25, TempKey)] ^ S7[ll(18, TempKey)];
            ExpandedKey[11] = S5[ll(21, TempKey)] ^ S6[ll(20, TempKey)] ^ S7[ll(26, TempKey)] ^ S8[ll(27, TempKey)] ^ S8[ll(22, TempKey)];
            // Second refresh of TempKey[0..3], identical in form to the first.
            TempKey[0] = TempKey[6] ^ S5[ll(21, TempKey)] ^ S6[ll(23, TempKey)] ^ S7[ll(20, TempKey)] ^ S8[ll(22, TempKey)] ^ S7[ll(16, TempKey)];
            TempKey[1] = TempKey[4] ^ S5[ll(0, TempKey)] ^ S6[ll(2, TempKey)] ^ S7[ll(1, TempKey)] ^ S8[ll(3, TempKey)] ^ S8[ll(18, TempKey)];
            TempKey[2] = TempKey[5] ^ S5[ll(7, TempKey)] ^ S6[ll(6, TempKey)] ^ S7[ll(5, TempKey)] ^ S8[ll(4, TempKey)] ^ S5[ll(17, TempKey)];
            TempKey[3] = TempKey[7] ^ S5[ll(10, TempKey)] ^ S6[ll(9, TempKey)] ^ S7[ll(11, TempKey)] ^ S8[ll(8, TempKey)] ^ S6[ll(19, TempKey)];
            // Masking subkeys 12–15, the last of the 16 used as Km in the round functions.
            ExpandedKey[12] = S5[ll(8, TempKey)] ^ S6[ll(9, TempKey)] ^ S7[ll(7, TempKey)] ^ S8[ll(6, TempKey)] ^ S5[ll(3, TempKey)];
            ExpandedKey[13] = S5[ll(10, TempKey)] ^ S6[ll(11, TempKey)] ^ S7[ll(5, TempKey)] ^ S8[ll(4, TempKey)] ^ S6[ll(7, TempKey)];
            ExpandedKey[14] = S5[ll(12, TempKey)] ^ S6[ll(13, TempKey)] ^ S7[ll(3, TempKey)] ^ S8[ll(2, TempKey)] ^ S7[ll(8, TempKey)];
            ExpandedKey[15] = S5[ll(14, TempKey)] ^ S6[ll(15, TempKey)] ^ S7[ll(1, TempKey)] ^ S8[ll(0, TempKey)] ^ S8[ll(13, TempKey)];
            // Continues the same alternating update, now feeding the rotation subkeys.
            TempKey[4] = TempKey[0] ^ S5[ll(13, TempKey)] ^ S6[ll(15, TempKey)] ^ S7[ll(12, TempKey)] ^ S8[ll(14, TempKey)] ^ S7[ll(8, TempKey)];
            TempKey[5] = TempKey[2] ^ S5[ll(16, TempKey)] ^ S6[ll(18, TempKey)] ^ S7[ll(17, TempKey)] ^ S8[ll(19, TempKey)] ^ S8[ll(10, TempKey)];
            TempKey[6] = TempKey[3] ^ S5[ll(23, TempKey)] ^ S6[ll(22, TempKey)] ^ S7[ll(21, TempKey)] ^ S8[ll(20, TempKey)] ^ S5[ll(9, TempKey)];
            TempKey[7] = TempKey[1] ^ S5[ll(26, TempKey)] ^ S6[ll(25, TempKey)] ^ S7[ll(27, TempKey)] ^ S8[ll(24, TempKey)] ^ S6[ll(11, TempKey)];
            // From entry 16 on, each value is masked with 0x1F, keeping it in 0–31 so the round
            // functions can use it directly as a rotate count: a raw value ending in binary 100101
            // gives 5.
            ExpandedKey[16] = (S5[ll(24, TempKey)] ^ S6[ll(25, TempKey)] ^ S7[ll(23, TempKey)] ^ S8[ll(22, TempKey)] ^ S5[ll(18, TempKey)]) & 0x1F;
            ExpandedKey[17] = (S5[ll(26, TempKey)] ^ S6[ll(27, TempKey)] ^ S7[ll(21, TempKey)] ^ S8[ll(20, TempKey)] ^ S6[ll(22, TempKey)]) & 0x1F;
            ExpandedKey[18] = (S5[ll(28, TempKey)] ^ S6[ll(29, TempKey)] ^ S7[ll(19, TempKey)] ^ S8[ll(18, TempKey)] ^ S7[ll(25, TempKey)]) & 0x1F;
            ExpandedKey[19] = (S5[ll(30, TempKey)] ^ S6[ll(31, TempKey)] ^ S7[ll(17, TempKey)] ^ S8[ll(16, TempKey)] ^ S8[ll(28, TempKey)]) & 0x1F;
            // Refresh of TempKey[0..3] before rotation subkeys 20–23.
            TempKey[0] = TempKey[6] ^ S5[ll(21, TempKey)] ^ S6[ll(23, TempKey)] ^ S7[ll(20, TempKey)] ^ S8[ll(22, TempKey)] ^ S7[ll(16, TempKey)];
            TempKey[1] = TempKey[4] ^ S5[ll(0, TempKey)] ^ S6[ll(2, TempKey)] ^ S7[ll(1, TempKey)] ^ S8[ll(3, TempKey)] ^ S8[ll(18, TempKey)];
            TempKey[2] = TempKey[5] ^ S5[ll(7, TempKey)] ^ S6[ll(6, TempKey)] ^ S7[ll(5, TempKey)] ^ S8[ll(4, TempKey)] ^ S5[ll(17, TempKey)];
            TempKey[3] = TempKey[7] ^ S5[ll(10, TempKey)] ^ S6[ll(9, TempKey)] ^ S7[ll(11, TempKey)] ^ S8[ll(8, TempKey)] ^ S6[ll(19, TempKey)];
            // Rotation subkeys 20–23, masked to 0–31 like the others.
            ExpandedKey[20] = (S5[ll(3, TempKey)] ^ S6[ll(2, TempKey)] ^ S7[ll(12, TempKey)] ^ S8[ll(13, TempKey)] ^ S5[ll(8, TempKey)]) & 0x1F;
            ExpandedKey[21] = (S5[ll(1, TempKey)] ^ S6[ll(0, TempKey)] ^ S7[ll(14, TempKey)] ^ S8[ll(15, TempKey)] ^ S6[ll(13, TempKey)]) & 0x1F;
            ExpandedKey[22] = (S5[ll(7, TempKey)] ^ S6[ll(6, TempKey)] ^ S7[ll(8, TempKey)] ^ S8[ll(9, TempKey)] ^ S7[ll(3, TempKey)]) & 0x1F;
            ExpandedKey[23] = (S5[ll(5, TempKey)] ^ S6[ll(4, TempKey)] ^ S7[ll(10, TempKey)] ^ S8[ll(11, TempKey)] ^ S8[ll(7, TempKey)]) & 0x1F;
            // Refresh of TempKey[4..7] before rotation subkeys 24–27.
            TempKey[4] = TempKey[0] ^ S5[ll(13, TempKey)] ^ S6[ll(15, TempKey)] ^ S7[ll(12, TempKey)] ^ S8[ll(14, TempKey)] ^ S7[ll(8, TempKey)];
            TempKey[5] = TempKey[2] ^ S5[ll(16, TempKey)] ^ S6[ll(18, TempKey)] ^ S7[ll(17, TempKey)] ^ S8[ll(19, TempKey)] ^ S8[ll(10, TempKey)];
            TempKey[6] = TempKey[3] ^ S5[ll(23, TempKey)] ^ S6[ll(22, TempKey)] ^ S7[ll(21, TempKey)] ^ S8[ll(20, TempKey)] ^ S5[ll(9, TempKey)];
            TempKey[7] = TempKey[1] ^ S5[ll(26, TempKey)] ^ S6[ll(25, TempKey)] ^ S7[ll(27, TempKey)] ^ S8[ll(24, TempKey)] ^ S6[ll(11, TempKey)];
            // Rotation subkeys 24–27.
            ExpandedKey[24] = (S5[ll(19, TempKey)] ^ S6[ll(18, TempKey)] ^ S7[ll(28, TempKey)] ^ S8[ll(29, TempKey)] ^ S5[ll(25, TempKey)]) & 0x1F;
            ExpandedKey[25] = (S5[ll(17, TempKey)] ^ S6[ll(16, TempKey)] ^ S7[ll(30, TempKey)] ^ S8[ll(31, TempKey)] ^ S6[ll(28, TempKey)]) & 0x1F;
            ExpandedKey[26] = (S5[ll(23, TempKey)] ^ S6[ll(22, TempKey)] ^ S7[ll(24, TempKey)] ^ S8[ll(25, TempKey)] ^ S7[ll(18, TempKey)]) & 0x1F;
            ExpandedKey[27] = (S5[ll(21, TempKey)] ^ S6[ll(20, TempKey)] ^ S7[ll(26, TempKey)] ^ S8[ll(27, TempKey)] ^ S8[ll(22, TempKey)]) & 0x1F;
            // Last refresh of TempKey[0..3], feeding the final four rotation subkeys.
            TempKey[0] = TempKey[6] ^ S5[ll(21, TempKey)] ^ S6[ll(23, TempKey)] ^ S7[ll(20, TempKey)] ^ S8[ll(22, TempKey)] ^ S7[ll(16, TempKey)];
            TempKey[1] = TempKey[4] ^ S5[ll(0, TempKey)] ^ S6[ll(2, TempKey)] ^ S7[ll(1, TempKey)] ^ S8[ll(3, TempKey)] ^ S8[ll(18, TempKey)];
            TempKey[2] = TempKey[5] ^ S5[ll(7, TempKey)] ^ S6[ll(6, TempKey)] ^ S7[ll(5, TempKey)] ^ S8[ll(4, TempKey)] ^ S5[ll(17, TempKey)];
            TempKey[3] = TempKey[7] ^ S5[ll(10, TempKey)] ^ S6[ll(9, TempKey)] ^ S7[ll(11, TempKey)] ^ S8[ll(8, TempKey)] ^ S6[ll(19, TempKey)];
            ExpandedKey[28] = (S5[ll(8, TempKey)] ^ S6[ll(9, TempKey)] ^ S7[ll(7, TempKey)] ^ S8[ll(6, TempKey)] ^ S5[ll(3, TempKey)]) & 0x1F;
            ExpandedKey[29] = (S5[ll(10, TempKey)] ^ S6[ll(11, TempKey)] ^ S7[ll(5, TempKey)] ^ S8[ll(4, TempKey)] ^ S6[ll(7, TempKey)]) & 0x1F;
            ExpandedKey[30] = (S5[ll(12, TempKey)] ^ S6[ll(13, TempKey)] ^ S7[ll(3, TempKey)] ^ S8[ll(2, TempKey)] ^ S7[ll(8, TempKey)]) & 0x1F;
            // Entry 31 is the rotation subkey of round 16. Entry k and entry k+16 together form
            // the subkey pair of round k+1.
            ExpandedKey[31] = (S5[ll(14, TempKey)] ^ S6[ll(15, TempKey)] ^ S7[ll(1, TempKey)] ^ S8[ll(0, TempKey)] ^ S8[ll(13, TempKey)]) & 0x1F;
        }

        /// <summary>
        /// Encrypts a block of 8 bytes using CAST128.
        /// </summary>
        /// <param name="Output">Buffer for ciphertext block.</param>
        /// <param name="Input">Plaintext block.</param>
        public static void Encrypt16(byte[] Output, byte[] Input, ref uint[] ExpandedKey)
        {
            uint L;
            uint R;
            uint Temp;
            uint KR = 0;

            int KLIndex;
            int KRIndex;
            // Splits the block into two big-endian halves: input bytes 01 02 03 04 05 06 07 08
            // give L = 0x01020304 and R = 0x05060708.
            L = (uint)((Input[0] << 24) | (Input[1] << 16) | (Input[2] << 8) | Input[3]);
            R = (uint)((Input[4] << 24) | (Input[5] << 16) | (Input[6] << 8) | Input[7]);
            // KLIndex points at the masking subkey and KRIndex at the rotation subkey of the
            // current round; both advance by one per round, ending at 15 and 31.
            KLIndex = 0;
            KRIndex = 16;
            /* Round 1 */
            Temp = R;
            // Each round computes f(R) into KR, replaces R with L XOR f(R) and moves the old R
            // into L; Temp keeps the old R because R is overwritten first.
            CAST128Type1(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 2 */
            Temp = R;
            // Round 2 uses the XOR-first round function; the types cycle 1, 2, 3 so that round n
            // uses type ((n−1) mod 3)+1.
            CAST128Type2(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 3 */
            Temp = R;
            // Round 3 uses the subtract-first round function, completing the first cycle of three.
            CAST128Type3(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 4 */
            Temp = R;
            // The cycle starts again with type 1 for round 4.
            CAST128Type1(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 5 */
            Temp = R;
            CAST128Type2(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 6 */
            Temp = R;
            CAST128Type3(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 7 */
            Temp = R;
            CAST128Type1(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 8 */
            Temp = R;
            CAST128Type2(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 9 */
            Temp = R;
            CAST128Type3(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 10 */
            Temp = R;
            CAST128Type1(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 11 */
            Temp = R;
            CAST128Type2(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 12 */
            Temp = R;
            CAST128Type3(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 13 */
            Temp = R;
            CAST128Type1(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 14 */
            Temp = R;
            CAST128Type2(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 15 */
            Temp = R;
            CAST128Type3(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 16 */
            Temp = R;
            // Round 16 is type 1 because (16−1) mod 3 = 0, and no index increment follows since no
            // round remains.
            CAST128Type1(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            // R is written before L, which undoes the swap done by the last round; without this
            // Decrypt16 could not mirror the rounds exactly.
            Output[0] = (byte)((R >> 24) & 0xFF);
            Output[1] = (byte)((R >> 16) & 0xFF);
            Output[2] = (byte)((R >> 8) & 0xFF);
            Output[3] = (byte)((R) & 0xFF);
            Output[4] = (byte)((L >> 24) & 0xFF);
            Output[5] = (byte)((L >> 16) & 0xFF);
            Output[6] = (byte)((L >> 8) & 0xFF);
            Output[7] = (byte)((L) & 0xFF);
        }

        /// <summary>
        /// Decrypts a block of 8 bytes using CAST128.
        /// </summary>
        /// <param name="Output">Buffer for plaintext data block.</param>
        /// <param name="Input">Ciphertext.</param>
        public static void Decrypt16(byte[] Output, byte[] Input, ref uint[] ExpandedKey)
        {
            uint L;
            uint R;
            uint Temp;
            uint KR = 0;

            int KLIndex;
            int KRIndex;
            // Same big-endian split as Encrypt16, applied to a ciphertext block.
            L = (uint)((Input[0] << 24) | (Input[1] << 16) | (Input[2] << 8) | Input[3]);
            R = (uint)((Input[4] << 24) | (Input[5] << 16) | (Input[6] << 8) | Input[7]);
            // Decryption starts from the last round's subkey pair (15, 31) and counts down to (0,
            // 16).
            KLIndex = 15;
            KRIndex = 31;
            /* Round 16 */
            Temp = R;
            // Feeding the ciphertext through the same round step with reversed subkeys undoes
            // encryption, because each round only XORs f(R) into the other half and f does not
            // need to be inverted.
            CAST128Type1(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 15 */
            Temp = R;
            // The round function types run in reverse, 1, 3, 2, 1, …, so each round uses the same
            // type it had during encryption.
            CAST128Type3(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 14 */
            Temp = R;
            CAST128Type2(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 13 */
            Temp = R;
            CAST128Type1(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 12 */
            Temp = R;
            CAST128Type3(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 11 */
            Temp = R;
            CAST128Type2(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 10 */
            Temp = R;
            CAST128Type1(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 9 */
            Temp = R;
            CAST128Type3(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 8 */
            Temp = R;
            CAST128Type2(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 7 */
            Temp = R;
            CAST128Type1(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 6 */
            Temp = R;
            CAST128Type3(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 5 */
            Temp = R;
            CAST128Type2(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 4 */
            Temp = R;
            CAST128Type1(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 3 */
            Temp = R;
            CAST128Type3(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 2 */
            Temp = R;
            CAST128Type2(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 1 */
            Temp = R;
            // The final step here mirrors encryption's round 1, with indices 0 and 16; no
            // decrement follows.
            CAST128Type1(ref KR, R, ExpandedKey[KLIndex], ExpandedKey[KRIndex]);
            R = L ^ KR;
            L = Temp;
            // Writing R first again cancels the last swap, returning the plaintext in its original
            // byte order.
            Output[0] = (byte)((R >> 24) & 0xFF);
            Output[1] = (byte)((R >> 16) & 0xFF);
            Output[2] = (byte)((R >> 8) & 0xFF);
            Output[3] = (byte)((R) & 0xFF);
            Output[4] = (byte)((L >> 24) & 0xFF);
            Output[5] = (byte)((L >> 16) & 0xFF);
            Output[6] = (byte)((L >> 8) & 0xFF);
            Output[7] = (byte)((L) & 0xFF);
        }

        /// <summary>
        /// Offset-based variant of Encrypt16: it reads 8 bytes from Input at InIndex and writes 8
        /// bytes to Output at OutIndex, which lets callers work inside larger buffers without
        /// copying. Both ranges must lie within their arrays or an IndexOutOfRangeException
        /// results.
        /// </summary>
        public static void Encrypt16(ref byte[] Output, int OutIndex, byte[] Input, int InIndex, ref uint[] ExpandedKey)
        {
            uint L;
            uint R;
            uint Temp;
            uint KR = 0;

            uint KLIndex;
            uint KRIndex;
            // The block is read at InIndex..InIndex+7 in the same big-endian order as the
            // array-only overload, so both overloads give identical results.
            L = (uint)((Input[InIndex] << 24) | (Input[InIndex + 1] << 16) | (Input[InIndex + 2] << 8) | Input[InIndex + 3]);
            R = (uint)((Input[InIndex + 4] << 24) | (Input[InIndex + 5] << 16) | (Input[InIndex + 6] << 8) | Input[InIndex + 7]);
            // The indices are uint here but only ever take the values 0–31, so the int casts below
            // never change them.
            KLIndex = 0;
            KRIndex = 16;
            /* Round 1 */
            Temp = R;
            CAST128Type1(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 2 */
            Temp = R;
            CAST128Type2(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 3 */
            Temp = R;
            CAST128Type3(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 4 */
            Temp = R;
            CAST128Type1(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 5 */
            Temp = R;
            CAST128Type2(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 6 */
            Temp = R;
            CAST128Type3(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 7 */
            Temp = R;
            CAST128Type1(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 8 */
            Temp = R;
            CAST128Type2(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 9 */
            Temp = R;
            CAST128Type3(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 10 */
            Temp = R;
            CAST128Type1(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 11 */
            Temp = R;
            CAST128Type2(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 12 */
            Temp = R;
            CAST128Type3(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 13 */
            Temp = R;
            CAST128Type1(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 14 */
            Temp = R;
            CAST128Type2(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 15 */
            Temp = R;
            CAST128Type3(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex += 1;
            KRIndex += 1;
            /* Round 16 */
            Temp = R;
            // Last round, type 1 again, with indices 15 and 31.
            CAST128Type1(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            // Output is passed by ref but never reassigned; only its bytes OutIndex..OutIndex+7
            // change, R half first.
            Output[OutIndex] = (byte)(((R >> 24) & 0xFF));
            Output[OutIndex + 1] = (byte)(((R >> 16) & 0xFF));
            Output[OutIndex + 2] = (byte)(((R >> 8) & 0xFF));
            Output[OutIndex + 3] = (byte)(((R) & 0xFF));
            Output[OutIndex + 4] = (byte)(((L >> 24) & 0xFF));
            Output[OutIndex + 5] = (byte)(((L >> 16) & 0xFF));
            Output[OutIndex + 6] = (byte)(((L >> 8) & 0xFF));
            Output[OutIndex + 7] = (byte)(((L) & 0xFF));
        }

        /// <summary>
        /// Offset-based variant of Decrypt16, reading from Input at InIndex and writing to Output
        /// at OutIndex.
        /// </summary>
        public static void Decrypt16(ref byte[] Output, int OutIndex, byte[] Input, int InIndex, ref uint[] ExpandedKey)
        {
            uint L;
            uint R;
            uint Temp;
            uint KR = 0;

            uint KLIndex;
            uint KRIndex;
            // Same big-endian split as the other block routines.
            L = (uint)((Input[InIndex] << 24) | (Input[InIndex + 1] << 16) | (Input[InIndex + 2] << 8) | Input[InIndex + 3]);
            R = (uint)((Input[InIndex + 4] << 24) | (Input[InIndex + 5] << 16) | (Input[InIndex + 6] << 8) | Input[InIndex + 7]);
            // Starts from the last round's subkey pair, exactly as Decrypt16 does.
            KLIndex = 15;
            KRIndex = 31;
            /* Round 16 */
            Temp = R;
            CAST128Type1(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            // These unsigned counters never wrap below zero, because the last decrement happens
            // before round 1 and round 1 is followed by none.
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 15 */
            Temp = R;
            CAST128Type3(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 14 */
            Temp = R;
            CAST128Type2(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 13 */
            Temp = R;
            CAST128Type1(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 12 */
            Temp = R;
            CAST128Type3(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 11 */
            Temp = R;
            CAST128Type2(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 10 */
            Temp = R;
            CAST128Type1(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 9 */
            Temp = R;
            CAST128Type3(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 8 */
            Temp = R;
            CAST128Type2(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 7 */
            Temp = R;
            CAST128Type1(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 6 */
            Temp = R;
            CAST128Type3(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 5 */
            Temp = R;
            CAST128Type2(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 4 */
            Temp = R;
            CAST128Type1(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 3 */
            Temp = R;
            CAST128Type3(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 2 */
            Temp = R;
            CAST128Type2(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            KLIndex -= 1;
            KRIndex -= 1;
            /* Round 1 */
            Temp = R;
            // Final round with subkeys 0 and 16, undoing encryption's first round.
            CAST128Type1(ref KR, R, ExpandedKey[(int)(KLIndex)], ExpandedKey[(int)(KRIndex)]);
            R = (L ^ KR);
            L = Temp;
            // The R half goes to OutIndex first, cancelling the final swap.
            Output[OutIndex + 0] = (byte)(((R >> 24) & 0xFF));
            Output[OutIndex + 1] = (byte)(((R >> 16) & 0xFF));
            Output[OutIndex + 2] = (byte)(((R >> 8) & 0xFF));
            Output[OutIndex + 3] = (byte)(((R) & 0xFF));
            Output[OutIndex + 4] = (byte)(((L >> 24) & 0xFF));
            Output[OutIndex + 5] = (byte)(((L >> 16) & 0xFF));
            Output[OutIndex + 6] = (byte)(((L >> 8) & 0xFF));
            Output[OutIndex + 7] = (byte)(((L) & 0xFF));
        }
        /// <summary>
        /// Normalizes a context before key setup: an ExpandedKey array that is null or not 32
        /// entries long is replaced by a zeroed 32-entry array, and a Vector that is null or not 8
        /// bytes long by a zeroed 8-byte array. Arrays of the right length are kept with their
        /// contents.
        /// </summary>
        internal static void CorrectCAST128Context(ref TCAST128Context Context)
        {
            uint[] TmpExpandedKey = Context.ExpandedKey;
            unchecked
            {
                // A null array counts as length 0, so it is treated like any wrongly sized array
                // and reallocated.
                if ((TmpExpandedKey != null ? TmpExpandedKey.Length : 0) != TCAST128ExpandedKeyLength)
                {
                    Context.ExpandedKey = new uint[TCAST128ExpandedKeyLength];
                }
            }

            byte[] TmpVector = Context.Vector;
            unchecked
            {
                // Vector must be exactly 8 bytes because the CBC and CFB code indexes it 0..7 with
                // no bounds check of its own.
                if ((TmpVector != null ? TmpVector.Length : 0) != 8)
                {
                    Context.Vector = new byte[8];
                }
            }
        }

        /// <summary>
        /// Returns one byte of the big-endian word array Buf, treating it as a flat byte sequence:
        /// word Index/4, byte Index%4 counting from the most significant.
        /// </summary>
        private static byte ll(int Index, uint[] Buf)
        {
            // Index 13 selects Buf[3] shifted right 24−8 = 16 bits, its second-highest byte; Index
            // 0 selects Buf[0] >> 24, its top byte. Any index 0–31 fits the 8-word TempKey.
            return (byte)((Buf[Index / 4] >> (24 - (8 * (Index % 4)))) & 0xFF);
        }

        /// <summary>
        /// Round function of type 1: add the masking subkey Km to the half D, rotate left by Kr,
        /// then combine four S-box lookups indexed by the four bytes of the result. The output goes
        /// into Rc.
        /// </summary>
        internal static void CAST128Type1(ref uint Rc, uint D, uint Km, uint Kr)
        {
            uint I;

            // Addition wraps modulo 2^32 in the default unchecked context, so 0xFFFFFFFF + 2 gives
            // 1.
            I = Km + D;
            // Rotate left by Kr, which ExpandKey keeps in 0–31. For Kr = 3, 0x80000001 becomes
            // 0x00000008 | 0x00000004 = 0x0000000C. For Kr = 0 the right shift by 32 is masked to
            // 0 in C#, so the value is unchanged.
            I = (I << (int)(Kr)) | (I >> (int)(32U - Kr));
            Rc = (S1[((int)(I >> 24))] ^ S2[(int)((I >> 16) & 0xFF)]) - S3[(int)((I >> 8) & 0xFF)] + S4[(int)((I) & 0xFF)];
        }

        /// <summary>
        /// Round function of type 2: XOR Km into D, rotate, then combine the S-box lookups with a
        /// different mix of operators than type 1.
        /// </summary>
        internal static void CAST128Type2(ref uint Rc, uint D, uint Km, uint Kr)
        {
            uint I;

            I = Km ^ D;
            I = (I << (int)(Kr)) | (I >> (int)(32U - Kr));
            // C# binds − and + tighter than XOR, so this evaluates as ((S1 − S2) + S3) XOR S4.
            Rc = S1[((int)(I >> 24))] - S2[(int)((I >> 16) & 0xFF)] + S3[(int)((I >> 8) & 0xFF)] ^ S4[(int)((I) & 0xFF)];
        }

        /// <summary>
        /// Round function of type 3: subtract D from Km, rotate, then look up the S-boxes once
        /// more.
        /// </summary>
        internal static void CAST128Type3(ref uint Rc, uint D, uint Km, uint Kr)
        {
            uint I;

            // Km − D wraps modulo 2^32: Km 1 and D 2 give 0xFFFFFFFF. The operand order matters
            // for the result.
            I = Km - D;
            I = (I << (int)(Kr)) | (I >> (int)(32U - Kr));
            // + binds tighter than XOR, so this is ((S1 + S2) XOR S3) − S4.
            Rc = (S1[((int)(I >> 24))] + S2[(int)((I >> 16) & 0xFF)] ^ S3[(int)((I >> 8) & 0xFF)]) - S4[(int)((I) & 0xFF)];
        }

        /// <summary>
        /// CBC step for one 8-byte block: XOR the plaintext with Context.Vector, encrypt the result
        /// into Output, and keep that ciphertext as the next Vector.
        /// </summary>
        internal static void EncryptBlockCBC(ref TCAST128Context Context, byte[] Input, byte[] Output)
        {
            byte[] InData = new byte[8];

            int I;

            int _stop3 = 7;
            for (I = 0; I <= _stop3; I += 1)
            {
                // Uses a separate InData buffer so that Input is left untouched.
                InData[I] = (byte)(Input[I] ^ Context.Vector[I]);
            }

            // Output receives the ciphertext block, and the caller copies it onward.
            Encrypt16(Output, InData, ref Context.ExpandedKey);
            // Storing the ciphertext in Vector links this block to the next; without this every
            // block would be XORed with the IV.
            SBUtils.__Global.Move(Output, 0, Context.Vector, 0, 8);
        }

        /// <summary>
        /// CBC inverse for one block: decrypt Input, XOR with the previous ciphertext in
        /// Context.Vector to get the plaintext, then make Input the new Vector.
        /// </summary>
        internal static void DecryptBlockCBC(ref TCAST128Context Context, byte[] Input, byte[] Output)
        {
            byte[] TempData = new byte[8];
            byte[] TempIn = new byte[8];

            int I;

            // The raw block decrypt happens first and does not depend on Vector.
            Decrypt16(TempData, Input, ref Context.ExpandedKey);
            // A copy of the ciphertext is taken before Output is written, so the next Vector is
            // still correct when Output and Input are the same array.
            SBUtils.__Global.Move(Input, 0, TempIn, 0, 8);
            int _stop4 = 7;
            for (I = 0; I <= _stop4; I += 1)
            {
                // XOR with the previous ciphertext block, or with the IV for the first block,
                // recovers the plaintext.
                Output[I] = (byte)(TempData[I] ^ Context.Vector[I]);
            }

            // Vector is updated only after it has been used for this block's XOR; swapping these
            // steps would XOR the block with its own ciphertext.
            SBUtils.__Global.Move(TempIn, 0, Context.Vector, 0, 8);
        }

        /// <summary>
        /// First of four 256-entry tables used by the round functions, indexed by the top byte of
        /// the rotated value (I &gt;&gt; 24). Every byte value 0–255 has an entry.
        /// </summary>
        internal static readonly uint[] S1 = {
            821772500u, 2678128395u, 1810681135u, 1059425402u, 505495343u, 2617265619u, 1610868032u, 3483355465u,
            3218386727u, 2294005173u, 3791863952u, 2563806837u, 1852023008u, 365126098u, 3269944861u, 584384398u,
            677919599u, 3229601881u, 4280515016u, 2002735330u, 1136869587u, 3744433750u, 2289869850u, 2731719981u,
            2714362070u, 879511577u, 1639411079u, 575934255u, 717107937u, 2857637483u, 576097850u, 2731753936u,
            1725645000u, 2810460463u, 5111599u, 767152862u, 2543075244u, 1251459544u, 1383482551u, 3052681127u,
            3089939183u, 3612463449u, 1878520045u, 1510570527u, 2189125840u, 2431448366u, 582008916u, 3163445557u,
            1265446783u, 1354458274u, 3529918736u, 3202711853u, 3073581712u, 3912963487u, 3029263377u, 1275016285u,
            4249207360u, 2905708351u, 3304509486u, 1442611557u, 3585198765u, 2712415662u, 2731849581u, 3248163920u,
            2283946226u, 208555832u, 2766454743u, 1331405426u, 1447828783u, 3315356441u, 3108627284u, 2957404670u,
            2981538698u, 3339933917u, 1669711173u, 286233437u, 1465092821u, 1782121619u, 3862771680u, 710211251u,
            980974943u, 1651941557u, 430374111u, 2051154026u, 704238805u, 4128970897u, 3144820574u, 2857402727u,
            948965521u, 3333752299u, 2227686284u, 718756367u, 2269778983u, 2731643755u, 718440111u, 2857816721u,
            3616097120u, 1113355533u, 2478022182u, 410092745u, 1811985197u, 1944238868u, 2696854588u, 1415722873u,
            1682284203u, 1060277122u, 1998114690u, 1503841958u, 82706478u, 2315155686u, 1068173648u, 845149890u,
            2167947013u, 1768146376u, 1993038550u, 3566826697u, 3390574031u, 940016341u, 3355073782u, 2328040721u,
            904371731u, 1205506512u, 4094660742u, 2816623006u, 825647681u, 85914773u, 2857843460u, 1249926541u,
            1417871568u, 3287612u, 3211054559u, 3126306446u, 1975924523u, 1353700161u, 2814456437u, 2438597621u,
            1800716203u, 722146342u, 2873936343u, 1151126914u, 4160483941u, 2877670899u, 458611604u, 2866078500u,
            3483680063u, 770352098u, 2652916994u, 3367839148u, 3940505011u, 3585973912u, 3809620402u, 718646636u,
            2504206814u, 2914927912u, 3631288169u, 2857486607u, 2860018678u, 575749918u, 2857478043u, 718488780u,
            2069512688u, 3548183469u, 453416197u, 1106044049u, 3032691430u, 52586708u, 3378514636u, 3459808877u,
            3211506028u, 1785789304u, 218356169u, 3571399134u, 3759170522u, 1194783844u, 1523787992u, 3007827094u,
            1975193539u, 2555452411u, 1341901877u, 3045838698u, 3776907964u, 3217423946u, 2802510864u, 2889438986u,
            1057244207u, 1636348243u, 3761863214u, 1462225785u, 2632663439u, 481089165u, 718503062u, 24497053u,
            3332243209u, 3344655856u, 3655024856u, 3960371065u, 1195698900u, 2971415156u, 3710176158u, 2115785917u,
            4027663609u, 3525578417u, 2524296189u, 2745972565u, 3564906415u, 1372086093u, 1452307862u, 2780501478u,
            1476592880u, 3389271281u, 18495466u, 2378148571u, 901398090u, 891748256u, 3279637769u, 3157290713u,
            2560960102u, 1447622437u, 4284372637u, 216884176u, 2086908623u, 1879786977u, 3588903153u, 2242455666u,
            2938092967u, 3559082096u, 2810645491u, 758861177u, 1121993112u, 215018983u, 642190776u, 4169236812u,
            1196255959u, 2081185372u, 3508738393u, 941322904u, 4124243163u, 2877523539u, 1848581667u, 2205260958u,
            3180453958u, 2589345134u, 3694731276u, 550028657u, 2519456284u, 3789985535u, 2973870856u, 2093648313u,
            443148163u, 46942275u, 2734146937u, 1117713533u, 1115362972u, 1523183689u, 3717140224u, 1551984063u
        };
        /// <summary>
        /// Second round-function table, indexed by bits 16–23 of the rotated value.
        /// </summary>
        internal static readonly uint[] S2 = {
            522195092u, 4010518363u, 1776537470u, 960447360u, 4267822970u, 4005896314u, 1435016340u, 1929119313u,
            2913464185u, 1310552629u, 3579470798u, 3724818106u, 2579771631u, 1594623892u, 417127293u, 2715217907u,
            2696228731u, 1508390405u, 3994398868u, 3925858569u, 3695444102u, 4019471449u, 3129199795u, 3770928635u,
            3520741761u, 990456497u, 4187484609u, 2783367035u, 21106139u, 3840405339u, 631373633u, 3783325702u,
            532942976u, 396095098u, 3548038825u, 4267192484u, 2564721535u, 2011709262u, 2039648873u, 620404603u,
            3776170075u, 2898526339u, 3612357925u, 4159332703u, 1645490516u, 223693667u, 1567101217u, 3362177881u,
            1029951347u, 3470931136u, 3570957959u, 1550265121u, 119497089u, 972513919u, 907948164u, 3840628539u,
            1613718692u, 3594177948u, 465323573u, 2659255085u, 654439692u, 2575596212u, 2699288441u, 3127702412u,
            277098644u, 624404830u, 4100943870u, 2717858591u, 546110314u, 2403699828u, 3655377447u, 1321679412u,
            4236791657u, 1045293279u, 4010672264u, 895050893u, 2319792268u, 494945126u, 1914543101u, 2777056443u,
            3894764339u, 2219737618u, 311263384u, 4275257268u, 3458730721u, 669096869u, 3584475730u, 3835122877u,
            3319158237u, 3949359204u, 2005142349u, 2713102337u, 2228954793u, 3769984788u, 569394103u, 3855636576u,
            1425027204u, 108000370u, 2736431443u, 3671869269u, 3043122623u, 1750473702u, 2211081108u, 762237499u,
            3972989403u, 2798899386u, 3061857628u, 2943854345u, 867476300u, 964413654u, 1591880597u, 1594774276u,
            2179821409u, 552026980u, 3026064248u, 3726140315u, 2283577634u, 3110545105u, 2152310760u, 582474363u,
            1582640421u, 1383256631u, 2043843868u, 3322775884u, 1217180674u, 463797851u, 2763038571u, 480777679u,
            2718707717u, 2289164131u, 3118346187u, 214354409u, 200212307u, 3810608407u, 3025414197u, 2674075964u,
            3997296425u, 1847405948u, 1342460550u, 510035443u, 4080271814u, 815934613u, 833030224u, 1620250387u,
            1945732119u, 2703661145u, 3966000196u, 1388869545u, 3456054182u, 2687178561u, 2092620194u, 562037615u,
            1356438536u, 3409922145u, 3261847397u, 1688467115u, 2150901366u, 631725691u, 3840332284u, 549916902u,
            3455104640u, 394546491u, 837744717u, 2114462948u, 751520235u, 2221554606u, 2415360136u, 3999097078u,
            2063029875u, 803036379u, 2702586305u, 821456707u, 3019566164u, 360699898u, 4018502092u, 3511869016u,
            3677355358u, 2402471449u, 812317050u, 49299192u, 2570164949u, 3259169295u, 2816732080u, 3331213574u,
            3101303564u, 2156015656u, 3705598920u, 3546263921u, 143268808u, 3200304480u, 1638124008u, 3165189453u,
            3341807610u, 578956953u, 2193977524u, 3638120073u, 2333881532u, 807278310u, 658237817u, 2969561766u,
            1641658566u, 11683945u, 3086995007u, 148645947u, 1138423386u, 4158756760u, 1981396783u, 2401016740u,
            3699783584u, 380097457u, 2680394679u, 2803068651u, 3334260286u, 441530178u, 4016580796u, 1375954390u,
            761952171u, 891809099u, 2183123478u, 157052462u, 3683840763u, 1592404427u, 341349109u, 2438483839u,
            1417898363u, 644327628u, 2233032776u, 2353769706u, 2201510100u, 220455161u, 1815641738u, 182899273u,
            2995019788u, 3627381533u, 3702638151u, 2890684138u, 1052606899u, 588164016u, 1681439879u, 4038439418u,
            2405343923u, 4229449282u, 167996282u, 1336969661u, 1688053129u, 2739224926u, 1543734051u, 1046297529u,
            1138201970u, 2121126012u, 115334942u, 1819067631u, 1902159161u, 1941945968u, 2206692869u, 1159982321u
        };
        /// <summary>
        /// Third round-function table, indexed by bits 8–15 of the rotated value.
        /// </summary>
        internal static readonly uint[] S3 = {
            2381300288u, 637164959u, 3952098751u, 3893414151u, 1197506559u, 916448331u, 2350892612u, 2932787856u,
            3199334847u, 4009478890u, 3905886544u, 1373570990u, 2450425862u, 4037870920u, 3778841987u, 2456817877u,
            286293407u, 124026297u, 3001279700u, 1028597854u, 3115296800u, 4208886496u, 2691114635u, 2188540206u,
            1430237888u, 1218109995u, 3572471700u, 308166588u, 570424558u, 2187009021u, 2455094765u, 307733056u,
            1310360322u, 3135275007u, 1384269543u, 2388071438u, 863238079u, 2359263624u, 2801553128u, 3380786597u,
            2831162807u, 1470087780u, 1728663345u, 4072488799u, 1090516929u, 532123132u, 2389430977u, 1132193179u,
            2578464191u, 3051079243u, 1670234342u, 1434557849u, 2711078940u, 1241591150u, 3314043432u, 3435360113u,
            3091448339u, 1812415473u, 2198440252u, 267246943u, 796911696u, 3619716990u, 38830015u, 1526438404u,
            2806502096u, 374413614u, 2943401790u, 1489179520u, 1603809326u, 1920779204u, 168801282u, 260042626u,
            2358705581u, 1563175598u, 2397674057u, 1356499128u, 2217211040u, 514611088u, 2037363785u, 2186468373u,
            4022173083u, 2792511869u, 2913485016u, 1173701892u, 4200428547u, 3896427269u, 1334932762u, 2455136706u,
            602925377u, 2835607854u, 1613172210u, 41346230u, 2499634548u, 2457437618u, 2188827595u, 41386358u,
            4172255629u, 1313404830u, 2405527007u, 3801973774u, 2217704835u, 873260488u, 2528884354u, 2478092616u,
            4012915883u, 2555359016u, 2006953883u, 2463913485u, 575479328u, 2218240648u, 2099895446u, 660001756u,
            2341502190u, 3038761536u, 3888151779u, 3848713377u, 3286851934u, 1022894237u, 1620365795u, 3449594689u,
            1551255054u, 15374395u, 3570825345u, 4249311020u, 4151111129u, 3181912732u, 310226346u, 1133119310u,
            530038928u, 136043402u, 2476768958u, 3107506709u, 2544909567u, 1036173560u, 2367337196u, 1681395281u,
            1758231547u, 3641649032u, 306774401u, 1575354324u, 3716085866u, 1990386196u, 3114533736u, 2455606671u,
            1262092282u, 3124342505u, 2768229131u, 4210529083u, 1833535011u, 423410938u, 660763973u, 2187129978u,
            1639812000u, 3508421329u, 3467445492u, 310289298u, 272797111u, 2188552562u, 2456863912u, 310240523u,
            677093832u, 1013118031u, 901835429u, 3892695601u, 1116285435u, 3036471170u, 1337354835u, 243122523u,
            520626091u, 277223598u, 4244441197u, 4194248841u, 1766575121u, 594173102u, 316590669u, 742362309u,
            3536858622u, 4176435350u, 3838792410u, 2501204839u, 1229605004u, 3115755532u, 1552908988u, 2312334149u,
            979407927u, 3959474601u, 1148277331u, 176638793u, 3614686272u, 2083809052u, 40992502u, 1340822838u,
            2731552767u, 3535757508u, 3560899520u, 1354035053u, 122129617u, 7215240u, 2732932949u, 3118912700u,
            2718203926u, 2539075635u, 3609230695u, 3725561661u, 1928887091u, 2882293555u, 1988674909u, 2063640240u,
            2491088897u, 1459647954u, 4189817080u, 2302804382u, 1113892351u, 2237858528u, 1927010603u, 4002880361u,
            1856122846u, 1594404395u, 2944033133u, 3855189863u, 3474975698u, 1643104450u, 4054590833u, 3431086530u,
            1730235576u, 2984608721u, 3084664418u, 2131803598u, 4178205752u, 267404349u, 1617849798u, 1616132681u,
            1462223176u, 736725533u, 2327058232u, 551665188u, 2945899023u, 1749386277u, 2575514597u, 1611482493u,
            674206544u, 2201269090u, 3642560800u, 728599968u, 1680547377u, 2620414464u, 1388111496u, 453204106u,
            4156223445u, 1094905244u, 2754698257u, 2201108165u, 3757000246u, 2704524545u, 3922940700u, 3996465027u
        };
        /// <summary>
        /// Fourth round-function table, indexed by the low byte of the rotated value.
        /// </summary>
        internal static readonly uint[] S4 = {
            2645754912u, 532081118u, 2814278639u, 3530793624u, 1246723035u, 1689095255u, 2236679235u, 4194438865u,
            2116582143u, 3859789411u, 157234593u, 2045505824u, 4245003587u, 1687664561u, 4083425123u, 605965023u,
            672431967u, 1336064205u, 3376611392u, 214114848u, 4258466608u, 3232053071u, 489488601u, 605322005u,
            3998028058u, 264917351u, 1912574028u, 756637694u, 436560991u, 202637054u, 135989450u, 85393697u,
            2152923392u, 3896401662u, 2895836408u, 2145855233u, 3535335007u, 115294817u, 3147733898u, 1922296357u,
            3464822751u, 4117858305u, 1037454084u, 2725193275u, 2127856640u, 1417604070u, 1148013728u, 1827919605u,
            642362335u, 2929772533u, 909348033u, 1346338451u, 3547799649u, 297154785u, 1917849091u, 4161712827u,
            2883604526u, 3968694238u, 1469521537u, 3780077382u, 3375584256u, 1763717519u, 136166297u, 4290970789u,
            1295325189u, 2134727907u, 2798151366u, 1566297257u, 3672928234u, 2677174161u, 2672173615u, 965822077u,
            2780786062u, 289653839u, 1133871874u, 3491843819u, 35685304u, 1068898316u, 418943774u, 672553190u,
            642281022u, 2346158704u, 1954014401u, 3037126780u, 4079815205u, 2030668546u, 3840588673u, 672283427u,
            1776201016u, 359975446u, 3750173538u, 555499703u, 2769985273u, 1324923u, 69110472u, 152125443u,
            3176785106u, 3822147285u, 1340634837u, 798073664u, 1434183902u, 15393959u, 216384236u, 1303690150u,
            3881221631u, 3711134124u, 3960975413u, 106373927u, 2578434224u, 1455997841u, 1801814300u, 1578393881u,
            1854262133u, 3188178946u, 3258078583u, 2302670060u, 1539295533u, 3505142565u, 3078625975u, 2372746020u,
            549938159u, 3278284284u, 2620926080u, 181285381u, 2865321098u, 3970029511u, 68876850u, 488006234u,
            1728155692u, 2608167508u, 836007927u, 2435231793u, 919367643u, 3339422534u, 3655756360u, 1457871481u,
            40520939u, 1380155135u, 797931188u, 234455205u, 2255801827u, 3990488299u, 397000196u, 739833055u,
            3077865373u, 2871719860u, 4022553888u, 772369276u, 390177364u, 3853951029u, 557662966u, 740064294u,
            1640166671u, 1699928825u, 3535942136u, 622006121u, 3625353122u, 68743880u, 1742502u, 219489963u,
            1664179233u, 1577743084u, 1236991741u, 410585305u, 2366487942u, 823226535u, 1050371084u, 3426619607u,
            3586839478u, 212779912u, 4147118561u, 1819446015u, 1911218849u, 530248558u, 3486241071u, 3252585495u,
            2886188651u, 3410272728u, 2342195030u, 20547779u, 2982490058u, 3032363469u, 3631753222u, 312714466u,
            1870521650u, 1493008054u, 3491686656u, 615382978u, 4103671749u, 2534517445u, 1932181u, 2196105170u,
            278426614u, 6369430u, 3274544417u, 2913018367u, 697336853u, 2143000447u, 2946413531u, 701099306u,
            1558357093u, 2805003052u, 3500818408u, 2321334417u, 3567135975u, 216290473u, 3591032198u, 23009561u,
            1996984579u, 3735042806u, 2024298078u, 3739440863u, 569400510u, 2339758983u, 3016033873u, 3097871343u,
            3639523026u, 3844324983u, 3256173865u, 795471839u, 2951117563u, 4101031090u, 4091603803u, 3603732598u,
            971261452u, 534414648u, 428311343u, 3389027175u, 2844869880u, 694888862u, 1227866773u, 2456207019u,
            3043454569u, 2614353370u, 3749578031u, 3676663836u, 459166190u, 4132644070u, 1794958188u, 51825668u,
            2252611902u, 3084671440u, 2036672799u, 3436641603u, 1099053433u, 2469121526u, 3059204941u, 1323291266u,
            2061838604u, 1018778475u, 2233344254u, 2553501054u, 334295216u, 3556750194u, 1065731521u, 183467730u
        };
        /// <summary>
        /// First of four 256-entry tables used only by ExpandKey, where every lookup is indexed by
        /// a byte returned from ll.
        /// </summary>
        internal static readonly uint[] S5 = {
            2127105028u, 745436345u, 2601412319u, 2788391185u, 3093987327u, 500390133u, 1155374404u, 389092991u,
            150729210u, 3891597772u, 3523549952u, 1935325696u, 716645080u, 946045387u, 2901812282u, 1774124410u,
            3869435775u, 4039581901u, 3293136918u, 3438657920u, 948246080u, 363898952u, 3867875531u, 1286266623u,
            1598556673u, 68334250u, 630723836u, 1104211938u, 1312863373u, 613332731u, 2377784574u, 1101634306u,
            441780740u, 3129959883u, 1917973735u, 2510624549u, 3238456535u, 2544211978u, 3308894634u, 1299840618u,
            4076074851u, 1756332096u, 3977027158u, 297047435u, 3790297736u, 2265573040u, 3621810518u, 1311375015u,
            1667687725u, 47300608u, 3299642885u, 2474112369u, 201668394u, 1468347890u, 576830978u, 3594690761u,
            3742605952u, 1958042578u, 1747032512u, 3558991340u, 1408974056u, 3366841779u, 682131401u, 1033214337u,
            1545599232u, 4265137049u, 206503691u, 103024618u, 2855227313u, 1337551222u, 2428998917u, 2963842932u,
            4015366655u, 3852247746u, 2796956967u, 3865723491u, 3747938335u, 247794022u, 3755824572u, 702416469u,
            2434691994u, 397379957u, 851939612u, 2314769512u, 218229120u, 1380406772u, 62274761u, 214451378u,
            3170103466u, 2276210409u, 3845813286u, 28563499u, 446592073u, 1693330814u, 3453727194u, 29968656u,
            3093872512u, 220656637u, 2470637031u, 77972100u, 1667708854u, 1358280214u, 4064765667u, 2395616961u,
            325977563u, 4277240721u, 4220025399u, 3605526484u, 3355147721u, 811859167u, 3069544926u, 3962126810u,
            652502677u, 3075892249u, 4132761541u, 3498924215u, 1217549313u, 3250244479u, 3858715919u, 3053989961u,
            1538642152u, 2279026266u, 2875879137u, 574252750u, 3324769229u, 2651358713u, 1758150215u, 141295887u,
            2719868960u, 3515574750u, 4093007735u, 4194485238u, 1082055363u, 3417560400u, 395511885u, 2966884026u,
            179534037u, 3646028556u, 3738688086u, 1092926436u, 2496269142u, 257381841u, 3772900718u, 1636087230u,
            1477059743u, 2499234752u, 3811018894u, 2675660129u, 3285975680u, 90732309u, 1684827095u, 1150307763u,
            1723134115u, 3237045386u, 1769919919u, 1240018934u, 815675215u, 750138730u, 2239792499u, 1234303040u,
            1995484674u, 138143821u, 675421338u, 1145607174u, 1936608440u, 3238603024u, 2345230278u, 2105974004u,
            323969391u, 779555213u, 3004902369u, 2861610098u, 1017501463u, 2098600890u, 2628620304u, 2940611490u,
            2682542546u, 1171473753u, 3656571411u, 3687208071u, 4091869518u, 393037935u, 159126506u, 1662887367u,
            1147106178u, 391545844u, 3452332695u, 1891500680u, 3016609650u, 1851642611u, 546529401u, 1167818917u,
            3194020571u, 2848076033u, 3953471836u, 575554290u, 475796850u, 4134673196u, 450035699u, 2351251534u,
            844027695u, 1080539133u, 86184846u, 1554234488u, 3692025454u, 1972511363u, 2018339607u, 1491841390u,
            1141460869u, 1061690759u, 4244549243u, 2008416118u, 2351104703u, 2868147542u, 1598468138u, 722020353u,
            1027143159u, 212344630u, 1387219594u, 1725294528u, 3745187956u, 2500153616u, 458938280u, 4129215917u,
            1828119673u, 544571780u, 3503225445u, 2297937496u, 1241802790u, 267843827u, 2694610800u, 1397140384u,
            1558801448u, 3782667683u, 1806446719u, 929573330u, 2234912681u, 400817706u, 616011623u, 4121520928u,
            3603768725u, 1761550015u, 1968522284u, 4053731006u, 4192232858u, 4005120285u, 872482584u, 3140537016u,
            3894607381u, 2287405443u, 1963876937u, 3663887957u, 1584857000u, 2975024454u, 1833426440u, 4025083860u
        };
        /// <summary>
        /// Second key-schedule table, looked up only in ExpandKey.
        /// </summary>
        internal static readonly uint[] S6 = {
            4143615901u, 749497569u, 1285769319u, 3795025788u, 2514159847u, 23610292u, 3974978748u, 844452780u,
            3214870880u, 3751928557u, 2213566365u, 1676510905u, 448177848u, 3730751033u, 4086298418u, 2307502392u,
            871450977u, 3222878141u, 4110862042u, 3831651966u, 2735270553u, 1310974780u, 2043402188u, 1218528103u,
            2736035353u, 4274605013u, 2702448458u, 3936360550u, 2693061421u, 162023535u, 2827510090u, 687910808u,
            23484817u, 3784910947u, 3371371616u, 779677500u, 3503626546u, 3473927188u, 4157212626u, 3500679282u,
            4248902014u, 2466621104u, 3899384794u, 1958663117u, 925738300u, 1283408968u, 3669349440u, 1840910019u,
            137959847u, 2679828185u, 1239142320u, 1315376211u, 1547541505u, 1690155329u, 739140458u, 3128809933u,
            3933172616u, 3876308834u, 905091803u, 1548541325u, 4040461708u, 3095483362u, 144808038u, 451078856u,
            676114313u, 2861728291u, 2469707347u, 993665471u, 373509091u, 2599041286u, 4025009006u, 4170239449u,
            2149739950u, 3275793571u, 3749616649u, 2794760199u, 1534877388u, 572371878u, 2590613551u, 1753320020u,
            3467782511u, 1405125690u, 4270405205u, 633333386u, 3026356924u, 3475123903u, 632057672u, 2846462855u,
            1404951397u, 3882875879u, 3915906424u, 195638627u, 2385783745u, 3902872553u, 1233155085u, 3355999740u,
            2380578713u, 2702246304u, 2144565621u, 3663341248u, 3894384975u, 2502479241u, 4248018925u, 3094885567u,
            1594115437u, 572884632u, 3385116731u, 767645374u, 1331858858u, 1475698373u, 3793881790u, 3532746431u,
            1321687957u, 619889600u, 1121017241u, 3440213920u, 2070816767u, 2833025776u, 1933951238u, 4095615791u,
            890643334u, 3874130214u, 859025556u, 360630002u, 925594799u, 1764062180u, 3920222280u, 4078305929u,
            979562269u, 2810700344u, 4087740022u, 1949714515u, 546639971u, 1165388173u, 3069891591u, 1495988560u,
            922170659u, 1291546247u, 2107952832u, 1813327274u, 3406010024u, 3306028637u, 4241950635u, 153207855u,
            2313154747u, 1608695416u, 1150242611u, 1967526857u, 721801357u, 1220138373u, 3691287617u, 3356069787u,
            2112743302u, 3281662835u, 1111556101u, 1778980689u, 250857638u, 2298507990u, 673216130u, 2846488510u,
            3207751581u, 3562756981u, 3008625920u, 3417367384u, 2198807050u, 529510932u, 3547516680u, 3426503187u,
            2364944742u, 102533054u, 2294910856u, 1617093527u, 1204784762u, 3066581635u, 1019391227u, 1069574518u,
            1317995090u, 1691889997u, 3661132003u, 510022745u, 3238594800u, 1362108837u, 1817929911u, 2184153760u,
            805817662u, 1953603311u, 3699844737u, 120799444u, 2118332377u, 207536705u, 2282301548u, 4120041617u,
            145305846u, 2508124933u, 3086745533u, 3261524335u, 1877257368u, 2977164480u, 3160454186u, 2503252186u,
            4221677074u, 759945014u, 254147243u, 2767453419u, 3801518371u, 629083197u, 2471014217u, 907280572u,
            3900796746u, 940896768u, 2751021123u, 2625262786u, 3161476951u, 3661752313u, 3260732218u, 1425318020u,
            2977912069u, 1496677566u, 3988592072u, 2140652971u, 3126511541u, 3069632175u, 977771578u, 1392695845u,
            1698528874u, 1411812681u, 1369733098u, 1343739227u, 3620887944u, 1142123638u, 67414216u, 3102056737u,
            3088749194u, 1626167401u, 2546293654u, 3941374235u, 697522451u, 33404913u, 143560186u, 2595682037u,
            994885535u, 1247667115u, 3859094837u, 2699155541u, 3547024625u, 4114935275u, 2968073508u, 3199963069u,
            2732024527u, 1237921620u, 951448369u, 1898488916u, 1211705605u, 2790989240u, 2233243581u, 3598044975u
        };
        /// <summary>
        /// Third key-schedule table, looked up only in ExpandKey.
        /// </summary>
        internal static readonly uint[] S7 = {
            2246066201u, 858518887u, 1714274303u, 3485882003u, 713916271u, 2879113490u, 3730835617u, 539548191u,
            36158695u, 1298409750u, 419087104u, 1358007170u, 749914897u, 2989680476u, 1261868530u, 2995193822u,
            2690628854u, 3443622377u, 3780124940u, 3796824509u, 2976433025u, 4259637129u, 1551479000u, 512490819u,
            1296650241u, 951993153u, 2436689437u, 2460458047u, 144139966u, 3136204276u, 310820559u, 3068840729u,
            643875328u, 1969602020u, 1680088954u, 2185813161u, 3283332454u, 672358534u, 198762408u, 896343282u,
            276269502u, 3014846926u, 84060815u, 197145886u, 376173866u, 3943890818u, 3813173521u, 3545068822u,
            1316698879u, 1598252827u, 2633424951u, 1233235075u, 859989710u, 2358460855u, 3503838400u, 3409603720u,
            1203513385u, 1193654839u, 2792018475u, 2060853022u, 207403770u, 1144516871u, 3068631394u, 1121114134u,
            177607304u, 3785736302u, 326409831u, 1929119770u, 2983279095u, 4183308101u, 3474579288u, 3200513878u,
            3228482096u, 119610148u, 1170376745u, 3378393471u, 3163473169u, 951863017u, 3337026068u, 3135789130u,
            2907618374u, 1183797387u, 2015970143u, 4045674555u, 2182986399u, 2952138740u, 3928772205u, 384012900u,
            2454997643u, 10178499u, 2879818989u, 2596892536u, 111523738u, 2995089006u, 451689641u, 3196290696u,
            235406569u, 1441906262u, 3890558523u, 3013735005u, 4158569349u, 1644036924u, 376726067u, 1006849064u,
            3664579700u, 2041234796u, 1021632941u, 1374734338u, 2566452058u, 371631263u, 4007144233u, 490221539u,
            206551450u, 3140638584u, 1053219195u, 1853335209u, 3412429660u, 3562156231u, 735133835u, 1623211703u,
            3104214392u, 2738312436u, 4096837757u, 3366392578u, 3110964274u, 3956598718u, 3196820781u, 2038037254u,
            3877786376u, 2339753847u, 300912036u, 3766732888u, 2372630639u, 1516443558u, 4200396704u, 1574567987u,
            4069441456u, 4122592016u, 2699739776u, 146372218u, 2748961456u, 2043888151u, 35287437u, 2596680554u,
            655490400u, 1132482787u, 110692520u, 1031794116u, 2188192751u, 1324057718u, 1217253157u, 919197030u,
            686247489u, 3261139658u, 1028237775u, 3135486431u, 3059715558u, 2460921700u, 986174950u, 2661811465u,
            4062904701u, 2752986992u, 3709736643u, 367056889u, 1353824391u, 731860949u, 1650113154u, 1778481506u,
            784341916u, 357075625u, 3608602432u, 1074092588u, 2480052770u, 3811426202u, 92751289u, 877911070u,
            3600361838u, 1231880047u, 480201094u, 3756190983u, 3094495953u, 434011822u, 87971354u, 363687820u,
            1717726236u, 1901380172u, 3926403882u, 2481662265u, 400339184u, 1490350766u, 2661455099u, 1389319756u,
            2558787174u, 784598401u, 1983468483u, 30828846u, 3550527752u, 2716276238u, 3841122214u, 1765724805u,
            1955612312u, 1277890269u, 1333098070u, 1564029816u, 2704417615u, 1026694237u, 3287671188u, 1260819201u,
            3349086767u, 1016692350u, 1582273796u, 1073413053u, 1995943182u, 694588404u, 1025494639u, 3323872702u,
            3551898420u, 4146854327u, 453260480u, 1316140391u, 1435673405u, 3038941953u, 3486689407u, 1622062951u,
            403978347u, 817677117u, 950059133u, 4246079218u, 3278066075u, 1486738320u, 1417279718u, 481875527u,
            2549965225u, 3933690356u, 760697757u, 1452955855u, 3897451437u, 1177426808u, 1702951038u, 4085348628u,
            2447005172u, 1084371187u, 3516436277u, 3068336338u, 1073369276u, 1027665953u, 3284188590u, 1230553676u,
            1368340146u, 2226246512u, 267243139u, 2274220762u, 4070734279u, 2497715176u, 2423353163u, 2504755875u
        };
        /// <summary>
        /// Fourth key-schedule table, looked up only in ExpandKey.
        /// </summary>
        internal static readonly uint[] S8 = {
            3793104909u, 3151888380u, 2817252029u, 895778965u, 2005530807u, 3871412763u, 237245952u, 86829237u,
            296341424u, 3851759377u, 3974600970u, 2475086196u, 709006108u, 1994621201u, 2972577594u, 937287164u,
            3734691505u, 168608556u, 3189338153u, 2225080640u, 3139713551u, 3033610191u, 3025041904u, 77524477u,
            185966941u, 1208824168u, 2344345178u, 1721625922u, 3354191921u, 1066374631u, 1927223579u, 1971335949u,
            2483503697u, 1551748602u, 2881383779u, 2856329572u, 3003241482u, 48746954u, 1398218158u, 2050065058u,
            313056748u, 4255789917u, 393167848u, 1912293076u, 940740642u, 3465845460u, 3091687853u, 2522601570u,
            2197016661u, 1727764327u, 364383054u, 492521376u, 1291706479u, 3264136376u, 1474851438u, 1685747964u,
            2575719748u, 1619776915u, 1814040067u, 970743798u, 1561002147u, 2925768690u, 2123093554u, 1880132620u,
            3151188041u, 697884420u, 2550985770u, 2607674513u, 2659114323u, 110200136u, 1489731079u, 997519150u,
            1378877361u, 3527870668u, 478029773u, 2766872923u, 1022481122u, 431258168u, 1112503832u, 897933369u,
            2635587303u, 669726182u, 3383752315u, 918222264u, 163866573u, 3246985393u, 3776823163u, 114105080u,
            1903216136u, 761148244u, 3571337562u, 1690750982u, 3166750252u, 1037045171u, 1888456500u, 2010454850u,
            642736655u, 616092351u, 365016990u, 1185228132u, 4174898510u, 1043824992u, 2023083429u, 2241598885u,
            3863320456u, 3279669087u, 3674716684u, 108438443u, 2132974366u, 830746235u, 606445527u, 4173263986u,
            2204105912u, 1844756978u, 2532684181u, 4245352700u, 2969441100u, 3796921661u, 1335562986u, 4061524517u,
            2720232303u, 2679424040u, 634407289u, 885462008u, 3294724487u, 3933892248u, 2094100220u, 339117932u,
            4048830727u, 3202280980u, 1458155303u, 2689246273u, 1022871705u, 2464987878u, 3714515309u, 353796843u,
            2822958815u, 4256850100u, 4052777845u, 551748367u, 618185374u, 3778635579u, 4020649912u, 1904685140u,
            3069366075u, 2670879810u, 3407193292u, 2954511620u, 4058283405u, 2219449317u, 3135758300u, 1120655984u,
            3447565834u, 1474845562u, 3577699062u, 550456716u, 3466908712u, 2043752612u, 881257467u, 869518812u,
            2005220179u, 938474677u, 3305539448u, 3850417126u, 1315485940u, 3318264702u, 226533026u, 965733244u,
            321539988u, 1136104718u, 804158748u, 573969341u, 3708209826u, 937399083u, 3290727049u, 2901666755u,
            1461057207u, 4013193437u, 4066861423u, 3242773476u, 2421326174u, 1581322155u, 3028952165u, 786071460u,
            3900391652u, 3918438532u, 1485433313u, 4023619836u, 3708277595u, 3678951060u, 953673138u, 1467089153u,
            1930354364u, 1533292819u, 2492563023u, 1346121658u, 1685000834u, 1965281866u, 3765933717u, 4190206607u,
            2052792609u, 3515332758u, 690371149u, 3125873887u, 2180283551u, 2903598061u, 3933952357u, 436236910u,
            289419410u, 14314871u, 1242357089u, 2904507907u, 1616633776u, 2666382180u, 585885352u, 3471299210u,
            2699507360u, 1432659641u, 277164553u, 3354103607u, 770115018u, 2303809295u, 3741942315u, 3177781868u,
            2853364978u, 2269453327u, 3774259834u, 987383833u, 1290892879u, 225909803u, 1741533526u, 890078084u,
            1496906255u, 1111072499u, 916028167u, 243534141u, 1252605537u, 2204162171u, 531204876u, 290011180u,
            3916834213u, 102027703u, 237315147u, 209093447u, 1486785922u, 220223953u, 2758195998u, 4175039106u,
            82940208u, 3127791296u, 2569425252u, 518464269u, 1353887104u, 3941492737u, 2377294467u, 3935040926u
        };
    }
} // end SBCAST128
