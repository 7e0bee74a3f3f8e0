using System;

namespace PellaLor.Common.Threading
{
    /// <summary>
    /// A reader/writer lock that locks nothing, for an object whose data needs no lock of its own (the Mail Gateway's
    /// honeypot manager, whose data manager locks itself): every acquire succeeds at once.
    /// </summary>
    public sealed class NullReaderWriterLock : IReaderWriterLock
    {
        private bool _disposed;

        public bool TryAcquireReaderLock(int millisecondsTimeout)
        {
            return true;
        }

        public bool TryAcquireWriterLock(int millisecondsTimeout)
        {
            return true;
        }

        public void AcquireReaderLock()
        {
        }

        public void AcquireWriterLock()
        {
        }

        public void ReleaseReaderLock()
        {
        }

        public void ReleaseWriterLock()
        {
        }

        public bool IsDisposed
        {
            get { return _disposed; }
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
