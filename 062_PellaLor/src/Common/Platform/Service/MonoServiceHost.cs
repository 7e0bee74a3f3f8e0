namespace PellaLor.Common.Platform.Service
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Runtime.InteropServices;
  using System.Text;
  using System.Threading;

  /// <summary>
  /// The services under Mono on Linux, which has no Windows service manager (Mono's ServiceController is not
  /// implemented there): a service runs under Debian's service host, named with its option -n:
  /// (<c>mono-service -n:&lt;service name&gt; -l:&lt;lock file&gt; SFService.exe Launch &lt;assembly&gt;</c>).
  /// <see cref="ServiceHelper"/> finds it by that name among the processes, stops it with SIGTERM (the host's
  /// OnStop) and starts it again with the command line, folder and environment it ran with when it was stopped here,
  /// in a session of its own, as the service manager's services run, which the end of the starting process's group
  /// does not end; its standard streams are not those of the process that starts it, so that a caller reading that
  /// process's output does not wait for the service to end. As the service manager's start waits for the service to run,
  /// a start here waits until the host it starts has run the service's OnStart, and a stop is sent only to a host that
  /// has: until then SIGTERM ends the host at once and leaves its lock file, on which mono-service starts no host again.
  /// </summary>
  internal static class MonoServiceHost
  {
    private const int SIGTERM = 15;

    /// <summary>
    /// How each service stopped here is started again, by service name.
    /// </summary>
    private static readonly Dictionary<string, ProcessStartInfo> _stoppedServices = new Dictionary<string, ProcessStartInfo>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether the services run under mono-service (Linux) rather than the Windows service manager.
    /// </summary>
    internal static bool IsHost
    {
      get { return Environment.OSVersion.Platform == PlatformID.Unix; }
    }

    /// <summary>
    /// The process id of the running service, <see cref="Int32.MinValue"/> when none runs.
    /// </summary>
    internal static int GetServicePid(string serviceName)
    {
      string[] commandLine;
      int processID = FindService(serviceName, out commandLine);
      return processID > 0 ? processID : int.MinValue;
    }

    /// <summary>
    /// A service is known when it runs or was stopped here.
    /// </summary>
    internal static bool IsServiceInstalled(string serviceName)
    {
      lock (_stoppedServices)
      {
        return GetServicePid(serviceName) > 0 || _stoppedServices.ContainsKey(serviceName);
      }
    }

    /// <summary>
    /// Stops the service and waits up to the given time for its host to end; true when it does not run (any more),
    /// false for a service that is not known (<see cref="IsServiceInstalled"/>).
    /// </summary>
    internal static bool StopService(string serviceName, TimeSpan wait)
    {
      string[] commandLine;
      int processID = FindService(serviceName, out commandLine);
      if (processID > 0)
      {
        StringBuilder arguments = new StringBuilder("-c 'exec setsid \"$0\" \"$@\" </dev/null >/dev/null 2>&1'");
        for (int i = 0; i < commandLine.Length; i++)
        {
          arguments.Append(" \"").Append(commandLine[i]).Append('"');
        }

        ProcessStartInfo startInfo = new ProcessStartInfo("/bin/sh", arguments.ToString());
        startInfo.UseShellExecute = false;
        startInfo.WorkingDirectory = ReadLink("/proc/" + processID + "/cwd");
        startInfo.EnvironmentVariables.Clear();
        foreach (string variable in File.ReadAllText("/proc/" + processID + "/environ").Split('\0'))
        {
          int equals = variable.IndexOf('=');
          if (equals > 0)
          {
            startInfo.EnvironmentVariables[variable.Substring(0, equals)] = variable.Substring(equals + 1);
          }
        }
        lock (_stoppedServices)
        {
          _stoppedServices[serviceName] = startInfo;
        }

        if (!WaitFor(serviceName, true, wait))
        {
          return false;
        }

        kill(processID, SIGTERM);
      }
      else if (!IsServiceInstalled(serviceName))
      {
        return false;
      }

      return WaitFor(serviceName, false, wait);
    }

    /// <summary>
    /// Starts a service that was stopped here and waits up to the given time for its process; true when it runs.
    /// </summary>
    internal static bool StartService(string serviceName, TimeSpan wait)
    {
      ProcessStartInfo startInfo;
      lock (_stoppedServices)
      {
        if (GetServicePid(serviceName) > 0)
        {
          return true;
        }

        if (!_stoppedServices.TryGetValue(serviceName, out startInfo))
        {
          return false;
        }
      }

      System.Diagnostics.Process.Start(startInfo).Dispose();
      return WaitFor(serviceName, true, wait);
    }

    /// <summary>
    /// Waits up to the given time until the service runs (its host has run OnStart), or until no host of it runs; an
    /// ended host is gone from the processes' command lines even before its parent reaps it.
    /// </summary>
    private static bool WaitFor(string serviceName, bool running, TimeSpan wait)
    {
      for (DateTime end = DateTime.Now + wait; running ? !HasStarted(GetServicePid(serviceName)) : GetServicePid(serviceName) > 0; Thread.Sleep(100))
      {
        if (DateTime.Now > end)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// The id of the mono-service process whose -n: names the service, with its command line; 0 when none runs.
    /// </summary>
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
          // The process ended meanwhile.
          continue;
        }

        if (Array.Exists(commandLine, argument => argument.EndsWith("mono-service.exe", StringComparison.Ordinal))
          && Array.Exists(commandLine, argument => Functions.StringCompareIgnoreCase(argument, "-n:" + serviceName)))
        {
          return processID;
        }
      }

      commandLine = null;
      return 0;
    }

    /// <summary>
    /// Whether the host has run the service's OnStart: mono-service catches SIGTERM (for OnStop) from then on.
    /// </summary>
    private static bool HasStarted(int processID)
    {
      try
      {
        string caught = Array.Find(File.ReadAllLines("/proc/" + processID + "/status"), line => line.StartsWith("SigCgt:", StringComparison.Ordinal));
        return (Convert.ToUInt64(caught.Substring(7).Trim(), 16) & (1UL << (SIGTERM - 1))) != 0;
      }
      catch (IOException)
      {
        // No such process (any more).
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
