using System;
using System.Collections;
using PellaLor.Common.Reflection;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2007
{
    /// <summary>
    /// The reader of a pipeline's error stream: how many errors it holds, and all of them.
    /// </summary>
    internal sealed class PipelineReaderWrapper : WrappedObject
    {
        internal PipelineReaderWrapper(Object wrappedObject) : base(wrappedObject)
        {
        }

        internal int Count
        {
            get { return Convert.ToInt32(GetPropertyValue(GetPropertyInfo("Count"))); }
        }

        internal IEnumerable ReadToEnd()
        {
            return (IEnumerable)Invoke(GetMethodInfo("ReadToEnd", Type.EmptyTypes));
        }
    }
}
