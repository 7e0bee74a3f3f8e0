using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections;
using System.DirectoryServices;
using System.Reflection;
using System.ServiceProcess;

using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Tools.Service;
using PellaLor.Enterprise.Tools.IO;
using PellaLor.Enterprise.Resources;

using Microsoft.Win32;

namespace PellaLor.Enterprise.Tools.IIS
{
    /// <summary>
    /// Helper for installing and configuring the administration web site on IIS.
    /// </summary>
    public class IISHelper
    {
        private IISHelper()
        {
        }

        internal static bool IsIIS7
        {
            get
            {
                // Only a host reported by OSInfo as Windows2008 counts as IIS 7; every other
                // version takes the ADSI code path.
                return OSInfo.GetOperatingSystemType() == OperatingSystemVersionEnum.Windows2008 ;
            }
        }

        /// <summary>
        /// Prefix put before the script file names when RunISSSetupScript loads them through
        /// ResourceExtractor.LoadFile; changing it changes which resources are read.
        /// </summary>
        public static string ResourcePath
        {
            get { return _resourcePath; }
            set { _resourcePath = value; }
        }

        #region IIS Functions

        internal static bool Enable32BitAppOnWin64
        {
            get
            {
                DirectoryEntry IISAppPool = null;
                try
                {
                    IISAppPool = new DirectoryEntry("IIS://localhost/w3svc/AppPools");
                    // Reads the flag from the AppPools node. Convert.ToBoolean maps a null value
                    // to false, and any ADSI error also yields false after the entry is disposed.
                    return Convert.ToBoolean(IISAppPool.Properties["Enable32BitAppOnWin64"].Value);
                }
                catch{}
                finally
                {
                    if (IISAppPool != null)
                    {
                        IISAppPool.Dispose();
                        IISAppPool = null;
                    }
                }

                return false;
            }
        }

        internal static string LocateWebSite()
        {
            return LocateWebSite("PellaLor Administration");
        }

        /// <summary>
        /// Locates PellaLor VDIR.
        /// </summary>
        /// <returns>PellaLor IIS Address or empty string if not found</returns>
        internal static string LocateWebSite(string websiteName)
        {
            // Stays empty when the site is not found or the metabase cannot be read, since the
            // catch swallows every error.
            string appRoot = "";
            Hashtable parsedApplicationRoots = new Hashtable();

            DirectoryEntry IISInstallationNode = null;
            try
            {
                IISInstallationNode = new DirectoryEntry("IIS://localhost/w3svc");
                appRoot = LocateWebSite(IISInstallationNode, websiteName, ref parsedApplicationRoots);
            }
            catch(Exception) { }
			finally
			{
				if (IISInstallationNode != null)
				{
					IISInstallationNode.Dispose();
					IISInstallationNode = null;
				}
			}

            return appRoot;
        }

        internal static string LocateWebSite(DirectoryEntry parent, string sWebsiteName, ref Hashtable parsedApplicationRoots)
        {
            string sAppRoot = "";
	        foreach(DirectoryEntry child in parent.Children)
	        {
		        bool Cont = true;
		        string name = null;
		        DirectoryEntry child2 = child;
		        if (child2.SchemaClassName == "IIsWebServer")
		        {
			        // A server without a ServerComment value gives a null Value, so ToString
			        // throws. The exception leaves the walk, and the public overload's catch
			        // returns an empty string.
			        name = child2.Properties["ServerComment"].Value.ToString();
                    // localhost/w3svc/1/Root
			        foreach(DirectoryEntry grandchild in child.Children)
			        {
				        // If a server holds several virtual directories, the last one enumerated
				        // becomes the candidate.
				        if (grandchild.SchemaClassName == "IIsWebVirtualDir") 
				        {
					        child2 = grandchild;
				        }
			        }

		        }
                else if (child2.SchemaClassName == "IIsWebVirtualDir" || child2.SchemaClassName == "IIsWebDirectory") 
		        {
			       name = child2.Name;
		        }
		        else
		        {
			        Cont = false;
		        }

		        if (Cont == true)
		        {
			        string appRoot = Convert.ToString(child2.Properties["AppRoot"].Value);
			        if ((parsedApplicationRoots.ContainsKey(appRoot) == false) && (appRoot != String.Empty) && (name != null) && name.ToLower() == sWebsiteName.ToLower())
			        {
				        sAppRoot = child2.Path;
				        return sAppRoot;
			        }
			        else
			        {
				        // A match deeper than the direct children of parent is returned to the
				        // caller.
				        sAppRoot = LocateWebSite(child2, sWebsiteName, ref parsedApplicationRoots);
				        // The candidate is disposed once its subtree has been searched; a direct
				        // match returns before this point.
				        child2.Dispose();
				        if (sAppRoot.Length > 0)
				        {
					        return sAppRoot;
				        }
			        }
		        }
	        }

	        return sAppRoot;
        }

