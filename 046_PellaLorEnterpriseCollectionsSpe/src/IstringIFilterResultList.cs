/*
 * Positional list contract over stringIFilterResultEntry items that shares its base collection
 * with the keyed dictionary contract; it mirrors IList with entries in place of object.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    using PellaLor.Enterprise.Filters;

    
    public interface IstringIFilterResultList : PellaLor.Enterprise.Collections.Specialized.IstringIFilterResultCollection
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
        /// Indexed by int position, whereas the dictionary contract's indexer takes a string key
        /// and yields an IFilterResult.
        /// </summary>
        PellaLor.Enterprise.Collections.Specialized.stringIFilterResultEntry this[int index]
        {
            get;
            set;
        }

        int Add(PellaLor.Enterprise.Collections.Specialized.stringIFilterResultEntry entry);

        void Clear();

        bool Contains(PellaLor.Enterprise.Collections.Specialized.stringIFilterResultEntry entry);

        int IndexOf(PellaLor.Enterprise.Collections.Specialized.stringIFilterResultEntry entry);

        void Insert(int index, PellaLor.Enterprise.Collections.Specialized.stringIFilterResultEntry entry);

        void Remove(PellaLor.Enterprise.Collections.Specialized.stringIFilterResultEntry entry);

        void RemoveAt(int index);
    }
}
