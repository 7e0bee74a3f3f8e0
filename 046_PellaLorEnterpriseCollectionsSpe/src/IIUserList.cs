/*
 * Layers IList-shaped operations, with IUser in place of object, over the IUser collection
 * contract, so count, synchronization and enumeration come from the base.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    public interface IIUserList : PellaLor.Enterprise.Collections.Specialized.IIUserCollection
    {
        bool IsFixedSize
        {
            get;
        }

        bool IsReadOnly
        {
            get;
        }

        PellaLor.Enterprise.UserDirectory.IUser this[int index]
        {
            get;
            set;
        }

        int Add(PellaLor.Enterprise.UserDirectory.IUser value);

        void Clear();

        bool Contains(PellaLor.Enterprise.UserDirectory.IUser value);

        int IndexOf(PellaLor.Enterprise.UserDirectory.IUser value);

        void Insert(int index, PellaLor.Enterprise.UserDirectory.IUser value);

        void Remove(PellaLor.Enterprise.UserDirectory.IUser value);

        /// <summary>
        /// RemoveAt works by position, while Remove takes the IUser itself.
        /// </summary>
        void RemoveAt(int index);

    }
}
