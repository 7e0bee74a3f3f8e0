// Stands in for the SMTP receive agents' part of Microsoft.Exchange.Data.Transport (ships with Exchange, served by no
// registry): the receive agent's factory and base, the SMTP session, the events of the RCPT command, the end of the headers
// and the end of the data, and their sources, through which an agent rejects a command or the mail. Only what the transport
// agents (060, 003) call; the transport host stand-in (Host/) raises the events.
using System;
using System.Net;
using Microsoft.Exchange.Data.Mime;

namespace Microsoft.Exchange.Data.Transport.Smtp
{
	public delegate void RcptCommandEventHandler(ReceiveCommandEventSource source, RcptCommandEventArgs e);

	public delegate void EndOfHeadersEventHandler(ReceiveMessageEventSource source, EndOfHeadersEventArgs e);

	public delegate void EndOfDataEventHandler(ReceiveMessageEventSource source, EndOfDataEventArgs e);

	public abstract class SmtpReceiveAgentFactory
	{
		public abstract SmtpReceiveAgent CreateAgent(SmtpServer server);
	}

	/// <summary>The base of an SMTP receive agent: the events of the session it subscribes to.</summary>
	public abstract class SmtpReceiveAgent : Agent
	{
		public event RcptCommandEventHandler OnRcptCommand;

		public event EndOfHeadersEventHandler OnEndOfHeaders;

		public event EndOfDataEventHandler OnEndOfData;

		internal void RaiseRcptCommand(ReceiveCommandEventSource source, RcptCommandEventArgs e)
		{
			if (OnRcptCommand != null)
				OnRcptCommand(source, e);
		}

		internal void RaiseEndOfHeaders(ReceiveMessageEventSource source, EndOfHeadersEventArgs e)
		{
			if (OnEndOfHeaders != null)
				OnEndOfHeaders(source, e);
		}

		internal void RaiseEndOfData(ReceiveMessageEventSource source, EndOfDataEventArgs e)
		{
			if (OnEndOfData != null)
				OnEndOfData(source, e);
		}
	}

	/// <summary>Who the sending side authenticated as.</summary>
	public enum AuthenticationSource
	{
		Anonymous,
		Partner,
		Organization
	}

	/// <summary>An SMTP session of the receive connector.</summary>
	public class SmtpSession
	{
		internal SmtpSession()
		{
		}

		public bool IsExternalConnection { get; internal set; }

		public AuthenticationSource AuthenticationSource { get; internal set; }

		public IPAddress LastExternalIPAddress { get; internal set; }

		public string HelloDomain { get; internal set; }
	}

	/// <summary>The source of a command's event: the response that rejects the command, null while it is accepted.</summary>
	public class ReceiveCommandEventSource
	{
		internal ReceiveCommandEventSource()
		{
		}

		internal SmtpResponse? Rejection;

		public void RejectCommand(SmtpResponse response)
		{
			Rejection = response;
		}
	}

	/// <summary>The source of a mail's event: the response that rejects the mail, null while it is accepted.</summary>
	public class ReceiveMessageEventSource
	{
		internal ReceiveMessageEventSource()
		{
		}

		internal SmtpResponse? Rejection;

		public void RejectMessage(SmtpResponse response)
		{
			Rejection = response;
		}
	}

	public class RcptCommandEventArgs : EventArgs
	{
		internal RcptCommandEventArgs(SmtpSession session, MailItem mailItem, RoutingAddress recipientAddress)
		{
			SmtpSession = session;
			MailItem = mailItem;
			RecipientAddress = recipientAddress;
		}

		public SmtpSession SmtpSession { get; private set; }

		public MailItem MailItem { get; private set; }

		public RoutingAddress RecipientAddress { get; set; }
	}

	public class EndOfHeadersEventArgs : EventArgs
	{
		internal EndOfHeadersEventArgs(SmtpSession session, MailItem mailItem)
		{
			SmtpSession = session;
			MailItem = mailItem;
		}

		public SmtpSession SmtpSession { get; private set; }

		public MailItem MailItem { get; private set; }

		public HeaderList Headers
		{
			get { return MailItem.Message.MimeDocument.RootPart.Headers; }
		}
	}

	public class EndOfDataEventArgs : EventArgs
	{
		internal EndOfDataEventArgs(SmtpSession session, MailItem mailItem)
		{
			SmtpSession = session;
			MailItem = mailItem;
		}

		public SmtpSession SmtpSession { get; private set; }

		public MailItem MailItem { get; private set; }
	}
}
