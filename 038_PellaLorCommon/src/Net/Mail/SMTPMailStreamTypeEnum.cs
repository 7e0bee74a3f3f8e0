using System;

namespace PellaLor.Common.Net.Mail
{
	/// <summary>
	/// Type of mailstream
	/// </summary>
	public enum SMTPMailStreamTypeEnum : byte
	{
		/// <summary>
		/// Inbound email
		/// </summary>
		Inbound = 0,
		/// <summary>
		/// Outbound email
		/// </summary>
		Outbound = 1
	}
}
