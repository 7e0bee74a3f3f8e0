/*
 * Security attributes that accept a call only when it carries a token created within the last ten
 * minutes. The check unwraps the authorization string held in Token using SecureWord and Salt,
 * then reads the token's creation time.
 */
using System;
using System.Xml.Serialization;

namespace PellaLor.Common.Web.Controls.WebServices
{
    /// <summary>
    /// Contains security attributes for web services
    /// </summary>
    public class WebServiceSecurityAttributes : NoSecurityAttributes
    {
        #region Methods

        private string _salt = "";

        private string _secureWord = "";        

        #region Properties

        /// <summary>
        /// The secret encryption word. Should not be sent over a network.
        /// </summary>
        public string SecureWord
        {
            get
            {
                return _secureWord;
            }
            set
            {
                _secureWord = value;
            }
        }

        /// <summary>
        /// The salt used for encryption
        /// </summary>
        public string Salt
        {
            get
            {
                return _salt;
            }
            set
            {
                _salt = value;
            }
        }
        #endregion

        /// <summary>
        /// Validates the security attributes
        /// </summary>
        /// <returns>True if validated ok</returns>
        public override bool ValidateSecurity()
        {
            // The first of two layers: the inherited _token is decrypted with the secret word and
            // salt into the inner token, which DecryptToken then turns into a creation time; a
            // null or empty result is rejected.
            string tokenString = TokenGenerator.DecryptAuthorizationString(_token, _secureWord, _salt);            
            int TOKEN_VALID_MINUTES = 10;
            if (!String.IsNullOrEmpty(tokenString))
            {
                // Accepted when creation time plus 10 minutes is after the local clock: a token
                // created at 10:00 passes at 10:09 (10:10 > 10:09) and fails at 10:11.
                if (TokenGenerator.DecryptToken(tokenString).AddMinutes(TOKEN_VALID_MINUTES) > DateTime.Now)
                    return true;                
            }
            return false;
        }

        #endregion
    }
}