        private static bool StartStopWebsite(bool stop, bool start)
        {
            bool performed = true;
            // On IIS 7 the whole operation, including its error handling, belongs to IIS70Helper.
            if (IsIIS7)
            {
                performed = IIS70Helper.StartStopWebsite(stop, start);
            }
            else
            {
                DirectoryEntry Website = null;
                try
                {
                    string webURL = LocateWebSite("PellaLor Administration");

                    // When the site is not found, nothing is invoked and the method still returns
                    // true.
                    if (webURL != null && webURL.Length != 0)
                    {
                        //IIsWeb xx
                        int pos = webURL.ToLower().IndexOf("/root");
                        if (pos == webURL.Length - 5)
                            webURL = webURL.Substring(0, webURL.Length - 5);

                        Website = new DirectoryEntry(webURL);

                        // With both flags set, the site is stopped first and then started.
                        if (stop)
                            Website.Invoke("stop", new object[0]);

                        if (start)
                            Website.Invoke("start", new object[0]);
                    }
                }
                catch (Exception) { performed = false; }
                finally
                {
                    if (Website != null)
                    {
                        Website.Dispose();
                        Website = null;
                    }
                }
            }
	        return performed;
        }

        /// <summary>
        /// Stop specified Web Site.
        /// </summary>
        /// <returns>bool</returns>
        public static bool StopWebsite()
        {
	        return StartStopWebsite(true, false);
        }

        /// <summary>
        /// Start specified Web Site.
        /// </summary>
        /// <returns>bool</returns>
        public static bool StartWebsite()
        {
	        return StartStopWebsite(false, true);
        }

        /// <summary>
        /// Recycles application pool.
        /// </summary>
        /// <returns>bool</returns>
        public static bool RecycleApplicationPool()
        {
	        return RecycleApplicationPool ("PellaLorApplicationPool");
        }

        /// <summary>
        /// Recycles application pool.
        /// </summary>
        /// <param name="poolName">Application pool</param>
        /// <returns>bool</returns>
        public static bool RecycleApplicationPool(string poolName)
        {
            bool performed = true;

            if (IsIIS7)
            {
                performed = IIS70Helper.RecycleApplicationPool(poolName);
            }
            else if (!(System.Environment.OSVersion.Version.Major == 5 && System.Environment.OSVersion.Version.Minor == 0))
            {
                DirectoryEntry appPoolsRoot = null;
                DirectoryEntry appPool = null;
                try
                {
                    // iis://localhost
                    appPoolsRoot = new DirectoryEntry("IIS://localhost/W3SVC/AppPools");

                    if (appPoolsRoot != null)
                    {
                        // locate application pool
                        string appPoolPath = LocateAppPool(poolName);

                        if (appPoolPath != null && appPoolPath.Length != 0)
                        {
                            // Recycle app pool
                            appPool = new DirectoryEntry(appPoolPath);
                            // Invokes the ADSI Recycle method of the pool with no arguments.
                            appPool.Invoke("Recycle", null);
                        }
                    }

                }
                catch(Exception ) { performed = false;}
                finally
                {
                    if (appPool != null)
                    {
                        appPool.Dispose();
                        appPool = null;
                    }
                    if (appPoolsRoot != null)
                    {
                        appPoolsRoot.Dispose();
                        appPoolsRoot = null;
                    }
                }
            }
            return performed;
        }

