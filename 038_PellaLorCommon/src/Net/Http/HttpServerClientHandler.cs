/*
 * Serves one accepted HTTP connection as a loop of asynchronous socket callbacks.
 * _socket_OnDataRead appends bytes to _receiveBuffer and calls ParseInboundRequest, which parses
 * the header once the blank line arrives, waits for Content-Length body bytes where needed, and
 * passes the finished RequestData to the handler chosen by the server. OutputResponse starts an
 * asynchronous write, and _socket_OnDataWrite then either closes the connection or resets it for
 * the next keep-alive request, and resumes reading. _receiveBuffer, _headerReceived,
 * _expectedContentLength and _currentRequest hold the per-request state these steps share, and
 * ResetRequest resets them together. Failures become an HttpException rendered into the shared
 * error page template.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Globalization;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Data;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Net.Sockets;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Resources;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Common.Net.Http
{
	/// <summary>
	/// Handles a single client connection accepted by the HTTP server
	/// </summary>
	public class HttpServerClientHandler : IServerClientHandler, IDisposable
	{
		#region Destructor

		/// <summary>
		/// Destructor
		/// </summary>
		~HttpServerClientHandler()
		{
			// Finalizer path: only the socket is released and the close subscribers are dropped.
			Dispose(false);
		}
		#endregion Destructor

		#region private constructor
		///<summary> 
		///default
		///</summary>
		private HttpServerClientHandler() {}
		#endregion private constructor

		#region Constructors
		/// <summary>
		/// Standard constructor
		/// </summary>
		/// <param name="sockToClient">Socket we have accepted</param>
		/// <param name="server">The creater of this class</param>
		public HttpServerClientHandler(Socket sockToClient, HttpServer server)
		{
			// The socket is wrapped and its timeouts and event handlers are wired here, but no
			// read starts until StartRead is called.
			_socket = SecureServerSocketEx.CreatePlainSocket(sockToClient, true);
			_socket.SendTimeout		= SOCKET_SENDTIMEOUT;
			_socket.ReceiveTimeout	= SOCKET_RECEIVETIMEOUT;
			_socket.OnClose			+= new SecureSocketBase.OnSocketClose(_socket_OnClose);
			_socket.OnError			+= new SecureSocketBase.OnSocketError(_socket_OnError);
			_socket.OnDataRead		+= new SecureSocketBase.OnSocketDataRead(_socket_OnDataRead);
			_socket.OnDataWritten	+= new SecureSocketBase.OnSocketDataWritten(_socket_OnDataWrite);
			_receiveBuffer			= new ASCIIStringBuffer();
			_headerReceived			= false;
			// Int32.MinValue means no body length is known; a buffer length can never equal it, so
			// the body check in ParseInboundRequest stays inactive until a Content-Length is
			// parsed.
			_expectedContentLength	= Int32.MinValue;
			// The first request is built from the raw accepted socket; later ones are built from
			// _socket.InternalSocket in ResetRequest.
			_currentRequest			= new RequestData(sockToClient);
			_server					= server;
		}
		#endregion Constructors

		#region Class constants and readonly fields

		#region HEADER_BODY_SEPARATOR
		private const int DEFAULT_SENDTIMEOUT_SECONDS = 120;
		private const int DEFAULT_RECEIVETIMEOUT_SECONDS = 120;
		/// <summary>
		/// The CRLF CRLF sequence that ends the header block; once it appears in _receiveBuffer,
		/// header parsing starts.
		/// </summary>
		private static readonly byte[] HEADER_BODY_SEPARATOR =
			new byte[]{(byte)'\r', (byte)'\n', (byte)'\r', (byte)'\n'};
		/// <summary>
		/// Timeouts in milliseconds; they are assigned only when the configuration file exists,
		/// otherwise they keep the default 0.
		/// </summary>
		private static readonly int SOCKET_RECEIVETIMEOUT;
		private static readonly int SOCKET_SENDTIMEOUT;
		private static readonly string ERROR_PAGE = null;
		#endregion HEADER_BODY_SEPARATOR

		#region static initializer
		/// <summary>
		/// A little bit of readonly/const for code optimization
		/// </summary>
		static HttpServerClientHandler()
		{
			#region ERROR_PAGE
			// Settings are read once per process from the first "Webserver" section of the
			// configuration file.
			string existing
				= System.IO.Path.Combine(
					Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
			if (FileHelper.FileExists(existing))
			{
				using (ConfigurationFileManager configurator
					= new ConfigurationFileManager(existing))
				{
					ConfigurationFileManager.ConfigurationFileSection section
						= configurator.GetSection("Webserver")[0];
					// Configured in seconds and converted to milliseconds, so the default of 120
					// becomes 120000.
					SOCKET_RECEIVETIMEOUT = section.GetInt32("ReceiveTimeout", DEFAULT_RECEIVETIMEOUT_SECONDS)*1000;
					SOCKET_SENDTIMEOUT = section.GetInt32("SendTimeout", DEFAULT_SENDTIMEOUT_SECONDS)*1000;
					string filename			= section.GetString("ErrorPage", String.Empty);
					// Falls back to the embedded template when no ErrorPage path is set, the file
					// cannot be loaded, or it loads empty.
					if(filename.Length == 0 || !FileHelper.FileLoad(filename, out ERROR_PAGE, false, Encoding.UTF8)
						|| String.IsNullOrEmpty(ERROR_PAGE))
					{
						ERROR_PAGE	=
							Encoding.UTF8.GetString(
							ResourceExtractor.LoadFile("PellaLor.Common.Resources.Net.Http.WebServerErrorPage.htm"));
					}
				}
			}
			// Covers the case where the configuration file is absent, so ERROR_PAGE is never null
			// after this point.
			if (ERROR_PAGE == null)
			{
				ERROR_PAGE	=
					Encoding.UTF8.GetString(
					ResourceExtractor.LoadFile("PellaLor.Common.Resources.Net.Http.WebServerErrorPage.htm"));
			}
			// {VERSION} is filled in once here, while {ERRORCODE} and {ERROR MESSAGE} are filled
			// in for each error in OutputErrorMessage.
			ERROR_PAGE = ERROR_PAGE.Replace("{VERSION}", "5.0.7.6");
			#endregion ERROR_PAGE
		}
		#endregion static initializer

		#endregion Class constants and readonly fields

		#region Class attributes
		private SecureServerSocketEx _socket;
		/// <summary>
		/// Holds the unparsed bytes of the current request; after the header is parsed only the
		/// body remains, which is why its length can be compared directly with Content-Length.
		/// </summary>
		private readonly ASCIIStringBuffer _receiveBuffer;
		private bool _headerReceived;
		private int _expectedContentLength;
		private RequestData _currentRequest;
		private readonly HttpServer _server;

		/// <summary>
		/// Raised from _socket_OnClose with this handler as the argument, so the owner can drop it.
		/// </summary>
		private event ConnectionClose	_onConnectionClose;
		#endregion Class attributes

		#region Properties
		/// <summary>
		/// Property exposed event ConnectionClose
		/// </summary>
		public ConnectionClose OnConnectionClose
		{
			get {return _onConnectionClose;}
			set {_onConnectionClose = value;}
		}

		/// <summary>
		/// Property exposed SendTimeout
		/// </summary>
		public int SendTimeout
		{
			get {return _socket.SendTimeout;}
			set {_socket.SendTimeout = value;}
		}

		/// <summary>
		/// Property exposed ReceiveTimeout
		/// </summary>
		public int ReceiveTimeout
		{
			get {return _socket.ReceiveTimeout;}
			set {_socket.ReceiveTimeout = value;}
		}
		#endregion Properties

		#region Public methods
		/// <summary>
		/// Starts listening to the Socket
		/// </summary>
		public void StartRead()
		{
			// Called once after construction; every later read is started from the socket
			// callbacks.
			_socket.BeginRead();
		}
		#endregion Public methods

		#region Eventhandlers
		private void _socket_OnDataWrite()
		{
            string connection;
			// Keeps the connection only for HTTP/1.1 requests whose Connection header is exactly
			// "Keep-Alive"; both the name lookup and the value comparison are case-sensitive, so a
			// value of "keep-alive" closes the socket.
			if((_currentRequest.HttpVersion == HttpVersionEnum.Version_10)
				|| (!_currentRequest.Headers.TryGetValue("Connection", out connection))
				|| connection != "Keep-Alive")
			{
				_socket.Close();
			}
			// The reset also runs after Close; ResetRequest then disposes the request but creates
			// no new one, because the connection is no longer valid.
			ResetRequest();
			if (_socket != null && _socket.ConnectionValid)
			{
				_socket.BeginRead();
			}
		}

		private void _socket_OnDataRead(byte[] buffer, int offset, int length)
		{
			try
			{
				if (_socket != null && _socket.ConnectionValid)
				{
					// A length of -1 is treated as the peer ending the stream.
					if (length != -1)
					{
						_receiveBuffer.Append(buffer, offset, length);
						// Reading continues only while ParseInboundRequest reports that the
						// request is incomplete; once a response has started, the next read is
						// issued from _socket_OnDataWrite.
						if(ParseInboundRequest() && _socket != null && _socket.ConnectionValid)
						{
							_socket.BeginRead();
						}
					}
					else
					{
						_socket.Close();
					}
				}
			}
			catch (Exception)
			{
				// Any failure inside this callback drops the connection instead of propagating out
				// of the socket event.
				if (_socket != null && _socket.ConnectionValid)
				{
					_socket.Close();
				}
			}
		}

		private void _socket_OnClose()
		{
			if(_onConnectionClose != null)
			{
				_onConnectionClose(this);
			}
		}

		private void _socket_OnError(Exception ex)
		{
			// Non-HTTP errors are reported as 500 Internal Server Error, with the original
			// exception kept as the inner exception.
			HttpException httpException
				= ex as HttpException ?? new HttpException(HttpErrorCodeEnum.Internal_Server_Error, ex);
			// The error page is sent only while the connection is open; logging happens either
			// way.
			if (_socket != null && _socket.ConnectionValid)
			{
				OutputErrorMessage(httpException);
			}
			if (ActivityLog.Enabled)
			{
				ActivityLog.LogActivityEvent(HttpActivityTypeEnum.adHttpCode,
					ActivityStatusEnum.Error, httpException.StatusCode.ToString(CultureInfo.InvariantCulture)
					+ " :: " + httpException.Message + (_currentRequest != null ? " :: " + _currentRequest.RemoteAddress : String.Empty));
			}

			if (ExceptionLog.Enabled)
			{
				ExceptionLog.Publish(httpException, ExceptionLevelEnum.Medium);
			}
		}
		#endregion

		#region Socket-reading/handling helper methods
		/// <summary>
		/// Disposes the finished request, including its PostData, and prepares a fresh one on the
		/// same connection.
		/// </summary>
		private void ResetRequest()
		{
			if (_currentRequest != null)
			{
				_currentRequest.Dispose();
				_currentRequest			= null;
				_headerReceived			= false;
			}
			// A new RequestData is created only while the socket is open, so after a close
			// _currentRequest stays null.
			if(_socket != null && _socket.ConnectionValid)
			{
				_currentRequest			= new RequestData(_socket.InternalSocket);
				_expectedContentLength	= Int32.MinValue;

				// Clearing drops any bytes left over from the previous request.
				_receiveBuffer.Clear();
			}
		}

		/// <summary>
		/// A request has been received - lets parse it and see if we can decide what the client wants
		/// We read as many bytes as we want, and that might result in several requests in the same buffer
		/// Therefore we remove the request data we're working on
		/// </summary>
		/// <returns>true if we can read more data on the socket (keep-alive http/1.1 or data not received yet), <c>false</c> otherwise</returns>
		private bool ParseInboundRequest()
		{
			// true means more data is needed and the caller should read again.
			bool toReturn			= true;
			// The header is parsed once, on the first read where CRLF CRLF appears anywhere in the
			// buffer; ParseRequestHeader then strips it, leaving only body bytes.
			try
			{
				#region header info
				// Check whether the header is received
				if(!_headerReceived
					&& _receiveBuffer.IndexOf(HEADER_BODY_SEPARATOR, 0, _receiveBuffer.Length, false) != -1)
				{
					// The header has been received - parse it
					ParseRequestHeader();

					// make sure we process the based on the verb (post = data...)
					switch(_currentRequest.HttpVerb)
					{
						// GET carries no body, so it is answered at once and reading pauses until
						// the write completes.
						case HttpVerbEnum.Get:
							ProcessGetRequest();
							toReturn			= false;
							break;
						// DELETE waits for a body only when it declares Content-Length; otherwise
						// it is answered like GET.
						case HttpVerbEnum.Delete:
							if(_currentRequest.Headers.ContainsKey("Content-Length"))
							{
								_expectedContentLength	= Convert.ToInt32(_currentRequest.Headers["Content-Length"]);
							}
							else
							{
								//Resetting if there is no definition on what to expect
								ProcessDeleteRequest();
								toReturn			= false;
							}
							break;
						// POST and PUT must declare Content-Length, or the request is answered
						// with 411 Length Required.
						case HttpVerbEnum.Post:
						case HttpVerbEnum.Put:
							if(!_currentRequest.Headers.ContainsKey("Content-Length"))
							{
								throw new HttpException(HttpErrorCodeEnum.Length_Required,
									"Missing Content-Length");
							}

							// A non-numeric value makes Convert.ToInt32 throw, which the general
							// catch reports as 500.
							_expectedContentLength	= Convert.ToInt32(_currentRequest.Headers["Content-Length"]);
							break;
						// Any verb outside this switch is answered with 405.
						case HttpVerbEnum.NotSet:
						default:
							throw new HttpException(HttpErrorCodeEnum.Method_Not_Allowed);
					}
				}
				#endregion

				// Example: for a POST with "Content-Length: 5", once the header is removed and the
				// buffer holds exactly 5 bytes, the request is dispatched. This check runs in the
				// same call, so one read can complete both header and body. For GET the expected
				// length stays Int32.MinValue and this never matches.
				if(_headerReceived && _receiveBuffer.Length == _expectedContentLength)
				{
					switch(_currentRequest.HttpVerb)
					{
						case HttpVerbEnum.Post:
							ProcessPostRequest();
							toReturn			= false;
							break;
						case HttpVerbEnum.Put:
							ProcessPutRequest();
							toReturn			= false;
							break;
						case HttpVerbEnum.Delete:
							ProcessDeleteRequestWithBody();
							toReturn			= false;
							break;
						default:
							break;
					}
				}
			}
			catch (HttpException hex)
			{
				// Both catches route through OnError, which sends the error page and resets;
				// returning false stops _socket_OnDataRead from issuing another read.
				OnError(hex);
				toReturn				= false;
			}
			catch (Exception ex)
			{
				OnError(ex);
				toReturn				= false;
			}

			return toReturn;
		}

		private void OutputErrorMessage(HttpException ex)
		{
			if(_socket != null && _socket.ConnectionValid)
			{
				// Without a request the version falls back to 1.0, so the connection is closed
				// after the error.
				HttpVersionEnum rVersion	= _currentRequest != null
					?  _currentRequest.HttpVersion : HttpVersionEnum.Version_10;
				ASCIIStringBuffer error		= null;
				try
				{
					// SecurityElement.Escape turns characters such as <, >, & and quotes into XML
					// entities before the message is inserted into the page.
					string errorPage						= ERROR_PAGE
						.Replace("{ERRORCODE}", ex.StatusCode.ToString(CultureInfo.InvariantCulture))
						.Replace("{ERROR MESSAGE}", System.Security.SecurityElement.Escape(ex.Message));
					try
					{
						// HttpServer wraps the page into a full response; the buffer is disposed
						// whether or not the synchronous write succeeds.
						error						= HttpServer.OutputErrorMessage(ex, rVersion, errorPage);
						_socket.Write(error.InternalBuffer, 0, error.Length);
					} finally
					{
						if(error != null)
						{
							error.Dispose();
							error				= null;
						}
					}
				}
				catch{} //not much we can do...	broken pipe...

				// HTTP/1.1 connections stay open after an error, and the request state is reset so
				// the next request starts from an empty buffer.
				if(rVersion == HttpVersionEnum.Version_10)
				{
					_socket.Close();
				}

				ResetRequest();
			}
		}
		#endregion Socket-reading/handling

		#region Request handling
		private void ProcessGetRequest()
		{
			OutputResponse();
		}

		/// <summary>
		/// A DELETE without a body takes the GET path; a DELETE with a body and PUT both take the
		/// POST path.
		/// </summary>
		private void ProcessDeleteRequest()
		{
			ProcessGetRequest();
		}

		private void ProcessDeleteRequestWithBody()
		{
			ProcessPostRequest();
		}

		private void ProcessPutRequest()
		{
			ProcessPostRequest();
		}

		private void ProcessPostRequest()
		{
			// The body buffer itself becomes PostData. RequestData.Dispose disposes PostData while
			// _receiveBuffer still refers to the same object, so an extra reference is added
			// first.
			_currentRequest.PostData	= _receiveBuffer;
			_receiveBuffer.AddReference();

			OutputResponse();
		}
		#endregion Request handling

		#region Output
		private void OutputResponse()
		{
			if(_currentRequest != null)
			{
// The root is resolved to an absolute path with trailing separators trimmed; an empty
// PhysicalDirectory stands for the current directory.
string rootDirectory				= System.IO.Path.GetFullPath(
	_server.PhysicalDirectory.Length == 0 ? "." : _server.PhysicalDirectory).TrimEnd('\\', '/');
// The leading '/' of Page is removed and each '/' is mapped to the platform separator before
// combining, so "/docs/a.htm" under "C:\web" resolves to "C:\web\docs\a.htm".
string requestedPath				= System.IO.Path.GetFullPath(
	System.IO.Path.Combine(_server.PhysicalDirectory,
	_currentRequest.Page.Remove(0, 1).Replace('/', System.IO.Path.DirectorySeparatorChar))).TrimEnd('\\', '/');
				// A path that resolves outside the root, such as "/../x.txt" becoming "C:\x.txt",
				// gets 404; comparing against the root plus a separator stops "C:\webroot" from
				// matching the root "C:\web".
				if(!String.Equals(requestedPath, rootDirectory, StringComparison.OrdinalIgnoreCase)
					&& !requestedPath.StartsWith(rootDirectory + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
				{
					throw new HttpException(HttpErrorCodeEnum.Not_Found);
				}

				IASCIIStringBuffer output	= null;
				try
				{
					HttpErrorCodeEnum hec;

					// The handler chosen in ParseRequestHeader produces both the complete response
					// buffer and the status code.
					_currentRequest.Handler.ProcessRequest(_currentRequest,
						out output, out hec);

					if (ActivityLog.Enabled)
					{
						// Status codes of Bad_Request and above are logged as errors, all others
						// as info.
						ActivityLog.LogActivityEvent(HttpActivityTypeEnum.adHttpCode,
							(hec >= HttpErrorCodeEnum.Bad_Request
							? ActivityStatusEnum.Error : ActivityStatusEnum.Info),
							Functions.StringJoin(" ",
							    ((int)hec).ToString(CultureInfo.InvariantCulture), hec.ToString(),
							    "::", EnumConverter<HttpVerbEnum>.ToString(_currentRequest.HttpVerb),
							    _currentRequest.Page, "::", _currentRequest.RemoteAddress));
					}

					if (hec >= HttpErrorCodeEnum.Bad_Request)
					{
						if (ExceptionLog.Enabled)
						{
							ExceptionLog.Publish(
								output != null && output.Length > 0 ? output.ToString() : "No output",
								ExceptionLevelEnum.Medium);
						}
					}


					// When output is null or empty, no write is started here.
					if(output != null && output.Length > 0)
					{
						_socket.BeginWrite(output.InternalBuffer, 0, output.Length);
					}
				} finally
				{
					if(output != null)
					{
						output.Dispose();
						output				= null;
					}
				}
			}
		}
		#endregion Output

		#region Parsing
		private void ParseRequestHeader()
		{
			string line;
			bool foundVerb				= false;
			using(ASCIIStringStream stream	= _receiveBuffer.GetStream() as ASCIIStringStream)
			{
				// The first line is the request line, for example "GET /index.html?x=1 HTTP/1.1".
				line					= stream.ReadLine();

				//=============================================================
					#region Determine HttpVerb

					int startIdx		= 0;
					int endIdx			= line.IndexOf(' ');
					// The verb is the text before the first space, upper-cased, so "get" becomes
					// "GET".
					string myVerb				= line.Substring(startIdx, endIdx).ToUpperInvariant();

					string[] acceptedVerbs		= _server.AcceptedVerbs;
					foreach(string verb in acceptedVerbs)
					{
						// The comparison is case-sensitive, so entries in AcceptedVerbs must be
						// upper case to match.
						if(String.Compare(myVerb, verb, false, CultureInfo.InvariantCulture) == 0)
						{
							_currentRequest.HttpVerb= HttpVerb.GetHttpVerb(myVerb);
							foundVerb			= true;
							break;
						}
					}
					#endregion Determine HttpVerb
				//=============================================================

				#region Determine Request URI
				if(foundVerb)
				{
					// The URI is the text between the first and second spaces.
					startIdx					= endIdx + 1;
					endIdx						= line.IndexOf(' ', startIdx);

					if(endIdx != -1)
					{
						_currentRequest.Page	= line.Substring(startIdx, endIdx - startIdx);
						// The version is searched for from just after the URI start; "HTTP/1.1"
						// sets Version_11.
						if(!TrySetHttpVersion(line, startIdx +1, _currentRequest))
						{
							throw new HttpException(HttpErrorCodeEnum.HTTP_Version_Not_Supported);
						}
						#region QueryString
						// The Page "/index.html?x=1" becomes Page "/index.html" and QueryString
						// "x=1"; the '?' itself is dropped.
						startIdx				= _currentRequest.Page.IndexOf('?');
						if(startIdx != -1)
						{
							_currentRequest.QueryString
													= _currentRequest.Page.Substring(startIdx + 1);
							_currentRequest.Page	= _currentRequest.Page.Substring(0, startIdx);
						}
						#endregion QueryString
					} else
					{
						throw new HttpException(HttpErrorCodeEnum.Internal_Server_Error, "Page could not be determined :: " + _currentRequest.RemoteAddress);
					}
				} else
				{
					throw new HttpException(HttpErrorCodeEnum.Method_Not_Allowed, "Verb could not be determined :: " + _currentRequest.RemoteAddress);
				}
				#endregion Determine Request URI

				#region Headers
				while((line = stream.ReadLine()) != null)
				{
					// The blank line ends the header block; the bytes consumed so far are removed,
					// leaving the body at the start of _receiveBuffer.
					if(line[0] == '\r' && line[1] == '\n')
					{
						_receiveBuffer.Remove(0, Convert.ToInt32(stream.Position));
						_headerReceived		= true;
						break;
					}

					startIdx				= 0;
					// Lines without a ':' are skipped.
					endIdx					= line.IndexOf(':', startIdx);
					if(endIdx != -1)
					{
						string key			= line.Substring(startIdx, endIdx - startIdx);
						// When a header name repeats, the first value is kept; names are matched
						// case-sensitively.
						if(!_currentRequest.Headers.ContainsKey(key))
						{
							startIdx		= endIdx + 1;
							// Spaces after the colon are skipped, and the value runs up to the
							// first character that MailStrategy.IsEndOfLineMarker accepts.
							while(line[startIdx] == ' ')
							{
								++startIdx;
							}

							endIdx			= startIdx;
							while(!IsEndOfLineMarker(line[endIdx]))
							{
								++endIdx;
							}

							string value	= line.Substring(startIdx, endIdx - startIdx);

							_currentRequest.Headers.Add(key, value);
						}
					}
				}
				#endregion Headers

				#region FileExtension/RequestHandler

				// The server chooses the handler from the parsed request; if none matches, the
				// answer is 415 Unsupported Media Type.
				if(!_server.GetRequestHandler(_currentRequest))
				{
					throw new HttpException(HttpErrorCodeEnum.Unsupported_Media_Type,
						"Could not determine RequestHandler for " + _currentRequest.Page + " :: " + _currentRequest.RemoteAddress);
				}

				#endregion FileExtension/RequestHandler
			}
		}

		private static bool TrySetHttpVersion(string data, int startIdx, RequestData request)
		{
			const string PREFIX		= "HTTP/1.";
			// Case-insensitive search for "HTTP/1."; the next character picks the minor version,
			// and anything other than '0' or '1' returns false, which the caller answers with 505.
			int idx					= data.IndexOf(PREFIX, startIdx, StringComparison.InvariantCultureIgnoreCase);
			if(idx != -1)
			{
				switch(data[idx + PREFIX.Length])
				{
					case '1':
						request.HttpVersion			= HttpVersionEnum.Version_11;
						return true;
					case '0':
						request.HttpVersion			= HttpVersionEnum.Version_10;
						return true;
				}
			}
			return false;
		}

		private static bool IsEndOfLineMarker(char chr)
		{
			return MailStrategy.IsEndOfLineMarker(chr);
		}

		#endregion Parsing

		#region Error handling

		/// <summary>
		/// Reports failures raised during ParseInboundRequest the same way _socket_OnError reports
		/// socket errors.
		/// </summary>
		private void OnError(Exception ex)
		{
			HttpException httpException
				= ex as HttpException ?? new HttpException(HttpErrorCodeEnum.Internal_Server_Error, ex);
			if (_socket != null && _socket.ConnectionValid)
			{
				OutputErrorMessage(httpException);
			}
			if (ActivityLog.Enabled)
			{
				ActivityLog.LogActivityEvent(HttpActivityTypeEnum.adHttpCode,
					ActivityStatusEnum.Error, httpException.StatusCode.ToString(CultureInfo.InvariantCulture)
					+ " :: " + httpException.Message + (_currentRequest != null ? " :: " + _currentRequest.RemoteAddress : String.Empty));
			}

			if (ExceptionLog.Enabled)
			{
				ExceptionLog.Publish(httpException, ExceptionLevelEnum.Medium);
			}
		}
		#endregion Error handling

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Shared by Dispose and the finalizer; both paths release the socket and detach close
		/// subscribers whatever the value of disposing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if(_socket != null)
			{
				_socket.Dispose();
				_socket					= null;
			}

			_onConnectionClose			= null;
		}

		#endregion IDisposable Members

		#region Nested classes

		#region Nested class RequestData
		/// <summary>
		/// Data of a single request received from a client
		/// </summary>
		[Serializable]
		private sealed class RequestData : FastSerializableObject, IRequestData, IDisposable
		{
			#region Object Lifecycle
			
			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="inputSocket">Socket connected to a client</param>
			public RequestData(Socket inputSocket)
			{
				StringBuilder address		= new StringBuilder(32);
				foreach(byte seg in ((IPEndPoint)inputSocket.RemoteEndPoint).Address.GetAddressBytes())
				{
					if(address.Length > 0)
					{
						address.Append('.');
					}
					address.Append(Convert.ToString(seg));
				}
				_remoteAddress			= address.ToString();
				_remotePort				= ((IPEndPoint)inputSocket.RemoteEndPoint).Port;

				// The local endpoint is formatted the same way into a new builder.
				address.Length				= 0;
				address						= new StringBuilder(32);
				foreach(byte seg in ((IPEndPoint)inputSocket.LocalEndPoint).Address.GetAddressBytes())
				{
					if(address.Length > 0)
					{
						address.Append('.');
					}
					address.Append(Convert.ToString(seg));
				}
				_localAddress			= address.ToString();
				_localPort				= ((IPEndPoint)inputSocket.LocalEndPoint).Port;
			}

			/// <summary>
			/// Used by deserialization; the fields are filled by DeserializeObjectData.
			/// </summary>
			private RequestData(SerializationInfo info, StreamingContext context)
			:	base(info, context)
			{}

			/// <summary>
			///  Destructor
			/// </summary>
			~RequestData()
			{
				Dispose(false);
			}
			#endregion Object Lifecycle

			#region IRequestData Members

			private HttpVerbEnum _httpVerb;
			public HttpVerbEnum HttpVerb
			{
				get { return _httpVerb;}
				set { _httpVerb = value;}
			}

			private HttpVersionEnum _httpVersion;
			public HttpVersionEnum HttpVersion
			{
				get { return _httpVersion;}
				set { _httpVersion = value;}
			}

			private string _page;
			public string Page
			{
				get { return _page;}
				set { _page = value;}
			}

			private string _queryString;
			public string QueryString
			{
				get { return _queryString;}
				set { _queryString = value;}
			}

			private Dictionary<string, string> _headers
				= new Dictionary<string, string>();
			public Dictionary<string, string> Headers
			{
				get { return _headers;}
			}

			private Dictionary<string, string> _cookies
				= new Dictionary<string, string>();
			public Dictionary<string, string> Cookies
			{
				get { return _cookies;}
			}

			private IHttpServerRequestHandler _handler;
			public IHttpServerRequestHandler Handler
			{
				get { return _handler;}
				set { _handler = value;}
			}

			private IASCIIStringBuffer _postData;
			public IASCIIStringBuffer PostData
			{
				get { return _postData;}
				set { _postData = value;}
			}

			private string _fileExtension;
			public string FileExtension
			{
				get { return _fileExtension;}
				set { _fileExtension = value;}
			}

			private string _remoteAddress;
			public string RemoteAddress
			{
				get { return _remoteAddress;}
			}

			private int _remotePort;
			public int RemotePort
			{
				get { return _remotePort;}
			}

			private string _localAddress;
			public string LocalAddress
			{
				get { return _localAddress;}
			}

			private int _localPort;
			public int LocalPort
			{
				get { return _localPort;}
			}
			#endregion IRequestData Members

			//=================================================================
				#region IDisposable Members
				public void Dispose()
				{
					Dispose(true);
				}

				private void Dispose(bool disposing)
				{
					// Releases the post data buffer and drops the collections and the handler.
					if(_postData != null)
					{
						_postData.Dispose();
						_postData		= null;
					}
					_headers			= null;
					_cookies			= null;
					_handler			= null;
				}
				#endregion IDisposable Members
			//=================================================================

			#region IFastSerializable Members

			public override void SerializeObjectData(SerializationWriter writer)
			{
				// Fields are written in the exact order DeserializeObjectData reads them: the verb
				// as an int and the version as a single byte.
				writer.Write((int)_httpVerb);
				writer.Write((byte)_httpVersion);
				writer.Write(_page);
				writer.Write(_queryString);
				writer.Write(_fileExtension);

				// Headers are written as a count followed by key and value pairs.
				writer.Write(_headers.Count);
				foreach(string s in _headers.Keys)
				{
					writer.Write(s);
					writer.Write(_headers[s]);
				}

				if (_postData != null)
				{
					writer.Write(_postData.Length);
					writer.Write(_postData.InternalBuffer, 0, _postData.Length);
				} else
				{
					// Int32.MinValue marks absent PostData, which keeps it distinct from an empty
					// body of length 0.
					writer.Write(Int32.MinValue);
				}

				writer.Write(_remoteAddress);
				writer.Write(_remotePort);

				writer.Write(_localAddress);
				writer.Write(_localPort);
			}

			public override void DeserializeObjectData(SerializationReader reader)
			{
				// Any existing post data is released before it is replaced.
				if(_postData != null)
				{
					_postData.Dispose();
					_postData				= null;
				}
				_httpVerb					= (HttpVerbEnum)reader.ReadInt32();
				_httpVersion				= (HttpVersionEnum)reader.ReadByte();
				_page						= reader.ReadString();
				_queryString				= reader.ReadString();
				_fileExtension				= reader.ReadString();
				int len						= reader.ReadInt32();
				_headers					= new Dictionary<string, string>(len);
				for(int i = 0; i != len; i++)
				{
					_headers.Add(reader.ReadString(), reader.ReadString());
				}


				len							= reader.ReadInt32();
				// The Int32.MinValue marker leaves PostData null; any other length is read into a
				// new buffer of that size.
				if(len != Int32.MinValue)
				{
					_postData				= new ASCIIStringBuffer(len);
					_postData.Append(reader.ReadBytes(len));
				}

				_remoteAddress				= reader.ReadString();
				_remotePort					= reader.ReadInt32();

				_localAddress				= reader.ReadString();
				_localPort					= reader.ReadInt32();
			}
			#endregion IFastSerializable Members
		}
		#endregion RequestData

		#endregion Nested classes
	}
}
