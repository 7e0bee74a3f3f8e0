namespace PellaLor.Common.Net.DNS
{
    /// <summary>
    /// The raw data of a record type that is not read any further.
    /// </summary>
    public sealed class RecordUnknown : Record
    {
        public readonly byte[] RDATA;

        internal RecordUnknown(RecordReader reader, int length)
        {
            RDATA = reader.ReadBytes(length);
        }
    }
}