        /// <summary>
        /// Returns ApplicationPool path.
        /// </summary>
        /// <param name="poolName">Application pool</param>
        /// <returns>AppPool path</returns>
        private static string LocateAppPool( string poolName )
        {
            string sAppPool = "";

            // iis://localhost
            DirectoryEntry appPoolsRoot = null;
            try
            {
                appPoolsRoot = new DirectoryEntry("IIS://localhost/W3SVC/AppPools");
                foreach(DirectoryEntry child in appPoolsRoot.Children)
                {
                    // Compares Name exactly, case included; any error resets the result to an
                    // empty string.
                    if (child.Name == poolName)
                    {
                        sAppPool = child.Path;
                    }
                }
            }
            catch(Exception) { sAppPool = ""; }
			finally
			{
				if (appPoolsRoot != null)
				{
					appPoolsRoot.Dispose();
					appPoolsRoot = null;
				}
			}

	        return sAppPool;
        }

        /// <summary>
        /// Deletes application pool.
        /// </summary>
        /// <returns>bool</returns>
        internal static bool DeleteAppPool()
        {
	        return DeleteAppPool ("PellaLorApplicationPool");
        }

        /// <summary>
        /// Deletes application pool.
        /// </summary>
        /// <param name="poolName">Application pool</param>
        /// <returns>bool</returns>
        internal static bool DeleteAppPool(string poolName)
        {
            bool performed = true;

            if (IsIIS7)
            {
                performed = IIS70Helper.DeleteAppPool(poolName);
            }
            else if (!(System.Environment.OSVersion.Version.Major == 5 && System.Environment.OSVersion.Version.Minor == 0))
            {
                DirectoryEntry appPoolsRoot = null;
                DirectoryEntry appPool = null;
                try
                {
                    // iis://localhost
                    appPoolsRoot = new DirectoryEntry("IIS://localhost/W3SVC/AppPools");

                    if (appPoolsRoot != null)
                    {
                        // locate application pool
                        string appPoolPath = LocateAppPool(poolName);

                        if (appPoolPath != null && appPoolPath.Length != 0)
                        {
                            // Delete App Pool tree
                            appPool = new DirectoryEntry(appPoolPath);
                            // DeleteTree removes the pool entry together with any child entries.
                            appPool.DeleteTree();
                        }
                    }
                }
                catch(Exception ) { performed = false;}
                finally
                {
                    if (appPool != null)
                    {
                        appPool.Dispose();
                        appPool = null;
                    }
                    if (appPoolsRoot != null)
                    {
                        appPoolsRoot.Dispose();
                        appPoolsRoot = null;
                    }
                }
            }
	        return performed;
        }

        /// <summary>
        /// Creates an application pool.
        /// </summary>
        /// <returns>bool</returns>
        internal static bool CreateAppPool()
        {
            // Any existing pool is deleted first so the pool is created afresh instead of
            // colliding with an entry of the same name; the result of the delete is ignored.
            IISHelper.DeleteAppPool();
            return IISHelper.CreateAppPool ("PellaLorApplicationPool");
        }

        /// <summary>
        /// Creates an application pool.
        /// </summary>
        /// <returns>bool</returns>
        internal static bool CreateAppPool(string poolName)
        {
            bool performed = true;

            if (IsIIS7)
            {
                performed = IIS70Helper.CreateAppPool(poolName);
            }
            else
            {
                DirectoryEntry IISWebServer = null;
                DirectoryEntry newPool = null;
                try
                {
                    IISWebServer = new DirectoryEntry("IIS://localhost/W3SVC/AppPools");
                    // Children.Add only builds the new entry in memory; CommitChanges writes it
                    // and its identity setting to the metabase.
                    newPool = IISWebServer.Children.Add(poolName, "IISApplicationPool");
                    newPool.Properties["AppPoolIdentityType"][0] = "2"; // 2 - network service
                    newPool.CommitChanges();
                }
                catch(Exception ) { performed = false; }
                finally
                {
                    if (newPool != null)
                    {
                        newPool.Dispose();
                        newPool = null;
                    }
                    if (IISWebServer != null)
                    {
                        IISWebServer.Dispose();
                        IISWebServer = null;
                    }
                }
            }

	        return performed;
        }


