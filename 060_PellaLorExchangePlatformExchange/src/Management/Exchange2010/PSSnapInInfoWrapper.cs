/*
 * Gives a disposable wrapper type to a snap-in information object obtained elsewhere.
 */
using System;
using PellaLor.Common.Reflection;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2010
{
    internal sealed class PSSnapInInfoWrapper : DisposableWrappedObject
    {
        private PSSnapInInfoWrapper()
        {
        }

        internal PSSnapInInfoWrapper(Object wrappedObject) : base(wrappedObject)
        {
        }
    }
}
