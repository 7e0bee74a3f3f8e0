using System;
using System.Collections;
using PellaLor.Enterprise.Filters;

namespace PellaLor.Enterprise.Collections.Specialized
{

	/// <summary>
	/// Represents a key/value pair.
	/// </summary>
	[Serializable]
	public struct stringIFilterResultEntry
	{

		private string _key;
		private IFilterResult _value;

		/// <summary>
		/// Initializes a new instance of the stringIFilterResultEntry struct
		/// with the specified key and value.
		/// </summary>
		/// <param name="key">The object defined in each key/value pair.</param>
		/// <param name="value">The definition associated with key.</param>
		public stringIFilterResultEntry(string key, IFilterResult value)
		{
			// A null key is rejected here, but a default instance of the struct still has a null
			// key.
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}

			this._key = key;
			this._value = value;
		}

		/// <summary>
		/// The object defined in each key/value pair.
		/// </summary>
		public string Key
		{
			get { return this._key; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				this._key = value;
			}
		}

		/// <summary>
		/// The definition associated with key.
		/// </summary>
		public IFilterResult Value
		{
			get { return this._value; }
			set { this._value = value; }
		}

		/// <summary>
		/// Determines whether two instances of stringIFilterResultEntry are equal.
		/// </summary>
		/// <param name="obj">
		/// An instance of stringIFilterResultEntry to compare with this instance.
		/// </param>
		/// <returns>
		/// <see langword="true"/> if object obj is a stringIFilterResultEntry 
		/// and its Key and Value properties are equal to the Key and Value
		/// properties of this instance, respectively; otherwise, 
		/// <see langword="false"/>.
		/// </returns>
		public override bool Equals(Object obj)
		{
			if (obj == null)
			{
				return false;
			}

			// Anything that is not this struct, including a boxed DictionaryEntry, is unequal even
			// when it holds the same key and value.
			if (!(obj is stringIFilterResultEntry))
			{
				return false;
			}

			return Equals((stringIFilterResultEntry)obj);
		}

		/// <summary>
		/// Determines whether two instances of stringIFilterResultEntry are equal.
		/// </summary>
		/// <param name="pair">
		/// An instance of stringIFilterResultEntry to compare with this instance.
		/// </param>
		/// <returns>
		/// <see langword="true"/> if the Key and Value properties of pair
		/// are equal to the Key and Value properties of this instance, 
		/// respectively; otherwise, <see langword="false"/>.
		/// </returns>
		public Boolean Equals(stringIFilterResultEntry pair)
		{
			// The static String.Equals is used so that a null Key, possible after
			// FromDictionaryEntry or default construction, compares without throwing.
			if (!String.Equals(this.Key, pair.Key))
			{
				return false;
			}

			// A null Value cannot have Equals called on it. Two null values count as equal, and a
			// null value never equals a non-null one.
			if (this.Value == null)
			{
				return (pair.Value == null);
			}

			// Value equality is whatever the IFilterResult implementation defines, which is
			// reference equality unless that type overrides Equals.
			return this.Value.Equals(pair.Value);
		}

		/// <summary>
		/// Determines whether two instances of stringIFilterResultEntry are equal.
		/// </summary>
		/// <param name="lhs">
		/// The stringIFilterResultEntry to the left of the equality operator.
		/// </param>
		/// <param name="rhs">
		/// The stringIFilterResultEntry to the right of the equality operator.
		/// </param>
		/// <returns>
		/// <see langword="true"/> if the key and value of lhs
		/// are equal to the key and value of rhs, 
		/// respectively; otherwise, <see langword="false"/>.
		/// </returns>
		public static Boolean Equals(stringIFilterResultEntry lhs, stringIFilterResultEntry rhs)
		{
			return lhs.Equals(rhs);
		}

		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// <see cref="GetHashCode()"/> is suitable for use in hashing algorithms 
		/// and data structures like a hash table.
		/// </summary>
		/// <returns>A hash code for the current
		/// <see cref="stringIFilterResultEntry"/>.</returns>
		public override int GetHashCode()
		{
			// A null Key or Value adds nothing to the hash. For example, a pair with both null
			// hashes to 0. This stays consistent with Equals only while the IFilterResult type's
			// Equals and GetHashCode agree with each other.
			int hashcode = 0;
			if (Key != null)
			{
				hashcode = Key.GetHashCode();
			}
			if (Value != null)
			{
				hashcode ^= Value.GetHashCode();
			}
			return hashcode;
		}

		/// <summary>
		/// Creates a stringIFilterResultEntry from a
		/// <see cref="DictionaryEntry"/>.
		/// </summary>
		/// <param name="entry">The dictionary entry to convert.</param>
		/// <returns>
		/// A stringIFilterResultEntry with the key and value of entry.
		/// </returns>
		public static stringIFilterResultEntry FromDictionaryEntry(DictionaryEntry entry)
		{
			// The parameterless struct constructor skips the null check on the key, so a pair
			// built here keeps a null Key whenever entry.Key is null. Equals and GetHashCode both
			// accept a null Key for that reason.
			stringIFilterResultEntry pair = new stringIFilterResultEntry();

			if (entry.Key != null)
			{
				// Throws InvalidCastException if the key is not a string. The implicit conversion
				// from DictionaryEntry throws this too.
				pair.Key = (String)entry.Key;
			}

			if (entry.Value != null)
			{
				// Throws InvalidCastException if the value does not implement IFilterResult.
				pair.Value = (IFilterResult)entry.Value;
			}

			return pair;
		}

		/// <summary>
		/// Creates a <see cref="DictionaryEntry"/> from a
		/// stringIFilterResultEntry.
		/// </summary>
		/// <param name="pair">The stringIFilterResultEntry to convert.</param>
		/// <returns>
		/// A dictionary entry with the key and value of pair.
		/// </returns>
		public static DictionaryEntry ToDictionaryEntry(stringIFilterResultEntry pair)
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
		/// Determines whether two instances of stringIFilterResultEntry are equal.
		/// </summary>
		/// <param name="lhs">
		/// The stringIFilterResultEntry to the left of the equality operator.
		/// </param>
		/// <param name="rhs">
		/// The stringIFilterResultEntry to the right of the equality operator.
		/// </param>
		/// <returns><see langword="true"/> if lhs and rhs are equal;
		/// otherwise, <see langword="false"/>.</returns>
		public static Boolean operator ==(stringIFilterResultEntry lhs,
			stringIFilterResultEntry rhs)
		{
			return lhs.Equals(rhs);
		}

		/// <summary>
		/// Determines whether two instances of stringIFilterResultEntry differ.
		/// </summary>
		/// <param name="lhs">
		/// The stringIFilterResultEntry to the left of the inequality operator.
		/// </param>
		/// <param name="rhs">
		/// The stringIFilterResultEntry to the right of the inequality operator.
		/// </param>
		/// <returns><see langword="true"/> if lhs and rhs are not equal;
		/// otherwise, <see langword="false"/>.</returns>
		public static Boolean operator !=(stringIFilterResultEntry lhs,
			stringIFilterResultEntry rhs)
		{
			return (!lhs.Equals(rhs));
		}


		public static implicit operator stringIFilterResultEntry(DictionaryEntry entry)
		{
			return FromDictionaryEntry(entry);
		}

		public static implicit operator DictionaryEntry(stringIFilterResultEntry pair)
		{
			return ToDictionaryEntry(pair);
		}
	}
}
