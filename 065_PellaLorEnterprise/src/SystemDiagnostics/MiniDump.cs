using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace PellaLor.Enterprise.SystemDiagnostics
{
	/// <summary>Writes the memory image of a running process to a file (Windows' debug help library, MiniDumpWriteDump).</summary>
	internal sealed class MiniDump
	{
		private const int MiniDumpWithFullMemory = 2;

		private MiniDump()
		{
		}

		public static void MiniDumpToFile(string fileName, int processId)
		{
			using (Process process = Process.GetProcessById(processId))
			using (FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Write))
			{
				if (!MiniDumpWriteDump(process.Handle, (uint)processId, file.SafeFileHandle.DangerousGetHandle(), MiniDumpWithFullMemory, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero))
				{
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}
			}
		}

		[DllImport("dbghelp.dll", SetLastError = true)]
		private static extern bool MiniDumpWriteDump(IntPtr hProcess, uint processId, IntPtr hFile, int dumpType, IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);
	}
}
