/*
 * Runs the server side of one inbound SMTP connection over an event-driven socket. Read callbacks
 * append bytes to a receive buffer, and ParseInboundRequest dispatches each complete line by its
 * command prefix to a Process method, which consumes the line and queues an asynchronous reply.
 * Per-connection state lives in fields: the current InboundTransactionData, a bit set of commands
 * already seen, the receive mode (commands, message body, or after a message) and an error counter
 * that ends the session once it reaches the configured limit. Recipients are judged by the RCPT
 * callback, and finished messages go to the completion callback, after which the transaction
 * belongs to that consumer. Closing has two phases: a command sets a close flag, and the
 * write-completion callback closes the socket once the last reply is out.
 */
#region Using Directives

using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Sockets;
using PellaLor.Common.Net.Sockets.SSL;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.MailGateway.Diagnostics;
using PellaLor.MailGateway.Processing.Transaction;
using PellaLor.MailGateway.Security;

#endregion

namespace PellaLor.MailGateway.Net.Mail
{
	#region SMTPServerClientHandler

	/// <summary>
	/// This class is responsible for handling client SMTP protocol.
	/// </summary>
	internal sealed class SMTPServerClientHandler : IServerClientHandler, IDisposable
	{
		#region private constants

		/// <summary>
		/// Longest unterminated line accepted while in command mode; ProcessInvalidCommand answers
		/// 552 and closes once the buffer grows past it without a line end.
		/// </summary>
		private const int MAX_NON_MAIL_COMMAND_SIZE = 1024;
		/// <summary>
		/// Values of _closeConnectionRequested; it is an int so it can be read and set with
		/// Interlocked from the read and write callbacks.
		/// </summary>
		private const int CONNECTION_OPEN = 0;
		private const int CONNECTION_CLOSE_REQUESTED = 1;

		#endregion
		#region Private Fields

		/// <summary>
		/// Initial receive buffer capacity: 32768 less BufferPool.BUFFER_ALIGNMENT.
		/// </summary>
		private static readonly int DEFAULT_SOCKET_BUFFER_SIZE = 32768 - BufferPool.BUFFER_ALIGNMENT;

		/// <summary>
		/// Replies are encoded once as ASCII byte arrays with their lengths cached, so each reply
		/// is a plain buffer write.
		/// </summary>
		private static readonly byte[] CMD_HELO_RESPONSE = Encoding.ASCII.GetBytes("250 PellaLor SMTP says Hello\r\n");
		private static readonly byte[] CMD_STARTTLS_RESPONSE = Encoding.ASCII.GetBytes("220 Go Ahead\r\n");
		private static readonly int CMD_STARTTLS_RESPONSE_LENGTH = CMD_STARTTLS_RESPONSE.Length;
		private static readonly int CMD_HELO_RESPONSE_LENGTH = CMD_HELO_RESPONSE.Length;
		private static readonly byte[] CMD_OK = Encoding.ASCII.GetBytes("250 OK\r\n");
		private static readonly int CMD_OK_LENGTH = CMD_OK.Length;
		private static readonly byte[] CMD_BODY_START = Encoding.ASCII.GetBytes("354 Start mail input; end with <CRLF>.<CRLF>\r\n");
		private static readonly int CMD_BODY_START_LENGTH = CMD_BODY_START.Length;

		private static readonly byte[] CMD_GOODBYE = Encoding.ASCII.GetBytes("221 2.0.0 Goodbye\r\n");
		private static readonly int CMD_GOODBYE_LENGTH = CMD_GOODBYE.Length;
		private static readonly byte[] CMD_550_RESPONSE = Encoding.ASCII.GetBytes("550 Invalid email address\r\n");
		private static readonly byte[] CMD_552_RESPONSE = Encoding.ASCII.GetBytes("552 Channel size limit exceeded\r\n");
		private static readonly int CMD_552_RESPONSE_LENGTH = CMD_552_RESPONSE.Length;
		private static readonly byte[] CMD_501_RESPONSE = Encoding.ASCII.GetBytes("501 bad command parameter syntax\r\n");
		private static readonly byte[] CMD_503_RESPONSE_MAIL_TRANSACTION_IN_PROGRESS = Encoding.ASCII.GetBytes("503 mail transaction in progress\r\n");
		private static readonly byte[] CMD_500_RESPONSE = Encoding.ASCII.GetBytes("500 Invalid command\r\n");
		private static readonly int CMD_500_RESPONSE_LENGTH = CMD_500_RESPONSE.Length;
		private static readonly byte[] CMD_554_RESPONSE = Encoding.ASCII.GetBytes("554 Transaction failed\r\n");
		private static readonly int CMD_554_RESPONSE_LENGTH = CMD_554_RESPONSE.Length;
		private static readonly byte[] CMD_451_TIMEOUT_RESPONSE = Encoding.ASCII.GetBytes("451 Timeout waiting for client response\r\n");
		private static readonly int CMD_451_TIMEOUT_RESPONSE_LENGTH = CMD_451_TIMEOUT_RESPONSE.Length;
		private static readonly byte[] CMD_450_RETRY_LATER = Encoding.ASCII.GetBytes("450 Please retry at a later time\r\n");
		private static readonly int CMD_450_RETRY_LATER_LENGTH = CMD_450_RETRY_LATER.Length;
		private static readonly byte[] CMD_503_SENDER_ALREADY_SPECIFIED_RESPONSE = Encoding.ASCII.GetBytes("503 5.5.2 Sender already specified\r\n");
		private static readonly byte[] CMD_503_STARTTLS_ALREADY_RECEIVED = Encoding.ASCII.GetBytes("503 5.5.2 STARTTLS already specified\r\n");
		private static readonly int CMD_503_STARTTLS_ALREADY_RECEIVED_LENGTH = CMD_503_STARTTLS_ALREADY_RECEIVED.Length;
		private static readonly byte[] CMD_503_NEED_MAIL_COMMAND = Encoding.ASCII.GetBytes("503 5.5.2 Need mail command\r\n");
		private static readonly int CMD_503_NEED_MAIL_COMMAND_LENGTH = CMD_503_NEED_MAIL_COMMAND.Length;
		private static readonly byte[] CMD_503_NEED_RCPT_COMMAND = Encoding.ASCII.GetBytes("503 5.5.2 Need rcpt command\r\n");
		private static readonly int CMD_503_NEED_RCPT_COMMAND_LENGTH = CMD_503_NEED_RCPT_COMMAND.Length;
		private static readonly byte[] CMD_502_COMMAND_NOT_IMPLEMENTED = Encoding.ASCII.GetBytes("502 Command not implemented\r\n");
		private static readonly int CMD_502_COMMAND_NOT_IMPLEMENTED_LENGTH = CMD_502_COMMAND_NOT_IMPLEMENTED.Length;
		private static readonly byte[] CMD_421_RESPONSE_TO_MANY_ERRORS = Encoding.ASCII.GetBytes("421 4.7.0 Too many errors on this connection, closing transmission channel\r\n");
		private static readonly int CMD_421_RESPONSE_TO_MANY_ERRORS_LENGTH = CMD_421_RESPONSE_TO_MANY_ERRORS.Length;
		/// <summary>
		/// Command prefixes are stored in upper case because HasPrefix upper-cases the incoming
		/// bytes before comparing. EHLO and HELO include the trailing space, so a bare "EHLO\r\n"
		/// fails the match at its fifth byte and is answered as an invalid command.
		/// </summary>
		private static readonly byte[] EHLO_PREFIX = Encoding.ASCII.GetBytes("EHLO ");
		private static readonly byte[] HELO_PREFIX = Encoding.ASCII.GetBytes("HELO ");
		private static readonly byte[] QUIT_PREFIX = Encoding.ASCII.GetBytes("QUIT");
		private static readonly byte[] RSET_PREFIX = Encoding.ASCII.GetBytes("RSET");
		private static readonly byte[] NOOP_PREFIX = Encoding.ASCII.GetBytes("NOOP");
		private static readonly byte[] EXPN_PREFIX = Encoding.ASCII.GetBytes("EXPN");
		private static readonly byte[] VRFY_PREFIX = Encoding.ASCII.GetBytes("VRFY");
		private static readonly byte[] MAILFROM_PREFIX = Encoding.ASCII.GetBytes("MAIL FROM:");
		private static readonly byte[] RCPTTO_PREFIX = Encoding.ASCII.GetBytes("RCPT TO:");
		private static readonly byte[] DATA_PREFIX = Encoding.ASCII.GetBytes("DATA");
		private static readonly byte[] XCLIENT_PREFIX = Encoding.ASCII.GetBytes("XCLIENT");
		private static readonly byte[] STARTTLS_PREFIX = Encoding.ASCII.GetBytes("STARTTLS");
		private static readonly byte[] HELP_PREFIX = Encoding.ASCII.GetBytes("HELP");

