using System.ServiceProcess;
using System;
using PellaLor.Common.Platform.Process;
using System.Collections;
using PellaLor.Common.Interop.Win32;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Platform.Service
{
    /// <summary>
    /// Helper class for service manipulation.
    /// </summary>
    public static class ServiceHelper
    {
        /// <summary>
        /// Restarts the service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="processID">The process ID.</param>
        /// <returns>bool - true if succeeded</returns>
        public static bool RestartService(string serviceName, int processID)
        {
            // The default wait is two minutes for each state change of each service.
            return RestartService(serviceName, processID, new TimeSpan(0, 2, 0));
        }

        /// <summary>
        /// Restarts the service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="processID">The process ID.</param>
        /// <returns>bool - true if succeeded</returns>
        public static bool RestartService(string serviceName, int processID, TimeSpan wait)
        {
            try
            {
                using (ServiceController ctrl = new ServiceController(serviceName))
                {
                    System.Collections.ArrayList deps = new System.Collections.ArrayList();
                    // Collects running dependents depth-first, so each parent comes before its own
                    // dependents in the list.
                    foreach (ServiceController child in ctrl.DependentServices)
                    {
                        GetDependentServices(child, ref deps);
                    }
                    // Reversed so the deepest dependents stop first. A service cannot stop while a
                    // running dependent still needs it.
                    deps.Reverse();
                    foreach (ServiceController dep in deps)
                    {
                        // int.MinValue tells StopService not to wait for a process exit, because
                        // no pid is known for the dependents.
                        StopService(dep, int.MinValue, wait);
                    }
                    StopService(ctrl, processID, wait);
                    StartService(ctrl, wait);
                    // Reversed back so that each parent starts before the services that depend on
                    // it.
                    deps.Reverse();
                    foreach (ServiceController dep in deps)
                    {
                        StartService(dep, wait);
                    }

                    // Only the main service decides the result. A dependent that fails to stop or
                    // start does not change it.
                    return ctrl.Status == ServiceControllerStatus.Running;

                }
            }
            catch (Exception)
            {
                // Service does not exist => nothing to stop => we are ok.
            }

            // Reached on any exception, including a service that does not exist or a wait that
            // times out.
            return false;
        }

        /// <summary>
        /// Descends only through running services, so the dependents of a stopped service are never
        /// collected. A service reachable along two paths is added twice; the second stop or start
        /// of it finds it already in that state.
        /// </summary>
        private static void GetDependentServices(ServiceController ctrl, ref ArrayList dependencies)
        {
            if (ctrl.Status == ServiceControllerStatus.Running)
            {
                dependencies.Add(ctrl);
                foreach (ServiceController child in ctrl.DependentServices)
                {
                    GetDependentServices(child, ref dependencies);
                }
            }
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="processID">The process ID.</param>
        /// <returns>bool - true if succeeded</returns>
        public static bool StopService(string serviceName, int processID)
        {
            return StopService(serviceName, processID, new TimeSpan(0, 2, 0));
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="processID">The process ID.</param>
        /// <returns>bool - true if succeeded</returns>
        public static bool StopService(string serviceName, int processID, TimeSpan wait)
        {
            try
            {
                using (ServiceController ctrl = new ServiceController(serviceName))
                {
                    return StopService(ctrl, processID, wait);
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Paused and other states fall through to false. Each WaitForStatus throws on timeout,
        /// which the catch turns into false.
        /// </summary>
        private static bool StopService(ServiceController ctrl, int processID, TimeSpan wait)
        {
            try
            {
                if (ctrl != null)
                {
                    switch (ctrl.Status)
                    {
                        case ServiceControllerStatus.Running:
                            ctrl.Stop();
                            ctrl.WaitForStatus(ServiceControllerStatus.Stopped, wait);
                            // After the service reports Stopped, its process may still be shutting
                            // down. Waiting on the pid keeps a following start from overlapping
                            // the old process.
                            if (processID != int.MinValue)
                            {
                                ProcessHelper.WaitForProcessExit(processID, true);
                            }
                            return ctrl.Status == ServiceControllerStatus.Stopped;

                        case ServiceControllerStatus.Stopped:
                            return true;

                        case ServiceControllerStatus.StopPending:
                            ctrl.WaitForStatus(ServiceControllerStatus.Stopped, wait);
                            return ctrl.Status == ServiceControllerStatus.Stopped;

                        case ServiceControllerStatus.StartPending:
                            ctrl.WaitForStatus(ServiceControllerStatus.Running, wait);
                            // Once the pending start has finished, the Running case handles the
                            // stop.
                            return StopService(ctrl, processID, wait);
                    }
                }
            }
            catch (Exception)
            {
                // Service does not exist => nothing to stop => we are ok.
            }
            return false;
        }
        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <returns>bool - true if succeeded</returns>
        public static bool StartService(string serviceName)
        {
            return StartService(serviceName, new TimeSpan(0, 2, 0));
        }

        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <returns>bool - true if succeeded</returns>
        public static bool StartService(string serviceName, TimeSpan wait)
        {
            try
            {
                using (ServiceController ctrl = new ServiceController(serviceName))
                {
                    return StartService(ctrl, wait);
                }
            }
            catch (Exception)
            {
                // Service does not exist => hence can't be started
            }
            return false;
        }

        /// <summary>
        /// Starts only from Stopped. A pending stop is awaited first; Paused and other states
        /// return false.
        /// </summary>
        private static bool StartService(ServiceController ctrl, TimeSpan wait)
        {
            try
            {
                if (ctrl != null)
                {
                    switch (ctrl.Status)
                    {
                        case ServiceControllerStatus.Running:
                            return true; // already running.

                        case (ServiceControllerStatus.Stopped):
                            // we only start the service, if it is currently stopped.
                            ctrl.Start();
                            ctrl.WaitForStatus(ServiceControllerStatus.Running, wait);
                            return ctrl.Status == ServiceControllerStatus.Running;

                        case ServiceControllerStatus.StopPending:
                            // We will only try to start the process if the service is currently stopped.
                            ctrl.WaitForStatus(ServiceControllerStatus.Stopped, wait);
                            // The recursive call reads the refreshed Stopped status and goes to
                            // the Start branch.
                            return ctrl.Status == ServiceControllerStatus.Stopped && StartService(ctrl, wait);

                        case ServiceControllerStatus.StartPending:
                            ctrl.WaitForStatus(ServiceControllerStatus.Running, wait);
                            return ctrl.Status == ServiceControllerStatus.Running;
                    }
                }
            }
            catch
            {
                // Service does not exit.
            }
            return false;
        }

        #region Get Service Status

        /// <summary>
        /// Gets the service main processes PID.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <returns>The PID of the main thread, if one is found.
        /// <see cref="Int32.MinValue"/> if no PID is present.</returns>
        public static int GetServicePid(string serviceName)
        {
            // All three handles start at zero so the finally block frees only what was actually
            // acquired.
            IntPtr scm = IntPtr.Zero;
            IntPtr service = IntPtr.Zero;
            IntPtr info = IntPtr.Zero;

            try
            {
                scm = Win32Kernel.OpenSCManagerW(null, null, Win32Kernel.SCM_ACCESSRights.SC_MANAGER_CONNECT);

                service = Win32Kernel.OpenServiceW(scm, serviceName, Win32Kernel.SERVICE_ACCESSRights.SERVICE_QUERY_STATUS);

                if (service == IntPtr.Zero)
                    return int.MinValue;

                int length = 0, needed;
                // The first call passes a null buffer of length zero only to learn the needed
                // size. After ERROR_INSUFFICIENT_BUFFER it retries with a buffer of exactly that
                // size.
                while (Win32Kernel.QueryServiceStatusEx(service, (int)Win32Kernel.InformationLevels.SC_STATUS_PROCESS_INFO, info, length, out needed) == 0)
                {
                    int e = Marshal.GetLastWin32Error();
                    if (e != (int)Win32Kernel.SystemErrorCodes.ERROR_INSUFFICIENT_BUFFER)
                        return int.MinValue;

                    // If a second pass were needed, this allocation would replace the previous
                    // pointer.
                    info = Marshal.AllocHGlobal(needed);
                    length = needed;
                }

                // A stopped service reports process id 0, which is returned as 0, not as
                // int.MinValue.
                return ((Win32Kernel.SERVICE_STATUS_PROCESS)Marshal.PtrToStructure(info, typeof(Win32Kernel.SERVICE_STATUS_PROCESS))).processID;
            }
            catch (Exception)
            {
                return int.MinValue;
            }
            finally
            {
                // Freed in reverse order of acquisition: the buffer, then the service handle, then
                // the manager handle.
                if (info != IntPtr.Zero)
                    Marshal.FreeHGlobal(info);

                if (service != IntPtr.Zero)
                    Win32Kernel.CloseServiceHandle(service);

                if (scm != IntPtr.Zero)
                    Win32Kernel.CloseServiceHandle(scm);
            }
        }

        #endregion
    }
}
