using System;
using System.Web;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Specialized;
using Microsoft.Win32;
using System.Xml;

namespace PellaLor.Common
{
    /// <summary>
    /// Purpose: Load and Save configuration to Registry or Database.
    /// </summary>
    public static class Configuration
    {
        /// <summary>
        /// Registry section at RegistryRootPath + "Installation" under HKLM in the 64-bit view; it
        /// stays null if the static constructor fails early.
        /// </summary>
        private readonly static ConfigurationSection _installationData;
        private static Datatypes.TriState _fakeOutTheUserToThinkWeDontUseAnyMemory = Datatypes.TriState.Unknown;
        private static string _logPath = null;
        private static string _installationPath = null;
        private static string _applicationRootPath = null;
        private static string _assemblyPath = null;
        private static string _workPath = null;
        private static string _downloadPath = null;
        private static bool _shutdownFlag = false;
        private static NameValueCollection _appSettings = null;

        private readonly static string _webResourcesPath = null;
        private static string _physicalResourcesPath = null;
        private static string _physicalEmailTemplateResourcesPath = null;

        private static bool _licenseSystemBlockInstallation = false;
        private static bool _databaseConversionRunning = false;

        private readonly static bool _supportsIPv4;
        private readonly static bool _supportsIPv6;
        public readonly static System.Security.Authentication.SslProtocols SslProtocolsSupported;
        public readonly static bool Supports_SIO_LOOPBACK_FAST_PATH;

        private readonly static bool _antivirusEngineAvailable;

        private static PellaLor.Common.IO.Compression.CompressionTypeEnum _ipcTcpCompressionType;

        /// <summary>
        /// Every failure here is swallowed, so any field not yet assigned keeps its default (false,
        /// null, 0, or None for SslProtocols).
        /// </summary>
        static Configuration()
        {
            try
            {
                // It is opened read-only, as only reads are made from it, so no administrative
                // rights are needed to open it under HKLM.
                _installationData = new ConfigurationSection(WhitelabelConfiguration.RegistryRootPath+"Installation", true, false);

                _webResourcesPath = "/Resources/SFEXSRV/" + WhitelabelConfiguration.PartnerID + "/";

                _supportsIPv4 = System.Net.Sockets.Socket.SupportsIPv4;
                // IPv6 is always reported as unsupported, whatever the OS supports.
                _supportsIPv6 = false;

                // Tls11 (768) and Tls12 (3072) are given by value as the enum members are not declared in .NET Framework 4.0
                SslProtocolsSupported = (System.Security.Authentication.SslProtocols)_installationData.GetInt32("SslProtocolsSupported", (Int32)(System.Security.Authentication.SslProtocols.Tls | (System.Security.Authentication.SslProtocols)768 | (System.Security.Authentication.SslProtocols)3072));

                Supports_SIO_LOOPBACK_FAST_PATH = _installationData.GetBoolean("Supports_SIO_LOOPBACK_FAST_PATH", false);

                // The cast to byte keeps only the low 8 bits of the registry value; for example
                // 262 becomes 6.
                _ipcTcpCompressionType = (PellaLor.Common.IO.Compression.CompressionTypeEnum) (byte) _installationData.GetInt32("IpcTcpCompressionType", 6);

                // Set to true before the OS check so that it stays true if the version query
                // fails.
                _antivirusEngineAvailable = true;

                #region OSEnforcements -- shared validation code
                // Rule: major version 6 or higher is supported; 5.0 is not; 5.1 needs Service Pack
                // 3 or later; any 5.x other than 5.0 and 5.1 keeps true; below 5 is not supported.
                PellaLor.Common.Platform.OSInfoEx.OSVERSIONINFOEX ovie = new PellaLor.Common.Platform.OSInfoEx.OSVERSIONINFOEX();
                if (PellaLor.Common.Platform.OSInfoEx.GetOSVersionInfo(out ovie))
                {
                    if (ovie.dwMajorVersion > 5)
                    {
                        _antivirusEngineAvailable = true; //all other OS versions
                    }
                    else if (ovie.dwMajorVersion == 5)
                    {
                        if (ovie.dwMinorVersion == 0)
                        {
                            _antivirusEngineAvailable = false;  //windows 200 does not support the antivirus scanner
                        }
                        if (ovie.dwMinorVersion == 1)
                        {
                            _antivirusEngineAvailable = ovie.wServicePackMajor >= 3;  //windows XP starting from Service Pack 3
                        }
                    }
                    else
                    {
                        _antivirusEngineAvailable = false;  //all other OS versions
                    }
                }
                #endregion -- shared validation code
            }
            catch // if this fails there is not much to do
            {
            }
        }

