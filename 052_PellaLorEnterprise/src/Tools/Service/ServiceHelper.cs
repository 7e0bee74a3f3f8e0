/*
 * Controls Windows services and their processes. It stops, starts and restarts services by name,
 * reads and writes a service's start type in the registry, checks installation and status, and
 * installs or removes the PellaLor service with InstallUtil. The public restart, stop, start and
 * status calls first check MonoServiceHost.IsHost and hand the work to it when set. Otherwise they
 * open a ServiceController and pass it to private overloads that call Stop or Start and then
 * WaitForStatus. A stop given a process name goes on to poll for that process and kill it through
 * native functions in SFProcess.dll. Most methods catch exceptions and return false;
 * GetServiceStatus and the install and remove methods let exceptions reach the caller.
 */
using System;
using System.Web;
using System.Web.Hosting;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections;
using Microsoft.Win32;
using System.Reflection;
using System.IO;
using PellaLor.Enterprise.Tools.IIS;

namespace PellaLor.Enterprise.Tools.Service
{
    public class ServiceHelper
    {
        /// <summary>
        /// Both native functions take a UTF-16 process name and use the cdecl convention. Their
        /// bool result is marshalled as a single byte (I1) rather than the default four-byte Win32
        /// BOOL.
        /// </summary>
        [DllImport("SFProcess.dll", EntryPoint="ProcessExist", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool SFProcessExist(string processName);

        [DllImport("SFProcess.dll", EntryPoint="KillProcess", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool SFKillProcess(string processName);

        private ServiceHelper()
        {
        }

        #region Waiting & Killing

        public static bool WaitForProcessExit(bool forceExit)
        {
            const string processName = "PellaLor.exe";
            return WaitForProcessExit(processName, forceExit);
        }

        /// <summary>
        /// This polls once a second while the process exists. The pre-decrement from 60 allows at
        /// most 59 checks and sleeps, about a minute. The loop ends early as soon as the process is
        /// gone.
        /// </summary>
        public static bool WaitForProcessExit(string procName, bool forceExit)
        {
            int n = 60;
            try
            {
                while (--n != 0 && SFProcessExist(procName))
                {
                    Thread.Sleep(1000);
                }

                if (forceExit)
                {
                    n = 60;
                    // SFKillProcess is called before the counter is tested. The loop repeats while
                    // the call returns true, for at most 60 calls with 59 one-second sleeps
                    // between them.
                    while (SFKillProcess(procName) && (--n != 0))
                    {
                        Thread.Sleep(1000);
                    }
                }

                // The result is decided by a final existence check, not by the kill calls.
                return !SFProcessExist(procName);
            }
            catch(Exception)
            {
                // If a native call throws, for instance because the DLL cannot be loaded, this
                // waits a full minute and then reports that the process has exited.
                Thread.Sleep(60000);
                return true;
            }
        }

        /// <summary>
        /// The same bounded kill loop as in WaitForProcessExit. It returns true whatever the native
        /// calls report and returns false only on an exception.
        /// </summary>
        public static bool KillProcess(string processName)
        {
            int n = 60;
            try
            {
                while (SFKillProcess(processName) && (--n != 0))
                {
                    Thread.Sleep(1000);
                }

                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }

        #endregion Waiting & Killing

        #region Start, Stop, Restart

        public static bool RestartPellaLorService()
        {
            return RestartService("PellaLor", "PellaLor.exe");
        }

        public static bool RestartExchangeInformationStoreService()
        {
            // The four-argument TimeSpan is days, hours, minutes and seconds, so this allows each
            // status change up to one hour.
            return RestartService("MSExchangeIS", null, new TimeSpan(0, 1, 0, 0));
        }

        public static bool RestartService(string serviceName)
        {
            return RestartService(serviceName, null);
        }

        public static bool RestartService(string serviceName, string processName)
        {
            // The default wait is two minutes for each status change.
            return RestartService(serviceName, processName, new TimeSpan(0, 0, 2, 0));
        }

        public static bool RestartService(string serviceName, string processName, TimeSpan wait)
        {
            bool ret = true;
            // Linux: the service under mono-service (no service manager; MonoServiceHost)
            if (MonoServiceHost.IsHost)
                return MonoServiceHost.StopService(serviceName, wait) && MonoServiceHost.StartService(serviceName, wait);
            try
            {
                using (ServiceController ctrl = new ServiceController(serviceName))
                {
                    // ServiceController.Stop also stops the services that depend on this one, so
                    // the running dependents are recorded before stopping in order to bring them
                    // back afterwards.
                    ArrayList dependencies = new ArrayList();
                    foreach(ServiceController depCtrl in ctrl.DependentServices)
                    {
                        GetDependentServices(depCtrl, ref dependencies);
                    }

                    StopService(ctrl, processName, wait);
                    StartService(ctrl, wait);

                    // Dependents are started in the depth-first order they were collected, so
                    // within a chain a service starts after the one it depends on. Failures here
                    // are caught inside StartService and ignored.
                    foreach (ServiceController depCtrl in dependencies)
                    {
                        StartService(depCtrl, wait);
                    }

                    // Only the main service's status decides the result; the state of the
                    // dependents is not checked.
                    ret = (ctrl.Status == ServiceControllerStatus.Running);
                }
            }
            catch(Exception)
            {
                ret = false;
            }
            return ret;
        }

        private static void GetDependentServices(ServiceController ctrl, ref ArrayList dependencies)
        {
            // Stopped dependents are skipped together with everything below them, so services that
            // were already stopped stay stopped. A service reachable by two paths is added twice.
            if (ctrl.Status == ServiceControllerStatus.Running)
            {
                dependencies.Add(ctrl);
                foreach (ServiceController depCtrl in ctrl.DependentServices)
                {
                    GetDependentServices(depCtrl, ref dependencies);
                }
            }
        }

        public static bool StopPellaLorService()
        {
            return StopService("PellaLor", "PellaLor.exe");
        }

        public static bool StopService(string serviceName)
        {
            return StopService(serviceName, null);
        }

        public static bool StopService(string serviceName, string processName)
        {
            return StopService(serviceName, processName, new TimeSpan(0, 0, 2, 0));
        }

        public static bool StopService(string serviceName, string processName, TimeSpan wait)
        {
            bool ret = false;
            if (MonoServiceHost.IsHost)
                return MonoServiceHost.StopService(serviceName, wait);
            try
            {
                using (ServiceController ctrl = new ServiceController(serviceName))
                {
                    ret = StopService(ctrl, processName, wait);
                }
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        private static bool StopService(ServiceController ctrl, string processName, TimeSpan wait)
        {
            bool ret = false;
            try
            {
                if (ctrl != null)
                {
                    ctrl.Stop();
                    // WaitForStatus throws when the timeout passes. The catch then returns false,
                    // and the process wait below is skipped.
                    ctrl.WaitForStatus(ServiceControllerStatus.Stopped, wait);
                    if (processName != null)
                    {
                        // forceExit is true here, so a process still present after the polling is
                        // killed.
                        WaitForProcessExit(processName, true);
                    }
                    ret = (ctrl.Status == ServiceControllerStatus.Stopped);
                }
            }
            catch(Exception)
            {
                ret = false;
            }
            return ret;
        }

        public static bool StartPellaLorService()
        {
            return StartService("PellaLor");
        }

        public static bool StartService(string serviceName)
        {
            return StartService(serviceName, new TimeSpan(0, 0, 2, 0));
        }

        public static bool StartService(string serviceName, TimeSpan wait)
        {
            bool ret = true;
            if (MonoServiceHost.IsHost)
                return MonoServiceHost.StartService(serviceName, wait);
            try
            {
                using (ServiceController ctrl = new ServiceController(serviceName))
                {
                    ret = StartService(ctrl, wait);
                }
            }
            catch(Exception)
            {
                ret = false;
            }
            return ret;
        }

        private static bool StartService(ServiceController ctrl, TimeSpan wait)
        {
            bool ret = false;
            try
            {
                if (ctrl != null)
                {
                    ctrl.Start();
                    ctrl.WaitForStatus(ServiceControllerStatus.Running, wait);
                    ret = (ctrl.Status == ServiceControllerStatus.Running);
                }
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        #endregion Start, Stop, Restart

        #region Misc Methodos

        /// <summary>
        /// The values match the numbers Windows stores in a service's Start registry value.
        /// SetServiceStartupType relies on that when it writes the enum as a number.
        /// </summary>
        public enum ServiceStartupType : byte
        {
            Boot = 0,
            System = 1,
            Automatic = 2,
            Manual = 3,
            Disabled = 4
        }

        public static ServiceStartupType GetServiceStartupType(string serviceName)
        {
            // Automatic is returned when the key cannot be opened, when reading fails, or when the
            // stored number is outside 0 to 4.
            ServiceStartupType startupType = ServiceStartupType.Automatic;
            RegistryKey regKey = null;
            try
            {
                regKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName, false);
                if (regKey != null)
                {
                    // A missing Start value falls back to the boxed Disabled member, which
                    // Convert.ToInt32 turns into 4, so the result is Disabled.
                    switch (Convert.ToInt32(regKey.GetValue("Start", ServiceStartupType.Disabled)))
                    {
                        case 0:
                            startupType = ServiceStartupType.Boot;
                            break;
                        case 1:
                            startupType = ServiceStartupType.System;
                            break;
                        case 2:
                            startupType = ServiceStartupType.Automatic;
                            break;
                        case 3:
                            startupType = ServiceStartupType.Manual;
                            break;
                        case 4:
                            startupType = ServiceStartupType.Disabled;
                            break;
                    }
                }

            }
            catch
            {
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                    regKey = null;
                }
            }
            return startupType;
        }

        public static void SetServiceStartupType(string serviceName, ServiceStartupType startupType)
        {
            RegistryKey regKey = null;
            try
            {
                regKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName, true);
                if (regKey != null)
                {
                    // Writing an int stores a DWORD. A missing key or a failed write, for example
                    // one caused by lack of rights, is silently ignored.
                    regKey.SetValue("Start", (int)(byte)startupType);
                }
            }
            catch
            {
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                    regKey = null;
                }
            }
        }


        public static bool CheckServiceDisabled(string serviceName)
        {
            return GetServiceStartupType(serviceName) == ServiceStartupType.Disabled;
        }

        public static bool CheckPellaLorServiceInstalled()
        {
            return CheckServiceInstalled("PellaLor");
        }

        public static bool CheckServiceInstalled(string serviceName)
        {
            bool ret = false;
            try
            {
                using (ServiceController serviceCtrl = new ServiceController(serviceName))
                {
                    // The ServiceController constructor does not check the name. Reading
                    // DisplayName for an unknown service throws, and the catch turns that into
                    // false.
                    ret = serviceCtrl != null && serviceCtrl.DisplayName != null;
                }
            }
            catch(Exception)
            {
                ret = false;
            }
            return ret;
        }

        public static void RemovePellaLorService()
        {
            // Runs InstallUtil /u on PellaLor.exe from the entry assembly's folder through
            // WScript.Shell. Run's arguments 0 and true mean a hidden window and waiting for it to
            // finish.
            string installPath = FrameWorkHelper.GetInstallPathAndConfigureAspNetIfNeeded();
            string curpath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string file = Path.Combine(curpath, "PellaLor.exe");

            System.Type shellType = System.Type.GetTypeFromProgID("WScript.Shell");
            object shell = Activator.CreateInstance(shellType);
            // The /u switch is joined to the file name segment, and the service executable path is
            // quoted so that spaces survive.
            string cmd = Path.Combine(installPath, "InstallUtil.exe /u") + " \"" + file + "\"";
            shellType.InvokeMember("Run", System.Reflection.BindingFlags.InvokeMethod, null, shell, new object[] { cmd, 0, true });
        }

        public static void InstallPellaLorService()
        {
            // The install is run at most ten times, with a one-second pause after each failed
            // check. When all ten fail, the method returns without reporting it.
            int nTried = 10;
            int nDelay = 1000;

            do
            {
                string installPath = FrameWorkHelper.GetInstallPathAndConfigureAspNetIfNeeded();
                string curpath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                string file = Path.Combine(curpath, "PellaLor.exe");

                System.Type shellType = System.Type.GetTypeFromProgID("WScript.Shell");
                object shell = Activator.CreateInstance(shellType);
                string cmd = Path.Combine(installPath, "InstallUtil.exe ") + " \"" + file + "\"";
                shellType.InvokeMember("Run", System.Reflection.BindingFlags.InvokeMethod, null, shell, new object[] { cmd, 0, true });

                //
                // Make sure the Service really has been installed.
                // If not, wait a while and try again.
                //
                if (!CheckPellaLorServiceInstalled())
                {
                    Thread.Sleep(nDelay);
                }
                else
                {
                    break;
                }
            } while (--nTried > 0);
        }

        public static bool IsPellaLorServiceRunning()
        {
            return IsServiceRunning("PellaLor");
        }

        public static bool IsServiceRunning(string serviceName)
        {
            return GetServiceStatus(serviceName) == ServiceControllerStatus.Running;
        }

        public static ServiceControllerStatus GetPellaLorServiceStatus()
        {
            return GetServiceStatus("PellaLor");
        }

        public static ServiceControllerStatus GetServiceStatus(string serviceName)
        {
            // Under MonoServiceHost only Running or Stopped can be reported; no pending states
            // appear.
            if (MonoServiceHost.IsHost)
                return MonoServiceHost.IsServiceRunning(serviceName) ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            // There is no catch, so an unknown service name throws to the caller, and
            // IsServiceRunning and IsPellaLorServiceRunning throw with it.
            using (ServiceController serviceCtrl = new ServiceController(serviceName))
            {
                return serviceCtrl.Status;
            }
        }

        #endregion Misc Methodos
    }
}
