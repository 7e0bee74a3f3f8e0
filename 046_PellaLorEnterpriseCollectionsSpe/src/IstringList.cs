/*
 * Indexed string list contract; because its base inherits ICollection and IEnumerable, an
 * implementer must also provide those untyped members alongside these IList-shaped typed ones.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    public interface IstringList : PellaLor.Enterprise.Collections.Specialized.IstringCollection
    {
        bool IsFixedSize
        {
            get;
        }

        bool IsReadOnly
        {
            get;
        }


        string this[int index]
        {
            get;
            set;
        }

        int Add(string value);

        void Clear();

        bool Contains(string value);

        int IndexOf(string value);

        void Insert(int index, string value);

        void Remove(string value);

        void RemoveAt(int index);


    }
}