        /// <summary>
        /// Path to application
        /// </summary>
        public static string ApplicationRootPath
        {
            get
            {
                // Parent of AssemblyPath. If AssemblyPath is null this throws
                // ArgumentNullException, and nothing is cached.
                return _applicationRootPath ?? (_applicationRootPath = Directory.GetParent(AssemblyPath).FullName);
            }
        }

        /// <summary>
        /// Root path to installation(where pellalor.exe is located)
        /// </summary>
        public static string InstallationPath
        {
            get
            {
                // Two levels above the assembly folder; ScriptConsole expects App\Bin and Scripts
                // under it.
                return _installationPath ?? (_installationPath = Directory.GetParent(ApplicationRootPath).FullName);
            }
        }

        /// <summary>
        /// Path to assembly
        /// </summary>
        public static string AssemblyPath
        {
            get
            {
                if (_assemblyPath == null)
                {
                    try
                    {
                        // Under ASP.NET the entry assembly is null, so /bin is mapped through the
                        // request context instead.
                        if (IsRunningAsWebApplication)
                        {
                            _assemblyPath = HttpContext.Current.Server.MapPath("~/bin");
                        }
                        else
                        {
                            _assemblyPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Null if the lookup failed; the next call tries again.
                return _assemblyPath;
            }
        }

        /// <summary>
        /// Configuration key value pairs
        /// </summary>
        public static NameValueCollection AppSettings
        {
            get
            {
                // Once SetAppSettingsFile has been called, only that file's settings are visible,
                // even if it failed to load and the collection is empty.
                return _appSettings ?? System.Configuration.ConfigurationManager.AppSettings;
            }
        }

        /// <summary>
        /// Load file into dependency properties at a later date... Currently designed to support a single config file, which is alright for the time being as certain assemblies will contain their own file
        /// and windows services does not reload the config file when the file is changed.
        /// </summary>
        /// <param name="fullPath">Full path to the configuration file to load into memory</param>
        public static void SetAppSettingsFile(string fullPath)
        {
            // Replaced before loading, so a missing or broken file leaves an empty collection and
            // not the previous one.
            _appSettings = new NameValueCollection();

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(fullPath);

                foreach (XmlNode xmlNode in xmlDoc.SelectNodes("/configuration/appSettings/add[@key and @value]"))
                {
                    // An add element without key or value is passed over; duplicate keys are
                    // merged into one comma-joined value by NameValueCollection.
                    _appSettings.Add(xmlNode.Attributes["key"].Value, xmlNode.Attributes["value"].Value);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Check if the application is running as a web application
        /// </summary>
        public static bool IsRunningAsWebApplication
        {
            get
            {
                return HttpContext.Current != null;
            }
        }

        /// <summary>
        /// A way of handling registry entries in a way that is localized in terms of name and path
        /// </summary>
        public sealed class ConfigurationSection : IDisposable
        {
            /// <summary>
            /// Guards only ReloadCache; the getters read the caches without taking the lock.
            /// </summary>
            private readonly object _syncObject = new object();
            private bool mIsDirty = false;
            private bool mIsReadOnly = false;
            private Hashtable mModifiedRows = null;
            private Hashtable mCachedData = null;
            private string mMyPath = string.Empty;
            private RegistryKey mBaseKey;
            private RegistryKey mMyKey = null;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="pLocalMachinePath">a subpath of HKEY_LOCAL_MACHINE</param>
            /// <param name="pIsReadOnly"></param>
            /// <param name="pMonitorKey"></param>
            public ConfigurationSection(string pLocalMachinePath, bool pIsReadOnly, bool pMonitorKey)
            {
                Initialize(pLocalMachinePath, pIsReadOnly, pMonitorKey);
            }

            private void Initialize(string pPath, bool pIsReadonly, bool pMonitorKey)
            {
                mMyPath = pPath;
                mIsReadOnly = pIsReadonly;
                // The two branches open the same key; only the monitored path fills mCachedData,
                // otherwise every read goes straight to the registry.
                if (pMonitorKey== true)
                {
                    this.mBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    // A missing key gives null, and every getter then returns its default.
                    this.mMyKey = this.mBaseKey.OpenSubKey(pPath, !pIsReadonly);
                    ReloadCache();
                }else{
                    this.mBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    this.mMyKey = this.mBaseKey.OpenSubKey(this.mMyPath, !mIsReadOnly);
                }
            }

            private void ReloadCache()
            {
                bool isLockTaken = false;

                try
                {
                    System.Threading.Monitor.Enter(_syncObject, ref isLockTaken);
                    try
                    {
                        if (mBaseKey == null)
                        {
                            mBaseKey =RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                        }

                        if (mMyKey == null)
                        {
                            mMyKey = mBaseKey.OpenSubKey(mMyPath, !mIsReadOnly);
                        }

                        if (mMyKey != null)
                        {
                            string[] valueNames = mMyKey.GetValueNames();
                            // Case-insensitive, so lookups match registry value names, which are
                            // case-insensitive too.
                            mCachedData = new Hashtable(valueNames.Length, new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer());
                            foreach (string valueName in mMyKey.GetValueNames())
                            {
                                mCachedData.Add(valueName, mMyKey.GetValue(valueName));
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    if (isLockTaken)
                    {
                        System.Threading.Monitor.Exit(_syncObject);
                    }
                }
            }
            /// <summary>
            /// reads raw value from regestry
            /// </summary>
            /// <param name="pValueName">to be found under the regestry key</param>
            /// <returns>the RAW object</returns>
            public object GetObject(string pValueName)
            {

                // mIsDirty is never set in this class, so the pending-change table (mModifiedRows,
                // which stays null) is never consulted.
                if (mIsDirty && mModifiedRows.ContainsKey(pValueName))
                {
                    return mModifiedRows[pValueName];
                }

                if (mCachedData != null)
                {
                    // From the cache a missing name gives null, the same result as the registry
                    // lookup below.
                    return mCachedData[pValueName];
                }else if (mMyKey != null) {
                    return mMyKey.GetValue(pValueName);
                }

                return null;
            }

            /// <summary>
            /// Get value
            /// </summary>
            /// <param name="pValueName">Variablename</param>
            /// <param name="pDefaultObject">If the value cannot be found, this value will returned instead</param>
            /// <returns>object</returns>
            public object GetObject(string pValueName, object pDefaultObject)
            {
                if (mIsDirty)
                {
                    if (mModifiedRows.ContainsKey(pValueName))
                    {
                        return mModifiedRows[pValueName];
                    }
                }

                if (mCachedData != null)
                {
                    if (mCachedData.ContainsKey(pValueName))
                    {
                        return mCachedData[pValueName];
                    }
                    return pDefaultObject;
                }
                else if(mMyKey != null)  {
                    return mMyKey.GetValue(pValueName, pDefaultObject);
                }
                return pDefaultObject;
            }

            /// <summary>
            /// Get an Int32
            /// </summary>
            /// <param name="pValueName">Variablename</param>
            /// <returns>Variablename</returns>
            public int GetInt32(string pValueName)
            {
                // With no default: a missing value converts from null to 0.
                return Convert.ToInt32(GetObject(pValueName));
            }

            /// <summary>
            /// Get an Int32
            /// </summary>
            /// <param name="pValueName">Variablename</param>
            /// <param name="pDefaultValue">Default value</param>
            /// <returns>Int32</returns>
            public int GetInt32(string pValueName, int pDefaultValue)
            {
                try
                {
                    // Both a missing value and an unconvertible one, such as non-numeric text, end
                    // up as pDefaultValue.
                    return Convert.ToInt32(GetObject(pValueName, pDefaultValue));
                }
                catch
                {
                    return pDefaultValue;
                }
            }


            /// <summary>
            /// Get a boolean
            /// </summary>
            /// <param name="pValueName">Variablename</param>
            /// <param name="pDefaultValue">Default value</param>
            /// <returns>Boolean</returns>
            public bool GetBoolean(string pValueName, bool pDefaultValue)
            {
                try
                {
                    // -1 marks "no number here". Such values go through Convert.ToBoolean, so the
                    // string "true" works; a stored -1 does too, because it is nonzero.
                    if (GetInt32(pValueName, -1) == -1)
                    {
                        return Convert.ToBoolean(GetObject(pValueName, pDefaultValue));
                    }
                    // Numeric values follow the rule 0 means false and anything else means true;
                    // for example a DWORD of 2 gives true.
                    return (GetInt32(pValueName) == 0) ? false : true;
                }
                catch
                {
                    return pDefaultValue;
                }
            }
            #region IDisposable Members

            /// <summary>
            /// Clean up
            /// </summary>
            public void Dispose()
            {
                // Each key is closed once and set to null, so calling Dispose again does nothing.
                if(mMyKey != null) {
                    mMyKey.Close();
                    mMyKey = null;
                }
                if(mBaseKey != null) {
                    mBaseKey.Close();
                    mBaseKey = null;
                }
            }
            #endregion
        }
    }
}
