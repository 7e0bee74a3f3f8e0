using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Datatypes
{
    [ComVisible(false)]
    public sealed class ObjectContainer : IDisposable
    {
        #region Singletons

        private static readonly ObjectContainer _instance = new ObjectContainer();
        private Dictionary<Type, Pair<Type, ISingleton>> _singletonDictionary = new Dictionary<Type, Pair<Type, ISingleton>>();

        readonly IReaderWriterLock SyncObject = new SpinReaderWriterLock();
        /// <summary>
        /// The container registers itself to be disposed last, after the ordinary singletons.
        /// </summary>
        private ObjectContainer() { SingletonDisposer.Current.Register(this, true); }

        #endregion Singletons

        #region Destructors

        /// <summary>
        /// Destructor - will dispose if user didn't.
        /// </summary>
        ~ObjectContainer()
        {
            Dispose(false);
        }

        #endregion Destructors

        /// <summary>
        /// Registers one instance per type T; registering again for the same T disposes the
        /// previous instance before replacing it.
        /// </summary>
        public static void RegisterSingleton<T>(ISingleton obj) where T : ISingleton
        {
            RegisterSingleton(typeof(T), obj);
        }

        /// <summary>
        /// Registers, for type T, a new instance of the given type (created through its
        /// constructor without parameters, which may be non-public).
        /// </summary>
        public static void RegisterSingleton<T>(Type type) where T : ISingleton
        {
            RegisterSingleton(typeof(T), (ISingleton)Activator.CreateInstance(type, true));
        }

        /// <summary>
        /// Registers the instance under its own runtime type.
        /// </summary>
        public static void RegisterSingleton(ISingleton obj)
        {
            RegisterSingleton(obj.GetType(), obj);
        }

        private static void RegisterSingleton(Type type, ISingleton obj)
        {
            try
            {
                _instance.SyncObject.AcquireWriterLock();

                if (_instance._singletonDictionary.TryGetValue(type, out var pair))
                {
                    pair.Second?.Dispose();
                    _instance._singletonDictionary.Remove(type);
                }

                // The runtime type is stored next to the object, while the key is the requested
                // type T, which may be an interface.
                _instance._singletonDictionary.Add(type, new Pair<Type, ISingleton>(obj.GetType(), obj));
            }
            finally
            {
                _instance.SyncObject.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Finds the instance registered for T; false, with the default of T, when none is.
        /// </summary>
        public static bool TryResolveSingleton<T>(out T obj) where T : ISingleton
        {
            try
            {
                _instance.SyncObject.AcquireReaderLock();

                if (_instance._singletonDictionary != null
                    && _instance._singletonDictionary.TryGetValue(typeof(T), out var pair))
                {
                    obj = (T)pair.Second;
                    return true;
                }
            }
            finally
            {
                _instance.SyncObject.ReleaseReaderLock();
            }

            obj = default(T);
            return false;
        }

        /// <summary>
        /// Finds the instance registered for T; the default of T when none is.
        /// </summary>
        public static T ResolveSingleton<T>() where T : ISingleton
        {
            return ResolveSingleton<T>(false);
        }

        /// <summary>
        /// Finds the instance registered for T. With <paramref name="includeDerivedTypes"/> set,
        /// an instance registered under another type is found too when its runtime type is T or
        /// derives from T (a provider registered under its generic base and resolved as itself,
        /// a data manager registered as its product's class and resolved as DataManager). The
        /// default of T when none is found.
        /// </summary>
        public static T ResolveSingleton<T>(bool includeDerivedTypes) where T : ISingleton
        {
            try
            {
                _instance.SyncObject.AcquireReaderLock();

                if (_instance._singletonDictionary == null)
                    return default(T);

                if (_instance._singletonDictionary.TryGetValue(typeof(T), out var pair))
                    return (T)pair.Second;

                if (includeDerivedTypes)
                {
                    foreach (var candidate in _instance._singletonDictionary.Values)
                    {
                        if (typeof(T).IsAssignableFrom(candidate.First))
                            return (T)candidate.Second;
                    }
                }
            }
            finally
            {
                _instance.SyncObject.ReleaseReaderLock();
            }

            return default(T);
        }

        /// <summary>
        /// Tells whether an instance is registered for T itself.
        /// </summary>
        public static bool IsSingletonRegistered<T>() where T : ISingleton
        {
            try
            {
                _instance.SyncObject.AcquireReaderLock();

                return _instance._singletonDictionary != null
                    && _instance._singletonDictionary.ContainsKey(typeof(T));
            }
            finally
            {
                _instance.SyncObject.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Takes the instance registered for T out of the container without disposing it, so the
        /// caller can register it again later; the default of T when none is registered.
        /// </summary>
        public static T RemoveSingleton<T>() where T : ISingleton
        {
            try
            {
                _instance.SyncObject.AcquireWriterLock();

                if (_instance._singletonDictionary != null
                    && _instance._singletonDictionary.TryGetValue(typeof(T), out var pair))
                {
                    _instance._singletonDictionary.Remove(typeof(T));
                    return (T)pair.Second;
                }
            }
            finally
            {
                _instance.SyncObject.ReleaseWriterLock();
            }

            return default(T);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                if (_singletonDictionary != null)
                {
                    // Two passes: every Normal singleton is disposed before any DisposeAsLast one,
                    // so last ones can still be used while others shut down.
                    foreach (var pair in _singletonDictionary.Values)
                    {
                        if (pair.Second is {DisposeStrategy: SingletonDisposeStrategyEnum.Normal})
                            pair.Second.Dispose();
                    }
                    foreach (var pair in _singletonDictionary.Values)
                    {
                        if (pair.Second is { DisposeStrategy: SingletonDisposeStrategyEnum.DisposeAsLast })
                            pair.Second.Dispose();
                    }
                    _singletonDictionary.Clear();
                    // Setting the field to null makes a second Dispose a no-op.
                    _singletonDictionary = null;
                }
            }
        }

        #endregion IDisposable Members
    }
}
