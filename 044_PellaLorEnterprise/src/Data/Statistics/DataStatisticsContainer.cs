using System;

namespace PellaLor.Enterprise.Data.Statistics
{
    /// <summary>
    /// Data container for the cached database statistics
    /// </summary>
    public sealed class DataStatisticsContainer
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataStatisticsContainer"/> class.
        /// </summary>
        public DataStatisticsContainer()
        {
        }

        #endregion

        #region Variables

        /// <summary>
        /// The global statistics cache.
        /// </summary>
        public PeriodStatisticsList GlobalStatisticsCache;
        /// <summary>
        /// The user global statistics
        /// </summary>
        public PeriodStatisticsList UserGlobalStatisticsCache;
        /// <summary>
        /// THe timestamp of the creation timestamp of the cached data.
        /// </summary>
        public DateTime Timestamp = DateTime.MinValue;
        /// <summary>
        /// 	The archive cache timestamp. This is used to cache the last time the daily archived data has been checked, that means if is over midnight and/or the state of the last archived day has changed.
        /// </summary>
        public static DateTime ArchivedTimeStamp = DateTime.MinValue;

        #endregion
    }
}