		/// <summary>
		/// EHLO reply templates; {0} receives _maxMessageSize, formatted with the invariant
		/// culture. The STARTTLS variants are chosen only while the socket supports explicit TLS
		/// and has no SSL stream yet.
		/// </summary>
		private const string CMD_EHLO_RESPONSE = "250-PellaLor SMTP says Hello\r\n250-SIZE {0}\r\n250 OK\r\n";

		private const string CMD_EHLO_STARTTLS_RESPONSE = "250-PellaLor SMTP says Hello\r\n250-STARTTLS\r\n250-SIZE {0}\r\n250 OK\r\n";

		private const string CMD_EHLO_XCLIENT_RESPONSE = "250-PellaLor SMTP says Hello\r\n250-SIZE {0}\r\n250-XCLIENT NAME ADDR PORT PROTO HELO\r\n250 OK\r\n";

		private const string CMD_EHLO_STARTTLS_XCLIENT_RESPONSE = "250-PellaLor SMTP says Hello\r\n250-STARTTLS\r\n250-SIZE {0}\r\n250-XCLIENT NAME ADDR PORT PROTO HELO\r\n250 OK\r\n";

		private bool _disposed = false;
		private ConnectionClose _onConnectionClose = null;
		/// <summary>
		/// Set to CONNECTION_CLOSE_REQUESTED by QUIT, by the error limit, by oversize input and by
		/// a failed TLS handshake; the read loop then stops re-arming reads, and
		/// _socket_OnDataWrite closes the socket after the pending reply.
		/// </summary>
		private int _closeConnectionRequested = CONNECTION_OPEN; // 0=open,1=closing requested
		private SecureServerSocketEx _socket = null;
		/// <summary>
		/// Error limit; BeginWrite switches to the 421 reply when _errorCount equals this value.
		/// The constructor overwrites the initializer.
		/// </summary>
		private readonly byte _maxErrorCount = 6;
		/// <summary>
		/// Greeting bytes sent on connect and repeated as the reply to a successful XCLIENT.
		/// </summary>
		private readonly byte[] _cmd_greeting;
		private SMTPStringBuffer _receiveBuffer = null;
		private SMTPToMimeConverter _smtpToMimeConverter = null;
		/// <summary>
		/// Command mode (Unspecified), message body collection (Data) or the state right after a
		/// message ended (DataReceived); ParseInboundRequest branches on it.
		/// </summary>
		private DataReceiveModeEnum _dataReceiveMode = DataReceiveModeEnum.Unspecified;
		private readonly int _tarpitMillisecondsDelay;
		private readonly int _invalidCommandMillisecondsDelay;
		/// <summary>
		/// True once the completion callback accepted the transaction; from then on
		/// ResetTransaction and Dispose leave disposing it to the consumer.
		/// </summary>
		private bool _transactionEnqueued = false;
		/// <summary>
		/// Bit set recording STARTTLS, MAIL FROM and at least one accepted RCPT TO; it gates MAIL,
		/// RCPT, DATA, XCLIENT and a second STARTTLS.
		/// </summary>
		private TransactionStateEnum _transactionState = TransactionStateEnum.Unspecified;
		private byte _errorCount = 0;
		private readonly IPEndPoint _serverEndPoint;
		/// <summary>
		/// Last client name from HELO, EHLO or XCLIENT; ResetTransaction copies it into the fresh
		/// transaction.
		/// </summary>
		private string _remoteMachineName = null;
		private readonly bool _supportsXClient;

		private readonly int _maxMessageSize;

		private InboundTransactionData _transaction = null;

		/// <summary>
		/// Held while a finished message is handed off in DetectEndOfData and during Dispose, so
		/// the buffer swap and the release of buffer and transaction do not interleave.
		/// </summary>
		private readonly object SyncObject = new object();

		/// <summary>
		/// Callbacks supplied by the owner: one decides each recipient, one takes a completed
		/// message. Both are nulled in Dispose.
		/// </summary>
		private Func<InboundTransactionData, string, AcceptRecipientResultEnum> TransactionRCTPTo;
		private Func<InboundTransactionData, TransactionCompleteResultEnum> TransactionComplete;

		#endregion

		#region Public Methods

		/// <summary>
		/// Wraps the accepted socket, hooks its events and creates the first transaction from the
		/// client's remote end point. Reads do not start until StartRead is called. Times are in
		/// milliseconds as passed to the socket and to Thread.Sleep.
		/// </summary>
		internal SMTPServerClientHandler(
					Socket sockToClient,
					Func<InboundTransactionData, string, AcceptRecipientResultEnum> OnTransactionRCPTTo,
					Func<InboundTransactionData, TransactionCompleteResultEnum> OnTransactionComplete,
					int sendTimeout,
					int receiveTimeout,
					int tarpitMillisecondsDelay,
					int invalidCommandMillisecondsDelay,
					byte maxErrorCommandCount,
					IPEndPoint serverEndPoint,
					bool supportsXClient,
					int maxMessageSize,
					byte[] smtpGreetingPhrase,
					SslCertificateManager sslCertificateManager)
		{
			// If we have a proper certificate, then we should establish
			// or accept a connection in order make it possible to use 
			// STARTTLS in the data transfer phase. Otherwise we establish
			// or accept a plain connection. 

			this._socket = (sslCertificateManager == null || sslCertificateManager.ServerX509Certificate == null) ?
				SecureServerSocketEx.CreatePlainSocket(sockToClient, true) :
				SecureServerSocketEx.CreateExplicitSecuritySocket(
					sockToClient,
					true,
					sslCertificateManager.ServerX509Certificate,
					sslCertificateManager.ServerSslProtocolsSupported);

			// The timeouts are set before the events are hooked, and a timeout leads to
			// _socket_OnTimeout, which answers 451 and closes.
			this._socket.SendTimeout = sendTimeout;
			this._socket.ReceiveTimeout = receiveTimeout;

			this._socket.OnTimeout += new SecureSocketBase.OnSocketTimeout(this._socket_OnTimeout);
			this._socket.OnError += new SecureSocketBase.OnSocketError(this._socket_OnError);
			this._socket.OnClose += new SecureSocketBase.OnSocketClose(this._socket_OnClose);
			this._socket.OnDataRead += new SecureSocketBase.OnSocketDataRead(this._socket_OnDataRead);
			this._socket.OnDataWritten += new SecureSocketBase.OnSocketDataWritten(this._socket_OnDataWrite);

			// Without a certificate the socket is plain; its SecurityType is then not Explicit, so
			// STARTTLS is neither advertised by EHLO nor accepted by ParseInboundRequest.
			TransactionComplete = OnTransactionComplete;
			TransactionRCTPTo = OnTransactionRCPTTo;

			_transaction = new InboundTransactionData(sockToClient.RemoteEndPoint as IPEndPoint);
			_receiveBuffer = new SMTPStringBuffer(DEFAULT_SOCKET_BUFFER_SIZE);
			_tarpitMillisecondsDelay = tarpitMillisecondsDelay;
			_invalidCommandMillisecondsDelay = invalidCommandMillisecondsDelay;
			_maxErrorCount = maxErrorCommandCount;
			_serverEndPoint = serverEndPoint;
			_supportsXClient = supportsXClient;
			_maxMessageSize = maxMessageSize;
			_cmd_greeting = smtpGreetingPhrase;
		}

		/// <summary>
		/// Get or set the current send timeout for this socket.
		/// </summary>
		public int SendTimeout
		{
			get { return _socket.SendTimeout; }
			set { _socket.SendTimeout = value; }
		}

		/// <summary>
		/// Get or set the current receive timeout for this socket.
		/// </summary>
		public int ReceiveTimeout
		{
			get { return _socket.ReceiveTimeout; }
			set { _socket.ReceiveTimeout = value; }
		}

		/// <summary>
		/// The callback that is called when the connection closes.
		/// </summary>
		public ConnectionClose OnConnectionClose
		{
			// The owner must assign this before the connection can close, because _socket_OnClose
			// calls it without a null check.
			get
			{
				return _onConnectionClose;
			}
			set
			{
				_onConnectionClose = value;
			}
		}

		/// <summary>
		/// Resets the current transaction.
		/// </summary>
		/// <param name="clientName">The clientname</param>
		private void ResetTransaction(string clientName)
		{
			// An enqueued transaction is owned by the completion consumer and is only dropped
			// here, never disposed.
			if (_transaction != null && _transactionEnqueued == false)
			{
				_transaction.Dispose();
				_transaction = null;
			}

			// The new transaction keeps the client name and starts with EhloReceived set, so after
			// RSET or a finished message the client can go on with MAIL FROM without greeting
			// again. Its ID is new, which is why ProcessReset captures the old one first.
			if (_socket != null && _socket.ConnectionValid == true)
			{
				_transaction = new InboundTransactionData(_socket.InternalSocket.RemoteEndPoint as IPEndPoint);
				_transaction.ClientName = clientName;
				_transaction.EhloReceived = true;
				_transactionEnqueued = false;
				_transactionState = TransactionStateEnum.Unspecified;
				_smtpToMimeConverter = null;
			}

			// Always returns to command mode, even when the socket is no longer valid and no new
			// transaction was made.
			_dataReceiveMode = DataReceiveModeEnum.Unspecified;
		}

