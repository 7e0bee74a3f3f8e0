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
		/// The call returns once the host has sent the email.
		/// </summary>
		Synchronous = 0x20,

		/// <summary>
		/// The email is handed to the host, which sends it in the background.
		/// </summary>
		Asynchronous = 0x40,

		/// <summary>
		/// Asynchronous sending whose failures the host logs instead of throwing them back.
		/// </summary>
		AsyncExceptionLogging = Asynchronous | 0x80,

		/// <summary>
		/// The email is sent by the host's active delivery (the outbound queue), with retries.
		/// </summary>
		Active = EnqueueForDeliveryWithoutScan
	}
}
