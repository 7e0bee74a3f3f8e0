using System.IO;
using System.Web;
using PellaLor.Common.IO.Compression.Zip.Compression;
using PellaLor.Common.IO.Compression.Zip.Compression.Streams;

namespace PellaLor.Enterprise.Administration.HttpModules.Compress
{
    ///<summary>
    /// Performs the "Deflate" compression scheme with the HTTP stream.
    ///</summary>
	public class DeflateFilter : CompressingFilter
    {
        /// <summary>
        /// Compressed output goes through this stream into the base stream; every write and close
        /// must use it.
        /// </summary>
        private readonly DeflaterOutputStream m_stream;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeflateFilter"/> class.
        /// </summary>
        /// <param name="baseStream">The base stream.</param>
        public DeflateFilter(Stream baseStream) : this(baseStream, CompressionLevels.Normal)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeflateFilter"/> class.
        /// </summary>
        /// <param name="baseStream">The base stream.</param>
        /// <param name="compressionLevel">
        /// The compression level to apply.
        ///</param>
        public DeflateFilter(Stream baseStream, CompressionLevels compressionLevel) : base(baseStream, compressionLevel)
        {
            // The deflater is chosen from the level once; the level cannot change afterwards.
            m_stream = new DeflaterOutputStream(baseStream, GetDeflater());
        }

        /// <summary>
        /// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
        /// </summary>
        /// <param name="buffer">An array of bytes. This method copies <paramref name="count"/> bytes from <paramref name="buffer"/> to the current stream. </param>
        /// <param name="offset">The byte offset in <paramref name="buffer"/> at which to begin copying bytes to the current stream. </param>
        /// <param name="count">The number of bytes to be written to the current stream. </param>
        /// <exception cref="T:System.ArgumentException">
        /// The sum of <paramref name="offset"/> and <paramref name="count"/> is greater than the buffer length. </exception>
        /// <exception cref="T:System.ArgumentNullException">
        /// <paramref name="buffer"/> is null. </exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// <paramref name="offset"/> or <paramref name="count"/> is negative. </exception>
        /// <exception cref="T:System.IO.IOException">
        /// An I/O error occurs. </exception>
        /// <exception cref="T:System.NotSupportedException">
        /// The stream does not support writing. </exception>
        /// <exception cref="T:System.ObjectDisposedException">
        ///     <see cref="M:System.IO.Stream.Write(System.Byte[],System.Int32,System.Int32)"/> was called after the stream was closed. </exception>
        /// <filterpriority>1</filterpriority>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // The header is added lazily on the first write. A response with no body therefore
            // never gets a Content-Encoding header.
            if (!HasWrittenHeaders) 
                WriteHeaders();

            m_stream.Write(buffer, offset, count);
        }

        /// <summary>
        /// Gets the content encoding.
        /// </summary>
        /// <value>The content encoding.</value>
        public override string ContentEncoding
        {
            get { return "deflate"; }
        }

        /// <summary>
        /// When overridden in a derived class, closes the current stream and releases any resources (such as sockets and file handles) associated with the current stream.
        /// </summary>
        /// <exception cref="T:System.IO.IOException">
        /// An I/O error occurs. </exception>
        /// <filterpriority>1</filterpriority>
        public override void Close()
        {
            // Closing the deflater stream writes the remaining compressed data. Writes after this
            // point are not expected. A response with no body got no Content-Encoding header, so it
            // stays empty.
            if (!HasWrittenHeaders)
                base.Close();
            else
                m_stream.Close();
        }

        /// <summary>
        /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
        /// </summary>
        /// <exception cref="T:System.IO.IOException">
        /// An I/O error occurs. </exception>
        /// <filterpriority>2</filterpriority>
        public override void Flush()
        {
            // Flush forwards to the deflater stream, so buffered input is pushed toward the
            // response rather than left in the encoder.
            m_stream.Flush();
        }

        private Deflater GetDeflater()
        {
            // Only High and Low choose their own levels, 9 and 1. Less and More are treated
            // exactly like Normal, including any unknown value.
            switch (CompressionLevel)
            {
                case CompressionLevels.High:
                    return (new Deflater(9, true));

                case CompressionLevels.Low:
                    return (new Deflater(1, true));

                case CompressionLevels.Normal:
                case CompressionLevels.Less:
                case CompressionLevels.More:
                default:
                    return (new Deflater(-1, true));
            }
        }
    }
}
