using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Collections;
using System.Runtime.Serialization;


using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Threading;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Web;

using PellaLor.SMTP.Net.Mail;
using PellaLor.SMTP.Data;
using PellaLor.SMTP.Datatypes;





namespace PellaLor.SMTP.Net
{
	/// <summary>
	/// This object is responsible for managing all of the routing task in the system and
	/// launching SMTPServers based upon this parsing of the routings in the configuration.
	/// It inherits the ExDisposable object so that it can be disposed externally if needed.
	/// The RoutingManager is a Singleton object amd therefore can be used as such.
	/// </summary>
	internal sealed class RoutingManager :
        ExDisposable,
        IPluginConfigurable,
        IConfigurable,
        ISingleton,
        IDistributedObject
	{
        /// <summary>
        /// Define the default that should be used when performing lookup
        /// </summary>
        private const RoutingSettingEnum DEFAULT_LOOKUP_ROUTINGSETTING = RoutingSettingEnum.UseExistingRoutings;
        /// <summary>
        /// Name used to identify the set settings events
        /// </summary>
        private const string EVENTTAG_ROUTINGMANAGER_SETSETTINGS = "ROUTINGSETSETTINGS";
        /// <summary>
        /// Name of the default inbound route that GetSettings creates when no routings are stored.
        /// </summary>
        private const string DEFAULT_INBOUND_ROUTE_NAME = "Default inbound route";
        private const string DEFAULT_OUTBOUND_ROUTE_NAME = "Default outbound route";
        private const Int32 DEFAULT_DOMAINROUTEMAP_TIMEOUTSECONDS = 10*60;
        
        /// <summary>
        /// Name used to identify the new usergroup routings created event
        /// </summary>
        internal const string EVENTTAG_ROUTINGMANAGER_CREATE_NEW_USERGROUP_ROUTINGS = "ROUTINGCREATENEWUSERGROUPROUTINGS";
        /// <summary>
        /// Name used to identify the delete usergroup routings event
        /// </summary>
        internal const string EVENTTAG_ROUTINGMANAGER_DELETE_USERGROUP_ROUTINGS = "ROUTINGDELETENEWUSERGROUPROUTINGS";

        /// <summary>
        /// used to quickly lookup all known routings for a domain
        /// </summary>
		private DomainRouteMap _domainRouteMap;

		private List<InboundRouteEntry> _inboundConnectors;
		private List<RoutingEntry> _outboundConnectors;
		private bool _isListening;
		private List<string> _serverIpAddresses;
		private List<string> _dnsServers;
		private RouteEntryChecker _routeEntryChecker;

        /// <summary>
        /// used to synchronize access to the routings
        /// </summary>
		private IReaderWriterLock SyncObject;
		/// <summary>
		/// Created by the static constructor and exposed through Current.
		/// </summary>
		private static RoutingManager _instance; // Singleton object

        /// <summary>
        /// Static constructor
        /// </summary>
        static RoutingManager()
        { _instance = new RoutingManager(); }

        /// <summary>
        /// Loads the routings and subscribes to the cluster's settings event and to the user groups' routing events.
        /// </summary>
        private RoutingManager()
        {
            // taken again by the thread that holds it (a reload while listening ends the listening first)
            SyncObject = new MonitorReaderWriterLock();
            SingletonDisposer.Current.Register(this, true);
            LoadSettings();

            DistributedEventPool.Current.Publish(EVENTTAG_ROUTINGMANAGER_SETSETTINGS);
            DistributedEventPool.Current.Subscribe(EVENTTAG_ROUTINGMANAGER_SETSETTINGS, SetSettingsFired);

            SolutionEventPool.Current.Publish(EVENTTAG_ROUTINGMANAGER_CREATE_NEW_USERGROUP_ROUTINGS);
            SolutionEventPool.Current.Publish(EVENTTAG_ROUTINGMANAGER_DELETE_USERGROUP_ROUTINGS);
            SolutionEventPool.Current.Subscribe(EVENTTAG_ROUTINGMANAGER_CREATE_NEW_USERGROUP_ROUTINGS, CreateRoutings);
            SolutionEventPool.Current.Subscribe(EVENTTAG_ROUTINGMANAGER_DELETE_USERGROUP_ROUTINGS, DeleteRoutings);
        }

        /// <summary>
        /// Finalizer
        /// </summary>
        ~RoutingManager()
        {
            // Dispose takes the same path whether it is called from here or explicitly.
            Dispose(false);
        }


        #region Public methods/properties

        /// <summary>
        /// Gets a static instance of this singleton object
        /// </summary>
        public static RoutingManager Current { get { return _instance; } }

        
        /// <summary>
        /// Gets the strategy that the Singleton object should use when disposed
        /// </summary>
        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            // Disposed when the application shuts down.
            get { return SingletonDisposeStrategyEnum.DisposeOnShutdown; }
        }


		/// <summary>
		/// Will start the server by accepting connections on the inbound connections
		/// and be prepared to process routings when requested. After calling BeginListening
		/// the server will be in the same state as when the LoadRoutings(true, ...) was called
		/// </summary>
		public bool BeginListening()
		{
			// Set before the lock is taken.
			_isListening = true;
			SyncObject.AcquireWriterLock();
			try
			{
				foreach(InboundRouteEntry e in _inboundConnectors)
				{
					if(e.RoutingEntry.Enabled && e.SMTPServer != null)
					{
						// Inbound routes use only the first address. Its state records whether the
						// listener started.
						if (e.SMTPServer.BeginListening() == true)
							e.RoutingEntry.AddressList[0].State = RoutingStateEnum.Ok;
						else
							e.RoutingEntry.AddressList[0].State = RoutingStateEnum.Error;
					}
				}
			}
			finally
			{
				SyncObject.ReleaseWriterLock();
			}

			// Always true. Per-route failures are recorded in each route's address state.
			return true;
		}


