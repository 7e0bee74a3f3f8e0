/*
 * Exception types for failures while registering a sink on a mailbox or opening a mail message.
 * Each constructor builds its message from the calling method's name, the mailbox as
 * username@domain and, in some overloads, a path. It then passes that text with
 * ExchangeServerBase.MODULE_GUID to MailServerException. Overloads that take innerException pass
 * the underlying cause on so it stays attached.
 */
using System;

namespace PellaLor.Enterprise.MailServer
{
	public class SinkRegistrationException : MailServerException {
		public SinkRegistrationException(string method, string mailboxUsername,
			string mailboxDomain, string message)
			: base(ExchangeServerBase.MODULE_GUID, method
				+ " raised and error on " + mailboxUsername + "@" + mailboxDomain
				+ " error: " + message)
		{}

		public SinkRegistrationException(string method, string mailboxUsername,
			string mailboxDomain, string message, Exception innerException)
			: base(ExchangeServerBase.MODULE_GUID, method
				+ " raised and error on " + mailboxUsername + "@" + mailboxDomain
				+ " error: " + message, innerException)
		{}
	}

	/// <summary>
	/// There is no message parameter, so the fixed wording and the required inner exception carry
	/// the detail.
	/// </summary>
	public class AccessDeniedSinkRegistrationException : MailServerException {
		public AccessDeniedSinkRegistrationException(string method, string mailboxUsername,
			string mailboxDomain, Exception innerException)
			: base(ExchangeServerBase.MODULE_GUID, method
				+ " caused an Access Denied error on " + mailboxUsername + "@" + mailboxDomain, innerException)
		{}
	}

	/// <summary>
	/// Four overloads cover each mix of with or without a path and with or without an inner
	/// exception. A given path is appended after a comma.
	/// </summary>
	public class InvalidMailboxPathSinkRegistrationException : MailServerException {
		public InvalidMailboxPathSinkRegistrationException(string method, string mailboxUsername,
			string mailboxDomain)
			: base(ExchangeServerBase.MODULE_GUID, method
				+ " was unable to open sink path for " + mailboxUsername + "@" + mailboxDomain)
		{}
		public InvalidMailboxPathSinkRegistrationException(string method, string mailboxUsername,
			string mailboxDomain, Exception innerException)
			: base(ExchangeServerBase.MODULE_GUID, method
				+ " was unable to open sink path for " + mailboxUsername + "@" + mailboxDomain, innerException)
		{}
		public InvalidMailboxPathSinkRegistrationException(string method, string mailboxUsername,
			string mailboxDomain, string path)
			: base(ExchangeServerBase.MODULE_GUID, method
				+ " was unable to open sink path for " + mailboxUsername + "@" + mailboxDomain
				+ ", path " + path)
		{}

		public InvalidMailboxPathSinkRegistrationException(string method, string mailboxUsername,
			string mailboxDomain, string path, Exception innerException)
			: base(ExchangeServerBase.MODULE_GUID, method
				+ " was unable to open sink path for " + mailboxUsername + "@" + mailboxDomain
				+ ", path " + path, innerException)
		{}
	}

	/// <summary>
	/// Only the message path goes into the text, and no mailbox is named.
	/// </summary>
	public class OpenMailMessageException : MailServerException {
		public OpenMailMessageException(string path, Exception innerException)
			: base(ExchangeServerBase.MODULE_GUID,
				"Failed to open mail message " + path, innerException)
		{}
	}
}
