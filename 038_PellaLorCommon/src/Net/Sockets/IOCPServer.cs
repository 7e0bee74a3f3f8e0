using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Common.Net.Sockets
{
	/// <summary>
	/// A TCP server that accepts connections asynchronously on one address and port and hands each accepted socket to
	/// a client handler of the derived server, which reads and writes on it until the connection closes
	/// </summary>
	public abstract class IOCPServer : IDisposable
	{
		private const int DEFAULT_TIMEOUT_MILLISECONDS = 5 * 60 * 1000;
		private const int LISTEN_BACKLOG = 100;

		protected readonly TcpListener _tcpListener;
		protected int _sendTimeout = DEFAULT_TIMEOUT_MILLISECONDS;
		protected int _receiveTimeout = DEFAULT_TIMEOUT_MILLISECONDS;

		private readonly IPEndPoint _ipEndPoint;
		private readonly List<IServerClientHandler> _clientHandlers = new List<IServerClientHandler>();
		private volatile bool _isListening;

		protected IOCPServer(IPAddress address, int port)
		{
			_ipEndPoint = new IPEndPoint(address, port);
			_tcpListener = new TcpListener(_ipEndPoint);
		}

		#region Properties
		/// <summary>
		/// The address and port the server listens on
		/// </summary>
		public IPEndPoint IPEndPoint
		{
			get { return _ipEndPoint; }
		}

		public bool IsListening
		{
			get { return _isListening; }
		}

		public int SendTimeout
		{
			get { return _sendTimeout; }
			set { _sendTimeout = value; }
		}

		public int ReceiveTimeout
		{
			get { return _receiveTimeout; }
			set { _receiveTimeout = value; }
		}

		/// <summary>
		/// The number of open connections
		/// </summary>
		public int ConnectionCount
		{
			get
			{
				lock (_clientHandlers)
				{
					return _clientHandlers.Count;
				}
			}
		}
		#endregion Properties

		/// <summary>
		/// Creates the handler of an accepted connection; <c>null</c> when the connection is refused
		/// </summary>
		protected abstract IServerClientHandler CreateClientHandler(Socket sockToClient);

		#region Listening
		/// <summary>
		/// Binds the address and port and starts accepting connections
		/// </summary>
		/// <returns><c>false</c> if the address and port could not be bound</returns>
		public virtual bool BeginListening()
		{
			if (_isListening)
			{
				return true;
			}
			try
			{
				_tcpListener.Start(LISTEN_BACKLOG);
				_isListening = true;
				_tcpListener.BeginAcceptSocket(OnAccept, null);
				return true;
			}
			catch (SocketException ex)
			{
				_isListening = false;
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
				}
				return false;
			}
		}

		/// <summary>
		/// Stops accepting connections and closes the open ones
		/// </summary>
		public virtual void EndListening()
		{
			if (!_isListening)
			{
				return;
			}
			_isListening = false;
			_tcpListener.Stop();

			IServerClientHandler[] handlers;
			lock (_clientHandlers)
			{
				handlers = _clientHandlers.ToArray();
				_clientHandlers.Clear();
			}
			foreach (IServerClientHandler handler in handlers)
			{
				try
				{
					handler.Dispose();
				}
				catch (Exception)
				{
				}
			}
		}

		private void OnAccept(IAsyncResult ar)
		{
			Socket sockToClient = null;
			try
			{
				sockToClient = _tcpListener.EndAcceptSocket(ar);
			}
			catch (ObjectDisposedException)
			{
			}
			catch (SocketException)
			{
			}
			catch (InvalidOperationException)
			{
			}

			if (_isListening)
			{
				try
				{
					_tcpListener.BeginAcceptSocket(OnAccept, null);
				}
				catch (Exception)
				{
				}
			}

			if (sockToClient == null)
			{
				return;
			}
			if (!_isListening)
			{
				sockToClient.Close();
				return;
			}

			IServerClientHandler handler = null;
			try
			{
				sockToClient.SendTimeout = _sendTimeout;
				sockToClient.ReceiveTimeout = _receiveTimeout;
				handler = CreateClientHandler(sockToClient);
				if (handler == null)
				{
					sockToClient.Close();
					return;
				}
				lock (_clientHandlers)
				{
					_clientHandlers.Add(handler);
				}
				handler.OnConnectionClose = OnConnectionClose;
				handler.StartRead();
			}
			catch (Exception ex)
			{
				if (handler != null)
				{
					OnConnectionClose(handler);
				}
				else
				{
					sockToClient.Close();
				}
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Medium);
				}
			}
		}

		private void OnConnectionClose(IServerClientHandler handler)
		{
			lock (_clientHandlers)
			{
				_clientHandlers.Remove(handler);
			}
			handler.Dispose();
		}
		#endregion Listening

		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				EndListening();
			}
		}
		#endregion IDisposable Members
	}
}
