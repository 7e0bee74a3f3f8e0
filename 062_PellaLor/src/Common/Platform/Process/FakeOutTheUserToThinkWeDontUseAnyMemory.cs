namespace PellaLor.Common.Platform.Process
{
  using System;
  using System.Runtime.InteropServices;
  using System.Threading;
  using PellaLor.Common.Interop.Win32;

  /// <summary>
  /// Keeps the memory that the process shows small while a service runs: every few minutes it
  /// collects the garbage and hands the pages of the working set back to the system (where the
  /// system can take them).
  /// </summary>
  [ComVisible(false)]
  public sealed class FakeOutTheUserToThinkWeDontUseAnyMemory
  {
    private static readonly TimeSpan INTERVAL = TimeSpan.FromMinutes(5);
    private static readonly FakeOutTheUserToThinkWeDontUseAnyMemory _current = new FakeOutTheUserToThinkWeDontUseAnyMemory();

    private readonly object _syncObject = new object();
    private Timer _timer;

    private FakeOutTheUserToThinkWeDontUseAnyMemory()
    {
    }

    /// <summary>
    /// The one instance of the process.
    /// </summary>
    public static FakeOutTheUserToThinkWeDontUseAnyMemory Current
    {
      get { return _current; }
    }

    /// <summary>
    /// Starts trimming the memory periodically; a second start does nothing.
    /// </summary>
    public void Start()
    {
      lock (_syncObject)
      {
        if (_timer == null)
        {
          _timer = new Timer(Trim, null, INTERVAL, INTERVAL);
        }
      }
    }

    /// <summary>
    /// Stops trimming the memory.
    /// </summary>
    public void Stop()
    {
      lock (_syncObject)
      {
        if (_timer != null)
        {
          _timer.Dispose();
          _timer = null;
        }
      }
    }

    private static void Trim(object state)
    {
      GC.Collect();
      GC.WaitForPendingFinalizers();
      using (System.Diagnostics.Process process = System.Diagnostics.Process.GetCurrentProcess())
      {
        Win32Kernel.EmptyWorkingSet(process.Handle);
      }
    }
  }
}
