using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Net.Mail
{
    /// <summary>
    /// A POP3 client (RFC 1939): logs in with USER/PASS, lists the unique ids of the messages
    /// (UIDL), retrieves (RETR) and deletes (DELE) messages and ends the session with QUIT, which
    /// is when the server carries out the deletions. With TLS the connection is TLS from the
    /// start (POP3S, port 995).
    /// </summary>
    public sealed class Pop3Client : IDisposable
    {
        /// <summary>
        /// The POP3 port.
        /// </summary>
        public const int DEFAULT_PORT = 110;

        private const int TIMEOUT_MILLISECONDS = 60000;

        private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        private TcpClient _tcpClient;
        private Stream _stream;
        private bool _isConnected;

        /// <summary>
        /// The message numbers of the UIDLs of the last GetUidlList, for RetrieveMessage.
        /// </summary>
        private readonly Dictionary<string, ulong> _messageNumbers = new Dictionary<string, ulong>(StringComparer.Ordinal);

        /// <summary>
        /// Determines whether the session is logged in and its connection still works.
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected && _tcpClient != null && _tcpClient.Connected; }
        }

        /// <summary>
        /// Connects to the POP3 port of the server without TLS and logs in.
        /// </summary>
        public bool Connect(string server, string username, string password)
        {
            return Connect(server, username, password, DEFAULT_PORT, false);
        }

        /// <summary>
        /// Connects to the server and logs in.
        /// </summary>
        /// <returns>True when logged in; false when the server does not answer as a POP3 server.</returns>
        /// <exception cref="Pop3Exception">The server refused the login.</exception>
        public bool Connect(string server, string username, string password, int port, bool useTLS)
        {
            Disconnect();

            _tcpClient = new TcpClient();
            _tcpClient.ReceiveTimeout = TIMEOUT_MILLISECONDS;
            _tcpClient.SendTimeout = TIMEOUT_MILLISECONDS;
            _tcpClient.Connect(server, port);
            _stream = _tcpClient.GetStream();
            if (useTLS)
            {
                SslStream sslStream = new SslStream(_stream, false);
                sslStream.AuthenticateAsClient(server);
                _stream = sslStream;
            }
            _stream = new BufferedStream(_stream);

            string greeting = ReadLine();
            if (greeting == null || !greeting.StartsWith("+OK", StringComparison.Ordinal))
            {
                // A server that greets with -ERR refuses the session.
                if (greeting != null && greeting.StartsWith("-ERR", StringComparison.Ordinal))
                {
                    CloseConnection();
                    throw new Pop3Exception("Connection refused by " + server + ": " + greeting);
                }
                CloseConnection();
                return false;
            }

            SendCommand("USER " + username, "USER " + username);
            SendCommand("PASS " + password, "PASS");
            _isConnected = true;
            return true;
        }

        /// <summary>
        /// Lists the unique ids of the messages of the mailbox, in the order of their message numbers.
        /// </summary>
        public List<string> GetUidlList()
        {
            SendCommand("UIDL", "UIDL");
            _messageNumbers.Clear();
            List<string> uidlList = new List<string>();
            foreach (string line in ReadMultiLine())
            {
                string[] parts = line.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2)
                {
                    ulong messageNumber;
                    if (ulong.TryParse(parts[0], out messageNumber))
                    {
                        string uidl = parts[1].Trim();
                        _messageNumbers[uidl] = messageNumber;
                        uidlList.Add(uidl);
                    }
                }
            }
            return uidlList;
        }

        /// <summary>
        /// Retrieves the message of the given unique id (of the last GetUidlList).
        /// </summary>
        /// <returns>False when the id is unknown or the server refuses the message.</returns>
        public bool RetrieveMessage(string uidl, out IASCIIStringBuffer message)
        {
            message = null;
            ulong messageNumber;
            if (!_messageNumbers.TryGetValue(uidl, out messageNumber))
            {
                return false;
            }
            if (!TrySendCommand("RETR " + messageNumber))
            {
                return false;
            }
            ASCIIStringBuffer buffer = new ASCIIStringBuffer();
            foreach (string line in ReadMultiLine())
            {
                buffer.Append(Latin1.GetBytes(line + "\r\n"));
            }
            message = buffer;
            return true;
        }

        /// <summary>
        /// Marks the message of the given number (1 for the first) as deleted; the server deletes
        /// it when the session ends with QUIT.
        /// </summary>
        public bool DeleteMessage(ulong messageNumber)
        {
            return TrySendCommand("DELE " + messageNumber);
        }

        /// <summary>
        /// Ends the session with QUIT and closes the connection.
        /// </summary>
        public void Disconnect()
        {
            if (IsConnected)
            {
                try
                {
                    TrySendCommand("QUIT");
                }
                catch (IOException)
                {
                }
                catch (SocketException)
                {
                }
            }
            CloseConnection();
        }

        public void Dispose()
        {
            Disconnect();
        }

        #region Protocol

        private void CloseConnection()
        {
            _isConnected = false;
            _messageNumbers.Clear();
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
            if (_tcpClient != null)
            {
                _tcpClient.Close();
                _tcpClient = null;
            }
        }

        /// <summary>
        /// Sends a command; throws a Pop3Exception naming the command (as shown) when the server refuses it.
        /// </summary>
        private void SendCommand(string command, string shownCommand)
        {
            string response;
            if (!TrySendCommand(command, out response))
            {
                throw new Pop3Exception(shownCommand + ": " + (response ?? "connection closed"));
            }
        }

        private bool TrySendCommand(string command)
        {
            string response;
            return TrySendCommand(command, out response);
        }

        private bool TrySendCommand(string command, out string response)
        {
            byte[] bytes = Latin1.GetBytes(command + "\r\n");
            try
            {
                _stream.Write(bytes, 0, bytes.Length);
                _stream.Flush();
                response = ReadLine();
            }
            catch (IOException)
            {
                CloseConnection();
                throw;
            }
            return response != null && response.StartsWith("+OK", StringComparison.Ordinal);
        }

        /// <summary>
        /// Reads the lines of a multi-line answer up to the terminating ".", with the dot
        /// stuffing taken off.
        /// </summary>
        private IEnumerable<string> ReadMultiLine()
        {
            string line;
            while ((line = ReadLine()) != null)
            {
                if (line == ".")
                {
                    yield break;
                }
                yield return line.StartsWith("..", StringComparison.Ordinal) ? line.Substring(1) : line;
            }
            // The connection ended inside the answer.
            CloseConnection();
            throw new IOException("Connection closed during a multi-line answer");
        }

        /// <summary>
        /// Reads one line, without its CRLF; null when the connection is closed.
        /// </summary>
        private string ReadLine()
        {
            MemoryStream line = new MemoryStream();
            int b;
            while ((b = _stream.ReadByte()) != -1)
            {
                if (b == '\n')
                {
                    byte[] bytes = line.ToArray();
                    int length = bytes.Length;
                    if (length != 0 && bytes[length - 1] == '\r')
                    {
                        length--;
                    }
                    return Latin1.GetString(bytes, 0, length);
                }
                line.WriteByte((byte) b);
            }
            return null;
        }

        #endregion
    }
}
