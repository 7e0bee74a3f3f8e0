/*
 * Reports a parse result for one typed entry as JSON. The output holds "valid" true plus the
 * entries grouped by ExIPAddressEntryList, or only "valid" false when nothing was parsed.
 */
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Policy.Filter.IPAddress.Datatypes;
using PellaLor.Common.Web;

namespace PellaLor.Common.Web.Plugins.Filters.IPAddress.Web.JSON
{
    /// <summary>
    /// entry check result
    /// </summary>
    public sealed class IPAddressEntryValidationResultData : IJSONWritableObject
    {
        /// <summary>
        /// May be null; null and empty are treated the same, as an invalid entry.
        /// </summary>
        private readonly IExIPAddressEntry[] _entries;

        internal IPAddressEntryValidationResultData(IExIPAddressEntry[] entries)
        {
            _entries = entries;
        }

        #region IJSONWritableObject Member

        /// <summary>
        /// serialize to stream
        /// </summary>
        /// <param name="writer"></param>
        public void JsonSerialize(JsonWriter writer)
        {
            // Only a non-empty array counts as valid, and only then is the "entries" attribute
            // written.
            if (_entries != null && _entries.Length > 0)
                writer.Serialize(
                    JsonWriterExtensions.CreateAttributeSerializer(writer, "valid", true, ignoreEmpty: true),
                    JsonWriterExtensions.CreateAttributeSerializer(writer, "entries", new ExIPAddressEntryList(_entries), ignoreEmpty: true)
                );
            else
                writer.Serialize(
                    JsonWriterExtensions.CreateAttributeSerializer(writer, "valid", false, ignoreEmpty: true)
                );
        }

        #endregion
    }
}
