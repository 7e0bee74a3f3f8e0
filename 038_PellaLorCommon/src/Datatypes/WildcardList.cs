using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// A list of names (domains) in which an entry may hold the wildcards '*' (any run of
    /// characters) and '?' (one character); "*" alone stands for every name. Names are compared
    /// without regard to case.
    /// </summary>
    [Serializable]
    public class WildcardList : List<string>
    {
        #region Constructors

        public WildcardList()
        {
        }

        public WildcardList(int capacity)
            : base(capacity)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Tells whether an entry holds a wildcard.
        /// </summary>
        /// <param name="value">The entry.</param>
        /// <returns>True if the entry holds '*' or '?'.</returns>
        public static bool HasWildCard(string value)
        {
            return value != null && value.IndexOfAny(new char[] { '*', '?' }) != -1;
        }

        /// <summary>
        /// A copy of the list (the entries are strings, so the copy shares none of the list's state).
        /// </summary>
        public WildcardList Clone()
        {
            WildcardList clone = new WildcardList(Count);
            clone.AddRange(this);
            return clone;
        }

        /// <summary>
        /// Tells whether an entry of the list matches the name, wildcards included.
        /// </summary>
        /// <param name="value">The name.</param>
        /// <returns>True if an entry matches the name.</returns>
        public new bool Contains(string value)
        {
            return Contains(value, true);
        }

        /// <summary>
        /// Tells whether an entry of the list matches the name.
        /// </summary>
        /// <param name="value">The name.</param>
        /// <param name="useWildcards">True to let the wildcards of the entries match; false to
        /// find only an entry that is the name itself.</param>
        /// <returns>True if an entry matches the name.</returns>
        public bool Contains(string value, bool useWildcards)
        {
            return IndexOf(value, useWildcards) != -1;
        }

        /// <summary>
        /// Finds the first entry of the list that matches the name.
        /// </summary>
        /// <param name="value">The name.</param>
        /// <param name="useWildcards">True to let the wildcards of the entries match; false to
        /// find only an entry that is the name itself.</param>
        /// <returns>The index of the entry, or -1 if none matches the name.</returns>
        public int IndexOf(string value, bool useWildcards)
        {
            if (value == null)
                return -1;

            for (int index = 0; index != Count; index++)
            {
                string entry = this[index];
                if (entry == null)
                    continue;

                if (string.Equals(entry, value, StringComparison.OrdinalIgnoreCase))
                    return index;

                if (useWildcards && HasWildCard(entry)
                    && Regex.IsMatch(value, "^" + Regex.Escape(entry).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
                    return index;
            }
            return -1;
        }

        /// <summary>
        /// Orders two lists entry by entry (ordinal, so letter case counts), a list that is the start of the other
        /// first: the domains column of the Mail Gateway's connector grid sorts by it.
        /// </summary>
        /// <param name="other">The other list; null comes first.</param>
        /// <returns>Less than zero, zero or more than zero as this list comes before, with or after the other.</returns>
        public int CompareTo(WildcardList other)
        {
            if (other == null)
                return 1;

            for (int index = 0, count = Math.Min(Count, other.Count); index != count; index++)
            {
                int result = string.CompareOrdinal(this[index], other[index]);
                if (result != 0)
                    return result;
            }
            return Count.CompareTo(other.Count);
        }

        #endregion
    }
}
