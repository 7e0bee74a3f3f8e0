/*
 * Creates and reads time-stamped tokens and wraps them in authorization strings. GenerateToken
 * encrypts a formatted creation time with a fresh salt and appends that salt as hex, and
 * DecryptToken splits the suffix off to recover the time. GenerateAuthorizationString encrypts a
 * token with a secret word and a new salt, and DecryptAuthorizationString reverses it. Every
 * method swallows exceptions and returns null, an empty salt or DateTime.MinValue.
 */
using System;
using System.Text;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Security;
using PellaLor.Common.Web.Controls.WebServices;

namespace PellaLor.Common.Web.Controls.WebServices
{
    /// <summary>
    /// A class to generate password tokens
    /// </summary>
    public sealed class TokenGenerator
    {
        #region Methods

        private const int SALT_WORD_LENGTH = 8;

        /// <summary>
        /// Generates a PellaLor token
        /// </summary>
        /// <param name="tokenTime">The creation time of the token</param>        
        /// <returns>The resulting token</returns>
        public static string GenerateToken(DateTime tokenTime)
        {
            try
            {
                // Formatted as a mail date string so DecryptToken can parse it back with
                // ConvertMailDateTimeToDateTime.
                string timeString = MailStrategy.ConvertDateTimeToMailDateTime(tokenTime);
                string salt = Cryptography.GenerateSalt(SALT_WORD_LENGTH);
                string key = Cryptography.SymmetricEncryptStringSF(timeString, salt);
                byte[] temp = System.Text.Encoding.UTF8.GetBytes(salt);
                // The token is the ciphertext followed by the hex of the salt's UTF-8 bytes, so
                // the salt travels inside the token.
                key += Conversion.ConvertToHexString(temp);                
                return key;
            }
            catch
            { }
            return null;
        }

        /// <summary>
        /// Decrypts a token
        /// </summary>
        /// <param name="token">The token</param>        
        /// <returns>The time the token was created</returns>
        public static DateTime DecryptToken(string token)
        {
            try
            {
                // The last 16 characters are read as the hex salt, so the split matches
                // GenerateToken only when the salt encodes to exactly 16 hex characters (8 UTF-8
                // bytes); everything before them is the ciphertext.
                string salt = System.Text.Encoding.UTF8.GetString(Conversion.ConvertHexToBytes(token.Substring(token.Length - 
                                                                8 * 2)));
                string decString = Cryptography.SymmetricDecryptStringSF(token.Substring(0, token.Length - (8 * 2)), salt);
                return MailStrategy.ConvertMailDateTimeToDateTime(decString);
            }
            catch
            { }
            // Any failure ends here, such as a null or too-short token, malformed hex or a failed
            // decrypt. DateTime.MinValue plus ten minutes lies far in the past, so
            // ValidateSecurity rejects it.
            return DateTime.MinValue;
        }

        /// <summary>
        /// Generates an authorization string
        /// </summary>
        /// <param name="token">The password token to encrypt</param>        
        /// <param name="secretWord">The secret word to encrypt with</param>
        /// <param name="salt">The hex encoded salt used for encryption</param>     
        /// <returns>The authorization string</returns>
        public static string GenerateAuthorizationString(string token, string secretWord, out string salt)
        {
            try
            {
                salt = Cryptography.GenerateSalt(SALT_WORD_LENGTH);
                string key = Cryptography.SymmetricEncryptString(token, secretWord, salt);
                // Hex-encoded only after encryption has used the plain salt; callers receive and
                // send back this hex form.
                salt = Conversion.ConvertStringToHexString(salt);
                return key;
            }
            catch
            { }
            salt = String.Empty;
            return null;
        }


        /// <summary>
        /// Decrypts the authorization string with the secret word
        /// </summary>
        /// <param name="auth">The password token to decrypt</param>        
        /// <param name="secretWord">The secret word to decrypt with</param>
        /// <param name="salt">The salt used for encryption</param>
        /// <returns>The decrypted token</returns>
        public static string DecryptAuthorizationString(string auth, string secretWord, string salt)
        {
            try
            {
                // Turns the hex salt from GenerateAuthorizationString back into its string form;
                // salt and secret word must match the ones used for encryption.
                salt = Conversion.ConvertHexToString(salt);
                return Cryptography.SymmetricDecryptString(auth, secretWord, salt);
            }
            catch
            { }
            return null;
        }

        #endregion
    }
}