		/// <summary>
		/// Sleep for a configured delay to slow down the client - This is called the 
		/// tar-pitting technique.
		/// </summary>
		private void TarpitSleep()
		{
			// Blocks the calling socket thread before every normal reply sent through BeginWrite;
			// zero or a negative delay skips it.
			if (_tarpitMillisecondsDelay > 0)
			{
				if (_socket.ConnectionValid)
					System.Threading.Thread.Sleep(_tarpitMillisecondsDelay);
			}
		}

		/// <summary>
		/// Sleep for a configured delay to slow down the client because the client
		/// is making a mistake.
		/// </summary>
		private void InvalidCommandSleep()
		{
			// Unlike TarpitSleep, the delay value is not checked here; only the connection state
			// is.
			if (_socket.ConnectionValid)
				System.Threading.Thread.Sleep(_invalidCommandMillisecondsDelay);
		}

		/// <summary>
		/// This method starts the client communication.
		/// </summary>
		public void StartRead()
		{
			// Sends the greeting and arms the first read; all further input arrives through
			// _socket_OnDataRead.
			this.ProcessInitialGreeting();
		}

		private void _socket_OnDataWrite()
		{
			try
			{
				// CompareExchange with equal value and comparand only reads the flag atomically.
				// When a close was requested, the socket is closed here, after the last reply
				// (221, 421, 552 or 554) has been written.
				if (_socket != null && _socket.ConnectionValid && Interlocked.CompareExchange(ref _closeConnectionRequested, CONNECTION_CLOSE_REQUESTED, CONNECTION_CLOSE_REQUESTED) == CONNECTION_CLOSE_REQUESTED)
					_socket.Close();
			}
			catch (Exception)
			{
				if (_socket != null && _socket.ConnectionValid)
					_socket.Close();
			}
		}

		/// <summary>
		/// A length of -1 from the socket means no more data, and the connection is closed.
		/// </summary>
		private void _socket_OnDataRead(byte[] buffer, int offset, int length)
		{
			try
			{
				if (_socket != null && _socket.ConnectionValid)
				{
					if (length != -1)
					{
						// New bytes are appended at the end, so commands split across reads are
						// completed before being parsed.
						_receiveBuffer.Append(buffer, offset, length);

						// Parses as many complete commands as the buffer holds, so pipelined
						// commands arriving in one read are each answered. The loop stops when a
						// command is incomplete, the buffer is empty, the socket is gone, or a
						// close was requested.
						do
						{
							if (Interlocked.CompareExchange(ref _closeConnectionRequested, CONNECTION_OPEN, CONNECTION_OPEN) == CONNECTION_CLOSE_REQUESTED)
								break;
						}
						while (this.ParseInboundRequest() == true && _socket != null && _socket.ConnectionValid && _receiveBuffer != null && _receiveBuffer.Length > 0);

						// The next read is armed only after parsing, and only while no close is
						// pending; a QUIT therefore stops reading while its 221 reply is still
						// being sent.
						if (Interlocked.CompareExchange(ref _closeConnectionRequested, CONNECTION_OPEN, CONNECTION_OPEN) == CONNECTION_OPEN && _socket != null && _socket.ConnectionValid)
							_socket.BeginRead();
					}
					else
						_socket.Close();
				}
			}
			catch (Exception)
			{
				// Any exception during parsing ends the session; nothing is written to the client.
				if (_socket != null && _socket.ConnectionValid)
					_socket.Close();
			}
		}

		private void _socket_OnClose()
		{
			_onConnectionClose(this);
		}

		private void _socket_OnTimeout()
		{
			// The 451 reply is written synchronously so it is sent before the close on the next
			// line.
			if (_socket != null && _socket.ConnectionValid == true)
			{
				this.Write(CMD_451_TIMEOUT_RESPONSE, 0, CMD_451_TIMEOUT_RESPONSE_LENGTH);
				_socket.Close();
			}
		}

		private void _socket_OnError(Exception ex)
		{
			if (_socket != null && _socket.ConnectionValid == true)
			{
				// The error counter is raised here, but the 554 goes out through Write, which
				// bypasses the error limit check in BeginWrite.
				++_errorCount;
				this.Write(CMD_554_RESPONSE, 0, CMD_554_RESPONSE_LENGTH);
				this._socket.Close();
			}
		}

		/// <summary>
		/// Returns true when a whole command or message was consumed, so the read loop tries again,
		/// and false when more bytes are needed or the session is ending.
		/// </summary>
		private bool ParseInboundRequest()
		{
			if (_receiveBuffer.Length != 0)
			{
				switch (_dataReceiveMode)
				{
					// After a message, QUIT and RSET are honored directly. If the message was
					// enqueued, a fresh transaction is started and the line is parsed again in
					// command mode; otherwise only the commands listed below are accepted and
					// anything else is answered 500.
					case DataReceiveModeEnum.DataReceived:
						if (_receiveBuffer.HasPrefix(QUIT_PREFIX) == true)
							return this.ProcessQuit();
						else if (_receiveBuffer.HasPrefix(RSET_PREFIX) == true)
							return this.ProcessReset();
						else
						{
							if (this._transactionEnqueued == true)
							{
								this.ResetTransaction(_remoteMachineName);
								goto case DataReceiveModeEnum.Unspecified;
							}
							else
							{
								if (_receiveBuffer.HasPrefix(QUIT_PREFIX) == true)
									return this.ProcessQuit();
								else if (_receiveBuffer.HasPrefix(RSET_PREFIX) == true)
									return this.ProcessReset();
								else if (_receiveBuffer.HasPrefix(NOOP_PREFIX) == true)
									return this.ProcessNOOP();
								else if (_receiveBuffer.HasPrefix(EXPN_PREFIX) == true)
									return this.ProcessExpand();
								else if (_receiveBuffer.HasPrefix(VRFY_PREFIX) == true)
									return this.ProcessVerify();
								else if (_receiveBuffer.HasPrefix(HELP_PREFIX) == true)
									return this.ProcessHelp();
								else
									return this.ProcessInvalidCommand();
							}
						}
					// Commands that need a greeting (RCPT, MAIL, DATA, STARTTLS, XCLIENT) are
					// checked only after HELO or EHLO; before that they fall through to the
					// general list and get 500. STARTTLS additionally needs an explicit-security
					// socket, and XCLIENT the supportsXClient setting.
					case DataReceiveModeEnum.Unspecified:
						if (this._transaction.EhloReceived == true)
						{
							if (_receiveBuffer.HasPrefix(RCPTTO_PREFIX) == true)
								return this.ProcessRcptTo();
							else if (_receiveBuffer.HasPrefix(MAILFROM_PREFIX) == true)
								return this.ProcessMailFrom();
							else if (_receiveBuffer.HasPrefix(DATA_PREFIX) == true)
								return this.ProcessData();
							else if (_socket.SecurityType == SSLSecurityTypeEnum.Explicit && _receiveBuffer.HasPrefix(STARTTLS_PREFIX) == true)
								return this.ProcessStartTLS();
							else if ((_supportsXClient == true) && (_receiveBuffer.HasPrefix(XCLIENT_PREFIX) == true))
								return this.ProcessXClient();

						}
						if (_receiveBuffer.HasPrefix(EHLO_PREFIX) == true)
							return this.ProcessEHLO();
						else if (_receiveBuffer.HasPrefix(HELO_PREFIX) == true)
							return this.ProcessHELO();
						else if (_receiveBuffer.HasPrefix(QUIT_PREFIX) == true)
							return this.ProcessQuit();
						else if (_receiveBuffer.HasPrefix(RSET_PREFIX) == true)
							return this.ProcessReset();
						else if (_receiveBuffer.HasPrefix(NOOP_PREFIX) == true)
							return this.ProcessNOOP();
						else if (_receiveBuffer.HasPrefix(EXPN_PREFIX) == true)
							return this.ProcessExpand();
						else if (_receiveBuffer.HasPrefix(VRFY_PREFIX) == true)
							return this.ProcessVerify();
						else if (_receiveBuffer.HasPrefix(HELP_PREFIX) == true)
							return this.ProcessHelp();
						else
							return this.ProcessInvalidCommand();
					// In body mode the bytes are not commands; DetectEndOfData looks for the
					// end-of-message marker.
					case DataReceiveModeEnum.Data:
						return this.DetectEndOfData();
				}
			}
			return false;
		}

