/*
 * Runs as a command-line tool: Main takes its arguments from the command line or, when there are
 * none, from a StartupParameters setting, and hands them to NConsoler, which picks one of the
 * [Action] methods below. The actions install, uninstall, run, start, stop and restart Windows
 * services, kill processes, print service process IDs, check an email address, open a script
 * console and launch applications through an entry point type. Relative assembly names are
 * resolved against the entry assembly's folder, and GetServiceBase and GetSolutionServiceName load
 * the named assembly by reflection to find the service it defines. Results are reported as console
 * text or through Environment.ExitCode, and an exception escaping Main is shown in a message box.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Diagnostics;
using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.Platform.Service;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Reflection;
using PellaLor.Common.Windows;
using FileHelper = PellaLor.Common.IO.FileHelper;

namespace PellaLor.Common.Service
{
    #region ServiceManager

    public sealed class ServiceManager
    {
        #region EntryPoint

        /// <summary>
        /// Checked only by EnsureMonoLinkage; while it is false, the call from Main's catch block
        /// does nothing.
        /// </summary>
        private static bool _isLinking;

        [MTAThread]
		private static void Main( string[] args )
		{
			try
			{
				if( args.Length == 0 )
				{
					// With no arguments, the settings file is the executable's own path plus
					// ".config", so Service.exe reads Service.exe.config.
					Configuration.SetAppSettingsFile(System.Reflection.Assembly.GetExecutingAssembly().Location + ".config");
					string startupArguments = Configuration.AppSettings["StartupParameters"];
					// The setting is split on single spaces with empties dropped, so "Install
					// Svc.dll" becomes ["Install", "Svc.dll"]; quotes get no special handling, so
					// a value containing a space is split into separate arguments.
					if( !String.IsNullOrEmpty( startupArguments ) )
						args = startupArguments.Split( new char[] {' '}, StringSplitOptions.RemoveEmptyEntries );
				}

				// If neither the command line nor the setting gives any arguments, no action runs
				// and the process just exits.
				if( args.Length > 0 )
				NConsoler.Run( typeof( ServiceManager ), args );
				
			}
			catch( Exception ex )
			{
				// Any exception from an action ends up here and is shown in a modal dialog with
				// its message and stack trace, so the process waits for the OK button before
				// exiting.
				MessageBox.Show( "An error has occurred:" + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace, "An error has occurred", MessageBoxButtons.OK );
				EnsureMonoLinkage();
			}
		}

        #endregion

        #region Actions

        #region Interactive Actions

        [Action]
        public static void ScriptConsole()
        {
            string cmdlocation = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.System ), "cmd.exe" );
            // /V:ON turns on delayed variable expansion and /K keeps the window open after
            // Help.cmd runs; the whole command is wrapped in an extra pair of quotes because cmd
            // strips the outer pair when the text after /K starts with a quote. Help.cmd receives
            // the App\Bin and Scripts folders under the installation path.
            string strbat = string.Format( "/V:ON /K \"\"{0}\\Scripts\\Help.cmd\" \"{0}\\App\\Bin\" \"{0}\\Scripts\"\"", Configuration.InstallationPath );

            // Disposing the Process object here only releases its handle; the console window it
            // started keeps running.
            using( Process process = new Process() )
            {
                ProcessStartInfo sInfo = new ProcessStartInfo();
                sInfo.FileName = cmdlocation;
                sInfo.Arguments = strbat;
                sInfo.CreateNoWindow = false;
                sInfo.UseShellExecute = true;
                sInfo.WindowStyle = ProcessWindowStyle.Normal;
                process.EnableRaisingEvents = false;
                process.StartInfo = sInfo;
                process.Start();
                sInfo = null;
            }
        }

        [Action]
        public static void ValidateEmailAddress([Required] string emailAddress)
        {
            int returnValue = 0;
            string emailRegex = "^(?:\\w(?:[\\.\\-\\w]*\\w)?)@(?:\\w(?:[\\.\\-\\w]*\\w)?)\\.(?:[a-z]{2}|aero|biz|cat|com|coop|edu|gov|info|int|jobs|mil|mobi|museum|name|net|org|travel)$";

            Regex regx = new Regex( emailRegex, RegexOptions.IgnoreCase );
            var match = regx.Match( emailAddress );
            if (match.Success)
                returnValue=0;
            else
                returnValue=1;

            // The result is reported only through the exit code, 0 for a match and 1 otherwise, so
            // scripts must test the code rather than read output.
            Environment.ExitCode=returnValue;
        }

        #endregion

        #region Service Control

        [Action]
        public static void Install( [Required] string assemblyName )
        {
            // A relative name such as "Svc.dll" is resolved to the entry executable's folder, not
            // the current directory.
            string assemblyLocation = Path.IsPathRooted( assemblyName )
                ? assemblyName
                : Path.Combine( Path.GetDirectoryName( Assembly.GetEntryAssembly().Location ), assemblyName );

            // Null when the assembly has no ISolutionService type; the loop then makes a single
            // install attempt.
            string solutionServiceName = GetSolutionServiceName( assemblyName );

            // Installs up to 10 times, sleeping 500 ms after each attempt where the service is
            // still not reported installed, so the longest wait is 10 × 500 ms = 5 s;
            // InstallService is called again on every pass.
            int retries = 10;
            while( retries>0 )
            {
                ServiceInstallerEx.InstallService( assemblyLocation );

                if (String.IsNullOrEmpty( solutionServiceName ))
                    break;

                if (ServiceHelper.IsServiceInstalled( solutionServiceName ))
                        break;

                Thread.Sleep(500);
                --retries;
            }
        }

        [Action]
        public static void Uninstall( [Required] string assemblyName )
        {
            string assemblyLocation = Path.IsPathRooted( assemblyName )
                ? assemblyName
                : Path.Combine( Path.GetDirectoryName( Assembly.GetEntryAssembly().Location ), assemblyName );

            string solutionServiceName = GetSolutionServiceName( assemblyName );

            // Mirrors Install: up to 10 uninstall calls with 500 ms between, ending once the
            // solution service is no longer reported installed or its name is unknown.
            int retries = 10;
            while( retries > 0 )
            {
                ServiceInstallerEx.UninstallService( assemblyLocation );

                if ( String.IsNullOrEmpty( solutionServiceName ) )
                    break;

                if( !ServiceHelper.IsServiceInstalled( solutionServiceName ) )
                    break;

                Thread.Sleep( 500 );
                --retries;
            }
        }

        [Action]
        public static void Launch( [Required] string assemblyName )
        {
            // The empty service name makes GetServiceBase return the first ServiceBaseEx it can
            // create from the assembly.
            ServiceBaseEx serviceBase = GetServiceBase( assemblyName, String.Empty );
            if( serviceBase != null )
            {
                // ServiceBase.Run hands the instance to the service control manager and blocks
                // while the service runs, so this action is meant for the service process itself,
                // not an interactive shell.
                ServiceBase.Run( serviceBase );
            }
            else
            {
                throw (new Exception( "Could not locate service entry point in " + assemblyName ));
            }
        }

        [Action]
        public static void RestartService([Required] string serviceName)
        {
            bool platformDependencyDLLExtracted;
            ExtractPlatformDependencyDLL( out platformDependencyDLLExtracted );

            // The current process ID is looked up first and passed along to
            // ServiceHelper.RestartService together with the name.
            int processID = ServiceHelper.GetServicePid(serviceName);
            if (ServiceHelper.RestartService(serviceName, processID))
                Console.WriteLine(serviceName + " has been restarted");
            else
                Console.WriteLine(serviceName + " could not be restarted");

            // Cleanup runs only when the extract call reported true through its out flag.
            if( platformDependencyDLLExtracted )
                CleanupPlatformDependencyDLL();
        }

        [Action]
        public static void Restart( [Required] string assemblyName )
        {
            bool platformDependencyDLLExtracted;
            ExtractPlatformDependencyDLL( out platformDependencyDLLExtracted );

            // The service name is taken from the first ServiceBaseEx type found in the assembly,
            // then restarted by that name exactly as RestartService does.
            ServiceBaseEx serviceBase = GetServiceBase( assemblyName, String.Empty );
            if (serviceBase!=null)
            {
                int processID = ServiceHelper.GetServicePid(serviceBase.ServiceName);
                bool restarted = ServiceHelper.RestartService(serviceBase.ServiceName, processID);
                if ( restarted )
                    Console.WriteLine( "Service defined in " + assemblyName + " has been restarted" );
                else
                    Console.WriteLine( "Service defined in " + assemblyName + " could not be restarted" );
            }
            else
            {
                throw new Exception( "Could not locate service entry point in " + assemblyName );
            }

            if ( platformDependencyDLLExtracted )
                CleanupPlatformDependencyDLL();
        }

        [Action]
        public static void StopService([Required] string serviceName)
        {
            bool platformDependencyDLLExtracted;
            ExtractPlatformDependencyDLL( out platformDependencyDLLExtracted );

            bool stopped = false;

            int processID = ServiceHelper.GetServicePid(serviceName);
            // Stop works the same way but takes the name from the assembly's service type.
            stopped = ServiceHelper.StopService(serviceName, processID);

            if (stopped)
                Console.WriteLine(serviceName + " has been stopped");
            else
                Console.WriteLine(serviceName + " could not be stopped");

            if( platformDependencyDLLExtracted )
                CleanupPlatformDependencyDLL();
        }
        
        [Action]
        public static void Stop( [Required] string assemblyName )
        {
            bool platformDependencyDLLExtracted;
            ExtractPlatformDependencyDLL( out platformDependencyDLLExtracted );

            ServiceBaseEx serviceBase = GetServiceBase( assemblyName, String.Empty );
            if( serviceBase != null )
            {
                int processID = ServiceHelper.GetServicePid(serviceBase.ServiceName);
                bool stopped = ServiceHelper.StopService(serviceBase.ServiceName, processID);
                if (stopped)
                    Console.WriteLine("Service defined in " + assemblyName + " has been stopped");
                else
                    Console.WriteLine("Service defined in " + assemblyName + " could not be stopped");
            }
            else
            {
                throw new Exception( "Could not locate service entry point in " + assemblyName );
            }

            if( platformDependencyDLLExtracted )
                CleanupPlatformDependencyDLL();
        }

        [Action]
        public static void StartService([Required] string serviceName)
        {
            // Unlike the stop and restart actions, starting needs no process ID and no
            // extract/cleanup pair.
            if (ServiceHelper.StartService(serviceName))
                Console.WriteLine(serviceName + " has been started");
            else
                Console.WriteLine(serviceName + " could not be started");
        }

        [Action]
        public static void Start( [Required] string assemblyName )
        {
            ServiceBaseEx serviceBase = GetServiceBase( assemblyName, String.Empty );
			if( serviceBase != null )
			{
                if (ServiceHelper.StartService(serviceBase.ServiceName))
                    Console.WriteLine("Service defined in " + assemblyName + " has been started");
                else
					Console.WriteLine( "Service defined in " + assemblyName + " could not be started" );
			}
			else
			{
				throw new Exception( "Could not locate service entry point in " + assemblyName );
			}
		}

        #endregion

        #region Process Control

		[Action]
        public static void KillProcessID([Required] int processID)
        {
            bool platformDependencyDLLExtracted;
            ExtractPlatformDependencyDLL( out platformDependencyDLLExtracted );

            // KillProcessName below does the same by name instead of by numeric ID.
            if (ProcessHelper.KillProcess(processID))
                Console.WriteLine( "Process " + processID + " killed");
            else
                Console.WriteLine( "Failed to kill process " + processID);

            if( platformDependencyDLLExtracted )
                CleanupPlatformDependencyDLL();
        }

		[Action]
		public static void KillProcessName([Required]string processName)
		{
            bool platformDependencyDLLExtracted;
            ExtractPlatformDependencyDLL( out platformDependencyDLLExtracted );

            if (ProcessHelper.KillProcess(processName))
                Console.WriteLine( "Process " + processName + " killed" );
            else
                Console.WriteLine( "Failed to kill process " + processName );

            if( platformDependencyDLLExtracted )
                CleanupPlatformDependencyDLL();
        }

        [Action]
        public static void ListServiceProcessID()
        {
            // Only the two whitelabel services are checked; one whose PID is not above zero prints
            // nothing, so output can be empty.
            int processID = ServiceHelper.GetServicePid(WhitelabelConfiguration.SolutionServiceName);
            if (processID > 0)
            {
                Console.WriteLine("Service :: " + WhitelabelConfiguration.SolutionServiceDisplayName );
                Console.WriteLine("Name :: " + WhitelabelConfiguration.SolutionServiceName);
                Console.WriteLine("PID :: " + processID);
            }

            processID = ServiceHelper.GetServicePid(WhitelabelConfiguration.WebserverServiceName);
            if (processID > 0)
            {
                Console.WriteLine("Service :: " + WhitelabelConfiguration.WebserverServiceDisplayName);
                Console.WriteLine("Name :: " + WhitelabelConfiguration.WebserverServiceName);
                Console.WriteLine("PID :: " + processID);
            }
        }

        [Action]
        public static void GetServiceProcessID([Required] string assemblyName)
        {
            ServiceBaseEx serviceBase = GetServiceBase( assemblyName, String.Empty );
            if (serviceBase != null)
            {
                int processID = ServiceHelper.GetServicePid(serviceBase.ServiceName);
                // A PID of zero or less is taken to mean the service is not running.
                if (processID > 0)
                    Console.WriteLine( "Service defined in " + assemblyName + " has processID " + processID);
                else
                    Console.WriteLine( "Failed to acquire processID of service defined in " + assemblyName + Environment.NewLine + "The service is not running.");
            }
            else
            {
                Console.WriteLine( "Failed to find service defined in " + assemblyName );
            }
        }

		#endregion

		#region Application Launcher

		[Action]
		public static void StartApplication( [Required] string applicationName, [Required] string assemblyName, [Optional( true )] bool isWindowApp, [Optional( 2057 )] int languageID, [Optional( new string[] { } )] string[] parameters  )
		{
            // Same as StartApplicationEx with waitForExit fixed to false, so the caller never gets
            // the child's exit code.
            StartApplicationEx( applicationName, assemblyName, isWindowApp, false, languageID, parameters );
		}

        [Action]
        public static void StartApplicationEx( [Required] string applicationName, [Required] string assemblyName, [Optional( true )] bool isWindowApp, [Optional( false )] bool waitForExit, [Optional( 2057 )] int languageID, [Optional( new string[] { } )] string[] parameters )
        {
            if( isWindowApp )
            {
                // The child gets /-isWindowApp so it takes the in-process branch, and each
                // parameter becomes its own quoted "/parameters:" argument. For "App", "A.dll", no
                // wait and parameters ["x", "y"]: StartApplicationEx "App" "A.dll" /-isWindowApp
                // /-waitForExit "/parameters:x" "/parameters:y". No languageID argument is passed,
                // so the child takes that parameter's default.
                string arguments = "StartApplicationEx \"" + applicationName + "\" \"" + assemblyName + "\" /-isWindowApp " + (waitForExit ? "/waitForExit" : "/-waitForExit");
                foreach( string parameter in parameters )
                {
                    arguments += " \"/parameters:" + parameter + "\"";
                }

                Process process = new Process();
                process.EnableRaisingEvents = false;
                // Relaunches this same executable, so the application runs in a separate process
                // started without a console window.
                process.StartInfo.FileName = Assembly.GetEntryAssembly().Location;
                process.StartInfo.Arguments = arguments;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                process.Start();

                if( waitForExit )
                {
                    ProcessHelper.WaitForProcessExit( process );
                    // Only when waiting is the child's exit code copied to this process; otherwise
                    // this process exits with its own code.
                    Environment.ExitCode = process.ExitCode;
                }
            }
            else
            {
                Type entryPointType = ApplicationEntryPointManager.GetIApplicationEntryPointType( assemblyName );
                if( entryPointType == null )
                {
                    // If the assembly gives no entry point type, look for PellaLor.Common.dll
                    // inside the folder at this path first, then in its parent.
                    DirectoryInfo di = new DirectoryInfo(Path.IsPathRooted( assemblyName )
                        ? assemblyName
                        : Path.Combine( Path.GetDirectoryName( Assembly.GetEntryAssembly().Location ), assemblyName ));

                    // The assembly path itself is used as a folder here: for C:\App\Bin\A.dll the
                    // first candidate is C:\App\Bin\A.dll\PellaLor.Common.dll and the fallback is
                    // C:\App\Bin\PellaLor.Common.dll.
                    string lowerCommonDLL = Path.Combine( di.FullName, "PellaLor.Common.dll" );
                    if( !FileHelper.FileExists( lowerCommonDLL ) )
                    {
                        lowerCommonDLL = Path.Combine( di.Parent.FullName, "PellaLor.Common.dll" );
                    }

                    if( FileHelper.FileExists( lowerCommonDLL ) )
                    {
                        entryPointType = ApplicationEntryPointManager.GetIApplicationEntryPointType( lowerCommonDLL );
                    }

                    if( entryPointType == null )
                    {
                        // Last fallback is the interface type compiled into this program.
                        entryPointType = typeof( IApplicationEntryPoint );
                    }
                }

                if( entryPointType != null )
                {
                    // The entry point object is looked up using the type chosen above, together
                    // with the application and assembly names.
                    object entryPoint = ApplicationEntryPointManager.GetApplicationEntryPoint( applicationName, assemblyName, entryPointType );

                    if( entryPoint != null )
                    {
                        // ApplicationType is read by reflection on entryPointType, because that
                        // type may come from a different copy of PellaLor.Common.dll.
                        ApplicationTypeEnum appType =
                            (ApplicationTypeEnum)FastInvoke.GetPropertyInfo( entryPointType, "ApplicationType" ).GetValue( entryPoint, null );
                        // Applications flagged as needing Windows UI run on a new single-threaded
                        // apartment thread, since UI components require STA while Main is marked
                        // MTA. The new thread is a foreground thread, so the process stays alive
                        // until it finishes even after Main returns.
                        if( (appType & ApplicationTypeEnum.WindowsUIComponentRequired) == ApplicationTypeEnum.WindowsUIComponentRequired )
                        {
                            Thread t = new Thread( new ParameterizedThreadStart( StartApplicationInternal ) );
                            t.SetApartmentState( ApartmentState.STA );
                            // ParameterizedThreadStart takes one object, so entry point, language
                            // ID and parameters travel as one array; both branches build it in the
                            // same order.
                            t.Start( new object[] { entryPoint, languageID, parameters } );
                        }
                        else
                        {
                            StartApplicationInternal( new object[] { entryPoint, languageID, parameters } );
                        }
                    }
                }
            }
        }

		private static void StartApplicationInternal( object data )
		{
			// The started application's return value becomes the process exit code, set from
			// whichever thread ran it.
			Environment.ExitCode = ApplicationEntryPointManager.StartApplication( data );
		}

		#endregion

		#region Semi Internal

		private static void ExtractPlatformDependencyDLL( out bool extracted )
		{
			extracted = false;
		}

		private static void CleanupPlatformDependencyDLL()
		{
		}

		private static ServiceBaseEx GetServiceBase( string assemblyName, string serviceName )
		{
            string assemblyLocation = Path.IsPathRooted( assemblyName )
                ? assemblyName
                : Path.Combine( Path.GetDirectoryName( Assembly.GetEntryAssembly().Location ), assemblyName );

			// The inspector gets the assembly's folder, the file name as its search pattern and
			// ServiceBase as the type to find, so only that one file is searched.
			AssemblyInspector inspector = new AssemblyInspector( Path.GetDirectoryName( assemblyLocation ), typeof(ServiceBase) );
            inspector.SearchPattern = Path.GetFileName( assemblyLocation );

			if( inspector.PerformSearch() != 0 )
			{
				foreach( AssemblyInspector.AssemblyInformation assemblyInfo in inspector.FoundAssemblies )
				{
					foreach( string typeName in assemblyInfo.TypeNames )
					{
						try
						{
							// Each candidate type is instantiated; types that are not
							// ServiceBaseEx yield null from the cast and are passed over.
							ServiceBaseEx serviceBase = AssemblyInspector.CreateInstance(
								typeName,
								assemblyInfo.Filename
							) as ServiceBaseEx;
							if( serviceBase != null )
							{
								// With an empty serviceName the first ServiceBaseEx wins;
								// otherwise names are compared ignoring case. Every caller in this
								// class passes String.Empty.
								if( String.IsNullOrEmpty( serviceName )
									|| Functions.StringCompareIgnoreCase( serviceBase.ServiceName, serviceName ) )
								{
									return serviceBase;
								}
								else
								{
									// Instances that don't match are disposed right away; only the
									// returned instance is left for the caller.
									serviceBase.Dispose();
									serviceBase = null;
								}
							}
						}
						catch( Exception )
						{
						}
					}
				}
			}

			return null;
		}

        private static string GetSolutionServiceName( string assemblyName )
        {
            string assemblyLocation = Path.IsPathRooted( assemblyName )
                ? assemblyName
                : Path.Combine( Path.GetDirectoryName( Assembly.GetEntryAssembly().Location ), assemblyName );

            // Searches for ISolutionService types in the single named file, with
            // RequiresMarshalByRef turned off on the inspector.
            AssemblyInspector inspector = new AssemblyInspector( Path.GetDirectoryName( assemblyLocation ), typeof( ISolutionService ) );
            inspector.SearchPattern = Path.GetFileName( assemblyLocation );
            inspector.RequiresMarshalByRef = false;

            if( inspector.PerformSearch() != 0 )
            {
                foreach( AssemblyInspector.AssemblyInformation assemblyInfo in inspector.FoundAssemblies )
                {
                    foreach( string typeName in assemblyInfo.TypeNames )
                    {
                        try
                        {
                            // ServiceName is read from an object made by CreateUninitializedObject
                            // instead of CreateInstance, and the first type that yields an
                            // ISolutionService supplies the answer.
                            ISolutionService solutionService = AssemblyInspector.CreateUninitializedObject(
                                typeName,
                                assemblyInfo.Filename
                                ) as ISolutionService;

                            if (solutionService != null)
                                return solutionService.ServiceName;
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // Null tells Install and Uninstall to skip their installed-state check and stop after
            // one attempt.
            return null;
        }

		#endregion

        /// <summary>
        /// Calls each [Action] method of this class directly, with empty strings, int.MinValue or
        /// empty arrays as arguments.
        /// </summary>
        private static void EnsureMonoLinkage_Specialized()
        {
            ScriptConsole();
            ValidateEmailAddress(string.Empty);
            RestartService( string.Empty );
            Restart( string.Empty );
            StopService( string.Empty );
            Stop( string.Empty );
            StartService( string.Empty );
            Start( string.Empty );
            KillProcessID( int.MinValue );
		    KillProcessName(string.Empty);
            ListServiceProcessID();
            GetServiceProcessID( string.Empty );
            StartApplication( string.Empty, string.Empty, false, int.MinValue, new string[0] );
            StartApplicationEx( string.Empty, string.Empty, false, false, int.MinValue, new string[0] );
            Install( string.Empty );
            Uninstall( string.Empty );
            Launch( string.Empty );
        }
        
        private static void EnsureMonoLinkage()
        {
            if( _isLinking )
            {
                EnsureMonoLinkage_Specialized();
            }
        }

        #endregion
    }

	#endregion
}
