using System;
using System.Threading;

namespace PellaLor.Common.Threading
{
    #region External Licenses

    /// <summary>
    /// External License notify to use code from EventPool.cs
    /// </summary>
    public struct EventPoolExternalLicense : PellaLor.Common.Resources.IExternalLicense
    {
        public String LicenseText { get { return "This product uses a modified version of EventPool|BR|EventPool is licensed under the Knowledge Automation license, Copyright (c) 2004 Alex Sample"; } }
    }

    #endregion

    public sealed class ReaderWriterLock : IReaderWriterLock, IDisposable
    {
        SpinReaderWriterLock SyncObject = new SpinReaderWriterLock();

        private const Int32 WRITE_LOCK_HELD = -1;
        private const Int32 NO_LOCK_HELD = 0;

        private UInt32 _writeOwners = 0;
        private UInt32 _readOwners = 0;
        private UInt32 _readWaiters = 0;
        private UInt32 _writeWaiters = 0;
        private EventWaitHandleEx _readWaitEvent = new EventWaitHandleEx(false, EventResetMode.ManualReset);
        private EventWaitHandleEx _writeWaitEvent = new EventWaitHandleEx(false, EventResetMode.AutoReset);
        private Boolean _isDisposed = false;

        #region Initialization / Cleanup
        public ReaderWriterLock()
        {
        }

        ~ReaderWriterLock()
        {
            Dispose(false);
        }
        #endregion

        #region Public API
        public Boolean TryAcquireReaderLock(Int32 millisecondsTimeout)
        {
            ReaderWriterLockToken token = new ReaderWriterLockToken(this);

            EnterLock();
            do
            {
                // Are there writers waiting or is a writer writing?
                if ((_writeOwners != 0 || _writeWaiters != 0) && (token.ReaderLockCount == 0 && token.WriterLockCount == 0))
                {
                    if (!WaitOnEvent(_readWaitEvent, ref _readWaiters, millisecondsTimeout))
                    {
                        return false;
                    }
                }
                else
                {
                    break;
                }
            }
            while (true);
            _readOwners++;
            token.IncrementReaderLockCount();
            ExitLock();

            return true;
        }

        public Boolean TryAcquireWriterLock(Int32 millisecondsTimeout)
        {
            ReaderWriterLockToken token = new ReaderWriterLockToken(this);

            EnterLock();
            do
            {
                // Are there readers waiting or is a writer writing?
                if (((_writeOwners != 0 || _readOwners != 0) && (token.WriterLockCount == 0)) &&
                    (_writeOwners != 0 || token.ReaderLockCount != _readOwners))
                {
                    if (!WaitOnEvent(_writeWaitEvent, ref _writeWaiters, millisecondsTimeout))
                    {
                        return false;
                    }
                }
                else
                {
                    break;
                }
            }
            while (true);
            _writeOwners++;
            token.IncrementWriterLockCount();
            ExitLock();
            return true;
        }

        public void AcquireReaderLock()
        {
            // Wait indef
            TryAcquireReaderLock(-1);
        }

        public void AcquireWriterLock()
        {
            // Wait indef
            TryAcquireWriterLock(-1);
        }

        public void ReleaseReaderLock()
        {
            EnterLock();
            _readOwners--;
            ReaderWriterLockToken token = new ReaderWriterLockToken(this);
            token.DecrementReaderLockCount();
            ExitLockAndWakeUpAppropriateWaiters();
        }

        public void ReleaseWriterLock()
        {
            EnterLock();
            ReaderWriterLockToken token = new ReaderWriterLockToken(this);
            _writeOwners--;
            token.DecrementWriterLockCount();
            ExitLockAndWakeUpAppropriateWaiters();
        }
        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(Boolean disposing)
        {
            _isDisposed = true;
            if (_writeWaitEvent != null)
            {
                _writeWaitEvent.Close();
                _writeWaitEvent = null;
            }
            if (_readWaitEvent != null)
            {
                _readWaitEvent.Close();
                _readWaitEvent = null;
            }

            if (SyncObject != null)
            {
                SyncObject.Dispose();
                SyncObject = null;
            }
        }

