using System;
using System.Runtime.InteropServices;
using System.Security;
using PellaLor.Common.Interop.Win32;

namespace PellaLor.Common.Platform
{
	/// <summary>
	/// Provides cached access to operating system version information
	/// </summary>
	public sealed class OSInfoEx
	{
		/// <summary>
		/// Provides access to extended operating system version information
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
		public struct OSVERSIONINFOEX
		{
			public Int32 dwOSVersionInfoSize;
			public Int32 dwMajorVersion;
			public Int32 dwMinorVersion;
			public Int32 dwBuildNumber;
			public Int32 dwPlatformId;
			[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 128 )]
			public string szCSDVersion;
			public Int16 wServicePackMajor;
			public Int16 wServicePackMinor;
			public Int16 wSuiteMask;
			public Byte wProductType;
			public Byte wReserved;
		}

		/// <summary>
		/// Gets the cached operating system version information
		/// </summary>
		/// <param name="osVersionInfo">Operating system version information</param>
		/// <returns><see cref="T:System.Boolean"/> indicating whether the operating system version information is available</returns>
		public static Boolean GetOSVersionInfo( out OSVERSIONINFOEX osVersionInfo )
		{
			osVersionInfo = OSVersionInfo;
			return _osInfoGenerated;
		}

		/// <summary>
		/// Gets the operating system type based on the version information availabe from RtlGetVersion and <see cref="GetVersionEx"/>.
		/// </summary>
		public static OperatingSystemVersionEnum GetOperatingSystemType()
		{
			var versionInfo = OSVersionInfo;

			if( _osInfoGenerated )
			{
				// Product type 1 means workstation; any other value is treated as a server
				// edition.
				if( 4 == versionInfo.dwMajorVersion )
				{
					switch( versionInfo.dwMinorVersion )
					{
						case 0: // 4.0
							return OperatingSystemVersionEnum.Windows95;
						case 10: // 4.10
							return OperatingSystemVersionEnum.Windows98;
						case 90: // 4.90
							return OperatingSystemVersionEnum.WindowsME;
						default:
							if( (Byte)1 != versionInfo.wProductType )
							{
								return OperatingSystemVersionEnum.WindowsNT_Server;
							}
							else
							{
								return OperatingSystemVersionEnum.WindowsNT_Workstation;
							}
					}
				}
				else if( 5 == versionInfo.dwMajorVersion )
				{
					switch( versionInfo.dwMinorVersion )
					{
						case 0: // 5.0
							if( (Byte)1 != versionInfo.wProductType )
							{
								return OperatingSystemVersionEnum.Windows2000_Server;
							}
							else
							{
								return OperatingSystemVersionEnum.Windows2000_Workstation;
							}
						case 1: // 5.1
							return OperatingSystemVersionEnum.WindowsXP;
						case 2: // 5.2
							if( (Byte)1 != versionInfo.wProductType )
							{
								return OperatingSystemVersionEnum.Windows2003;
							}
							else
							{
								return OperatingSystemVersionEnum.WindowsXP;
							}
					}
				}
				else if( 6 == versionInfo.dwMajorVersion )
				{
					if( (Byte)1 != versionInfo.wProductType )
					{
						switch( versionInfo.dwMinorVersion )
						{
							case 0: // 6.0
								return OperatingSystemVersionEnum.Windows2008;
							case 1: // 6.1
								return OperatingSystemVersionEnum.Windows2008R2;
							case 2: // 6.2
								return OperatingSystemVersionEnum.Windows2012;
							case 3: // 6.3
								return OperatingSystemVersionEnum.Windows2012R2;
							// Unlisted 6.x server minor versions fall back to Server 2012 R2.
							default:
								return OperatingSystemVersionEnum.Windows2012R2;
						}
					}
					else
					{
						switch( versionInfo.dwMinorVersion )
						{
							case 0: // 6.0
								return OperatingSystemVersionEnum.WindowsVista;
							case 1: // 6.1
								return OperatingSystemVersionEnum.Windows7;
							case 2: // 6.2
								return OperatingSystemVersionEnum.Windows8;
							case 3: // 6.3
								return OperatingSystemVersionEnum.Windows8_1;
							case 4: // 6.4
								return OperatingSystemVersionEnum.Windows10;
							// Unlisted 6.x workstation minor versions fall back to Windows 10.
							default:
								return OperatingSystemVersionEnum.Windows10;
						}
					}
				}
				else if(
					10 == versionInfo.dwMajorVersion
					// Product type 1 - Check for workstation
					&& (Byte)1 == versionInfo.wProductType )
				{
					return OperatingSystemVersionEnum.Windows10;
				}
				// Check server OS versions according to https://docs.microsoft.com/en-us/windows/win32/sysinfo/operating-system-version?redirectedfrom=MSDN
				else if( 10 == versionInfo.dwMajorVersion && 0 == versionInfo.dwMinorVersion )
				{
					// Server builds 17623 and above are reported as Server 2019, lower ones as
					// Server 2016.
					if( versionInfo.dwBuildNumber >= 17623 )
					{
						return OperatingSystemVersionEnum.Windows2019;
					}
					else
					{
						return OperatingSystemVersionEnum.Windows2016;
					}

				}
			}

			// Also reached for major version 5 with an unlisted minor, and for unknown major
			// versions.
			return OperatingSystemVersionEnum.Unknown;
		}

