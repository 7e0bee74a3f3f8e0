using System;
using System.Threading;

namespace PellaLor.Common.Threading
{
    /// <summary>
    /// Wrapper class for a Mutex handle
    /// </summary>
    public sealed class Mutex : IDisposable
    {
        #region instance variables
        /// <summary>
        /// The current lock owner.
        /// </summary>
	    private bool _owner;

        /// <summary>
        /// The mutex instance.
        /// </summary>
        private System.Threading.Mutex _mutex;

        private readonly string _name;
        #endregion

        #region constructors
        /// <summary>
        /// Creates a new Mutex instance.
        /// </summary>
        public Mutex(string name)
        {
            this._name = name;
            // Asks for initial ownership. _owner is true only if this call created the named
            // mutex; if it already existed, _owner is false and AcquireMutex must wait for it.
            this._mutex = new System.Threading.Mutex(true, name, out this._owner);
        }

        /// <summary>
        /// Creates a new Mutex instance with the given access rules.
        /// </summary>
        public Mutex(string name, System.Security.AccessControl.MutexSecurity mutexSecurity)
        {
            this._name = name;
            // As above: _owner is true only if this call created the named mutex.
            this._mutex = new System.Threading.Mutex(true, name, out this._owner, mutexSecurity);
        }

        /// <summary>
        /// Determines whether this instance owns the mutex.
        /// </summary>
        public bool IsOwner
        {
            get { return this._owner; }
        }

        /// <summary>
        /// Releases the mutex object on finalization.
        /// </summary>
        ~Mutex()
        {
            Dispose(false);
        }
        #endregion

        #region public methods

        /// <summary>
        /// Whether a named mutex of that name exists (some process holds it open).
        /// </summary>
        public static bool Exists(string name)
        {
            System.Threading.Mutex mutex;
            if (System.Threading.Mutex.TryOpenExisting(name, out mutex))
            {
                mutex.Close();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Aquires the mutex
        /// </summary>
        public void AcquireMutex()
        {
            // The default wait is 240000 ms, which is four minutes.
            AcquireMutex(240000);
        }

        /// <summary>
        /// Aquires the mutex
        /// </summary>
        /// <param name="waittime">The wait time in ms</param>
        public void AcquireMutex(int waittime)
        {
            // Already owning the mutex makes this a no-op, so ownership is not taken a second time
            // and only one release is needed.
            if (!_owner)
            {
                // The wait may also throw AbandonedMutexException if a previous owner exited
                // without releasing the mutex.
                if (!_mutex.WaitOne(waittime, true))
                {
                    throw new Exception("Could not acquire mutex :: " + _name);
                }
                else
                {
                    _owner = true;
                }
            }
        }

        /// <summary>
        /// Releases the mutexed.
        /// </summary>
        public void ReleaseMutex()
        {
            // Releases only when this instance owns the mutex, so calling it repeatedly or without
            // owning it does nothing.
            if (this._owner && this._mutex != null)
            {
                this._mutex.ReleaseMutex();
                this._owner = false;
            }
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing">False if method called by finalizer.</param>
        private void Dispose(bool disposing)
        {
            // Releasing is skipped on the finalizer thread, because a mutex can only be released
            // by the thread that owns it.
            if (disposing)
            {
                this.ReleaseMutex();
            }
            if (this._mutex != null)
            {
                this._mutex.Close();
                // Set to null so a second Dispose, or the finalizer, does not close the handle
                // again.
                this._mutex = null;
            }
        }
        #endregion
    }
}
