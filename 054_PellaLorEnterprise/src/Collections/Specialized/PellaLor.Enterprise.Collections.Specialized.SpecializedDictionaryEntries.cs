/*
 * Pairs a string key with an IUser value so that entries from a non-generic dictionary can be
 * handled as typed pairs. The constructor and the Key setter reject a null key, but a default
 * instance still holds one. Equality compares the keys with string.Equals and then the values, and
 * the hash combines the same two parts. Implicit operators convert to and from DictionaryEntry in
 * both directions through the two static helpers.
 */
namespace PellaLor.Enterprise.Collections.Specialized {
    using System;
    using PellaLor.Enterprise.UserDirectory;
    
    /// <summary>
    /// declared structs to allow typesafe Dictionaries
    /// users should never need to interact with these declarations directly.
    /// </summary>
    [System.Serializable()]
    public struct stringIUserEntry {
        
        /// <summary>
        /// Null in a default-constructed instance, because new stringIUserEntry() skips the
        /// constructor's null check; Key can then return null.
        /// </summary>
        private string _key;
        
        private IUser _value;
        
        public stringIUserEntry(string key, IUser value) {
            if ((key == null)) {
                throw new System.ArgumentNullException("key");
            }
            _key = key;
            _value = value;
        }
        
        public string Key {
            get {
                return this._key;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("value");
                }
                this._key = value;
            }
        }
        
        public IUser Value {
            get {
                return this._value;
            }
            set {
                this._value = value;
            }
        }
        
        public override bool Equals(object obj) {
            if ((obj == null)) {
                return false;
            }
            if ((obj is stringIUserEntry) == false) {
                return false;
            }
            return this.Equals(((stringIUserEntry)(obj)));
        }
        
        public bool Equals(stringIUserEntry pair) {
            if ((string.Equals(this.Key, pair.Key) == false)) {
                return false;
            }
            // A null value on this side matches only a null value on the other; otherwise
            // IUser.Equals decides, and it may receive a null pair.Value.
            if ((this.Value == null)) {
                return (pair.Value == null);
            }
            return this.Value.Equals(pair.Value);
        }
        
        public static bool Equals(stringIUserEntry lhs, stringIUserEntry rhs) {
            return lhs.Equals(rhs);
        }
        
        public override int GetHashCode() {
            // Each null part adds nothing, so a pair with both parts null hashes to 0, and key "a"
            // with a null value hashes to "a".GetHashCode().
            int hashcode = 0;
            if ((this.Key != null)) {
                hashcode = this.Key.GetHashCode();
            }
            if ((this.Value != null)) {
                hashcode = (hashcode ^ this.Value.GetHashCode());
            }
            return hashcode;
        }
        
        public static stringIUserEntry FromDictionaryEntry(System.Collections.DictionaryEntry entry) {
            // Starting from the default instance lets a null entry key stay null instead of
            // reaching the setter, which would throw.
            stringIUserEntry temp = new stringIUserEntry();
            if ((entry.Key != null)) {
                // The cast throws InvalidCastException when the entry key is not a string, and so
                // does the implicit conversion below.
                temp.Key = ((string)(entry.Key));
            }
            if ((entry.Value != null)) {
                temp.Value = ((IUser)(entry.Value));
            }
            return temp;
        }
        
        public static System.Collections.DictionaryEntry ToDictionaryEntry(stringIUserEntry pair) {
            System.Collections.DictionaryEntry temp = new System.Collections.DictionaryEntry();
            if ((pair.Key != null)) {
                temp.Key = pair.Key;
            }
            temp.Value = pair.Value;
            return temp;
        }
        
        public static bool operator ==(stringIUserEntry lhs, stringIUserEntry rhs) {
            return lhs.Equals(rhs);
        }
        
        public static bool operator !=(stringIUserEntry lhs, stringIUserEntry rhs) {
            return (lhs.Equals(rhs) == false);
        }
        
        public static implicit operator stringIUserEntry(System.Collections.DictionaryEntry entry) {
            return FromDictionaryEntry(entry);
        }
        
        public static implicit operator System.Collections.DictionaryEntry(stringIUserEntry pair) {
            return ToDictionaryEntry(pair);
        }
    }
}