        /// <summary>
        /// Enables HTTP keep-alive on the administration web site.
        /// </summary>
        public static bool SetHTTPKeepAlive()
        {
            bool performed = true;

            // On IIS 7 nothing is changed and true is returned.
            if (!IsIIS7)
            {
                DirectoryEntry Website = null;
                try
                {
                    string webURL = LocateWebSite("PellaLor Administration");

                    if (webURL != null && webURL.Length != 0)
                    {
                        //IIsWeb xx
                        int pos = webURL.ToLower().IndexOf("/root");
                        if (pos == webURL.Length - 5)
                            webURL = webURL.Substring(0, webURL.Length - 5);

                        Website = new DirectoryEntry(webURL);

                        // AllowKeepAlive is set on the server node, which is found and trimmed as
                        // in StartStopWebsite.
                        Website.Properties["AllowKeepAlive"].Value = true;
                        Website.CommitChanges();
                    }
                    performed = true;
                }
                catch (Exception) { performed = false; }
                finally
                {
                    if (Website != null)
                    {
                        Website.Dispose();
                        Website = null;
                    }
                }
            }

	        return performed;
        }

        /// <summary>
        /// Sets an application pool to be used by PellaLor.
        /// </summary>
        /// <returns>bool</returns>
        public static bool SetAppPool()
        {
            bool performed = true;

            if (IsIIS7)
            {
                performed = IIS70Helper.SetAppPool();
            }
            else if (!(System.Environment.OSVersion.Version.Major == 5 && System.Environment.OSVersion.Version.Minor == 0))
            {
                //try to create them only for WinXP, Win Vista, and Win2K3
                if (CreateAppPool ())
                {
                    DirectoryEntry Website = null;
                    try
                    {
                        string webURL = LocateWebSite("PellaLor Administration");

                        if (webURL != null && webURL.Length != 0)
                        {
                            //IIsWeb xx
                            int pos = webURL.ToLower().IndexOf("/root");
                            if (pos == webURL.Length - 5)
                                webURL = webURL.Substring(0, webURL.Length - 5);

                            Website = new DirectoryEntry(webURL); 
                            // The pool name must match the one CreateAppPool() creates. Keep-alive
                            // is enabled here too, so SetHTTPKeepAlive repeats it during
                            // installation.
                            Website.Properties["AppPoolId"].Value = "PellaLorApplicationPool";
                            Website.Properties["AllowKeepAlive"].Value = true;
                            Website.CommitChanges();
                        }

                        performed = true;
                    }
                    catch (Exception) { performed = false; }
                    finally
                    {
                        if (Website != null)
                        {
                            Website.Dispose();
                            Website = null;
                        }
                    }
		        }
            }

	        return performed;
        }

        #endregion

        /// <summary>
        /// Return free port and last used port (if last used port is free then return that)
        /// </summary>
        /// <param name="initialPort">return only ports higher than this</param>
        /// <param name="serverName">server name like localhost</param>
        /// <returns>free port</returns>
        internal static int PortTest(int initialPort, string serverName)
        {
            return PortTest(initialPort, serverName, new int[] {} );
        }

