/*
 * Dispatches a single command-line argument to one of several actions: hosting the antivirus COM
 * server, registering or unregistering its COM class, changing the antivirus enable state through
 * a separate helper process, or running a definition update on a worker thread. The register,
 * unregister and server-hosting paths end with Environment.Exit(0). The enable, disable and update
 * paths return from Main instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PellaLor.Common.Core.Antivirus.COM;
using PellaLor.Common.Interop.Win32.COMServer;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Windows;

namespace PellaLor.Common.Core.Antivirus.COMServer
{
    static class Program 
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool shouldExit = true;
            // Only exactly one argument is parsed; no arguments, or two or more, fall through to
            // hosting the COM server with no parent process.
            if (args != null && args.Length == 1)
            {
                string parameter = args[0];
                if (parameter.StartsWith("-", StringComparison.InvariantCulture) || parameter.StartsWith("/", StringComparison.InvariantCulture))
                {
                    // A single leading dash or slash is dropped, so "/Embedding", "-Embedding" and
                    // "Embedding" all reach the same case-insensitive branch.
                    parameter = parameter.Substring(1);
                }
                if (Functions.StringCompareIgnoreCase(parameter, "Embedding"))
                {
                    StartCOMServer();
                }
                else if (Functions.StringCompareIgnoreCase(parameter, "register"))
                {
                    // Register this component under its ProgID/CLSID
                    COMServerHelper.RegisterCOMObject(typeof(AntivirusCOMServerObject));
                }
                else if (Functions.StringCompareIgnoreCase(parameter, "unregister"))
                {
                    // Unregister this component
                    COMServerHelper.UnRegisterCOMObject(typeof(AntivirusCOMServerObject));
                }
                else if (Functions.StringCompareIgnoreCase(parameter, "disable"))
                {
                    ManageAntivirusEnableState(parameter);
                    return;
                }
                else if (Functions.StringCompareIgnoreCase(parameter, "enable"))
                {
                    ManageAntivirusEnableState(parameter);
                    return;
                }
                else if (Functions.StringCompareIgnoreCase(parameter, "update"))
                {
                    PerformDefinitionUpdate(false);
                    // Returning here instead of reaching Environment.Exit lets the foreground
                    // updater thread run to completion and keep the exit code it sets.
                    return;
                }
                else if (Functions.StringCompareIgnoreCase(parameter, "full") || Functions.StringCompareIgnoreCase(parameter, "updatefull"))
                {
                    PerformDefinitionUpdate(true);
                    return;
                }
                else
                {
                    int parentProcessID;
                    // Any other argument is parsed from the raw, unstripped text as a parent
                    // process ID; text that is neither a known command nor an integer does
                    // nothing, and the process exits with 0.
                    if (int.TryParse(args[0], out parentProcessID))
                    {
                        StartCOMServer(parentProcessID);
                    }
                }
            }
            else
            {
                StartCOMServer();
            }
            if(shouldExit)
            {
                Environment.Exit(0);
            }
        }

        private static void StartCOMServer()
        {
            // Int32.MinValue marks that no parent process ID was supplied, so SetParentProcessID
            // is skipped.
            StartCOMServer(Int32.MinValue);
        }

        private static void StartCOMServer(int parentProcessID)
        {
            AntivirusCOMServer server = new AntivirusCOMServer();
            if (parentProcessID != Int32.MinValue)
            {
                server.SetParentProcessID(parentProcessID);
            }
            ((ExeCOMServer<AntivirusCOMServerClassFactory>)server).Run();
        }

        private static void PerformDefinitionUpdate(bool doFullUpdate)
        {
            object entryPoint = ApplicationEntryPointManager.GetApplicationEntryPoint("AntivirusDefinitionUpdater", "PellaLor.Common.Windows.dll", typeof(IApplicationEntryPoint));
            Thread updater = new Thread(PerformDefinitionUpdateInternal);
            // The apartment state must be set before Start, so the updater entry point runs on an
            // STA thread like Main.
            updater.SetApartmentState(ApartmentState.STA);
            // The single object array carries the entry point, the numeric value and the argument
            // list, which holds "/full" only for a full update.
            updater.Start(new object[] { entryPoint, 2057, doFullUpdate ? new string[] { "/full" } : new string[] { } });
        }

        private static void PerformDefinitionUpdateInternal(Object data)
        {
            // The value returned by StartApplication becomes the process exit code once Main has
            // already returned.
            Environment.ExitCode = ApplicationEntryPointManager.StartApplication(data);
        }

        private static void ManageAntivirusEnableState(string command)
        {
            string fileName = Path.Combine(Configuration.AssemblyPath, "SFService.exe");
            // The command is appended after /parameters: exactly as typed, with any leading dash
            // or slash already removed, and the helper is launched with a hidden window.
            string arguments = "startapplication AntivirusEnableStateModifier PellaLor.Common.Core.dll /-isWindowApp /parameters:" + command;
            ProcessHelper.LaunchProcess(fileName, arguments, false, ProcessWindowStyle.Hidden);
        }
    }
}
