using PellaLor.Common.Platform.Process;

namespace PellaLor.Common.Platform.Service
{
    /// <summary>
    /// Helper class for working with the PellaLor SMTP serive
    /// </summary>
    public static class SolutionServiceHelper
    {
        #region Methods
        /// <summary>
        /// Restarts the PellaLor SMTP service
        /// </summary>
        /// <returns>bool - true if succeeded</returns>
        public static bool RestartPellaLorService()
        {
            // The pid is read before the restart so the old process can be awaited during the
            // stop. If it is int.MinValue (not found), that wait is skipped.
            int processId = ServiceHelper.GetServicePid(WhitelabelConfiguration.SolutionServiceName);
            return ServiceHelper.RestartService(
                WhitelabelConfiguration.SolutionServiceName, processId);
        }

        public static bool StartPellaLorService()
        {
            return ServiceHelper.StartService(WhitelabelConfiguration.SolutionServiceName);
        }

        public static bool StopPellaLorService()
        {
            return ServiceHelper.StopService(WhitelabelConfiguration.SolutionServiceName, ServiceHelper.GetServicePid(WhitelabelConfiguration.SolutionServiceName));
        }

        /// <summary>
        /// Whether the PellaLor service runs (a service that is not installed reads as not running)
        /// </summary>
        /// <returns>bool - true if it runs</returns>
        public static bool IsPellaLorServiceRunning()
        {
            return ServiceHelper.IsServiceRunning(WhitelabelConfiguration.SolutionServiceName);
        }
        #endregion
    }
}
