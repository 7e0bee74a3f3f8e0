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
		// The names the activity log (051) gives the settings it reads: no activity, the start, the daily
		// deletion of old log files, and the bit that switches the file log off.
		adLogNone                       =  adUnspecified,
		adLogStartup                    =  adStartup,
		adLogAutoDelete                 =  adAutoDelete,
		adLogProducts                   =  adDisabled,
		// The web service activities the runtime log (051) keeps; no class of the line logs them.
		AT_WEBSERVICE_CLIENT            =  0x1 << 15,
		AT_OUTSIDE_WEBSERVICE_CLIENTPROXY = 0x1 << 16,
		AT_WEBSERVICE_SERVER            =  0x1 << 17,
		AT_BACKUPSERVER                 =  0x1 << 18,
		// The names the Exchange connector (027) gives the activities: its general, COM, Exchange, server,
		// integration and removal entries are unspecified ones, its mail entries processed messages.
		NONE                            =  adUnspecified,
		ActivityGeneral                 =  adUnspecified,
		COM                             =  adUnspecified,
		EXCHANGE                        =  adUnspecified,
		SERVER                          =  adUnspecified,
		Integration                     =  adUnspecified,
		Removal                         =  adUnspecified,
		ActivityMail                    =  adMessageProcessed,
		MESSAGE_PROCESSING              =  adMessageProcessed,
		PERFORM_RESCAN                  =  adRescanStart,
		FINISH_RESCAN                   =  adRescanStop,
		UPDATE_CONFIG                   =  adMessageUserConfiguration,
		// The names the SQLite data provider (049) gives the archiving of statistics.
		Statistics                      =  adUnspecified,
		StatisticsComplete              =  adUnspecified,
		// The name the service (037) gives the failure of its start.
		SYSTEMERROR                     =  adUnspecified,
		// The names the community (021) and trusted sender (033) filters give a user's blocking and unblocking.
		UserBlocksMessage               =  adMessageUserBlocked,
		BLOCK_MESSAGES                  =  adMessageUserBlocked,
		UserNotifySpam                  =  adMessageUserUnBlocked,
		UNBLOCK_MESSAGES                =  adMessageUserUnBlocked,
		// The name the antivirus filter (020) gives a failure of its engine.
		MANAGEMENT                      =  adUnspecified,
		// The names the older administration site's logging page (045 administration-logging) gives the activities
		// it lets the administrator log.
		DISABLE_ALL                     =  adDisabled,
		MESSAGE_BLOCKED                 =  adMessageBlocked,
		MESSAGE_IGNORED                 =  adMessageIgnored,
		MESSAGE_PROCESSED               =  adMessageProcessed,
		RESCAN_STATED                   =  adRescanStart,
		RESCAN_COMPLETED                =  adRescanStop,
		SYSTEM_SHUTDOWN                 =  adShutdown,
		SYSTEM_STARTUP                  =  adStartup,
		AUTO_DELETE                     =  adAutoDelete,
		EMAIL_SENT                      =  adNotificationEmail,
    }
}
