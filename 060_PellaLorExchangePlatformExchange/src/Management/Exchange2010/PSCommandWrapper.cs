using System;

using PellaLor.Common.Reflection;
using PellaLor.Common.Reflection.GAC;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2010
{
    /// <summary>
    /// The commands of a PowerShell object (the engine's PSCommand) with their parameters.
    /// </summary>
    internal sealed class PSCommandWrapper : WrappedObject, ICommand<PSCommandWrapper>
    {
        static PSCommandWrapper()
        {
            ManagementLoader.EnsureLoad();
        }

        internal PSCommandWrapper()
        {
            _wrappedType = ManagementLoader.GetType("System.Management.Automation.PSCommand", AssemblyCacheEnumEx.GetAssembly(ManagementLoader.SYSTEM_MANAGEMENT_AUTOMATION));
            _wrappedObject = Activator.CreateInstance(_wrappedType);
        }

        internal PSCommandWrapper(Object wrappedObject) : base(wrappedObject)
        {
        }

        internal PSCommandWrapper AddCommand(String command)
        {
            Invoke(GetMethodInfo("AddCommand", new Type[] { typeof(String) }), new Object[] { command });
            return this;
        }

        public PSCommandWrapper AddParameter(String parameterName)
        {
            Invoke(GetMethodInfo("AddParameter", new Type[] { typeof(String) }), new Object[] { parameterName });
            return this;
        }

        public PSCommandWrapper AddParameter(String parameterName, Object value)
        {
            Invoke(GetMethodInfo("AddParameter", new Type[] { typeof(String), typeof(Object) }), new Object[] { parameterName, value });
            return this;
        }
    }
}
