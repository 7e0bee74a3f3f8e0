using System;
using System.IO;
using System.Text;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// The byte buffer behind mails and protocol text (see IASCIIStringBuffer). It grows by
    /// doubling; the creator holds the first reference.
    /// </summary>
    public class ASCIIStringBuffer : ReferenceCounter, IASCIIStringBuffer
    {
        /// <summary>
        /// How a byte array given to the constructor is taken over.
        /// </summary>
        public enum BufferInitializationStrategyEnum
        {
            /// <summary>The bytes are copied into a buffer of the buffer's own.</summary>
            CopyBuffer = 0,
            /// <summary>The array itself becomes the buffer; the caller must not change it.</summary>
            UseExistingBuffer = 1
        }

        private const int DEFAULT_CAPACITY = 256;

        private static readonly Encoding DEFAULT_CHARACTER_SET = Encoding.GetEncoding(28591);

        protected byte[] _buffer;
        protected int _length;
        private Encoding _characterSet = DEFAULT_CHARACTER_SET;

        public ASCIIStringBuffer()
            : this(DEFAULT_CAPACITY)
        {
        }

        public ASCIIStringBuffer(int capacity)
        {
            _buffer = new byte[Math.Max(capacity, 16)];
        }

        public ASCIIStringBuffer(string value)
            : this(value.Length)
        {
            Append(value);
        }

        public ASCIIStringBuffer(byte[] value)
            : this(value, BufferInitializationStrategyEnum.CopyBuffer)
        {
        }

        public ASCIIStringBuffer(byte[] value, BufferInitializationStrategyEnum strategy)
        {
            if (strategy == BufferInitializationStrategyEnum.UseExistingBuffer)
            {
                _buffer = value;
            }
            else
            {
                _buffer = new byte[Math.Max(value.Length, 16)];
                Buffer.BlockCopy(value, 0, _buffer, 0, value.Length);
            }
            _length = value.Length;
        }

        /// <summary>
        /// The part of another buffer from startPos, length bytes long (copied).
        /// </summary>
        public ASCIIStringBuffer(IASCIIStringBuffer buffer, int startPos, int length)
            : this(length)
        {
            Buffer.BlockCopy(buffer.InternalBuffer, startPos, _buffer, 0, length);
            _length = length;
        }

        /// <summary>
        /// Reads length bytes (or up to the stream's end) from the stream's current position.
        /// </summary>
        public ASCIIStringBuffer(Stream stream, int length)
            : this(length)
        {
            int read;
            Append(stream, length, out read);
        }

        #region IASCIIStringBuffer Members

        /// <summary>
        /// The number of bytes in use; setting it after bytes were written straight into
        /// InternalBuffer takes them in (the buffer grows to hold the length).
        /// </summary>
        public int Length
        {
            get { return _length; }
            set
            {
                EnsureCapacity(value);
                _length = value;
            }
        }

        public byte[] InternalBuffer
        {
            get { return _buffer; }
        }

        public Stream GetStream()
        {
            return new ASCIIStringStream(this);
        }

        public byte[] GetBufferCopy()
        {
            byte[] copy = new byte[_length];
            Buffer.BlockCopy(_buffer, 0, copy, 0, _length);
            return copy;
        }

        /// <summary>
        /// An unknown or empty name keeps the current character set.
        /// </summary>
        public void SetCharacterSet(string charset)
        {
            if (!string.IsNullOrEmpty(charset))
            {
                try
                {
                    _characterSet = Encoding.GetEncoding(charset.Trim('"', ' '));
                }
                catch (ArgumentException)
                {
                }
            }
        }

        public void Append(string value)
        {
            Append(_characterSet.GetBytes(value));
        }

        public void Append(byte[] value)
        {
            Append(value, 0, value.Length);
        }

        public void Append(byte[] value, int offset, int count)
        {
            Write(_length, value, offset, count);
        }

        public void Append(Stream stream, int count, out int read)
        {
            EnsureCapacity(_length + count);
            read = 0;
            int n;
            while (read != count && (n = stream.Read(_buffer, _length, count - read)) != 0)
            {
                _length += n;
                read += n;
            }
        }

        /// <summary>
        /// Appends up to count bytes of a COM stream (the store's ADO stream of the Exchange edition); read tells how many.
        /// </summary>
        public void Append(System.Runtime.InteropServices.ComTypes.IStream stream, int count, out int read)
        {
            EnsureCapacity(_length + count);
            byte[] chunk = new byte[count];
            IntPtr readPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(int));
            try
            {
                stream.Read(chunk, count, readPointer);
                read = System.Runtime.InteropServices.Marshal.ReadInt32(readPointer);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(readPointer);
            }
            Write(_length, chunk, 0, read);
        }

        public void Replace(string oldValue, string newValue, int startIndex, int count)
        {
            Replace(_characterSet.GetBytes(oldValue), _characterSet.GetBytes(newValue), startIndex, count);
        }

        public void Replace(byte[] oldValue, byte[] newValue, int startIndex, int count)
        {
            if (oldValue.Length == 0)
            {
                return;
            }

            int end = startIndex + count;
            int index = startIndex;
            while ((index = IndexOf(oldValue, index, end - index, false)) != -1)
            {
                int shift = newValue.Length - oldValue.Length;
                Splice(index, oldValue.Length, newValue);
                index += newValue.Length;
                end += shift;
            }
        }

        public int IndexOf(string value, int startIndex, int count, bool ignoreCase)
        {
            return IndexOf(_characterSet.GetBytes(value), startIndex, count, ignoreCase);
        }

        public void Remove(int startIndex, int count)
        {
            Splice(startIndex, count, new byte[0]);
        }

        /// <summary>
        /// Cuts the buffer off at startIndex.
        /// </summary>
        public void Remove(int startIndex)
        {
            Remove(startIndex, _length - startIndex);
        }

        /// <summary>
        /// Inserts the text (in the buffer's character set) at the position.
        /// </summary>
        public void InsertAt(string value, int position)
        {
            Splice(position, 0, _characterSet.GetBytes(value));
        }

        /// <summary>
        /// The count bytes from startIndex, decoded with the buffer's character set.
        /// </summary>
        public string Substring(int startIndex, int count)
        {
            return _characterSet.GetString(_buffer, startIndex, count);
        }

        public void Clear()
        {
            _length = 0;
        }

        public IASCIIStringBuffer Clone()
        {
            ASCIIStringBuffer clone = new ASCIIStringBuffer(GetBufferCopy(), BufferInitializationStrategyEnum.UseExistingBuffer);
            clone._characterSet = _characterSet;
            return clone;
        }

        #endregion

        /// <summary>
        /// The content decoded with the buffer's character set.
        /// </summary>
        public override string ToString()
        {
            return _characterSet.GetString(_buffer, 0, _length);
        }

        protected override void DisposeReference(bool disposing)
        {
            _buffer = new byte[0];
            _length = 0;
        }

        #region Internal

        internal void Write(int position, byte[] value, int offset, int count)
        {
            EnsureCapacity(position + count);
            Buffer.BlockCopy(value, offset, _buffer, position, count);
            if (position + count > _length)
            {
                _length = position + count;
            }
        }

        public int IndexOf(byte[] value, int startIndex, int count, bool ignoreCase)
        {
            int last = Math.Min(startIndex + count, _length) - value.Length;
            for (int i = startIndex; i <= last; i++)
            {
                int j = 0;
                while (j != value.Length && (ignoreCase ? ToLower(_buffer[i + j]) == ToLower(value[j]) : _buffer[i + j] == value[j]))
                {
                    j++;
                }
                if (j == value.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        private static byte ToLower(byte b)
        {
            return (b >= 'A' && b <= 'Z') ? (byte)(b + 32) : b;
        }

        /// <summary>
        /// Replaces count bytes at index with the given bytes, moving the rest of the content.
        /// </summary>
        private void Splice(int index, int count, byte[] value)
        {
            int tail = _length - index - count;
            EnsureCapacity(index + value.Length + tail);
            Buffer.BlockCopy(_buffer, index + count, _buffer, index + value.Length, tail);
            Buffer.BlockCopy(value, 0, _buffer, index, value.Length);
            _length = index + value.Length + tail;
        }

        private void EnsureCapacity(int capacity)
        {
            if (capacity > _buffer.Length)
            {
                byte[] buffer = new byte[Math.Max(capacity, _buffer.Length * 2)];
                Buffer.BlockCopy(_buffer, 0, buffer, 0, _length);
                _buffer = buffer;
            }
        }

        #endregion
    }
}
