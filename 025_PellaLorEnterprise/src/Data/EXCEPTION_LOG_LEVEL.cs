namespace PellaLor.Enterprise.Data
{
}

namespace PellaLor.Enterprise.Diagnostics
{
	/// <summary>
	/// Summary for EXCEPTION_LOG_LEVEL.
	/// </summary>
	public enum EXCEPTION_LOG_LEVEL : int
	{ 
        /// <summary>
        /// These values are ordered levels, not flags, so they are compared by size: a larger value
        /// means more severe.
        /// </summary>
        Any         = 0x0,
		Verbose     = 0x1,
		Medium      = 0x2,
		Important   = 0x3,
		Fatal       = 0x4,
		// The names the scanning cores and the service give the levels.
		ERROR       = Important,
		Exception   = Important,
		LOCALFILE   = Fatal,
		// The names the Exchange connector gives the levels.
		DEBUG       = Verbose,
		PARANOID    = Verbose,
		INFO        = Verbose,
		MINOR       = Medium,
		WARNING     = Medium,
		Warning     = Medium,
		LOG_WARNING = Medium,
		ATTENTION   = Medium,
		Error       = Important,
		LOG_ERROR   = Important,
		MAJOR       = Important,
		FATAL       = Fatal,
		CRITICAL    = Fatal,
		SYSTEM_FAILURE = Fatal,
		SYSTEM_IS_UNSTABLE = Fatal,
		// The names the SQLite data provider gives the levels: faults of the system and of a user's data.
		System      = Important,
		User        = Medium,
		// The names the community and trusted-sender filters give the levels.
		MoreInfo    = Verbose,
		USAGE       = Medium,
		SQL         = Important,
		// The names the older administration site's logging page (administration-logging) gives them.
		ALL         = Any,
		VERBOSE     = Verbose,
		MEDIUM      = Medium,
		IMPORTANT   = Important,
	}
}
