using System;
using System.Reflection;
using PellaLor.Common.Reflection.GAC;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2010
{
    /// <summary>
    /// Creates a remote runspace of the engine over a connection to a server's Exchange shell.
    /// </summary>
    internal static class RunspaceFactory2010Wrapper
    {
        static RunspaceFactory2010Wrapper()
        {
            ManagementLoader.EnsureLoad();
        }

        internal static Runspace2010Wrapper CreateRunspace(WSManConnectionInfoWrapper connectionInfo)
        {
            Type type = ManagementLoader.GetType("System.Management.Automation.Runspaces.RunspaceFactory", AssemblyCacheEnumEx.GetAssembly(ManagementLoader.SYSTEM_MANAGEMENT_AUTOMATION));
            Type connectionInfoType = ManagementLoader.GetType("System.Management.Automation.Runspaces.RunspaceConnectionInfo", AssemblyCacheEnumEx.GetAssembly(ManagementLoader.SYSTEM_MANAGEMENT_AUTOMATION));
            MethodInfo mi = type.GetMethod("CreateRunspace", BindingFlags.Static | BindingFlags.Public, null, new Type[] { connectionInfoType }, null);

            return new Runspace2010Wrapper(mi.Invoke(null, new Object[] { connectionInfo.InternalObject }));
        }
    }
}
