using System.Threading;

namespace PellaLor.Common.Threading
{
    /// <summary>
    /// Implements a simple ReaderWriter Lock on top of the Monitor class
    /// </summary>
    public sealed class MonitorReaderWriterLock : IReaderWriterLock, System.IDisposable
    {
        #region instance variables
        /// <summary>
        /// Determines if the Lock has been disposed
        /// </summary>
	    private bool _isDisposed;
        #endregion

        #region instance variables
        /// <summary>
        /// Syncronization object the monitor is acquired on.
        /// </summary>
        private readonly object SyncObject;
        #endregion

        #region constructors
        /// <summary>
        /// Creates a new MonitorReaderWriterLock instance.
        /// </summary>
        public MonitorReaderWriterLock()
        {
            SyncObject = new object();
        }
        #endregion

        #region public methods
        /// <summary>
        /// Acquires the writer lock.
        /// </summary>
        public void AcquireWriterLock()
        {
            // Monitor locks are re-entrant on the owning thread. Each acquire needs a matching
            // release on that same thread.
            Monitor.Enter(SyncObject);
        }

        /// <summary>
        /// Releases the writer lock.
        /// </summary>
        public void ReleaseWriterLock()
        {
            // Throws SynchronizationLockException if the calling thread does not hold the lock.
            Monitor.Exit(SyncObject);
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {   
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
	    #endregion

        #region private methods
        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing">False if method called by finalizer.</param>
        private void Dispose(bool disposing)
        {
            // Only marks the object disposed. A lock that is still held stays held.
            _isDisposed = true;
        }
        #endregion
    }
}
