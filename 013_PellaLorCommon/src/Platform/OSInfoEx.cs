/*
 * Detects the Windows version and maps it to an OperatingSystemVersionEnum value. The private
 * OSVersionInfo property fills a cached OSVERSIONINFOEX on first use. It calls RtlGetVersion from
 * ntdll.dll through a looked-up delegate, falls back to GetVersionEx, and records whether either
 * call succeeded. GetOSVersionInfo hands out a copy of that record with the success flag.
 * GetOperatingSystemType decodes major, minor, product type and build number, returning Unknown
 * when no call succeeded.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using PellaLor.Common.Interop.Win32;

namespace PellaLor.Common.Platform
{
    public sealed class OSInfoEx
    {
        #region Structure Pointers

        #region OSVERSIONINFOEX
        /// <summary>
        /// Mirrors the native OSVERSIONINFOEXW. With Unicode characters the 128-character
        /// szCSDVersion takes 256 bytes, so Marshal.SizeOf gives 284.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            /// <summary>
            /// 1 marks a workstation; 2 and 3 mark domain controllers and servers, which the
            /// mapping treats alike.
            /// </summary>
            public byte wProductType;
            public byte wReserved;
        }
        #endregion

        #endregion	

        #region Delegate Declaration

        #region RtlGetVersionDelegate

        /// <summary>
        /// RtlGetVersion returns an NTSTATUS, 0 meaning success.
        /// </summary>
        private delegate int RtlGetVersionDelegate(ref OSVERSIONINFOEX osVersionInfo);

        #endregion


        #endregion

        #region KernelFunction
        /// <summary>
        /// Returns nonzero on success. It can report an older version than the real one to
        /// applications without a compatibility manifest, so it is tried only second.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetVersionExW", CharSet = CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);
        #endregion
        #region Static Fields

        /// <summary>
        /// Cached after the first successful lookup, and null while the export has not been found.
        /// </summary>
        private static RtlGetVersionDelegate _rtlGetVersionFunc;

        #endregion

        #region GetOSVersionInfo
        /// <summary>
        /// The out value is a copy, so changing it leaves the cache alone. When false is returned,
        /// its fields are zero except the size.
        /// </summary>
        public static bool GetOSVersionInfo(out OSVERSIONINFOEX osVersionInfo)
        {
            osVersionInfo = OSVersionInfo;
            return _osInfoGenerated;
        }
        #endregion

        #region GetOperatingSystemType
        public static OperatingSystemVersionEnum GetOperatingSystemType()
        {
            OSVERSIONINFOEX osInfo = OSVersionInfo;
            if ( _osInfoGenerated )
            {
                // Major version 4: minors 0, 10 and 90 map directly whatever the product type. Any
                // other minor is told apart by product type alone.
                if (osInfo.dwMajorVersion == 4)
                {
                    switch (osInfo.dwMinorVersion)
                    {
                        case 0:
                            return OperatingSystemVersionEnum.Windows95;//95 & 95a
                        case 10:
                            return OperatingSystemVersionEnum.Windows98;// 98 & 98SE
                        case 90:
                            return OperatingSystemVersionEnum.WindowsME;// ME
                        default:
                            return osInfo.wProductType == 1 ? OperatingSystemVersionEnum.WindowsNT_Workstation : OperatingSystemVersionEnum.WindowsNT_Server;
                    }
                }
                if (osInfo.dwMajorVersion == 5)
                {
                    switch (osInfo.dwMinorVersion)
                    {
                        case 0:
                            return (osInfo.wProductType == 1) ? OperatingSystemVersionEnum.Windows2000_Workstation : OperatingSystemVersionEnum.Windows2000_Server;
                        case 1:
                            return OperatingSystemVersionEnum.WindowsXP;
                        case 2:
                            return (osInfo.wProductType == 1) ? OperatingSystemVersionEnum.WindowsXP : OperatingSystemVersionEnum.Windows2003;
                        default:
                            return OperatingSystemVersionEnum.Unknown;
                    }
                }
                // Major 6: workstations map minors 0 to 4 and fall back to Windows10 for higher
                // ones. Servers map minors 0 to 3 and fall back to Windows2012R2.
                if (osInfo.dwMajorVersion == 6)
                {
                    if (osInfo.wProductType == 1)
                    {
                        switch (osInfo.dwMinorVersion)
                        {
                            case 0:
                                return OperatingSystemVersionEnum.WindowsVista;
                            case 1:
                                return OperatingSystemVersionEnum.Windows7;
                            case 2:
                                return OperatingSystemVersionEnum.Windows8;
                            case 3:
                                return OperatingSystemVersionEnum.Windows8_1;
                            case 4:
                                return OperatingSystemVersionEnum.Windows10;
                        }
                        return OperatingSystemVersionEnum.Windows10;
                    }
                    switch (osInfo.dwMinorVersion)
                    {
                        case 0:
                            return OperatingSystemVersionEnum.Windows2008;
                        case 1:
                            return OperatingSystemVersionEnum.Windows2008R2;
                        case 2:
                            return OperatingSystemVersionEnum.Windows2012;
                        case 3:
                            return OperatingSystemVersionEnum.Windows2012R2;
                    }
                    return OperatingSystemVersionEnum.Windows2012R2;
                }
                // Major 10: every workstation is Windows10. A server with minor 0 is told apart by
                // build, e.g. build 17763 gives Windows2019 and 14393 gives Windows2016. A server
                // with another minor falls through to Unknown.
                if (osInfo.dwMajorVersion == 10)
                {
                    if (osInfo.wProductType == 1)
                    {
                        switch (osInfo.dwMinorVersion)
                        {
                            case 0:
                                return OperatingSystemVersionEnum.Windows10;
                        }
                        return OperatingSystemVersionEnum.Windows10;
                    }
                    if (osInfo.dwMinorVersion == 0)
                    {
                        if (osInfo.dwBuildNumber >= 17623)
                        {
                            return OperatingSystemVersionEnum.Windows2019;
                        }
                        return OperatingSystemVersionEnum.Windows2016;
                    }
                }
                // Major versions other than 4, 5, 6 and 10 give Unknown.
                return OperatingSystemVersionEnum.Unknown;
            }
            return OperatingSystemVersionEnum.Unknown;
        }
        #endregion

        #region Helper
        private static OSVERSIONINFOEX OSVersionInfo
        {
            get
            {
                // Once a call succeeds the record is never refreshed; while none has succeeded,
                // every access retries both calls.
                if( _osInfoGenerated == false )
                {
                // Both native calls need the size field set to the structure size before they are
                // made.
                _osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

					try
					{
						if (_rtlGetVersionFunc == null)
						{
							// ntdll.dll is loaded in every Windows process, so GetModuleHandleW
							// finds it without loading anything.
							_rtlGetVersionFunc = Win32Kernel.GetProcedureDelegate<RtlGetVersionDelegate>("ntdll.dll", "RtlGetVersion");
						}

						if (_rtlGetVersionFunc != null)
						{
							// The static field is passed by reference, so the native call writes
							// straight into the cache.
							_osInfoGenerated = _rtlGetVersionFunc.Invoke(ref _osVersionInfo) == 0; //STATUS_SUCCESS
						}
					}
					catch
					{
					}

                    // Reached when RtlGetVersion is missing, returned a failure status or threw.
                    if (_osInfoGenerated == false)
                    {
                        _osInfoGenerated = GetVersionEx(ref _osVersionInfo) == 1; // TRUE
                    }
                }
                return _osVersionInfo;
            }
        }
        #endregion

        #region Static Fields

        /// <summary>
        /// Starts all zero. Until a call succeeds, GetOperatingSystemType ignores it and reports
        /// Unknown.
        /// </summary>
        private static OSVERSIONINFOEX _osVersionInfo = new OSVERSIONINFOEX();
        private static bool _osInfoGenerated;


        #endregion
    }
}
