/*
 * Each method takes a source array, offset and length plus a destination array, offset and length,
 * and returns an int. EncodeHC has the same shape as Encode, and Decode adds a knownOutputLength
 * flag.
 */
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Compression.LZ4
{
    /// <summary>LZ4 compression service contract working on caller supplied buffers.</summary>
    [ComVisible(false)]
    internal interface ILZ4Service
    {
        int Encode(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength);

        int EncodeHC(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength);

        int Decode(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength, bool knownOutputLength);
    }
}
