/*
 * Collection contract over stringIMessageInfoEntry items, the shared base of the string-keyed
 * IMessageInfo dictionary and list contracts.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    public interface IstringIMessageInfoCollection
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

        void CopyTo(PellaLor.Enterprise.Collections.Specialized.stringIMessageInfoEntry[] array, int arrayIndex);

        IstringIMessageInfoEnumerator GetEnumerator();
    }
}
