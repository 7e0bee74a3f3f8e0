/*
 * Cursor over stringIMessageInfoEntry items that also surfaces a string Key and an IMessageInfo
 * Value separately, in the manner of IDictionaryEnumerator.
 */
namespace PellaLor.Enterprise.Collections.Specialized
{
    public interface IstringIMessageInfoEnumerator
    {
        PellaLor.Enterprise.Collections.Specialized.stringIMessageInfoEntry Current
        {
            get;
        }

        /// <summary>
        /// Same type as Current.
        /// </summary>
        PellaLor.Enterprise.Collections.Specialized.stringIMessageInfoEntry Entry
        {
            get;
        }

        string Key
        {
            get;
        }

        PellaLor.Enterprise.IMessageInfo Value
        {
            get;
        }

        bool MoveNext();

        void Reset();

    }
}
