/*
 * Typed cursor over IFilterResult items, shaped like IEnumerator without inheriting it, so Current
 * needs no cast.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    using PellaLor.Enterprise.Filters;
    
    public interface IIFilterResultEnumerator
    {
        PellaLor.Enterprise.Filters.IFilterResult Current
        {
            get;
        }

        bool MoveNext();

        void Reset();
    }
}
