using System;
using System.Data;

namespace PellaLor.Common.Data.SQLite
{
    /// <summary>
    /// Reads the rows of a SQLite command with the types the providers stored them as: SQLite
    /// keeps integers as 64-bit values and GUIDs as text, so every value is converted to the type
    /// asked for. A NULL value reads as null for strings and as 0 or false otherwise.
    /// </summary>
    public sealed class SQLiteDataReaderEx : IDisposable
    {
        private readonly IDataReader _reader;

        /// <summary>
        /// Wraps the reader that a SQLite command returned.
        /// </summary>
        public SQLiteDataReaderEx(IDataReader reader)
        {
            _reader = reader;
        }

        public bool Read()
        {
            return _reader.Read();
        }

        public bool IsDBNull(int ordinal)
        {
            return _reader.IsDBNull(ordinal);
        }

        public string GetString(int ordinal)
        {
            object value = _reader.GetValue(ordinal);
            return value == DBNull.Value ? null : Convert.ToString(value);
        }

        public bool GetBoolean(int ordinal)
        {
            object value = _reader.GetValue(ordinal);
            return value != DBNull.Value && Convert.ToBoolean(value);
        }

        public byte GetByte(int ordinal)
        {
            object value = _reader.GetValue(ordinal);
            return value == DBNull.Value ? (byte)0 : Convert.ToByte(value);
        }

        public sbyte GetSByte(int ordinal)
        {
            object value = _reader.GetValue(ordinal);
            return value == DBNull.Value ? (sbyte)0 : Convert.ToSByte(value);
        }

        public ushort GetUInt16(int ordinal)
        {
            object value = _reader.GetValue(ordinal);
            return value == DBNull.Value ? (ushort)0 : Convert.ToUInt16(value);
        }

        public int GetInt32(int ordinal)
        {
            object value = _reader.GetValue(ordinal);
            return value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }

        public long GetInt64(int ordinal)
        {
            object value = _reader.GetValue(ordinal);
            return value == DBNull.Value ? 0L : Convert.ToInt64(value);
        }

        /// <summary>
        /// Reads a 64-bit integer column as unsigned, keeping its bits.
        /// </summary>
        public ulong GetUInt64(int ordinal)
        {
            return unchecked((ulong)GetInt64(ordinal));
        }

        /// <summary>
        /// Reads a GUID stored as text (or as 16 bytes).
        /// </summary>
        public Guid GetGuid(int ordinal)
        {
            object value = _reader.GetValue(ordinal);
            if (value == DBNull.Value)
                return Guid.Empty;
            byte[] bytes = value as byte[];
            return bytes != null ? new Guid(bytes) : new Guid(Convert.ToString(value));
        }

        public long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return _reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
