/*
 * Wraps one plugin user for JSON output as an object with its username, name and an array of SMTP
 * addresses.
 */
namespace PellaLor.Enterprise.Administration.WebMethods.AutoComplete.JSON
{
    #region Namespace using directives

    using PellaLor.Common.IO.Serialization.JSON;
    using PellaLor.Common.Plugin.v1.UserDirectory;

    #endregion

    /// <summary>
    /// A JSON container for a single mailbox auto-complete result.
    /// </summary>
    public sealed class AutoCompleteMailboxResult : IJSONWritableObject, IJSONWritableObjectWithSurrogate
    {
        #region Public Constructors

        internal AutoCompleteMailboxResult(IPluginUser user)
        {
            _user = user;
        }
        #endregion Public Constructors

        #region IJSONWritableObject Interface

        public void JsonSerialize(JsonWriter writer)
        {
            // The three attributes are written in this order, with SMTP holding the array built by
            // GetSMTPAddresses.
            writer.Serialize(
                writer.CreateAttributeSerializer("Username", _user.Username, true),
                writer.CreateAttributeSerializer("Name", _user.Name, true),
                writer.CreateAttributeSerializer("SMTP", GetSMTPAddresses(), true)
            );
        }

        #endregion IJSONWritableObject Interface

        #region Private Members
        private readonly IPluginUser _user;

        /// <summary>
        /// Puts the primary address first, then the secondary ones in their stored order. With two
        /// secondaries the array holds three entries, and with none it holds only the primary.
        /// </summary>
        private string[] GetSMTPAddresses()
        {
            int secondaryCount = _user.SecondarySMTPAddresses.Length;
            string[] smtps = new string[1 + secondaryCount];
            smtps[0] = _user.PrimarySMTPAddress;
            for(int i = 0; i != secondaryCount; i++)
            {
                smtps[i + 1] = _user.SecondarySMTPAddresses[i];
            }
            return smtps;
        }
        #endregion Private Members
    }
}
