using System.Runtime.InteropServices;
using System;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;

namespace PellaLor.Common.Platform.NETFramework
{
    /// <summary>
    /// Handles .NET framework.
    /// </summary>
    [ComVisible(false)]
    public static class FrameWorkHelper
    {
        /// <summary>
        /// .NET Framework versions
        /// </summary>
        [ComVisible(false)]
        public enum NetFrameworkTypeEnum
        {
            Unknown,
            Framework_1_1,
            Framework_2_0,
            Framework_3_0,
            Framework_3_5,
            Framework_4_0,
            Framework_4_5
        }

        /// <summary>
        /// Gets framework version sub directory. e.g. v4.0.30319
        /// </summary>
        /// <param name="frameworkType">.NET Framework Type.</param>
        /// <returns>Sub directory where files are located for a given version of .NET framework.</returns>
        public static string GetFrameworkSubDirectoryName(NetFrameworkTypeEnum frameworkType) 
        {
            // 4.0 and 4.5 share one folder, and unknown values give an empty string.
            switch (frameworkType)
            {
                case NetFrameworkTypeEnum.Framework_1_1:
                    return "v1.1.4322";
                case NetFrameworkTypeEnum.Framework_2_0:
                    return "v2.0.50727";
                case NetFrameworkTypeEnum.Framework_3_0:
                    return "v3.0";
                case NetFrameworkTypeEnum.Framework_3_5:
                    return "v3.5";
                case NetFrameworkTypeEnum.Framework_4_0:
                    return "v4.0.30319";
                case NetFrameworkTypeEnum.Framework_4_5:
                    return "v4.0.30319";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Gets framework developed for each of the solution projects
        /// </summary>
        public static NetFrameworkTypeEnum SolutionFrameworkType
        {
            get
            {
                return NetFrameworkTypeEnum.Framework_4_0;
            }
        }

        /// <summary>
        /// Gets framework path to use for MSIL registration.
        /// </summary>
        /// <param name="frameworkVersion">.NET version</param>
        /// <param name="forCOMPlusRegistration">True if registration is to be carried over via .NET workflow</param>
        /// <param name="forASPNETRegistration">True if registration is to be carried over via ASP.NET</param>
        /// <param name="enable32BitAppOnWin64">True if ASP.NET in 32 bit on 64 bit OS</param>
        /// <returns>A string if registration is possible else an empty string is returned</returns>
        public static string GetFrameworkPath(NetFrameworkTypeEnum frameworkVersion, bool forCOMPlusRegistration, bool forASPNETRegistration, bool enable32BitAppOnWin64)
        {
            // Framework 1.1 always uses the 32-bit folder. COM+ registration follows the process
            // bitness; ASP.NET does the same unless its pool runs 32-bit.
            bool registerFor64Bit = ((forCOMPlusRegistration && EnvironmentEx.Is64BitMode && frameworkVersion != NetFrameworkTypeEnum.Framework_1_1)
                || (forASPNETRegistration && !enable32BitAppOnWin64 && EnvironmentEx.Is64BitMode && frameworkVersion != NetFrameworkTypeEnum.Framework_1_1));

            return GetFrameworkPath(frameworkVersion, registerFor64Bit);
        }

        /// <summary>
        /// Gets framework path to use for MSIL registration.
        /// </summary>
        /// <param name="frameworkVersion">.NET version</param>
        /// <param name="registerFor64Bit">True if .NET register to be carried over for 64bit version</param>
        /// <returns>A string if registration is possible else an empty string is returned</returns>
        public static string GetFrameworkPath(NetFrameworkTypeEnum frameworkVersion, bool registerFor64Bit)
        {
            string subDirectory = GetFrameworkSubDirectoryName(frameworkVersion);
            // E.g. 64-bit 4.0 gives C:\Windows\Microsoft.Net\Framework64\v4.0.30319 when windir is
            // C:\Windows.
            string frameWorkBitness = registerFor64Bit ? "Framework64" : "Framework";

            string frameworkPath = String.Format("{0}\\Microsoft.Net\\{1}\\{2}",
                Environment.GetEnvironmentVariable("windir"),
                frameWorkBitness,
                subDirectory);

            // A missing folder gives an empty string, never a path that does not exist.
            if (!Directory.Exists(frameworkPath))
            {
                return String.Empty;
            }

            return frameworkPath;
        }

        /// <summary>
        /// Gives the folder of the ASP.NET/.NET framework this program runs on, from the registry (it records the
        /// ASP.NET version's key when it is missing); null when it cannot be found.
        /// </summary>
        public static string GetInstallPathAndConfigureAspNetIfNeeded()
        {
            RegistryKey upperKey = null;
            RegistryKey key = null;
            RegistryKey upperKey2 = null;
            string installRoot = null;

            try
            {
                FileVersionInfo v = FileVersionInfo.GetVersionInfo(typeof(System.Web.HttpRuntime).Module.FullyQualifiedName);
                string version = string.Format("{0}.{1}.{2}.{3}",
                    v.FileMajorPart, v.FileMinorPart, v.FileBuildPart, v.FilePrivatePart);

                string versionKeyName = @"Software\Microsoft\ASP.NET\" + version;

                if (!version.StartsWith("1.0."))
                {
                    // The ASP.NET registry key uses the version with its last part set to 0, e.g.
                    // 2.0.50727.42 becomes 2.0.50727.0.
                    versionKeyName = versionKeyName.Substring(0, versionKeyName.LastIndexOf('.') + 1) + "0";
                }

                key = Registry.LocalMachine.OpenSubKey(versionKeyName);
                if (key != null)
                {
                    installRoot = Convert.ToString(key.GetValue("Path", ""));
                }
                else
                {
                    upperKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\ASP.NET");
                    if (upperKey == null)
                    {
                        upperKey = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\ASP.NET");
                        upperKey.SetValue("RootVer", version);
                    }
                }
                if (installRoot == null || installRoot.Length == 0)
                {
                    // Folder name is "v" plus the first three parts, e.g. v2.0.50727.
                    string dotnetversion = "v" + version.Substring(0, version.LastIndexOf('.'));
                    upperKey2 = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\.NETFramework");
                    // If the .NETFramework key is absent this throws; the empty catch then returns
                    // whatever installRoot holds, possibly null.
                    string baseInstallRoot = Convert.ToString(upperKey2.GetValue("InstallRoot", ""));
                    if (baseInstallRoot.EndsWith(@"\"))
                    {
                        baseInstallRoot = baseInstallRoot.Substring(0, baseInstallRoot.Length - 1);
                    }

                    // Creates the missing version key and records Path and DllFullPath so later
                    // ASP.NET configuration can find aspnet_isapi.dll.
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
            return installRoot;
        }
    }
}
