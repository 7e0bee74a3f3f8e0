/*
 * Gives the application static entry points for mail statistics. Update calls go to a single
 * private instance. That instance binds the matching IDataManager.Current method to a delegate and
 * passes it, with its arguments, to AsyncHelper.FireAndForget, so the caller receives no result.
 * Read and clear calls go straight to IDataManager.Current and return its answer synchronously.
 * The class also supplies the fixed name, short name, GUID and description that IModule requires.
 */
using System;
using System.Collections;
using System.Timers;
using Microsoft.Win32;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Tools;


namespace PellaLor.Enterprise.Data
{
    #region Statistics

    /// <summary>
    /// Handles all statistics connected functions inside the application domain.
    /// To update centralized statistics use IDataManager instead.
    /// </summary>
    public sealed class Statistics : IModule, IDisposable
    {
        private System.Timers.Timer _timer;

        /// <summary>
        /// Created when the type is initialised; because the constructor is private, this is the
        /// only instance, and every static update method routes through it.
        /// </summary>
        private static Statistics sInstance = new Statistics();
        
        #region Update statistics

        /// <summary>
        /// Updates the scanned mail size statistics.
        /// </summary>
        /// <param name="sizeInBytes">Size of the scanned mail in bytes.</param>
        public static void UpdateScannedMailSize(long sizeInBytes)
        {
            // Adds only to the scanned-size total; no per-user or per-filter counter is touched.
            sInstance.IncrementScannedMailSize(sizeInBytes);
        }

        /// <summary>
        /// Updates the global statitics.
        /// </summary>
        /// <param name="pUniqueUserId">User ID</param>
        /// <param name="pSenderSMTPAddress">Sender's SMTP email address.</param>
        /// <param name="mailSizeInBytes">Size of this e-mail in bytes.</param>
        /// <param name="filterResults">Filter Results Arraylist</param>
        public static void UpdateStatistics(string pUniqueUserId, string pSenderSMTPAddress, long mailSizeInBytes, ArrayList filterResults, int userGroupID)
        {
            // One call carries the mail size and all filter results for a message, instead of one
            // call per counter.
            sInstance.IncrementCounters(pUniqueUserId, pSenderSMTPAddress, mailSizeInBytes, filterResults, userGroupID);
        }

        /// <summary>
        /// Updates the blocked count.
        /// </summary>
        /// <param name="pUniqueUserId">User ID</param>
        /// <param name="pSenderSMTPAddress">Sender's SMTP email address.</param>
        /// <param name="pFilterGUID">The filt er GUID.</param>
        public static void UpdateBlocked(string pUniqueUserId, string pSenderSMTPAddress, string pFilterGUID, int userGroupID)
        {
            // The three single-counter update methods differ only in the STATISTICS_TYPE value
            // they pass.
            sInstance.IncrementCounter(STATISTICS_TYPE.adBlocked, pUniqueUserId, pSenderSMTPAddress, pFilterGUID, userGroupID);
        }

        /// <summary>
        /// Updates the user blocked count.
        /// </summary>
        /// <param name="pUniqueUserId">User ID</param>
        /// <param name="pSenderSMTPAddress">Sender's SMTP email address.</param>
        /// <param name="pFilterGUID">The filt er GUID.</param>
        public static void UpdateUserBlocked(string pUniqueUserId, string pSenderSMTPAddress, string pFilterGUID, int userGroupID)
        {
            sInstance.IncrementCounter(STATISTICS_TYPE.adUserBlocked, pUniqueUserId, pSenderSMTPAddress, pFilterGUID, userGroupID);
        }

        /// <summary>
        /// Updates the user unblocked count.
        /// </summary>
        /// <param name="pUniqueUserId">User ID</param>
        /// <param name="pSenderSMTPAddress">Sender's SMTP email address.</param>
        /// <param name="pFilterGUID">The filt er GUID.</param>
        public static void UpdateUserUnBlocked(string pUniqueUserId, string pSenderSMTPAddress, string pFilterGUID, int userGroupID)
        {
            sInstance.IncrementCounter(STATISTICS_TYPE.adUserUnBlocked, pUniqueUserId, pSenderSMTPAddress, pFilterGUID, userGroupID);
        }
        #endregion

        #region Get statistics
        /// <summary>
        /// Gets the periodical statistics for all users.
        /// </summary>
        /// <param name="pStartDate">Start date.</param>
        /// <param name="pEndDate">End date.</param>
        /// <returns>List containing the statistics.</returns>
        public static PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, int userGroupID)
        {
            // Runs on the caller's thread and returns the data manager's result unchanged.
            return IDataManager.Current.GetPeriodStatistics(pStartDate, pEndDate, userGroupID);
        }

