using System;
using System.Collections;
using System.Collections.ObjectModel;
using PellaLor.Common.Reflection;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2007
{
    /// <summary>
    /// A pipeline of a local runspace: its commands, their run and the errors they wrote.
    /// </summary>
    internal sealed class PipelineWrapper : DisposableWrappedObject
    {
        static PipelineWrapper()
        {
            ManagementLoader.EnsureLoad();
        }

        internal PipelineWrapper(Object wrappedObject)
        {
            _wrappedObject = wrappedObject;
            _wrappedType = wrappedObject.GetType();
        }

        internal CommandsCollectionWrapper Commands
        {
            get { return new CommandsCollectionWrapper(GetPropertyValue(GetPropertyInfo("Commands"))); }
        }

        internal PipelineReaderWrapper Error
        {
            get
            {
                Object error = GetPropertyValue(GetPropertyInfo("Error"));
                return error == null ? null : new PipelineReaderWrapper(error);
            }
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
