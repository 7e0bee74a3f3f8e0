namespace PellaLor.Common.Net.DNS
{
    /// <summary>
    /// A resource record of the answer section: owner name, type, class, time to live and the
    /// record data of its type.
    /// </summary>
    public sealed class AnswerRR
    {
        public readonly string NAME;
        public readonly QType Type;
        public readonly ushort Class;
        public readonly uint TTL;
        public readonly Record RECORD;

        internal AnswerRR(RecordReader reader)
        {
            NAME = reader.ReadDomainName();
            Type = (QType)reader.ReadUInt16();
            Class = reader.ReadUInt16();
            TTL = reader.ReadUInt32();
            int length = reader.ReadUInt16();
            int end = reader.Position + length;
            RECORD = reader.ReadRecord(Type, length);
            // Whatever the record type left unread is skipped, so the next record starts in place.
            reader.Position = end;
        }

        public override string ToString()
        {
            return NAME + " " + TTL + " " + Type + " " + RECORD;
        }
    }
}
