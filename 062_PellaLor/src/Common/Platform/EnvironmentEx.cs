using System;
using System.Runtime.InteropServices;
using PellaLor.Common.Threading;
using PellaLor.Common.Net;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Platform
{
	/// <summary>
	/// Utility wrappers to get platform status and version
	/// </summary>
	[ComVisible(false)]
	public static class EnvironmentEx
	{
		private static string _networkName;
		/// <summary>
		/// Declared for lazy detection. Is64BitMode reports the process bitness, not the machine's.
		/// </summary>
		private static TriState _is64BitMachine = TriState.Unknown;
			
		/// <summary>
		/// Captured once at type load, so later changes to the processor affinity or count are not
		/// reflected.
		/// </summary>
		private static readonly int _processorCount = System.Environment.ProcessorCount;		// Total number of Processor found
		private static readonly bool _isMultiprocessor = (System.Environment.ProcessorCount != 1);

		private static readonly bool _supports_SIO_LOOPBACK_FAST_PATH = InitializeSupports_SIO_LOOPBACK_FAST_PATH();
		/// <summary>
		/// Discover if feature is available and turned on in configuration
		/// </summary>
		private static bool InitializeSupports_SIO_LOOPBACK_FAST_PATH()
		{
			// Requires both the configuration switch and a listed Windows version. Any other or
			// unknown OS returns false.
			if (Configuration.Supports_SIO_LOOPBACK_FAST_PATH)
			switch (OSInfoEx.GetOperatingSystemType())
			{
				// Win8 and higher, including server versions
				case OperatingSystemVersionEnum.Windows8:
				case OperatingSystemVersionEnum.Windows8_1:
				case OperatingSystemVersionEnum.Windows2012:
				case OperatingSystemVersionEnum.Windows2012R2:
				case OperatingSystemVersionEnum.Windows10:
				case OperatingSystemVersionEnum.Windows2016:
				case OperatingSystemVersionEnum.Windows2019:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Gets whether the machine's operating system is 64-bit, whatever the bitness of this
		/// process; detected once.
		/// </summary>
		public static bool Is64BitMachine
		{
			get
			{
				if (_is64BitMachine == TriState.Unknown)
				{
					_is64BitMachine = System.Environment.Is64BitOperatingSystem ? TriState.True : TriState.False;
				}
				return _is64BitMachine == TriState.True;
			}
		}

		public static bool Is64BitMode
		{
			get
			{
				return System.Environment.Is64BitProcess;
			}
		}
		
		/// <summary>
		/// Access to windows path
		/// </summary>
		public static string GetWindowsDirectory()
		{
			return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows);
		}

		/// <summary>
		/// The programs folder, and that of the 32-bit programs (the same one on a 32-bit system).
		/// </summary>
		public static string GetProgramsDirectory()
		{
			return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
		}

		public static string GetProgramsX86Directory()
		{
			string x86 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86);
			return string.IsNullOrEmpty(x86) ? GetProgramsDirectory() : x86;
		}

		/// <summary>
		/// Registers a COM server library (regsvr32 /s); false when it is missing or the registration fails.
		/// </summary>
		public static bool RegisterDll(string path)
		{
			if (!System.IO.File.Exists(path))
				return false;
			try
			{
				using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
					System.IO.Path.Combine(System.Environment.SystemDirectory, "regsvr32.exe"), "/s \"" + path + "\"") { UseShellExecute = false, CreateNoWindow = true }))
				{
					process.WaitForExit();
					return process.ExitCode == 0;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}
				
		/// <summary>
		/// Machine Name
		/// </summary>
		public static string NetworkName
		{
			get
			{
				// Resolved by a reverse DNS lookup on loopback and then cached. A concurrent first
				// access may resolve twice, and both results are written to the same field.
				return _networkName ?? (_networkName = IPConfig.GetMachineNameFromIP("127.0.0.1"));
			}
		}
		
		/// <summary>
		/// Gets the name of this machine.
		/// </summary>
		public static string MachineName
		{
			get { return System.Environment.MachineName; }
		}

		/// <summary>
		/// The IP address of this machine (the first address its name resolves to), as text.
		/// </summary>
		public static string IPAddress
		{
			get { return IPConfig.GetIPFromDomainNameAsString(MachineName); }
		}

		/// <summary>
		/// The product's name and version, as the whitelabel configuration names them.
		/// </summary>
		public static string ProductName
		{
			get { return WhitelabelConfiguration.ProductName; }
		}

		public static string ProductVersion
		{
			get { return WhitelabelConfiguration.ProductVersionNumber; }
		}

		/// <summary>
		/// The version of the solution framework (this assembly).
		/// </summary>
		public static string SolutionFrameworkVersion
		{
			get { return typeof(EnvironmentEx).Assembly.GetName().Version.ToString(); }
		}

		/// <summary>
		/// The name and version of the operating system.
		/// </summary>
		public static string PlatformName
		{
			get { return System.Environment.OSVersion.VersionString; }
		}

		/// <summary>
		/// The version of the .NET runtime the product runs on.
		/// </summary>
		public static string ProductFrameworkVersion
		{
			get { return System.Environment.Version.ToString(); }
		}

		/// <summary>
		/// Gets the ID of the current process.
		/// </summary>
		public static int ProcessID
		{
			get
			{
				using (System.Diagnostics.Process process = System.Diagnostics.Process.GetCurrentProcess())
				{
					return process.Id;
				}
			}
		}

		/// <summary>
		/// Returns number of processors on this machine
		/// </summary>
		public static int ProcessorCount
		{
			get { return _processorCount; }
		}

		/// <summary>
		/// Returns bool of multiprocessor support on this machine
		/// </summary>
		public static bool IsMultiProcessor
		{
			get { return _isMultiprocessor; }
		}

		/// <summary>
		/// The account name (domain and user or group) of a well-known security identifier;
		/// false where the system cannot name it (such as on a platform without Windows accounts).
		/// </summary>
		public static bool GetWellKnownUserName(PellaLor.Common.Interop.Win32.Win32Kernel.WELL_KNOWN_SID_TYPE sidType, out string domainName, out string userName)
		{
			domainName = null;
			userName = null;
			try
			{
				System.Security.Principal.SecurityIdentifier sid = new System.Security.Principal.SecurityIdentifier((System.Security.Principal.WellKnownSidType) sidType, null);
				string account = ((System.Security.Principal.NTAccount) sid.Translate(typeof(System.Security.Principal.NTAccount))).Value;
				int separator = account.IndexOf('\\');
				domainName = separator != -1 ? account.Substring(0, separator) : string.Empty;
				userName = account.Substring(separator + 1);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The temporary folder of the platform (of the user the process runs as)
		/// </summary>
		public static string GetPlatformTemporaryDirectory()
		{
			return System.IO.Path.GetTempPath();
		}
	}
}
