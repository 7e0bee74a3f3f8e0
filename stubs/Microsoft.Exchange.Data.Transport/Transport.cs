// Stands in for Microsoft.Exchange.Data.Transport (ships with Exchange, served by no registry): the mail item that the
// Exchange transport service hands its agents, its envelope, the server's address book and accepted domains, and the base
// of the agents. Only what the transport agents (060, 003) call; the transport host stand-in (Host/) fills and reads them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport.Email;

[assembly: InternalsVisibleTo("ExchangeTransportHost")]

namespace Microsoft.Exchange.Data.Transport
{
	/// <summary>An SMTP address (local part @ domain).</summary>
	public struct RoutingAddress : IComparable<RoutingAddress>
	{
		private readonly string _address;

		public RoutingAddress(string address)
		{
			_address = (address ?? string.Empty).Trim().Trim('<', '>');
		}

		public string LocalPart
		{
			get { int at = (_address ?? "").LastIndexOf('@'); return at < 0 ? _address : _address.Substring(0, at); }
		}

		/// <summary>The domain, null for an address without one.</summary>
		public string DomainPart
		{
			get { int at = (_address ?? "").LastIndexOf('@'); return at < 0 ? null : _address.Substring(at + 1); }
		}

		public int CompareTo(RoutingAddress other)
		{
			return string.Compare(_address, other._address, StringComparison.OrdinalIgnoreCase);
		}

		public override bool Equals(object obj)
		{
			return obj is RoutingAddress && CompareTo((RoutingAddress)obj) == 0;
		}

		public override int GetHashCode()
		{
			return (_address ?? "").ToLowerInvariant().GetHashCode();
		}

		public override string ToString()
		{
			return _address ?? string.Empty;
		}
	}

	/// <summary>An SMTP response: status code, enhanced status code and text.</summary>
	public struct SmtpResponse
	{
		public SmtpResponse(string statusCode, string enhancedStatusCode, params string[] statusText)
		{
			StatusCode = statusCode;
			EnhancedStatusCode = enhancedStatusCode;
			StatusText = statusText;
		}

		public string StatusCode { get; private set; }

		public string EnhancedStatusCode { get; private set; }

		public string[] StatusText { get; private set; }

		public override string ToString()
		{
			return StatusCode + " " + EnhancedStatusCode + " " + string.Join(" ", StatusText ?? new string[0]);
		}
	}

	/// <summary>How a recipient leaves the server.</summary>
	public enum DeliveryMethod
	{
		Unknown = 0,
		Smtp = 1,
		Mailbox = 2
	}

	/// <summary>A recipient of the envelope.</summary>
	public class EnvelopeRecipient
	{
		internal EnvelopeRecipient(RoutingAddress address, DeliveryMethod deliveryMethod)
		{
			Address = address;
			OutboundDeliveryMethod = deliveryMethod;
		}

		public RoutingAddress Address { get; set; }

		/// <summary>The recipient as the sender gave it (ORCPT), null where none was given.</summary>
		public string OriginalRecipient { get; set; }

		public DeliveryMethod OutboundDeliveryMethod { get; internal set; }

		/// <summary>Why the recipient was dropped (the response of its expansion), null while it stands.</summary>
		internal SmtpResponse? Response;
	}

	/// <summary>The recipients of the envelope.</summary>
	public class EnvelopeRecipientCollection : IEnumerable<EnvelopeRecipient>
	{
		internal readonly List<EnvelopeRecipient> Items = new List<EnvelopeRecipient>();

		public int Count
		{
			get { return Items.Count; }
		}

		public EnvelopeRecipient this[int index]
		{
			get { return Items[index]; }
		}

		public bool Remove(EnvelopeRecipient recipient)
		{
			return Items.Remove(recipient);
		}

