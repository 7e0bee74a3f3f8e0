using System;

namespace PellaLor.Common.Threading
{
    /// <summary>
    /// Lock class for synchronizing access to a resource with a lock object.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class MonitorReaderWriterLock : IDisposable, IReaderWriterLock
    {
        private bool _isDisposed;
        private readonly object SyncObject;

        public MonitorReaderWriterLock()
        {
            SyncObject = new object();
        }

        // Public methods added for IReaderWriterLock implementation follow.

        // The same lock is used for both the reader and writer locks,  
        // so Monitor does the job for both.

        public void AcquireReaderLock()
        {
            System.Threading.Monitor.Enter(SyncObject);
        }

        public void AcquireWriterLock()
        {
            System.Threading.Monitor.Enter(SyncObject);
        }

        /// <summary>
        /// Waits at most millisecondsTimeout (-1 waits forever) for the monitor; a true result
        /// must be matched by ReleaseReaderLock on the same thread.
        /// </summary>
        public bool TryAcquireReaderLock(int millisecondsTimeout)
        {
            return System.Threading.Monitor.TryEnter(SyncObject, millisecondsTimeout);
        }

        public bool TryAcquireWriterLock(int millisecondsTimeout)
        {
            return System.Threading.Monitor.TryEnter(SyncObject, millisecondsTimeout);
        }


        public void ReleaseReaderLock()
        {
            // Exit throws SynchronizationLockException if the calling thread does not hold the
            // lock.
            System.Threading.Monitor.Exit(SyncObject);
        }

        public void ReleaseWriterLock()
        {
            System.Threading.Monitor.Exit(SyncObject);
        }

        // IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only marks the object as disposed; the monitor is unaffected. ReaderWriterLockManager
        /// checks this flag and skips acquiring and releasing once it is set.
        /// </summary>
        private void Dispose(bool disposing)
        {
            _isDisposed = true;
        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
    }
}
