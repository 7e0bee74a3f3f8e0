using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PellaLor.Tests.Pop3Greylist
{
	/// <summary>
	/// A POP3 mailbox on 127.0.0.1 (a free port) for the tests: USER/PASS with one account,
	/// UIDL, RETR, DELE (carried out at QUIT) and QUIT, one session at a time.
	/// </summary>
	internal sealed class TestPop3Server : IDisposable
	{
		private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
		private readonly Thread _thread;
		private readonly string _username;
		private readonly string _password;
		private readonly List<KeyValuePair<string, string>> _messages = new List<KeyValuePair<string, string>>();
		private volatile bool _stopped;

		public TestPop3Server(string username, string password)
		{
			_username = username;
			_password = password;
			_listener.Start();
			_thread = new Thread(Run);
			_thread.IsBackground = true;
			_thread.Start();
		}

		public int Port
		{
			get { return ((IPEndPoint) _listener.LocalEndpoint).Port; }
		}

		/// <summary>The number of sessions that logged in.</summary>
		public int Logins { get; private set; }

		public void AddMessage(string uidl, string message)
		{
			lock (_messages)
			{
				_messages.Add(new KeyValuePair<string, string>(uidl, message));
			}
		}

		/// <summary>The unique ids of the messages in the mailbox.</summary>
		public List<string> Uidls
		{
			get
			{
				lock (_messages)
				{
					return _messages.ConvertAll(m => m.Key);
				}
			}
		}

		private void Run()
		{
			while (!_stopped)
			{
				try
				{
					using (TcpClient client = _listener.AcceptTcpClient())
					{
						Session(client.GetStream());
					}
				}
				catch (Exception)
				{
				}
			}
		}

		private void Session(Stream stream)
		{
			StreamReader reader = new StreamReader(stream, Encoding.ASCII);
			StreamWriter writer = new StreamWriter(stream, Encoding.ASCII);
			writer.NewLine = "\r\n";
			writer.AutoFlush = true;
			writer.WriteLine("+OK test POP3 server ready");
			bool user = false, loggedIn = false;
			List<int> deleted = new List<int>();
			List<KeyValuePair<string, string>> messages;
			lock (_messages)
			{
				messages = new List<KeyValuePair<string, string>>(_messages);
			}
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				string[] parts = line.Split(new char[] { ' ' }, 2);
				string argument = parts.Length > 1 ? parts[1] : string.Empty;
				switch (parts[0].ToUpperInvariant())
				{
					case "USER":
						user = argument == _username;
						writer.WriteLine("+OK");
						break;
					case "PASS":
						loggedIn = user && argument == _password;
						if (loggedIn)
						{
							Logins++;
						}
						writer.WriteLine(loggedIn ? "+OK logged in" : "-ERR invalid login");
						break;
					case "UIDL":
						if (!loggedIn) { writer.WriteLine("-ERR not logged in"); break; }
						writer.WriteLine("+OK");
						for (int i = 0; i != messages.Count; i++)
						{
							if (!deleted.Contains(i)) writer.WriteLine((i + 1) + " " + messages[i].Key);
						}
						writer.WriteLine(".");
						break;
					case "RETR":
						int retr = int.Parse(argument) - 1;
						if (!loggedIn || retr < 0 || retr >= messages.Count || deleted.Contains(retr)) { writer.WriteLine("-ERR no such message"); break; }
						writer.WriteLine("+OK");
						foreach (string messageLine in messages[retr].Value.Replace("\r\n", "\n").TrimEnd('\n').Split('\n'))
						{
							writer.WriteLine(messageLine.StartsWith(".") ? "." + messageLine : messageLine);
						}
						writer.WriteLine(".");
						break;
					case "DELE":
						int dele = int.Parse(argument) - 1;
						if (!loggedIn || dele < 0 || dele >= messages.Count) { writer.WriteLine("-ERR no such message"); break; }
						deleted.Add(dele);
						writer.WriteLine("+OK deleted");
						break;
					case "QUIT":
						lock (_messages)
						{
							foreach (int index in deleted)
							{
								_messages.Remove(messages[index]);
							}
						}
						writer.WriteLine("+OK bye");
						return;
					default:
						writer.WriteLine("-ERR unknown command");
						break;
				}
			}
		}

		public void Dispose()
		{
			_stopped = true;
			_listener.Stop();
		}
	}
}
