/*
 * Holds a password reset request read from JSON. JsonDeserialize reads five attributes into
 * private fields, then decrypts the usergroup name, username and password with the current
 * asymmetric encryption provider. Validate then reports whether every field is filled.
 * JsonDeserialize has to run before the internal properties or Validate are used, because until
 * then the strings are null and the Guid is Guid.Empty.
 */
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Web.WebMethods.Security;
namespace PellaLor.MailGateway.Administration.Pages.Login.JSON
{
    /// <summary>
    /// Represent a client request for checking the validity of the password reset link in the password reset email.
    /// </summary>
    public sealed class ResetPasswordRequest : IJSONReadableObject, IJSONReadableObjectWithSurrogate
    {
        private string _usergroupName;

        private string _username;

        private string _password;

        private System.Guid _uniqueUserID;

        private string _checkStr;

        internal string UsergroupName
        {
            get
            {
                return _usergroupName;
            }
        }


        internal string Username
        {
            get
            {
                return _username;
            }
        }


        internal string Password
        {
            get
            {
                return _password;
            }
        }


        internal System.Guid UniqueUserID
        {
            get
            {
                return _uniqueUserID;
            }
        }


        internal string CheckStr
        {
            get
            {
                return _checkStr;
            }
        }


        public void JsonDeserialize(JsonReader reader)
        {
            // Each attribute gets a setter lambda that writes straight into its field, plus a
            // default of null or an empty Guid.
            reader.Deserialize(
                reader.CreateAttributeDeserializer<string>("UsergroupName", v => _usergroupName = v, null, true),
                reader.CreateAttributeDeserializer<string>("Username", v => _username = v, null, true),
                reader.CreateAttributeDeserializer<string>("Password", v => _password = v, null, true),
                reader.CreateAttributeDeserializer<System.Guid>("UniqueUserID", v => _uniqueUserID = v, default(System.Guid), true),
                reader.CreateAttributeDeserializer<string>("CheckStr", v => _checkStr = v, null, true)
            );

            // Only non-empty values are decrypted, so a missing or empty field stays as it was
            // read. UniqueUserID and CheckStr are kept as sent, without decryption.
            if (string.IsNullOrEmpty(_usergroupName) == false)
            {
                _usergroupName = EncryptionProvider.Current.AsymmetricDecryptString(_usergroupName);
            }

            if (string.IsNullOrEmpty(_username) == false)
            {
                _username = EncryptionProvider.Current.AsymmetricDecryptString(_username);
            }

            if (string.IsNullOrEmpty(_password) == false)
            {
                _password = EncryptionProvider.Current.AsymmetricDecryptString(_password);
            }
        }


        /// <summary>
        /// Returns true only when all four strings are non-empty and the Guid is not Guid.Empty.
        /// For example, an empty CheckStr alone makes the result false.
        /// </summary>
        internal bool Validate()
        {
            return string.IsNullOrEmpty(_usergroupName) == false
                && string.IsNullOrEmpty(_username) == false
                && string.IsNullOrEmpty(_password) == false
                && string.IsNullOrEmpty(_checkStr) == false
                && _uniqueUserID != System.Guid.Empty;
        }
    }
}
