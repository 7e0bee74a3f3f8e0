/*
 * Holds the per-message report data for extended SMTP filtering. This covers the mail content,
 * either a replacement mail set on this object or the transaction's own mail, plus a report state
 * and four address lists created on first access. Recipient totals are derived from the
 * transaction's recipients and two of those lists. Dispose releases only the replacement mail,
 * which this object owns.
 */
using System.Collections.Generic;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Core.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Diagnostics;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.MailGateway.Processing.Transaction;
using PellaLor.MailGateway.UserDirectory;

namespace PellaLor.MailGateway.Algorithms.ExtendedSMTPFiltering
{
	/// <summary>
	/// Summary description for MailGatewayReportEmailData.
	/// </summary>
	public sealed class MailGatewayReportEmailData
		: ExDisposable, IEventSinkExtendedSMTPFilteringReportEmailData<ICoreMail>
	{
		/// <summary>
		/// This is the replacement mail. It is disposed when overwritten through either setter, and
		/// on Dispose.
		/// </summary>
		private ICoreMail _inboundMail = null;
		private Pair<int, int> _recipientCountPair = null;
		/// <summary>
		/// Only the internal constructor sets this; the public constructor leaves it null.
		/// </summary>
		private readonly InboundTransactionData _transaction = null;
		private ExtendedSMTPFilteringStateEnum _reportState;
		private List<string> _honeypotOriginalRecipientAddresses = null;
		private List<string> _greylistingOriginalRecipientAddresses = null;
		private List<string> _guardAgainstDictionaryAttacksOriginalRecipientAddresses = null;
		private List<string> _suppressNDREmailAddresses = null;

		public MailGatewayReportEmailData()
		{
		}

		internal MailGatewayReportEmailData(InboundTransactionData transaction)
		{
			_transaction = transaction;
		}

		#region IEventSinkExtendedSMTPFilteringReportEmailData<ICoreMail> Members

		public ICoreMail MailData
		{
			get
			{
				// The replacement mail is preferred, and the transaction's mail is used only while
				// no replacement has been set.
				var coreMail = _inboundMail;
				if (coreMail == null)
					coreMail = _transaction.Mail;
				return coreMail;
			}
			set
			{
				// The old replacement is disposed before being overwritten. Assigning null makes
				// the getter fall back to the transaction's mail.
				if (_inboundMail != null)
					_inboundMail.Dispose();
				_inboundMail = value;
			}
		}

		public int MailDataLength
		{
			// Always reads the transaction mail's length, cast to int, even when a replacement
			// mail is set.
			get { return (int)_transaction.Mail.Length; }
		}

		public byte[] MailDataAsBytes
		{
			get { return ((_inboundMail == null) ? _transaction.Mail.GetMailBytes() : _inboundMail.GetMailBytes()); }
			set
			{
				if (_inboundMail != null)
					_inboundMail.Dispose();
				// The bytes are wrapped in a new CoreMail, which this object then owns and
				// disposes.
				_inboundMail = new CoreMail(value);
			}
		}

		public ExtendedSMTPFilteringStateEnum ReportState
		{
			get { return _reportState; }
			set { _reportState = value; }
		}

		#region IExtendedSMTPFilteringReportEmailData Members

		public int GuardAgainstDictionaryAttacksOriginalRecipientAddressesCount
		{
			get
			{
				// Returns 0 without creating the list; only the list getter below creates it.
				if (_guardAgainstDictionaryAttacksOriginalRecipientAddresses != null)
					return _guardAgainstDictionaryAttacksOriginalRecipientAddresses.Count;
				else
					return 0;
			}
		}

		public List<string> GuardAgainstDictionaryAttacksOriginalRecipientAddresses
		{
			get
			{
				// Created on first access, so callers can add to the returned list directly and
				// the additions stay on this object.
				if (_guardAgainstDictionaryAttacksOriginalRecipientAddresses == null)
					_guardAgainstDictionaryAttacksOriginalRecipientAddresses = new List<string>();
				return _guardAgainstDictionaryAttacksOriginalRecipientAddresses;
			}
		}

		public int GreylistingOriginalRecipientAddressesCount
		{
			get
			{
				if (_greylistingOriginalRecipientAddresses != null)
					return _greylistingOriginalRecipientAddresses.Count;
				else
					return 0;
			}
		}

		public List<string> GreylistingOriginalRecipientAddresses
		{
			get
			{
				if (_greylistingOriginalRecipientAddresses == null)
					_greylistingOriginalRecipientAddresses = new List<string>();
				return _greylistingOriginalRecipientAddresses;
			}
		}

		public int HoneypotOriginalRecipientAddressesCount
		{
			get
			{
				if (_honeypotOriginalRecipientAddresses != null)
					return _honeypotOriginalRecipientAddresses.Count;
				else
					return 0;
			}
		}

		public List<string> HoneypotOriginalRecipientAddresses
		{
			get
			{
				if (_honeypotOriginalRecipientAddresses == null)
					_honeypotOriginalRecipientAddresses = new List<string>();
				return _honeypotOriginalRecipientAddresses;
			}
		}

		public int SuppressNDREmailAddressesCount
		{
			get
			{
				if (_suppressNDREmailAddresses != null)
					return _suppressNDREmailAddresses.Count;
				else
					return 0;
			}
		}

		public List<string> SuppressNDREmailAddresses
		{
			get
			{
				if (_suppressNDREmailAddresses == null)
					_suppressNDREmailAddresses = new List<string>();
				return _suppressNDREmailAddresses;
			}
		}

		public int TotalRecipientCount
		{
			// For example, 3 transaction recipients, 2 greylisted and 1 honeypot address give a
			// total of 6. The dictionary-attack and NDR-suppression lists are not counted, and
			// without a transaction the first term is 0.
			get { return (_transaction != null ? _transaction.Recipients.Count : 0) + GreylistingOriginalRecipientAddressesCount + HoneypotOriginalRecipientAddressesCount; }
			// Ignores the assigned value, because the total is always recomputed.
			set { } // NOP!
		}

		public int UnknownRecipientCount
		{
			// With the same example, 2 greylisted plus 1 honeypot address gives 3.
			get { return GreylistingOriginalRecipientAddressesCount + HoneypotOriginalRecipientAddressesCount; }
			set { } // NOP!
		}

		#endregion IExtendedSMTPFilteringReportEmailData Members

		#endregion IEventSinkExtendedSMTPFilteringReportEmailData<ICoreMail> Members

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Only the replacement mail is disposed; the transaction's mail is left alone.
				if (_inboundMail != null)
				{
					_inboundMail.Dispose();
					_inboundMail = null;
				}
			}
		}
	}
}
