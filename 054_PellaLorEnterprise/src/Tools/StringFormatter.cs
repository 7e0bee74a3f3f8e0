/*
 * Formats strings by replacing numbered placeholders such as {0} with strings supplied by the
 * caller, and caches the parsed layout of each distinct format string so later calls with the same
 * format skip parsing. Every public Format overload packs its arguments into a string array and
 * passes it to Format(ref string, ref string[]). That method locks the cache, looks the format up
 * by exact key and, on a miss, parses it into a StringFormatterInfo and appends it. The cache is a
 * StringFormatterDictionaryList: parallel key and value arrays searched linearly, with a version
 * counter guarding its enumerators, read-only key and value views, and a wrapper that forwards
 * calls under a lock. A StringFormatterInfo holds the literal pieces and empty argument slots of
 * one format, plus a table that maps slots to argument indexes. FormatString fills those slots and
 * concatenates them under its own lock, because every caller of the same format shares one slot
 * array.
 */
namespace PellaLor.Enterprise.Tools
{
	using System;
	using System.Collections;

	/// <summary>
	/// 	<para>
	/// 		The StringFormatter class represents the replacement 
	/// 		of the method String.Format. If you use this class, you
	/// 		will gain enhanced performance of the string formatting.
	/// 	</para>
	/// </summary>
    public class StringFormatter
    {
        /// <summary>
        /// Cache from format string to its parsed StringFormatterInfo, shared by every Format call
        /// on this instance. It is guarded by locking its SyncRoot, which for this list is the list
        /// itself. Format only appends to it, so each distinct format string stays cached, and
        /// lookups scan linearly through all formats seen so far.
        /// </summary>
        protected StringFormatterDictionaryList _sfi = new StringFormatterDictionaryList();

        public StringFormatter()
        {
        }

        /// <summary>
        /// Converts each argument with Convert.ToString, so a null argument becomes an empty string
        /// and other values use their default string form, then delegates to the string[] overload.
        /// Per-value format specifiers never reach the values, because placeholders must parse as
        /// integers. A null args array throws NullReferenceException at args.Length.
        /// </summary>
        public string Format(string format, params object[] args)
        {
            //  Convert object[] args to string[] args...
            int len = args.Length;
            string[] s = new string[len];
            try
            {
                for (int i=0; i!=len; ++i)
                {
                    s[i] = Convert.ToString(args[i]);
                }
                // Binds to Format(string, string[]) rather than back to this params overload,
                // because s is statically typed string[].
                return Format(format, s);
            }
            finally
            {
                s = null;
            }
        }
        /// <summary>
        /// Wraps the single argument in a one-element array, so {0} maps to arg. A placeholder such
        /// as {1} in the format then throws IndexOutOfRangeException inside FormatString.
        /// </summary>
        public string Format(string format, string arg)
        {
            string[] strings;
            string result;
            strings = new string[] {arg};
            try
            {
                result = Format(ref format, ref strings);
            }
            finally
            {
                strings = null;
            }
            return result;
        }
        /// <summary>
        /// Uses the same packing as the one-argument overload: array position decides the
        /// placeholder, so arg1 fills {0} and arg2 fills {1}.
        /// </summary>
        public string Format(string format, string arg1, string arg2)
        {
            string[] strings;
            string result;
            strings = new string[] {arg1, arg2};
            try
            {
                result = Format(ref format, ref strings);
            }
            finally
            {
                strings = null;
            }
            return result;
        }
        /// <summary>
        /// arg1 through arg3 land at array positions 0 to 2 and so fill {0} through {2}.
        /// Placeholders above {2} fail in FormatString.
        /// </summary>
        public string Format(string format, string arg1, string arg2, string arg3)
        {
            string[] strings;
            string result;
            strings = new string[] {arg1, arg2, arg3};
            try
            {
                result = Format(ref format, ref strings);
            }
            finally
            {
                strings = null;
            }
            return result;
        }

        public string Format(string format, string arg1, string arg2, string arg3, string arg4)
        {
            string[] strings;
            string result;
            strings = new string[] {arg1, arg2, arg3, arg4};
            try
            {
                result = Format(ref format, ref strings);
            }
            finally
            {
                strings = null;
            }
            return result;
        }

        public string Format(string format, string arg1, string arg2, string arg3, string arg4, string arg5)
        {
            string[] strings;
            string result;
            strings = new string[] {arg1, arg2, arg3, arg4, arg5};
            try
            {
                result = Format(ref format, ref strings);
            }
            finally
            {
                strings = null;
            }
            return result;
        }

        public string Format(string format, string arg1, string arg2, string arg3, string arg4, string arg5, 
            string arg6)
        {
            string[] strings;
            string result;
            strings = new string[]  {arg1, arg2, arg3, arg4, arg5, arg6};
            try
            {
                result = Format(ref format, ref strings);
            }
            finally
            {
                strings = null;
            }
            return result;
        }

        public string Format(string format, string arg1, string arg2, string arg3, string arg4, string arg5, 
            string arg6, string arg7 )
        {
            string[] strings;
            string result;
            strings = new string[]  {arg1, arg2, arg3, arg4, arg5, arg6, arg7};
            try
            {
                result = Format(ref format, ref strings);
            }
            finally
            {
                strings = null;
            }
            return result;
        }

        public string Format(string format, string arg1, string arg2, string arg3, string arg4, string arg5,
            string arg6, string arg7, string arg8)
        {
            string[] strings;
            string result;
            strings = new string[]  {arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8};
            try
            {
                result = Format(ref format, ref strings);
            }
            finally
            {
                strings = null;
            }
            return result;
        }

        /// <summary>
        /// This is the largest fixed-arity overload; formats that need more than nine arguments
        /// must use the string[] or params object[] overloads.
        /// </summary>
        public string Format(string format, string arg1, string arg2, string arg3, string arg4, string arg5, 
            string arg6, string arg7, string arg8, string arg9)
        {
            string[] strings;
            string result;
            strings = new string[]  {arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9};
            try
            {
                result = Format(ref format, ref strings);
            }
            finally
            {
                strings = null;
            }
            return result;
        }

        /// <summary>
        /// Passes the caller's array straight through. FormatString only reads from it, so the
        /// caller keeps ownership. A null element is concatenated as empty text.
        /// </summary>
        public string Format(string format, string[] args)
        {
            return Format(ref format, ref args);
        }

        /// <summary>
        /// Lookup and insertion happen inside one lock, so two threads formatting the same new
        /// format cannot both miss and each append an entry. Formatting runs after the lock is
        /// released: different formats can be formatted at the same time, while FormatString's own
        /// lock serializes callers of the same format. Keys compare with string equality, so
        /// formats that differ only in case or spacing get separate entries. A null format throws
        /// ArgumentNullException from IndexOfKey.
        /// </summary>
        public string Format(ref string format, ref string[] args)
        {
            //  Main functionality -  check for format in cache, if not, create new StringFormatterInfo node and insert it...
            StringFormatterInfo sfi;
            lock (_sfi.SyncRoot)
            {
                // Ordinal linear scan over the cached keys; a miss returns null rather than
                // throwing.
                sfi = _sfi.GetByKey(format);

                if (sfi == null)
                {//  there's no informtion about this format so parse it and create a node in cache
                    // Parsing happens once per distinct format. The resulting object is reused by
                    // every later call with an equal format string.
                    sfi = new StringFormatterInfo(ref format);
                    _sfi.Add(format, sfi);
                }
            }
            //  format and return argumented string
            return sfi.FormatString(args);
        }

        /// <summary>
        /// Key/value pair used as the element type of the cache list. The constructor and the Key
        /// setter reject a null key, but a default-constructed instance starts with both parts
        /// null. Implicit conversions to and from DictionaryEntry let the list's non-generic IList
        /// and IDictionaryEnumerator members hand out and accept DictionaryEntry boxes.
        /// </summary>
        [Serializable]
        protected struct stringStringFormatterInfoEntry //  used for instance pairs of stringStringFormatterInfo !
        {
            private string                  _key;
            private StringFormatterInfo     _value;


