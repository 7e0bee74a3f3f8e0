using System;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Net.Mail
{
	/// <summary>
	/// Turns the data of an SMTP DATA command into the mail as it was written, while it is received: the dot a sender
	/// puts before every line that begins with a dot (RFC 5321, 4.5.2) is taken out again, and the line that holds
	/// only a dot ends the data. Each call of Parse goes on where the last one stopped.
	/// </summary>
	public sealed class SMTPToMimeConverter
	{
		private const byte DOT = (byte)'.';
		private const byte CR = (byte)'\r';
		private const byte LF = (byte)'\n';

		private readonly IASCIIStringBuffer _buffer;
		private int _lineStart;
		private int _scanPosition;

		/// <param name="buffer">The received data; its first byte begins a line</param>
		public SMTPToMimeConverter(IASCIIStringBuffer buffer)
		{
			_buffer = buffer;
		}

		/// <summary>
		/// Takes out the stuffed dots of the lines received so far and looks for the end of the data
		/// </summary>
		/// <returns>The position of the CRLF before the line of the single dot (the mail ends there, the 5 bytes
		/// CRLF.CRLF end the data); <c>Int32.MinValue</c> while the end has not been received</returns>
		public int Parse()
		{
			while (true)
			{
				byte[] data = _buffer.InternalBuffer;
				int length = _buffer.Length;

				if (_scanPosition == _lineStart)
				{
					if (_lineStart >= length)
					{
						return Int32.MinValue;
					}
					if (data[_lineStart] == DOT)
					{
						if (_lineStart + 2 >= length)
						{
							// too little of the line to tell the end from a stuffed dot
							return Int32.MinValue;
						}
						if (data[_lineStart + 1] == CR && data[_lineStart + 2] == LF && _lineStart >= 2)
						{
							return _lineStart - 2;
						}
						_buffer.Remove(_lineStart, 1);
						continue;
					}
				}

				int lineFeed = Array.IndexOf(data, LF, _scanPosition, length - _scanPosition);
				if (lineFeed == -1)
				{
					_scanPosition = length;
					return Int32.MinValue;
				}
				_lineStart = _scanPosition = lineFeed + 1;
			}
		}
	}
}
