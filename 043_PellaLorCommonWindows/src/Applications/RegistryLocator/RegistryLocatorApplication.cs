/*
 * Opens Registry Editor at the product's Installation key under HKEY_LOCAL_MACHINE. It locates
 * regedit.exe and stores the target key as the current user's LastKey value, which regedit reads
 * to choose its starting key. Only then does it launch regedit, so the value is already in place.
 */
using System;
using System.IO;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.Process;
using Microsoft.Win32;
using PellaLor.Common;


namespace PellaLor.Common.Windows.Applications.RegistryLocator
{
    sealed class RegistryLocatorApplication : ConsoleApplicationEntryPoint
    {
        #region Private constants
        private const string APPLICATION_NAME = "RegistryLocator";
        #endregion Private constants

        #region Public constructors
        public RegistryLocatorApplication()
            : base(APPLICATION_NAME)
        {
        }

        #endregion Public constructors
        #region ApplicationEntryPointBase Members

        protected override string GetApplicationName()
        {
            return APPLICATION_NAME;
        }

        protected override void InitializeLanguageResources()
        {
        }

        /// <summary>
        /// Arguments are ignored, and the result is always 0, even when regedit is not launched.
        /// </summary>
        protected override int ExecuteConsoleApplication(string[] args)
        {
            // Tries the Windows directory, then its System32 folder, and finally the bare file
            // name, which is left to be resolved when the process is started.
            String regeditPath = Path.Combine(EnvironmentEx.GetWindowsDirectory(),"regedit.exe");
            if (!File.Exists(regeditPath))
            {
                regeditPath = Path.Combine(EnvironmentEx.GetWindowsDirectory(), @"System32\regedit.exe");
                if (!File.Exists(regeditPath))
                {
                    regeditPath = "regedit.exe";
                }
            }
            RegistryKey regeditApplets = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Applets\\Regedit");
            // If the Applets\Regedit key cannot be opened or created, regedit is not launched at all.
            if (regeditApplets != null)
            {
                // The Computer\HKEY_LOCAL_MACHINE\ prefix follows the form regedit itself uses for
                // this value.
                regeditApplets.SetValue("Lastkey", "Computer\\HKEY_LOCAL_MACHINE\\" + WhitelabelConfiguration.RegistryRootPath + "Installation");
                regeditApplets.Close();
                regeditApplets = null;
                ProcessHelper.LaunchProcess(regeditPath, null, false, System.Diagnostics.ProcessWindowStyle.Normal);
            }
            return 0;
        }

        #endregion
    }
}
