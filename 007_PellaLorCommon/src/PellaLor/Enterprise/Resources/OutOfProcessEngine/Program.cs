/*
 * A short-lived helper executable whose command line names one action, dispatched by NConsoler.
 * One action restarts the service through SolutionServiceHelper; the other runs an update script
 * between stopping and restarting a list of services. Whatever the outcome, the finally in Main
 * deletes the program's own file through ProcessHelper.SelfDelete. A non-empty log argument turns
 * on file logging per action; until then LogToFile does nothing. Action failures also go to the
 * Windows event log as warnings. RunUpdate's steps are strictly ordered: pause, stop services,
 * pause, kill leftover processes, run the script, then start the services in reverse order.
 */
using System;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.Windows;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Platform.Service;

namespace PellaLor.Enterprise.Resources.OutOfProcessEngine
{
    public sealed class OOPE
    {
        /// <summary>
        /// Stays null until CheckForLoggingParameter gets a non-empty path, so every LogToFile call
        /// before that is dropped.
        /// </summary>
        static FileLogger _logger = null;

        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // Calls the [Action] method named by the arguments and binds the remaining
                // arguments to its parameters, using the Optional defaults when they are absent.
                NConsoler.Run(typeof(OOPE), args);
            }
            catch (Exception exception)
            {
                // The logger is set only inside an action, so errors raised before that point are
                // not written anywhere.
                LogToFile("ERROR :: Unknown error occurred :: " + exception.Message + "\n\n" + exception.StackTrace + "\n\n");
            }
            finally
            {
                // Runs after the action on every path, including failures, deleting the executable
                // this process was started from.
                ProcessHelper.SelfDelete(Assembly.GetEntryAssembly().Location);
            }
        }

        [Action]
        public static void RestartPellaLorService([Optional("")] string log)
        {
            CheckForLoggingParameter(log);
            try
            {
                LogToFile("Restarting PellaLor service - BEGIN");

                var status = SolutionServiceHelper.RestartPellaLorService();

                LogToFile("Restarting PellaLor service (retval=" + status + ") - END");
            }
            catch (Exception exception)
            {
                // Failures are reported twice, as an event log warning and, when logging is on, in
                // the log file; the exception is not rethrown.
                EventLog.WriteEntry(WhitelabelConfiguration.EventSource, "Out-Of-Process engine failed::" + exception.Message + "\n\n" + exception.StackTrace + "\n\n", EventLogEntryType.Warning);
                LogToFile("ERROR :: Out-Of-Process engine failed::" + exception.Message + "\n\n" + exception.StackTrace + "\n\n");
            }
        }

        [Action]
        public static void RunUpdate([Required] string updateFile, [Optional(new string[0])] string[] servicesToRestart, [Optional("")] string log)
        {
            CheckForLoggingParameter(log);
            try
            {
                Thread.Sleep(5 * 1000);

                foreach (var serviceName in servicesToRestart)
                {
                    LogToFile("Stopping service \"" + serviceName + "\" - BEGIN");

                    // A non-positive pid is passed to StopService as int.MinValue; only a positive
                    // pid is logged.
                    var pid = ServiceHelper.GetServicePid(serviceName);

                    if (pid <= 0)
                    {
                        pid = int.MinValue;
                    }
                    else
                    {
                        LogToFile("ProcessID " + pid);
                    }

                    var status = ServiceHelper.StopService(serviceName, pid);

                    LogToFile("Stopping service \"" + serviceName + "\" (retval=" + status + ") - END");
                }

                Thread.Sleep(5 * 1000);

                if (servicesToRestart.Length != 0)
                {
                    LogToFile("Ensuring process end status - BEGIN");

                    for (int i = 0, count = servicesToRestart.Length ; i != count ; ++ i)
                    {
                        // A fixed executable name is killed on every iteration, so it is tried
                        // once per listed service. The process named after the service with ".exe"
                        // appended is killed too, e.g. "Mail" gives "Mail.exe".
                        ProcessHelper.KillProcess("SFService.exe");

                        ProcessHelper.KillProcess(servicesToRestart[i] + ".exe");
                    }

                    LogToFile("Ensuring process end status - END");

                    // Only in 64-bit mode: if a process with the name below is running, it gets 11
                    // more seconds to exit, and any instance still running is then killed by id.
                    // Errors here are logged and do not stop the update.
                    if (EnvironmentEx.Is64BitMode)
                    {
                        LogToFile("Ensuring AV COM Server process end status - BEGIN");
                        try
                        {
                            Process[] processList = Process.GetProcessesByName("SFAntivirusSrv");
                            if ((processList != null) && (processList.Length > 0))
                            {
                                Thread.Sleep(11 * 1000);
                                processList = Process.GetProcessesByName("SFAntivirusSrv");
                                if ((processList != null) && (processList.Length > 0))
                                {
                                    foreach (Process process in processList)
                                    {
                                        ProcessHelper.KillProcess(process.Id);
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            LogToFile("An error occurred during AV COM Server force shutdown ; " + exc.Message);
                        }
                        LogToFile("Ensuring AV COM Server process end status - END");
                    }
                }

                LogToFile("Running update script - BEGIN");

                // The script runs through cmd.exe /C, with updateFile appended after "/C ".
                ProcessHelper.LaunchProcess(Environment.ExpandEnvironmentVariables(@"%systemroot%\system32\CMD.exe"), "/C " + updateFile, true);

                LogToFile("Running update script - END");

                // Reverses the caller's array in place, so services stopped as A, B, C are started
                // as C, B, A.
                Array.Reverse(servicesToRestart);

                foreach (var serviceName in servicesToRestart)
                {
                    LogToFile("Starting service \"" + serviceName + "\" - BEGIN");

                    var status = ServiceHelper.StartService(serviceName);

                    LogToFile("Starting service \"" + serviceName + "\" (retval=" + status + ") - END");
                }
            }
            catch (Exception exception)
            {
                EventLog.WriteEntry(WhitelabelConfiguration.EventSource, "Out-Of-Process engine failed::" + exception.Message + "\n\n" + exception.StackTrace + "\n\n", EventLogEntryType.Warning);
                LogToFile("ERROR :: Out-Of-Process engine failed::" + exception.Message + "\n\n" + exception.StackTrace + "\n\n");
            }
        }

        static void CheckForLoggingParameter(string log)
        {
            if (!string.IsNullOrEmpty(log))
            {
                // Log files are created under the given path with the "OOPE_" prefix.
                _logger = new FileLogger(log, "OOPE_");

                var result = new StringBuilder(128);

                var regex = new Regex("([a-zA-Z0-9.\\\\:~]+)|(\"[a-zA-Z0-9.~\\\\: ]+\")");
                var matches = regex.Matches(Environment.CommandLine);

                // The first match is skipped, being the program path at the start of the command
                // line. Characters outside the classes, such as '/' or '-', split tokens and are
                // dropped. For app.exe RunUpdate u.cmd the matches are "app.exe", "RunUpdate" and
                // "u.cmd", and "RunUpdate u.cmd " is logged.
                for (int index = 1, count = matches.Count ; index != count ; ++ index)
                {
                    result.Append(matches[index].Value + " ");
                }
                
                LogToFile("Parameters :: " + result);
            }
        }

        static void LogToFile(string message)
        {
            if (_logger != null)
            {
                // Each entry starts with the local time, e.g. "20240131 14:05:09.123", and a tab.
                _logger.LogData(DateTime.Now.ToString("yyyyMMdd HH:mm:ss.fff") + "\t" + message);
            }
        }
    }
}
