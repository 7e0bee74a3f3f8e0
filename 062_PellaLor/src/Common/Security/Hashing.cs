using System.Security.Cryptography;
using System.Text;

namespace PellaLor.Common.Security
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class Hashing
    {
        /// <summary>
        /// Uses UTF-8, so the same text gives the same hash on every machine.
        /// </summary>
        public static string MD5Hash(string data)
        {
            return MD5Hash(data, Encoding.UTF8);
        }

        public static string MD5Hash(string data, Encoding encoding)
        {
            using (HashAlgorithm algorithm = new MD5CryptoServiceProvider())
            {
                return HashData(data, encoding, algorithm);
            }
        }

        /// <summary>
        /// The SHA-256 digest of the UTF-8 text as a hex string (64 characters), as the database
        /// user directories keep passwords.
        /// </summary>
        public static string SHA256Hash(string data)
        {
            using (HashAlgorithm algorithm = new SHA256Managed())
            {
                return HashData(data, Encoding.UTF8, algorithm);
            }
        }

        /// <summary>
        /// The SHA-256 digest of the bytes as a hex string (64 characters).
        /// </summary>
        public static string SHA256Hash(byte[] data, int offset, int count)
        {
            using (HashAlgorithm algorithm = new SHA256Managed())
            {
                return HashData(data, offset, count, algorithm);
            }
        }

        /// <summary>
        /// Throws on null data.
        /// </summary>
        private static string HashData(string data, Encoding encoding, HashAlgorithm algorithm)
        {
            byte[] value = encoding.GetBytes(data);
            return HashData(value, 0, value.Length, algorithm);
        }

        private static string HashData(byte[] data, int offset, int count, HashAlgorithm algorithm)
        {
            // The 16-byte MD5 digest becomes a hex string through Conversion, giving 32
            // characters.
            return Conversion.ConvertToHexString(algorithm.ComputeHash(data, offset, count));
        }
    }
}
