using System;
using System.Text;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Security;

namespace PellaLor.Common.Web.WebServices
{
    /// <summary>
    /// Token generation class for webservice authorization.
    /// </summary>
    public sealed class TokenGenerator
    {
        /// <summary>
        /// Gets the length of the salt words to generate.
        /// </summary>
        private const int SALT_WORD_LENGTH = 8;

        #region Public Methods

        /// <summary>
        /// Generates a token given a date and time.
        /// </summary>
        /// <param name="tokenTime">Datetime from which token must be created.</param>
        /// <returns>Token that holds the datetime.</returns>
        public static string GenerateToken(DateTime tokenTime)
        {
            // Since we're using symetric encryption, this token is not secure, but
            // it will do in this case where we only want to demonstrate the concept of tokens.
            try
            {
                // create time in textual representation
                string tokenStr = MailStrategy.ConvertDateTimeToMailDateTime(tokenTime);
                // The salt is SALT_WORD_LENGTH characters long and is appended as hex, so it adds
                // 2 * SALT_WORD_LENGTH characters (16) to the end of the token.
                string salt = Cryptography.GenerateSalt(SALT_WORD_LENGTH);
                string token = Cryptography.SymmetricEncryptStringSF(tokenStr, salt);

                // Add salt word to end of token
                // salt must be hexified because SymmetricEncryptString returns a string 
                // of binary octets (bytes of data) in Base64 representation 
                byte[] salt_bytes = Encoding.UTF8.GetBytes(salt);
                token += Conversion.ConvertToHexString(salt_bytes);

                return token;
            }
            catch
            { }

            // Any failure gives null instead of throwing.
            return null;
        }

        /// <summary>
        /// Decrypts a token and returns its contents as a date.
        /// </summary>
        /// <param name="token">Token that holds a datetime.</param>
        /// <returns>Datetime from the token. DateTime.MinValue, if token empty or cannot parse.</returns>
        public static DateTime DecryptToken(string token)
        {
            try
            {
                // Get salt by splitting hexified string, which holds the salt, and convert it back to bytes
                // SymmetricDecryptString expects an encrypted "string" which is byte data in Base64 representation
                string unhexifiedSaltStr = Encoding.UTF8.GetString(Conversion.ConvertHexToBytes(token.Substring(token.Length - (2 * SALT_WORD_LENGTH))));
                string timeStr = Cryptography.SymmetricDecryptStringSF(token.Substring(0, token.Length - (2 * SALT_WORD_LENGTH)), unhexifiedSaltStr);
                return MailStrategy.ConvertMailDateTimeToDateTime(timeStr);
            }
            catch
            { }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Generates an authorization string.
        /// </summary>
        /// <param name="token">The token to use in authorization.</param>
        /// <param name="secretWord">The secret word.</param>
        /// <param name="salt">The salt.</param>
        /// <returns>The authorization string or null in case of errors.</returns>
        public static string GenerateAuthorizationString(string token, string secretWord, out string salt)
        {
            try
            {
                salt = Cryptography.GenerateSalt(SALT_WORD_LENGTH);
                string authorizationToken = Cryptography.SymmetricEncryptString(token, secretWord, salt);
                // The salt is handed out as hex; DecryptAuthorizationString converts it back
                // before use, so both must stay in step.
                salt = Conversion.ConvertStringToHexString(salt);
                return authorizationToken;
            }
            catch
            {
            }

            // On failure the out salt is empty and the result null.
            salt = String.Empty;
            return null;
        }        

        /// <summary>
        /// Decrypts an authorization string.
        /// </summary>
        /// <param name="auth">Authorization string.</param>
        /// <param name="secretWord">The secret word.</param>
        /// <param name="salt">The salt.</param>
        /// <returns>The decrypted string or null in case of errors</returns>
        public static string DecryptAuthorizationString(string auth, string secretWord, string salt)
        {
            try
            {
                // Expects the hex salt produced by GenerateAuthorizationString; any decoding or
                // decryption error returns null.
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
