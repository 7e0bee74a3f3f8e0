/*
 * Keeps the security settings of each web service in step with a configuration file and exposes
 * them through one shared facade. The first read of Current builds the facade, whose constructor
 * runs the nested inspector to scan assemblies for IWebService types. The inspector adds one
 * settings entry per found service to the static list and collects the described methods.
 * LoadConfigurationSection then fills those entries from the file and SaveConfigurationSection
 * writes the list back. The settings list and method descriptions are static, so every reader
 * shares the same data.
 */
using System;
using System.IO;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using System.Collections.Generic;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Security;
using System.Text;

namespace PellaLor.Common.Web.WebServices
{
    /// <summary>
    /// Web service security configuration facade class.
    /// </summary>
    public class WebServiceSecurityConfigurationFacade
    {
        #region Public Members

        /// <summary>
        /// Loads the configuration section.
        /// </summary>
        public void LoadConfigurationSection()
        {
            // Gathers the described methods of every enabled service matched in this load; they
            // are published only at the end.
            List<Triplet<string, string, int>> methodDescriptions = new List<Triplet<string, string, int>>();

            try
            {
                // A missing file or section is created empty. Any other error while loading is
                // logged and leaves the settings as far as they were read.
                string filePath = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
                // The file is the application setting ConfigurationFile placed under the
                // configuration directory.
                using (ConfigurationFileManager configurationManager = new ConfigurationFileManager(filePath))
                {
                    // Only the first matching WebServiceSecurity section is read; any further ones
                    // are ignored.
                    List<ConfigurationFileManager.ConfigurationFileSection> configurationFileSections = configurationManager.GetSection(WS_XML_PATH);
                    if (configurationFileSections == null || configurationFileSections.Count == 0)
                    {
                        // This exception is caught below and only logged, so a missing section
                        // leaves the settings as the inspector created them.
                        throw new ArgumentException(global::PellaLor.Common.Web.Resources.Text.WebServiceSecurityConfigurationFacadeTextResource.GetText(_languageID, 6));
                    }

                    // Each subsection describes one service by name, enabled flag, security type,
                    // access type and allowed IP addresses.
                    foreach (ConfigurationFileManager.ConfigurationFileSection section in configurationFileSections[0].GetSection(WS_XML_PATH_SECURITY_SETTINGS))
                    {
                        string webServiceName = section.GetString(WS_NAME);
                        bool isWebServiceEnabled = section.GetBoolean(WS_ENABLED);
                        // The stored integers are cast straight to the enums, so any number read
                        // is accepted without a range check.
                        WebServiceSecurityTypeEnum webServiceSecurityType = (WebServiceSecurityTypeEnum)section.GetInt32(WS_SECURITY_TYPE);
                        WebServiceSecuredAccessType webServiceSecuredAccessType = (WebServiceSecuredAccessType)section.GetInt32(WS_SECURE_ACCESS_TYPE);
                        string allowedIPAddresses = section.GetString(WS_ALLOWED_IP_ADDRESSES);
                        // Subsections without a name are skipped entirely.
                        if (webServiceName != null)
                        {
                            // The indexer compares against lower-cased names, so the key must be
                            // lower-cased here for a match.
                            WebServiceSecuritySettings webServiceSettings = _settingsList[webServiceName.ToLowerInvariant()];
                            // Without DiscoverAll, only services the inspector found are updated.
                            // During the load run by Current this flag is still false, so that
                            // first load never adds entries.
                            if (webServiceSettings == null && _discoverAll == false) continue;
                            if (webServiceSettings == null && _discoverAll == true)
                            {
                                // With DiscoverAll set, a service named only in the file still
                                // gets a new entry in the shared list.
                                webServiceSettings = new WebServiceSecuritySettings();
                                webServiceSettings.Name = webServiceName;
                                _settingsList.Add(webServiceSettings);
                            }

                            if (webServiceSettings != null)
                            {
                                // Overwrites the inspector's name with the file's casing; the
                                // later case-insensitive compare matches either.
                                webServiceSettings.Name = webServiceName;
                                webServiceSettings.SecureAccessType = webServiceSecuredAccessType;
                                webServiceSettings.SecurityType = webServiceSecurityType;
                                webServiceSettings.ServiceEnabled = isWebServiceEnabled;

                                // The IP list is rebuilt only when the value 2 bit of the security
                                // type is set; otherwise the entry keeps its previous list. For
                                // example "a;b;;c" gives three entries, because empty pieces are
                                // dropped.
                                if (((byte)webServiceSettings.SecurityType & 2) == 2)
                                    webServiceSettings.IpAddressList = new List<string>((allowedIPAddresses ?? String.Empty).Split(new[] { IP_ADDRESSES_SEPERATOR }, StringSplitOptions.RemoveEmptyEntries));

                                // Get Method description (XmlPath = <Webservice Name>/<MethodName>
                                if (isWebServiceEnabled && _inspector._webServiceNamesMethodsDescriptions != null)
                                {
                                    // The array stays null if inspection found no described
                                    // methods; then no descriptions are collected.
                                    foreach (Triplet<string, string, int> methodDescription in _inspector._webServiceNamesMethodsDescriptions)
                                    {
                                        // Matches each collected description by service name,
                                        // ignoring case.
                                        if (Functions.StringCompareIgnoreCase(methodDescription.First, webServiceSettings.Name))
                                        {
                                            methodDescriptions.Add(methodDescription);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    {
                        string secureWord = configurationFileSections[0].GetString(WS_SECURE_WORD);
                        // The secure word is stored encrypted with a public key; when the value is
                        // absent it becomes an empty string.
                        _settingsList.SecureWord = secureWord != null ? Cryptography.PublicKeyDecryptString(secureWord) : String.Empty;

                        if (methodDescriptions.Count != 0)
                        {
                            // The static array is replaced only when something was found, so an
                            // empty load keeps the previous descriptions.
                            _methodsDescription = methodDescriptions.ToArray();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Load errors never reach the caller; they are only published when the exception
                // log is enabled.
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Caught);
                }
            }
        }

        /// <summary>
        /// Saves the configuration section to the file.
        /// </summary>
        public void SaveConfigurationSection()
        {
            try
            {
                // Uses the same file and section as LoadConfigurationSection, so the two
                // round-trip.
                string filePath = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
                using (ConfigurationFileManager configurationManager = new ConfigurationFileManager(filePath))
                {
                    List<ConfigurationFileManager.ConfigurationFileSection> configurationFileSections = configurationManager.GetSection(WS_XML_PATH);
                    if (configurationFileSections == null || configurationFileSections.Count == 0)
                    {
                        throw new ArgumentException(global::PellaLor.Common.Web.Resources.Text.WebServiceSecurityConfigurationFacadeTextResource.GetText(_languageID, 6));
                    }

                    // All existing service subsections are deleted first, so the file ends up
                    // holding exactly the entries now in the list.
                    configurationFileSections[0].DeleteSections(WS_XML_PATH_SECURITY_SETTINGS);

                    foreach (WebServiceSecuritySettings webServiceSettings in _settingsList)
                    {
                        ConfigurationFileManager.ConfigurationFileSection webServiceSettingsSection = configurationFileSections[0].CreateNewSection(WS_XML_PATH_SECURITY_SETTINGS);
                        webServiceSettingsSection.SetValue(WS_NAME, webServiceSettings.Name);
                        webServiceSettingsSection.SetValue(WS_ENABLED, webServiceSettings.ServiceEnabled);
                        // The enum is written as an int after passing through byte, so only its
                        // low eight bits are stored.
                        webServiceSettingsSection.SetValue(WS_SECURITY_TYPE, (int)(byte)webServiceSettings.SecurityType);
                        webServiceSettingsSection.SetValue(WS_SECURE_ACCESS_TYPE, (int)(byte)webServiceSettings.SecureAccessType);
                        // Joins the addresses with the separator, so a list of "a" and "b" is
                        // saved as "a;b". Load splits it back the same way.
                        StringBuilder sb = new StringBuilder(128);
                        foreach (string ipadress in webServiceSettings.IpAddressList)
                        {
                            if (sb.Length != 0)
                                sb.Append(IP_ADDRESSES_SEPERATOR);
                            sb.Append(ipadress);
                        }
                        webServiceSettingsSection.SetValue(WS_ALLOWED_IP_ADDRESSES, sb.ToString());
                    }
                    
                    string secureWord;

                    // encryption
                    if (String.IsNullOrEmpty(_settingsList.SecureWord) == false)
                    {
                        secureWord = _settingsList.SecureWord;
                        secureWord = Cryptography.PublicKeyEncryptString(secureWord);
                        configurationFileSections[0].SetValue(WS_SECURE_WORD, secureWord);
                    }
                    else
                    {
                        configurationFileSections[0].RemoveValue(WS_SECURE_WORD);
                    }
                }
            }
            catch (Exception)
            {
                // Unlike loading, save errors are passed on to the caller.
                throw;
            }
            
        }
        
        #endregion

        #region Private/Protected Members

        /// <summary>
        /// Key and section names used in the configuration file.
        /// </summary>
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

        /// <summary>
        /// The same separator is used to split addresses when loading and to join them when saving.
        /// </summary>
        private const char IP_ADDRESSES_SEPERATOR = ';';
        private const int WEB_SERVICES_COUNT = 3;
        /// <summary>
        /// Language used to look up the error text thrown when the section is missing.
        /// </summary>
        private const int _languageID = (int)Functions.IdAndValueFields.Language.English;

        /// <summary>
        /// Created once in the constructor; its scan fills the shared settings list before the
        /// first load runs.
        /// </summary>
        private readonly WebServiceInspector _inspector;

        /// <summary>
        /// Static and shared by every facade. The inspector adds one entry per discovered service,
        /// and the SettingsList setter can replace the whole list.
        /// </summary>
        private static WebServiceSecuritySettingsList _settingsList = new WebServiceSecuritySettingsList();
        private bool _discoverAll = false;

        /// <summary>
        /// Filled by LoadConfigurationSection with the descriptions of enabled services; null until
        /// a load finds any.
        /// </summary>
        private static Triplet<string, string, int>[] _methodsDescription = null;

        /// <summary>
        /// Volatile so that a thread reading outside the lock sees the instance only after it has
        /// been fully loaded.
        /// </summary>
        private static volatile WebServiceSecurityConfigurationFacade _instance = null;

        private static readonly object _instanceLock = new object();

        #endregion

        #region Static Methods and Properties
        /// <summary>
        /// Configuration.
        /// </summary>
        public static WebServiceSecurityConfigurationFacade Current
        {
            get
            {
                // A lock ensures only one thread creates and loads the instance.
                if (_instance == null)
                {
                    // The second null check inside the lock stops a thread that waited on the lock
                    // from building a second instance.
                    lock (_instanceLock)
                    {
                        if (_instance == null)
                        {
                            WebServiceSecurityConfigurationFacade facade = new WebServiceSecurityConfigurationFacade();
                            facade.LoadConfigurationSection();
                            // Assigned only after loading, so no caller receives a facade whose
                            // settings have not been read yet.
                            _instance = facade;
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// When true, a load also creates entries for services named in the file but not found by
        /// the inspector.
        /// </summary>
        public bool DiscoverAll
        {
            set 
            {
                this._discoverAll = value;
            }
            get
            {
                return _discoverAll;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        private WebServiceSecurityConfigurationFacade()
        {
            // The constructor is private and only Current calls it, so the assembly scan runs once
            // for the single instance.
            _inspector = new WebServiceInspector(Configuration.AssemblyPath,_settingsList);
        }

        #endregion
        
        #region Get/Set Methods

        /// <summary>
        /// Settings list.
        /// </summary>
        public WebServiceSecuritySettingsList SettingsList
        {
            get
            {
                return _settingsList;
            }
            set
            {
                _settingsList = value;
            }
        }

        /// <summary>
        /// Web service method description
        /// </summary>
        public Triplet<string, string, int>[] MethodsDescription
        {
            get
            {
                return _methodsDescription;
            }
        }

        /// <summary>
        /// Webservice list. 
        /// </summary>
        public Dictionary<string, Type> WebserviceList
        {
            get
            {
                // Keys are lower-cased service names mapped to their implementing types.
                return _inspector._webServiceList;
            }
        }
        #endregion

        #region Private/Protected Classes

        /// <summary>
        /// Scans assemblies for IWebService types, creating an instance of each to read its name
        /// and its methods' description attributes.
        /// </summary>
        sealed class WebServiceInspector
        {
            /// <summary>
            /// Initial default for size for the number of methods
            /// declared by all the web services in all the plugins.
            /// </summary>
            private const int DEFAULT_SERVICE_METHODS_COUNT = 20;

            /// <summary>
            /// Holds a service name, method name and text id for each described method; null when
            /// none were found.
            /// </summary>
            public Triplet<string, string, int>[] _webServiceNamesMethodsDescriptions;

            #region Private Members
            
            
            private AssemblyInspector.AssemblyInformation[] _foundAssemblies;
            private WebServiceSecuritySettingsList _settingsList;
            private readonly string _path = String.Empty;

            #endregion
            public readonly Dictionary<string, Type> _webServiceList = new Dictionary<string, Type>();

            public WebServiceInspector(string path, WebServiceSecuritySettingsList settingsList)
            {
                _path = path;
                _settingsList = settingsList;
                LoadWebservicesInfo();
            }

            /// <summary>
            /// Searches for web services in the specified paths. 
            /// </summary>
            /// <remarks>
            /// This method also tries to find a match
            /// for a method description given the name of the method (search is case insensitive).
            /// if a match is found it is put into an array of string as the following
            /// <example>webserviceName/MethodName</example>. This is then used to create the 
            /// security infrastructure for the web service.
            /// </remarks>
            private void LoadWebservicesInfo()
            {
                // Searches the base path itself and its Data and Plugins subfolders.
                string[] paths = Functions.Split(".;Data;Plugins", ";");
                for (int i = 0, count = paths.Length; i != count; i++)
                {
                    paths[i] = Path.Combine(_path, paths[i]);
                }

                AssemblyInspector inspector = new AssemblyInspector(paths, typeof(IWebService));
                inspector.RequiresMarshalByRef = false;
                // Found assemblies are kept only when the search reports at least one.
                if (inspector.PerformSearch() != 0)
                {
                    _foundAssemblies = inspector.FoundAssemblies;
                }

                if (_foundAssemblies != null && _foundAssemblies.Length != 0)
                {
                    List<Triplet<string, string, int>> webServiceNamesMethodsDescriptions = new List<Triplet<string, string, int>>(DEFAULT_SERVICE_METHODS_COUNT);
                    
                    foreach (AssemblyInspector.AssemblyInformation assemblyInformation in _foundAssemblies)
                    {
                        foreach (string typeName in assemblyInformation.TypeNames)
                        {
                            // Types whose instance is not an IWebService are skipped.
                            if (AssemblyInspector.CreateInstance(typeName, assemblyInformation.Filename) is IWebService webService)
                            {
                                // Adding information to webservice settings
                                WebServiceSecuritySettings wss = new WebServiceSecuritySettings();
                                wss.Name = webService.Name;
                                // Every discovered service gets a default entry in the shared
                                // list, which the later load fills from the file.
                                _settingsList.Add(wss);

                                // Two services whose names differ only in case make Add throw, and
                                // that exception leaves the constructor.
                                _webServiceList.Add(webService.Name.ToLowerInvariant(), webService.GetType());
                                // go through all methods and find attribute information

                                System.Reflection.MethodInfo[] methodinfos =
                                    webService.GetType().GetMethods();
                                // find methodinfo and extract the attribute specifying
                                // the description of the method.

                                foreach (System.Reflection.MethodInfo methodinfo in methodinfos)
                                {
                                    // Only attributes declared directly on the method are read,
                                    // because inherited ones are excluded.
                                    object[] results = methodinfo.GetCustomAttributes(false);
                                    // contains all attributes - search for specific attribute

                                    foreach (Object result in results)
                                    {
                                        if (result is WebServiceMethodAttribute wsma)
                                        {
                                            // Overloads share a name, so each overload carrying
                                            // the attribute adds its own triplet.
                                            webServiceNamesMethodsDescriptions.Add(new Triplet<string, string, int>(webService.Name, methodinfo.Name, wsma.TextID));
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (webServiceNamesMethodsDescriptions.Count != 0)
                    {
                        _webServiceNamesMethodsDescriptions = webServiceNamesMethodsDescriptions.ToArray();
                    }
                }
            }
        }

        #endregion
    }
}
