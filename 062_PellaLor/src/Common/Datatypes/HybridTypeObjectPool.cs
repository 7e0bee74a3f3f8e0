using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// A pool of reusable objects of several types at once (the transactions of a mail processor):
    /// each type has its own stack of at most the pool's size. An object given back is told so
    /// through <see cref="IPoolableObject.ReleasedToPool"/>, and is disposed instead when its
    /// type's stack is full.
    /// </summary>
    [ComVisible(false)]
    public sealed class HybridTypeObjectPool : ExDisposable
    {
        #region Fields

        private readonly int _maxSize;
        private Dictionary<Type, Stack<IPoolableObject>> _pools = new Dictionary<Type, Stack<IPoolableObject>>();
        private readonly object _syncObject = new object();

        #endregion

        #region Construction

        /// <summary>
        /// Creates a pool that keeps at most <paramref name="maxSize"/> objects of each type.
        /// </summary>
        public HybridTypeObjectPool(int maxSize)
        {
            _maxSize = maxSize;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Takes a pooled object of type <typeparamref name="T"/>, if one is there.
        /// </summary>
        public bool TryGetObject<T>(out T obj) where T : class, IPoolableObject
        {
            return TryGetObject(typeof(T), out obj);
        }

        /// <summary>
        /// Takes a pooled object of the given type (a type derived from <typeparamref name="T"/>),
        /// if one is there.
        /// </summary>
        public bool TryGetObject<T>(Type type, out T obj) where T : class, IPoolableObject
        {
            lock (_syncObject)
            {
                Stack<IPoolableObject> pool;
                if (_pools != null && _pools.TryGetValue(type, out pool) && pool.Count != 0)
                {
                    obj = (T)pool.Pop();
                    return true;
                }
            }

            obj = null;
            return false;
        }

        /// <summary>
        /// Gives an object back to the pool of its own type. It is told through ReleasedToPool; when
        /// the pool of its type is full, or the pool is disposed, it is disposed instead.
        /// </summary>
        public void ReleaseObject<T>(T obj) where T : class, IPoolableObject
        {
            if (obj == null)
                return;

            obj.ReleasedToPool();

            lock (_syncObject)
            {
                if (_pools != null)
                {
                    Type type = obj.GetType();
                    Stack<IPoolableObject> pool;
                    if (!_pools.TryGetValue(type, out pool))
                    {
                        pool = new Stack<IPoolableObject>(_maxSize);
                        _pools.Add(type, pool);
                    }

                    if (pool.Count < _maxSize)
                    {
                        pool.Push(obj);
                        return;
                    }
                }
            }

            obj.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            List<IPoolableObject> pooled = new List<IPoolableObject>();
            lock (_syncObject)
            {
                if (_pools == null)
                    return;

                foreach (Stack<IPoolableObject> pool in _pools.Values)
                    pooled.AddRange(pool);
                _pools = null;
            }

            foreach (IPoolableObject obj in pooled)
                obj.Dispose();
        }

        #endregion
    }
}
