/*
 * Implements a reader/writer lock on top of Monitor and tracks owners by Thread object rather than
 * by counts alone. SyncRoot guards all state. Readers block with Monitor.Wait on SyncRoot and are
 * woken with PulseAll, while writers block on the CV queue wQ, which has its own lock object.
 * Every acquire first calls CheckThreadState, which drops ownership held by threads that are no
 * longer alive. Writer locks are reentrant through a per-writer count, and the writing thread may
 * also take reader locks without waiting.
 */
using System.Collections;
using System.Threading;

namespace PellaLor.Enterprise.Tools
{
    public sealed class ReaderWriterLock
    {
        public ReaderWriterLock()
        {
            // wQ is built on SyncRoot so that CV.Wait releases and re-enters the same monitor that
            // guards the lock state.
            this.wQ = new CV(this.SyncRoot);
            this._writerThread = null;
        }
        private readonly object SyncRoot = new object();

      // structure for indirect condition variable
      private struct CV
      {
        private readonly object SyncLock;		// provides atomicity
        private readonly object _m;				// take, and leave, monitor held
        public CV(object m)
            {
                this.SyncLock = new object();
                lock(this.SyncLock)
                {
                    this._m = m;
                }
            }

        /// <summary>
        /// The caller must hold _m exactly once. SyncLock is taken before _m is released, so a
        /// Pulse, which also needs SyncLock, cannot slip in between leaving _m and starting to
        /// wait. The finally re-enters _m, so the caller holds it again when Wait returns, even
        /// after an exception.
        /// </summary>
        public void Wait() 
            {
                bool leaveMonitor = false;
                try
                {
                    lock (this.SyncLock)
                    {
                        Monitor.Exit(this._m); // need to do it like this or leave the
                                            // monitor in an inconsistent state
                        leaveMonitor = true;
                        Monitor.Wait(this.SyncLock);
                    } // lock released
                } // try
                finally
                {
                    if (leaveMonitor) Monitor.Enter(this._m);
                } // finally
            } // Wait

        /// <summary>
        /// Wakes at most one thread blocked in Wait. If no thread is waiting, the pulse is lost, as
        /// with any Monitor.Pulse.
        /// </summary>
        public void Pulse() 
            {
                lock(this.SyncLock)
                    Monitor.Pulse(this.SyncLock);
            }

        public void PulseAll() 
            {
                lock(this.SyncLock)
                    Monitor.PulseAll(this.SyncLock);
            }
      }

      /// <summary>
      /// Holds one entry per reader acquisition, so a thread holding two reader locks appears
      /// twice.
      /// </summary>
      ArrayList _readerThreadList = new ArrayList();
      /// <summary>
      /// Number of threads blocked waiting for a read or a write lock, stored as bytes and so
      /// limited to 0 to 255.
      /// </summary>
      byte _readWaiters;
      byte _writeWaiters;
      CV wQ;
      Thread _writerThread;
      /// <summary>
      /// Nesting depth of the writer lock held by _writerThread.
      /// </summary>
      byte _writerThreadWriterCount;

      /// <summary>
      /// Clears writer ownership if the writer thread has died and removes dead threads from the
      /// reader list. The loop runs backwards so RemoveAt does not shift entries not yet visited.
      /// Returns false only when it cleared a dead writer.
      /// </summary>
      private bool CheckThreadState()
        {
            bool writerThreadWasObsolete = true;

            if (this._writerThread != null && ! this._writerThread.IsAlive)
            {
                // The writer thread has gone away.
                // Release the writer lock:
                writerThreadWasObsolete = false;
                this._writerThreadWriterCount = 0;
                this._writerThread = null;
            }

            // Remove any read-threads which are gone:
            for (int i = this._readerThreadList.Count - 1; i != -1; --i)
            {
                Thread t = this._readerThreadList[i] as Thread;

                if (! t.IsAlive)
                {
                    this._readerThreadList.RemoveAt(i);
                }
            }

            return writerThreadWasObsolete;
        }

      /// <summary>
      /// Waits on wQ while a writer lock is held or any reader entry exists. The thread that
      /// already owns the writer lock passes straight through and only raises its count.
      /// </summary>
      public void AcquireWriterLock()
        {
            lock(this.SyncRoot)
            {
                this.CheckThreadState();

                try
                {
                    // While this count is nonzero, new readers yield to writers. The finally
                    // lowers it even if the wait throws.
                    ++this._writeWaiters;
                    while ( (this._writerThreadWriterCount != 0 || this._readerThreadList.Count != 0) &&
                        ( this._writerThread != Thread.CurrentThread ))
                    {
                        this.wQ.Wait();
                    }
                } // try
                finally
                {
                    --this._writeWaiters;
                } // finally
                this._writerThread = Thread.CurrentThread;
                ++this._writerThreadWriterCount;
            } // lock
        }

        public void AcquireReaderLock()
        {
            lock(this.SyncRoot)
            {
                this.CheckThreadState();

                // The thread holding the writer lock may read while writing without blocking.
                if ( this._writerThread != Thread.CurrentThread)
                {
                    try
                    {
                        ++_readWaiters;
                        // When writers are queued, a new reader wakes one of them and gives up
                        // SyncRoot once, so that writer can go first.
                        if (this._writeWaiters != 0)
                        {
                            this.wQ.Pulse();
                            Monitor.Wait(this.SyncRoot);
                        }
                        // Then waits until no writer lock is held. ReleaseWriterLock wakes these
                        // readers with PulseAll.
                        while (this._writerThreadWriterCount != 0)
                        {
                            Monitor.Wait(this.SyncRoot);
                        }
                    } // try
                    finally
                    {
                        --this._readWaiters;
                    } // finally
                }
                this._readerThreadList.Add(Thread.CurrentThread);
            } // lock
        }

        /// <summary>
        /// Only the owning thread lowers the count, and the writer is cleared when the count
        /// reaches zero. If the lock is now free or belongs to another thread, all waiting readers
        /// are woken, or else one writer is pulsed.
        /// </summary>
        public void ReleaseWriterLock()
        {
            bool callPulse = false;

            lock(this.SyncRoot)
            {
                if (this._writerThread == Thread.CurrentThread)
                {
                    // def. we are a writer
                    if ((--this._writerThreadWriterCount) == 0)
                        this._writerThread = null;
                }
                this.CheckThreadState();
                if ((this._writerThreadWriterCount == 0) || 
			       (this._writerThread != Thread.CurrentThread))
                {
                    if (this._readWaiters != 0) 
                        Monitor.PulseAll(this.SyncRoot);
                    else
                        callPulse = true;
                }
            } // lock

            // The pulse is sent after SyncRoot is left, and the woken writer re-enters SyncRoot in
            // the finally of CV.Wait.
            if (callPulse) 
                this.wQ.Pulse();
        }

        /// <summary>
        /// Removes one entry for the calling thread, the most recently added, and pulses one
        /// waiting writer if any are queued. A caller with no entry removes nothing.
        /// </summary>
        public void ReleaseReaderLock()
        {
            bool callPulse = false;

            lock(this.SyncRoot)
            {
                this.CheckThreadState();
                
                if (this._writeWaiters != 0)
                {
                    callPulse = true;
                }
                
                // Remove _this_ thread from the list:
                for (int i = this._readerThreadList.Count - 1; i != -1; --i)
                {
                    Thread t = this._readerThreadList[i] as Thread;

                    if ( t == Thread.CurrentThread)
                    {
                        this._readerThreadList.RemoveAt(i);
                        break;
                    }
                }
            } // lock

            if (callPulse) 
                this.wQ.Pulse();
        }
    }
}