        /// <summary>
        /// Gets the periodical statistics for all users.
        /// </summary>
        /// <param name="pStartDate">Start date.</param>
        /// <param name="pEndDate">End date.</param>
        /// <param name="useCachedValues">whether to use cached values.</param>
        /// <returns>List containing the statistics.</returns>
        public static PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, bool useCachedValues, int userGroupID)
        {
            // Same query, with the caller choosing whether cached values may be used; the other
            // overload leaves that choice to the data manager.
            return IDataManager.Current.GetPeriodStatistics(pStartDate, pEndDate, useCachedValues, userGroupID);
        }

        /// <summary>
        /// Gets statistics for a single user.
        /// </summary>
        /// <param name="pUniqueUserId">User ID</param>
        /// <param name="pStartDate">Start date.</param>
        /// <param name="pEndDate">End date.</param>
        /// <returns>List containing the statistics.</returns>
        public static PeriodicalStatisticsEx GetPeriodUserStatistics(string pUniqueUserId, DateTime pStartDate, DateTime pEndDate, int userGroupID)
        {
            // Narrows the period query to a single user ID within the group.
            return IDataManager.Current.GetPeriodUserStatistics(pUniqueUserId, pStartDate, pEndDate, userGroupID);
        }

        /// <summary>
        /// Gets the period top statistics.
        /// </summary>
        /// <param name="pStartDate">Start date.</param>
        /// <param name="pEndDate">End date.</param>
        /// <param name="count">The max count of data to return.</param>
        /// <returns>List containing the top values.</returns>
        public static TopListsEx GetPeriodTopStatistics(DateTime pStartDate, DateTime pEndDate, int count, int userGroupID)
        {
            // count caps how many entries the returned top lists hold.
            return IDataManager.Current.GetPeriodTopStatistics(pStartDate, pEndDate, count, userGroupID);
        }
        #endregion

        public static void ClearGlobalStatistics(int userGroupID)
        {
            // Synchronous like the getters; what gets cleared for the group is decided by the data
            // manager.
            IDataManager.Current.ClearGlobalStatistics(userGroupID);
        }


        /// <summary>
        /// Private, so the only instance is sInstance.
        /// </summary>
        private Statistics()
        {
        }


        #region Delegation functions
        /// <summary>
        /// Each delegate type mirrors one data-manager method signature; two of them target
        /// IncrementStatistics, and the parameter list selects which overload is bound.
        /// </summary>
        delegate void IncrementCounterDelegate(STATISTICS_TYPE pCount, string pUniqueUserId, string pSenderSMTPAddress, string pFilterGuid, int userGroupID);
        delegate void IncrementCountersDelegate(string pUniqueUserId, string pSenderSMTPAddress, long mailSizeInBytes, ArrayList filterResults, int userGroupID);
        delegate void IncrementScannedMailSizeDelegate(long sizeInBytes);

        internal void IncrementCounter(STATISTICS_TYPE pCounter, string pUniqueUserId, string pSenderSMTPAddress, string pFilterGUID, int userGroupID)
        {
            // IDataManager.Current is read now, on the caller's thread, so the call binds to
            // whichever manager is current at this moment; if it is null, creating the delegate
            // throws here rather than later.
            IncrementCounterDelegate dlgt = new IncrementCounterDelegate(IDataManager.Current.IncrementStatistics);
            // Nothing is returned, so no outcome of the data-manager call is reported back to the
            // caller.
            AsyncHelper.FireAndForget(dlgt, pCounter, pUniqueUserId, pSenderSMTPAddress, pFilterGUID, userGroupID);
        }

        internal void IncrementScannedMailSize(long sizeInBytes)
        {
            // Same binding pattern as IncrementCounter, with the size as the only argument.
            IncrementScannedMailSizeDelegate dlgt = new IncrementScannedMailSizeDelegate(IDataManager.Current.IncrementScannedMailSize);
            AsyncHelper.FireAndForget(dlgt, sizeInBytes);
        }

        internal void IncrementCounters(string pUniqueUserId, string pSenderSMTPAddress, long mailSizeInBytes, ArrayList filterResults, int userGroupID)
        {
            // The IncrementCountersDelegate signature selects the IncrementStatistics overload
            // that takes the mail size and filter results.
            IncrementCountersDelegate dlgt = new IncrementCountersDelegate(IDataManager.Current.IncrementStatistics);
            AsyncHelper.FireAndForget(dlgt, pUniqueUserId, pSenderSMTPAddress, mailSizeInBytes, filterResults, userGroupID);
        }
        #endregion

        #region IModule Members

        /// <summary>
        /// Gets the full name of the module.
        /// </summary>
        /// <value>The full name of the module.</value>
        public string ModuleFullName
        {
            get
            {
                // Constant display name; no state is involved.
                return "PellaLor Enterprise Statistics";
            }
        }

        /// <summary>
        /// Gets the short name of the module.
        /// </summary>
        /// <value>The short name of the module.</value>
        public string ModuleShortName
        {
            get
            {
                // Fixed value, returned unchanged.
                return "SFESt";
            }
        }

        /// <summary>
        /// Gets the GUID of the module.
        /// </summary>
        /// <value>The GUID of the module.</value>
        public Guid ModuleGUID
        {
            get
            {
                // Parsed on every call but always the same value, so the module identity stays
                // constant.
                return new Guid("{6C801052-C91E-4a1c-A421-39F7BEF3C933}");
            }
        }

        /// <summary>
        /// Gets the description of the module.
        /// </summary>
        /// <value>The description of the module.</value>
        public string ModuleDescription
        {
            get
            {
                // Constant text; no state is involved.
                return "Statistics module";
            }
        }


        /// <summary>
        /// Dispose is not used; there is nothing to clean up.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

    }
    #endregion
}