		public IEnumerator<EnvelopeRecipient> GetEnumerator()
		{
			return Items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>A mail in the transport service: envelope, content and the agents' properties of it.</summary>
	public class MailItem
	{
		private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
		private readonly EnvelopeRecipientCollection _recipients = new EnvelopeRecipientCollection();

		internal MailItem(RoutingAddress from, byte[] content)
		{
			FromAddress = from;
			Message = new EmailMessage(content);
		}

		public RoutingAddress FromAddress { get; set; }

		public EmailMessage Message { get; private set; }

		public IDictionary<string, object> Properties
		{
			get { return _properties; }
		}

		public EnvelopeRecipientCollection Recipients
		{
			get { return _recipients; }
		}

		public long MimeStreamLength
		{
			get { return GetMimeReadStream().Length; }
		}

		public Stream GetMimeReadStream()
		{
			MemoryStream stream = new MemoryStream();
			Message.MimeDocument.WriteTo(stream);
			stream.Position = 0;
			return stream;
		}

		/// <summary>A stream whose bytes replace the whole content when it is closed.</summary>
		public Stream GetMimeWriteStream()
		{
			return new ContentStream(bytes => Message = new EmailMessage(bytes));
		}

		internal EnvelopeRecipient AddRecipient(RoutingAddress address, DeliveryMethod deliveryMethod)
		{
			EnvelopeRecipient recipient = new EnvelopeRecipient(address, deliveryMethod);
			_recipients.Items.Add(recipient);
			return recipient;
		}

		/// <summary>A copy of this mail (content and properties) for the given recipients, which leave this one.</summary>
		internal MailItem Split(IEnumerable<EnvelopeRecipient> recipients)
		{
			MailItem copy = new MailItem(FromAddress, ((MemoryStream)GetMimeReadStream()).ToArray());
			foreach (KeyValuePair<string, object> property in _properties)
				copy._properties.Add(property.Key, property.Value);
			foreach (EnvelopeRecipient recipient in new List<EnvelopeRecipient>(recipients))
			{
				_recipients.Items.Remove(recipient);
				copy._recipients.Items.Add(recipient);
			}
			return copy;
		}

		private sealed class ContentStream : MemoryStream
		{
			private Action<byte[]> _onClose;

			internal ContentStream(Action<byte[]> onClose)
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

	/// <summary>An entry of the organisation's address book.</summary>
	public class AddressBookEntry
	{
		internal AddressBookEntry(RoutingAddress address)
		{
			PrimaryAddress = address;
		}

		public RoutingAddress PrimaryAddress { get; private set; }
	}

	/// <summary>The organisation's address book: the addresses of its mailboxes.</summary>
	public class AddressBook
	{
		internal readonly List<RoutingAddress> Addresses = new List<RoutingAddress>();

		public AddressBookEntry Find(RoutingAddress address)
		{
			return Addresses.Contains(address) ? new AddressBookEntry(address) : null;
		}
	}

	/// <summary>A domain the server accepts mail for.</summary>
	public class AcceptedDomain
	{
		internal AcceptedDomain(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	/// <summary>The domains the server accepts mail for.</summary>
	public class AcceptedDomainCollection
	{
		internal readonly List<string> Domains = new List<string>();

		public AcceptedDomain Find(RoutingAddress address)
		{
			string domain = address.DomainPart;
			return domain != null && Domains.Exists(name => name.Equals(domain, StringComparison.OrdinalIgnoreCase)) ? new AcceptedDomain(domain) : null;
		}
	}

	/// <summary>The transport server the agents run in.</summary>
	public class SmtpServer
	{
		internal SmtpServer(AddressBook addressBook, AcceptedDomainCollection acceptedDomains)
		{
			AddressBook = addressBook;
			AcceptedDomains = acceptedDomains;
		}

		public AddressBook AddressBook { get; private set; }

		public AcceptedDomainCollection AcceptedDomains { get; private set; }
	}

	/// <summary>The context of an agent's event handled asynchronously: the handler ends it with Complete.</summary>
	public class AgentAsyncContext
	{
		private readonly System.Threading.ManualResetEvent _completed = new System.Threading.ManualResetEvent(false);

		internal AgentAsyncContext()
		{
		}

		public void Resume()
		{
		}

		public void Complete()
		{
			_completed.Set();
		}

		internal void WaitForCompletion()
		{
			_completed.WaitOne();
		}
	}

	/// <summary>The base of the agents: the asynchronous context of the event being handled.</summary>
	public abstract class Agent
	{
		internal AgentAsyncContext AsyncContext;

		protected AgentAsyncContext GetAgentAsyncContext()
		{
			return AsyncContext = new AgentAsyncContext();
		}
	}
}

namespace Microsoft.Exchange.Data.Transport.Email
{
	/// <summary>The content of a mail item as a MIME document.</summary>
	public class EmailMessage
	{
		internal EmailMessage(byte[] content)
		{
			MimeDocument = new MimeDocument();
			MimeDocument.Load(new MemoryStream(content));
		}

		public MimeDocument MimeDocument { get; private set; }

		public MimePart RootPart
		{
			get { return MimeDocument.RootPart; }
		}

		/// <summary>The Message-ID header's value; setting it adds the header where the mail has none.</summary>
		public string MessageId
		{
			get
			{
				Header id = RootPart.Headers.FindFirst(HeaderId.MessageId);
				return id == null ? string.Empty : id.Value;
			}
			set { (RootPart.Headers.FindFirst(HeaderId.MessageId) ?? RootPart.Headers.AppendChild(Header.Create("Message-ID"))).Value = value; }
		}

		public string Subject
		{
			get
			{
				Header subject = MimeDocument.RootPart.Headers.FindFirst(HeaderId.Subject);
				return subject == null ? string.Empty : subject.Value;
			}
		}

		/// <summary>Whether the server itself made the mail (a delivery report).</summary>
		public bool IsSystemMessage
		{
			get { return MimeDocument.RootPart.ContentType == "multipart/report"; }
		}

		/// <summary>The part that holds the mail's TNEF (application/ms-tnef), null where it has none.</summary>
		public MimePart TnefPart
		{
			get { return FindTnefPart(MimeDocument.RootPart); }
		}

		private static MimePart FindTnefPart(MimePart part)
		{
			if (part.ContentType == "application/ms-tnef")
				return part;
			foreach (MimePart child in part.Children)
			{
				MimePart tnef = FindTnefPart(child);
				if (tnef != null)
					return tnef;
			}
			return null;
		}
	}
}
