/*
 * Resolves optional kernel32 and psapi exports at run time as delegates and declares direct
 * P/Invoke entry points for deleting files and looking up symbols. The static constructor looks up
 * IsWow64Process and EmptyWorkingSet once, when the type is first used. A lookup that finds
 * nothing leaves its field null rather than failing. All lookups go through GetModuleHandleW, so
 * only modules already loaded in the process are searched.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PellaLor.Common.Interop.Win32
{

	public static class Win32Kernel
	{
		static Win32Kernel()
		{
			// Find IsWow64Process
			_isWow64ProcessDelegate = 
				GetProcedureDelegate<IsWow64ProcessDelegate>("kernel32.dll", "IsWow64Process");

			// Try EmptyWorkingSet, psapi.dll or kernel32.dll
			_emptyWorkingSetDelegate = 
				GetProcedureDelegate<EmptyWorkingSetDelegate>(
					new ProcedureInfo("psapi.dll", "EmptyWorkingSet"), 
					new ProcedureInfo("kernel32.dll", "EmptyWorkingSet"));
		}

		private delegate Int32 IsWow64ProcessDelegate([In] IntPtr handle, [Out] out bool wow64Process);
		private static readonly IsWow64ProcessDelegate _isWow64ProcessDelegate;

		private delegate Int32 EmptyWorkingSetDelegate([In] IntPtr hProcess);	
		private static readonly EmptyWorkingSetDelegate _emptyWorkingSetDelegate;

		private static TDELEGATE GetProcedureDelegate<TDELEGATE>(
			params ProcedureInfo[] procedureInfoList) where TDELEGATE : class
		{
			TDELEGATE result = default(TDELEGATE);

			// The loop body is empty: the increment clause tries the next entry, and the condition
			// stops at the first non-null delegate or at the end of the list. An empty list
			// therefore returns null. For EmptyWorkingSet, psapi.dll is tried before kernel32.dll.
			for (int index = 0; index != procedureInfoList.Length && result == null; result = GetProcedureDelegate<TDELEGATE>(procedureInfoList[index++])) ;

			return result;
		}

		private struct ProcedureInfo
		{
			internal readonly string DllName;
			internal readonly string ProcedureName;

			internal ProcedureInfo(string dllName, string procedureName)
			{
				DllName = dllName;
				ProcedureName = procedureName;
			}
		}

		private static TDELEGATE GetProcedureDelegate<TDELEGATE>(
			ProcedureInfo procedureInfo) where TDELEGATE : class
		{
			return GetProcedureDelegate<TDELEGATE>(
				procedureInfo.DllName, procedureInfo.ProcedureName);
		}

		public static TDELEGATE GetProcedureDelegate<TDELEGATE>(
			string dll, string procedureName) where TDELEGATE : class
		{
			// GetModuleHandleW does not load the DLL, so a module that is not yet in the process
			// yields null here.
			IntPtr hDll = GetModuleHandleW(dll);
			if (hDll != IntPtr.Zero)
			{
				IntPtr procAddress = GetProcAddress(hDll, procedureName);

				if (procAddress != IntPtr.Zero)
					return Marshal.GetDelegateForFunctionPointer(procAddress, typeof(TDELEGATE)) as TDELEGATE;
			}
			return null;
		}

		/// <summary>
		/// Returns nonzero on success and zero on failure, and FileHelper.FileDelete uses that
		/// result to choose its fallback.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "DeleteFileW", ExactSpelling = true), SuppressUnmanagedCodeSecurity]
		internal static extern Int32 DeleteFile([MarshalAs(UnmanagedType.LPWStr)] string filename);

		/// <summary>Get the address of a function in a DLL</summary>
		/// <param name="hModule">Module that contains the procedure</param>
		/// <param name="procName">Name of the procedure or symbol you require address of</param>
		/// <returns>IntPtr to the address of the procedure/symbol or IntPtr.Zero
		/// </returns>
		[DllImport("Kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling=true, CharSet = CharSet.Ansi)]
		private static extern IntPtr GetProcAddress([In] IntPtr hModule, [In, MarshalAs(UnmanagedType.LPStr)] string procName);

		[DllImport("kernel32.dll", EntryPoint = "GetModuleHandleW", ExactSpelling = true, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
		private static extern IntPtr GetModuleHandleW([In, MarshalAs(UnmanagedType.LPWStr)] string moduleName);
	}
}
