using System;
using System.IO;
using System.IO.Compression;

namespace PellaLor.Common.IO.Compression.Zip.Compression.Streams
{
	/// <summary>
	/// A stream that uncompresses zlib data (RFC 1950), as a <see cref="DeflaterOutputStream"/>
	/// writes it, from the stream underneath. The header is checked; the deflate data is read by the
	/// framework's System.IO.Compression.DeflateStream, which reads ahead, so the checksum after the
	/// data is not checked.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class InflaterInputStream : Stream
	{
		readonly Stream baseInputStream;
		DeflateStream inflateStream;

		/// <summary>
		/// Creates a new InflaterInputStream reading from the given stream.
		/// </summary>
		public InflaterInputStream(Stream baseInputStream)
		{
			if (baseInputStream == null) {
				throw new ArgumentNullException("baseInputStream");
			}
			this.baseInputStream = baseInputStream;
		}

		void ReadHeader()
		{
			int cmf = baseInputStream.ReadByte();
			int flg = baseInputStream.ReadByte();
			if (cmf < 0 || flg < 0) {
				throw new SharpZipBaseException("EOF in header");
			}
			if ((cmf & 0x0F) != 8 || ((cmf << 8) | flg) % 31 != 0) {
				throw new SharpZipBaseException("Header checksum illegal");
			}
			if ((flg & 0x20) != 0) {
				throw new SharpZipBaseException("Dictionary is not supported");
			}
			inflateStream = new DeflateStream(baseInputStream, CompressionMode.Decompress, true);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (inflateStream == null) {
				ReadHeader();
			}
			return inflateStream.Read(buffer, offset, count);
		}

		protected override void Dispose(bool disposing)
		{
			try {
				if (disposing) {
					if (inflateStream != null) {
						inflateStream.Dispose();
						inflateStream = null;
					}
					baseInputStream.Dispose();
				}
			} finally {
				base.Dispose(disposing);
			}
		}

		public override bool CanRead {
			get { return baseInputStream.CanRead; }
		}

		public override bool CanSeek {
			get { return false; }
		}

		public override bool CanWrite {
			get { return false; }
		}

		public override long Length {
			get { return baseInputStream.Length; }
		}

		public override long Position {
			get { return baseInputStream.Position; }
			set { throw new NotSupportedException("InflaterInputStream Position not supported"); }
		}

		public override void Flush()
		{
			baseInputStream.Flush();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("InflaterInputStream Write not supported");
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException("Seek not supported");
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException("InflaterInputStream SetLength not supported");
		}
	}
}