		/// <summary>
		/// Synchronous write that always logs and skips the tarpit delay and the error limit; used
		/// where the reply must be on the wire before the next step.
		/// </summary>
		private void Write(byte[] buffer, int offset, int length)
		{
			MailGatewaySMTPProtocolInboundLog.LogSMTPEvent(buffer, offset, length, _transaction.InboundTransactionID,
				MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.ServerToClient);

			_socket.Write(buffer, offset, length);
		}

		private void BeginWrite(byte[] buffer, int offset, int length)
		{
			// Logs the reply under the current transaction's ID.
			this.BeginWrite(buffer, offset, length, _transaction.InboundTransactionID);
		}

		private void BeginWrite(byte[] buffer, int offset, int length, long transactionID)
		{
			// Once the error counter equals the limit, whatever reply was requested is replaced by
			// 421 and the close flag is set, so _socket_OnDataWrite drops the connection after
			// sending it.
			if (_errorCount == _maxErrorCount)
			{
				if (MailGatewaySMTPProtocolInboundLog.Enabled)
					MailGatewaySMTPProtocolInboundLog.LogSMTPEvent(CMD_421_RESPONSE_TO_MANY_ERRORS, 0, CMD_421_RESPONSE_TO_MANY_ERRORS_LENGTH, transactionID, MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.ServerToClient);

				Interlocked.Exchange(ref _closeConnectionRequested, CONNECTION_CLOSE_REQUESTED);
				_socket.BeginWrite(CMD_421_RESPONSE_TO_MANY_ERRORS, 0, CMD_421_RESPONSE_TO_MANY_ERRORS_LENGTH);
			}
			else
			{
				if (MailGatewaySMTPProtocolInboundLog.Enabled)
					MailGatewaySMTPProtocolInboundLog.LogSMTPEvent(buffer, offset, length, transactionID, MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.ServerToClient);

				// The tarpit delay runs before every normal asynchronous reply, including the
				// greeting.
				TarpitSleep();
				_socket.BeginWrite(buffer, offset, length);
			}
		}

		private void ProcessInitialGreeting()
		{
			try
			{
				if (MailGatewaySMTPProtocolInboundLog.Enabled)
					MailGatewaySMTPProtocolInboundLog.LogSMTPEvent("Remote client [" + _socket.InternalSocket.RemoteEndPoint.ToString() + "] connected", _transaction.InboundTransactionID,
						MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.ClientToServer);

				// The greeting is queued before the first read is armed, so a client that sends
				// first still gets the greeting as the first reply.
				this.BeginWrite(_cmd_greeting, 0, _cmd_greeting.Length);
				this._socket.BeginRead();
			}
			catch (NullReferenceException)
			{
				// The client hang up. He doesn't know how to do an inter-
				// nal socket connection.
				if (_socket == null || _socket.InternalSocket == null || _socket.InternalSocket.RemoteEndPoint == null || _transaction == null)
					throw new InvalidConnectionException();

				// Exception was something else. Rethrow.
				throw;
			}
		}

		private bool ProcessInvalidCommand()
		{
			int cmdEndPos;
			byte newLineFound;

			// IndexOfNewLine gives the offset of the line end and the terminator's byte count, so
			// Remove(0, cmdEndPos + newLineFound) drops the line and its terminator; for "FOO\r\n"
			// that is 3 + 2 = 5 bytes.
			if (_receiveBuffer.IndexOfNewLine(out cmdEndPos, out newLineFound) == true)
			{
				if (MailGatewaySMTPProtocolInboundLog.Enabled)
					MailGatewaySMTPProtocolInboundLog.LogSMTPEvent(_receiveBuffer.Substring(0, cmdEndPos), _transaction.InboundTransactionID,
						MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.ClientToServer);

				_receiveBuffer.Remove(0, cmdEndPos + newLineFound);
				InvalidCommandSleep();
				++_errorCount;
				this.BeginWrite(CMD_500_RESPONSE, 0, CMD_500_RESPONSE_LENGTH);
				return true;
			}
			else
			{
				// No complete line yet: keep waiting unless more than MAX_NON_MAIL_COMMAND_SIZE
				// bytes have piled up, which is answered 552 and closes the connection.
				if (_receiveBuffer.Length > MAX_NON_MAIL_COMMAND_SIZE)
				{
					++_errorCount;
					Interlocked.Exchange(ref _closeConnectionRequested, CONNECTION_CLOSE_REQUESTED);
					this.BeginWrite(CMD_552_RESPONSE, 0, CMD_552_RESPONSE_LENGTH);
					return true;
				}
			}
			return false;
		}

		private bool ProcessVerify()
		{
			int cmdEndPos;
			byte newLineFound;

			if (_receiveBuffer.IndexOfNewLine(out cmdEndPos, out newLineFound) == true)
			{
				if (MailGatewaySMTPProtocolInboundLog.Enabled)
					MailGatewaySMTPProtocolInboundLog.LogSMTPEvent(_receiveBuffer.Substring(0, cmdEndPos), _transaction.InboundTransactionID,
						MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.ClientToServer);

				_receiveBuffer.Remove(0, cmdEndPos + newLineFound);
				// VRFY and EXPN are refused with 502 and count toward the error limit.
				++_errorCount;
				this.BeginWrite(CMD_502_COMMAND_NOT_IMPLEMENTED, 0, CMD_502_COMMAND_NOT_IMPLEMENTED_LENGTH);
				return true;
			}
			return false;
		}

		private bool ProcessExpand()
		{
			int cmdEndPos;
			byte newLineFound;

			if (_receiveBuffer.IndexOfNewLine(out cmdEndPos, out newLineFound) == true)
			{
				if (MailGatewaySMTPProtocolInboundLog.Enabled)
					MailGatewaySMTPProtocolInboundLog.LogSMTPEvent(_receiveBuffer.Substring(0, cmdEndPos), _transaction.InboundTransactionID,
						MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.ClientToServer);

				_receiveBuffer.Remove(0, cmdEndPos + newLineFound);
				++_errorCount;
				this.BeginWrite(CMD_502_COMMAND_NOT_IMPLEMENTED, 0, CMD_502_COMMAND_NOT_IMPLEMENTED_LENGTH);
				return true;
			}
			return false;
		}

		private bool ProcessNOOP()
		{
			int cmdEndPos;
			byte newLineFound;

			if (_receiveBuffer.IndexOfNewLine(out cmdEndPos, out newLineFound) == true)
			{
				if (MailGatewaySMTPProtocolInboundLog.Enabled)
					MailGatewaySMTPProtocolInboundLog.LogSMTPEvent(_receiveBuffer.Substring(0, cmdEndPos), _transaction.InboundTransactionID,
						MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.ClientToServer);

				_receiveBuffer.Remove(0, cmdEndPos + newLineFound);
				this.BeginWrite(CMD_OK, 0, CMD_OK_LENGTH);
				return true;
			}
			return false;
		}

		private bool ProcessHelp()
		{
			int cmdEndPos;
			byte newLineFound;

			if (_receiveBuffer.IndexOfNewLine(out cmdEndPos, out newLineFound) == true)
			{
				if (MailGatewaySMTPProtocolInboundLog.Enabled)
					MailGatewaySMTPProtocolInboundLog.LogSMTPEvent(_receiveBuffer.Substring(0, cmdEndPos), _transaction.InboundTransactionID,
						MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.ClientToServer);

				_receiveBuffer.Remove(0, cmdEndPos + newLineFound);
				StringBuilder stb = new StringBuilder(256);
				stb.Append("214-This server supports the following commands:\r\n214 ");

				if (_supportsXClient == true)
					stb.Append("XCLIENT ");

				if (_socket.SecurityType == SSLSecurityTypeEnum.Explicit && ((byte)(_transactionState & TransactionStateEnum.TLSReceived) != (byte)TransactionStateEnum.TLSReceived))
				{
					stb.Append("STARTTLS ");
				}

				stb.Append("HELO EHLO RCPT DATA RSET MAIL QUIT HELP\r\n");
				byte[] respons = ASCIIEncoding.ASCII.GetBytes(stb.ToString());
				this.BeginWrite(respons, 0, respons.Length);
				return true;
			}
			return false;
		}

		private bool ProcessReset()
		{
			int cmdEndPos;
			byte newLineFound;

			if (_receiveBuffer.IndexOfNewLine(out cmdEndPos, out newLineFound) == true)
			{
				if (MailGatewaySMTPProtocolInboundLog.Enabled)
					MailGatewaySMTPProtocolInboundLog.LogSMTPEvent(_receiveBuffer.Substring(0, cmdEndPos), _transaction.InboundTransactionID,
						MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.ClientToServer);

				_receiveBuffer.Remove(0, cmdEndPos + newLineFound);
				// RSET right after a message costs no delay; any other RSET is slowed like an
				// invalid command.
				if (_dataReceiveMode != DataReceiveModeEnum.DataReceived)
				{
					InvalidCommandSleep();
				}

				// The ID is read before the reset so the 250 reply is logged under the transaction
				// it ended, not the new one.
				long currentTransactionID = _transaction.InboundTransactionID;
				this.ResetTransaction(_remoteMachineName);
				this.BeginWrite(CMD_OK, 0, CMD_OK_LENGTH, currentTransactionID);
				return true;
			}
			return false;
		}

