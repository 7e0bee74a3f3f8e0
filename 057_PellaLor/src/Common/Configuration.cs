using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Security.Authentication;
using System.Net.Sockets;
using System.IO;
using System.Xml;

using Microsoft.Win32;

using PellaLor.Common.IO.Compression;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Platform;

using PellaLor.Common.Data;

namespace PellaLor.Common
{
	/// <summary>
	/// Get access the input parameters of the application.
	/// Registry data is read through a local cache where one
	/// has been loaded, otherwise directly from the Registry.
	/// </summary>
	static public class Configuration
	{
		#region Statics
		#region Constructor
		// App paths
		static private string mLogPath				= null;
		static private string mInstallationPath		= null;
		static private string mApplicationRootPath	= null;
		static private string mAssemblyPath			= null;
		static private string mWorkPath				= null;
		static private string mDownloadPath			= null;
		static private string mDefaultDatabasePath	= null;
		static private PellaLor.Common.Data.DatabaseTypeEnum mDatabaseType = PellaLor.Common.Data.DatabaseTypeEnum.SQLite;


		// property variables
		static private bool mShutdownFlag			= false;

		// webserver locations
		static private NameValueCollection mAppSettings;
		static readonly private string mWebResourcesPath;
		static private string mPhysicalResourcesPath;
		static private string mPhysicalEmailTemplateResourcesPath;

		/// <summary>
		/// Any exception is swallowed, so fields not set before it keep their defaults, and
		/// InstallationData may stay null.
		/// </summary>
		static Configuration()
		{
			try
			{
				//Initialize our configuration file system
				bool isReadonly = System.Web.HttpContext.Current != null; //if null, then we are not in a web server
				_installationData = new ConfigurationSection(WhitelabelConfiguration.RegistryRootPath + @"Installation", isReadonly, false);

				mWebResourcesPath = "/Resources/SFSMTP/" + WhitelabelConfiguration.PartnerID + "/";

				_supportsIPv4 = Socket.SupportsIPv4;
				_supportsIPv6 = Socket.OSSupportsIPv6;
				// When the registry value is missing or cannot be converted, TLS 1.0, 1.1 and 1.2
				// are enabled.
				SslProtocolsSupported = (SslProtocols) InstallationData.GetInt32("SslProtocolsSupported", (int) (SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12));
				Supports_SIO_LOOPBACK_FAST_PATH = InstallationData.GetBoolean("Supports_SIO_LOOPBACK_FAST_PATH", false);
				// The stored integer is cut to a byte before the cast, so only its low 8 bits
				// select the compression type.
				_ipcTcpCompressionType = (CompressionTypeEnum) (byte) InstallationData.GetInt32("IpcTcpCompressionType", 6);
				// Stays true when the OS version cannot be read; major 5 with a minor version
				// other than 0 or 1 also stays true.
				_antivirusEngineAvailable = true; // assume it is available
				OSInfoEx.OSVERSIONINFOEX osInfo;
				if (OSInfoEx.GetOSVersionInfo(out osInfo))
				{
					if (osInfo.dwMajorVersion > 5)
					{
						_antivirusEngineAvailable = true;
					}
					else if (osInfo.dwMajorVersion == 5)
					{
						if (osInfo.dwMinorVersion == 0)
						{
							_antivirusEngineAvailable = false; //WIN2000
						}
						if (osInfo.dwMinorVersion == 1)
						{
							// On major 5 minor 1 it is available only from service pack 3.
							_antivirusEngineAvailable = osInfo.wServicePackMajor >= 3; // WinXP SP3 or later
						}
					}
					else
					{
						_antivirusEngineAvailable = false; // win95 and similiar, so not available either
					}
				}
			}
			catch
			{
				//do nothing
			}
		}
		#endregion
		#region Members
		/// <summary>
		/// Get the LOGPATH value. It indicates where the swap files go.
		/// </summary>
		static public string LogPath
		{
			get
			{
				return mLogPath ?? (mLogPath = Path.Combine(InstallationPath, @"Logs"));
			}
			set
			{
				mLogPath = value;
			}
		}

		/// <summary>
		/// Get or set the PellaLor directory where it is installed.
		/// </summary>
		static public string InstallationPath
		{
			get 
			{
				// Unless set, the folder above the application root: bin\..\..
				return mInstallationPath ?? (mInstallationPath = Directory.GetParent(ApplicationRootPath).FullName);
			}
			set 
			{
				mInstallationPath = value;
			}
		}

		static public String ApplicationRootPath
		{
			get { return mApplicationRootPath ?? (mApplicationRootPath = Directory.GetParent(AssemblyPath).FullName); }
			set { mApplicationRootPath = value; }
		}

