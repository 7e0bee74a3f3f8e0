using System;

using PellaLor.Common.Reflection.GAC;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2007
{
    /// <summary>
    /// A command of a pipeline (the engine's Command) with its parameters.
    /// </summary>
    internal sealed class CommandWrapper : PellaLor.Common.Reflection.WrappedObject, ICommand<CommandWrapper>
    {
        static CommandWrapper()
        {
            ManagementLoader.EnsureLoad();
        }

        internal CommandWrapper(String command)
        {
            _wrappedType = ManagementLoader.GetType("System.Management.Automation.Runspaces.Command", AssemblyCacheEnumEx.GetAssembly(ManagementLoader.SYSTEM_MANAGEMENT_AUTOMATION));
            _wrappedObject = Activator.CreateInstance(_wrappedType, new Object[] { command });
        }

        internal CommandParameterCollectionWrapper Parameters
        {
            get { return new CommandParameterCollectionWrapper(GetPropertyValue(GetPropertyInfo("Parameters"))); }
        }

        public CommandWrapper AddParameter(String parameterName)
        {
            Parameters.Add(new CommandParameterWrapper(parameterName));
            return this;
        }

        public CommandWrapper AddParameter(String parameterName, Object value)
        {
            Parameters.Add(new CommandParameterWrapper(parameterName, value));
            return this;
        }
    }
}
