/*
 * Keeps the security settings for each web service: name, enabled flag, security and access types
 * and allowed IP list, plus one shared encrypted secure word. The single instance behind Current
 * first discovers services by loading plugin assemblies through the nested WebServiceInspector.
 * The inspector adds a default settings entry per service to the static list and records each
 * service's type and described methods. LoadConfigurationSection then overlays what the
 * configuration file's WebServiceSecurity section holds and collects method descriptions for
 * enabled services. SaveConfigurationSection writes the whole list back, and the list and
 * descriptions live in static fields shared across the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Security;
using PellaLor.Common.Web.Resources.Text;

namespace PellaLor.Common.Web.Controls.WebServices {
    public class WebServiceSecurityConfigurationFacade {
        #region Constants

        private const string WS_NAME = "Name";

        private const string WS_SECURITY_TYPE = "SecurityType";

        private const string WS_IP_SECURITY = "IPSecurity";

        private const string WS_KEY_SECURITY = "KeySecurity";

        private const string WS_XML_PATH_SECURITY_SETTINGS = "WebServiceSecuritySettings";

        private const string WS_XML_PATH = "WebServiceSecurity";

        private const string WS_SECURE_WORD = "SecureWord";

        private const string WS_SECURE = "Secured";

        private const string WS_ENABLED = "Enabled";

        private const string WS_IP = "IP";

        private const string WS_SECURE_ACCESS_TYPE = "SecuredAccessType";

        private const string WS_TOKEN = "Token";

        private const string WS_PKI = "PKI";

        private const string WS_ALLOWED_IP_ADDRESSES = "AllowedIPAddresses";

        private const string WS_NONE = "None";

        private const char IP_ADDRESSES_SEPERATOR = ';';

        private const int WEB_SERVICES_COUNT = 3;

        /// <summary>
        /// Language ID used only to fetch the error text raised when the section is missing.
        /// </summary>
        private const int _languageID = 2057;

        #endregion

        #region private

        /// <summary>
        /// Static and created before any instance, so the inspector fills this same list during
        /// construction.
        /// </summary>
        private static WebServiceSecuritySettingsList _settingsList = new WebServiceSecuritySettingsList();

        private readonly WebServiceInspector _inspector;

        private static volatile WebServiceSecurityConfigurationFacade _instance;

        private static readonly object _instanceLock = new object();

        /// <summary>
        /// Stays false during the first load through Current, because the facade is loaded before
        /// any caller can set it; file entries for undiscovered services are then ignored.
        /// </summary>
        private bool _discoverAll = false;

        /// <summary>
        /// Null until a load finds at least one described method of an enabled service.
        /// </summary>
        private static Triplet<string, string, int>[] _methodsDescription = null;

        private WebServiceSecurityConfigurationFacade() {
            _inspector = new WebServiceInspector(Configuration.AssemblyPath, _settingsList);
        }

        #endregion

        #region define public properties

        /// <summary>
        /// The first access builds the inspector, which runs plugin discovery, and then loads the
        /// file. A lock ensures only one thread creates and loads the instance.
        /// </summary>
        public static WebServiceSecurityConfigurationFacade Current {
            get {
                if (_instance == null) {
                    lock (_instanceLock) {
                        if (_instance == null) {
                            WebServiceSecurityConfigurationFacade facade = new WebServiceSecurityConfigurationFacade();
                            facade.LoadConfigurationSection();
                            // Published only after loading completes, so with the volatile field a
                            // thread that skips the lock sees either null or a loaded facade.
                            _instance = facade;
                        }
                    }
                }

                return _instance;
            }
        }

        public bool DiscoverAll {
            get { return _discoverAll; }
            set {
                _discoverAll = value;
            }
        }

        public WebServiceSecuritySettingsList SettingsList {
            get {
                return _settingsList;
            }
            set {
                _settingsList = value;
            }
        }

        public Triplet<string, string, int>[] MethodsDescription {
            get { return _methodsDescription; }
        }

        public Dictionary<string, Type> WebserviceList {
            // Keys are service names lowercased by the inspector.
            get { return _inspector._webServiceList; }
        }
        #endregion

        /******************************************************************************
         * FUNCTION: LoadConfigurationSection                                         *
         ******************************************************************************/
        public void LoadConfigurationSection() {
            List<Triplet<string, string, int>> availableMethodsList = new List<Triplet<string, string, int>>();

            try {
                // The file name comes from the ConfigurationFile app setting, resolved against the
                // configuration directory.
                string filename = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);

                using (ConfigurationFileManager cfm = new ConfigurationFileManager(filename)) {

                    List<ConfigurationFileManager.ConfigurationFileSection> sections = cfm.GetSection(WS_XML_PATH);

                    if ((sections == null) || (sections.Count == 0)) {
                        // Raised inside the try, so it ends the load and is only logged by the
                        // catch below.
                        throw new ArgumentException(WebServiceSecurityConfigurationFacadeTextResource.GetText(_languageID, 6));
                    }

                    // Only the first WebServiceSecurity section is read; each
                    // WebServiceSecuritySettings child describes one service.
                    foreach (ConfigurationFileManager.ConfigurationFileSection section in sections[0].GetSection(WS_XML_PATH_SECURITY_SETTINGS)) {
                        string webServiceName = section.GetString(WS_NAME, null);
                        bool enabled = section.GetBoolean(WS_ENABLED, false);
                        // Missing values default to None; the stored integer is cast through byte
                        // to the enum.
                        WebServiceSecurityTypeEnum securityType = (WebServiceSecurityTypeEnum)(byte)section.GetInt32(WS_SECURITY_TYPE, (int)WebServiceSecurityTypeEnum.None);
                        WebServiceSecuredAccessType securedAccessType = (WebServiceSecuredAccessType)(byte)section.GetInt32(WS_SECURE_ACCESS_TYPE, (int)WebServiceSecuredAccessType.None);
                        string allowedIPaddresses = section.GetString(WS_ALLOWED_IP_ADDRESSES, null);

                        if (webServiceName != null) {
                            // The list's indexer matches only lowercase arguments against
                            // lowercased names, hence the conversion.
                            WebServiceSecuritySettings sec = _settingsList[webServiceName.ToLowerInvariant()];

                            if (sec == null && !_discoverAll) { //The webservice must exists in the list in the methodsDescription.xml
                                sec = null;
                            } else if (sec == null && _discoverAll) { // if the list was not filled by the methodsDescription.xml
                                // With DiscoverAll set, a service named only in the file gets a
                                // fresh entry appended to the shared list.
                                sec = new WebServiceSecuritySettings();
                                sec.Name = webServiceName;
                                _settingsList.Add(sec);
                            }

                            if (sec != null) {
                                // The file's casing of the name replaces the discovered one.
                                sec.Name = webServiceName;
                                sec.SecureAccessType = securedAccessType;
                                sec.SecurityType = securityType;
                                sec.ServiceEnabled = enabled;

                                if ((sec.SecurityType & WebServiceSecurityTypeEnum.IP) == WebServiceSecurityTypeEnum.IP) {
                                    // Replaced only when the IP flag is set; otherwise the entry
                                    // keeps its earlier list. Empty pieces are dropped, so "a;;b"
                                    // yields two addresses and a missing value yields none.
                                    sec.IpAddressList = new List<string>((allowedIPaddresses ?? string.Empty).Split(new char[] { IP_ADDRESSES_SEPERATOR }, StringSplitOptions.RemoveEmptyEntries));
                                }

                                // Collects every discovered method triplet whose service name
                                // matches ignoring case, and only for enabled services.
                                if (enabled && _inspector._webServiceNamesMethodsDescriptions != null) {
                                    foreach (Triplet<string, string, int> triplet in _inspector._webServiceNamesMethodsDescriptions) {
                                        if (Functions.StringCompareIgnoreCase(triplet.First, sec.Name)) {
                                            availableMethodsList.Add(triplet);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    {
                        string secureWord = sections[0].GetString(WS_SECURE_WORD, null);

                        // The word is stored encrypted and decrypted here. A missing word becomes
                        // empty because the SecureWord setter trims its value and cannot take
                        // null.
                        _settingsList.SecureWord = (secureWord == null) ? string.Empty : Cryptography.PublicKeyDecryptString(secureWord);

                        if (availableMethodsList.Count != 0) {
                            // With no matches, the previous descriptions stay in place.
                            _methodsDescription = availableMethodsList.ToArray();
                        }
                    }
                }
            } catch (Exception exception) {
                // The settings keep what was read before the failure, so Current stays usable;
                // the failure goes to the exception log.
                if (ExceptionLog.Enabled) {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Caught);
                }
            }
        }

        public void SaveConfigurationSection() {
            try {
                string filename = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
                using (ConfigurationFileManager cfm = new ConfigurationFileManager(filename)) {
                    List<ConfigurationFileManager.ConfigurationFileSection> sections = cfm.GetSection(WS_XML_PATH);

                    if ((sections == null) || (sections.Count == 0)) {
                        throw new ArgumentException(WebServiceSecurityConfigurationFacadeTextResource.GetText(_languageID, 6));
                    }

                    // All existing per-service entries are removed and one is recreated for each
                    // list entry, so services never saved before are written too.
                    sections[0].DeleteSections(WS_XML_PATH_SECURITY_SETTINGS);

                    foreach (WebServiceSecuritySettings ss in _settingsList) {
                        ConfigurationFileManager.ConfigurationFileSection section = sections[0].CreateNewSection(WS_XML_PATH_SECURITY_SETTINGS);
                        section.SetValue(WS_NAME, ss.Name);
                        section.SetValue(WS_ENABLED, ss.ServiceEnabled);
                        section.SetValue(WS_SECURITY_TYPE, (int)ss.SecurityType);
                        section.SetValue(WS_SECURE_ACCESS_TYPE, (int)ss.SecureAccessType);

                        StringBuilder ipAddresses = new StringBuilder(128);
                        foreach (string ipString in ss.IpAddressList) {
                            if (ipAddresses.Length != 0) {
                                ipAddresses.Append(IP_ADDRESSES_SEPERATOR);
                            }
                            ipAddresses.Append(ipString);
                        }
                        // Addresses are joined with ';', the same separator Load splits on, so a
                        // list of a and b is written as "a;b".
                        section.SetValue(WS_ALLOWED_IP_ADDRESSES, ipAddresses.ToString());
                    }
                    {
                        string secureWord;

                        // save the secure word
                        if (!string.IsNullOrEmpty(_settingsList.SecureWord)) {
                            secureWord = _settingsList.SecureWord;
                            secureWord = Cryptography.PublicKeyEncryptString(secureWord);
                            sections[0].SetValue(WS_SECURE_WORD, secureWord);
                        } else {
                            sections[0].RemoveValue(WS_SECURE_WORD);
                        }
                    }
                }
            } catch (Exception) { throw; }
        }

        /// <summary>
        /// Discovers web service plugins once, at construction, and holds what it found for the
        /// facade.
        /// </summary>
        private sealed class WebServiceInspector {
            #region Constants
            private const int DEFAULT_SERVICE_METHODS_COUNT = 20;
            #endregion

            #region private

            /// <summary>
            /// Null when no described methods are found; each triplet holds the service name, the
            /// method name and the attribute's TextID.
            /// </summary>
            public Triplet<string, string, int>[] _webServiceNamesMethodsDescriptions = null;

            private AssemblyInspector.AssemblyInformation[] _foundAssemblies;

            private WebServiceSecuritySettingsList _settingsList = null;

            private readonly string _path = string.Empty;

            /// <summary>
            /// Service type keyed by lowercased service name.
            /// </summary>
            public readonly Dictionary<string, Type> _webServiceList = new Dictionary<string, Type>();

            #endregion

            public WebServiceInspector(string path, WebServiceSecuritySettingsList settingsList) {
                _path = path;
                _settingsList = settingsList;
                LoadWebservicesInfo();
            }

            private void LoadWebservicesInfo() {
                // Searches the base path itself plus its Data and Plugins subdirectories.
                string[] directories = Functions.Split(".;Data;Plugins", ";");

                for (int i = 0, end = directories.Length; i != end; ++i) {
                    directories[i] = Path.Combine(_path, directories[i]);
                }

                AssemblyInspector inspector = new AssemblyInspector(directories, new[] { typeof(IWebService) });

                inspector.RequiresMarshalByRef = false;

                // Continues only when the search reports a non-zero result.
                if (inspector.PerformSearch() != 0) {
                    _foundAssemblies = inspector.FoundAssemblies;

                    if ((_foundAssemblies != null) && (_foundAssemblies.Length != 0)) {
                        List<Triplet<string, string, int>> descriptions = new List<Triplet<string, string, int>>(DEFAULT_SERVICE_METHODS_COUNT);

                        foreach (AssemblyInspector.AssemblyInformation info in _foundAssemblies) {
                            foreach (string typeName in info.TypeNames) {
                                // Each matching type is instantiated to read its Name; types that
                                // don't yield an IWebService are skipped.
                                IWebService service = AssemblyInspector.CreateInstance(typeName, info.Filename) as IWebService;

                                if (service != null) {
                                    WebServiceSecuritySettings ss = new WebServiceSecuritySettings();
                                    ss.Name = service.Name;

                                    // Every discovered service gets an entry with default
                                    // settings, which Load later overwrites from the file.
                                    _settingsList.Add(ss);

                                    // Dictionary.Add throws if two services share a name ignoring
                                    // case.
                                    _webServiceList.Add(service.Name.ToLowerInvariant(), service.GetType());
                                    // GetMethods returns public methods, inherited ones included;
                                    // only those carrying WebServiceMethodAttribute produce a
                                    // triplet.
                                    System.Reflection.MethodInfo[] methods = service.GetType().GetMethods();

                                    foreach (System.Reflection.MethodInfo mi in methods) {
                                        object[] attributes = mi.GetCustomAttributes(false);

                                        foreach (object attribute in attributes) {
                                            if (attribute is WebServiceMethodAttribute) {
                                                WebServiceMethodAttribute wsma = attribute as WebServiceMethodAttribute;
                                                descriptions.Add(new Triplet<string, string, int>(service.Name, mi.Name, wsma.TextID));
                                                // Gives one triplet per method even if several
                                                // matching attributes are present.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (descriptions.Count != 0) {
                            _webServiceNamesMethodsDescriptions = descriptions.ToArray();
                        }
                    }
                }
            }
        }
    }
}