		/// <summary>
		/// The folders the plug-in host searches for plug-ins: the folder of the product's assemblies
		/// (its built-in plug-ins) and its Plugins folder.
		/// </summary>
		static public String[] PluginPaths
		{
			get { return new String[] { AssemblyPath, Path.Combine(AssemblyPath, "Plugins") }; }
		}

		/// <summary>
		/// The folders the database conversion searches for the databases of the product (IDatabaseObject): the plug-in
		/// folders and the Data folder of the data providers.
		/// </summary>
		static public String[] DatabaseObjectPaths
		{
			get { return new String[] { AssemblyPath, Path.Combine(AssemblyPath, "Plugins"), Path.Combine(AssemblyPath, "Data") }; }
		}

		static public String AssemblyPath
		{
			get 
			{
				if (String.IsNullOrEmpty(mAssemblyPath))
				{
					mAssemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
					mAssemblyPath = new System.IO.FileInfo(mAssemblyPath).DirectoryName;
				}
				return mAssemblyPath;
			}
			set 
			{
				mAssemblyPath = value;
			}
		}

		/// <summary>
		/// Gets or sets the work path.
		/// </summary>
		static public string WorkPath
		{
			get { return mWorkPath ?? (mWorkPath = Path.Combine(InstallationPath, "Work")); }
			set { mWorkPath = value; }
		}

		/// <summary>
		/// Gets or sets the download path.
		/// </summary>
		static public string DownloadPath
		{
			get { return mDownloadPath; }
			set { mDownloadPath = value; }
		}

		/// <summary>
		/// Get or set shutdown flag, false otherwise.
		/// </summary>
		static public bool ShutdownFlag
		{
			get 
			{
				return mShutdownFlag;
			}
			set 
			{
				mShutdownFlag = value;
			}
		}

		/// <summary>
		/// True when the application settings name a web server of the customer's own
		/// (CustomWebServerConfig), so the product's web server stays idle.
		/// </summary>
		static public bool CustomWebServerConfig
		{
			get
			{
				bool custom;
				return bool.TryParse(AppSettings["CustomWebServerConfig"], out custom) && custom;
			}
		}

		/// <summary>
		/// True unless the application settings turn it off (UseHttpCacheMenu = false): the web administration's menu handler
		/// keeps each built menu script per language and user type instead of building it for every request.
		/// </summary>
		static public bool UseHttpCacheMenu
		{
			get
			{
				bool use;
				return !bool.TryParse(AppSettings["UseHttpCacheMenu"], out use) || use;
			}
		}

		static public NameValueCollection AppSettings
		{
			get { return mAppSettings ?? System.Configuration.ConfigurationManager.AppSettings; }
			set { mAppSettings = value; }
		}

		/// <summary>
		/// Load file into dependency properties at a later date... Currently designed to support a single config file, which is alright for the time being as certain assemblies will contain their own file
		/// and windows services does not reload the config file when the file is changed.
		/// </summary>
		/// <param name="fullPath">Full path to the configuration file to load into memory</param>
		static public void SetAppSettingsFile(string fullPath)
		{
			// Replaced before loading, so a missing or broken file leaves an empty collection and
			// not the previous one.
			mAppSettings = new NameValueCollection();

			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.Load(fullPath);

				foreach (XmlNode xmlNode in xmlDoc.SelectNodes("/configuration/appSettings/add[@key and @value]"))
				{
					mAppSettings.Add(xmlNode.Attributes["key"].Value, xmlNode.Attributes["value"].Value);
				}
			}
			catch
			{
			}
		}

		static public bool IsRunningAsWebApplication
		{
			get { return System.Web.HttpContext.Current != null; }
		}

		/// <summary>
		/// Gets or sets the folder of the SQLite database files (db/SQLite under the installation path).
		/// </summary>
		static public string DefaultDatabasePath
		{
			get { return mDefaultDatabasePath ?? (mDefaultDatabasePath = Path.Combine(Path.Combine(InstallationPath, "db"), "SQLite")); }
			set { mDefaultDatabasePath = value; }
		}

		/// <summary>
		/// Gets or sets the database system the data providers use (SQLite unless changed).
		/// </summary>
		static public PellaLor.Common.Data.DatabaseTypeEnum DatabaseType
		{
			get { return mDatabaseType; }
			set { mDatabaseType = value; }
		}

		static public string ConfigurationPath
		{
			get { return Path.Combine(InstallationPath, @"db\Configuration"); }
		}

