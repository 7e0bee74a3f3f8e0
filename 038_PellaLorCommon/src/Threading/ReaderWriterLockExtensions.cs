using System;

namespace PellaLor.Common.Threading
{
    /// <summary>
    /// The wait of the older lock objects, as the SMTP edition's usergroup data checker asks its plug-in's lock.
    /// </summary>
    public static class ReaderWriterLockExtensions
    {
        /// <summary>
        /// Whether a reader could take the lock within the time: no writer holds it meanwhile. The lock is not kept.
        /// </summary>
        public static bool WaitOne(this IReaderWriterLock lockObject, int millisecondsTimeout, bool exitContext)
        {
            if (lockObject.IsDisposed)
            {
                return false;
            }
            ReaderWriterLock readerWriterLock = lockObject as ReaderWriterLock;
            if (readerWriterLock == null)
            {
                return true;
            }
            if (!readerWriterLock.TryAcquireReaderLock(millisecondsTimeout))
            {
                return false;
            }
            readerWriterLock.ReleaseReaderLock();
            return true;
        }
    }
}