		/// <summary>
		/// Will end the server by no longer accepting connections on the inbound connections.
		/// After calling EndListening the server will be in the same state as when the
		/// LoadRoutings(false, ...) was called
		/// </summary>
		public bool EndListening()
		{
			SyncObject.AcquireWriterLock();
			try
			{
				foreach(InboundRouteEntry e in _inboundConnectors)
				{
					if(e != null && e.RoutingEntry.Enabled && e.SMTPServer != null && e.SMTPServer.IsListening)
						e.SMTPServer.EndListening();
				}

				if(_routeEntryChecker != null)
				{
					// Disposing the checker stops the scheduled outbound tests while not
					// listening.
					_routeEntryChecker.Dispose();
					_routeEntryChecker = null;
				}

				_isListening = false;
			}
			finally
			{
				SyncObject.ReleaseWriterLock();
			}

			return true;
		}

        /// <summary>
        /// Gets the ip addresses registered with the server.
        /// </summary>
        /// <returns></returns>
        public string[] GetServerIPAddresses()
        {
            // Filled lazily on first use.
            if (_serverIpAddresses == null || _dnsServers == null)
                GetServerIPAddressesInternal();

            if (_serverIpAddresses != null)
                return _serverIpAddresses.ToArray();

            // An empty array when the address lookup failed.
            return new string[0];
        }

        /// <summary>
		/// A routine that will discover how to get to specific internet domains using the outbound
		/// routines configured in the configuration. It will return a list of all
		/// domains that could not be reached
		/// </summary>
		/// <param name="domains">The domains that we want to reach</param>
		/// <param name="unknownDomains">The domains that were not known otherwise</param>
		/// <param name="hasAutoDiscovered">
		/// A boolean value that returns true if the system discovered new routes
		/// and replaced the routings in the configuration
		/// </param>
        public void DiscoveryOutboundRoute(List<string> domains, out List<string> unknownDomains, out bool hasAutoDiscovered)
		{
			hasAutoDiscovered = false; // Initialize to false
            unknownDomains = new List<string>();
            bool autodiscovered = false;
            RoutingEntry re;
            string domain;

            foreach (string d in domains)
            {
                // Lowercased so that case variants of a domain already found unknown are not
                // looked up again.
                domain = d.ToLower();

                if (unknownDomains.Contains(domain) == false)
                {
                    // Uses the default UseExistingRoutings setting.
                    if (GetOutboundRouteConfiguration(
                        domain, out re, out autodiscovered) == false)
                        unknownDomains.Add(domain);
                }

                // Once any lookup reports a discovery, the result stays true.
                if (autodiscovered)
                    hasAutoDiscovered = true;
            }
		}

        /// <summary>
        /// A routine that will discover how to reach a specific domain based upon the configuration
        /// it checks if any outbound routing contains the domain.
        /// Then it check MX records to see if theres an entry being used in routing configuration.
        /// 
        /// It will also automatically create routing entries based upon the yet unknown domains and extend 
        /// the existing configuration.
        /// </summary>
        /// <param name="domain">The domain to look up</param>
        /// <param name="route">The route</param>
        /// <param name="hasAutoDiscovered">Determine if the OutboundRouteConfiguration was automatically discovered</param>
        /// <returns>True if the configuration was found or automatically discovered</returns>
        public bool GetOutboundRouteConfiguration(
            string domain, 
            out RoutingEntry route, 
            out bool hasAutoDiscovered)
		{
            return GetOutboundRouteConfiguration(domain, DEFAULT_LOOKUP_ROUTINGSETTING,
                out route, out hasAutoDiscovered);
        }

