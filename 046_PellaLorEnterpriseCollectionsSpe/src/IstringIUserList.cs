/*
 * List contract over stringIUserEntry items with IList's member set typed to the entry, extending
 * the same collection base as the keyed IUser dictionary contract.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    using PellaLor.Enterprise.UserDirectory;
    using PellaLor.Enterprise.Collections;

    
    public interface IstringIUserList : PellaLor.Enterprise.Collections.Specialized.IstringIUserCollection
    {
        bool IsFixedSize
        {
            get;
        }

        bool IsReadOnly
        {
            get;
        }


        PellaLor.Enterprise.Collections.Specialized.stringIUserEntry this[int index]
        {
            get;
            set;
        }

        /// <summary>
        /// Takes a whole entry and returns an int, whereas the dictionary contract's Add takes a
        /// key and an IUser separately and returns nothing.
        /// </summary>
        int Add(PellaLor.Enterprise.Collections.Specialized.stringIUserEntry entry);

        void Clear();

        bool Contains(PellaLor.Enterprise.Collections.Specialized.stringIUserEntry entry);

        int IndexOf(PellaLor.Enterprise.Collections.Specialized.stringIUserEntry entry);

        void Insert(int index, PellaLor.Enterprise.Collections.Specialized.stringIUserEntry entry);

        void Remove(PellaLor.Enterprise.Collections.Specialized.stringIUserEntry entry);

        void RemoveAt(int index);
    }
}
