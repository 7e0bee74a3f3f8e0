using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace PellaLor.Exchange.Toolbar.OWA.Processing.Microsoft_Exchange_Security_Authorization
{
    /// <summary>
    /// Late-bound wrapper of the identity that the web mail server of Exchange 2013 and later gives its requests
    /// (Microsoft.Exchange.Security.Authorization.WindowsTokenIdentity, in the server's own assembly, which this
    /// assembly does not reference): its access token.
    /// </summary>
    [ComVisible(false)]
    sealed class WindowsTokenIdentityWrapper
    {
        readonly object _identity;

        internal WindowsTokenIdentityWrapper(IIdentity identity)
        {
            _identity = identity;
        }

        internal ClientSecurityContextWrapper AccessToken
        {
            get { return new ClientSecurityContextWrapper(GetProperty(_identity, "AccessToken")); }
        }

        /// <summary>
        /// Throws where the object has no such property (another kind of identity).
        /// </summary>
        static object GetProperty(object target, string name)
        {
            PropertyInfo property = target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (property == null)
            {
                throw new MissingMemberException(target.GetType().FullName, name);
            }
            return property.GetValue(target, null);
        }

        /// <summary>
        /// The identity's access token: the user's SID.
        /// </summary>
        internal sealed class ClientSecurityContextWrapper
        {
            readonly object _token;

            internal ClientSecurityContextWrapper(object token)
            {
                _token = token;
            }

            internal string UserSid
            {
                get { return Convert.ToString(GetProperty(_token, "UserSid")); }
            }
        }
    }
}
