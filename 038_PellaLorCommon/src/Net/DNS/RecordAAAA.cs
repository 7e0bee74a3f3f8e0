using System.Net;

namespace PellaLor.Common.Net.DNS
{
    /// <summary>
    /// An IPv6 host address (type AAAA).
    /// </summary>
    public sealed class RecordAAAA : Record
    {
        public readonly IPAddress Address;

        internal RecordAAAA(RecordReader reader)
        {
            Address = new IPAddress(reader.ReadBytes(16));
        }

        public override string ToString()
        {
            return Address.ToString();
        }
    }
}
