namespace PellaLor.Enterprise.Collections.Specialized
{
    using System;
    using System.Collections;
    using System.Runtime.Serialization;
    using System.Threading;
    using PellaLor.Enterprise.Filters;

    /// <summary>
    /// Typed, growable array-backed list of ISPAMfilter items. Only the first m_count slots of
    /// m_array hold elements; every change bumps m_version so enumerators can detect it.
    /// </summary>
    [Serializable()]
    public class SPAMfilterList : IList, ICloneable
    {
        /// <summary>
        /// Initial size of m_array for the parameterless constructor, Clear and a Capacity set to
        /// zero.
        /// </summary>
        private const int DEFAULT_CAPACITY = 16;

        /// <summary>
        /// Marker argument for the protected constructor used by the wrapper subclasses, which
        /// leave m_array null and forward every member.
        /// </summary>
        protected enum Tag { Default }

        #region ISPAMfilterListEnumerator

        public interface ISPAMfilterListEnumerator
        {
            ISPAMfilter Current { get; }
            bool MoveNext();
            void Reset();
        }

        #endregion

        #region Enumerator

        /// <summary>
        /// Walks the list by index and throws from MoveNext once the list's version has moved on
        /// from the value captured at creation.
        /// </summary>
        private class Enumerator : IEnumerator, ISPAMfilterListEnumerator
        {
            SPAMfilterList m_collection;
            int m_index;
            int m_version;

            internal Enumerator(SPAMfilterList tc)
            {
                m_collection = tc;
                m_index = -1;
                // Snapshot of the version; any Add, Insert, Remove, indexer set, Clear or AddRange
                // after this makes the next MoveNext throw.
                m_version = tc.m_version;
            }

            #region ISPAMfilterListEnumerator Members

            public ISPAMfilter Current
            {
                get
                {
                    // No version or range check here: Current before the first MoveNext (index -1)
                    // or after the end goes to the indexer, which throws
                    // ArgumentOutOfRangeException.
                    return (m_collection[m_index]);
                }
            }

            public bool MoveNext()
            {
                // The check runs before the index moves, so a change made after the last element
                // was read still fails the final MoveNext call.
                if (m_version != m_collection.m_version)
                    throw new InvalidOperationException("Collection was modified; enumeration operation may not execute.");
                ++m_index;
                return (m_index < m_collection.Count) ? true : false;
            }

            public void Reset()
            {
                // Reset does not refresh the captured version, so an enumerator stays unusable
                // once the list has been changed.
                m_index = -1;
            }

            #endregion

            #region IEnumerator Members

            object IEnumerator.Current
            {
                get
                {
                    return (Current);
                }
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Wraps the list so that each member runs under a reader or writer lock. The wrapped list
        /// stays reachable through the reference the caller still holds.
        /// </summary>
        public static SPAMfilterList Synchronized(SPAMfilterList list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            return new SyncSPAMfilterList(list);
        }

        #region SyncSPAMfilterList

        [Serializable()]
        private class SyncSPAMfilterList : SPAMfilterList, IDeserializationCallback
        {
            /// <summary>
            /// An infinite timeout makes AcquireReaderLock and AcquireWriterLock wait until the
            /// lock is free.
            /// </summary>
            private const int timeout = Timeout.Infinite;

            private SPAMfilterList collection;

            /// <summary>
            /// ReaderWriterLock is not serializable, so it is skipped here and rebuilt in
            /// OnDeserialization.
            /// </summary>
            [NonSerialized()]
            private ReaderWriterLock rwLock;

            internal SyncSPAMfilterList(SPAMfilterList list)
                : base(Tag.Default)
            {
                rwLock = new ReaderWriterLock();
                collection = list;
            }

            #region IDeserializationCallback

            void IDeserializationCallback.OnDeserialization(object sender)
            {
                // Recreates the lock that was excluded from serialization; without it every member
                // would fail with a null reference after deserialization.
                rwLock = new ReaderWriterLock();
            }

            #endregion
            public override void CopyTo(ISPAMfilter[] array)
            {
                rwLock.AcquireReaderLock(timeout);
                try
                {
                    collection.CopyTo(array);
                }
                finally
                {
                    rwLock.ReleaseReaderLock();
                }
            }

            public override void CopyTo(ISPAMfilter[] array, int start)
            {
                rwLock.AcquireReaderLock(timeout);
                try
                {
                    collection.CopyTo(array, start);
                }
                finally
                {
                    rwLock.ReleaseReaderLock();
                }
            }

