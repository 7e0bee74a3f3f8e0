/*
 * Gathers the Exchange component's settings behind static properties that read from three stores:
 * the shared installation data (Configuration.InstallationData), the configuration file named by
 * the ConfigurationFile app setting under Configuration.ConfigurationPath, and the local machine
 * registry. Several flags are read once and cached in static fields, with TriState.Undetermined,
 * Int32.MinValue or null as the not-yet-read marker, so later changes to the store are not seen by
 * this process. Other properties read the store on every call, and their setters commit each
 * change at once. The greylisting flag is not stored anywhere; it is the presence of a named
 * engine mutex held by this process. All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PellaLor.Exchange
{
    using System.IO;
    using Microsoft.Win32;
    using PellaLor.Common;
    using PellaLor.Common.Data;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.IO;
    using PellaLor.Enterprise.UserDirectory;

	/// <summary>
	/// Implements centralized configuration settings for EMS.
	/// </summary>
	public static class ExchangeConfiguration
	{
        /// <summary>
        /// Caches for values read only once. Nothing resets them except the LoginType setter, so a
        /// cached value lasts for the life of the process.
        /// </summary>
        private static TriState _onlyScanExternalEmails = TriState.Undetermined;
        private static TriState _addIsInternalEmailHeader = TriState.Undetermined;
        private static TriState _scanForEmails = TriState.Undetermined;
        private static int _scanForEmailsSeachDepth = Int32.MinValue;
        private static int _scanForEmailsTimeSlot = Int32.MinValue;
        private static TriState _addSCLHeaders = TriState.Undetermined;
        private static TriState _addJunkEmailMoveStamp = TriState.Undetermined;
        private static TriState _performExtendedFilteringOfForwardToExternalContacts = TriState.Undetermined;
        /// <summary>
        /// Undefined marks LoginType as not yet resolved from the configuration file.
        /// </summary>
        private static EnterpriseLoginTypeEnum _loginType = EnterpriseLoginTypeEnum.Undefined;
        private static string _eventSinkWorkPath = null;
        private static string _publicFolderWebsiteRootPath = null;

        #region exchange EWS

        /// <summary>
        /// Gets if reponses from Exch EWS should be gzip or deflate
        /// </summary>
        internal static bool EwsUseHttpCompression
        {
            get
            {
                // Read on every call, not cached; defaults to true when the key is absent.
                return Configuration.InstallationData.GetBoolean("EwsUseHttpCompression", true);
            }
        }
        
        #endregion

		/// <summary>
		/// The App.Config value for determining whether the transport registration provider has been set and to which assembly.
		/// </summary>
		public static string TransportRegistrationProviderAssembly
		{
			get
			{
				// Returns the raw app setting string with no default applied, so callers must
				// handle an absent key themselves.
				return Configuration.AppSettings["TransportRegistrationProvider"];
			}
		}

        #region UserDirectory

        /// <summary>
        /// Gets or sets the login type.
        /// </summary>
        /// <value>The login type.</value>
        public static EnterpriseLoginTypeEnum LoginType
        {
            get
            {
                // Resolution order: the byte LoginType from the first UserDirectory section, then
                // LoginWithUserName if that section is missing. If the configuration file itself
                // is missing, nothing is assigned, so Undefined is returned and the file is
                // checked again on the next read.
                if (_loginType == EnterpriseLoginTypeEnum.Undefined)
                {
                    string configurationFileName = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
                    if (FileHelper.FileExists(configurationFileName))
                    {
                        using (ConfigurationFileManager configurationFileManager = new ConfigurationFileManager(configurationFileName))
                        {
                            ConfigurationFileManager.ConfigurationFileSection configurationFileSection;
                            if (configurationFileManager.TryGetFirstSection("UserDirectory", out configurationFileSection))
                            {
                                // The key is stored as a byte and cast to the enum; an absent key
                                // falls back to the byte value of LoginWithUserName.
                                _loginType = (EnterpriseLoginTypeEnum)configurationFileSection.GetByte("LoginType", (byte)EnterpriseLoginTypeEnum.LoginWithUserName);
                            }
                            else
                            {
                                _loginType = EnterpriseLoginTypeEnum.LoginWithUserName;
                            }
                        }
                    }
                }

                return _loginType;
            }
            set
            {
                // The cache is updated before the file write, so if the write throws, the getter
                // still returns the new value for the rest of the process.
                _loginType = value;

                string configurationFileName = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
                using (ConfigurationFileManager configurationFileManager = new ConfigurationFileManager(configurationFileName))
                {
                    // Requires the file to hold at least one UserDirectory section. Only the first
                    // one is written, which matches the getter's TryGetFirstSection.
                    ConfigurationFileManager.ConfigurationFileSection configurationFileSection = configurationFileManager.GetSection("UserDirectory")[0];
                    configurationFileSection.SetValue("LoginType", (byte)_loginType);
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns OWA toolbar installed version
        /// </summary>
        public static long OWAToolbarVersion
        {
            get
            {
                long retval = 0;
                // The key is opened read-only; a missing key yields null and the property returns
                // 0.
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey(WhitelabelConfiguration.RegistryRootPath + @"Toolbars\OWA", false);
                if (regkey != null)
                {
                    // The as-cast turns a missing or non-string value into null or empty, which
                    // leaves retval at 0. Only non-empty text is passed to
                    // ConvertVersionNumberToLong.
                    string rr = regkey.GetValue("Version", string.Empty) as string;
                    if (!string.IsNullOrEmpty(rr)) { retval = Conversion.ConvertVersionNumberToLong(rr); }
                    regkey.Close();
                    regkey = null;
                }
                return retval;
            }
        }

        #region Exchange management shell

        /// <summary>
        /// Gets or sets a value indicating whether to synchronize Exchange server version info.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if Exchange server version is being synchronized; otherwise, <c>false</c>.
        /// </value>
        public static bool SynchronizeExchangeServerVersionInfo
        {
            get
            {
                // Defaults to true and is not cached, so a value written by the setter is seen on
                // the next read.
                return Configuration.InstallationData.GetBoolean("SynchronizeExchangeServerVersionInfo", true);
            }
            set
            {
                Configuration.InstallationData.SetBoolean("SynchronizeExchangeServerVersionInfo", value);
                // Each setter in this class calls AcceptChanges right after its single SetBoolean
                // or SetInt32, so changes are committed one at a time rather than batched.
                Configuration.InstallationData.AcceptChanges();
            }
        }

        #endregion

        #region Event Sink

        public static bool PerformExtendedFilteringOfForwardToExternalContacts
        {
            get
            {
                // The first read wins: the stored boolean, defaulting to true, is cached as a
                // TriState. The property has no setter, so the cache is never refreshed.
                if (_performExtendedFilteringOfForwardToExternalContacts == TriState.Undetermined)
                {
                    _performExtendedFilteringOfForwardToExternalContacts = (Configuration.InstallationData.GetBoolean("PerformExtendedFilteringOfForwardToExternalContacts", true) ? TriState.True : TriState.False);
                }

                return (_performExtendedFilteringOfForwardToExternalContacts == TriState.True);
            }
        }




        private static PellaLor.Enterprise.Platform.EngineIPCMutex _eventSinkGreylistingMutex;

        /// <summary>
        /// Whether the event sinks ask the engine about greylisting: while set, the engine holds the named mutex
        /// (SFSEMIISSMTPGREYLISTING) that the sinks look for (EngineStateVerificator.IsGreylistingEnabled), as the
        /// enterprise greylisting filter does.
        /// </summary>
        public static bool EventSinkGreylistingCheckEnabled
        {
            get
            {
                // The flag lives only in this process's memory. Nothing is persisted, so after a
                // restart it reads false until it is set again.
                return _eventSinkGreylistingMutex != null;
            }
            set
            {
                // Locking on the type object makes check-and-create and check-and-dispose atomic,
                // so concurrent setters cannot create two mutexes or dispose one twice. Assigning
                // the value the property already has does nothing. The getter reads the field
                // without taking the lock.
                lock (typeof(ExchangeConfiguration))
                {
                    if (value && _eventSinkGreylistingMutex == null)
                    {
                        _eventSinkGreylistingMutex = new PellaLor.Enterprise.Platform.EngineIPCMutex("SFSEMIISSMTPGREYLISTING");
                    }
                    else if (!value && _eventSinkGreylistingMutex != null)
                    {
                        _eventSinkGreylistingMutex.Dispose();
                        // The field is cleared after disposal, so the getter reports false and a
                        // later true creates a new mutex.
                        _eventSinkGreylistingMutex = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to check if Event Sink service is running.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if checking Event Sink service running; otherwise, <c>false</c>.
        /// </value>
        public static bool EventSinkServiceRunningCheck
        {
            get
            {
                // Defaults to true, unlike EventSinkServiceRunning, which defaults to false. Both
                // are read fresh on each call.
                return Configuration.InstallationData.GetBoolean("EventSinkServiceRunningCheck", true);
            }
            set
            {
                Configuration.InstallationData.SetBoolean("EventSinkServiceRunningCheck", value);
                Configuration.InstallationData.AcceptChanges();
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether Event Sink service is running.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if Event Sink service is running; otherwise, <c>false</c>.
        /// </value>
        public static bool EventSinkServiceRunning
        {
            get
            {
                return Configuration.InstallationData.GetBoolean("EventSinkServiceRunning", false);
            }
            set
            {
                Configuration.InstallationData.SetBoolean("EventSinkServiceRunning", value);
                Configuration.InstallationData.AcceptChanges();
            }
        }

        /// <summary>
        /// Event sink log enabled
        /// </summary>
        internal static bool EventSinkLogEnabled
        {
            get
            {
                return Configuration.InstallationData.GetBoolean("EventSinkLogEnabled", false);
            }
            set
            {
                Configuration.InstallationData.SetBoolean("EventSinkLogEnabled", value);
                Configuration.InstallationData.AcceptChanges();
            }
        }

        internal static int EventSinkCancelProcessingValue
        {
            get
            {
                // Read fresh on each call, defaulting to 2 when the key is absent. The setter
                // stores any integer without a range check.
                return Configuration.InstallationData.GetInt32("EventSinkCancelProcessingValue", 2);
            }
            set
            {
                Configuration.InstallationData.SetInt32("EventSinkCancelProcessingValue", value);
                Configuration.InstallationData.AcceptChanges();
            }
        }

        /// <summary>
        /// Returns the Event Sink logging directory
        /// </summary>
        internal static string EventSinkLogPath
        {
            get
            {
                // The path is derived by walking up from the running assembly. Example: an
                // assembly at C:\P\C\L\x.dll gives emsLoaderPath C:\P\C\L, componentPath C:\P\C
                // and platformPath C:\P, so the result is C:\P\Logs\EventSink. Fewer than three
                // directory levels would make GetParent return null and the FullName access throw.
                string emsLoaderPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string componentPath = Directory.GetParent(emsLoaderPath).FullName;
                string platformPath = Directory.GetParent(componentPath).FullName;
                return Path.Combine(platformPath, @"Logs\EventSink");
            }
        }

        internal static string EventSinkWorkPath
        {
            get
            {
                if (_eventSinkWorkPath == null)
                {
                    // Built once from Configuration.WorkPath on first use; later changes to
                    // WorkPath are not reflected.
                    _eventSinkWorkPath = Path.Combine(Configuration.WorkPath, "EventSink");
                }
                return _eventSinkWorkPath;
            }
        }

        #endregion

        #region E-Mail Scanning

        /// <summary>
        /// Scan outbound E-Mails.
        /// </summary>
		public static bool ScanOutboundEmails
		{
			get
			{
				// Read fresh on each call, unlike the cached flags below; defaults to true.
				return Configuration.InstallationData.GetBoolean("ScanOutboundEmails",true);
			}
		}
		
		/// <summary>
		/// Scan internal E-Mails.
		/// </summary>
		public static bool ScanInternalEmails
		{
			get
			{
				return Configuration.InstallationData.GetBoolean("ScanInternalEmails",true);
			}
		}

		/// <summary>
		/// Gets a value indicating whether only external E-Mails should be scanned during Event Sink or Transport Sink processing.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if only external E-Mails should be scanned; otherwise, <c>false</c>.
		/// </value>
        internal static bool OnlyScanExternalEmails
        {
            get
            {
                if (_onlyScanExternalEmails == TriState.Undetermined)
                {
                    // Because the default is true, a missing key restricts scanning to external
                    // e-mails.
                    _onlyScanExternalEmails = (Configuration.InstallationData.GetBoolean("OnlyScanExternalEmails", true) ? TriState.True : TriState.False);
                }

                return (_onlyScanExternalEmails == TriState.True);
            }
        }

		/// <summary>
		/// Gets a value indicating whether the IsInternalEmail message header should be added to the message.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if the IsInternalEmail message header should be added; otherwise, <c>false</c>.
		/// </value>
        internal static bool AddIsInternalEmailHeader
        {
            get
            {
                if (_addIsInternalEmailHeader == TriState.Undetermined)
                {
                    _addIsInternalEmailHeader = (Configuration.InstallationData.GetBoolean("AddIsInternalEmailHeader", true) ? TriState.True : TriState.False);
                }

                return (_addIsInternalEmailHeader == TriState.True);
            }
        }
		
		/// <summary>
		/// Scans for emails matching pending emails
		/// </summary>
        internal static bool SearchForEmails
        {
            get
            {
                // Bug 9416: Issue: 'ScanForEmails' occurs no continuity
                if (_scanForEmails == TriState.Undetermined)
                {
                    // Cached on first read like the other TriState flags, defaulting to true. The
                    // property name differs from the stored key ScanForEmails, and the key is what
                    // the store is searched by.
                    _scanForEmails = Configuration.InstallationData.GetBoolean("ScanForEmails", true) ? TriState.True : TriState.False;
                }

                return _scanForEmails == TriState.True;
            }
        }

        internal static int ScanForEmailsSearchDepth
        {
            get
            {
                // Int32.MinValue is the not-read marker, so a stored value of exactly
                // Int32.MinValue would be fetched from the store again on every call instead of
                // being cached.
                if (_scanForEmailsSeachDepth == Int32.MinValue)
                {
                    _scanForEmailsSeachDepth = Configuration.InstallationData.GetInt32("ScanForEmailsSearchDepth", 10);
                }
                
                return _scanForEmailsSeachDepth;
            }
        }

        internal static int ScanForEmailsTimeSlot
        {
            get
            {
                if (_scanForEmailsTimeSlot == Int32.MinValue)
                {
                    // Defaults to -5 when the key is absent. The value is cached as stored, sign
                    // included, under the same Int32.MinValue marker as the search depth.
                    _scanForEmailsTimeSlot = Configuration.InstallationData.GetInt32("ScanForEmailsTimeSlot", -5);
                }
                
                return _scanForEmailsTimeSlot;
            }
        }


        /// <summary>
		/// Gets the value indicating whether to add SCL header to e-mail.
		/// </summary>
		/// <value>
		///   <c>true</c> if SCL header should be added; otherwise, <c>false</c>.
		/// </value>
        internal static bool AddSCLHeader
        {
            get
            {
                if (_addSCLHeaders == TriState.Undetermined)
                {
                    // The store is searched by the key AddSCLHeader, not by the plural field name;
                    // the default is true.
                    _addSCLHeaders = (Configuration.InstallationData.GetBoolean("AddSCLHeader", true) ? TriState.True : TriState.False);
                }

                return (_addSCLHeaders == TriState.True);
            }
        }

        /// <summary>
        /// Gets the value indicating whether to add JunkEmailMoveStamp to e-mail.
        /// </summary>
        /// <value>
        ///   <c>true</c> if JunkEmailMoveStamp should be added; otherwise, <c>false</c>.
        /// </value>
        internal static bool AddJunkEmailMoveStamp
        {
            get
            {
                if (_addJunkEmailMoveStamp == TriState.Undetermined)
                {
                    // Cached on first read, defaulting to true, so a missing key adds the stamp.
                    _addJunkEmailMoveStamp = (Configuration.InstallationData.GetBoolean("AddJunkEmailMoveStamp", true) ? TriState.True : TriState.False);
                }

                return (_addJunkEmailMoveStamp == TriState.True);
            }
        }

        #endregion

        #region Public folder

        /// <summary>
        /// Returns the public folder root path.
        /// </summary>
        internal static string PublicFolderWebsiteRootPath
        {
            get
            {
                // The default URL is assigned before reading, so it is cached if the file, the
                // Exchange/Servers/PublicFolder section or its Url key is missing. Only the first
                // section's Url is used. If that Url is stored as an empty string, the cache stays
                // empty and every later call reads the file again.
                if (string.IsNullOrEmpty(_publicFolderWebsiteRootPath))
                {
                    _publicFolderWebsiteRootPath = "http://localhost/public";
                    string configurationFileName = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
                    if (FileHelper.FileExists(configurationFileName))
                    {
                        using (ConfigurationFileManager configurationFileManager = new ConfigurationFileManager(configurationFileName))
                        {
                            if (configurationFileManager.SectionExist("Exchange/Servers/PublicFolder"))
                            {
                                List<ConfigurationFileManager.ConfigurationFileSection> pf = configurationFileManager.GetSection("Exchange/Servers/PublicFolder");
                                if (pf.Count > 0)
                                {
                                    _publicFolderWebsiteRootPath = pf[0].GetString("Url", _publicFolderWebsiteRootPath);
                                }
                            }
                        }
                    }
                }
                return _publicFolderWebsiteRootPath;
            }
        }

        #endregion

        #region ews backup website

        /// <summary>
        /// gets the name of the exchange ews backup website
        /// </summary>
        internal static string EwsBackupWebsiteName
        {
            get
            {
                // Example: a PartnerShortName of ABC gives ABC_EWS.
                return WhitelabelConfiguration.PartnerShortName + "_EWS";
            }
        }

        /// <summary>
        /// Gets the binding of the exchange ews backup website
        /// </summary>
        internal static void GetExchangeEwsBackupWebsiteBinding(out string websiteName, out string protocol, out string networkAddress, out int httpPort, out int httpsPort)
        {
            websiteName = ExchangeConfiguration.EwsBackupWebsiteName;

            protocol = "https";
            networkAddress = "127.0.0.1";
            httpPort = 5003;
            httpsPort = 5004;
            string configurationFileName = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
            if (FileHelper.FileExists(configurationFileName))
            {
                using (ConfigurationFileManager configurationFileManager = new ConfigurationFileManager(configurationFileName))
                {
                    if (configurationFileManager.SectionExist("Exchange/EwsBackupWebsite"))
                    {
                        List<ConfigurationFileManager.ConfigurationFileSection> ewsbw = configurationFileManager.GetSection("Exchange/EwsBackupWebsite");
                        if (ewsbw.Count > 0)
                        {
                            // Each key is overridden independently, and only from the first
                            // section. A section holding just HttpsPort 6004 yields the defaults
                            // for everything else, with httpsPort 6004.
                            websiteName = ewsbw[0].GetString("WebsiteName", websiteName);
                            protocol = ewsbw[0].GetString("Protocol", protocol);
                            networkAddress = ewsbw[0].GetString("NetworkAddress", networkAddress);
                            httpPort = ewsbw[0].GetInt32("HttpPort", httpPort);
                            httpsPort = ewsbw[0].GetInt32("HttpsPort", httpsPort);
                        }
                    }
                }
            }
        }



        internal static void SetExchangeEwsBackupWebsiteBinding(string websiteName, string protocol, string networkAddress, int httpPort, int httpsPort)
        {
            // Writes nothing when the configuration file is missing or has no
            // Exchange/EwsBackupWebsite section, and reports neither case to the caller.
            string configurationFileName = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
            if (FileHelper.FileExists(configurationFileName))
            {
                using (ConfigurationFileManager configurationFileManager = new ConfigurationFileManager(configurationFileName))
                {
                    // Only the first matching section is updated, mirroring the getter, so the
                    // values written here are the ones GetExchangeEwsBackupWebsiteBinding reads
                    // back.
                    List<ConfigurationFileManager.ConfigurationFileSection> ewsbw = configurationFileManager.GetSection("Exchange/EwsBackupWebsite");
                    if (ewsbw.Count > 0)
                    {
                        ewsbw[0].SetValue("WebsiteName", websiteName);
                        ewsbw[0].SetValue("Protocol", protocol);
                        ewsbw[0].SetValue("NetworkAddress", networkAddress);
                        // Ports are written as integers to match the getter's GetInt32 reads.
                        ewsbw[0].SetValue("HttpPort", httpPort);
                        ewsbw[0].SetValue("HttpsPort", httpsPort);
                    }
                }
            }
        }

        #endregion
    }
}
