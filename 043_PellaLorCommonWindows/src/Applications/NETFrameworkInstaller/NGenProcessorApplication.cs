/*
 * Runs ngen.exe from the .NET install directory against the program's assemblies, driven by a
 * single command-line verb. Execute matches the verb case-insensitively. For install or uninstall
 * it pauses the ngen queue, queues every DLL and EXE in each plugin path and in the Data folder
 * under AssemblyPath at priority 1, queues an update, runs the priority-1 items and resumes the
 * queue. For update it runs a plain synchronous ngen update. Each ngen launch sits in its own
 * empty catch, so a failed step never stops the later ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PellaLor.Common.Platform.NETFramework;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Resources;
using Microsoft.Win32;

namespace PellaLor.Common.Windows.Applications.NETFrameworkInstaller
{
    /// <summary>
    /// Console-type entry point; all the work happens in Execute.
    /// </summary>
    internal sealed class NGenProcessorApplication : IApplicationEntryPoint
    {
        #region Private fields
        private const string APPLICATION_NAME = "NGenProcessor";
        private bool _started = false;
        private bool _showSplashScreen = false;
        #endregion Private fields
        #region Public constructors

        public NGenProcessorApplication()
        {
        }

        #endregion Public constructors
        #region Public properties

        public bool ShowSplashScreen
        {
            get
            {
                return this._showSplashScreen;
            }
            set
            {
                this._showSplashScreen = value;
            }
        }
        public bool Started
        {
            get
            {
                return this._started;
            }
            set
            {
                this._started = value;
            }
        }

        #endregion Public properties

        #region IApplicationEntryPoint Members

        public ApplicationTypeEnum ApplicationType
        {
            get
            {
                return ApplicationTypeEnum.Console;
            }
        }

        /// <summary>
        /// Always reports the same fixed ID; assignments are discarded.
        /// </summary>
        public Int32 LanguageID
        {
            get
            {
                return 2057;
            }
            set
            {
            }
        }

        public String ApplicationName
        {
            get
            {
                return APPLICATION_NAME;
            }
        }

        /// <summary>
        /// Returns 1 only when the argument count is not exactly one. Any single argument returns
        /// 0, including an unknown verb, which launches nothing.
        /// </summary>
        public int Execute(string[] args)
        {
            if (args.Length == 1)
            {
                Boolean isInstall = Functions.StringCompareIgnoreCase(args[0], "install");
                Boolean isUninstall = Functions.StringCompareIgnoreCase(args[0], "uninstall");
                Boolean isUpdate = Functions.StringCompareIgnoreCase(args[0], "update");

                // A null or empty result skips every ngen call, and the method still returns 0.
                String netInstallationDirectory = FrameWorkHelper.GetInstallPathAndConfigureAspNetIfNeeded();
                if (!String.IsNullOrEmpty(netInstallationDirectory))
                {
                    String ngenPath = Path.Combine(netInstallationDirectory, "ngen.exe");
                    if (isInstall || isUninstall)
                    {
                        // Plugin paths come first, then the Data subfolder of AssemblyPath. Only
                        // files directly in each folder are processed, since GetFiles is called
                        // without a recursive option.
                        List<String> directoriesWhereNGenPerformed = new List<String>();
                        directoriesWhereNGenPerformed.AddRange(Configuration.PluginPaths);
                        directoriesWhereNGenPerformed.Add(Path.Combine(Configuration.AssemblyPath, "Data"));

                        // Exactly one of the two flags is set in this branch, so installParameter
                        // always ends up as install or uninstall.
                        String installParameter = String.Empty;
                        if (isInstall)
                        {
                            installParameter = "install";
                        }
                        else if (isUninstall)
                        {
                            installParameter = "uninstall";
                        }
                        try
                        {
                            // Pauses the ngen service queue while items are added; it is resumed
                            // at the end.
                            ProcessHelper.LaunchProcess(ngenPath, "queue pause /silent", true, System.Diagnostics.ProcessWindowStyle.Hidden);
                        }
                        catch
                        {
                        }
                        foreach (String dir in directoriesWhereNGenPerformed)
                        {
                            // A directory that does not exist is skipped, so the queue is still
                            // resumed below.
                            if (!Directory.Exists(dir))
                            {
                                continue;
                            }
                            foreach (String dllFilePath in Directory.GetFiles(dir, "*.dll"))
                            {
                                try
                                {
                                    // Example: C:\App\Plugins\a.dll under install gives: install
                                    // "C:\App\Plugins\a.dll" /AppBase:"<AssemblyPath>" /queue:1
                                    // /silent. /AppBase points ngen at the application folder for
                                    // resolving dependencies, and priority 1 marks the item for
                                    // the executequeueditems 1 call below.
                                    ProcessHelper.LaunchProcess(ngenPath, installParameter + " \"" + dllFilePath + "\"" + (dllFilePath != Configuration.AssemblyPath ? " /AppBase:\"" + Configuration.AssemblyPath + "\"" : "")+ " /queue:1 /silent", true, System.Diagnostics.ProcessWindowStyle.Hidden);
                                }
                                catch
                                {
                                }
                            }
                            // EXE files get the same command line as DLLs.
                            foreach (String exeFilePath in Directory.GetFiles(dir, "*.exe"))
                            {
                                try
                                {
                                    ProcessHelper.LaunchProcess(ngenPath, installParameter + " \"" + exeFilePath + "\"" + (exeFilePath != Configuration.AssemblyPath ? " /AppBase:\"" + Configuration.AssemblyPath + "\"" : "") + " /queue:1 /silent", true, System.Diagnostics.ProcessWindowStyle.Hidden);
                                }
                                catch
                                {
                                }
                            }
                        }
                        try
                        {
                            // Queues regeneration of native images that the installs invalidated,
                            // such as those of dependents of a changed assembly.
                            ProcessHelper.LaunchProcess(ngenPath, "update /queue /silent", true, System.Diagnostics.ProcessWindowStyle.Hidden);
                        }
                        catch
                        {
                        }
                        try
                        {

                            // Runs the queued priority-1 items now rather than leaving them to the
                            // service, which covers the assemblies queued above.
                            ProcessHelper.LaunchProcess(ngenPath, "executequeueditems 1 /silent", true, System.Diagnostics.ProcessWindowStyle.Hidden);
                        }
                        catch
                        {
                        }
                        try
                        {
                            // Resumes the service queue paused at the start, letting it handle any
                            // remaining lower-priority work.
                            ProcessHelper.LaunchProcess(ngenPath, "queue continue /silent", true, System.Diagnostics.ProcessWindowStyle.Hidden);
                        }
                        catch
                        {
                        }
                    }
                    else if (isUpdate)
                    {
                        try
                        {
                            // Without /queue, ngen update regenerates every invalidated native
                            // image synchronously.
                            ProcessHelper.LaunchProcess(ngenPath, "update /silent", true, System.Diagnostics.ProcessWindowStyle.Hidden);
                        }
                        catch
                        {
                        }
                    }
                }
                return 0;
            }
            return 1;
        }
        #endregion
    }
}
