/*
 * Registers, unregisters and configures the installer's COM+ components by running the .NET
 * framework's RegSvcs.exe through WScript.Shell and by editing the COM+ Admin catalog. The public
 * RegisterCOMPlus, RemoveCOMPlus and COMPlusSetIdentity methods each act on a base component and,
 * depending on Environment's Exchange version, on a second one. A failure on one component makes
 * the overall result false but does not skip the other. Every low-level step appends exactly one
 * ActionState to the caller's actionList, marked as a severe error on failure, so callers read the
 * outcome from both the return value and that list.
 */
namespace PellaLor.Enterprise.PostInstallation
{
	using System;
	using System.IO;
	using System.Collections;
	using PellaLor.Enterprise.Tools;
	using PellaLor.Enterprise.MailServer;
	
	using PellaLor.Enterprise.Tools.Service;
	using PellaLor.Enterprise.Tools.IIS;
	using Environment = PellaLor.Enterprise.Environment;

	/// <summary>
	///  Provides COM Helper function
	/// </summary>
	public class COMHelper
	{
		/// <summary>
		/// Private constructor; every member is static, so the class is never instantiated.
		/// </summary>
		private COMHelper()
		{
		}

		/// <summary>
		/// Starts the COMSysApp service only when the OS product type contains "Small business" or
		/// the OS name contains "Windows Server 2003" (case-sensitive matches); on any other system
		/// it returns true without touching services.
		/// </summary>
		private static bool EnsureCOMPlusSystemRunning()
		{
			bool res = true;
			bool isSBS = (OSInfo.GetOSProductType().IndexOf("Small business") != -1);
			bool isS2003 = (OSInfo.GetOSName().IndexOf("Windows Server 2003") != -1);

			if (isSBS || isS2003)
			{
				res = ServiceHelper.StartService("COMSysApp");
			}

			return res;
		}

		/// <summary>
		/// Uninstall COM+ Component for all versions of Exchange
		/// </summary>
		public static bool RemoveCOMPlus(ref ArrayList actionList)
		{
			bool sfeeResult = true;

			// The first component is unregistered in every case; its failure only lowers the
			// result, so the Exchange step below still runs.
			if (!RemoveCOMPlus(
				"SfEExSi.dll",
				"2.0",
				ref actionList))
			{
				sfeeResult = false;
			}

			if (Environment.ExchangeVersionNumber >= 80)
			{
				// Restart the Service to unlock the DLL
				if (ServiceHelper.CheckServiceInstalled("MSExchangeTransport"))
				{
					ServiceHelper.RestartService("MSExchangeTransport");
				}

				if (!RemoveCOMPlus(
					"PellaLor.Enterprise.Exchange.v8.dll",
					"2.0",
					ref actionList))
				{
					sfeeResult = false;
				}
			}

			return sfeeResult;
		}

		static public bool RemoveCOMPlus(
			string comPlusFileName, 
			string frameworkVersion, 
			ref ArrayList actionList)
		{
			// The "/u" switch makes RegSvcs uninstall the component; RegisterCOMPlus passes an
			// empty string instead, which adds no switch to the command line.
			return RunREGSVCS(comPlusFileName, frameworkVersion, "/u", ref actionList);
		}

		/// <summary>
		/// Register COM+ Component for all versions of Exchange
		/// </summary>
		public static bool RegisterCOMPlus(ref ArrayList actionList)
		{		
			bool sfeeResult = true;

			if (!RegisterCOMPlus(
					"SfEExSi.dll",
					"2.0",
					ref actionList))
			{
				sfeeResult = false;
			}

			// Uses the same threshold of 80 as RemoveCOMPlus, so both methods handle the same pair
			// of components.
			if ((Environment.ExchangeVersionNumber >= 80))
			{
				if (!RegisterCOMPlus(
						"PellaLor.Enterprise.Exchange.v8.dll",
						"2.0",
						ref actionList))
				{
					sfeeResult = false;
				}			
			}
			return sfeeResult;
		}

		private static bool RegisterCOMPlus(
			string comPlusFileName, 
			string frameworkVersion, 
			ref ArrayList actionList)
		{
			return RunREGSVCS(
				comPlusFileName, 
				frameworkVersion, 
				"", 
				ref actionList);
		}

