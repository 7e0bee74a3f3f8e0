using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Compression
{
    [ComVisible(false)]
    public enum CompressionTypeEnum : byte
    {
        /// <summary>
        /// Values are set explicitly and fit in one byte, so changing one alters what a stored byte
        /// decodes to.
        /// </summary>
        None = 0x00,
        Zip = 0x01,
        LZF = 0x02,
        LZMA = 0x03,
        CAB = 0x04,
        Smaz = 0x05,
        LZ4 = 0x06,
        TAR = 0x07,
        /// <summary>
        /// Deflate in a zlib frame (DeflaterOutputStream/InflaterInputStream); the quarantine
        /// action writes it as Deflate and its service reads it back as DeflateCompression.
        /// </summary>
        Deflate = 0x08,
        DeflateCompression = Deflate,
        GZip = 0x09
    }
}