		static public string ResourcesPath
		{
			get
			{
				// Trailing backslash is kept so callers can append file names directly.
				return mPhysicalResourcesPath ?? (mPhysicalResourcesPath = Path.Combine(ApplicationRootPath, @"Resources\SFEXSRV\" + PartnerID + @"\"));
			}
		}

		/// <summary>
		/// The folder of the product's font files (the Open Sans web fonts the statistics images are drawn with), beside the
		/// web resources under <see cref="ResourcesPath"/>.
		/// </summary>
		static public string FontResourcesPath
		{
			get { return Path.Combine(ResourcesPath, @"web\fonts"); }
		}

		/// <summary>
		/// The path of a font file of the given variant and file format in <see cref="FontResourcesPath"/>.
		/// </summary>
		static public string GetFontPath(PellaLor.Common.Resources.FontTypeEnum fontType, PellaLor.Common.Resources.FontContentTypeEnum fontContentType)
		{
			return Path.Combine(FontResourcesPath, PellaLor.Common.Resources.ResourcePathDefinitions.GetFontPath(fontType, fontContentType));
		}

		static public int PartnerID
		{
			get { return InstallationData.GetInt32("PartnerID", WhitelabelConfiguration.PartnerID); }
		}

		static private string _companyName;
		static private string _companyContact;
		static private string _companyEmail;
		/// <summary>
		/// The company the product is registered to, its contact person and e-mail address (the
		/// usergroup directory sets them from the licensed usergroup): the values set in this
		/// process, else the ones kept in the installation data.
		/// </summary>
		static public string CompanyName
		{
			get { return _companyName ?? (InstallationData == null ? null : InstallationData.GetString("CompanyName", null)); }
			set { _companyName = value; }
		}

		static public string CompanyContact
		{
			get { return _companyContact ?? (InstallationData == null ? null : InstallationData.GetString("CompanyContact", null)); }
			set { _companyContact = value; }
		}

		static public string CompanyEmail
		{
			get { return _companyEmail ?? (InstallationData == null ? null : InstallationData.GetString("CompanyEmail", null)); }
			set { _companyEmail = value; }
		}

		static private int? _defaultLanguageID;
		/// <summary>
		/// The language (LCID) of the solution (the usergroup directory sets it from the global usergroup): the value
		/// set in this process, else the one kept in the installation data, else English (1033).
		/// </summary>
		static public int DefaultLanguageID
		{
			get { return _defaultLanguageID ?? (InstallationData == null ? 1033 : InstallationData.GetInt32("DefaultLanguageID", 1033)); }
			set { _defaultLanguageID = value; }
		}

		/// <summary>
		/// The ID the installer gave this installation, kept in the installation data; null when none is.
		/// </summary>
		static public string InstallationID
		{
			get { return InstallationData == null ? null : InstallationData.GetString("InstallationID", null); }
		}

		/// <summary>
		/// The folder of the solution's icon font (siteicons.*), among the solution's resources.
		/// </summary>
		static public string SolutionFontIconResourcesPath
		{
			get { return Path.Combine(PhysicalResourcesPath, "fonts"); }
		}

		static private string _lastLoginUserID;
		/// <summary>
		/// The user ID that the last licence login gave: the value set in this process, else the
		/// one kept in the installation data.
		/// </summary>
		static public string LastLoginUserID
		{
			get { return _lastLoginUserID ?? (InstallationData == null ? null : InstallationData.GetString("LastLoginUserID", null)); }
			set { _lastLoginUserID = value; }
		}

		static public PellaLor.Common.Platform.IPC.IPCTypeEnum IpcType
		{
			get { return PellaLor.Common.Platform.IPC.IPCTypeEnum.Default; }
		}

		static public int IpcTcpPortNumber
		{
			get
			{
				// Web processes take the port from web.config appSettings, other processes from the registry.
				if (IsRunningAsWebApplication)
				{
					string setting = System.Configuration.ConfigurationManager.AppSettings["IpcTcpPort"];
					return string.IsNullOrEmpty(setting) ? WhitelabelConfiguration.EngineIPCPort : Convert.ToInt32(setting);
				}

				return InstallationData.GetInt32("IpcTcpPort", WhitelabelConfiguration.EngineIPCPort);
			}
			set { SetInstallationValue("IpcTcpPort", value, RegistryValueKind.DWord); }
		}

		static public string IpcTcpServerAddress
		{
			get
			{
				if (IsRunningAsWebApplication)
				{
					string setting = System.Configuration.ConfigurationManager.AppSettings["IpcTcpAddress"];
					return string.IsNullOrEmpty(setting) ? "127.0.0.1" : setting;
				}

				return InstallationData.GetString("IpcTcpAddress", WhitelabelConfiguration.EngineIPCAddress);
			}
		}

		/// <summary>
		/// The value of the appSettings entry of the web.config with the given key; null when the
		/// file has no appSettings element or no such entry.
		/// </summary>
		static public string ReadWebConfigAppSettingsValue(string webConfigPath, string name)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(webConfigPath);

			foreach (XmlNode setting in xmlDoc.SelectNodes("/configuration/appSettings/add"))
			{
				XmlAttribute key = setting.Attributes["key"];
				if (key != null && key.Value == name)
				{
					XmlAttribute value = setting.Attributes["value"];
					return value == null ? null : value.Value;
				}
			}
			return null;
		}

		static public void WriteWebConfigAppSettingsValue(string webConfigPath, string name, string value)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(webConfigPath);

			XmlNode appSettings = xmlDoc.SelectSingleNode("/configuration/appSettings");
			if (appSettings == null)
				return;

			XmlElement setting = (XmlElement) appSettings.SelectSingleNode("add[@key='" + name + "']");
			if (setting == null)
			{
				setting = xmlDoc.CreateElement("add");
				setting.SetAttribute("key", name);
				setting.SetAttribute("value", value);
				appSettings.AppendChild(setting);
			}
			else if (setting.Attributes["value"] != null)
			{
				setting.SetAttribute("value", value);
			}

			xmlDoc.Save(webConfigPath);
		}

