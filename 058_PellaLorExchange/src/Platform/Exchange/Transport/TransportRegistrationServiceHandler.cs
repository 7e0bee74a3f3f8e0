/*
 * Implements the transport registration handler contract. Each service operation is passed by
 * service name straight to ServiceHelper. Recycling an IIS application pool goes through the
 * webserver configuration for the IIS version detected on this machine, and any failure there is
 * reported as false.
 */
using System;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.IIS.W3C;
using PellaLor.Common.Platform.Service;
using PellaLor.Common.Platform.Webserver;

namespace PellaLor.Exchange.Platform.Exchange.Transport
{
    public sealed class TransportRegistrationServiceHandler : ITransportRegistrationServiceHandler
    {
        /// <summary>
        /// Instantiate default transport registration service handler
        /// </summary>
        public TransportRegistrationServiceHandler()
        {
            
        }

        public bool IsServiceRunning(string serviceName)
        {
            return ServiceHelper.IsServiceRunning(serviceName);
        }

        public string[] GetDependentServices(string parentServiceName)
        {
            return ServiceHelper.GetDependendServices(parentServiceName);
        }

        public void StopService(string serviceName)
        {
            ServiceHelper.StopService(serviceName);
        }

        public void StartService(string serviceName)
        {
            ServiceHelper.StartService(serviceName);
        }

        public void RestartService(string serviceName)
        {
            ServiceHelper.RestartService(serviceName);
        }

        public void EnsureServiceIsRunning(string serviceName)
        {
            ServiceHelper.EnsureServiceIsRunning(serviceName);
        }

        public bool RecycleAppPool(string applicationPoolName)
        {
            try
            {
                var webserverType = IISConfigurationBase.GetIISVersionNumber();
                // An unknown IIS version means there is no configuration to look up, so recycling
                // reports false without trying.
                if (webserverType == WebserverTypeEnum.Unknown)
                {
                    return false;
                }

                // The cast assumes the factory returns an IIISConfiguration for this webserver
                // type. An invalid cast throws and is absorbed by the catch below.
                var w3CIisConfiguration = (IIISConfiguration)WebserverConfigurationFactory.Current.GetWebserverConfiguration(webserverType);

                // A null configuration also yields false. Otherwise the result is whatever the
                // configuration's own recycle call returns.
                return w3CIisConfiguration != null && w3CIisConfiguration.RecycleAppPool(applicationPoolName);
            }
            catch (Exception)
            {
            }

            // Reached only after an exception in detection, lookup or recycling, so callers see
            // the same false as for an unknown IIS version.
            return false;
        }

        public bool IsServiceInstalled(string serviceName)
        {
            return ServiceHelper.IsServiceInstalled(serviceName);
        }
    }
}
