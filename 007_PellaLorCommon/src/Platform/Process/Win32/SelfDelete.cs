using System;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using System.Security.Principal;
using PellaLor.Common.IO;
using PellaLor.Common.Interop.Win32;

namespace PellaLor.Common.Platform.Process.Win32
{
    /// <summary>
    /// Self deletion functionality
    /// </summary>
    internal static class SelfDelete
    {
        /// <summary>
        /// Writes a batch script beside the file that keeps deleting the file (and its .config, if
        /// present) until it is gone, then deletes itself, and starts it in the background. Returns
        /// true once the script process is started, not once the files are gone.
        /// </summary>
        internal static bool Perform(string filename)
        {
            // The script is named after the target, e.g. "app.exe" gives "app.exe.cmd", so it
            // lands in the same folder.
            string command = filename + ".cmd";
            string script;

            // The .config is only included if it exists when the script is written. The loop
            // repeats until both files are gone, because they stay locked while this process is
            // still running.
            if (FileHelper.FileExists(filename + ".config"))
                script = String.Format(
                       ":Repeat\r\ndel \"{0}\"\r\ndel \"{1}\"\r\nif exist \"{0}\" goto Repeat\r\nif exist \"{1}\" goto Repeat\r\ndel \"{2}\"\r\n",
                       filename,
                       filename + ".config",
                       command);
            else
                script = String.Format(
                       ":Repeat\r\ndel \"{0}\"\r\nif exist \"{0}\" goto Repeat\r\ndel \"{1}\"\r\n",
                       filename,
                       command);

            // Written as ASCII so cmd.exe reads the script without a byte-order mark in front of
            // the first label.
            if (FileHelper.FileSave(command, script, false, Encoding.ASCII))
            {
                // STARTF_USESHOWWINDOW with wShowWindow 0 (SW_HIDE) keeps the console window
                // hidden.
                SelfDeleteNative.STARTUPINFO sui = new SelfDeleteNative.STARTUPINFO();
                sui.cb = Marshal.SizeOf(typeof(SelfDeleteNative.STARTUPINFO));
                sui.dwFlags = 0x00000001; // STARTF_USESHOWWINDOW
                sui.wShowWindow = 0;

                SelfDeleteNative.PROCESS_INFORMATION pi;

                // Created suspended so its priority can be set before the script runs a single
                // line. The working directory is the drive root, so the child does not hold the
                // program's folder open as its current directory.
                if (SelfDeleteNative.CreateProcess(
                    null,
                    command,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    false,
                    // IDLE_PRIORITY_CLASS | CREATE_SUSPENDED
                    (uint)(0x00000040 | 0x00000004),
                    IntPtr.Zero,
                    @"\",
                    ref sui,
                    out pi))
                {
                    // At idle priority the script's retry loop only gets CPU time when this
                    // process is not busy, so it waits for this process to finish and exit.
                    SelfDeleteNative.SetThreadPriority(pi.hThread, SelfDeleteNative.ThreadPriority.THREAD_PRIORITY_IDLE);
                    SelfDeleteNative.SetThreadPriority(SelfDeleteNative.GetCurrentThread(), SelfDeleteNative.ThreadPriority.THREAD_PRIORITY_TIME_CRITICAL);
                    SelfDeleteNative.SetThreadPriority(Win32Kernel.GetCurrentProcess(), SelfDeleteNative.ThreadPriority.HIGH_PRIORITY_CLASS);

                    // The process handle is not needed; the script is left to run on its own.
                    Win32Kernel.CloseHandle(pi.hProcess);
                    // Resumed only after the priorities are set. The thread handle is closed after
                    // the resume because the resume call needs it.
                    SelfDeleteNative.ResumeThread(pi.hThread);
                    Win32Kernel.CloseHandle(pi.hThread);

                    return true;
                }
            }

            // Reached when the script cannot be written or the process cannot be created. No files
            // are removed in that case.
            return false;
        }

        private static class SelfDeleteNative
        {
            [DllImport("kernel32.dll", EntryPoint = "CreateProcess", SetLastError = true)]
            internal static extern bool CreateProcess(
              string lpApplicationName,
              string lpCommandLine,
              IntPtr lpProcessAttributes,
              IntPtr lpThreadAttributes,
              bool bInheritHandles,
              uint dwCreationFlags,
              IntPtr lpEnvironment,
              string lpCurrentDirectory,
              [In] ref STARTUPINFO lpStartupInfo,
              out PROCESS_INFORMATION lpProcessInformation);

            internal struct PROCESS_INFORMATION
            {
                public IntPtr hProcess;
                public IntPtr hThread;
                public Int32 dwProcessId;
                public Int32 dwThreadId;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            internal struct STARTUPINFO
            {
                public Int32 cb;
                public string lpReserved;
                public string lpDesktop;
                public string lpTitle;
                public Int32 dwX;
                public Int32 dwY;
                public Int32 dwXSize;
                public Int32 dwYSize;
                public Int32 dwXCountChars;
                public Int32 dwYCountChars;
                public Int32 dwFillAttribute;
                public Int32 dwFlags;
                public Int16 wShowWindow;
                public Int16 cbReserved2;
                public IntPtr lpReserved2;
                public IntPtr hStdInput;
                public IntPtr hStdOutput;
                public IntPtr hStdError;
            }

            internal enum ThreadPriority
            {
                THREAD_MODE_BACKGROUND_BEGIN = 0x00010000,
                THREAD_MODE_BACKGROUND_END = 0x00020000,
                THREAD_PRIORITY_ABOVE_NORMAL = 1,
                THREAD_PRIORITY_BELOW_NORMAL = -1,
                THREAD_PRIORITY_HIGHEST = 2,
                THREAD_PRIORITY_IDLE = -15,
                THREAD_PRIORITY_LOWEST = -2,
                THREAD_PRIORITY_NORMAL = 0,
                THREAD_PRIORITY_TIME_CRITICAL = 15,
                HIGH_PRIORITY_CLASS = 0x00000080
            }

            [DllImport("kernel32.dll", EntryPoint = "SetThreadPriority")]
            internal static extern bool SetThreadPriority(
              IntPtr hThread,
              ThreadPriority nPriority);

            [DllImport("kernel32.dll", EntryPoint = "GetCurrentThread")]
            internal static extern IntPtr GetCurrentThread();

            [DllImport("kernel32.dll", EntryPoint = "ResumeThread")]
            internal static extern uint ResumeThread(IntPtr hThread);
        }                
    }
}