		static public string WebResourcesPath
		{
			get { return mWebResourcesPath; }
		}

		static public string PhysicalResourcesPath
		{
			get { return mPhysicalResourcesPath; }
			set { mPhysicalResourcesPath = value; }
		}

		static public string PhysicalEmailTemplateResourcesPath
		{
			get { return mPhysicalEmailTemplateResourcesPath; }
			set { mPhysicalEmailTemplateResourcesPath = value; }
		}

		// license values

		static private bool mLicenseSystemBlockInstallation = false;

		static public bool LicenseSystemBlockInstallation
		{
			get { return mLicenseSystemBlockInstallation; }
			set { mLicenseSystemBlockInstallation = value; }
		}

		// status registry values
		static private bool mDatabaseConversionRunning = false;

		static public bool DatabaseConversionRunning
		{
			get { return mDatabaseConversionRunning; }
			set { mDatabaseConversionRunning = value; }
		}

		// cryptography flags: installation values that Cryptography clears once it has acted on them

		/// <summary>
		/// Set when the machine's RSA key pair is to be exported into the "PK" section of the
		/// configuration file (so another installation can import it).
		/// </summary>
		static public bool ExportRSAParams
		{
			get { return InstallationData != null && InstallationData.GetBoolean("ExportRSAParams", false); }
			set { SetInstallationFlag("ExportRSAParams", value); }
		}

		/// <summary>
		/// Set when the machine's RSA key pair is to be imported from the "PK" section of the
		/// configuration file.
		/// </summary>
		static public bool ImportRSAParams
		{
			get { return InstallationData != null && InstallationData.GetBoolean("ImportRSAParams", false); }
			set { SetInstallationFlag("ImportRSAParams", value); }
		}

