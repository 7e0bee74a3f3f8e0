using	PellaLor.Enterprise.Resources;
using	PellaLor.Enterprise.Tools.IO;
using	PellaLor.Enterprise.Tools.Service;
using	System;
using	System.Collections;
using	System.DirectoryServices;
using	System.IO;
using	System.Net;
using	System.Net.Sockets;
using	System.Reflection;
using	System.Text;

namespace PellaLor.Enterprise.Tools.IIS
{
	/// <summary>This class is responsible for configuring IIS.</summary>
	public class IISHelper
	{
		/// <summary>
		/// Prefix for embedded resource names; RunISSSetupScript appends the script file name
		/// directly, so a new value must still end with the separator dot.
		/// </summary>
		protected static string _resourcePath = "PellaLor.Enterprise.Resources.Tools.";
		private IISHelper(){}

		/// <summary>
		/// True only when OSInfo reports Windows2008; any other value keeps the ADSI code paths
		/// below.
		/// </summary>
		internal static bool IsIIS7 
		{
			get
			{
				switch (OSInfo.GetOperatingSystemType())
				{
					case OperatingSystemVersionEnum.Windows2008:
						return true;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// Gets or sets the name and path of the resource.
		/// </summary>
		public static string ResourcePath 
		{
			get 
			{ 
				return _resourcePath; 
			}

			set 
			{ 
				_resourcePath = value; 
			}
		}

		/// <summary>
		/// Reads the flag from the AppPools container rather than from a single pool; any failure
		/// while opening or converting yields false.
		/// </summary>
		internal static bool Enable32BitAppOnWin64 
		{
			get
			{
				DirectoryEntry appPool = null;
				try
				{
					appPool = new DirectoryEntry("IIS://localhost/w3svc/AppPools");
					return Convert.ToBoolean(appPool.Properties["Enable32BitAppOnWin64"].Value);
				}
				catch
				{
				}
				finally
				{
					if (appPool != null) 
					{
						appPool.Dispose();
						appPool = null ;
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
		/// Starts the recursive search at the W3SVC root with a fresh table; errors during the walk
		/// are swallowed and give an empty string, which callers treat as not found.
		/// </summary>
		internal static string LocateWebSite(string websiteName)
		{
			string	sWebSite = "";
			Hashtable parsedApplicationRoots = new Hashtable();
			DirectoryEntry dirEntry = null;
			try
			{
				dirEntry = new DirectoryEntry("IIS://localhost/w3svc");
				sWebSite = LocateWebSite(dirEntry, websiteName, ref parsedApplicationRoots);
			}
			catch (Exception)
			{}
			finally
			{
				if (dirEntry != null) 
				{
					dirEntry.Dispose();
					dirEntry = null ;
				}
			}
			return sWebSite;
		}


		/// <summary>
		/// Depth-first search returning the Path of the first entry whose name matches
		/// case-insensitively, whose AppRoot is non-empty and whose AppRoot is not a key of
		/// parsedApplicationRoots. For a web server the name comes from ServerComment, but the
		/// entry checked and descended into is its last IIsWebVirtualDir child; virtual and plain
		/// directories use their own Name. Other schema classes are skipped. Returns an empty
		/// string when nothing matches.
		/// </summary>
		internal static string LocateWebSite(DirectoryEntry parent, string sWebsiteName, ref Hashtable parsedApplicationRoots)
		{
			string	sWebSite = "";
			
			foreach (DirectoryEntry child in parent.Children)
			{
				bool useChild = true;
				string sWebsiteNameCandidate = null;
				DirectoryEntry tmpEntry = child;
				if (tmpEntry.SchemaClassName == "IIsWebServer")
				{
					sWebsiteNameCandidate = tmpEntry.Properties["ServerComment"].Value.ToString();
					foreach (DirectoryEntry tmpChild in child.Children)
					{
						if (tmpChild.SchemaClassName == "IIsWebVirtualDir")
						{
							tmpEntry = tmpChild;
						}
					}
				}
				else if (tmpEntry.SchemaClassName == "IIsWebVirtualDir" || tmpEntry.SchemaClassName == "IIsWebDirectory")
				{
					sWebsiteNameCandidate = tmpEntry.Name;
				}
				else
				{
					useChild = false;
				}
				if (useChild)
				{
					string appRoot = Convert.ToString(tmpEntry.Properties["AppRoot"].Value);
					if (!parsedApplicationRoots.ContainsKey(appRoot) && appRoot != String.Empty && sWebsiteNameCandidate != null && sWebsiteNameCandidate.ToLower() == sWebsiteName.ToLower())
					{
						sWebSite = tmpEntry.Path;
						return sWebSite;
					}
					sWebSite = LocateWebSite(tmpEntry, sWebsiteName, ref parsedApplicationRoots);
					// Each examined entry is disposed after its subtree is searched; a match found
					// deeper is returned at once without scanning later siblings.
					tmpEntry.Dispose();
					if (sWebSite.Length > 0)
					{
						return sWebSite;
					}
				}
			}
			return sWebSite;
		}
		
		
		/// <summary>
		/// Stop runs before start when both flags are set, giving a restart. Any exception returns
		/// false, while a site that cannot be found leaves the result true.
		/// </summary>
		private static bool StartStopWebsite(bool stop, bool start)
		{
			bool	bResult = true;
			if (IsIIS7)
				return IIS70Helper.StartStopWebsite(stop, start);

			DirectoryEntry dirEntry = null;
			try
			{
				string sWebsite = LocateWebSite("PellaLor Administration");

				if (sWebsite != null && sWebsite.Length > 0)
				{
					// The search yields the virtual root path; stripping a trailing /root gives
					// the server node that accepts stop and start, so a path ending in
					// .../W3SVC/1/Root becomes .../W3SVC/1. A path without that suffix is used
					// unchanged.
					int i = sWebsite.ToLower().IndexOf("/root");
					if (i == (sWebsite.Length - 5))
					{
						sWebsite = sWebsite.Substring(0,(sWebsite.Length-5));
					}

					dirEntry = new DirectoryEntry(sWebsite);
					if (stop)
					{
						dirEntry.Invoke("stop");
					}
					if (start)
					{
						dirEntry.Invoke("start");
					}
				}
			}
			catch (Exception)
			{
				bResult = false;
			}
			finally
			{
				if (dirEntry != null) 
				{
					dirEntry.Dispose();
					dirEntry = null ;
				}
			}
			return bResult;
		}


		public static bool StopWebsite()
		{
			return StartStopWebsite(true, false);
		}

		public static bool StartWebsite()
		{
			return StartStopWebsite(false, true);
		}


		public static bool RecycleApplicationPool()
		{
			return RecycleApplicationPool("PellaLorApplicationPool");
		}          


		public static bool RecycleApplicationPool(string poolName)
		{
			bool bResult = true;
			if (IsIIS7)
				return IIS70Helper.RecycleApplicationPool(poolName);				

			// On OS version 5.0 the pool step is skipped and true is returned without touching
			// IIS.
			if ((Environment.OSVersion.Version.Major != 5) || (Environment.OSVersion.Version.Minor != 0))
			{
				DirectoryEntry dirEntryPool = null;
				DirectoryEntry dirEntryApplicationPool = null;
				try
				{
					dirEntryPool = new DirectoryEntry("IIS://localhost/W3SVC/AppPools");
					if (dirEntryPool != null)
					{
						// If the pool is not found nothing is recycled and the result stays true.
						string appPool = LocateAppPool(poolName);
						if (appPool != null && appPool.Length > 0)
						{
							dirEntryApplicationPool = new DirectoryEntry(appPool);
							dirEntryApplicationPool.Invoke("Recycle",null);
						}
					}						
				}
				catch (Exception)
				{
					bResult = false;
				}
				finally
				{
					if (dirEntryApplicationPool != null) 
					{
						dirEntryApplicationPool.Dispose();
						dirEntryApplicationPool = null ;
					}
					if (dirEntryPool != null) 
					{
						dirEntryPool.Dispose();
						dirEntryPool = null ;
					}
				}
			}
			return bResult;
		}


		/// <summary>
		/// The comparison is case-sensitive, and if several children matched, the last one wins.
		/// Returns an empty string when none matches or the container cannot be read.
		/// </summary>
		private static string LocateAppPool(string poolName)
		{
			String pool = "";
			DirectoryEntry appPools = null;

			try
			{
				appPools = new DirectoryEntry("IIS://localhost/W3SVC/AppPools");
				foreach (DirectoryEntry entry in appPools.Children)
				{
					if (entry.Name == poolName)
					{
						pool = entry.Path;
					}
				}
			}
			catch (Exception)
			{
				pool = "";
			}
			finally
			{
				if (appPools != null) 
				{
					appPools.Dispose();
					appPools = null ;
				}
			}
			return pool;
		}


		internal static bool DeleteAppPool()
		{
			return DeleteAppPool("PellaLorApplicationPool");
		}          


		internal static bool DeleteAppPool(string poolName)
		{
			bool bResult = true;

			if (IsIIS7)
				return IIS70Helper.DeleteAppPool(poolName);				

			if ((Environment.OSVersion.Version.Major != 5) || (Environment.OSVersion.Version.Minor != 0))
			{
				DirectoryEntry dirEntryPool = null;
				DirectoryEntry dirEntryApplicationPool = null;
				try
				{
					dirEntryPool = new DirectoryEntry("IIS://localhost/W3SVC/AppPools");
					if (dirEntryPool != null)
					{
						string appPool = LocateAppPool(poolName);
						if (appPool != null && appPool.Length > 0)
						{
							dirEntryApplicationPool = new DirectoryEntry(appPool);
							// DeleteTree removes the pool entry together with any child entries.
							dirEntryApplicationPool.DeleteTree();
						}
					}						
				}
				catch (Exception)
				{
					bResult = false;
				}
				finally
				{
					if (dirEntryApplicationPool != null) 
					{
						dirEntryApplicationPool.Dispose();
						dirEntryApplicationPool = null ;
					}
					if (dirEntryPool != null) 
					{
						dirEntryPool.Dispose();
						dirEntryPool = null ;
					}
				}
			}
			return bResult;
		}


		internal static bool CreateAppPool()
		{
			// Removing any existing pool with the same name first keeps Children.Add from meeting
			// a duplicate.
			DeleteAppPool();
			return CreateAppPool("PellaLorApplicationPool");
		}          


		internal static bool CreateAppPool(string poolName)
		{
			bool bResult = true;
			if (IsIIS7)
				return IIS70Helper.CreateAppPool(poolName);				

			DirectoryEntry dirEntryPool = null;
			DirectoryEntry dirEntryApplicationPool = null;
			try
			{
				dirEntryPool = new DirectoryEntry("IIS://localhost/W3SVC/AppPools");

				// The new pool gets the IISApplicationPool schema class; the identity type is
				// written as a string and only stored once CommitChanges runs.
				dirEntryApplicationPool = dirEntryPool.Children.Add(poolName,"IISApplicationPool");
				dirEntryApplicationPool.Properties["AppPoolIdentityType"][0] = "2";
				dirEntryApplicationPool.CommitChanges();
			
			}
			catch (Exception)
			{
				bResult = false;
			}
			finally
			{
				if (dirEntryApplicationPool != null) 
				{
					dirEntryApplicationPool.Dispose();
					dirEntryApplicationPool = null ;
				}
				if (dirEntryPool != null) 
				{
					dirEntryPool.Dispose();
					dirEntryPool = null ;
				}
			}
			return bResult;
		}


		public static bool SetHTTPKeepAlive()
		{
			bool bResult = true;
			// On IIS 7 keep-alive is left as configured and true is returned.
			if (IsIIS7)
				return bResult;

			DirectoryEntry dirEntry = null;
			try
			{
				string sWebsite = LocateWebSite("PellaLor Administration");

				if (sWebsite != null && sWebsite.Length > 0)
				{
					int i = sWebsite.ToLower().IndexOf("/root");
					if (i == (sWebsite.Length - 5))
					{
						sWebsite = sWebsite.Substring(0,(sWebsite.Length-5));
					}

					dirEntry = new DirectoryEntry(sWebsite);
					dirEntry.Properties["AllowKeepAlive"].Value = true;
					dirEntry.CommitChanges();
				}

				bResult = true;
			}
			catch (Exception)
			{
				bResult = false;
			}
			finally
			{
				if (dirEntry != null) 
				{
					dirEntry.Dispose();
					dirEntry = null ;
				}
			}
			return bResult;
		}

		public static bool SetAppPool()
		{
			bool bResult = true;
			if (IsIIS7)
				return IIS70Helper.SetAppPool();				

			if ((Environment.OSVersion.Version.Major != 5) || (Environment.OSVersion.Version.Minor != 0))
			{
				// The website is bound to the pool only after the pool was recreated; the
				// AppPoolId written below must match the name CreateAppPool used.
				if (CreateAppPool())
				{
					DirectoryEntry dirEntry = null;
					try
					{
						string sWebsite = LocateWebSite("PellaLor Administration");

						if (sWebsite != null && sWebsite.Length > 0)
						{
							int i = sWebsite.ToLower().IndexOf("/root");
							if (i == (sWebsite.Length - 5))
							{
								sWebsite = sWebsite.Substring(0,(sWebsite.Length-5));
							}

							dirEntry = new DirectoryEntry(sWebsite);
							dirEntry.Properties["AppPoolId"].Value = "PellaLorApplicationPool";
							dirEntry.Properties["AllowKeepAlive"].Value = true;
							dirEntry.CommitChanges();
						}

						bResult = true;
					}
					catch (Exception)
					{
						bResult = false;
					}
					finally
					{
						if (dirEntry != null) 
						{
							dirEntry.Dispose();
							dirEntry = null ;
						}
					}
				}
			}
			return bResult;
		}


		internal static int PortTest(int initialPort, string serverName)
		{
			return PortTest(initialPort, serverName, new int[]{});
		}

		/// <summary>
		/// Returns the first port, counting up from the greater of initialPort and 1025, that is
		/// not in ignorePorts and can be bound on the first address resolved for serverName.
		/// Example: initialPort 2404 with ignorePorts {2404,0} sorts to {0,2404}, the scan moves to
		/// 2405, and if binding there throws the loop tries 2406.
		/// </summary>
		internal static int PortTest(int initialPort, string serverName, int[] ignorePorts)
		{
			int[] builtInPorts = new int[] { };

			int port = initialPort;
			if (port <= 1024)
			{
				port = 1025;
			}

			// Copies the fixed list and the caller's ports into a new array, so the sort below
			// leaves the caller's array untouched.
			int[] combined = new int[builtInPorts.Length + ignorePorts.Length];
			int j = 0;
			foreach (int port1 in builtInPorts)
			{
				combined[j] = port1;
				j++;
			}
			foreach (int port2 in ignorePorts)
			{
				combined[j] = port2;
				j++;
			}
			ignorePorts = combined;

			System.Array.Sort(ignorePorts);

			bool bInUse = true;
			do
			{
				try
				{
					// Ascending order lets one pass step over consecutive ignored ports: with
					// {2405,2406}, port 2405 becomes 2406 and then 2407.
					for (int i = 0; i != ignorePorts.Length; i++)
					{
						if (ignorePorts[i] == port)
						{
							port++;
						}
					}

					// A successful Start means the port was free; a bind failure or DNS error
					// lands in the catch, which moves to the next port, so the loop repeats until
					// a bind works.
					IPAddress Address = Dns.GetHostEntry(serverName).AddressList[0];

					TcpListener tcpListener = new TcpListener(new IPEndPoint(Address, port));
					tcpListener.Start();
					tcpListener.Stop();
					tcpListener = null;

					bInUse = false;
				}
				catch
				{
					port++;
				}
			}
			while (bInUse);
			return port;
		}

		internal static int CheckPort(int defaultPort, string regPath, string regName)
		{
			return CheckPort(defaultPort, regPath, regName, new int[]{});
		}

		internal static int CheckPort(int defaultPort, string regPath, string regName, int[] ignorePorts)
		{
			bool result = true;
			return CheckPort(defaultPort, regPath, regName, ignorePorts, true, out result);
		}

		/// <summary>
		/// A changed port reports false and, when allowed, is written as a string under HKLM. An
		/// unchanged port removes the stored value, with false as the second DeleteValue argument
		/// so a missing value is not an error. A missing key skips the registry step.
		/// </summary>
		internal static int CheckPort(int defaultPort, string regPath, string regName, int[] ignorePorts, bool chooseNewPortsAutomatically, out bool checkResult)
		{
			checkResult = true;
			Microsoft.Win32.RegistryKey regKey = null;
			int port = PortTest(defaultPort, "localhost", ignorePorts);
			if (defaultPort != port)
			{
				checkResult = false;
				if (chooseNewPortsAutomatically)
				{
					regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath, true);
					if (regKey != null)
					{
						regKey.SetValue(regName, Convert.ToString(port));
						regKey.Close();
						regKey = null;
					}
				}
			}
			else
			{
				regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath, true);
				if (regKey != null)
				{
					regKey.DeleteValue(regName, false);
					regKey.Close();
					regKey = null;
				}
			}
			return port;
		}

		public static void CheckPorts()
		{
			CheckPorts(true);
		}

		public static bool CheckPorts (bool chooseNewPortsAutomatically)
		{
			return CheckPorts(chooseNewPortsAutomatically, true, true, true);
		}

		/// <summary>
		/// Each found port is stored in ignorePorts so the next check skips it: the engine check
		/// avoids the admin port and the remoting check avoids both. Unset slots hold 0, which
		/// never collides because probing starts at 1025. The remoting port is not stored. Returns
		/// false if any checked port had to change.
		/// </summary>
		public static bool CheckPorts (bool chooseNewPortsAutomatically, bool checkAdmin, bool checkEngine, bool checkRemoting)
		{
			bool checkResult = true;
			bool checkSingleResult = false;

			int[] ignorePorts = new int[2];
			if (checkAdmin)
			{
				ignorePorts[0] = CheckPort(2404, @"SOFTWARE\PellaLor\Installation", "AdministrationPort", ignorePorts, chooseNewPortsAutomatically, out checkSingleResult);
				if (!checkSingleResult) {
					checkResult = false;
				}
			}

			if (checkEngine)
			{
				ignorePorts[1] = CheckPort(2412, @"Software\PellaLor\Enterprise\Settings", "EnginePort", ignorePorts, chooseNewPortsAutomatically, out checkSingleResult);
				if (!checkSingleResult) {
					checkResult = false;
				}
			}

			if (checkRemoting)
			{
				CheckPort(2410, @"Software\PellaLor\Enterprise\Modules\E000835D-EEFB-41e2-AFEA-D77C7795C78D", "Remoting", ignorePorts, chooseNewPortsAutomatically, out checkSingleResult);
				if (!checkSingleResult) {
					checkResult = false;
				}
			}
			return checkResult;
		}

		public static string GetAdministrationLocation() 
		{
			string administrationLocation = "localhost";
			Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PellaLor\Installation");
			if (regKey != null)
			{
				// A registry value replaces the default; an absent key or value keeps localhost.
				administrationLocation = Convert.ToString(regKey.GetValue("AdministrationLocation", administrationLocation));
				regKey.Close();
				regKey = null;
			}
			return administrationLocation;
		}

		public static int GetAdministrationPort() 
		{
			int administrationPort = 2404;
			Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PellaLor\Installation");
			if (regKey != null)
			{
				// Convert.ToInt32 also parses the string form that CheckPort writes.
				administrationPort = Convert.ToInt32(regKey.GetValue("AdministrationPort", administrationPort));
				regKey.Close();
				regKey = null;
			}
			return administrationPort;
		}

		public static bool InstallAdministrationWeb() 
		{
			bool installResult = true;
			try 
			{
				if (IsIIS7)
					return IIS70Helper.InstallAdministrationWeb();

				// Installs only when the W3SVC service exists and is not disabled; otherwise
				// returns false.
				if (ServiceHelper.CheckServiceInstalled("W3SVC") && !ServiceHelper.CheckServiceDisabled("W3SVC")) 
				{
					// The web root is the parent of the entry assembly's folder, so an executable
					// in X\bin gives X.
					string webPath = Directory.GetParent(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location)).FullName;
					installResult = RunISSSetupScript(webPath);
					Type oShell = Type.GetTypeFromProgID("WScript.Shell");
					object oShellObject = Activator.CreateInstance(oShell);
					// WScript.Shell Run with window style 0 and waiting enabled runs aspnet_regiis
					// -ir hidden and blocks until it exits; its exit code is not read.
					oShell.InvokeMember("Run", BindingFlags.InvokeMethod, null, oShellObject, new object[] {
						FrameWorkHelper.GetFrameworkPath("2.0",false,true) + @"\aspnet_regiis.exe -ir",0,true});
					// Only the setup script result and exceptions set the return value; the
					// results of these configuration calls are not checked.
					SetAppPool();
					SetHTTPKeepAlive();
					FrameWorkHelper.ConfigureFramework();
					FrameWorkHelper.EnableASPNet();

					StartWebsite();
				}
				else 
				{
					installResult = false;
				}
			}
			catch (Exception) 
			{				
				installResult = false;
			}
			return installResult;
		}

		public static bool RemoveAdministrationWeb() 
		{
			if (IsIIS7)
				return IIS70Helper.RemoveAdministrationWeb();

			if (ServiceHelper.CheckServiceInstalled("W3SVC") && !ServiceHelper.CheckServiceDisabled("W3SVC")) {
				// Runs the script in delete-only mode with an empty install folder, then removes
				// the pool; the pool deletion result does not affect the return value.
				bool removeResult = RunISSSetupScript("", true);
				DeleteAppPool();
				return removeResult;
			}
			return false;
		}

		public static bool RunISSSetupScript(string installdir)
		{
			return RunISSSetupScript(installdir, false);
		}

		public static bool RunISSSetupScript(string installdir, int port) 
		{
			return RunISSSetupScript(installdir, port, false);
		}

		public static bool RunISSSetupScript(string installdir, bool removeOnly) 
		{
			return RunISSSetupScript(installdir, GetAdministrationPort(), removeOnly);
		}
        
		/// <summary>
		/// Picks one script for OS version 5.0 and another otherwise, decodes it from code page
		/// 1252, writes it to a temp file and runs it once to delete the site and, unless
		/// removeOnly, again to create it on the given port. The exit code checked is that of the
		/// last run, so with removeOnly it is the delete's, otherwise the create's; the temp file
		/// is removed before that check.
		/// </summary>
		public static bool RunISSSetupScript(string installdir, int port, bool removeOnly)
		{
			string strVBSFileContents = "";
			if (((Environment.OSVersion.Version.Major == 5)	&& (Environment.OSVersion.Version.Minor == 0)))
			{
				strVBSFileContents = Encoding.GetEncoding(1252).GetString(ResourceExtractor.LoadFile(_resourcePath + @"iisweb2k.vbs"));

			}
			else
			{
				strVBSFileContents = Encoding.GetEncoding(1252).GetString(ResourceExtractor.LoadFile(_resourcePath + @"iisweb2k3.vbs"));
			}
			
			// The temp file name is fixed, and append is false, so each call overwrites the
			// previous script.
			string strTemp = System.IO.Path.GetTempPath() + "_0x1248446_.vbs";
			using (StreamWriter sw = new StreamWriter(strTemp, false))
			{
				sw.WriteLine(strVBSFileContents);
				sw.Close();
			}

			SimpleLaunchWsh o = new SimpleLaunchWsh("\"" + strTemp + "\"", " /delete \"PellaLor Administration\"", true);
			o.Launch();

			if (!removeOnly) 
			{
				o = new SimpleLaunchWsh("\"" + strTemp + "\"", " /create \"" + installdir + "\" \"PellaLor Administration\" /b " + port, true);
				o.Launch();
			}
			
			File.Delete(strTemp);
			if (o.ExitCode != 0) 
			{
				return false;
			}
			return true;
		}
	}
}
