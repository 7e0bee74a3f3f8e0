using System;
using System.IO;

namespace PellaLor.Enterprise.Administration.HttpModules.Compress
{
	/// <summary>
	/// A write-only, forward-only wrapper around a response output stream. Subclasses must supply
	/// Write, since Stream declares it abstract.
	/// </summary>
	public abstract class HttpOutputFilter : Stream
	{
        /// <summary>
        /// The wrapped stream is owned by this filter: Close closes it.
        /// </summary>
        private readonly Stream _sink;

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpOutputFilter"/> class.
		/// </summary>
		/// <param name="baseStream">The base stream.</param>
        protected HttpOutputFilter(Stream baseStream)
        {
            _sink = baseStream;
        }

		/// <summary>
		/// Gets the base stream.
		/// </summary>
		/// <value>The stream that should be wrapped and filtered.</value>
        protected Stream BaseStream
		{
			get { return _sink; }
		}

		/// <summary>
		/// When overridden in a derived class, gets a value indicating whether the current stream supports reading.
		/// </summary>
		/// <returns>true if the stream supports reading; otherwise, false.</returns>
		public override bool CanRead
		{
			// Reading is never supported; Read throws.
			get { return false; }
		}

		/// <summary>
		/// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
		/// </summary>
		/// <returns>true if the stream supports seeking; otherwise, false.</returns>
		public override bool CanSeek
		{
			// Seeking is never supported, so Length, Position, Seek and SetLength all throw
			// NotSupportedException.
			get { return false; }
		}

		/// <summary>
		/// When overridden in a derived class, gets a value indicating whether the current stream supports writing.
		/// </summary>
		/// <returns>true if the stream supports writing; otherwise, false.</returns>
		public override bool CanWrite
		{
			// Writability follows the wrapped stream, so a closed or read-only sink reports false
			// here.
			get { return _sink.CanWrite; }
		}

		/// <summary>
		/// When overridden in a derived class, gets the length in bytes of the stream.
		/// </summary>
		/// <returns>A long value representing the length of the stream in bytes.</returns>
		/// <exception cref="T:System.NotSupportedException">
		/// A class derived from Stream does not support seeking. 
		/// </exception>
		/// <exception cref="T:System.ObjectDisposedException">
		/// Methods were called after the stream was closed.
		/// </exception>
		public override long Length
		{
			// The length of filtered output is unknown until the stream ends, so it is not
			// exposed.
			get { throw new NotSupportedException(); }
		}

		/// <summary>
		/// When overridden in a derived class, gets or sets the position within the current stream.
		/// </summary>
		/// <returns>The current position within the stream.</returns>
		/// <exception cref="T:System.IO.IOException">
		/// An I/O error occurs. 
		/// </exception>
		/// <exception cref="T:System.NotSupportedException">
		/// The stream does not support seeking. 
		/// </exception>
		/// <exception cref="T:System.ObjectDisposedException">
		/// Methods were called after the stream was closed.
		/// </exception>
		public override long Position
		{
			// Position cannot be read, even though writes advance through the sink.
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// When overridden in a derived class, sets the position within the current stream.
		/// </summary>
		/// <param name="offset">A byte offset relative to the <paramref name="direction"/> parameter. </param>
		/// <param name="direction">A value of type <see cref="T:System.IO.SeekOrigin"/> indicating the reference point used to obtain the new position. </param>
		/// <returns>The new position within the current stream.</returns>
		/// <exception cref="T:System.IO.IOException">
		/// An I/O error occurs. 
		/// </exception>
		/// <exception cref="T:System.NotSupportedException">
		/// The stream does not support seeking, such as if the stream is constructed from a pipe or console output. 
		/// </exception>
		/// <exception cref="T:System.ObjectDisposedException">
		/// Methods were called after the stream was closed.
		/// </exception>
		public override long Seek(long offset, SeekOrigin direction)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// When overridden in a derived class, sets the length of the current stream.
		/// </summary>
		/// <param name="length">The desired length of the current stream in bytes. </param>
		/// <exception cref="T:System.NotSupportedException">
		/// The stream does not support both writing and seeking. 
		/// </exception>
		/// <exception cref="T:System.IO.IOException">
		/// An I/O error occurs. 
		/// </exception>
		/// <exception cref="T:System.ObjectDisposedException">
		/// Methods were called after the stream was closed.
		/// </exception>
		public override void SetLength(long length)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// When overridden in a derived class, closes the current stream and releases any resources (such as sockets and file handles) associated with the current stream.
		/// </summary>
		/// <exception cref="T:System.IO.IOException">
		/// An I/O error occurs. 
		/// </exception>
		public override void Close()
		{
			// Subclasses that override Close must close their own encoder, which in turn closes or
			// finishes this sink.
			_sink.Close();
		}

		/// <summary>
		/// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
		/// </summary>
		/// <exception cref="T:System.IO.IOException">
		/// An I/O error occurs. 
		/// </exception>
		public override void Flush()
		{
			// This flushes only the sink. Subclasses holding buffered data override it to flush
			// their own stream.
			_sink.Flush();
		}

		/// <summary>
		/// When overridden in a derived class, reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
		/// </summary>
		/// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between <paramref name="offset"/> and (<paramref name="offset"/> + <paramref name="count"/> - 1) replaced by the bytes read from the current source. </param>
		/// <param name="offset">The zero-based byte offset in <paramref name="buffer"/> at which to begin storing the data read from the current stream. </param>
		/// <param name="count">The maximum number of bytes to be read from the current stream. </param>
		/// <returns>
		/// The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.
		/// </returns>
		/// <exception cref="T:System.ArgumentException">
		/// The sum of <paramref name="offset"/> and <paramref name="count"/> is larger than the buffer length. 
		/// </exception>
		/// <exception cref="T:System.ArgumentNullException">
		/// <paramref name="buffer"/> is null. 
		/// </exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">
		/// <paramref name="offset"/> or <paramref name="count"/> is negative. 
		/// </exception>
		/// <exception cref="T:System.IO.IOException">
		/// An I/O error occurs. 
		/// </exception>
		/// <exception cref="T:System.NotSupportedException">
		/// The stream does not support reading. 
		/// </exception>
		/// <exception cref="T:System.ObjectDisposedException">
		/// Methods were called after the stream was closed.
		/// </exception>
		public override int Read(byte[] buffer, int offset, int count)
		{
			// The filter only passes output downstream and holds nothing to read.
			throw new NotSupportedException();
		}
	}
}