		private bool ProcessEHLO()
		{
			int cmdEndPos;
			byte newLineFound;

			if (_receiveBuffer.IndexOfNewLine(out cmdEndPos, out newLineFound) == true)
			{
				// EHLO clears the current transaction and returns to command mode, so it also ends
				// a transaction in progress.
				_transaction.Clear();
				_dataReceiveMode = DataReceiveModeEnum.Unspecified;

				// Offset 5 skips "EHLO "; for "EHLO mx.example\r\n" cmdEndPos is 15 and the name
				// is the 10 bytes "mx.example". An empty or blank name leaves the earlier client
				// name in place.
				if (5 < cmdEndPos)
				{
					string remoteMachineName = _receiveBuffer.Substring(5, cmdEndPos - 5).Trim();

					if (remoteMachineName.Length != 0)
					{
						_remoteMachineName = remoteMachineName;
						_transaction.ClientName = _remoteMachineName;
						_transaction.SenderData.HeloName = _remoteMachineName;
					}
				}

				this._transaction.EhloReceived = true;

				if (MailGatewaySMTPProtocolInboundLog.Enabled)
					MailGatewaySMTPProtocolInboundLog.LogSMTPEvent(_receiveBuffer.Substring(0, cmdEndPos), _transaction.InboundTransactionID,
						MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.ClientToServer);

				_receiveBuffer.Remove(0, cmdEndPos + newLineFound);
				byte[] buffer;
				// STARTTLS is advertised only on an explicit-security socket that has no SSL
				// stream yet, so after the handshake the EHLO reply no longer offers it.
				if ((_socket.SecurityType != SSLSecurityTypeEnum.Explicit) || (_socket.HasSslStream == true))
				{
					buffer = ASCIIEncoding.ASCII.GetBytes(string.Format(_supportsXClient == false ? CMD_EHLO_RESPONSE : CMD_EHLO_XCLIENT_RESPONSE, _maxMessageSize.ToString(CultureInfo.InvariantCulture)));
				}
				else
				{
					buffer = ASCIIEncoding.ASCII.GetBytes(string.Format(_supportsXClient == false ? CMD_EHLO_STARTTLS_RESPONSE : CMD_EHLO_STARTTLS_XCLIENT_RESPONSE, _maxMessageSize.ToString(CultureInfo.InvariantCulture)));
				}
				this.BeginWrite(buffer, 0, buffer.Length);
				return true;
			}
			return false;
		}

		private bool ProcessHELO()
		{
			int cmdEndPos;
			byte newLineFound;

			if (_receiveBuffer.IndexOfNewLine(out cmdEndPos, out newLineFound) == true)
			{
				_transaction.Clear();
				_dataReceiveMode = DataReceiveModeEnum.Unspecified;

				if (5 < cmdEndPos)
				{
					string remoteMachineName = _receiveBuffer.Substring(5, cmdEndPos - 5).Trim();

					if (remoteMachineName.Length != 0)
					{
						_remoteMachineName = remoteMachineName;
						_transaction.ClientName = _remoteMachineName;
						_transaction.SenderData.HeloName = _remoteMachineName;
					}
				}

				this._transaction.EhloReceived = true;

				if (MailGatewaySMTPProtocolInboundLog.Enabled)
					MailGatewaySMTPProtocolInboundLog.LogSMTPEvent(_receiveBuffer.Substring(0, cmdEndPos), _transaction.InboundTransactionID,
						MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.ClientToServer);

				_receiveBuffer.Remove(0, cmdEndPos + newLineFound);
				this.BeginWrite(CMD_HELO_RESPONSE, 0, CMD_HELO_RESPONSE_LENGTH);
				return true;
			}
			return false;
		}

		private bool ProcessStartTLS()
		{
			int cmdEndPos;
			byte newLineFound;

			if (_receiveBuffer.IndexOfNewLine(out cmdEndPos, out newLineFound) == true)
			{
				// The transaction is cleared before the second-STARTTLS check, so even a rejected
				// second STARTTLS drops the current transaction.
				_transaction.Clear();
				_dataReceiveMode = DataReceiveModeEnum.Unspecified;

				if (MailGatewaySMTPProtocolInboundLog.Enabled)
					MailGatewaySMTPProtocolInboundLog.LogSMTPEvent(_receiveBuffer.Substring(0, cmdEndPos), _transaction.InboundTransactionID,
						MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.ClientToServer);

				_receiveBuffer.Remove(0, cmdEndPos + newLineFound);

				// A second STARTTLS on the same connection is answered 503 and counts as an error.
				if ((byte)(_transactionState & TransactionStateEnum.TLSReceived) == (byte)TransactionStateEnum.TLSReceived)
				{
					_errorCount++;
					this.BeginWrite(CMD_503_STARTTLS_ALREADY_RECEIVED, 0, CMD_503_STARTTLS_ALREADY_RECEIVED_LENGTH);
				}
				else
				{
					// Assignment rather than OR, so all other state flags are cleared together
					// with the start of TLS.
					_transactionState = TransactionStateEnum.TLSReceived;
					// The 220 reply is written synchronously because it has to reach the client
					// before the handshake starts on the same socket.
					this.Write(CMD_STARTTLS_RESPONSE, 0, CMD_STARTTLS_RESPONSE_LENGTH);

					try
					{
						// The receive buffer is passed to the handshake. After success
						// EhloReceived is cleared, so the client must send HELO or EHLO again
						// before MAIL, RCPT or DATA.
						this._socket.AuthenticateAsServer(_receiveBuffer);
						this._transaction.EhloReceived = false;
						return true;
					}
					catch (Exception ex)
					{
						if (ExceptionLog.Enabled)
							ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);

						// A failed handshake is logged and answered 554, and the close flag makes
						// the write callback drop the connection.
						Interlocked.Exchange(ref _closeConnectionRequested, CONNECTION_CLOSE_REQUESTED);
						this.BeginWrite(CMD_554_RESPONSE, 0, CMD_554_RESPONSE_LENGTH);
						return true;
					}
				}
			}
			return false;
		}