            // ICollection Properties
            public override int Count
            {
                get
                {
                    int count = 0;
                    rwLock.AcquireReaderLock(timeout);
                    try
                    {
                        count = collection.Count;
                    }
                    finally
                    {
                        rwLock.ReleaseReaderLock();
                    }
                    return (count);
                }
            }

            public override bool IsSynchronized
            {
                get
                {
                    return (true);
                }
            }

            public override object SyncRoot
            {
                get
                {
                    // Hands out the inner list's SyncRoot, not the rwLock, so locking on it does
                    // not exclude callers that go through this wrapper.
                    return (collection.SyncRoot);
                }
            }

            public override ISPAMfilter this[int i]
            {
                get
                {
                    rwLock.AcquireReaderLock(timeout);
                    try
                    {
                        return (collection[i]);
                    }
                    finally
                    {
                        rwLock.ReleaseReaderLock();
                    }
                }

                set
                {
                    rwLock.AcquireWriterLock(timeout);
                    try
                    {
                        collection[i] = value;
                    }
                    finally
                    {
                        rwLock.ReleaseWriterLock();
                    }
                }
            }

            public override int Add(ISPAMfilter x)
            {
                int sync = 0;
                rwLock.AcquireWriterLock(timeout);
                try
                {
                    sync = collection.Add(x);
                }
                finally
                {
                    rwLock.ReleaseWriterLock();
                }
                return (sync);
            }

            public override void Clear()
            {
                rwLock.AcquireWriterLock(timeout);
                try
                {
                    collection.Clear();
                }
                finally
                {
                    rwLock.ReleaseWriterLock();
                }
            }

            public override bool Contains(ISPAMfilter x)
            {
                bool contains = false;
                rwLock.AcquireReaderLock(timeout);
                try
                {
                    contains = collection.Contains(x);
                }
                finally
                {
                    rwLock.ReleaseReaderLock();
                }
                return (contains);
            }

            public override int IndexOf(ISPAMfilter x)
            {
                int index = 0;
                rwLock.AcquireReaderLock(timeout);
                try
                {
                    index = collection.IndexOf(x);
                }
                finally
                {
                    rwLock.ReleaseReaderLock();
                }
                return (index);
            }

            public override void Insert(int pos, ISPAMfilter x)
            {
                rwLock.AcquireWriterLock(timeout);
                try
                {
                    collection.Insert(pos, x);
                }
                finally
                {
                    rwLock.ReleaseWriterLock();
                }
            }

            public override void Remove(ISPAMfilter x)
            {
                rwLock.AcquireWriterLock(timeout);
                try
                {
                    collection.Remove(x);
                }
                finally
                {
                    rwLock.ReleaseWriterLock();
                }
            }

            public override void RemoveAt(int pos)
            {
                rwLock.AcquireWriterLock(timeout);
                try
                {
                    collection.RemoveAt(pos);
                }
                finally
                {
                    rwLock.ReleaseWriterLock();
                }
            }

            public override bool IsFixedSize
            {
                get
                {
                    return (collection.IsFixedSize);
                }
            }

            public override bool IsReadOnly
            {
                get
                {
                    return (collection.IsReadOnly);
                }
            }

            /// <summary>
            /// The lock covers only the creation of the enumerator. The walk itself is not locked
            /// and relies on the inner list's version check.
            /// </summary>
            public override ISPAMfilterListEnumerator GetEnumerator()
            {
                ISPAMfilterListEnumerator enumerator = null;
                rwLock.AcquireReaderLock(timeout);
                try
                {
                    enumerator = (collection.GetEnumerator());
                }
                finally
                {
                    rwLock.ReleaseReaderLock();
                }
                return (enumerator);
            }

            public override int Capacity
            {
                get
                {
                    int capacity = 0;
                    rwLock.AcquireReaderLock(timeout);
                    try
                    {
                        capacity = collection.Capacity;
                    }
                    finally
                    {
                        rwLock.ReleaseReaderLock();
                    }
                    return (capacity);
                }
                set
                {
                    rwLock.AcquireWriterLock(timeout);
                    try
                    {
                        collection.Capacity = value;
                    }
                    finally
                    {
                        rwLock.ReleaseWriterLock();
                    }
                }
            }

