using System;

namespace PellaLor.Enterprise.Data
{
}

namespace PellaLor.Enterprise.Diagnostics
{
	/// <summary>
	/// Summary for ACTIVITY_TYPE.
	/// </summary>
	[FlagsAttribute]
	public enum ACTIVITY_TYPE : uint
	{ 
		/// <summary>
		/// Each value is 1 shifted left by n, for example 0x1 &lt;&lt; 3 is 8. Bit 0 (value 1) is
		/// never used, so 0 is the only value with no bits set.
		/// </summary>
		adUnspecified                   =  0x0,
		adStartup					    =  0x1 << 1,
		adShutdown					    =  0x1 << 2,
		adMessageProcessed			    =  0x1 << 3,
		adMessageBlocked				=  0x1 << 4,
		adMessageIgnored				=  0x1 << 5,
		adMessageUserUnBlocked			=  0x1 << 6,
		adMessageUserBlocked            =  0x1 << 7,
		adRescanStart					=  0x1 << 8,
		adRescanStop					=  0x1 << 9,
        /// <summary>
        /// The value is 1024 (bit 10) and matches adAutoDelete in EXCEPTION_LOG_TYPE.
        /// </summary>
        adAutoDelete                    =  0x1 << 10,
		adDisabled						=  0x1 << 11,
		adNotificationEmail             =  0x1 << 12,
		adMessageDeleted				=  0x1 << 13,
		adMessageUserConfiguration      =  0x1 << 14,
		// The names the activity log gives the settings it reads: no activity, the start, the daily
		// deletion of old log files, and the bit that switches the file log off.
		adLogNone                       =  adUnspecified,
		adLogStartup                    =  adStartup,
		adLogAutoDelete                 =  adAutoDelete,
		adLogProducts                   =  adDisabled,
		// The web service activities the runtime log keeps; no class of the line logs them.
		AT_WEBSERVICE_CLIENT            =  0x1 << 15,
		AT_OUTSIDE_WEBSERVICE_CLIENTPROXY = 0x1 << 16,
		AT_WEBSERVICE_SERVER            =  0x1 << 17,
		AT_BACKUPSERVER                 =  0x1 << 18,
    }
}
