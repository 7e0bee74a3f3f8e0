/*
 * Keeps the gateway's inbound and outbound SMTP routes. It loads the saved route list, builds one
 * SMTP listener per enabled inbound route, and maps outbound domains to routes for fast lookup.
 * Settings go through GetSettings and SetSettings, which store the list in the data manager and
 * broadcast it to other instances; a cluster update or a Refresh leads back to LoadSettings, which
 * rebuilds the connector lists and the domain map. Outbound lookups try the domain map first, then
 * an MX search that can match an existing route by address, or create one and optionally save it.
 * A reader-writer lock guards the shared lists and map, and a timed checker periodically tests
 * each enabled outbound route through a small worker queue.
 */
namespace PellaLor.MailGateway.Net.Routing
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Threading;

    using PellaLor.Common;
    using PellaLor.Common.Data;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Diagnostics;
    using PellaLor.Common.IO;
    using PellaLor.Common.Net;
    using PellaLor.Common.Net.Distributed;
    using PellaLor.Common.Net.Distributed.Messaging.Commands;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Security;
    using PellaLor.Common.Threading;
    using PellaLor.MailGateway.Data;
    using PellaLor.MailGateway.Net.Mail;
    using PellaLor.MailGateway.Processing;
    using PellaLor.MailGateway.Processing.Transaction;
    using PellaLor.Common.Security.Mono.Math;

    // RoutingManager
    /// <summary>
    /// Configuration and registry of routes to/from MailGateway.
    /// </summary>
    internal sealed class RoutingManager : ClusterAwareObject, IConfigurable, ISingleton
    {
        #region Fields

        /// <summary>
        /// Formatted with "N" in ClusterObjectKeys, which yields 32 hex digits without hyphens;
        /// that string is the only cluster key this object reports.
        /// </summary>
        private const string SW_MODULE_GUID = "{237E3FFC-E4C4-41B4-843F-2551347AB26E}";
        private const RoutingSettingEnum DEFAULT_LOOKUP_ROUTINGSETTING = RoutingSettingEnum.UseExistingRoutings;
        /// <summary>
        /// Used both to publish and subscribe the distributed channel in the constructor and as the
        /// tag of the command SetSettings sends to other instances.
        /// </summary>
        private const string EVENTTAG_ROUTINGMANAGER_SETSETTINGS = "ROUTINGSETSETTINGS";
        private const string DEFAULT_INBOUND_ROUTE_NAME = "Default inbound route";
        private const string DEFAULT_OUTBOUND_ROUTE_NAME = "Default outbound route";
        private const int DEFAULT_DOMAINROUTEMAP_TIMEOUTSECONDS = 600;
        internal const string EVENTTAG_ROUTINGMANAGER_CREATE_NEW_USERGROUP_ROUTINGS = "ROUTINGCREATENEWUSERGROUPROUTINGS";
        internal const string EVENTTAG_ROUTINGMANAGER_DELETE_USERGROUP_ROUTINGS = "ROUTINGDELETENEWUSERGROUPROUTINGS";
        /// <summary>
        /// Each inbound entry wraps a RoutingEntry and, once built, its SMTP server. Refresh sets
        /// this to null before reloading, and Dispose leaves it null.
        /// </summary>
        private List<InboundRouteEntry> _inboundConnectors;
        /// <summary>
        /// Outbound routes by reference; RouteEntryChecker holds this same list, and the domain map
        /// values point at these entries.
        /// </summary>
        private List<RoutingEntry> _outboundConnectors;
        /// <summary>
        /// Lowercased domain keys, possibly containing "*", mapped to outbound routes; replaced as
        /// a whole on every rebuild in LoadSettings.
        /// </summary>
        private DomainRouteMap _domainRouteMap = new DomainRouteMap();
        /// <summary>
        /// Guards the connector lists and the domain map; RouteEntryChecker also takes it through
        /// Current while it enqueues routes.
        /// </summary>
        private IReaderWriterLock SyncObject = new PellaLor.Common.Threading.ReaderWriterLock();
        /// <summary>
        /// True from BeginListening until EndListening; LoadSettings reads it to choose between a
        /// full Refresh and a plain rebuild.
        /// </summary>
        private bool _isListening;
        /// <summary>
        /// Cached string forms of this machine's IP addresses; together with _dnsServers, null
        /// means not loaded yet or loading failed.
        /// </summary>
        private List<string> _serverIpAddresses;
        private List<string> _dnsServers;
        private RouteEntryChecker _routeEntryChecker;
        /// <summary>
        /// Created eagerly, so the constructor, including LoadSettings, runs when the type is first
        /// used; Dispose sets it back to null.
        /// </summary>
        private static RoutingManager _instance = new RoutingManager();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// A private constructor that was required to define since a default constructor would have been end up as public.
        /// </summary>
        private RoutingManager() : base()
            
        {
            // Registers the instance with the singleton disposer; DisposeStrategy reports that
            // disposal happens on app domain shutdown.
            SingletonDisposer.Current.Register(this, true);
            // Settings load before any event subscription, so the lists and domain map exist
            // before a handler can run.
            this.LoadSettings();
            // Set up a cluster notification channel
            DistributedEventPool.Current.Publish(
                EVENTTAG_ROUTINGMANAGER_SETSETTINGS);
            // Settings broadcast by other instances arrive at SetSettingsFired, which stores them
            // locally only, so nothing is sent back out.
            DistributedEventPool.Current.Subscribe(
                EVENTTAG_ROUTINGMANAGER_SETSETTINGS,
                this.SetSettingsFired);

            SolutionEventPool.Current.Publish(EVENTTAG_ROUTINGMANAGER_CREATE_NEW_USERGROUP_ROUTINGS);
            SolutionEventPool.Current.Publish(EVENTTAG_ROUTINGMANAGER_DELETE_USERGROUP_ROUTINGS);

            SolutionEventPool.Current.Subscribe(EVENTTAG_ROUTINGMANAGER_CREATE_NEW_USERGROUP_ROUTINGS, this.CreateRoutings);
            SolutionEventPool.Current.Subscribe(EVENTTAG_ROUTINGMANAGER_DELETE_USERGROUP_ROUTINGS, this.DeleteRoutings);
        }

        /// <summary>
        /// The destructor that will make sure we do some graceful finishing
        /// </summary>
        ~RoutingManager()
        {
            // Finalizer path: passes false to the shared Dispose, which frees the checker, inbound
            // servers and lock either way.
            this.Dispose(false);
        }

        #endregion Constructors
        #region Properties

        public override string[] ClusterObjectKeys
        {
            get
            {
                return new string[] { new Guid(SW_MODULE_GUID).ToString("N") };
            }
        }

        public static RoutingManager Current
        {
            get
            {
                return _instance;
            }
        }

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.OnAppDomainShutdown; }
        }

        #endregion Properties
        #region Methods

        /// <summary>
        /// Any update reported for this object's cluster key triggers a reload; if listeners are
        /// running, LoadSettings restarts them through Refresh.
        /// </summary>
        public override void OnClusterObjectUpdateCallback(string clusterObjectKey)
        {
            this.LoadSettings();
        }

        private void CreateRoutings(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Adds one outbound route per domain that PairDomainsAndSmtps could pair with an SMTP
        /// address, skipping domains already listed by an outbound route. The list is saved,
        /// distributed and refreshed only when at least one route was added.
        /// </summary>
        private void CreateRoutingsInternal(RoutingEntryData data)
        {
            SyncObject.AcquireWriterLock();
            try
            {                
                bool doSave = false;

                // GetSettings returns a list rebuilt from the live connectors when they are
                // loaded, otherwise the stored list.
                var routingList = (GetSettings() as RoutingList);
                // Only domains with an MX host resolving to one of the given SMTP addresses appear
                // here; unmatched domains get no route and no warning.
                var domainSmtpl = PairDomainsAndSmtps(data.Domains, data.SMTPIPAddresses);

                var newRoutes = new List<RoutingEntry>();
                foreach (var item in domainSmtpl)
                {
                    // create new route
                    var createRoute = true;
                    // Lowercased so the duplicate check and the new route's name and domain use
                    // one form, e.g. "Mail.ORG" is stored as "mail.org".
                    var domain = item.Key.ToLowerInvariant();

                    // check if the route already exists
                    foreach (var route in routingList)
                    {
                        // Only outbound routes count as duplicates; an inbound route listing the
                        // same domain doesn't stop creation.
                        if (route.Type == RoutingTypeEnum.Outbound && route.Domains.Contains(domain, false))
                        {
                            createRoute = false;
                            break;
                        }
                    }

                    if (createRoute)
                    {
                        var route = new RoutingEntry(Guid.NewGuid())
                        {
                            Type = RoutingTypeEnum.Outbound,
                            Name = domain,
                            UsergroupID = data.UsergroupID
                        };
                        // Port 25 is the standard SMTP port; the address starts in state Unknown
                        // until a connection check runs.
                        var address = new RoutingEntry.RouteAddressInformation(item.Value, 25, RoutingStateEnum.Unknown, false);

                        route.AddressList.Add(address);
                        route.Domains.Add(domain);

                        // Appended to the fetched list so the saved list contains both the
                        // existing routes and the new one.
                        routingList.Add(route);
                        newRoutes.Add(route);
                        doSave = true;
                    }
                    else if (ActivityLog.Enabled)
                    {
                        // A domain already served by an outbound route is skipped and only logged
                        // as a warning.
                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
                            ActivityStatusEnum.Warning,
                            string.Format("Routing entry for domain: {0} not created as it is already used", domain));
                    }
                }

                // Uses the public SetSettings, which saves locally, distributes to other instances
                // and calls Refresh.
                if (doSave)
                {
                    // saving modified routings
                    this.SetSettings(routingList);
                }
            }
            finally
            {
                SyncObject.ReleaseWriterLock();
            }
        }

        private static Dictionary<string, string> PairDomainsAndSmtps(string[] domains, string[] smtps)
        {
            var smptlist = new List<string>(smtps);
            var domainlist = new List<string>(domains.Length);
            List<string> lIpAddresses = null;
            Dictionary<string, string> mapper = new Dictionary<string, string>();
            IPConfig config = new IPConfig();

            // This machine's own addresses are collected so a domain whose MX points back here is
            // never paired.
            lIpAddresses = new List<string>(config.IPAddresses.Length);
            foreach (IPAddress address in config.IPAddresses)
            {
                lIpAddresses.Add(address.ToString());
            }

            for (int i = 0; i != domains.Length; ++i)
            {
                bool keygotted = false;
                string domainname = domains[i];
                // Repeated domain names are looked up once, which also keeps mapper.Add from
                // throwing on a duplicate key.
                if (!domainlist.Contains(domainname))
                {
                    domainlist.Add(domainname);
                    var resultSearch = MXLookup.GetMXRecords(domainname);

                    foreach (var item in resultSearch)
                    {
                        string[] hostIps = IPConfig.GetIPsFromDomainNameAsString(item.Exchange);
                        foreach (string key in hostIps)
                        {
                            if (smptlist.Contains(key))
                            {
                                if (!lIpAddresses.Contains(key))
                                {
                                    // After the first match keygotted is set, and both breaks
                                    // below end the search, so each domain gets at most one
                                    // address.
                                    mapper.Add(domainname, key);
                                    keygotted = true;
                                }
                            }

                            if (keygotted)
                                break;
                        }

                        if (keygotted)
                            break;
                    }

                }
            }

            return mapper;
        }

        private void DeleteRoutings(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds a new list holding every entry whose UsergroupID differs from the given ID, then
        /// saves it through the public SetSettings under the writer lock.
        /// </summary>
        private void DeleteRoutingsInternal(Guid usergroupID)
        {
            this.SyncObject.AcquireWriterLock();
            try
            {
                RoutingList origin = (this.GetSettings() as RoutingList);
                RoutingList newList = new RoutingList();
                bool changed = false;

                foreach (RoutingEntry entry in origin)
                {
                    if (entry.UsergroupID != usergroupID)
                    {
                        newList.Add(entry);
                        changed = true;
                    }
                }

                if (changed)
                {                    
                    // saving modified routings
                    this.SetSettings(newList);
                }
            }
            finally
            {
                SyncObject.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Under the writer lock it first disposes the connection checker. When listening, it hands
        /// over to Refresh, which stops listeners, clears both lists and calls back here with
        /// _isListening false, so that second pass takes the rebuild branch and Refresh then
        /// restarts listening. The rebuild branch splits the routes into inbound and outbound,
        /// builds an SMTP server for each enabled inbound route, refills the domain map and starts
        /// a new checker.
        /// </summary>
        private void LoadSettings()
        {
            this.SyncObject.AcquireWriterLock();
            try
            {
                // The old checker goes first so no timed check keeps running against a list that
                // is about to be replaced.
                if (this._routeEntryChecker != null)
                {
                    this._routeEntryChecker.Dispose();
                    this._routeEntryChecker = null;
                }

                if (this._isListening)
                {
                    this.Refresh();
                }
                else
                {
                    RoutingList list = (this.GetSettings() as RoutingList);

                    if (this._inboundConnectors != null)
                    {
                        // Disposing an inbound entry also disposes its SMTP server, so old
                        // listeners are released before new ones are built.
                        foreach (InboundRouteEntry entry in this._inboundConnectors)
                        {
                            entry.Dispose();
                        }
                    }

                    this._inboundConnectors = new List<InboundRouteEntry>();
                    this._outboundConnectors = new List<RoutingEntry>();

                    foreach (RoutingEntry entry in list)
                    {
                        // Entries of any other route type end up in neither list.
                        if (entry.Type == RoutingTypeEnum.Inbound)
                        {
                            this._inboundConnectors.Add(new InboundRouteEntry(entry));
                        }
                        else if (entry.Type == RoutingTypeEnum.Outbound)
                        {
                            this._outboundConnectors.Add(entry);
                        }
                    }

                    IPAddress address;
                    int port;
                    SMTPServer smtpServer;

                    // Only enabled routes get a server, built from the first address only. A parse
                    // failure, an empty address list or a server that can't be created is logged
                    // and leaves SMTPServer null, which BeginListening then skips.
                    foreach (InboundRouteEntry entry in this._inboundConnectors)
                    {
                        if (entry.RoutingEntry.Enabled)
                        {
                            try
                            {
                                address = entry.RoutingEntry.AddressList[0].Address == "0.0.0.0"
                                    ? IPAddress.Any : IPAddress.Parse(entry.RoutingEntry.AddressList[0].Address);
                                port = entry.RoutingEntry.AddressList[0].Port;
                                entry.RoutingEntry.AddressList[0].State = RoutingStateEnum.Unknown;
                                smtpServer = new SMTPServer(address, port, entry.RoutingEntry.MaxMessageSize, entry.RoutingEntry.SmtpGreetingPhrase);
                                // Completed transactions go to the engine's inbound queue, and
                                // each RCPT TO is passed to the mail processor for acceptance.
                                smtpServer.OnTransactionComplete = MailGatewayEngine.Current.InboundQueue.OnTransactionComplete;
                                smtpServer.OnRCPTToEventHandler = MailGatewayEngine.Current.MailProcessor.AcceptRecipient;
                                // Every inbound server shares the certificate manager carried by
                                // the loaded routing list.
                                smtpServer.SslCertificateManager = list.SslCertificateManager;
                                entry.SMTPServer = smtpServer;
                            }
                            catch (Exception ex)
                            {
                                if (ExceptionLog.Enabled)
                                {
                                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
                                }
                            }
                        }
                    }

                    // A new map is built rather than cleared; Add ignores a key it already holds,
                    // so when two routes list the same domain, the one earlier in the list wins.
                    this._domainRouteMap = new DomainRouteMap();

                    foreach (RoutingEntry entry in this._outboundConnectors)
                    {
                        foreach (string domain in entry.Domains)
                        {
                            this._domainRouteMap.Add(domain.ToLower(), entry);
                        }
                    }

                    // The checker gets the list itself, so routes added to it later, such as saved
                    // auto-discovered ones, are included in its next run.
                    this._routeEntryChecker = new RouteEntryChecker(this._outboundConnectors);
                }
            }
            finally
            {
                this.SyncObject.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Loads both lists only when either is missing. Both are reset before loading and again on
        /// any failure, so callers only ever see both lists filled or both null.
        /// </summary>
        private void GetServerIPAddressesInternal()
        {
            if (_serverIpAddresses == null || _dnsServers == null)
            {
                _serverIpAddresses = null;
                _dnsServers = null;
                try
                {
                    IPConfig config = new PellaLor.Common.Net.IPConfig();
                    _serverIpAddresses = new List<string>(config.IPAddresses.Length);
                    for (int i = 0, l = config.IPAddresses.Length; i != l; ++i)
                    {
                        _serverIpAddresses.Add(config.IPAddresses[i].ToString());
                    }
                    _dnsServers = new List<string>(config.DnsServers.Length);
                    for (int i = 0, l = config.DnsServers.Length; i != l; ++i)
                    {
                        _dnsServers.Add(config.DnsServers[i].ToString());
                    }
                }
                catch (Exception ex)
                {
                    if (PellaLor.Common.Diagnostics.ExceptionLog.Enabled)
                    {
                        PellaLor.Common.Diagnostics.ExceptionLog.Publish(ex, PellaLor.Common.Diagnostics.ExceptionLevelEnum.Warning);
                    }
                    // we really don't want to leave any partial data
                    _serverIpAddresses = null;
                    _dnsServers = null;
                }
            }
        }

        /// <summary>
        /// Returns a copy of the cached addresses, or an empty array when they couldn't be loaded;
        /// no lock is taken.
        /// </summary>
        public string[] GetServerIPAddresses()
        {
            if (_serverIpAddresses == null || _dnsServers == null)
            {
                GetServerIPAddressesInternal();
            }

            if (_serverIpAddresses != null)
            {
                return _serverIpAddresses.ToArray();
            }

            return new string[] { };
        }

        /// <summary>
        /// checks if an "Outbound" routing with indicated domain exists, 
        /// if this is not the case, the domain is added to unknownDomains
        /// </summary>
        /// <param name="domains"></param>
        public void DiscoveryOutboundRoute(List<string> domains, out List<string> unknownDomains, out bool hasAutoDiscovered)
        {
            // Each domain is lowercased, and one already in unknownDomains isn't looked up again.
            // Example: ["A.org","a.org"] with no matching route is looked up once and yields
            // unknownDomains ["a.org"]. detectFlag keeps its last value across iterations, so
            // hasAutoDiscovered ends true if any lookup reported a discovery.
            hasAutoDiscovered = false;
            unknownDomains = new List<string>();

            bool detectFlag = false;
            RoutingEntry foundRoute;
            foreach (var item in domains)
            {
                string domain = item.ToLowerInvariant();
                // The short-circuit skips the lookup, and its out values, for a domain that is
                // already recorded.
                if (!unknownDomains.Contains(domain) && !this.GetOutboundRouteConfiguration(domain, out foundRoute, out detectFlag))
                {
                    unknownDomains.Add(domain);
                }

                if (detectFlag)
                {
                    hasAutoDiscovered = true;
                }
            }
        }

        public bool GetOutboundRouteConfiguration(string domain, out RoutingEntry route, out bool hasAutoDiscovered)
        {
            return this.GetOutboundRouteConfiguration(domain, RoutingSettingEnum.UseExistingRoutings, out route, out hasAutoDiscovered);
        }

        /// <summary>
        /// Looks up a route in steps chosen by routingSetting's flags: the domain map, then MX
        /// records queried through this machine's DNS servers. For each MX host it tries outbound
        /// routes whose address equals the host name or its IP; with AutoDiscoverRoutings it may
        /// add the domain to a matched route, or create a new route when none matches. Returns true
        /// on the first success and false otherwise; any exception is rethrown as
        /// RoutingManagerException naming the domain.
        /// </summary>
        public bool GetOutboundRouteConfiguration(string domain, RoutingSettingEnum routingSetting, out RoutingEntry route, out bool hasAutoDiscovered)
        {
            domain = domain.ToLowerInvariant();
            route = null;
            hasAutoDiscovered = false;
            // A lookup that may save a discovered route changes the outbound list and the routes' domains, so it
            // holds the writer lock from the start; a reader lock held by two lookups could not be raised to it.
            bool saveDiscovered = (routingSetting & RoutingSettingEnum.SaveAutoDiscoveredRoutings) == RoutingSettingEnum.SaveAutoDiscoveredRoutings;
            if (saveDiscovered)
            {
                SyncObject.AcquireWriterLock();
            }
            else
            {
                SyncObject.AcquireReaderLock();
            }
            try
            {
                try
                {
                    if ((routingSetting & RoutingSettingEnum.UseExistingRoutings) == RoutingSettingEnum.UseExistingRoutings)
                    {
                        // TryGet uses wildcard search, so a "*" route matches any domain. Example:
                        // keys "a.org" and "*" are tried longest first, so "a.org" gets its own
                        // route and "b.net" gets the "*" route.
                        if (this._domainRouteMap.TryGet(domain, out route))
                        {
                            return true;
                        }
                    }

                    // Reaching here means the map had no match or wasn't consulted; the call does
                    // nothing when addresses are already cached.
                    GetServerIPAddressesInternal();

                    if (_serverIpAddresses != null && _dnsServers != null)
                    {
                        // Do MX search
                        var mxServers = MXLookup.GetMXRecords(domain, this._dnsServers);
                        for (int i = 0, l = mxServers.Count; i != l; ++i)
                        {
                            string mxServer = mxServers[i].Exchange.ToLower();
                            // Lowercased host name, or itself when it's already an IP; both forms
                            // are compared with route addresses below.
                            string mxServerIPAddress = IPConfig.IsIPAddress(mxServer) ? mxServer : IPConfig.GetIPFromDomainNameAsString(mxServer);

                            if ((routingSetting & RoutingSettingEnum.UseExistingRoutings) == RoutingSettingEnum.UseExistingRoutings)
                            {
                                // Routes are scanned in list order and the first one with a
                                // matching address wins, whether it was configured by host name or
                                // by IP.
                                for (int j = 0, k = this._outboundConnectors.Count; j != k; ++j)
                                {
                                    route = this._outboundConnectors[j];

                                    foreach (RoutingEntry.RouteAddressInformation address in route.AddressList)
                                    {
                                        if (address.Address == mxServer || address.Address == mxServerIPAddress)
                                        {
                                            if ((routingSetting & RoutingSettingEnum.AutoDiscoverRoutings) == RoutingSettingEnum.AutoDiscoverRoutings)
                                            {
                                                // The domain is added to a matched route only when
                                                // that route doesn't already list it; otherwise the
                                                // match is returned unchanged.
                                                if (!route.Domains.Contains(domain))
                                                {
                                                    hasAutoDiscovered = true;
                                                    if ((routingSetting & RoutingSettingEnum.SaveAutoDiscoveredRoutings)
                                                        == RoutingSettingEnum.SaveAutoDiscoveredRoutings)
                                                    {
                                                        bool reloadDiscovered;
                                                        route.Domains.Add(domain);
                                                        // The updated route is already in the outbound list,
                                                        // so the list is rebuilt and saved. The recursive
                                                        // call runs while the writer lock is still held, and
                                                        // it reloads the route that was just saved.
                                                        this.SetSettings(GetSettings() as RoutingList, SetSettingsTypeEnum.LocalAndDistribute);
                                                        GetOutboundRouteConfiguration(domain, routingSetting, out route, out reloadDiscovered);
                                                    }
                                                }
                                            }

                                            // A matching route ends the lookup with true, whether
                                            // or not anything was discovered or saved.
                                            return true;
                                        }
                                    }
                                }
                            }

                            // No existing route matched this MX host, so a new route may be
                            // created for it.
                            if ((routingSetting & RoutingSettingEnum.AutoDiscoverRoutings) == RoutingSettingEnum.AutoDiscoverRoutings)
                            {
                                // With UseExistingRoutings set, an MX host resolving to one of
                                // this machine's own addresses gets no new route and the next MX
                                // record is tried; without that flag a route is created for the
                                // first MX record regardless.
                                if ((routingSetting & RoutingSettingEnum.UseExistingRoutings) != RoutingSettingEnum.UseExistingRoutings
                                || !this._serverIpAddresses.Contains(mxServerIPAddress))
                                {
                                    // This is a new route that does not exist (should not be added as default route via LAN)
                                    route = new RoutingEntry(Guid.NewGuid());
                                    // The new route targets the MX host name on port 25 and serves
                                    // just this domain.
                                    route.Name = "[automatically created]";
                                    route.Enabled = true;
                                    route.AddressList.Add(new RoutingEntry.RouteAddressInformation(
                                        mxServer, 25, RoutingStateEnum.Unknown, false));
                                    route.Domains.Add(domain);
                                    route.Type = RoutingTypeEnum.Outbound;
                                    hasAutoDiscovered = true;
                                    if ((routingSetting & RoutingSettingEnum.SaveAutoDiscoveredRoutings) ==
                                        RoutingSettingEnum.SaveAutoDiscoveredRoutings)
                                    {
                                        bool reloadDiscovered;
                                        // Added to the live list before saving, so the list
                                        // GetSettings rebuilds from the connectors includes it;
                                        // the private SetSettings overload saves and distributes
                                        // but doesn't call Refresh.
                                        this._outboundConnectors.Add(route);
                                        this.SetSettings(GetSettings() as RoutingList, SetSettingsTypeEnum.LocalAndDistribute);
                                        GetOutboundRouteConfiguration(domain, routingSetting, out route, out reloadDiscovered);
                                    }

                                    // Tests the connection synchronously and records each
                                    // address's state; the result is ignored and true is returned
                                    // anyway.
                                    this.CheckRouting(route);

                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The outer finally still releases whichever lock was taken, so a failed
                    // lookup doesn't hold the lock.
                    throw new RoutingManagerException(
                        "RoutingManager :: GetOutboundRouteConfiguration :: Exception occurred looking up domain \"" + domain + "\"",
                        ex);
                }
            }
            finally
            {
                if (saveDiscovered)
                {
                    SyncObject.ReleaseWriterLock();
                }
                else
                {
                    SyncObject.ReleaseReaderLock();
                }
            }

            // Reached when the map and MX search found nothing usable, or when this machine's
            // addresses or DNS servers couldn't be loaded.
            return false;
        }

        /// <summary>
        /// Sets the listening flag before taking the lock, so a concurrent LoadSettings may take
        /// the refresh path. An enabled entry whose SMTP server failed to build is skipped here
        /// because its server is null.
        /// </summary>
        public bool BeginListening()
        {
            this._isListening = true;
            this.SyncObject.AcquireWriterLock();
            try
            {
                foreach (InboundRouteEntry entry in this._inboundConnectors)
                {
                    if (entry.RoutingEntry.Enabled && entry.SMTPServer != null)
                    {
                        // Only the first address's state is set, from the server's BeginListening
                        // result; the method returns true even if every server fails.
                        entry.RoutingEntry.AddressList[0].State = entry.SMTPServer.BeginListening()
                            ? RoutingStateEnum.Ok : RoutingStateEnum.Error;
                    }
                }
            }
            finally
            {
                this.SyncObject.ReleaseWriterLock();
            }

            return true;
        }

        /// <summary>
        /// Stops only servers that are actually listening and disposes the checker, then clears the
        /// flag; the servers stay built and are disposed only by Refresh, LoadSettings or Dispose.
        /// </summary>
        public bool EndListening()
        {
            this.SyncObject.AcquireWriterLock();
            try
            {
                foreach (InboundRouteEntry entry in this._inboundConnectors)
                {
                    if (
                        entry != null
                        && entry.RoutingEntry.Enabled
                        && entry.SMTPServer != null
                        && entry.SMTPServer.IsListening)
                    {
                        entry.SMTPServer.EndListening();
                    }
                }

                if (this._routeEntryChecker != null)
                {
                    this._routeEntryChecker.Dispose();
                    this._routeEntryChecker = null;
                }

                this._isListening = false;
            }
            finally
            {
                this.SyncObject.ReleaseWriterLock();
            }

            return true;
        }

        /// <summary>
        /// Tests every address without stopping early, so each one's state is updated; true if at
        /// least one connection succeeded.
        /// </summary>
        private bool CheckRouting(RoutingEntry route)
        {
            bool routingOk = false;

            foreach (RoutingEntry.RouteAddressInformation server in route.AddressList)
            {
                if (this.CheckRouting(server))
                {
                    routingOk = true;
                }
            }

            return routingOk;
        }

        /// <summary>
        /// Writes the test result into the address's State, which is how BeginListening-style
        /// status and the checker's results become visible.
        /// </summary>
        internal bool CheckRouting(RoutingEntry.RouteAddressInformation server)
        {
            bool routingOk = this.CheckRouting(server.Address, server.Port);
            server.State = routingOk ? RoutingStateEnum.Ok : RoutingStateEnum.Error;
            return routingOk;
        }

        /// <summary>
        /// Tests the first outbound route with this ID while holding the reader lock, so writers
        /// wait for the network tests; false if no route has the ID.
        /// </summary>
        public bool CheckRouting(Guid uniqueID)
        {
            bool routingOk = false;

            this.SyncObject.AcquireReaderLock();
            try
            {
                for (int i = 0, l = this._outboundConnectors.Count; i != l; ++i)
                {
                    RoutingEntry entry = this._outboundConnectors[i];
                    if (entry.UniqueID == uniqueID)
                    {
                        routingOk = this.CheckRouting(entry);
                        break;
                    }
                }
            }
            finally
            {
                this.SyncObject.ReleaseReaderLock();
            }

            return routingOk;
        }

        /// <summary>
        /// Opens a test SMTP connection with no lock and no state change; any exception is logged
        /// as a warning and yields false.
        /// </summary>
        public bool CheckRouting(string address, int port)
        {
            bool routingOk = false;
            SMTPClientConnectionTest clientConnectionTest = null;
            try
            {
                clientConnectionTest = new SMTPClientConnectionTest(address, port);
                routingOk = clientConnectionTest.TestConnection();
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(
                        "RoutingManager :: CheckRouting(string,int) ; Error occurred durring lookup of ("
                            + address + ":" + port.ToString(System.Globalization.CultureInfo.InvariantCulture) + ") ; " + ex.Message,
                        ExceptionLevelEnum.Warning, false);
                }
            }
            finally
            {
                if (clientConnectionTest != null)
                {
                    clientConnectionTest.Dispose();
                    clientConnectionTest = null;
                }
            }
            return routingOk;
        }

        /// <summary>
        /// Returns the route mapped to the sender's domain, wildcards included, only when the
        /// client's address lies in that route's backend network range; returns null otherwise or
        /// when there is no client endpoint.
        /// </summary>
        internal RoutingEntry GetRouteIfFromBackendServer(InboundTransactionData transaction)
        {
            string domain = transaction.SenderData.MailFrom.Domain.ToLowerInvariant();
            if (transaction.ClientIPEndPoint != null)
            {
                // The address bytes become a BigInteger so they can be compared numerically
                // against the route's range.
                BigInteger clientIP = new BigInteger(transaction.ClientIPEndPoint.Address.GetAddressBytes());
                this.SyncObject.AcquireReaderLock();
                try
                {
                    RoutingEntry route;
                    if (this._domainRouteMap.TryGet(domain, out route))
                    {
                        if(route.IsInBackendAddressNetworkRange(clientIP))
                        {
                            return route;
                        }
                    }
                }
                finally
                {
                    this.SyncObject.ReleaseReaderLock();
                }
            }
            return null;
        }

        public ISettings GetSettings()
        {
            RoutingList settings = (MailGatewayDataManager.Current.GetConfigurationValue(
                "Routings",
                "RoutingList") as RoutingList);

            if (settings == null)
            {
                settings = new RoutingList();

                RoutingEntry entry = new RoutingEntry(Guid.NewGuid());
                entry.Name = DEFAULT_INBOUND_ROUTE_NAME;
                entry.Type = RoutingTypeEnum.Inbound;
                entry.AddressList.Add(
                    new RoutingEntry.RouteAddressInformation(
                        "0.0.0.0", 25, RoutingStateEnum.Unknown, false));

                settings.Add(entry);

                string routingdatafilepath = Path.Combine(Configuration.ConfigurationPath, "OutboundRouteInfo.dat");
                if (File.Exists(routingdatafilepath))
                {
                    string routeInfo;
                    if (FileHelper.FileLoad(routingdatafilepath, out routeInfo, false, System.Text.Encoding.UTF8)
                        && !string.IsNullOrEmpty(routeInfo))
                    {
                        string[] serverInfo = routeInfo.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                        if (serverInfo.Length == 2)
                        {
                            serverInfo[0] = serverInfo[0].Trim();
                            serverInfo[1] = serverInfo[1].Trim();

                            if (!string.IsNullOrEmpty(serverInfo[0]) &&
                                !string.IsNullOrEmpty(serverInfo[1]))
                            {
                                int port;
                                if (int.TryParse(serverInfo[1], out port))
                                {
                                    entry = new RoutingEntry(Guid.NewGuid());
                                    entry.AddressList.Add(new RoutingEntry.RouteAddressInformation(
                                        serverInfo[0], port, RoutingStateEnum.Unknown, false));
                                    entry.Domains.Add("*");
                                    entry.Name = DEFAULT_OUTBOUND_ROUTE_NAME;
                                    entry.Type = RoutingTypeEnum.Outbound;
                                    settings.Add(entry);
                                }
                            }
                        }
                    }

                    // The file is deleted once it has been read, even when its content couldn't be
                    // used.
                    FileHelper.FileDelete(routingdatafilepath);
                }
                // Saved through the public SetSettings, which also distributes the defaults and
                // calls Refresh.
                this.SetSettings(settings);
            }
            else
            {
                this.SyncObject.AcquireReaderLock();
                try
                {
                    // Once connectors are loaded, the result is built from the live entries,
                    // including states and auto-discovered domains, and only the certificate
                    // manager comes from the stored list.
                    if (this._inboundConnectors != null || this._outboundConnectors != null)
                    {
                        settings = new RoutingList(settings.SslCertificateManager);

                        if (this._inboundConnectors != null)
                        {
                            foreach (InboundRouteEntry item in this._inboundConnectors)
                            {
                                settings.Add(item.RoutingEntry);
                            }
                        }

                        if (this._outboundConnectors != null)
                        {
                            foreach (RoutingEntry item in this._outboundConnectors)
                            {
                                settings.Add(item);
                            }
                        }
                    }
                }
                finally
                {
                    this.SyncObject.ReleaseReaderLock();
                }
            }
            return settings;
        }

        /// <summary>
        /// Saves locally and to other instances, then calls Refresh, so listeners and the domain
        /// map follow the new list.
        /// </summary>
        public void SetSettings(ISettings settings)
        {
            this.SetSettings(settings as RoutingList, SetSettingsTypeEnum.LocalAndDistribute);
            this.Refresh();
        }

        /// <summary>
        /// A null list is ignored. Local stores the list and fires SETTINGSCHANGED for other admin
        /// views; DistributeOnly only sends the command to the server and clients. Neither path
        /// calls Refresh.
        /// </summary>
        private void SetSettings(RoutingList settings, SetSettingsTypeEnum distribute)
        {
            if (settings != null)
            {
                if (distribute == SetSettingsTypeEnum.Local || distribute == SetSettingsTypeEnum.LocalAndDistribute)
                {
                    MailGatewayDataManager.Current.SetConfigurationValue(
                      "Routings",
                      "RoutingList",
                      new ClusterAwareData<RoutingList>(settings, this));
                    // Refresh for other admin interfaces                    
                    SolutionEventPool.Current.FireEvent("SETTINGSCHANGED");
                }

                if (distribute == SetSettingsTypeEnum.LocalAndDistribute || distribute == SetSettingsTypeEnum.DistributeOnly)
                {
                    // Inform other instances
                    DistributedEventPool.Current.DistributeCommand(new DistributedEventCommand(EVENTTAG_ROUTINGMANAGER_SETSETTINGS, settings, CommandTypeEnum.ServerAndClients));
                }
            }
        }

        private void SetSettingsFired(object sender, EventArgs e)
        {
            // A Result that isn't a RoutingList becomes null and is ignored; Local keeps the
            // received list from being broadcast again.
            this.SetSettings(((GenericEventArgs<object>)(e as ObjectEventArgs)).Result as RoutingList, SetSettingsTypeEnum.Local);
        }

        /// <summary>
        /// While listening: stops the listeners, disposes the inbound entries, clears both lists,
        /// reloads and starts listening again; otherwise it only reloads.
        /// </summary>
        private void Refresh()
        {
            if (this._isListening)
            {
                this.EndListening();

                if (this._inboundConnectors != null)
                {
                    foreach (InboundRouteEntry entry in this._inboundConnectors)
                    {
                        entry.Dispose();
                    }
                }

                // Both lists are nulled so GetSettings, called inside LoadSettings, returns the
                // stored list instead of one rebuilt from these connectors.
                this._inboundConnectors = null;
                this._outboundConnectors = null;
                this.LoadSettings();
                this.BeginListening();
            }
            else
            {
                this.LoadSettings();
            }
        }

        /// <summary>
        /// Clears the static instance first, so Current returns null from then on, then disposes
        /// the checker, the inbound entries with their servers and the lock, without taking the
        /// lock.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _instance = null;
            if (this._routeEntryChecker != null)
            {
                this._routeEntryChecker.Dispose();
                this._routeEntryChecker = null;
            }

            if (this._inboundConnectors != null)
            {
                foreach (InboundRouteEntry entry in this._inboundConnectors)
                {
                    entry.Dispose();
                }

                this._inboundConnectors = null;
            }

            this._outboundConnectors = null;

            if (this.SyncObject != null)
            {
                ((IDisposable)this.SyncObject).Dispose();
                this.SyncObject = null;
            }
        }
        #endregion Methods
        #region Classes

        /// <summary>
        /// Wraps failures from GetOutboundRouteConfiguration, keeping the original exception as the
        /// inner exception.
        /// </summary>
        [Serializable]
        private sealed class RoutingManagerException : Exception
        {
            private RoutingManagerException() : base() { }

            public RoutingManagerException(string message) : base(message) { }
            public RoutingManagerException(string message, Exception innerException) : base(message, innerException) { }
            private RoutingManagerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        }

        /// <summary>
        /// Pairs a route with its SMTP server; disposing it disposes the server and drops the route
        /// reference without disposing the route.
        /// </summary>
        private sealed class InboundRouteEntry : ExDisposable
        {
            #region Fields

            private RoutingEntry _entry;
            private SMTPServer _smtpServer;

            #endregion Fields
            #region Constructors

            private InboundRouteEntry()
                : base()
            {
            }

            internal InboundRouteEntry(RoutingEntry entry)
                : this()
            {
                this._entry = entry;
            }

            #endregion Constructors
            #region Properties

            internal RoutingEntry RoutingEntry
            {
                get
                {
                    return _entry;
                }
            }

            internal SMTPServer SMTPServer
            {
                get { return _smtpServer; }
                set { _smtpServer = value; }
            }

            #endregion Properties
            #region Methods

            protected override void Dispose(bool disposing)
            {
                this._entry = null;

                if (this._smtpServer != null)
                {
                    this._smtpServer.Dispose();
                    this._smtpServer = null;
                }
            }

            #endregion Methods
        }

        /// <summary>
        /// Runs up to three worker threads at lowest priority; each queued route is tested through
        /// the singleton's CheckRouting, which records per-address states.
        /// </summary>
        private sealed class OutboundConnectionTestQueue : QueueProcessor<RoutingEntry>
        {
            private const int NUMBER_OF_THREADS = 3;

            #region Constructors

            public OutboundConnectionTestQueue()
                : base("OutboundConnectionTestQueue", false, System.Threading.ThreadPriority.Lowest, NUMBER_OF_THREADS)
            {
            }

            #endregion Constructors
            #region Methods

            protected override void ProcessQueueObject(ref RoutingEntry item)
            {
                RoutingManager.Current.CheckRouting(item);
                // The reference is cleared once tested, so the queue keeps nothing after the test.
                item = null;
            }

            #endregion Methods
        }

        /// <summary>
        /// Maps domains to routes, with keys containing "*" treated as wildcard patterns tried
        /// longest key first.
        /// </summary>
        private sealed class DomainRouteMap
        {
            #region Fields

            private Dictionary<string, RoutingEntry> _map = new Dictionary<string, RoutingEntry>();
            private bool _containsWildcard = false;
            private List<string> _sortedWildcardKeys = new List<string>();

            #endregion Fields
            #region Constructors

            internal DomainRouteMap()
                : base()
            {
            }

            #endregion Constructors
            #region Methods

            /// <summary>
            /// The first route for a key is kept and later ones are ignored; each new key rescans
            /// for wildcards and re-sorts all keys.
            /// </summary>
            public void Add(string domainKey, RoutingEntry value)
            {
                if (!this._map.ContainsKey(domainKey))
                {
                    this._map.Add(domainKey, value);

                    this.DetectWildcardInKeys();
                    this.BuildSortedKeyList();
                }
            }

            public bool TryGet(string domainKey, out RoutingEntry route)
            {
                return this.TryGet(domainKey, true, out route);
            }

            /// <summary>
            /// When any key has a wildcard and wildcard search is on, every key is tried with
            /// WildcardMatch in descending length order and the first match wins; otherwise, or on
            /// no match, it falls back to an exact lookup.
            /// </summary>
            public bool TryGet(string domainKey, bool useWildcardSearch, out RoutingEntry route)
            {
                if (this._containsWildcard)
                {
                    if (useWildcardSearch)
                    {
                        for (int i = 0, l = this._sortedWildcardKeys.Count; i != l; ++i)
                        {
                            string key = this._sortedWildcardKeys[i];

                            if (Functions.WildcardMatch(key, domainKey, false))
                            {
                                route = this._map[key];
                                return true;
                            }
                        }
                    }
                }

                return this._map.TryGetValue(domainKey, out route);
            }

            /// <summary>
            /// Read-only indexer; returns null instead of throwing when nothing matches, wildcards
            /// included.
            /// </summary>
            public RoutingEntry this[string domainKey]
            {
                get
                {
                    RoutingEntry route;
                    if (!this.TryGet(domainKey, true, out route))
                    {
                        return null;
                    }
                    return route;
                }
            }

            /// <summary>
            /// The flag is reset before scanning, so it reflects only the current keys.
            /// </summary>
            private void DetectWildcardInKeys()
            {
                // inital status
                this._containsWildcard = false;

                foreach (string dom in this._map.Keys)
                {
                    if (dom.Contains("*"))
                    {
                        this._containsWildcard = true;
                        break;
                    }
                }
            }

            /// <summary>
            /// Builds up a special sort list built for wildcard matching
            /// </summary>
            private void BuildSortedKeyList()
            {
                // The list is only sorted when a wildcard exists; without one, TryGet never reads
                // it.
                if (this._containsWildcard)
                {
                    this._sortedWildcardKeys = new List<string>(this._map.Keys);
                    // and then sort it 
                    // descending order
                    this._sortedWildcardKeys.Sort(
                        delegate(string k1, string k2)
                        {
                            // Negating the length comparison gives descending order, e.g.
                            // "*.mail.org" (10) before "*.org" (5) before "*" (1); keys of equal
                            // length have no fixed order.
                            return k1.Length.CompareTo(k2.Length) * -1;
                        }
                        );
                }
            }

            #endregion Methods
        }

        /// <summary>
        /// Schedules PerformCheck on the task timer, then reschedules after each run until
        /// disposed. _firstCall is static, so only the first checker in the process waits one
        /// minute; every later schedule waits 29 minutes.
        /// </summary>
        private sealed class RouteEntryChecker : ExDisposable
        {
            #region Fields

            private const int CHECK_INTERVAL_MINUTES_FIRST_CALL = 1;
            private const int CHECK_INTERVAL_MINUTES = 29;
            private static bool _firstCall = true;
            private TaskItem _taskItem;
            private List<RoutingEntry> _outboundConnectors;
            private OutboundConnectionTestQueue _testQueue;

            #endregion Fields
            #region Constructors

            internal RouteEntryChecker(List<RoutingEntry> outboundConnectors)
                : base()
            {
                this._outboundConnectors = outboundConnectors;

                this.Start();
            }

            #endregion Constructors
            #region Methods

            private void Start()
            {
                if (!Configuration.ShutdownFlag)
                {
                    // Example: a checker started at 10:00 on first use schedules 10:01; once any
                    // run has finished, a new checker started at 10:00 schedules 10:29.
                    DateTime checkInvokeTime = DateTime.Now.AddMinutes(_firstCall ? CHECK_INTERVAL_MINUTES_FIRST_CALL : CHECK_INTERVAL_MINUTES);
                    if (PellaLor.Common.Diagnostics.ActivityLog.Enabled)
                    {
                        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(
                            PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup,
                            PellaLor.Common.Diagnostics.ActivityStatusEnum.Indifferent,
                            "Outbound connector check will commence at " + checkInvokeTime);
                    }
                    // Nothing is scheduled once shutdown has begun, so the check chain ends there.
                    this._taskItem = new TaskItem(checkInvokeTime, PerformCheck);
                    TaskTimer.Current.AddTaskItem(this._taskItem);
                }
            }

            private void PerformCheck()
            {
                if (PellaLor.Common.Diagnostics.ActivityLog.Enabled)
                {
                    PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(
                        PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup,
                        PellaLor.Common.Diagnostics.ActivityStatusEnum.Indifferent,
                        "Outbound connector check running");
                }

                try
                {
                    // The queue is created on the first run and reused by later runs of this
                    // checker.
                    if (this._testQueue == null)
                    {
                        this._testQueue = new OutboundConnectionTestQueue();
                        this._testQueue.InitializeQueue();
                    }

                    // The reader lock is held only while routes are enqueued; the actual
                    // connection tests run on the queue threads afterwards.
                    using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(RoutingManager.Current.SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
                    {
                        for (int i = 0, l = this._outboundConnectors.Count; !this.IsDisposed && i != l && !Configuration.ShutdownFlag; ++i)
                        {
                            RoutingEntry entry = this._outboundConnectors[i];
                            if (entry != null && entry.Enabled)
                            {
                                // Enqueue to prevent blocking the timer
                                this._testQueue.Enqueue(entry);
                            }
                        }
                    }

                    // Polls every 500 ms until the queue is empty and idle, so the next run isn't
                    // scheduled while tests are still running; it stops early on dispose or
                    // shutdown.
                    while (!this.IsDisposed && !Configuration.ShutdownFlag && this._testQueue != null && (this._testQueue.Count != 0 || this._testQueue.CurrentlyProcessingCount != 0))
                    {
                        // Thread sleep interval
                        Thread.Sleep(500);
                    }
                }
                catch (Exception ex)
                {
                    if (PellaLor.Common.Diagnostics.ExceptionLog.Enabled)
                    {
                        PellaLor.Common.Diagnostics.ExceptionLog.Publish(ex, PellaLor.Common.Diagnostics.ExceptionLevelEnum.Warning);
                    }
                }

                if (PellaLor.Common.Diagnostics.ActivityLog.Enabled)
                {
                    PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(
                        PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown,
                        PellaLor.Common.Diagnostics.ActivityStatusEnum.Indifferent,
                        "Outbound connector check ended");
                }

                // After any run, including a failed one, every later schedule in the process uses
                // the 29-minute interval.
                _firstCall = false;

                if (!this.IsDisposed)
                {
                    this.Start();
                }
            }

            /// <summary>
            /// The timer task is removed only when not shutting down; the queue is disposed and the
            /// shared list reference dropped.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (this._taskItem != null && !Configuration.ShutdownFlag)
                {
                    TaskTimer.Current.RemoveTaskItem(ref this._taskItem, true);
                }

                if (this._testQueue != null)
                {
                    this._testQueue.Dispose();
                    this._testQueue = null;
                }

                this._outboundConnectors = null;
            }

            #endregion Methods
        }
        #endregion Classes
    }
}