		/// <summary>
		/// Gets the cached operating systemn version information
		/// </summary>
		private static OSVERSIONINFOEX OSVersionInfo
		{
			get
			{
				// Version data is gathered once; after success the cached struct is returned
				// without further calls.
				if( !_osInfoGenerated )
				{
					// The size field must be set before either API call, since both read it to
					// know which struct layout is passed.
					_osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf( typeof( OSVERSIONINFOEX ) );

					#region Get operating system version information (RtlGetVersion)

					// Use RtlGetVersion first in order to obtain 
					// proper operating system version information 
					// on Windows 8.1 where Application Compatibility 
					// Manifest is required.

					try
					{
						if( null == _rtlGetVersionFunc )
						{
							_rtlGetVersionFunc = Win32Kernel.GetProcedureDelegate<RtlGetVersionDelegate>( "ntdll.dll", "RtlGetVersion" );
						}
						if( null != _rtlGetVersionFunc )
						{
							// RtlGetVersion returns STATUS_SUCCESS, which is 0, on success.
							_osInfoGenerated = ( 0 == _rtlGetVersionFunc( ref _osVersionInfo ) );
						}
					}
					catch
					{
					}

					#endregion

					#region Get operating system version information (GetVersionEx)

					// On Windows 8.1 this works only through App Compatibility Manifests

					if( !_osInfoGenerated )
					{
						// Only used when RtlGetVersion is unavailable or failed; GetVersionEx
						// returns nonzero on success, and only 1 is accepted here.
						_osInfoGenerated = ( 1 == GetVersionEx( ref _osVersionInfo ) );
					}

					#endregion
				}
				return _osVersionInfo;
			}
		}

		#region Win32 API usage

		private delegate int RtlGetVersionDelegate( ref OSVERSIONINFOEX osVersionInfo );

		/// <summary>
		/// Cached delegate to the RtlGetVersion function
		/// </summary>
		private static RtlGetVersionDelegate _rtlGetVersionFunc;

		/// <summary>
		/// Gets the operating systemn version information
		/// </summary>
		/// <param name="osVersionInfo">Extended operation system version information</param>
		/// <returns>Returns <c>1</c> if successful otherwise <c>0</c></returns>
		[DllImport( "kernel32.dll", EntryPoint = "GetVersionExW", CharSet = CharSet.Unicode ), SuppressUnmanagedCodeSecurity]
		private static extern Int32 GetVersionEx( ref OSVERSIONINFOEX osVersionInfo );

		#endregion

		/// <summary>
		/// Operating system version information
		/// </summary>
		private static OSVERSIONINFOEX _osVersionInfo = new OSVERSIONINFOEX();
		/// <summary>
		/// <see cref="Boolean"/> value indicating whether operating system version information is available
		/// </summary>
		private static Boolean _osInfoGenerated = false;
	}
}
