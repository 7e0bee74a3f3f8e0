// Stands in for the message of CDO for Exchange (CDO.Message, namespace CDO) that the Exchange edition's CDO mail client
// (058 Net/Mail/CdoSmtpClient) fills with a whole mail through its stream and sends: by port (cdoSendUsingPort), a plain
// SMTP dialogue with the server and port of its configuration's fields, with AUTH LOGIN when smtpauthenticate is 1; or
// by pickup (cdoSendUsingPickup), the mail written as a file into the pickup folder of its configuration
// (smtpserverpickupdirectory). The envelope is the configuration's sendemailaddress and the To addresses.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using ADODB;

namespace CDO
{
	public enum CdoSendUsing
	{
		cdoSendUsingPickup = 1,
		cdoSendUsingPort = 2
	}

	public interface IConfiguration
	{
		Fields Fields { get; }
	}

	public interface IMessage
	{
		string From { get; set; }
		string To { get; set; }
		IConfiguration Configuration { get; set; }
		ADODB.Stream GetStream();
		void Send();
		// the older Enterprise line (023's SMTP sink, 027's store messages): the source, the fields, the text body
		IDataSource DataSource { get; }
		Fields Fields { get; }
		Fields EnvelopeFields { get; }
		IBodyPart BodyPart { get; }
		string TextBody { get; set; }
	}

	/// <summary>The message's coclass interface, as the older Enterprise line (027) names it.</summary>
	public interface Message : IMessage
	{
	}

	public class ConfigurationClass : IConfiguration
	{
		private const string Schema = "http://schemas.microsoft.com/cdo/configuration/";

		private readonly Fields _fields = new Fields();

		public ConfigurationClass()
		{
			foreach (string name in new[] { "sendusing", "sendemailaddress", "smtpserver", "smtpserverport", "smtpusessl",
				"smtpauthenticate", "sendusername", "sendpassword", "smtpserverpickupdirectory" })
			{
				_fields.Append(Schema + name, DataTypeEnum.adVariant, 0, FieldAttributeEnum.adFldUpdatable, null);
			}
			_fields[Schema + "smtpserverport"].Value = 25;
		}

		public Fields Fields
		{
			get { return _fields; }
		}

		internal string GetString(string name)
		{
			object value = _fields[Schema + name].Value;
			return value == null ? null : Convert.ToString(value);
		}
	}

	public class MessageClass : Message
	{
		private ADODB.Stream _stream;

		private readonly MessageDataSource _dataSource = new MessageDataSource();
		private readonly Fields _fields = new Fields();
		private readonly Fields _envelopeFields = new Fields();
		private readonly BodyPart _bodyPart = new BodyPart();

		/// <summary>The store item or record the message is bound to; none can be opened without the store's provider.</summary>
		public IDataSource DataSource
		{
			get { return _dataSource; }
		}

		/// <summary>The message's header fields by their schema names.</summary>
		public Fields Fields
		{
			get { return _fields; }
		}

		/// <summary>The SMTP envelope's fields (the recipient list among them) that the SMTP service hands a sink.</summary>
		public Fields EnvelopeFields
		{
			get { return _envelopeFields; }
		}

		public IBodyPart BodyPart
		{
			get { return _bodyPart; }
		}

		public string TextBody { get; set; }

		public string From { get; set; }

		public string To { get; set; }

		public IConfiguration Configuration { get; set; } = new ConfigurationClass();

		/// <summary>The whole message as a stream; what is written to it is the mail that Send sends.</summary>
		public ADODB.Stream GetStream()
		{
			if (_stream == null)
			{
				_stream = new ADODB.Stream();
				_stream.Open(null, ConnectModeEnum.adModeReadWrite, StreamOpenOptionsEnum.adOpenStreamUnspecified, String.Empty, String.Empty);
				_stream.Type = StreamTypeEnum.adTypeBinary;
			}
			return _stream;
		}

		public void Send()
		{
			ConfigurationClass configuration = (ConfigurationClass)Configuration;
			ADODB.Stream stream = GetStream();
			stream.Position = 0;
			byte[] mail = (byte[])stream.Read(stream.Size) ?? new byte[0];
			string sender = configuration.GetString("sendemailaddress") ?? From;
			string[] recipients = (To ?? String.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

			if (Convert.ToInt32(configuration.GetString("sendusing") ?? "2") == (int)CdoSendUsing.cdoSendUsingPickup)
			{
				string pickup = configuration.GetString("smtpserverpickupdirectory") ?? Path.Combine("Inetpub", Path.Combine("mailroot", "Pickup"));
				Directory.CreateDirectory(pickup);
				File.WriteAllBytes(Path.Combine(pickup, Guid.NewGuid().ToString("N") + ".eml"), mail);
				return;
			}

			using (TcpClient client = new TcpClient(configuration.GetString("smtpserver") ?? "127.0.0.1", Convert.ToInt32(configuration.GetString("smtpserverport"))))
			using (NetworkStream network = client.GetStream())
			{
				StreamReader reader = new StreamReader(network, Encoding.ASCII);
				Expect(reader, "220");
				Command(network, reader, "HELO " + Environment.MachineName, "250");
				if (configuration.GetString("smtpauthenticate") == "1")
				{
					Command(network, reader, "AUTH LOGIN", "334");
					Command(network, reader, Convert.ToBase64String(Encoding.UTF8.GetBytes(configuration.GetString("sendusername") ?? String.Empty)), "334");
					Command(network, reader, Convert.ToBase64String(Encoding.UTF8.GetBytes(configuration.GetString("sendpassword") ?? String.Empty)), "235");
				}
				Command(network, reader, "MAIL FROM:<" + Address(sender) + ">", "250");
				foreach (string recipient in recipients)
				{
					Command(network, reader, "RCPT TO:<" + Address(recipient) + ">", "25");
				}
				Command(network, reader, "DATA", "354");
				// the lines of the mail, a leading dot doubled, then the end of the data
				string text = Encoding.ASCII.GetString(mail).Replace("\r\n.", "\r\n..");
				if (text.StartsWith("."))
				{
					text = "." + text;
				}
				if (!text.EndsWith("\r\n"))
				{
					text += "\r\n";
				}
				Command(network, reader, text + ".", "250");
				Command(network, reader, "QUIT", "221");
			}
		}

		private static string Address(string address)
		{
			address = address.Trim();
			int start = address.LastIndexOf('<');
			int end = address.LastIndexOf('>');
			return start >= 0 && end > start ? address.Substring(start + 1, end - start - 1) : address;
		}

		private static void Command(NetworkStream network, StreamReader reader, string line, string expected)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(line + "\r\n");
			network.Write(bytes, 0, bytes.Length);
			Expect(reader, expected);
		}

		private static void Expect(StreamReader reader, string expected)
		{
			string line;
			do
			{
				line = reader.ReadLine();
				if (line == null || !line.StartsWith(expected))
				{
					throw new System.Runtime.InteropServices.COMException("The transport failed to connect to the server: " + line, unchecked((int)0x80040213));
				}
			}
			while (line.Length > 3 && line[3] == '-');
		}
	}
}
