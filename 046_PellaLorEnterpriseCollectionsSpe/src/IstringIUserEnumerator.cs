/*
 * Cursor over stringIUserEntry items that also exposes a string Key and an IUser Value, shaped
 * like IDictionaryEnumerator without inheriting it.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    public interface IstringIUserEnumerator
    {
        PellaLor.Enterprise.Collections.Specialized.stringIUserEntry Current
        {
            get;
        }

        /// <summary>
        /// Has the same type as Current.
        /// </summary>
        PellaLor.Enterprise.Collections.Specialized.stringIUserEntry Entry
        {
            get;
        }

        string Key
        {
            get;
        }

        PellaLor.Enterprise.UserDirectory.IUser Value
        {
            get;
        }

        bool MoveNext();

        void Reset();
    }
}
