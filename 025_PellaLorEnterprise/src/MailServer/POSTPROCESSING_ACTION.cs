using System;

namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Defines the bitmap values for post processing action.
	/// </summary>
	[Flags]
	public enum POSTPROCESSING_ACTION : uint
	{ 
		adUndefined                 = 0x0,
		/// <summary>
		/// Bit 0 is not used, so the actions start at 2, and adMarkAsRead is bit 10 (1024).
		/// </summary>
		adDelete                    = 0x1 << 1,
		adMoveToSPAMfolder          = 0x1 << 2,
		adMoveToAdminFolder         = 0x1 << 3,
		adMoveToJunkMail            = 0x1 << 4,
		adMoveToDedicatedMailbox    = 0x1 << 5,
		adPrefixSubject             = 0x1 << 6,
		/// <summary>
		/// adMarkAsRead can be combined with one of the move or delete actions.
		/// </summary>
		adMarkAsRead                = 0x1 << 10
	}
}
