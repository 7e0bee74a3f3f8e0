/*
 * Exposes two cdecl entry points of SFProcess.dll, ProcessExist and KillProcess, each taking a
 * process name as a Unicode string and returning a one-byte value marshaled to bool; the private
 * constructor leaves only these static members.
 */
using System.Diagnostics;

using System.Runtime.InteropServices;

namespace PellaLor.Enterprise.Tools.Process
{
	public class ProcessHelper
	{
        [DllImport("SFProcess.dll", EntryPoint = "ProcessExist", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		[return : MarshalAs(UnmanagedType.I1)]
		public static extern bool SFProcessExist(string processName);
		
		[DllImport("SFProcess.dll", EntryPoint = "KillProcess", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		[return : MarshalAs(UnmanagedType.I1)]
		public static extern bool SFKillProcess(string processName);

		private ProcessHelper()
		{
		}
	}
}
