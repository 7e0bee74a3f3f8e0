using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Sockets.SSL;

namespace PellaLor.Common.Net.Mail
{
    /// <summary>
    /// The product's SMTP client. An instance delivers mails to one server (address and port): SendEmail connects
    /// (in TLS from the start when the security type is Implicit), greets (EHLO, else HELO), turns to TLS after STARTTLS
    /// when the security type is Explicit and the server offers it, gives the envelope and the mail, and says QUIT; each
    /// reply passes ProcessResponse, which a derived client overrides to watch or end the transaction. QuickSend delivers one mail to one recipient at a mail exchanger: it connects to the
    /// exchanger on the SMTP port (25, or the app setting "SmtpDeliveryPort"), greets it (EHLO, else HELO), gives the
    /// envelope (MAIL FROM, RCPT TO) and the mail (DATA, dot-stuffed) and says QUIT.
    /// </summary>
    public class SMTPClientEx : IDisposable
    {
        /// <summary>
        /// The app setting with the port of the mail exchangers, when it is not the SMTP port 25.
        /// </summary>
        public const string DELIVERY_PORT_SETTING = "SmtpDeliveryPort";

        private const int SMTP_PORT = 25;
        private const int TIMEOUT_MILLISECONDS = 60000;

        /// <summary>
        /// The connection to the server has been closed.
        /// </summary>
        public delegate void OnSMTPClientClose(SMTPClientEx sender);

        public event OnSMTPClientClose OnClose;

        private static readonly byte[] CRLF = Encoding.ASCII.GetBytes("\r\n");

        private readonly string _server;
        private IPAddress _address;
        private readonly int _port;
        private readonly SSLSecurityTypeEnum _securityType;
        private int _socketSendTimeout = TIMEOUT_MILLISECONDS;
        private int _socketReceiveTimeout = TIMEOUT_MILLISECONDS;
        private bool _useTLSIfAvailable = true;
        private NetworkCredential _credentials;

        private TcpClient _client;
        private Stream _stream;
        private readonly ASCIIStringBuffer _receiveBuffer = new ASCIIStringBuffer(1024);
        private SMTPTransactionStateEnum _transactionState = SMTPTransactionStateEnum.Unspecified;
        private SMTPClientStatusEnum _status;
        private readonly StringBuilder _errorMessages = new StringBuilder();
        private readonly List<string> _failedRecipients = new List<string>();
        private string _mailFrom;
        private List<string> _recipients;
        private int _recipientIndex;
        private int _acceptedRecipients;
        private IMail _mail;
        private bool _disposed;

        #region Constructors

        public SMTPClientEx(string server, int port)
            : this(null, port, TIMEOUT_MILLISECONDS, TIMEOUT_MILLISECONDS, SSLSecurityTypeEnum.None)
        {
            _server = server;
        }

        public SMTPClientEx(string server, int port, SSLSecurityTypeEnum securityType)
            : this(null, port, TIMEOUT_MILLISECONDS, TIMEOUT_MILLISECONDS, securityType)
        {
            _server = server;
        }

        public SMTPClientEx(IPAddress address, int port)
            : this(address, port, TIMEOUT_MILLISECONDS, TIMEOUT_MILLISECONDS, SSLSecurityTypeEnum.None)
        {
        }

        public SMTPClientEx(IPAddress address, int port, SSLSecurityTypeEnum securityType)
            : this(address, port, TIMEOUT_MILLISECONDS, TIMEOUT_MILLISECONDS, securityType)
        {
        }

        /// <summary>
        /// The socket timeouts (milliseconds) of the next send; a pooled client takes those of its new user.
        /// </summary>
        public int SendTimeout
        {
            get { return _socketSendTimeout; }
            set { _socketSendTimeout = value; }
        }

        public int ReceiveTimeout
        {
            get { return _socketReceiveTimeout; }
            set { _socketReceiveTimeout = value; }
        }