		private bool ProcessXClient()
		{
			int cmdEndPos;
			byte newLineFound;

			if (_receiveBuffer.IndexOfNewLine(out cmdEndPos, out newLineFound) == true)
			{
				// The reply defaults to the greeting, which a successful XCLIENT sends again as if
				// the connection had just been opened.
				byte[] respons = _cmd_greeting;

				// Offset 7 skips "XCLIENT". The rest is lower-cased and split on spaces, so values
				// reach the switch in lower case and only the attribute names are upper-cased
				// again.
				string[] xAttributes = _receiveBuffer.Substring(7, cmdEndPos - 7).Trim().ToLowerInvariant().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

				if (MailGatewaySMTPProtocolInboundLog.Enabled)
					MailGatewaySMTPProtocolInboundLog.LogSMTPEvent(_receiveBuffer.Substring(0, cmdEndPos), _transaction.InboundTransactionID,
						MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.ClientToServer);
				
				_receiveBuffer.Remove(0, cmdEndPos + newLineFound);
				bool controlsOk = true;
				// XCLIENT is refused once any flag other than TLSReceived is set; when only TLS
				// has started, the command is still allowed.
				if ((_transactionState != TransactionStateEnum.Unspecified) && ((byte)(_transactionState & TransactionStateEnum.TLSReceived) != (byte)TransactionStateEnum.TLSReceived))
				{
					controlsOk = false;
					++_errorCount;
					respons = CMD_503_RESPONSE_MAIL_TRANSACTION_IN_PROGRESS;
				}
				else
				{
					controlsOk = xAttributes.Length != 0;
					if (controlsOk == false)
					{
						++_errorCount;
						respons = CMD_501_RESPONSE;
					}
					else
					{
						string machineName = null;
						// ADDR and PORT default to the real client end point, so omitted or
						// "[UNAVAILABLE]" values keep it; for ADDR the short-circuit skips
						// TryParse, so ipAddress is not overwritten.
						IPAddress ipAddress = _transaction.ClientIPEndPoint.Address;
						int port = _transaction.ClientIPEndPoint.Port;
						string heloName = null;

						int i = 0;
						for (int len = xAttributes.Length; i != len; i++)
						{
							string attribute = null;

							attribute = xAttributes[i];

							int sepPos = attribute.IndexOf('=');

							// An attribute without '=' stops the loop with 501. Unknown names are
							// ignored, and a bad ADDR or PORT gives 501 while the loop goes on.
							if (sepPos != -1)
							{
								string attributeName = attribute.Substring(0, sepPos).ToUpperInvariant();
								string attributeValue = RfcXText.Decode(attribute.Substring(sepPos + 1));

								switch (attributeName)
								{
									case "NAME":
										if (Functions.StringCompareIgnoreCase(attributeValue, "[UNAVAILABLE]") == true || Functions.StringCompareIgnoreCase(attributeValue, "[TEMPUNAVAIL]") == true)
											break;

										machineName = attributeValue;
										break;

									case "ADDR":
										if (Functions.StringCompareIgnoreCase(attributeValue, "[UNAVAILABLE]") == true || IPAddress.TryParse(attributeValue, out ipAddress) == true)
											break;

										respons = CMD_501_RESPONSE;
										controlsOk = false;
										break;

									case "PORT":
										if (Functions.StringCompareIgnoreCase(attributeValue, "[UNAVAILABLE]") == true || int.TryParse(attributeValue, out port) == true)
											break;

										respons = CMD_501_RESPONSE;
										controlsOk = false;
										break;

									case "HELO":
										if (Functions.StringCompareIgnoreCase(attributeValue, "[UNAVAILABLE]") == true)
											break;

										heloName = attributeValue;
										break;

									default:
										break;
								}
							}
							else
							{
								++_errorCount;
								respons = CMD_501_RESPONSE;
								controlsOk = false;
								break;
							}
						}

						// Only a fully valid command changes the transaction. HELO wins over NAME
						// as the client name; if neither is given, the previous name stays.
						if (controlsOk == true)
						{
							_transaction.ClientIPEndPoint = new IPEndPoint(ipAddress, port);
							_transaction.SenderData.SenderIPAddress = ipAddress;

							if (string.IsNullOrEmpty(heloName) == false)
							{
								_remoteMachineName = heloName;
								_transaction.ClientName = heloName;
								_transaction.SenderData.HeloName = heloName;
							}
							else if (string.IsNullOrEmpty(machineName) == false)
							{
								_remoteMachineName = machineName;
								_transaction.ClientName = machineName;
								_transaction.SenderData.HeloName = machineName;
							}

							// As after STARTTLS, the client must greet again before MAIL, RCPT or
							// DATA.
							_transaction.EhloReceived = false;
							respons = _cmd_greeting;
						}
					}
				}

				if (controlsOk == false)
				{
					this.InvalidCommandSleep();
				}

				this.BeginWrite(respons, 0, respons.Length);

				return true;
			}
			return false;
		}

		private bool ProcessMailFrom()
		{
			int cmdEndPos;
			byte newLineFound;

			if (_receiveBuffer.IndexOfNewLine(out cmdEndPos, out newLineFound) == true)
			{
				byte[] buffer = CMD_OK;
				string[] parameters = _receiveBuffer.Substring(10, cmdEndPos - 10).Trim().ToLowerInvariant().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

				if (MailGatewaySMTPProtocolInboundLog.Enabled)
					MailGatewaySMTPProtocolInboundLog.LogSMTPEvent(_receiveBuffer.Substring(0, cmdEndPos), _transaction.InboundTransactionID,
						MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.ClientToServer);

				_receiveBuffer.Remove(0, cmdEndPos + newLineFound);
				bool controlsOk = true;

				// A second MAIL FROM in the same transaction gets 503 until RSET, EHLO or a
				// finished message starts a new one.
				if ((byte)(_transactionState & TransactionStateEnum.MailFromReceived) == (byte)TransactionStateEnum.MailFromReceived)
				{
					controlsOk = false;
					++_errorCount;
					buffer = CMD_503_SENDER_ALREADY_SPECIFIED_RESPONSE;
				}
				else
				{
					controlsOk = parameters.Length != 0;

					if (controlsOk == false)
					{
						++_errorCount;
						buffer = CMD_550_RESPONSE;
					}
					else
					{
						string mailAddress = MailStrategy.ConvertToEmailAddress(parameters[0]);

						if (mailAddress.Length == 0)
						{
							// This could be a null address. If so, we must handle this.
							string saveAddress = parameters[0];
							// When conversion gives an empty address, only a bracketed parameter
							// of at least two characters such as "<>" is taken as the null sender,
							// recorded as an empty string.
							int len = saveAddress.Length;

							// Test for an email address (<>)
							controlsOk = len > 1 && saveAddress[0] == '<' && saveAddress[len - 1] == '>' && _transaction.AddMailFrom(string.Empty);
						}
						else
						{
							// A converted address without '@' is rejected with 550; otherwise the
							// transaction's AddMailFrom decides.
							if (mailAddress.IndexOf('@') == -1)
								controlsOk = false;
							else
								controlsOk = _transaction.AddMailFrom(mailAddress);
						}

						if (controlsOk == true)
						{
							_transaction.SenderData.MailFrom = mailAddress.ConvertToEmailAddress().SplitEmailAddress();
						}
						else
						{
							++_errorCount;
							buffer = CMD_550_RESPONSE;
						}
					}
					parameters = null;
				}

				// Only an accepted sender sets MailFromReceived, so RCPT and DATA stay blocked
				// after a rejected MAIL FROM.
				if (controlsOk == true)
				{
					_transactionState |= TransactionStateEnum.MailFromReceived;
				}
				else
				{
					this.InvalidCommandSleep();
				}

				this.BeginWrite(buffer, 0, buffer.Length);
				return true;
			}
			return false;
		}

