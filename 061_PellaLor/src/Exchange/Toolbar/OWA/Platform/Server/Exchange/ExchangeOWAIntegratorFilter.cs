namespace PellaLor.Exchange.Toolbar.OWA.Platform.Server.Exchange {
	#region Using Directives

	using System;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Text;

	#endregion

	/// <summary>
	/// The response filter of a web mail page: it gathers what the page writes and, when the response is flushed at
	/// its end, writes the integrator's content, in the response's encoding, to the filter it took over.
	/// </summary>
	[ComVisible(false)]
	internal sealed class ExchangeOWAIntegratorFilter : Stream {
		readonly Stream _sink;
		readonly Encoding _encoding;
		readonly ExchangeOWAIntegratorBase _integrator;
		readonly MemoryStream _content = new MemoryStream ();
		bool _closed;

		internal ExchangeOWAIntegratorFilter(Stream sink, Encoding encoding, ExchangeOWAIntegratorBase integrator) {
			_sink = sink;
			_encoding = encoding;
			_integrator = integrator;
		}

		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { return _content.Length; } }

		public override long Position {
			get { return _content.Position; }
			set { throw new NotSupportedException (); }
		}

		public override void Write(byte[] buffer, int offset, int count) {
			_content.Write ( buffer, offset, count );
		}

		/// <summary>
		/// The page is whole only when the response ends; earlier flushes keep gathering.
		/// </summary>
		public override void Flush() {
		}

		public override void Close() {
			if ( !_closed ) {
				_closed = true;
				byte[] data = _encoding.GetBytes ( _integrator.PerformIntegration ( _encoding.GetString ( _content.ToArray () ) ) );
				_sink.Write ( data, 0, data.Length );
				_sink.Flush ();
				_sink.Close ();
			}
			base.Close ();
		}

		public override int Read(byte[] buffer, int offset, int count) {
			throw new NotSupportedException ();
		}

		public override long Seek(long offset, SeekOrigin origin) {
			throw new NotSupportedException ();
		}

		public override void SetLength(long value) {
			throw new NotSupportedException ();
		}
	}
}
