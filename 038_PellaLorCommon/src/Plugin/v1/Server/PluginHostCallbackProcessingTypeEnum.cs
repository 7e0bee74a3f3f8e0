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
		/// The email comes from a plug-in service (such as the POP3 connector, which delivers
		/// collected mails) and is enqueued for local delivery with scan, at high priority
		/// </summary>
		PluginServiceHigh = 0x20
	}
}
