#region Using Directives
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics.CodeAnalysis;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail.Mime;

using FP = System.Text.Encoding;
#endregion

namespace PellaLor.Common.Net.Mail
{
    /// <summary>
    /// Collection of mail header items.
    /// </summary>
    [Serializable]
    public sealed class MailHeaderCollection : List<MailHeaderItem>, IComparable<MailHeaderCollection>, IEquatable<MailHeaderCollection>
    {
        #region Private
        #region Constructors

        internal MailHeaderCollection()
        {
        }
        internal MailHeaderCollection(int capacity)
            : base(capacity)
        {
        }
        /// <summary>
        /// The copy holds the same item objects, not clones. AddReference is called on each item
        /// before it is added, so the source and the copy share every item.
        /// </summary>
        internal MailHeaderCollection(MailHeaderCollection collection)
            : this(collection.Count)
        {
            for (int index = 0, end = collection.Count; index != end; index++)
            {
                MailHeaderItem newItem = collection[index];

                newItem.AddReference();
                this.Add(newItem);
            }
        }

        #endregion
        #endregion
        #region Public
        #region Methods

        /// <summary>
        /// Look for a mail header with the given name and matched value.
        /// </summary>
        /// <param name="headerType">Mail header to search for</param>
        /// <param name="matchFunc">
        /// If there exist a mail header with the given header type 
        /// then the matching delegate will be called for every header 
        /// with the same type until
        /// it returns true thereafter the function returns true too.
        /// </param>
        /// <returns>Returns true if we have a match.</returns>
        public bool FindHeader(MailHeaderTypeEnum headerType, Func<MailHeaderItem, bool> matchFunc)
        {
            for (int index = 0, end = this.Count; index != end; index++)
            {
                MailHeaderItem item = this[index];

                // matchFunc is called only for items of the given type, in list order, and the
                // first true ends the search. If no item has that type, matchFunc is never called.
                if (item.MailHeaderType == headerType && matchFunc(item))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Look for a mail header with the given name and matched value.
        /// </summary>
        /// <param name="headerName">Mail header to search for</param>
        /// <param name="matchFunc">
        /// If there exist a mail header with the given name 
        /// then the matching delegate will be called for every header 
        /// with the same name until
        /// it returns true thereafter the function returns true too.
        /// </param>
        /// <returns>Returns true if we have a match.</returns>
        public bool FindHeader(string headerName, Func<MailHeaderItem, bool> matchFunc)
        {
            for (int index = 0, end = this.Count; index != end; index++)
            {
                MailHeaderItem item = this[index];

                // Names match case-insensitively by ordinal comparison, independent of the
                // thread's culture. matchFunc runs only for items whose name
                // matches, in list order, and the search stops at the first true.
                if (String.Compare(item.Name, headerName, StringComparison.OrdinalIgnoreCase) == 0
                    && matchFunc(item))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Invokes the provided action for every mail header to process.
        /// </summary>
        /// <param name="action">The action to invoke for every mail header.</param>
        public void ProcessHeaders(Action<MailHeaderItem> action)
        {
            for (int index = 0, end = this.Count; index != end; index++)
            {
                // Items are visited in list order. The count is taken once at the start, so action
                // must not add or remove items.
                action(this[index]);
            }
        }

        /// <summary>
        /// Get enumerator of modified headers.
        /// </summary>
        /// <returns>Enumerator</returns>
        public IEnumerator<MailHeaderItem> GetModifiedHeaders()
        {
            // The enumerator takes the count when it is created, so items added afterwards are not
            // visited. It yields only items whose Modified flag is set, in list order.
            return new ModifiedHeadersEnumerator(this);
        }

        /// <summary>
        /// Determines whether the list contains any mail header
        /// with the given header type.
        /// </summary>
        /// <param name="type">Mail header type.</param>
        /// <returns>True if found, false otherwise.</returns>
        public bool Contains(MailHeaderTypeEnum type)
        {
            for (int index = 0, end = this.Count; index != end; index++)
            {
                if (this[index].MailHeaderType == type)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Determines whether the list contains any mail header
        /// with the given header name, case-insensitive.
        /// </summary>
        /// <param name="headerName">Header name.</param>
        /// <returns>True if found, false otherwise.</returns>
        public bool Contains(string headerName)
        {
            for (int index = 0, end = this.Count; index != end; index++)
            {
                MailHeaderItem header = this[index];

                // Uses the same ordinal, case-insensitive name match as FindHeader.
                if (String.Compare(header.Name, headerName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the number of occurrences of mail headers with the given header type.
        /// </summary>
        /// <param name="type">Mail header type</param>
        /// <returns>The number of occurrences of headers with the given mail header type.</returns>
        public int GetMailHeaderTypeCount(MailHeaderTypeEnum type)
        {
            int total = 0;
            for (int index = 0, end = this.Count; index != end; index++)
            {
                if (this[index].MailHeaderType == type)
                {
                    total++;
                }
            }

            return total;
        }

        /// <summary>
        /// Gets the mail headers of the given header type, in list order.
        /// </summary>
        /// <param name="type">Mail header type.</param>
        /// <returns>The headers of that type; empty if there is none.</returns>
        public System.Collections.ObjectModel.ReadOnlyCollection<MailHeaderItem> GetMailHeaderByType(MailHeaderTypeEnum type)
        {
            return this.FindAll(item => item.MailHeaderType == type).AsReadOnly();
        }
        /// <summary>
        /// Gets the mail headers with the given name, case-insensitive, in list order.
        /// </summary>
        /// <param name="headerName">Header name.</param>
        /// <returns>The headers of that name; empty if there is none.</returns>
        public System.Collections.ObjectModel.ReadOnlyCollection<MailHeaderItem> GetMailHeaderByName(string headerName)
        {
            return this.FindAll(item => String.Compare(item.Name, headerName, StringComparison.OrdinalIgnoreCase) == 0).AsReadOnly();
        }

        /// <summary>
        /// Removes all header of the given mail header type.
        /// </summary>
        /// <param name="headerType">Header type of the headers to remove.</param>
        public void RemoveAll(MailHeaderTypeEnum headerType)
        {
            // The loop runs backwards so RemoveAt never shifts an index still to be visited.
            // Removed items are disposed here, not merely dropped from the list.
            for (int index = this.Count - 1; index != -1; index--)
            {
                MailHeaderItem item = this[index];
                if (item.MailHeaderType == headerType)
                {
                    this.RemoveAt(index);

                    item.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets the MIME formatted text of the header items in the collection.
        /// </summary>
        /// <returns>String with the MIME formatted header collection.</returns>
        public string GetAsText()
        {
            ASCIIStringBuffer pooled = null;
            Stream memory = null;
            try
            {
                pooled = new ASCIIStringBuffer();
                memory = pooled.GetStream();

                // Items are written one after another in list order, and the text is simply their
                // concatenation.
                for (int index = 0, end = this.Count; index != end; index++)
                {
                    this[index].Write(memory);
                }

                return pooled.ToString();
            }
            finally
            {
                if (memory != null)
                {
                    memory.Dispose();
                    memory = null;
                }

                if (pooled != null)
                {
                    pooled.Dispose();
                    pooled = null;
                }
            }
        }
        /// <summary>
        /// Returns the MIME formatted mail header.
        /// </summary>
        /// <returns>The MIME formatted mail header.</returns>
        [SuppressMessage(
            "Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            MessageId = "PellaLor.Common.Net.Mail.MailHeaderCollection.GetAsText",
            Justification = "Header data is protocol defined.")
        ]
        public override string ToString()
        {
            return this.GetAsText();
        }

        #endregion
        #region ModifiedHeadersEnumerator

        private struct ModifiedHeadersEnumerator : IEnumerator<MailHeaderItem>
        {
            private readonly MailHeaderCollection _parent;
            private int _index;
            private readonly int _count;

            #region Constructor

            internal ModifiedHeadersEnumerator(MailHeaderCollection parent)
            {
                this._parent = parent;
                this._index = -1;
                this._count = this._parent.Count;
            }

            #endregion
            #region IEnumerator<MailHeaderItem> Members

            public MailHeaderItem Current
            {
                get { return this._parent[this._index]; }
            }

            #endregion
            #region IDisposable Members

            public void Dispose()
            {
            }

            #endregion
            #region IEnumerator Members

            object System.Collections.IEnumerator.Current
            {
                get { return this._parent[this._index]; }
            }

            public bool MoveNext()
            {
                // The index advances before each test, so unmodified items are skipped and false
                // is returned once the snapshot count is reached.
                while ((this._index = this._index + 1) != this._count)
                {
                    if (this._parent[this._index].Modified)
                    {
                        return true;
                    }
                }

                return false;
            }

            public void Reset()
            {
                this._index = -1;
            }

            #endregion
        }

        #endregion
        #endregion
        #region IComparable<MailHeaderCollection>, IEquatable<MailHeaderCollection> Members

        /// <summary>
        /// Compares current instance with another instance based on object data.
        /// </summary>
        /// <param name="other">The instance to compare with.</param>
        /// <returns>0 in case the objects match, -1 otherwise.</returns>
        public int CompareTo(MailHeaderCollection other)
        {
            // Returns only 0 or -1, so this is an equality test, not an ordering, and it cannot be
            // used to sort collections. Items are compared pairwise by position, so the same
            // headers in a different order compare unequal. A null argument gives -1.
            if (null != other)
            {
                if (Object.ReferenceEquals(this, other))
                {
                    return 0;
                }

                if (this.Count == other.Count)
                {
                    for (int index = 0, end = this.Count; index != end; index++)
                    {
                        if (this[index].CompareTo(other[index]) != 0)
                        {
                            return -1;
                        }
                    }

                    return 0;
                }
            }

            return -1;
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"></see> is equal to the current <see cref="T:System.Object"></see>.
        /// </summary>
        /// <param name="other">The <see cref="T:System.Object"></see> to compare with the current <see cref="T:System.Object"></see>.</param>
        /// <returns>
        /// true if the specified <see cref="T:System.Object"></see> is equal to the current <see cref="T:System.Object"></see>; otherwise, false.
        /// </returns>
        public bool Equals(MailHeaderCollection other)
        {
            // Follows the same rule as CompareTo: equal only with the same count and items that
            // are equal position by position. A null argument is never equal.
            if (null != other)
            {
                if (Object.ReferenceEquals(this, other))
                {
                    return true;
                }

                if (this.Count == other.Count)
                {
                    for (int index = 0, end = this.Count; index != end; index++)
                    {
                        if (false == this[index].Equals(other[index]))
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
