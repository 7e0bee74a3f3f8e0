/*
 * Tracks, per thread, how many times the current thread holds the reader and writer sides of each
 * lock. The counts live in a thread-static dictionary keyed by lock object, so each thread sees
 * only its own entries. A token is a view onto one lock's two-element counter array, so every
 * token for the same lock on the same thread changes the same counts. The dictionary is created
 * lazily the first time each thread uses it.
 */
using System;
using System.Collections.Generic;

namespace PellaLor.Common.Threading
{
    /// <summary>
    /// Handles per-thread lock count bookkeeping for reader/writer locks.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal struct ReaderWriterLockToken
    {
        /// <summary>
        /// Thread-static fields need lazy setup because a field initializer would run only on the
        /// first thread that touches the type.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<IReaderWriterLock, uint[]> _localThreadLockMap;
        [ThreadStatic]
        private static uint _counter;

        /// <summary>
        /// This is a reference to the array stored in the dictionary, so copies of the struct still
        /// update the shared counts.
        /// </summary>
        private readonly uint[] _lockCounter;

        internal ReaderWriterLockToken(IReaderWriterLock syncObject)
        {
            if (_localThreadLockMap == null)
            {
                _localThreadLockMap = new Dictionary<IReaderWriterLock, uint[]>();
                _counter = 0;
            }

            if (_localThreadLockMap.TryGetValue(syncObject, out _lockCounter))
            {
                // On every 50th lookup of an existing entry on this thread, entries whose lock is
                // disposed are removed. New entries do not advance the counter. Removals are
                // collected first because a Dictionary cannot be modified while it is being
                // enumerated.
                if (++_counter == 50)
                {
                    List<IReaderWriterLock> removeList = null;
                    foreach (KeyValuePair<IReaderWriterLock, uint[]> pair in _localThreadLockMap)
                    {
                        if (pair.Key.IsDisposed)
                        {
                            if (removeList == null)
                            {
                                removeList = new List<IReaderWriterLock>();
                            }
                            removeList.Add(pair.Key);
                        }
                    }
                    if (removeList != null)
                    {
                        foreach (IReaderWriterLock entry in removeList)
                        {
                            _localThreadLockMap.Remove(entry);
                        }
                        removeList = null;
                    }
                    _counter = 0;
                }
            }
            else
            {
                // Index 0 holds the reader count and index 1 the writer count, and both start at
                // zero.
                _lockCounter = new uint[] { 0, 0 };

                _localThreadLockMap.Add(syncObject, _lockCounter);
            }
        }

        /// <summary>
        /// Index 0 holds the reader-lock count of this thread for the lock.
        /// </summary>
        internal uint ReaderLockCount
        {
            get { return _lockCounter[0]; }
        }

        internal void IncrementReaderLockCount()
        {
            _lockCounter[0]++;
        }

        internal void DecrementReaderLockCount()
        {
            // The count is unsigned, so decrementing it at zero wraps around to uint.MaxValue.
            _lockCounter[0]--;
        }

        internal uint WriterLockCount
        {
            get { return _lockCounter[1]; }
        }

        internal void IncrementWriterLockCount()
        {
            _lockCounter[1]++;
        }

        internal void DecrementWriterLockCount()
        {
            _lockCounter[1]--;
        }
    }
}
