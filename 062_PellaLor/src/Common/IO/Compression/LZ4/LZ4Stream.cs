using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using K4os.Compression.LZ4;

namespace PellaLor.Common.IO.Compression.LZ4
{
    /// <summary>
    /// A stream that LZ4-compresses what is written to it, or uncompresses what is read from it, in
    /// blocks of at most blockSize bytes; the block codec is the K4os.Compression.LZ4 package.
    /// Each block is written as its length, its stored length (both 32 bit, little endian) and its
    /// bytes; a block that LZ4 does not make smaller is stored as it is, with both lengths equal.
    /// Flush writes the block begun so far; Close writes it and closes the stream underneath.
    /// </summary>
    [ComVisible(false)]
    public class LZ4Stream : Stream
    {
        private readonly Stream _innerStream;
        private readonly CompressionMode _compressionMode;
        private readonly bool _highCompression;
        private readonly bool _interactiveRead;
        private readonly int _blockSize;

        private byte[] _buffer;
        private int _bufferLength;
        private int _bufferOffset;
        private bool _isDisposed;

        /// <summary>
        /// Creates the stream over innerStream.
        /// </summary>
        /// <param name="innerStream">The stream the compressed blocks are written to or read from</param>
        /// <param name="compressionMode">Compress to write, Decompress to read</param>
        /// <param name="highCompression">Compress slower and smaller (LZ4 HC); a reader needs no such choice</param>
        /// <param name="interactiveRead">A read returns as soon as it has the bytes of one block, rather than filling the caller's buffer</param>
        /// <param name="blockSize">The most bytes one block holds</param>
        public LZ4Stream(Stream innerStream, CompressionMode compressionMode, bool highCompression, bool interactiveRead, int blockSize)
        {
            if (innerStream == null)
            {
                throw new ArgumentNullException("innerStream");
            }
            if (blockSize <= 0)
            {
                throw new ArgumentOutOfRangeException("blockSize");
            }

            _innerStream = innerStream;
            _compressionMode = compressionMode;
            _highCompression = highCompression;
            _interactiveRead = interactiveRead;
            _blockSize = blockSize;
        }

        #region Writing

        private void WriteBlock()
        {
            if (_bufferLength == 0)
            {
                return;
            }

            byte[] encoded = new byte[LZ4Codec.MaximumOutputSize(_bufferLength)];
            int encodedLength = LZ4Codec.Encode(_buffer, 0, _bufferLength, encoded, 0, encoded.Length, _highCompression ? LZ4Level.L09_HC : LZ4Level.L00_FAST);

            WriteInt32(_bufferLength);
            if (encodedLength <= 0 || encodedLength >= _bufferLength)
            {
                WriteInt32(_bufferLength);
                _innerStream.Write(_buffer, 0, _bufferLength);
            }
            else
            {
                WriteInt32(encodedLength);
                _innerStream.Write(encoded, 0, encodedLength);
            }

            _bufferLength = 0;
        }

        private void WriteInt32(int value)
        {
            _innerStream.Write(BitConverter.GetBytes(value), 0, 4);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_compressionMode != CompressionMode.Compress)
            {
                throw new NotSupportedException("LZ4Stream opened to decompress cannot be written");
            }
            if (_buffer == null)
            {
                _buffer = new byte[_blockSize];
            }

            while (count > 0)
            {
                int chunk = Math.Min(count, _blockSize - _bufferLength);
                Buffer.BlockCopy(buffer, offset, _buffer, _bufferLength, chunk);
                _bufferLength += chunk;
                offset += chunk;
                count -= chunk;

                if (_bufferLength == _blockSize)
                {
                    WriteBlock();
                }
            }
        }

        public override void Flush()
        {
            if (_compressionMode == CompressionMode.Compress)
            {
                WriteBlock();
            }
            _innerStream.Flush();
        }

        #endregion

        #region Reading

        /// <summary>
        /// Reads the next block into the buffer; false at the end of the stream.
        /// </summary>
        private bool ReadBlock()
        {
            byte[] header = new byte[8];
            int headerLength = ReadFully(header, 8);
            if (headerLength == 0)
            {
                return false;
            }
            if (headerLength < 8)
            {
                throw new EndOfStreamException("LZ4 block header is cut short");
            }

            int length = BitConverter.ToInt32(header, 0);
            int storedLength = BitConverter.ToInt32(header, 4);
            if (length <= 0 || storedLength <= 0 || storedLength > length)
            {
                throw new InvalidDataException("LZ4 block header is corrupt");
            }

            byte[] stored = new byte[storedLength];
            if (ReadFully(stored, storedLength) < storedLength)
            {
                throw new EndOfStreamException("LZ4 block is cut short");
            }

            if (storedLength == length)
            {
                _buffer = stored;
            }
            else
            {
                _buffer = new byte[length];
                if (LZ4Codec.Decode(stored, 0, storedLength, _buffer, 0, length) != length)
                {
                    throw new InvalidDataException("LZ4 block is corrupt");
                }
            }

            _bufferLength = length;
            _bufferOffset = 0;
            return true;
        }

        private int ReadFully(byte[] buffer, int count)
        {
            int total = 0;
            while (total < count)
            {
                int read = _innerStream.Read(buffer, total, count - total);
                if (read == 0)
                {
                    break;
                }
                total += read;
            }
            return total;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_compressionMode != CompressionMode.Decompress)
            {
                throw new NotSupportedException("LZ4Stream opened to compress cannot be read");
            }

            int total = 0;
            while (total < count)
            {
                if (_bufferOffset == _bufferLength)
                {
                    if ((_interactiveRead && total > 0) || !ReadBlock())
                    {
                        break;
                    }
                }

                int chunk = Math.Min(count - total, _bufferLength - _bufferOffset);
                Buffer.BlockCopy(_buffer, _bufferOffset, buffer, offset + total, chunk);
                _bufferOffset += chunk;
                total += chunk;
            }
            return total;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && !_isDisposed)
                {
                    _isDisposed = true;
                    if (_compressionMode == CompressionMode.Compress)
                    {
                        WriteBlock();
                    }
                    _innerStream.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override bool CanRead
        {
            get { return _compressionMode == CompressionMode.Decompress; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return _compressionMode == CompressionMode.Compress; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}