        /// <summary>
        /// Returns the first port, from initialPort upward, that is not in ignorePorts and that a
        /// TcpListener can bind on the first address resolved for serverName. The loop has no upper
        /// limit: any failure, including a DNS error, moves on to the next port and tries again.
        /// </summary>
        internal static int PortTest(int initialPort, string serverName, int[] ignorePorts)
        {
            int[] forbiddenPorts = new int[] { };
            int tryPort = initialPort;
            // Ports up to 1024 are never returned; for example, initialPort 80 starts the search
            // at 1025.
            if (tryPort <= 1024) // minimal valid port
                tryPort = 1025;

            //concatenate two arrays
            int[] ignorePortsT = new int[forbiddenPorts.Length + ignorePorts.Length];
            int tt = 0;
            foreach (int forbidPort in forbiddenPorts)
            {
                ignorePortsT[tt] = forbidPort;
                tt++;
            }
            foreach (int ignorePort in ignorePorts)
            {
                ignorePortsT[tt] = ignorePort;
                tt++;
            }
            ignorePorts = ignorePortsT;
            // sort to improve performance while searching contains
            Array.Sort(ignorePorts);
            bool cont = true;
            do
            {
                try
                {
                    //skip ignored ports
                    int i;
                    // Because the array is sorted, one ascending pass steps over runs of ignored
                    // ports: ignoring {2404, 2405} with tryPort 2404 gives 2405 and then 2406.
                    // Zero entries never match, since tryPort is at least 1025.
                    for (i = 0 ; i != ignorePorts.Length; i++)
                    {
                        if (ignorePorts[i] == tryPort)
                            tryPort++;
                    }

                    IPAddress addr = Dns.GetHostEntry(serverName).AddressList[0];
                     TcpListener tcpListener = new TcpListener(new IPEndPoint(addr, tryPort));
                     // Start succeeds only if nothing else holds the port on that address. The
                     // listener is stopped at once, so the port is only probed, not reserved.
                     tcpListener.Start();
                     tcpListener.Stop();
                     tcpListener = null;

                     cont = false;
                 }
                 catch
                 {
                     tryPort++;
                 }
            }
            while (cont);
            return tryPort;
        }

        /// <summary>
        /// Checks port and chooses new port if busy
        /// </summary>
        /// <param name="defaultPort">the needed port</param>
        /// <param name="regPath">register key path</param>
        /// <param name="regName">register value name</param>
        /// <returns>port</returns>
        internal static int CheckPort(int defaultPort, string regPath, string regName)
        {
            return CheckPort(defaultPort, regPath, regName, new int[] {} );
        }

        internal static int CheckPort(int defaultPort, string regPath, string regName, int[] ignorePorts)
        {
            bool checkResult = true;
            // checkResult is discarded; this overload always chooses and stores a new port when
            // the default is busy.
            return CheckPort (defaultPort, regPath, regName, ignorePorts, true, out checkResult);
        }

        /// <summary>
        /// Checks port and chooses new port if busy
        /// </summary>
        internal static int CheckPort(int defaultPort, string regPath, string regName, int[] ignorePorts, bool chooseNewPortsAutomatically, out bool checkResult)
        {
            checkResult = true;
            RegistryKey regKey = null;
            // When the default port is busy, checkResult becomes false and, if allowed, the found
            // port is written to the HKLM value as a string: 2404 busy and 2405 free stores
            // "2405". When the default is free, the value is deleted so readers fall back to their
            // built-in default. A missing key skips the registry step, and the found port is
            // returned either way.
            int newPort = IISHelper.PortTest (defaultPort, "localhost", ignorePorts);
            if (defaultPort != newPort)
            {
                checkResult = false;
                if (chooseNewPortsAutomatically)
                {
                    regKey = Registry.LocalMachine.OpenSubKey(regPath, true);
                    if (regKey != null)
                    {
                        regKey.SetValue (regName, Convert.ToString(newPort));
                        regKey.Close ();
                        regKey = null;
                    }
                }
            }
            else
            {
                regKey = Registry.LocalMachine.OpenSubKey(regPath, true);
                if (regKey != null)
                {
                    // Passing false makes DeleteValue silent when the value does not exist.
                    regKey.DeleteValue (regName, false);
                    regKey.Close ();
                    regKey = null;
                }
            }
            return newPort;
        }

        public static void CheckPorts()
        {
            IISHelper.CheckPorts(true);
        }

        public static bool CheckPorts(bool chooseNewPortsAutomatically)
        {
            return IISHelper.CheckPorts(chooseNewPortsAutomatically, true, true, true);
        }

