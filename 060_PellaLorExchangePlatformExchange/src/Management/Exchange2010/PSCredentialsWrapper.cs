/*
 * Creates a credential object from a user name and a SecureString by reflection. The type is
 * resolved from the automation assembly after the static constructor has ensured that assembly is
 * loaded.
 */
using System;
using PellaLor.Common.Reflection;
using System.Security;
using PellaLor.Common.Reflection.GAC;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2010
{
    internal sealed class PSCredentialsWrapper : WrappedObject
    {
        static PSCredentialsWrapper()
        {
            ManagementLoader.EnsureLoad();
        }

        private PSCredentialsWrapper()
        {
        }

        internal PSCredentialsWrapper(String username, SecureString password)
        {
            this._wrappedType = ManagementLoader.GetType("System.Management.Automation.PSCredential", AssemblyCacheEnumEx.GetAssembly(ManagementLoader.SYSTEM_MANAGEMENT_AUTOMATION));
            // The arguments are matched to a constructor taking the user name followed by the
            // password.
            this._wrappedObject = Activator.CreateInstance(this._wrappedType, new Object[] { username, password });
        }
    }
}
