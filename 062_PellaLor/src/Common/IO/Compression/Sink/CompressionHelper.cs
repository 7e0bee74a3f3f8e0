/*
 * Converts streams into in-memory compressed or decompressed copies using Zip (deflate) or LZ4,
 * and maps a text setting to the compression type used. Each copy method reads the input stream
 * from its current position into a new MemoryStream, rewinds that stream and returns it.
 */
using System.IO;
using PellaLor.Common.IO.Compression.LZ4;
using PellaLor.Common.IO.Compression.Zip.Compression.Streams;

namespace PellaLor.Common.IO.Compression.Sink
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal static class CompressionHelper
    {
        /// <summary>
        /// Returns CompressionType based by its XML presentation
        /// </summary>
        /// <param name="compressionType"></param>
        /// <returns></returns>
        internal static CompressionTypeEnum ConvertCompressionType(string compressionType)
        {
            // "LZ4" selects LZ4 and "yes" selects Zip; any other value, including null, gives
            // None.
            switch (compressionType)
            {
                case "LZ4":
                    return CompressionTypeEnum.LZ4;
                case "yes":
                    return CompressionTypeEnum.Zip;
                default:
                    return CompressionTypeEnum.None;
            }
        }

        internal static Stream GetCompressedStreamCopy(Stream inStream, CompressionTypeEnum compressionType)
        {
            Stream resultStream = new MemoryStream();
            Stream compressorStream = null;
            switch (compressionType)
            {
                case CompressionTypeEnum.Zip:
                    // The deflater is created with level 9.
                    compressorStream = new DeflaterOutputStream(resultStream, new PellaLor.Common.IO.Compression.Zip.Compression.Deflater(9));
                    break;
                case CompressionTypeEnum.LZ4:
                    // The LZ4 arguments match those used for decompression in
                    // GetUncompressedStreamCopy.
                    compressorStream = new LZ4Stream(resultStream, System.IO.Compression.CompressionMode.Compress, true, true, (1024 * 1024));
                    break;
            }
            Functions.StreamCopy(inStream, compressorStream);

            // Finish ends the deflate data so its last compressed bytes reach resultStream. The
            // compressor is flushed but not closed, which leaves resultStream open for the caller.
            if (compressorStream is DeflaterOutputStream)
            {
                (compressorStream as DeflaterOutputStream).Finish();
            }
            compressorStream.Flush();

            // The result is rewound so the caller can read it from its first byte.
            resultStream.Seek(0, SeekOrigin.Begin);
            return resultStream;
        }

        internal static Stream GetUncompressedStreamCopy(Stream inStream, CompressionTypeEnum compressionType)
        {
            MemoryStream outStream = new MemoryStream();

            switch (compressionType)
            {
                case CompressionTypeEnum.Zip:
                    // Reassigning the local only wraps the caller's stream; the caller's variable
                    // is unchanged.
                    inStream = new InflaterInputStream(inStream);
                    break;
                case CompressionTypeEnum.LZ4:
                    inStream = new LZ4Stream(inStream, System.IO.Compression.CompressionMode.Decompress, true, true, (1024 * 1024));
                    break;
            }
            
            Functions.StreamCopy(inStream, outStream);
            // do not close decompressing stream because it would close the underlying stream too - outStream
            outStream.Seek(0, SeekOrigin.Begin);
            return outStream;
        }
    }
}
