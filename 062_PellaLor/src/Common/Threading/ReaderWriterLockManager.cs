using System;

namespace PellaLor.Common.Threading
{
    /// <summary>
    /// Lock class for synchronizing access to a resource with a lock object.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public struct ReaderWriterLockManager : IDisposable
    {
        private readonly ReaderWriterLockTypeEnum _type;
        private IReaderWriterLock _lockObject;

        /// <summary>
        /// Meant for a using block: acquire happens on construction and release on Dispose. A null
        /// or already disposed lock is neither acquired nor released.
        /// </summary>
        public ReaderWriterLockManager(IReaderWriterLock lockObject, ReaderWriterLockTypeEnum type)
        {
            _lockObject = lockObject;
            _type = type;
            if (lockObject != null && !lockObject.IsDisposed)
            {
                if (_type == ReaderWriterLockTypeEnum.ReaderLock)
                {
                    _lockObject.AcquireReaderLock();
                }
                else
                {
                    _lockObject.AcquireWriterLock();
                }
            }
        }

        /// <summary>
        /// The lock without a type, as the SMTP edition takes it: the writer lock, which nobody else holds
        /// meanwhile.
        /// </summary>
        public ReaderWriterLockManager(IReaderWriterLock lockObject)
            : this(lockObject, ReaderWriterLockTypeEnum.WriterLock)
        {
        }

        /// <summary>
        /// The same with a wait limit. The lock interface has no timed acquire, so only Timeout.Infinite (wait until
        /// acquired) is accepted.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">millisecondsTimeout is not Timeout.Infinite.</exception>
        public ReaderWriterLockManager(IReaderWriterLock lockObject, ReaderWriterLockTypeEnum type, int millisecondsTimeout)
            : this(CheckInfinite(lockObject, millisecondsTimeout), type)
        {
        }

        private static IReaderWriterLock CheckInfinite(IReaderWriterLock lockObject, int millisecondsTimeout)
        {
            if (millisecondsTimeout != System.Threading.Timeout.Infinite)
            {
                throw new ArgumentOutOfRangeException("millisecondsTimeout", millisecondsTimeout, "Only Timeout.Infinite is supported.");
            }
            return lockObject;
        }

        public void Dispose()
        {
            if (_lockObject != null)
            {
                // If the lock was disposed while held, the release is skipped.
                if (!_lockObject.IsDisposed)
                {
                    if (_type == ReaderWriterLockTypeEnum.ReaderLock)
                    {
                        _lockObject.ReleaseReaderLock();
                    }
                    else
                    {
                        _lockObject.ReleaseWriterLock();
                    }
                }
                // Clearing the field makes a second Dispose on this copy do nothing.
                _lockObject = null;
            }
        }
    }
}
