/*
 * Wraps one IP address as a filter list entry. The entry serializes as length-prefixed raw bytes
 * or as a JSON string. It compares itself with a given address across address families, formats
 * itself for display through ExIPAddressFormatter, and adds its bytes to the processing-result
 * cache key.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Net;

namespace PellaLor.Common.Policy.Filter.IPAddress.Datatypes
{
    [System.Serializable()]
    public sealed class ExIPAddress : FastSerializableObject, IExIPAddressEntry
    {
        /// <summary>
        /// IPAddress.None when built without an address; replaced by deserialization.
        /// </summary>
        private System.Net.IPAddress _ip;

        public ExIPAddress()
            : this(System.Net.IPAddress.None)
        { }

        public ExIPAddress(System.Net.IPAddress ip)
        {
            _ip = ip;
        }

        public ExIPAddress(ExIPAddress clone)
        {
            // Refers to the same IPAddress object as the source entry.
            _ip = clone._ip;
        }

        public ExIPAddress(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #region FastSerializableObject members

        public override void SerializeObjectData(SerializationWriter writer)
        {
            // 4 bytes for IPv4 or 16 for IPv6. The length is written first so
            // DeserializeObjectData knows how many bytes to read back.
            byte[] rawIPAddress = _ip.GetAddressBytes();
            
            writer.Write(rawIPAddress.Length);
            writer.WriteBytesDirect(rawIPAddress);
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            _ip = new System.Net.IPAddress(reader.ReadBytesDirect(reader.ReadInt32()));
        }

        #endregion

        #region JSON

        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(JsonWriterExtensions.CreateAttributeSerializer(writer, "IP", _ip.ToString(), true));
        }

        public void JsonDeserialize(JsonReader reader)
        {
            reader.Deserialize(JsonReaderExtensions.CreateAttributeDeserializer(reader, "IP", (v) => { _ip = System.Net.IPAddress.Parse(v); }, "0.0.0.0", true));
        }

        #endregion //JSON

        public bool CheckIPAddress(System.Net.IPAddress ip)
        {
            // The argument is converted to the stored address's family with IPConfig before
            // comparing. An IPv4 entry is checked against the IPv4 form of an IPv6 argument, and
            // an IPv6 entry against the IPv6 form of an IPv4 one.
            if (_ip.AddressFamily != ip.AddressFamily)
                ip = _ip.AddressFamily == AddressFamily.InterNetwork ? IPConfig.ConvertIPv6ToIPv4(ip) : IPConfig.ConvertIPv4ToIPv6(ip);
            return _ip.Equals(ip);
        }

        public override string ToString()
        {
            return ExIPAddressFormatter.Format(_ip);
        }

        #region IMailFilterProcessingResultCacheKeyBuilderParticipant Members

        public void AddProcessingResultCacheKeyMemberVariables(MailFilterProcessingResultCacheKeyBuilder cacheKeyBuilder)
        {
            // Raw bytes, so entries with equal addresses contribute the same key part.
            cacheKeyBuilder.Append(_ip.GetAddressBytes());
        }

        #endregion

        public IExIPAddressEntry Clone()
        {
            return new ExIPAddress(this);
        }

        public bool Validate()
        {
            // Any stored address is accepted.
            return true;
        }
    }
}
