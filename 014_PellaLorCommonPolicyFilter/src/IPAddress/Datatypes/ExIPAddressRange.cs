/*
 * Inclusive address range that answers membership by comparing big numbers built from the address
 * bytes. InitializeIPRange derives the two numeric bounds from the stored addresses. Each
 * constructor and both deserializers call it after setting the addresses, so the numbers stay in
 * step with the addresses. The binary and JSON forms persist only the two addresses.
 */
using System;
using System.Runtime.Serialization;
using System.Net;
using PellaLor.Common.Net;
using PellaLor.Common.IO.Serialization;

using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Security.Mono.Math;

using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Policy.Filter.IPAddress.Datatypes
{
    using IPAddress = System.Net.IPAddress;

    [Serializable]
    public sealed class ExIPAddressRange :
        FastSerializableObject,
        IExIPAddressEntry
    {
        private IPAddress _ipRangeStart;
        private IPAddress _ipRangeEnd;
        /// <summary>
        /// Cached numeric forms of the bounds used by CheckIPAddress; they must be refreshed
        /// whenever _ipRangeStart or _ipRangeEnd changes.
        /// </summary>
        private BigInteger _ipRangeStartNumber;
        private BigInteger _ipRangeEndNumber;

        public ExIPAddressRange()
            : this(IPAddress.None, IPAddress.None) { }

        private ExIPAddressRange(ExIPAddressRange clone)
            : this(clone._ipRangeStart, clone._ipRangeEnd) { }
        public ExIPAddressRange(IPAddress rangeStart, IPAddress rangeEnd)
        {
            // Both ends must share a family; an IPv4 start paired with an IPv6 end throws here.
            if (rangeStart.AddressFamily != rangeEnd.AddressFamily)
                throw new ArgumentException("IP-addresses not of the same AddressFamily");
            this._ipRangeStart = rangeStart;
            this._ipRangeEnd = rangeEnd;
            InitializeIPRange();
        }
        private void InitializeIPRange()
        {
            this._ipRangeStartNumber = new BigInteger(this._ipRangeStart.GetAddressBytes());
            this._ipRangeEndNumber = new BigInteger(this._ipRangeEnd.GetAddressBytes());
        }
        public ExIPAddressRange(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        public override void SerializeObjectData(SerializationWriter writer)
        {
            // Each address is written as its byte count (4 for IPv4, 16 for IPv6) followed by the
            // raw bytes, and DeserializeObjectData reads them back in the same order.
            byte[] ipBytes = this._ipRangeStart.GetAddressBytes();
            writer.Write(ipBytes.Length);
            writer.WriteBytesDirect(ipBytes);
            ipBytes = this._ipRangeEnd.GetAddressBytes();
            writer.Write(ipBytes.Length);
            writer.WriteBytesDirect(ipBytes);
        }
        public override void DeserializeObjectData(SerializationReader reader)
        {
            this._ipRangeStart = new IPAddress(reader.ReadBytesDirect(reader.ReadInt32()));
            this._ipRangeEnd = new IPAddress(reader.ReadBytesDirect(reader.ReadInt32()));
            // Rebuilds the numeric bounds, which are not serialized.
            InitializeIPRange();
        }

        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("Start", this._ipRangeStart.ToString(), true),
                writer.CreateAttributeSerializer("End", this._ipRangeEnd.ToString(), true));
        }

        public void JsonDeserialize(JsonReader reader)
        {
            reader.Deserialize(
                reader.CreateAttributeDeserializer("Start", (v) => this._ipRangeStart = IPAddress.Parse(v), "0.0.0.0", true),
                reader.CreateAttributeDeserializer("End", (v) => this._ipRangeEnd = IPAddress.Parse(v), "0.0.0.0", true));
            InitializeIPRange();
        }

        public bool CheckIPAddress(IPAddress ip)
        {
            if (this._ipRangeStart.AddressFamily != ip.AddressFamily)
            {
                // An address of the other family is converted to the range's family by IPConfig
                // before the numeric comparison.
                ip = this._ipRangeStart.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ?
                    IPConfig.ConvertIPv4ToIPv6(ip) :
                    IPConfig.ConvertIPv6ToIPv4(ip);
            }
            BigInteger ipNumber = new BigInteger(ip.GetAddressBytes());

            // Both bounds are inclusive, so a range whose start equals its end matches exactly one
            // address, and if the start is greater than the end no address matches.
            return (this._ipRangeStartNumber <= ipNumber) && (ipNumber <= this._ipRangeEndNumber);
        }

        public override string ToString()
        {
            return ExIPAddressFormatter.Format(this._ipRangeStart) + "-" + ExIPAddressFormatter.Format(this._ipRangeEnd);
        }

        /// <summary>
        /// The cache key holds the raw bytes of both ends, start first.
        /// </summary>
        public void AddProcessingResultCacheKeyMemberVariables(MailFilterProcessingResultCacheKeyBuilder cacheKeyBuilder)
        {
            cacheKeyBuilder.Append(this._ipRangeStart.GetAddressBytes());
            cacheKeyBuilder.Append(this._ipRangeEnd.GetAddressBytes());
        }

        public IExIPAddressEntry Clone()
        {
            return new ExIPAddressRange(this);
        }

        public bool Validate()
        {
            return true;
        }
    }
}
