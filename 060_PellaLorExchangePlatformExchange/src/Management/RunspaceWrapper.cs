using System;
using PellaLor.Common.Reflection;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management
{
    /// <summary>
    /// A runspace of the engine, local (2007) or remote (2010 and later), opened and disposed through reflection.
    /// </summary>
    internal abstract class RunspaceWrapper : DisposableWrappedObject
    {
        static RunspaceWrapper()
        {
            ManagementLoader.EnsureLoad();
        }

        protected RunspaceWrapper(Object wrappedObject)
        {
            _wrappedObject = wrappedObject;
            _wrappedType = wrappedObject.GetType();
        }

        internal void Open()
        {
            Invoke(GetMethodInfo("Open", Type.EmptyTypes));
        }
    }
}
