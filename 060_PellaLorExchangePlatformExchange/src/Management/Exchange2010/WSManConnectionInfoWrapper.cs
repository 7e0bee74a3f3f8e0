using System;

using PellaLor.Common.Reflection;
using PellaLor.Common.Reflection.GAC;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2010
{
    /// <summary>
    /// The connection to a server's remote Exchange shell: its URI, the shell's schema and the credentials, and the
    /// authentication mechanism to use (a value of AuthenticationMechanismWrapper).
    /// </summary>
    internal sealed class WSManConnectionInfoWrapper : WrappedObject
    {
        static WSManConnectionInfoWrapper()
        {
            ManagementLoader.EnsureLoad();
        }

        internal WSManConnectionInfoWrapper(Uri uri, String shellUri, PSCredentialsWrapper credential)
        {
            _wrappedType = ManagementLoader.GetType("System.Management.Automation.Runspaces.WSManConnectionInfo", AssemblyCacheEnumEx.GetAssembly(ManagementLoader.SYSTEM_MANAGEMENT_AUTOMATION));
            _wrappedObject = Activator.CreateInstance(_wrappedType, new Object[] { uri, shellUri, credential.InternalObject });
        }

        internal Int32 AuthenticationMechanism
        {
            get { return Convert.ToInt32(GetPropertyValue(GetPropertyInfo("AuthenticationMechanism"))); }
            set
            {
                var property = GetPropertyInfo("AuthenticationMechanism");
                property.SetValue(_wrappedObject, Enum.ToObject(property.PropertyType, value), null);
            }
        }
    }
}
