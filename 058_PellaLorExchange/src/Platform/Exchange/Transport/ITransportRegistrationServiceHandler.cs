/*
 * Declares Windows service control for integration work. It checks whether a service is installed
 * and running, stops, starts or restarts it, ensures it is running, lists its dependent services
 * and recycles an IIS application pool.
 */
using System;
using System.ServiceProcess;

namespace PellaLor.Exchange.Platform.Exchange.Transport
{
    public interface ITransportRegistrationServiceHandler
    {
        bool IsServiceInstalled(String serviceName);
        bool IsServiceRunning(String serviceName);

        void StopService(String serviceName);
        void StartService(String serviceName);
        void RestartService(String serviceName);
        void EnsureServiceIsRunning(String serviceName);

        String[] GetDependentServices(String parentServiceName);

        bool RecycleAppPool(String applicationPoolName);
    }
}
