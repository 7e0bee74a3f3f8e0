/*
 * Command-line front end for managing Windows services and starting applications. Main takes its
 * arguments from the command line or, when there are none, from the StartupParameters app setting.
 * It hands them to NConsoler, which runs the [Action] method they name. Service actions take
 * either a service name directly or an assembly path, which GetServiceBase or
 * GetSolutionServiceName resolve by scanning that assembly for a ServiceBaseEx or ISolutionService
 * type. Outcomes are reported on the console, through Environment.ExitCode, or by throwing when an
 * assembly holds no service type.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using PellaLor.Common;
using PellaLor.Common.Windows;
using System.Text.RegularExpressions;
using System.Threading;
using System.Diagnostics;
using System.ServiceProcess;
using System.IO;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;
using PellaLor.Common.Reflection;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Platform.Service;

namespace PellaLor.Common.Service
{
    public sealed class ServiceManager
    {
        private static bool _isLinking = false;

        /// <summary>
        /// The main thread is a multithreaded apartment, so StartApplicationEx starts a separate
        /// STA thread for applications flagged ApartmentThreaded.
        /// </summary>
        [MTAThread]
        private static void Main(string[] args)
        {
            // Any exception from loading arguments or from the chosen action ends up here and is
            // shown in a message box together with its stack trace.
            try
            {
                // If the user has not specified any no parameters...                      
                if (args.Length == 0)
                {
                    // Try to load any startup parameters from config file...                        
                    Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");
                    // The settings file is this assembly's path with .config appended. If it is
                    // missing or unreadable, SetAppSettingsFile leaves an empty collection in
                    // place, and AppSettings returns that instead of the default app.config
                    // settings. The lookup then yields null, and with no arguments nothing runs.
                    string startupParams = Configuration.AppSettings["StartupParameters"];
                    // Splitting is on spaces with empty entries dropped, so "Launch  Svc.dll"
                    // gives [Launch, Svc.dll]. Quotes are not honoured, so a value containing a
                    // space becomes two arguments.
                    if (!string.IsNullOrEmpty(startupParams))
                    {
                        // Split all parameters...                            
                        args = startupParams.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                }

                // Any parameters specified, either from argumetns or startup parameters...
                if (args.Length != 0)
                {
                    // Run...
                    NConsoler.Run(typeof(ServiceManager), args);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error has occurred:" + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace,
                        "An error has occurred", MessageBoxButtons.OK);
                EnsureMonoLinkage();
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2109:ReviewVisibleEventHandlers")]
        [Action]
        public static void ScriptConsole()
        {
            // cmd.exe is taken from the Windows system folder rather than found through PATH.
            string strAppPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "cmd.exe");
            // With InstallationPath C:\X this gives /V:ON /K ""C:\X\Scripts\Help.cmd"
            // "C:\X\App\Bin" "C:\X\Scripts"". /K keeps the window open after Help.cmd runs, and
            // the outer pair of quotes wraps the whole command so the inner quoted paths survive.
            string strAppParams = string.Format("/V:ON /K \"\"{0}\\Scripts\\Help.cmd\" \"{0}\\App\\Bin\" \"{0}\\Scripts\"\"", Configuration.InstallationPath);
            // Disposing the Process object at the end of the block only releases this handle; the
            // console window it started keeps running.
            using (Process proc = new Process())
            {
                ProcessStartInfo procInfo = new ProcessStartInfo();
                procInfo.FileName = strAppPath;
                procInfo.Arguments = strAppParams;
                procInfo.CreateNoWindow = false;
                // Shell execution with a Normal window style opens cmd in its own visible window.
                procInfo.UseShellExecute = true;
                procInfo.WindowStyle = ProcessWindowStyle.Normal;
                proc.EnableRaisingEvents = false;
                proc.StartInfo = procInfo;
                proc.Start();
                procInfo = null;
            }
        }

        [Action]
        public static void ValidateEmailAddress([Required] string emailAddress)
        {
            int returnCode = 0;
            Regex re = new Regex(@"^(?:\w(?:[\.\-\w]*\w)?)@(?:\w(?:[\.\-\w]*\w)?)\.(?:[a-z]{2}|aero|biz|cat|com|coop|edu|gov|info|int|jobs|mil|mobi|museum|name|net|org|travel)$", RegexOptions.IgnoreCase);
            if (re.Match(emailAddress).Success)
            {
                returnCode = 0;
            }
            else
            {
                returnCode = 1;
            }

            // The result is returned only as the process exit code (0 for a match, 1 otherwise);
            // nothing is printed.
            Environment.ExitCode = returnCode;
        }

        [Action]
        public static void Install([Required] string assemblyName)
        {
            // A relative name is resolved against the folder of the entry executable, not the
            // current directory.
            string fullPath = Path.IsPathRooted(assemblyName) ? assemblyName : Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), assemblyName);
            // GetSolutionServiceName resolves a relative name the same way; null means no
            // ISolutionService type was found in the assembly.
            string serviceName = GetSolutionServiceName(assemblyName);

            //try several times just to make sure.
            int count = 10;
            // Up to ten install attempts are made with a 500 ms sleep after each failed check. Ten
            // failures therefore take ten attempts and about 5 seconds of sleeping before the loop
            // gives up silently.
            do
            {
                ServiceInstallerEx.InstallService(fullPath);

                if (string.IsNullOrEmpty(serviceName))
                {
                    // Without a known service name there is nothing to check, so a single install
                    // attempt is made.
                    break;
                }
                else if (ServiceHelper.IsServiceInstalled(serviceName))
                {
                    break;
                }
                else
                {
                    Thread.Sleep(500);
                }
            }
            while (--count > 0);
        }

        [Action]
        public static void Uninstall([Required] string assemblyName)
        {
            string fullPath = Path.IsPathRooted(assemblyName) ? assemblyName : Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), assemblyName);
            string serviceName = GetSolutionServiceName(assemblyName);

            //try several times just to make sure.
            int count = 10;
            // Same retry scheme as Install, repeating the uninstall until the service is no longer
            // registered or ten attempts have been made.
            do
            {
                ServiceInstallerEx.UninstallService(fullPath);

                if (string.IsNullOrEmpty(serviceName))
                {
                    break;
                }
                else if (!ServiceHelper.IsServiceInstalled(serviceName))
                {
                    break;
                }
                else
                {
                    Thread.Sleep(500);
                }
            }
            while (--count > 0);
        }

        [Action]
        public static void Launch([Required] string assemblyName)
        {
            // An empty service name matches any, so the first ServiceBaseEx type found in the
            // assembly is used.
            ServiceBaseEx serviceBase = GetServiceBase(assemblyName, string.Empty);
            if (serviceBase != null)
            {
                // ServiceBase.Run hands the instance to the Windows service control manager and
                // blocks until the service stops.
                ServiceBase.Run(serviceBase);
            }
            else
            {
                throw new Exception("Could not locate service entry point in " + assemblyName);
            }
        }

        [Action]
        public static void RestartService([Required] string serviceName)
        {
            bool extracted;
            ExtractPlatformDependencyDLL(out extracted);

            // The process ID is looked up before the call and passed along with the name.
            // Elsewhere in this class only values above zero are treated as a running process.
            int processID = ServiceHelper.GetServicePid(serviceName);
            if (PellaLor.Common.Platform.Service.ServiceHelper.RestartService(serviceName, processID))
            {
                Console.WriteLine(serviceName + " has been restarted");
            }
            else
            {
                Console.WriteLine(serviceName + " could not be restarted");
            }

            if (extracted)
            {
                CleanupPlatformDependencyDLL();
            }
        }

        [Action]
        public static void Restart([Required] string assemblyName)
        {
            bool extracted;
            ExtractPlatformDependencyDLL(out extracted);

            // The service instance is created only to read its ServiceName; the restart itself
            // goes through ServiceHelper.
            ServiceBaseEx serviceBase = GetServiceBase(assemblyName, string.Empty);
            if (serviceBase != null)
            {
                int processID = ServiceHelper.GetServicePid(serviceBase.ServiceName);
                bool b = PellaLor.Common.Platform.Service.ServiceHelper.RestartService(serviceBase.ServiceName, processID);
                if (b)
                {
                    Console.WriteLine("Service defined in " + assemblyName + " has been restarted");
                }
                else
                {
                    Console.WriteLine("Service defined in " + assemblyName + " could not be restarted");
                }
            }
            else
            {
                // Unlike the name-based actions, assembly-based actions throw when no service type
                // is found, and Main then shows the message box.
                throw new Exception("Could not locate service entry point in " + assemblyName);
            }

            if (extracted)
            {
                CleanupPlatformDependencyDLL();
            }
        }

        [Action]
        public static void StopService([Required] string serviceName)
        {
            bool extracted;
            ExtractPlatformDependencyDLL(out extracted);

            bool stopped = false;

            // As with restart, the process ID is read first so the stop helper gets both the name
            // and the PID.
            int processID = ServiceHelper.GetServicePid(serviceName);
            stopped = ServiceHelper.StopService(serviceName, processID);

            if (stopped)
            {
                Console.WriteLine(serviceName + " has been stopped");
            }
            else
            {
                Console.WriteLine(serviceName + " could not be stopped");
            }

            if (extracted)
            {
                CleanupPlatformDependencyDLL();
            }
        }

        [Action]
        public static void Stop([Required] string assemblyName)
        {
            bool extracted;
            ExtractPlatformDependencyDLL(out extracted);

            // Locating the service by assembly means the assembly must still be loadable for a
            // stop to work.
            ServiceBaseEx serviceBase = GetServiceBase(assemblyName, string.Empty);
            if (serviceBase != null)
            {
                int processID = ServiceHelper.GetServicePid(serviceBase.ServiceName);
                bool b = ServiceHelper.StopService(serviceBase.ServiceName, processID);
                if (b)
                {
                    Console.WriteLine("Service defined in " + assemblyName + " has been stopped");
                }
                else
                {
                    Console.WriteLine("Service defined in " + assemblyName + " could not be stopped");
                }
            }
            else
            {
                throw new Exception("Could not locate service entry point in " + assemblyName);
            }

            if (extracted)
            {
                CleanupPlatformDependencyDLL();
            }
        }

        [Action]
        public static void StartService([Required] string serviceName)
        {
            // Starting needs no process ID, so the name goes straight to
            // ServiceHelper.StartService.
            if (ServiceHelper.StartService(serviceName))
            {
                Console.WriteLine(serviceName + " has been started");
            }
            else
            {
                Console.WriteLine(serviceName + " could not be started");
            }
        }

        [Action]
        public static void Start([Required] string assemblyName)
        {
            ServiceBaseEx serviceBase = GetServiceBase(assemblyName, string.Empty);
            if (serviceBase != null)
            {
                bool bStart = ServiceHelper.StartService(serviceBase.ServiceName);
                if (bStart)
                {
                    Console.WriteLine("Service defined in " + assemblyName + " has been started");
                }
                else
                {
                    Console.WriteLine("Service defined in " + assemblyName + " could not be started");
                }
            }
            else
            {
                throw new Exception("Could not locate service entry point in " + assemblyName);
            }
        }

        [Action]
        public static void KillProcessID([Required] int processID)
        {
            bool extracted;
            ExtractPlatformDependencyDLL(out extracted);

            if (ProcessHelper.KillProcess(processID))
            {
                Console.WriteLine("Process " + processID + " killed");
            }
            else
            {
                Console.WriteLine("Failed to kill process " + processID);
            }

            if (extracted)
            {
                CleanupPlatformDependencyDLL();
            }
        }

        [Action]
        public static void KillProcessName([Required] string processName)
        {
            bool extracted;
            ExtractPlatformDependencyDLL(out extracted);

            if (ProcessHelper.KillProcess(processName))
            {
                Console.WriteLine("Process " + processName + " killed");
            }
            else
            {
                Console.WriteLine("Failed to kill process " + processName);
            }

            if (extracted)
            {
                CleanupPlatformDependencyDLL();
            }
        }

        [Action]
        public static void ListServiceProcessID()
        {
            // A block is printed only for services with a PID above zero, so nothing is printed
            // when neither service is running.
            int processId = ServiceHelper.GetServicePid(WhitelabelConfiguration.SolutionServiceName);
            if (processId > 0)
            {
                Console.WriteLine("Service :: " + WhitelabelConfiguration.SolutionServiceDisplayName);
                Console.WriteLine("Name :: " + WhitelabelConfiguration.SolutionServiceName);
                Console.WriteLine("PID :: " + processId);
            }

            processId = ServiceHelper.GetServicePid(WhitelabelConfiguration.WebserverServiceName);
            if (processId > 0)
            {
                Console.WriteLine("Service :: " + WhitelabelConfiguration.WebserverServiceDisplayName);
                Console.WriteLine("Name :: " + WhitelabelConfiguration.WebserverServiceName);
                Console.WriteLine("PID :: " + processId);
            }
        }

        [Action]
        public static void GetServiceProcessID([Required] string assemblyName)
        {
            // This action reports a missing service type on the console instead of throwing.
            ServiceBaseEx serviceBase = GetServiceBase(assemblyName, string.Empty);
            if (serviceBase != null)
            {
                int processID = ServiceHelper.GetServicePid(serviceBase.ServiceName);
                if (processID > 0)
                {
                    Console.WriteLine("Service defined in " + assemblyName + " has processID " + processID);
                }
                else
                {
                    Console.WriteLine("Failed to acquire processID of service defined in " + assemblyName + Environment.NewLine + "The service is not running.");
                }
            }
            else
            {
                Console.WriteLine("Failed to find service defined in " + assemblyName);
            }
        }

        [Action]
        public static void StartApplication([Required] string applicationName, [Required] string assemblyName, [Optional(true)] bool isWindowApp, [Optional(2057)] int languageID, [Optional(new string[] { })] string[] parameters)
        {
            // Forwards with waitForExit false. The other defaults (window app, language 2057, no
            // parameters) come from the Optional attributes.
            StartApplicationEx(applicationName, assemblyName, isWindowApp, false, languageID, parameters);
        }

        [Action]
        public static void StartApplicationEx([Required] string applicationName, [Required] string assemblyName, [Optional(true)] bool isWindowApp, [Optional(false)] bool waitForExit, [Optional(2057)] int languageID, [Optional(new string[] { })] string[] parameters)
        {
            if (isWindowApp)
            {
                // For application "Mgr", assembly "X.dll", no waiting and parameters ["a"], this
                // builds: StartApplicationEx "Mgr" "X.dll" /-isWindowApp /-waitForExit
                // "/parameters:a".
                string executeString = "StartApplicationEx \"" + applicationName + "\" \"" + assemblyName + "\" /-isWindowApp " + (waitForExit ? "/waitForExit" : "/-waitForExit");
                foreach (string parameter in parameters)
                {
                    executeString += " \"/parameters:" + parameter + "\"";
                }

                // The child is this same executable, so it runs StartApplicationEx again and, with
                // isWindowApp switched off, takes the in-process branch below.
                Process proc = new Process();
                proc.EnableRaisingEvents = false;
                proc.StartInfo.FileName = Assembly.GetEntryAssembly().Location;
                proc.StartInfo.Arguments = executeString;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                proc.Start();

                if (waitForExit)
                {
                    // The child's exit code is copied to this process only when waiting. Otherwise
                    // this process returns at once with its own exit code.
                    ProcessHelper.WaitForProcessExit(proc);
                    Environment.ExitCode = proc.ExitCode;
                }
            }
            else
            {
                //locate the iapplicationentrypoint interface
                Type iApplicationEntryPointType;
                // The interface type is searched in this order: the target assembly, then
                // PellaLor.Common.dll next to it or in its parent folder, then this assembly's own
                // IApplicationEntryPoint.
                if ((iApplicationEntryPointType = ApplicationEntryPointManager.GetIApplicationEntryPointType(assemblyName)) == null)
                {
                    DirectoryInfo assemblyNameFileInfo = new DirectoryInfo(Path.IsPathRooted(assemblyName) ? assemblyName : Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), assemblyName));
                    // The assembly path itself is treated as a folder first, so for C:\A\X.dll
                    // this tries C:\A\X.dll\PellaLor.Common.dll.
                    string commonAssembly = System.IO.Path.Combine(assemblyNameFileInfo.FullName, "PellaLor.Common.dll");
                    if (!FileHelper.FileExists(commonAssembly))
                    {
                        // The fallback is the parent of that path, which is the folder holding the
                        // assembly, for example C:\A\PellaLor.Common.dll.
                        commonAssembly = System.IO.Path.Combine(assemblyNameFileInfo.Parent.FullName, "PellaLor.Common.dll");
                    }
                    if (FileHelper.FileExists(commonAssembly))
                    {
                        iApplicationEntryPointType = ApplicationEntryPointManager.GetIApplicationEntryPointType(commonAssembly);
                    }

                    //try and find it in our file.
                    if (iApplicationEntryPointType == null)
                    {
                        // As a last resort the interface compiled into this assembly is used.
                        iApplicationEntryPointType = typeof(IApplicationEntryPoint);
                    }
                }

                if (iApplicationEntryPointType != null)
                {
                    //instantiate
                    object impIApplicationEntryPoint;
                    // If no entry point named applicationName is found, the method ends without
                    // starting anything and leaves the exit code unchanged.
                    if ((impIApplicationEntryPoint = ApplicationEntryPointManager.GetApplicationEntryPoint(applicationName, assemblyName, iApplicationEntryPointType)) != null)
                    {
                        // Read by reflection because the interface type may come from a different
                        // load of PellaLor.Common than the compiled-in one.
                        ApplicationTypeEnum appType = (ApplicationTypeEnum)FastInvoke.GetPropertyInfo(iApplicationEntryPointType, "ApplicationType").GetValue(impIApplicationEntryPoint, null);
                        // Apartment-threaded applications run on a new STA thread. It is a
                        // foreground thread, so the process stays alive until it finishes even
                        // after Main returns, and its result sets the exit code from that thread.
                        if ((appType & ApplicationTypeEnum.ApartmentThreaded) == ApplicationTypeEnum.ApartmentThreaded)
                        {
                            Thread applicationStartThread = new Thread(new ParameterizedThreadStart(StartApplicationInternal));
                            applicationStartThread.SetApartmentState(ApartmentState.STA);
                            applicationStartThread.Start(new object[] { impIApplicationEntryPoint, languageID, parameters });
                        }
                        else
                        {
                            // Otherwise the application runs on the calling thread, which is MTA
                            // when it is reached from Main.
                            StartApplicationInternal(new object[] { impIApplicationEntryPoint, languageID, parameters });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The array must stay in the order entry point, language ID, parameters, because it is
        /// passed unchanged to ApplicationEntryPointManager.StartApplication. Its return value
        /// becomes the process exit code.
        /// </summary>
        private static void StartApplicationInternal(object data)
        {
            Environment.ExitCode = ApplicationEntryPointManager.StartApplication(data);
        }

        private static void ExtractPlatformDependencyDLL(out bool extracted)
        {
            extracted = false;
        }

        private static void CleanupPlatformDependencyDLL()
        {
        }

        private static ServiceBaseEx GetServiceBase(string assemblyName, string serviceName)
        {
            ServiceBaseEx serviceBase = null;
            string fullPath = Path.IsPathRooted(assemblyName) ? assemblyName : Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), assemblyName);

            // Only the file matching the assembly's own name is searched, for types that derive
            // from ServiceBase.
            AssemblyInspector inspector = new AssemblyInspector(Path.GetDirectoryName(fullPath), typeof(ServiceBase));
            inspector.SearchPattern = Path.GetFileName(fullPath);
            if (inspector.PerformSearch() != 0)
            {
                foreach (AssemblyInspector.AssemblyInformation assemblyInfo in inspector.FoundAssemblies)
                {
                    foreach (string typeName in assemblyInfo.TypeNames)
                    {
                        try
                        {
                            // Each candidate type is instantiated. One that fails to load or is
                            // not a ServiceBaseEx leaves serviceBase null and the loop moves on,
                            // since exceptions are swallowed per type.
                            if ((serviceBase = AssemblyInspector.CreateInstance(typeName, assemblyInfo.Filename) as ServiceBaseEx) != null)
                            {
                                // An empty serviceName accepts the first instance. Otherwise names
                                // are compared case-insensitively, and a match breaks out of the
                                // type loop with the instance kept.
                                if (string.IsNullOrEmpty(serviceName) || Functions.StringCompareIgnoreCase(serviceBase.ServiceName, serviceName))
                                {
                                    break;
                                }

                                // A non-matching instance is disposed before the next type is
                                // tried, so only the returned instance stays alive.
                                serviceBase.Dispose();
                                serviceBase = null;
                            }
                        }
                        catch (Exception)
                        { }
                    }
                    // The inner break only leaves the type loop, so this check stops the assembly
                    // loop as well once a service has been found.
                    if (serviceBase != null)
                    {
                        break;
                    }
                }
            }

            return serviceBase;
        }

        private static string GetSolutionServiceName(string assemblyName)
        {
            string fullPath = Path.IsPathRooted(assemblyName) ? assemblyName : Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), assemblyName);

            // Same search as GetServiceBase, but for ISolutionService implementations, and it
            // reads only ServiceName without keeping an instance.
            AssemblyInspector inspector = new AssemblyInspector(Path.GetDirectoryName(fullPath), typeof(ISolutionService));
            inspector.SearchPattern = Path.GetFileName(fullPath);
            inspector.RequiresMarshalByRef = false;
            if (inspector.PerformSearch() != 0)
            {
                foreach (AssemblyInspector.AssemblyInformation assemblyInfo in inspector.FoundAssemblies)
                {
                    foreach (string typeName in assemblyInfo.TypeNames)
                    {
                        try
                        {
                            // The first type that can be created and implements ISolutionService
                            // supplies the name; types that fail are skipped.
                            var solutionService = AssemblyInspector.CreateUninitializedObject(typeName, assemblyInfo.Filename) as ISolutionService;
                            if (solutionService != null)
                            {
                                return solutionService.ServiceName;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // Null makes Install and Uninstall fall back to a single attempt with no registration
            // check.
            return null;
        }

        private static void EnsureMonoLinkage_Specialized()
        {
            ScriptConsole();
            ValidateEmailAddress(string.Empty);
            RestartService(string.Empty);
            Restart(string.Empty);
            StopService(string.Empty);
            Stop(string.Empty);
            StartService(string.Empty);
            Start(string.Empty);
            KillProcessID(Int32.MinValue);
            KillProcessName(string.Empty);
            ListServiceProcessID();
            GetServiceProcessID(string.Empty);
            StartApplication(string.Empty, string.Empty, false, Int32.MinValue, new string[] { });
            StartApplicationEx(string.Empty, string.Empty, false, false, Int32.MinValue, new string[] { });
            Install(string.Empty);
            Uninstall(string.Empty);
            Launch(string.Empty);
        }

        private static void EnsureMonoLinkage()
        {
            if (_isLinking)
            {
                EnsureMonoLinkage_Specialized();
            }
        }
    }
}
