// Stands in for the MIME classes of Microsoft.Exchange.Data.Common (ships with Exchange, served by no registry): a MIME
// document read from and written to a stream, its parts (multipart bodies split at their boundary), and the headers of a
// part. Only what the transport agents (060) call, and what the transport host stand-in (Host/) needs to read a mail.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.Exchange.Data.Mime
{
	/// <summary>The header names the agents look up by identifier.</summary>
	public enum HeaderId
	{
		Unknown, From, ReplyTo, Sender, ResentFrom, ResentTo, ResentCc, ReturnPath, ThreadTopic, To, Subject, Cc, Bcc,
		ContentClass, ThreadIndex, MessageId, ContentId, ContentType, ContentLocation, ContentTransferEncoding,
		ContentDisposition, Comments, Keywords, Newsgroups, FollowupTo, Organization, Approved, Importance, Priority,
		XPriority, XMSMailPriority
	}

	/// <summary>The transfer encodings of a part's content.</summary>
	public enum ContentTransferEncoding
	{
		Unknown, SevenBit, EightBit, Binary, QuotedPrintable, Base64
	}

	/// <summary>One header of a part: its name and (unfolded) value.</summary>
	public class Header
	{
		internal HeaderList Parent;

		protected Header(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; private set; }

		public virtual string Value { get; set; }

		public static Header Create(string name)
		{
			return new TextHeader(name, string.Empty);
		}

		public void RemoveFromParent()
		{
			if (Parent != null)
				Parent.Remove(this);
		}

		internal HeaderId HeaderId
		{
			get { return HeaderList.IdOf(Name); }
		}
	}

	/// <summary>A header of plain text.</summary>
	public class TextHeader : Header
	{
		public TextHeader(string name, string value) : base(name, value)
		{
		}
	}

	/// <summary>The headers of a part, in their order.</summary>
	public class HeaderList : IEnumerable<Header>
	{
		private readonly List<Header> _headers = new List<Header>();

		private static readonly Dictionary<string, HeaderId> NAMES = new Dictionary<string, HeaderId>(StringComparer.OrdinalIgnoreCase)
		{
			{"From", HeaderId.From}, {"Reply-To", HeaderId.ReplyTo}, {"Sender", HeaderId.Sender}, {"Resent-From", HeaderId.ResentFrom},
			{"Resent-To", HeaderId.ResentTo}, {"Resent-Cc", HeaderId.ResentCc}, {"Return-Path", HeaderId.ReturnPath},
			{"Thread-Topic", HeaderId.ThreadTopic}, {"To", HeaderId.To}, {"Subject", HeaderId.Subject}, {"Cc", HeaderId.Cc},
			{"Bcc", HeaderId.Bcc}, {"Content-Class", HeaderId.ContentClass}, {"Thread-Index", HeaderId.ThreadIndex},
			{"Message-ID", HeaderId.MessageId}, {"Content-ID", HeaderId.ContentId}, {"Content-Type", HeaderId.ContentType},
			{"Content-Location", HeaderId.ContentLocation}, {"Content-Transfer-Encoding", HeaderId.ContentTransferEncoding},
			{"Content-Disposition", HeaderId.ContentDisposition}, {"Comments", HeaderId.Comments}, {"Keywords", HeaderId.Keywords},
			{"Newsgroups", HeaderId.Newsgroups}, {"Followup-To", HeaderId.FollowupTo}, {"Organization", HeaderId.Organization},
			{"Approved", HeaderId.Approved}, {"Importance", HeaderId.Importance}, {"Priority", HeaderId.Priority},
			{"X-Priority", HeaderId.XPriority}, {"X-MSMail-Priority", HeaderId.XMSMailPriority}
		};

		internal static HeaderId IdOf(string name)
		{
			HeaderId id;
			return NAMES.TryGetValue(name, out id) ? id : HeaderId.Unknown;
		}

		public Header FindFirst(string name)
		{
			return _headers.Find(header => string.Equals(header.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		public Header FindFirst(HeaderId headerId)
		{
			return headerId == HeaderId.Unknown ? null : _headers.Find(header => header.HeaderId == headerId);
		}

		public Header LastChild
		{
			get { return _headers.Count == 0 ? null : _headers[_headers.Count - 1]; }
		}

		public Header AppendChild(Header header)
		{
			header.RemoveFromParent();
			_headers.Add(header);
			header.Parent = this;
			return header;
		}

		public Header InsertBefore(Header header, Header refChild)
		{
			if (refChild == null)
				return AppendChild(header);
			header.RemoveFromParent();
			_headers.Insert(_headers.IndexOf(refChild), header);
			header.Parent = this;
			return header;
		}

		internal void Remove(Header header)
		{
			_headers.Remove(header);
			header.Parent = null;
		}

		public IEnumerator<Header> GetEnumerator()
		{
			return _headers.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// A part of a MIME document: its headers and either its (encoded) content or, for a multipart, its child parts.
	/// </summary>
	public class MimePart
	{
		private static readonly Encoding LATIN1 = Encoding.GetEncoding(28591);

		private readonly HeaderList _headers = new HeaderList();
		private readonly List<MimePart> _children = new List<MimePart>();
		private string _body = string.Empty;
		private string _preamble = string.Empty;
		private string _epilogue = string.Empty;

		public HeaderList Headers
		{
			get { return _headers; }
		}

		/// <summary>The media type (type/subtype, lower case) of the part's Content-Type, text/plain without one.</summary>
		public string ContentType
		{
			get
			{
				Header header = _headers.FindFirst(HeaderId.ContentType);
				string value = header == null ? "text/plain" : header.Value.Split(';')[0].Trim();
				return value.ToLowerInvariant();
			}
		}

		public ContentTransferEncoding ContentTransferEncoding
		{
			get
			{
				Header header = _headers.FindFirst(HeaderId.ContentTransferEncoding);
				switch (header == null ? string.Empty : header.Value.Trim().ToLowerInvariant())
				{
					case "base64": return ContentTransferEncoding.Base64;
					case "quoted-printable": return ContentTransferEncoding.QuotedPrintable;
					case "8bit": return ContentTransferEncoding.EightBit;
					case "binary": return ContentTransferEncoding.Binary;
					default: return ContentTransferEncoding.SevenBit;
				}
			}
		}

		public IList<MimePart> Children
		{
			get { return _children; }
		}

		/// <summary>The content, decoded from its transfer encoding (base64; other encodings are read as they stand).</summary>
		public Stream GetContentReadStream()
		{
			byte[] raw = LATIN1.GetBytes(_body);
			return new MemoryStream(ContentTransferEncoding == ContentTransferEncoding.Base64 ? Convert.FromBase64String(_body.Trim()) : raw, false);
		}

		/// <summary>A stream that replaces the content, in the given transfer encoding, when it is closed.</summary>
		public Stream GetContentWriteStream(ContentTransferEncoding encoding)
		{
			return new ClosingStream(bytes =>
			{
				_body = encoding == ContentTransferEncoding.Base64 ? Convert.ToBase64String(bytes, Base64FormattingOptions.InsertLineBreaks) + "\r\n" : LATIN1.GetString(bytes);
			});
		}

		internal static MimePart Parse(string text)
		{
			MimePart part = new MimePart();
			int end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
			string head = end < 0 ? text : text.Substring(0, end);
			string body = end < 0 ? string.Empty : text.Substring(end + 4);
			if (text.StartsWith("\r\n", StringComparison.Ordinal))
			{
				head = string.Empty;
				body = text.Substring(2);
			}
			foreach (string line in head.Split(new[] {"\r\n"}, StringSplitOptions.None))
			{
				if (line.Length == 0)
					continue;
				if ((line[0] == ' ' || line[0] == '\t') && part._headers.LastChild != null)
					part._headers.LastChild.Value += " " + line.Trim();
				else if (line.IndexOf(':') > 0)
					part._headers.AppendChild(new TextHeader(line.Substring(0, line.IndexOf(':')), line.Substring(line.IndexOf(':') + 1).Trim()));
			}
			string boundary = part.Boundary;
			if (part.ContentType.StartsWith("multipart/", StringComparison.Ordinal) && boundary != null)
			{
				string[] sections = ("\r\n" + body).Split(new[] {"\r\n--" + boundary}, StringSplitOptions.None);
				part._preamble = sections[0].Length >= 2 ? sections[0].Substring(2) : string.Empty;
				for (int i = 1; i < sections.Length; i++)
				{
					if (sections[i].StartsWith("--", StringComparison.Ordinal))
					{
						part._epilogue = sections[i].Substring(2);
						break;
					}
					string section = sections[i];
					int lineEnd = section.IndexOf("\r\n", StringComparison.Ordinal);
					part._children.Add(Parse(lineEnd < 0 ? string.Empty : section.Substring(lineEnd + 2)));
				}
			}
			else
			{
				part._body = body;
			}
			return part;
		}

		private string Boundary
		{
			get
			{
				Header header = _headers.FindFirst(HeaderId.ContentType);
				if (header == null)
					return null;
				foreach (string parameter in header.Value.Split(';'))
				{
					string[] pair = parameter.Split(new[] {'='}, 2);
					if (pair.Length == 2 && pair[0].Trim().Equals("boundary", StringComparison.OrdinalIgnoreCase))
						return pair[1].Trim().Trim('"');
				}
				return null;
			}
		}

		internal void WriteTo(StringBuilder text)
		{
			foreach (Header header in _headers)
				text.Append(header.Name).Append(": ").Append(header.Value).Append("\r\n");
			text.Append("\r\n");
			if (_children.Count == 0)
			{
				text.Append(_body);
				return;
			}
			text.Append(_preamble);
			foreach (MimePart child in _children)
			{
				text.Append("\r\n--").Append(Boundary).Append("\r\n");
				child.WriteTo(text);
			}
			text.Append("\r\n--").Append(Boundary).Append("--").Append(_epilogue);
		}
	}

	/// <summary>A MIME document: the root part of a mail.</summary>
	public class MimeDocument
	{
		private static readonly Encoding LATIN1 = Encoding.GetEncoding(28591);

		public MimeDocument()
		{
			RootPart = new MimePart();
		}

		public MimePart RootPart { get; private set; }

		public void Load(Stream stream)
		{
			using (MemoryStream buffer = new MemoryStream())
			{
				stream.CopyTo(buffer);
				RootPart = MimePart.Parse(LATIN1.GetString(buffer.ToArray()).Replace("\r\n", "\n").Replace("\n", "\r\n"));
			}
		}

		public void WriteTo(Stream stream)
		{
			StringBuilder text = new StringBuilder();
			RootPart.WriteTo(text);
			byte[] bytes = LATIN1.GetBytes(text.ToString());
			stream.Write(bytes, 0, bytes.Length);
		}
	}

	/// <summary>A memory stream that hands its bytes on when it is closed.</summary>
	internal sealed class ClosingStream : MemoryStream
	{
		private Action<byte[]> _onClose;

		internal ClosingStream(Action<byte[]> onClose)
		{
			_onClose = onClose;
		}

		protected override void Dispose(bool disposing)
		{
			if (_onClose != null)
			{
				Action<byte[]> onClose = _onClose;
				_onClose = null;
				onClose(ToArray());
			}
			base.Dispose(disposing);
		}
	}
}
