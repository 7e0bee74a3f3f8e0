using System;

namespace PellaLor.Enterprise.UserDirectory
{
	/// <summary>
	/// Summary for GROUP_STATE.
	/// </summary>
	[FlagsAttribute]
	public enum GROUP_STATE : ushort
	{ 
        /// <summary>
        /// Disabled is 0, so HasFlag on it is always true. Test it with == instead.
        /// </summary>
        adAdministrationDisabled        = 0x0,
        adAdministrationEnabled         = 0x1
	}
}
