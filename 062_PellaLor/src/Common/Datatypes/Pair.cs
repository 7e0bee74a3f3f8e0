/*
 * Holds two values of any types with field-wise equality, and a hash that mixes both values unless
 * a delegate given at construction computes it instead. As an IEqualityComparer over IPair, it
 * hands work to the pairs' own Equals and GetHashCode. Both values go through the fast serializer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// Two-value tuple that can also act as its own equality comparer; an optional
    /// delegate replaces the default hash.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public sealed class Pair<F, S> : IO.Serialization.FastSerializableObject, IEqualityComparer<IPair<F, S>>, IPair<F, S>
    {
        F _first;
        S _second;
        /// <summary>
        /// Not serialized, so a pair read back through DeserializeObjectData uses the default hash.
        /// </summary>
        readonly Func<Pair<F, S>, int> _hashCodeFunc;

        internal Pair() { }
        /// <summary>
        /// Only the first value is known yet; Second stays at its default until it is set.
        /// </summary>
        public Pair(F first) : this(first, default(S)) { }
        public Pair(F first, S second, Func<Pair<F, S>, int> hashCodeFunc = null)
        {
            _first = first;
            _second = second;
            _hashCodeFunc = hashCodeFunc;
        }

        private Pair(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }

        #region Overrides
        /// <summary>
        /// First is written before Second, and DeserializeObjectData reads them in that same order,
        /// so the two methods must change together.
        /// </summary>
        public override void SerializeObjectData(IO.Serialization.SerializationWriter writer)
        {
            writer.WriteObject(_first);
            writer.WriteObject(_second);
        }
        public override void DeserializeObjectData(IO.Serialization.SerializationReader reader)
        {
            _first = (F)reader.ReadObject();
            _second = (S)reader.ReadObject();
        }
        #endregion Overrides

        /// <summary>
        /// Settable through IPair as well; a pair must not change while it is a dictionary key.
        /// </summary>
        public F First
        {
            get { return _first; }
            set { _first = value; }
        }

        public S Second
        {
            get { return _second; }
            set { _second = value; }
        }

        /// <summary>
        /// Gives false if either argument is null, even when both are; otherwise the first pair's
        /// own Equals decides.
        /// </summary>
        public bool Equals(IPair<F, S> x, IPair<F, S> y)
        {
            if (ReferenceEquals(null, x) || ReferenceEquals(null, y))
                return false;
            if (ReferenceEquals(x, y)) return true;
            return x.Equals(y);
        }
        public bool Equals(Pair<F, S> other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Compares through object.Equals, so value types are boxed and two nulls count as
            // equal.
            return Equals(other._first, _first) && Equals(other._second, _second);
        }
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            var type = obj.GetType();
            if (type != typeof(Pair<F, S>) && type != typeof(IPair<F, S>)) return false;
            return Equals(obj as Pair<F, S>);
        }
        public override int GetHashCode()
        {
            // Without a delegate, the first value's hash is multiplied by 397 and XORed with the
            // second's, with null counting as 0. For hashes 1 and 2 this gives 397 ^ 2 = 399. Both
            // values are settable, so changing either one changes the hash.
            return _hashCodeFunc == null
                       ? (_first == null ? 0 : _first.GetHashCode())*397 ^ (_second == null ? 0 : _second.GetHashCode())
                       : _hashCodeFunc(this);
        }
        public int GetHashCode(IPair<F, S> obj)
        {
            return obj.GetHashCode();
        }
    }
}
