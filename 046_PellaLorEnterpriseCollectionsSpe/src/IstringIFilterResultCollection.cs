/*
 * Collection contract whose items are stringIFilterResultEntry values, the element type shared by
 * the string-keyed IFilterResult dictionary, list and enumerator contracts.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    using PellaLor.Enterprise.Filters;
    
    public interface IstringIFilterResultCollection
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

        void CopyTo(PellaLor.Enterprise.Collections.Specialized.stringIFilterResultEntry[] array, int arrayIndex);

        IstringIFilterResultEnumerator GetEnumerator();

    }
}
