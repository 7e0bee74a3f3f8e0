/*
 * Base for class-based enums that pair a value with a description. ToString gives the description,
 * while Equals, == and the hash code use the value alone, so two instances with the same value but
 * different descriptions are equal. Serialization stores only the value, under "v".
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace PellaLor.Common
{
	/// <summary>
	/// To simulate a legacy-style enum-type in a class-based style framework
	/// </summary>
	[ComVisible(false)]
    [Serializable()]
	public abstract class ExEnum<T> : ISerializable
	{
		protected readonly T _value;
		public readonly string Description;

		protected ExEnum(T value, string description)
		{
			this._value = value;
			this.Description = description;
		}

        
        protected ExEnum(SerializationInfo info, StreamingContext context)
        {
            // Description is not restored here, so a deserialized instance keeps it null and
            // ToString returns null.
            _value = (T)info.GetValue("v", typeof(T));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("v", _value);
        }

		public T Value
		{
			get
			{
				return _value;
			}
		}

		#region Overridden basic functions
		public override string ToString()
		{
			return Description;
		}

		public override bool Equals(object obj)
		{
			ExEnum<T> value = obj as ExEnum<T>;
			if ( value == (ExEnum<T>)null )
				return false;

			return value == this;
		}

		public override int GetHashCode()
		{
			return this.Value.GetHashCode();
		}

		#endregion

		#region standard functions for comparing values
		public static bool operator == (ExEnum<T> a, ExEnum<T> b)
		{
			// Checking reference equality first also makes two nulls equal.
			if ( ReferenceEquals(a,b) )
				return true;

			if ( ((object)a == null ) || ((object)b == null ) )
				return false;

			return a.Value.Equals(b.Value);
		}

		public static bool operator != (ExEnum<T> a, ExEnum<T> b)
		{
			return !(a == b);
		}
		#endregion
	}
}
