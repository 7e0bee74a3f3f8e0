/*
 * Contract for one IP-address list entry: it tests whether a given address matches it, checks
 * itself for validity and renders itself as text. It also joins the binary, runtime and JSON
 * serialization, cloning and processing-result cache key schemes.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using PellaLor.Common.Parser.Spart.Scanners;
using PellaLor.Common.Parser;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.IPAddress.Datatypes
{
    using IPAddress = System.Net.IPAddress;

    public interface IExIPAddressEntry : 
        IFastSerializableObject, 
        ISerializable,
        IMailFilterProcessingResultCacheKeyBuilderParticipant,
        ICloneable<IExIPAddressEntry>,
        IJSONSerializableObject
    {
        bool CheckIPAddress(IPAddress ip);
        string ToString();
        bool Validate();
    }
}
