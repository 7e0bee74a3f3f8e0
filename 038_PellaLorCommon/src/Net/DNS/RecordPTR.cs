namespace PellaLor.Common.Net.DNS
{
    /// <summary>
    /// A domain name pointer (type PTR), the answer of a reverse lookup.
    /// </summary>
    public sealed class RecordPTR : Record
    {
        public readonly string PTRDNAME;

        internal RecordPTR(RecordReader reader)
        {
            PTRDNAME = reader.ReadDomainName();
        }

        public override string ToString()
        {
            return PTRDNAME;
        }
    }
}
