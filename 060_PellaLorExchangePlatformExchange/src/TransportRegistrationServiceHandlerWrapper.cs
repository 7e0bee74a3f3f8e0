using System;
using PellaLor.Common.Reflection;

namespace PellaLor.Exchange.Platform.Exchange.Transport
{
    /// <summary>
    /// The service handler that the product's Exchange layer hands over by type (it stops and starts the Windows services
    /// and recycles application pools around a registration), called by name through reflection, so that a handler of
    /// another build of that layer serves as well.
    /// </summary>
    internal sealed class TransportRegistrationServiceHandlerWrapper : WrappedObject, ITransportRegistrationServiceHandler
    {
        internal TransportRegistrationServiceHandlerWrapper(Object serviceHandler) : base(serviceHandler)
        {
        }

        private Object Call(String methodName, params Object[] arguments)
        {
            return Invoke(GetMethodInfo(methodName, Array.ConvertAll(arguments, argument => argument.GetType())), arguments);
        }

        public bool IsServiceInstalled(String serviceName)
        {
            return Convert.ToBoolean(Call("IsServiceInstalled", serviceName));
        }

        public bool IsServiceRunning(String serviceName)
        {
            return Convert.ToBoolean(Call("IsServiceRunning", serviceName));
        }

        public void StopService(String serviceName)
        {
            Call("StopService", serviceName);
        }

        public void StartService(String serviceName)
        {
            Call("StartService", serviceName);
        }

        public void RestartService(String serviceName)
        {
            Call("RestartService", serviceName);
        }

        public void EnsureServiceIsRunning(String serviceName)
        {
            Call("EnsureServiceIsRunning", serviceName);
        }

        public String[] GetDependentServices(String parentServiceName)
        {
            return (String[])Call("GetDependentServices", parentServiceName);
        }

        public bool RecycleAppPool(String applicationPoolName)
        {
            return Convert.ToBoolean(Call("RecycleAppPool", applicationPoolName));
        }
    }
}
