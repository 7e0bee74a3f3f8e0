/*
 * Holds the login form fields posted as JSON. Decrypt asymmetrically decrypts each non-empty
 * credential string in place and leaves null or empty values untouched. It returns the same
 * instance so it can be chained straight after deserialization. RememberMe is a plain boolean and
 * is not decrypted.
 */
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Web.WebMethods.Security;

namespace PellaLor.Enterprise.Administration.Pages.Login.JSON
{
    public sealed class LoginData
    {
        public string UsergroupName { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public bool RememberMe { get; set; }

        /// <summary>
        /// Calling this twice would try to decrypt plaintext, so it must run exactly once per
        /// deserialized object.
        /// </summary>
        internal LoginData Decrypt()
        {
            if (!string.IsNullOrEmpty(UsergroupName))
            {
                UsergroupName = EncryptionProvider.Current.AsymmetricDecryptString(UsergroupName);
            }

            if (!string.IsNullOrEmpty(Username))
            {
                Username = EncryptionProvider.Current.AsymmetricDecryptString(Username);
            }

            if (!string.IsNullOrEmpty(Password))
            {
                Password = EncryptionProvider.Current.AsymmetricDecryptString(Password);
            }
            return this;
        }
    }
}
