namespace PellaLor.Enterprise.Collections.Specialized
{
    /// <summary>
    /// Typed list contract for IMessageInfo items, mirroring IList members.
    /// </summary>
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

        PellaLor.Enterprise.Collections.IMessageInfo this[int index]
        {
            get;
            set;
        }

        int Add(PellaLor.Enterprise.Collections.IMessageInfo value);

        void Clear();

        bool Contains(PellaLor.Enterprise.Collections.IMessageInfo value);

        int IndexOf(PellaLor.Enterprise.Collections.IMessageInfo value);

        void Insert(int index, PellaLor.Enterprise.Collections.IMessageInfo value);

        void Remove(PellaLor.Enterprise.Collections.IMessageInfo value);

        void RemoveAt(int index);

    }
}
