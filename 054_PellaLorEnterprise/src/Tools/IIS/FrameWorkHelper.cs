/*
 * Prepares IIS to run ASP.NET for the product. It reads two product settings from the registry (a
 * 64-bit flag and a framework version) and builds the path of the matching .NET Framework folder.
 * It runs aspnet_regiis.exe through the WScript.Shell COM object, either to bind the located web
 * site to framework 2.0 or to grant the NETWORK SERVICE account access. EnableASPNet also turns on
 * the ASP.NET web service extension through the IIS metabase on servers older than IIS7.
 * GetInstallPathAndConfigureAspNetIfNeeded finds the ASP.NET install folder for the loaded
 * System.Web and writes any missing ASP.NET registry entries.
 */
using System;	
using Microsoft.Win32;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Web;
using System.DirectoryServices;
using System.Security.Principal;


namespace PellaLor.Enterprise.Tools.IIS
{
	/// <summary>
	/// Holds only static members, and the private constructor keeps it from being instantiated.
	/// </summary>
	public class FrameWorkHelper
    {
        #region private constructor
		private FrameWorkHelper()
		{
		}
        #endregion

 
        #region internal methods
        /// <summary>
        /// Reads the Is64Bit flag under the product's Settings key, giving false when the key or
        /// value is missing; GetFrameworkPath uses it to choose between Framework and Framework64.
        /// </summary>
        internal static bool Is64Bit
        {
            get
            {
                bool retval = false;
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\PellaLor\Enterprise\Settings");
                if (key != null)
                {
                    retval = Convert.ToBoolean(key.GetValue("Is64Bit", false));
                    key.Close();
                    key = null;
                }
                return retval;
            }
        }
        #endregion

		/// <summary>
		/// Returns the product's FrameworkVersion setting, or "1.1" when the key or value is
		/// absent; callers compare the result with "1.1" and "2.0" exactly.
		/// </summary>
		public static string GetSEMFrameworkVersion()
		{
			string version = "1.1";
			RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\PellaLor\Installation");
			if (key != null)
			{
				version = Convert.ToString(key.GetValue("FrameworkVersion", "1.1"));
				key.Close();
				key = null;
			}
			return version;
		}

		public static void ConfigureFramework()
		{
			// Nothing runs when no web site is found, whether the path is null or empty.
			string websiteFolder = IISHelper.LocateWebSite();
			if (websiteFolder != null && websiteFolder.Length > 0)
			{
				SwitchFrameworkVersion(websiteFolder);
			}
		}

		private static bool SwitchFrameworkVersion(string rootPath)
		{
			bool done = false;
			try
			{
				int index = rootPath.IndexOf("w3svc");
				if (index != -1) rootPath = rootPath.Substring(index);

                Type typeWshShell = Type.GetTypeFromProgID("WScript.Shell");
				Object objWshShell = Activator.CreateInstance(typeWshShell);
                // Run takes the command line, window style 0 (hidden) and true to wait for the
                // tool to finish. Quotes are stripped from the path so that it can be wrapped in
                // quotes itself.
                typeWshShell.InvokeMember("Run", System.Reflection.BindingFlags.InvokeMethod, null, objWshShell,
					new Object[] { GetFrameworkPath("2.0", false, true) + "\\aspnet_regiis.exe -s \"" + rootPath.Replace("\"", "") + "\"", 0, true });

				// done reports only that the command was launched, not the tool's exit code; any
				// exception, such as a missing ProgID, gives false.
				done = true;
			}
			catch (Exception)
			{
				done = false;
			}
			return done;
		}

		public static bool EnableASPNet()
		{
			bool ok = true;

			if (!IISHelper.IsIIS7)
			{
				// Windows 2000 (OS version 5.0) skips the extension step, leaving ok true.
				if (System.Environment.OSVersion.Version.Major != 5 || System.Environment.OSVersion.Version.Minor != 0) /* not for win2000 */
				{
					string version = "ASP.NET v1.1.4322";
					// Any version other than "1.1" or "2.0" keeps the 1.1 extension name.
					switch(GetSEMFrameworkVersion())
					{
						case "1.1":
							version = "ASP.NET v1.1.4322";
							break;
						case "2.0":
							version = "ASP.NET v2.0.50727";
							break;
					}
                 
					DirectoryEntry w3svc = null;
					try
					{
						w3svc = new DirectoryEntry("IIS://localhost/w3svc");
						if (w3svc != null)
						{
							// Enables the named extension on the local web service, and SetInfo
							// writes the change to the metabase; any failure sets ok to false.
							w3svc.Invoke("EnableWebServiceExtension", new object[] { version });
							w3svc.Invoke("SetInfo", new object[] {});
						}
						else
						{
							ok = false;
						}
					}
					catch (Exception)
					{
						ok = false;
					}
					finally
					{
						if (w3svc != null)
						{
							w3svc.Dispose();
							w3svc = null;
						}
					}
				}
			}

            //give permissions to .NET FRAMEWORK 2.0
            if (FrameWorkHelper.GetSEMFrameworkVersion() == "2.0")
            {
                // This step runs on every IIS version, and its outcome does not affect the return
                // value, which reflects only the extension step.
                Type typeWshShell = Type.GetTypeFromProgID("WScript.Shell");
                Object objWshShell = Activator.CreateInstance(typeWshShell);
                typeWshShell.InvokeMember("Run", System.Reflection.BindingFlags.InvokeMethod, null, objWshShell,
                    new Object[] { GetFrameworkPath("2.0", false, true) + "\\aspnet_regiis.exe -ga \"NT AUTHORITY\\NETWORK SERVICE\"", 0, true });
            }

			return ok;
		}

