using System;

namespace PellaLor.Enterprise.Data
{

	/// <summary>
	/// Used to define types of statistics data that can be incremented.
	/// </summary>
	[Flags()]
	public enum STATISTICS_TYPE : ushort
	{
		/// <summary>
		/// Bits start at 2 (1 &lt;&lt; 1), so processed plus blocked combines to 2 + 8 = 10.
		/// </summary>
		adProcessed = 1 << 1,
		adIgnored = 1 << 2,		
		adBlocked = 1 << 3,
		adUserBlocked = 1 << 4,
		adUserUnBlocked = 1 << 5,
		// The names the data providers give the counters: SQL Server's and SQLite's.
		PROCESSED_MSGS = adProcessed,
		BLOCKED_MSGS = adBlocked,
		IGNORED_MSGS = adIgnored,
		USER_BLOCKED = adUserBlocked,
		USER_UNBLOCKED = adUserUnBlocked,
		InformUserOfPossibleSPAM = adProcessed,
		MoveToSpamFolder = adBlocked,
		MoveGalrotroSMSToinform = adIgnored,
		RemovedFromSpamFolderByUser = adUserBlocked,
		MoveToInboxByUser = adUserUnBlocked
	};
}
