using System;
using System.Text;

namespace PellaLor.Common.Net.DNS
{
    /// <summary>
    /// Reads the fields of a DNS message in network byte order, following the compression
    /// pointers of domain names (RFC 1035 4.1.4).
    /// </summary>
    internal sealed class RecordReader
    {
        private readonly byte[] _data;
        private int _position;

        public RecordReader(byte[] data)
        {
            _data = data;
        }

        public int Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public byte ReadByte()
        {
            if (_position >= _data.Length)
            {
                throw new FormatException("The DNS message ends too early.");
            }
            return _data[_position++];
        }

        public ushort ReadUInt16()
        {
            return (ushort)(ReadByte() << 8 | ReadByte());
        }

        public uint ReadUInt32()
        {
            return (uint)ReadUInt16() << 16 | ReadUInt16();
        }

        public byte[] ReadBytes(int count)
        {
            if (_position + count > _data.Length)
            {
                throw new FormatException("The DNS message ends too early.");
            }
            byte[] bytes = new byte[count];
            Buffer.BlockCopy(_data, _position, bytes, 0, count);
            _position += count;
            return bytes;
        }

        /// <summary>
        /// A length byte followed by that many bytes of text.
        /// </summary>
        public string ReadCharacterString()
        {
            int length = ReadByte();
            return Encoding.ASCII.GetString(ReadBytes(length));
        }

        /// <summary>
        /// A domain name as dotted labels with a trailing dot ("mx.example.org.").
        /// </summary>
        public string ReadDomainName()
        {
            StringBuilder name = new StringBuilder();
            int position = _position;
            int jumps = 0;
            bool jumped = false;

            while (true)
            {
                if (position >= _data.Length)
                {
                    throw new FormatException("The DNS message ends too early.");
                }
                int length = _data[position];
                if ((length & 0xC0) == 0xC0)
                {
                    // A pointer to a name written earlier in the message; a loop of pointers
                    // would never end, so their number is bounded.
                    if (++jumps > 64 || position + 1 >= _data.Length)
                    {
                        throw new FormatException("The DNS message has a bad name pointer.");
                    }
                    int target = (length & 0x3F) << 8 | _data[position + 1];
                    if (!jumped)
                    {
                        _position = position + 2;
                        jumped = true;
                    }
                    position = target;
                    continue;
                }
                position++;
                if (length == 0)
                {
                    break;
                }
                if (position + length > _data.Length)
                {
                    throw new FormatException("The DNS message ends too early.");
                }
                name.Append(Encoding.ASCII.GetString(_data, position, length)).Append('.');
                position += length;
            }

            if (!jumped)
            {
                _position = position;
            }
            return name.Length == 0 ? "." : name.ToString();
        }

        /// <summary>
        /// The record data of the given type and length.
        /// </summary>
        public Record ReadRecord(QType type, int length)
        {
            switch (type)
            {
                case QType.A:
                    return new RecordA(this);
                case QType.AAAA:
                    return new RecordAAAA(this);
                case QType.MX:
                    return new RecordMX(this);
                case QType.TXT:
                case QType.SPF:
                    return new RecordTXT(this, length);
                case QType.PTR:
                    return new RecordPTR(this);
                case QType.CNAME:
                    return new RecordCNAME(this);
                default:
                    return new RecordUnknown(this, length);
            }
        }
    }
}
