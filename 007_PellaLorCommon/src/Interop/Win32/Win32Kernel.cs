/*
 * Declares the Windows native calls the library uses: file creation and deletion, process and
 * handle functions, service control manager queries, user logon, and COM class object
 * registration. Functions that may be missing are not bound with DllImport. Instead, type
 * initialization resolves them through GetModuleHandleW and GetProcAddress into delegates, which
 * stay null when the module is not loaded or lacks the export. Callers such as EmptyWorkingSet can
 * therefore return false instead of failing. TimeZoneInformation converts between the native
 * structure and the packed byte form held in a zone's registry data.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Runtime.ConstrainedExecution;
using System.Security;
using PellaLor.Common.Windows;

#pragma warning disable 1591

namespace PellaLor.Common.Interop.Win32
{
    public static class Win32Kernel
    {
        /// <summary>
        /// Makes sure that the code may call unmanaged code (the engine's native calls), before anything calls it: throws
        /// a SecurityException when the permission is not granted.
        /// </summary>
        public static void EnsureUnmanagedCodePermission()
        {
            new System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode).Demand();
        }

        /// <summary>
        /// The well-known security identifiers of Windows (WELL_KNOWN_SID_TYPE), by their Win32 values.
        /// </summary>
        public enum WELL_KNOWN_SID_TYPE
        {
            WinNetworkServiceSid = 24,
            WinBuiltinAdministratorsSid = 26,
            ConsoleLogon = 81
        }

        /// <summary>
        /// SetLastError lets a caller read the failure code with Marshal.GetLastWin32Error after an
        /// invalid handle comes back. CharSet.Unicode binds the wide-character CreateFileW. The
        /// SafeFileHandle closes the native handle when it is disposed or finalized.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        /// <summary>
        /// Returns nonzero on success. FileHelper.FileDelete relies on that and retries with
        /// File.Delete on zero or on any exception.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "DeleteFileW", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int DeleteFile([MarshalAs(UnmanagedType.LPWStr)] string filename);

        /// <summary>
        /// Returns a pseudo-handle for the calling process, which is not closed with CloseHandle.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int CloseHandle([In] IntPtr handle);

        /// <summary>
        /// Signature of IsWow64Process, which tells whether a process runs under the 32-bit
        /// emulation layer on 64-bit Windows.
        /// </summary>
        delegate int IsWow64ProcessDelegate([In] IntPtr handle, out bool wow64Process);

        /// <summary>
        /// Export names are narrow strings, so procName is marshalled as ANSI whatever the rest of
        /// the class uses.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Ansi)]
        static extern IntPtr GetProcAddress([In] IntPtr hModule, [In, MarshalAs(UnmanagedType.LPStr)] string procName);

        /// <summary>
        /// Gives a handle only for a module already loaded in the process; it never loads one, and
        /// it returns IntPtr.Zero otherwise.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
        static extern IntPtr GetModuleHandleW([In, MarshalAs(UnmanagedType.LPWStr)] string moduleName);

        /// <summary>
        /// One candidate export, paired with its module, for the ordered fallback lists passed to
        /// GetProcedureDelegate.
        /// </summary>
        struct ProcedureInfo
        {
            internal readonly string DllName;
            internal readonly string ProcedureName;

            internal ProcedureInfo(string dllName, string procedureName)
            {
                DllName         = dllName;
                ProcedureName   = procedureName;
            }
        }

        /// <summary>
        /// Resolved once at type initialization; null when kernel32.dll does not export
        /// IsWow64Process.
        /// </summary>
        static readonly IsWow64ProcessDelegate _isWow64ProcessDelegate  = GetProcedureDelegate<IsWow64ProcessDelegate>("kernel32.dll", "IsWow64Process");

        private static TDELEGATE GetProcedureDelegate<TDELEGATE>(ProcedureInfo[] procedureInfoList) where TDELEGATE : class
        {
            TDELEGATE result = null;

            // All the work happens in the loop header: each step resolves entry index, then
            // advances, and the condition stops at the first non-null delegate or at the end of
            // the list. With two entries where the first is missing, entry 0 gives null, entry 1
            // is tried, and its result is returned. An empty list gives null.
            for (int index = 0 ; index != procedureInfoList.Length && result == null ; result = GetProcedureDelegate<TDELEGATE>(procedureInfoList[index]), ++ index)
            {
                ;
            }

            return result;
        }

        private static TDELEGATE GetProcedureDelegate<TDELEGATE>(ProcedureInfo procedureInfo) where TDELEGATE : class
        {
            return GetProcedureDelegate<TDELEGATE>(procedureInfo.DllName, procedureInfo.ProcedureName);
        }

        /// <summary>
        /// TDELEGATE must be a non-generic delegate type matching the export's native signature.
        /// The module must already be loaded, and a missing module or export gives null.
        /// </summary>
        public static TDELEGATE GetProcedureDelegate<TDELEGATE>(string dll, string procedureName) where TDELEGATE : class
        {
            IntPtr moduleHandle = GetModuleHandleW(dll);

            if (moduleHandle != IntPtr.Zero)
            {
                IntPtr procAddress = GetProcAddress(moduleHandle, procedureName);

                if (procAddress != IntPtr.Zero)
                {
                    return Marshal.GetDelegateForFunctionPointer(procAddress, typeof (TDELEGATE)) as TDELEGATE;
                }
            }

            return null;
        }

        // SC_HANDLE OpenSCManager(LPCTSTR lpMachineName, LPCTSTR lpDatabaseName, DWORD dwDesiredAccess);
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern IntPtr OpenSCManagerW(
          [In, MarshalAs(UnmanagedType.LPWStr)]   string lpMachineName,
          [In, MarshalAs(UnmanagedType.LPWStr)]   string lpDatabaseName,
          [In]                                    int    dwDesiredAccess);

        // SC_HANDLE OpenService(SC_HANDLE hSCManager, LPTSTR lpServiceName, DWORD dwDesiredAccess);
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern IntPtr OpenServiceW(
          [In]                                    IntPtr hSCManager,
          [In, MarshalAs(UnmanagedType.LPWStr)]   string lpServiceName,
          [In, MarshalAs(UnmanagedType.U4)]       int    dwDesiredAccess);


        delegate int EmptyWorkingSetDelegate([In] IntPtr hProcess);

        /// <summary>
        /// Tries psapi.dll first and falls back to kernel32.dll's export of the same name. If
        /// psapi.dll is not loaded in the process, only the kernel32 entry can match.
        /// </summary>
        static readonly EmptyWorkingSetDelegate _emptyWorkingSetDelegate
        = GetProcedureDelegate<EmptyWorkingSetDelegate>
        (
            new[]
            {
                new ProcedureInfo("psapi.dll", "EmptyWorkingSet"),
                new ProcedureInfo("kernel32.dll", "EmptyWorkingSet"),
            }
        );

        /// <summary>
        /// Removes as many pages as possible from the working set of the process; false where the
        /// system exports no EmptyWorkingSet (as on other platforms than Windows) or the call fails.
        /// </summary>
        public static bool EmptyWorkingSet(IntPtr hProcess)
        {
            // A null delegate short-circuits to false without a call. The native result is a BOOL,
            // so any nonzero value counts as success.
            return _emptyWorkingSetDelegate != null && _emptyWorkingSetDelegate(hProcess) != 0;
        }

        #region SERVICE_STATUS_PROCESS

        /// <summary>
        /// Nine 32-bit fields (36 bytes) in the order of the native SERVICE_STATUS_PROCESS. A C#
        /// struct has sequential layout by default, so this order is its marshalled layout.
        /// </summary>
        public struct SERVICE_STATUS_PROCESS
        {
            public int serviceType;         // DWORD
            public int currentState;        // DWORD
            public int controlsAccepted;    // DWORD
            public int win32ExitCode;       // DWORD
            public int serviceSpecificExitCode; // DWORD
            public int checkPoint;          // DWORD
            public int waitHint;            // DWORD
            public int processID;           // DWORD
            public int serviceFlags;        // DWORD
        }

        #endregion

        #region Service manager access rights, information levels and error codes

        /// <summary>
        /// Access rights to the service control manager (dwDesiredAccess of OpenSCManagerW)
        /// </summary>
        public static class SCM_ACCESSRights
        {
            /// <summary>
            /// Lets OpenSCManagerW connect to the service control manager, the least access that
            /// still allows OpenServiceW.
            /// </summary>
            public const int SC_MANAGER_CONNECT = 0x0001;
        }

        /// <summary>
        /// Access rights to a service (dwDesiredAccess of OpenServiceW)
        /// </summary>
        public static class SERVICE_ACCESSRights
        {
            /// <summary>
            /// Lets OpenServiceW's handle be queried with QueryServiceStatusEx.
            /// </summary>
            public const int SERVICE_QUERY_STATUS = 0x0004;
        }

        /// <summary>
        /// Information levels of QueryServiceStatusEx
        /// </summary>
        public enum InformationLevels
        {
            /// <summary>
            /// Asks QueryServiceStatusEx for a SERVICE_STATUS_PROCESS in the buffer.
            /// </summary>
            SC_STATUS_PROCESS_INFO = 0
        }

        /// <summary>
        /// System error codes returned by GetLastError
        /// </summary>
        public enum SystemErrorCodes
        {
            /// <summary>
            /// The code QueryServiceStatusEx leaves for GetLastError when bufferSize is too small.
            /// </summary>
            ERROR_INSUFFICIENT_BUFFER = 122
        }

        #endregion

        #region QueryServiceStatusEx

        /// <summary>
        /// Returns nonzero on success. On failure, SetLastError makes the code readable; when the
        /// buffer is too small, bytesNeeded receives the size required.
        /// </summary>
        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern int QueryServiceStatusEx(
            [In] IntPtr serviceHandle,
            [In] int infoLevel,
            [In] IntPtr buffer,
            [In] int bufferSize,
            out int bytesNeeded
            );

        #endregion

        #region LogonUser

        /// <summary>
        /// Network logon type for LogonUserW, used to check credentials.
        /// </summary>
        public const int LOGON32_LOGON_NETWORK = 3;
        /// <summary>
        /// Lets the system choose the standard logon provider.
        /// </summary>
        public const int LOGON32_PROVIDER_DEFAULT = 0;

        /// <summary>
        /// Logs a user on to the local computer; returns 1 on success, and the token in userHandle
        /// (to be closed with CloseHandle)
        /// </summary>
        [DllImport("advapi32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int LogonUserW(string username, string domain, string password, int logonType, int logonProvider, ref IntPtr userHandle);

        #endregion

        #region TimeZoneInformation

        /// <summary>
        /// The native SYSTEMTIME. In a time zone rule a Year of 0 makes the date recurring: Day is then
        /// the week of the month (1 to 4, 5 for the last) of DayOfWeek (0 for Sunday).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SystemTime
        {
            /// <summary>
            /// Eight 16-bit fields (16 bytes). Their order is both the marshalled layout and the
            /// order in which the byte helpers below read and write them.
            /// </summary>
            public ushort Year;
            public ushort Month;
            public ushort DayOfWeek;
            public ushort Day;
            public ushort Hour;
            public ushort Minute;
            public ushort Second;
            public ushort Milliseconds;
        }

        /// <summary>
        /// The native TIME_ZONE_INFORMATION. A bias is the minutes added to local time to reach UTC.
        /// GetBytes and SetBytes use the 44-byte layout of a zone's "Tzi" registry value (REG_TZI_FORMAT):
        /// bias, standard bias and daylight bias as 32-bit integers, then the standard and daylight dates.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct TimeZoneInformation
        {
            public int bias;
            /// <summary>
            /// ByValTStr with SizeConst 32 stores 32 UTF-16 characters inline (64 bytes). This
            /// makes the marshalled structure 4 + 64 + 16 + 4 + 64 + 16 + 4 = 172 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string standardName;
            public SystemTime standardDate;
            public int standardBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string daylightName;
            public SystemTime daylightDate;
            public int daylightBias;

            /// <summary>
            /// Leaves out both names: three 4-byte biases at 0, 4 and 8, then the two 16-byte dates
            /// at 12 and 28, ending at 44. BitConverter writes in the host's byte order, so on a
            /// little-endian machine a bias of -60 becomes C4 FF FF FF.
            /// </summary>
            public byte[] GetBytes()
            {
                byte[] bytes = new byte[44];
                Buffer.BlockCopy(BitConverter.GetBytes(bias), 0, bytes, 0, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(standardBias), 0, bytes, 4, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(daylightBias), 0, bytes, 8, 4);
                SetSystemTimeBytes(standardDate, bytes, 12);
                SetSystemTimeBytes(daylightDate, bytes, 28);
                return bytes;
            }

            /// <summary>
            /// The names are left untouched. Arrays longer than 44 bytes are accepted, and bytes
            /// after offset 43 are ignored.
            /// </summary>
            public void SetBytes(byte[] bytes)
            {
                if (bytes == null || bytes.Length < 44)
                {
                    throw new ArgumentException("The time zone information must be 44 bytes long.", "bytes");
                }
                bias = BitConverter.ToInt32(bytes, 0);
                standardBias = BitConverter.ToInt32(bytes, 4);
                daylightBias = BitConverter.ToInt32(bytes, 8);
                standardDate = GetSystemTime(bytes, 12);
                daylightDate = GetSystemTime(bytes, 28);
            }

            static void SetSystemTimeBytes(SystemTime time, byte[] bytes, int offset)
            {
                // Field i goes to offset + 2i; for example, the daylight date's Day (i = 3) lands
                // at 28 + 6 = 34.
                ushort[] fields = { time.Year, time.Month, time.DayOfWeek, time.Day, time.Hour, time.Minute, time.Second, time.Milliseconds };
                for (int i = 0; i < fields.Length; i++)
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(fields[i]), 0, bytes, offset + i * 2, 2);
                }
            }

            /// <summary>
            /// The inverse of SetSystemTimeBytes, reading the same eight fields from the same
            /// offsets.
            /// </summary>
            static SystemTime GetSystemTime(byte[] bytes, int offset)
            {
                SystemTime time = new SystemTime();
                time.Year = BitConverter.ToUInt16(bytes, offset);
                time.Month = BitConverter.ToUInt16(bytes, offset + 2);
                time.DayOfWeek = BitConverter.ToUInt16(bytes, offset + 4);
                time.Day = BitConverter.ToUInt16(bytes, offset + 6);
                time.Hour = BitConverter.ToUInt16(bytes, offset + 8);
                time.Minute = BitConverter.ToUInt16(bytes, offset + 10);
                time.Second = BitConverter.ToUInt16(bytes, offset + 12);
                time.Milliseconds = BitConverter.ToUInt16(bytes, offset + 14);
                return time;
            }
        }

        #endregion

        /// <summary>
        /// Closes handles from OpenSCManagerW and OpenServiceW; these are not closed with
        /// CloseHandle.
        /// </summary>
        [DllImport("advapi32.dll", ExactSpelling = true)]
        public static extern int CloseServiceHandle(
            [In] IntPtr hSCObject
            );

        #region COM class objects (ole32), registered by a local COM server (COMServer.ExeCOMServer)

        /// <summary>
        /// Returns an HRESULT. The cookie identifies the registration and is the only thing
        /// CoRevokeClassObject needs to undo it.
        /// </summary>
        [DllImport("ole32.dll")]
        internal static extern int CoRegisterClassObject(ref Guid classID, [MarshalAs(UnmanagedType.IUnknown)] object classFactory, uint classContext, uint flags, out uint cookie);

        /// <summary>
        /// Makes all class objects registered with the suspended flag available to clients at once.
        /// </summary>
        [DllImport("ole32.dll")]
        internal static extern int CoResumeClassObjects();

        /// <summary>
        /// Ends a registration made by CoRegisterClassObject, identified by its cookie.
        /// </summary>
        [DllImport("ole32.dll")]
        internal static extern int CoRevokeClassObject(uint cookie);

        #endregion
    }
}
