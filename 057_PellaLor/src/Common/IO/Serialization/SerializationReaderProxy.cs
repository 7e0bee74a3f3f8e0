using System;
using System.Collections.Generic;

namespace PellaLor.Common.IO.Serialization
{
    /// <summary>
    /// Wraps a SerializationReader so fields added in later formats fall back to a caller-supplied
    /// default once the stored data is exhausted, letting shorter records still load.
    /// </summary>
    public sealed class SerializationReaderProxy
    {
        private readonly SerializationReader _reader;

        public SerializationReaderProxy(SerializationReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Only an exact count of zero counts as end of data; a partly written value is still read.
        /// </summary>
        private bool EOF => _reader.BytesRemaining == 0;

        public int ReadInt32(int defaultValue)
        {
            return EOF ? defaultValue : _reader.ReadInt32();
        }

        [CLSCompliant(false)]
        public sbyte ReadSByte(sbyte defaultValue)
        {
            return EOF ? defaultValue : _reader.ReadSByte();
        }

        /// <summary>
        /// Takes no default, so reading past the end is left to the underlying reader.
        /// </summary>
        public string ReadString()
        {
            return _reader.ReadString();
        }

        public DateTime ReadDateTime(DateTime defaultValue)
        {
            return EOF ? defaultValue : _reader.ReadDateTime();
        }

        public object ReadObject(object defaultValue)
        {
            return EOF ? defaultValue : _reader.ReadObject();
        }

        public Dictionary<K, V> ReadDictionary<K, V>(Dictionary<K, V> defaultValue)
        {
            return EOF ? defaultValue : _reader.ReadDictionary<K, V>();
        }
    }
}
