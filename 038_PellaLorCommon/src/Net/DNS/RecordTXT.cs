using System.Text;

namespace PellaLor.Common.Net.DNS
{
    /// <summary>
    /// A text record (type TXT, and the old SPF type): the character strings of one record joined
    /// without a separator, as RFC 4408 3.1.3 reads them.
    /// </summary>
    public sealed class RecordTXT : Record
    {
        public readonly string TXT;

        internal RecordTXT(RecordReader reader, int length)
        {
            StringBuilder builder = new StringBuilder(length);
            int end = reader.Position + length;
            while (reader.Position < end)
            {
                builder.Append(reader.ReadCharacterString());
            }
            TXT = builder.ToString();
        }

        public override string ToString()
        {
            return TXT;
        }
    }
}
