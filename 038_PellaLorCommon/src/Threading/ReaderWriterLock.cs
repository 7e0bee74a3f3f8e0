using System;
using System.Threading;

namespace PellaLor.Common.Threading
{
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
}
