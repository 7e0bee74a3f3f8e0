using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace PellaLor.Common.Threading
{
  /// <summary>
  /// Provides an IReaderWriterLock that supports recursion and spins before going to sleep on a lock.
  /// </summary>
  [ComVisible(false)]
  public sealed class SpinReaderWriterLock : IDisposable, IReaderWriterLock
  {
    /// <summary>
    /// Holds 1 while some thread owns the lock and 0 when it is free; it is changed only through
    /// Interlocked.CompareExchange.
    /// </summary>
    private int _isEntered = 0;
    private bool _isDisposed = false;

    /// <summary>
    /// Initializes a new instance of the <see cref="SpinReaderWriterLock"/> class.
    /// </summary>
    public SpinReaderWriterLock()
    {
    }

    /// <summary>
    /// Destructor
    /// </summary>
    ~SpinReaderWriterLock()
    {
      Dispose(false);
    }

    /// <summary>
    /// Try to get the lock in a given of time, used like <see cref="TryAcquireWriterLock(int)"/> because not support read and write
    /// lock simulaneusly, if this is needed call <see cref="TryAcquireWriterLock(int)"/>
    /// </summary>
    /// <param name="millisecondsTimeout"></param>
    /// <returns></returns>
    public bool TryAcquireReaderLock(int millisecondsTimeout)
    {
      // Reads and writes share one exclusive lock, so a reader blocks other readers as well as
      // writers.
      return this.TryAcquireWriterLock(millisecondsTimeout);
    }

    /// <summary>
    /// Try to get the lock, it is blocked until the lock can ben aquire.
    /// </summary>
    public void AcquireReaderLock()
    {
      // With an infinite timeout the wait never gives up, so the returned flag is always true and
      // can be dropped.
      this.TryAcquireReaderLock(Timeout.Infinite);
    }

    /// <summary>
    /// Try to get the lock in a given of time
    /// </summary>
    /// <param name="millisecondsTimeout"></param>
    /// <returns></returns>
    public bool TryAcquireWriterLock(int millisecondsTimeout)
    {
      // The token keeps a recursion count for the current thread on this lock; a nonzero count
      // means this thread already owns it and skips the spin.
      ReaderWriterLockToken token = new ReaderWriterLockToken(this);
      if (token.WriterLockCount == 0)
      {
        // Timeout.Infinite maps to DateTime.MaxValue; otherwise a timeout of 500 gives a deadline
        // of now plus 500 ms in UTC.
        DateTime timeoutDate = (millisecondsTimeout == Timeout.Infinite) ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(millisecondsTimeout);
        int spinsAndNoSleeps = 0;
        while (Interlocked.CompareExchange(ref this._isEntered, 1, 0) != 0)
        {
          // The deadline is checked only after a failed exchange, so a timeout of 0 still gets one
          // attempt before returning false.
          if (millisecondsTimeout == Timeout.Infinite || DateTime.UtcNow < timeoutDate)
          {
            // On a multiprocessor might there be situations with only 2 threads running.
            // An sleep of 0 would not make a ContextSwitch and it would go on in an infinite loop causing 100% CPU-load
            // So on a multiprocessor environment after spinning 3 times and burning a timeslice the Thread is set to sleep
            if (PellaLor.Common.Platform.EnvironmentEx.IsMultiProcessor)
            {
              if (++spinsAndNoSleeps == 3)
              {
                // Every third failed try sleeps for a random 10 to 29 ms, so competing threads
                // wake at different times.
                Thread.Sleep(GlobalRandomNumber.Next(10, 30));
                spinsAndNoSleeps = 0;
                continue;
              }
            }
            Thread.Sleep(0);
          }
          else
          {
            return false;
          }
        }
      }
      // The count goes up on both the first entry and re-entry, so each acquire needs exactly one
      // matching release.
      token.IncrementWriterLockCount();
      return true;
    }

    /// <summary>
    /// Try to get the lock, and the thread is set to wait until the lock is free
    /// </summary>
    public void AcquireWriterLock()
    {
      TryAcquireWriterLock(Timeout.Infinite);
    }

    /// <summary>
    /// Releases the reader lock
    /// </summary>
    public void ReleaseReaderLock()
    {
      this.ReleaseWriterLock();
    }

    /// <summary>
    /// Releases the writer lock
    /// </summary>
    public void ReleaseWriterLock()
    {
      ReaderWriterLockToken token = new ReaderWriterLockToken(this);
      // The flag is cleared only when the count returns to zero, so nested acquires keep the lock
      // held until the outermost release.
      token.DecrementWriterLockCount();
      if (0 == token.WriterLockCount)
      {
        //Try to release the lock.
        Interlocked.CompareExchange(ref this._isEntered, 0, 1);
      }
    }

    #region IDisposable Members

    /// <summary>
    /// Dispose this object.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// This only sets the flag; a thread that holds the lock at this point keeps it.
    /// </summary>
    private void Dispose(bool disposing)
    {
      _isDisposed = true;
    }

    /// <summary>
    /// Returns whether or not the object is disposed.
    /// </summary>
    public bool IsDisposed
    {
      get
      {
        return this._isDisposed;
      }
    }
    #endregion
  }
}
