// Stands in for the mail server that receives the mails the product sends (the mail exchanger of a recipient's
// domain, a relay): an SMTP server on 127.0.0.1 that accepts every mail (HELO/EHLO, MAIL FROM, RCPT TO, DATA, RSET,
// NOOP, QUIT) and writes each one it accepts to the folder as <n>.eml, the envelope's sender and recipients in its
// first lines ("X-Envelope-From:", "X-Envelope-To:"), the mail as it was sent (dot-stuffing removed) after them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpReceiver
{
	internal static class Program
	{
		private const int DEFAULT_PORT = 2525;

		private static string _folder;
		private static int _mailCount;

		/// <summary>
		/// SmtpReceiver.exe [port] [folder]: listens on 127.0.0.1 at the port (default 2525, 0 for a free one) and writes
		/// the mails to the folder (default: the current one) until the process ends.
		/// </summary>
		private static int Main(string[] args)
		{
			int port = DEFAULT_PORT;
			if (args.Length > 2 || (args.Length >= 1 && !int.TryParse(args[0], out port)))
			{
				Console.Error.WriteLine("usage: SmtpReceiver.exe [port] [folder]");
				return 1;
			}
			_folder = args.Length == 2 ? args[1] : Directory.GetCurrentDirectory();
			Directory.CreateDirectory(_folder);

			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("SMTP receiver on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + ", writing to " + _folder);
			Console.Out.Flush();

			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(delegate() { Serve(client); }) { IsBackground = true }.Start();
			}
		}

		private static void Serve(TcpClient client)
		{
			try
			{
				using (client)
				{
					NetworkStream stream = client.GetStream();
					StreamReader reader = new StreamReader(stream, Encoding.ASCII);
					Reply(stream, "220 127.0.0.1 SMTP receiver ready");

					string from = null;
					List<string> to = new List<string>();
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						string verb = (line.Length >= 4 ? line.Substring(0, 4) : line).ToUpperInvariant();
						if (verb == "EHLO" || verb == "HELO")
						{
							Reply(stream, "250 127.0.0.1");
						}
						else if (verb == "MAIL")
						{
							from = Address(line);
							to.Clear();
							Reply(stream, "250 OK");
						}
						else if (verb == "RCPT")
						{
							if (from == null)
							{
								Reply(stream, "503 MAIL first");
								continue;
							}
							to.Add(Address(line));
							Reply(stream, "250 OK");
						}
						else if (verb == "DATA")
						{
							if (to.Count == 0)
							{
								Reply(stream, "503 RCPT first");
								continue;
							}
							Reply(stream, "354 End data with <CR><LF>.<CR><LF>");
							StringBuilder mail = new StringBuilder();
							while ((line = reader.ReadLine()) != null && line != ".")
							{
								mail.Append(line.StartsWith("..", StringComparison.Ordinal) ? line.Substring(1) : line).Append("\r\n");
							}
							string file = Path.Combine(_folder, Interlocked.Increment(ref _mailCount) + ".eml");
							File.WriteAllText(file, "X-Envelope-From: " + from + "\r\nX-Envelope-To: " + string.Join(", ", to.ToArray()) + "\r\n" + mail, Encoding.ASCII);
							Console.WriteLine("received " + file + " from " + from + " to " + string.Join(", ", to.ToArray()));
							Console.Out.Flush();
							from = null;
							to.Clear();
							Reply(stream, "250 OK");
						}
						else if (verb == "RSET")
						{
							from = null;
							to.Clear();
							Reply(stream, "250 OK");
						}
						else if (verb == "NOOP")
						{
							Reply(stream, "250 OK");
						}
						else if (verb == "QUIT")
						{
							Reply(stream, "221 Bye");
							break;
						}
						else
						{
							Reply(stream, "502 Command not implemented");
						}
					}
				}
			}
			catch (IOException)
			{
			}
		}

		/// <summary>
		/// The address of "MAIL FROM:&lt;a&gt;" or "RCPT TO:&lt;a&gt;".
		/// </summary>
		private static string Address(string line)
		{
			int colon = line.IndexOf(':');
			string address = colon < 0 ? string.Empty : line.Substring(colon + 1).Trim();
			int space = address.IndexOf(' ');
			if (space > 0)
			{
				address = address.Substring(0, space);
			}
			return address.Trim('<', '>');
		}

		private static void Reply(NetworkStream stream, string reply)
		{
			byte[] data = Encoding.ASCII.GetBytes(reply + "\r\n");
			stream.Write(data, 0, data.Length);
		}
	}
}
