using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Platform;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Datatypes
{

    /// <summary>
    /// Producer/consumer queue served by a fixed set of worker threads; subclasses handle each item
    /// in ProcessQueueObject. Items are only processed after InitializeQueue has started the
    /// threads.
    /// </summary>
    [ComVisible(false)]
    public abstract class QueueProcessor<T> : IDisposable
        where T : class
    {
        #region Public Methods

        protected Thread[] _wrkThread;
        private bool _disposed = false;
        private readonly string _queueName;
        private readonly bool _isBackground;
        private ThreadPriority _priority;
        private byte _threadCount;
        private bool _isStopped;
        private int _currentlyItemProcessingCount;
        private int _enqueuedCount;
        protected readonly object SyncObject;

        protected abstract void ProcessQueueObject(ref T item);

        protected QueueProcessor(string queueName, bool isBackground, ThreadPriority priority)
            : this(queueName, isBackground, priority, 1)
        {
        }

        protected Queue<T> _enqueued = new Queue<T>();

        protected QueueProcessor(string queueName, bool isBackground, ThreadPriority priority, byte threadCount)
        {
            SyncObject = new object();
            _queueName = queueName;
            _isBackground = isBackground;
            _priority = priority;
            _threadCount = threadCount;
        }

        /// <summary>
        /// Destructor - will dispose if user didn't.
        /// </summary>
        ~QueueProcessor()
        {
            Dispose(false);
        }
        /// <summary>
        /// Gets the number of queued items that hasn't been processed yet by the processor/worker thread(s).
        /// </summary>
        public int Count => _enqueuedCount;

        /// <summary>
        /// The number of items the worker threads are processing now; with Count zero as well,
        /// the queue is idle.
        /// </summary>
        public int CurrentlyProcessingCount => _currentlyItemProcessingCount;

        /// <summary>
        /// The number of worker threads of the queue.
        /// </summary>
        protected byte ThreadCount { get => _threadCount; set => _threadCount = value; }

        /// <summary>
        /// The priority of the worker threads; the thread count and the priority that the settings give apply when the
        /// queue is next initialized.
        /// </summary>
        protected ThreadPriority ThreadPriority { get => _priority; set => _priority = value; }

        public virtual void StopQueue()
        {
            try
            {
                // The flag is set before the pulse so that woken workers see it and leave their
                // loop.
                _isStopped = true;
                if (_wrkThread != null)
                {
                    lock (SyncObject)
                    {
                        Monitor.PulseAll(SyncObject);
                    }
                    Thread.Sleep(
                        EnvironmentEx
                            .ProcessorCount - 1); // Give the processor threads a chance to exit nicely / write out stuff etc.

                    // Each thread gets up to five seconds to finish its current item; any still
                    // running afterwards is aborted.
                    foreach (var thread in _wrkThread)
                        if (thread != null)
                            thread.Join(new TimeSpan(0, 0, 5));

                    foreach (var thread in _wrkThread)
                        if (thread is {IsAlive: true})
                            ThreadHelper.AbortThread(thread);
                    _wrkThread = null;
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex);
            }
        }

        public virtual void InitializeQueue()
        {
            // Stops any earlier workers first, so calling this again restarts the queue rather
            // than doubling the threads.
            StopQueue();

            lock (SyncObject)
            {
                _isStopped = false;
                _wrkThread = new Thread[_threadCount];
                for (var i = 0; i != _threadCount; ++i)
                {
                    var name = _queueName + (_threadCount == 1 ? string.Empty : "_" + Conversion.ToStringLookup(i));
                    _wrkThread[i] = new Thread(ProcessQueue) {Name = name, IsBackground = _isBackground, Priority = _priority};
                    _wrkThread[i].Start(name);
                }

                // Items enqueued before the threads started would otherwise wait until the next
                // Enqueue pulse.
                if (_enqueued.Count != 0)
                {
                    Monitor.PulseAll(SyncObject);
                }
            }
        }

        private void ProcessQueue(object threadStartArguments)
        {
            do
            {
                T item = null;
                try
                {
                    lock (SyncObject)
                    {
                        // The wait is a single wakeup, not a loop; the checks below deal with a
                        // wakeup that finds no item.
                        if (_enqueued.Count == 0 && !_isStopped && !_disposed)
                        {
                            // If we woke up without any item being available, just wait for another wakeup.
                            // This is just a barrier that we let threads through when we wakeup and we just wait again until the next wakeup.
                            Monitor.Wait(SyncObject);
                        }

                        // Stopping exits at once, even with items left in the queue; those stay
                        // queued for a later InitializeQueue.
                        if (_isStopped || _disposed)
                        {
                            break;
                        }

                        if (_enqueued.Count == 0)
                        {
                            continue;
                        }

                        item = _enqueued.Dequeue();
                        --_enqueuedCount;
                    }
                    if (item != null)
                    {
                        // The counter is not decremented if ProcessQueueObject throws, so after a
                        // failure it stays too high.
                        Interlocked.Increment(ref _currentlyItemProcessingCount);
                        ProcessQueueObject(ref item);
                        Interlocked.Decrement(ref _currentlyItemProcessingCount);
                    }
                }
                catch (ThreadAbortException ex)
                {
                    // An abort raised by StopQueue or Dispose is expected, so it is logged only
                    // when neither has happened.
                    if (!_isStopped && !_disposed  && ExceptionLog.Enabled)
                        ExceptionLog.Publish(new Exception("QueueProcessor.ProcessQueue encountered an exception ; name=" + (threadStartArguments as string), ex), ExceptionLevelEnum.Medium);
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(new Exception("QueueProcessor.ProcessQueue encountered an exception ; name=" + (threadStartArguments as string), ex), ExceptionLevelEnum.Medium);
                }
            } while (true);
        }

        private void Enqueue(T item, bool pulse)
        {
            lock (SyncObject)
            {
                _enqueued.Enqueue(item);
                ++_enqueuedCount;
                if (pulse)
                {
                    // Pulse wakes a single waiting worker, one per item.
                    Monitor.Pulse(SyncObject);
                }
            }
        }

        public virtual void Enqueue(T item)
        {
            Enqueue(item, true);
        }

        /// <summary>
        /// Adds an item without waking a worker thread; it is taken at the next wake-up (the next
        /// Enqueue or InitializeQueue).
        /// </summary>
        public virtual void EnqueueWithoutPulse(T item)
        {
            Enqueue(item, false);
        }

        /// <summary>
        /// Removes every item that waits in the queue.
        /// </summary>
        public virtual void ClearQueue()
        {
            lock (SyncObject)
            {
                _enqueued.Clear();
                _enqueuedCount = 0;
            }
        }
        #endregion Public Methods

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Set before StopQueue so that workers see it and exit; this also makes repeated
                // Dispose calls do nothing.
                _disposed = true;
                StopQueue();
            }
        }
        #endregion IDisposable Members
    }
}
