/*
 * Holds the DNSBL filter's settings: whether it is enabled and which blocklist servers to query.
 * They are stored through a versioned binary callback pair and through JSON. Both reading paths
 * restore the enabled flag and server list, then derive DoFiltering, which is true only when the
 * filter is enabled and at least one server remains; the binary path also drops empty server
 * names. The settings also feed a processing-result cache key, can be cloned, and are validated by
 * rejecting null or empty server entries.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.DNSBL
{
    [System.Serializable()]
    public sealed class DNSBLFilterSettings : PellaLor.Common.Data.Settings, PellaLor.Common.Plugin.v1.Client.Filter.IMailFilterSettings
    {
        /// <summary>
        /// The written layout is version 2: enabled flag, server count, then each server. Version 1
        /// stored a filter order before the flag.
        /// </summary>
        private const uint VERSION = 2;

        /// <summary>
        /// Only used as the default when skipping the filter order stored in version 1 data.
        /// </summary>
        internal const int DEFAULT_FILTER_ORDER = 4500;

        private const bool DEFAULT_FILTER_ENABLE_STATE = true;

        /// <summary>
        /// Cached result of enabled-and-has-servers. It is recomputed when deserializing (binary or
        /// JSON), copied by the clone constructor, and false on a new instance. The Enabled and
        /// DNSBLServers setters leave it unchanged.
        /// </summary>
        private bool _doFiltering;

        private string[] _dnsblServers = new string[0] { };

        private bool _enabled = DEFAULT_FILTER_ENABLE_STATE;

        public DNSBLFilterSettings()
        { }

        /// <summary>
        /// Used by Clone. The derived flag is copied as well, not recomputed.
        /// </summary>
        private DNSBLFilterSettings(DNSBLFilterSettings clone)
        {
            _dnsblServers = CloneableHelper.Clone(clone._dnsblServers);
            _enabled = clone._enabled;
            _doFiltering = clone._doFiltering;
        }

        public DNSBLFilterSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Reads fields for versions 2 and 1. For any other version nothing is read, and the fields
        /// keep their current values.
        /// </summary>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            if (version == VERSION)
            {
                _enabled = reader.ReadBoolean(DEFAULT_FILTER_ENABLE_STATE);

                int count = reader.ReadInt32(0);
                List<string> dnsblServers = new List<string>(count);

                for (int i = 0; i != count; ++i)
                {
                    string current = reader.ReadString(string.Empty);

                    // Null or empty entries are skipped, so the array can be shorter than the
                    // stored count. For example, a stored count of 3 with one empty name yields 2
                    // servers.
                    if (!string.IsNullOrEmpty(current) == true)
                        dnsblServers.Add(current);
                }

                _dnsblServers = dnsblServers.ToArray();
                
                // Example: enabled with 2 servers gives true. Disabled, or enabled with no servers
                // left after skipping empties, gives false.
                _doFiltering = _dnsblServers.Length > 0 && _enabled;
            }
            else if (version == 1)
            {
                // Version 1 stored a filter order first. It is read and discarded so that the
                // following fields line up.
                reader.ReadInt32(DEFAULT_FILTER_ORDER);
                _enabled = reader.ReadBoolean(DEFAULT_FILTER_ENABLE_STATE);

                int count = reader.ReadInt32(0);
                List<string> dnsblServers = new List<string>(count);

                for (int i = 0; i != count; ++i)
                {
                    string current = reader.ReadString(string.Empty);

                    if (!string.IsNullOrEmpty(current) == true)
                        dnsblServers.Add(current);
                }

                _dnsblServers = dnsblServers.ToArray();

                _doFiltering = _dnsblServers.Length > 0 && _enabled;
            }
        }

        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            // Always writes the version 2 layout, so data that was read as version 1 is saved in
            // the new form.
            writer.Write(_enabled);

            int count = _dnsblServers.Length;
            writer.Write(count);

            for (int i = 0; i != count; ++i)
                writer.Write(_dnsblServers[i]);
        }

        public override uint Version
        {
            get { return VERSION; }
        }

        #region JSON

        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(JsonWriterExtensions.CreateAttributeSerializer(writer, "Enabled", _enabled, DEFAULT_FILTER_ENABLE_STATE),
                JsonWriterExtensions.CreateAttributeSerializer(writer, "Servers", _dnsblServers, true));
        }

        public void JsonDeserialize(JsonReader reader)
        {
            reader.Deserialize(JsonReaderExtensions.CreateAttributeDeserializer(reader, "Enabled", (v) => { _enabled = v; }, DEFAULT_FILTER_ENABLE_STATE, true),
                JsonReaderExtensions.CreateAttributeDeserializer(reader, "Servers", (v) => { _dnsblServers = v; }, new string[0] { }, true));

            // Derived once both attributes have been read, using the same rule as the binary
            // reader.
            _doFiltering = _dnsblServers.Length > 0 && _enabled;
        }

        #endregion //JSON

        internal bool DoFiltering
        {
            get { return _doFiltering; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string[] DNSBLServers
        {
            get { return _dnsblServers; }
            set { _dnsblServers = value; }
        }

        #region IMailFilterProcessingResultCacheKeyBuilderParticipant Members

        public void AddProcessingResultCacheKeyMemberVariables(MailFilterProcessingResultCacheKeyBuilder cacheKeyBuilder)
        {
            // All three values join the key in this order, so a change to the servers or the
            // enabled state changes the key.
            cacheKeyBuilder.Append(_dnsblServers);
            cacheKeyBuilder.Append(_enabled);
            cacheKeyBuilder.Append(_doFiltering);
        }

        #endregion

        #region ICloneable<IMailFilterSettings> Members

        public IMailFilterSettings Clone()
        {
            return new DNSBLFilterSettings(this);
        }

        #endregion

        /// <summary>
        /// Returns false for a null array or any null or empty server name; an empty array passes.
        /// </summary>
        public bool Validate()
        {
            if (_dnsblServers == null)
                return false;
            foreach (string serverAddress in _dnsblServers)
            {
                if (serverAddress == null || serverAddress == string.Empty)
                    return false;
            }
            return true;
        }
    }
}
