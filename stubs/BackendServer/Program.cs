// Stand-in for the vendor's backend servers (the community's UDP service on port 2409) that the older Enterprise line's
// connectivity test reaches: it answers every datagram on 127.0.0.1 with the datagram it got, and writes "answered <sender>"
// for each. `mono BackendServer.exe [port]` (default 2409).
using System;
using System.Net;
using System.Net.Sockets;

namespace BackendServer
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 2409;
			using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, port)))
			{
				Console.WriteLine("Backend server stand-in on udp://127.0.0.1:" + port + "/");
				while (true)
				{
					IPEndPoint sender = null;
					byte[] datagram = server.Receive(ref sender);
					server.Send(datagram, datagram.Length, sender);
					Console.WriteLine("answered " + sender);
				}
			}
		}
	}
}
