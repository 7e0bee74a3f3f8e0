using System;
using System.IO;
using System.IO.Compression;
using PellaLor.Common.IO.Compression.Zip.Checksums;

namespace PellaLor.Common.IO.Compression.Zip.Compression.Streams
{
	/// <summary>
	/// A stream that compresses what is written to it into the zlib format (RFC 1950): a two byte
	/// header, the deflate data, and the Adler32 checksum of the data (the bare deflate data when
	/// the deflater has no zlib header). <see cref="Finish"/> ends the
	/// data without closing the stream underneath; Close ends it and closes that stream too.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DeflaterOutputStream : Stream
	{
		readonly Stream baseOutputStream;
		readonly Deflater deflater;
		readonly Adler32 adler = new Adler32();
		DeflateStream deflateStream;
		bool headerWritten;
		bool finished;

		/// <summary>
		/// Creates a new DeflaterOutputStream writing to the given stream with the given deflater.
		/// </summary>
		public DeflaterOutputStream(Stream baseOutputStream, Deflater deflater)
		{
			if (baseOutputStream == null) {
				throw new ArgumentNullException("baseOutputStream");
			}
			if (deflater == null) {
				throw new ArgumentNullException("deflater");
			}
			this.baseOutputStream = baseOutputStream;
			this.deflater = deflater;
		}

		void WriteHeader()
		{
			if (headerWritten) {
				return;
			}
			headerWritten = true;
			if (deflater.NoZlibHeader) {
				deflateStream = new DeflateStream(baseOutputStream, deflater.CompressionLevel, true);
				return;
			}

			// CMF: deflate with a 32K window; FLG: the level, and a check making CMF * 256 + FLG a
			// multiple of 31.
			int header = (0x78 << 8) | (deflater.ZlibLevel << 6);
			header += 31 - (header % 31);
			baseOutputStream.WriteByte((byte)(header >> 8));
			baseOutputStream.WriteByte((byte)header);
			deflateStream = new DeflateStream(baseOutputStream, deflater.CompressionLevel, true);
		}

		/// <summary>
		/// Writes what is still in the deflater and the checksum; nothing can be written after it.
		/// </summary>
		public virtual void Finish()
		{
			if (finished) {
				return;
			}
			WriteHeader();
			finished = true;

			// Disposing the DeflateStream writes the last block; the stream underneath stays open.
			deflateStream.Dispose();
			deflateStream = null;
			if (deflater.NoZlibHeader) {
				baseOutputStream.Flush();
				return;
			}

			uint checksum = (uint)adler.Value;
			baseOutputStream.WriteByte((byte)(checksum >> 24));
			baseOutputStream.WriteByte((byte)(checksum >> 16));
			baseOutputStream.WriteByte((byte)(checksum >> 8));
			baseOutputStream.WriteByte((byte)checksum);
			baseOutputStream.Flush();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (finished) {
				throw new InvalidOperationException("DeflaterOutputStream is finished");
			}
			WriteHeader();
			adler.Update(buffer, offset, count);
			deflateStream.Write(buffer, offset, count);
		}

		public override void Flush()
		{
			if (deflateStream != null) {
				deflateStream.Flush();
			}
			baseOutputStream.Flush();
		}

		protected override void Dispose(bool disposing)
		{
			try {
				if (disposing) {
					Finish();
					baseOutputStream.Dispose();
				}
			} finally {
				base.Dispose(disposing);
			}
		}

		public override bool CanRead {
			get { return false; }
		}

		public override bool CanSeek {
			get { return false; }
		}

		public override bool CanWrite {
			get { return !finished; }
		}

		public override long Length {
			get { return baseOutputStream.Length; }
		}

		public override long Position {
			get { return baseOutputStream.Position; }
			set { throw new NotSupportedException("Position property not supported"); }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("DeflaterOutputStream Read not supported");
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException("DeflaterOutputStream Seek not supported");
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException("DeflaterOutputStream SetLength not supported");
		}
	}
}
