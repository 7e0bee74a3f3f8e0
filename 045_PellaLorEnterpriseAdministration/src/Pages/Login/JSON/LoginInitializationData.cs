/*
 * Builds the JSON body returned by the "remember" method. The remembered username and usergroup
 * name may both be null, and two flags tell the login form whether to show the usergroup field and
 * the forgot-password link. Values are fixed in the constructor and written under the attribute
 * names the client script reads.
 */
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Administration.Pages.Login.JSON
{
    internal sealed class LoginInitializationData : IJSONWritableObject, IJSONWritableObjectWithSurrogate
    {
        private readonly string _username;
        private readonly string _usergroupName;
        private readonly bool _showUsergroupName;
        private readonly bool _showForgotPassword;

        internal LoginInitializationData(string username, string usergroupName, bool showUsergroupName, bool showForgotPassword)
        {
            _username = username;
            _usergroupName = usergroupName;
            _showUsergroupName = showUsergroupName;
            _showForgotPassword = showForgotPassword;
        }

        /// <summary>
        /// All four attributes are written on every call in this order, including the null strings
        /// of the empty response.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("Username", _username, true),
                writer.CreateAttributeSerializer("UsergroupName", _usergroupName, true),
                writer.CreateAttributeSerializer("ShowUsergroupName", _showUsergroupName, true),
                writer.CreateAttributeSerializer("ShowForgotPassword", _showForgotPassword, true));
        }
    }
}
