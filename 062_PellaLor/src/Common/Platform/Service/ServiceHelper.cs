namespace PellaLor.Common.Platform.Service
{
  using System;
  using System.Collections;
  using System.Runtime.InteropServices;
  using System.ServiceProcess;

  using Microsoft.Win32;

  using PellaLor.Common.Interop.Win32;
  using PellaLor.Common.Platform.Process;

  /// <summary>
  /// Extends the ServiceController class.
  /// </summary>
  [ComVisible(false)]
  public static class ServiceHelper
  {
    /// <summary>
    /// The different service startup types.
    /// </summary>
    [ComVisible(false)]
    public enum ServiceStartupType : byte
    {
      /// <summary>
      /// Boot startup type
      /// </summary>
      Boot,
      /// <summary>
      /// System startup type
      /// </summary>
      System,
      /// <summary>
      /// Automatic startup type
      /// </summary>
      Automatic,
      /// <summary>
      /// Manual startup type
      /// </summary>
      Manual,
      /// <summary>
      /// Disabled startup type
      /// </summary>
      Disabled,
    }

    /// <summary>
    /// Restarts the service.
    /// </summary>
    /// <param name="serviceName">Name of the service.</param>
    /// <returns><c>true</c> if successful; <c>false</c> otherwise.</returns>
    public static bool RestartService(string serviceName)
    {
      // int.MinValue is the sentinel for "no process to wait on" throughout this class.
      return RestartService(serviceName, int.MinValue);
    }

    /// <summary>
    /// Restarts the service.
    /// </summary>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="processID">The process ID.</param>
    /// <returns><c>true</c> if successful; <c>false</c> otherwise.</returns>
    public static bool RestartService(string serviceName, int processID)
    {
      return RestartService(serviceName, processID, new TimeSpan(0, 0, 2, 0, 0)); // default to two minutes wait
    }

    /// <summary>
    /// Restarts the service.
    /// </summary>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="processID">The process ID.</param>
    /// <param name="wait">The wait.</param>
    /// <remarks>Waits for the service to stop, and then start.</remarks>
    public static bool RestartService(string serviceName, int processID, TimeSpan wait)
    {
      // Under mono-service (Linux) a service has no dependents.
      if (MonoServiceHost.IsHost)
        return MonoServiceHost.StopService(serviceName, wait) && MonoServiceHost.StartService(serviceName, wait);

      try
      {
        using (ServiceController ctrl = new ServiceController(serviceName))
        {
          // Only running dependents are collected, depth first, so each one comes before its own
          // dependents. A stopped dependent's subtree is skipped. A service reachable by two paths
          // is listed twice, which is harmless because a second stop or start sees Stopped or
          // Running and returns true.
          ArrayList dependencies = new ArrayList();
          foreach (ServiceController dependenceService in ctrl.DependentServices)
          {
            GetDependentServices(dependenceService, ref dependencies);
          }

          // The reverse makes the deepest dependents stop first, before the services they rely on.
          dependencies.Reverse();
          foreach (ServiceController dependentService in dependencies)
          {
            StopService(dependentService, int.MinValue, wait);
          }

          // The results of the individual stops and starts are ignored. Only the target's final
          // status decides the return value.
          StopService(ctrl, processID, wait);
          StartService(ctrl, wait);

          // The second reverse restores the collected order, so each service starts before the
          // dependents that need it.
          dependencies.Reverse();
          foreach (ServiceController dependentService in dependencies)
          {
            StartService(dependentService, wait);
          }

          return ctrl.Status == ServiceControllerStatus.Running;
        }
      }
      catch (Exception) { }

      return false;
    }

    private static void GetDependentServices(ServiceController ctrl, ref ArrayList dependencies)
    {
      if (ctrl.Status == ServiceControllerStatus.Running)
      {
        dependencies.Add(ctrl);

        foreach (ServiceController dependenceService in ctrl.DependentServices)
        {
          GetDependentServices(dependenceService, ref dependencies);
        }
      }
    }

    /// <summary>
    /// Stops the service.
    /// </summary>
    /// <param name="serviceName">Name of the service.</param>
    public static bool StopService(string serviceName)
    {
      return StopService(serviceName, int.MinValue);
    }

    /// <summary>
    /// Stops the service.
    /// </summary>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="processID">The process ID.</param>
    public static bool StopService(string serviceName, int processID)
    {
      return StopService(serviceName, processID, new TimeSpan(0, 0, 2, 0, 0)); // default to two minutes wait
    }

    /// <summary>
    /// Stops the service.
    /// </summary>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="processID">The process ID.</param>
    /// <param name="wait">The wait.</param>
    public static bool StopService(string serviceName, int processID, TimeSpan wait)
    {
      if (MonoServiceHost.IsHost)
        return MonoServiceHost.StopService(serviceName, wait);

      try
      {
        using (ServiceController ctrl = new ServiceController(serviceName))
        {
          return StopService(ctrl, processID, wait);
        }
      }
      catch { }

      return false;
    }

    /// <summary>
    /// Stops the service.
    /// </summary>
    /// <param name="ctrl">The CTRL.</param>
    /// <param name="processID">The process ID.</param>
    /// <param name="wait">The wait.</param>
    /// <returns><c>true</c> if successful; <c>false</c> otherwise.</returns>
    private static bool StopService(ServiceController ctrl, int processID, TimeSpan wait)
    {
      // WaitForStatus throws on timeout, and every exception here yields false. Statuses other
      // than those handled, such as Paused, also yield false.
      try
      {
        if (ctrl != null)
        {
          switch (ctrl.Status)
          {
            case ServiceControllerStatus.Running:
              {
                ctrl.Stop();
                ctrl.WaitForStatus(ServiceControllerStatus.Stopped, wait);

                if (processID != int.MinValue)
                {
                  // After the service reports Stopped, this waits about a minute for the host
                  // process to exit and then force-kills it.
                  ProcessHelper.WaitForProcessExit(processID, true);
                }

                return ctrl.Status == ServiceControllerStatus.Stopped;
              }
            case ServiceControllerStatus.Stopped:
              {
                return true;
              }
            case ServiceControllerStatus.StopPending:
              {
                ctrl.WaitForStatus(ServiceControllerStatus.Stopped, wait);
                return ctrl.Status == ServiceControllerStatus.Stopped;
              }
            case ServiceControllerStatus.StartPending:
              {
                ctrl.WaitForStatus(ServiceControllerStatus.Running, wait);
                // Once the pending start completes, the recursion takes the Running branch and
                // stops the service.
                return StopService(ctrl, processID, wait);
              }
            default:
              break;
          }
        }
      }
      catch (Exception) { }

      return false;
    }

    /// <summary>
    /// Starts the service.
    /// </summary>
    /// <param name="serviceName">Name of the service.</param>
    public static bool StartService(string serviceName)
    {
      return StartService(serviceName, new TimeSpan(0, 0, 2, 0, 0)); // default to two minutes wait
    }

    /// <summary>
    /// Starts the service.
    /// </summary>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="wait">The wait.</param>
    public static bool StartService(string serviceName, TimeSpan wait)
    {
      if (MonoServiceHost.IsHost)
        return MonoServiceHost.StartService(serviceName, wait);

      try
      {
        using (ServiceController ctrl = new ServiceController(serviceName))
        {
          return StartService(ctrl, wait);
        }
      }
      catch (Exception) { }

      return false;
    }

    /// <summary>
    /// Starts the service.
    /// </summary>
    /// <param name="ctrl">The CTRL.</param>
    /// <param name="wait">The wait.</param>
    private static bool StartService(ServiceController ctrl, TimeSpan wait)
    {
      try
      {
        if (ctrl != null)
        {
          switch (ctrl.Status)
          {
            case ServiceControllerStatus.Running:
              {
                return true;
              }
            case ServiceControllerStatus.Stopped:
              {
                ctrl.Start();
                ctrl.WaitForStatus(ServiceControllerStatus.Running, wait);

                return ctrl.Status == ServiceControllerStatus.Running;
              }
            case ServiceControllerStatus.StopPending:
              {
                ctrl.WaitForStatus(ServiceControllerStatus.Stopped, wait);
                // Once the pending stop completes, the recursion takes the Stopped branch and
                // starts the service again.
                return ctrl.Status == ServiceControllerStatus.Stopped && StartService(ctrl, wait);
              }
            case ServiceControllerStatus.StartPending:
              {
                ctrl.WaitForStatus(ServiceControllerStatus.Running, wait);
                return ctrl.Status == ServiceControllerStatus.Running;
              }
            default:
              {
                break;
              }
          }
        }
      }
      catch { }

      return false;
    }

    /// <summary>
    /// Gets the type of the service startup.
    /// </summary>
    /// <param name="serviceName">Name of the service.</param>
    public static ServiceStartupType GetServiceStartupType(string serviceName)
    {
      // Automatic is returned when the key is missing, the read fails, or the value is out of
      // range. A key without a Start value reads as 4, which means Disabled.
      ServiceStartupType result = ServiceStartupType.Automatic;

      RegistryKey regkey = null;
      try
      {
        regkey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName, false);
        if (regkey != null)
        {
          // The enum members are declared in the same order as the registry Start values 0 to 4.
          // Keep that order if the enum changes.
          switch (Convert.ToInt32(regkey.GetValue("Start", 4)))
          {
            case 0:
              {
                result = ServiceStartupType.Boot;
                break;
              }
            case 1:
              {
                result = ServiceStartupType.System;
                break;
              }
            case 2:
              {
                result = ServiceStartupType.Automatic;
                break;
              }
            case 3:
              {
                result = ServiceStartupType.Manual;
                break;
              }
            case 4:
              {
                result = ServiceStartupType.Disabled;
                break;
              }
            default:
              {
                // Corrupt registry; keep the automatic default
                break;
              }
          }
        }
      }
      catch (Exception) { }
      finally
      {
        if (regkey != null)
        {
          regkey.Close();
          regkey = null;
        }
      }

      return result;
    }

    /// <summary>
    /// Gets a value indicating whether the specified service is disabled.
    /// </summary>
    /// <param name="serviceName">Name of the service.</param>
    /// <value>
    /// <c>true</c> if disabled; otherwise, <c>false</c>.
    /// </value>
    public static bool IsServiceDisabled(string serviceName)
    {
      return GetServiceStartupType(serviceName) == ServiceStartupType.Disabled;
    }

    /// <summary>
    /// Gets a value indicating whether the specified service is installed.
    /// </summary>
    /// <param name="serviceName">Name of the service.</param>
    /// <value>
    /// <c>true</c> if installed; otherwise, <c>false</c>.
    /// </value>
    public static bool IsServiceInstalled(string serviceName)
    {
      if (MonoServiceHost.IsHost)
        return MonoServiceHost.IsServiceInstalled(serviceName);

      ServiceController ctrl = null;

      try
      {
        ctrl = new ServiceController(serviceName);
        // For a service that does not exist, reading DisplayName throws, so the method returns
        // false instead of reaching the comparison.
        return ctrl.DisplayName != null;
      }
      catch (Exception) { }
      finally
      {
        if (ctrl != null)
        {
          ctrl.Dispose();
          ctrl = null;
        }
      }

      return false;
    }

    /// <summary>
    /// Gets a value indicating whether the specified service is running.
    /// </summary>
    /// <param name="serviceName">Name of the service.</param>
    /// <value>
    /// <c>true</c> if running; otherwise, <c>false</c>.
    /// </value>
    public static bool IsServiceRunning(string serviceName)
    {
      return GetServiceStatus(serviceName) == ServiceControllerStatus.Running;
    }

    /// <summary>
    /// The names of the services that depend on a service (none when it is not installed).
    /// </summary>
    public static string[] GetDependendServices(string serviceName)
    {
      try
      {
        using (ServiceController controller = new ServiceController(serviceName))
        {
          return Array.ConvertAll(controller.DependentServices, s => s.ServiceName);
        }
      }
      catch (Exception)
      {
        return new string[0];
      }
    }

    /// <summary>
    /// Starts a service that is not running.
    /// </summary>
    public static void EnsureServiceIsRunning(string serviceName)
    {
      if (!IsServiceRunning(serviceName))
        StartService(serviceName);
    }

    /// <summary>
    /// Gets the status.
    /// </summary>
    /// <param name="serviceName">Name of the service.</param>
    public static ServiceControllerStatus GetServiceStatus(string serviceName)
    {
      if (MonoServiceHost.IsHost)
        return MonoServiceHost.GetServicePid(serviceName) > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;

      try
      {
        using (ServiceController ctrl = new ServiceController(serviceName))
        {
          return ctrl.Status;
        }
      }
      catch
      {
        // Any failure, including a missing service, is reported as Stopped, so callers cannot tell
        // a missing service from a stopped one.
        return ServiceControllerStatus.Stopped;
      }
    }

    /// <summary>
    /// Gets the service main processes PID.
    /// </summary>
    /// <param name="serviceName">Name of the service.</param>
    /// <returns>The PID of the main thread, if one is found.
    /// <see cref="Int32.MinValue"/> if no PID is present.</returns>
    public static int GetServicePid(string serviceName)
    {
      if (MonoServiceHost.IsHost)
        return MonoServiceHost.GetServicePid(serviceName);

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
  }
}