            /// <summary>
            /// Only the key is checked; a null value is stored as given.
            /// </summary>
            public stringStringFormatterInfoEntry(string key, StringFormatterInfo value)
            {
                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }
                _key   = key;
                _value = value;
            }

            /// <summary>
            /// The setter applies the same non-null rule as the constructor.
            /// </summary>
            public string Key
            {
                get 
                { 
                    return _key;
                }
                set 
                {
                    if (value == null)
                    {
                        throw new ArgumentNullException("value");
                    }
                    _key = value;
                }
            }

            public StringFormatterInfo Value
            {
                get 
                { 
                    return _value;
                }
                set 
                { 
                    _value = value;
                }
            }

            /// <summary>
            /// Only another boxed entry can compare equal. A boxed DictionaryEntry returns false
            /// even though an implicit conversion exists, because the is test checks the runtime
            /// type.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if ((obj is stringStringFormatterInfoEntry) == false)
                {
                    return false;
                }
                return this.Equals((stringStringFormatterInfoEntry)obj);
            }

            /// <summary>
            /// Keys compare with ordinal string equality. Values compare with
            /// StringFormatterInfo.Equals, which that class does not override, so two entries are
            /// equal only when they refer to the same info object or both hold null.
            /// </summary>
            public bool Equals(stringStringFormatterInfoEntry pair)
            {
                if (!this.Key.Equals(pair.Key))
                {
                    return false;
                }
                if (this.Value == null)
                {
                    return (pair.Value == null);
                }
                return this.Value.Equals(pair.Value);
            }

            /// <summary>
            /// Typed static form that calls the instance comparison on lhs.
            /// </summary>
            public static bool Equals(stringStringFormatterInfoEntry lhs, stringStringFormatterInfoEntry rhs)
            {
                return lhs.Equals(rhs);
            }

            /// <summary>
            /// Combines the key and value hashes with XOR and treats a null part as 0, which keeps
            /// it consistent with Equals. The value's hash is reference-based, so entries with
            /// equal keys but different info objects usually hash differently.
            /// </summary>
            public override int GetHashCode()
            {
                int value = 0;
                if (this.Key != null)
                {
                    value = this.Key.GetHashCode();
                }
                if (this.Value != null)
                {
                    value ^= this.Value.GetHashCode();
                }
                return value;
            }

            /// <summary>
            /// Copies each part only when it is non-null. A DictionaryEntry with a null key
            /// therefore yields an entry whose key stays null instead of failing the Key setter's
            /// check. A key that is not a string, or a value that is not a StringFormatterInfo,
            /// throws InvalidCastException.
            /// </summary>
            public static stringStringFormatterInfoEntry FromDictionaryEntry(DictionaryEntry entry)
            {
                stringStringFormatterInfoEntry pair = new stringStringFormatterInfoEntry();
                if (entry.Key != null)
                {
                    pair.Key = (string)entry.Key;
                }
                if (entry.Value != null)
                {
                    pair.Value = (StringFormatterInfo)entry.Value;
                }
                return pair;
            }

            /// <summary>
            /// Copies the key only when it is non-null, so a null key leaves the DictionaryEntry
            /// key null; the value is copied as is.
            /// </summary>
            public static DictionaryEntry ToDictionaryEntry(stringStringFormatterInfoEntry pair)
            {
                DictionaryEntry entry = new DictionaryEntry();
                if (pair.Key != null)
                {
                    entry.Key = pair.Key;
                }
                entry.Value = pair.Value;
                return entry;
            }

            /// <summary>
            /// Both operators delegate to the instance Equals and share its ordinal-key,
            /// reference-value semantics.
            /// </summary>
            public static bool operator==(stringStringFormatterInfoEntry lhs, stringStringFormatterInfoEntry rhs)
            {
                return lhs.Equals(rhs);
            }

            public static bool operator!=(stringStringFormatterInfoEntry lhs, stringStringFormatterInfoEntry rhs)
            {
                return !lhs.Equals(rhs);
            }

            /// <summary>
            /// Lets a DictionaryEntry be used wherever an entry is expected; the IList indexer
            /// setter depends on this.
            /// </summary>
            public static implicit operator stringStringFormatterInfoEntry(DictionaryEntry entry)
            {
                return FromDictionaryEntry(entry);
            }

