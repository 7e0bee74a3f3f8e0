using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PellaLor.Tests.WindowsTools
{
	/// <summary>
	/// A POP3 server for the tests on the POP3 port (110) of a loopback address of its own (127.0.0.x), whose mailbox
	/// holds the mails the test gives it; any user and password log in.
	/// </summary>
	internal sealed class TestPop3Server : IDisposable
	{
		private readonly TcpListener _listener;
		private readonly string[] _mails;
		private readonly Thread _thread;

		public TestPop3Server(params string[] mails)
		{
			_mails = mails;
			Random random = new Random();
			while (true)
			{
				try
				{
					_listener = new TcpListener(IPAddress.Parse("127.0.0." + random.Next(2, 255)), 110);
					_listener.Start();
					break;
				}
				catch (SocketException)
				{
				}
			}
			_thread = new Thread(Serve) { IsBackground = true };
			_thread.Start();
		}

		/// <summary>The address the server listens on.</summary>
		public string Address
		{
			get { return ((IPEndPoint)_listener.LocalEndpoint).Address.ToString(); }
		}

		private void Serve()
		{
			try
			{
				while (true)
				{
					using (TcpClient client = _listener.AcceptTcpClient())
					{
						NetworkStream stream = client.GetStream();
						StreamReader reader = new StreamReader(stream, Encoding.ASCII);
						Write(stream, "+OK POP3 ready");
						string line;
						while ((line = reader.ReadLine()) != null)
						{
							string[] command = line.Split(' ');
							switch (command[0].ToUpperInvariant())
							{
								case "UIDL":
									StringBuilder list = new StringBuilder("+OK");
									for (int i = 0; i < _mails.Length; i++)
									{
										list.Append("\r\n").Append(i + 1).Append(" mail").Append(i + 1);
									}
									Write(stream, list.Append("\r\n.").ToString());
									break;
								case "RETR":
									string mail = _mails[int.Parse(command[1]) - 1].Replace("\r\n.", "\r\n..");
									Write(stream, "+OK\r\n" + mail + (mail.EndsWith("\r\n", StringComparison.Ordinal) ? "" : "\r\n") + ".");
									break;
								default:
									Write(stream, "+OK");
									break;
							}
							if (command[0].ToUpperInvariant() == "QUIT")
							{
								break;
							}
						}
					}
				}
			}
			catch (SocketException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			catch (InvalidOperationException)
			{
				// stopped
			}
			catch (IOException)
			{
			}
		}

		private static void Write(NetworkStream stream, string text)
		{
			byte[] data = Encoding.ASCII.GetBytes(text + "\r\n");
			stream.Write(data, 0, data.Length);
		}

		public void Dispose()
		{
			_listener.Stop();
		}
	}
}