        public SMTPClientEx(IPAddress address, int port, int socketSendTimeout, int socketReceiveTimeout)
            : this(address, port, socketSendTimeout, socketReceiveTimeout, SSLSecurityTypeEnum.None)
        {
        }

        public SMTPClientEx(IPAddress address, int port, int socketSendTimeout, int socketReceiveTimeout, SSLSecurityTypeEnum securityType)
        {
            _address = address;
            _port = port;
            _socketSendTimeout = socketSendTimeout;
            _socketReceiveTimeout = socketReceiveTimeout;
            _securityType = securityType;
        }

        #endregion Constructors

        #region Properties

        public IPAddress IPAddress
        {
            get { return _address; }
        }

        public int Port
        {
            get { return _port; }
        }

        /// <summary>
        /// With the Explicit security type: turn to TLS when the server offers STARTTLS.
        /// </summary>
        public bool UseTLSIfAvailable
        {
            get { return _useTLSIfAvailable; }
            set { _useTLSIfAvailable = value; }
        }

        /// <summary>
        /// The account the client logs on with (AUTH PLAIN) when the server offers AUTH after its greeting; none when null.
        /// </summary>
        public NetworkCredential Credentials
        {
            get { return _credentials; }
            set { _credentials = value; }
        }

        /// <summary>
        /// The command whose reply is awaited.
        /// </summary>
        public SMTPTransactionStateEnum TransactionState
        {
            get { return _transactionState; }
        }

        /// <summary>
        /// The replies received and not yet processed.
        /// </summary>
        protected ASCIIStringBuffer RecieveBuffer
        {
            get { return _receiveBuffer; }
        }

        /// <summary>
        /// The error replies and failures of the last transaction, a line each; <c>null</c> when there were none.
        /// </summary>
        public string ErrorMessages
        {
            get { return _errorMessages.Length == 0 ? null : _errorMessages.ToString(); }
        }

        /// <summary>
        /// The recipients of the last transaction that the server did not take.
        /// </summary>
        public List<string> FailedRecipients
        {
            get { return _failedRecipients; }
        }

        #endregion Properties

        #region Sending

        /// <summary>
        /// The kind of a reply code by its first digit (RFC 5321, 4.2.1).
        /// </summary>
        public static ReplyCodeTypeEnum GetReplyType(int resultCode)
        {
            switch (resultCode / 100)
            {
                case 1:
                    return ReplyCodeTypeEnum.PositivePreliminary;
                case 2:
                    return ReplyCodeTypeEnum.PositiveCompletion;
                case 3:
                    return ReplyCodeTypeEnum.PositiveIntermediate;
                case 4:
                    return ReplyCodeTypeEnum.TransientNegative;
                default:
                    return ReplyCodeTypeEnum.PermanentNegative;
            }
        }

        public SMTPClientStatusEnum SendEmail(string from, List<string> recipients, IMail mail)
        {
            return SendEmail(from, recipients, mail, _socketSendTimeout, _socketReceiveTimeout);
        }

        public SMTPClientStatusEnum SendEmail(string from, string recipient, IMail mail)
        {
            return SendEmail(from, new List<string>(new string[] { recipient }), mail, _socketSendTimeout, _socketReceiveTimeout);
        }

