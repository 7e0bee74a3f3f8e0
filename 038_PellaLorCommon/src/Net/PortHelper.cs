using System;
using System.Net;
using System.Net.Sockets;

namespace PellaLor.Common.Net
{
    /// <summary>
    /// Finds a free TCP port on this machine (the port tests of the web server and the engine's IPC port).
    /// </summary>
    public static class PortHelper
    {
        /// <summary>
        /// Returns the first port, from initialPort upward, that can be listened on; initialPort itself when it is free.
        /// </summary>
        public static int PortTest(int initialPort)
        {
            return PortTest(initialPort, new int[0]);
        }

        /// <summary>
        /// Returns the first port, from initialPort upward and not among ignorePorts, that can be listened on on every
        /// interface. The listener is stopped at once, so the port is not held.
        /// </summary>
        public static int PortTest(int initialPort, int[] ignorePorts)
        {
            for (int port = initialPort; port <= IPEndPoint.MaxPort; port++)
            {
                if (Array.IndexOf(ignorePorts, port) != -1)
                {
                    continue;
                }

                TcpListener listener = new TcpListener(IPAddress.Any, port);
                try
                {
                    listener.Start();
                    return port;
                }
                catch (SocketException)
                {
                }
                finally
                {
                    listener.Stop();
                }
            }

            return initialPort;
        }
    }
}
