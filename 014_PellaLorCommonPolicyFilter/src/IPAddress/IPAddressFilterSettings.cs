/*
 * Settings for the IP address filter: an enabled flag plus a global white list and a global black
 * list of address entries. Binary persistence writes version 3 and reads versions 1 through 3,
 * mapping each older layout onto the same fields. JSON persistence stores the same three values.
 * The internal DoFiltering flag combines the enabled flag with whether either list has entries,
 * but only the binary reader recomputes it. Clone copies both lists entry by entry through
 * CloneableHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PellaLor.Common.Data;
using PellaLor.Common.Plugin.v1.Client.Filter;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using System.Net;

using PellaLor.Common.Policy.Filter.IPAddress.Datatypes;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Policy.Filter.IPAddress
{
    using IPAddress = System.Net.IPAddress;

    [Serializable]
    public sealed class IPAddressFilterSettings :
        Data.Settings,
        IMailFilterSettings
    {
        /// <summary>
        /// Default for the filter-order field of older streams; it is used only while skipping that
        /// field.
        /// </summary>
        internal const int DEFAULT_FILTER_ORDER = 400;
        internal const bool DEFAULT_ENABLE_STATE = true;

        /// <summary>
        /// Written by SerializeObjectDataCallback and reported by Version; a layout change needs a
        /// new value and a matching branch in DeserializeObjectDataCallback.
        /// </summary>
        private const uint VERSION = 3;
        /// <summary>
        /// True only when enabled and at least one list is non-empty. For example, enabled with one
        /// black-list entry gives true, while enabled with both lists empty gives false.
        /// </summary>
        private bool _doFiltering;

        /// <summary>
        /// Starts as an empty array, so a fresh instance passes Validate and serializes a count of
        /// 0.
        /// </summary>
        private IExIPAddressEntry[] _globalWhiteList = new ExIPAddress[0];
        
        private IExIPAddressEntry[] _globalBlackList = new ExIPAddress[0];

        private bool _enabled = DEFAULT_ENABLE_STATE;

        public IPAddressFilterSettings()
        {

        }

        private IPAddressFilterSettings(IPAddressFilterSettings clone)
            : this()
        {
            this._globalWhiteList = CloneableHelper.Clone(clone._globalWhiteList);
            this._globalBlackList = CloneableHelper.Clone(clone._globalBlackList);
            this._enabled = clone._enabled;
            // _doFiltering is copied, not recomputed, so a clone keeps the source's value.
            this._doFiltering = clone._doFiltering;
        }

        public IPAddressFilterSettings(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            // Version 3 layout is the enabled flag, then the white-list count and entries, then
            // the black-list count and entries, the same order SerializeObjectDataCallback writes.
            // Any other version reads nothing and leaves the fields as they are.
            if (version == VERSION)
            {
                this._enabled = reader.ReadBoolean(DEFAULT_ENABLE_STATE);
                int count = reader.ReadInt32(0);
                List<IExIPAddressEntry> ips = new List<IExIPAddressEntry>(count);
                for (int i = 0; i != count; ++i)
                {
                    // Objects that are not address entries, including null, are skipped, so the
                    // loaded list can be shorter than count.
                    IExIPAddressEntry entry = reader.ReadObject() as IExIPAddressEntry;
                    if (entry != null)
                        ips.Add(entry);
                }
                _globalWhiteList = ips.ToArray();

                count = reader.ReadInt32(0);
                ips = new List<IExIPAddressEntry>(count);
                for (int i = 0; i != count; ++i)
                {
                    IExIPAddressEntry entry = reader.ReadObject() as IExIPAddressEntry;
                    if (entry != null)
                        ips.Add(entry);
                }
                _globalBlackList = ips.ToArray();
                this._doFiltering = (this._globalBlackList.Length != 0 || this._globalWhiteList.Length != 0) && this._enabled;
            }
            else if (version == 2)
            {
                // Version 2 carried a leading filter-order integer, which is read and discarded;
                // the rest matches version 3.
                reader.ReadInt32(DEFAULT_FILTER_ORDER);
                this._enabled = reader.ReadBoolean(DEFAULT_ENABLE_STATE);
                int count = reader.ReadInt32(0);
                List<IExIPAddressEntry> ips = new List<IExIPAddressEntry>(count);
                for (int i = 0; i != count; ++i)
                {
                    IExIPAddressEntry entry = reader.ReadObject() as IExIPAddressEntry;
                    if (entry != null)
                        ips.Add(entry);
                }
                _globalWhiteList = ips.ToArray();

                count = reader.ReadInt32(0);
                ips = new List<IExIPAddressEntry>(count);
                for (int i = 0; i != count; ++i)
                {
                    IExIPAddressEntry entry = reader.ReadObject() as IExIPAddressEntry;
                    if (entry != null)
                        ips.Add(entry);
                }
                _globalBlackList = ips.ToArray();
                this._doFiltering = (this._globalBlackList.Length != 0 || this._globalWhiteList.Length != 0) && this._enabled;
            }
            else if (version == 1)
            {
                // Version 1 stored only plain addresses as raw byte arrays, each wrapped here in
                // an ExIPAddress; arrays the IPAddress constructor rejects are skipped without
                // error.
                reader.ReadInt32(DEFAULT_FILTER_ORDER);
                this._enabled = reader.ReadBoolean(DEFAULT_ENABLE_STATE);
                int count = reader.ReadInt32(0);
                List<ExIPAddress> ips = new List<ExIPAddress>(count);
                for (int i = 0; i != count; ++i)
                {
                    byte[] addrBytes = reader.ReadTypedArray() as byte[];
                    if(addrBytes != null)
                        try
                        {
                            ips.Add(new ExIPAddress(new IPAddress(addrBytes)));
                        }
                        catch { }
                }
                _globalWhiteList = ips.ToArray();

                count = reader.ReadInt32(0);
                ips = new List<ExIPAddress>(count);
                for (int i = 0; i != count; ++i)
                {
                    byte[] addrBytes = reader.ReadTypedArray() as byte[];
                    if (addrBytes != null)
                        try
                        {
                            ips.Add(new ExIPAddress(new IPAddress(addrBytes)));
                        }
                        catch { }
                }
                _globalBlackList = ips.ToArray();
                this._doFiltering = (this._globalBlackList.Length != 0 || this._globalWhiteList.Length != 0) && this._enabled;
            }
        }

        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            // The write order must match the version 3 branch of DeserializeObjectDataCallback.
            writer.Write(_enabled);
            int count = this._globalWhiteList.Length;
            writer.Write(count);
            for (int i = 0; i != count; ++i)
            {
                writer.WriteObject(_globalWhiteList[i]);
            }
            count = this._globalBlackList.Length;
            writer.Write(count);
            for (int i = 0; i != count; ++i)
            {
                writer.WriteObject(_globalBlackList[i]);
            }
        }
        public override uint Version
        {
            get
            {
                return VERSION;
            }
        }

        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("Enabled", this._enabled, true),
                writer.CreateAttributeSerializer("GlobalWhitelist", new ExIPAddressEntryList(_globalWhiteList), true),
                writer.CreateAttributeSerializer("GlobalBlacklist", new ExIPAddressEntryList(_globalBlackList), true));
        }

        public void JsonDeserialize(JsonReader reader)
        {
            // Missing attributes default to enabled and to empty lists; _doFiltering is not
            // updated here.
            reader.Deserialize(
                reader.CreateAttributeDeserializer("Enabled", v=> this._enabled = v, true, true),
                reader.CreateAttributeDeserializer(
                    "GlobalWhitelist",
                    (ExIPAddressEntryList v) => this._globalWhiteList = v.Entries,
                    new ExIPAddressEntryList(),
                    true),
                reader.CreateAttributeDeserializer(
                    "GlobalBlacklist",
                    (ExIPAddressEntryList v) => this._globalBlackList = v.Entries,
                    new ExIPAddressEntryList(),
                    true));
        }
        /// <summary>
        /// Computed only in DeserializeObjectDataCallback; setting Enabled or the lists, or loading
        /// from JSON, leaves it unchanged.
        /// </summary>
        internal bool DoFiltering
        {
            get
            {
                return this._doFiltering;
            }
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }
        /// <summary>
        /// Returns and stores the array itself, so changes to its elements affect these settings
        /// directly.
        /// </summary>
        public IExIPAddressEntry[] GlobalWhiteList
        {
            get
            {
                return _globalWhiteList;
            }
            set
            {
                _globalWhiteList = value;
            }
        }
        public IExIPAddressEntry[] GlobalBlackList
        {
            get
            {
                return _globalBlackList;
            }
            set
            {
                _globalBlackList = value;
            }
        }

        public void AddProcessingResultCacheKeyMemberVariables(MailFilterProcessingResultCacheKeyBuilder cacheKeyBuilder)
        {
            // The order is black list, white list, then enabled; changing it changes every cache
            // key.
            cacheKeyBuilder.Append(this._globalBlackList);
            cacheKeyBuilder.Append(this._globalWhiteList);
            cacheKeyBuilder.Append(this._enabled);
        }

        public IMailFilterSettings Clone()
        {
            return new IPAddressFilterSettings(this);
        }

        public bool Validate()
        {
            // Both lists must be non-null and hold only non-null entries whose own Validate
            // passes.
            return ValidateExIPAddressEntryList(_globalWhiteList) && ValidateExIPAddressEntryList(_globalBlackList);
        }

        private static bool ValidateExIPAddressEntryList(IExIPAddressEntry[] list)
        {
            if (list == null)
                return false;

            foreach (var entry in list)
            {
                if (entry == null || !entry.Validate())
                    return false;
            }

            return true;
        }
    }
}
