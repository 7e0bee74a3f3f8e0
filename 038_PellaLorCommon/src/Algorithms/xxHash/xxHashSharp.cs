using K4os.Hash.xxHash;

namespace PellaLor.Common.Algorithms.xxHash
{
    /// <summary>
    /// The 32-bit xxHash (seed 0) of a byte array, the fast hash that keys the processing result
    /// cache; the work is done by the xxHash package (K4os.Hash.xxHash).
    /// </summary>
    public static class xxHashSharp
    {
        /// <summary>
        /// Calculates the 32-bit xxHash of the whole buffer.
        /// </summary>
        public static uint CalculateHash(byte[] buf)
        {
            return XXH32.DigestOf(buf, 0, buf.Length);
        }
    }
}
