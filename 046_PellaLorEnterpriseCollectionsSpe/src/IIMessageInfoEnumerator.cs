/*
 * Typed cursor over IMessageInfo items, IEnumerator-shaped but not an IEnumerator.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    public interface IIMessageInfoEnumerator
    {
        PellaLor.Enterprise.IMessageInfo Current
        {
            get;
        }

        bool MoveNext();

        void Reset();

    }
}
