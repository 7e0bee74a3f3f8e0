/*
 * Wraps a named system mutex. The constructor tries to take ownership when it creates the mutex
 * and records whether that succeeded. AcquireMutex waits only when the mutex is not already owned,
 * and ReleaseMutex releases only when it is, so repeated calls on one instance do not nest.
 * Dispose releases ownership and closes the handle, while the finalizer only closes the handle.
 */
using System;

namespace PellaLor.Common.Threading
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class Mutex : IDisposable
    {
        private bool _owner;

        private System.Threading.Mutex _mutex;

        private readonly string _name;

        public Mutex(string name)
        {
            _name = name;
            // _owner comes out false when another holder already owns a mutex with this name.
            _mutex = new System.Threading.Mutex(true, name, out _owner);
        }

        ~Mutex()
        {
            Dispose(false);
        }

        public void AcquireMutex()
        {
            // The default wait is 240,000 ms, which is four minutes.
            AcquireMutex(240 * 1000);
        }

        public void AcquireMutex(int waittime)
        {
            if (!_owner)
            {
                // WaitOne throws AbandonedMutexException if the previous owner exited without
                // releasing the mutex.
                if (!_mutex.WaitOne(waittime, true))
                {
                    throw new Exception("Could not acquire mutex :: " + _name);
                }
                // It's now owned.
                _owner = true;
            }
        }

        public void ReleaseMutex()
        {
            if (_owner && _mutex != null)
            {
                _mutex.ReleaseMutex();
                _owner = false;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            // The finalizer path skips ReleaseMutex because only the owning thread may release a
            // mutex, and the finalizer runs on another thread.
            if (disposing)
            {
                ReleaseMutex();
            }
            if (_mutex != null)
            {
                _mutex.Close();
                _mutex = null;
            }
        }
    }
}
