using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Sockets;
using PellaLor.SMTP.Datatypes;
using PellaLor.SMTP.Diagnostics;

namespace PellaLor.SMTP.Net.Mail
{
    /// <summary>
    /// Speaks the server side of SMTP (RFC 5321) with one client of the SMTP server: the greeting, HELO/EHLO, MAIL FROM,
    /// RCPT TO, DATA, RSET, NOOP, VRFY, EXPN, HELP, QUIT, XCLIENT when the server supports it, and STARTTLS when it
    /// hands in a certificate. The sender goes to the MAIL FROM handler and each recipient to the RCPT TO handler
    /// (accepted, refused, or to be tried again later); the mail, with a Received header of this hop, goes to the
    /// transaction complete handler, which takes the transaction over when it answers true. Every mistake of the client
    /// costs the invalid command delay; after too many the connection is closed. Each answer waits the tarpit delay.
    /// </summary>
    internal sealed class SMTPServerClientHandler : IServerClientHandler
    {
        #region Constants

        private const int MAX_COMMAND_LINE_LENGTH = 4096;
        private const int READ_BUFFER_SIZE = 32768;

        private static readonly byte[] CRLF = new byte[] { (byte)'\r', (byte)'\n' };

        #endregion

        #region Fields

        private readonly object _syncObject = new object();
        private Socket _socket;
        private Stream _stream;
        private readonly X509Certificate _serverCertificate;
        private TransactionOnCompleteEventHandler _onTransactionComplete;
        private TransactionOnMailFromEventHandler _onMailFrom;
        private TransactionOnRCPTToEventHandler _onRCPTTo;
        private readonly int _tarpitMillisecondsDelay;
        private readonly int _invalidCommandMillisecondsDelay;
        private readonly byte _maxErrorCommandCount;
        private readonly IPEndPoint _serverEndPoint;
        private readonly bool _supportsXClient;
        private readonly int _maxMessageSize;
        private readonly byte[] _smtpGreetingPhrase;
        private ConnectionClose _onConnectionClose;

        private readonly byte[] _readBuffer = new byte[READ_BUFFER_SIZE];
        private int _readOffset;
        private int _readLength;

        private IPEndPoint _clientEndPoint;
        private InboundTransactionData _transaction;
        private bool _mailFromReceived;
        private byte _errorCount;
        private bool _closeRequested;
        private bool _tlsStarted;
        private bool _disposed;

        #endregion

        #region Construction

        /// <summary>
        /// Creates the handler of an accepted connection; the conversation begins with StartRead.
        /// </summary>
        internal SMTPServerClientHandler(Socket socket, X509Certificate serverCertificate,
            TransactionOnCompleteEventHandler onTransactionComplete, TransactionOnMailFromEventHandler onMailFrom,
            TransactionOnRCPTToEventHandler onRCPTTo, int sendTimeout, int receiveTimeout,
            int tarpitMillisecondsDelay, int invalidCommandMillisecondsDelay, byte maxErrorCommandCount,
            IPEndPoint serverEndPoint, bool supportsXClient, int maxMessageSize, byte[] smtpGreetingPhrase)
        {
            _socket = socket;
            _serverCertificate = serverCertificate;
            _onTransactionComplete = onTransactionComplete;
            _onMailFrom = onMailFrom;
            _onRCPTTo = onRCPTTo;
            _tarpitMillisecondsDelay = tarpitMillisecondsDelay;
            _invalidCommandMillisecondsDelay = invalidCommandMillisecondsDelay;
            _maxErrorCommandCount = maxErrorCommandCount;
            _serverEndPoint = serverEndPoint;
            _supportsXClient = supportsXClient;
            _maxMessageSize = maxMessageSize;
            _smtpGreetingPhrase = smtpGreetingPhrase;
            _clientEndPoint = socket.RemoteEndPoint as IPEndPoint;
            _stream = new NetworkStream(socket, false);
            SendTimeout = sendTimeout;
            ReceiveTimeout = receiveTimeout;
        }

        #endregion

        #region IServerClientHandler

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

        public ConnectionClose OnConnectionClose
        {
            get { return _onConnectionClose; }
            set { _onConnectionClose = value; }
        }

        /// <summary>
        /// Greets the client and serves it on a thread of its own until the conversation ends.
        /// </summary>
        public void StartRead()
        {
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Name = "SMTPServerClientHandler";
            thread.Start();
        }

        #endregion

        #region Conversation