        /// <summary>
        /// Delivers the mail to the recipients.
        /// </summary>
        /// <returns>OK with FAILEDRECIPIENTS when the server took the mail (FailedRecipients lists the recipients it
        /// refused); SENDFAIL when it took no recipient or refused the mail; GENERALFAILURE when the server could not
        /// be reached or the connection failed; ConnectionClosed when the server closed it</returns>
        public SMTPClientStatusEnum SendEmail(string from, List<string> recipients, IMail mail, int socketSendTimeout, int socketReceiveTimeout)
        {
            _socketSendTimeout = socketSendTimeout;
            _socketReceiveTimeout = socketReceiveTimeout;
            _errorMessages.Length = 0;
            _failedRecipients.Clear();
            _receiveBuffer.Clear();
            _mailFrom = from ?? String.Empty;
            _recipients = recipients;
            _recipientIndex = 0;
            _acceptedRecipients = 0;
            _mail = mail;
            _status = SMTPClientStatusEnum.GENERALFAILURE;
            try
            {
                Connect();
                _transactionState = SMTPTransactionStateEnum.Connected;
                while (_transactionState != SMTPTransactionStateEnum.Closed)
                {
                    int replyLength;
                    byte markerCount;
                    int resultCode = ReadReply(out replyLength, out markerCount);
                    if (resultCode == -1)
                    {
                        if (_transactionState != SMTPTransactionStateEnum.QuitCompleted)
                        {
                            _errorMessages.AppendLine("The server closed the connection");
                            if (_status == SMTPClientStatusEnum.GENERALFAILURE)
                            {
                                _status = SMTPClientStatusEnum.ConnectionClosed;
                            }
                        }
                        break;
                    }
                    if (!ProcessResponse(0, replyLength, markerCount, resultCode))
                    {
                        if (_transactionState != SMTPTransactionStateEnum.QuitCompleted)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!(ex is IOException) && !(ex is SocketException) && !(ex is ObjectDisposedException)
                    && !(ex is System.Security.Authentication.AuthenticationException))
                {
                    throw;
                }
                _errorMessages.AppendLine(ex.Message);
            }
            finally
            {
                if ((_status & SMTPClientStatusEnum.FAILEDRECIPIENTS) != SMTPClientStatusEnum.FAILEDRECIPIENTS)
                {
                    // the mail went to none of the recipients that are not listed yet
                    for (int index = 0; recipients != null && index != recipients.Count; index++)
                    {
                        if (!_failedRecipients.Contains(recipients[index]))
                        {
                            _failedRecipients.Add(recipients[index]);
                        }
                    }
                }
                _mail = null;
                Close();
            }
            return _status;
        }

        /// <summary>
        /// Handles a reply of the server: startIndex and endIndex bound it in RecieveBuffer (with its line break of
        /// markerCount bytes); a derived client that has handled it itself gives startIndex Int32.MinValue.
        /// </summary>
        /// <returns><c>false</c> when the transaction is over</returns>
        protected virtual bool ProcessResponse(int startIndex, int endIndex, byte markerCount, int resultCode)
        {
            if (startIndex == Int32.MinValue)
            {
                return _transactionState != SMTPTransactionStateEnum.Closed;
            }

            string reply = _receiveBuffer.Substring(startIndex, Math.Max(0, endIndex - markerCount));
            _receiveBuffer.Remove(startIndex, endIndex);
            ReplyCodeTypeEnum replyType = GetReplyType(resultCode);
            bool positive = replyType == ReplyCodeTypeEnum.PositiveCompletion;

            switch (_transactionState)
            {
                case SMTPTransactionStateEnum.Connected:
                    if (!positive)
                    {
                        return Fail(reply);
                    }
                    SendCommand("EHLO " + Dns.GetHostName(), SMTPTransactionStateEnum.EhloCompleted);
                    break;

                case SMTPTransactionStateEnum.EhloCompleted:
                case SMTPTransactionStateEnum.HeloCompleted:
                    if (!positive)
                    {
                        if (_transactionState == SMTPTransactionStateEnum.EhloCompleted)
                        {
                            SendCommand("HELO " + Dns.GetHostName(), SMTPTransactionStateEnum.HeloCompleted);
                            break;
                        }
                        return Fail(reply);
                    }
                    if (_transactionState == SMTPTransactionStateEnum.EhloCompleted && _securityType == SSLSecurityTypeEnum.Explicit
                        && _useTLSIfAvailable && !(_stream is SslStream) && reply.IndexOf("STARTTLS", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        SendCommand("STARTTLS", SMTPTransactionStateEnum.StartTlsCompleted);
                        break;
                    }
                    if (_transactionState == SMTPTransactionStateEnum.EhloCompleted && _credentials != null
                        && reply.IndexOf("AUTH", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        string user = string.IsNullOrEmpty(_credentials.Domain) ? _credentials.UserName : _credentials.Domain + "\\" + _credentials.UserName;
                        SendCommand("AUTH PLAIN " + Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + user + "\0" + _credentials.Password)), SMTPTransactionStateEnum.AuthCompleted);
                        break;
                    }
                    SendCommand("MAIL FROM:<" + MailStrategy.ConvertToEmailAddress(_mailFrom) + ">", SMTPTransactionStateEnum.MailFromCompleted);
                    break;

                case SMTPTransactionStateEnum.AuthCompleted:
                    if (!positive)
                    {
                        _status |= SMTPClientStatusEnum.AUTHENTICATIONFAILURE;
                        return Fail(reply);
                    }
                    SendCommand("MAIL FROM:<" + MailStrategy.ConvertToEmailAddress(_mailFrom) + ">", SMTPTransactionStateEnum.MailFromCompleted);
                    break;

                case SMTPTransactionStateEnum.StartTlsCompleted:
                    if (!positive)
                    {
                        return Fail(reply);
                    }
                    AuthenticateAsClient();
                    SendCommand("EHLO " + Dns.GetHostName(), SMTPTransactionStateEnum.EhloCompleted);
                    break;

                case SMTPTransactionStateEnum.MailFromCompleted:
                    if (!positive)
                    {
                        if (resultCode == 530 || resultCode == 535)
                        {
                            _status |= SMTPClientStatusEnum.AUTHENTICATIONFAILURE;
                        }
                        return Fail(reply);
                    }
                    SendNextRecipient();
                    break;

                case SMTPTransactionStateEnum.RcptToCompleted:
                    if (positive)
                    {
                        _acceptedRecipients++;
                    }
                    else
                    {
                        _failedRecipients.Add(_recipients[_recipientIndex - 1]);
                        _errorMessages.AppendLine(reply);
                    }
                    if (_recipientIndex < _recipients.Count)
                    {
                        SendNextRecipient();
                    }
                    else if (_acceptedRecipients == 0)
                    {
                        _status = SMTPClientStatusEnum.SENDFAIL;
                        SendQuit();
                    }
                    else
                    {
                        SendCommand("DATA", SMTPTransactionStateEnum.DataCompleted);
                    }
                    break;

                case SMTPTransactionStateEnum.DataCompleted:
                    if (replyType != ReplyCodeTypeEnum.PositiveIntermediate)
                    {
                        _status = SMTPClientStatusEnum.SENDFAIL;
                        return Fail(reply);
                    }
                    byte[] data;
                    using (MemoryStream content = new MemoryStream())
                    {
                        _mail.WriteToStream(content);
                        data = DotStuff(content.ToArray());
                    }
                    SendData(data, 0, data.Length);
                    SendCommand(".", SMTPTransactionStateEnum.MessageCompleted);
                    break;

                case SMTPTransactionStateEnum.MessageCompleted:
                    if (!positive)
                    {
                        _status = SMTPClientStatusEnum.SENDFAIL;
                        return Fail(reply);
                    }
                    _status = SMTPClientStatusEnum.OK | SMTPClientStatusEnum.FAILEDRECIPIENTS;
                    SendQuit();
                    break;

                case SMTPTransactionStateEnum.QuitCompleted:
                    _transactionState = SMTPTransactionStateEnum.Closed;
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Writes protocol data to the server.
        /// </summary>
        protected virtual void SendData(byte[] buffer, int offset, int length)
        {
            _stream.Write(buffer, offset, length);
        }

        /// <summary>
        /// Ends the session: QUIT, whose reply closes it.
        /// </summary>
        protected void SendQuit()
        {
            SendCommand("QUIT", SMTPTransactionStateEnum.QuitCompleted);
        }

        private bool Fail(string reply)
        {
            _errorMessages.AppendLine(reply);
            SendQuit();
            return true;
        }

        private void SendNextRecipient()
        {
            string recipient = _recipients[_recipientIndex++];
            SendCommand("RCPT TO:<" + MailStrategy.ConvertToEmailAddress(recipient) + ">", SMTPTransactionStateEnum.RcptToCompleted);
        }

        private void SendCommand(string command, SMTPTransactionStateEnum state)
        {
            _transactionState = state;
            byte[] line = Encoding.ASCII.GetBytes(command + "\r\n");
            SendData(line, 0, line.Length);
        }

        /// <summary>
        /// Reads a whole reply (its continuation lines "250-" up to the last "250 ") into the receive buffer.
        /// </summary>
        /// <returns>The reply code; -1 when the server closed the connection</returns>
        private int ReadReply(out int replyLength, out byte markerCount)
        {
            byte[] chunk = new byte[4096];
            int lineStart = 0;
            while (true)
            {
                int index;
                byte markers;
                // a CR at the end of what was read may be followed by its LF
                if (MailStrategy.IndexOfNewLine(_receiveBuffer.InternalBuffer, lineStart, _receiveBuffer.Length, out index, out markers)
                    && !(markers == 1 && index + 1 == _receiveBuffer.Length && _receiveBuffer.InternalBuffer[index] == (byte)'\r'))
                {
                    int lineLength = index - lineStart;
                    bool last = lineLength < 4 || _receiveBuffer.InternalBuffer[lineStart + 3] != (byte)'-';
                    if (last)
                    {
                        replyLength = index + markers;
                        markerCount = markers;
                        int code;
                        return lineLength >= 3 && Int32.TryParse(_receiveBuffer.Substring(lineStart, 3), out code) ? code : 0;
                    }
                    lineStart = index + markers;
                    continue;
                }
                int read = _stream.Read(chunk, 0, chunk.Length);
                if (read == 0)
                {
                    replyLength = 0;
                    markerCount = 0;
                    return -1;
                }
                _receiveBuffer.Append(chunk, 0, read);
            }
        }

        #endregion Sending

        #region Connection

        private void Connect()
        {
            Close();
            if (_address == null)
            {
                _address = Dns.GetHostAddresses(_server)[0];
            }
            _client = new TcpClient(_address.AddressFamily);
            _client.SendTimeout = _socketSendTimeout;
            _client.ReceiveTimeout = _socketReceiveTimeout;
            _client.Connect(_address, _port);
            _stream = _client.GetStream();
            if (_securityType == SSLSecurityTypeEnum.Implicit)
            {
                AuthenticateAsClient();
            }
        }

        private void AuthenticateAsClient()
        {
            // a gateway delivers to the servers its routes name; their certificates are not checked
            SslStream sslStream = new SslStream(_stream, false, delegate { return true; });
            sslStream.AuthenticateAsClient(_server ?? _address.ToString());
            _stream = sslStream;
        }

        private void Close()
        {
            if (_client != null)
            {
                try
                {
                    _stream.Dispose();
                    _client.Close();
                }
                catch (Exception)
                {
                }
                _client = null;
                _stream = null;
                OnSMTPClientClose handler = OnClose;
                if (handler != null)
                {
                    handler(this);
                }
            }
        }

        #endregion Connection

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
                Close();
                OnClose = null;
            }
        }

        #endregion IDisposable Members

        /// <summary>
        /// Delivers the mail from the sender to the recipient at the mail exchanger.
        /// </summary>
        /// <returns>Successfull when the exchanger took the mail; NoReciepient with DoNotRetry or Retry when it refused
        /// the recipient permanently or for now; DoNotRetry or Retry when it refused the mail; Retry when it could not
        /// be reached</returns>
        public static SMTPClientStatusEnum QuickSend(MXRecord record, string mailFrom, string mailTo, IMail mail)
        {
            int port;
            if (!int.TryParse(Configuration.AppSettings[DELIVERY_PORT_SETTING], out port))
            {
                port = SMTP_PORT;
            }

            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.ReceiveTimeout = client.SendTimeout = TIMEOUT_MILLISECONDS;
                    client.Connect(record.Exchange, port);
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);

                    int reply = ReadReply(reader);
                    if (reply / 100 != 2)
                    {
                        return Refused(reply);
                    }
                    string helo = Environment.MachineName;
                    reply = Command(stream, reader, "EHLO " + helo);
                    if (reply / 100 != 2)
                    {
                        reply = Command(stream, reader, "HELO " + helo);
                        if (reply / 100 != 2)
                        {
                            return Refused(reply);
                        }
                    }
                    reply = Command(stream, reader, "MAIL FROM:<" + mailFrom + ">");
                    if (reply / 100 != 2)
                    {
                        return Refused(reply);
                    }
                    reply = Command(stream, reader, "RCPT TO:<" + mailTo + ">");
                    if (reply / 100 != 2)
                    {
                        return SMTPClientStatusEnum.NoReciepient | Refused(reply);
                    }
                    reply = Command(stream, reader, "DATA");
                    if (reply != 354)
                    {
                        return Refused(reply);
                    }

                    byte[] data;
                    using (MemoryStream content = new MemoryStream())
                    {
                        mail.WriteToStream(content);
                        data = DotStuff(content.ToArray());
                    }
                    stream.Write(data, 0, data.Length);
                    reply = Command(stream, reader, ".");
                    SMTPClientStatusEnum status = reply / 100 == 2 ? SMTPClientStatusEnum.Successfull : Refused(reply);

                    Command(stream, reader, "QUIT");
                    return status;
                }
            }
            catch (SocketException)
            {
                return SMTPClientStatusEnum.Retry;
            }
            catch (IOException)
            {
                return SMTPClientStatusEnum.Retry;
            }
        }

        private static SMTPClientStatusEnum Refused(int reply)
        {
            return reply / 100 == 5 ? SMTPClientStatusEnum.DoNotRetry : SMTPClientStatusEnum.Retry;
        }

        private static int Command(NetworkStream stream, StreamReader reader, string command)
        {
            byte[] line = Encoding.ASCII.GetBytes(command + "\r\n");
            stream.Write(line, 0, line.Length);
            return ReadReply(reader);
        }

        /// <summary>
        /// Reads a reply (its continuation lines "250-…" up to the last "250 …") and gives its code.
        /// </summary>
        private static int ReadReply(StreamReader reader)
        {
            string line;
            do
            {
                line = reader.ReadLine();
                if (line == null)
                {
                    throw new IOException("The connection was closed.");
                }
            } while (line.Length > 3 && line[3] == '-');

            int code;
            return line.Length >= 3 && int.TryParse(line.Substring(0, 3), out code) ? code : 0;
        }

        /// <summary>
        /// The mail as DATA sends it: lines ending in CRLF, a line that begins with a dot given a second one.
        /// </summary>
        private static byte[] DotStuff(byte[] content)
        {
            MemoryStream result = new MemoryStream(content.Length + 16);
            bool lineStart = true;
            for (int i = 0; i < content.Length; i++)
            {
                byte b = content[i];
                if (b == (byte)'\n' && (i == 0 || content[i - 1] != (byte)'\r'))
                {
                    result.WriteByte((byte)'\r');
                }
                if (lineStart && b == (byte)'.')
                {
                    result.WriteByte((byte)'.');
                }
                result.WriteByte(b);
                lineStart = b == (byte)'\n';
            }
            if (!lineStart)
            {
                result.WriteByte((byte)'\r');
                result.WriteByte((byte)'\n');
            }
            return result.ToArray();
        }
    }
}