            public override int AddRange(SPAMfilterList x)
            {
                int count = 0;
                rwLock.AcquireWriterLock(timeout);
                try
                {
                    count = (collection.AddRange(x));
                }
                finally
                {
                    rwLock.ReleaseWriterLock();
                }
                return (count);
            }

            public override int AddRange(ISPAMfilter[] x)
            {
                int count = 0;
                rwLock.AcquireWriterLock(timeout);
                try
                {
                    count = (collection.AddRange(x));
                }
                finally
                {
                    rwLock.ReleaseWriterLock();
                }
                return (count);
            }



        }


        #endregion

        public static SPAMfilterList ReadOnly(SPAMfilterList list)
        {
            if (list == null) throw new ArgumentNullException("list");
            return new ReadOnlySPAMfilterList(list);
        }

        #region ReadOnlySPAMfilterList

        /// <summary>
        /// Forwards reads to the wrapped list and throws NotSupportedException for every change.
        /// Changes made to the wrapped list directly are still visible through it.
        /// </summary>
        private class ReadOnlySPAMfilterList : SPAMfilterList
        {
            SPAMfilterList m_collection;
            internal ReadOnlySPAMfilterList(SPAMfilterList list)
                : base(SPAMfilterList.Tag.Default)
            {
                this.m_collection = list;
            }
            public override void CopyTo(ISPAMfilter[] array)
            {
                m_collection.CopyTo(array);
            }

            public override void CopyTo(ISPAMfilter[] array, int start)
            {
                m_collection.CopyTo(array, start);
            }

            // ICollection Properties
            public override int Count
            {
                get
                {
                    return (m_collection.Count);
                }
            }

            public override bool IsSynchronized
            {
                get
                {
                    return (m_collection.IsSynchronized);
                }
            }

            public override object SyncRoot
            {
                get
                {
                    return (m_collection.SyncRoot);
                }
            }

            public override ISPAMfilter this[int i]
            {
                get
                {
                    return (m_collection[i]);
                }
                set
                {
                    throw (new NotSupportedException("This is a Read Only Collection and can not be modified"));
                }
            }

            public override int Add(ISPAMfilter x)
            {
                throw (new NotSupportedException("This is a Read Only Collection and can not be modified"));
            }

            public override void Clear()
            {
                throw (new NotSupportedException("This is a Read Only Collection and can not be modified"));
            }

            public override bool Contains(ISPAMfilter x)
            {
                return (m_collection.Contains(x));
            }

            public override int IndexOf(ISPAMfilter x)
            {
                return (m_collection.IndexOf(x));
            }

            public override void Insert(int pos, ISPAMfilter x)
            {
                throw (new NotSupportedException("This is a Read Only Collection and can not be modified"));
            }

            public override void Remove(ISPAMfilter x)
            {
                throw (new NotSupportedException("This is a Read Only Collection and can not be modified"));
            }

            public override void RemoveAt(int pos)
            {
                throw (new NotSupportedException("This is a Read Only Collection and can not be modified"));
            }

            public override bool IsFixedSize
            {
                get
                {
                    // Always true for the wrapper, whatever the wrapped list reports.
                    return (true);
                }
            }

            public override bool IsReadOnly
            {
                get
                {
                    return (true);
                }
            }

            public override ISPAMfilterListEnumerator GetEnumerator()
            {
                // Returns the wrapped list's own enumerator, so the version check follows changes
                // made to that list.
                return (m_collection.GetEnumerator());
            }

            public override int Capacity
            {
                get
                {
                    return (m_collection.Capacity);
                }
                set
                {
                    throw (new NotSupportedException("This is a Read Only Collection and can not be modified"));
                }
            }

            public override int AddRange(SPAMfilterList x)
            {
                throw (new NotSupportedException("This is a Read Only Collection and can not be modified"));
            }

            public override int AddRange(ISPAMfilter[] x)
            {
                throw (new NotSupportedException("This is a Read Only Collection and can not be modified"));
            }


        }

        #endregion

        /// <summary>
        /// Live elements are m_array[0 .. m_count-1]; slots past m_count are kept null.
        /// </summary>
        private ISPAMfilter[] m_array;
        private int m_count = 0;
        /// <summary>
        /// Not serialized, so a deserialized list starts again at version 0.
        /// </summary>
        [NonSerialized()]
        private int m_version = 0;
        /// <summary>
        /// Initializes a new instance of the SPAMfilterList class
        /// that is empty and has the default initial capacity.
        /// </summary>
        public SPAMfilterList()
        {
            m_array = new ISPAMfilter[DEFAULT_CAPACITY];
        }