        /// <summary>
        /// A routine that will discover how to reach a specific domain based upon the configuration
        /// and predefined RoutingSetting settings
        /// </summary>
        /// <param name="domain">The domain to lookup</param>
        /// <param name="routingSetting">The settings used to change the view of the lookup</param>
        /// <param name="route">The route</param>
        /// <param name="hasAutoDiscovered">Determine if the OutboundRouteConfiguration was automatically discovered</param>
        /// <returns>True if the configuration was found or automatically discovered</returns>
        public bool GetOutboundRouteConfiguration(
            string domain,
            RoutingSettingEnum routingSetting,
            out RoutingEntry route,
            out bool hasAutoDiscovered)
        {
            // Lowercased to match the map keys, which LoadSettings also lowercases.
            domain = domain.ToLower();
            route = null;
            hasAutoDiscovered = false; // Initialize to false

            SyncObject.AcquireReaderLock();

            try 
            {
                RoutingEntry tempRoute = null;

                // Start with a fast check to see if a configuration exists for the domain
                if ((routingSetting & RoutingSettingEnum.UseExistingRoutings)
                    == RoutingSettingEnum.UseExistingRoutings)
                {
                    tempRoute = _domainRouteMap[domain];
                    if (tempRoute != null)
                    {
                        route = tempRoute;
                        return true;
                    }
                }

                // Fills the cached address lists only when one of them is still null. Later
                // lookups reuse the cache.
                GetServerIPAddressesInternal();
				

                // Without local addresses or DNS servers, no MX lookup is made and the method
                // returns false.
                if(_serverIpAddresses != null && _dnsServers != null)
                {
                    List<MXRecord> mxRecords = 
                        MXLookup.GetMXRecords(domain, _dnsServers);
                    for(int i = 0, n = mxRecords.Count; i != n; i++)
                    {
                        // The exchange is lowercased and resolved so that a route can be matched
                        // either by its host name or by its IP address.
                        string potentialDomainName = mxRecords[i].Exchange.ToLower();
                        string ipAddress = IPConfig.IsIPAddress(potentialDomainName) ?
                            potentialDomainName : 
                            IPConfig.GetIPFromDomainNameAsString(potentialDomainName);

                        if(
                            (routingSetting & RoutingSettingEnum.UseExistingRoutings) == 
                            RoutingSettingEnum.UseExistingRoutings
                        )
                        {
                            // The first outbound route with any address equal to the exchange name
                            // or its resolved IP is used, and the method returns true without
                            // trying later MX records.
                            for(int j = 0, m = _outboundConnectors.Count; j != m; j++)
                            {
                                tempRoute = _outboundConnectors[j];

                                foreach(RoutingEntry.RouteAddressInformation s in tempRoute.AddressList)
                                {
                                    if(
                                        s.Address == potentialDomainName || 
                                        s.Address ==ipAddress
                                    )
                                    {
                                        route = tempRoute;

                                        if (
                                            (routingSetting & RoutingSettingEnum.AutoDiscoverRoutes) ==
                                             RoutingSettingEnum.AutoDiscoverRoutes
                                        )
                                        {
                                            // Counts as auto-discovered only when the matched
                                            // route does not yet list the domain.
                                            if (route.Domains.Contains(domain) == false)
                                            {
                                                hasAutoDiscovered = true;

                                                // Create a new route
                                                if ((routingSetting & RoutingSettingEnum.CreateNewRoutes) ==
                                                    RoutingSettingEnum.CreateNewRoutes)
                                                {
                                                    bool repeatedAutoDiscovered;

                                                    // Add the domain
                                                    route.Domains.Add(domain);

                                                    // setSettings will check if we are listening
                                                    SetSettings((RoutingList)GetSettings(), SetSettingsTypeEnum.ConfigurationAndDistribute);
                                                    // After adding a new route, repeat the lookup to find that
                                                    // route now
                                                    GetOutboundRouteConfiguration(
                                                        domain,
                                                        routingSetting, out route, out repeatedAutoDiscovered);
                                                }
                                            }

                                        }

                                        return true;
                                    }
                                }
                            }
                        }

                        if (
                            (routingSetting & RoutingSettingEnum.AutoDiscoverRoutes) ==
                            RoutingSettingEnum.AutoDiscoverRoutes
                        )
                        {
                            // While existing routings are in use, an exchange resolving to one of
                            // this server's own addresses is not turned into a route, and the next
                            // MX record is tried instead. Without UseExistingRoutings, a route is
                            // created for the first MX record.
                            if ((routingSetting & RoutingSettingEnum.UseExistingRoutings) != RoutingSettingEnum.UseExistingRoutings ||
                                _serverIpAddresses.Contains(ipAddress) == false)
                            {
                                // Create a new route
                                route = new RoutingEntry(System.Guid.NewGuid());
                                route.Name = "[automatically created]";
                                route.Enabled = true;
                                route.AddressList.Add(
                                    new RoutingEntry.RouteAddressInformation(potentialDomainName, 25, RoutingStateEnum.Unknown, false));
                                route.Domains.Add(domain);
                                route.Type = RoutingTypeEnum.Outbound;

                                // Set even when CreateNewRoutes is off. In that case the route is
                                // returned to the caller but not stored or distributed.
                                hasAutoDiscovered = true;

                                if ((routingSetting & RoutingSettingEnum.CreateNewRoutes) ==
                                    RoutingSettingEnum.CreateNewRoutes)
                                {
                                    bool repeatedAutoDiscovered;

                                    // Add the new entry to the list
                                    _outboundConnectors.Add(route);

                                    // setSettings will check if we are listening
                                    SetSettings((RoutingList)GetSettings(), SetSettingsTypeEnum.ConfigurationAndDistribute);
                                    // After adding a new route, repeat the lookup to find that
                                    // route now
                                    GetOutboundRouteConfiguration(
                                        domain,
                                        routingSetting, out route, out repeatedAutoDiscovered);
                                }

                                CheckRouting(route);

                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including DNS errors, is rethrown with the domain in the message.
                // The reader lock is still released in finally.
                throw new RoutingManagerException(
                    "RoutingManager :: GetOutboundRouteConfiguration :: "+
                    "Exception occurred looking up domain \"" + domain +"\"",
                    e
                );
            }
            finally
            {
                SyncObject.ReleaseReaderLock();
            }

			// Reached when no MX record led to a route, either existing or newly created.
			return false;
		}

        /// <summary>
        /// This method checks whether an outbound routing is working
        /// or if a host name, ip address an be resolved and a connection 
        /// created using a specific port.
        /// Will also determine a routings current and last known state
        /// </summary>
        /// <param name="uniqueID">The identification of the outbound routing</param>
        /// <returns>True if a connection was established to all entries TCP/IP entries otherwise false</returns>
        public bool CheckRouting(Guid uniqueID)
        {
            bool success = false;

            SyncObject.AcquireReaderLock();
            try
            {
                for (int i = 0, n = _outboundConnectors.Count; i != n; i++ )
                {
                    RoutingEntry e = _outboundConnectors[i];
                    // Only the first route with this ID is checked. The result is false when no
                    // route matches.
                    if (e.UniqueID == uniqueID)
                    {
                        success = CheckRouting(e);
                        break;
                    }
                }                
            }
            finally
            {
                SyncObject.ReleaseReaderLock();
            }

            return success;
        }

        /// <summary>
        /// This method checks whether a host name, ip address can be resolved
        /// and a connection created using a specific port.
        /// </summary>
        /// <param name="address">The host name or ip address</param>
        /// <param name="port">The port</param>
        /// <returns>True if a connection was established otherwise false</returns>
        public bool CheckRouting(string address, int port)
        {
            bool success = false;
            SMTPClientConnectionTest t = null;

            // Exceptions are logged as warnings and reported as false. The test object is always
            // disposed.
            try
            {
                t = new SMTPClientConnectionTest(address, port);
                success = t.TestConnection();
            }
            catch (Exception e)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(
                        string.Format(
                        "RoutingManager :: CheckRouting(string,int) ; Error occurred durring lookup of ({0}:{1}) ; {2}",
                        address, port.ToString(), e.Message), 
                        ExceptionLevelEnum.Warning,
                        false);
            }
            finally
            {
                if (t != null)
                {
                    t.Dispose();
                    t = null;
                }
            }
            return success;
        }

        /// <summary>
        /// This method checks whether an outbound routing address is working
        /// or if a host name, ip address an be resolved and a connection 
        /// created using a specific port.
        /// Will also determine the address' current state
        /// </summary>
        /// <param name="server">The outbound route address</param>
        /// <returns>True if a connection was established otherwise false</returns>
        internal bool CheckRouting(RoutingEntry.RouteAddressInformation server)
        {
            bool success = CheckRouting(server.Address, server.Port);
            // Updates the address state as a side effect of the test.
            server.State = success ? RoutingStateEnum.Ok : RoutingStateEnum.Error;
            return success;
        }

        /// <summary>
        /// This method checks whether an outbound routing is working
        /// or if a host name, ip address an be resolved and a connection 
        /// created using a specific port.
        /// Will also determine a routings current and last known state
        /// </summary>
        /// <param name="route">The outbound route</param>
        /// <returns>True if a connection was established to any of the TCP/IP entries otherwise false</returns>
        private bool CheckRouting(RoutingEntry route)
        {
            bool success = false;

            // Every address is tested, not just until the first success, so each address's state
            // gets updated. The result is true if any address connected.
            foreach (RoutingEntry.RouteAddressInformation s in route.AddressList)
            {
                if (CheckRouting(s))
                    success = true;
            }

            return success;
        }

		/// <summary>
		/// Gets the settings associated with the SMTP Routing in the system.
		/// </summary>
        /// <returns>
        /// A RoutingList with the associated SMTP Routings
        /// </returns>
        public ISettings GetSettings()
        {
            RoutingList routings = SMTPDataManager.Current.GetConfigurationValue("Routings", "RoutingList") as RoutingList;

            if (routings == null)
            {
                // set a default route here.
                routings = new RoutingList();
                RoutingEntry re = new RoutingEntry(System.Guid.NewGuid());
                re.Name = DEFAULT_INBOUND_ROUTE_NAME;
                re.Type = RoutingTypeEnum.Inbound;
                re.AddressList.Add(new RoutingEntry.RouteAddressInformation("0.0.0.0", 25, RoutingStateEnum.Unknown, false));
                routings.Add(re);

                // check to see if we have a file in the configuration directory that we need to migrate to the
                // routings instead.  If we have instead do it.
                string rule = System.IO.Path.Combine(Configuration.ConfigurationPath, "OutboundRouteInfo.dat");
                // One-time migration of a single "host:port" line, such as
                // "mail.example.net:2525", into a catch-all outbound route. A value splitting into
                // anything other than two parts, an IPv6 address for instance, is skipped.
                if(System.IO.File.Exists(rule))
                {
                    string content;
                    if (FileHelper.FileLoad(rule, out content, false, Encoding.UTF8))
                    {
                        if (string.IsNullOrEmpty(content) == false)
                        {
                            string[] s = content.Split(new char[]{':'}, StringSplitOptions.RemoveEmptyEntries);

                            if(s.Length == 2)
                            {
                                s[0] = s[0].Trim();
                                s[1] = s[1].Trim();

                                int port;
                                if (string.IsNullOrEmpty(s[0]) == false
                                    && string.IsNullOrEmpty(s[1]) == false
                                    && int.TryParse(s[1], out port) == true)
                                {
                                    re = new RoutingEntry(Guid.NewGuid());
                                    re.AddressList.Add(new RoutingEntry.RouteAddressInformation(s[0], port, RoutingStateEnum.Unknown, false));
                                    // "*" matches every domain in the DomainRouteMap.
                                    re.Domains.Add("*");
                                    re.Name = DEFAULT_OUTBOUND_ROUTE_NAME;
                                    re.Type = RoutingTypeEnum.Outbound;
                                    routings.Add(re);
                                }
                            }
                        }
                    }
                    // The file is deleted whether or not its content could be parsed, so the
                    // migration is attempted only once.
                    FileHelper.FileDelete(rule);
                    
                }
                // Stores and distributes the default list and reloads the routings.
                SetSettings(routings);
            }
            else
            {
                SyncObject.AcquireReaderLock();

                try
                {
                    // When a stored list exists, the in-memory routes are returned instead,
                    // inbound first and then outbound. These are the same entry objects the
                    // manager holds. If both lists are null, the stored list is returned as read.
                    if (_inboundConnectors != null || _outboundConnectors != null)
                    {
                        routings = new RoutingList();

                        if (_inboundConnectors != null)
                        {
                            foreach (InboundRouteEntry e in _inboundConnectors)
                            {
                                routings.Add(e.RoutingEntry);
                            }
                        }

                        if (_outboundConnectors != null)
                        {
                            foreach (RoutingEntry e in _outboundConnectors)
                            {
                                routings.Add(e);
                            }
                        }
                    }
                }
                finally
                {
                    SyncObject.ReleaseReaderLock();
                }
            }
            return routings;
        }


		/// <summary>
		/// Sets the SMTP Routing settings in this RoutingManager by storing and distributing
		/// the settings and reloading the routings afterwards.
		/// </summary>
		/// <param name="settings">
		/// The associated SMTP Routings as a RoutingList
		/// </param>
		public void SetSettings(ISettings settings)
		{
			
			// A value that is not a RoutingList becomes null here, so nothing is stored, but the
			// routings are still reloaded.
			SetSettings(settings as RoutingList, SetSettingsTypeEnum.ConfigurationAndDistribute);
			Refresh();
			
		}

        #endregion

		/// <summary>
		/// Configuration stores the list and fires SETTINGSCHANGED, Distribute sends it to other
		/// servers and clients, and ConfigurationAndDistribute does both. This overload never
		/// reloads the routings.
		/// </summary>
		private static void SetSettings(RoutingList settings, SetSettingsTypeEnum distribute)
		{
			if(settings != null)
			{
				if(
					distribute == SetSettingsTypeEnum.Configuration ||
					distribute == SetSettingsTypeEnum.ConfigurationAndDistribute)
				{
					SMTPDataManager.Current.SetConfigurationValue("Routings", "RoutingList" , settings);
					// Fire Settings changed event. Admin applications will have to subscribe and act accordingly
					SolutionEventPool.Current.FireEvent("SETTINGSCHANGED");
				}
				if(
					distribute == SetSettingsTypeEnum.ConfigurationAndDistribute ||
					distribute == SetSettingsTypeEnum.Distribute)
				{
					// Distribute command to other clients and gateways
					DistributedEventPool.Current.DistributeCommand(
						new DistributedEventCommand(
						EVENTTAG_ROUTINGMANAGER_SETSETTINGS,
						settings,
						CommandTypeEnum.adServerAndClients)
						);
				}
			}
		}

		/// <summary>
		/// SetSettingsFired method, called when a distributed command arrives to the system through
		/// the distributed event pool with the EventTag EVENTTAG_ROUTINGMANAGER_SETSETTINGS.
		/// </summary>
		/// <param name="sender">The distrubted event pool, that sends the new settings</param>
		/// <param name="e">The event arguments containing the distributed command</param>
		private void SetSettingsFired(Object sender, EventArgs e)
		{
			// Received settings are only stored locally, not distributed again, so a change
			// arriving from another server is not sent back out.
			SetSettings(((GenericEventArgs<object>)(e as ObjectEventArgs)).Result as RoutingList, SetSettingsTypeEnum.Configuration);
		}

		/// <summary>
		/// Reload the entire routing management configuration
		/// </summary>
		private void Refresh()
		{
			if(_isListening)
			{
				// First end our server
				EndListening();
				// Then Load Settings
				if(_inboundConnectors != null)
				{
					foreach(InboundRouteEntry i in _inboundConnectors)
						i.Dispose();
				}
				// With both lists null, the GetSettings call inside LoadSettings returns the
				// stored configuration rather than the old in-memory routes. This is how the new
				// settings get loaded.
				_inboundConnectors = null;
				_outboundConnectors = null;
				LoadSettings();
				// And start again
				BeginListening();
			}
			else
			{
				// else just load the new settings
				LoadSettings();
			}
		}


		
        /// <summary>
        /// Handle when an instance of Engine starts and requests if any new usergroup routings
        /// should be created
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void CreateRoutings(Object sender, EventArgs e)
		{
		}
        
        /// <summary>
        /// A routine that handles a request to create new routings based upon a domain and an smtp ip
        /// </summary>
        /// <param name="data">The data</param>
        private void CreateRoutingsInternal(RoutingEntryData data)
        {
            if(IsDisposed == false)
            {
                SyncObject.AcquireWriterLock();
                try
                {

                    bool changed = false;

                    RoutingList outboundRoutes = GetSettings() as RoutingList;

                    // Each domain is paired with at most one SMTP address.
                    Dictionary<string, string> key = PairDomainsAndSmtps(data.Domains, data.SMTPIPAddresses);

                    List<RoutingEntry> newRoutes = new List<RoutingEntry>();

                    // go through the the key set of all new domain and smtp combinations
                    foreach (KeyValuePair<string, string> k in key)
                    {
                        // True here means that no outbound route claims the domain yet.
                        bool used = true;
                        string domainName = k.Key.ToLowerInvariant();

                        // first check that the domain has not been used elsewhere
                        foreach (RoutingEntry re in outboundRoutes)
                        {
                            if (re.Type == RoutingTypeEnum.Outbound
                                && re.Domains.Contains(domainName, false))
                            {
                                used = false;
                                break;
                            }

                        }

                        // if its new create a new routing entry
                        if (used)
                        {
                            RoutingEntry routingEntry = new RoutingEntry(Guid.NewGuid());
                            routingEntry.Type = RoutingTypeEnum.Outbound;
                            routingEntry.Name = domainName;
                            routingEntry.UsergroupID = data.UsergroupID;
                            // New routes always use port 25 and start in the Unknown state.
                            RoutingEntry.RouteAddressInformation newRouting = new RoutingEntry.RouteAddressInformation(k.Value, 25, RoutingStateEnum.Unknown, false);
                            routingEntry.AddressList.Add(newRouting);
                            routingEntry.Domains.Add(domainName);
                            // Added to the full list, inbound routes included, so storing it keeps
                            // every existing route.
                            outboundRoutes.Add(routingEntry);
                            newRoutes.Add(routingEntry);
                            changed = true;
                        }
                        else if (ActivityLog.Enabled)
                            ActivityLog.LogActivityEvent(
                                ActivityTypeEnum.Unspecified,
                                ActivityStatusEnum.Fatal,
                                string.Format("Routing entry for domain: {0} not created as it is already used", domainName)
                            );
                    }


                    if (changed)
                    {
                        SetSettings(outboundRoutes);
                    }
                }
                finally
                {
                    SyncObject.ReleaseWriterLock();
                }
            }
        }

        /// <summary>
        /// finds all domains that have an smtp ip point at the specific smtp ip
        /// </summary>
        /// <param name="domains">The domains from the user group</param>
        /// <param name="smtps">The smtp ip from the smtp servers in the user group</param>
        /// <returns></returns>
        private static Dictionary<string, string> PairDomainsAndSmtps(string[] domains, string[] smtps)
        {
            List<string> smtpsList = new List<string>(smtps); // smtps in the usergroup
            // Skipping repeated domains also keeps map.Add below from throwing on a duplicate key.
            List<string> doneDomains = new List<string>(domains.Length); // we will add domains here when we have processed them.
            List<string> serverIpAddresses = null; // our own server ips

            // get our own server ips
            IPConfig config = new IPConfig();
            serverIpAddresses = new List<string>(config.IPAddresses.Length);
            foreach (IPAddress address in config.IPAddresses)
            {
                serverIpAddresses.Add(address.ToString());
            }

            Dictionary<string, string> map = new Dictionary<string, string>(); // the map from domain to one smtp.
           
            for (int j = 0; j != domains.Length; j++)
            {
                string currentDomain = domains[j]; // the current domain that is has just been added
                bool foundSmtpMatch = false; // bool to determine if we have found a match already

                if (doneDomains.Contains(currentDomain) == false) // if we have handled this domain then we dont need to process it.
                {
                    doneDomains.Add(currentDomain);

                    // check if this domain points at a smtp in our usergroup
                    List<MXRecord> mxRecords = MXLookup.GetMXRecords(currentDomain);
                    foreach (MXRecord r in mxRecords)
                    {
                        // convert the exchange to an ipaddress if it isn't one already
                        string[] ip = IPConfig.GetIPsFromDomainNameAsString(r.Exchange);

                        foreach (string s in ip)
                        {

                            // does the smtp ip match one of our smtp ips, and its also not our own ip
                            if (smtpsList.Contains(s) &&
                                serverIpAddresses.Contains(s) == false)
                            {

                                // Pairs the domain with the first matching IP found across its MX
                                // records. Domains without a match are left out of the map.
                                map.Add(currentDomain, s);
                                foundSmtpMatch = true;
                            }
                            if (foundSmtpMatch)
                                break;
                        }
                        if (foundSmtpMatch)
                            break;
                    }
                }
            }
            return map;
        }

        
		/// <summary>
		/// Gets called when an instance of Engine sends a request to fetch all outbound routings
        /// which no longer exists because the user groups no longer exists. 
		/// </summary>
		/// <param name="sender">sender</param>
        /// <param name="e">e</param>
		private void DeleteRoutings(Object sender, EventArgs e)
		{
		}

        /// <summary>
        /// Delete all routings that doesnt have a user group any more
        /// </summary>
        /// <param name="usergroupID">The current user group id</param>
        private void DeleteRoutingsInternal(Guid usergroupID)
        {

            SyncObject.AcquireWriterLock();

            try
            {
                RoutingList routes = GetSettings() as RoutingList;
                RoutingList newRoutes = new RoutingList();
                bool change = false;
                foreach (RoutingEntry re in routes)
                {
                    // Routes are kept only when their UsergroupID differs from the given one.
                    if (re.UsergroupID != usergroupID)
                    {
                        newRoutes.Add(re);
                        change = true;
                    }
                }
                if (change)
                {

                    SetSettings(newRoutes);
                }
            }
            finally
            {
                SyncObject.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// This method loads the settings provided within the Settings of the object
        /// into the current object. The routings will be in the same state afterwards
        /// as if the object were disposed and newly created. In that case you must remember
        /// to issue either EndRouting or BeginRouting depending on what state you were in previously
        /// </summary>
        private void LoadSettings()
        {
            if(IsDisposed == true)
                return;

            SyncObject.AcquireWriterLock();
            try
            {
                // The old checker is disposed first so scheduled tests stop running against the
                // list being replaced.
                if(_routeEntryChecker != null)
                {
                    _routeEntryChecker.Dispose();
                    _routeEntryChecker = null;
                }

                // While listening, the reload is handed to Refresh. Refresh ends listening first,
                // so its nested LoadSettings call takes the rebuild branch with no server running.
                if (_isListening)
                {
                    Refresh();
                }
                else
                {
                    // clean old values
                    RoutingList rl = GetSettings() as RoutingList;

                    if(_inboundConnectors != null)
                    {
                        foreach(InboundRouteEntry i in _inboundConnectors)
                            i.Dispose();
                    }
                    _inboundConnectors = new List<InboundRouteEntry>();
                    _outboundConnectors = new List<RoutingEntry>();


                    // Divide routings into inbound and outbound routings
				    foreach(RoutingEntry e in rl)
				    {
					    // Route types other than Inbound and Outbound are ignored.
					    switch(e.Type)
					    {
						    case RoutingTypeEnum.Inbound:
							    _inboundConnectors.Add(new InboundRouteEntry(e));
							    break;
						    case RoutingTypeEnum.Outbound:
							    _outboundConnectors.Add(e);
							    break;
					    }
				    }

				    // Initialize SMTPServers
				    foreach(InboundRouteEntry e in _inboundConnectors)
				    {
					    // Disabled inbound routes get no SMTPServer.
					    if(e.RoutingEntry.Enabled)
					    {
						    try
						    {
							    IPAddress address;
							    if (e.RoutingEntry.AddressList[0].Address == "0.0.0.0")
								    address = IPAddress.Any;
							    else
								    address = IPAddress.Parse(e.RoutingEntry.AddressList[0].Address);

							    int port = e.RoutingEntry.AddressList[0].Port;
							    // Stays Unknown until BeginListening sets it to Ok or Error.
							    e.RoutingEntry.AddressList[0].State = RoutingStateEnum.Unknown;
							    SMTPServer s = new SMTPServer(
                                    address,
                                    port, 
                                    e.RoutingEntry.MaxMessageSize,
                                    e.RoutingEntry.SmtpGreetingPhrase);

							    // Received mail, recipient checks and sender checks are handed to
							    // the Engine singleton.
							    s.OnTransactionComplete = new TransactionOnCompleteEventHandler(
                                    Engine.Current.SMTPInboundQueue.OnTransactionComplete);
							    
							    s.OnRCPTToEventHandler = new TransactionOnRCPTToEventHandler(
                                    Engine.Current.MailProcessor.AcceptRecipient);
							    
							    s.OnMailFromEventHandler = new TransactionOnMailFromEventHandler(
                                    Engine.Current.MailProcessor.AcceptSender);

                                e.SMTPServer = s;
						    }
						    catch(Exception e1)
						    {
                                // A failure on one inbound entry is logged and does not stop the
                                // others.
                                if (ExceptionLog.Enabled)
                                    ExceptionLog.Publish(e1, ExceptionLevelEnum.Fatal);
						    }
					    }
				    }


				    // The map is rebuilt from scratch so that removed domains disappear.
				    if(_domainRouteMap != null)
				    {
					    _domainRouteMap.Dispose();
					    _domainRouteMap = null;
				    }

				    _domainRouteMap = new DomainRouteMap();

				    foreach(RoutingEntry re in _outboundConnectors)
				    {
					    foreach(string d in re.Domains)
					    {
						    _domainRouteMap.Add(d.ToLower(), re);
					    }
				    }
				    // The checker shares this list instance, and its constructor schedules the
				    // first check.
				    _routeEntryChecker = new RouteEntryChecker(_outboundConnectors);
                }
            }
            finally
            {
                SyncObject.ReleaseWriterLock();
            }
        }
        
        /// <summary>
        /// This method fetches and stores two lists of strings one
        /// containing a list of ip addresses registered with the server
        /// and one list with ip addresses to dns servers defined in this
        /// server
        /// </summary>
        private void GetServerIPAddressesInternal()
        {
            if (IsDisposed == false)
            {
                // Computed once. After an exception both lists are reset to null, so the next call
                // tries again.
                if (_serverIpAddresses == null || _dnsServers == null)
                {
                    // Both lists are cleared together, so on return they are either both set or
                    // both null.
                    _serverIpAddresses = null;
                    _dnsServers = null;


                    try
                    {
                        IPConfig config = new IPConfig();
                        _serverIpAddresses = new List<string>(config.IPAddresses.Length);
                        for (int i = 0, n = config.IPAddresses.Length; i != n; i++ )
                        {
                            _serverIpAddresses.Add(config.IPAddresses[i].ToString());
                        }

                        _dnsServers = new List<string>(config.DnsServers.Length);
                        for (int i = 0, n = config.DnsServers.Length; i != n; i++)
                        {
                            _dnsServers.Add(config.DnsServers[i].ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        if (ExceptionLog.Enabled)
                            ExceptionLog.Publish(e, ExceptionLevelEnum.Warning);
                        _serverIpAddresses = null;
                        _dnsServers = null;
                    }
                }
            }
        }

		protected override void Dispose(bool disposing)
		{
			if (IsDisposed == false)
			{
				// Clears the singleton, so Current returns null afterwards.
				_instance = null;
				if(_routeEntryChecker != null)
				{
					_routeEntryChecker.Dispose();
					_routeEntryChecker = null;
				}

				if(_inboundConnectors != null)
				{
					foreach(InboundRouteEntry i in _inboundConnectors)
						i.Dispose();
					_inboundConnectors = null;
				}

				_outboundConnectors = null;

				if(_domainRouteMap != null)
				{
					_domainRouteMap.Dispose();
					_domainRouteMap = null;
				}

                // The lock is disposed last, after the state it guarded has been released.
                if (SyncObject != null)
                {
                    SyncObject.Dispose();
                    SyncObject = null;
                }
			}
		}

        /// <summary>
        /// Class used to extend RoutingEntry with SMTPServer Implementations for inbound connections
        /// </summary>
        private sealed class InboundRouteEntry: ExDisposable
        {
            private RoutingEntry _entry;
            private SMTPServer _smtpServer;

            /// <summary>
            /// The default constructor is private so as to not allow the 
            /// construction of the object without specifying the 
            /// require <see cref="RoutingEntry"/>.
            /// </summary>
            private InboundRouteEntry()
            {
            }

            /// <summary>
            /// Constructs a new instance of this object with the 
            /// specified <see cref="RoutingEntry"/>.
            /// </summary>
            /// <param name="entry">The <see cref="RoutingEntry"/> to use in the object.</param>
            internal InboundRouteEntry(
                RoutingEntry entry)
            {
                // Store the object
                _entry = entry;
            }

            internal RoutingEntry RoutingEntry
            {
                get { return _entry; }
            }

            internal SMTPServer SMTPServer
            {
                get { return _smtpServer; }
                set { _smtpServer = value; }
            }

            protected override void Dispose(bool disposing)
            {
                // Disposing the entry also disposes its SMTP server.
                _entry = null;
                if (_smtpServer != null)
                {
                    _smtpServer.Dispose();
                    _smtpServer = null;
                }

            }

        }
        /// <summary>
        /// Queue that does the connection test of SMTP / Routing connections
        /// </summary>
        private sealed class OutboundConnectionTestQueue: QueueProcessor<RoutingEntry>
        {
            /// <summary>
            /// Up to three routes are tested at once, on lowest-priority threads.
            /// </summary>
            private const int NUMBER_OF_THREADS = 3;

            public OutboundConnectionTestQueue()
                : base("OutboundConnectionTestQueue", false, System.Threading.ThreadPriority.Lowest, NUMBER_OF_THREADS)
            { }

            /// <summary>
            /// Handles the SMTP / Routing connection tests
            /// </summary>
            /// <param name="item">observation</param>
            protected override void ProcessQueueObject(ref RoutingEntry item)
            {
                // Goes through the singleton, so testing needs a manager that has not been
                // disposed.
                RoutingManager.Current.CheckRouting(item);
                item = null;
            }
        }
        /// <summary>
        /// A class used to quickly configure the mapping between domains and 
        /// routings as well as if the domain is one the is a wildcard key
        /// Contains an string <see cref="RoutingEntry"/> key value pair <see cref="Dictionary{TKey,TValue}"/>
        /// which is used to quickly fetch a routing based upon a key
        /// </summary>
        private sealed class DomainRouteMap : ExDisposable
        {
            private bool _containsWildcard;
            private Dictionary<string, RoutingEntry> _map;
            private List<string> _sortedWildcardKeys;

            /// <summary>
            /// The constructor for the domain route map.
            /// </summary>
            internal DomainRouteMap():
                base(false)
            {
                _map = new Dictionary<string, RoutingEntry>();
                _sortedWildcardKeys =  new List<string>();

            }

            /// <summary>
            /// Adds a new entry to the internal key / value map
            /// </summary>
            /// <param name="key">The wildcard key that contains a string domain (with or without wildcards)</param>
            /// <param name="value">The target <see cref="RoutingEntry"/></param>
            public void Add(string key, RoutingEntry value)
            {
                // A duplicate key is ignored, so the first route added for a domain keeps it.
                // LoadSettings adds routes in configuration order, so the earliest outbound route
                // listing a domain is the one returned.
                if (_map.ContainsKey(key) == false)
                {
                    _map.Add(key, value);
                    // Each add rescans and re-sorts every key, so filling the map with n domains
                    // costs about n full passes.
                    DetectWildcardInKeys();
                    BuildSortedKeyList();
                }
            }

            /// <summary>
            /// A simple indexer for quickly returning a matching <see cref="RoutingEntry"/>
            /// including support from wildcards as specified in the current object
            /// </summary>
            public RoutingEntry this[string key]
            {
                get 
                {
                    // Once any key holds "*", every lookup goes through the sorted list first.
                    // That list holds all keys, plain ones included, so the longest matching key
                    // wins over the direct lookup below.
                    if (_containsWildcard)
                    {
                        foreach (string k in _sortedWildcardKeys)
                        {
                            if (Functions.WildcardMatch(k, key, false))
                                return _map[k];
                        }
                    }

                    // Returns null for an unknown domain rather than throwing.
                    return (_map.ContainsKey(key)) ? 
                        _map[key] :
                        null;
                }
            }
            
            private void DetectWildcardInKeys()
            {
                _containsWildcard = false;
                foreach (string key in _map.Keys)
                {
                    if(key.Contains("*"))
                    {
                        _containsWildcard = true;
                        break;
                    }
                }
            }
            private void BuildSortedKeyList()
            {
                // Keys are never removed, so once a wildcard key exists the flag stays set and the
                // list is rebuilt on every later add.
                if (_containsWildcard)
                {
                    _sortedWildcardKeys.Clear();
                    _sortedWildcardKeys.AddRange(_map.Keys);
                    _sortedWildcardKeys.Sort(
                        delegate
                            (string k1, string k2) 
                        {
                            // Sorts longest key first so the most specific pattern wins. For
                            // example "*.mail.example.com" (18 characters) is tried before
                            // "*.example.com" (13), which is tried before "*" (1).
                            return k1.Length.CompareTo(k2.Length) * -1;
                        }
                    );
                }
            }

            protected override void Dispose(bool disposing)
            {
                _sortedWildcardKeys = null;
                _map = null;
            }
        }

        #region RouteEntryChecker

        private sealed class RouteEntryChecker : ExDisposable
        {
            /// <summary>
            /// The next check is scheduled only after the previous run ends, so the real period is
            /// 29 minutes plus the run time. For example, a checker started at 10:00 runs at about
            /// 10:01; if that run takes 3 minutes, the next starts at about 10:33.
            /// </summary>
            private const int CHECK_INTERVAL_MINUTES_FIRST_CALL = 1;
            private const int CHECK_INTERVAL_MINUTES = 29;

            private TaskTimer.TaskItem _taskItem;
            private List<RoutingEntry> _outboundConnectors;
            private OutboundConnectionTestQueue _testQueue;
            /// <summary>
            /// Static, so it is shared by every checker in the process. Only the first checker
            /// waits one minute; checkers created by later reloads wait the full interval.
            /// </summary>
            private static bool _firstCall = true;

            internal RouteEntryChecker(List<RoutingEntry> outboundConnectors)
            {
                _outboundConnectors = outboundConnectors;
                Start();
            }

            private void Start()
            {
                
                // Nothing is scheduled once shutdown has begun.
                if (Configuration.ShutdownFlag == false)
                {
                    DateTime startTime = DateTime.Now.AddMinutes(_firstCall ? 
                        CHECK_INTERVAL_MINUTES_FIRST_CALL : 
                        CHECK_INTERVAL_MINUTES
                        );

                    if (ActivityLog.Enabled)
                        ActivityLog.LogActivityEvent(
                            ActivityTypeEnum.Startup,
                            ActivityStatusEnum.Informational,
                            "Outbound connector check will commence at " + startTime.ToString());
                    
                    _taskItem = new TaskTimer.TaskItem(
                        startTime,
                        new TaskTimerItemNoParamCallback(PerformCheck));

                    TaskTimer.Current.AddTaskItem(_taskItem);
                }
            }

            private void PerformCheck()
            {
                if (IsDisposed)
                    return;

                if (ActivityLog.Enabled)
                    ActivityLog.LogActivityEvent(
                        ActivityTypeEnum.Startup,
                        ActivityStatusEnum.Informational,
                        "Outbound connector check running");
                

                try
                {
                    _testQueue = new OutboundConnectionTestQueue();
                    _testQueue.InitializeQueue();

                    // The writer lock is held only while the routes are enqueued. It is released
                    // before the wait below, so route lookups are not blocked while connections
                    // are being tested.
                    using (ReaderWriterLockManager rwl = new ReaderWriterLockManager(RoutingManager.Current.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
                    {
                        for (int i = 0, n = _outboundConnectors.Count; (IsDisposed == false && (i != n && Configuration.ShutdownFlag == false)); i++)
                        {
                            RoutingEntry e = _outboundConnectors[i];

                            if (e != null && e.Enabled)
                            {
                                _testQueue.Enqueue(e);
                            }
                        }
                    }

                    // Polls every 500 ms until the queue is empty and no item is being processed.
                    // It also stops on disposal or shutdown.
                    while (IsDisposed == false && (Configuration.ShutdownFlag == false && _testQueue != null && (_testQueue.Count != 0 || _testQueue.CurrentlyProcessingCount != 0)))
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                }
                catch (Exception e)
                {
                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(e, ExceptionLevelEnum.Warning);
                }

                // Disposed even when the run failed.
                if(_testQueue != null)
                {
                    _testQueue.Dispose();
                    _testQueue = null;
                }

                if (ActivityLog.Enabled)
                    ActivityLog.LogActivityEvent(
                        ActivityTypeEnum.Shutdown,
                        ActivityStatusEnum.Informational,
                        "Outbound connector check ended");
                
                _firstCall = false;
                // The check reschedules itself after every run. The chain ends when Start sees the
                // shutdown flag, or when a disposed checker returns early from PerformCheck.
                Start();
            }

            #region dispose

            protected override void Dispose(bool disposing)
            {
                // The task is removed unless shutdown has already begun.
                if (_taskItem != null 
                    && Configuration.ShutdownFlag == false
                    )
                    TaskTimer.Current.RemoveTaskItem(
                        ref _taskItem,
                        true);

                if (_testQueue != null)
                {
                    _testQueue.Dispose();
                    _testQueue = null;
                }

                _outboundConnectors = null;
            }

            #endregion

        }
        #endregion

        #region Exceptions

        /// <summary>
        /// Exception class for any exceptions that occur within this class
        /// </summary>
        [Serializable]
        private sealed class RoutingManagerException :
            Exception
        {
            #region Constructors

            /// <summary>
            /// Constructs a new instance of this exception.
            /// </summary>
            private RoutingManagerException()
            {
            }

            /// <summary>
            /// Constructs a new instance of this exception with the specified 
            /// message.
            /// </summary>
            /// <param name="message">The message for the exception.</param>
            public RoutingManagerException(
                string message) : base(message)
            {
            }

            /// <summary>
            /// Constructs a new instance of this exception with the specified 
            /// message and inner exception.
            /// </summary>
            /// <param name="message">The message for the exception.</param>
            /// <param name="innerException">The inner exception.</param>
            public RoutingManagerException(
                string message,
                Exception innerException) : base(message, innerException)
            {
            }

            /// <summary>
            /// This constructor is used by the framework and should not be used in ordinary
            /// circumstances.
            /// </summary>
            /// <param name="info">
            /// See <see cref="System.Exception(SerializationInfo,StreamingContext)"/>
            /// for more information.
            /// </param>
            /// <param name="context">
            /// See <see cref="System.Exception(SerializationInfo,StreamingContext)"/>
            /// for more information.
            /// </param>
            private RoutingManagerException(
                SerializationInfo info,
                StreamingContext context) : base(info, context)
            {
            }

            #endregion
        }

        #endregion
	}
}