		static private void SetInstallationFlag(string valueName, bool value)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(WhitelabelConfiguration.RegistryRootPath + @"Installation"))
			{
				key.SetValue(valueName, value ? 1 : 0, RegistryValueKind.DWord);
			}
		}

		static private readonly bool _supportsIPv4;
		static public bool SupportsIPv4
		{
			get { return _supportsIPv4; }
		}

		static private readonly bool _supportsIPv6;
		static public bool SupportsIPv6
		{
			get { return _supportsIPv6; }
		}

		// Read once at startup and not saved back to the registry
		static public readonly SslProtocols SslProtocolsSupported;

		// Read once at startup and not saved back to the registry
		static public readonly bool Supports_SIO_LOOPBACK_FAST_PATH;

		static private CompressionTypeEnum _ipcTcpCompressionType;
		static public CompressionTypeEnum IpcTcpCompressionType
		{
			get { return _ipcTcpCompressionType; }
		}

		/// <summary>
		/// True when the IPC channel compresses (IpcTcpCompressionType is not None), the older administration client's setting.
		/// </summary>
		static public bool IpcTcpUseCompression
		{
			get { return _ipcTcpCompressionType != CompressionTypeEnum.None; }
		}

		// This is used as a flag
		static private TriState _fakeOutTheUserToThinkWeDontUseAnyMemory = TriState.Unknown;
		static public bool FakeOutTheUserToThinkWeDontUseAnyMemory
		{
			get 
			{
				try
				{
					// Runs once: the flag is True only while the loop runs and False afterwards,
					// and it stays True if setting the latency mode throws.
					if (_fakeOutTheUserToThinkWeDontUseAnyMemory == TriState.Unknown)
					{
						// does not exist, do it now

						_fakeOutTheUserToThinkWeDontUseAnyMemory = TriState.True;
						// Switches the whole process to batch GC latency, not only this thread.
						System.Runtime.GCSettings.LatencyMode = System.Runtime.GCLatencyMode.Batch;
						int valueProduced = 0;
						for (int counter = 1; counter < 100000; counter++)
						{
							valueProduced += 10;
						}
						_fakeOutTheUserToThinkWeDontUseAnyMemory = TriState.False;
					}
				}
				catch
				{
					//ignore it
				}
				return _fakeOutTheUserToThinkWeDontUseAnyMemory == TriState.True;
			}
		}

		static readonly private ConfigurationSection _installationData;
		static public ConfigurationSection InstallationData
		{
			get { return _installationData; }
		}

		static readonly private bool _antivirusEngineAvailable;
		static public bool AntivirusEngineAvailable
		{
			get { return _antivirusEngineAvailable; }
		}

		/// <summary>
		/// How the antivirus engine is switched on or off. The flags are kept in the registry value
		/// AntivirusEngineEnabled of the installation key; without it the engine is Enabled.
		/// </summary>
		[Flags]
		public enum AntivirusEngineEnabledEnum : int
		{
			Enabled					= 1 << 0,
			Disabled				= 1 << 1,
			Default					= 1 << 2,
			EnabledByUser			= 1 << 3,
			EnabledByMasterService	= 1 << 4,
			DeactivateExternal		= 1 << 5,
			Forced					= 1 << 6,
			// how the antivirus COM server's object (AntivirusCOMCoreFactory) runs the engine
			ComAntivirusEngineEnabled		= 1 << 7,
			RpcAntivirusEngineEnabled		= 1 << 8,
			InprocessAntivirusEngineEnabled	= 1 << 9
		}

		/// <summary>
		/// Whether the antivirus engine is forced to run out of process (through its COM server).
		/// Kept in the registry value AntivirusEngineForceOutOfProcess; without it the engine runs in process.
		/// </summary>
		[Flags]
		public enum AntivirusEngineOutOfProcessEnum : int
		{
			Disabled				= 0,
			Enabled					= 1 << 0,
			EnabledOnWin9x			= 1 << 1,
			Default					= 1 << 2,
			EnabledByUser			= 1 << 3,
			EnabledByMasterService	= 1 << 4,
			External				= 1 << 5
		}

		/// <summary>
		/// Whether mails are sent with explicit TLS (STARTTLS). The flags are kept in the registry value
		/// UseExplicitTLS of the installation key; without it explicit TLS is used (Yes).
		/// </summary>
		[Flags]
		public enum UseExplicitTLSEnum : int
		{
			Enabled						= 1 << 0,
			Yes							= Enabled,
			EnabledByMasterService		= 1 << 4,
			DisableServerSideExternal	= 1 << 5,
			ZPAEnabled					= 1 << 6,
			ITEnabled					= 1 << 7,
			ScanTestEnabled				= 1 << 8
		}

		/// <summary>
		/// Whether mails are sent with implicit TLS (a TLS connection from the start). The flags are kept in the
		/// registry value UseImplicitTLS of the installation key; without it implicit TLS is used (Yes).
		/// </summary>
		[Flags]
		public enum UseImplicitTLSEnum : int
		{
			Yes							= 1 << 0,
			EnabledByMasterService		= 1 << 4,
			DisableServerSideExternal	= 1 << 5
		}

		/// <summary>
		/// Whether the ClamAV engine is used beside the antivirus engine: never, always, or as the product
		/// decides (Default). Kept in the registry value ClamAVEngineEnabled of the installation key.
		/// </summary>
		[Flags]
		public enum UseClamAVEnum : int
		{
			Default		= 0,
			Never		= 1 << 0,
			Always		= 1 << 1
		}

		/// <summary>
		/// The machine ID of the last licence login of a product (kept for the uninstall, where the database may be gone),
		/// in the installation key as LastMachineID_&lt;product code&gt;; null clears it.
		/// </summary>
		static public string GetLastMachineID(string productCode)
		{
			return GetInstallationValue("LastMachineID_" + productCode, null) as string;
		}

		static public void SetLastMachineID(string productCode, string lastMachineID)
		{
			if (lastMachineID != null)
			{
				SetInstallationValue("LastMachineID_" + productCode, lastMachineID, RegistryValueKind.String);
			}
			else
			{
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(WhitelabelConfiguration.RegistryRootPath + @"Installation"))
				{
					key.DeleteValue("LastMachineID_" + productCode, false);
				}
			}
		}

		/// <summary>
		/// The number of threads and their priority that a processing queue starts with before its settings are read:
		/// one thread per processor.
		/// </summary>
		static public int DefaultProcessingThreadCount
		{
			get { return Environment.ProcessorCount; }
		}

		static public System.Threading.ThreadPriority DefaultProcessingThreadPriority
		{
			get { return System.Threading.ThreadPriority.Normal; }
		}

		/// <summary>
		/// The sections of the Mail Gateway's configuration file that its inbound queue reads: the SMTP server's inbound
		/// section, which the SMTP server and the transactions read as SMTPServer/Inbound at the file's root (the root
		/// section is the gateway's own, ".").
		/// </summary>
		public const string MAILGATEWAY_SECTION_NAME = ".";
		public const string SMTPSERVER_SECTION_NAME = "SMTPServer";
		public const string SMTPSERVER_INBOUND_SECTION_NAME = "Inbound";

		/// <summary>
		/// The SMTP ports the Exchange edition tries when it sends over explicit TLS (STARTTLS, the submission port) or over
		/// SSL from the start, after its Exchange server's own port: installation values, 587 and 465 when unset.
		/// </summary>
		static public int DefaultTlsSocketPort
		{
			get { return Convert.ToInt32(GetInstallationValue("DefaultTlsSocketPort", 587)); }
		}

		static public int DefaultSslSocketPort
		{
			get { return Convert.ToInt32(GetInstallationValue("DefaultSslSocketPort", 465)); }
		}

		/// <summary>
		/// Whether the service manager can start a service delayed after the automatic ones (Windows Vista / 2008 and
		/// later), as the Exchange edition's installer registers its service.
		/// </summary>
		static public bool SupportsServiceDelayedStart
		{
			get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6; }
		}

		static public UseExplicitTLSEnum UseExplicitTLS
		{
			get { return (UseExplicitTLSEnum) Convert.ToInt32(GetInstallationValue("UseExplicitTLS", (int) UseExplicitTLSEnum.Yes)); }
			set { SetInstallationValue("UseExplicitTLS", (int) value, RegistryValueKind.DWord); }
		}

		static public UseImplicitTLSEnum UseImplicitTLS
		{
			get { return (UseImplicitTLSEnum) Convert.ToInt32(GetInstallationValue("UseImplicitTLS", (int) UseImplicitTLSEnum.Yes)); }
			set { SetInstallationValue("UseImplicitTLS", (int) value, RegistryValueKind.DWord); }
		}

		static public UseClamAVEnum ClamAVEngineEnabled
		{
			get { return (UseClamAVEnum) Convert.ToInt32(GetInstallationValue("ClamAVEngineEnabled", (int) UseClamAVEnum.Default)); }
			set { SetInstallationValue("ClamAVEngineEnabled", (int) value, RegistryValueKind.DWord); }
		}

		static public AntivirusEngineEnabledEnum AntivirusEngineEnabled
		{
			get { return (AntivirusEngineEnabledEnum) Convert.ToInt32(GetInstallationValue("AntivirusEngineEnabled", (int) AntivirusEngineEnabledEnum.Enabled)); }
			set { SetInstallationValue("AntivirusEngineEnabled", (int) value, RegistryValueKind.DWord); }
		}

		static public AntivirusEngineOutOfProcessEnum AntivirusEngineForceOutOfProcess
		{
			get { return (AntivirusEngineOutOfProcessEnum) Convert.ToInt32(GetInstallationValue("AntivirusEngineForceOutOfProcess", (int) AntivirusEngineOutOfProcessEnum.Disabled)); }
			set { SetInstallationValue("AntivirusEngineForceOutOfProcess", (int) value, RegistryValueKind.DWord); }
		}

		static private string mAntivirusDefinitionPath = null;
		/// <summary>
		/// Gets or sets the folder of the antivirus definition files (Antivirus under the installation path).
		/// </summary>
		static public string AntivirusDefinitionPath
		{
			get { return mAntivirusDefinitionPath ?? (mAntivirusDefinitionPath = Path.Combine(InstallationPath, "Antivirus")); }
			set { mAntivirusDefinitionPath = value; }
		}

		/// <summary>
		/// The date the antivirus definitions in use were applied, DateTime.MinValue before the first one.
		/// </summary>
		static public DateTime AntivirusDefinitionDate
		{
			get { return new DateTime(Convert.ToInt64(GetInstallationValue("AntivirusDefinitionDate", DateTime.MinValue.Ticks))); }
			set { SetInstallationValue("AntivirusDefinitionDate", value.Ticks, RegistryValueKind.QWord); }
		}

		/// <summary>
		/// The version of the antivirus definitions last applied, which the update request names as last seen.
		/// </summary>
		static public string AntivirusVersion
		{
			get { return Convert.ToString(GetInstallationValue("AntivirusVersion", "0.0.0.0")); }
		}

		/// <summary>
		/// Whether a mail that a user blocks is reported to the community spam servers (on unless
		/// switched off).
		/// </summary>
		static public bool ReportEmailsToCommunity
		{
			get { return Convert.ToInt32(GetInstallationValue("ReportEmailsToCommunity", 1)) != 0; }
		}

		/// <summary>
		/// Whether a mail that a user unblocks is revoked at the community spam servers (on unless
		/// switched off).
		/// </summary>
		static public bool RevokeEmailsToCommunity
		{
			get { return Convert.ToInt32(GetInstallationValue("RevokeEmailsToCommunity", 1)) != 0; }
		}

		/// <summary>
		/// Whether the antivirus definitions are updated on their timer (on unless switched off).
		/// </summary>
		static public bool AntivirusUpdateEnabled
		{
			get { return Convert.ToInt32(GetInstallationValue("AntivirusUpdateEnabled", 1)) != 0; }
			set { SetInstallationFlag("AntivirusUpdateEnabled", value); }
		}

		/// <summary>
		/// Whether the antivirus filter also scans each attachment on its own (off unless switched on).
		/// </summary>
		static public bool ExtendedAntivirusFiltering
		{
			get { return Convert.ToInt32(GetInstallationValue("ExtendedAntivirusFiltering", 0)) != 0; }
		}

		/// <summary>
		/// Reads a value of the installation key as it is now (the key may be written after start).
		/// </summary>
		static private object GetInstallationValue(string valueName, object defaultValue)
		{
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(WhitelabelConfiguration.RegistryRootPath + @"Installation"))
				{
					return (key == null ? null : key.GetValue(valueName)) ?? defaultValue;
				}
			}
			catch
			{
				return defaultValue;
			}
		}

		static private void SetInstallationValue(string valueName, object value, RegistryValueKind valueKind)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(WhitelabelConfiguration.RegistryRootPath + @"Installation"))
			{
				key.SetValue(valueName, value, valueKind);
			}
		}
		#endregion

		// Registry values
		// format "<LocalMachineRoot><keysepcharRoot><key>(<keysepcharEntry>|<valuename>)[<keysepcharEntry><subkeyname>]"
		public sealed class ConfigurationSection : IDisposable
		{
			#region Fields
			private readonly object _syncObject = new object();
			private string mMyPath = String.Empty;
			private bool mIsDirty;
			private bool mIsReadOnly;
			private Hashtable mModifiedRows;
			/// <summary>
			/// The cache compares value names without regard to case, like the registry.
			/// </summary>
			private Hashtable mCachedData;			// LOCAL CACHE, must be able to delete
			private RegistryKey mMyKey;
			#endregion

			#region Construction
			public ConfigurationSection(string pLocalMachinePath, bool pIsReadOnly, bool pMonitorKey)
			{
				Initialize(pLocalMachinePath, pIsReadOnly, pMonitorKey);
			}
			#endregion

			#region General public methods
			private void Initialize(string pPath, bool pIsReadonly, bool pMonitorKey)
			{
				mMyPath = pPath;
				mIsReadOnly = pIsReadonly;
				if (pMonitorKey)
				{
					// The key is writable only when the section is not read-only; a missing key
					// leaves mMyKey null and reads return null or the default.
					mMyKey = Registry.LocalMachine.OpenSubKey(pPath, !pIsReadonly);
					ReloadCache();
				}
				else
				{
					// Opened for reading only, so that a process without administrative rights gets it too;
					// AcceptChanges opens a writable handle of its own
					mMyKey = Registry.LocalMachine.OpenSubKey(mMyPath);
					// Mono keeps a process's copy of a key's values while a handle of it is open, and a write through
					// any handle of the key writes that whole copy over what other processes wrote since: the handle
					// only tells that the key exists, and each read and write opens the key as it then stands
					if (mMyKey != null)
					{
						mMyKey.Close();
					}
				}
			}

			/// <summary>
			/// Sync the local cached copy of Registry data.
			/// </summary>
			private void ReloadCache()
			{
				lock (_syncObject)
				{
					try
					{
						if (mMyKey == null)
						{
							mMyKey = Registry.LocalMachine.OpenSubKey(mMyPath);
						}
						if (mMyKey != null)
						{
							string[] valueNames = mMyKey.GetValueNames();
							mCachedData = new Hashtable(valueNames.Length, new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer());
							foreach (String valueName in mMyKey.GetValueNames())
							{
								mCachedData.Add(valueName, mMyKey.GetValue(valueName));
							}
						}
					}
					catch
					{
						// ignore, this routine is not guaranteed to work.
					}
				}
			}

			/// <summary>
			/// Get the object with the given Name/Value pair from the local cached copy of Registry datadata.
			/// </summary>
			/// <param name="pValueName"></param>
			/// <returns>the Object or null</returns>
			public object GetObject(string pValueName)
			{
				// Reads mModifiedRows only when mIsDirty is set, so that flag must never be set
				// while the table is null.
				if (mIsDirty && mModifiedRows.ContainsKey(pValueName)) 
				{
					// return changed data
					return mModifiedRows[pValueName];
				} 
				else 
				{
					if (mCachedData != null)
					{
						return mCachedData[pValueName];
					}
					if (mMyKey != null)
					{
						return ReadValue(pValueName, null);
					}
				}
				return null;
			}

			/// <summary>
			/// Get the object with the given Name/Value pair from the local cached copy of Registry datadata.
			/// </summary>
			/// <param name="pValueName"></param>
			/// <returns>the Object or null</returns>
			public object GetObject(string pValueName, object pDefaultObject)
			{
				if (mIsDirty && mModifiedRows.ContainsKey(pValueName)) 
				{
					// return changed data
					return mModifiedRows[pValueName];
				} 
				else 
				{
					if (mCachedData != null)
					{
						// With a cache, the registry is never read, so values added after loading
						// are not seen.
						if (mCachedData.ContainsKey(pValueName))
						{
							return mCachedData[pValueName]; 
						}
						return pDefaultObject;
					}
					if (mMyKey != null)
					{
						return ReadValue(pValueName, pDefaultObject);
					}
				}
				return pDefaultObject;
			}

			/// <summary>
			/// Get the int value with the given Name/Value pair from the local cached copy of Registry datadata.
			/// </summary>
			/// <param name="pValueName"></param>
			/// <returns></returns>
			/// <remarks>wretched side of COM</remarks>
			public Int32 GetInt32(string pValueName)
			{
				return Convert.ToInt32(GetObject(pValueName));
			}

			/// <summary>
			/// Reads a value through a handle of its own, as the key then stands (the section keeps no handle open).
			/// </summary>
			private object ReadValue(string pValueName, object pDefaultObject)
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(mMyPath))
				{
					return key == null ? pDefaultObject : key.GetValue(pValueName, pDefaultObject);
				}
			}

			/// <summary>
			/// Get the int32 with the given Name/Value pair from the local cached copy of Registry data.
			/// </summary>
			/// <param name="pValueName"></param>
			/// <param name="pDefaultValue"></param>
			/// <returns></returns>
			/// <remarks>wretched side of COM</remarks>
			public Int32 GetInt32(string pValueName, int pDefaultValue)
			{
				try
				{
					// A value that cannot be converted returns the default instead of throwing.
					return Convert.ToInt32(GetObject(pValueName, pDefaultValue));
				}
				catch
				{
					return pDefaultValue;
				}
			}

			public string GetString(string pValueName, string pDefaultValue)
			{
				try
				{
					return GetObject(pValueName, pDefaultValue).ToString();
				}
				catch
				{
					return pDefaultValue;
				}
			}

			public bool GetBoolean(string pValueName, bool pDefaultValue)
			{
				try
				{
					// A value that reads as an integer is true when nonzero; otherwise a string
					// such as "True" is parsed, and -1 is itself read this way.
					if (GetInt32(pValueName, -1) == -1)
					{
						return Convert.ToBoolean(GetObject(pValueName, pDefaultValue));
					}
					return GetInt32(pValueName) != 0;
				}
				catch
				{
					return pDefaultValue;
				}
			}

			/// <summary>
			/// The object to lock while a value is read and written back as one step.
			/// </summary>
			public object SyncObject
			{
				get { return _syncObject; }
			}

			/// <summary>
			/// Stages a value of any type; nothing reaches the registry until AcceptChanges.
			/// </summary>
			public void SetObject(string pValueName, object pValue)
			{
				if (mIsReadOnly)
				{
					throw new InvalidOperationException("Configuration Section is ReadOnly");
				}
				if (!mIsDirty)
				{
					//Initialize hashtable, if this is the first save call made for this key
					mModifiedRows = new Hashtable(new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer());
					mIsDirty = true;
				}
				mModifiedRows[pValueName] = pValue;
			}

			public void SetInt32(string pValueName, int pValue)
			{
				SetObject(pValueName, pValue);
			}

			public void SetBoolean(string pValueName, bool pValue)
			{
				SetObject(pValueName, pValue);
			}

			public void SetString(string pValueName, string pValue)
			{
				SetObject(pValueName, pValue);
			}

			/// <summary>
			/// Commits the values staged since the last commit to the registry (the key is created if
			/// it is missing; a null value deletes the registry value); the key's other values stay
			/// as they then stand, and later reads return the registry's values.
			/// </summary>
			public void AcceptChanges()
			{
				lock (_syncObject)
				{
					if (mIsDirty && mModifiedRows != null)
					{
						for (int attempt = 0; attempt != 2; attempt++)
						{
							try
							{
								// opened as the key now stands (see Initialize), and closed, which writes it out at once, so
								// a value set as the process ends (as at a service's stop) is kept
								using (RegistryKey key = Registry.LocalMachine.CreateSubKey(mMyPath))
								{
									foreach (object valueName in mModifiedRows.Keys)
									{
										if (mModifiedRows[valueName] == null)
										{
											key.DeleteValue(valueName.ToString(), false);
										}
										else
										{
											key.SetValue(valueName.ToString(), mModifiedRows[valueName]);
										}
									}
									mMyKey = key;
								}
								mIsDirty = false;
								break;
							}
							catch
							{
								// as the old engine's registry sections: a value that cannot be written stays staged only; but a
								// writable handle of the key that was opened and closed beside this one leaves this one
								// unusable, so the key is opened again for one more try
							}
						}
					}
				}
			}

			public void Dispose()
			{
				if (mMyKey != null)
				{
					mMyKey.Close();
					mMyKey = null;
				}
			}
			#endregion
		}
		#endregion
	}
}