		// runs RegSvcs.exe of the given framework version on the component
		private static bool RunREGSVCS(
			string comPlusFileName, 
			string frameworkVersion, 
			string param, 
			ref ArrayList actionList)
		{
			bool retVal = true;			
			// returns the path where this file is
			string ExecutablePath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
			// path of the requested dotnet framework version
			string DotNetPath = FrameWorkHelper.GetFrameworkPath(frameworkVersion, true, false);

			// instantiate the WScript Shell - to run a command line
			Type WShellType = Type.GetTypeFromProgID("WScript.Shell");
			object WShell = Activator.CreateInstance(WShellType);			
			ActionState actionSFEEntrycheckdll = new ActionState("Register Exchange COM+ Component " + comPlusFileName);

			try
			{
				// The COM+ system application check runs before RegSvcs; if starting that service
				// fails, the thrown exception is recorded exactly like a RegSvcs failure.
				if(!EnsureCOMPlusSystemRunning())
				{
					throw new Exception("COM+ mail functioning");
				}

				// command line to be run
				string strCommLine = 
					Path.Combine(DotNetPath, @"RegSvcs.exe") + 
					(param.Length > 0 ? " " + param : "") + 
					" \"" + 
					Path.Combine(ExecutablePath, comPlusFileName) +
					"\"";
				
				// start a console
				object exitCode = WShellType.InvokeMember(
					"Run", 
					System.Reflection.BindingFlags.InvokeMethod, 
					null, 
					WShell, 
					new Object[3] {strCommLine, 0, true});				
				// Run with window style 0 and wait set to true hides the console and blocks until
				// RegSvcs ends, returning its exit code. For example, unregistering SfEExSi.dll
				// runs <framework dir>\RegSvcs.exe /u "<installer dir>\SfEExSi.dll"; any nonzero
				// code becomes an exception.
				if (Convert.ToInt32(exitCode) != 0)
				{
					throw new Exception("RegSvcs exited with code " + exitCode);
				}
			}
			catch (Exception ex)
			{
				actionSFEEntrycheckdll.Error = ActionState.ERRORTYPE.SEVERE_ERROR;
                actionSFEEntrycheckdll.ErrorMessage = TextResourceHelper.GetTextResource("SEM-PI-Installing", 50, "Failed to register COM+ component.");
				actionSFEEntrycheckdll.ErrorException = ex;
				retVal = false;
			}
			
			// Added on both the success and the failure path, so each call contributes one entry.
			actionList.Add(actionSFEEntrycheckdll);
			return retVal;
		}

		static public bool COMPlusSetIdentity(string username, string password, string domain, ref ArrayList actionList)
		{
			bool sfeeResult = true;

			if (!COMPlusSetIdentity(
					"PellaLor for Microsoft Exchange",
					username,
					password,
					domain,
					ref actionList))
			{
				sfeeResult = false;
			}
			else
			{
				// Indicate that credentails changed
                Microsoft.Win32.RegistryKey modules = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\PellaLor\Enterprise\Modules\E000835D-EEFB-41e2-AFEA-D77C7795C78D", true);
                // If the module key does not exist, the flag is not written and success is still
                // reported.
                if (modules != null)
                {
                    // SetValue stores a bool as the string "True", not as a number.
                    modules.SetValue("COMCredentialsChanged", true);
                    modules.Close();
                    modules = null;
                }
			}

			// Unlike the register and remove paths, this checks for exactly Exchange 2007 rather
			// than a version number of 80 or more.
			if ((Environment.ExchangeVersion == ExchangeServerVersion.E2007)) 
			{ 
				if (!COMPlusSetIdentity(
						"PellaLor for Microsoft Exchange 2007",
						username,
						password,
						domain,
						ref actionList))
				{
					sfeeResult = false;
				}
			}

			return sfeeResult;    
		}

		/// <summary>
		/// Configures the COM+ Application
		/// </summary>
		/// <param name="comPlusName">COM+ Application Name</param>
		/// <param name="username">Account name for the COM+ Application</param>
		/// <param name="password">Account password for the COM+ Application</param>
		/// <param name="domain">Account domain for the COM+ Application</param>
		/// <param name="actionList">Action list to log actions to</param>
		/// <returns>True if success, else False</returns>
		static private bool COMPlusSetIdentity(
				string comPlusName,
				string username, 
				string password, 
				string domain, 
				ref ArrayList actionList)
		{
			bool result = true;
			ActionState configCOMActionState = new ActionState("Configure COM+ Component " + comPlusName);
			
			try
			{
				Microsoft.COM.ComAdmin.COMAdminCatalog comAdminCatalog = new Microsoft.COM.ComAdmin.COMAdminCatalogClass();
				// Connects to the local machine's COM+ catalog; Populate must run before the
				// Applications collection holds any entries.
				comAdminCatalog.Connect(System.Environment.MachineName);

				Microsoft.COM.ComAdmin.COMAdminCatalogCollection applicationsObj = comAdminCatalog.GetCollection("Applications") as Microsoft.COM.ComAdmin.COMAdminCatalogCollection;
				applicationsObj.Populate();

				for (int x = 0; x < applicationsObj.Count; x++)
				{
					Microsoft.COM.ComAdmin.COMAdminCatalogObject objApplication = applicationsObj[x] as Microsoft.COM.ComAdmin.COMAdminCatalogObject;

					// Names are compared case-insensitively via ToLower, and only the first match
					// is changed. If no application matches, nothing is saved and the method still
					// returns true.
					if (objApplication.Name.ToString().ToLower() == comPlusName.ToLower())
					{
						// Shutting the application down before changing its identity means no
						// running instance keeps the old account.
						comAdminCatalog.ShutdownApplication(comPlusName);

						objApplication.set_Value("Identity", domain + @"\" + username);
						objApplication.set_Value("Password", password);

						applicationsObj.SaveChanges();

						break;
					}
				}
			}
			catch (Exception ex)
			{
				result = false;
				configCOMActionState.Error = ActionState.ERRORTYPE.SEVERE_ERROR;
                configCOMActionState.ErrorMessage = TextResourceHelper.GetTextResource("SEM-PI-Installing", 51, "Faild to configure component.");
				configCOMActionState.ErrorException = ex;
			}

			actionList.Add(configCOMActionState);

			return result;
		}
	}
}
