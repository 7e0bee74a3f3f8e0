using System.Net;

namespace PellaLor.Common.Net.DNS
{
    /// <summary>
    /// An IPv4 host address (type A).
    /// </summary>
    public sealed class RecordA : Record
    {
        public readonly IPAddress Address;

        internal RecordA(RecordReader reader)
        {
            Address = new IPAddress(reader.ReadBytes(4));
        }

        public override string ToString()
        {
            return Address.ToString();
        }
    }
}
