/*
 * Supplies process-wide settings. The static constructor reads fixed values from the installation
 * registry key once: TLS protocols, IPC compression and antivirus availability. The path
 * properties derive folders from the entry assembly's location and cache each one on first use.
 * IPC address and port come from app settings when running under an HTTP request, and from the
 * registry otherwise. ConfigurationSection wraps one HKLM key and can preload all its values into
 * a case-insensitive cache, which the typed getters read before the live key.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;
using System.Configuration;

using Microsoft.Win32;

using System.Net.Sockets;
using System.Security.Cryptography;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Compression;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.IPC;
using System.Security.Authentication;
using System.Runtime.InteropServices;

namespace PellaLor.Common
{
	[ComVisible(false)]
	public static class Configuration
	{
		#region Declarations

		/// <summary>
		/// Reads the values of one key under HKEY_LOCAL_MACHINE in the 64-bit registry view. If the
		/// key does not exist, OpenSubKey yields null and every getter returns null or its default.
		/// </summary>
		[ComVisible(false)]
		public sealed class ConfigurationSection : IDisposable
		{
			bool mIsDirty;
			bool mIsReadOnly;
			/// <summary>
			/// Consulted by the getters only while mIsDirty is set, and then before the cache or
			/// the registry.
			/// </summary>
			Hashtable mModifiedRows;
			/// <summary>
			/// Snapshot of the key's values, filled by ReloadCache. While it is null, the getters
			/// read the key directly on each call.
			/// </summary>
			Hashtable mCachedData;
			RegistryKey mBaseKey;
			RegistryKey mMyKey;
			readonly object _syncObject = new object();
			string mMyPath = string.Empty;

			public ConfigurationSection(string pLocalMachinePath, bool pIsReadOnly, bool pMonitorKey)
			{
				Initialize(pLocalMachinePath, pIsReadOnly, pMonitorKey);
			}

			/// <summary>
			/// Both branches open the same keys, but only pMonitorKey also fills the cache, so
			/// without it every read goes to the registry. The key is opened writable unless
			/// read-only was requested.
			/// </summary>
			void Initialize(string pPath, bool pIsReadonly, bool pMonitorKey)
			{
				mMyPath = pPath;
				mIsReadOnly = pIsReadonly;

				if (pMonitorKey)
				{
					mBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
					mMyKey = mBaseKey.OpenSubKey(pPath, !pIsReadonly);
					ReloadCache();
					return;
				}

				mBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
				mMyKey = mBaseKey.OpenSubKey(mMyPath, !mIsReadOnly);
			}

			/// <summary>
			/// Rebuilds the cache under the lock, reopening any key that is null. Any exception is
			/// swallowed, so the cache may stay null or hold only the values read before the
			/// failure.
			/// </summary>
			void ReloadCache()
			{
				lock (_syncObject)
				{
					try
					{
						if (mBaseKey == null)
						{
							mBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
						}

						if (mMyKey == null)
						{
							mMyKey = mBaseKey.OpenSubKey(mMyPath, !mIsReadOnly);
						}

						if (mMyKey != null)
						{
							string[] valueNames = mMyKey.GetValueNames();
							// Keys are case-insensitive, matching registry value names:
							// GetObject("partnerid") finds a value stored as PartnerID.
							mCachedData = new Hashtable(valueNames.Length, new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer());

							foreach (string valueName in valueNames)
							{
								mCachedData.Add(valueName, mMyKey.GetValue(valueName));
							}
						}
					}
					catch
					{ }
				}
			}

			/// <summary>
			/// Looks in the pending modified rows (when dirty), then the cache, then the live key.
			/// A name missing from the cache gives null, because the Hashtable indexer returns null
			/// for absent keys.
			/// </summary>
			public object GetObject(string pValueName)
			{
				if (mIsDirty && mModifiedRows.ContainsKey(pValueName))
				{
					return mModifiedRows[pValueName];
				}

				if (mCachedData != null)
				{
					return mCachedData[pValueName];
				}

				if (mMyKey != null)
				{
					return mMyKey.GetValue(pValueName);
				}

				return null;
			}

			/// <summary>
			/// Uses the same lookup order as GetObject(string), but a missing name gives
			/// pDefaultObject on both the cache path and the registry path.
			/// </summary>
			public object GetObject(string pValueName, object pDefaultObject)
			{
				if (mIsDirty && mModifiedRows.ContainsKey(pValueName))
				{
					return mModifiedRows[pValueName];
				}

				if (mCachedData != null)
				{
					if (mCachedData.ContainsKey(pValueName))
					{
						return mCachedData[pValueName];
					}

					return pDefaultObject;
				}

				if (mMyKey != null)
				{
					return mMyKey.GetValue(pValueName, pDefaultObject);
				}

				return pDefaultObject;
			}

			/// <summary>
			/// A missing value gives 0, because Convert.ToInt32 turns null into 0. A non-numeric
			/// string throws FormatException.
			/// </summary>
			public Int32 GetInt32(string pValueName)
			{
				return Convert.ToInt32(GetObject(pValueName));
			}

			/// <summary>
			/// A value that cannot be converted, such as the string "abc", gives pDefaultValue
			/// instead of throwing.
			/// </summary>
			public Int32 GetInt32(string pValueName, Int32 pDefaultValue)
			{
				try
				{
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
					// ToString is called on whatever object the registry held, so a DWORD 5 comes
					// back as "5". A null default with a missing value lands in the catch and
					// returns null.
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
					// -1 marks a value not readable as a number; it then goes through
					// Convert.ToBoolean, so "True" gives true and a missing value gives
					// pDefaultValue. Otherwise any non-zero number is true, so DWORD 2 gives true.
					// A stored -1 also takes the first branch, where Convert.ToBoolean(-1) is
					// true.
					if (GetInt32(pValueName, -1) == -1)
					{
						return Convert.ToBoolean(GetObject(pValueName, pDefaultValue));
					}

					return (GetInt32(pValueName) != 0);
				}
				catch
				{
					return pDefaultValue;
				}
			}

			public void Dispose()
			{
				// Both keys are set to null, so a second call does nothing.
				if (mMyKey != null)
				{
					mMyKey.Close();
					mMyKey = null;
				}

				if (mBaseKey != null)
				{
					mBaseKey.Close();
					mBaseKey = null;
				}
			}
		}

		static TriState _fakeOutTheUserToThinkWeDontUseAnyMemory = TriState.Unknown;
		static string _logPath = null;
		static string _installationPath = null;
		static string _applicationRootPath = null;
		static string _assemblyPath = null;
		static string _workPath = null;
		static string _downloadPath = null;
		static bool _shutdownFlag = false;
		static NameValueCollection _appSettings = null;
		static readonly string _webResourcesPath = null;
		static string _physicalResourcesPath = null;
		static string _physicalEmailTemplateResourcesPath = null;
		static bool _licenseSystemBlockInstallation = false;
		static bool _databaseConversionRunning = false;
		
		/// <summary>
		/// A plain static field with no locking. TimeoutCollection checks it and stops scheduling
		/// or removing timer items once it is set.
		/// </summary>
		public static bool ShutdownFlag
		{
			get { return _shutdownFlag; }
			set { _shutdownFlag = value; }
		}

		readonly static bool _supportsIPv4;
		readonly static bool _supportsIPv6;
		readonly static bool _antivirusEngineAvailable;
		public readonly static SslProtocols SslProtocolsSupported;
		public readonly static bool Supports_SIO_LOOPBACK_FAST_PATH;
		static CompressionTypeEnum _ipcTcpCompressionType;

		#endregion

		readonly static ConfigurationSection _installationData;

		/// <summary>
		/// Everything runs inside one try whose catch swallows all errors. A failure therefore
		/// leaves the remaining static fields at their default values, so SslProtocolsSupported
		/// would be SslProtocols.None.
		/// </summary>
		static Configuration()
		{
			try
			{
				// The installation key is only read here, so it is opened read-only.
				_installationData = new ConfigurationSection(WhitelabelConfiguration.RegistryRootPath + "Installation", true, false);

				_webResourcesPath = "/Resources/SFEXSRV/" + WhitelabelConfiguration.PartnerID + "/";

				_supportsIPv4 = Socket.SupportsIPv4;
				_supportsIPv6 = false;

				// A registry DWORD overrides the default flag combination of TLS 1.0, 1.1 and 1.2.
				SslProtocolsSupported = (SslProtocols)_installationData.GetInt32("SslProtocolsSupported", (int)(SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12));
				Supports_SIO_LOOPBACK_FAST_PATH = _installationData.GetBoolean("Supports_SIO_LOOPBACK_FAST_PATH", false);

				// The cast through byte keeps only the low 8 bits, so a stored 257 gives enum
				// value 1.
				_ipcTcpCompressionType = (CompressionTypeEnum)(byte)_installationData.GetInt32("IpcTcpCompressionType", (int)CompressionTypeEnum.QuickLz1);

				_antivirusEngineAvailable = true;

				OSInfoEx.OSVERSIONINFOEX versionInfo;

				// Availability by Windows version: a major version above 5 is available, and 5.0
				// is not. 5.1 needs service pack 3 or later, 5.2 keeps the true set above, and
				// anything below 5 is not available. If the version query fails, the value stays
				// true.
				if (OSInfoEx.GetOSVersionInfo(out versionInfo))
				{
					if (versionInfo.dwMajorVersion > 5)
					{
						_antivirusEngineAvailable = true;
					}
					else if (versionInfo.dwMajorVersion == 5)
					{
						if (versionInfo.dwMinorVersion == 0)
						{
							_antivirusEngineAvailable = false;
						}
						if (versionInfo.dwMinorVersion == 1)
						{
							_antivirusEngineAvailable = (versionInfo.wServicePackMajor >= 3);
						}
					}
					else
					{
						_antivirusEngineAvailable = false;
					}
				}
			}
			catch
			{ }
		}

		public static string ConfigurationPath
		{
			get
			{
				// Not cached, unlike the other paths; it is combined from InstallationPath on
				// every read.
				return Path.Combine(InstallationPath, @"db\Configuration");
			}
		}

		public static string LogPath
		{
			get
			{
				if (_logPath == null)
				{
					_logPath = Path.Combine(InstallationPath, @"Logs");
				}

				return _logPath;
			}
		}

		/// <summary>
		/// This is the parent of AssemblyPath, and InstallationPath is in turn the parent of this.
		/// For an assembly folder X\A\bin, the root is X\A and the installation path is X.
		/// </summary>
		public static string ApplicationRootPath
		{
			get
			{
				if (_applicationRootPath == null)
				{
					_applicationRootPath = Directory.GetParent(AssemblyPath).FullName;
				}

				return _applicationRootPath;
			}
		}

		public static string InstallationPath
		{
			get
			{
				if (_installationPath == null)
				{
					_installationPath = Directory.GetParent(ApplicationRootPath).FullName;
				}

				return _installationPath;
			}
		}

		/// <summary>
		/// Found once and cached. If the lookup throws, the field stays null and is tried again on
		/// the next read; meanwhile ApplicationRootPath fails inside Directory.GetParent.
		/// </summary>
		public static string AssemblyPath
		{
			get
			{
				if (_assemblyPath == null)
				{
					try
					{
						if (IsRunningAsWebApplication)
						{
							// Under a web request the application's bin folder is used, because a hosted
							// site has no entry assembly to locate.
							_assemblyPath = global::System.Web.HttpContext.Current.Server.MapPath("~/bin");
						}
						else
						{
							_assemblyPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
						}
					}
					catch (Exception)
					{ }
				}

				return _assemblyPath;
			}
		}

		public static string WorkPath
		{
			get
			{
				if (_workPath == null)
				{
					_workPath = Path.Combine(InstallationPath, "Work");
				}

				return _workPath;
			}
		}

		public static string ResourcesPath
		{
			get
			{
				// A failure while building the path is swallowed: the property returns null and
				// retries on the next read.
				if (_physicalResourcesPath == null)
				{
					try
					{
						_physicalResourcesPath = Path.Combine(ApplicationRootPath, @"Resources\SFEXSRV\" + PartnerID + @"\");
					}
					catch
					{ }
				}

				return _physicalResourcesPath;
			}
		}

		public static int PartnerID
		{
			get
			{
				// Read from the installation key on every call, not cached. A missing or
				// non-numeric value falls back to the white-label partner ID.
				return _installationData.GetInt32("PartnerID", WhitelabelConfiguration.PartnerID);
			}
		}

		public static NameValueCollection AppSettings
		{
			get
			{
				// While no override is stored, the app settings of the application's config file
				// are returned.
				if (_appSettings == null)
				{
					return ConfigurationManager.AppSettings;
				}

				return _appSettings;
			}
		}

		public static bool IsRunningAsWebApplication
		{
			get
			{
				return (global::System.Web.HttpContext.Current != null);
			}
		}
		public static IPCTypeEnum IpcType
		{
			get
			{
				return IPCTypeEnum.Default;
			}
		}

		public static int IpcTcpPortNumber
		{
			get
			{
				// A web application reads the port from its own app settings, where a non-numeric
				// entry throws FormatException. Any other process reads the registry. Both use the
				// white-label engine port as the default.
				if (IsRunningAsWebApplication)
				{
					string setting = ConfigurationManager.AppSettings["IpcTcpPort"];

					if (string.IsNullOrEmpty(setting))
					{
						return WhitelabelConfiguration.EngineIPCPort;
					}
					else
					{
						return Convert.ToInt32(setting);
					}
				}

				return _installationData.GetInt32("IpcTcpPort", WhitelabelConfiguration.EngineIPCPort);
			}
		}

		public static CompressionTypeEnum IpcTcpCompressionType
		{
			get
			{
				return _ipcTcpCompressionType;
			}
		}
		public static string IpcTcpServerAddress
		{
			get
			{
				// Under a web request, an empty or missing setting gives the loopback address
				// rather than the white-label engine address used as the registry default.
				if (IsRunningAsWebApplication)
				{
					string setting = ConfigurationManager.AppSettings["IpcTcpAddress"];
				
					if (!String.IsNullOrEmpty(setting))
					{
						return Convert.ToString(setting);
					}
					else
					{
						return "127.0.0.1";
					}
				}

				return _installationData.GetString("IpcTcpAddress", WhitelabelConfiguration.EngineIPCAddress);
			}
		}

		/// <summary>
		/// Rewrites one appSettings entry in a web.config file. An existing add element with the
		/// key gets its value attribute updated, or is left alone if it has none; otherwise a new
		/// add element is appended. If the file has no /configuration/appSettings element, nothing
		/// changes and the file is not saved.
		/// </summary>
		public static void WriteWebConfigAppSettingsValue(string webConfigPath, string name, string value)
		{
			XmlDocument xmlDoc = new XmlDocument();
			// A null resolver stops the load from fetching external resources such as DTDs.
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(webConfigPath);

			XmlNode appSettings = xmlDoc.SelectSingleNode("/configuration/appSettings");

			if (appSettings != null)
			{
				XmlNode setting = appSettings.SelectSingleNode("add[@key='" + name + "']");

				if (setting == null)
				{
					XmlElement add = xmlDoc.CreateElement("add");
					XmlAttribute key = xmlDoc.CreateAttribute("key");
					XmlAttribute val = xmlDoc.CreateAttribute("value");

					key.Value = name;
					val.Value = value;

					add.Attributes.Append(key);
					add.Attributes.Append(val);

					appSettings.AppendChild(add);
				}
				else
				{
					XmlAttribute val = setting.Attributes["value"];

					if (val != null)
					{
						val.Value = value;
					}
				}

				xmlDoc.Save(webConfigPath);
			}
		}
	}
}
