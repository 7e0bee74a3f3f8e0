/*
 * Restarts the Exchange transport service as the override of the base port-configuration class's
 * dependency-restart step, but only on Exchange 2007 through 2019 and only when that service
 * reports a positive process ID.
 */
using System;

using PellaLor.Common.Platform.Service;
using PellaLor.Common.Windows;
using PellaLor.Exchange.Platform.Exchange.Server;

namespace PellaLor.Exchange.Windows.Applications.IpcTcpPortConfiguration
{
    /// <summary>
    /// Implementation of IPC (Inter Process Communication) TCP port configuration for Exchange.
    /// </summary>
    public sealed class IpcTcpPortConfiguration : PellaLor.Common.Windows.Applications.IpcTcpPortConfiguration.IpcTcpPortConfiguration
    {

        #region .ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="IpcTcpPortConfiguration"/> class.
        /// </summary>
        public IpcTcpPortConfiguration()
            : base()
        {

        }

        #endregion

        #region RestartSolutionServiceDependencyServices

        /// <summary>
        /// Restarts the solution service dependency services.
        /// </summary>
        protected override void RestartSolutionServiceDependencyServices()
        {
            ExchangeServerVersionEnum exchangeServerVersion;
            exchangeServerVersion = new SimpleServerDirectory().GetExchangeServerVersionUsingSimpleCheck();
            // Any version not listed below falls through with no case and nothing is restarted.
            switch (exchangeServerVersion)
            {
                case ExchangeServerVersionEnum.Exchange2007:
                case ExchangeServerVersionEnum.Exchange2010:
                case ExchangeServerVersionEnum.Exchange2013:
                case ExchangeServerVersionEnum.Exchange2016:
                case ExchangeServerVersionEnum.Exchange2019:
                    int msExchangeTransportServicePid;
                    msExchangeTransportServicePid = ServiceHelper.GetServicePid("MSExchangeTransport");
                    // A process ID of zero or less is treated as "not running" and mapped to
                    // int.MinValue, so the restart below is skipped; for example, 0 becomes
                    // int.MinValue and no restart happens.
                    if (msExchangeTransportServicePid <= 0)
                    {
                        msExchangeTransportServicePid = int.MinValue;
                    }
                    if (msExchangeTransportServicePid != int.MinValue)
                    {
                        ConsoleManager.WriteLine("Restarting service MSExchangeTransport. Please wait...");
                        // The current process ID goes along with a one-minute timeout, since
                        // TimeSpan(0, 1, 0) means 0 hours, 1 minute and 0 seconds.
                        ServiceHelper.RestartService("MSExchangeTransport", msExchangeTransportServicePid, new TimeSpan(0, 1, 0));
                    }
                    break;
            }
        }

        #endregion

    }
}
