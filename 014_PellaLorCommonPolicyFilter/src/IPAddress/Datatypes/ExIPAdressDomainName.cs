/*
 * Address entry given by a host name; it matches by looking the name up and comparing against the
 * addresses that come back. The lookup happens in InitializeDomainName, which the public
 * constructor and both deserializers call. Only the name is persisted, so the addresses are
 * resolved again each time an instance is loaded. Clones copy the resolved list instead of looking
 * the name up again.
 */
using System;
using System.Runtime.Serialization;
using System.Net;
using System.Collections.Generic;

using PellaLor.Common.Net;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.Client.Filter;

using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Policy.Filter.IPAddress.Datatypes
{
    using IPAddress = System.Net.IPAddress;

    [Serializable]
    public sealed class ExIPAdressDomainName :
        FastSerializableObject,
        IExIPAddressEntry
    {
        private string _domainName;

        /// <summary>
        /// Addresses found for _domainName; it is empty when the lookup failed or returned nothing,
        /// and then CheckIPAddress is always false.
        /// </summary>
        private List<ExIPAddress> _resolvedIPAddresses = new List<ExIPAddress>(0);
        public ExIPAdressDomainName() : this(String.Empty) { }

        private ExIPAdressDomainName(ExIPAdressDomainName clone)
        {
            this._domainName = clone._domainName;
            // Copies the already resolved addresses rather than calling InitializeDomainName, so a
            // clone needs no lookup.
            this._resolvedIPAddresses = CloneableHelper.Clone(clone._resolvedIPAddresses);
        }
        public ExIPAdressDomainName(string domainName)
        {
            _domainName = domainName;
            InitializeDomainName();
        }
        public ExIPAdressDomainName(SerializationInfo info, StreamingContext context) :
            base(info, context) { }

        public override void SerializeObjectData(SerializationWriter writer)
        {
            writer.Write(this._domainName);
        }
        public override void DeserializeObjectData(SerializationReader reader)
        {
            this._domainName = reader.ReadString();
            InitializeDomainName();
        }

        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("DomainName", this._domainName, true));
        }

        public void JsonDeserialize(JsonReader reader)
        {
            reader.Deserialize(
                reader.CreateAttributeDeserializer("DomainName", v => this._domainName = v, null, true));

            InitializeDomainName();
        }

        private void InitializeDomainName()
        {
            try
            {
                IPAddress[] ips = IPConfig.GetIPAddressesFromDomainName(this._domainName);
                this._resolvedIPAddresses = new List<ExIPAddress>(ips.Length);
                foreach (IPAddress ip in ips)
                {
                    this._resolvedIPAddresses.Add(new ExIPAddress(ip));
                }
            }
            catch
            {
                this._resolvedIPAddresses = new List<ExIPAddress>(0);
            }
        }

        public bool CheckIPAddress(IPAddress ip)
        {
            int count = this._resolvedIPAddresses.Count;
            for (int i = 0; i != count; ++i)
            {
                // Returns true on the first resolved address that matches.
                if (this._resolvedIPAddresses[i].CheckIPAddress(ip))
                    return true;
            }
            return false;
        }

        public IExIPAddressEntry Clone()
        {
            return new ExIPAdressDomainName(this);
        }

        public override string ToString()
        {
            return this._domainName;
        }

        public void AddProcessingResultCacheKeyMemberVariables(MailFilterProcessingResultCacheKeyBuilder cacheKeyBuilder)
        {
            cacheKeyBuilder.Append(this._domainName);
        }

        public bool Validate()
        {
            return this._domainName != null;
        }
    }
}
