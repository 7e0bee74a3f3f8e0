/*
 * Pairs a string key with an IMessageInfo value as a serializable struct that has value equality
 * and converts both ways with the non-generic DictionaryEntry. The constructor and the Key setter
 * reject a null key. A default instance still has a null key, so equality and hashing handle a
 * null key as well. The implicit operators delegate to FromDictionaryEntry and ToDictionaryEntry,
 * so an entry and a DictionaryEntry can be assigned to each other directly.
 */
using System;
namespace PellaLor.Enterprise.Collections.Specialized
{
	[Serializable()]
	public struct stringIMessageInfoEntry
	{
          private string _key;
          private IMessageInfo _value;
          public stringIMessageInfoEntry(string key, IMessageInfo value)
          {
                  // Casting to object makes this a plain reference test for null.
                  if (((object)key) == null)
                  {
                          throw new System.ArgumentNullException("key");
                  }
                  this._key = key;
                  this._value = value;
          }
          public string Key
          {
                  get
                  {
                          return this._key;
                  }
                  set
                  {
                          if (((object)value) == null)
                          {
                                  throw new System.ArgumentNullException("value");
                          }
                          this._key = value;
                  }
          }
          public IMessageInfo Value
          {
                  get
                  {
                          return this._value;
                  }
                  set
                  {
                          this._value = value;
                  }
          }
          public override bool Equals(object obj)
          {
                  if (obj == null)
                  {
                          return false;
                  }
                  if (!(obj is stringIMessageInfoEntry))
                  {
                          return false;
                  }
                  return this.Equals((stringIMessageInfoEntry) obj);
          }
          public bool Equals(stringIMessageInfoEntry pair)
          {
                  // The static string.Equals accepts null on either side, so two default entries
                  // with null keys compare equal here. The comparison is ordinal and
                  // case-sensitive.
                  if (!string.Equals(this.Key, pair.Key))
                  {
                          return false;
                  }
                  // A null Value matches only another null Value. Otherwise the IMessageInfo's own
                  // Equals decides, so entry equality depends on how that type defines equality.
                  if (this.Value == null)
                  {
                          return pair.Value == null;
                  }
                  return this.Value.Equals(pair.Value);
          }
          public static bool Equals(stringIMessageInfoEntry lhs, stringIMessageInfoEntry rhs)
          {
                  return lhs.Equals(rhs);
          }
          public override int GetHashCode()
          {
                  // The key and value hashes are combined with XOR, and a null part adds 0, so a
                  // default entry hashes to 0.
                  int result = 0;
                  if (this.Key != null)
                  {
                          result = this.Key.GetHashCode();
                  }
                  if (this.Value != null)
                  {
                          result ^= this.Value.GetHashCode();
                  }
                  return result;
          }
          public static stringIMessageInfoEntry FromDictionaryEntry(System.Collections.DictionaryEntry entry)
          {
                  stringIMessageInfoEntry KeyValuePair;
                  // Starting from default means a null key or value in the source stays null
                  // instead of reaching the Key setter's null check. The casts throw
                  // InvalidCastException if the entry holds another type.
                  KeyValuePair = default(stringIMessageInfoEntry);
                  if (entry.Key != null)
                  {
                          KeyValuePair.Key = (string) entry.Key;
                  }
                  if (entry.Value != null)
                  {
                          KeyValuePair.Value = (IMessageInfo) entry.Value;
                  }
                  return KeyValuePair;
          }
          public static System.Collections.DictionaryEntry ToDictionaryEntry(stringIMessageInfoEntry pair)
          {
                  System.Collections.DictionaryEntry entry;
                  entry = default(System.Collections.DictionaryEntry);
                  // A null key is left as the DictionaryEntry default. The value is copied even
                  // when it is null.
                  if (pair.Key != null)
                  {
                          entry.Key = pair.Key;
                  }
                  entry.Value = pair.Value;
                  return entry;
          }
          public static bool operator ==(stringIMessageInfoEntry lhs, stringIMessageInfoEntry rhs)
          {
                  return lhs.Equals(rhs);
          }
          public static bool operator !=(stringIMessageInfoEntry lhs, stringIMessageInfoEntry rhs)
          {
                  return !lhs.Equals(rhs);
          }
          /// <summary>
          /// Although this conversion is implicit, it can still throw through the casts in
          /// FromDictionaryEntry.
          /// </summary>
          public static implicit operator stringIMessageInfoEntry(System.Collections.DictionaryEntry entry)
          {
                  return stringIMessageInfoEntry.FromDictionaryEntry(entry);
          }
          public static implicit operator System.Collections.DictionaryEntry(stringIMessageInfoEntry pair)
          {
                  return stringIMessageInfoEntry.ToDictionaryEntry(pair);
          }
	}
}
