/*
 * Discovers the Exchange servers registered in Active Directory, turns each one into a
 * version-specific server instance with its SMTP, EWS and PowerShell endpoints, and serves the
 * result from a 24-hour cache. BuildServerList does the work while holding the writer lock of
 * SyncObject. It validates the system account, reads optional per-server overrides from the
 * configuration file, searches the configuration naming context, then picks the local server and
 * checks the EWS sites. GetExchangeServer, ServerList and LocalExchangeServer rebuild the list
 * whenever UseCachedValues reports it expired. The settings-updated and clear-cache events, like
 * ClearCache, expire the cache at once.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.UserDirectory.LDAP;
using PellaLor.Common.Data;
using static PellaLor.Common.Data.ConfigurationFileManager;
using PellaLor.Common.Diagnostics;
using System.DirectoryServices;
using PellaLor.Exchange.UserDirectory;
using System.IO;
using PellaLor.Common.Datatypes;
using System.Collections.ObjectModel;
using PellaLor.Exchange.Security;
using PellaLor.Common.IO;
using System.Security.Principal;
using Microsoft.Win32;
using PellaLor.Common.Net;
using PellaLor.Common.Threading;

namespace PellaLor.Exchange.Platform.Exchange.Server
{
    /// <summary>
    /// Singleton that owns the discovered server list, the chosen local instance, the cached
    /// directory context and the cache deadline. All of these are written only while the writer
    /// lock of SyncObject is held.
    /// </summary>
    internal sealed class ServerDirectory : ISingleton, IDisposable, ICachingObject
    {
        /// <summary>
        /// Tells the singleton disposer how this instance is to be disposed; the value is fixed and
        /// does not depend on state.
        /// </summary>
        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get
            {
                return SingletonDisposeStrategyEnum.NotifyParentContainer;
            }
        }

        /// <summary>
        /// Registers with the singleton disposer and subscribes to the two solution events. Both
        /// handlers only expire the cache, so the next read of ServerList, LocalExchangeServer or
        /// GetExchangeServer rebuilds from the directory.
        /// </summary>
        internal ServerDirectory()
        {
            SingletonDisposer.Current.Register(this);
            SolutionEventPool.Current.Subscribe("ADSETTINGS_UPDATED", OnSettingsUpdated);
            SolutionEventPool.Current.Subscribe("CLEARCACHE", ClearCacheFired);
        }

        /// <summary>
        /// Finalizer path: it runs Dispose(false), which disposes the lock object just as the
        /// explicit Dispose does, because Dispose(bool) ignores its flag.
        /// </summary>
        ~ServerDirectory()
        {
            Dispose(false);
        }

        /// <summary>
        /// LDAP filters used while walking the configuration naming context: the server objects
        /// themselves, the per-version HTTP, EWS and PowerShell virtual directories, the recipient
        /// policy holding the default domain, the Exchange configuration container, and the SMTP
        /// virtual servers and receive connectors.
        /// </summary>
        private const string LDAPQUERY_SEARCH_EXCHANGE_SERVERS = "(objectCategory=msExchExchangeServer)";
        private const string LDAP_SEARCH_EXCHANGE_2000_2003_SERVER_HTTP_VIRTUAL_SERVER = "(objectClass=protocolCfgHttpServer)";
        private const string LDAP_SEARCH_EXCHANGE_2007_SERVER_HTTP_VIRTUAL_SERVER = "(objectClass=msExchWebServicesVirtualDirectory)";
        private const string LDAP_SEARCH_EXCHANGE_2010_SERVER_POWERSHELL_VIRTUAL_SERVER = "(objectClass=msExchPowerShellVirtualDirectory)";
        private const string LDAP_SEARCH_EXCHANGESERVER_DEFAULT_DOMAIN = "(&(objectClass=msExchGenericPolicy)(objectClass=msExchRecipientPolicy))";
        private const string LDAP_SEARCH_EXCHANGE_DIRECTORY_ID = "(objectCategory=msExchConfigurationContainer)";
        private const string LDAP_SEARCH_EXCHANGE_SERVER_SMTP_VIRTUAL_SERVER = "(objectClass=protocolCfgSMTP)";
        private const string LDAP_SEARCH_EXCHANGE_SERVER_SMTP_RECEIVE_CONNECTORS = "(objectClass=msExchSmtpReceiveConnector)";

        /// <summary>
        /// Attribute lists handed to each search so only these values are loaded. Each array pairs
        /// with the filter of the same name above, and the code reads the results by exactly these
        /// attribute names.
        /// </summary>
        private readonly string[] LDAP_SEARCH_EXCHANGESERVERS_PROPERTIES = { "distinguishedName", "serverrole", "name", "networkAddress", "serialNumber", "legacyExchangeDN" };
        private readonly string[] LDAP_SEARCH_EXCHANGE_2000_2003_SERVER_HTTP_VIRTUAL_SERVER_PROPERTIES = { "msExchServerBindings", "msExchDefaultDomain" };
        private readonly string[] LDAP_SEARCH_EXCHANGE_2007_SERVER_HTTP_VIRTUAL_SERVER_PROPERTIES = { "msExchInternalHostName", "msExchInternalNLBBypassHostName", "msExchExternalHostName" };
        private readonly string[] LDAP_SEARCH_EXCHANGE_2010_SERVER_POWERSHELL_VIRTUAL_SERVER_PROPERTIES = { "msExchInternalHostName" };
        private readonly string[] LDAP_SEARCH_EXCHANGESERVER_DEFAULT_DOMAIN_PROPERTIES = { "gatewayProxy" };
        private readonly string[] LDAP_SEARCH_EXCHANGE_DIRECTORY_ID_PROPERTIES = { "objectGUID" };
        private readonly string[] LDAP_SEARCH_EXCHANGE_SERVER_SMTP_VIRTUAL_SERVER_PROPERTIES = { "msExchServerBindings", "msExchSmtpFullyQualifiedDomainName" };
        private readonly string[] LDAP_SEARCH_EXCHANGE_SERVER_SMTP_RECEIVE_CONNECTORS_PROPERTIES = { "msExchSmtpReceiveBindings" };

        /// <summary>
        /// Lifetime of a built server list: 86400 seconds, so a list built at time T counts as
        /// current until T plus 24 hours (UTC).
        /// </summary>
        private const int DEFAULT_CACHE_TIMEOUT_SECONDS = 86400; // 24 hours
        /// <summary>
        /// UTC deadline of the cache; DateTime.MinValue means expired, which is both the starting
        /// state and the state after an invalidation.
        /// </summary>
        private DateTime _cacheTimeOut = DateTime.MinValue;

        /// <summary>
        /// Last directory context that was detected successfully; cleared together with the server
        /// list when the cache is invalidated.
        /// </summary>
        private ActiveDirectoryContextInformation _contextInformation;
        /// <summary>
        /// Detects the directory server from the enterprise Active Directory settings and remembers
        /// the result. On a failed detection it logs an error and returns whatever was stored
        /// before, which is null after an invalidation.
        /// </summary>
        private ActiveDirectoryContextInformation ContextInformation
        {
            get
            {
                if (_contextInformation == null && UseCachedValues)
                    return _contextInformation;
                
                ActiveDirectoryContextInformation contextInformation;

                // The settings provider is resolved on every read; the `as` cast expects the
                // current settings to be the Active Directory kind, since its Server, Username,
                // Password, Domain and LookupTrustedDomains feed the detection.
                PellaLor.Enterprise.UserDirectory.ActiveDirectory.EnterpriseActiveDirectoryUserDirectorySettings settings =
                    ObjectContainer.ResolveSingleton<PellaLor.Enterprise.UserDirectory.IEnterpriseUserDirectorySettingsProvider>(true).Current as PellaLor.Enterprise.UserDirectory.ActiveDirectory.EnterpriseActiveDirectoryUserDirectorySettings;
                // Only a successful detection replaces the stored context, so a transient failure
                // keeps the previous value rather than clearing it.
                if (ActiveDirectoryHelper.DetectActiveDirectoryServer(settings.Server, settings.Username, settings.Password, settings.Domain, settings.LookupTrustedDomains, out contextInformation))
                {
                    _contextInformation = contextInformation;
                }
                else
                {
                    ExceptionLog.Publish("Could not retrieve Active Directory Context Information", ExceptionLevelEnum.Error);
                }

                // Callers such as BuildServerList read DefaultConfigurationContext from this
                // result, so a null here surfaces there as an exception, which the outer catch of
                // BuildServerList logs.
                return _contextInformation;
            }
        }

        /// <summary>
        /// Opens a directory entry for the given distinguished name using the same configured
        /// server and credentials as the context detection. Callers own the returned entry: most
        /// wrap it in using, and the root context is closed in the finally block of
        /// BuildServerList.
        /// </summary>
        private static DirectoryEntry CreateDirectoryEntry(string path)
        {
            PellaLor.Enterprise.UserDirectory.ActiveDirectory.EnterpriseActiveDirectoryUserDirectorySettings settings = ObjectContainer.ResolveSingleton<PellaLor.Enterprise.UserDirectory.IEnterpriseUserDirectorySettingsProvider>(true).Current as PellaLor.Enterprise.UserDirectory.ActiveDirectory.EnterpriseActiveDirectoryUserDirectorySettings;
            return ActiveDirectoryHelper.BuildDirectoryEntry(path, settings.Server, settings.Username, settings.Password, settings.Domain);
        }

        /// <summary>
        /// Cache validity. The getter needs both a built list and a deadline still in the future.
        /// The setter either restarts the 24-hour countdown (true) or drops the list, the context
        /// and the deadline together (false).
        /// </summary>
        private bool UseCachedValues
        {
            get
            {
                // Read without taking the lock, so callers that need a consistent answer check it
                // again under the lock, as BuildServerList does before rebuilding.
                return _serverList != null && _cacheTimeOut > DateTime.UtcNow;
            }
            set
            {
                // The setter takes the writer lock itself. BuildServerList sets it to true while
                // already holding that lock, so SyncObject has to let the holding thread take the
                // writer lock again.
                using (ReaderWriterLockManager l = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Writer))
                {
                    if (value)
                    {
                        // Restarting the countdown leaves the list untouched; it only moves the
                        // deadline to now plus DEFAULT_CACHE_TIMEOUT_SECONDS.
                        _cacheTimeOut = DateTime.UtcNow.AddSeconds(DEFAULT_CACHE_TIMEOUT_SECONDS);
                        return;
                    }

                    // Invalidation clears the context as well, so the next build detects the
                    // directory server afresh with the possibly updated settings.
                    _cacheTimeOut = DateTime.MinValue;
                    _contextInformation = null;
                    _serverList = null;
                }
            }
        }

        /// <summary>
        /// Servers found by the last build, in directory search order, minus any entry the
        /// configuration marks with Skip. Null before the first build and after each invalidation.
        /// </summary>
        private List<ExchangeServerInstance> _serverList;

        /// <summary>
        /// Rebuilds _serverList and _localInstance from the directory and the configuration file
        /// when the cache has expired. Each Exchange server object becomes one
        /// ExchangeServerInstance subclass chosen by the version in its serialNumber. Errors on one
        /// server are logged and only that server is dropped; errors outside the per-server loop
        /// abort the build and leave the cache expired, so the next caller tries again.
        /// </summary>
        private void BuildServerList()
        {
            DirectoryEntry rootContext = null;
            ConfigurationFileManager configurationManager = null;

            try
            {
                // The writer lock is held for the whole build and released only in the finally
                // block, so readers never see a half-filled list.
                SyncObject.AcquireWriterLock();

                // Second check under the lock: another thread may have finished a build while this
                // one waited, in which case nothing is done.
                if (_serverList == null || !UseCachedValues)
                {
                    bool validatedSystemAccount = false;
                    SystemUserAccount systemUserAccount = ObjectContainer.ResolveSingleton<SystemUserAccountProvider>(true).Current;
                    if (systemUserAccount != null && !validatedSystemAccount)
                    {
                        // Tries domain-object validation first and an LDAP query second. The
                        // success check also requires a non-empty directory GUID, and the first
                        // success ends both loops. Failure is only logged; discovery goes on
                        // either way and the outcome is passed on to CheckEWSWebsites.
                        foreach (ActiveDirectoryHelper.UserValidationTypeEnum validationType in new ActiveDirectoryHelper.UserValidationTypeEnum[] { ActiveDirectoryHelper.UserValidationTypeEnum.DomainObject, ActiveDirectoryHelper.UserValidationTypeEnum.LDAPQuery })
                        {
                            foreach (var ewsSupportedDomainType in systemUserAccount.EWSSupportedDomainTypes)
                            {
                                Guid adGuid;
                                if (ActiveDirectoryHelper.ValidateUserCredentials(systemUserAccount.Username, systemUserAccount.GetDomainNameFromType(systemUserAccount.EWSDomainNameType),
                                    Conversion.ConvertToUnsecureString(systemUserAccount.Password), validationType, ContextInformation, out adGuid) && adGuid != Guid.Empty)
                                {
                                    if (ActivityLog.Enabled)
                                    {
                                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.None, "System Account validated successfully");
                                    }
                                    validatedSystemAccount = true;
                                    break;
                                }
                            }
                            if (validatedSystemAccount)
                            {
                                break;
                            }
                        }
                    }

                    // Reached when there is no system account or when every attempt failed. The
                    // message goes to the activity log if enabled and to the exception log at
                    // error level.
                    if (!validatedSystemAccount)
                    {
                        if (ActivityLog.Enabled)
                        {
                            ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Error, "Failed to validate System Account successfully ; Please check username, password and domain of the System Account");
                        }
                        ExceptionLog.Publish("Failed to validate System Account successfully ; Please check username, password and domain of the System Account", ExceptionLevelEnum.Error, false);
                    }

                    // The list is replaced before the searches start, so a build that throws part
                    // way leaves a partial list, but the cache stays expired and the next access
                    // rebuilds.
                    _serverList = new List<ExchangeServerInstance>();

                    // All later searches start from the configuration naming context of the
                    // detected directory.
                    rootContext = CreateDirectoryEntry(ContextInformation.DefaultConfigurationContext);

                    // Looks up the Exchange configuration container only to read its objectGUID.
                    // That GUID becomes the UniqueProcessingID of the SMTP engine state
                    // verificator; when the container is absent the identifier is left as it was.
                    SearchResult exchangeObject = ActiveDirectoryHelper.SearchSingleObject(rootContext, LDAP_SEARCH_EXCHANGE_DIRECTORY_ID, LDAP_SEARCH_EXCHANGE_DIRECTORY_ID_PROPERTIES, false);
                    if (exchangeObject != null)
                    {
                        ResultPropertyCollection exchangeObjectProperties = exchangeObject.Properties;

                        Guid adGuid = ResultPropertyHelper.GetObjectGuid(exchangeObjectProperties, "objectGUID");

                        PellaLor.Enterprise.Platform.IIS.SMTP.EngineStateVerificator.UniqueProcessingID = adGuid.ToString();
                    }

                    // Per-server overrides come from the file named by the ConfigurationFile app
                    // setting under the configuration path. A missing file or missing
                    // Exchange/Servers/Server section leaves an empty list, and every later lookup
                    // then returns null.
                    string configurationPath = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
                    List<ConfigurationFileSection> rootServerConfigSections = new List<ConfigurationFileSection>(0);
                    if (FileHelper.FileExists(configurationPath))
                    {
                        configurationManager = new ConfigurationFileManager(configurationPath);
                        if (configurationManager.SectionExist("Exchange/Servers/Server"))
                        {
                            rootServerConfigSections = configurationManager.GetSection("Exchange/Servers/Server");
                        }
                    }
                    
                    // Set when a matching configuration section has Forced set; it then wins over
                    // the local-machine detection below.
                    ExchangeServerInstance forcedExchangeServerInstance = null;
                    // One EWS directory shared by every server in this build: each 2007-or-later
                    // server adds its EWS endpoints to it, and it is later passed whole to
                    // CheckEWSWebsites.
                    ExchangeServerResourceDirectory<ExchangeServerEWSInstance> ewsServerDirectory = new ExchangeServerResourceDirectory<ExchangeServerEWSInstance>();
                    // The final argument of SearchObjects is true here as in the other
                    // multi-object searches; each result is handled inside its own try block, so
                    // one bad server object cannot stop the others.
                    foreach (SearchResult serverObject in ActiveDirectoryHelper.SearchObjects(rootContext, LDAPQUERY_SEARCH_EXCHANGE_SERVERS , LDAP_SEARCH_EXCHANGESERVERS_PROPERTIES, true))
                    {
                        // Any exception for this server, such as a malformed URI from the
                        // directory or configuration, is logged as critical and the server is left
                        // out of the list.
                        try
                        {
                            ResultPropertyCollection serverObjectProperties = serverObject.Properties;
                            string distinguishedName = ResultPropertyHelper.GetString(serverObjectProperties, "distinguishedName");
                            // 1 is FE
                            int serverRole = ResultPropertyHelper.GetInt32(serverObjectProperties, "serverrole");
                            string serverName = ResultPropertyHelper.GetString(serverObjectProperties, "name");
                            string exchageLegacyDN = ResultPropertyHelper.GetString(serverObjectProperties, "legacyExchangeDN");
                            string networkAddress = string.Empty;
                            // Takes the first networkAddress value that begins with the
                            // RPC-over-TCP prefix, compared case-insensitively, and strips the
                            // prefix. For example "ncacn_ip_tcp:mail01.example.com" gives
                            // "mail01.example.com"; with no such value the address stays empty.
                            foreach (string network in ResultPropertyHelper.GetStringArray(serverObjectProperties, "networkAddress"))
                            {
                                int test = network.IndexOf("ncacn_ip_tcp:", StringComparison.InvariantCultureIgnoreCase);
                                if (test == 0)
                                {
                                    networkAddress = network.Substring("ncacn_ip_tcp:".Length);
                                    break;
                                }
                            }

                            // A server counts as local when any address resolved from its network
                            // address equals any address of this machine.
                            bool isLocalMachine = false;
                            IPConfig serverNetwork = new IPConfig();
                            try
                            {
                                // Resolution failures are only logged as warnings, leaving
                                // isLocalMachine false while the server is still processed.
                                IPAddress[] serverIpAddresses = IPConfig.GetIPAddressesFromUnknownDataSource(networkAddress);
                                // Nested scan over the local and the resolved addresses; the
                                // `!isLocalMachine` conditions stop both loops on the first match.
                                for (int i = 0, iLen = serverNetwork.IPAddresses.Length; !isLocalMachine && i != iLen; i++)
                                {
                                    for (int j = 0, jLen = serverIpAddresses.Length; !isLocalMachine && j != jLen; j++)
                                    {
                                        isLocalMachine = serverIpAddresses[j].Equals(serverNetwork.IPAddresses[i]);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                if (ExceptionLog.Enabled)
                                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Warning);
                            }

                            // The version comes from the serialNumber text and defaults to
                            // Unknown; an Unknown version makes the server fail the check below,
                            // so it is skipped.
                            ExchangeServerVersionEnum version = ExchangeServerVersionEnum.Unknown;
                            string serialNumber = ResultPropertyHelper.GetString(serverObjectProperties, "serialNumber");
                            if (!string.IsNullOrEmpty(serialNumber))
                            {
                                // Order matters for the 15.x values: "Version 15.0" and "Version
                                // 15.1" are tested before the general "Version 15." prefix. For
                                // example "Version 15.2 (Build ...)" matches neither specific test
                                // and becomes Exchange2019.
                                if (serialNumber.StartsWith("Version 6.5", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    version = ExchangeServerVersionEnum.Exchange2003;
                                }
                                else if (serialNumber.StartsWith("Version 6.0", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    version = ExchangeServerVersionEnum.Exchange2000;
                                }
                                else if (serialNumber.StartsWith("Version 8.", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    version = ExchangeServerVersionEnum.Exchange2007;
                                }
                                else if (serialNumber.StartsWith("Version 14.", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    version = ExchangeServerVersionEnum.Exchange2010;
                                }
                                else if (serialNumber.StartsWith("Version 15.0", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    version = ExchangeServerVersionEnum.Exchange2013;
                                }
                                else if (serialNumber.StartsWith("Version 15.1", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    version = ExchangeServerVersionEnum.Exchange2016;
                                }
                                else if (serialNumber.StartsWith("Version 15.", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    version = ExchangeServerVersionEnum.Exchange2019;
                                }
                            }

                            ConfigurationFileSection configurationFileSection = null;
                            // Servers are processed only with a known version, a distinguished
                            // name, a role and a name; a role of int.MinValue is treated as
                            // missing.
                            if (version != ExchangeServerVersionEnum.Unknown && !string.IsNullOrEmpty(distinguishedName) && serverRole != int.MinValue && !string.IsNullOrEmpty(serverName))
                            {
                                ExchangeServerInstance serverInstance = null;
                                // Removes the server's own RDN to get its parent container. For
                                // example "CN=EX1,CN=Servers,CN=..." with name "EX1" becomes
                                // "CN=Servers,CN=...", and the SMTP search below covers that whole
                                // subtree.
                                string smtpRegistryPath = distinguishedName.Replace("CN=" + serverName + ",", string.Empty);
                                using (DirectoryEntry smtpRegistryRoot = CreateDirectoryEntry(smtpRegistryPath))
                                {
                                    // SMTP endpoints come from the first of three sources that
                                    // yields any: the configuration section, then the directory,
                                    // then the loopback default.
                                    ExchangeServerResourceDirectory<ExchangeServerSMTPInstance> smtpServerDirectory = new ExchangeServerResourceDirectory<ExchangeServerSMTPInstance>();

                                    // Probe for explicitly configured SMTP instance
                                    configurationFileSection = GetConfigurationFileSectionHelper(rootServerConfigSections, serverName);
                                    // A section counts as matching when its DirectorySettings
                                    // entry has this server's name; its SMTP value is used as the
                                    // host.
                                    if (configurationFileSection != null)
                                    {
                                        string adminServerUri = configurationFileSection.GetString("SMTP", string.Empty);
                                        if (!string.IsNullOrEmpty(adminServerUri))
                                        {
                                            // Port defaults to 25 when the section has no Port
                                            // value.
                                            int port = configurationFileSection.GetInt32("Port", 25);
                                            smtpServerDirectory.AddRegistration(new ExchangeServerSMTPInstance(adminServerUri, port, true));
                                        }
                                    }

                                    // Directory fallback, used only when the configuration gave no
                                    // SMTP host.
                                    if (smtpServerDirectory.Count == 0)
                                    {
                                        // Fall back to ExcahgeServerSMTPInstance(s)
                                        foreach (SearchResult smtpVirtualServer in ActiveDirectoryHelper.SearchObjects(smtpRegistryRoot, LDAP_SEARCH_EXCHANGE_SERVER_SMTP_VIRTUAL_SERVER, LDAP_SEARCH_EXCHANGE_SERVER_SMTP_VIRTUAL_SERVER_PROPERTIES, true, SearchScope.Subtree))
                                        {
                                            ResultPropertyCollection smtpVirtualServerResultProperties = smtpVirtualServer.Properties;

                                            // int.MinValue marks "no port found"; a virtual server
                                            // without bindings keeps it and is not registered.
                                            int smtpPortNumber = int.MinValue;
                                            // The hostname falls back to this machine's host name
                                            // when the virtual server has no FQDN attribute.
                                            string smtpHostname = ResultPropertyHelper.GetString(smtpVirtualServerResultProperties, "msExchSmtpFullyQualifiedDomainName") ?? serverNetwork.HostName;
                                            string smtpValues = ResultPropertyHelper.GetString(smtpVirtualServerResultProperties, "msExchServerBindings");
                                            if (smtpValues != null)
                                            {
                                                // Strips a leading colon and a trailing colon from
                                                // the binding before parsing it as the port. The
                                                // second value is a Substring length, not an index.
                                                // For ":25:" the start is 1 and the length is 4 − 1
                                                // − 1 = 2, giving "25".
                                                int startIndex = smtpValues[0] == ':' ? 1 : 0;
                                                int endIndex = smtpValues[smtpValues.Length - 1] == ':' ? smtpValues.Length - 1 - startIndex : smtpValues.Length - startIndex;
                                                // Any binding that does not parse as a bare number,
                                                // such as one that still holds an address part,
                                                // falls back to port 25.
                                                if (!int.TryParse(smtpValues.Substring(startIndex, endIndex), out smtpPortNumber))
                                                {
                                                    smtpPortNumber = 25;
                                                }
                                            }

                                            // The third constructor argument is true only when the
                                            // SMTP hostname equals the server's network address,
                                            // compared case-insensitively.
                                            if (!string.IsNullOrEmpty(smtpHostname) && smtpPortNumber != int.MinValue)
                                            {
                                                smtpServerDirectory.AddRegistration(new ExchangeServerSMTPInstance(smtpHostname, smtpPortNumber, Functions.StringCompareIgnoreCase(smtpHostname, networkAddress)));
                                            }
                                        }
                                    }

                                    // Last resort: loopback on port 25, so every processed server
                                    // has at least one SMTP registration.
                                    if (smtpServerDirectory.Count == 0)
                                    {
                                        smtpServerDirectory.AddRegistration(new ExchangeServerSMTPInstance("127.0.0.1", 25, true));
                                    }

                                    // Sorted once after all registrations are added, in whatever
                                    // order ExchangeServerSMTPInstance defines.
                                    smtpServerDirectory.Sort();

                                    // Versions 2007 to 2019 take the EWS path; 2000 and 2003 take
                                    // the HTTP virtual server path in the else branch.
                                    if (version == ExchangeServerVersionEnum.Exchange2007 || version == ExchangeServerVersionEnum.Exchange2010 || version == ExchangeServerVersionEnum.Exchange2013 || version == ExchangeServerVersionEnum.Exchange2016 || version == ExchangeServerVersionEnum.Exchange2019)
                                    {
                                        if (version == ExchangeServerVersionEnum.Exchange2010 || version == ExchangeServerVersionEnum.Exchange2013 || version == ExchangeServerVersionEnum.Exchange2016 || version == ExchangeServerVersionEnum.Exchange2019)
                                        {
                                            // PowerShell endpoints apply from 2010 on: the
                                            // configured powerShellUrl first, directory discovery
                                            // only when that yields nothing.
                                            ExchangeServerResourceDirectory<ExchangeServerPowerShellInstance> powerShellServerDirectory = new ExchangeServerResourceDirectory<ExchangeServerPowerShellInstance>();

                                            // Probe for PellaLor Administration service instance
                                            configurationFileSection = GetConfigurationFileSectionHelper(rootServerConfigSections, serverName);
                                            if (configurationFileSection != null)
                                            {
                                                string powerShellUrl = configurationFileSection.GetString("powerShellUrl", string.Empty);
                                                if (!string.IsNullOrEmpty(powerShellUrl))
                                                {
                                                    // The configured URL must be absolute, or the Uri
                                                    // constructor throws and the whole server is dropped
                                                    // by the per-server catch.
                                                    Uri uri = new Uri(powerShellUrl);
                                                    powerShellServerDirectory.AddRegistration(new ExchangeServerPowerShellInstance(uri, Functions.StringCompareIgnoreCase(uri.Host, networkAddress)));
                                                }
                                            }

                                            if (powerShellServerDirectory.Count == 0)
                                            {
                                                // Fall back to ExchangeServerPowerShellInstances
                                                using (DirectoryEntry powerShellRegistryRoot = CreateDirectoryEntry(distinguishedName))
                                                {
                                                    // Unlike the SMTP search, this one starts at the
                                                    // server's own object, so only virtual directories
                                                    // beneath this server are found. Each
                                                    // msExchInternalHostName is parsed as an absolute
                                                    // URI.
                                                    foreach (SearchResult powerShellVirtualServer in ActiveDirectoryHelper.SearchObjects(powerShellRegistryRoot, LDAP_SEARCH_EXCHANGE_2010_SERVER_POWERSHELL_VIRTUAL_SERVER, LDAP_SEARCH_EXCHANGE_2010_SERVER_POWERSHELL_VIRTUAL_SERVER_PROPERTIES, true, SearchScope.Subtree))
                                                    {
                                                        ResultPropertyCollection powerShellVirtualServerResultProperties = powerShellVirtualServer.Properties;

                                                        string psUri = ResultPropertyHelper.GetString(powerShellVirtualServerResultProperties, "msExchInternalHostName");
                                                        if (!string.IsNullOrEmpty(psUri))
                                                        {
                                                            Uri uri = new Uri(psUri);
                                                            powerShellServerDirectory.AddRegistration(new ExchangeServerPowerShellInstance(uri, Functions.StringCompareIgnoreCase(uri.Host, networkAddress)));
                                                        }
                                                    }
                                                }
                                            }
                                            // Sorted before the directory is handed to the server
                                            // instance constructed below.
                                            powerShellServerDirectory.Sort();

                                            // Probe for PellaLor Administation service instance
                                            configurationFileSection = GetConfigurationFileSectionHelper(rootServerConfigSections, serverName);
                                            // Configuration values override the directory values
                                            // for these five fields. This happens after SMTP and
                                            // PowerShell discovery, so those used the directory
                                            // values, while the EWS search further down uses the
                                            // overridden distinguishedName. A field missing from
                                            // the section keeps its current value.
                                            if (configurationFileSection != null)
                                            {
                                                distinguishedName = configurationFileSection.GetString("distinguishedName", distinguishedName);
                                                exchageLegacyDN = configurationFileSection.GetString("legacyExchangeDN", exchageLegacyDN);
                                                networkAddress = configurationFileSection.GetString("networkAddress", networkAddress);
                                                serverRole = configurationFileSection.GetInt32("role", serverRole);
                                                isLocalMachine = configurationFileSection.GetBoolean("isLocalMachine", isLocalMachine);
                                            }

                                            // The constructor is chosen by version. Role 1 becomes
                                            // FrontEnd and any other value BackEnd, and the shared
                                            // EWS directory and the sorted PowerShell directory
                                            // are passed in.
                                            if (version == ExchangeServerVersionEnum.Exchange2010)
                                            {
                                                // Create server 2010 Instance
                                                serverInstance = new ExchangeServer2010Instance
                                                (
                                                serverName,
                                                distinguishedName,
                                                exchageLegacyDN,
                                                serverRole == 1 ? ExchangeServerRoleTypeEnum.FrontEnd : ExchangeServerRoleTypeEnum.BackEnd,
                                                networkAddress,
                                                isLocalMachine,
                                                smtpServerDirectory,
                                                ewsServerDirectory,
                                                powerShellServerDirectory
                                                );
                                            }
                                            else if (version == ExchangeServerVersionEnum.Exchange2013)
                                            {
                                                // Create server 2013 Instance
                                                serverInstance = new ExchangeServer2013Instance
                                                (
                                                serverName,
                                                distinguishedName,
                                                exchageLegacyDN,
                                                serverRole == 1 ? ExchangeServerRoleTypeEnum.FrontEnd : ExchangeServerRoleTypeEnum.BackEnd,
                                                networkAddress,
                                                isLocalMachine,
                                                smtpServerDirectory,
                                                ewsServerDirectory,
                                                powerShellServerDirectory
                                                );
                                            }
                                            else if (version == ExchangeServerVersionEnum.Exchange2016)
                                            {
                                                // Create server 2016 Instance
                                                serverInstance = new ExchangeServer2016Instance
                                                (
                                                serverName,
                                                distinguishedName,
                                                exchageLegacyDN,
                                                serverRole == 1 ? ExchangeServerRoleTypeEnum.FrontEnd : ExchangeServerRoleTypeEnum.BackEnd,
                                                networkAddress,
                                                isLocalMachine,
                                                smtpServerDirectory,
                                                ewsServerDirectory,
                                                powerShellServerDirectory
                                                );
                                            }
                                            else if (version == ExchangeServerVersionEnum.Exchange2019)
                                            {
                                                // Create server 2019 Instance
                                                serverInstance = new ExchangeServer2019Instance
                                                (
                                                serverName,
                                                distinguishedName,
                                                exchageLegacyDN,
                                                serverRole == 1 ? ExchangeServerRoleTypeEnum.FrontEnd : ExchangeServerRoleTypeEnum.BackEnd,
                                                networkAddress,
                                                isLocalMachine,
                                                smtpServerDirectory,
                                                ewsServerDirectory,
                                                powerShellServerDirectory
                                                );
                                            }
                                        }
                                        else if (version == ExchangeServerVersionEnum.Exchange2007)
                                        {
                                            // Probe for PellaLor Administation service instance
                                            configurationFileSection = GetConfigurationFileSectionHelper(rootServerConfigSections, serverName);
                                            if (configurationFileSection != null)
                                            {
                                                distinguishedName = configurationFileSection.GetString("distinguishedName", distinguishedName);
                                                exchageLegacyDN = configurationFileSection.GetString("legacyExchangeDN", exchageLegacyDN);
                                                networkAddress = configurationFileSection.GetString("networkAddress", networkAddress);
                                                serverRole = configurationFileSection.GetInt32("role", serverRole);
                                                isLocalMachine = configurationFileSection.GetBoolean("isLocalMachine", isLocalMachine);
                                            }

                                            // Create server 2007 Instance
                                            serverInstance = new ExchangeServer2007Instance
                                            (
                                            serverName,
                                            distinguishedName,
                                            exchageLegacyDN,
                                            serverRole == 1 ? ExchangeServerRoleTypeEnum.FrontEnd : ExchangeServerRoleTypeEnum.BackEnd,
                                            networkAddress,
                                            isLocalMachine,
                                            smtpServerDirectory,
                                            ewsServerDirectory
                                            );

                                        }

                                        // The server instance exists before any EWS endpoint is
                                        // added, so each EWS registration can refer back to it.
                                        bool useFallbackAutodetect = true;

                                        // Probe for explicit Exchange Web Service instance
                                        configurationFileSection = GetConfigurationFileSectionHelper(rootServerConfigSections, serverName);
                                        // An explicit ewsWebsite value replaces directory
                                        // discovery entirely for this server.
                                        if (configurationFileSection != null)
                                        {
                                            string explicitWebService = configurationFileSection.GetString("ewsWebsite", string.Empty);
                                            if (!string.IsNullOrEmpty(explicitWebService))
                                            {
                                                // The value must be an absolute URI, or parsing
                                                // throws; OriginalString keeps the text exactly as
                                                // written rather than a normalized form.
                                                Uri uri = new Uri(explicitWebService);
                                                ewsServerDirectory.AddRegistration(new ExchangeServerEWSInstance(version, uri.OriginalString, serverInstance));
                                                useFallbackAutodetect = false;
                                            }
                                        }

                                        // Directory discovery walks the virtual directories under
                                        // the server's distinguished name, which may have been
                                        // replaced by the configuration above.
                                        if (useFallbackAutodetect)
                                        {
                                            // Fall back on AD discovery
                                            using (DirectoryEntry ewsRegistryRoot = CreateDirectoryEntry(distinguishedName))
                                            {
                                                // Each virtual directory can add up to three
                                                // registrations: internal, NLB-bypass and external
                                                // host name, each only when present. Every value has
                                                // to be an absolute URI.
                                                foreach (SearchResult ewsVirtualDirectory in ActiveDirectoryHelper.SearchObjects(ewsRegistryRoot, LDAP_SEARCH_EXCHANGE_2007_SERVER_HTTP_VIRTUAL_SERVER, LDAP_SEARCH_EXCHANGE_2007_SERVER_HTTP_VIRTUAL_SERVER_PROPERTIES, true, SearchScope.Subtree))
                                                {
                                                    ResultPropertyCollection ewsUriResultProperties = ewsVirtualDirectory.Properties;

                                                    string hostName = ResultPropertyHelper.GetString(ewsUriResultProperties, "msExchInternalHostName");
                                                    if (!string.IsNullOrEmpty(hostName))
                                                    {
                                                        Uri uri = new Uri(hostName);
                                                        ewsServerDirectory.AddRegistration(new ExchangeServerEWSInstance(version, uri.OriginalString, serverInstance));
                                                    }

                                                    hostName = ResultPropertyHelper.GetString(ewsUriResultProperties, "msExchInternalNLBBypassHostName");
                                                    if (!string.IsNullOrEmpty(hostName))
                                                    {
                                                        Uri uri = new Uri(hostName);
                                                        ewsServerDirectory.AddRegistration(new ExchangeServerEWSInstance(version, uri.OriginalString, serverInstance));
                                                    }

                                                    hostName = ResultPropertyHelper.GetString(ewsUriResultProperties, "msExchExternalHostName");
                                                    if (!string.IsNullOrEmpty(hostName))
                                                    {
                                                        Uri uri = new Uri(hostName);
                                                        ewsServerDirectory.AddRegistration(new ExchangeServerEWSInstance(version, uri.OriginalString, serverInstance));
                                                    }
                                                }
                                            }
                                        }

                                        // Sorting happens after every server's additions, so this
                                        // shared directory ends up sorted after the last
                                        // 2007-or-later server is processed.
                                        ewsServerDirectory.Sort();

                                    }
                                    else if (version == ExchangeServerVersionEnum.Exchange2003 || version == ExchangeServerVersionEnum.Exchange2000)
                                    {
                                        string emailDomain = string.Empty;
                                        string[] httpServerBindings = new string[0];
                                        string exchangeWebServiceUri = string.Empty;
                                        // 2000/2003 servers keep their HTTP virtual server under
                                        // CN=http,CN=Protocols below the server object, and only
                                        // its direct children are searched. Without one, no
                                        // instance is created and the server is left out.
                                        using (DirectoryEntry httpRegistryRoot = CreateDirectoryEntry("CN=http,CN=Protocols," + distinguishedName))
                                        {
                                            // Find which WebService to connect to;
                                            SearchResult virtualServer = ActiveDirectoryHelper.SearchSingleObject(httpRegistryRoot, LDAP_SEARCH_EXCHANGE_2000_2003_SERVER_HTTP_VIRTUAL_SERVER, LDAP_SEARCH_EXCHANGE_2000_2003_SERVER_HTTP_VIRTUAL_SERVER_PROPERTIES, true, SearchScope.OneLevel);
                                            if (virtualServer != null)
                                            {
                                                ResultPropertyCollection virtualServerResultProperties = virtualServer.Properties;
                                                // The default email domain comes from the virtual
                                                // server first; the recipient policy is consulted
                                                // only when that attribute is empty.
                                                emailDomain = ResultPropertyHelper.GetString(virtualServerResultProperties, "msExchDefaultDomain");

                                                string serverBinding = ResultPropertyHelper.GetString(virtualServerResultProperties, "msExchServerBindings");
                                                if (!string.IsNullOrEmpty(serverBinding))
                                                {
                                                    httpServerBindings = serverBinding.Split(new string[] { ":" }, StringSplitOptions.None);

                                                    // Try hostname (httpServerBindings[2])
                                                    if (!string.IsNullOrEmpty(httpServerBindings[2]))
                                                    {
                                                        exchangeWebServiceUri = exchangeWebServiceUri + httpServerBindings[2];
                                                    }
                                                    // Try IP address
                                                    else if (!string.IsNullOrEmpty(httpServerBindings[0]))
                                                    {
                                                        exchangeWebServiceUri = exchangeWebServiceUri + httpServerBindings[0];
                                                    }
                                                    else
                                                    {
                                                        // Last resort try AD distinghuishes name server address?
                                                        exchangeWebServiceUri = exchangeWebServiceUri + networkAddress;
                                                    }

                                                    // Add port
                                                    exchangeWebServiceUri = exchangeWebServiceUri + ":" + httpServerBindings[1];

                                                    // Add path to exhcange web service
                                                    exchangeWebServiceUri += "/exchange/";
                                                }
                                                else
                                                {
                                                    // Last resort try AD distinghuishes name server address?
                                                    exchangeWebServiceUri += networkAddress;
                                                    exchangeWebServiceUri += "/exchange/";
                                                }

                                                // Reads gatewayProxy from the first recipient policy
                                                // in the configuration context; the search result is
                                                // used directly, so the policy has to exist.
                                                if (string.IsNullOrEmpty(emailDomain))
                                                {
                                                    using (DirectoryEntry defaultDomainRegistryRoot = CreateDirectoryEntry(ContextInformation.DefaultConfigurationContext))
                                                    {
                                                        // Takes the first proxy address whose prefix is
                                                        // "SMTP:", compared case-insensitively, so "smtp:"
                                                        // entries match too.
                                                        foreach (string gatewayProxyAlias in ResultPropertyHelper.GetStringArray(ActiveDirectoryHelper.SearchSingleObject(defaultDomainRegistryRoot, LDAP_SEARCH_EXCHANGESERVER_DEFAULT_DOMAIN, LDAP_SEARCH_EXCHANGESERVER_DEFAULT_DOMAIN_PROPERTIES).Properties, "gatewayProxy"))
                                                        {
                                                            int test = gatewayProxyAlias.IndexOf("SMTP:", StringComparison.InvariantCultureIgnoreCase);
                                                            if (test == 0)
                                                            {
                                                                // Skips the prefix plus one more character. For
                                                                // example "SMTP:@example.com" gives "example.com".
                                                                emailDomain = gatewayProxyAlias.Substring("SMTP:".Length + 1);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }

                                                // 2003 servers read an extra configuration flag that
                                                // 2000 servers don't have; it defaults to false when
                                                // absent.
                                                if (version == ExchangeServerVersionEnum.Exchange2003)
                                                {
                                                    bool forceDisableSupportLifetimeIntegration = false;

                                                    // Probe for PellaLor Administation service instance
                                                    configurationFileSection = GetConfigurationFileSectionHelper(rootServerConfigSections, serverName);
                                                    if (configurationFileSection != null)
                                                    {
                                                        forceDisableSupportLifetimeIntegration = configurationFileSection.GetBoolean("forceDisableSupportLifetimeIntegration", forceDisableSupportLifetimeIntegration);
                                                    }

                                                    // 2000/2003 instances get the SMTP directory and the
                                                    // email domain but no EWS or PowerShell directories.
                                                    serverInstance = new ExchangeServer2003Instance
                                                    (
                                                    serverName,
                                                    distinguishedName,
                                                    exchageLegacyDN,
                                                    serverRole == 1 ? ExchangeServerRoleTypeEnum.FrontEnd : ExchangeServerRoleTypeEnum.BackEnd,
                                                    networkAddress,
                                                    emailDomain,
                                                    isLocalMachine,
                                                    smtpServerDirectory,
                                                    forceDisableSupportLifetimeIntegration
                                                    );
                                                }
                                                else if (version == ExchangeServerVersionEnum.Exchange2000)
                                                {
                                                    serverInstance = new ExchangeServer2000Instance
                                                    (
                                                    serverName,
                                                    distinguishedName,
                                                    exchageLegacyDN,
                                                    serverRole == 1 ? ExchangeServerRoleTypeEnum.FrontEnd : ExchangeServerRoleTypeEnum.BackEnd,
                                                    networkAddress,
                                                    emailDomain,
                                                    isLocalMachine,
                                                    smtpServerDirectory
                                                    );
                                                }
                                            }
                                        }
                                    }
                                }

                                // Null when the version branch built nothing, for example a
                                // 2000/2003 server without an HTTP virtual server.
                                if (serverInstance != null)
                                {
                                    // Skip keeps the server out of the list but does not stop
                                    // Forced below, so a skipped server can still become the local
                                    // instance.
                                    bool skipRegistrationEntry = false;
                                    // Probe for PellaLor Administation service instance
                                    configurationFileSection = GetConfigurationFileSectionHelper(rootServerConfigSections, serverName);
                                    if (configurationFileSection != null)
                                    {
                                        skipRegistrationEntry = configurationFileSection.GetBoolean("Skip", false);
                                    }
                                    if (!skipRegistrationEntry)
                                    {
                                        _serverList.Add(serverInstance);
                                    }

                                    // Ensure that the correct configuration instance is used
                                    if (configurationFileSection != null && configurationFileSection.GetBoolean("Forced", false))
                                    {
                                        // When several sections set Forced, the last such server
                                        // in search order wins.
                                        forcedExchangeServerInstance = serverInstance;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures for one server are logged as critical, and the loop goes on
                            // with the next server object.
                            if (ExceptionLog.Enabled)
                                ExceptionLog.Publish(ex, ExceptionLevelEnum.Critical);
                        }
                    }// All Exchange Servers

                    // Without a forced server, the local instance is the local-machine server with
                    // the greatest ExchangeVersion. For example, a local 2010 and a local 2016
                    // server give the 2016 one.
                    if (forcedExchangeServerInstance == null)
                    {
                        foreach (ExchangeServerInstance exchangeServerInstance in _serverList)
                        {
                            if (exchangeServerInstance.IsLocalMachine)
                            {
                                // _localInstance is not reset before this loop; this build can
                                // only replace it when it is null or of a lower version.
                                if (_localInstance == null || _localInstance.ExchangeVersion < exchangeServerInstance.ExchangeVersion)
                                {
                                    _localInstance = exchangeServerInstance;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A forced server is taken as local whether or not its addresses matched
                        // this machine.
                        _localInstance = forcedExchangeServerInstance;
                    }

                    // One verbose activity entry per registered server, using its ToString output.
                    foreach (ExchangeServerInstance exchangeServerInstance in _serverList)
                    {
                        if (ActivityLog.Enabled)
                        {
                            ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Verbose, "Found Exchange Server Registration:" + System.Environment.NewLine + exchangeServerInstance.ToString() + System.Environment.NewLine);
                        }
                    }

                    // Runs the version-specific endpoint checks on every 2007-or-later server. The
                    // `as` casts match the version, because each version is built only by its own
                    // constructor above.
                    bool checkEWSSupport = false;
                    foreach (ExchangeServerInstance exchangeServer in _serverList)
                    {
                        switch (exchangeServer.ExchangeVersion)
                        {
                            case ExchangeServerVersionEnum.Exchange2007:
                                (exchangeServer as ExchangeServer2007Instance).EnsureEWSWebsiteConfiguration();
                                checkEWSSupport = true;
                                break;
                            case ExchangeServerVersionEnum.Exchange2010:
                                (exchangeServer as ExchangeServer2010Instance).EnsureEWSWebsiteConfiguration();
                                (exchangeServer as ExchangeServer2010Instance).EnsurePowershellWebsiteConfiguration();
                                checkEWSSupport = true;
                                break;
                            case ExchangeServerVersionEnum.Exchange2013:
                                (exchangeServer as ExchangeServer2013Instance).EnsureEWSWebsiteConfiguration();
                                (exchangeServer as ExchangeServer2013Instance).EnsurePowershellWebsiteConfiguration();
                                checkEWSSupport = true;
                                break;
                            case ExchangeServerVersionEnum.Exchange2016:
                                (exchangeServer as ExchangeServer2016Instance).EnsureEWSWebsiteConfiguration();
                                (exchangeServer as ExchangeServer2016Instance).EnsurePowershellWebsiteConfiguration();
                                checkEWSSupport = true;
                                break;
                            case ExchangeServerVersionEnum.Exchange2019:
                                (exchangeServer as ExchangeServer2019Instance).EnsureEWSWebsiteConfiguration();
                                (exchangeServer as ExchangeServer2019Instance).EnsurePowershellWebsiteConfiguration();
                                checkEWSSupport = true;
                                break;
                        }
                    }

                    // The EWS check runs only if at least one 2007-or-later server is registered.
                    if (checkEWSSupport)
                    {
                        // The reference server is the local instance, or else the highest-version
                        // server reporting SupportEWS. It stays null if none does.
                        ExchangeServerInstance exchangeServerInstance = _localInstance;
                        if (exchangeServerInstance == null)
                        {
                            foreach (ExchangeServerInstance exchangeServer in _serverList)
                            {
                                if (exchangeServer.SupportEWS)
                                {
                                    if (exchangeServerInstance == null || exchangeServerInstance.ExchangeVersion < exchangeServer.ExchangeVersion)
                                    {
                                        exchangeServerInstance = exchangeServer;
                                    }
                                }
                            }
                        }

                        // The shared EWS directory, both chosen instances and the system-account
                        // validation result all go to the static check.
                        PellaLor.Exchange.Platform.Exchange.Server.ExchangeServer2007Instance.CheckEWSWebsites(ewsServerDirectory, exchangeServerInstance, _localInstance, validatedSystemAccount);
                    }

                    // Start cache countdown
                    UseCachedValues = true;
                }// Not using cached values
            }
            catch (Exception ex)
            {
                // Errors that escape the per-server loop, such as a failed context lookup or
                // configuration read, are logged as critical and not rethrown, so callers continue
                // with whatever list exists.
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Critical);
                }
            }
            finally
            {
                // The root entry is the only directory entry not in a using block, so it is closed
                // and disposed here on both the success and the failure path.
                if (rootContext != null)
                {
                    rootContext.Close();
                    rootContext.Dispose();
                    rootContext = null;
                }

                if (configurationManager != null)
                {
                    configurationManager.Dispose();
                    configurationManager = null;
                }
                
                // Releases the lock taken at the start of the try; every exit from the build
                // passes through here.
                SyncObject.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Returns the first DirectorySettings entry whose name matches the server name
        /// case-insensitively, looking only at the first DirectorySettings child of each Server
        /// section. Returns null when no section matches or the list is empty.
        /// </summary>
        private static ConfigurationFileSection GetConfigurationFileSectionHelper(List<ConfigurationFileSection> rootServerConfigSections, string serverName)
        {
            foreach (ConfigurationFileSection serverConfigSection in rootServerConfigSections)
            {
                var directorySettings = serverConfigSection.GetSection("DirectorySettings");
                if (directorySettings.Count != 0 && Functions.StringCompareIgnoreCase(directorySettings[0].GetString("name", string.Empty), serverName))
                {
                    return directorySettings[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Picks the server for a user. With exactly one server it is returned without checking
        /// ownership; otherwise the first server, in list order, whose IsMailboxOwner accepts the
        /// user. Returns null when none does or the list is empty.
        /// </summary>
        public ExchangeServerInstance GetExchangeServer(IExchangeUser user)
        {
            // The expiry check here is outside the lock; BuildServerList repeats it under the
            // writer lock, so concurrent callers cause only one rebuild.
            if (!UseCachedValues)
            {
                BuildServerList();
            }

            // A reader lock is enough here because this method rebuilds before taking it rather
            // than inside it.
            using (ReaderWriterLockManager l = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Reader))
            {
                int serverCount = _serverList.Count;

                if (serverCount == 1)
                {
                    return _serverList[0];
                }

                for (int i = 0; i != serverCount; i++)
                {
                    ExchangeServerInstance serverInstance = _serverList[i];
                    if (serverInstance.IsMailboxOwner(user))
                    {
                        return serverInstance;
                    }
                }
            }

            return null;
        }

        public ReadOnlyCollection<ExchangeServerInstance> ServerList
        {
            get
            {
                ReadOnlyCollection<ExchangeServerInstance> serverList;

                // The writer lock, as a rebuild takes it: two threads holding the reader lock would each wait
                // for the other to release it.
                using (ReaderWriterLockManager l = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Writer))
                {
                    if (!UseCachedValues)
                    {
                        BuildServerList();
                    }
                    // The wrapper is taken while the lock is held, but it is a view over the list
                    // object, not a copy.
                    serverList = _serverList.AsReadOnly();
                }

                return serverList;
            }
        }

        private ExchangeServerInstance _localInstance;
        /// <summary>
        /// The server chosen as local by the last build: the forced one from configuration, or the
        /// highest-version server whose addresses match this machine. Null if neither exists.
        /// </summary>
        public ExchangeServerInstance LocalExchangeServer
        {
            get
            {
                ExchangeServerInstance exchangeServerInstance;

                // The writer lock, as a rebuild takes it: two threads holding the reader lock would each wait
                // for the other to release it.
                using (ReaderWriterLockManager l = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Writer))
                {
                    if (!UseCachedValues)
                    {
                        BuildServerList();
                    }

                    // Read under the same lock as the rebuild, so a caller never sees a value from
                    // a build still in progress.
                    exchangeServerInstance = _localInstance;
                }

                return exchangeServerInstance;
            }
        }

        /// <summary>
        /// Disposes the lock and suppresses finalization, so the lock is disposed only once through
        /// this path.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing and nulling SyncObject leaves the instance unable to lock, so it must not be
        /// used after Dispose.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (SyncObject != null)
            {
                SyncObject.Dispose();
                SyncObject = null;
            }
        }

        /// <summary>
        /// Expires the cache at once; the next read rebuilds from the directory.
        /// </summary>
        public void ClearCache()
        {
            UseCachedValues = false;
        }

        /// <summary>
        /// Handler for the clear-cache event; it does the same as ClearCache.
        /// </summary>
        private void ClearCacheFired(object sender, EventArgs e)
        {
            ClearCache();
        }

        /// <summary>
        /// Shared lock over _serverList, _localInstance, _contextInformation and _cacheTimeOut;
        /// BuildServerList and the UseCachedValues setter write under its writer lock.
        /// </summary>
        private IReaderWriterLock SyncObject = new ReaderWriterLock();

        /// <summary>
        /// Handler for the directory-settings event: it drops the list and the context so the next
        /// build uses the new settings.
        /// </summary>
        private void OnSettingsUpdated(object sender, EventArgs e)
        {
            UseCachedValues = false;
        }
    }
}
