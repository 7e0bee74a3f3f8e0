/*
 * Copies a stream into a new MemoryStream in 1000-byte chunks, either deflating it at the best
 * compression level or inflating data deflated the same way. Both methods read the source from its
 * current position until Read returns zero and hand back the copy rewound to position zero.
 */
using System;
using System.IO;
using PellaLor.Enterprise.Tools.IO.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace PellaLor.Enterprise.Tools.IO.CompressionSink
{
	public class CompressionHelper
	{
        /// <summary>
        /// Compress the inStream
        /// </summary>
        /// <param name="inStream">Source to be compressed</param>
        /// <returns>Stream</returns>
        public static Stream GetCompressedStreamCopy(Stream inStream)
        {
            Stream outStream = new MemoryStream();
            DeflaterOutputStream compressingStream =
                new DeflaterOutputStream(outStream, new Deflater(Deflater.BEST_COMPRESSION));
            Byte[] buffer = new Byte[1000];
            int numberofread = inStream.Read( buffer, 0, 1000 );
            while( numberofread > 0 )
            {
                compressingStream.Write( buffer, 0, numberofread );
                numberofread = inStream.Read( buffer, 0, 1000 );
            }
            // Finish writes the compressed bytes still held by the deflater without closing
            // outStream; skipping it would leave the copy truncated.
            compressingStream.Finish();
            compressingStream.Flush();
            // Writing left the position at the end, so it is rewound for the caller to read from
            // the start.
            outStream.Seek(0, SeekOrigin.Begin);
            return outStream;
        }

        /// <summary>
        /// Get the compressed inStream
        /// </summary>
        /// <param name="inStream">The Compressed inStream</param>
        /// <returns>The uncompressed Stream</returns>
        public static Stream GetUncompressedStreamCopy(Stream inStream)
        {            
            MemoryStream outStream = new MemoryStream();
            // The wrapper inflates as it reads, so the loop below sees decompressed bytes until
            // the compressed data ends.
            inStream = new InflaterInputStream(inStream);
            Byte[] buffer = new Byte[1000];
            int numberofread = inStream.Read(buffer, 0, 1000);
            while (numberofread > 0)
            {
                outStream.Write(buffer, 0, numberofread);
                numberofread = inStream.Read(buffer, 0, 1000);
            }
            outStream.Seek(0, SeekOrigin.Begin);
            return outStream;            
        }
    }
}
