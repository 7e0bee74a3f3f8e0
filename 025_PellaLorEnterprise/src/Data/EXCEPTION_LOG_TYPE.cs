using System;

namespace PellaLor.Enterprise.Data
{
}

namespace PellaLor.Enterprise.Diagnostics
{
	/// <summary>
	/// Summary for EXCEPTION_LOG_TYPE.
	/// </summary>
	[FlagsAttribute]
	public enum EXCEPTION_LOG_TYPE : uint
	{ 
        /// <summary>
        /// Bit 0 is not used. The values start at 2, and adAutoDelete is 1024.
        /// </summary>
        adUnspecified       = 0x0,
        adDisabled          = 0x1 << 1,
		adWebSend           = 0x1 << 2,
		adFile              = 0x1 << 3,
		adEventLog          = 0x1 << 4,
        /// <summary>
        /// Bit 10 is the same value as adAutoDelete in ACTIVITY_TYPE.
        /// </summary>
        adAutoDelete        = 0x1 << 10,
		// The names the older administration site's logging page (administration-logging) gives them.
		NONE                = adUnspecified,
		DISABLE_ALL         = adDisabled,
		LOG_TO_WEB          = adWebSend,
		LOG_TO_FILE         = adFile,
		LOG_TO_EVENTLOG     = adEventLog,
		AUTO_DELETE         = adAutoDelete
	}
}