        private void Serve()
        {
            try
            {
                Log("Remote client [" + _clientEndPoint + "] connected", SMTPLog.CommunicationDirectoryEnum.Inbound);
                Reply(_smtpGreetingPhrase);
                while (!_closeRequested)
                {
                    byte[] line = ReadLine(MAX_COMMAND_LINE_LENGTH);
                    if (line == null)
                    {
                        break;
                    }
                    string command = Encoding.ASCII.GetString(line);
                    Log(command, SMTPLog.CommunicationDirectoryEnum.Inbound);
                    ProcessCommand(command);
                    if (_maxErrorCommandCount != 0 && _errorCount >= _maxErrorCommandCount && !_closeRequested)
                    {
                        Reply("421 4.7.0 Too many errors on this connection, closing transmission channel");
                        _closeRequested = true;
                    }
                }
            }
            catch (IOException)
            {
                TryReply("451 Timeout waiting for client response");
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Medium);
                }
                TryReply("554 Transaction failed");
            }
            finally
            {
                ConnectionClose onConnectionClose = _onConnectionClose;
                if (onConnectionClose != null)
                {
                    onConnectionClose(this);
                }
                else
                {
                    Dispose();
                }
            }
        }

        private void ProcessCommand(string command)
        {
            string verb = command.Length >= 4 ? command.Substring(0, 4).ToUpperInvariant() : command.ToUpperInvariant();
            string upper = command.ToUpperInvariant();
            if (verb == "HELO" || verb == "EHLO")
            {
                ProcessHello(command, verb == "EHLO");
            }
            else if (upper.StartsWith("MAIL FROM:", StringComparison.Ordinal))
            {
                ProcessMailFrom(command.Substring(10));
            }
            else if (upper.StartsWith("RCPT TO:", StringComparison.Ordinal))
            {
                ProcessRcptTo(command.Substring(8));
            }
            else if (verb == "DATA")
            {
                ProcessData();
            }
            else if (verb == "RSET")
            {
                if (_transaction != null)
                {
                    NewTransaction(_transaction.ClientName);
                }
                Reply("250 OK");
            }
            else if (verb == "NOOP")
            {
                Reply("250 OK");
            }
            else if (verb == "VRFY")
            {
                Reply("252 Cannot VRFY user, but will accept message and attempt delivery");
            }
            else if (verb == "EXPN" )
            {
                Reply("502 Command not implemented");
            }
            else if (verb == "HELP")
            {
                Reply("214 Commands: HELO EHLO MAIL RCPT DATA RSET NOOP VRFY QUIT");
            }
            else if (verb == "QUIT")
            {
                Reply("221 2.0.0 Goodbye");
                _closeRequested = true;
            }
            else if (_supportsXClient && _transaction != null && upper.StartsWith("XCLIENT", StringComparison.Ordinal))
            {
                ProcessXClient(command.Substring(7));
            }
            else if (_serverCertificate != null && !_tlsStarted && upper == "STARTTLS")
            {
                ProcessStartTLS();
            }
            else
            {
                Refuse("500 Invalid command");
            }
        }

        private void ProcessHello(string command, bool extended)
        {
            string clientName = command.Length > 5 ? command.Substring(5).Trim() : string.Empty;
            if (clientName.Length == 0)
            {
                Refuse("501 bad command parameter syntax");
                return;
            }
            NewTransaction(clientName);
            _transaction.EhloReceived = true;
            if (!extended)
            {
                Reply("250 PellaLor SMTP says Hello");
                return;
            }
            StringBuilder response = new StringBuilder("250-PellaLor SMTP says Hello\r\n");
            if (_serverCertificate != null && !_tlsStarted)
            {
                response.Append("250-STARTTLS\r\n");
            }
            if (_supportsXClient)
            {
                response.Append("250-XCLIENT NAME ADDR\r\n");
            }
            response.Append("250-SIZE ").Append(_maxMessageSize).Append("\r\n250 OK");
            Reply(response.ToString());
        }

        private void ProcessMailFrom(string argument)
        {
            if (_transaction == null)
            {
                Refuse("503 5.5.1 Send HELO or EHLO first");
                return;
            }
            if (_mailFromReceived)
            {
                Refuse("503 5.5.2 Sender already specified");
                return;
            }
            string address = PathOf(argument);
            bool nullSender = address == "<>";
            string emailAddress = MailStrategy.ConvertToEmailAddress(address);
            if (address.Length == 0 || (!nullSender && emailAddress.IndexOf('@') == -1))
            {
                Refuse("501 bad command parameter syntax");
                return;
            }
            TransactionOnMailFromEventHandler onMailFrom = _onMailFrom;
            if ((onMailFrom != null && !onMailFrom(emailAddress)) || !_transaction.AddMailFrom(nullSender ? string.Empty : emailAddress))
            {
                Refuse("550 Invalid email address");
                return;
            }
            _transaction.SenderData.MailFrom = MailStrategy.SplitEmailAddress(emailAddress);
            _mailFromReceived = true;
            Reply("250 OK");
        }

        private void ProcessRcptTo(string argument)
        {
            if (_transaction == null || !_mailFromReceived)
            {
                Refuse("503 5.5.2 Need mail command");
                return;
            }
            string address = PathOf(argument).ToLowerInvariant();
            if (address.Length == 0 || address == "<>")
            {
                Refuse("501 bad command parameter syntax");
                return;
            }
            switch (_onRCPTTo(_transaction.MailFrom, address))
            {
                case TriState.True:
                    _transaction.AddReceipient(address);
                    Reply("250 OK");
                    break;
                case TriState.False:
                    Refuse("550 Invalid email address");
                    break;
                default:
                    // not known yet (its mail server is being asked): the client tries again later
                    InvalidCommandSleep();
                    Reply("450 Please retry at a later time");
                    break;
            }
        }

        private void ProcessData()
        {
            if (_transaction == null || !_mailFromReceived)
            {
                Refuse("503 5.5.2 Need mail command");
                return;
            }
            if (_transaction.Recipients.Count == 0)
            {
                Refuse("503 5.5.2 Need rcpt command");
                return;
            }
            Reply("354 Start mail input; end with <CRLF>.<CRLF>");

            ASCIIStringBuffer content = new ASCIIStringBuffer(READ_BUFFER_SIZE);
            try
            {
                content.Append(ReceivedHeader());
                bool tooLarge = false;
                while (true)
                {
                    byte[] line = ReadLine(int.MaxValue);
                    if (line == null)
                    {
                        _closeRequested = true;
                        return;
                    }
                    if (line.Length == 1 && line[0] == (byte)'.')
                    {
                        break;
                    }
                    if (tooLarge)
                    {
                        continue;
                    }
                    // a leading dot of the data was doubled by the client (RFC 5321, 4.5.2)
                    int offset = line.Length != 0 && line[0] == (byte)'.' ? 1 : 0;
                    content.Append(line, offset, line.Length - offset);
                    content.Append(CRLF);
                    tooLarge = _maxMessageSize > 0 && content.Length > _maxMessageSize;
                }
                if (tooLarge)
                {
                    Refuse("552 Channel size limit exceeded");
                    NewTransaction(_transaction.ClientName);
                    return;
                }

                InboundTransactionData transaction = _transaction;
                transaction.SetContent(content);
                _transaction = null;
                _mailFromReceived = false;
                bool taken = false;
                try
                {
                    taken = _onTransactionComplete(transaction);
                }
                finally
                {
                    if (!taken)
                    {
                        transaction.Dispose();
                    }
                }
                NewTransaction(transaction.ClientName);
                if (taken)
                {
                    Reply("250 OK");
                }
                else
                {
                    Refuse("554 Transaction failed");
                }
            }
            finally
            {
                content.Dispose();
            }
        }

        /// <summary>
        /// XCLIENT of a proxy in front of the server: the client's address and name it names replace the connection's.
        /// </summary>
        private void ProcessXClient(string argument)
        {
            string clientName = _transaction.ClientName;
            foreach (string attribute in argument.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = attribute.IndexOf('=');
                string name = equals == -1 ? attribute.ToUpperInvariant() : attribute.Substring(0, equals).ToUpperInvariant();
                string value = equals == -1 ? string.Empty : attribute.Substring(equals + 1);
                IPAddress address;
                if (name == "ADDR" && IPAddress.TryParse(value, out address))
                {
                    _clientEndPoint = new IPEndPoint(address, _clientEndPoint != null ? _clientEndPoint.Port : 0);
                }
                else if (name == "NAME")
                {
                    clientName = value;
                }
                else
                {
                    Refuse("501 bad command parameter syntax");
                    return;
                }
            }
            NewTransaction(clientName);
            Reply(_smtpGreetingPhrase);
        }

        private void ProcessStartTLS()
        {
            Reply("220 Go Ahead");
            SslStream sslStream = new SslStream(_stream, false);
            sslStream.AuthenticateAsServer(_serverCertificate);
            _stream = sslStream;
            _readOffset = _readLength = 0;
            _tlsStarted = true;
            if (_transaction != null)
            {
                _transaction.Dispose();
                _transaction = null;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The path of a MAIL FROM or RCPT TO argument ("&lt;a@b&gt; SIZE=10" gives "&lt;a@b&gt;").
        /// </summary>
        private static string PathOf(string argument)
        {
            argument = argument.Trim();
            if (argument.StartsWith("<", StringComparison.Ordinal))
            {
                int close = argument.IndexOf('>');
                return close == -1 ? string.Empty : argument.Substring(0, close + 1);
            }
            int space = argument.IndexOf(' ');
            return space == -1 ? argument : argument.Substring(0, space);
        }

        private void NewTransaction(string clientName)
        {
            if (_transaction != null)
            {
                _transaction.Dispose();
            }
            _transaction = new InboundTransactionData(_clientEndPoint);
            _transaction.ClientName = clientName;
            _mailFromReceived = false;
        }

        private string ReceivedHeader()
        {
            string clientName = string.IsNullOrEmpty(_transaction.ClientName) ? string.Empty : _transaction.ClientName + " ";
            string serverAddress = _serverEndPoint.Address.Equals(IPAddress.Any) ? Engine.Current.EngineAddress : _serverEndPoint.Address.ToString();
            return "Received: from " + clientName + "(" + _transaction.ClientIPEndPoint.Address + ") by " + Engine.Current.EngineMachineName +
                " (" + serverAddress + ") with " + WhitelabelConfiguration.ProductName + " v" + WhitelabelConfiguration.ProductVersionNumber +
                "; " + MailStrategy.ConvertDateTimeToMailDateTime(_transaction.ReceiveTime) + "\r\n";
        }

        /// <summary>
        /// Reads a line up to CRLF (or a bare LF), without it; null when the client closed the connection. A command
        /// line longer than the limit is cut off there.
        /// </summary>
        private byte[] ReadLine(int maxLength)
        {
            MemoryStream line = new MemoryStream();
            while (true)
            {
                if (_readOffset == _readLength)
                {
                    _readOffset = 0;
                    _readLength = _stream.Read(_readBuffer, 0, _readBuffer.Length);
                    if (_readLength <= 0)
                    {
                        _readLength = 0;
                        return null;
                    }
                }
                byte b = _readBuffer[_readOffset++];
                if (b == (byte)'\n')
                {
                    byte[] bytes = line.ToArray();
                    int length = bytes.Length != 0 && bytes[bytes.Length - 1] == (byte)'\r' ? bytes.Length - 1 : bytes.Length;
                    if (length != bytes.Length)
                    {
                        Array.Resize(ref bytes, length);
                    }
                    return bytes;
                }
                if (line.Length < maxLength)
                {
                    line.WriteByte(b);
                }
            }
        }

        private void Refuse(string response)
        {
            ++_errorCount;
            InvalidCommandSleep();
            Reply(response);
        }

        private void InvalidCommandSleep()
        {
            if (_invalidCommandMillisecondsDelay > 0)
            {
                Thread.Sleep(_invalidCommandMillisecondsDelay);
            }
        }

        private void Reply(string response)
        {
            Reply(Encoding.ASCII.GetBytes(response + "\r\n"));
        }

        private void Reply(byte[] response)
        {
            if (_tarpitMillisecondsDelay > 0)
            {
                Thread.Sleep(_tarpitMillisecondsDelay);
            }
            Log(Encoding.ASCII.GetString(response).TrimEnd('\r', '\n'), SMTPLog.CommunicationDirectoryEnum.Outbound);
            _stream.Write(response, 0, response.Length);
            _stream.Flush();
        }

        private void TryReply(string response)
        {
            try
            {
                Reply(response);
            }
            catch (Exception)
            {
            }
        }

        private void Log(string message, SMTPLog.CommunicationDirectoryEnum direction)
        {
            if (SMTPInboundLog.Enabled)
            {
                SMTPInboundLog.LogSMTPEvent(message, _transaction != null ? _transaction.InboundTransactionID : 0, direction);
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            lock (_syncObject)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
                if (_transaction != null)
                {
                    _transaction.Dispose();
                    _transaction = null;
                }
                try
                {
                    _stream.Dispose();
                    _socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {
                }
                _socket.Close();
                _onTransactionComplete = null;
                _onMailFrom = null;
                _onRCPTTo = null;
                _onConnectionClose = null;
            }
        }

        #endregion
    }
}
