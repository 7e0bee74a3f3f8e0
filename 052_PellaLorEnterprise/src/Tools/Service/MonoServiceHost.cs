using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace PellaLor.Enterprise.Tools.Service
{
    /// <summary>
    /// The older line's services under Mono on Linux, which has no Windows service manager: a service runs under Debian's
    /// service host, named with its option -n: (<c>mono-service -n:PellaLor -l:&lt;lock file&gt; PellaLor.exe</c>).
    /// <see cref="ServiceHelper"/> finds it by that name among the processes and stops it with SIGTERM (the host's OnStop).
    /// The line's programs stop and start a service in separate runs (sfOOPEngine's /stopsrv and /startsrv), so how the
    /// stopped service ran (its folder, command line and environment) is kept in the temporary folder, from where a later
    /// start runs it again, in a session of its own, as the service manager's services run, which the end of the starting
    /// process's group does not end; a service never seen running cannot be started, nor stopped. As the service manager's
    /// start waits for the service to run, a start here waits until the host it starts has run the service's OnStart, and a
    /// stop is sent only to a host that has: until then SIGTERM ends the host at once and leaves its lock file, on which
    /// mono-service starts no host again.
    /// </summary>
    internal static class MonoServiceHost
    {
        private const int SIGTERM = 15;

        internal static bool IsHost
        {
            get { return System.Environment.OSVersion.Platform == PlatformID.Unix; }
        }

        internal static bool IsServiceRunning(string serviceName)
        {
            string[] commandLine;
            return FindService(serviceName, out commandLine) > 0;
        }

        /// <summary>Stops the service and waits up to the given time for its host to end; true when it does not run, false for one never seen running.</summary>
        internal static bool StopService(string serviceName, TimeSpan wait)
        {
            string[] commandLine;
            int processID = FindService(serviceName, out commandLine);
            if (processID > 0)
            {
                string folder = "/proc/" + processID;
                string environment = File.ReadAllText(folder + "/environ").TrimEnd('\0');
                File.WriteAllText(StartFile(serviceName), ReadLink(folder + "/cwd") + "\n" + string.Join("\0", commandLine) + "\n" + environment);
                if (!WaitFor(serviceName, true, wait))
                {
                    return false;
                }
                kill(processID, SIGTERM);
            }
            else if (!File.Exists(StartFile(serviceName)))
            {
                return false;
            }
            return WaitFor(serviceName, false, wait);
        }

        /// <summary>Starts a service as it ran when it was stopped and waits up to the given time for it; true when it runs.</summary>
        internal static bool StartService(string serviceName, TimeSpan wait)
        {
            if (IsServiceRunning(serviceName))
            {
                return true;
            }
            if (!File.Exists(StartFile(serviceName)))
            {
                return false;
            }
            string[] lines = File.ReadAllText(StartFile(serviceName)).Split(new char[] { '\n' }, 3);
            string[] commandLine = lines[1].Split('\0');
            // The service's standard streams are not those of the process that starts it: a caller reading that process's
            // output would wait for the service to end.
            StringBuilder arguments = new StringBuilder("-c 'exec setsid \"$0\" \"$@\" </dev/null >/dev/null 2>&1'");
            for (int i = 0; i < commandLine.Length; i++)
            {
                arguments.Append(" \"").Append(commandLine[i]).Append('"');
            }
            ProcessStartInfo startInfo = new ProcessStartInfo("/bin/sh", arguments.ToString());
            startInfo.UseShellExecute = false;
            startInfo.WorkingDirectory = lines[0];
            startInfo.EnvironmentVariables.Clear();
            foreach (string variable in lines[2].Split('\0'))
            {
                int equals = variable.IndexOf('=');
                if (equals > 0)
                {
                    startInfo.EnvironmentVariables[variable.Substring(0, equals)] = variable.Substring(equals + 1);
                }
            }
            System.Diagnostics.Process.Start(startInfo).Dispose();
            return WaitFor(serviceName, true, wait);
        }

        private static string StartFile(string serviceName)
        {
            return Path.Combine(Path.GetTempPath(), "mono-service." + serviceName + ".start");
        }

        /// <summary>Waits up to the given time until the service runs (its host has run OnStart), or until no host of it runs.</summary>
        private static bool WaitFor(string serviceName, bool running, TimeSpan wait)
        {
            string[] commandLine;
            for (DateTime end = DateTime.Now + wait; running ? !HasStarted(FindService(serviceName, out commandLine)) : IsServiceRunning(serviceName); Thread.Sleep(100))
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>The id of the mono-service process whose -n: names the service, with its command line; 0 when none runs.</summary>
        private static int FindService(string serviceName, out string[] commandLine)
        {
            foreach (string folder in Directory.GetDirectories("/proc"))
            {
                int processID;
                if (!int.TryParse(Path.GetFileName(folder), out processID))
                {
                    continue;
                }
                try
                {
                    commandLine = File.ReadAllText(Path.Combine(folder, "cmdline")).TrimEnd('\0').Split('\0');
                }
                catch (Exception)
                {
                    continue;
                }
                if (Array.Exists(commandLine, argument => argument.EndsWith("mono-service.exe", StringComparison.Ordinal))
                    && Array.Exists(commandLine, argument => string.Compare(argument, "-n:" + serviceName, true) == 0))
                {
                    return processID;
                }
            }
            commandLine = null;
            return 0;
        }

        /// <summary>Whether the host has run the service's OnStart: mono-service catches SIGTERM (for OnStop) from then on.</summary>
        private static bool HasStarted(int processID)
        {
            try
            {
                string caught = Array.Find(File.ReadAllLines("/proc/" + processID + "/status"), line => line.StartsWith("SigCgt:", StringComparison.Ordinal));
                return (Convert.ToUInt64(caught.Substring(7).Trim(), 16) & (1UL << (SIGTERM - 1))) != 0;
            }
            catch (IOException)
            {
                return false;
            }
        }

        private static string ReadLink(string path)
        {
            byte[] buffer = new byte[4096];
            int length = readlink(path, buffer, buffer.Length);
            return length > 0 ? Encoding.UTF8.GetString(buffer, 0, length) : null;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int processID, int signal);

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);
    }
}
