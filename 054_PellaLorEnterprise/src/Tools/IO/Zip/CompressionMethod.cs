using System;

namespace PellaLor.Enterprise.Tools.IO.Zip
{
	/// <summary>
	/// The kind of compression used for an entry in an archive
	/// </summary>
	public enum CompressionMethod
	{
		/// <summary>
		/// A direct copy of the file contents
		/// </summary>
		Stored = 0,

		/// <summary>
		/// Common Zip compression method using LZ77 and Huffman codes, gives good compression in reasonable time
		/// </summary>
		Deflated = 8,

		/// <summary>
		/// An extension to Deflate with increased dictionary size
		/// </summary>
		Deflate64 = 9,

		/// <summary>
		/// BZip2 is an alternative compression method that gives very good compression but is slower.
		/// </summary>
		BZip2 = 11,

		/// <summary>
		/// WinZip special for AES encryption.
		/// </summary>
		WinZipAES = 99,
	}

	/// <summary>
	/// Defines the contents of the general bit flags field for an archive entry.
	/// </summary>
	[Flags]
	enum GeneralBitFlags
	{
		/// <summary>
		/// Bit 00 if set indicates that the file is encrypted
		/// </summary>
		Encrypted = 1,

		/// <summary>
		/// Bits 1 and 2  - Two bits defining the compression method (only for Method 6 Imploding and 8, 9 Deflating)
		/// </summary>
		Method = 6,

		/// <summary>
		/// Bit 3 if set indicates a trailing data desciptor is appended to the entry data
		/// </summary>
		Descriptor = 1 << 3,

		/// <summary>
		/// Bit 4 is reserved for use with method 8 for enhanced deflation
		/// </summary>
		Reserved = 1 << 4,

		/// <summary>
		/// Bit 5 if set indicates the file contains Pkzip compressed patched data.
		/// Requires version 2.7 or greater.
		/// </summary>
		Patched = 1 << 5,

		/// <summary>
		/// Bit 6 if set indicates strong encryption has been used for this entry.
		/// </summary>
		StrongEncryption = 1 << 6,

		/// <summary>
		/// Bit 12 is reserved for enhanced compression.
		/// </summary>
		EnhancedCompress = 1 << 12,

		/// <summary>
		/// Bit 13 if set indicates values in the local header are masked to hide 
		/// their actual values, and the central directory is encrypted.
		/// </summary>
		/// <remarks>
		/// Used when encrypting the central directory contents.
		/// </remarks>
		HeaderMasked = 1 << 13
	}
}
