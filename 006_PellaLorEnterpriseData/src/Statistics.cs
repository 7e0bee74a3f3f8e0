/*
 * Records mail-filtering statistics and serves statistic reports through static methods. The
 * update methods forward each call to one shared private instance and pick the STATISTICS_TYPE
 * counter to raise. The read and clear methods go straight to IDataManager.Current and use no
 * instance state. The class also identifies itself as a module through fixed name, description and
 * GUID values.
 */
using System;
using System.Collections;
using System.Timers;

namespace PellaLor.Enterprise.Data
{
	#region Global statistics class

    public sealed partial class Statistics : IModule, IDisposable
	{
		#region Private members

		/// Singleton instance
		private static Statistics sInstance = new Statistics();

		private Timer _timer = null;

		/// <summary>
		/// These delegate signatures match the argument lists of the three increment calls made by
		/// the public update methods below, one per kind of update.
		/// </summary>
		private delegate void IncrementCounterDelegate(STATISTICS_TYPE pCount, string pUniqueUserId, string pSenderSMTPAddress, string pFilterGuid, int userGroupID);
		private delegate void IncrementCountersDelegate(string pUniqueUserId, string pSenderSMTPAddress, long mailSizeInBytes, ArrayList filterResults, int userGroupID);
		private delegate void IncrementScannedMailSizeDelegate(long sizeInBytes);

		#endregion Private members

		#region Constructor

		/// <summary>
		/// Private so that sInstance, created once when the type is initialized, stays the only
		/// instance the static update methods work through.
		/// </summary>
		private Statistics()
		{
		}

		#endregion Constructor

		#region Public interface

		public static void UpdateScannedMailSize(long sizeInBytes)
		{
			sInstance.IncrementScannedMailSize(sizeInBytes);
		}

		public static void UpdateStatistics(string pUniqueUserId, string pSenderSMTPAddress, long mailSizeInBytes, ArrayList filterResults, int userGroupID)
		{
			// Every argument, including the filterResults list and userGroupID, is passed to the
			// instance unchanged.
			sInstance.IncrementCounters(pUniqueUserId, pSenderSMTPAddress, mailSizeInBytes, filterResults, userGroupID);
		}

		/// <summary>
		/// UpdateBlocked, UpdateUserBlocked and UpdateUserUnBlocked take the same arguments and
		/// differ only in the STATISTICS_TYPE value they pass along.
		/// </summary>
		public static void UpdateBlocked(string pUniqueUserId, string pSenderSMTPAddress, string pFilterGUID, int userGroupID)
		{
			sInstance.IncrementCounter(STATISTICS_TYPE.STATINF_BLOCKED, pUniqueUserId, pSenderSMTPAddress, pFilterGUID, userGroupID);
		}

		public static void UpdateUserBlocked(string pUniqueUserId, string pSenderSMTPAddress, string pFilterGUID, int userGroupID)
		{
			sInstance.IncrementCounter(STATISTICS_TYPE.STATINF_BL, pUniqueUserId, pSenderSMTPAddress, pFilterGUID, userGroupID);
		}

		public static void UpdateUserUnBlocked(string pUniqueUserId, string pSenderSMTPAddress, string pFilterGUID, int userGroupID)
		{
			sInstance.IncrementCounter(STATISTICS_TYPE.STATINF_WL, pUniqueUserId, pSenderSMTPAddress, pFilterGUID, userGroupID);
		}

		public static PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, int userGroupID)
		{
			return IDataManager.Current.GetPeriodStatistics(pStartDate, pEndDate, userGroupID);
		}

		/// <summary>
		/// Same as the overload above, except that the useCachedValues flag is also handed to the
		/// data manager unchanged.
		/// </summary>
		public static PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, bool useCachedValues, int userGroupID)
		{
			return IDataManager.Current.GetPeriodStatistics(pStartDate, pEndDate, useCachedValues, userGroupID);
		}

		public static PeriodicalStatisticsEx GetPeriodUserStatistics(string pUniqueUserId, DateTime pStartDate, DateTime pEndDate, int userGroupID)
		{
			return IDataManager.Current.GetPeriodUserStatistics(pUniqueUserId, pStartDate, pEndDate, userGroupID);
		}

		public static TopListsEx GetPeriodTopStatistics(DateTime pStartDate, DateTime pEndDate, int count, int userGroupID)
		{
			return IDataManager.Current.GetPeriodTopStatistics(pStartDate, pEndDate, count, userGroupID);
		}

		public static void ClearGlobalStatistics(int userGroupID)
		{
			// Clearing goes only through the data manager for the given userGroupID, and the
			// singleton's state is not touched.
			IDataManager.Current.ClearGlobalStatistics(userGroupID);
		}

		#endregion Public interface

		#region IModule Members

		public string ModuleFullName
		{
			get { return "PellaLor Enterprise Statistics"; }
		}

		public string ModuleShortName
		{
			get { return "SFESt"; }
		}

		public Guid ModuleGUID
		{
			// A new Guid is parsed from the same constant on every get, so callers always receive
			// equal values.
			get { return new Guid("{6C801052-C91E-4a1c-A421-39F7BEF3C933}"); }
		}

		public string ModuleDescription
		{
			get { return "Statistics module"; }
		}

		#endregion IModule Members

		#region IDisposable Members

		public void Dispose()
		{

		}

		#endregion
	}

	#endregion Global statistics class

}
