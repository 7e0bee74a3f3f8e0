/*
 * Declares kernel32 P/Invoke entry points and resolves further native functions at run time from
 * modules already loaded in the process. GetProcedureDelegate finds the module with
 * GetModuleHandleW and the export with GetProcAddress, then wraps the address as a delegate of the
 * requested type, returning null on any miss. The two static delegate fields are resolved this way
 * during type initialization, so each is null when its function cannot be found.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Interop.Win32
{
    [ComVisible(false)]
    public static class Win32Kernel
    {
        [DllImport("kernel32.dll", EntryPoint = "DeleteFileW", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int DeleteFile([MarshalAs(UnmanagedType.LPWStr)] string filename);

        /// <summary>
        /// Returns nonzero on success; SetLastError lets callers read the failure code through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "CloseHandle", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int CloseHandle([In] IntPtr handle);

        [DllImport("Kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        private static extern IntPtr GetProcAddress([In] IntPtr hModule, [In] [MarshalAs(UnmanagedType.LPStr)] string procName);

        [DllImport("kernel32.dll", EntryPoint = "GetModuleHandleW", ExactSpelling = true, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
        private static extern IntPtr GetModuleHandleW([In] [MarshalAs(UnmanagedType.LPWStr)] string moduleName);


        #region Win32 procedures calls - private


        /// <summary>
        /// The int result is the Win32 BOOL success flag, and the out bool is marshalled as a
        /// four-byte BOOL telling whether the given process runs under WOW64.
        /// </summary>
        [ComVisible(false)]
        [UnmanagedFunctionPointer(CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
        private delegate int IsWow64ProcessDelegate([In] IntPtr handle, out bool wow64Process);
        static readonly IsWow64ProcessDelegate _isWow64ProcessDelegate = GetProcedureDelegate<IsWow64ProcessDelegate>("kernel32.dll", "IsWow64Process");


        [ComVisible(false)]
        [UnmanagedFunctionPointer(CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
        private delegate int EmptyWorkingSetDelegate([In] IntPtr hProcess);
        /// <summary>
        /// Psapi.dll is tried first and kernel32.dll second; because lookup uses GetModuleHandleW,
        /// psapi counts only if it is already loaded.
        /// </summary>
        static readonly EmptyWorkingSetDelegate _emptyWorkingSetDelegate = GetProcedureDelegate<EmptyWorkingSetDelegate>(new ProcedureInfo[] { new ProcedureInfo("psapi.dll", "EmptyWorkingSet"), new ProcedureInfo("kernel32.dll", "EmptyWorkingSet") });


        [ComVisible(false)]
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
        #endregion
        #region Helper methods


        private static TDELEGATE GetProcedureDelegate<TDELEGATE>(ProcedureInfo[] procedureInfoList) where TDELEGATE : class
        {
            TDELEGATE procedureDelegate = default(TDELEGATE);
            // The increment clause fetches entry indx before advancing, and the condition stops
            // once a delegate is non-null or the list ends; an empty array yields null.
            for (int indx = 0; (indx != procedureInfoList.Length) && (procedureDelegate == null); procedureDelegate = GetProcedureDelegate<TDELEGATE>(procedureInfoList[indx]), indx++) ;
            return procedureDelegate;
        }

        private static TDELEGATE GetProcedureDelegate<TDELEGATE>(ProcedureInfo procedureInfo) where TDELEGATE : class
        {
            return GetProcedureDelegate<TDELEGATE>(procedureInfo.DllName, procedureInfo.ProcedureName);
        }

        public static TDELEGATE GetProcedureDelegate<TDELEGATE>(string dll, string procedureName) where TDELEGATE : class
        {
            // Only modules already mapped into the process are found, and no reference is taken,
            // so no handle needs freeing.
            IntPtr dllModule = GetModuleHandleW(dll);
            if (dllModule != IntPtr.Zero)
            {
                IntPtr procedureAddress = GetProcAddress(dllModule, procedureName);
                if (procedureAddress != IntPtr.Zero)
                {
                    return (Marshal.GetDelegateForFunctionPointer(procedureAddress, typeof(TDELEGATE)) as TDELEGATE);
                }
            }
            return default(TDELEGATE);
        }
        #endregion
    }
}
