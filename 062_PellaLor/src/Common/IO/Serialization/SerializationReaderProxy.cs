/*
 * Wraps a SerializationReader so that each read returns the caller's default value once no bytes
 * remain, instead of reading past the end. A stream that stops early therefore yields defaults for
 * the values it lacks.
 */
using System;
using System.Collections.Generic;

namespace PellaLor.Common.IO.Serialization
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class SerializationReaderProxy
    {
        private readonly SerializationReader _reader;

        public SerializationReaderProxy(SerializationReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// True only when BytesRemaining is exactly zero; every Read method checks this before
        /// touching the reader.
        /// </summary>
        private bool EOF
        {
            get { return _reader.BytesRemaining == 0; }
        }

        public bool ReadBoolean(bool defaultValue)
        {
            if (!EOF)
                return _reader.ReadBoolean();

            return defaultValue;
        }

        public int ReadInt32(int defaultValue)
        {
            if (!EOF)
                return _reader.ReadInt32();

            return defaultValue;
        }

        [CLSCompliant(false)]
        public UInt32 ReadUInt32(UInt32 defaultValue)
        {
            if (!EOF)
                return _reader.ReadUInt32();

            return defaultValue;
        }

        /// <summary>
        /// When no bytes remain, the given default dictionary is returned as-is, so the caller gets
        /// back that same instance.
        /// </summary>
        public Dictionary<K, V> ReadDictionary<K, V>(Dictionary<K, V> defaultValue)
        {
            if (!EOF)
                return _reader.ReadDictionary<K, V>();

            return defaultValue;
        }
    }
}
