/*
 * Collects disposable singletons in two lists. When disposed, it disposes every object in the
 * regular list before any in the disposeLast list, each list in registration order. One writer
 * lock guards registration, removal and disposal. A failure in one Dispose is logged and the
 * others still run, and afterwards both lists are null. It reports DisposeAsLast for itself, which
 * ObjectContainer's Dispose uses to put it in its second pass.
 */
using System;
using System.Collections.Generic;

using PellaLor.Common.Threading;
using PellaLor.Common.Diagnostics;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Datatypes
{
    [ComVisible(false)]
    public sealed class SingletonDisposer : ExDisposable, ISingleton
    {
        #region Public Methods

        private SingletonDisposer() { }
        /// <summary>
        /// Created when the type is initialized. Current returns this same instance, and the
        /// private constructor keeps code outside the class from creating another.
        /// </summary>
        private static readonly SingletonDisposer _instance = new SingletonDisposer();

        public static SingletonDisposer Current { get { return _instance; } }

        public SingletonDisposeStrategyEnum DisposeStrategy { get { return SingletonDisposeStrategyEnum.DisposeAsLast; } }

        #endregion Public Methods

        #region Private Variables
        private List<IDisposable> _instanceList = new List<IDisposable>();
        private List<IDisposable> _instanceListLastToDispose = new List<IDisposable>();
        private readonly IReaderWriterLock SyncObject = new SpinReaderWriterLock();
        #endregion Private Variables

        #region Destructors

        /// <summary>
        /// Destructor - will dispose if user didn't.
        /// </summary>
        ~SingletonDisposer()
        {
            Dispose(false);
        }

        #endregion Destructors

        /// <summary>
        /// Registers a singleton that is disposed with the others, not last.
        /// </summary>
        public void Register(IDisposable singleton)
        {
            Register(singleton, false);
        }

        /// <summary>
        /// The same object can be registered more than once, and it is then disposed once per
        /// registration; Unregister removes all of them.
        /// </summary>
        public void Register(IDisposable singleton, bool disposeLast)
        {
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                if (disposeLast)
                {
                    _instanceListLastToDispose.Add(singleton);
                }
                else
                {
                    _instanceList.Add(singleton);
                }
            }
        }

        /// <summary>
        /// Takes back every registration of a singleton that was disposed before the end (it is then not disposed again).
        /// </summary>
        public void Unregister(IDisposable singleton)
        {
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                if (_instanceList != null)
                    _instanceList.RemoveAll(s => ReferenceEquals(s, singleton));
                if (_instanceListLastToDispose != null)
                    _instanceListLastToDispose.RemoveAll(s => ReferenceEquals(s, singleton));
            }
        }

        #region IDisposable Members

        /// <summary>
        /// A finalizer call does nothing, because the registered objects may already be finalized.
        /// Only an explicit Dispose walks the lists.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                if (_instanceList != null)
                {
                    foreach (var obj in _instanceList)
                    {
                        // Each Dispose is wrapped so that one throwing object does not stop the
                        // ones after it or the disposeLast list. The exception is published only
                        // when the exception log is enabled.
                        try
                        {
                            obj.Dispose();
                        }
                        catch (Exception ex)
                        {
                            if (ExceptionLog.Enabled)
                                ExceptionLog.Publish(ex, ExceptionLevelEnum.Medium);
                        }
                    }
                }
                if (_instanceListLastToDispose != null)
                {
                    foreach (var obj in _instanceListLastToDispose)
                    {
                        try
                        {
                            obj.Dispose();
                        }
                        catch (Exception ex)
                        {
                            if (ExceptionLog.Enabled)
                                ExceptionLog.Publish(ex, ExceptionLevelEnum.Medium);
                        }
                    }
                }
                // With the lists null, a repeated Dispose skips both loops, and Unregister checks
                // for null as well.
                _instanceList = null;
                _instanceListLastToDispose = null;
            }
        }
        #endregion IDisposable Members
    }
}
