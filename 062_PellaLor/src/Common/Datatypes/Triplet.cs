using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// Three values held together. Serializable, so arrays of triplets can be handed over the
    /// administration IPC; equality and the hash compare all three values.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public sealed class Triplet<F, S, T>
    {
        F _first;
        S _second;
        T _third;

        public Triplet(F first, S second, T third)
        {
            _first = first;
            _second = second;
            _third = third;
        }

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

        public T Third
        {
            get { return _third; }
            set { _third = value; }
        }

        public bool Equals(Triplet<F, S, T> other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return EqualityComparer<F>.Default.Equals(_first, other._first)
                   && EqualityComparer<S>.Default.Equals(_second, other._second)
                   && EqualityComparer<T>.Default.Equals(_third, other._third);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Triplet<F, S, T>);
        }

        public override int GetHashCode()
        {
            // Same prime mixing as Pair, so swapped values give different hashes.
            unchecked
            {
                int hash = EqualityComparer<F>.Default.GetHashCode(_first);
                hash = (hash * 397) ^ EqualityComparer<S>.Default.GetHashCode(_second);
                return (hash * 397) ^ EqualityComparer<T>.Default.GetHashCode(_third);
            }
        }
    }
}
