using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Datatypes.Collections
{
    /// <summary>
    /// A list of shared items that holds one reference on each. Add takes over the caller's
    /// reference; items copied in from another holder (the enumerator constructor and AddRange)
    /// get AddReference first. Clear and Dispose release one reference per item.
    /// </summary>
    [ComVisible(false)]
    public sealed class ReferenceCountedObjectList<T> : IList<T>, IDisposable
    {
        private readonly List<T> _items;

        public ReferenceCountedObjectList()
        {
            _items = new List<T>();
        }

        public ReferenceCountedObjectList(int capacity)
        {
            _items = new List<T>(capacity);
        }

        /// <summary>
        /// Copies the items from the start of the enumerator; the enumerator must support Reset.
        /// </summary>
        public ReferenceCountedObjectList(IEnumerator<T> items)
            : this()
        {
            items.Reset();
            while (items.MoveNext())
            {
                AddShared(items.Current);
            }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public T this[int index]
        {
            get { return _items[index]; }
            set
            {
                T old = _items[index];
                _items[index] = value;
                Release(old);
            }
        }

        public void Add(T item)
        {
            _items.Add(item);
        }

        /// <summary>
        /// The items stay with their other holders as well, so each gets an extra reference.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }

            foreach (T item in items)
            {
                AddShared(item);
            }
        }

        public void Insert(int index, T item)
        {
            _items.Insert(index, item);
        }

        public bool Remove(T item)
        {
            if (_items.Remove(item))
            {
                Release(item);
                return true;
            }
            return false;
        }

        public void RemoveAt(int index)
        {
            T item = _items[index];
            _items.RemoveAt(index);
            Release(item);
        }

        public void Clear()
        {
            for (int index = 0, end = _items.Count; index != end; index++)
            {
                Release(_items[index]);
            }
            _items.Clear();
        }

        public bool Contains(T item)
        {
            return _items.Contains(item);
        }

        public int IndexOf(T item)
        {
            return _items.IndexOf(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        public T[] ToArray()
        {
            return _items.ToArray();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public void Dispose()
        {
            Clear();
        }

        private void AddShared(T item)
        {
            IReferenceCounter counter = item as IReferenceCounter;
            if (counter != null)
            {
                counter.AddReference();
            }
            _items.Add(item);
        }

        private static void Release(T item)
        {
            // A reference-counted item is torn down by the Dispose that drops its last reference.
            IDisposable disposable = item as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
}