        /// <summary>
        /// Initializes a new instance of the SPAMfilterList 
        /// class that has the specified initial capacity.
        /// </summary>
        /// <param name="capacity">
        /// The number of elements that the new SPAMfilterList is initially capable of storing.
        /// </param>
        public SPAMfilterList(int capacity)
        {
            // A negative capacity makes the array allocation throw OverflowException.
            m_array = new ISPAMfilter[capacity];
        }

        /// <summary>
        /// Initializes a new instance of the SPAMfilterList class
        /// that contains elements copied from the specified SPAMfilterList. 
        /// </summary>
        /// <param name="c">
        /// The SPAMfilterList whose elements are copied to the new collection.
        /// </param>
        public SPAMfilterList(SPAMfilterList c)
        {
            // The new array is exactly c.Count long, so AddRange's >= test grows it at once. With
            // 3 items it becomes length 6.
            m_array = new ISPAMfilter[c.Count];
            AddRange(c);
        }

        /// <summary>
        /// Initializes a new instance of the SPAMfilterList class
        /// that contains elements copied from the specified Array. 
        /// </summary>
        /// <param name="a">
        /// The Array whose elements are copied to the new collection.
        /// </param>
        public SPAMfilterList(ISPAMfilter[] a)
        {
            m_array = new ISPAMfilter[a.Length];
            AddRange(a);
        }

        /// <summary>
        /// Leaves m_array null; only wrappers that override every member may use this constructor.
        /// </summary>
        protected SPAMfilterList(Tag t)
        {
            m_array = null;
        }

        // ICollection
        /// <summary>Gets the number of elements actually contained in the SPAMfilterList.</summary>
        public virtual int Count
        {
            get { return m_count; }
        }

        public virtual void CopyTo(ISPAMfilter[] array)
        {
            this.CopyTo(array, 0);
        }

        public virtual void CopyTo(ISPAMfilter[] array, int start)
        {
            // Checks the room left after start: m_count must be at most array.Length - start. For
            // example, 5 items into a length-8 array fit only with start at 3 or below.
            if (m_count > (array.GetUpperBound(0) + 1 - start))
            {
                throw (new System.ArgumentException("Destination array was not long enough."));
            }

            Array.Copy(m_array, 0, array, start, m_count);
        }

        // Synchronization
        /// <summary>
        /// Gets a value indicating whether access to the collection is synchronized (thread-safe).
        /// </summary>
        public virtual bool IsSynchronized
        {
            // Reports the backing array's flag, which is false for a plain array, so the unwrapped
            // list never claims thread safety.
            get { return m_array.IsSynchronized; }
        }
        public virtual object SyncRoot
        {
            get { return m_array.SyncRoot; }
        }

        // IList
        /// <summary>Gets or sets the PellaLor.Enterprise.Filters.ISPAMfilter at the given index in the SPAMfilterList.</summary>
        public virtual ISPAMfilter this[int index]
        {
            get
            {
                ValidateIndex(index); // throws
                return m_array[index];
            }
            set
            {
                ValidateIndex(index); // throws
                // An indexer set also invalidates enumerators, even though the count is unchanged.
                ++m_version;
                m_array[index] = value;
            }
        }

        /// <summary>
        /// A non-ISPAMfilter argument becomes null through "as" and is added as a null entry
        /// instead of throwing.
        /// </summary>
        public virtual int Add(IFilter item)
        {
            return Add(item as ISPAMfilter);
        }

        public virtual int Add(ISPAMfilter item)
        {
            if (m_count == m_array.Length)
            {
                // Doubles the array when it is full, so 16 grows to 32.
                EnsureCapacity(m_count + 1);
            }

            m_array[m_count] = item;
            ++m_version;
            return m_count++;
        }

        public virtual void Clear()
        {
            ++m_version;
            // Drops the old array rather than shrinking it; capacity goes back to 16 after every
            // Clear.
            m_array = new ISPAMfilter[DEFAULT_CAPACITY];
            m_count = 0;
        }

        /// <summary>
        /// Creates a shallow copy of the SPAMfilterList.
        /// </summary>
        /// <returns>A shallow copy of the SPAMfilterList.</returns>
        public virtual object Clone()
        {
            // The copy holds the same element references, so it is a shallow copy. It also takes
            // over the version number.
            SPAMfilterList newCol = new SPAMfilterList(Count);
            CopyTo(newCol.m_array, 0);
            newCol.m_count = newCol.m_array.Length;
            newCol.m_version = m_version;
            return (newCol);
        }

