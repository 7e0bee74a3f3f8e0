/*
 * Index-based list contract over stringIMessageInfoEntry items that shares its base collection
 * with the keyed dictionary contract; its members follow IList with entries replacing object.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    public interface IstringIMessageInfoList : PellaLor.Enterprise.Collections.Specialized.IstringIMessageInfoCollection
    {
        bool IsFixedSize
        {
            get;
        }

        bool IsReadOnly
        {
            get;
        }


        /// <summary>
        /// Looks up by int position; the dictionary contract's indexer looks up by string key and
        /// returns an IMessageInfo.
        /// </summary>
        PellaLor.Enterprise.Collections.Specialized.stringIMessageInfoEntry this[int index]
        {
            get;
            set;
        }

        int Add(PellaLor.Enterprise.Collections.Specialized.stringIMessageInfoEntry entry);

        void Clear();

        bool Contains(PellaLor.Enterprise.Collections.Specialized.stringIMessageInfoEntry entry);

        int IndexOf(PellaLor.Enterprise.Collections.Specialized.stringIMessageInfoEntry entry);

        void Insert(int index, PellaLor.Enterprise.Collections.Specialized.stringIMessageInfoEntry entry);

        void Remove(PellaLor.Enterprise.Collections.Specialized.stringIMessageInfoEntry entry);

        void RemoveAt(int index);

    }
}
