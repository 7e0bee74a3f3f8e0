/*
 * Finds .NET Framework directories and configures ASP.NET for the product's IIS site. Values in
 * the product's own registry keys give the framework version (default 1.1) and whether the machine
 * counts as 64-bit. These values pick the v1.1 or v2.0 folder and the Framework or Framework64
 * tree. Configuration writes ASP.NET registry keys, enables the IIS web service extension through
 * ADSI, and runs aspnet_regiis hidden through WScript.Shell, waiting for it to exit. Most methods
 * catch errors and report failure through their return values.
 */
using System;
using Microsoft.Win32;
using System.DirectoryServices;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Web;
using PellaLor.Enterprise.Tools.Service;

namespace PellaLor.Enterprise.Tools.IIS
{
    /// <summary>
    /// Static-only helper; the private constructor prevents instances.
    /// </summary>
    public class FrameWorkHelper
    {
        private FrameWorkHelper()
        {
        }

		/// <summary>
		/// Reads Is64Bit from the product's settings key; false when the key or the value is
		/// absent.
		/// </summary>
		internal static bool Is64Bit
		{
			get
			{
				bool bRet = false;

				RegistryKey rkInstall = Registry.LocalMachine.OpenSubKey(@"Software\PellaLor\Enterprise\Settings");
				if (rkInstall != null)
				{
					bRet = Convert.ToBoolean(rkInstall.GetValue("Is64Bit", false));
					rkInstall.Close();
					rkInstall = null;
				}
				return bRet;
			}
		}

        public static string GetSEMFrameworkVersion()
        {
            // Returned when the installation key or its FrameworkVersion value is absent.
            string retVal = "1.1";
			RegistryKey rkInstall = Registry.LocalMachine.OpenSubKey(@"Software\PellaLor\Installation");

			if (rkInstall != null)
			{
				retVal = Convert.ToString(rkInstall.GetValue("FrameworkVersion", "1.1"));
				rkInstall.Close();
				rkInstall = null;
			}
			return retVal;
        }

        public static string GetFrameworkPath(string version)
        {
            return GetFrameworkPath(version, false, false);
        }

        /// <summary>
        /// Framework64 is chosen only for version 2.0 on a 64-bit machine, and only for COM+
        /// registration, or for ASP.NET registration when IISHelper.Enable32BitAppOnWin64 is false.
        /// Any version other than 1.1 maps to v2.0.50727. Example: version 1.1 with windir
        /// C:\Windows gives C:\Windows\Microsoft.Net\Framework\v1.1.4322. Returns an empty string
        /// when the folder does not exist.
        /// </summary>
        public static string GetFrameworkPath(string version, bool forCOMPlusRegistration, bool forASPNETRegistration)
        {
            string frameworkPath = @"Framework";

            if ((forCOMPlusRegistration && Is64Bit && version == "2.0") ||
                (forASPNETRegistration && Is64Bit && !IISHelper.Enable32BitAppOnWin64 && version == "2.0"))
            {
                frameworkPath = @"Framework64";
            }

            string ret = String.Format(@"{0}\Microsoft.Net\{1}\{2}", System.Environment.GetEnvironmentVariable("windir")
                , frameworkPath
                , version == "1.1" ? "v1.1.4322" : "v2.0.50727");
            if (Directory.Exists(ret))
            {
                return ret;
            }
            return "";
        }