        /// <summary>
        /// Determines whether an element is in the SPAMfilterList.
        /// </summary>
        /// <param name="item">
        /// The Object to locate in the SPAMfilterList. The value can
        /// be null.
        /// </param>
        /// <returns>true if item is found in the SPAMfilterList;
        /// otherwise, false.</returns>
        public virtual bool Contains(ISPAMfilter item)
        {
            for (int i = 0; i != m_count; ++i)
            {
                // object.Equals matches null with null and otherwise calls the element's Equals,
                // so an overridden Equals controls the match.
                if (object.Equals(m_array[i], item))
                {
                    return (true);
                }
            }
            return (false);
        }

        /// <summary>
        /// Searches for the specified Object and returns the zero-based index of 
        /// the first occurrence within the entire SPAMfilterList.
        /// </summary>
        /// <param name="item">The Object to locate in the SPAMfilterList. The value can be null.</param>
        /// <returns>
        /// The zero-based index of the first occurrence of item within the entire SPAMfilterList, 
        /// if found; otherwise, –1.
        /// </returns>
        public virtual int IndexOf(ISPAMfilter item)
        {
            for (int i = 0; i != m_count; ++i)
            {
                if (object.Equals(m_array[i], item)) { return (i); }
            }
            return (-1);
        }

        /// <summary>
        /// Inserts an element into the SPAMfilterList at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="item">The ISPAMfilter to insert.</param>
        public virtual void Insert(int index, ISPAMfilter item)
        {
            // index == m_count is allowed, which appends to the end.
            ValidateIndex(index, true); // throws

            if (m_count == m_array.Length)
            {
                EnsureCapacity(m_count + 1);
            }

            if (index < m_count)
            {
                // Moves the tail one slot right to open a gap. Array.Copy handles the overlap
                // within the same array.
                Array.Copy(m_array, index, m_array, index + 1, m_count - index);
            }

            m_array[index] = item;
            ++m_count;
            ++m_version;
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the SPAMfilterList.
        /// </summary>
        /// <param name="item">The Object to remove from the SPAMfilterList.</param>
        public virtual void Remove(ISPAMfilter item)
        {
            int index = IndexOf(item);
            // Unlike the usual IList behaviour, a missing item throws ArgumentException instead of
            // being ignored.
            if (index < 0) throw (new ArgumentException("Cannot remove the specified item because it was not found in the specified Collection."));

            ++m_version;
            RemoveAt(index);
        }

        /// <summary>
        /// Removes the element at the specified index of the SPAMfilterList.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// index is less than zero.
        /// -or-
        /// index is equal to or greater than SPAMfilterList.Count.
        /// </exception>
        public virtual void RemoveAt(int index)
        {
            ValidateIndex(index); // throws

            // m_count is reduced first, so m_count - index is the number of elements after the
            // removed one.
            --m_count;

            if (index < m_count)
            {
                Array.Copy(m_array, index + 1, m_array, index, m_count - index);
            }
            // Copies a null into the freed last slot so the array no longer holds a reference to
            // the removed element.
            ISPAMfilter[] temp = new ISPAMfilter[1];
            // delete (set to default value) the last element 
            Array.Copy(temp, 0, m_array, m_count, 1);
            ++m_version;
        }

        // IList
        /// <summary>Gets a value indicating whether the IList has a fixed size.</summary>
        public virtual bool IsFixedSize
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the IList is read-only.
        /// </summary>
        public virtual bool IsReadOnly
        {
            get { return false; }
        }


        // IEnumerator
        public virtual ISPAMfilterListEnumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        // SPAMfilterList
        // See System.Collections.IList

        /// <summary>
        /// Gets or sets the number of elements that the SPAMfilterList can contain.
        /// </summary>
        public virtual int Capacity
        {
            get
            {
                return (m_array.Length);
            }
            set
            {
                // Requests below the current count are raised to the count, so stored elements are
                // never cut off.
                if (value < m_count)
                    value = m_count;

                if (value != m_array.Length)
                {
                    if (value > 0)
                    {
                        ISPAMfilter[] newarray = new ISPAMfilter[value];
                        Array.Copy(m_array, newarray, m_count);
                        m_array = newarray;
                    }
                    else // value == 0
                    {
                        // Zero is only reached when the list is empty, and then the array is reset
                        // to 16 slots rather than zero.
                        m_array = new ISPAMfilter[DEFAULT_CAPACITY];
                    }
                }
            }
        }

        #region TCollection - specific methods

        /// <summary>
        /// Adds the elements of a SPAMfilterList 
        /// to the end of the SPAMfilterList.
        /// </summary>
        /// <param name="x">
        /// The SPAMfilterList whose elements should be added to the end of the SPAMfilterList.
        /// The collection itself cannot be null, but it can contain elements that are null.
        /// </param>
        /// <returns>The new SPAMfilterList.Count.</returns>
        public virtual int AddRange(SPAMfilterList x)
        {
            // The >= test also grows the array when the result would exactly fill it. If x is this
            // same list, x.Count is read again after the growth, and the copy still sees the
            // original elements.
            if (m_count + x.Count >= m_array.Length)
                EnsureCapacity(m_count + x.Count);
            x.CopyTo(m_array, m_count);
            m_count += x.Count;
            ++m_version;
            return (m_count);
        }

        /// <summary>
        /// Adds the elements of a SPAMfilterList to the end of the SPAMfilterList.
        /// </summary>
        /// <param name="x">
        /// The array of type PellaLor.Enterprise.Filters.ISPAMfilter whose elements should
        /// be added to the end of SPAMfilterList. The array itself
        /// cannot be null, but it can contain elements that are null.
        /// </param>
        /// <returns>The new SPAMfilterList.Count.</returns>
        public virtual int AddRange(ISPAMfilter[] x)
        {
            // A null array throws NullReferenceException here; null elements inside the array are
            // copied as they are.
            if (m_count + x.Length >= m_array.Length)
                EnsureCapacity(m_count + x.Length);
            Array.Copy(x, 0, m_array, m_count, x.Length);
            m_count += x.Length;
            ++m_version;
            return (m_count);
        }


        /// <summary>
        /// Sets the capacity to the actual number of elements.
        /// </summary>
        public virtual void TrimToSize()
        {
            // On an empty list this sets zero, which Capacity turns into 16 slots.
            this.Capacity = m_count;
        }
        #endregion

        #region custom private methods

        // Implementation helper; throws when index not valid
        private void ValidateIndex(int i) { ValidateIndex(i, false); }
        private void ValidateIndex(int i, bool allowEqualEnd)
        {
            // Valid range is 0 to Count-1, or 0 to Count when appending is allowed, as Insert
            // does.
            int max = (allowEqualEnd) ? m_count : m_count - 1;
            if (i < 0 || i > max)
                throw new ArgumentOutOfRangeException("Index was out of range.  Must be non-negative and less than the size of the collection.", i, "Specified argument was out of the range of valid values.");
        }

        // Ensures the collection can hold up to 'min' items
        private void EnsureCapacity(int min)
        {
            // Doubles the current length, or uses the minimum when doubling is not enough; 16 plus
            // 40 items gives a target of 40.
            int target = (m_array.Length == 0) ? DEFAULT_CAPACITY : m_array.Length * 2;
            if (target < min)
                target = min;
            Capacity = target;
        }

        #endregion

        #region IList explicit interface definitions
        // The following are explicit interface definitions. We use the above methods on
        // our strong type instead of the below ones which accept Object types.
        // 
        // IList members

        void ICollection.CopyTo(Array array, int start)
        {
            // Throws InvalidCastException unless the array is an ISPAMfilter array.
            CopyTo((ISPAMfilter[])array, start);
        }
        object IList.this[int i]
        {
            get { return this[i]; }
            set { this[i] = (ISPAMfilter)value; }
        }


        int IList.Add(object x)
        {
            // Unlike the IFilter overload, a wrong type throws InvalidCastException here rather
            // than becoming null.
            return Add((ISPAMfilter)x);
        }

        bool IList.Contains(object x)
        {
            return Contains((ISPAMfilter)x);
        }

        int IList.IndexOf(object x)
        {
            return IndexOf((ISPAMfilter)x);
        }

        void IList.Insert(int pos, object x)
        {
            Insert(pos, (ISPAMfilter)x);
        }

        void IList.Remove(object x)
        {
            Remove((ISPAMfilter)x);
        }

        void IList.RemoveAt(int pos)
        {
            RemoveAt(pos);
        }

        // IEnumerable
        IEnumerator IEnumerable.GetEnumerator()
        {
            return (IEnumerator)(this.GetEnumerator());
        }

        #endregion
    }

}
