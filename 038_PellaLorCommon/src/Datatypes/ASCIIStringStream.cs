using System;
using System.IO;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// The stream that ASCIIStringBuffer.GetStream hands out: reads the buffer's content from
    /// the position, writes overwrite from the position and extend the buffer. Closing the
    /// stream leaves the buffer alone.
    /// </summary>
    public sealed class ASCIIStringStream : Stream
    {
        private readonly ASCIIStringBuffer _buffer;
        private long _position;

        internal ASCIIStringStream(ASCIIStringBuffer buffer)
        {
            _buffer = buffer;
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { return _buffer.Length; }
        }

        public override long Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int available = (int)Math.Max(0, Math.Min(count, _buffer.Length - _position));
            Buffer.BlockCopy(_buffer.InternalBuffer, (int)_position, buffer, offset, available);
            _position += available;
            return available;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _buffer.Write((int)_position, buffer, offset, count);
            _position += count;
        }

        /// <summary>
        /// Reads the next line from the position, with its line end (so an empty line reads as
        /// "\r\n"); null at the end of the buffer.
        /// </summary>
        public string ReadLine()
        {
            int length = _buffer.Length;
            int start = (int)_position;
            if (start >= length)
            {
                return null;
            }
            byte[] data = _buffer.InternalBuffer;
            int end = start;
            while (end < length && data[end] != (byte)'\n')
            {
                ++end;
            }
            if (end < length)
            {
                ++end;
            }
            _position = end;
            return System.Text.Encoding.ASCII.GetString(data, start, end - start);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    _position = offset;
                    break;
                case SeekOrigin.Current:
                    _position += offset;
                    break;
                default:
                    _position = _buffer.Length + offset;
                    break;
            }
            return _position;
        }

        /// <summary>
        /// Only shortening is supported: the content is cut at value.
        /// </summary>
        public override void SetLength(long value)
        {
            if (value < _buffer.Length)
            {
                _buffer.Remove((int)value, _buffer.Length - (int)value);
            }
        }
    }
}
