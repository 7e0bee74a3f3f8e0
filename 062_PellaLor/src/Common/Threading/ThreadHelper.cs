using System.Runtime.InteropServices;
using System.Threading;

namespace PellaLor.Common.Threading
{
  /// <summary>
  /// Helper methods for handling threads.
  /// </summary>
  [ComVisible(false)]
  public static class ThreadHelper
  {
    /// <summary>
    /// Aborts the given thread. If the thread cannot be aborted because it is suspended, it is resumed instead.
    /// </summary>
    /// <param name="thr">The thread to abort.</param>
    public static void AbortThread(Thread thr)
    {
      if (thr != null)
      {
        try
        {
          // Abort throws ThreadStateException on a suspended thread, and that case is handled by
          // resuming the thread.
          thr.Abort();
        }
        catch (ThreadStateException)
        {
          thr.Resume();
        }
        catch
        {
        }
      }
    }
  }
}
