/*
 * Builds and drives a runspace configuration object through reflection, resolving its type by name
 * from the automation assembly at run time. Create calls that type's public static parameterless
 * Create and wraps the result. Both AddPSSnapIn overloads look up the two-parameter AddPSSnapIn on
 * the wrapped object and pass the snap-in name to it.
 */
using System;
using System.Reflection;
using PellaLor.Common.Reflection;
using PellaLor.Common.Reflection.GAC;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2007
{
    internal sealed class RunspaceConfigurationWrapper : WrappedObject
    {
        static RunspaceConfigurationWrapper()
        {  
            ManagementLoader.EnsureLoad();
        }

        private RunspaceConfigurationWrapper()
        {
        }

        private RunspaceConfigurationWrapper(Object wrappedObject) : base(wrappedObject)
        {
        }

        internal static RunspaceConfigurationWrapper Create()
        {
            Type type = ManagementLoader.GetType("System.Management.Automation.Runspaces.RunspaceConfiguration", AssemblyCacheEnumEx.GetAssembly(ManagementLoader.SYSTEM_MANAGEMENT_AUTOMATION));
            
            // Matching against an empty parameter array selects only the parameterless overload,
            // and GetMethod returns null if there is none.
            MethodInfo mi = type.GetMethod("Create", BindingFlags.Static | BindingFlags.Public, null, new Type[] {}, new ParameterModifier[] {});

                return new RunspaceConfigurationWrapper(mi.Invoke(null, new object[] { }));

        }

        internal Object AddPSSnapIn(String name)
        {
            Type type = ManagementLoader.GetType("System.Management.Automation.Runspaces.PSSnapInException", AssemblyCacheEnumEx.GetAssembly(ManagementLoader.SYSTEM_MANAGEMENT_AUTOMATION));

            Object exception = null;
            // The second parameter is by-reference, so MakeByRefType is needed for the lookup to
            // match the method's signature.
            MethodInfo mi = GetMethodInfo("AddPSSnapIn", new Type[] { typeof(String), type.MakeByRefType() });
            return Invoke(mi, name, exception);
        }

        internal Object AddPSSnapIn(String name, out Exception warning)
        {
            Type type = ManagementLoader.GetType("System.Management.Automation.Runspaces.PSSnapInException", AssemblyCacheEnumEx.GetAssembly(ManagementLoader.SYSTEM_MANAGEMENT_AUTOMATION));

            // An out parameter must be assigned on every path, so it starts as null.
            warning = null;
            MethodInfo mi = GetMethodInfo("AddPSSnapIn", new Type[] { typeof(String), type.MakeByRefType() });
            return Invoke(mi, name, warning);
        }
    }
}
