using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using PellaLor.Common.Platform.Process;

namespace PellaLor.Common.Platform.NETFramework
{
    /// <summary>
    /// Runs the native image generator (ngen.exe) of the framework this program runs on.
    /// </summary>
    [ComVisible(false)]
    public static class NGenProcessor
    {
        /// <summary>
        /// Queues the update of the native images whose assemblies changed ("ngen update /queue"); nothing when the
        /// framework's folder cannot be found.
        /// </summary>
        /// <param name="waitForExit">True to wait until ngen has queued them</param>
        public static void UpdateQueue(bool waitForExit)
        {
            string frameworkPath = FrameWorkHelper.GetInstallPathAndConfigureAspNetIfNeeded();
            if (!String.IsNullOrEmpty(frameworkPath))
            {
                ProcessHelper.LaunchProcess(Path.Combine(frameworkPath, "ngen.exe"), "update /queue /silent", waitForExit, ProcessWindowStyle.Hidden);
            }
        }
    }
}
