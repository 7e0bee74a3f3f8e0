using System;

namespace PellaLor.Common.IO.Compression.Zip.Compression
{
	/// <summary>
	/// The settings of a deflate compression, handed to a
	/// <see cref="Streams.DeflaterOutputStream"/>; the compressing itself is done by the framework's
	/// System.IO.Compression.DeflateStream.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class Deflater
	{
		readonly int level;
		readonly bool noZlibHeader;

		/// <summary>
		/// Creates a new deflater with the given compression level.
		/// </summary>
		/// <param name="level">
		/// 0 (no compression) to 9 (best compression), or -1 for the default
		/// </param>
		public Deflater(int level) : this(level, false)
		{
		}

		/// <summary>
		/// Creates a new deflater with the given compression level.
		/// </summary>
		/// <param name="level">
		/// 0 (no compression) to 9 (best compression), or -1 for the default
		/// </param>
		/// <param name="noZlibHeader">
		/// true to write the bare deflate data (RFC 1951), without the zlib header and checksum
		/// </param>
		public Deflater(int level, bool noZlibHeader)
		{
			if (level < -1 || level > 9) {
				throw new ArgumentOutOfRangeException("level");
			}
			this.level = level;
			this.noZlibHeader = noZlibHeader;
		}

		/// <summary>
		/// Whether the bare deflate data is written, without the zlib header and checksum.
		/// </summary>
		internal bool NoZlibHeader {
			get { return noZlibHeader; }
		}

		/// <summary>
		/// The framework's level for this level: 0 stores, 1 to 5 are fast, the rest the best.
		/// </summary>
		internal System.IO.Compression.CompressionLevel CompressionLevel {
			get {
				if (level == 0) {
					return System.IO.Compression.CompressionLevel.NoCompression;
				}
				if (level >= 1 && level <= 5) {
					return System.IO.Compression.CompressionLevel.Fastest;
				}
				return System.IO.Compression.CompressionLevel.Optimal;
			}
		}

		/// <summary>
		/// The FLEVEL field of the zlib header (RFC 1950): 0 fastest, 1 fast, 2 default, 3 best.
		/// </summary>
		internal int ZlibLevel {
			get {
				if (level >= 0 && level <= 1) {
					return 0;
				}
				if (level >= 2 && level <= 5) {
					return 1;
				}
				if (level == 6 || level == -1) {
					return 2;
				}
				return 3;
			}
		}
	}
}
