/*
 * Typed collection contract for IMessageInfo items, shaped like ICollection without inheriting it;
 * because the typed enumerator has Current and MoveNext, foreach still works over it by pattern.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    public interface IIMessageInfoCollection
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

        void CopyTo(PellaLor.Enterprise.IMessageInfo[] array, int arrayIndex);

        IIMessageInfoEnumerator GetEnumerator();
    }
}
