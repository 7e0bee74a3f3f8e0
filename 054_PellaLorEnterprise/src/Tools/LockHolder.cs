using System;
using System.Threading;
using System.IO;

namespace PellaLor.Enterprise.Tools
{
    /// <summary>
    /// Lock possibility between threads
    /// </summary>
    /// <example>
    /// Example:
    /// <code>
    ///  using (new LockHolder(myLockObject)) 
    ///  {
    ///     ... put here the protected area of code 
    ///  }
    /// </code>
    /// </example>
    public class LockHolder : ILockHolder
    {
        /// <summary>
        /// Default lock context
        /// </summary>
        protected static readonly object _defaultLockContext = new object();

        /// <summary>
        /// Default timeout, before taking the lock by force
        /// </summary>
        protected const int _defaultTimeout = 100 /* ms */;

        /// <summary>
        /// Set by AquireLock and read by Dispose. Dispose must run once, on the thread that took
        /// the lock, because Monitor.Exit requires the owning thread.
        /// </summary>
        private object _lockContext;
        private bool _isCluster;

        /// <summary>
        /// Relative paths resolve against the process's current directory. Change this only while
        /// no cluster lock is held, because Dispose deletes whatever path is current.
        /// </summary>
        private static string _clusterLockFilePath = "sfLock.dat";
        /// <summary>
        /// One stream is shared by every cluster holder in the process. It is only touched while
        /// _clusterLockContext is held.
        /// </summary>
        private static FileStream _clusterLockFileStream = null;
        private static readonly object _clusterLockContext = new object();

        /// <summary>
        /// Cluster lock file path
        /// </summary>
        public static string ClusterLockFilePath
        {
            get { return LockHolder._clusterLockFilePath; }
            set { LockHolder._clusterLockFilePath = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LockHolder()
        {
            AquireLock(_defaultLockContext, _defaultTimeout, false);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lockContext">Context (or key) of the lock</param>
        public LockHolder(object lockContext)
        {
            AquireLock(lockContext, _defaultTimeout, false);
        }

        /// <summary>
        /// Constructor with isCluster parameter
        /// </summary>
        /// <param name="lockContext">Context (or key) of the lock</param>
        /// <param name="isCluster">Indicates whether the lock is cluster-wide</param>
        public LockHolder(object lockContext, bool isCluster)
        {
            AquireLock(lockContext, _defaultTimeout, isCluster);
        }

        /// <summary>
        /// Constructor with timeout
        /// </summary>
        /// <param name="lockContext">Context (or key) of the lock</param>
        /// <param name="timeout">Timeout for the lock in milliseconds</param>
        public LockHolder(object lockContext, int timeout)
        {
            AquireLock(lockContext, timeout, false);
        }

        /// <summary>
        /// Constructor with timeout and isCluster parameter
        /// </summary>
        /// <param name="lockContext">Context (or key) of the lock</param>
        /// <param name="timeout">Timeout for the lock in milliseconds</param>
        /// <param name="isCluster">Indicates whether the lock is cluster-wide</param>
        public LockHolder(object lockContext, int timeout, bool isCluster)
        {
            AquireLock(lockContext, timeout, isCluster);
        }

        /// <summary>
        /// Protected base Constructor
        /// </summary>
        protected void AquireLock(object lockContext, int timeout, bool isCluster)
        {
            _lockContext = lockContext;
            _isCluster = isCluster;
            // When TryEnter times out, Enter waits with no limit. The timeout therefore never
            // makes construction fail; it only sets when the unbounded wait starts.
            if (!System.Threading.Monitor.TryEnter(_lockContext, timeout))
                System.Threading.Monitor.Enter(_lockContext);
            
            if (isCluster)
            {
                bool acquired = false;
                // Any file error is swallowed, so a cluster request can return holding only the
                // in-process monitor.
                try
                {
                    // The in-process lock keeps this process's threads from racing on the file and
                    // the shared stream. It is non-cluster, so it does not recurse.
                    using (new LockHolder(_clusterLockContext))
                    {
                        // aquire mutex
                        int triesLeft = byte.MaxValue;
                        // The file's existence marks the lock as taken. There are at most 254
                        // sleeps; at the default 100 ms that is about 25.4 seconds before the file
                        // is taken over.
                        while (!(acquired = !File.Exists(_clusterLockFilePath))
                            && --triesLeft > 0)
                            System.Threading.Monitor.Wait(_clusterLockContext, timeout);

                        // if timeout is elapsed, take it anyway (but delete old file first)
                        if (!acquired)
                        {
                            // This process's own open stream has to be closed first, or its handle
                            // keeps the delete from succeeding.
                            if (_clusterLockFileStream != null)
                            {
                                _clusterLockFileStream.Close();
                                _clusterLockFileStream = null;
                            }
                            File.Delete(_clusterLockFilePath);
                        }

                        // File.Create overwrites any leftover file. The stream stays open until
                        // Dispose.
                        _clusterLockFileStream
                          = File.Create(_clusterLockFilePath);
                        // The byte is flushed at once so the file has content on disk while the
                        // lock is held.
                        _clusterLockFileStream.WriteByte(1);
                        _clusterLockFileStream.Flush();
                    }
                }
                catch
                { }
            }
        }

        #region ILockHolder Members

        /// <summary>
        /// Dispose the LockHolder, and release the lock
        /// </summary>
        public void Dispose()
        {
            // Calling Dispose a second time passes null to Monitor.Exit, which throws.
            System.Threading.Monitor.Exit(_lockContext);
            _lockContext = null;
            if (_isCluster)
            {
                using (new LockHolder(_clusterLockContext))
                {
                    try
                    {
                        if (_clusterLockFileStream != null)
                        {
                            _clusterLockFileStream.Close();
                            _clusterLockFileStream = null;
                        }
                        File.Delete(_clusterLockFilePath);
                    }
                    catch
                    { }
                }
            }
            GC.SuppressFinalize(this);
        }

        #endregion
    }

    /// <summary>
    /// Every constructor passes isCluster as false to the base, so this class never uses the lock
    /// file.
    /// </summary>
    public class LockHolderTest : LockHolder
    {
        public LockHolderTest() : base(LockHolder._defaultLockContext, _defaultTimeout, false)
        {
        }

        public LockHolderTest(object lockContext) : base(lockContext, _defaultTimeout, false)
        {
        }

        public LockHolderTest(object lockContext, bool isCluster) : base(lockContext, _defaultTimeout, false)
        {
        }

        public LockHolderTest(object lockContext, int timeout) : base(lockContext, timeout, false)
        {
        }

        public LockHolderTest(object lockContext, int timeout, bool isCluster) : base(lockContext, timeout, false)
        {
        }
    }
}
