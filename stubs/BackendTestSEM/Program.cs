// Stand-in for the vendor's network probe BackendTestSEM.exe, which the older Enterprise line's connectivity test (001) and
// system diagnostics (054's UnitTest) extract from their resources and run: "sfp <host> <tries>" sends a datagram to the
// backend's UDP port 2409 up to <tries> times and waits a second for an answer; "http <url>" requests the URL. Exit code 0
// when the server answered, 1 when not, 2 on wrong arguments.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BackendTestSEM
{
	internal static class Program
	{
		private const int BACKEND_PORT = 2409;

		private static int Main(string[] args)
		{
			if (args.Length >= 2 && args[0] == "sfp")
			{
				int tries = args.Length > 2 ? int.Parse(args[2]) : 1;
				using (UdpClient client = new UdpClient())
				{
					client.Client.ReceiveTimeout = 1000;
					byte[] probe = Encoding.ASCII.GetBytes("SFP PING");
					for (int i = 0; i < tries; i++)
					{
						try
						{
							client.Send(probe, probe.Length, args[1], BACKEND_PORT);
							IPEndPoint from = null;
							client.Receive(ref from);
							return 0;
						}
						catch (SocketException)
						{
						}
					}
				}
				return 1;
			}
			if (args.Length == 2 && args[0] == "http")
			{
				try
				{
					using (WebClient client = new WebClient())
						client.DownloadString(args[1]);
					return 0;
				}
				catch (WebException ex)
				{
					// a server that answers with an error status is reachable
					return ex.Response != null ? 0 : 1;
				}
			}
			Console.Error.WriteLine("usage: BackendTestSEM.exe sfp <host> <tries> | http <url>");
			return 2;
		}
	}
}
