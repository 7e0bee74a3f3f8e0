/*
 * Adds indexed, IList-shaped list operations on top of the IMessageInfo collection contract, using
 * IMessageInfo instead of object so no casts are needed.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    public interface IIMessageInfoList : PellaLor.Enterprise.Collections.Specialized.IIMessageInfoCollection
    {
        bool IsFixedSize
        {
            get;
        }

        bool IsReadOnly
        {
            get;
        }

        PellaLor.Enterprise.IMessageInfo this[int index]
        {
            get;
            set;
        }

        int Add(PellaLor.Enterprise.IMessageInfo value);

        void Clear();

        bool Contains(PellaLor.Enterprise.IMessageInfo value);

        int IndexOf(PellaLor.Enterprise.IMessageInfo value);

        /// <summary>
        /// Insert takes the position first and the item second, in the same order as IList.Insert.
        /// </summary>
        void Insert(int index, PellaLor.Enterprise.IMessageInfo value);

        void Remove(PellaLor.Enterprise.IMessageInfo value);

        void RemoveAt(int index);

    }
}
