using System;
using System.Collections;
using System.Collections.ObjectModel;
using PellaLor.Common.Reflection;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management
{
    /// <summary>
    /// An engine object that runs the commands it holds (Invoke) and returns the objects they give, wrapped.
    /// </summary>
    internal abstract class CommandInvoker : DisposableWrappedObject
    {
        static CommandInvoker()
        {
            ManagementLoader.EnsureLoad();
        }

        protected CommandInvoker(Object wrappedObject)
        {
            _wrappedObject = wrappedObject;
            _wrappedType = wrappedObject.GetType();
        }

        internal Collection<PSObjectWrapper> Invoke()
        {
            Collection<PSObjectWrapper> objects = new Collection<PSObjectWrapper>();
            foreach (Object item in (IEnumerable)Invoke(GetMethodInfo("Invoke", Type.EmptyTypes)))
            {
                objects.Add(new PSObjectWrapper(item));
            }

            return objects;
        }
    }
}
