using System;
using System.Net.Sockets;
using System.Threading;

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

		private SecureServerSocketEx(Socket socket, bool ownsSocket)
		{
			_socket = socket;
			_ownsSocket = ownsSocket;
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
				_socket.BeginReceive(_readBuffer, 0, _readBuffer.Length, SocketFlags.None, ReadCallback, null);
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
				read = socket.EndReceive(ar);
			}
			catch (Exception ex)
			{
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
				_socket.BeginSend(data, 0, count, SocketFlags.None, WriteCallback, null);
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
				socket.EndSend(ar);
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
				if (_ownsSocket && _socket != null)
				{
					try
					{
						_socket.Shutdown(SocketShutdown.Both);
					}
					catch (SocketException)
					{
					}
					catch (ObjectDisposedException)
					{
					}
					_socket.Close();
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
