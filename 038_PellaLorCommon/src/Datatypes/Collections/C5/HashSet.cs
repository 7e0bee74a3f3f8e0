using System;
using System.Collections.Generic;

namespace PellaLor.Common.Datatypes.Collections.C5
{
    /// <summary>
    /// The hash set of the C5 collections, as the product carries them under its own namespace: a set of
    /// items with the C5 members its callers use (<see cref="AddAll"/>, <see cref="Clone"/>) over the
    /// framework's hash set.
    /// </summary>
    public class HashSet<T> : System.Collections.Generic.HashSet<T>, ICloneable
    {
        #region Constructors

        public HashSet()
        {
        }

        public HashSet(IEqualityComparer<T> comparer)
            : base(comparer)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds every item of the given items that the set does not hold yet.
        /// </summary>
        public void AddAll(IEnumerable<T> items)
        {
            UnionWith(items);
        }

        /// <summary>
        /// Gives a shallow copy of the set, with its comparer.
        /// </summary>
        public object Clone()
        {
            HashSet<T> clone = new HashSet<T>(Comparer);
            clone.UnionWith(this);
            return clone;
        }

        #endregion
    }
}
