/*
 * Typed collection contract for IFilterResult items, shaped like System.Collections.ICollection
 * but not inheriting it; enumeration goes through the typed IIFilterResultEnumerator.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    using PellaLor.Enterprise.Filters;
    
    public interface IIFilterResultCollection
    {
        int Count
        {
            get;
        }

        bool IsSynchronized
        {
            get;
        }

        object SyncRoot
        {
            get;
        }

        void CopyTo(PellaLor.Enterprise.Filters.IFilterResult[] array, int arrayIndex);

        IIFilterResultEnumerator GetEnumerator();
    }
}
