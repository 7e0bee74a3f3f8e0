namespace PellaLor.Common.Windows.Applications.InstallAware
{
    using System;
    using System.IO;
    using PellaLor.Common.IO;

    /// <summary>
    /// What an edition does when the installer installs, upgrades or removes it. The install hooks (OnInstall,
    /// OnUninstall) find each edition's processor by this type in the product's assemblies and call it: OnInstall with
    /// the version installed before (0.0.0.0 on a new installation), then CreateSolutionServiceExe; OnBeforeUninstall
    /// and OnAfterUninstall around a removal.
    /// </summary>
    public abstract class SolutionInstallAwareProcessor
    {
        /// <summary>
        /// Runs when the product is installed or upgraded.
        /// </summary>
        /// <param name="previousVersionNumber">The version installed before, 0.0.0.0 when none was</param>
        public abstract void OnInstall(string previousVersionNumber);

        /// <summary>
        /// Runs before the product is removed.
        /// </summary>
        public abstract void OnBeforeUninstall(string installationPath, string uninstallVersion);

        /// <summary>
        /// Runs after the product is removed.
        /// </summary>
        public abstract void OnAfterUninstall(string installationPath, string uninstallVersion);

        /// <summary>
        /// Gives the solution's service its own program: a copy of the launcher SFService.exe (with its .config) under
        /// the solution service's name, beside it, unless one is there.
        /// </summary>
        public virtual void CreateSolutionServiceExe()
        {
            string launcher = Path.Combine(Configuration.AssemblyPath, "SFService.exe");
            string serviceExe = Path.Combine(Configuration.AssemblyPath, WhitelabelConfiguration.SolutionServiceName + ".exe");
            if (FileHelper.FileExists(launcher) && !FileHelper.FileExists(serviceExe))
            {
                File.Copy(launcher, serviceExe);
                if (FileHelper.FileExists(launcher + ".config"))
                {
                    File.Copy(launcher + ".config", serviceExe + ".config", true);
                }
            }
        }
    }
}