		private bool ProcessRcptTo()
		{
			int cmdEndPos;
			byte newLineFound;

			if (_receiveBuffer.IndexOfNewLine(out cmdEndPos, out newLineFound) == true)
			{
				// Offset 8 skips "RCPT TO:"; the trimmed, lower-cased rest, brackets and any
				// parameters included, is what the RCPT callback judges and what is stored.
				string emailAddress = _receiveBuffer.Substring(8, cmdEndPos - 8).Trim().ToLower();

				if (MailGatewaySMTPProtocolInboundLog.Enabled)
					MailGatewaySMTPProtocolInboundLog.LogSMTPEvent(_receiveBuffer.Substring(0, cmdEndPos), _transaction.InboundTransactionID,
						MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.ClientToServer);

				_receiveBuffer.Remove(0, cmdEndPos + newLineFound);

				byte[] response;

				if ((byte)(_transactionState & TransactionStateEnum.MailFromReceived) != (byte)TransactionStateEnum.MailFromReceived)
				{
					++_errorCount;
					response = CMD_503_NEED_MAIL_COMMAND;
					InvalidCommandSleep();
				}
				else
				{
					// The callback's flag combination picks the reply. Only a plain accept adds
					// the address to the recipients; the honeypot and dictionary-guard cases
					// answer 250 and set RecipientReceived but only record the address and flags
					// in ReportEmailData. Any unlisted combination, such as UnknownMailbox alone,
					// falls to default and gets 550.
					switch (this.TransactionRCTPTo(this._transaction, emailAddress))
					{
						case AcceptRecipientResultEnum.AcceptRecipient:
							this._transaction.AddReceipient(emailAddress);
							_transactionState |= TransactionStateEnum.RecipientReceived;
							response = CMD_OK;
							break;

						case AcceptRecipientResultEnum.SendAgainWhileWeSearchForTheMailbox:
						case AcceptRecipientResultEnum.GreyList:
						// AcceptRecipient combined with GreyList still gets 450, so greylisting
						// takes precedence over acceptance.
						case AcceptRecipientResultEnum.AcceptRecipient | AcceptRecipientResultEnum.GreyList:
							response = CMD_450_RETRY_LATER;
							InvalidCommandSleep();
							break;

						case AcceptRecipientResultEnum.UnknownMailbox | AcceptRecipientResultEnum.HoneypotRevokeEmail:
							response = CMD_OK;
							this._transaction.ReportEmailData.ReportState |= ExtendedSMTPFilteringStateEnum.SFEngineRejectedMail;
							_transactionState |= TransactionStateEnum.RecipientReceived;
							break;

						case AcceptRecipientResultEnum.UnknownMailbox | AcceptRecipientResultEnum.Honeypot:
						case AcceptRecipientResultEnum.Honeypot:
							this._transaction.ReportEmailData.HoneypotOriginalRecipientAddresses.Add(emailAddress);
							this._transaction.ReportEmailData.ReportState |= ExtendedSMTPFilteringStateEnum.SpamHoneypot;
							_transactionState |= TransactionStateEnum.RecipientReceived;
							response = CMD_OK;
							break;

						case AcceptRecipientResultEnum.GreyList | AcceptRecipientResultEnum.Honeypot:
						case AcceptRecipientResultEnum.AcceptRecipient | AcceptRecipientResultEnum.GreyList | AcceptRecipientResultEnum.Honeypot:
						case AcceptRecipientResultEnum.SendAgainWhileWeSearchForTheMailbox | AcceptRecipientResultEnum.Honeypot:
							this._transaction.ReportEmailData.GreylistingOriginalRecipientAddresses.Add(emailAddress);
							this._transaction.ReportEmailData.ReportState |= ExtendedSMTPFilteringStateEnum.SpamGreylisting | ExtendedSMTPFilteringStateEnum.SpamHoneypot;
							_transactionState |= TransactionStateEnum.RecipientReceived;
							response = CMD_OK;
							break;

						// These combinations add the invalid-command delay and then run through
						// the honeypot and dictionary-guard cases below by goto, ending with a 250
						// reply.
						case AcceptRecipientResultEnum.GreyList | AcceptRecipientResultEnum.Honeypot | AcceptRecipientResultEnum.DictionaryAttackGuard:
						case AcceptRecipientResultEnum.UnknownMailbox | AcceptRecipientResultEnum.GreyList | AcceptRecipientResultEnum.Honeypot | AcceptRecipientResultEnum.DictionaryAttackGuard:
							InvalidCommandSleep();
							goto case AcceptRecipientResultEnum.UnknownMailbox | AcceptRecipientResultEnum.Honeypot | AcceptRecipientResultEnum.DictionaryAttackGuard;

						case AcceptRecipientResultEnum.UnknownMailbox | AcceptRecipientResultEnum.Honeypot | AcceptRecipientResultEnum.DictionaryAttackGuard:
							this._transaction.ReportEmailData.ReportState |= ExtendedSMTPFilteringStateEnum.SpamHoneypot;
							goto case AcceptRecipientResultEnum.UnknownMailbox | AcceptRecipientResultEnum.DictionaryAttackGuard;

						case AcceptRecipientResultEnum.GreyList | AcceptRecipientResultEnum.DictionaryAttackGuard:
						case AcceptRecipientResultEnum.UnknownMailbox | AcceptRecipientResultEnum.GreyList | AcceptRecipientResultEnum.DictionaryAttackGuard:
							InvalidCommandSleep();
							goto case AcceptRecipientResultEnum.UnknownMailbox | AcceptRecipientResultEnum.DictionaryAttackGuard;

						case AcceptRecipientResultEnum.SendAgainWhileWeSearchForTheMailbox | AcceptRecipientResultEnum.HoneypotRevokeEmail:
							this._transaction.ReportEmailData.GreylistingOriginalRecipientAddresses.Add(emailAddress);
							this._transaction.ReportEmailData.ReportState |= ExtendedSMTPFilteringStateEnum.SpamGreylisting | ExtendedSMTPFilteringStateEnum.SFEngineRejectedMail;
							_transactionState |= TransactionStateEnum.RecipientReceived;
							response = CMD_OK;

							break;

						case AcceptRecipientResultEnum.UnknownMailbox | AcceptRecipientResultEnum.HoneypotRevokeEmail | AcceptRecipientResultEnum.DictionaryAttackGuard:
						case AcceptRecipientResultEnum.UnknownMailbox | AcceptRecipientResultEnum.SendAgainWhileWeSearchForTheMailbox | AcceptRecipientResultEnum.HoneypotRevokeEmail | AcceptRecipientResultEnum.DictionaryAttackGuard:
							this._transaction.ReportEmailData.ReportState |= ExtendedSMTPFilteringStateEnum.SFEngineRejectedMail;
							goto case AcceptRecipientResultEnum.UnknownMailbox | AcceptRecipientResultEnum.DictionaryAttackGuard;

						case AcceptRecipientResultEnum.DictionaryAttackGuard:
						case AcceptRecipientResultEnum.UnknownMailbox | AcceptRecipientResultEnum.DictionaryAttackGuard:
							this._transaction.ReportEmailData.GreylistingOriginalRecipientAddresses.Add(emailAddress);
							this._transaction.ReportEmailData.GuardAgainstDictionaryAttacksOriginalRecipientAddresses.Add(emailAddress);
							this._transaction.ReportEmailData.ReportState |= ExtendedSMTPFilteringStateEnum.SpamGreylisting;
							_transactionState |= TransactionStateEnum.RecipientReceived;
							response = CMD_OK;
							break;

						// UnknownMailbox with DoNotHoneypot records the flag and is then rejected
						// with 550 through default.
						case AcceptRecipientResultEnum.UnknownMailbox | AcceptRecipientResultEnum.DoNotHoneypot:
							this._transaction.ReportEmailData.ReportState |= ExtendedSMTPFilteringStateEnum.SpamDoNotHoneypot;
							goto default;

						case AcceptRecipientResultEnum.UnknownMailbox | AcceptRecipientResultEnum.DictionaryAttackGuard | AcceptRecipientResultEnum.DoNotHoneypot:
							this._transaction.ReportEmailData.GuardAgainstDictionaryAttacksOriginalRecipientAddresses.Add(emailAddress);
							this._transaction.ReportEmailData.ReportState |= ExtendedSMTPFilteringStateEnum.SpamDoNotHoneypot;
							_transactionState |= TransactionStateEnum.RecipientReceived;
							response = CMD_OK;

							break;

						default:
							++_errorCount;
							response = CMD_550_RESPONSE;
							InvalidCommandSleep();
							break;
					}
				}

				this.BeginWrite(response, 0, response.Length);
				return true;
			}
			return false;
		}

		private bool ProcessData()
		{
			int cmdEndPos;
			byte newLineFound;

			if (_receiveBuffer.IndexOfNewLine(out cmdEndPos, out newLineFound) == true)
			{
				if (MailGatewaySMTPProtocolInboundLog.Enabled)
					MailGatewaySMTPProtocolInboundLog.LogSMTPEvent(_receiveBuffer.Substring(0, cmdEndPos), _transaction.InboundTransactionID,
						MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.ClientToServer);

				_receiveBuffer.Remove(0, cmdEndPos + newLineFound);

				// DATA needs an accepted sender and at least one accepted recipient, checked in
				// that order; each missing step gets its own 503.
				if ((byte)(_transactionState & TransactionStateEnum.MailFromReceived) != (byte)TransactionStateEnum.MailFromReceived)
				{
					this.InvalidCommandSleep();
					_errorCount++;
					this.BeginWrite(CMD_503_NEED_MAIL_COMMAND, 0, CMD_503_NEED_MAIL_COMMAND_LENGTH);
				}
				else if ((byte)(_transactionState & TransactionStateEnum.RecipientReceived) != (byte)TransactionStateEnum.RecipientReceived)
				{
					this.InvalidCommandSleep();
					++_errorCount;
					this.BeginWrite(CMD_503_NEED_RCPT_COMMAND, 0, CMD_503_NEED_RCPT_COMMAND_LENGTH);
				}
				else
				{
					if (_dataReceiveMode != DataReceiveModeEnum.DataReceived)
					{
						// The mode switch makes the following bytes count as message body. The
						// Received header is inserted at position 0, ahead of body bytes that may
						// already be buffered, before the converter is built over the buffer, so
						// the converter and the size check see it as part of the message.
						_dataReceiveMode = DataReceiveModeEnum.Data;
						this.BeginWrite(CMD_BODY_START, 0, CMD_BODY_START_LENGTH);
						_receiveBuffer.InsertAt(this.AddReceivedHeader(), 0);
						_smtpToMimeConverter = new SMTPToMimeConverter(_receiveBuffer);
					}
					else
					{
						++_errorCount;
						this.BeginWrite(CMD_500_RESPONSE, 0, CMD_500_RESPONSE_LENGTH);
					}
				}
				return true;
			}
			return false;
		}

		private bool ProcessQuit()
		{
			int cmdEndPos;
			byte newLineFound;

			if (_receiveBuffer.IndexOfNewLine(out cmdEndPos, out newLineFound) == true)
			{
				if (MailGatewaySMTPProtocolInboundLog.Enabled)
					MailGatewaySMTPProtocolInboundLog.LogSMTPEvent(_receiveBuffer.Substring(0, cmdEndPos), _transaction.InboundTransactionID,
						MailGatewaySMTPProtocolLog.CommunicationDirectoryEnum.ClientToServer);

				_receiveBuffer.Remove(0, cmdEndPos + newLineFound);
				// The flag is set before the 221 is queued, so the read loop stops and the write
				// callback closes the socket once the goodbye is sent.
				Interlocked.Exchange(ref _closeConnectionRequested, CONNECTION_CLOSE_REQUESTED);

				this.BeginWrite(CMD_GOODBYE, 0, CMD_GOODBYE_LENGTH);
				return true;
			}
			return false;
		}

