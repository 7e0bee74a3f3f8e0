/*
 * Collection contract over stringIUserEntry items, on which both the string-keyed IUser dictionary
 * and the list contracts are built.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    public interface IstringIUserCollection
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

        void CopyTo(PellaLor.Enterprise.Collections.Specialized.stringIUserEntry[] array, int arrayIndex);

        IstringIUserEnumerator GetEnumerator();
    }
}
