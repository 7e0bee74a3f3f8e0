// Stands in for the routing agents' part of Microsoft.Exchange.Data.Transport (ships with Exchange, served by no registry):
// the routing agent's factory and base, its events and their sources, through which an agent deletes, forks, expands and
// defers the mail. Only what the transport agents (060, 003) call; the transport host stand-in (Host/) raises the events.
using System;
using System.Collections.Generic;

namespace Microsoft.Exchange.Data.Transport.Routing
{
	public delegate void SubmittedMessageEventHandler(SubmittedMessageEventSource source, QueuedMessageEventArgs e);

	public delegate void ResolvedMessageEventHandler(ResolvedMessageEventSource source, QueuedMessageEventArgs e);

	public delegate void CategorizedMessageEventHandler(CategorizedMessageEventSource source, QueuedMessageEventArgs e);

	public abstract class RoutingAgentFactory
	{
		public abstract RoutingAgent CreateAgent(SmtpServer server);
	}

	/// <summary>The base of a routing agent: the events of the categorizer it subscribes to.</summary>
	public abstract class RoutingAgent : Agent
	{
		public event SubmittedMessageEventHandler OnSubmittedMessage;

		public event ResolvedMessageEventHandler OnResolvedMessage;

		public event CategorizedMessageEventHandler OnCategorizedMessage;

		internal void RaiseSubmittedMessage(SubmittedMessageEventSource source, QueuedMessageEventArgs e)
		{
			Raise(() => { if (OnSubmittedMessage != null) OnSubmittedMessage(source, e); });
		}

		internal void RaiseResolvedMessage(ResolvedMessageEventSource source, QueuedMessageEventArgs e)
		{
			Raise(() => { if (OnResolvedMessage != null) OnResolvedMessage(source, e); });
		}

		internal void RaiseCategorizedMessage(CategorizedMessageEventSource source, QueuedMessageEventArgs e)
		{
			Raise(() => { if (OnCategorizedMessage != null) OnCategorizedMessage(source, e); });
		}

		/// <summary>Runs a handler; where it took the asynchronous context, waits until it completes it.</summary>
		private void Raise(Action handler)
		{
			AsyncContext = null;
			handler();
			if (AsyncContext != null)
				AsyncContext.WaitForCompletion();
		}
	}

	public class QueuedMessageEventArgs : EventArgs
	{
		internal QueuedMessageEventArgs(MailItem mailItem)
		{
			MailItem = mailItem;
		}

		public MailItem MailItem { get; private set; }
	}

	/// <summary>What becomes of a recipient: the addresses it expands to (none drops it) and the response that says why.</summary>
	public class RecipientExpansionInfo
	{
		public RecipientExpansionInfo(EnvelopeRecipient recipient, RoutingAddress[] addresses, SmtpResponse smtpResponse)
		{
			Recipient = recipient;
			Addresses = addresses;
			SmtpResponse = smtpResponse;
		}

		public EnvelopeRecipient Recipient { get; private set; }

		public RoutingAddress[] Addresses { get; private set; }

		public SmtpResponse SmtpResponse { get; private set; }
	}

	/// <summary>
	/// The source of a queued mail's event, with what the agent did to the mail: deleted it, forked recipients off into
	/// mails of their own (which go through the event again), deferred it (it comes back to the event).
	/// </summary>
	public abstract class QueuedMessageEventSource
	{
		private readonly MailItem _mailItem;

		internal QueuedMessageEventSource(MailItem mailItem)
		{
			_mailItem = mailItem;
		}

		internal bool Deleted;
		internal TimeSpan? DeferredBy;
		internal readonly List<MailItem> Forks = new List<MailItem>();

		public void Delete()
		{
			Deleted = true;
		}

		/// <summary>The given recipients stay with this mail; the others leave it for a copy of their own.</summary>
		public void Fork(IList<EnvelopeRecipient> recipients)
		{
			List<EnvelopeRecipient> others = new List<EnvelopeRecipient>(_mailItem.Recipients);
			others.RemoveAll(recipients.Contains);
			if (others.Count != 0)
				Forks.Add(_mailItem.Split(others));
		}

		public void ExpandRecipients(IList<RecipientExpansionInfo> recipientExpansionInfo)
		{
			foreach (RecipientExpansionInfo expansion in recipientExpansionInfo)
			{
				int index = _mailItem.Recipients.Items.IndexOf(expansion.Recipient);
				if (index < 0)
					continue;
				_mailItem.Recipients.Items.RemoveAt(index);
				if (expansion.Addresses.Length == 0)
				{
					expansion.Recipient.Response = expansion.SmtpResponse;
					DroppedRecipients.Add(expansion.Recipient);
				}
				foreach (RoutingAddress address in expansion.Addresses)
				{
					EnvelopeRecipient expanded = new EnvelopeRecipient(address, expansion.Recipient.OutboundDeliveryMethod);
					_mailItem.Recipients.Items.Insert(index++, expanded);
				}
			}
		}

		internal readonly List<EnvelopeRecipient> DroppedRecipients = new List<EnvelopeRecipient>();

		public void Defer(TimeSpan waitTime)
		{
			DeferredBy = waitTime;
		}
	}

	public class SubmittedMessageEventSource : QueuedMessageEventSource
	{
		internal SubmittedMessageEventSource(MailItem mailItem) : base(mailItem)
		{
		}
	}

	public class ResolvedMessageEventSource : QueuedMessageEventSource
	{
		internal ResolvedMessageEventSource(MailItem mailItem) : base(mailItem)
		{
		}
	}

	public class CategorizedMessageEventSource : QueuedMessageEventSource
	{
		internal CategorizedMessageEventSource(MailItem mailItem) : base(mailItem)
		{
		}
	}
}
