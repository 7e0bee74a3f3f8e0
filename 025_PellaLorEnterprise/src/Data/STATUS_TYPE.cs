using System;

namespace PellaLor.Enterprise.Data
{
}

namespace PellaLor.Enterprise.Diagnostics
{
	/// <summary>
	/// Summary for STATUS_TYPE.
	/// </summary>
	[FlagsAttribute]
	public enum STATUS_TYPE : uint
	{ 
		/// <summary>
		/// adOK is 0, so testing it with HasFlag is always true. Compare with == instead.
		/// </summary>
		adOK							=  0x0,
		adWarning						=  0x1 << 1,
		adError							=  0x1 << 2,
		adInformation					=  0x1 << 3,
		/// <summary>
		/// adUnspecified is 1024, not 0, so a status value of 0 means adOK.
		/// </summary>
		adUnspecified                   =  0x1 << 10,
		// The name the activity log gives every status together (what it logs by default).
		adStatusAll                     =  adOK | adWarning | adError | adInformation | adUnspecified,
    }
}
