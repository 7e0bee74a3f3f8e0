/*
 * Declares native Windows calls for file deletion, handle closing and service status queries, and
 * looks up optional exports at run time. GetProcedureDelegate turns an export of an already loaded
 * module into a managed delegate, or gives null when the module or export is absent. The array
 * overload tries several module and export pairs in order. The static constructor uses it once to
 * bind IsWow64Process and EmptyWorkingSet into fields that stay null when a lookup fails.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PellaLor.Common.Interop.Win32
{
    public static class Win32Kernel
    {
        #region Structures and Structure Pointers

        #region ProcedureInfo

        #region !!! Struct cannot be sealed !!!
        /// <summary>
        /// Pairs a module name with an export name for the ordered lookup.
        /// </summary>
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

        #endregion

        #region SERVICE_STATUS_PROCESS
        /// <summary>
        /// Nine 4-byte fields in declaration order match the native record that
        /// QueryServiceStatusEx fills at info level 0. Marshal.SizeOf gives 36, and the buffer
        /// passed must be at least that large.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SERVICE_STATUS_PROCESS
        {
            public int serviceType;
            public int currentState;
            public int controlsAccepted;
            public int win32ExitCode;
            public int serviceSpecificExitCode;
            public int checkPoint;
            public int waitHint;
            public int processID;
            public int serviceFlags;
        }
        #endregion

        #endregion

        #region Private Methods

        #region GetProcedureDelegate<TDELEGATE>(ProcedureInfo[] procedureInfoList)
        private static TDELEGATE GetProcedureDelegate<TDELEGATE>(ProcedureInfo[] procedureInfoList) where TDELEGATE : class
        {
            TDELEGATE procdelegate = null;
            // The empty-bodied loop does its work in the increment: it looks up entry pos, then
            // advances, and the condition stops at the first non-null delegate or at the end. With
            // psapi.dll first and kernel32.dll second, kernel32 is tried only when psapi gives
            // null; an empty array gives null.
            for (int pos = 0; (pos != procedureInfoList.Length) && (procdelegate == null); procdelegate = GetProcedureDelegate<TDELEGATE>(procedureInfoList[pos]), ++pos) ;
            return procdelegate;
        }

        #endregion

        #region GetProcedureDelegate<TDELEGATE>(ProcedureInfo procedureInfo)

        private static TDELEGATE GetProcedureDelegate<TDELEGATE>(ProcedureInfo procedureInfo) where TDELEGATE : class
        {
            return GetProcedureDelegate<TDELEGATE>(procedureInfo.DllName, procedureInfo.ProcedureName);
        }

        #endregion

        #endregion

        #region Public Methods

        #region GetProcedureDelegate

        public static TDELEGATE GetProcedureDelegate<TDELEGATE>(string dll, string procedureName) where TDELEGATE : class
        {
            // GetModuleHandleW finds only modules already loaded in the process and never loads
            // one, so a DLL not yet loaded yields null.
            IntPtr hModule = GetModuleHandleW(dll);
            if (hModule != IntPtr.Zero)
            {
                // GetProcAddress takes an ANSI export name, hence the LPStr marshaling on its
                // declaration.
                IntPtr procAddress = GetProcAddress(hModule, procedureName);
                if (procAddress != IntPtr.Zero)
                {
                    // TDELEGATE must be a non-generic delegate type whose signature matches the
                    // export.
                    return Marshal.GetDelegateForFunctionPointer(procAddress, typeof(TDELEGATE)) as TDELEGATE;
                }
            }
            return null;
        }
        #endregion

        #endregion

        #region Kernel32 Functions

        #region DeleteFile
        /// <summary>
        /// Returns nonzero on success. SuppressUnmanagedCodeSecurity skips the code-access-security
        /// stack walk on each call.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "DeleteFileW", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int DeleteFile([MarshalAs(UnmanagedType.LPWStr)] string filename);
        #endregion

        #region CloseHandle
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why closing failed.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        internal static extern int CloseHandle([In] IntPtr handle);
        #endregion

        #region GetProcAddress
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern IntPtr GetProcAddress([In] IntPtr hModule, [In, MarshalAs(UnmanagedType.LPStr)] string procName);
        #endregion

        #region GetModuleHandleW
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, ThrowOnUnmappableChar = true)]
        private static extern IntPtr GetModuleHandleW([In, MarshalAs(UnmanagedType.LPWStr)] string moduleName);
        #endregion
        #endregion

        #region Delegate Declaration

        #region IsWow64ProcessDelegate

        /// <summary>
        /// The native BOOL result maps to int, and wow64Process is marshaled as a 4-byte BOOL.
        /// </summary>
        private delegate int IsWow64ProcessDelegate([In] IntPtr handle, out bool wow64Process);

        #endregion

        #region EmptyWorkingSetDelegate

        private delegate int EmptyWorkingSetDelegate([In] IntPtr hProcess);

        #endregion

        #endregion

        #region api DECLARATION

        #region advapi32.dll

        #region OpenSCManagerW
        /// <summary>
        /// Returns IntPtr.Zero on failure. A null machine name means the local computer, and the
        /// handle must be closed with CloseServiceHandle.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern IntPtr OpenSCManagerW([In, MarshalAs(UnmanagedType.LPWStr)] string lpMachineName, [In, MarshalAs(UnmanagedType.LPWStr)] string lpDatabaseName, [In] int dwDesiredAccess);
        #endregion

        #region OpenServiceW
        /// <summary>
        /// Also returns IntPtr.Zero on failure, and its handle is closed with CloseServiceHandle
        /// too.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern IntPtr OpenServiceW([In] IntPtr hSCManager, [In, MarshalAs(UnmanagedType.LPWStr)] string lpServiceName, [In, MarshalAs(UnmanagedType.U4)] int dwDesiredAccess);
        #endregion

        #region QueryServiceStatusEx
        /// <summary>
        /// Returns zero on failure. When the buffer is too small, bytesNeeded reports the size
        /// required, and SetLastError keeps the error code readable.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, ExactSpelling = true)]
        public static extern int QueryServiceStatusEx([In] IntPtr serviceHandle, [In] int infoLevel, [In] IntPtr buffer, [In] int bufferSize, out int bytesNeeded);
        #endregion

        #region CloseServiceHandle
        [DllImport("advapi32.dll", ExactSpelling = true)]
        public static extern int CloseServiceHandle([In] IntPtr hSCObject);
        #endregion

        #endregion

        #endregion
        #region Static Fields

        private static readonly IsWow64ProcessDelegate _isWow64ProcessDelegate;
        private static readonly EmptyWorkingSetDelegate _emptyWorkingSetDelegate;

        #endregion

        #region Constructor

        static Win32Kernel()
        {
            // Bound once at type initialization, and found only when kernel32.dll is loaded and
            // exports the function.
            _isWow64ProcessDelegate = GetProcedureDelegate<IsWow64ProcessDelegate>("kernel32.dll", "IsWow64Process");
            // Looked up in psapi.dll first, then in kernel32.dll, whichever is loaded and exports
            // it.
            _emptyWorkingSetDelegate = GetProcedureDelegate<EmptyWorkingSetDelegate>(new[]
                {
                    new ProcedureInfo("psapi.dll", "EmptyWorkingSet"),
                    new ProcedureInfo("kernel32.dll", "EmptyWorkingSet")
                });
        }
        #endregion
    }
}
