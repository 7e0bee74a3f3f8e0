/*
 * Sorts a mixed set of IP exclusion entries into three typed lists (single addresses, ranges and
 * domain names) and writes them to or reads them from JSON as the attributes IPAddresses,
 * IPAddressRanges and DomainNames. The internal constructor groups entries by their runtime type.
 * Entries flattens the groups back into one array in a fixed order: addresses, then ranges, then
 * domain names. The original order across kinds is therefore not kept on a round trip. Each list
 * stays null until it gets an entry or is filled by JsonDeserialize.
 */
using System.Collections.Generic;
using System.Linq;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Policy.Filter.IPAddress.Datatypes
{
    /// <summary>
    /// List of user defined exclusib ip address  patterns
    /// </summary>
    public sealed class ExIPAddressEntryList : IJSONSerializableObject
    {
        /// <summary>
        /// Null until the first matching entry arrives or JsonDeserialize assigns it; Entries
        /// treats a null list as empty, so each reader must allow for null.
        /// </summary>
        private List<ExIPAddress> _ipAddresses;
        private List<ExIPAddressRange> _ipAddressRanges;
        private List<ExIPAdressDomainName> _ipAddressDomanNames;
        /// <summary>
        /// Leaves all three lists null, so Entries returns an empty array until JsonDeserialize
        /// fills them.
        /// </summary>
        public ExIPAddressEntryList()
        {
        }

        /// <summary>
        /// Groups entries by runtime type and keeps their order within each kind. Example: [range
        /// A, address B, address C] gives _ipAddresses [B, C] and _ipAddressRanges [A], and Entries
        /// later returns [B, C, A]. Elements of any other type are skipped without an error, and so
        /// are null elements, because "is" is false for null.
        /// </summary>
        internal ExIPAddressEntryList(IExIPAddressEntry[] entries)
        {
            _ipAddresses = null;
            _ipAddressRanges = null;
            _ipAddressDomanNames = null;
            // A null or empty array leaves all three lists null rather than empty.
            if (entries != null && entries.Length > 0)
            {
                foreach (IExIPAddressEntry entry in entries)
                {
                    if (entry is ExIPAddress)
                    {
                        if (_ipAddresses == null)
                            _ipAddresses = new List<ExIPAddress>();

                        _ipAddresses.Add(entry as ExIPAddress);
                        continue;
                    }
                    if (entry is ExIPAddressRange)
                    {
                        if (_ipAddressRanges == null)
                            _ipAddressRanges = new List<ExIPAddressRange>();

                        _ipAddressRanges.Add(entry as ExIPAddressRange);
                        continue;
                    }
                    if (entry is ExIPAdressDomainName)
                    {
                        if (_ipAddressDomanNames == null)
                            _ipAddressDomanNames = new List<ExIPAdressDomainName>();

                        _ipAddressDomanNames.Add(entry as ExIPAdressDomainName);
                        continue;
                    }
                }
            }
        }
        #region IJSONSerializableObject Member

        /// <summary>
        /// Writes the three attributes in this order; the lists may still be null here.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            JsonWriterExtensions.Serialize(
                writer,
                JsonWriterExtensions.CreateAttributeSerializer(writer, "IPAddresses", _ipAddresses, true),
                JsonWriterExtensions.CreateAttributeSerializer(writer, "IPAddressRanges", _ipAddressRanges, true),
                JsonWriterExtensions.CreateAttributeSerializer(writer, "DomainNames", _ipAddressDomanNames, true)
                );
        }

        /// <summary>
        /// Each callback replaces its whole field with the list that was read, and an empty list is
        /// given for each attribute.
        /// </summary>
        public void JsonDeserialize(JsonReader reader)
        {

            JsonReaderExtensions.Deserialize(reader,
                                             JsonReaderExtensions.CreateAttributeDeserializer<ExIPAddress>(reader, "IPAddresses",
                                                                                                           v => { _ipAddresses = v; }, new List<ExIPAddress>(0), true),

                                             JsonReaderExtensions.CreateAttributeDeserializer(reader, "IPAddressRanges",
                                                                                              (List<ExIPAddressRange> v) => { _ipAddressRanges = v; }, new List<ExIPAddressRange>(0), true),

                                             JsonReaderExtensions.CreateAttributeDeserializer<ExIPAdressDomainName>(reader, "DomainNames",
                                                                                                                    v => { _ipAddressDomanNames = v; }, new List<ExIPAdressDomainName>(0), true)

                );
        }

        /// <summary>
        /// Builds a new array on every read, so changes to the returned array do not reach the
        /// stored lists.
        /// </summary>
        public IExIPAddressEntry[] Entries
        {
            get
            {
                List<IExIPAddressEntry> entries = new List<IExIPAddressEntry>();

                foreach (ExIPAddress item in _ipAddresses ?? Enumerable.Empty<ExIPAddress>())
                {
                    entries.Add(item);
                }

                foreach (ExIPAddressRange item in _ipAddressRanges ?? Enumerable.Empty<ExIPAddressRange>())
                {
                    entries.Add(item);
                }

                foreach (ExIPAdressDomainName item in _ipAddressDomanNames ?? Enumerable.Empty<ExIPAdressDomainName>())
                {
                    entries.Add(item);
                }

                return entries.ToArray();
            }
        }

        #endregion
    }
}
