/*
 * Typed collection contract over IUser items from the user directory namespace, shaped like
 * ICollection but not inheriting it.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    public interface IIUserCollection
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

        void CopyTo(PellaLor.Enterprise.UserDirectory.IUser[] array, int arrayIndex);

        IIUserEnumerator GetEnumerator();
    }
}
