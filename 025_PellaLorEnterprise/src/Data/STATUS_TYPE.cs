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
		// The name the activity log (051) gives every status together (what it logs by default).
		adStatusAll                     =  adOK | adWarning | adError | adInformation | adUnspecified,
		// The names the Exchange connector (027) gives the statuses.
		Success                         =  adOK,
		STATUS_OK                       =  adOK,
		STATUS_WARNING                  =  adWarning,
		Error                           =  adError,
		STATUS_FAILED                   =  adError,
		Information                     =  adInformation,
		INFO                            =  adInformation,
		DetailInformation               =  adInformation,
		STATUS_ACTIVITY                 =  adInformation,
		SERVER_STATE_CHANGED            =  adInformation,
		// The name the SQLite data provider (049) gives it.
		Ok                              =  adOK,
		// The name the service (037) gives the failure of its start.
		CRITICAL                        =  adError,
		// The name the trusted sender filter (033) gives it.
		ERROR                           =  adError,
		FAILURE                         =  adError,
    }
}
