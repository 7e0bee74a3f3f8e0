/*
 * Manages this gateway instance's place in a distributed messaging grid: it loads or builds an XML
 * cluster configuration, decides from it whether this instance runs the transport server, a
 * client, or both, and wires its event tags into the shared event pool. Initialize is expected
 * before Start; Start reads the settings under a writer lock, publishes and subscribes its tags,
 * then starts the server and client objects. Joining and evicting are request/reply exchanges: the
 * caller holds a monitor object kept in _lockMap under a numeric lock ID, sends that ID with the
 * command, and the reply handler finds the object by ID and pulses it. Saving settings rewrites
 * the file, fires SETTINGSCHANGED, restarts the manager if it is running, and can broadcast the
 * settings to every node.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.IO;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Data;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Net;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Net.Distributed.Messaging.Transport;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Threading;
using PellaLor.Enterprise.Net.Distributed.Messaging;
using PellaLor.MailGateway.Data;

namespace PellaLor.MailGateway.Net.Distributed.Messaging
{
	/// <summary>
	/// Singleton that owns this instance's DistributedServer and DistributedClient and the on-disk
	/// grid configuration; every start, stop and settings change goes through SyncObject.
	/// </summary>
	internal sealed class MailGatewayDistributedManager : ClusterAwareObject, IEnterpriseDistributedManager
	{
		#region ISingleton Members

		/// <summary>
		/// Paired with the SingletonDisposer registration in Initialize, so Dispose, and through it
		/// Stop, runs when the process exits.
		/// </summary>
		public SingletonDisposeStrategyEnum DisposeStrategy
		{
			get { return SingletonDisposeStrategyEnum.DisposeOnExit; }
		}

		#endregion

		#region Definitions

		/// <summary>
		/// Lives under Configuration.ConfigurationPath; GetSettings reads it on every call and
		/// SetSettings overwrites it.
		/// </summary>
		private const string CONFIGURATION_FILENAME = "DistributedConfiguration.xml";
		/// <summary>
		/// The shared prefix keeps this manager's tags apart from other tags in the distributed
		/// event pool.
		/// </summary>
		private const string EVENTTAG_PREFIX = "DISTRIBUTEDMANAGER_";
		private const string EVENTTAG_DISTRIBUTED_MANAGER = EVENTTAG_PREFIX + "SETSETTINGS";
		private const string EVENTTAG_ADD_CLIENT = EVENTTAG_PREFIX + "ADDCLIENT";
		private const string EVENTTAG_EVICT_CLIENT = EVENTTAG_PREFIX + "EVICTCLIENT";
		
		/// <summary>
		/// These three tags are published and subscribed in Start like the others, but Stop only
		/// unsubscribes the first three.
		/// </summary>
		private const string EVENTTAG_CHECKSOLUTIONVERSION = EVENTTAG_PREFIX + "CHECKSOLUTIONVERSION";
		private const string EVENTTAG_CHECKPLUGINS = EVENTTAG_PREFIX + "CHECKPLUGINS";
		private const string EVENTTAG_CHECKSETTINGSVERSION = EVENTTAG_PREFIX + "CHECKSETTINGSVERSION";

		#endregion

		#region Member Variables

		private DistributedClient _client;
		private DistributedServer _server;

		/// <summary>
		/// Makes Start and Stop no-ops when repeated, and tells SetSettings and
		/// AddCurrentInstanceAsClient whether a restart is needed.
		/// </summary>
		private bool _isStarted;
		/// <summary>
		/// Guid.Empty means not loaded yet; DistributedClientID fills it on first read.
		/// </summary>
		private Guid _distributedClientID = Guid.Empty;
		/// <summary>
		/// Stays Unknown until Start has read the server row at least once.
		/// </summary>
		private TriState _isServer = TriState.Unknown;
		/// <summary>
		/// Loaded from the configuration store in Initialize and raised by one in
		/// SolutionSettingsChangedFired.
		/// </summary>
		private int _settingsVersion = 0;
		/// <summary>
		/// Raised with Interlocked.Increment so each join or evict request gets its own ID, e.g. 1
		/// for the first request and 2 for the next.
		/// </summary>
		private int _lockID = 0;
		/// <summary>
		/// Maps a pending request's lock ID to the monitor object its caller waits on; for a join,
		/// the reply handler swaps the value for the returned settings before pulsing.
		/// </summary>
		private readonly Dictionary<int, object> _lockMap = new Dictionary<int, object>();
		/// <summary>
		/// Reader/writer lock shared by Start, Stop, GetSettings, SetSettings, the join handler and
		/// the settings counter.
		/// </summary>
		private readonly IReaderWriterLock SyncObject = new MonitorReaderWriterLock();
		#endregion

		#region Constructor

		internal MailGatewayDistributedManager()
		{
		}

		#endregion

		#region Cluster Awareness

		public override string[] ClusterObjectKeys
		{
			get { return null; }
		}
		
		public override void OnClusterObjectUpdateCallback( string clusterObjectKey )
		{
		}

		#endregion
		#region Initializer/Start/Stop

		/// <summary>
		/// One-time setup: makes sure the db\Distributed folder exists, registers for disposal on
		/// exit, hooks SETTINGSCHANGED and loads the stored settings version.
		/// </summary>
		public void Initialize()
		{
			// ensure DB exists on boot before usage
			DirectoryHelper.DirectoryEnsureExists(Path.Combine(Configuration.InstallationPath, @"db\Distributed"));

			SingletonDisposer.Current.Register(this);

			// The tag is published before it is subscribed, the same order Start uses for its own
			// tags.
			DistributedEventPool.Current.Publish("SETTINGSCHANGED");
			DistributedEventPool.Current.Subscribe("SETTINGSCHANGED", new EventHandler(SolutionSettingsChangedFired));

			// When nothing is stored, _settingsVersion keeps its initial 0.
			object settingsVersion = MailGatewayDataManager.Current.GetConfigurationValue(@"Configuration\DistributedManager", "SettingsVersion");
			if (settingsVersion != null)
			{
				_settingsVersion = Convert.ToInt32(settingsVersion);
			}
		}

		public void Start()
		{
		    try
		    {
		        // The writer lock stops Stop, SetSettings or a join reply from changing state
		        // halfway through startup.
		        using (ReaderWriterLockManager writeLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Writer))
		        {
		            // A disposed manager never starts, and a second Start while running does
		            // nothing.
		            if (IsDisposed == false &&
		                _isStarted == false)
		            {
		                // register event tags in the distributed system
		                DistributedEventPool.Current.Publish(EVENTTAG_DISTRIBUTED_MANAGER);
		                DistributedEventPool.Current.Publish(EVENTTAG_ADD_CLIENT);
		                DistributedEventPool.Current.Publish(EVENTTAG_EVICT_CLIENT);

		                DistributedEventPool.Current.Publish("GETALLSOLUTIONSETTINGS");

		                DistributedEventPool.Current.Publish(EVENTTAG_CHECKSOLUTIONVERSION);
		                DistributedEventPool.Current.Publish(EVENTTAG_CHECKPLUGINS);
		                DistributedEventPool.Current.Publish(EVENTTAG_CHECKSETTINGSVERSION);

		                // subscribe to our own events
		                DistributedEventPool.Current.Subscribe(EVENTTAG_DISTRIBUTED_MANAGER,
		                                                       new EventHandler(SetSettingsFired));
		                DistributedEventPool.Current.Subscribe(EVENTTAG_ADD_CLIENT,
		                                                       new EventHandler(AddClientFired));
		                DistributedEventPool.Current.Subscribe(EVENTTAG_EVICT_CLIENT,
		                                                       new EventHandler(EvictClientFired));

		                DistributedEventPool.Current.Subscribe(EVENTTAG_CHECKSOLUTIONVERSION,
		                                                       new EventHandler(CheckVersionFired));
		                DistributedEventPool.Current.Subscribe(EVENTTAG_CHECKPLUGINS,
		                                                       new EventHandler(CheckPluginsFired));
		                DistributedEventPool.Current.Subscribe(EVENTTAG_CHECKSETTINGSVERSION,
		                                                       new EventHandler(CheckSettingsVersion));

		                // GetSettings falls back to a built default when the file is missing or
		                // unusable, so the cast and the first server row are always present; that
		                // first row is treated as the transport server.
		                DistributedServerConfigurationEx ddsce =
		                    ((DistributedServerConfigurationSetting) GetSettings()).ServerConfiguration;
		                DistributedServerConfiguration.ServerRow transportServer =
		                    (DistributedServerConfiguration.ServerRow) ddsce.Server.Rows[0];
		                // clientID is converted to text in the filter so it can be compared with
		                // this instance's Guid string.
		                DistributedServerConfiguration.ClientRow[] informationClients =
		                    (DistributedServerConfiguration.ClientRow[])
		                        ddsce.Client.Select(String.Concat("Convert(clientID,'System.String')='",
		                                                          DistributedClientID.ToString(), "'"));

		                // determine server state
		                if (transportServer.serverID == DistributedClientID && transportServer.enabled == true)
		                {
		                    // This instance hosts the server only when the server row names its
		                    // own ID and that row is enabled.
		                    _isServer = TriState.True;

		                    // start server
		                    _server = new DistributedServer(ddsce, DistributedClientID);
		                    _server.Start();
		                }
		                else
		                {
		                    _isServer = TriState.False;
		                }


		                // determine client mode
		                if (transportServer.enabled == true && informationClients.Length != 0 &&
		                    informationClients[0].enabled == true)
		                {
		                    // start client
		                    _client = new DistributedClient(ddsce, DistributedClientID);
		                    // The client is started whenever the server row and this instance's
		                    // own client row are both enabled, so an instance hosting the server
		                    // also runs a client.
		                    _client.Start();

		                    // Hands the client to the event pool, which sends distributed commands
		                    // through it.
		                    DistributedEventPool.Current.DistributedClient = _client;
		                }


		                // log event
		                if (ActivityLog.Enabled == true)
		                {
		                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Successful,
		                                                 "DistributedManager started");
		                }

		                CheckVersion();
		                CheckPlugins();
		                CheckSettings();

		                // Set last, so if any step above throws, _isStarted stays false and a
		                // later Start runs the full sequence again.
		                _isStarted = true;
		            }
		        }
		    }
		    catch(Exception exc)
		    {
                // Start failures are logged and swallowed; callers get no exception and can only
                // see that IsServer or the client was not set.
                if(ExceptionLog.Enabled == true)
        	        ExceptionLog.Publish( exc, ExceptionLevelEnum.Error );

				if (ActivityLog.Enabled == true)
				{
					ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Open,
												 "DistributedManager could not start");
				}
		    }
		}

		/// <summary>
		/// Tears down in the reverse order of Start under the same writer lock; a manager that is
		/// not started is left untouched.
		/// </summary>
		public void Stop()
		{
			using (ReaderWriterLockManager writeLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Writer))
			{
				if (_isStarted == true)
				{
					if (DistributedEventPool.Current != null)
					{
						// The pool's client reference is cleared before the client itself is
						// disposed below.
						DistributedEventPool.Current.DistributedClient = null;

						// unsubscribe to our own events
						DistributedEventPool.Current.Unsubscribe(EVENTTAG_DISTRIBUTED_MANAGER,
																 new EventHandler(SetSettingsFired));
						DistributedEventPool.Current.Unsubscribe(EVENTTAG_ADD_CLIENT,
																 new EventHandler(AddClientFired));
						DistributedEventPool.Current.Unsubscribe(EVENTTAG_EVICT_CLIENT,
																 new EventHandler(EvictClientFired));
					}

					// The server is disposed before the client, and both fields are nulled so a
					// later Start builds new ones.
					if (_server != null)
					{
						_server.Dispose();
						_server = null;
					}

					if (_client != null)
					{
						_client.Dispose();
						_client = null;
					}

					// log event
					if (ActivityLog.Enabled == true)
					{
						ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Successful,
													 "DistributedManager stopped");
					}

					_isStarted = false;
				}
			}
		}

		/// <summary>
		/// Start reloads the file from disk, so a restart is how saved settings take effect.
		/// </summary>
		public void Restart()
		{
			Stop();
			Start();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Unknown before the first Start, then True or False from the server row.
		/// </summary>
		public TriState IsServer
		{
			get { return _isServer; }
		}

		/// <summary>
		/// Lazily loads this instance's grid ID from the "Instance" configuration value; when none
		/// is stored, it makes a new Guid and stores it so later runs reuse the same ID.
		/// </summary>
		public Guid DistributedClientID
		{
			get
			{
				if (_distributedClientID == Guid.Empty)
				{
					object clientID = MailGatewayDataManager.Current.GetConfigurationValue("Instance", "clientID");
					if (clientID != null)
					{
						// The stored value is unboxed directly, so it has to be held as a Guid.
						this._distributedClientID = (Guid)clientID;
					}
					else
					{
						this._distributedClientID = Guid.NewGuid();
						MailGatewayDataManager.Current.SetConfigurationValue("Instance", "clientID", _distributedClientID);
					}
				}
				return _distributedClientID;
			}
		}

		/// <summary>
		/// True when the configuration has at least one client row other than this instance's own,
		/// e.g. own row only gives false, own row plus one other gives true.
		/// </summary>
		private bool IsPartOfGrid
		{
			get
			{
				bool result = false;
				
				DistributedServerConfigurationSetting dsce = (GetSettings() as DistributedServerConfigurationSetting);
				if (dsce != null)
				{
					result = dsce.ServerConfiguration.Client.Select("Convert(clientID,'System.String')<>'" + DistributedClientID.ToString() + "'").Length > 0;
				}

				return result;
			}
		}
		#endregion

		#region Task Methods

		#region Version

		private void CheckVersion()
		{
			if (_client != null)
			{
				if (_isServer == TriState.False)
				{
				}
			}
		}
		#endregion

		#region Plugins

		private void CheckPlugins()
		{
			if (_client != null)
			{
				if (_isServer == TriState.False)
				{
				}
			}
		}
		#endregion

		#region Settings

		private void CheckSettings()
		{
			if (_client != null)
			{
				if (_isServer == TriState.False)
				{
				}
			}
		}
		#endregion
		#endregion

		#region Settings Methods

		/// <summary>
		/// Rebuilds the configuration from disk on each call, so callers get their own copy and
		/// edits stay in memory until passed to SetSettings.
		/// </summary>
		public ISettings GetSettings()
		{
		    using (ReaderWriterLockManager readLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Reader))
		    {
		        DistributedServerConfigurationEx result = null;
		        String dataStoreFile = Path.Combine(Configuration.ConfigurationPath, CONFIGURATION_FILENAME);

		        // An unreadable file is logged and handled the same way as a missing one.
		        if(FileHelper.FileExists( dataStoreFile))
        	    {
                    try
                    {
                        result = new DistributedServerConfigurationEx();
                        result.ReadXml( dataStoreFile );
                    }
                    catch( Exception exc )
                    {
                        if( ExceptionLog.Enabled == true )
                        {
                            ExceptionLog.Publish( exc, ExceptionLevelEnum.Error );
                        }
                        result = null;
                    }
        	    }
        	
        	    if( result != null )
                {
                    // A file that has no row for this instance's ID is deleted and replaced by the
                    // default below.
                    if( result.Client.Select( "Convert(clientID,'System.String')='" + DistributedClientID.ToString() + "'" ).Length == 0 )
                    {
                        FileHelper.FileDelete( dataStoreFile );
                        result = null;
                    }
                }
        	
                if( result == null )
                {
                    // Default grid of one: a server row keyed by this instance's ID with the
                    // engine address, messaging port and binary transport handler, plus an enabled
                    // client row for this instance.
                    result = new DistributedServerConfigurationEx();
                    result.Server.AddServerRow( DistributedClientID, MailGatewayEngine.Current.EngineAddress, WhitelabelConfiguration.DistributedMessagingPort, typeof( BinaryCommandTransportHandler ).ToString(), false,  true, MailGatewayEngine.Current.EngineMachineName );
                    result.Client.AddClientRow( DistributedClientID, true, MailGatewayEngine.Current.EngineMachineName );
                }

		        return new DistributedServerConfigurationSetting {ServerConfiguration = result};
		    }
		}

		/// <summary>
		/// Public entry point; anything that is not a DistributedServerConfigurationSetting becomes
		/// null and is ignored.
		/// </summary>
		public void SetSettings(ISettings settings)
		{
			SetSettings(settings as DistributedServerConfigurationSetting, SetSettingsTypeEnum.ApplyAndDistribute);
		}

		/// <summary>
		/// The mode picks local apply, broadcast, or both; a null setting or configuration does
		/// nothing.
		/// </summary>
		private void SetSettings(DistributedServerConfigurationSetting settings, SetSettingsTypeEnum distribute)
		{
            if( settings != null && settings.ServerConfiguration != null )
            {
            	// what to do
            	if (distribute == SetSettingsTypeEnum.ApplyOnly || distribute == SetSettingsTypeEnum.ApplyAndDistribute)
				{
				    using (ReaderWriterLockManager writeLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Writer))
				    {
				        String dataStoreFile = Path.Combine(Configuration.ConfigurationPath, CONFIGURATION_FILENAME);

				        // persist
				        FileHelper.FileDelete(dataStoreFile);
				        // The old file is deleted first and the whole configuration is written
				        // without schema.
				        settings.ServerConfiguration.WriteXml(dataStoreFile, XmlWriteMode.IgnoreSchema);

				        SolutionEventPool.Current.FireEvent("SETTINGSCHANGED");

				        // restart to apply settings
				        if (_isStarted == true)
				        {
				            // Restart rereads the file just written, so the running server and
				            // client pick up the new settings.
				            Restart();
				        }
				    }
            	}
            	
            	// distribute settings
            	if( distribute == SetSettingsTypeEnum.ApplyAndDistribute || distribute == SetSettingsTypeEnum.DistributeOnly )
            	{
            		// Goes to the server and all clients; receivers handle it in SetSettingsFired
            		// with ApplyOnly, so they do not broadcast it again.
            		DistributedEventPool.Current.DistributeCommand( new DistributedEventCommand( EVENTTAG_DISTRIBUTED_MANAGER, settings, CommandTypeEnum.ServerAndClients) );
            	}
            }
		}

		/// <summary>
		/// Receiver side of a settings broadcast: applies locally only, and a payload that is not a
		/// settings object turns into null and is ignored.
		/// </summary>
		private void SetSettingsFired(object sender, EventArgs e)
		{
			SetSettings(((ObjectEventArgs)e as GenericEventArgs<object>).Result as DistributedServerConfigurationSetting, SetSettingsTypeEnum.ApplyOnly);
		}

		#endregion

		#region Worker Methods

		/// <summary>
		/// Joins an existing grid through the server at the given address and port; it returns
		/// false if this instance is already in a grid or if any step fails.
		/// </summary>
		public bool AddCurrentInstanceAsClient( string serverAddress, int serverPort )
		{
			bool result = false;
			if( IsPartOfGrid == false )
			{
				// setup event
				object lockObject = new object();
				// The lock object is registered before the request goes out so the reply handler
				// can find it by ID.
				int lockID = Interlocked.Increment(ref _lockID);
				_lockMap.Add(lockID, lockObject);

                // we dont initialize the client in general, so get if from the distribued system
                DistributedServerConfigurationSetting settings = (GetSettings() as DistributedServerConfigurationSetting);

				// GetSettings guarantees a row for this instance's ID, so index 0 exists.
				DistributedServerConfiguration.ClientRow self = ((DistributedServerConfiguration)(GetSettings() as DistributedServerConfigurationSetting).ServerConfiguration).Client.Select("Convert(clientID,'System.String')='" + DistributedClientID.ToString() + "'")[0] as DistributedServerConfiguration.ClientRow;
				// Element order (ID, enabled, name, lock ID) is what AddClientFired checks with
				// Length == 4 and reads by index.
				object[] selfDetails = new object[] { self.clientID, self.enabled, self.name, lockID};

				// join distributed system
				DistributedServerConfigurationEx dsce = new DistributedServerConfigurationEx();
				// One-off server row with a random ID that points at the target server, used only
				// by the temporary client below.
				dsce.Server.AddServerRow(Guid.NewGuid(), serverAddress, serverPort, typeof(BinaryCommandTransportHandler).ToString(), false, true, "Temporary server connection");

				DistributedClient client = null;
				try
				{
					// The monitor is entered before the command is sent, so the reply handler's
					// Monitor.Enter blocks until Wait releases it and the pulse cannot arrive too
					// early.
					Monitor.Enter(lockObject);

					client = new DistributedClient(dsce, Guid.NewGuid());
					client.Start();

					if (client.SendCommand(new DistributedEventCommand(EVENTTAG_ADD_CLIENT, selfDetails, CommandTypeEnum.ServerOnly | CommandTypeEnum.ResultExpected)) == true)
					{
						// Waits up to two minutes; false means no pulse came and the join fails.
						if (Monitor.Wait(lockObject, new TimeSpan(0, 2, 0)) == true)
						{
							// need to get feedback object here
							settings = _lockMap[lockID] as DistributedServerConfigurationSetting;
							if (settings != null)
							{
								// The new settings are written while stopped, the manager is
								// restarted on them, then SetSettings(settings) writes them again,
								// restarts once more and broadcasts them to the grid.
								bool restart = _isStarted;
								if (restart == true)
									Stop();

								// persist new settings
								SetSettings(settings, SetSettingsTypeEnum.ApplyOnly);

								if (restart == true)
									Start();

								// distribute across solution
								SetSettings(settings);

								// everything worked OK
								result = true;
							}
							else
							{
								// Each throw below is caught by the handler underneath, which logs
								// it and returns false.
								throw (new Exception("ExchangeDistributedManager :: AddCurrentInstanceAsClient :: No DistributedServerConfigurationSetting returned"));
							}
						}
						else
						{
							throw (new Exception("ExchangeDistributedManager :: AddCurrentInstanceAsClient :: Server did not respond in a timely fashion"));
						}
					}
					else
					{
						throw (new Exception("ExchangeDistributedManager :: AddCurrentInstanceAsClient :: Could not send AddCurrentInstanceAsClient request"));
					}
				}
				catch (Exception exc)
				{
					if (ExceptionLog.Enabled == true)
					{
						ExceptionLog.Publish(exc, ExceptionLevelEnum.Error);
					}

					result = false;
				}
				finally
				{
					// The temporary client is cleared and disposed whether the join worked or not.
					if (client != null)
					{
                        // client reset just incase to cleanup extra ensure cleanup of transport
                        client.ClearQueuedCommands();

                        client.Dispose();
						client = null;
					}

					// Releases the monitor held since Enter (Wait takes it back before returning)
					// and drops the map entry, so a late reply finds no ID.
					if (lockObject != null)
					{
						Monitor.Exit(lockObject);
						_lockMap.Remove(lockID);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Asks the grid server to remove a client and waits for its acknowledgement; an instance
		/// not in a grid returns true because there is nothing to evict.
		/// </summary>
		public bool EvictInstanceFromGrid( Guid clientID )
		{
			bool result = false;
			
			// only eject if we are an instance in a grid
			if( IsPartOfGrid == true )
			{
				// setup event
				object lockObject = new object();
				int lockID = Interlocked.Increment(ref _lockID);
				_lockMap.Add(lockID, lockObject);
				
				try
				{
					Monitor.Enter( lockObject );
					
					// Sent through the pool's running client; the payload {clientID, lockID}
					// matches the Length == 2 check in EvictClientFired.
					if( DistributedEventPool.Current.DistributeCommand( EVENTTAG_EVICT_CLIENT, new object[] { clientID, lockID }, CommandTypeEnum.ServerOnly | CommandTypeEnum.ResultExpected ) == true )
					{
						// True only when the reply handler pulsed within two minutes; the updated
						// configuration is not read back here.
						if (Monitor.Wait(lockObject, new TimeSpan(0, 2, 0)) == true)
						{
							result = true;
						}
						else
						{
							throw( new Exception( "ExchangeDistributedManager :: EvictInstanceFromGrid :: Server did not respond in a timely fashion" ) );
						}
					}
					else
					{
						throw( new Exception( "ExchangeDistributedManager :: EvictInstanceFromGrid :: Could not send EvictInstanceFromGrid request" ) );
					}
				}
				catch( Exception exc )
				{
					if( ExceptionLog.Enabled == true )
					{
						ExceptionLog.Publish( exc, ExceptionLevelEnum.Error );
					}
					
					result = false;
				}
				finally
				{
					if (lockObject != null)
					{
						Monitor.Exit(lockObject);
						_lockMap.Remove(lockID);
					}
				}
			}
			else
			{
				result = true;
			}
			
			return result;
		}

		#endregion

		#region Distributed Command Methods

		/// <summary>
		/// Handles both sides of a join: with FeedbackObjectEventArgs it serves the request and
		/// fills FeedbackResult, and with ObjectEventArgs it takes the reply and wakes the waiting
		/// caller.
		/// </summary>
		private void AddClientFired(object sender, EventArgs e)
		{
			if (e is FeedbackObjectEventArgs)
			{
				FeedbackObjectEventArgs foea = e as FeedbackObjectEventArgs;
				if (foea != null && foea.Result != null)
				{
					object[] eventData = foea.Result as object[];
					if (eventData != null && eventData.Length == 4)
					{

						DistributedServerConfigurationSetting dsce = null;
						using (ReaderWriterLockManager writeLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Writer))
						{
							dsce = GetSettings() as DistributedServerConfigurationSetting;
							// A client that is already listed is not added twice, so a repeated
							// join returns the configuration unchanged.
							if (dsce.ServerConfiguration.Client.Select("Convert(clientID,'System.String')='" + eventData[0].ToString() + "'").Length == 0)
							{
								dsce.ServerConfiguration.Client.AddClientRow((Guid)eventData[0], (bool)eventData[1], eventData[2] as string);
							}
						}

						// return information			
						foea.FeedbackResult = new object[] { dsce, eventData[3] };
						return;
					}
				}
			}
			else if (e is ObjectEventArgs)
			{
				object[] eventData = ((ObjectEventArgs)e as GenericEventArgs<object>).Result as object[];

				object myLock = null;
				try
				{
					// The lock ID is element 1 of the reply; the map value becomes the settings
					// before the pulse so the waiting caller reads them.
					int lockID = Convert.ToInt32(eventData[1]);
					myLock = _lockMap[lockID];
					_lockMap[lockID] = eventData[0];

					Monitor.Enter(myLock);
					Monitor.Pulse(myLock);
				}
				catch (Exception exc)
				{
					if (ExceptionLog.Enabled == true)
					{
						ExceptionLog.Publish(exc);
					}
				}
				finally
				{
					if (myLock != null)
					{
						Monitor.Exit(myLock);
					}

				}
			}
		}

		/// <summary>
		/// Handles both sides of an eviction: the serving side deletes the client's rows and
		/// schedules a save, and the requesting side pulses the waiting caller.
		/// </summary>
		private void EvictClientFired(object sender, EventArgs e)
		{
			if( e is FeedbackObjectEventArgs )
			{
				FeedbackObjectEventArgs foea = e as FeedbackObjectEventArgs;

			    if( foea != null && foea.Result != null )
			    {
			        object[] feedbackData = foea.Result as object[];
			        if( feedbackData != null && feedbackData.Length == 2 )
			        {
			            DistributedServerConfigurationSetting dsce = (GetSettings() as DistributedServerConfigurationSetting);
			            foreach( DistributedServerConfiguration.ClientRow cr in
			                dsce.ServerConfiguration.Client.Select("Convert(clientID,'System.String')='" + ((Guid) feedbackData[0]).ToString() + "'"))
			            {
			            	cr.Delete();
			            }
			            // AcceptChanges commits the deletions so the rows are really gone from the
			            // in-memory table.
			            dsce.ServerConfiguration.Client.AcceptChanges();

			            // return information
			            foea.FeedbackResult = feedbackData[1];
			            
			            // persist
			            TaskTimer.Current.AddTaskItem< DistributedServerConfigurationSetting >( new TaskItem<DistributedServerConfigurationSetting>( DateTime.UtcNow.AddSeconds(10), SetSettings, dsce ) );
			            
			            return;
			        }
			    }
			}
			else if (e is ObjectEventArgs)
			{
				object eventData = ((ObjectEventArgs)e as GenericEventArgs<object>).Result;

				object myLock = null;
				try
				{
					// For eviction the returned value itself is the lockID, so it is read directly
					// rather than from the second element used by the join reply.
					int lockID = Convert.ToInt32(eventData);
					// Unlike a join, the map value is not replaced, because the evicting caller
					// only needs the pulse.
					myLock = _lockMap[lockID];

					Monitor.Enter(myLock);
					Monitor.Pulse(myLock);
				}
				catch (Exception exc)
				{
					if (ExceptionLog.Enabled == true)
					{
						ExceptionLog.Publish(exc);
					}
				}
				finally
				{
					if (myLock != null)
					{
						Monitor.Exit(myLock);
					}
				}
			}
		}

		#endregion

		#region Distributed Event Methods

		private void ClientConnectedFired(object sender, EventArgs e)
		{
			ObjectEventArgs oea = e as ObjectEventArgs;
			if (oea != null)
			{
				Guid clientID = (Guid)oea.Result;
			}
		}

		private void ClientDisconnectedFired(object sender, EventArgs e)
		{
			ObjectEventArgs oea = e as ObjectEventArgs;
			if (oea != null)
			{
				Guid clientID = (Guid)oea.Result;
			}
		}

		/// <summary>
		/// Raises the settings version and stores the new value, e.g. 4 becomes 5, under the writer
		/// lock.
		/// </summary>
		private void SolutionSettingsChangedFired(object sender, EventArgs e)
		{
		    using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Writer))
		    {
		        MailGatewayDataManager.Current.SetConfigurationValue(@"Configuration\DistributedManager",
		                                                             "SettingsVersion", ++_settingsVersion);
		    }
		}
		#endregion

		#region Distribted Event Methods

		private void CheckVersionFired(object sender, EventArgs e)
		{
		}

		private void CheckPluginsFired(object sender, EventArgs e)
		{
		}

		private void CheckSettingsVersion(object sender, EventArgs e)
		{
		}

		#endregion

		#region Disposal

		#region Functions

		/// <summary>
		/// Stops the manager under the writer lock unless it has already been disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
		    using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Writer))
		    {
		        if (IsDisposed == false)
				{
					Stop();
				}
		    }
		}

		#endregion
		#endregion
	}
}