        /// <summary>
        /// Returns the ASP.NET install path recorded for the loaded System.Web version; when that
        /// entry is missing or empty, it builds the path from the .NET InstallRoot and writes the
        /// registry entries.
        /// </summary>
        public static string GetInstallPathAndConfigureAspNetIfNeeded()
        {
            RegistryKey rk = null;
            RegistryKey rko = null;
            RegistryKey rkn = null;
            string retVal = null;

            // Any exception is swallowed; the result is then null, or an empty string when the
            // version key existed without a Path.
            try
            {
                FileVersionInfo ver = FileVersionInfo.GetVersionInfo(typeof(HttpRuntime).Module.FullyQualifiedName);
                // The version is the file version of the module containing HttpRuntime, for
                // example 2.0.50727.42.
                string version = string.Format("{0}.{1}.{2}.{3}", ver.FileMajorPart, ver.FileMinorPart, ver.FileBuildPart, ver.FilePrivatePart);

                string keyPath = @"Software\Microsoft\ASP.NET\" + version;
                if (!version.StartsWith("1.0."))
                {
                    // Except for 1.0 versions, the last part becomes 0: 2.0.50727.42 gives the key
                    // ...\ASP.NET\2.0.50727.0.
                    keyPath = keyPath.Substring(0, keyPath.LastIndexOf('.') + 1) + "0";
                }

                rko = Registry.LocalMachine.OpenSubKey(keyPath);
                if (rko == null)
                {
                    rk = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\ASP.NET");
                    if (rk == null)
                    {
                        // RootVer is written only when the whole ASP.NET key is newly created.
                        rk = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\ASP.NET");
                        rk.SetValue("RootVer", version);
                    }
                }
                else
                {
                    retVal = Convert.ToString(rko.GetValue("Path", ""));
                }

                if (string.IsNullOrEmpty(retVal))
                {
                    // Example: 2.0.50727.42 gives v2.0.50727. With InstallRoot
                    // C:\Windows\Microsoft.NET\Framework\, the trailing backslash is dropped and
                    // Path becomes C:\Windows\Microsoft.NET\Framework\v2.0.50727.
                    string netVer = "v" + version.Substring(0, version.LastIndexOf('.'));
                    rkn = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\.NETFramework");
                    string installRoot = Convert.ToString(rkn.GetValue("InstallRoot", ""));

                    if (installRoot.EndsWith(@"\"))
                    {
                        installRoot = installRoot.Substring(0, installRoot.Length - 1);
                    }

                    rko = Registry.LocalMachine.CreateSubKey(keyPath);

                    retVal = installRoot + @"\" + netVer;
                    rko.SetValue("Path", retVal);
                    rko.SetValue("DllFullPath", retVal + @"\aspnet_isapi.dll");
                }
            }
            catch
            {
            }
            finally
            {
                if (rko != null)
                {
                    rko.Close();
                }

                if (rk != null)
                {
                    rk.Close();
                }

                if (rkn != null)
                {
                    rkn.Close();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Does nothing when IISHelper.LocateWebSite returns null or an empty string.
        /// </summary>
        public static void ConfigureFramework()
        {
            string rootPath = IISHelper.LocateWebSite();

            if (!string.IsNullOrEmpty(rootPath))
            {
                SwitchFrameworkVersion(rootPath);
            }
        }

        private static bool SwitchFrameworkVersion(string rootPath)
        {
            bool ret = false;
            try
            {
                int index = rootPath.IndexOf("w3svc");
                if (index != -1)
                {
                    rootPath = rootPath.Substring(index);
                }

                Type t = Type.GetTypeFromProgID("WScript.Shell");
                object wss = Activator.CreateInstance(t);
                // Window style 0 hides the console and true waits for the process to exit. The
                // exit code Run returns is discarded, so true here means only that the call did
                // not throw.
                t.InvokeMember("Run"
                    , BindingFlags.InvokeMethod
                    , null
                    , wss
                    , new object[] { FrameWorkHelper.GetFrameworkPath("2.0", false, true) + @"\aspnet_regiis.exe -s " + rootPath, 0, true }
                );
                ret = true;
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Unless IIS is version 7 or Windows is version 5.0, enables the web service extension for
        /// the configured framework version. Then, for version 2.0, runs aspnet_regiis -ga for
        /// NETWORK SERVICE. Only the extension step sets the result; an exception from the second
        /// step propagates.
        /// </summary>
        public static bool EnableASPNet()
        {
            bool ret = true;

            if (!IISHelper.IsIIS7)
            {
                if ((System.Environment.OSVersion.Version.Major != 5)
                    ||
                    (System.Environment.OSVersion.Version.Minor != 0)
                   )
                {
                    // Any configured version other than 2.0 keeps the 1.1 extension name.
                    string path = "ASP.NET v1.1.4322";
                    string vers = GetSEMFrameworkVersion();
                    switch (vers)
                    {
                        case "1.1":
                            path = "ASP.NET v1.1.4322";
                            break;
                        case "2.0":
                            path = "ASP.NET v2.0.50727";
                            break;
                    }
                    DirectoryEntry de = null;

                    try
                    {
                        de = new DirectoryEntry("IIS://localhost/w3svc");

                        if (de != null)
                        {
                            // EnableWebServiceExtension changes the w3svc node, and SetInfo writes
                            // the change to the metabase.
                            de.Invoke("EnableWebServiceExtension", path);
                            de.Invoke("SetInfo");
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    catch (Exception)
                    {
                        ret = false;
                    }
                    finally
                    {
                        if (de != null)
                        {
                            de.Dispose();
                            de = null;
                        }
                    }

                }
            }

            if (GetSEMFrameworkVersion() == "2.0")
            {
                Type t = Type.GetTypeFromProgID("WScript.Shell");
                object wss = Activator.CreateInstance(t);
                t.InvokeMember("Run"
                    , BindingFlags.InvokeMethod
                    , null
                    , wss
                    , new object[] { GetFrameworkPath("2.0", false, true) + @"\aspnet_regiis.exe -ga ""NT AUTHORITY\NETWORK SERVICE""", 0, true }
                );
            }
            return ret;
        }

    }
}
