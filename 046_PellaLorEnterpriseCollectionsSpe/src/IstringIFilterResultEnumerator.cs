/*
 * Cursor over stringIFilterResultEntry items that also exposes a string Key and an IFilterResult
 * Value, shaped like IDictionaryEnumerator without inheriting it.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    using PellaLor.Enterprise.Filters;
    
    public interface IstringIFilterResultEnumerator
    {
        PellaLor.Enterprise.Collections.Specialized.stringIFilterResultEntry Current
        {
            get;
        }

        /// <summary>
        /// Declared with the same type as Current.
        /// </summary>
        PellaLor.Enterprise.Collections.Specialized.stringIFilterResultEntry Entry
        {
            get;
        }

        string Key
        {
            get;
        }

        PellaLor.Enterprise.Filters.IFilterResult Value
        {
            get;
        }

        bool MoveNext();

        void Reset();
    }
}
