/*
 * Extends the IFilterResult collection contract with indexed, growable list operations that mirror
 * System.Collections.IList member for member, but with IFilterResult in place of object so callers
 * get compile-time typing.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    using PellaLor.Enterprise.Filters;

    
    public interface IIFilterResultList : PellaLor.Enterprise.Collections.Specialized.IIFilterResultCollection
    {
        bool IsFixedSize
        {
            get;
        }

        bool IsReadOnly
        {
            get;
        }


        PellaLor.Enterprise.Filters.IFilterResult this[int index]
        {
            get;
            set;
        }

        /// <summary>
        /// Returns an int like IList.Add, where that value is the new item's index.
        /// </summary>
        int Add(PellaLor.Enterprise.Filters.IFilterResult value);

        void Clear();

        bool Contains(PellaLor.Enterprise.Filters.IFilterResult value);

        int IndexOf(PellaLor.Enterprise.Filters.IFilterResult value);

        void Insert(int index, PellaLor.Enterprise.Filters.IFilterResult value);

        void Remove(PellaLor.Enterprise.Filters.IFilterResult value);

        void RemoveAt(int index);
    }
}
