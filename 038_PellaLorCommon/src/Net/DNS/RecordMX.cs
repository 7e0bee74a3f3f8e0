namespace PellaLor.Common.Net.DNS
{
    /// <summary>
    /// A mail exchanger of a domain (type MX); the lower the preference, the more preferred.
    /// </summary>
    public sealed class RecordMX : Record
    {
        public readonly ushort PREFERENCE;
        public readonly string EXCHANGE;

        internal RecordMX(RecordReader reader)
        {
            PREFERENCE = reader.ReadUInt16();
            EXCHANGE = reader.ReadDomainName();
        }

        public override string ToString()
        {
            return PREFERENCE + " " + EXCHANGE;
        }
    }
}
