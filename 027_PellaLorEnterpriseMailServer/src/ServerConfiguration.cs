/*
 * Gathers details about the Exchange server once, in a static constructor, and serves them through
 * read-only static properties. When the configured version is Exchange 2007, the values come from
 * a late-bound COM call, plus a registry lookup for the install path. Otherwise they come from a
 * CDOEXM server object opened by the configured server name, which also supplies the server type,
 * storage groups and numeric version. Both paths read an optional fixed mailbox domain from a
 * configuration section and trim it. The values are never refreshed after first use, and
 * GetExceptionDetails packs them into a collection for diagnostics.
 */
namespace PellaLor.Enterprise.MailServer
{
    using CDO;
    using Microsoft.Win32;
    using static PellaLor.Enterprise.Configuration;
    using PellaLor.Enterprise.Tools;
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Diagnostics;

    /// <summary>
    /// The debugger steps over this class's code rather than into it.
    /// </summary>
    [DebuggerStepThrough]
    internal class ServerConfiguration
    {
        private static string _directoryServer;
        private static string _exchangeVersion;
        /// <summary>
        /// The field initializer runs before the static constructor body, so this is the starting
        /// value if no configuration value is assigned.
        /// </summary>
        private static string _fixedMailboxDomain = "";
        private static string _installPath;
        private static string _serverName;
        /// <summary>
        /// Only assigned on the non-2007 path, so on Exchange 2007 it keeps the enum's default
        /// value.
        /// </summary>
        private static CDOEXMServerType _serverType;
        /// <summary>
        /// Stays 0 on the Exchange 2007 path, because only the CDOEXM path parses it.
        /// </summary>
        private static int _version;
        // Fields
        private static string _adsPath;
        private static string _distinguishedName;
        /// <summary>
        /// Stays null on the Exchange 2007 path, because the COM call does not return storage
        /// groups.
        /// </summary>
        private static string[] _storageGroups;

