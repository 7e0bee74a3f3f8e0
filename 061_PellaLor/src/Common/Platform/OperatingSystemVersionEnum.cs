using System.Runtime.InteropServices;

namespace PellaLor.Common.Platform
{
	/// <summary>
	/// Known windows versions as enumeration
	/// </summary>
	[ComVisible(false)]
	public enum OperatingSystemVersionEnum : byte
	{
		/// <summary>
		/// Unknown Windows version
		/// </summary>
		Unknown,
		/// <summary>
		/// Windows 95
		/// </summary>
		Windows95,
		/// <summary>
		/// Windows 98
		/// </summary>
		Windows98,
		/// <summary>
		/// Windows Millenium Edition
		/// </summary>
		WindowsME,
		/// <summary>
		/// Windows NT4 Workstation
		/// </summary>
		WindowsNT_Workstation,
		/// <summary>
		/// Windows NT4 Server or Advanced Server
		/// </summary>
		WindowsNT_Server,
		/// <summary>
		/// Windows 2000 Professional (non Server)
		/// </summary>
		Windows2000_Workstation,
		/// <summary>
		/// Windows 2000 Server or Advanced Server
		/// </summary>
		Windows2000_Server,
		/// <summary>
		/// Windows XP
		/// </summary>
		WindowsXP,
		/// <summary>
		/// Windows 2003 Server
		/// </summary>
		Windows2003,
		/// <summary>
		/// Windows Vista
		/// </summary>
		WindowsVista,
		/// <summary>
		/// Windows Server 2008
		/// </summary>
		Windows2008,
		/// <summary>
		/// Windows Server 2008 R2
		/// </summary>
		Windows2008R2,
		/// <summary>
		/// Windows Seven
		/// </summary>
		Windows7,
		/// <summary>
		/// Windows 8
		/// </summary>
		Windows8,
		/// <summary>
		/// Windows 8.1
		/// </summary>
		Windows8_1,
		/// <summary>
		/// Windows 2012
		/// </summary>
		Windows2012,
		/// <summary>
		/// Windows 2012 R2
		/// </summary>
		Windows2012R2,
		/// <summary>
		/// Windows 10
		/// </summary>
		Windows10,
		/// <summary>
		/// Windows Server 2016
		/// </summary>
		Windows2016,
        /// <summary>
        /// Windows Server 2019
        /// </summary>
        Windows2019,
		/// <summary>
		/// The name the enterprise engine's global master service settings give Windows 2000 (Professional)
		/// </summary>
		Windows2000 = Windows2000_Workstation,
		/// <summary>
		/// The names the Exchange edition gives Vista, the 2003 server class (Small Business Server 2003) and no known
		/// system (the machine ID of an uninstall)
		/// </summary>
		Vista = WindowsVista,
		OperatingSystemClassMicrosoftVer2003 = Windows2003,
		Off = Unknown,
		/// <summary>
		/// The names the SMTP edition's firewall configurator gives Windows Vista, Server 2008, Seven and Server 2008 R2
		/// </summary>
		Server2008 = Windows2008,
		Win7 = Windows7,
		Server2008R2 = Windows2008R2,
		/// <summary>
		/// The names the Exchange edition's firewall configurator gives Windows 8 and 8.1
		/// </summary>
		Win8 = Windows8,
		Win81 = Windows8_1,
	}
}
