/*
 * Decrypts one 16-byte block with a 52-word AES-192 round-key schedule using table lookups. The
 * block is read as four little-endian words and XORed with the last four round-key words. It then
 * passes through eleven table rounds that alternate between two word arrays, and ends with a round
 * that uses only the LFInv table. Round keys are used from Key[48..51] down to Key[0..3], four per
 * round. The result is written to OutBuf in the same byte order used for input.
 */
using System;

namespace SBAES
{
#pragma warning disable 109, 114, 219, 429, 168, 162
    public partial class __Global
    {
        #region Static methods
        /// <summary>
        /// InBuf needs 16 readable bytes from InIndex, OutBuf needs 16 writable bytes from
        /// OutIndex, and Key needs at least 52 words, or an IndexOutOfRangeException is thrown.
        /// InBuf is read only in the first four statements, before any output byte is written, so
        /// InBuf and OutBuf may be the same array at the same offset for in-place decryption.
        /// </summary>
        public static void Decrypt192(Byte[] InBuf, Int32 InIndex, UInt32[] Key, ref Byte[] OutBuf, Int32 OutIndex)
        {
            // T0 and T1 hold the four column words of the state, and each round reads one array
            // and writes the other. Every new word needs bytes from all four old words, so
            // updating a single array in place would overwrite words that later lookups in the
            // same round still read.
            UInt32[] T0 = {
                0,
                0,
                0,
                0
            };
            UInt32[] T1 = {
                0,
                0,
                0,
                0
            };
            // Packs the bytes little-endian: InBuf[InIndex] goes into the low 8 bits and
            // InBuf[InIndex + 3] into the top 8. The word is then XORed with Key[48]. The next
            // three lines do the same for the other columns with Key[49..51].
            T0[0] = (UInt32)(((UInt32)InBuf[3 + InIndex] << 24 | (UInt32)(InBuf[2 + InIndex] << TAESBufferSize) | (UInt32)(InBuf[1 + InIndex] << 8) | (UInt32)InBuf[0 + InIndex]) ^ Key[48]);
            T0[1] = (UInt32)(((UInt32)InBuf[7 + InIndex] << 24 | (UInt32)(InBuf[6 + InIndex] << TAESBufferSize) | (UInt32)(InBuf[5 + InIndex] << 8) | (UInt32)InBuf[4 + InIndex]) ^ Key[49]);
            T0[2] = (UInt32)(((UInt32)InBuf[11 + InIndex] << 24 | (UInt32)(InBuf[10 + InIndex] << TAESBufferSize) | (UInt32)(InBuf[9 + InIndex] << 8) | (UInt32)InBuf[8 + InIndex]) ^ Key[50]);
            T0[3] = (UInt32)(((UInt32)InBuf[15 + InIndex] << 24 | (UInt32)(InBuf[14 + InIndex] << TAESBufferSize) | (UInt32)(InBuf[13 + InIndex] << 8) | (UInt32)InBuf[12 + InIndex]) ^ Key[51]);
            // Each new word XORs four lookups, one per byte, each taken from a different column.
            // For T1[0] these are the low byte of T0[0], the second byte of T0[3], the third byte
            // of T0[2] and the top byte of T0[1]. So output column c takes row r from column (c -
            // r) mod 4, the inverse row shift. Each FInv table turns a byte into a whole word for
            // its row, and the round key Key[44..47] is XORed in last.
            T1[0] = (UInt32)(FInv0[(byte)T0[0]] ^ FInv1[(byte)(T0[3] >> 8)] ^ FInv2[(byte)(T0[2] >> TAESBufferSize)] ^ FInv3[(byte)(T0[1] >> 24)] ^ Key[44]);
            T1[1] = (UInt32)(FInv0[(byte)T0[1]] ^ FInv1[(byte)(T0[0] >> 8)] ^ FInv2[(byte)(T0[3] >> TAESBufferSize)] ^ FInv3[(byte)(T0[2] >> 24)] ^ Key[45]);
            T1[2] = (UInt32)(FInv0[(byte)T0[2]] ^ FInv1[(byte)(T0[1] >> 8)] ^ FInv2[(byte)(T0[0] >> TAESBufferSize)] ^ FInv3[(byte)(T0[3] >> 24)] ^ Key[46]);
            T1[3] = (UInt32)(FInv0[(byte)T0[3]] ^ FInv1[(byte)(T0[2] >> 8)] ^ FInv2[(byte)(T0[1] >> TAESBufferSize)] ^ FInv3[(byte)(T0[0] >> 24)] ^ Key[47]);
            // This is the same round with the arrays swapped: T1 is now read and T0 written, using
            // the next lower key group Key[40..43]. Each later round steps four key words lower
            // and flips the arrays again.
            T0[0] = (UInt32)(FInv0[(byte)T1[0]] ^ FInv1[(byte)(T1[3] >> 8)] ^ FInv2[(byte)(T1[2] >> TAESBufferSize)] ^ FInv3[(byte)(T1[1] >> 24)] ^ Key[40]);
            T0[1] = (UInt32)(FInv0[(byte)T1[1]] ^ FInv1[(byte)(T1[0] >> 8)] ^ FInv2[(byte)(T1[3] >> TAESBufferSize)] ^ FInv3[(byte)(T1[2] >> 24)] ^ Key[41]);
            T0[2] = (UInt32)(FInv0[(byte)T1[2]] ^ FInv1[(byte)(T1[1] >> 8)] ^ FInv2[(byte)(T1[0] >> TAESBufferSize)] ^ FInv3[(byte)(T1[3] >> 24)] ^ Key[42]);
            T0[3] = (UInt32)(FInv0[(byte)T1[3]] ^ FInv1[(byte)(T1[2] >> 8)] ^ FInv2[(byte)(T1[1] >> TAESBufferSize)] ^ FInv3[(byte)(T1[0] >> 24)] ^ Key[43]);
            T1[0] = (UInt32)(FInv0[(byte)T0[0]] ^ FInv1[(byte)(T0[3] >> 8)] ^ FInv2[(byte)(T0[2] >> TAESBufferSize)] ^ FInv3[(byte)(T0[1] >> 24)] ^ Key[36]);
            T1[1] = (UInt32)(FInv0[(byte)T0[1]] ^ FInv1[(byte)(T0[0] >> 8)] ^ FInv2[(byte)(T0[3] >> TAESBufferSize)] ^ FInv3[(byte)(T0[2] >> 24)] ^ Key[37]);
            T1[2] = (UInt32)(FInv0[(byte)T0[2]] ^ FInv1[(byte)(T0[1] >> 8)] ^ FInv2[(byte)(T0[0] >> TAESBufferSize)] ^ FInv3[(byte)(T0[3] >> 24)] ^ Key[38]);
            T1[3] = (UInt32)(FInv0[(byte)T0[3]] ^ FInv1[(byte)(T0[2] >> 8)] ^ FInv2[(byte)(T0[1] >> TAESBufferSize)] ^ FInv3[(byte)(T0[0] >> 24)] ^ Key[39]);
            T0[0] = (UInt32)(FInv0[(byte)T1[0]] ^ FInv1[(byte)(T1[3] >> 8)] ^ FInv2[(byte)(T1[2] >> TAESBufferSize)] ^ FInv3[(byte)(T1[1] >> 24)] ^ Key[32]);
            T0[1] = (UInt32)(FInv0[(byte)T1[1]] ^ FInv1[(byte)(T1[0] >> 8)] ^ FInv2[(byte)(T1[3] >> TAESBufferSize)] ^ FInv3[(byte)(T1[2] >> 24)] ^ Key[33]);
            T0[2] = (UInt32)(FInv0[(byte)T1[2]] ^ FInv1[(byte)(T1[1] >> 8)] ^ FInv2[(byte)(T1[0] >> TAESBufferSize)] ^ FInv3[(byte)(T1[3] >> 24)] ^ Key[34]);
            T0[3] = (UInt32)(FInv0[(byte)T1[3]] ^ FInv1[(byte)(T1[2] >> 8)] ^ FInv2[(byte)(T1[1] >> TAESBufferSize)] ^ FInv3[(byte)(T1[0] >> 24)] ^ Key[35]);
            T1[0] = (UInt32)(FInv0[(byte)T0[0]] ^ FInv1[(byte)(T0[3] >> 8)] ^ FInv2[(byte)(T0[2] >> TAESBufferSize)] ^ FInv3[(byte)(T0[1] >> 24)] ^ Key[28]);
            T1[1] = (UInt32)(FInv0[(byte)T0[1]] ^ FInv1[(byte)(T0[0] >> 8)] ^ FInv2[(byte)(T0[3] >> TAESBufferSize)] ^ FInv3[(byte)(T0[2] >> 24)] ^ Key[29]);
            T1[2] = (UInt32)(FInv0[(byte)T0[2]] ^ FInv1[(byte)(T0[1] >> 8)] ^ FInv2[(byte)(T0[0] >> TAESBufferSize)] ^ FInv3[(byte)(T0[3] >> 24)] ^ Key[30]);
            T1[3] = (UInt32)(FInv0[(byte)T0[3]] ^ FInv1[(byte)(T0[2] >> 8)] ^ FInv2[(byte)(T0[1] >> TAESBufferSize)] ^ FInv3[(byte)(T0[0] >> 24)] ^ Key[31]);
            T0[0] = (UInt32)(FInv0[(byte)T1[0]] ^ FInv1[(byte)(T1[3] >> 8)] ^ FInv2[(byte)(T1[2] >> TAESBufferSize)] ^ FInv3[(byte)(T1[1] >> 24)] ^ Key[24]);
            T0[1] = (UInt32)(FInv0[(byte)T1[1]] ^ FInv1[(byte)(T1[0] >> 8)] ^ FInv2[(byte)(T1[3] >> TAESBufferSize)] ^ FInv3[(byte)(T1[2] >> 24)] ^ Key[25]);
            T0[2] = (UInt32)(FInv0[(byte)T1[2]] ^ FInv1[(byte)(T1[1] >> 8)] ^ FInv2[(byte)(T1[0] >> TAESBufferSize)] ^ FInv3[(byte)(T1[3] >> 24)] ^ Key[26]);
            T0[3] = (UInt32)(FInv0[(byte)T1[3]] ^ FInv1[(byte)(T1[2] >> 8)] ^ FInv2[(byte)(T1[1] >> TAESBufferSize)] ^ FInv3[(byte)(T1[0] >> 24)] ^ Key[27]);
            T1[0] = (UInt32)(FInv0[(byte)T0[0]] ^ FInv1[(byte)(T0[3] >> 8)] ^ FInv2[(byte)(T0[2] >> TAESBufferSize)] ^ FInv3[(byte)(T0[1] >> 24)] ^ Key[20]);
            T1[1] = (UInt32)(FInv0[(byte)T0[1]] ^ FInv1[(byte)(T0[0] >> 8)] ^ FInv2[(byte)(T0[3] >> TAESBufferSize)] ^ FInv3[(byte)(T0[2] >> 24)] ^ Key[21]);
            T1[2] = (UInt32)(FInv0[(byte)T0[2]] ^ FInv1[(byte)(T0[1] >> 8)] ^ FInv2[(byte)(T0[0] >> TAESBufferSize)] ^ FInv3[(byte)(T0[3] >> 24)] ^ Key[22]);
            T1[3] = (UInt32)(FInv0[(byte)T0[3]] ^ FInv1[(byte)(T0[2] >> 8)] ^ FInv2[(byte)(T0[1] >> TAESBufferSize)] ^ FInv3[(byte)(T0[0] >> 24)] ^ Key[23]);
            T0[0] = (UInt32)(FInv0[(byte)T1[0]] ^ FInv1[(byte)(T1[3] >> 8)] ^ FInv2[(byte)(T1[2] >> TAESBufferSize)] ^ FInv3[(byte)(T1[1] >> 24)] ^ Key[TAESBufferSize]);
            T0[1] = (UInt32)(FInv0[(byte)T1[1]] ^ FInv1[(byte)(T1[0] >> 8)] ^ FInv2[(byte)(T1[3] >> TAESBufferSize)] ^ FInv3[(byte)(T1[2] >> 24)] ^ Key[17]);
            T0[2] = (UInt32)(FInv0[(byte)T1[2]] ^ FInv1[(byte)(T1[1] >> 8)] ^ FInv2[(byte)(T1[0] >> TAESBufferSize)] ^ FInv3[(byte)(T1[3] >> 24)] ^ Key[18]);
            T0[3] = (UInt32)(FInv0[(byte)T1[3]] ^ FInv1[(byte)(T1[2] >> 8)] ^ FInv2[(byte)(T1[1] >> TAESBufferSize)] ^ FInv3[(byte)(T1[0] >> 24)] ^ Key[19]);
            T1[0] = (UInt32)(FInv0[(byte)T0[0]] ^ FInv1[(byte)(T0[3] >> 8)] ^ FInv2[(byte)(T0[2] >> TAESBufferSize)] ^ FInv3[(byte)(T0[1] >> 24)] ^ Key[12]);
            T1[1] = (UInt32)(FInv0[(byte)T0[1]] ^ FInv1[(byte)(T0[0] >> 8)] ^ FInv2[(byte)(T0[3] >> TAESBufferSize)] ^ FInv3[(byte)(T0[2] >> 24)] ^ Key[13]);
            T1[2] = (UInt32)(FInv0[(byte)T0[2]] ^ FInv1[(byte)(T0[1] >> 8)] ^ FInv2[(byte)(T0[0] >> TAESBufferSize)] ^ FInv3[(byte)(T0[3] >> 24)] ^ Key[14]);
            T1[3] = (UInt32)(FInv0[(byte)T0[3]] ^ FInv1[(byte)(T0[2] >> 8)] ^ FInv2[(byte)(T0[1] >> TAESBufferSize)] ^ FInv3[(byte)(T0[0] >> 24)] ^ Key[15]);
            T0[0] = (UInt32)(FInv0[(byte)T1[0]] ^ FInv1[(byte)(T1[3] >> 8)] ^ FInv2[(byte)(T1[2] >> TAESBufferSize)] ^ FInv3[(byte)(T1[1] >> 24)] ^ Key[8]);
            T0[1] = (UInt32)(FInv0[(byte)T1[1]] ^ FInv1[(byte)(T1[0] >> 8)] ^ FInv2[(byte)(T1[3] >> TAESBufferSize)] ^ FInv3[(byte)(T1[2] >> 24)] ^ Key[9]);
            T0[2] = (UInt32)(FInv0[(byte)T1[2]] ^ FInv1[(byte)(T1[1] >> 8)] ^ FInv2[(byte)(T1[0] >> TAESBufferSize)] ^ FInv3[(byte)(T1[3] >> 24)] ^ Key[10]);
            T0[3] = (UInt32)(FInv0[(byte)T1[3]] ^ FInv1[(byte)(T1[2] >> 8)] ^ FInv2[(byte)(T1[1] >> TAESBufferSize)] ^ FInv3[(byte)(T1[0] >> 24)] ^ Key[11]);
            // This is the last full table round, keyed by Key[4..7]. Counting from Key[44..47], it
            // is the eleventh round, and it leaves the state in T1.
            T1[0] = (UInt32)(FInv0[(byte)T0[0]] ^ FInv1[(byte)(T0[3] >> 8)] ^ FInv2[(byte)(T0[2] >> TAESBufferSize)] ^ FInv3[(byte)(T0[1] >> 24)] ^ Key[4]);
            T1[1] = (UInt32)(FInv0[(byte)T0[1]] ^ FInv1[(byte)(T0[0] >> 8)] ^ FInv2[(byte)(T0[3] >> TAESBufferSize)] ^ FInv3[(byte)(T0[2] >> 24)] ^ Key[5]);
            T1[2] = (UInt32)(FInv0[(byte)T0[2]] ^ FInv1[(byte)(T0[1] >> 8)] ^ FInv2[(byte)(T0[0] >> TAESBufferSize)] ^ FInv3[(byte)(T0[3] >> 24)] ^ Key[6]);
            T1[3] = (UInt32)(FInv0[(byte)T0[3]] ^ FInv1[(byte)(T0[2] >> 8)] ^ FInv2[(byte)(T0[1] >> TAESBufferSize)] ^ FInv3[(byte)(T0[0] >> 24)] ^ Key[7]);
            // The final round picks bytes with the same row pattern as the earlier rounds. Each
            // LFInv result is shifted into its own byte position instead of being looked up as a
            // whole word, so these four words combine no table words across rows. Key[0..3], the
            // first schedule group, is XORed in, and the plaintext words end up in T0.
            T0[0] = (UInt32)(LFInv[(byte)T1[0]] ^ (LFInv[(byte)(T1[3] >> 8)] << 8) ^ (LFInv[(byte)(T1[2] >> TAESBufferSize)] << TAESBufferSize) ^ (LFInv[(byte)(T1[1] >> 24)] << 24) ^ Key[0]);
            T0[1] = (UInt32)(LFInv[(byte)T1[1]] ^ (LFInv[(byte)(T1[0] >> 8)] << 8) ^ (LFInv[(byte)(T1[3] >> TAESBufferSize)] << TAESBufferSize) ^ (LFInv[(byte)(T1[2] >> 24)] << 24) ^ Key[1]);
            T0[2] = (UInt32)(LFInv[(byte)T1[2]] ^ (LFInv[(byte)(T1[1] >> 8)] << 8) ^ (LFInv[(byte)(T1[0] >> TAESBufferSize)] << TAESBufferSize) ^ (LFInv[(byte)(T1[3] >> 24)] << 24) ^ Key[2]);
            T0[3] = (UInt32)(LFInv[(byte)T1[3]] ^ (LFInv[(byte)(T1[2] >> 8)] << 8) ^ (LFInv[(byte)(T1[1] >> TAESBufferSize)] << TAESBufferSize) ^ (LFInv[(byte)(T1[0] >> 24)] << 24) ^ Key[3]);
            // Unpacks each word low byte first, mirroring the input packing, so byte k of the
            // block comes back at OutIndex + k. The masks 255, 65280, 16711680 and 4278190080
            // isolate bytes 0 through 3 of the word before the shift.
            OutBuf[0 + OutIndex] = (Byte)(T0[0] & 255);
            OutBuf[1 + OutIndex] = (Byte)((T0[0] & 65280) >> 8);
            OutBuf[2 + OutIndex] = (Byte)((T0[0] & 16711680) >> TAESBufferSize);
            OutBuf[3 + OutIndex] = (Byte)((T0[0] & 4278190080) >> 24);
            OutBuf[4 + OutIndex] = (Byte)(T0[1] & 255);
            OutBuf[5 + OutIndex] = (Byte)((T0[1] & 65280) >> 8);
            OutBuf[6 + OutIndex] = (Byte)((T0[1] & 16711680) >> TAESBufferSize);
            OutBuf[7 + OutIndex] = (Byte)((T0[1] & 4278190080) >> 24);
            OutBuf[8 + OutIndex] = (Byte)(T0[2] & 255);
            OutBuf[9 + OutIndex] = (Byte)((T0[2] & 65280) >> 8);
            OutBuf[10 + OutIndex] = (Byte)((T0[2] & 16711680) >> TAESBufferSize);
            OutBuf[11 + OutIndex] = (Byte)((T0[2] & 4278190080) >> 24);
            // If OutBuf is shorter than OutIndex + 16, an exception is thrown partway through
            // these stores, and the bytes written before the failing index stay in OutBuf.
            OutBuf[12 + OutIndex] = (Byte)(T0[3] & 255);
            OutBuf[13 + OutIndex] = (Byte)((T0[3] & 65280) >> 8);
            OutBuf[14 + OutIndex] = (Byte)((T0[3] & 16711680) >> TAESBufferSize);
            OutBuf[15 + OutIndex] = (Byte)((T0[3] & 4278190080) >> 24);
        }
        #endregion
    }
#pragma warning restore 109, 114, 219, 429, 168, 162
}
