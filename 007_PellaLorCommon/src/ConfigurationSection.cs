/*
 * Loads process-wide settings once, in the static constructor of Configuration, from the
 * "Installation" subkey under WhitelabelConfiguration.RegistryRootPath in HKEY_LOCAL_MACHINE, and
 * keeps them in static fields. The nested ConfigurationSection wraps one registry key. It looks a
 * value up first in pending modified rows, then in an optional case-insensitive cache filled from
 * the key, then in the live key. Typed getters convert the result and fall back to a default. The
 * static constructor also records socket IPv4/IPv6 support and sets the antivirus availability
 * flag from the OS version numbers.
 */
using System;
using System.Collections;
using System.Security.Authentication;

using Microsoft.Win32;

using PellaLor.Common.IO;
using PellaLor.Common.Mail;
using PellaLor.Common.Windows;
using PellaLor.Common.Platform;
using PellaLor.Common.Collections;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Serialization;

namespace PellaLor.Common
{
    public static class Configuration
    {
        /// <summary>
        /// The installation key, read once in the static constructor. It is created with
        /// pMonitorKey false, so it never gets a cache and every lookup reads the live key.
        /// </summary>
        private static readonly ConfigurationSection _installationData;

        private static TriState _fakeOutTheUserToThinkWeDontUseAnyMemory    = TriState.Unknown;

        private static string _logPath                      = null;
        private static string _installationPath             = null;
        private static string _applicationRootPath          = null;
        private static string _assemblyPath                 = null;
        private static string _workPath                     = null;
        private static string _downloadPath                 = null;

        private static bool _shutdownFlag                   = false;

        private static System.Collections.Specialized.NameValueCollection _appSettings = null;

        private static readonly string _webResourcesPath                   = null;
        private static string _physicalResourcesPath                = null;
        private static string _physicalEmailTemplateResourcesPath   = null;

        private static bool _licenseSystemBlockInstallation         = false;

        private static bool _databaseConversionRunning              = false;

        public static readonly SslProtocols SslProtocolsSupported;
        private static IO.Compression.CompressionTypeEnum _ipcTcpCompressionType;

        private static readonly bool _supportsIPv4;
        private static readonly bool _supportsIPv6;

        public static readonly bool Supports_SIO_LOOPBACK_FAST_PATH             = false;

        private static readonly bool _antivirusEngineAvailable               = false;

