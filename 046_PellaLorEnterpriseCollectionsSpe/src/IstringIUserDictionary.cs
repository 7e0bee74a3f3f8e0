/*
 * Maps string keys to IUser values atop the stringIUserEntry collection, returning keys as
 * IstringCollection and values as IIUserCollection rather than untyped collections.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    public interface IstringIUserDictionary : PellaLor.Enterprise.Collections.Specialized.IstringIUserCollection
    {
        bool IsFixedSize
        {
            get;
        }

        bool IsReadOnly
        {
            get;
        }


        /// <summary>
        /// The key type here is string, while the list contract indexes stringIUserEntry items by
        /// int.
        /// </summary>
        PellaLor.Enterprise.UserDirectory.IUser this[string key]
        {
            get;
            set;
        }

        PellaLor.Enterprise.Collections.Specialized.IstringCollection Keys
        {
            get;
        }

        PellaLor.Enterprise.Collections.Specialized.IIUserCollection Values
        {
            get;
        }

        void Add(string key, PellaLor.Enterprise.UserDirectory.IUser value);

        void Clear();

        bool Contains(string key);

        void Remove(string key);
    }
}
