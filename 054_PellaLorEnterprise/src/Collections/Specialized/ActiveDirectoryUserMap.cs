/*
 * Keeps a map from string keys to IUser values in a private Hashtable and exposes it through typed
 * members and through the untyped IDictionary and ICollection members, which cast their arguments
 * and forward to the typed virtual ones. The key view, the value view and the enumerators read
 * that same Hashtable live rather than holding copies. ReadOnly and Synchronized build wrappers by
 * swapping in the source's Hashtable, or a synchronized wrapper of it, after construction. Writes
 * made through the source therefore stay visible through the wrapper. Array copies of the map and
 * of both views pass through one shared bounds check.
 */
using System;
using System.Collections;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Collections.Specialized
{
    [Serializable]
    public class ActiveDirectoryUserMap : IstringIUserDictionary, System.Collections.IDictionary, ICloneable
    {
        /// <summary>
        /// Holds every entry; counts, lookups, views and enumerators all go through it, and Clone,
        /// ReadOnly and Synchronized replace it right after construction.
        /// </summary>
        private Hashtable _innerHash;
        /// <summary>
        /// Created on first access to Keys and reused after that; Clone leaves it null, while
        /// ReadOnly passes on the source's instance, which still reads the source map.
        /// </summary>
        private KeyList _keyList;
        /// <summary>
        /// Created on first access to Values and reused, with the same sharing as _keyList.
        /// </summary>
        private ValueList _valueList;

        /// <summary>
        /// Leaves _innerHash null so that Clone and Synchronized can assign a Hashtable without
        /// first allocating one; the caller must set _innerHash before use, because every member
        /// dereferences it.
        /// </summary>
        private ActiveDirectoryUserMap(Tag tag)
        {
        }

        public ActiveDirectoryUserMap()
        {
            _innerHash = new Hashtable();
        }

        /// <summary>
        /// The provider and comparer go straight to the Hashtable, which uses them to hash and
        /// match keys, so a case-insensitive pair would make "abc" and "ABC" the same entry.
        /// </summary>
        public ActiveDirectoryUserMap(IHashCodeProvider provider, IComparer comparer)
        {
            _innerHash = new Hashtable(provider, comparer);
        }

        public ActiveDirectoryUserMap(int capacity)
        {
            _innerHash = new Hashtable(capacity);
        }

        public ActiveDirectoryUserMap(int capacity, IHashCodeProvider provider, IComparer comparer)
        {
            _innerHash = new Hashtable(capacity, provider, comparer);
        }

        public ActiveDirectoryUserMap(int capacity, float loadFactor)
        {
            _innerHash = new Hashtable(capacity, loadFactor);
        }

        public ActiveDirectoryUserMap(int capacity, float loadFactor, IHashCodeProvider provider, IComparer comparer)
        {
            _innerHash = new Hashtable(capacity, loadFactor, provider, comparer);
        }

        /// <summary>
        /// Copies the other map's entries into a new Hashtable, so later adds or removes on either
        /// map do not reach the other, though both refer to the same IUser objects.
        /// </summary>
        public ActiveDirectoryUserMap(ActiveDirectoryUserMap dictionary)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }

            _innerHash = new Hashtable(dictionary._innerHash);
        }

        /// <summary>
        /// The Hashtable copies the source's entries without checking their types, so a non-string
        /// key or non-IUser value fails only later, when a typed member casts it.
        /// </summary>
        public ActiveDirectoryUserMap(IDictionary dictionary)
        {
            _innerHash = new Hashtable(dictionary);
        }

        public ActiveDirectoryUserMap(IDictionary dictionary, IHashCodeProvider provider, IComparer comparer)
        {
            _innerHash = new Hashtable(dictionary, provider, comparer);
        }

        public ActiveDirectoryUserMap(IDictionary dictionary, float loadFactor)
        {
            _innerHash = new Hashtable(dictionary, loadFactor);
        }

        public ActiveDirectoryUserMap(IDictionary dictionary, float loadFactor, IHashCodeProvider provider, IComparer comparer)
        {
            _innerHash = new Hashtable(dictionary, loadFactor, provider, comparer);
        }

        public int Count
        {
            get
            {
                return _innerHash.Count;
            }
        }

        public virtual bool IsFixedSize
        {
            get
            {
                return _innerHash.IsFixedSize;
            }
        }

        public virtual bool IsReadOnly
        {
            get
            {
                return _innerHash.IsReadOnly;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return _innerHash.IsSynchronized;
            }
        }

        /// <summary>
        /// Reading a missing key gives null, because Hashtable returns null there; setting adds the
        /// key or overwrites its value, whereas Add throws on a duplicate.
        /// </summary>
        public virtual IUser this[string key]
        {
            get
            {
                return (IUser)_innerHash[key];
            }
            set
            {
                _innerHash[key] = value;
            }
        }

        /// <summary>
        /// Casts the key to string and the value to IUser, so a wrong type throws
        /// InvalidCastException; going through the virtual typed indexer lets ReadOnlyDictionary
        /// block writes made through IDictionary too.
        /// </summary>
        object IDictionary.this[object key]
        {
            get
            {
                return this[(string)key];
            }
            set
            {
                this[(string)key] = (IUser)value;
            }
        }

        /// <summary>
        /// The KeyList is built once and reads this map on every call, so it reflects later adds
        /// and removes without being rebuilt.
        /// </summary>
        public IstringCollection Keys
        {
            get
            {
                if (_keyList == null)
                {
                    _keyList = new KeyList(this);
                }
                return _keyList;
            }
        }

        ICollection IDictionary.Keys
        {
            get
            {
                return Keys;
            }
        }

        public object SyncRoot
        {
            get
            {
                return _innerHash.SyncRoot;
            }
        }

        public IIUserCollection Values
        {
            get
            {
                if (_valueList == null)
                {
                    _valueList = new ValueList(this);
                }
                return _valueList;
            }
        }

        /// <summary>
        /// ValueList implements ICollection, so this cast always succeeds.
        /// </summary>
        ICollection IDictionary.Values
        {
            get
            {
                return (ICollection)Values;
            }
        }

        /// <summary>
        /// Hashtable.Add throws ArgumentException when the key is already present and
        /// ArgumentNullException for a null key.
        /// </summary>
        public virtual void Add(string key, IUser value)
        {
            _innerHash.Add(key, value);
        }

        void IDictionary.Add(object key, object value)
        {
            Add((string)key, (IUser)value);
        }

        public virtual void Clear()
        {
            _innerHash.Clear();
        }

        /// <summary>
        /// Hashtable.Clone is shallow: the clone gets its own table, so adding or removing entries
        /// on one map does not touch the other, but both hold the same IUser objects.
        /// </summary>
        public virtual object Clone()
        {
            ActiveDirectoryUserMap clone = new ActiveDirectoryUserMap(Tag.Default);
            clone._innerHash = (Hashtable)_innerHash.Clone();
            // we don't copy the keylist as it's shouldn't be shared
            return clone;
        }

        /// <summary>
        /// Gives the same result as ContainsKey, since Hashtable.Contains and ContainsKey both test
        /// keys.
        /// </summary>
        public bool Contains(string key)
        {
            return _innerHash.Contains(key);
        }

        bool IDictionary.Contains(object key)
        {
            return Contains((string)key);
        }

        public bool ContainsKey(string key)
        {
            return _innerHash.ContainsKey(key);
        }

        /// <summary>
        /// Scans the values one by one, so its cost grows with Count, unlike the hashed key
        /// lookups.
        /// </summary>
        public bool ContainsValue(IUser value)
        {
            return _innerHash.ContainsValue(value);
        }

        /// <summary>
        /// Forwards to the ICollection overload so that typed and untyped copies share the locking
        /// and the bounds checks.
        /// </summary>
        public void CopyTo(stringIUserEntry[] array, int arrayIndex)
        {
            ((ICollection)this).CopyTo(array, arrayIndex);
        }

        void ICollection.CopyTo(Array array, int arrayIndex)
        {
            // Writers to a synchronized Hashtable lock SyncRoot, so holding that lock for the
            // whole copy keeps them from changing the table while it is enumerated.
            if (IsSynchronized)
            {
                lock (SyncRoot)
                {
                    PerformCopyTo(array, arrayIndex);
                }
            }
            else
            {
                PerformCopyTo(array, arrayIndex);
            }
        }

        /// <summary>
        /// The enumerator walks the Hashtable's own bucket order, which is not insertion order.
        /// </summary>
        public IstringIUserEnumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        /// <summary>
        /// Enumerator implements IDictionaryEnumerator, so the cast succeeds; on this path Entry
        /// and Current give DictionaryEntry values rather than stringIUserEntry.
        /// </summary>
        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            return (IDictionaryEnumerator)GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (IEnumerator)GetEnumerator();
        }

        /// <summary>
        /// Produces an ActiveDirectoryUserMap wrapper that is
        /// READ-ONLY around the ActiveDirectoryUserMap.
        /// </summary>
        public static ActiveDirectoryUserMap ReadOnly(ActiveDirectoryUserMap dictionary)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }
            // The base parameterless constructor runs first and allocates a Hashtable, which the
            // next line replaces.
            ActiveDirectoryUserMap wrapper = new ReadOnlyDictionary();
            // Sharing the table rather than copying it lets the wrapper see every later change
            // made through the source map.
            wrapper._innerHash = dictionary._innerHash;
            wrapper._keyList = dictionary._keyList; // we inherit any instantiated key list already shared
            wrapper._valueList = dictionary._valueList; // and the inherited value list too
            return wrapper;
        }

        /// <summary>
        /// Removing a key that is not present does nothing, as with Hashtable.Remove.
        /// </summary>
        public virtual void Remove(string key)
        {
            _innerHash.Remove(key);
        }

        void IDictionary.Remove(object key)
        {
            Remove((string)key);
        }

        /// <summary>
        /// Produces an ActiveDirectoryUserMap wrapper that is
        /// SYNCHRONIZED AROUND THE OTHER CONTRACTS around the ActiveDirectoryUserMap.
        /// </summary>
        public static ActiveDirectoryUserMap Synchronized(ActiveDirectoryUserMap dictionary)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }
            // The Tag constructor allocates no Hashtable before the synchronized wrapper is
            // assigned.
            ActiveDirectoryUserMap synchronized = new ActiveDirectoryUserMap(Tag.Default);
            synchronized._innerHash = Hashtable.Synchronized(dictionary._innerHash); // we MAY not inherit the read-onlyness
            // A ReadOnlyDictionary reports IsReadOnly as true while its Hashtable is writable, so
            // the synchronized copy would accept writes; wrapping it again restores read-only
            // behaviour, and the second test skips this when the Hashtable itself reports
            // read-only.
            if (dictionary.IsReadOnly && (dictionary._innerHash.IsReadOnly == false))
            {
                synchronized = ReadOnly(synchronized); // retain read-onlyness if it's needed
            }
            return synchronized;
        }

        /// <summary>
        /// Validates a destination for the copies made by the map and by both views: null throws
        /// ArgumentNullException, a multidimensional array throws ArgumentException, and the range
        /// tests below follow.
        /// </summary>
        private void CheckTargetArray(Array array, int arrayIndex)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }
            if (array.Rank > 1)
            {
                throw new ArgumentException("Argument cannot be multidimensional.", "array");
            }

            // let's be very liberal : if the collection is empty, then ANY array and ANY index is valid (noop)
            if ((arrayIndex == 0) && (_innerHash.Count == 0))
            {
                // An empty map copied at index 0 returns before the range checks, so even a
                // zero-length array passes; any other index still goes through them.
                return;
            }

            // check for integers
            if (arrayIndex < 0)
            {
                throw new ArgumentOutOfRangeException("arrayIndex", arrayIndex, "Argument cannot be negative.");
            }
            if (arrayIndex >= array.Length)
            {
                throw new ArgumentException("Argument must be less than array length.", "arrayIndex");
            }
            // Requires room for every entry: with Count 3 and Length 5, index 2 leaves 3 slots and
            // passes, while index 3 leaves 2 and throws.
            if (_innerHash.Count > (array.Length - arrayIndex))
            {
                throw new ArgumentException("Argument section must be large enough for collection.", "array");
            }
        }

        private void PerformCopyTo(Array array, int arrayIndex)
        {
            this.CheckTargetArray(array, arrayIndex);
            // Entries are written in Hashtable order, starting at arrayIndex and moving one slot
            // per entry; SetValue throws InvalidCastException if the element type cannot hold a
            // stringIUserEntry.
            foreach (DictionaryEntry entry in _innerHash)
            {
                array.SetValue(new stringIUserEntry((string)entry.Key, (IUser)entry.Value), arrayIndex++);
            }
        }

        /// <summary>
        /// Wraps the Hashtable's dictionary enumerator; the typed Current and Entry build a new
        /// stringIUserEntry from Key and Value on each read, while the interface members pass on
        /// the underlying DictionaryEntry and objects unchanged.
        /// </summary>
        private sealed class Enumerator : IstringIUserEnumerator, IDictionaryEnumerator
        {
            private readonly IDictionaryEnumerator _innerEnumerator;

            internal Enumerator(ActiveDirectoryUserMap dictionary)
            {
                _innerEnumerator = dictionary._innerHash.GetEnumerator();
            }

            public stringIUserEntry Current
            {
                get
                {
                    return new stringIUserEntry(Key, Value);
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return _innerEnumerator.Current;
                }
            }

            public stringIUserEntry Entry
            {
                get
                {
                    return new stringIUserEntry(Key, Value);
                }
            }

            DictionaryEntry IDictionaryEnumerator.Entry
            {
                get
                {
                    return _innerEnumerator.Entry;
                }
            }

            public string Key
            {
                get
                {
                    return (string)_innerEnumerator.Key;
                }
            }

            object IDictionaryEnumerator.Key
            {
                get
                {
                    return _innerEnumerator.Key;
                }
            }

            public IUser Value
            {
                get
                {
                    return (IUser)_innerEnumerator.Value;
                }
            }

            object IDictionaryEnumerator.Value
            {
                get
                {
                    return _innerEnumerator.Value;
                }
            }

            /// <summary>
            /// The underlying Hashtable enumerator throws InvalidOperationException here once the
            /// table has changed after the enumerator was created.
            /// </summary>
            public bool MoveNext()
            {
                return _innerEnumerator.MoveNext();
            }

            public void Reset()
            {
                _innerEnumerator.Reset();
            }
        }

        /// <summary>
        /// A live view of the map's keys: Count, synchronization and copying all read the map it
        /// was made for, so it stores no keys of its own.
        /// </summary>
        [Serializable]
        private sealed class KeyList : IstringCollection, ICollection
        {
            private ActiveDirectoryUserMap _dictionary;

            internal KeyList(ActiveDirectoryUserMap dictionary)
            {
                _dictionary = dictionary;
            }

            public int Count
            {
                get
                {
                    return _dictionary.Count;
                }
            }

            public bool IsSynchronized
            {
                get
                {
                    return _dictionary.IsSynchronized;
                }
            }

            public object SyncRoot
            {
                get
                {
                    return _dictionary.SyncRoot;
                }
            }

            public void CopyTo(string[] array, int arrayIndex)
            {
                ((ICollection)this).CopyTo(array, arrayIndex);
            }

            void ICollection.CopyTo(Array array, int arrayIndex)
            {
                // Reuses the map's bounds check, so the same empty-map and room rules apply to key
                // arrays.
                _dictionary.CheckTargetArray(array, arrayIndex);
                foreach (stringIUserEntry entry in _dictionary)
                {
                    array.SetValue(entry.Key, arrayIndex++);
                }
            }

            public IstringEnumerator GetEnumerator()
            {
                return new KeyEnumerator(_dictionary);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return (IEnumerator)GetEnumerator();
            }
        }

        [Serializable]
        private sealed class KeyEnumerator : IstringEnumerator, IEnumerator
        {
            private readonly IEnumerator _innerEnumerator;

            internal KeyEnumerator(ActiveDirectoryUserMap dictionary)
            {
                // Walks the Hashtable's key collection directly rather than going through the
                // map's Enumerator.
                _innerEnumerator = dictionary._innerHash.Keys.GetEnumerator();
            }

            public string Current
            {
                get
                {
                    return (string)_innerEnumerator.Current;
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return _innerEnumerator.Current;
                }
            }

            public bool MoveNext()
            {
                return _innerEnumerator.MoveNext();
            }

            public void Reset()
            {
                _innerEnumerator.Reset();
            }
        }

        /// <summary>
        /// Mirrors KeyList for values, reading the map live for count, synchronization and copying.
        /// </summary>
        [Serializable]
        private sealed class ValueList : IIUserCollection, ICollection
        {
            private ActiveDirectoryUserMap _dictionary;

            internal ValueList(ActiveDirectoryUserMap dictionary)
            {
                _dictionary = dictionary;
            }

            public int Count
            {
                get
                {
                    return _dictionary.Count;
                }
            }

            public bool IsSynchronized
            {
                get
                {
                    return _dictionary.IsSynchronized;
                }
            }

            public object SyncRoot
            {
                get
                {
                    return _dictionary.SyncRoot;
                }
            }

            public void CopyTo(IUser[] array, int arrayIndex)
            {
                ((ICollection)this).CopyTo(array, arrayIndex);
            }

            void ICollection.CopyTo(Array array, int arrayIndex)
            {
                _dictionary.CheckTargetArray(array, arrayIndex);
                // Uses the same map enumeration as KeyList, so for an unchanged map, values copied
                // here line up index by index with keys copied at the same index.
                foreach (stringIUserEntry entry in _dictionary)
                {
                    array.SetValue(entry.Value, arrayIndex++);
                }
            }

            public IIUserEnumerator GetEnumerator()
            {
                return new ValueEnumerator(_dictionary);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return (IEnumerator)GetEnumerator();
            }
        }

        [Serializable]
        private sealed class ValueEnumerator : IIUserEnumerator, IEnumerator
        {
            private readonly IEnumerator _innerEnumerator;

            internal ValueEnumerator(ActiveDirectoryUserMap dictionary)
            {
                // Enumerates Hashtable.Values and casts each item to IUser only when Current is
                // read, which is where a stored value of another type would throw.
                _innerEnumerator = dictionary._innerHash.Values.GetEnumerator();
            }

            public IUser Current
            {
                get
                {
                    return (IUser)_innerEnumerator.Current;
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return _innerEnumerator.Current;
                }
            }

            public bool MoveNext()
            {
                return _innerEnumerator.MoveNext();
            }

            public void Reset()
            {
                _innerEnumerator.Reset();
            }
        }

        /// <summary>
        /// Each mutating virtual member throws NotSupportedException and reads go to the base;
        /// because the IDictionary members forward to these overrides, interface callers are
        /// blocked too, while writes through the source map still appear here through the shared
        /// Hashtable.
        /// </summary>
        [Serializable]
        private sealed class ReadOnlyDictionary : ActiveDirectoryUserMap
        {
            public override bool IsFixedSize
            {
                get
                {
                    return true;
                }
            }

            public override bool IsReadOnly
            {
                get
                {
                    return true;
                }
            }

            public override IUser this[string key]
            {
                get
                {
                    return base[key];
                }
                set
                {
                    throw new NotSupportedException("Read-only dictionaries cannot be modified.");
                }
            }

            public override void Add(string key, IUser value)
            {
                throw new NotSupportedException("Read-only dictionaries cannot be modified.");
            }

            public override void Clear()
            {
                throw new NotSupportedException("Read-only dictionaries cannot be modified.");
            }

            /// <summary>
            /// Clones the shared Hashtable into a private copy and wraps that copy read-only again,
            /// so the clone stays read-only but no longer follows the source map.
            /// </summary>
            public override object Clone()
            {
                return ActiveDirectoryUserMap.ReadOnly((ActiveDirectoryUserMap)base.Clone());
            }

            public override void Remove(string key)
            {
                throw new NotSupportedException("Read-only dictionaries cannot be modified.");
            }
        }

        /// <summary>
        /// Serves only to select the private constructor that skips allocating a Hashtable.
        /// </summary>
        private enum Tag
        {
            Default,
        }
    }
}
