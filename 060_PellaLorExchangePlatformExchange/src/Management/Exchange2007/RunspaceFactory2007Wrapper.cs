using System;
using System.Reflection;
using PellaLor.Common.Reflection.GAC;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2007
{
    /// <summary>
    /// Creates a local runspace of the engine over a runspace configuration (with the Exchange snap-in added).
    /// </summary>
    internal static class RunspaceFactory2007Wrapper
    {
        static RunspaceFactory2007Wrapper()
        {
            ManagementLoader.EnsureLoad();
        }

        internal static Runspace2007Wrapper CreateRunspace(RunspaceConfigurationWrapper runspaceConfiguration)
        {
            Type type = ManagementLoader.GetType("System.Management.Automation.Runspaces.RunspaceFactory", AssemblyCacheEnumEx.GetAssembly(ManagementLoader.SYSTEM_MANAGEMENT_AUTOMATION));
            MethodInfo mi = type.GetMethod("CreateRunspace", BindingFlags.Static | BindingFlags.Public, null, new Type[] { runspaceConfiguration.InternalType }, null);

            return new Runspace2007Wrapper(mi.Invoke(null, new Object[] { runspaceConfiguration.InternalObject }));
        }
    }
}
