using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Sockets;

namespace PellaLor.Common.Net.Http
{
	/// <summary>
	/// The product's HTTP server: listens on one address and port, hands every accepted connection
	/// to a client handler, and every request to the first request handler that serves it
	/// </summary>
	public abstract class HttpServer : IDisposable
	{
		private static readonly string[] ACCEPTED_VERBS = new string[] { "GET", "POST", "PUT", "DELETE" };

		private readonly IPAddress _address;
		private readonly int _port;
		private readonly string _physicalDirectory;
		private readonly List<IHttpServerRequestHandler> _requestHandlers = new List<IHttpServerRequestHandler>();
		private readonly List<IServerClientHandler> _clientHandlers = new List<IServerClientHandler>();
		private Socket _listener;

		#region Constructors
		/// <summary>
		/// Standard constructor
		/// </summary>
		/// <param name="address">Interface to listen on</param>
		/// <param name="port">Port to listen on</param>
		/// <param name="physicalDirectory">Folder no request may leave</param>
		protected HttpServer(IPAddress address, int port, string physicalDirectory)
		{
			_address = address;
			_port = port;
			_physicalDirectory = physicalDirectory ?? String.Empty;
		}
		#endregion Constructors

		#region Properties
		public string PhysicalDirectory
		{
			get { return _physicalDirectory; }
		}

		public virtual string[] AcceptedVerbs
		{
			get { return ACCEPTED_VERBS; }
		}
		#endregion Properties

		#region Request handlers
		public void AddRequestHandler(IHttpServerRequestHandler handler)
		{
			lock (_requestHandlers)
			{
				_requestHandlers.Add(handler);
			}
		}

		/// <summary>
		/// Sets the file extension and the handler of the request: the first added handler that
		/// serves it
		/// </summary>
		/// <returns><c>false</c> if no handler serves the request</returns>
		public bool GetRequestHandler(IRequestData request)
		{
			request.FileExtension = Path.GetExtension(request.Page).ToLowerInvariant();
			lock (_requestHandlers)
			{
				foreach (IHttpServerRequestHandler handler in _requestHandlers)
				{
					if (handler.CanProcessRequest(request))
					{
						request.Handler = handler;
						return true;
					}
				}
			}
			return false;
		}
		#endregion Request handlers

		#region Listening
		/// <summary>
		/// Binds the address and port and starts accepting connections
		/// </summary>
		public virtual bool BeginListening()
		{
			_listener = new Socket(_address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			_listener.Bind(new IPEndPoint(_address, _port));
			_listener.Listen(100);
			_listener.BeginAccept(OnAccept, _listener);
			return true;
		}

		private void OnAccept(IAsyncResult ar)
		{
			Socket listener = (Socket)ar.AsyncState;
			Socket sockToClient;
			try
			{
				sockToClient = listener.EndAccept(ar);
			}
			catch (ObjectDisposedException)
			{
				return;
			}
			catch (SocketException)
			{
				sockToClient = null;
			}

			if (_listener == listener)
			{
				try
				{
					listener.BeginAccept(OnAccept, listener);
				}
				catch (ObjectDisposedException)
				{
				}
			}

			if (sockToClient == null)
			{
				return;
			}

			try
			{
				IServerClientHandler handler = CreateClientHandler(sockToClient);
				if (handler != null)
				{
					lock (_clientHandlers)
					{
						_clientHandlers.Add(handler);
					}
					handler.OnConnectionClose = OnConnectionClose;
					handler.StartRead();
				}
			}
			catch (Exception ex)
			{
				sockToClient.Close();
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Medium);
				}
			}
		}

		/// <summary>
		/// Creates the handler of an accepted connection; <c>null</c> when the connection is refused
		/// </summary>
		protected virtual IServerClientHandler CreateClientHandler(Socket sockToClient)
		{
			return new HttpServerClientHandler(sockToClient, this);
		}

		private void OnConnectionClose(IServerClientHandler handler)
		{
			lock (_clientHandlers)
			{
				_clientHandlers.Remove(handler);
			}
		}
		#endregion Listening

		#region Responses
		/// <summary>
		/// A complete response: status line, the headers, Content-Length and the body
		/// </summary>
		internal static ASCIIStringBuffer OutputResponse(HttpVersionEnum version, int statusCode, string statusDescription,
			IEnumerable<Pair<string, string>> headers, byte[] body, int offset, int count)
		{
			StringBuilder head = new StringBuilder(256);
			head.Append(version == HttpVersionEnum.Version_10 ? "HTTP/1.0 " : "HTTP/1.1 ")
				.Append(statusCode.ToString(CultureInfo.InvariantCulture)).Append(' ')
				.Append(statusDescription).Append("\r\n");
			foreach (Pair<string, string> header in headers)
			{
				if (!String.Equals(header.First, "Content-Length", StringComparison.OrdinalIgnoreCase))
				{
					head.Append(header.First).Append(": ").Append(header.Second).Append("\r\n");
				}
			}
			head.Append("Content-Length: ").Append(count.ToString(CultureInfo.InvariantCulture)).Append("\r\n\r\n");

			ASCIIStringBuffer output = new ASCIIStringBuffer(head.Length + count);
			output.Append(Encoding.ASCII.GetBytes(head.ToString()));
			if (count > 0)
			{
				output.Append(body, offset, count);
			}
			return output;
		}

		/// <summary>
		/// The response of a failed request, with the error page as its body
		/// </summary>
		internal static ASCIIStringBuffer OutputErrorMessage(HttpException ex, HttpVersionEnum version, string errorPage)
		{
			byte[] body = Encoding.UTF8.GetBytes(errorPage);
			return OutputResponse(version, ex.StatusCode, ex.StatusDescription,
				new Pair<string, string>[] { new Pair<string, string>("Content-Type", "text/html; charset=utf-8") },
				body, 0, body.Length);
		}
		#endregion Responses

		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Stops listening and closes the open connections
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			Socket listener = _listener;
			_listener = null;
			if (listener != null)
			{
				listener.Close();
			}

			IServerClientHandler[] handlers;
			lock (_clientHandlers)
			{
				handlers = _clientHandlers.ToArray();
				_clientHandlers.Clear();
			}
			foreach (IServerClientHandler handler in handlers)
			{
				handler.Dispose();
			}

			lock (_requestHandlers)
			{
				foreach (IHttpServerRequestHandler handler in _requestHandlers)
				{
					IDisposable disposable = handler as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
				_requestHandlers.Clear();
			}
		}
		#endregion IDisposable Members
	}
}
