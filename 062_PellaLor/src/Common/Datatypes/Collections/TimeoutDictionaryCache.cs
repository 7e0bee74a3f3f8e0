/*
 * Keeps key-value entries that each expire a fixed number of seconds after they were last set or
 * revived, and stores with every value its expiry as a UTC file time. Reads take the shared reader
 * lock and treat an entry past its expiry as absent. Writes take the writer lock, store a fresh
 * expiry from NewTimeout and then call Start on the base. CheckCacheTimeoutCallback raises
 * OnCacheItemTimeout for each expired entry, disposes the values when TValue is a disposable type,
 * and removes the entries. ShouldRestart tells the base whether entries remain.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Datatypes.Collections
{
    [ComVisible(false)]
    public sealed class TimeoutDictionaryCache<TKey, TValue> : TimeoutCollection
    {
        public TimeoutDictionaryCache(int timeoutSeconds)
            : base(timeoutSeconds)
        {
            _dictionary = new Dictionary<TKey, Pair<long, TValue>>();
        }

        /// <summary>
        /// Computed once per closed generic type from the declared TValue, not from each value.
        /// With TValue as object, replaced, removed and cleared values are not disposed, while
        /// Dispose(true) checks each value's runtime type.
        /// </summary>
        private static readonly bool _isValueDisposable = typeof(IDisposable).IsAssignableFrom(typeof(TValue));

        /// <summary>
        /// Destructor - will dispose if user didn't.
        /// </summary>
        ~TimeoutDictionaryCache()
        {
            // With false, the override below returns right after the base call, so values are not
            // disposed on the finalizer thread.
            Dispose(false);
        }

        /// <summary>
        /// Returns the stored value only while its expiry is at or after now. An expired entry is
        /// reported as missing and stays in the dictionary, and CheckCacheTimeout is called once
        /// the reader lock has been released.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            var expired = false;

            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
            {
                Pair<long, TValue> pair;
                if (_dictionary.TryGetValue(key, out pair))
                {
                    // Both sides are 100-nanosecond ticks since 1601 UTC, so an entry whose expiry
                    // equals the current tick is still valid. The timeout callback removes only
                    // entries strictly before now.
                    if (pair.First >= DateTime.UtcNow.ToFileTimeUtc())
                    {
                        value = pair.Second;
                        return true;
                    }
                    expired = true;
                }
            }
            if (expired) CheckCacheTimeout();
            value = default(TValue);
            return false;
        }

        /// <summary>
        /// The getter returns default(TValue) for a missing or expired key, so a stored default
        /// cannot be told apart from absence; TryGetValue tells them apart.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                TryGetValue(key, out value);
                return value;
            }
            set
            {
                Pair<long, TValue> pair;
                using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
                {
                    // The old value is disposed under the writer lock before it is overwritten, so
                    // any caller still holding it is left with a disposed object.
                    if (_isValueDisposable && _dictionary.TryGetValue(key, out pair))
                        DisposeValue(pair);
                    _dictionary[key] = new Pair<long, TValue>(NewTimeout.ToFileTimeUtc(), value);
                }
                // Called after the writer lock is released, on every set, whether the key was new
                // or replaced.
                Start();
            }
        }

        /// <summary>
        /// Sets the value of the key, replacing (and disposing) a value the key had, with a new
        /// lifetime from now, and makes sure the timeout check is scheduled.
        /// </summary>
        public void Substitute(TKey key, TValue value)
        {
            this[key] = value;
        }

        /// <summary>
        /// Adds a key that the cache does not hold yet, with a lifetime from now, and makes sure the
        /// timeout check is scheduled; a key it holds throws ArgumentException.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                _dictionary.Add(key, new Pair<long, TValue>(NewTimeout.ToFileTimeUtc(), value));
            }
            Start();
        }

        /// <summary>
        /// Starts the lifetime of the key's entry anew from now; false when the cache does not hold
        /// the key.
        /// </summary>
        public bool Revive(TKey key)
        {
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                Pair<long, TValue> pair;
                if (!_dictionary.TryGetValue(key, out pair))
                    return false;

                _dictionary[key] = new Pair<long, TValue>(NewTimeout.ToFileTimeUtc(), pair.Second);
                return true;
            }
        }

        /// <summary>
        /// Gets whether a key matches the condition.
        /// </summary>
        public bool ContainsKey(TKey key)
        {
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
            {
                return _dictionary.ContainsKey(key);
            }
        }

        /// <summary>
        /// Tests keys in dictionary order until one matches. Expired entries the timeout check has
        /// not yet removed are included, as they are in the single-key overload.
        /// </summary>
        public bool ContainsKey(Predicate<TKey> match)
        {
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
            {
                foreach (TKey key in _dictionary.Keys)
                {
                    if (match(key))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes the key, disposing its value.
        /// </summary>
        public bool Remove(TKey key)
        {
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                Pair<long, TValue> pair;
                if (!_dictionary.TryGetValue(key, out pair))
                    return false;

                if (_isValueDisposable)
                    DisposeValue(pair);
                return _dictionary.Remove(key);
            }
        }

        /// <summary>
        /// Removes every entry, disposing the values.
        /// </summary>
        public void Clear()
        {
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                if (_isValueDisposable)
                    DisposeValues();
                _dictionary.Clear();
            }
        }

        /// <summary>
        /// True while entries remain, including expired ones the callback has not yet removed. The
        /// count is read without taking the lock.
        /// </summary>
        protected override bool ShouldRestart => _dictionary.Count != 0;

        #region Cache Item Timeout Notification

        [ComVisible(false)]
        public delegate void CacheItemTimeoutDelegate(TKey key, TValue value);
        /// <summary>
        /// Raised for each expired entry before its value is disposed and removed, so handlers
        /// still see a usable value. If a handler throws, the removal loop never runs, and every
        /// expired entry of that pass stays in the dictionary.
        /// </summary>
        public event CacheItemTimeoutDelegate OnCacheItemTimeout = null;

        #endregion Cache Item Timeout Notification

        #region Private Variables
        
        /// <summary>
        /// Maps each key to a pair of its expiry file time (First) and its value (Second).
        /// Dispose(true) sets it to null.
        /// </summary>
        private Dictionary<TKey, Pair<long, TValue>> _dictionary;

        #endregion Private Variables

        #region Private Methods
        /// <summary>
        /// Works in two passes because a Dictionary cannot be changed while it is enumerated. The
        /// first pass collects keys whose expiry is strictly before one snapshot of now and raises
        /// the event; the second disposes and removes those keys.
        /// </summary>
        protected override void CheckCacheTimeoutCallback()
        {
            var fileTimeCurrent = DateTime.UtcNow.ToFileTimeUtc();
            // Sized to the whole count, so the list never has to grow during the first pass.
            var expired = new List<TKey>(_dictionary.Count);
            foreach (var keyValuePair in _dictionary)
            {
                if (keyValuePair.Value.First < fileTimeCurrent)
                {
                    expired.Add(keyValuePair.Key);
                    OnCacheItemTimeout?.Invoke(keyValuePair.Key, keyValuePair.Value.Second);
                }
            }

            for (var i = 0; i != expired.Count; ++i)
            {
                var key = expired[i];
                if (_isValueDisposable)
                {
                    var p = _dictionary[key];
                    if (p.Second is IDisposable value)
                    {
                        value.Dispose();
                        value = null;
                    }
                }

                _dictionary.Remove(key);
            }
        }

        #endregion Private Methods

        #region IDisposable Members

        /// <summary>
        /// The base releases its part first. Only an explicit Dispose disposes all values, checked
        /// by runtime type, and drops the dictionary; a second call finds it null and does nothing
        /// more.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposing)
            {
                return;
            }

            if (_dictionary != null)
            {
                DisposeValues();
                _dictionary.Clear();
                _dictionary = null;
            }
        }

        private void DisposeValues()
        {
            foreach (var pair in _dictionary.Values)
                DisposeValue(pair);
        }

        private static void DisposeValue(Pair<long, TValue> value) => DisposeValue(value.Second);
        private static void DisposeValue(TValue value)
        {
            if (value is IDisposable disposableValue)
                disposableValue.Dispose();
        }

        #endregion IDisposable Members
    }
}
