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
        GZip = 0x09,
        /// <summary>
        /// QuickLZ, the honeypot store's choice for its mails. No QuickLZ codec is at hand: its
        /// compressor fails, and the store keeps the mail uncompressed (NoCompression).
        /// </summary>
        QuickLZ = 0x0A,
        /// <summary>
        /// No compression, as the honeypot store names it.
        /// </summary>
        NoCompression = None,
        /// <summary>
        /// The middle way between speed and size, as the extended SMTP filtering names its default: Deflate.
        /// </summary>
        Medium = Deflate
    }
}
