/*
 * Wraps a RunspaceInvoke object, built by reflection around an existing runspace, to run script
 * text. Invoke passes the script to the wrapped Invoke(String) and converts whatever comes back
 * into a collection of wrappers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using PellaLor.Common.Reflection;
using System.Collections.ObjectModel;
using System.Collections;
using PellaLor.Common.Reflection.GAC;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2007
{
    internal sealed class RunspaceInvokeWrapper : DisposableWrappedObject
    {
        static RunspaceInvokeWrapper()
        {
            ManagementLoader.EnsureLoad();
        }

        public RunspaceInvokeWrapper(RunspaceWrapper wrapper)
        {
            this._wrappedType = ManagementLoader.GetType("System.Management.Automation.RunspaceInvoke", AssemblyCacheEnumEx.GetAssembly(ManagementLoader.SYSTEM_MANAGEMENT_AUTOMATION));
            // Hands the inner runspace object, not the wrapper, to the constructor, because the
            // reflected type expects its own runspace type.
            this._wrappedObject = Activator.CreateInstance(this._wrappedType, new Object[] { wrapper.InternalObject });
        }

        public Collection<PSObjectWrapper> Invoke(String script)
        {
            MethodInfo mi = GetMethodInfo("Invoke", new Type[] { typeof(String) });
            return ConvertReturnParameter(Invoke(mi, script));
        }

        private static Collection<PSObjectWrapper> ConvertReturnParameter(Object returnParam)
        {
            // A null or non-enumerable result gives null; an empty enumerable gives an empty
            // collection. Each item is wrapped one to one and in order.
            if (returnParam != null && returnParam is IEnumerable)
            {
                Collection<PSObjectWrapper> collection = new Collection<PSObjectWrapper>();
                foreach (Object item in returnParam as IEnumerable)
                {
                    collection.Add(new PSObjectWrapper(item));
                }

                return collection;
            }

            return null;
        }
    }
}
