using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Sockets.SSL;

namespace PellaLor.Common.Net.Sockets
{
	/// <summary>
	/// A socket accepted by a server, read and written asynchronously
	/// </summary>
	public sealed class SecureServerSocketEx : SecureSocketBase
	{
		private const int READ_BUFFER_SIZE = 8192;

		private Socket _socket;
		private readonly bool _ownsSocket;
		private readonly byte[] _readBuffer = new byte[READ_BUFFER_SIZE];
		private int _closed;
		private readonly SSLSecurityTypeEnum _securityType;
		private readonly X509Certificate _certificate;
		private readonly SslProtocols _sslProtocols;
		private SslStream _sslStream;

		private SecureServerSocketEx(Socket socket, bool ownsSocket)
			: this(socket, ownsSocket, SSLSecurityTypeEnum.None, null, SslProtocols.None)
		{
		}

		private SecureServerSocketEx(Socket socket, bool ownsSocket, SSLSecurityTypeEnum securityType,
			X509Certificate certificate, SslProtocols sslProtocols)
		{
			_socket = socket;
			_ownsSocket = ownsSocket;
			_securityType = securityType;
			_certificate = certificate;
			_sslProtocols = sslProtocols;
		}

		/// <summary>
		/// Wraps an accepted socket that starts plain and turns to TLS with the certificate when the peer asks for it
		/// (STARTTLS, see AuthenticateAsServer)
		/// </summary>
		public static SecureServerSocketEx CreateExplicitSecuritySocket(Socket socket, bool ownsSocket,
			X509Certificate certificate, SslProtocols sslProtocols)
		{
			return new SecureServerSocketEx(socket, ownsSocket, SSLSecurityTypeEnum.Explicit, certificate, sslProtocols);
		}

		/// <summary>
		/// Wraps an accepted socket that speaks TLS with the certificate from its first byte
		/// </summary>
		public static SecureServerSocketEx CreateImplicitSecuritySocket(Socket socket, bool ownsSocket,
			X509Certificate certificate, SslProtocols sslProtocols)
		{
			SecureServerSocketEx result = new SecureServerSocketEx(socket, ownsSocket, SSLSecurityTypeEnum.Implicit, certificate, sslProtocols);
			result.AuthenticateAsServer(null);
			return result;
		}

		/// <summary>
		/// Turns the connection to TLS as its server, with the certificate of the socket; the data read from now on is
		/// decrypted. Bytes the peer sent before the handshake and that are still unread in the receive buffer would be
		/// part of the handshake, so the buffer must be empty.
		/// </summary>
		public void AuthenticateAsServer(IASCIIStringBuffer receiveBuffer)
		{
			if (_certificate == null)
			{
				throw new InvalidOperationException("No server certificate for TLS");
			}
			if (receiveBuffer != null && receiveBuffer.Length != 0)
			{
				throw new InvalidOperationException("Data received before the TLS handshake");
			}
			SslStream sslStream = new SslStream(new NetworkStream(_socket, false), false);
			sslStream.AuthenticateAsServer(_certificate, false, _sslProtocols, false);
			_sslStream = sslStream;
		}

		/// <summary>
		/// Wraps an accepted socket without transport security
		/// </summary>
		/// <param name="socket">The accepted socket</param>
		/// <param name="ownsSocket"><c>true</c> if closing this object closes the socket</param>
		public static SecureServerSocketEx CreatePlainSocket(Socket socket, bool ownsSocket)
		{
			return new SecureServerSocketEx(socket, ownsSocket);
		}

		#region Properties
		public Socket InternalSocket
		{
			get { return _socket; }
		}

		public SSLSecurityTypeEnum SecurityType
		{
			get { return _securityType; }
		}

		/// <summary>
		/// <c>true</c> once the connection speaks TLS
		/// </summary>
		public bool HasSslStream
		{
			get { return _sslStream != null; }
		}

		public bool ConnectionValid
		{
			get { return _socket != null && _closed == 0; }
		}

		public int SendTimeout
		{
			get { return _socket.SendTimeout; }
			set { _socket.SendTimeout = value; }
		}