        public Boolean IsDisposed
        {
            get { return _isDisposed; }
        }

        private void EnterLock()
        {
            SyncObject.AcquireWriterLock();
        }

        private void ExitLock()
        {
            SyncObject.ReleaseWriterLock();
        }

        private Boolean WaitOnEvent(EventWaitHandleEx waitHandle, ref UInt32 waiters, Int32 millisecondsTimeout)
        {
            waitHandle.Reset();
            waiters++;
            ExitLock();
            Boolean signaled = false;
            try
            {
                signaled = waitHandle.WaitOne(millisecondsTimeout, false);
            }
            finally
            {
                EnterLock();
                waiters--;
                if (!signaled)
                {
                    ExitLock();
                }
            }
            return signaled;
        }

        private void ExitLockAndWakeUpAppropriateWaiters()
        {
            if (_writeWaiters > 0 || _readWaiters > 0)
            {
                ExitLock();
                _writeWaitEvent.Set();
                _readWaitEvent.Set();
            }
            else
            {
                ExitLock();
            }
        }
    }


    /// <summary>
    /// Base for task to run asynchniously
    /// </summary>
    public abstract class TaskItemBase : IDisposable, IComparable<TaskItemBase>
    {
        internal readonly System.DateTime ExecuteTime;

        internal abstract void InvokeCallback();

        protected abstract void Dispose(Boolean disposing);

        protected TaskItemBase(System.DateTime executeTime)
        {
            // Make sure the DateTime is in UTC form, make sure any comparison also are in UTC form (With same precision: Compare times not calender-times)
            ExecuteTime = executeTime.Kind == DateTimeKind.Utc ? executeTime : executeTime.ToUniversalTime();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public Int32 CompareTo(TaskItemBase other)
        {
            return ExecuteTime.CompareTo(other.ExecuteTime);
        }
    }

    /// <summary>
    /// Provides the base functionality for taking a delegate and
    /// calling it in its own thread.
    /// </summary>
    public sealed class TaskItem : TaskItemBase
    {
        private System.Action _callback;

        /// <summary>
        /// Constructor.
        /// </summary>
        public TaskItem(System.DateTime executeTime, System.Action callback)
            : base(executeTime)
        {
            _callback = callback;
        }

        internal override void InvokeCallback()
        {
            Reflection.AsynchroniousInvoke.FireAndForget(_callback);
        }

        protected override void Dispose(Boolean disposing)
        {
            _callback = null;
        }
    }

    public sealed class TaskItem<T1> : TaskItemBase
    {
        T1 _arg1;
        private System.Action<T1> _callback;

        /// <summary>
        /// Constructor.
        /// </summary>
        public TaskItem(System.DateTime executeTime, System.Action<T1> callback, T1 arg1)
            : base(executeTime)
        {
            _callback = callback;
            _arg1 = arg1;
        }

        internal override void InvokeCallback()
        {
            Reflection.AsynchroniousInvoke.FireAndForget(_callback, _arg1);
        }

        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                _callback = null;
                _arg1 = default(T1);
            }
        }
    }

    public sealed class TaskItem<T1, T2> : TaskItemBase
    {
        T1 _arg1;
        T2 _arg2;
        private System.Action<T1, T2> _callback;

        /// <summary>
        /// Constructor.
        /// </summary>
        public TaskItem(System.DateTime executeTime, System.Action<T1, T2> callback, T1 arg1, T2 arg2)
            : base(executeTime)
        {
            _callback = callback;
            _arg1 = arg1;
            _arg2 = arg2;
        }

        internal override void InvokeCallback()
        {
            Reflection.AsynchroniousInvoke.FireAndForget(_callback, _arg1, _arg2);
        }

        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                _callback = null;
                _arg1 = default(T1);
                _arg2 = default(T2);
            }
        }
    }
}
