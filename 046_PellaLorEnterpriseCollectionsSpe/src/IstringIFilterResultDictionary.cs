/*
 * Keyed contract mapping string keys to IFilterResult values on top of the entry collection; it
 * resembles IDictionary but exposes keys and values as typed string and IFilterResult collections.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    using PellaLor.Enterprise.Filters;

    
    public interface IstringIFilterResultDictionary : PellaLor.Enterprise.Collections.Specialized.IstringIFilterResultCollection
    {
        bool IsFixedSize
        {
            get;
        }

        bool IsReadOnly
        {
            get;
        }


        PellaLor.Enterprise.Filters.IFilterResult this[string key]
        {
            get;
            set;
        }

        PellaLor.Enterprise.Collections.Specialized.IstringCollection Keys
        {
            get;
        }

        PellaLor.Enterprise.Collections.Specialized.IIFilterResultCollection Values
        {
            get;
        }

        void Add(string key, PellaLor.Enterprise.Filters.IFilterResult value);

        void Clear();

        /// <summary>
        /// Contains takes a key, not a value or an entry.
        /// </summary>
        bool Contains(string key);

        void Remove(string key);
    }
}
