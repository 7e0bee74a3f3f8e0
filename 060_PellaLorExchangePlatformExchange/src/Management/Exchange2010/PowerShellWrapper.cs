/*
 * Drives a PowerShell instance, created by reflection, as a command invoker. Create calls the
 * type's public static parameterless Create. CreateCommand builds a command wrapper holding the
 * named command, and InvokeCommand installs it as the instance's Commands before invoking. The
 * Commands and Runspace properties read and write the wrapped object's properties, moving between
 * wrappers and inner objects.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using PellaLor.Common.Reflection;
using PellaLor.Common.Reflection.GAC;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2010
{
    internal sealed class PowerShellWrapper : CommandInvoker, ICommandInvoker<PSCommandWrapper>
    {
        static PowerShellWrapper()
        {
            ManagementLoader.EnsureLoad();
        }

        private PowerShellWrapper(Object wrappedObject) : base(wrappedObject)
        {
        }

        public static PowerShellWrapper Create()
        {
            Type type = ManagementLoader.GetType("System.Management.Automation.PowerShell", AssemblyCacheEnumEx.GetAssembly(ManagementLoader.SYSTEM_MANAGEMENT_AUTOMATION));
            MethodInfo mi = type.GetMethod("Create", BindingFlags.Static | BindingFlags.Public, null, new Type[] { }, new ParameterModifier[] { });

            return new PowerShellWrapper(mi.Invoke(null, new object[] { }));
        }

        public PSCommandWrapper CreateCommand(String command)
        {
            PSCommandWrapper commandWrapper = new PSCommandWrapper();
            // A fresh command wrapper per call, so commands built here share no state.
            commandWrapper.AddCommand(command);
            return commandWrapper;
        }

        public Collection<PSObjectWrapper> InvokeCommand(PSCommandWrapper command)
        {
            // Replaces whatever command set the instance held, so each call runs only the command
            // given.
            Commands = command;
            return Invoke();
        }

        public PSCommandWrapper Commands
        {
            // Every read wraps the current value in a new wrapper object.
            get { return new PSCommandWrapper(GetPropertyValue(GetPropertyInfo("Commands"))); }
            set { SetPropertyValue(GetPropertyInfo("Commands"), value.InternalObject); }
        }

        public Runspace2010Wrapper Runspace
        {
            get { return new Runspace2010Wrapper(GetPropertyValue(GetPropertyInfo("Runspace"))); }
            // The setter passes the inner object, since the reflected property expects the
            // unwrapped type.
            set { SetPropertyValue(GetPropertyInfo("Runspace"), (value as WrappedObject).InternalObject); }
        }

        public void Stop()
        {
            Invoke(GetMethodInfo("Stop"));
        }
    }
}
