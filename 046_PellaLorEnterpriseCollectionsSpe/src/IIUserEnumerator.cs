/*
 * Typed cursor over IUser items, IEnumerator-shaped without being an IEnumerator.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    public interface IIUserEnumerator
    {
        PellaLor.Enterprise.UserDirectory.IUser Current
        {
            get;
        }

        bool MoveNext();

        void Reset();

    }
}
