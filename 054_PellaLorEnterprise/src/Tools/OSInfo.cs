using System;

namespace PellaLor.Enterprise.Tools
{
	/// <summary>
	/// The operating system the engine runs on, as the IIS helper (which IIS to set up) and the diagnostics report it.
	/// </summary>
	public sealed class OSInfo
	{
		private OSInfo()
		{
		}

		/// <summary>The Windows version by its number and product type; any other system is Unknown.</summary>
		public static OperatingSystemVersionEnum GetOperatingSystemType()
		{
			OperatingSystem os = System.Environment.OSVersion;
			Version version = os.Version;
			switch (os.Platform)
			{
				case PlatformID.Win32Windows:
					return version.Minor == 0 ? OperatingSystemVersionEnum.Windows95 : (version.Minor == 10 ? OperatingSystemVersionEnum.Windows98 : OperatingSystemVersionEnum.WindowsME);
				case PlatformID.Win32NT:
					bool server = GetOSProductType() != "Workstation";
					if (version.Major == 4)
						return server ? OperatingSystemVersionEnum.WindowsNT_Server : OperatingSystemVersionEnum.WindowsNT_Workstation;
					if (version.Major == 5 && version.Minor == 0)
						return server ? OperatingSystemVersionEnum.Windows2000_Server : OperatingSystemVersionEnum.Windows2000_Workstation;
					if (version.Major == 5)
						return server ? OperatingSystemVersionEnum.Windows2003 : OperatingSystemVersionEnum.WindowsXP;
					if (version.Major == 6)
						return server ? OperatingSystemVersionEnum.Windows2008 : OperatingSystemVersionEnum.WindowsVista;
					return OperatingSystemVersionEnum.Unknown;
				default:
					return OperatingSystemVersionEnum.Unknown;
			}
		}

		public static string GetOSName()
		{
			return System.Environment.OSVersion.VersionString;
		}

		/// <summary>Workstation or Server, as the registry's product options tell on Windows; empty elsewhere.</summary>
		public static string GetOSProductType()
		{
			if (System.Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				return "";
			}
			object productType = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\ProductOptions", "ProductType", "WinNT");
			return "WinNT".Equals(productType) ? "Workstation" : "Server";
		}

		public static string GetOSServicePack()
		{
			return System.Environment.OSVersion.ServicePack;
		}
	}
}