        /// <summary>
        /// Runs once, before Configuration is first used. Every step sits in one try whose empty
        /// catch swallows any failure, so fields not yet assigned keep their initializers or
        /// defaults. For example, if the first statement throws, SslProtocolsSupported stays 0 and
        /// _antivirusEngineAvailable stays false. A missing key does not throw: OpenSubKey returns
        /// null, and every getter with a default then yields that default.
        /// </summary>
        static Configuration()
        {
            try
            {
                // The registry key is only read here, so it is opened read-only.
                _installationData = new ConfigurationSection(WhitelabelConfiguration.RegistryRootPath + "Installation", true, false);

                // Builds a site-relative path ending in a slash, e.g. "/Resources/SFSMTP/" + "42"
                // + "/" when the partner ID is "42".
                _webResourcesPath = "/Resources/SFSMTP/" + WhitelabelConfiguration.PartnerID + "/";

                _supportsIPv4 = System.Net.Sockets.Socket.SupportsIPv4;
                // IPv4 support is read from SupportsIPv4 but IPv6 support from OSSupportsIPv6, the
                // operating system's own capability.
                _supportsIPv6 = System.Net.Sockets.Socket.OSSupportsIPv6;

                // The registry value is taken as the flag bits of SslProtocols. When it is absent,
                // TLS 1.0, 1.1 and 1.2 are combined as the default.
                SslProtocolsSupported = (SslProtocols)_installationData.GetInt32("SslProtocolsSupported", (int)(SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12));
                Supports_SIO_LOOPBACK_FAST_PATH = _installationData.GetBoolean("Supports_SIO_LOOPBACK_FAST_PATH", false);
                // The int is cut to its low byte before the enum cast, so a stored 262 (0x106)
                // gives 6, the same as the default.
                _ipcTcpCompressionType = (IO.Compression.CompressionTypeEnum)(byte)_installationData.GetInt32("IpcTcpCompressionType", 6);

                // Set to true first, so it stays true when GetOSVersionInfo fails and in the
                // major-version-5 cases not handled below, such as minor version 2.
                _antivirusEngineAvailable = true;

                OSInfoEx.OSVERSIONINFOEX versionInfo;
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
                        // Major 5, minor 1 also needs a service pack major number of at least 3: 2
                        // gives false, 3 gives true.
                        if (versionInfo.dwMinorVersion == 1)
                        {
                            _antivirusEngineAvailable = (versionInfo.wServicePackMajor >= 3);
                        }
                    }
                    else
                    {
                        // Any major version below 5 gives false.
                        _antivirusEngineAvailable = false;
                    }
                }
            }
            catch
            {
            }
        }

        #region Configuration-data-class

        /// <summary>
        /// Wraps one HKEY_LOCAL_MACHINE subkey whose handle it owns and closes in Dispose. A cache,
        /// if one was built, is kept after Dispose, so values already cached stay readable.
        /// </summary>
        public sealed class ConfigurationSection : System.IDisposable
        {
            private readonly object _syncObject                 = new object();

            private string mMyPath                              = string.Empty;
            private bool mIsDirty                               = false;
            private bool mIsReadOnly                            = false;
            /// <summary>
            /// Looked up before the cache, but only while mIsDirty is true. It must be non-null
            /// whenever mIsDirty is set, or GetObject throws.
            /// </summary>
            private Hashtable mModifiedRows                     = null;
            /// <summary>
            /// A case-insensitive copy of every value, built only by ReloadCache. When it is null,
            /// lookups go to the live key.
            /// </summary>
            private Hashtable mCachedData                       = null;
            private Microsoft.Win32.RegistryKey mMyKey          = null;

            public ConfigurationSection(string pLocalMachinePath, bool pIsReadOnly, bool pMonitorKey)
            {
                Initialize(pLocalMachinePath, pIsReadOnly, pMonitorKey);
            }

            /// <summary>
            /// Both branches open the key writable unless read-only is asked for; OpenSubKey gives
            /// null for a missing key. Only the pMonitorKey branch fills the cache, so such a
            /// section serves the values as they were at construction.
            /// </summary>
            private void Initialize(string pPath, bool pIsReadonly, bool pMonitorKey)
            {
                mMyPath = pPath;
                mIsReadOnly = pIsReadonly;

                if (pMonitorKey)
                {
                    mMyKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(pPath, !pIsReadonly);

                    ReloadCache();
                }
                else
                {
                    mMyKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(mMyPath, !mIsReadOnly);
                }
            }

            /// <summary>
            /// Under _syncObject, opens the key read-only if no handle is held, then replaces
            /// mCachedData with a new table of all values. Exceptions are swallowed. A failure
            /// while filling leaves the new table with only the values added so far; with no key at
            /// all, the old cache stays.
            /// </summary>
            private void ReloadCache()
            {
                lock (_syncObject)
                {
                    try
                    {
                        if (mMyKey == null)
                        {
                            mMyKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(mMyPath);
                        }

                        if (mMyKey != null)
                        {
                            string[] valueNameArray = mMyKey.GetValueNames();
                            mCachedData = new Hashtable(valueNameArray.Length, new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer());

                            foreach (string valueName in mMyKey.GetValueNames())
                            {
                                mCachedData.Add(valueName, mMyKey.GetValue(valueName));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            /// <summary>
            /// Each source yields null for a missing name: the Hashtable indexer and
            /// RegistryKey.GetValue both return null, and a null cache with no key returns null
            /// too. With a cache, a name missing from it is not looked for in the live key.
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
            /// Same order as the one-argument overload, but a name missing from the cache returns
            /// the default without reading the live key.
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
                    else
                    {
                        return pDefaultObject;
                    }
                }
                else
                {
                    if (mMyKey != null)
                    {
                        return mMyKey.GetValue(pValueName, pDefaultObject);
                    }
                    else
                    {
                        return pDefaultObject;
                    }
                }
            }

            public int GetInt32(string pValueName)
            {
                // Convert.ToInt32 turns null into 0, so a missing value reads as 0, while a
                // non-numeric string throws FormatException.
                return System.Convert.ToInt32(GetObject(pValueName));
            }

            /// <summary>
            /// Any conversion failure returns the default: a REG_SZ "abc" gives pDefaultValue,
            /// while "42" gives 42.
            /// </summary>
            public int GetInt32(string pValueName, int pDefaultValue)
            {
                try
                {
                    return System.Convert.ToInt32(GetObject(pValueName, pDefaultValue));
                }
                catch (Exception)
                {
                    return pDefaultValue;
                }
            }

            public bool GetBoolean(string pValueName, bool pDefaultValue)
            {
                try
                {
                    // The value is first probed as an integer, with -1 as a marker. DWORD 0 gives
                    // false and 1 gives true. "true" fails the integer conversion, so
                    // Convert.ToBoolean gives true, while "no" throws and yields the default. A
                    // missing value gives pDefaultValue. A stored -1 also takes this branch, and
                    // Convert.ToBoolean(-1) is true.
                    if (GetInt32(pValueName,-1) == -1)
                    {
                        return System.Convert.ToBoolean(GetObject(pValueName, pDefaultValue));
                    }
                    else
                    {
                        return (GetInt32(pValueName) == 0) ? false : true;   
                    }
                }
                catch (Exception)
                {
                    return pDefaultValue;
                }
            }
            
            /// <summary>
            /// A second call does nothing, since the handle is already null.
            /// </summary>
            public void Dispose()
            {
                if (mMyKey != null)
                {
                    mMyKey.Close();
                    mMyKey = null;
                }
            }
        }

        #endregion
    }
}
