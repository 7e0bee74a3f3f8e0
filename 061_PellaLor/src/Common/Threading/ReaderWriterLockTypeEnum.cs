using System.Runtime.InteropServices;

namespace PellaLor.Common.Threading
{
    /// <summary>
    /// Enumeration for which type of reader/writer lock is acquired/released
    /// </summary>
    [ComVisible(false)]
    public enum ReaderWriterLockTypeEnum : byte
    {
        /// <summary>
        /// The reader lock has been acquired
        /// </summary>
        ReaderLock = 1,
        /// <summary>
        /// The writer lock is acquired
        /// </summary>
        WriterLock = 2
    }
}
