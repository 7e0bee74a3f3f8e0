namespace PellaLor.Common.IO.Compression
{
    /// <summary>
    /// A compressor of one compression type, handed out by <see cref="CompressorFactory"/>.
    /// </summary>
    public interface ICompressor
    {
        /// <summary>
        /// Gets the compression type the compressor writes and reads.
        /// </summary>
        CompressionTypeEnum CompressionType { get; }

        /// <summary>
        /// Compresses a whole buffer.
        /// </summary>
        /// <param name="inBuffer">The data to compress.</param>
        /// <param name="outBuffer">The compressed data, or null when the compression failed.</param>
        /// <returns>True when the data was compressed.</returns>
        bool CompressBuffer(byte[] inBuffer, out byte[] outBuffer);

        /// <summary>
        /// Decompresses a whole buffer written by <see cref="CompressBuffer"/>.
        /// </summary>
        /// <param name="inBuffer">The compressed data.</param>
        /// <param name="outBuffer">The original data, or null when the data could not be read.</param>
        /// <returns>True when the data was decompressed.</returns>
        bool DecompressBuffer(byte[] inBuffer, out byte[] outBuffer);

        /// <summary>
        /// Creates a stream that a mail is written into; what is written reaches outStream
        /// compressed once the returned stream is closed.
        /// </summary>
        /// <param name="outStream">The stream that receives the compressed data.</param>
        /// <returns>The stream to write the mail into.</returns>
        CompressMailStream CreateCompressMailStream(System.IO.Stream outStream);
    }
}
