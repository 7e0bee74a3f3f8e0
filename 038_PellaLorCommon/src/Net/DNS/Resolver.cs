using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PellaLor.Common.Net.DNS
{
    /// <summary>
    /// A DNS client: sends a recursive query over UDP to the DNS servers in turn and reads the
    /// answer, asking again over TCP when the answer was truncated.
    /// The servers are those of the app setting "DnsServers" (addresses, each with an optional
    /// ":port", separated by commas or semicolons), else those of the machine's network
    /// interfaces.
    /// </summary>
    public sealed class Resolver
    {
        /// <summary>
        /// The app setting that names the DNS servers to ask instead of the machine's.
        /// </summary>
        private const string DNS_SERVERS_SETTING = "DnsServers";

        private const int DNS_PORT = 53;
        private const int TIMEOUT_MILLISECONDS = 2000;
        private const int RETRIES = 2;

        private static int _nextID = Environment.TickCount;

        private readonly IPEndPoint[] _dnsServers;

        public Resolver()
        {
            _dnsServers = GetDnsServers();
        }

        /// <summary>
        /// A resolver that asks the given DNS servers (IP addresses, port 53).
        /// </summary>
        public Resolver(IEnumerable<string> dnsServers)
        {
            List<IPEndPoint> servers = new List<IPEndPoint>();
            foreach (string dnsServer in dnsServers)
            {
                IPAddress address;
                if (IPAddress.TryParse(dnsServer.Trim(), out address))
                {
                    servers.Add(new IPEndPoint(address, DNS_PORT));
                }
            }
            _dnsServers = servers.ToArray();
        }

        /// <summary>
        /// Asks for the records of the given type under the given name.
        /// </summary>
        public Response Query(string name, QType type)
        {
            if (string.IsNullOrEmpty(name))
            {
                return new Response("No name to query.");
            }
            if (_dnsServers.Length == 0)
            {
                return new Response("No DNS server is configured.");
            }

            ushort id = (ushort)Interlocked.Increment(ref _nextID);
            byte[] request = BuildRequest(id, name, type);
            string error = "No answer from the DNS servers.";

            for (int attempt = 0; attempt != RETRIES; attempt++)
            {
                foreach (IPEndPoint server in _dnsServers)
                {
                    try
                    {
                        Response response = QueryUdp(server, id, request);
                        if (response == null)
                        {
                            continue;
                        }
                        if (response.Truncated)
                        {
                            response = QueryTcp(server, id, request);
                        }
                        return response;
                    }
                    catch (SocketException ex)
                    {
                        error = ex.Message;
                    }
                    catch (IOException ex)
                    {
                        error = ex.Message;
                    }
                    catch (FormatException ex)
                    {
                        error = ex.Message;
                    }
                }
            }

            return new Response(error);
        }

        /// <summary>
        /// The header (one question, recursion desired) and the question.
        /// </summary>
        private static byte[] BuildRequest(ushort id, string name, QType type)
        {
            MemoryStream stream = new MemoryStream(32 + name.Length);
            WriteUInt16(stream, id);
            WriteUInt16(stream, 0x0100); // standard query, recursion desired
            WriteUInt16(stream, 1);
            WriteUInt16(stream, 0);
            WriteUInt16(stream, 0);
            WriteUInt16(stream, 0);

            foreach (string label in name.TrimEnd('.').Split('.'))
            {
                byte[] bytes = Encoding.ASCII.GetBytes(label);
                if (bytes.Length == 0 || bytes.Length > 63)
                {
                    throw new ArgumentException("Not a domain name: " + name, "name");
                }
                stream.WriteByte((byte)bytes.Length);
                stream.Write(bytes, 0, bytes.Length);
            }
            stream.WriteByte(0);
            WriteUInt16(stream, (ushort)type);
            WriteUInt16(stream, 1); // class IN
            return stream.ToArray();
        }

        private static void WriteUInt16(Stream stream, ushort value)
        {
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)value);
        }

        /// <summary>
        /// Null when the server did not answer in time; datagrams of other queries are ignored.
        /// </summary>
        private static Response QueryUdp(IPEndPoint server, ushort id, byte[] request)
        {
            using (Socket socket = new Socket(server.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.ReceiveTimeout = TIMEOUT_MILLISECONDS;
                socket.Connect(server);
                socket.Send(request);

                byte[] buffer = new byte[4096];
                DateTime deadline = DateTime.UtcNow.AddMilliseconds(TIMEOUT_MILLISECONDS);
                while (DateTime.UtcNow < deadline)
                {
                    if (!socket.Poll((int)Math.Max(1, (deadline - DateTime.UtcNow).TotalMilliseconds) * 1000, SelectMode.SelectRead))
                    {
                        break;
                    }
                    int received = socket.Receive(buffer);
                    if (received < 12)
                    {
                        continue;
                    }
                    byte[] message = new byte[received];
                    Buffer.BlockCopy(buffer, 0, message, 0, received);
                    Response response = new Response(message);
                    if (response.ID == id)
                    {
                        return response;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The same query over TCP, each message preceded by its two-byte length.
        /// </summary>
        private static Response QueryTcp(IPEndPoint server, ushort id, byte[] request)
        {
            using (TcpClient client = new TcpClient(server.AddressFamily))
            {
                client.SendTimeout = TIMEOUT_MILLISECONDS;
                client.ReceiveTimeout = TIMEOUT_MILLISECONDS;
                client.Connect(server);
                NetworkStream stream = client.GetStream();
                WriteUInt16(stream, (ushort)request.Length);
                stream.Write(request, 0, request.Length);

                byte[] lengthBytes = ReadExactly(stream, 2);
                byte[] message = ReadExactly(stream, lengthBytes[0] << 8 | lengthBytes[1]);
                Response response = new Response(message);
                if (response.ID != id)
                {
                    throw new FormatException("The DNS answer belongs to another query.");
                }
                return response;
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset != count)
            {
                int read = stream.Read(buffer, offset, count - offset);
                if (read == 0)
                {
                    throw new IOException("The DNS server closed the connection.");
                }
                offset += read;
            }
            return buffer;
        }

        /// <summary>
        /// The servers of the app setting, else the machine's (on Linux those of /etc/resolv.conf).
        /// </summary>
        private static IPEndPoint[] GetDnsServers()
        {
            List<IPEndPoint> servers = new List<IPEndPoint>();
            string setting = Configuration.AppSettings[DNS_SERVERS_SETTING];

            if (!string.IsNullOrEmpty(setting))
            {
                foreach (string entry in setting.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    IPEndPoint endPoint = ParseEndPoint(entry);
                    if (endPoint != null)
                    {
                        servers.Add(endPoint);
                    }
                }
                return servers.ToArray();
            }

            try
            {
                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (networkInterface.OperationalStatus == OperationalStatus.Down)
                    {
                        continue;
                    }
                    foreach (IPAddress address in networkInterface.GetIPProperties().DnsAddresses)
                    {
                        IPEndPoint endPoint = new IPEndPoint(address, DNS_PORT);
                        if (!servers.Contains(endPoint))
                        {
                            servers.Add(endPoint);
                        }
                    }
                }
            }
            catch (NetworkInformationException)
            {
            }
            return servers.ToArray();
        }

        /// <summary>
        /// "address", "address:port" or "[IPv6 address]:port"; null when it is none of these.
        /// </summary>
        private static IPEndPoint ParseEndPoint(string entry)
        {
            IPAddress address;
            int port = DNS_PORT;
            string host = entry;
            int colon = entry.LastIndexOf(':');

            if (entry.StartsWith("[", StringComparison.Ordinal))
            {
                int close = entry.IndexOf(']');
                if (close < 0)
                {
                    return null;
                }
                host = entry.Substring(1, close - 1);
                if (close + 1 < entry.Length && entry[close + 1] == ':' &&
                    !int.TryParse(entry.Substring(close + 2), NumberStyles.None, CultureInfo.InvariantCulture, out port))
                {
                    return null;
                }
            }
            else if (colon > 0 && entry.IndexOf(':') == colon)
            {
                host = entry.Substring(0, colon);
                if (!int.TryParse(entry.Substring(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out port))
                {
                    return null;
                }
            }

            if (!IPAddress.TryParse(host, out address) || port <= 0 || port > 65535)
            {
                return null;
            }
            return new IPEndPoint(address, port);
        }
    }
}
