namespace PellaLor.Common.Platform.Process
{
  using System;
  using System.Diagnostics;
  using System.Runtime.InteropServices;
  using System.Threading;

  /// <summary>
  /// Helper methods for process helper methods!
  /// </summary>
  [ComVisible(false)]
  public static class ProcessHelper
  {
    /// <summary>
    /// Waits the for process exit.
    /// </summary>
    /// <param name="process">The process.</param>
    public static void WaitForProcessExit(Process process)
    {
      WaitForProcessExit(process, (Func<bool>)null);
    }

    /// <summary>
    /// Waits for process exit.
    /// </summary>
    /// <param name="process">The process.</param>
    /// <param name="shouldStopMonitoringDelegate">The method that is repeatedly called to determine if the exit monitoring should stop</param>
    public static void WaitForProcessExit(Process process, Func<bool> shouldStopMonitoringDelegate)
    {
      bool stopMonitoring = true;
      // The loop name is inverted: it is true while the process is still running. Each pass waits
      // up to 100 ms.
      while (stopMonitoring)
      {
        stopMonitoring = !process.WaitForExit(100);
        if (shouldStopMonitoringDelegate != null)
        {
          // The delegate is asked only after a wait that timed out, so an exit seen first is never
          // reported as a cancel.
          if (stopMonitoring && shouldStopMonitoringDelegate())
          {
            return;
          }
        }
      }
    }

    /// <summary>
    /// Waits for process exit.
    /// </summary>
    /// <param name="processID">The process ID.</param>
    /// <param name="forceExit">whether process should be killed if running for one minute after exit was requested</param>
    public static bool WaitForProcessExit(int processID, bool forceExit)
    {
      int cnt = 60;
      if (processID > 0)
      {
        ProcessHelperNative nativeHelper = null;
        try
        {
          // Process.GetProcessById throws ArgumentException once the process is gone, and that
          // exception ends the wait. With cnt = 60 the loop checks at most 59 times, about 59
          // seconds.
          while (((--cnt) != 0) && (Process.GetProcessById(processID) != null))
          {
            Thread.Sleep(1000);
          }

          if (forceExit)
          {
            nativeHelper = new ProcessHelperNative();
            cnt = 60;
            // KillProcess is repeated while it keeps returning false, at most 59 times one second
            // apart.
            while (!nativeHelper.KillProcess(processID) && ((--cnt) != 0))
            {
              Thread.Sleep(1000);
            }
          }
        }
        catch (ArgumentException)
        {
          return true;
        }
        catch (Exception)
        {
          Thread.Sleep(60000);
          return true;
        }
        finally
        {
          if (nativeHelper != null)
          {
            nativeHelper.Dispose();
            nativeHelper = null;
          }
        }
      }
      return true;
    }
  }
}
