/*
 * Decrypts data with a key and IV derived from a password and salt. SymmetricDecryptData derives a
 * 32-byte key and a 16-byte IV with PBKDF2 (Rfc2898DeriveBytes, 1000 iterations) from the password
 * and the UTF-8 salt. It then runs the ciphertext through a RijndaelManaged decryptor that keeps
 * its default mode and padding (CBC, PKCS7). SymmetricDecryptDataSF supplies a password made from
 * a built-in SecureString followed by the salt.
 */
using System;
using System.IO;
using System.Security;
using System.Text;
using System.Security.Cryptography;

namespace PellaLor.Common.Security
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class Cryptography
    {
        /// <summary>
        /// The key is built once, when the class is first used, and is made read-only before it is
        /// stored.
        /// </summary>
        private static readonly SecureString SECRET_KEY = InitializeSecretKey();

        private static RSACryptoServiceProvider _rsa = null;

        private static SecureString InitializeSecretKey()
        {
            SecureString ss = new SecureString();
            ss.AppendChar('K');
            ss.AppendChar('E');
            ss.AppendChar('Y');
            ss.AppendChar('_');
            ss.AppendChar('H');
            ss.AppendChar('E');
            ss.AppendChar('R');
            ss.AppendChar('E');
            ss.MakeReadOnly();
            return ss;
        }

        /// <summary>
        /// Decrypts an encrypted byte array with a symetric key based on the SECRET_KEY field, 
        /// which is not stored in a string type, mixed with a salt.
        /// </summary>
        public static byte[] SymmetricDecryptDataSF(byte[] data, string salt)
        {
            // The salt is used twice: once appended to the password and once as the PBKDF2 salt.
            return SymmetricDecryptData(data, Conversion.ConvertToUnsecureString(SECRET_KEY) + salt, salt);
        }

        public static byte[] SymmetricDecryptData(byte[] data, string password, string salt)
        {
            // Null or empty input returns an empty array without deriving any key.
            if (data == null || data.Length == 0)
            {
                return new byte[0];
            }
            byte[] result = null;
            RijndaelManaged algo = null;
            Rfc2898DeriveBytes deriveBytes = null;
            ICryptoTransform transform = null;
            MemoryStream memoryStream = null;
            CryptoStream stream = null;
            try
            {
                deriveBytes = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(salt), 1000);
                algo = new RijndaelManaged();
                // Order matters here. The first 32 derived bytes become the key and the next 16
                // the IV, so the encrypting side must draw them in the same order.
                transform = algo.CreateDecryptor(deriveBytes.GetBytes(32), deriveBytes.GetBytes(16));

                memoryStream = new MemoryStream(data);
                stream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read);

                // With block padding the plaintext is never longer than the ciphertext, so a
                // buffer of data.Length is enough. For example, 32 bytes of ciphertext holding 20
                // bytes of plaintext give cbDecrypted 20 and a trimmed copy.
                result = new byte[data.Length];
                int cbDecrypted = stream.Read(result, 0, result.Length);
                // There is no catch, so a decryption failure such as a padding
                // CryptographicException reaches the caller after the finally block has disposed
                // everything.
                stream.Close();
                memoryStream.Close();
                if (cbDecrypted != result.Length)
                {
                    byte[] resultExact = new byte[cbDecrypted];
                    Buffer.BlockCopy(result, 0, resultExact, 0, cbDecrypted);
                    result = resultExact;
                }
                return result;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }
                if (memoryStream != null)
                {
                    memoryStream.Dispose();
                    memoryStream = null;
                }
                if (transform != null)
                {
                    transform.Dispose();
                    transform = null;
                }
                Functions.DisposeObject(ref algo);
                Functions.DisposeObject(ref deriveBytes);
            }
        }
    }
}
