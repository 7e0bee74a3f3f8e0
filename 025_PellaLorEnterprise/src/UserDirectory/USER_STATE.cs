using System;

namespace PellaLor.Enterprise.UserDirectory
{
	/// <summary>
	/// Defines the bitmap values for defining the state of the users.
	/// </summary>
	[FlagsAttribute]
	public enum USER_STATE : ushort
	{ 
		/// <summary>
		/// adFilterDisabled is 0, so it means no bits are set, and HasFlag on it is always true.
		/// </summary>
		adFilterDisabled                = 0x0,
		/// <summary>
		/// Bit 0 is not used, so the states start at 2.
		/// </summary>
		adToolbarEnabled                = 0x1 << 1,
		adFilterEnabled                 = 0x1 << 2,
		adAntivirusEnabled              = 0x1 << 3
	}
}
