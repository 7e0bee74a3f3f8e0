/*
 * Maps string keys to IMessageInfo values over the entry collection, with Keys typed as
 * IstringCollection and Values as IIMessageInfoCollection instead of plain ICollection.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    public interface IstringIMessageInfoDictionary : PellaLor.Enterprise.Collections.Specialized.IstringIMessageInfoCollection
    {
        bool IsFixedSize
        {
            get;
        }

        bool IsReadOnly
        {
            get;
        }


        PellaLor.Enterprise.IMessageInfo this[string key]
        {
            get;
            set;
        }

        PellaLor.Enterprise.Collections.Specialized.IstringCollection Keys
        {
            get;
        }

        PellaLor.Enterprise.Collections.Specialized.IIMessageInfoCollection Values
        {
            get;
        }

        /// <summary>
        /// Add returns nothing, unlike the list contracts' Add methods, which return an int.
        /// </summary>
        void Add(string key, PellaLor.Enterprise.IMessageInfo value);

        void Clear();

        bool Contains(string key);

        void Remove(string key);
    }
}
