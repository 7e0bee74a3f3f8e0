namespace PellaLor.Common.IO.Compression
{
    /// <summary>
    /// Hands out the compressor of a compression type.
    /// </summary>
    public static class CompressorFactory
    {
        /// <summary>
        /// Gets a compressor of the compression type.
        /// </summary>
        /// <param name="compressionType">None, Deflate or GZip.</param>
        /// <returns>The compressor.</returns>
        /// <exception cref="System.NotSupportedException">No compressor is known for the compression type.</exception>
        public static ICompressor GetCompressor(CompressionTypeEnum compressionType)
        {
            return new Compressor(compressionType);
        }
    }
}