        public static bool CheckPorts(bool chooseNewPortsAutomatically, bool checkAdmin, bool checkEngine, bool checkRemoting)
        {
            bool checkSucceeded = true;
            bool checkResult = false;
            // Slots 0 and 1 receive the administration and engine ports as they are chosen, so
            // later checks skip them. An unchecked slot stays 0, which PortTest never returns, and
            // the remoting port is not recorded.
            int[] ignorePorts = new int[2];

            if (checkAdmin)
            {
                // check administration port
                ignorePorts[0] = IISHelper.CheckPort(2404, "SOFTWARE\\PellaLor\\Installation", "AdministrationPort", ignorePorts, chooseNewPortsAutomatically, out checkResult);
                if (!checkResult)
                    checkSucceeded = false;
            }
            if (checkEngine)
            {
                // check engine port
                ignorePorts[1] = IISHelper.CheckPort(2412, "Software\\PellaLor\\Enterprise\\Settings", "EnginePort", ignorePorts, chooseNewPortsAutomatically, out checkResult);
                if (!checkResult)
                    checkSucceeded = false;
            }
            if (checkRemoting)
            {
                // check exchange component port
                IISHelper.CheckPort(2410, "Software\\PellaLor\\Enterprise\\Modules\\E000835D-EEFB-41e2-AFEA-D77C7795C78D", "Remoting", ignorePorts, chooseNewPortsAutomatically, out checkResult);
                if (!checkResult)
                    checkSucceeded = false;
            }
            // False if any checked port was busy, even when a replacement was chosen and stored.
            return checkSucceeded;
        }

        public static string GetAdministrationLocation()
        {
            // Falls back to localhost when the key is missing or has no AdministrationLocation
            // value.
            string AdministrationLocation = "localhost";
            RegistryKey PellaLorRegistryMachine = Registry.LocalMachine.OpenSubKey("SOFTWARE\\PellaLor\\Installation");
            if(PellaLorRegistryMachine != null)
            {
                AdministrationLocation = Convert.ToString (PellaLorRegistryMachine.GetValue("AdministrationLocation", AdministrationLocation));
                PellaLorRegistryMachine.Close ();
                PellaLorRegistryMachine = null;
            }
            return AdministrationLocation;
        }

        public static int GetAdministrationPort()
        {
            // 2404 is also the port CheckPorts tests; when it is free, CheckPort deletes the
            // value, so this default applies again.
            int AdministrationPort = 2404;
            RegistryKey PellaLorRegistryMachine = Registry.LocalMachine.OpenSubKey("SOFTWARE\\PellaLor\\Installation");
            if(PellaLorRegistryMachine != null)
            {
                AdministrationPort = Convert.ToInt32 (PellaLorRegistryMachine.GetValue("AdministrationPort", AdministrationPort));
                PellaLorRegistryMachine.Close ();
                PellaLorRegistryMachine = null;
            }
            return AdministrationPort;
        }

        /// <summary>
        /// Installs web application to IIS
        /// </summary>
        /// <returns>bool</returns>
        public static bool InstallAdministrationWeb()
        {
            bool performed = true;

            try
            {
                if (IsIIS7)
                {
                    performed = IIS70Helper.InstallAdministrationWeb();
                }
                else
                {
                    // World Wide Web Publishing service
                    if (ServiceHelper.CheckServiceInstalled("W3SVC") &&
                        !ServiceHelper.CheckServiceDisabled ("W3SVC"))
                    {
                        // The install directory is the parent of the entry assembly's folder; for
                        // example, an entry assembly in ...\App\bin gives ...\App.
                        string installdir =  Directory.GetParent( Path.GetDirectoryName (System.Reflection.Assembly.GetEntryAssembly().Location) ).FullName;
                        // Only the script's result sets performed; the outcome of the later steps
                        // is ignored, though an exception from any of them makes the method return
                        // false.
                        performed = RunISSSetupScript(installdir);

                        // register asp.net with IIS
                        Type t = Type.GetTypeFromProgID("WScript.Shell");
                        object obj = Activator.CreateInstance(t);

                        // Runs aspnet_regiis.exe -ir from the folder that
                        // FrameWorkHelper.GetFrameworkPath returns for version 2.0. It goes
                        // through WScript.Shell.Run with window style 0 (hidden) and waitOnReturn
                        // true, so the next steps start only after registration ends.
                        t.InvokeMember("Run"
                                , System.Reflection.BindingFlags.InvokeMethod
                                , null
                                , obj
                                , new Object[3] { FrameWorkHelper.GetFrameworkPath("2.0", false, true) + "\\aspnet_regiis.exe -ir", 0, true });

                        // This comes after the script has recreated the site, because SetAppPool
                        // looks the site up by name.
                        IISHelper.SetAppPool();
                        IISHelper.SetHTTPKeepAlive();

                        FrameWorkHelper.ConfigureFramework();
                        FrameWorkHelper.EnableASPNet();
                        // start the site, afterwards
                        IISHelper.StartWebsite();
                    }
                    else
                    {
                        // Without an installed, enabled W3SVC service, nothing is done and false
                        // is returned.
                        performed = false;
                    }
                }
            }
            catch(Exception )
            {
                performed = false;
            }

            return performed;
        }