		public static string GetFrameworkPath(string version)
		{
			return GetFrameworkPath(version, false, false);
		}

		public static string GetFrameworkPath(string version, bool forCOMPlusRegistration, bool forASPNETRegistration)
		{
            // Framework64 is chosen only for version "2.0" on a 64-bit install, and only when
            // registering COM+ or when registering ASP.NET while 32-bit applications are not
            // enabled. For example, ("2.0", false, true) with Is64Bit true and
            // Enable32BitAppOnWin64 false gives Framework64.
            string framework = ((forCOMPlusRegistration && Is64Bit && version == "2.0") || (forASPNETRegistration && Is64Bit && !IISHelper.Enable32BitAppOnWin64 && version == "2.0")) ? "Framework64" : "Framework";
            // Any version other than "1.1" maps to v2.0.50727; with windir C:\Windows the result
            // is C:\Windows\Microsoft.Net\Framework64\v2.0.50727. A folder that does not exist
            // yields an empty string.
            string frameworkFolder = string.Format(@"{0}\Microsoft.Net\{1}\{2}", System.Environment.GetEnvironmentVariable("windir"), framework, (version == "1.1") ? "v1.1.4322" : "v2.0.50727");
            if (Directory.Exists(frameworkFolder))
            {
                return frameworkFolder;
            }
            else
            {
                return "";
            }
		}

        public static string GetInstallPathAndConfigureAspNetIfNeeded()
        {
            RegistryKey upperKey = null;
            RegistryKey key = null;
            RegistryKey upperKey2 = null;
            string installRoot = null;

            try
            {
                // Takes the file version of the module holding HttpRuntime, that is the System.Web
                // in use, for example 2.0.50727.3053.
                FileVersionInfo v = FileVersionInfo.GetVersionInfo(typeof(System.Web.HttpRuntime).Module.FullyQualifiedName);
                string version = string.Format("{0}.{1}.{2}.{3}",
                    v.FileMajorPart, v.FileMinorPart, v.FileBuildPart, v.FilePrivatePart);

                string versionKeyName = @"Software\Microsoft\ASP.NET\" + version;

                // For any version not starting with 1.0, the last part is replaced by 0, so the
                // key becomes Software\Microsoft\ASP.NET\2.0.50727.0.
                if (!version.StartsWith("1.0."))
                {
                    versionKeyName = versionKeyName.Substring(0, versionKeyName.LastIndexOf('.') + 1) + "0";
                }

                key = Registry.LocalMachine.OpenSubKey(versionKeyName);
                if (key != null)
                {
                    installRoot = Convert.ToString(key.GetValue("Path", ""));
                }
                else
                {
                    // When there is no version key, the parent ASP.NET key is created with RootVer
                    // set to the full version, but only if it is missing too.
                    upperKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\ASP.NET");
                    if (upperKey == null)
                    {
                        upperKey = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\ASP.NET");
                        upperKey.SetValue("RootVer", version);
                    }
                }
                if (installRoot == null || installRoot.Length == 0)
                {
                    // Builds the folder name from the first three parts, for example v2.0.50727,
                    // under the .NETFramework InstallRoot with any trailing backslash removed.
                    string dotnetversion = "v" + version.Substring(0, version.LastIndexOf('.'));
                    upperKey2 = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\.NETFramework");
                    string baseInstallRoot = Convert.ToString(upperKey2.GetValue("InstallRoot", ""));
                    if (baseInstallRoot.EndsWith(@"\"))
                    {
                        baseInstallRoot = baseInstallRoot.Substring(0, baseInstallRoot.Length - 1);
                    }

                    // Creates or opens the version key and records Path and the aspnet_isapi.dll
                    // location, so that later calls read them directly.
                    key = Registry.LocalMachine.CreateSubKey(versionKeyName);

                    installRoot = baseInstallRoot + @"\" + dotnetversion;
                    key.SetValue("Path", installRoot);
                    key.SetValue("DllFullPath", installRoot + @"\" + "aspnet_isapi.dll");
                }
            }
            catch
            {
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
                if (upperKey != null)
                {
                    upperKey.Close();
                }
                if (upperKey2 != null)
                {
                    upperKey2.Close();
                }
            }
            // Registry errors are swallowed, so the result is null or empty if a step failed
            // before a path was built.
            return installRoot;
        }
	}
}
