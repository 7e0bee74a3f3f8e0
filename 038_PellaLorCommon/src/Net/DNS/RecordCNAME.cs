namespace PellaLor.Common.Net.DNS
{
    /// <summary>
    /// The canonical name of an alias (type CNAME).
    /// </summary>
    public sealed class RecordCNAME : Record
    {
        public readonly string CNAME;

        internal RecordCNAME(RecordReader reader)
        {
            CNAME = reader.ReadDomainName();
        }

        public override string ToString()
        {
            return CNAME;
        }
    }
}