        [DebuggerHidden]
        static ServerConfiguration()
        {
            COMWrapper wrapper;
            object[] arguments;
            ConfigurationSection section;
            RegistryKey key;
            ExchangeServerClass exchangeServer;
            ArrayList list;
            ConfigurationSection section2;
            if (PellaLor.Enterprise.Configuration.ExchangeVersion == ExchangeServerVersion.Exchange2007)
            {
                wrapper = new COMWrapper("PellaLor.ExchangeServer2007");
                try
                {
                    arguments = new object[5];
                    bool[] byRefArguments = new bool[5];
                    byRefArguments[0] = true;
                    byRefArguments[1] = true;
                    byRefArguments[2] = true;
                    byRefArguments[3] = true;
                    byRefArguments[4] = true;
                    // Each of the five arguments is flagged as by-reference, so the wrapper writes
                    // results back into arguments. The fields are filled only when the call returns
                    // true and stay null otherwise.
                    if (Convert.ToBoolean(wrapper.callMethod("GetExchangeServer", ref arguments, byRefArguments)))
                    {
                        _directoryServer = Convert.ToString(arguments[0]);
                        _exchangeVersion = Convert.ToString(arguments[1]);
                        _serverName = Convert.ToString(arguments[2]);
                        _adsPath = Convert.ToString(arguments[3]);
                        _distinguishedName = Convert.ToString(arguments[4]);
                    }
                }
                finally
                {
                    if (wrapper != null)
                    {
                        ((IDisposable)wrapper).Dispose();
                    }
                }
                section = PellaLor.Enterprise.Configuration.GetSection(@"Software\PellaLor\Enterprise\Modules\MSExchange", true, false);
                try
                {
                    // The default of empty string keeps the later Trim call from working on a null
                    // when the setting is absent.
                    _fixedMailboxDomain = section.GetString("FixedMailboxDomain", "");
                    if (section.GetString("FixedMailboxDomain", "") != "")
                    {
                        _fixedMailboxDomain = section.GetString("FixedMailboxDomain", "");
                    }
                }
                finally
                {
                    if (section != null)
                    {
                        ((IDisposable)section).Dispose();
                    }
                }
                _fixedMailboxDomain = _fixedMailboxDomain.Trim();
                // Opened read-only. If the key is missing, _installPath stays null.
                key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Exchange\Setup", false);
                if (key != null)
                {
                    _installPath = Convert.ToString(key.GetValue("Services", ""));
                    key.Close();
                    key = null;
                }
            }
            else
            {
                exchangeServer = new ExchangeServerClass();
                // Opened read-only with adFailIfNotExists, so an unknown server name makes the
                // open fail instead of creating a record.
                exchangeServer.DataSource.Open(PellaLor.Enterprise.Configuration.ExchangeServerName, null, ADODB.ConnectModeEnum.adModeRead, ADODB.RecordCreateOptionsEnum.adFailIfNotExists, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
                _directoryServer = exchangeServer.DirectoryServer;
                _exchangeVersion = exchangeServer.ExchangeVersion;
                _serverName = exchangeServer.Name;
                _serverType = exchangeServer.ServerType;
                // Copies the COM array into an ArrayList so it can become a typed string array.
                // ToArray throws InvalidCastException if any element is not a string.
                list = new ArrayList(exchangeServer.StorageGroups as Array);
                _storageGroups = list.ToArray(typeof(string)) as string[];
                _adsPath = exchangeServer.Fields["ADsPath"].Value.ToString();
                _distinguishedName = exchangeServer.Fields["distinguishedName"].Value.ToString();
                _installPath = exchangeServer.Fields["msExchInstallPath"].Value.ToString();
                // Takes the second space-separated token of the version text and removes its dots.
                // For example, "Version 6.5 (Build 7638.2)" gives "6.5", then "65", then 65. Fewer
                // than two tokens throws IndexOutOfRangeException, and a non-numeric token throws
                // FormatException.
                _version = int.Parse(_exchangeVersion.Split(new char[] { ' ' })[1].Replace(".", ""));
                section2 = PellaLor.Enterprise.Configuration.GetSection(@"Software\PellaLor\Enterprise\Modules\MSExchange", true, false);
                try
                {
                    _fixedMailboxDomain = section2.GetString("FixedMailboxDomain", "");
                    if (section2.GetString("FixedMailboxDomain", "") != "")
                    {
                        _fixedMailboxDomain = section2.GetString("FixedMailboxDomain", "");
                    }
                }
                finally
                {
                    if (section2 != null)
                    {
                        ((IDisposable)section2).Dispose();
                    }
                }
                _fixedMailboxDomain = _fixedMailboxDomain.Trim();
            }
        }

        public static string DirectoryServer
        {
            get
            {
                return _directoryServer;
            }
        }

        public static string FullVersion
        {
            get
            {
                return _exchangeVersion;
            }
        }

        public static string FixedMailboxDomain
        {
            get
            {
                return _fixedMailboxDomain;
            }
        }


        public static NameValueCollection GetExceptionDetails
        {
            get
            {
                // Builds a new collection on each call, so callers can change it freely. Unset
                // fields are added as null values.
                NameValueCollection collection = new NameValueCollection();
                collection.Add("DirectoryServer", _directoryServer);
                collection.Add("FullVersion", _exchangeVersion);
                collection.Add("Version", _version.ToString());
                collection.Add("MachineName", _serverName);
                // Computed the same way as IsBackendServer.
                collection.Add("IsBackendServer", (_serverType == CDOEXMServerType.cdoBackEnd).ToString());
                collection.Add("DistinguishedName", _distinguishedName);
                collection.Add("InstallPath", _installPath);
                return collection;
            }
        }

        public static string InstallPath
        {
            get
            {
                return _installPath;
            }
        }

        public static bool IsBackendServer
        {
            get
            {
                // Only meaningful on the non-2007 path, where _serverType is assigned.
                return (_serverType == CDOEXMServerType.cdoBackEnd);
            }
        }

        public static string MachineName
        {
            get
            {
                return _serverName;
            }
        }

        public static string[] StorageGroups
        {
            get
            {
                // Returns the shared cached array rather than a copy, so any change to its
                // elements is seen by every caller. On Exchange 2007 it returns null.
                return _storageGroups;
            }
        }

        public static int Version
        {
            get
            {
                // Returns 0 on Exchange 2007.
                return _version;
            }
        }

        public static string DistinguishedName
        {
            get
            {
                return _distinguishedName;
            }
        }
    }
}