        /// <summary>
        /// Removes PellaLor IIS 
        /// </summary>
        /// <returns>bool</returns>
        public static bool RemoveAdministrationWeb()
        {
            if (IsIIS7)
            {
                return IIS70Helper.RemoveAdministrationWeb();
            }

            if (ServiceHelper.CheckServiceInstalled("W3SVC") &&
                !ServiceHelper.CheckServiceDisabled ("W3SVC"))
            {
                // Removal runs only the script's /delete step, so installdir is not used. The pool
                // is deleted whatever the script returned.
                bool performed = RunISSSetupScript("", true);
                IISHelper.DeleteAppPool();
                return performed;
            }
            return false;
        }

        public static bool RunISSSetupScript(string installdir)
        {
            return RunISSSetupScript (installdir, false);
        }

        public static bool RunISSSetupScript(string installdir, int port)
        {
            return RunISSSetupScript (installdir, port, false);
        }

        public static bool RunISSSetupScript(string installdir, bool removeOnly)
        {
            // The port comes from GetAdministrationPort, which reads the registry with 2404 as its
            // default.
            return RunISSSetupScript (installdir, IISHelper.GetAdministrationPort(), removeOnly);
        }

        public static bool RunISSSetupScript(string installdir, int port, bool removeOnly)
        {
            string vbsContent = "";
            // OS version 5.0 gets the iisweb2k.vbs resource, and every other version gets
            // iisweb2k3.vbs; the bytes are decoded as code page 1252. A missing resource makes
            // LoadFile return null, and GetString then throws ArgumentNullException to the caller.
            if (System.Environment.OSVersion.Version.Major == 5 && System.Environment.OSVersion.Version.Minor == 0)
            {
                vbsContent = Encoding.GetEncoding (1252).GetString (ResourceExtractor.LoadFile( IISHelper._resourcePath + "iisweb2k.vbs" ) );
            }
            else
            {
                vbsContent = Encoding.GetEncoding (1252).GetString (ResourceExtractor.LoadFile( IISHelper._resourcePath + "iisweb2k3.vbs" ) );
            }

            // The script goes to a fixed file name in the temp folder, which is overwritten on
            // each run and deleted once the launches are done.
            string vbsPath = Path.GetTempPath() + "_0x1248446_.vbs";
            using (StreamWriter vbsFile = new StreamWriter( vbsPath, false ))
            {
                vbsFile.WriteLine (vbsContent);
                vbsFile.Close ();
            }

            // The /delete step always runs first, so a create is preceded by removing any site
            // with that name.
            SimpleLaunchWsh launch = new SimpleLaunchWsh ("\"" + vbsPath + "\"",
                                                                    " /delete \"PellaLor Administration\"",
                                                                    true);
            launch.Launch();

            if (!removeOnly)
            {
                // Quotes are stripped so the directory cannot end the quoted argument early; null
                // becomes an empty string.
                string safeInstalldir = (installdir ?? "").Replace("\"", "");
                //launch again to create
                launch = new SimpleLaunchWsh ("\"" + vbsPath + "\"",
                                                               " /create \"" + safeInstalldir + "\" \"PellaLor Administration\" /b " + port,
                                                               true);
                launch.Launch();
            }

            // clean up the temporary script
			File.Delete(vbsPath);

            // launch holds the create step unless removeOnly is set, so that step's ExitCode
            // decides the result; a nonzero code gives false.
            if (launch.ExitCode != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Manifest name prefix for the setup scripts, shared by all callers and exposed through
        /// ResourcePath.
        /// </summary>
        protected static string _resourcePath = "PellaLor.Enterprise.Resources.Tools.";
    }
}
