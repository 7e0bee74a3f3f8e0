/*
 * Flag bits for notification kinds, each with its own bit, so they combine, e.g. STATISTIC_DAILY |
 * UPDATE_AVAILABLE = 1 | 8 = 9.
 */
using System;

namespace PellaLor.Enterprise.Notification
{
	/// <summary>
	/// Summary for NOTIFICATION_TYPE.
	/// </summary>
	[FlagsAttribute]
	public enum NOTIFICATION_TYPE : ushort
	{ 
		NONE                    = 0x0,
		STATISTIC_DAILY         = 0x1,
		STATISTIC_WEEKLY        = 0x1 << 1,
		STATISTIC_MONTHLY       = 0x1 << 2,
		UPDATE_AVAILABLE        = 0x1 << 3,
		UPDATE_INITIATED_AUTO   = 0x1 << 4,
		EXCEPTION_NOTIFICATION  = 0x1 << 5,
        NEWS_NOTIFICATION       = 0x1 << 6
    }
}
