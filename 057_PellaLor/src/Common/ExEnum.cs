/*
 * Base for enum-like classes whose members are instances holding a value and a description.
 * Equality, hashing and serialization all depend on the value alone.
 */
using System;
using System.Runtime.Serialization;

namespace PellaLor.Common
{
    [Serializable]
    public abstract class ExEnum<T> : ISerializable
    {

        protected readonly T _value;

        public readonly string Description;

        protected ExEnum(T value, string description)
        {
            _value = value;
            Description = description;
        }

        protected ExEnum(SerializationInfo info, StreamingContext context)
        {
            _value = (T)info.GetValue("v", typeof(T));
        }
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the value is written, under the key "v". Description is not serialized, and the
            // deserialization constructor does not set it.
            info.AddValue("v", _value);
        }
        public T Value { get { return _value; } }
        public override string ToString()
        {
            return Description;
        }
        public override bool Equals(object obj)
        {
            // Any ExEnum<T>, including one of a different subclass with the same T, compares equal
            // when the values match.
            ExEnum<T> exEnum = obj as ExEnum<T>;
            if (exEnum == null)
                return false;
            return (exEnum == this);
        }

        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }

        public static bool operator ==(ExEnum<T> a, ExEnum<T> b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if ((object)a == null || (object)b == null)
                return false;
            // Two distinct instances with equal values, such as one that ResolveType builds on the
            // fly, compare equal here.
            return a.Value.Equals(b.Value);
        }

        public static bool operator !=(ExEnum<T> a, ExEnum<T> b)
        {
            return !(a == b);
        }
    }
}