		public int ReceiveTimeout
		{
			get { return _socket.ReceiveTimeout; }
			set { _socket.ReceiveTimeout = value; }
		}
		#endregion Properties

		#region Reading
		/// <summary>
		/// Starts one asynchronous read; its data comes through OnDataRead
		/// </summary>
		public void BeginRead()
		{
			try
			{
				if (_sslStream != null)
				{
					_sslStream.BeginRead(_readBuffer, 0, _readBuffer.Length, ReadCallback, null);
				}
				else
				{
					_socket.BeginReceive(_readBuffer, 0, _readBuffer.Length, SocketFlags.None, ReadCallback, null);
				}
			}
			catch (Exception ex)
			{
				Fail(ex);
			}
		}

		private void ReadCallback(IAsyncResult ar)
		{
			int read;
			try
			{
				Socket socket = _socket;
				if (socket == null)
				{
					return;
				}
				read = _sslStream != null ? _sslStream.EndRead(ar) : socket.EndReceive(ar);
			}
			catch (Exception ex)
			{
				if (IsTimeout(ex))
				{
					RaiseTimeout();
					return;
				}
				Fail(ex);
				return;
			}

			RaiseDataRead(_readBuffer, 0, read == 0 ? -1 : read);
		}
		#endregion Reading

		#region Writing
		/// <summary>
		/// Writes the data before returning
		/// </summary>
		public void Write(byte[] buffer, int offset, int count)
		{
			if (_sslStream != null)
			{
				_sslStream.Write(buffer, offset, count);
				return;
			}
			while (count > 0)
			{
				int sent = _socket.Send(buffer, offset, count, SocketFlags.None);
				offset += sent;
				count -= sent;
			}
		}

		/// <summary>
		/// Writes the data asynchronously; OnDataWritten follows when all of it has been sent
		/// </summary>
		public void BeginWrite(byte[] buffer, int offset, int count)
		{
			try
			{
				// The caller may release its buffer once this returns, so a copy is sent
				byte[] data = new byte[count];
				Buffer.BlockCopy(buffer, offset, data, 0, count);
				if (_sslStream != null)
				{
					_sslStream.BeginWrite(data, 0, count, WriteCallback, null);
				}
				else
				{
					_socket.BeginSend(data, 0, count, SocketFlags.None, WriteCallback, null);
				}
			}
			catch (Exception ex)
			{
				Fail(ex);
			}
		}

		private void WriteCallback(IAsyncResult ar)
		{
			try
			{
				Socket socket = _socket;
				if (socket == null)
				{
					return;
				}
				if (_sslStream != null)
				{
					_sslStream.EndWrite(ar);
				}
				else
				{
					socket.EndSend(ar);
				}
			}
			catch (Exception ex)
			{
				Fail(ex);
				return;
			}

			RaiseDataWritten();
		}
		#endregion Writing

		#region Closing
		private static bool IsTimeout(Exception ex)
		{
			SocketException socketException = (ex as SocketException) ?? (ex.InnerException as SocketException);
			return socketException != null && socketException.SocketErrorCode == SocketError.TimedOut;
		}

		private void Fail(Exception ex)
		{
			if (ConnectionValid)
			{
				if (!(ex is SocketException) && !(ex is ObjectDisposedException))
				{
					RaiseError(ex);
				}
				Close();
			}
		}

		/// <summary>
		/// Closes the connection once; OnClose follows
		/// </summary>
		public void Close()
		{
			if (Interlocked.Exchange(ref _closed, 1) == 0)
			{
				// Dispose, on the thread that stops the server, clears the field while an I/O callback closes
				Socket socket = _socket;
				if (_ownsSocket && socket != null)
				{
					try
					{
						socket.Shutdown(SocketShutdown.Both);
					}
					catch (SocketException)
					{
					}
					catch (ObjectDisposedException)
					{
					}
					if (_sslStream != null)
					{
						_sslStream.Dispose();
					}
					socket.Close();
				}
				RaiseClose();
			}
		}

		protected override void Dispose(bool disposing)
		{
			Close();
			_socket = null;
			base.Dispose(disposing);
		}
		#endregion Closing
	}
}
