/*
 * Typed cursor over string values, IEnumerator-shaped but not inheriting IEnumerator.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    using PellaLor.Enterprise.Filters;
    
    public interface IstringEnumerator
    {
        string Current
        {
            get;
        }

        bool MoveNext();

        void Reset();

    }
}
