using System;

namespace PellaLor.Enterprise.UserDirectory
{
	/// <summary>
	/// Defines the bitmap values for defining type of user.
	/// </summary>
	[FlagsAttribute]
	public enum MAILBOX_TYPE : short
	{ 
		/// <summary>
		/// adExchange is 0, so HasFlag on it is always true. Compare with == instead.
		/// </summary>
		adExchange						= 0x0,
		adPOP3							= 0x1,
		adIMAP							= 0x1 << 1,
		/// <summary>
		/// 0x3 is adPOP3 | adIMAP, so a mobile device mailbox also passes HasFlag for POP3 and
		/// IMAP.
		/// </summary>
		adMobileDevice					= 0x3
	}
}
