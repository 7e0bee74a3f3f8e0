using System;
using System.Security.Cryptography;

namespace PellaLor.Common.Security
{
    /// <summary>
    /// The "modified ARC4" of the browser's crypto library (2.0.0-crypto-sha1-hmac-pbkdf2-marc4.js, Crypto.MARC4): ARC4 that
    /// drops the first 1536 bytes of its key stream. The server encrypts the values of secure text boxes with it for the browser
    /// (ExSecureTextBox), whose Crypto.MARC4.decrypt takes the first 16 bytes of the cipher text as its initialization vector.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class MARC4
    {
        /// <summary>Key stream bytes dropped before the first byte is enciphered.</summary>
        public const int DROP = 1536;

        /// <summary>Length of the initialization vector in front of the cipher text.</summary>
        public const int IV_LENGTH = 16;

        /// <summary>
        /// Encrypts <paramref name="message"/> with the key bytes <paramref name="key"/>: 16 random bytes (the vector the
        /// browser's decrypt skips; with a byte key it does not enter the key) followed by the enciphered message.
        /// </summary>
        public static byte[] Encrypt(byte[] message, byte[] key)
        {
            if (message == null)
                throw new ArgumentNullException("message");
            byte[] result = new byte[IV_LENGTH + message.Length];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] iv = new byte[IV_LENGTH];
                rng.GetBytes(iv);
                Buffer.BlockCopy(iv, 0, result, 0, IV_LENGTH);
            }
            Buffer.BlockCopy(message, 0, result, IV_LENGTH, message.Length);
            Apply(result, IV_LENGTH, key);
            return result;
        }

        /// <summary>
        /// Decrypts what <see cref="Encrypt"/> (or the browser's Crypto.MARC4.encrypt with a byte key) made.
        /// </summary>
        public static byte[] Decrypt(byte[] cipherText, byte[] key)
        {
            if (cipherText == null)
                throw new ArgumentNullException("cipherText");
            if (cipherText.Length < IV_LENGTH)
                throw new ArgumentException("The cipher text is shorter than its initialization vector.", "cipherText");
            byte[] message = new byte[cipherText.Length - IV_LENGTH];
            Buffer.BlockCopy(cipherText, IV_LENGTH, message, 0, message.Length);
            Apply(message, 0, key);
            return message;
        }

        /// <summary>
        /// XORs data[offset..] with the ARC4 key stream of <paramref name="key"/> after dropping <see cref="DROP"/> bytes.
        /// </summary>
        private static void Apply(byte[] data, int offset, byte[] key)
        {
            if (key == null || key.Length == 0)
                throw new ArgumentException("The key is empty.", "key");

            byte[] s = new byte[256];
            for (int n = 0; n < 256; n++)
                s[n] = (byte)n;

            int i;
            int j = 0;
            byte temp;
            for (i = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 0xFF;
                temp = s[i]; s[i] = s[j]; s[j] = temp;
            }

            i = j = 0;
            for (int k = -DROP; k < data.Length - offset; k++)
            {
                i = (i + 1) & 0xFF;
                j = (j + s[i]) & 0xFF;
                temp = s[i]; s[i] = s[j]; s[j] = temp;
                if (k < 0)
                    continue;
                data[offset + k] ^= s[(s[i] + s[j]) & 0xFF];
            }
        }
    }
}
