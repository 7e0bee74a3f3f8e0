namespace PellaLor.Common.Platform.Process
{
  using System;
  using System.Runtime.InteropServices;

  using PellaLor.Common.Platform.Process.Win32;

  [ComVisible(false)]
  public sealed class ProcessHelperNative : IDisposable
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ProcessHelperNative"/> class.
    /// </summary>
    public ProcessHelperNative()
      : base()
    {
    }

    /// <summary>
    /// Kills the process.
    /// </summary>
    /// <param name="processID">The process ID.</param>
    public bool KillProcess(int processID)
    {
      // Convert.ToUInt32 throws OverflowException for a negative id.
      return KillProcess(Convert.ToUInt32(processID));
    }

    /// <summary>
    /// Kills the process.
    /// </summary>
    /// <param name="processID">The process ID.</param>
    public bool KillProcess(uint processID)
    {
      return CFindKillProcess.KillProcess(processID, true);
    }

    #region IDisposable Members
    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      // No unmanaged state is held, so disposal only suppresses finalization.
      GC.SuppressFinalize(this);
    }
    #endregion
  }
}
