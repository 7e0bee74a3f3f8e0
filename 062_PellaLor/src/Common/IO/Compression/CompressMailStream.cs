using System;
using System.IO;

namespace PellaLor.Common.IO.Compression
{
    /// <summary>
    /// The write-only stream a mail is written into by <see cref="ICompressor.CreateCompressMailStream"/>:
    /// every write goes through the compressor's encoder to the output stream, and closing the
    /// stream writes the end of the compressed data.
    /// </summary>
    public sealed class CompressMailStream : Stream
    {
        /// <summary>
        /// The encoder over the output stream (the output stream itself when nothing is compressed).
        /// </summary>
        private readonly Stream _encoder;

        /// <summary>
        /// The compression type of the data written.
        /// </summary>
        private readonly CompressionTypeEnum _compressionType;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompressMailStream"/> class.
        /// </summary>
        /// <param name="encoder">The encoder that writes to the output stream.</param>
        /// <param name="compressionType">The compression type of the data written.</param>
        internal CompressMailStream(Stream encoder, CompressionTypeEnum compressionType)
        {
            if (encoder == null)
            {
                throw new ArgumentNullException("encoder");
            }
            _encoder = encoder;
            _compressionType = compressionType;
        }

        /// <summary>
        /// Gets the compression type of the data written.
        /// </summary>
        public CompressionTypeEnum CompressionType
        {
            get { return _compressionType; }
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return _encoder.CanWrite; }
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

        public override void Write(byte[] buffer, int offset, int count)
        {
            _encoder.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            _encoder.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Disposing the encoder writes the end of the compressed data.
                    _encoder.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