            public static implicit operator DictionaryEntry(stringStringFormatterInfoEntry pair)
            {
                return ToDictionaryEntry(pair);
            }
        }

        /// <summary>
        /// Insertion-ordered map from format string to StringFormatterInfo, kept in two parallel
        /// arrays where _keys[i] pairs with _values[i] for every i below _count. Keys are neither
        /// sorted nor hashed, so each key lookup is a linear scan. Add does not reject duplicate
        /// keys, and key lookups see the first match. Adding, inserting, removing, clearing and
        /// setting by index increment _version, which the nested enumerators compare against to
        /// detect changes made after they were created.
        /// </summary>
        [Serializable]
        protected class StringFormatterDictionaryList : IstringStringFormatterInfoList, IList, ICloneable
        {
            /// <summary>
            /// Size used when no capacity is given, when EnsureCapacity grows a zero-length array,
            /// and when Capacity is set to 0.
            /// </summary>
            private const int   _defaultCapacity = 16;
            private string[]    _keys;
            private StringFormatterInfo[]  _values;
            /// <summary>
            /// Number of live entries at the front of both arrays; every index check is made
            /// against it rather than against the array length.
            /// </summary>
            private int         _count;
            /// <summary>
            /// Change counter that enumerators capture and recheck. It is excluded from
            /// serialization, so a deserialized list starts again at 0.
            /// </summary>
            [NonSerialized]
            private int         _version;
            /// <summary>
            /// Views built lazily by GetKeyList and GetValueList, then reused on every later call.
            /// </summary>
            private KeyList     _keyList;
            private ValueList   _valueList;

            /// <summary>
            /// Marker type that gives the storage-free constructor below a signature distinct from
            /// the public ones.
            /// </summary>
            private enum Tag
            {
                Default,
            }

            /// <summary>
            /// Leaves _keys and _values null. Only SyncList calls it, because that wrapper forwards
            /// its operations to the list it wraps and needs no arrays of its own.
            /// </summary>
            private StringFormatterDictionaryList(Tag tag) {}

            public StringFormatterDictionaryList()
            {
                _keys   = new string[_defaultCapacity];
                _values = new StringFormatterInfo[_defaultCapacity];
            }

            /// <summary>
            /// A capacity of 0 is allowed and gives empty arrays; the first Add then grows them to
            /// 16 through EnsureCapacity.
            /// </summary>
            public StringFormatterDictionaryList(int capacity)
            {
                if (capacity < 0)
                {
                    throw new ArgumentOutOfRangeException("capacity", capacity, 
                        "Argument cannot be negative.");
                }
                _keys   = new string[capacity];
                _values = new StringFormatterInfo[capacity];
            }

            /// <summary>
            /// Sizes the arrays to exactly the source's count and copies its entries in order,
            /// duplicates included. An empty source gives zero-length arrays.
            /// </summary>
            public StringFormatterDictionaryList(StringFormatterDictionaryList collection)
            {
                if (collection == null)
                {
                    throw new ArgumentNullException("collection");
                }
                _keys   = new string[collection.Count];
                _values = new StringFormatterInfo[collection.Count];
                AddRange(collection);
            }

            /// <summary>
            /// Copies the entries in array order without checking for duplicate keys; an empty
            /// array gives zero-length storage.
            /// </summary>
            public StringFormatterDictionaryList(stringStringFormatterInfoEntry[] array)
            {
                if (array == null)
                {
                    throw new ArgumentNullException("array");
                }
                _keys   = new string[array.Length];
                _values = new StringFormatterInfo[array.Length];
                AddRange(array);
            }

            /// <summary>
            /// Raw backing arrays, which are usually longer than Count. SyncList overrides these to
            /// expose the wrapped list's arrays, so AddRange and PerformCopyTo read the right
            /// storage whichever list they are given.
            /// </summary>
            protected virtual string[] InnerKeys
            {
                get
                {
		            return _keys;
                }
            }

            protected virtual StringFormatterInfo[] InnerValues
            {
                get
                {
		            return _values;
                }
            }

            /// <summary>
            /// Setting this reallocates both arrays and copies the first _count entries. Example:
            /// with 5 entries and capacity 16, setting 8 gives arrays of length 8 holding the same
            /// 5 entries, and setting 4 throws. Setting 0 is legal only on an empty list, and it
            /// then resets the arrays to 16 slots rather than to zero.
            /// </summary>
            public virtual int Capacity
            {
	            get
	            {
                    return _keys.Length;
	            }
	            set
	            {
                    if (value == _keys.Length)
                    {
                        return;
                    }
                    if (value < _count)
                    {
                        throw new ArgumentOutOfRangeException("Capacity", value, 
                            "Value cannot be less than Count.");
                    }
                    if (value == 0)
                    {
                        _keys   = new string[_defaultCapacity];
                        _values = new StringFormatterInfo[_defaultCapacity];
                        return;
                    }
                    string[] keys   = new string[value];
                    StringFormatterInfo[] values = new StringFormatterInfo[value];
                    Array.Copy(_keys, 0, keys, 0, _count);
                    Array.Copy(_values, 0, values, 0, _count);
                    _keys   = keys;
                    _values = values;
	            }
            }

            public virtual int Count
            {
	            get
	            {
                    return _count;
	            }
            }

            public virtual bool IsFixedSize
            {
	            get
	            {
                    return false;
	            }
            }

            public virtual bool IsReadOnly
            {
	            get
	            {
                    return false;
	            }
            }

            /// <summary>
            /// The plain list takes no locks of its own. ICollection.CopyTo checks this flag, and
            /// SyncList overrides it to return true.
            /// </summary>
            public virtual bool IsSynchronized
            {
	            get
	            {
                    return false;
	            }
            }

            /// <summary>
            /// Reads build a fresh entry from the two arrays, so changing the returned struct does
            /// not change the list. Writes replace both the key and the value at the index and bump
            /// _version.
            /// </summary>
            public virtual stringStringFormatterInfoEntry this[int index]
            {
	            get
	            {
                    ValidateIndex(index);
                    return new stringStringFormatterInfoEntry(_keys[index], _values[index]);
	            }
	            set
	            {
                    ValidateIndex(index);
                    ++_version;
                    _keys[index]   = value.Key;
                    _values[index] = value.Value;
	            }
            }

            /// <summary>
            /// Non-generic access exchanges boxed DictionaryEntry values through the implicit
            /// conversions. Assigning anything other than a boxed DictionaryEntry throws
            /// InvalidCastException at the unboxing cast.
            /// </summary>
            object IList.this[int index]
            {
	            get
	            {
                    return (DictionaryEntry)this[index];
	            }
	            set
	            {
                    this[index] = (stringStringFormatterInfoEntry)(DictionaryEntry)value;
	            }
            }

            /// <summary>
            /// Exposes the lazily built KeyList through the narrower collection interface.
            /// </summary>
            public IstringCollection Keys
            {
	            get
	            {
                    return GetKeyList();
	            }
            }

            /// <summary>
            /// The list itself is the lock object. StringFormatter.Format locks on it, and SyncList
            /// captures it as its root, so both lock the same object when they involve the same
            /// list.
            /// </summary>
            public virtual object SyncRoot
            {
	            get
	            {
                    return this;
	            }
            }

            public IStringFormatterInfoCollection Values
            {
	            get
	            {
                    return GetValueList();
	            }
            }

            /// <summary>
            /// Appends at the end without searching for an existing key and returns the new entry's
            /// index. Example: with all 16 slots full, EnsureCapacity(17) doubles the arrays to 32
            /// before the entry lands at index 16 and Count becomes 17.
            /// </summary>
            public virtual int Add(stringStringFormatterInfoEntry entry)
            {
                if (_count == _keys.Length)
                {
                    EnsureCapacity(_count + 1);
                }
                ++_version;
                _keys[_count]   = entry.Key;
                _values[_count] = entry.Value;
                // Post-increment returns the index just written, then counts the entry.
                return _count++;
            }

            /// <summary>
            /// Rejects a null key up front; a null value is stored as given.
            /// </summary>
            public int Add(string key, StringFormatterInfo value)
            {
                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }
                return Add(new stringStringFormatterInfoEntry(key, value));
            }

            /// <summary>
            /// Unboxes directly to the entry struct, so the argument must be a boxed
            /// stringStringFormatterInfoEntry. Unlike the IList indexer setter, this path does not
            /// convert a boxed DictionaryEntry.
            /// </summary>
            int IList.Add(object entry)
            {
                return Add((stringStringFormatterInfoEntry)entry);
            }

            /// <summary>
            /// Grows once up front, then block-copies the source's live prefix through InnerKeys
            /// and InnerValues, so a SyncList source contributes its wrapped arrays. Example: 10
            /// entries in 16 slots plus 20 more needs 30; doubling to 32 already covers that. An
            /// empty source returns before touching _version, so enumerators stay valid.
            /// </summary>
            public virtual void AddRange(StringFormatterDictionaryList collection)
            {
                if (collection == null)
                {
                    throw new ArgumentNullException("collection");
                }
                if (collection.Count == 0)
                {
                    return;
                }
                if (_count + collection.Count > _keys.Length)
                {
                    EnsureCapacity(_count + collection.Count);
                }
                ++_version;
                Array.Copy(collection.InnerKeys, 0, _keys, _count, collection.Count);
                Array.Copy(collection.InnerValues, 0, _values, _count, collection.Count);
                _count += collection.Count;
            }

            /// <summary>
            /// Works like the list overload but copies entry by entry. Example: 10 entries in 16
            /// slots plus 40 more needs 50; doubling to 32 falls short, so EnsureCapacity uses
            /// exactly 50.
            /// </summary>
            public virtual void AddRange(stringStringFormatterInfoEntry[] array)
            {
                if (array == null)
                {
                    throw new ArgumentNullException("array");
                }
                if (array.Length == 0)
                {
                    return;
                }
                if (_count + array.Length > _keys.Length)
                {
                    EnsureCapacity(_count + array.Length);
                }
                ++_version;
                for (int i = 0; i < array.Length; ++i)
                {
                    _keys[_count]   = array[i].Key;
                    _values[_count] = array[i].Value;
                    ++_count;
                }
            }

            /// <summary>
            /// Nulls only the used prefix so the cached info objects are no longer referenced, and
            /// keeps the current capacity. When the list is already empty it skips the version
            /// bump.
            /// </summary>
            public virtual void Clear()
            {
                if (_count == 0)
                {
                    return;
                }
                ++_version;
                Array.Clear(_keys, 0, _count);
                Array.Clear(_values, 0, _count);
                _count = 0;
            }

            /// <summary>
            /// Shallow copy: new arrays sized to Count, holding the same key strings and
            /// StringFormatterInfo references. The clone starts with the source's version number
            /// but is a separate list, so its enumerators are unaffected by later changes to the
            /// source. The lazy key and value views are not copied; the clone builds its own when
            /// asked.
            /// </summary>
            public virtual object Clone()
            {
                StringFormatterDictionaryList clone = new StringFormatterDictionaryList(_count);
                Array.Copy(_keys, 0, clone._keys, 0, _count);
                Array.Copy(_values, 0, clone._values, 0, _count);
                clone._count   = _count;
                clone._version = _version;
                return clone;
            }

            /// <summary>
            /// Needs both the key and the value to match, unlike ContainsKey.
            /// </summary>
            public bool Contains(stringStringFormatterInfoEntry entry)
            {
                return (IndexOf(entry) >= 0);
            }

            bool IList.Contains(object entry)
            {
                return Contains((stringStringFormatterInfoEntry)entry);
            }

            /// <summary>
            /// A null key throws ArgumentNullException via IndexOfKey.
            /// </summary>
            public bool ContainsKey(string key)
            {
                return (IndexOfKey(key) >= 0);
            }

            public bool ContainsValue(StringFormatterInfo value)
            {
                return (IndexOfValue(value) >= 0);
            }

            /// <summary>
            /// Routes through the ICollection implementation, so the locking decision and the
            /// target checks live in one place.
            /// </summary>
            public void CopyTo(stringStringFormatterInfoEntry[] array, int arrayIndex)
            {
                ((ICollection)this).CopyTo(array, arrayIndex);
            }

            /// <summary>
            /// When IsSynchronized is true, as on SyncList, the copy runs under SyncRoot so the
            /// entries cannot change midway. The plain list copies without locking.
            /// </summary>
            void ICollection.CopyTo(Array array, int arrayIndex)
            {
                if (this.IsSynchronized)
                {
                    lock (this.SyncRoot)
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
            /// Order-sensitive comparison, element by element: keys by string equality and values
            /// by reference, with null matching null. The same entries in a different order compare
            /// unequal. This is an overload, not an override of object.Equals, so it applies only
            /// when the argument is statically typed as this list.
            /// </summary>
            public virtual bool Equals(StringFormatterDictionaryList collection)
            {
                if ((collection == null) || (this._count != collection.Count))
                {
                    return false;
                }
                for (int i = 0; i < _count; ++i)
                {
                    if (!(_keys[i].Equals(collection.InnerKeys[i])))
                    {
                        return false;
                    }
                    if (_values[i] == null)
                    {
                        if (collection.InnerValues[i] != null)
                        {
                            return false;
                        }
                    }
                    else if (!_values[i].Equals(collection.InnerValues[i]))
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Throws ArgumentOutOfRangeException for an index outside 0 to Count-1.
            /// </summary>
            public virtual StringFormatterInfo GetByIndex(int index)
            {
                ValidateIndex(index);
                return _values[index];
            }

            /// <summary>
            /// Returns the value of the first entry with the key, or null when there is none, so a
            /// stored null value cannot be told apart from a miss. StringFormatter.Format relies on
            /// that null to decide when to parse.
            /// </summary>
            public virtual StringFormatterInfo GetByKey(string key)
            {
                int index = IndexOfKey(key);
                if (index >= 0)
                {
                    return _values[index];
                }
                return null;
            }

            /// <summary>
            /// The enumerator records _version now. Any later add, insert, removal, clear or set by
            /// index makes its next checked call throw InvalidOperationException.
            /// </summary>
            public virtual IstringStringFormatterInfoEnumerator GetEnumerator()
            {
                return new Enumerator(this);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                // The cast holds because Enumerator implements IDictionaryEnumerator, which
                // extends IEnumerator.
                return (IEnumerator)this.GetEnumerator();
            }

            public virtual string GetKey(int index)
            {
                ValidateIndex(index);
                return _keys[index];
            }

            /// <summary>
            /// Created once and then reused. The view reads this list live, so it reflects later
            /// additions and removals.
            /// </summary>
            public virtual IstringList GetKeyList()
            {
                if (_keyList == null)
                {
                    _keyList = new KeyList(this);
                }
                return _keyList;
            }

            public virtual IStringFormatterInfoList GetValueList()
            {
                if (_valueList == null)
                {
                    _valueList = new ValueList(this);
                }
                return _valueList;
            }

            /// <summary>
            /// Matches an index only when both the key and the value match. A key match with a
            /// different value keeps the scan going, so when a key appears at several indexes, the
            /// first full match wins. Returns -1 when nothing matches.
            /// </summary>
            public virtual int IndexOf(stringStringFormatterInfoEntry entry)
            {
                for (int i = 0; i < _count; ++i)
                {
                    if (_keys[i].Equals(entry.Key))
                    {
                        if (_values[i] == null)
                        {
                            if (entry.Value == null)
                            {
                                return i;
                            }
                        }
                        else if (_values[i].Equals(entry.Value))
                        {
                            return i;
                        }
                    }
                }
                return -1;
            }

            int IList.IndexOf(object entry)
            {
                return IndexOf((stringStringFormatterInfoEntry)entry);
            }

            /// <summary>
            /// Returns the first index whose key equals the argument by ordinal comparison, or -1.
            /// Calling key.Equals rather than _keys[i].Equals means a stored null key is simply a
            /// non-match.
            /// </summary>
            public virtual int IndexOfKey(string key)
            {
                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }
                for (int i = 0; i < _count; ++i)
                {
                    if (key.Equals(_keys[i]))
                    {
                        return i;
                    }
                }
                return -1;
            }

            /// <summary>
            /// A null search value uses a separate loop with a reference test, since Equals cannot
            /// be called on null. Other values match by Equals, which for StringFormatterInfo is
            /// reference identity.
            /// </summary>
            public virtual int IndexOfValue(StringFormatterInfo value)
            {
                if (value == null)
                {
                    for (int i = 0; i < _count; ++i)
                    {
                        if (_values[i] == null)
                        {
                            return i;
                        }
                    }
                    return -1;
                }
                for (int i = 0; i < _count; ++i)
                {
                    if (value.Equals(_values[i]))
                    {
                        return i;
                    }
                }
                return -1;
            }

            /// <summary>
            /// An index equal to Count is accepted and appends. Example: with 3 entries, inserting
            /// at 1 moves entries 1 and 2 to 2 and 3, the new pair lands at 1, and Count becomes 4.
            /// Growth happens before the shift so the last entry has a slot to move into.
            /// </summary>
            public virtual void Insert(int index, stringStringFormatterInfoEntry entry)
            {
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException("index", index, 
                        "Argument cannot be negative.");
                }
                if (index > _count)
                {
                    throw new ArgumentOutOfRangeException("index", index, 
                        "Argument cannot exceed Count.");
                }
                if (_count == _keys.Length)
                {
                    EnsureCapacity(_count + 1);
                }
                ++_version;
                if (index < _count)
                {
                    Array.Copy(_keys, index, _keys, index + 1, _count - index);
                    Array.Copy(_values, index, _values, index + 1, _count - index);
                }
                _keys[index]   = entry.Key;
                _values[index] = entry.Value;
                ++_count;
            }

            void IList.Insert(int index, object entry)
            {
                Insert(index, (stringStringFormatterInfoEntry)entry);
            }

            /// <summary>
            /// Removes only the first entry matching both key and value. When nothing matches it
            /// does nothing and leaves _version unchanged.
            /// </summary>
            public virtual void Remove(stringStringFormatterInfoEntry entry)
            {
                int index = IndexOf(entry);
                if (index >= 0)
                {
                    RemoveAt(index);
                }
            }

            void IList.Remove(object entry)
            {
                Remove((stringStringFormatterInfoEntry)entry);
            }

            /// <summary>
            /// Decrements _count first, so afterwards _count is the index of the old last slot.
            /// Example: with 3 entries, removing 0 makes _count 2, moves entries 1 and 2 to 0 and
            /// 1, and nulls slot 2. Removing the last entry skips the copy and only nulls its slot.
            /// </summary>
            public virtual void RemoveAt(int index)
            {
                ValidateIndex(index);
                ++_version;
                if (--_count > index)
                {
                    Array.Copy(_keys, index + 1, _keys, index, _count - index);
                    Array.Copy(_values, index + 1, _values, index, _count - index);
                }
                _keys[_count]   = null;
                _values[_count] = null;
            }

            /// <summary>
            /// Replaces only the value; the key at that index stays.
            /// </summary>
            public virtual void SetByIndex(int index, StringFormatterInfo value)
            {
                ValidateIndex(index);
                ++_version;
                _values[index] = value;
            }

            /// <summary>
            /// Overwrites the value of the first entry with the key and returns its index;
            /// otherwise appends a new entry and returns Add's index. A null key throws from
            /// IndexOfKey. The overwrite path leaves _version as it is, so open enumerators keep
            /// going and read the new value.
            /// </summary>
            public virtual int SetByKey(string key, StringFormatterInfo value)
            {
                int index = IndexOfKey(key);
                if (index >= 0)
                {
                    _values[index] = value;
                    return index;
                }
                return Add(key, value);
            } 

            /// <summary>
            /// Returns a wrapper that takes the list's SyncRoot around each forwarded call. The
            /// original list stays usable directly, but only calls through the wrapper, or code
            /// locking the same SyncRoot, are serialized.
            /// </summary>
            public static StringFormatterDictionaryList Synchronized(StringFormatterDictionaryList collection)
            {
                if (collection == null)
                {
                    throw new ArgumentNullException("collection");
                }
                return new SyncList(collection);
            }

            /// <summary>
            /// Builds a new array of exactly Count entries, assigning each element through a ref
            /// local. The entry constructor throws if a stored key is null.
            /// </summary>
            public virtual stringStringFormatterInfoEntry[] ToArray()
            {
                stringStringFormatterInfoEntry[] array = new stringStringFormatterInfoEntry[_count];
                for (int i = 0; i < _count; ++i)
                {
                    ref stringStringFormatterInfoEntry entry = ref array[i];
                    entry = new stringStringFormatterInfoEntry(_keys[i], _values[i]);
                }
                return array;
            }

            /// <summary>
            /// Shrinks both arrays to Count. On an empty list that still has slots, this takes
            /// Capacity's zero case and leaves 16 slots rather than none.
            /// </summary>
            public virtual void TrimToSize()
            {
                this.Capacity = _count;
            }

            /// <summary>
            /// Fails while an enumerator sits before the first element (index -1) or past the last
            /// one.
            /// </summary>
            private void CheckEnumIndex(int index)
            {
                if (index < 0 || index >= _count)
                {
                    throw new InvalidOperationException("Enumerator is not on a collection element.");
                }
            }

            /// <summary>
            /// Compares the version an enumerator recorded at creation with the current one.
            /// </summary>
            private void CheckEnumVersion(int version)
            {
                if (version != _version)
                {
                    throw new InvalidOperationException("Enumerator invalidated by modification to collection.");
                }
            }

            /// <summary>
            /// Validates a CopyTo target. An empty list copied at index 0 passes without further
            /// checks, even into a zero-length array. Otherwise the index must lie inside the array
            /// and leave room for Count elements. Example: with 3 entries and an array of length 5,
            /// index 2 fits (slots 2 to 4), but index 3 throws because only 2 slots remain.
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
                if (arrayIndex == 0 && this.Count == 0)
                {
                    return;
                }
                if (arrayIndex < 0)
                {
                    throw new ArgumentOutOfRangeException("arrayIndex", arrayIndex, 
                        "Argument cannot be negative.");
                }
                if (arrayIndex >= array.Length)
                {
                    throw new ArgumentException("Argument must be less than array length.", "arrayIndex");
                }
                if (this.Count > array.Length - arrayIndex)
                {
                    throw new ArgumentException("Argument section must be large enough for collection.", 
                        "array");
                }
            }

            /// <summary>
            /// Doubles the current length, or uses 16 when the length is zero, then raises the
            /// result to minimum if doubling is not enough; setting Capacity performs the copy.
            /// Example: length 0 and minimum 1 gives 16.
            /// </summary>
            private void EnsureCapacity(int minimum)
            {
                int capacity = _keys.Length;

                capacity = capacity == 0 ? _defaultCapacity : capacity * 2; // double capacity
                if (capacity < minimum)
                {
                    capacity = minimum;
                }
                this.Capacity = capacity;
            }

            /// <summary>
            /// Reads storage through InnerKeys, InnerValues and Count instead of the fields, so a
            /// SyncList, whose own arrays are null, copies its wrapped list's entries.
            /// Array.SetValue stores each entry boxed, so the target must accept
            /// stringStringFormatterInfoEntry elements, as an array of that type or object[] does.
            /// </summary>
            private void PerformCopyTo(Array array, int arrayIndex)
            {
                CheckTargetArray(array, arrayIndex);
                string[] keys   = this.InnerKeys;
                StringFormatterInfo[] values = this.InnerValues;
                int count = this.Count;
                for (int i = 0; i < count; ++i)
                {
                    array.SetValue(new stringStringFormatterInfoEntry(keys[i], values[i]), arrayIndex + i);
                }
            }

            /// <summary>
            /// Accepts 0 to Count-1; slots past Count but within capacity are rejected too.
            /// </summary>
            private void ValidateIndex(int index)
            {
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException("index", index, 
                        "Argument cannot be negative.");
                }
                if (index >= _count)
                {
                    throw new ArgumentOutOfRangeException("index", index, 
                        "Argument must be less than Count.");
                }
            }

            /// <summary>
            /// Walks the list by index, starting before the first entry. Each accessor checks
            /// position and then version, and reads the arrays live, so it sees value changes that
            /// do not bump the version. The typed and non-generic members return the same pair, the
            /// non-generic ones boxed as DictionaryEntry.
            /// </summary>
            [Serializable]
            private sealed class Enumerator : IstringStringFormatterInfoEnumerator, IDictionaryEnumerator
            {
                private readonly StringFormatterDictionaryList  _collection;
                private readonly int            _version;
                private int                     _index;

                internal Enumerator(StringFormatterDictionaryList collection)
                {
                    _collection = collection;
                    _version    = collection._version;
                    _index      = -1;
                }

                public stringStringFormatterInfoEntry Current
                {
                    get
                    {
                        return this.Entry;
                    }
                }

                object IEnumerator.Current
                {
                    get
                    {
                        return (DictionaryEntry)this.Entry;
                    }
                }

                /// <summary>
                /// Builds a fresh pair from the arrays at the current index once both checks pass.
                /// </summary>
                public stringStringFormatterInfoEntry Entry
                {
                    get
                    {
                        _collection.CheckEnumIndex(_index);
                        _collection.CheckEnumVersion(_version);
                        return new stringStringFormatterInfoEntry(_collection._keys[_index], _collection._values[_index]);
                    }
                }

                DictionaryEntry IDictionaryEnumerator.Entry
                {
                    get
                    {
                        return (DictionaryEntry)this.Entry;
                    }
                }

                public string Key
                {
                    get
                    { 
                        _collection.CheckEnumIndex(_index);
                        _collection.CheckEnumVersion(_version);
                        return _collection._keys[_index];
                    }
                }

                object IDictionaryEnumerator.Key
                {
                    get
                    { 
                        return this.Key;
                    }
                }

                public StringFormatterInfo Value
                {
                    get
                    { 
                        _collection.CheckEnumIndex(_index);
                        _collection.CheckEnumVersion(_version);
                        return _collection._values[_index];
                    }
                }

                object IDictionaryEnumerator.Value
                {
                    get
                    { 
                        return this.Value;
                    }
                }

                /// <summary>
                /// Checks the version before advancing, then returns false once the index reaches
                /// Count. Further calls keep incrementing the index and keep returning false.
                /// </summary>
                public bool MoveNext()
                {
                    _collection.CheckEnumVersion(_version);
                    return (++_index < _collection.Count);
                }

                /// <summary>
                /// Reset also fails after a modification, so a stale enumerator cannot be reused.
                /// </summary>
                public void Reset()
                {
                    _collection.CheckEnumVersion(_version);
                    _index = -1;
                }
            }

            /// <summary>
            /// Read-only, fixed-size live view of the keys. Reads and searches forward to the
            /// owning list, every mutator throws NotSupportedException, and it reports the owner's
            /// lock object and synchronization flag.
            /// </summary>
            [Serializable]
            private sealed class KeyList : IstringList, IList
            {
                private StringFormatterDictionaryList _collection;

                internal KeyList(StringFormatterDictionaryList collection)
                {
                    _collection = collection;
                }

                public int Count
                {
                    get
                    {
                        return _collection.Count;
                    }
                }

                public bool IsReadOnly
                {
                    get
                    {
                        return true;
                    }
                }

                public bool IsFixedSize
                {
                    get
                    {
                        return true;
                    }
                }

                public bool IsSynchronized
                {
                    get
                    {
                        return _collection.IsSynchronized;
                    }
                }

                /// <summary>
                /// Reads go through GetKey, so an out-of-range index throws
                /// ArgumentOutOfRangeException; assignment always throws.
                /// </summary>
                public string this[int index]
                {
                    get
                    {
                        return _collection.GetKey(index);
                    }
                    set
                    {
                        throw new NotSupportedException("Read-only collections cannot be modified.");
                    }
                }

                object IList.this[int index]
                {
                    get
                    {
                        return this[index];
                    }
                    set
                    {
                        throw new NotSupportedException("Read-only collections cannot be modified.");
                    }
                }

                public object SyncRoot
                {
                    get
                    {
                        return _collection.SyncRoot;
                    }
                }

                public int Add(string key)
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                int IList.Add(object key)
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                public void Clear()
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                /// <summary>
                /// A null key throws ArgumentNullException from IndexOfKey.
                /// </summary>
                public bool Contains(string key)
                {
                    return _collection.ContainsKey(key);
                }

                bool IList.Contains(object key)
                {
                    return this.Contains((string)key);
                }

                public void CopyTo(string[] array, int arrayIndex)
                {
                    ((ICollection)this).CopyTo(array, arrayIndex);
                }

                /// <summary>
                /// Copies straight from the owner's key array after the shared target checks. A
                /// target whose element type cannot hold strings makes Array.Copy throw.
                /// </summary>
                void ICollection.CopyTo(Array array, int arrayIndex)
                {
                    _collection.CheckTargetArray(array, arrayIndex);
                    Array.Copy(_collection._keys, 0, array, arrayIndex, _collection.Count);
                }

                public IstringEnumerator GetEnumerator()
                {
                    return new KeyEnumerator(_collection);
                }

                IEnumerator IEnumerable.GetEnumerator()
                {
                    return (IEnumerator)this.GetEnumerator();
                }

                public int IndexOf(string key)
                {
                    return _collection.IndexOfKey(key);
                }

                int IList.IndexOf(object key)
                {
                    return this.IndexOf((string)key);
                }

                public void Insert(int index, string key)
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                void IList.Insert(int index, object key)
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                public void Remove(string key)
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                void IList.Remove(object key)
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                public void RemoveAt(int index)
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }
            }

            /// <summary>
            /// Uses the same index-and-version walk as Enumerator, yielding only keys.
            /// </summary>
            [Serializable]
            private sealed class KeyEnumerator : IstringEnumerator, IEnumerator
            {
                private readonly StringFormatterDictionaryList  _collection;
                private readonly int            _version;
                private int                     _index;

                internal KeyEnumerator(StringFormatterDictionaryList collection)
                {
                    _collection = collection;
                    _version    = collection._version;
                    _index      = -1;
                }

                public string Current
                {
                    get
                    { 
                        _collection.CheckEnumIndex(_index);
                        _collection.CheckEnumVersion(_version);
                        return _collection._keys[_index];
                    }
                }

                object IEnumerator.Current
                {
                    get
                    { 
                        return this.Current;
                    }
                }

                public bool MoveNext()
                {
                    _collection.CheckEnumVersion(_version);
                    return (++_index < _collection.Count);
                }

                public void Reset()
                {
                    _collection.CheckEnumVersion(_version);
                    _index = -1;
                }
            }

            /// <summary>
            /// Read-only, fixed-size live view of the cached info objects, mirroring KeyList:
            /// lookups forward to the owner, and every mutator throws NotSupportedException.
            /// </summary>
            [Serializable]
            private sealed class ValueList : IStringFormatterInfoList, IList
            {
                private StringFormatterDictionaryList  _collection;

                internal ValueList(StringFormatterDictionaryList collection)
                {
                    _collection = collection;
                }

                public int Count
                {
                    get
                    {
                        return _collection.Count;
                    }
                }

                public bool IsReadOnly
                {
                    get
                    {
                        return true;
                    }
                }

                public bool IsFixedSize
                {
                    get
                    {
                        return true;
                    }
                }

                public bool IsSynchronized
                {
                    get
                    {
                        return _collection.IsSynchronized;
                    }
                }

                public StringFormatterInfo this[int index]
                {
                    get
                    {
                        return _collection.GetByIndex(index);
                    }
                    set
                    {
                        throw new NotSupportedException("Read-only collections cannot be modified.");
                    }
                }

                object IList.this[int index]
                {
                    get
                    {
                        return this[index];
                    }
                    set
                    {
                        throw new NotSupportedException("Read-only collections cannot be modified.");
                    }
                }

                public object SyncRoot
                {
                    get
                    {
                        return _collection.SyncRoot;
                    }
                }

                public int Add(StringFormatterInfo value)
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                int IList.Add(object value)
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                public void Clear()
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                /// <summary>
                /// Matches by reference, through IndexOfValue; null is a valid search value.
                /// </summary>
                public bool Contains(StringFormatterInfo value)
                {
                    return _collection.ContainsValue(value);
                }

                bool IList.Contains(object value)
                {
                    return this.Contains((StringFormatterInfo)value);
                }

                public void CopyTo(StringFormatterInfo[] array, int arrayIndex)
                {
                    ((ICollection)this).CopyTo(array, arrayIndex);
                }

                /// <summary>
                /// Copies straight from the owner's value array after the shared target checks.
                /// </summary>
                void ICollection.CopyTo(Array array, int arrayIndex)
                {
                    _collection.CheckTargetArray(array, arrayIndex);
                    Array.Copy(_collection._values, 0, array, arrayIndex, _collection.Count);
                }

                public IStringFormatterInfoEnumerator GetEnumerator()
                {
                    return new ValueEnumerator(_collection);
                }

                IEnumerator IEnumerable.GetEnumerator()
                {
                    return (IEnumerator)this.GetEnumerator();
                }

                public int IndexOf(StringFormatterInfo value)
                {
                    return _collection.IndexOfValue(value);
                }

                int IList.IndexOf(object value)
                {
                    return this.IndexOf((StringFormatterInfo)value);
                }

                public void Insert(int index, StringFormatterInfo value)
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                void IList.Insert(int index, object value)
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                public void Remove(StringFormatterInfo value)
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                void IList.Remove(object value)
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }

                public void RemoveAt(int index)
                {
                    throw new NotSupportedException("Read-only collections cannot be modified.");
                }
            }

            /// <summary>
            /// Uses the same index-and-version walk as Enumerator, yielding only values.
            /// </summary>
            [Serializable]
            private sealed class ValueEnumerator : IStringFormatterInfoEnumerator, IEnumerator
            {
                private readonly StringFormatterDictionaryList  _collection;
                private readonly int            _version;
                private int                     _index;

                internal ValueEnumerator(StringFormatterDictionaryList collection)
                {
                    _collection = collection;
                    _version    = collection._version;
                    _index      = -1;
                }

                public StringFormatterInfo Current
                {
                    get
                    { 
                        _collection.CheckEnumIndex(_index);
                        _collection.CheckEnumVersion(_version);
                        return _collection._values[_index];
                    }
                }

                object IEnumerator.Current
                {
                    get
                    { 
                        return this.Current;
                    }
                }

                public bool MoveNext()
                {
                    _collection.CheckEnumVersion(_version);
                    return (++_index < _collection.Count);
                }

                public void Reset()
                {
                    _collection.CheckEnumVersion(_version);
                    _index = -1;
                }
            }

            /// <summary>
            /// Wraps another list and runs its calls on that list inside lock(_root), where _root
            /// is the wrapped list's SyncRoot. Its own arrays stay null, while InnerKeys and
            /// InnerValues expose the wrapped storage for inherited code such as PerformCopyTo.
            /// Inherited members such as Contains, ContainsKey and CopyTo reach overridden virtual
            /// members, so they are forwarded and locked too.
            /// </summary>
            [Serializable]
            private sealed class SyncList : StringFormatterDictionaryList
            {
                private StringFormatterDictionaryList  _collection;
                private object                          _root;

                internal SyncList(StringFormatterDictionaryList collection) : base(Tag.Default)
                {
                    _collection = collection;
                    // Capturing the wrapped list's SyncRoot means that code locking the original
                    // list directly and code calling through this wrapper exclude each other.
                    _root       = collection.SyncRoot;
                }
                protected override string[] InnerKeys
                {
                    get
                    {
                        return _collection.InnerKeys;
                    }
                }

                protected override StringFormatterInfo[] InnerValues
                {
                    get
                    {
                        return _collection.InnerValues;
                    }
                }

                public override int Capacity
                {
                    get
                    {
                        lock (_root)
                        {
                            return _collection.Capacity;
                        }
                    }
                    set
                    {
                        lock (_root)
                        {
                            _collection.Capacity = value;
                        }
                    }
                }

                public override int Count
                {
                    get
                    {
                        lock (_root)
                        {
                            return _collection.Count;
                        }
                    }
                }

                /// <summary>
                /// These flags are constant on the wrapped list, so they are read without locking.
                /// </summary>
                public override bool IsFixedSize
                {
                    get
                    {
                        return _collection.IsFixedSize;
                    }
                }

                public override bool IsReadOnly
                {
                    get
                    {
                        return _collection.IsReadOnly;
                    }
                }

                /// <summary>
                /// Always true, which makes the inherited ICollection.CopyTo take the lock.
                /// </summary>
                public override bool IsSynchronized
                {
                    get
                    {
                        return true;
                    }
                }

                public override stringStringFormatterInfoEntry this[int index]
                {
                    get
                    {
                        lock (_root)
                        {
                            return _collection[index];
                        }
                    }
                    set
                    {
                        lock (_root)
                        {
                            _collection[index] = value;
                        }
                    }
                }

                /// <summary>
                /// Returns the wrapped list's lock object, so every wrapper of the same list shares
                /// it.
                /// </summary>
                public override object SyncRoot
                {
                    get
                    {
                        return _root;
                    }
                }

                public override int Add(stringStringFormatterInfoEntry entry)
                {
                    lock (_root)
                    {
                        return _collection.Add(entry);
                    }
                }

                public override void AddRange(StringFormatterDictionaryList collection)
                {
                    lock (_root)
                    {
                        _collection.AddRange(collection);
                    }
                }

                public override void AddRange(stringStringFormatterInfoEntry[] array)
                {
                    lock (_root)
                    {
                        _collection.AddRange(array);
                    }
                }

                public override void Clear()
                {
                    lock (_root)
                    {
                        _collection.Clear();
                    }
                }

                /// <summary>
                /// Clones the wrapped list under the lock and wraps the copy in a new SyncList,
                /// whose lock root is the copy, not the original.
                /// </summary>
                public override object Clone()
                {
                    lock (_root)
                    {
                        return new SyncList((StringFormatterDictionaryList)_collection.Clone());
                    }
                }

                public override bool Equals(StringFormatterDictionaryList collection)
                {
                    lock (_root)
                    {
                        return _collection.Equals(collection);
                    }
                }

                public override StringFormatterInfo GetByIndex(int index)
                {
                    lock (_root)
                    {
                        return _collection.GetByIndex(index);
                    }
                }

                public override StringFormatterInfo GetByKey(string key)
                {
                    lock (_root)
                    {
                        return _collection.GetByKey(key);
                    }
                }

                /// <summary>
                /// Only creation is locked. The returned enumerator belongs to the wrapped list and
                /// iterates without the lock, relying on its version check to notice changes.
                /// </summary>
                public override IstringStringFormatterInfoEnumerator GetEnumerator()
                {
                    lock (_root)
                    {
                        return _collection.GetEnumerator();
                    }
                }

                public override string GetKey(int index)
                {
                    lock (_root)
                    {
                        return _collection.GetKey(index);
                    }
                }

                /// <summary>
                /// The returned view is the wrapped list's own KeyList, so its reads go to the
                /// wrapped list without taking this lock.
                /// </summary>
                public override IstringList GetKeyList()
                {
                    lock (_root)
                    {
                        return _collection.GetKeyList();
                    }
                }

                public override IStringFormatterInfoList GetValueList()
                {
                    lock (_root)
                    {
                        return _collection.GetValueList();
                    }
                }

                public override int IndexOf(stringStringFormatterInfoEntry entry)
                {
                    lock (_root)
                    {
                        return _collection.IndexOf(entry);
                    }
                }

                public override int IndexOfKey(string key)
                {
                    lock (_root)
                    {
                        return _collection.IndexOfKey(key);
                    }
                }

                public override int IndexOfValue(StringFormatterInfo value)
                {
                    lock (_root)
                    {
                        return _collection.IndexOfValue(value);
                    }
                }

                public override void Insert(int index, stringStringFormatterInfoEntry entry)
                {
                    lock (_root)
                    {
                        _collection.Insert(index, entry);
                    }
                }

                public override void Remove(stringStringFormatterInfoEntry entry)
                {
                    lock (_root)
                    {
                        _collection.Remove(entry);
                    }
                }

                public override void RemoveAt(int index)
                {
                    lock (_root)
                    {
                        _collection.RemoveAt(index);
                    }
                }

                public override void SetByIndex(int index, StringFormatterInfo value)
                {
                    lock (_root)
                    {
                        _collection.SetByIndex(index, value);
                    }
                }

                /// <summary>
                /// The lookup and any append run under one lock, so no other call through the
                /// wrapper can add the same key in between.
                /// </summary>
                public override int SetByKey(string key, StringFormatterInfo value)
                {
                    lock (_root)
                    {
                        return _collection.SetByKey(key, value);
                    }
                }

                public override stringStringFormatterInfoEntry[] ToArray()
                {
                    lock (_root)
                    {
                        return _collection.ToArray();
                    }
                }

                public override void TrimToSize()
                {
                    lock (_root)
                    {
                        _collection.TrimToSize();
                    }
                }
            }
        }

        /// <summary>
        /// Typed counterpart of ICollection for StringFormatterInfo values, extended by
        /// IStringFormatterInfoList, which ValueList implements.
        /// </summary>
        protected interface IStringFormatterInfoCollection
        {
            int Count
            {
                get;
            }
            bool IsSynchronized
            {
                get;
            }
            object SyncRoot
            {
                get;
            }
            void CopyTo(StringFormatterInfo[] array, int arrayIndex);
            IStringFormatterInfoEnumerator GetEnumerator();
        }

        /// <summary>
        /// Typed counterpart of IEnumerator over StringFormatterInfo values, implemented by
        /// ValueEnumerator.
        /// </summary>
        protected interface IStringFormatterInfoEnumerator
        {
            StringFormatterInfo Current
            {
                get;
            }
            bool MoveNext();
            void Reset();
        }

        /// <summary>
        /// Typed IList contract over values; ValueList implements it and makes every mutator throw.
        /// </summary>
        protected interface IStringFormatterInfoList : IStringFormatterInfoCollection
        {
            bool IsFixedSize
            {
                get;
            }
            bool IsReadOnly
            {
                get;
            }
            StringFormatterInfo this[int index]
            {
                get;
                set;
            }
            int Add(StringFormatterInfo value);
            void Clear();
            bool Contains(StringFormatterInfo value);
            int IndexOf(StringFormatterInfo value);
            void Insert(int index, StringFormatterInfo value);
            void Remove(StringFormatterInfo value);
            void RemoveAt(int index);
        }

        /// <summary>
        /// Typed counterpart of ICollection for the string keys, returned by the list's Keys
        /// property.
        /// </summary>
        protected interface IstringCollection
        {
            int Count
            {
                get;
            }
            bool IsSynchronized
            {
                get;
            }
            object SyncRoot
            {
                get;
            }
            void CopyTo(string[] array, int arrayIndex);
            IstringEnumerator GetEnumerator();
        }

        /// <summary>
        /// Typed counterpart of IEnumerator over keys, implemented by KeyEnumerator.
        /// </summary>
        protected interface IstringEnumerator
        {
            string Current
            {
                get;
            }

            bool MoveNext();
            void Reset();
        }

        /// <summary>
        /// Typed IList contract over keys; KeyList implements it as read-only.
        /// </summary>
        protected interface IstringList : IstringCollection
        {
            bool IsFixedSize
            {
                get;
            }
            bool IsReadOnly
            {
                get;
            }
            string this[int index]
            {
                get;
                set;
            }
            int Add(string value);
            void Clear();
            bool Contains(string value);
            int IndexOf(string value);
            void Insert(int index, string value);
            void Remove(string value);
            void RemoveAt(int index);
        }

        /// <summary>
        /// Typed collection contract over key/value pairs, the base of both the list and dictionary
        /// contracts below.
        /// </summary>
        protected interface IstringStringFormatterInfoCollection
        {
            int Count
            {
                get;
            }
            bool IsSynchronized
            {
                get;
            }
            object SyncRoot
            {
                get;
            }
            void CopyTo(stringStringFormatterInfoEntry[] array, int arrayIndex);
            IstringStringFormatterInfoEnumerator GetEnumerator();
        }

        /// <summary>
        /// Key-indexed contract over format-string pairs, with an indexer by key and Keys and
        /// Values views.
        /// </summary>
        protected interface IstringStringFormatterInfoDictionary : IstringStringFormatterInfoCollection
        {
            bool IsFixedSize
            {
                get;
            }
            bool IsReadOnly
            {
                get;
            }
            StringFormatterInfo this[string key]
            {
                get;
                set;
            }
            IstringCollection Keys
            {
                get;
            }
            IStringFormatterInfoCollection Values
            {
                get;
            }
            void Add(string key, StringFormatterInfo value);
            void Clear();
            bool Contains(string key);
            void Remove(string key);
        }

        /// <summary>
        /// Contract met by Enumerator. Besides Current, it exposes the pair as Entry and its parts
        /// as Key and Value, mirroring IDictionaryEnumerator.
        /// </summary>
        protected interface IstringStringFormatterInfoEnumerator
        {
            stringStringFormatterInfoEntry Current
            {
                get;
            }
            stringStringFormatterInfoEntry Entry
            {
                get;
            }
            string Key
            {
                get;
            }
            StringFormatterInfo Value
            {
                get;
            }
            bool MoveNext();
            void Reset();
        }

        /// <summary>
        /// Index-based list contract over pairs, implemented by StringFormatterDictionaryList.
        /// </summary>
        protected interface IstringStringFormatterInfoList : IstringStringFormatterInfoCollection
        {
            bool IsFixedSize
            {
                get;
            }
            bool IsReadOnly
            {
                get;
            }
            stringStringFormatterInfoEntry this[int index]
            {
                get;
                set;
            }
            int Add(stringStringFormatterInfoEntry entry);
            void Clear();
            bool Contains(stringStringFormatterInfoEntry entry);
            int IndexOf(stringStringFormatterInfoEntry entry);
            void Insert(int index, stringStringFormatterInfoEntry entry);
            void Remove(stringStringFormatterInfoEntry entry);
            void RemoveAt(int index);
        }

        /// <summary>
        /// Parsed layout of one format string. _args holds the output pieces in order, both literal
        /// text and empty slots for placeholders. _paramIdx holds flattened pairs of (slot position
        /// in _args, argument index), so its length _paramLen is even. One instance is shared by
        /// every caller using that format, so FormatString writes arguments into _args under
        /// _syncObject.
        /// </summary>
        protected class StringFormatterInfo
        {
            private string[]    _args;
            private int[]       _paramIdx;
            private int         _paramLen;
            private object      _syncObject = new object();

            /// <summary>
            /// Scans for each '{' that does not start a '{{' escape. The text since the previous
            /// placeholder becomes a literal, with {{ and }} unescaped, and the text up to the next
            /// '}' becomes the argument index. Example: "Hi {0}, you are {1}!" yields _args = ["Hi
            /// ", "", ", you are ", "", "!"] and _paramIdx = [1, 0, 3, 1]. Empty literals are not
            /// stored, so "{0}{1}" gives two slots and no text.
            /// </summary>
            public StringFormatterInfo(ref string format)
            {
                ArrayList paramIdx = new ArrayList();
                ArrayList arg = new ArrayList();

                // Length of the format, compared with i + 1 to detect a '{' in the last position.
                int paramLen = format.Length;
                // Start of the text not yet consumed, just past the most recent placeholder's '}'.
                int searchIdx = 0;
                string stage = string.Empty;
                string stageParam = string.Empty;
                // Number of pieces added to arg so far, which is also the position the next piece
                // takes; each placeholder records it as its slot.
                int cnt = 0;

                // Each pass resumes the '{' search just after i, which the body may have moved
                // past an escape or onto a placeholder's index text.
                for(int i = format.IndexOf('{'); i != -1; i = format.IndexOf('{', i+1))
                {
                    if(i + 1 != paramLen) // not the end of the string yet...
                    {
                        // A doubled '{{' is an escape: it stays in the pending text and is
                        // unescaped when that text is cut out as a literal. A '{' with no later
                        // '}' leaves the '}' search at -1, and the Substring for the index then
                        // throws ArgumentOutOfRangeException.
                        if (format[i+1] != '{')// if not opening parenthesis except format parameter
                        {
                            // add new parameters to cache
                            stage = format.Substring(searchIdx, i - searchIdx).Replace("{{", "{").Replace("}}", "}");
                            // skip curly bracket '{'
                            int paramNameEndIdx = format.IndexOf('}', ++i);
                            // add param (without parenthesis)	
                            stageParam = format.Substring(i, paramNameEndIdx - i);
                            searchIdx = paramNameEndIdx + 1; //  skip closing parenthesis and search past it        
                            // Literal pieces are stored only when non-empty, and cnt advances only
                            // for stored pieces, so recorded slot positions match indexes in arg.
                            if (stage.Length != 0)
                            {
                                arg.Add(stage);
                                cnt++;
                            }
                            // Empty braces "{}" add neither a slot nor text, so they vanish from
                            // the output.
                            if (stageParam.Length != 0)
                            {
                                // The empty string is a placeholder slot that FormatString
                                // overwrites on every call.
                                arg.Add(string.Empty);
                                paramIdx.Add(cnt);
                                // Only an integer index is accepted. Text such as "0:N2" or "0,5"
                                // makes Convert.ToInt32 throw FormatException, so alignment and
                                // format specifiers are not supported. Example: "{1}" reached when
                                // cnt is 3 records the pair (3, 1).
                                paramIdx.Add(Convert.ToInt32(stageParam));
                                cnt++;
                            }
                        }
                        else
                        {
                            // Steps onto the second brace so the next search starts after the
                            // escaped pair. For example, "{{0}" is kept as text and later
                            // unescaped to "{0}".
                            ++i; // skip on addidtion parenthesis
                        }
                    }
                    else // here is one or two the last character so get out of here...
                    {
                        stage = format.Substring(i);
                        if (stage.Length != 0)
                        {
                            arg.Add(stage);
                            cnt++;
                        }
                    }
                }
                // Text after the last placeholder, unescaped, becomes the final literal. For a
                // format with no placeholders this is the whole format, so the cached layout is a
                // single piece; an empty format yields no pieces and formats to an empty string.
                stage = format.Substring(searchIdx).Replace("{{", "{").Replace("}}", "}");
                if (stage.Length != 0)
                {
                    arg.Add(stage);
                }

                // ArrayList.ToArray(Type) returns arrays typed as requested, so both as casts
                // succeed. From here on, only the contents of the slots in _args change.
                _args     = arg.ToArray(typeof(string)) as string[];
                _paramIdx = paramIdx.ToArray(typeof(int)) as int[];
                _paramLen = _paramIdx.Length;
            }
            /// <summary>
            /// Walks _paramIdx two entries at a time, writing arguments[argument index] into
            /// _args[slot], then concatenates all pieces. Example: with _paramIdx [1, 0, 3, 1] and
            /// arguments ["Ann", "Bo"], slots 1 and 3 get "Ann" and "Bo". An argument index at or
            /// past arguments.Length throws IndexOutOfRangeException. Unused arguments are ignored,
            /// and a null argument is concatenated as empty text.
            /// </summary>
            public string FormatString(string[] arguments)
            {
                // The lock keeps concurrent callers of the same format from interleaving writes to
                // the shared _args, which would mix their arguments. string.Concat runs inside it
                // so each result is built from one caller's values.
                lock (_syncObject)
                {
                    int j = 0;
                    while(j != _paramLen)
                    {
                        int i = _paramIdx[j++];			// correct position in _args
                        int val = _paramIdx[j++];		// corresponding format parameter
                        _args[i] = arguments[val];		// set corresponding given value
                    }
                    //  concatenate string and return it...
                    return string.Concat(_args);
                }
            }
        }
    }
}
