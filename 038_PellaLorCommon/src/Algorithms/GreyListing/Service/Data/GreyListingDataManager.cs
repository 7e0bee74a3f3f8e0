using System;

using PellaLor.Common.Data;

namespace PellaLor.Common.Algorithms.GreyListing.Service.Data
{
    /// <summary>
    /// Hands the greylisting filters the provider of the greylisting table of the configured
    /// database type, one for the process, created on first use.
    /// </summary>
    public static class GreyListingDataManager
    {
        private static readonly object SyncObject = new object();
        private static IGreyListingDataProvider _current;

        /// <summary>
        /// The provider of the greylisting table.
        /// </summary>
        public static IGreyListingDataProvider Current
        {
            get
            {
                if (_current == null)
                {
                    lock (SyncObject)
                    {
                        if (_current == null)
                        {
                            _current = DataProviderInfo.GetDatabaseProvider<IGreyListingDataProvider>(Configuration.AssemblyPath, false);
                        }
                    }
                }
                return _current;
            }
        }

        /// <summary>
        /// Closes the provider; the next use of Current creates it again (with the database path
        /// then configured).
        /// </summary>
        public static void Close()
        {
            lock (SyncObject)
            {
                if (_current != null)
                {
                    _current.Dispose();
                    _current = null;
                }
            }
        }
    }
}
