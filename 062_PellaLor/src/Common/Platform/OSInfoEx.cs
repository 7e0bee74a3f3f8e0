namespace PellaLor.Common.Platform
{
  using System;
  using System.Runtime.InteropServices;
  using System.Security;

  using PellaLor.Common.Interop.Win32;

  /// <summary>
  /// Provides more detailed operating system information than the built-in System.Environment class.
  /// </summary>
  [ComVisible(false)]
  public sealed class OSInfoEx
  {
    /// <summary>
    /// Product-type and suite-mask bits tested by the methods below. VER_SUITE_WH_SERVER is 0x8000,
    /// so in the short wSuiteMask it reads as -32768; widening to int gives 0xFFFF8000, and masking
    /// with 0x8000 still isolates the bit.
    /// </summary>
    private const int VER_NT_WORKSTATION = 0x0001;
    private const int VER_SUITE_SMALLBUSINESS = 0x0001;
    private const int VER_SUITE_ENTERPRISE = 0x0002;
    private const int VER_SUITE_SMALLBUSINESS_RESTRICTED = 0x0020;
    private const int VER_SUITE_DATACENTER = 0x0080;
    private const int VER_SUITE_PERSONAL = 0x0200;
    private const int VER_SUITE_BLADE = 0x0400;
    private const int VER_SUITE_WH_SERVER = 0x8000;

    /// <summary>
    /// Contains operating system version information.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    [ComVisible(false)]
    public struct OSVERSIONINFOEX
    {
      /// <summary>
      /// The size, in bytes, of this data structure.
      /// </summary>
      public int dwOSVersionInfoSize;
      /// <summary>
      /// The major version number of the operating system.
      /// </summary>
      public int dwMajorVersion;
      /// <summary>
      /// The minor version number of the operating system.
      /// </summary>
      public int dwMinorVersion;
      /// <summary>
      /// The build number of the operating system.
      /// </summary>
      public int dwBuildNumber;
      /// <summary>
      /// The operating system platform.
      /// </summary>
      public int dwPlatformId;
      /// <summary>
      /// A null-terminated string, such as "Service Pack 3", that indicates the latest operating system service pack installed.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
      public string szCSDVersion;
      /// <summary>
      /// The major service pack number of the operating system.
      /// </summary>
      public short wServicePackMajor;
      /// <summary>
      /// The minor service pack number of the operating system.
      /// </summary>
      public short wServicePackMinor;
      /// <summary>
      /// A bit mask that identifies the product suites available on the system.
      ///
      /// VER_SUITE_SMALLBUSINESS Microsoft Small Business Server was once installed on the system, but may have been upgraded to another version of Windows.
      /// VER_SUITE_ENTERPRISE Windows XP Enterprise Edition is installed.
      /// VER_SUITE_BACKOFFICE Microsoft BackOffice components are installed.
      /// VER_SUITE_COMMUNICATIONS Microsoft Communications Server is installed.
      /// VER_SUITE_TERMINAL Terminal Services is installed. This flag indicates whether Terminal services is installed in Application Mode, in which most applications are installed, or in remote administration mode.
      /// VER_SUITE_SMALLBUSINESS_RESTRICTED Microsoft Small Business Server is installed with the restrictive client license in force.
      /// VER_SUITE_EMBEDDEDNT Windows XP Embedded is installed.
      /// VER_SUITE_DATACENTER Windows Server 2003, Datacenter Edition is installed.
      /// VER_SUITE_SINGLEUSERTS Remote Desktop is installed, but only one interactive session is supported.
      /// VER_SUITE_PERSONAL Windows XP Home Edition is installed.
      /// VER_SUITE_BLADE Windows Server 2003, Web Edition is installed.
      /// VER_SUITE_EMBEDDED_RESTRICTED Embedded Restricted
      /// </summary>
      public short wSuiteMask;
      /// <summary>
      /// Any additional information about the system.
      ///
      /// VER_NT_DOMAIN_CONTROLLER The system is a domain controller.
      /// VER_NT_SERVER The system is a server.
      /// VER_NT_WORKSTATION The system is a workstation.
      /// </summary>
      public byte wProductType;
      /// <summary>
      /// Reserved for future use.
      /// </summary>
      public byte wReserved;
    }

    /// <summary>
    /// RtlGetVersion()
    /// http://msdn.microsoft.com/en-us/library/ms724834(VS.85).aspx
    /// </summary>
    [ComVisible(false)]
    private delegate int RtlGetVersionDelegate(ref OSVERSIONINFOEX osVersionInfo);

    /// <summary>
    /// RtlGetVersion() Delegate
    /// </summary>
    private static RtlGetVersionDelegate _rtlGetVersionFunc = null;

    [DllImport("Kernel32.dll", CharSet = CharSet.Unicode)]
    [SuppressUnmanagedCodeSecurity]
    private static extern int GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

    /// <summary>
    /// Filled once and cached for the process. The query runs again on each access until one of the
    /// two native calls succeeds.
    /// </summary>
    private static OSVERSIONINFOEX _osVersionInfo = new OSVERSIONINFOEX();
    private static bool _osInfoGenerated = false;

    /// <summary>
    /// RtlGetVersion is tried first because GetVersionEx can report an older, manifest-dependent
    /// version on newer Windows. GetVersionEx is only the fallback.
    /// </summary>
    private static OSVERSIONINFOEX OSVersionInfo
    {
      get
      {
        if (!_osInfoGenerated)
        {
          // Both native calls read the size field to know which structure layout they were given,
          // so it must be set before either call.
          _osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

          try
          {
            // The export is looked up once. A missing export leaves the delegate null, and the
            // GetVersionEx fallback then runs.
            if (_rtlGetVersionFunc == null)
            {
              _rtlGetVersionFunc = Win32Kernel.GetProcedureDelegate<RtlGetVersionDelegate>("ntdll.dll", "RtlGetVersion");
            }

            if (_rtlGetVersionFunc != null)
            {
              // RtlGetVersion returns 0 on success. Any other value, or any exception it throws,
              // leads to the GetVersionEx fallback.
              _osInfoGenerated = _rtlGetVersionFunc(ref _osVersionInfo) == 0;
            }
          }
          catch { }

          if (!_osInfoGenerated)
          {
            // Counted as success only when the call returns exactly 1.
            _osInfoGenerated = GetVersionEx(ref _osVersionInfo) == 1;
          }
        }

        return _osVersionInfo;
      }
    }

    /// <summary>
    /// Gets the OSVERSIONINFOEX structure.
    /// </summary>
    /// <param name="osVersionInfo">A reference to the os version info structure</param>
    /// <returns><c>true</c> if successful; <c>false</c> otherwise.</returns>
    public static bool GetOSVersionInfo(out OSVERSIONINFOEX osVersionInfo)
    {
      // The struct is returned by value, so callers get a copy and cannot alter the cache.
      osVersionInfo = OSVersionInfo;

      return _osInfoGenerated;
    }

    /// <summary>
    /// Gets the operating system type.
    /// </summary>
    public static OperatingSystemVersionEnum GetOperatingSystemType()
    {
      OSVERSIONINFOEX osVersionInfo = OSVersionInfo;

      if (_osInfoGenerated)
      {
        if (osVersionInfo.dwMajorVersion == 4)
        {
          switch (osVersionInfo.dwMinorVersion)
          {
            case 0:
              return OperatingSystemVersionEnum.Windows95;
            case 10:
              return OperatingSystemVersionEnum.Windows98;
            case 90:
              return OperatingSystemVersionEnum.WindowsME;
            default:
              return osVersionInfo.wProductType == VER_NT_WORKSTATION ?
                OperatingSystemVersionEnum.WindowsNT_Workstation :
                OperatingSystemVersionEnum.WindowsNT_Server;
          }
        }
        else if (osVersionInfo.dwMajorVersion == 5)
        {
          switch (osVersionInfo.dwMinorVersion)
          {
            case 0:
              return osVersionInfo.wProductType == VER_NT_WORKSTATION ?
                OperatingSystemVersionEnum.Windows2000_Workstation :
                OperatingSystemVersionEnum.Windows2000_Server;
            case 1:
              return OperatingSystemVersionEnum.WindowsXP;
            case 2:
              // At 5.2 only non-workstation systems are reported as Windows2003. A workstation at
              // 5.2 is reported as WindowsXP.
              return osVersionInfo.wProductType != VER_NT_WORKSTATION ?
                OperatingSystemVersionEnum.Windows2003 :
                OperatingSystemVersionEnum.WindowsXP;
            default:
              break;
          }
        }
        else if (osVersionInfo.dwMajorVersion == 6)
        {
          if (osVersionInfo.wProductType == VER_NT_WORKSTATION)
          {
            switch (osVersionInfo.dwMinorVersion)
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
              // Any workstation minor above 3 maps to the newest known desktop name.
              default:
                return OperatingSystemVersionEnum.Windows10;
            }
          }

          // https://msdn.microsoft.com/en-us/library/windows/desktop/ms724832(v=vs.85).aspx
          switch (osVersionInfo.dwMinorVersion)
          {
            case 0:
              return OperatingSystemVersionEnum.Windows2008;
            case 1:
              return OperatingSystemVersionEnum.Windows2008R2; // IsWindows7Workstation
            case 2:
              return OperatingSystemVersionEnum.Windows2012; // IsWindows8Workstation
            case 3:
              return OperatingSystemVersionEnum.Windows2012R2; // IsWindows8.1Workstation
            // Any server minor above 3 maps to the newest known server name.
            default:
              return OperatingSystemVersionEnum.Windows2012R2;
          }
        }
        else if (osVersionInfo.dwMajorVersion == 10)
        {
          if (osVersionInfo.wProductType == VER_NT_WORKSTATION)
          {
            switch (osVersionInfo.dwMinorVersion)
            {
              case 0:
                return OperatingSystemVersionEnum.Windows10;
              default:
                return OperatingSystemVersionEnum.Windows10;
            }
          }

          if (osVersionInfo.dwMinorVersion == 0)
          {
            // A 10.0 server is told apart by build number only. Builds 17623 and later, including
            // any newer server, report Windows2019, and earlier builds report Windows2016.
            if (osVersionInfo.dwBuildNumber >= 17623)
            {
              return OperatingSystemVersionEnum.Windows2019;
            }
            else
            {
              return OperatingSystemVersionEnum.Windows2016;
            }
          }
        }
      }

      return OperatingSystemVersionEnum.Unknown;
    }

    /// <summary>
    /// Gets the operating product type.
    /// </summary>
    public static string GetOperatingProductType()
    {
      OSVERSIONINFOEX osVersionInfo = OSVersionInfo;
      if (_osInfoGenerated)
      {
        if (osVersionInfo.dwMajorVersion == 4)
        {
          return osVersionInfo.wProductType == VER_NT_WORKSTATION ?
                 "Workstation" :
                 "Server";
        }
        else if (osVersionInfo.dwMajorVersion == 5)
        {
          if (osVersionInfo.wProductType == VER_NT_WORKSTATION)
          {
            return (osVersionInfo.wSuiteMask & VER_SUITE_PERSONAL) != VER_SUITE_PERSONAL ?
                   "Professional" :
                   "Home Edition";
          }
          else if (osVersionInfo.dwMinorVersion == 0)
          {
            // Datacenter is tested before Enterprise, so a mask with both bits set reads as
            // Datacenter.
            return (osVersionInfo.wSuiteMask & VER_SUITE_DATACENTER) == VER_SUITE_DATACENTER ?
                   "Datacenter Server" :
                   (osVersionInfo.wSuiteMask & VER_SUITE_ENTERPRISE) == VER_SUITE_ENTERPRISE ?
                   "Advanced Server" :
                   "Server";
          }
          else if (osVersionInfo.dwMinorVersion == 2)
          {
            return (osVersionInfo.wSuiteMask & VER_SUITE_DATACENTER) == VER_SUITE_DATACENTER ?
                   "Datacenter Edition" :
                   (osVersionInfo.wSuiteMask & VER_SUITE_ENTERPRISE) == VER_SUITE_ENTERPRISE ?
                   "Enterprise Edition" :
                   (osVersionInfo.wSuiteMask & VER_SUITE_BLADE) == VER_SUITE_BLADE ?
                   "Web Edition" :
                   (osVersionInfo.wSuiteMask & VER_SUITE_SMALLBUSINESS) == VER_SUITE_SMALLBUSINESS &&
                   (osVersionInfo.wSuiteMask & VER_SUITE_SMALLBUSINESS_RESTRICTED) == VER_SUITE_SMALLBUSINESS_RESTRICTED ?
                   "Small business" :
                   "Standard Edition";
          }
        }
        else if (osVersionInfo.dwMajorVersion == 6)
        {
          if (osVersionInfo.wProductType == VER_NT_WORKSTATION)
          {
            return "Workstation";
          }
          else if ((osVersionInfo.wSuiteMask & VER_SUITE_WH_SERVER) == VER_SUITE_WH_SERVER)
          {
            return "Home Server";
          }
          else if ((osVersionInfo.wSuiteMask & VER_SUITE_SMALLBUSINESS) == VER_SUITE_SMALLBUSINESS)
          {
            return "Small business";
          }
          else
          {
            return "Server";
          }
        }
      }

      return string.Empty;
    }

    /// <summary>
    /// The name and version of the operating system, as the system gives them.
    /// </summary>
    public static string GetOperatingSystemName()
    {
      return Environment.OSVersion.VersionString;
    }
  }
}
