using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PellaLor.Tests.Filters
{
	/// <summary>
	/// A tiny DNS server on 127.0.0.1 (a free UDP port) for the tests: it answers A, TXT and MX
	/// queries from the records the test adds, NXDOMAIN for any other name, and keeps the names
	/// asked for.
	/// </summary>
	internal sealed class TestDnsServer : IDisposable
	{
		private readonly UdpClient _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		private readonly Dictionary<string, List<KeyValuePair<ushort, byte[]>>> _records = new Dictionary<string, List<KeyValuePair<ushort, byte[]>>>(StringComparer.OrdinalIgnoreCase);
		private readonly List<string> _queries = new List<string>();
		private readonly Thread _thread;
		private volatile bool _stopped;

		public TestDnsServer()
		{
			_udp.Client.ReceiveTimeout = 200;
			_thread = new Thread(Serve) { IsBackground = true };
			_thread.Start();
		}

		/// <summary>"127.0.0.1:port", the value of the DnsServers app setting.</summary>
		public string Address
		{
			get { return ((IPEndPoint)_udp.Client.LocalEndPoint).ToString(); }
		}

		public string[] Queries
		{
			get { lock (_queries) return _queries.ToArray(); }
		}

		public void AddA(string name, string address)
		{
			Add(name, 1, IPAddress.Parse(address).GetAddressBytes());
		}

		public void AddTxt(string name, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			byte[] data = new byte[bytes.Length + 1];
			data[0] = (byte)bytes.Length;
			Buffer.BlockCopy(bytes, 0, data, 1, bytes.Length);
			Add(name, 16, data);
		}

		public void AddMx(string name, ushort preference, string exchange)
		{
			MemoryStream data = new MemoryStream();
			data.WriteByte((byte)(preference >> 8));
			data.WriteByte((byte)preference);
			WriteName(data, exchange);
			Add(name, 15, data.ToArray());
		}

		private void Add(string name, ushort type, byte[] data)
		{
			lock (_records)
			{
				List<KeyValuePair<ushort, byte[]>> list;
				if (!_records.TryGetValue(name, out list))
				{
					_records[name] = list = new List<KeyValuePair<ushort, byte[]>>();
				}
				list.Add(new KeyValuePair<ushort, byte[]>(type, data));
			}
		}

		private void Serve()
		{
			while (!_stopped)
			{
				IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
				byte[] request;
				try
				{
					request = _udp.Receive(ref client);
				}
				catch (SocketException)
				{
					continue;
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				byte[] answer = Answer(request);
				if (answer != null)
				{
					_udp.Send(answer, answer.Length, client);
				}
			}
		}

		private byte[] Answer(byte[] request)
		{
			// The question: labels from offset 12, then type and class.
			int position = 12;
			StringBuilder name = new StringBuilder();
			while (request[position] != 0)
			{
				int length = request[position++];
				name.Append(name.Length == 0 ? "" : ".").Append(Encoding.ASCII.GetString(request, position, length));
				position += length;
			}
			position++;
			ushort type = (ushort)(request[position] << 8 | request[position + 1]);
			int questionEnd = position + 4;
			lock (_queries) _queries.Add(name.ToString());

			List<KeyValuePair<ushort, byte[]>> records;
			lock (_records) _records.TryGetValue(name.ToString(), out records);
			List<byte[]> matching = new List<byte[]>();
			if (records != null)
			{
				foreach (KeyValuePair<ushort, byte[]> record in records)
				{
					if (record.Key == type) matching.Add(record.Value);
				}
			}

			MemoryStream response = new MemoryStream();
			response.Write(request, 0, 2); // ID
			response.WriteByte(0x81); // answer, recursion desired
			response.WriteByte((byte)(records == null ? 0x83 : 0x80)); // recursion available; NXDOMAIN for unknown names
			response.Write(new byte[] { 0, 1, 0, (byte)matching.Count, 0, 0, 0, 0 }, 0, 8);
			response.Write(request, 12, questionEnd - 12);
			foreach (byte[] data in matching)
			{
				response.Write(new byte[] { 0xC0, 12, (byte)(type >> 8), (byte)type, 0, 1, 0, 0, 0x0E, 0x10, (byte)(data.Length >> 8), (byte)data.Length }, 0, 12);
				response.Write(data, 0, data.Length);
			}
			return response.ToArray();
		}

		private static void WriteName(Stream stream, string name)
		{
			foreach (string label in name.Split('.'))
			{
				stream.WriteByte((byte)label.Length);
				stream.Write(Encoding.ASCII.GetBytes(label), 0, label.Length);
			}
			stream.WriteByte(0);
		}

		public void Dispose()
		{
			_stopped = true;
			_udp.Close();
			_thread.Join(1000);
		}
	}
}
