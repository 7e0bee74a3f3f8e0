/*
 * Asks a process to close through its main windows, then ends it with TerminateProcess when
 * needed. KillProcess drives a CMainWindowIterator, which fills a fixed array of window handles
 * from one synchronous EnumWindows pass and then hands them out one by one until IntPtr.Zero. Each
 * window is first sent message 0x0011 and, if its reply is nonzero, is then posted message 0x0112.
 * Once every window has been handled, the process is opened, given up to five seconds to exit, and
 * terminated if bZap is set.
 */
namespace PellaLor.Common.Platform.Process.Win32
{
  using System;
  using System.Runtime.InteropServices;

  using PellaLor.Common.Interop.Win32;

  [ComVisible(false)]
  public static class CFindKillProcess
  {
    /// <summary>
    /// Enumeration object for finding out the top level windows of a thread.
    /// </summary>
    [ComVisible(false)]
    internal class CWindowIterator
    {
      /// <summary>
      /// m_hwnds holds at most m_nAlloc matching handles, m_count is how many are filled, and
      /// m_current is the read cursor used by Next.
      /// </summary>
      protected IntPtr[] m_hwnds;
      protected uint m_nAlloc;
      protected uint m_count;
      protected uint m_current;

      public CWindowIterator(uint nAlloc)
      {
        this.m_current = 0;
        this.m_count = 0;
        this.m_hwnds = new IntPtr[nAlloc];
        this.m_nAlloc = nAlloc;
      }

      /// <summary>
      /// Callback handed to EnumWindows. lp is ignored, and the return value of true keeps the
      /// enumeration going.
      /// </summary>
      protected bool EnumProc(IntPtr hwnd, int lp)
      {
        return this.OnEnumProc(hwnd);
      }

      protected virtual bool OnEnumProc(IntPtr hwnd)
      {
        if (this.OnWindow(hwnd))
        {
          // Once the array is full, further matching windows are not stored, but enumeration still
          // runs to the end because true is returned.
          if (this.m_count < this.m_nAlloc)
            this.m_hwnds[this.m_count++] = hwnd;
        }

        return true;
      }

      protected virtual bool OnWindow(IntPtr hwnd)
      {
        return true;
      }

      /// <summary>
      /// IntPtr.Zero marks the end, and KillProcess uses it to stop its loop.
      /// </summary>
      public IntPtr Next()
      {
        if (this.m_hwnds == null || this.m_current >= this.m_count)
          return IntPtr.Zero;
        else
          return this.m_hwnds[this.m_current++];
      }

      /// <summary>
      /// First must come before Next, because the array is only filled here; the cursor is then
      /// reset so the first stored handle comes back.
      /// </summary>
      public IntPtr First()
      {
        EnumProcNative.EnumWindows(this.EnumProc, 0);
        this.m_current = 0;
        return this.Next();
      }
    }

    /// <summary>
    /// Iterator for getting all the main windows of a process
    /// </summary>
    [ComVisible(false)]
    internal sealed class CMainWindowIterator : CWindowIterator
    {
      private readonly uint m_pid, m_bVisible;

      /// <summary>
      /// The defaults keep only visible windows and store up to 1024 of them.
      /// </summary>
      public CMainWindowIterator(uint pid)
        : this(pid, 1, 1024)
      {
      }

      public CMainWindowIterator(uint pid, uint bVis, uint nAlloc)
        : base(nAlloc)
      {
        m_pid = pid;
        m_bVisible = bVis;
      }

      protected override bool OnWindow(IntPtr hwnd)
      {
        // A bVis of 0 accepts hidden windows too. Otherwise the WS_VISIBLE bit of the window style
        // must be set before the owning process id is compared.
        if (m_bVisible == 0 || (EnumProcNative.GetWindowLong(hwnd, EnumProcNative.GWL_STYLE) & EnumProcNative.WS_VISIBLE) != 0)
        {
          uint pid = 0;
          EnumProcNative.GetWindowThreadProcessId(hwnd, out pid);
          if (pid == m_pid)
            return true;
        }
        return false;
      }
    }

