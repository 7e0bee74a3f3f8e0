using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// Base for shared objects. The creator holds the first reference, every AddReference adds
    /// one, and each Dispose releases one; DisposeReference runs when the last one goes.
    /// </summary>
    [ComVisible(false)]
    public abstract class ReferenceCounter : IReferenceCounter
    {
        /// <summary>
        /// Starts at 1 because the creator holds the first reference.
        /// </summary>
        private long _references = 1;

        protected ReferenceCounter()
        {
        }

        public long ReferenceCount
        {
            get { return Interlocked.Read(ref _references); }
        }

        public long AddReference()
        {
            return Interlocked.Increment(ref _references);
        }

        public long ReleaseReference()
        {
            // Once zero the count stays zero, so a surplus Dispose does not go negative.
            long current;
            do
            {
                current = Interlocked.Read(ref _references);
                if (current == 0)
                {
                    return 0;
                }
            }
            while (Interlocked.CompareExchange(ref _references, current - 1, current) != current);

            return current - 1;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The finalizer path (disposing false) always tears the object down; an explicit Dispose
        /// does so only when it releases the last reference.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposing || ReleaseReference() == 0)
            {
                DisposeReference(disposing);

                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Frees what the object holds; runs once the last reference is released.
        /// </summary>
        /// <param name="disposing">True when called by Dispose, false from a finalizer.</param>
        protected abstract void DisposeReference(bool disposing);

        #endregion
    }
}
