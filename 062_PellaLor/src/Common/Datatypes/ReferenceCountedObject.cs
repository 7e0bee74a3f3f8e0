using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// Shares one object between several holders: each holder gets it after AddReference and
    /// disposes this wrapper once; the wrapped object is disposed with the last reference.
    /// </summary>
    [ComVisible(false)]
    public sealed class ReferenceCountedObject<T> : ReferenceCounter
    {
        private T _item;

        public ReferenceCountedObject(T item)
        {
            _item = item;
        }

        ~ReferenceCountedObject()
        {
            Dispose(false);
        }

        /// <summary>
        /// The wrapped object; default(T) once the last reference has been released.
        /// </summary>
        public T Item
        {
            get { return _item; }
        }

        protected override void DisposeReference(bool disposing)
        {
            // From the finalizer the wrapped object may already be finalized, so it is only
            // disposed on an explicit Dispose.
            IDisposable disposable = _item as IDisposable;
            _item = default(T);

            if (disposing && disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
}
