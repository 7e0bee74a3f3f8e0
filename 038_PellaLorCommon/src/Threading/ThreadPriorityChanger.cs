using System;
using System.Threading;

namespace PellaLor.Common.Threading
{
    /// <summary>
    /// Runs a block of code at another priority of the current thread: the constructor sets the
    /// priority and Dispose gives the thread back the priority it had. Used with <c>using</c>.
    /// </summary>
    public sealed class ThreadPriorityChanger : IDisposable
    {
        private readonly Thread _thread;

        private readonly ThreadPriority _previousPriority;

        private bool _changed;

        /// <summary>
        /// Lowers the priority of the current thread; a thread that already runs lower keeps its priority.
        /// </summary>
        /// <param name="priority">The priority the block runs at.</param>
        public ThreadPriorityChanger(ThreadPriority priority)
            : this(priority, false)
        {
        }

        /// <summary>
        /// Changes the priority of the current thread.
        /// </summary>
        /// <param name="priority">The priority the block runs at.</param>
        /// <param name="alwaysChange">True to set the priority even when the thread already runs lower.</param>
        public ThreadPriorityChanger(ThreadPriority priority, bool alwaysChange)
        {
            _thread = Thread.CurrentThread;
            _previousPriority = _thread.Priority;
            if (priority != _previousPriority && (alwaysChange || priority < _previousPriority))
            {
                try
                {
                    _thread.Priority = priority;
                    _changed = true;
                }
                catch (ThreadStateException)
                {
                    // A thread that is ending keeps its priority.
                }
            }
        }

        /// <summary>
        /// Gives the thread back the priority it had before.
        /// </summary>
        public void Dispose()
        {
            if (_changed)
            {
                _changed = false;
                try
                {
                    _thread.Priority = _previousPriority;
                }
                catch (ThreadStateException)
                {
                }
            }
        }
    }
}
