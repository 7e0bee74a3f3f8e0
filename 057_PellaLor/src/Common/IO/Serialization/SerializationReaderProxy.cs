/*
 * Wraps a SerializationReader and forwards each read to it. Every read advances that reader, so
 * calls must come in the order the fields were written. Overloads that take a default first check
 * whether any bytes remain. If none do, they return the default without touching the reader, so
 * fields at the end of a stream can be absent. Overloads without a default always call the reader.
 */
using System;
using System.Collections.Generic;

namespace PellaLor.Common.IO.Serialization
{
    public sealed class SerializationReaderProxy
    {
        /// <summary>
        /// Every call advances this reader, so the proxy and any other holder of the same reader
        /// share one position.
        /// </summary>
        private readonly SerializationReader _reader;

        public SerializationReaderProxy(SerializationReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// This is true only when exactly zero bytes remain. With, say, 2 bytes left, ReadInt32(5)
        /// still calls the reader rather than returning 5.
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
        /// There is no EOF check here: at the end of the stream this goes straight to the reader,
        /// unlike the ReadString(string) overload below.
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

        /// <summary>
        /// On EOF the caller's own dictionary instance is handed back, so the caller and the result
        /// share it and changes to one show in the other.
        /// </summary>
        public Dictionary<K, V> ReadDictionary<K, V>(Dictionary<K, V> defaultValue)
        {
            return EOF ? defaultValue : _reader.ReadDictionary<K, V>();
        }

        public bool ReadBoolean(bool defaultValue)
        {
            return EOF ? defaultValue : _reader.ReadBoolean();
        }

        /// <summary>
        /// This is the plain forwarding form. Use it only where the stream is known to hold the
        /// byte; ReadByte(byte) is the form that tolerates end of stream.
        /// </summary>
        public byte ReadByte()
        {
            return _reader.ReadByte();
        }

        public byte ReadByte(byte defaultValue)
        {
            return EOF ? defaultValue : _reader.ReadByte();
        }

        public int ReadInt32()
        {
            return _reader.ReadInt32();
        }

        [CLSCompliant(false)]
        public uint ReadUInt32()
        {
            return _reader.ReadUInt32();
        }

        [CLSCompliant(false)]
        public uint ReadUInt32(uint defaultValue)
        {
            return EOF ? defaultValue : _reader.ReadUInt32();
        }

        [CLSCompliant(false)]
        public ulong ReadUInt64(ulong defaultValue)
        {
            return EOF ? defaultValue : _reader.ReadUInt64();
        }

        public double ReadDouble(double defaultValue)
        {
            return EOF ? defaultValue : _reader.ReadDouble();
        }

        public string ReadString(string defaultValue)
        {
            return EOF ? defaultValue : _reader.ReadString();
        }

        public Guid ReadGuid()
        {
            return _reader.ReadGuid();
        }

        public Guid ReadGuid(Guid defaultValue)
        {
            return EOF ? defaultValue : _reader.ReadGuid();
        }

        public byte[] ReadByteArray(byte[] defaultValue)
        {
            return EOF ? defaultValue : _reader.ReadByteArray();
        }

        /// <summary>
        /// Reads count bytes written without their length; there is no default, as for ReadString().
        /// </summary>
        public byte[] ReadBytesDirect(int count)
        {
            return _reader.ReadBytesDirect(count);
        }

        public string[] ReadStringArray(string[] defaultValue)
        {
            return EOF ? defaultValue : _reader.ReadStringArray();
        }

        public int[] ReadInt32Array(int[] defaultValue)
        {
            return EOF ? defaultValue : _reader.ReadInt32Array();
        }

        [CLSCompliant(false)]
        public uint[] ReadUInt32Array(uint[] defaultValue)
        {
            return EOF ? defaultValue : _reader.ReadUInt32Array();
        }

        public Array ReadTypedArray()
        {
            return _reader.ReadTypedArray();
        }

        /// <summary>
        /// This forwards with no default and no cast. The generic overload below makes this same
        /// call and then casts the result.
        /// </summary>
        public object ReadObject()
        {
            return _reader.ReadObject();
        }

        /// <summary>
        /// Reads an object and casts it to T, so a value of another type throws InvalidCastException.
        /// </summary>
        public T ReadObject<T>()
        {
            return (T)_reader.ReadObject();
        }
    }
}
