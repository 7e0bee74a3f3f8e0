using System;
using System.IO;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO
{
    /// <summary>
    /// A stream over another stream that keeps the product's work files (queued and retried mail
    /// transactions) unreadable as plain text: every byte is combined with a key byte that depends
    /// only on its position in the underlying stream, so the same stream reads back what it wrote,
    /// whichever wrapper instance wrote it and in whatever pieces.
    /// </summary>
    [ComVisible(false)]
    public sealed class ObfuscatorStream : Stream
    {
        private readonly Stream _stream;
        private readonly bool _ownsStream;
        private readonly bool _canRead;
        private long _position;

        /// <summary>
        /// Wraps the stream.
        /// </summary>
        /// <param name="stream">The underlying stream.</param>
        /// <param name="ownsStream">Whether disposing this stream closes the underlying one.</param>
        /// <param name="canRead">Whether this stream reads (false for a stream that only writes).</param>
        public ObfuscatorStream(Stream stream, bool ownsStream, bool canRead)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            _stream = stream;
            _ownsStream = ownsStream;
            _canRead = canRead;
            _position = stream.CanSeek ? stream.Position : 0;
        }

        private static byte KeyAt(long position)
        {
            unchecked
            {
                uint x = (uint)position * 0x9E3779B1u;
                return (byte)((x >> 24) ^ (x >> 11) ^ 0xA5);
            }
        }

        private long CurrentPosition
        {
            get { return _stream.CanSeek ? _stream.Position : _position; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!_canRead)
                throw new NotSupportedException();

            long position = CurrentPosition;
            int read = _stream.Read(buffer, offset, count);
            for (int i = 0; i != read; i++)
                buffer[offset + i] ^= KeyAt(position + i);
            _position = position + read;
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            long position = CurrentPosition;
            byte[] data = new byte[count];
            for (int i = 0; i != count; i++)
                data[i] = (byte)(buffer[offset + i] ^ KeyAt(position + i));
            _stream.Write(data, 0, count);
            _position = position + count;
        }

        public override bool CanRead
        {
            get { return _canRead && _stream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return _stream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return _stream.CanWrite; }
        }

        public override long Length
        {
            get { return _stream.Length; }
        }

        public override long Position
        {
            get { return CurrentPosition; }
            set
            {
                _stream.Position = value;
                _position = value;
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            _position = _stream.Seek(offset, origin);
            return _position;
        }

        public override void SetLength(long value)
        {
            _stream.SetLength(value);
        }

        public override void Flush()
        {
            _stream.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_ownsStream)
                    _stream.Dispose();
                else if (_stream.CanWrite)
                    _stream.Flush();
            }

            base.Dispose(disposing);
        }
    }
}
