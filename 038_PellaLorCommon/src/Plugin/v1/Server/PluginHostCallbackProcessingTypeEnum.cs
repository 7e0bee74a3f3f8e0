using System;

namespace PellaLor.Common.Plugin.v1.Server
{
	/// <summary>
	/// Local host delivery/enqueue options
	/// </summary>
	[Flags]
	public enum PluginHostCallbackProcessingTypeEnum : byte
	{
		/// <summary>
		/// Current email will be enqueued for local system delivery.
		/// Email data will be submitted to Solution antispam and antivirus 
		/// scans before local host delivery.
		/// </summary>
		EnqueueForDeliveryWithScan = 0x01,
		
		/// <summary>
		/// Current email will be enqueued for local system delivery.
		/// Email data will be <b>NOT</b> submitted to Solution antispam and
		/// antivirus scans.
		/// </summary>
		EnqueueForDeliveryWithoutScan = 0x02,

		/// <summary>
		/// The email will be sent with local host delivery immediately
		/// </summary>
		DirectDelivery = 0x04,

		/// <summary>
		/// No retry will be attempted if delivery fails
		/// </summary>
		NoRetryOnFailure = 0x08,

		/// <summary>
		/// Failed delivery will not triger non delivery report with Solution
		/// </summary>
		SuppressNDRIfFailed = 0x10,

		/// <summary>
		/// Outbound delivery: route the recipient domains by DNS (MX) auto discovery.
		/// </summary>
		ForceDpsAutoDiscovery = 0x20,

		/// <summary>
		/// Outbound delivery: do not route by DNS auto discovery, even if it was asked for.
		/// </summary>
		DoNotAttemptAsMailExchanger = 0x40,

		/// <summary>
		/// Outbound delivery: route by the DNS auto discovery of the representative domain.
		/// </summary>
		OnlyAttemptAsMailExchanger = 0x80,

		// The same options under the names their callers use. Inbound: the mail enters the
		// solution as received mail and is scanned; Outbound: the mail is queued for delivery out
		// without a scan. Mails that plug-ins and services send themselves (notifications,
		// forwards, reports) go out; mails a connector fetches for a mailbox come in.
		Inbound = EnqueueForDeliveryWithScan,
		ProcessIncomingMail = Inbound,
		PluginServiceHigh = Inbound,
		Outbound = EnqueueForDeliveryWithoutScan,
		ProcessOutgoingMail = Outbound,
		SendMail = Outbound,
		Asynchronous = Outbound,
		Async = Outbound,
		AsyncExceptionLogging = Outbound,
		Active = Outbound,
		None = Outbound,
		Queued = Outbound,
		SupportForm = Outbound,
		SupportContact = Outbound,
		TestUserReport = Outbound,
		AdministrationSendUserTestEmail = Outbound,
		SendPermanentNDRTransaction = Outbound | NoRetryOnFailure | SuppressNDRIfFailed,
		Synchronous = Outbound | DirectDelivery,
		Direct = Outbound | DirectDelivery,
		UseDnsForRouting = ForceDpsAutoDiscovery,
		// The names of the SMTP edition's plug-in host, which reads neither mail-exchanger bit: the mails of plug-ins that go out (User, BeginSendMail), a mail that skips the SPF check, a mail that takes the outbound header changes
		User = Outbound,
		BeginSendMail = Outbound,
		DisableSpfVerification = DoNotAttemptAsMailExchanger,
		ApplyHeaderModifications = OnlyAttemptAsMailExchanger,
		// and the mail its administration sends to the vendor's support: a plug-in's mail that goes out
		Unhandled = Outbound,
		// and the mails of its notification manager, queued for delivery as the older enterprise notification manager's
		AsyncInFilter = Outbound
	}
}
