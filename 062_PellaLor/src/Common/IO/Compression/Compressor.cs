using System;
using System.IO;
using System.IO.Compression;
using PellaLor.Common.IO.Compression.Zip.Compression;
using PellaLor.Common.IO.Compression.Zip.Compression.Streams;

namespace PellaLor.Common.IO.Compression
{
    /// <summary>
    /// The compressor of one compression type: None (data passes unchanged), Deflate (a zlib
    /// frame, as the IPC sink writes Zip) or GZip.
    /// </summary>
    internal sealed class Compressor : ICompressor
    {
        /// <summary>
        /// The compression type written and read.
        /// </summary>
        private readonly CompressionTypeEnum _compressionType;

        /// <summary>
        /// Initializes a new instance of the <see cref="Compressor"/> class.
        /// </summary>
        /// <param name="compressionType">None, Deflate or GZip.</param>
        internal Compressor(CompressionTypeEnum compressionType)
        {
            switch (compressionType)
            {
                case CompressionTypeEnum.None:
                case CompressionTypeEnum.Deflate:
                case CompressionTypeEnum.GZip:
                case CompressionTypeEnum.QuickLZ:
                    _compressionType = compressionType;
                    break;
                default:
                    throw new NotSupportedException("No compressor for compression type " + compressionType);
            }
        }

        public CompressionTypeEnum CompressionType
        {
            get { return _compressionType; }
        }

        public bool CompressBuffer(byte[] inBuffer, out byte[] outBuffer)
        {
            outBuffer = null;
            try
            {
                using (MemoryStream outStream = new MemoryStream())
                {
                    using (Stream encoder = CreateEncoder(outStream))
                    {
                        encoder.Write(inBuffer, 0, inBuffer.Length);
                    }
                    outBuffer = outStream.ToArray();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool DecompressBuffer(byte[] inBuffer, out byte[] outBuffer)
        {
            outBuffer = null;
            try
            {
                using (MemoryStream inStream = new MemoryStream(inBuffer))
                using (Stream decoder = CreateDecoder(inStream))
                using (MemoryStream outStream = new MemoryStream())
                {
                    decoder.CopyTo(outStream);
                    outBuffer = outStream.ToArray();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public CompressMailStream CreateCompressMailStream(Stream outStream)
        {
            return new CompressMailStream(CreateEncoder(outStream), _compressionType);
        }

        /// <summary>
        /// Creates the encoder writing to outStream; disposing it ends the compressed data and
        /// closes outStream.
        /// </summary>
        private Stream CreateEncoder(Stream outStream)
        {
            switch (_compressionType)
            {
                case CompressionTypeEnum.Deflate:
                    return new DeflaterOutputStream(outStream, new Deflater(9));
                case CompressionTypeEnum.GZip:
                    return new GZipStream(outStream, CompressionMode.Compress);
                case CompressionTypeEnum.QuickLZ:
                    // no QuickLZ codec: CompressBuffer answers false and the caller keeps the data uncompressed
                    throw new NotSupportedException("No QuickLZ codec");
                default:
                    return outStream;
            }
        }

        /// <summary>
        /// Creates the decoder reading from inStream.
        /// </summary>
        private Stream CreateDecoder(Stream inStream)
        {
            switch (_compressionType)
            {
                case CompressionTypeEnum.Deflate:
                    return new InflaterInputStream(inStream);
                case CompressionTypeEnum.GZip:
                    return new GZipStream(inStream, CompressionMode.Decompress);
                case CompressionTypeEnum.QuickLZ:
                    throw new NotSupportedException("No QuickLZ codec");
                default:
                    return inStream;
            }
        }
    }
}