		private bool DetectEndOfData()
		{
			// The limit applies to the whole buffer, Received header included. Reaching it answers
			// 552, closes the connection and returns false so the read loop stops.
			if (_receiveBuffer.Length >= _maxMessageSize)
			{
				++_errorCount;
				Interlocked.Exchange(ref _closeConnectionRequested, CONNECTION_CLOSE_REQUESTED);
				this.BeginWrite(CMD_552_RESPONSE, 0, CMD_552_RESPONSE_LENGTH);
				this._smtpToMimeConverter = null;
				return false;
			}

			// The converter parses the buffer it was built on and returns int.MinValue while no
			// end-of-message marker has arrived yet.
			int _endOfMessageMarkerPos = _smtpToMimeConverter.Parse();


			if (_endOfMessageMarkerPos != int.MinValue)
			{
				lock (SyncObject)
				{
					this._dataReceiveMode = DataReceiveModeEnum.DataReceived;

					// We have received an end of message marker.

					if (_receiveBuffer.Length == _endOfMessageMarkerPos + 5)
					{
						// The end of message marker was at the end of the buffer. Release it. 
						// This would otherwise have required a third buffer. Therefore: the CLRF.CLRF at 
						// the end of the buffer is reused as the preemble of the next message in the 
						// transmitted data. No pointer is passed, a new buffer is allocated.
						_receiveBuffer.Remove(_endOfMessageMarkerPos);
						this._transaction.SetContent(_receiveBuffer);
						_receiveBuffer.Dispose();
						_receiveBuffer = new SMTPStringBuffer(DEFAULT_SOCKET_BUFFER_SIZE);
					}
					else
					{
						// For the marker at 1000 and a length of 1011, pos is 1005 and bytesLeft
						// is 6.
						int pos = _endOfMessageMarkerPos + 5;
						int bytesLeft = _receiveBuffer.Length - pos;
						SMTPStringBuffer newBuffer = null;

						try
						{
							// At this point, we create a new buffer with a pointer into the
							// old buffer. The "new_buffer" keeps ownership of the "old_buffer".

							newBuffer = new SMTPStringBuffer(_receiveBuffer, pos, bytesLeft);

							// Release resources from the message we have just received:
							_receiveBuffer.Remove(_endOfMessageMarkerPos);
							// The buffer is cut at the marker so the marker itself is not part of
							// the content handed to the transaction.
							this._transaction.SetContent(_receiveBuffer);
							_receiveBuffer.Dispose(); // This will release the buffer of all receipt strings.

							// Announce the new receive buffer (with the still undecoded message text)
							_receiveBuffer = newBuffer;
							newBuffer = null;
						}
						catch (Exception)
						{
							// On failure the partly built buffer is released and the exception
							// goes on to _socket_OnDataRead, which closes the connection.
							if (newBuffer != null)
							{
								newBuffer.Dispose();
								newBuffer = null;
							}

							throw;
						}
					}
					// The converter belongs to the finished message; a new one is made at the next
					// DATA.
					this._smtpToMimeConverter = null;

					// Ok marks the transaction as enqueued, so it is no longer disposed here; the
					// next command then starts a fresh transaction through the DataReceived
					// branch. Greylist and Error keep the transaction, and only the RSET, QUIT,
					// NOOP, EXPN, VRFY and HELP commands are then accepted.
					switch (this.TransactionComplete(this._transaction))
					{
						case TransactionCompleteResultEnum.Ok:
							this._transactionEnqueued = true;
							this.BeginWrite(CMD_OK, 0, CMD_OK_LENGTH);
							break;
						case TransactionCompleteResultEnum.Greylist:
							this.InvalidCommandSleep();
							this.BeginWrite(CMD_450_RETRY_LATER, 0, CMD_450_RETRY_LATER_LENGTH);
							break;
						case TransactionCompleteResultEnum.Error:
							this.InvalidCommandSleep();
							++_errorCount;
							this.BeginWrite(CMD_554_RESPONSE, 0, CMD_554_RESPONSE_LENGTH);
							break;
					}
				}
				// Returning true lets the read loop go on with any pipelined bytes left in the new
				// buffer.
				return true;
			}
			return false;
		}

		public void Dispose()
		{
			this.Dispose(true);
		}

		/// <summary>
		/// The transaction is released whenever one is present; the buffer, callbacks and socket
		/// only on the first call, guarded by _disposed. The lock keeps this from running in the
		/// middle of a message hand-off.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				lock (SyncObject)
				{
					if (_transaction != null)
					{
						// An enqueued transaction belongs to the completion consumer and is only
						// dropped, not disposed.
						if (_transactionEnqueued == false)
						{
							_transaction.Dispose();
						}
						_transaction = null;
					}

					if (_disposed == false)
					{
						_disposed = true;

						if (_receiveBuffer != null)
						{
							_receiveBuffer.Dispose();
							_receiveBuffer = null;
						}

						TransactionComplete = null;
						TransactionRCTPTo = null;
						_onConnectionClose = null;

						if (this._socket != null)
						{
							this._socket.Dispose();
							this._socket = null;
						}
					}
				}
			}
		}

		private string AddReceivedHeader()
		{
			StringBuilder stb = new StringBuilder();

			string emailReceivedFrom = _transaction.ClientName == null ? string.Empty : _transaction.ClientName + " ";
			string ipAddress = _transaction.ClientIPEndPoint.Address.ToString();
			string machineName = MailGatewayEngine.Current.EngineMachineName;

			stb.Append("Received: from ");
			stb.Append(emailReceivedFrom);
			stb.Append("(");
			stb.Append(ipAddress);
			stb.Append(") by ");
			stb.Append(machineName);
			stb.Append(" (");
			// When the listener is bound to IPAddress.Any the engine's configured address is shown
			// instead of the wildcard.
			stb.Append(this._serverEndPoint.Address.Equals(IPAddress.Any) ? MailGatewayEngine.Current.EngineAddress : this._serverEndPoint.Address.ToString());
			stb.Append(") with ");
			stb.Append(PellaLor.Common.WhitelabelConfiguration.ProductName);
			stb.Append(" v");
			stb.Append(PellaLor.Common.WhitelabelConfiguration.ProductVersionNumber);
			stb.Append("; ");
			stb.Append(_transaction.ReceiveTime.ConvertDateTimeToMailDateTime());
			stb.Append("\r\n");

			return stb.ToString();
		}

		#endregion
		#region SMTPStringBuffer

		/// <summary>
		/// Receive buffer with the prefix and line-end searches the parser needs; the second
		/// constructor makes a buffer over the tail of another one, used to keep pipelined bytes
		/// after a message.
		/// </summary>
		private sealed class SMTPStringBuffer : ASCIIStringBuffer
		{
			#region constructors

			public SMTPStringBuffer(int initialCapacity)
				: base(initialCapacity)
			{
			}

			public SMTPStringBuffer(IASCIIStringBuffer buffer, int startPos, int length)
				: base(buffer, startPos, length)
			{ }

			#endregion
			#region methods

			/// <summary>
			/// Compares from the last prefix byte back to the first, upper-casing each buffer byte
			/// through the map, so "mail from:" matches MAILFROM_PREFIX. A buffer shorter than the
			/// prefix never matches, which keeps a partly received command waiting.
			/// </summary>
			public bool HasPrefix(byte[] prefixInUpperCase)
			{
				int cmdLen = prefixInUpperCase.Length;
				if (_length < cmdLen)
					return false;

				for (int dataIndex = --cmdLen; ASCIICaseInsensitiveHelper.LOWER_TO_UPPER_MAP[_buffer[dataIndex]] == prefixInUpperCase[dataIndex]; --dataIndex)
				{
					if (dataIndex == 0)
						return true;
				}
				return false;
			}

			/// <summary>
			/// Searches from the start of the buffer; markerCount is the number of terminator bytes
			/// found, which callers add to the index when removing a line.
			/// </summary>
			public bool IndexOfNewLine(out int index, out byte markerCount)
			{
				return this.IndexOfNewLine(0, out index, out markerCount);
			}

			private bool IndexOfNewLine(int startPos, out int index, out byte markerCount)
			{
				return MailStrategy.IndexOfNewLine(this._buffer, startPos, this._length, out index, out markerCount);
			}

			#endregion
		}
		#endregion
		#region DataReceiveModeEnum

		/// <summary>
		/// Mode switch for ParseInboundRequest: Unspecified parses commands, Data collects a
		/// message body and DataReceived follows a completed message.
		/// </summary>
		private enum DataReceiveModeEnum : byte
		{
			Unspecified = 0,
			Data = 1,
			BDat = 2,
			DataReceived = 3,
		}

		#endregion
		#region TransactionStateEnum

		/// <summary>
		/// Bit values combined with |= as commands succeed and tested with &amp; in the handlers;
		/// ResetTransaction returns the set to Unspecified.
		/// </summary>
		[Flags()]
		private enum TransactionStateEnum : byte
		{
			Unspecified = 0,
			TLSReceived = 1,
			MailFromReceived = 2,
			RecipientReceived = 4,
			DataReceived = 8,
			DataAcknowledged = 16,
		}

		#endregion
	}
	#endregion
}