    public static bool KillProcess(uint pid, bool bZap)
    {
      CMainWindowIterator iter = new CMainWindowIterator(pid);
      IntPtr hWnd = iter.First();

      while (!hWnd.Equals(IntPtr.Zero))
      {
        UIntPtr iRes = new UIntPtr(0);
        EnumProcNative.SendMessageTimeout(hWnd, 0x0011, 0, 0, EnumProcNative.SendMessageTimeoutFlags.SMTO_ABORTIFHUNG
          | EnumProcNative.SendMessageTimeoutFlags.SMTO_NOTIMEOUTIFNOTHUNG, 100, out iRes);
        // A reply of 0 ends the method with false, after earlier windows have already been posted.
        // ProcessHelper.WaitForProcessExit retries this call about once a second while it returns
        // false.
        if (iRes.ToUInt32() == 0)
          return false;
        EnumProcNative.PostMessage(hWnd, 0x0112, 0xF060, 0);
        hWnd = iter.Next();
      }

      // Close the process if necessary
      IntPtr hProcess = EnumProcNative.OpenProcess(EnumProcNative.ProcessAccessFlags.Terminate | EnumProcNative.ProcessAccessFlags.Synchronize, true, pid);
      // A zero handle from OpenProcess skips the wait and the method returns true.
      if (!IntPtr.Zero.Equals(hProcess))
      {
        try
        {
          // Zero means the process signalled within 5000 ms. Any other result leads to termination
          // when bZap is set, or to false otherwise.
          if (EnumProcNative.WaitForSingleObject(hProcess, 5000) != 0)
          {
            if (bZap)
              EnumProcNative.TerminateProcess(hProcess, 0);
            else
              return false;
          }
        }
        finally
        {
          // Closing the handle in finally also covers the early return of false.
          Win32Kernel.CloseHandle(hProcess);
        }
      }

      return true;
    }

    [ComVisible(false)]
    private static class EnumProcNative
    {
      internal const int GWL_STYLE = -16;
      internal const int WS_VISIBLE = 0x10000000;

      [ComVisible(false)]
      [Flags]
      internal enum ProcessAccessFlags : int
      {
        All = 0x001F0FFF,
        Terminate = 0x00000001,
        CreateThread = 0x00000002,
        VMOperation = 0x00000008,
        VMRead = 0x00000010,
        VMWrite = 0x00000020,
        DupHandle = 0x00000040,
        SetInformation = 0x00000200,
        QueryInformation = 0x00000400,
        Synchronize = 0x00100000
      }

      [DllImport("kernel32.dll")]
      internal static extern IntPtr OpenProcess(ProcessAccessFlags dwDesiredAccess, bool bInheritHandle, [MarshalAs(UnmanagedType.I4)] uint dwProcessId);

      #region Enum WindowsProc
      [ComVisible(false)]
      internal delegate bool EnumWindowsProc(IntPtr hwnd, int lParam);
      [DllImport("user32.dll")]
      internal static extern int EnumWindows(EnumWindowsProc lpEnumFunc, int lParam);
      #endregion

      [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      internal static extern int GetWindowLong(IntPtr hWnd, int nIndex);

      [DllImport("user32.dll", SetLastError = true)]
      internal static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

      [ComVisible(false)]
      [Flags]
      internal enum SendMessageTimeoutFlags : uint
      {
        SMTO_NORMAL = 0x0,
        SMTO_BLOCK = 0x1,
        SMTO_ABORTIFHUNG = 0x2,
        /// <summary>
        /// Combined in KillProcess so that the 100 ms timeout only matters when the target window
        /// is hung.
        /// </summary>
        SMTO_NOTIMEOUTIFNOTHUNG = 0x8,
      }

      [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      internal static extern int SendMessageTimeout(IntPtr hWnd, int Msg, int wParam, int lParam, SendMessageTimeoutFlags fuFlags, int uTimeout, out UIntPtr lpdwResult);

      [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      internal static extern int PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

      [DllImport("kernel32.dll", SetLastError = true)]
      internal static extern int WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

      [DllImport("kernel32.dll", SetLastError = true)]
      internal static extern int TerminateProcess(IntPtr hProcess, int uExitCode);
    }
  }
}
