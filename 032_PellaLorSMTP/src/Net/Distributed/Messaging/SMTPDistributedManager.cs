/*
 * Coordinates this instance's part in a distributed grid. It reads the grid layout from an XML
 * file, or builds a one-node default, and from it decides whether to run a DistributedServer, a
 * DistributedClient, or both. Grid changes travel as events through DistributedEventPool, and each
 * handler serves two sides: the peer that answers a request, and the requester that gets the
 * reply. A requester waits on a private lock object stored in _lockMap under a numeric ID. That ID
 * goes out with the command and comes back in the reply, so the reply handler can find the waiting
 * thread and wake it. Start must run before the event handlers are wired, and Stop releases the
 * server and client it created.
 */
using System;
using PellaLor.Common.Net.Distributed.Messaging.Transport;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Resources;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;
using PellaLor.Common.Threading;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Plugin.v1;
using PellaLor.SMTP.Data;
using Interlocked=System.Threading.Interlocked;
using Monitor=System.Threading.Monitor;

namespace PellaLor.SMTP.Net.Distributed.Messaging
{
    internal sealed partial class SMTPDistributedManager : IConfigurable, ISingleton, IPluginConfigurable, IDisposable, IDistributedObject
    {
        #region Private consts

        /// <summary>
        /// Combined with Configuration.ConfigurationPath by both GetSettings and SetSettings, so
        /// the read path and the write path always match.
        /// </summary>
        private const string CONFIGURATION_FILENAME="DistributedConfiguration.xml";
        /// <summary>
        /// Every tag below starts with this prefix, so this manager's events stay apart from others
        /// in the shared event pool.
        /// </summary>
        private const string EVENTTAG_PREFIX="DISTRIBUTEDMANAGER_";
        private const string EVENTTAG_DISTRIBUTED_MANAGER=EVENTTAG_PREFIX+"SETSETTINGS";
        private const string EVENTTAG_ADD_CLIENT=EVENTTAG_PREFIX+"ADDCLIENT";
        private const string EVENTTAG_EVICT_CLIENT=EVENTTAG_PREFIX+"EVICTCLIENT";
        private const string EVENTTAG_CHECKSOLUTIONVERSION=EVENTTAG_PREFIX+"CHECKSOLUTIONVERSION";
        private const string EVENTTAG_CHECKPLUGINS=EVENTTAG_PREFIX+"CHECKPLUGINS";
        private const string EVENTTAG_CHECKSETTINGSVERSION=EVENTTAG_PREFIX+"CHECKSETTINGSVERSION";
        #endregion
        #region Private fields

        /// <summary>
        /// Synchronizes access to variables to help preserve thread-safty
        /// </summary>
        private readonly IReaderWriterLock SyncObject=new ReaderWriterLock();

        /// <summary>
        /// Set once by Dispose. After that, Start does nothing, while Stop can still run.
        /// </summary>
        private bool _disposed=false;
        /// <summary>
        /// Guid.Empty means the ID is not loaded yet. The DistributedClientID getter fills it on
        /// first use.
        /// </summary>
        private Guid _distributedClientID=Guid.Empty;        
        private DistributedClient _client=null;
        private DistributedServer _server=null;
        /// <summary>
        /// Stays Unknown until Start runs. Stop does not reset it, so it keeps its last value after
        /// a stop.
        /// </summary>
        private TriState _isServer=TriState.Unknown;
        private bool _isStarted=false;
        private int _settingsVersion=0;
        /// <summary>
        /// Maps a request ID to the object its requesting thread waits on. A reply handler may swap
        /// that entry for the reply payload before it wakes the waiter.
        /// </summary>
        private readonly Dictionary<int,object> _lockMap=new Dictionary<int,object>();
        /// <summary>
        /// Raised with Interlocked.Increment to make request IDs, starting from 1. The value is
        /// only ever used as a key in _lockMap.
        /// </summary>
        private int _lockID=0;        
        #endregion
        #region Instance stuff

        /// <summary>
        /// Holds the current instance of SMTPDistributedManager so external objects can access it
        /// </summary>
        private static SMTPDistributedManager _instance;

        /// <summary>
        /// Creates the single instance as soon as the type is first used. It lasts until Dispose
        /// sets _instance to null.
        /// </summary>
        static SMTPDistributedManager()
        {
            _instance=new SMTPDistributedManager();
        }

        /// <summary>
        /// Access the current SMTPDistributedManager instance
        /// </summary>
        public static SMTPDistributedManager Current
        {
            // Returns null once Dispose has run, because Dispose clears _instance.
            get { return _instance; }
        }

        /// <summary>
        /// Returns the DisposeStrategy as Manual(SingletonDisposeStrategyEnum.Manual) (for ISingleton interface)
        /// </summary>
        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            // Manual means the owner must call Dispose to stop the grid services.
            get {return SingletonDisposeStrategyEnum.Manual;}
        }

        #endregion
        #region Constructor/Destructor

        /// <summary>
        /// Finalizer for the SMTPDistributedManager class
        /// </summary>
        ~SMTPDistributedManager()
        {
            // Runs the same path as Dispose(true), because Dispose(bool) ignores its argument.
            this.Dispose(false);
        }

        #endregion
        #region Public methods

        /// <summary>
        /// Starts the DistributedManager
        /// </summary>
        public void Start()
        {            
            // A failure anywhere in startup is logged and not rethrown. _isStarted then stays
            // false, so a later Start tries again from the top.
            try
            {
                // Holds the write lock for the whole startup, so no other call can watch _server,
                // _client or _isServer while they change.
                using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
                {
                    if (!_disposed)
                    {
                        if (!_isStarted)
                        {
                            // Each tag is published before it is subscribed to.
                            // EVENTTAG_GET_ALL_SOLUTION_SETTINGS is published here but gets no
                            // handler in this class.
                            DistributedEventPool.Current.Publish(EVENTTAG_DISTRIBUTED_MANAGER);
                            DistributedEventPool.Current.Publish(EVENTTAG_ADD_CLIENT);
                            DistributedEventPool.Current.Publish(EVENTTAG_EVICT_CLIENT);                            
                            DistributedEventPool.Current.Publish(EventTagConstants.EVENTTAG_GET_ALL_SOLUTION_SETTINGS);
                            DistributedEventPool.Current.Publish(EVENTTAG_CHECKSOLUTIONVERSION);
                            DistributedEventPool.Current.Publish(EVENTTAG_CHECKPLUGINS);
                            DistributedEventPool.Current.Publish(EVENTTAG_CHECKSETTINGSVERSION);

                            DistributedEventPool.Current.Subscribe(EVENTTAG_DISTRIBUTED_MANAGER, new EventHandler(SetSettingsFired));
                            DistributedEventPool.Current.Subscribe(EVENTTAG_ADD_CLIENT, new EventHandler(AddClientFired));
                            DistributedEventPool.Current.Subscribe(EVENTTAG_EVICT_CLIENT, new EventHandler(EvictClientFired));
                            DistributedEventPool.Current.Subscribe(EVENTTAG_CHECKSOLUTIONVERSION, new EventHandler(CheckVersionFired));
                            DistributedEventPool.Current.Subscribe(EVENTTAG_CHECKPLUGINS, new EventHandler(CheckPluginsFired));
                            DistributedEventPool.Current.Subscribe(EVENTTAG_CHECKSETTINGSVERSION, new EventHandler(CheckSettingsVersion));

                            // GetSettings always returns a configuration, falling back to a
                            // one-node default. That gives the server table at least one row, so
                            // Rows[0] below can be read.
                            DistributedServerConfigurationEx configuration=((DistributedServerConfigurationSetting)GetSettings()).ServerConfiguration;

                            // Only the first server row counts. The layout treats the grid as
                            // having one server.
                            DistributedServerConfiguration.ServerRow serverRow=(DistributedServerConfiguration.ServerRow)configuration.Server.Rows[0];
                            // The DataTable filter turns the Guid column into a string so it can
                            // be compared with this instance's ID as text.
                            DistributedServerConfiguration.ClientRow[] clientRows=(DistributedServerConfiguration.ClientRow[])configuration.Client.Select("Convert(clientID,'System.String')='"+this.DistributedClientID.ToString()+"'");

                            // This instance becomes the server only when the server row carries
                            // its own ID and that row is enabled. In every other case IsServer
                            // reads No.
                            if (serverRow.serverID==this.DistributedClientID && serverRow.enabled)
                            {
                                _isServer=TriState.Yes;
                                _server=new DistributedServer(configuration,this.DistributedClientID);
                                _server.Start();
                            }
                            else
                            {
                                _isServer=TriState.No;
                            }

                            // A client starts only if the server row is enabled and this instance
                            // has its own client row that is also enabled. A server instance with
                            // such a row also runs a client that connects to itself.
                            if (serverRow.enabled && clientRows.Length>0 && clientRows[0].enabled)
                            {
                                _client=new DistributedClient(configuration,this.DistributedClientID);
                                _client.Start();
                                // Commands that the event pool distributes from now on go through
                                // this client.
                                DistributedEventPool.Current.DistributedClient=_client;
                            }

                            if (ActivityLog.Enabled)
                            {
                                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup,ActivityStatusEnum.Informational,"DistributedManager started");
                            }

                            // These checks run while the write lock is still held, and before
                            // _isStarted is set.
                            this.CheckVersion();
                            this.CheckPlugins();
                            this.CheckSettings();

                            _isStarted=true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex,ExceptionLevelEnum.Error);
                }
                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup,ActivityStatusEnum.Error,"DistributedManager could not start");
                }
            }
        }

        /// <summary>
        /// Stops the DistributedManager
        /// </summary>
        public void Stop()
        {
            // Takes the same write lock as Start, so a stop cannot overlap a start that is still
            // running.
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
            {
                if (_isStarted)
                {
                    // The pool may already be gone during shutdown, so it is checked before the
                    // client link is cleared and the handlers removed.
                    if(DistributedEventPool.Current!=null)
                    {
                        // Detaches the client from the pool before disposing it, so the pool
                        // cannot send commands through a disposed client.
                        DistributedEventPool.Current.DistributedClient=null;
                        // Removes the handlers for the settings, add-client and evict-client tags.
                        DistributedEventPool.Current.Unsubscribe(EVENTTAG_DISTRIBUTED_MANAGER, new EventHandler(this.SetSettingsFired));
                        DistributedEventPool.Current.Unsubscribe(EVENTTAG_ADD_CLIENT, new EventHandler(this.AddClientFired));
                        DistributedEventPool.Current.Unsubscribe(EVENTTAG_EVICT_CLIENT,new EventHandler(EvictClientFired));                        
                    }
                    
                    if (_server!=null)
                    {
                        // The server is disposed before the client, and both fields are cleared,
                        // so a later Start builds new ones.
                        _server.Dispose();
                        _server=null;
                    }
                    if (_client!=null)
                    {
                        _client.Dispose();
                        _client=null;
                    }

                    if (ActivityLog.Enabled)
                    {
                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown,ActivityStatusEnum.Informational,"DistributedManager stopped");
                    }

                    _isStarted=false;
                }
            }
        }

        /// <summary>
        /// Stop and Start each take the write lock on their own. SetSettings calls this after it
        /// writes a new configuration so the server and client are rebuilt from it.
        /// </summary>
        public void Restart()
        {
            this.Stop();
            this.Start();
        }

        /// <summary>
        /// Indicates wether this instance is the server of a grid.
        /// TriState.Unknown if ditributedMessaging is disabled/not started
        /// TriState.Yes if this instance is the server of a grid
        /// TriState.No if other servers are Present or this instance is not part of a grid at all
        /// </summary>
        public TriState IsServer
        {
            get
            {
                return _isServer;
            }
        }

        /// <summary>
        /// The ID is lazy and kept in SMTPDataManager under "Instance"/"clientID". On first run no
        /// value exists, so a new Guid is made and saved. Later runs read that same Guid back,
        /// which keeps the instance's identity across restarts.
        /// </summary>
        public Guid DistributedClientID
        {
            get
            {
                if (_distributedClientID==Guid.Empty)
                {
                    object newGuid=SMTPDataManager.Current.GetConfigurationValue("Instance","clientID");

                    if (newGuid!=null)
                    {
                        _distributedClientID=(Guid)newGuid;
                    }
                    else
                    {
                        _distributedClientID=Guid.NewGuid();
                        SMTPDataManager.Current.SetConfigurationValue("Instance","clientID",_distributedClientID);
                    }
                }
                
                return _distributedClientID;
            }
        }

        /// <summary>
        /// True when the configuration lists a client whose ID differs from this instance. For
        /// example, the default layout holds only this instance and gives false, while a file
        /// listing this instance and one peer gives true.
        /// </summary>
        private bool IsPartOfGrid
        {
            get
            {
                bool isPartOfGrid=false;
                DistributedServerConfigurationSetting settings=GetSettings() as DistributedServerConfigurationSetting;
                if (settings!=null)
                {
                    DistributedServerConfiguration configuration=settings.ServerConfiguration;
                    isPartOfGrid=(configuration.Client.Select("Convert(clientID,'System.String')<>'"+this.DistributedClientID.ToString()+"'").Length>0);
                }
                return isPartOfGrid;
            }
        }
        /// <summary>
        /// Called from Start after the server and client are running. It runs while the write lock
        /// is held.
        /// </summary>
        private void CheckVersion()
        {
        }

        private void CheckPlugins()
        {
        }

        private void CheckSettings()
        {
        }

        /// <summary>
        /// Reads the configuration file under a read lock and returns a new object each time.
        /// Changing the result does not change the stored settings until it is passed to
        /// SetSettings.
        /// </summary>
        public ISettings GetSettings()
        {
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Read))
            {                
                DistributedServerConfigurationEx configuration=null;                
                string filePath=Path.Combine(Configuration.ConfigurationPath, CONFIGURATION_FILENAME);
                // A file that is missing or unreadable leaves configuration null, which leads to
                // the default layout below. A read error is logged and does not stop the method.
                if (FileHelper.FileExists(filePath))
                {
                    try
                    {
                        configuration=new DistributedServerConfigurationEx();
                        configuration.ReadXml(filePath);                        
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
                        }
                        configuration=null;
                    }
                }

                if(configuration!=null)
                {
                    // A file that does not list this instance's own client ID belongs to some
                    // other identity. It is deleted so the default layout replaces it.
                    if(configuration.Client.Select("Convert(clientID,'System.String')='"+this.DistributedClientID.ToString()+"'").Length==0)
                    {                        
                        FileHelper.FileDelete(filePath);
                        configuration=null;
                    }
                }

                if (configuration==null)
                {
                    configuration=new DistributedServerConfigurationEx();
                    // The default has a single server row that uses this instance's ID, the
                    // engine's address and machine name, and 5002 in the slot that
                    // AddCurrentInstanceAsClient fills with the server port.
                    configuration.Server.AddServerRow(this.DistributedClientID, Engine.Current.EngineAddress, 5002, typeof(DistributedServerConfigurationEx).ToString(), false, true, Engine.Current.EngineMachineName);
                    // Adds this instance as the only client, with its enabled flag set to true, so
                    // the check at the top of GetSettings passes the next time the file is read.
                    configuration.Client.AddClientRow(this.DistributedClientID, true, Engine.Current.EngineMachineName);
                }
                
                return new DistributedServerConfigurationSetting()
                {
                    ServerConfiguration=configuration
                };
            }
        }

        /// <summary>
        /// The public entry point always applies the settings to this instance and also distributes
        /// them to the grid.
        /// </summary>
        public void SetSettings(ISettings settings)
        {
            SetSettings(settings as DistributedServerConfigurationSetting,SetSettingsTypeEnum.SetOnBoth);
        }

        /// <summary>
        /// The mode decides which parts run. SetOnInstance writes the file locally.
        /// SetOnDistributedClients sends a command to the server and the clients. SetOnBoth does
        /// both, local write first. Null settings, or settings without a ServerConfiguration, are
        /// ignored.
        /// </summary>
        private void SetSettings(DistributedServerConfigurationSetting settings,SetSettingsTypeEnum distribute)
        {
            if(settings!=null && settings.ServerConfiguration!=null)
            {
                if(distribute==SetSettingsTypeEnum.SetOnBoth || distribute==SetSettingsTypeEnum.SetOnInstance)
                {                
                    string fileName;
                    using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
                    {                                        
                        fileName= Path.Combine(Configuration.ConfigurationPath,CONFIGURATION_FILENAME);
                        // The old file is deleted before the new XML is written, and the XML is
                        // written without its schema.
                        FileHelper.FileDelete(fileName);
                        settings.ServerConfiguration.WriteXml(fileName,System.Data.XmlWriteMode.IgnoreSchema);
                        // Tells listeners in the solution that the configuration changed. It fires
                        // while the write lock is still held.
                        SolutionEventPool.Current.FireEvent("SETTINGSCHANGED");

                        if(_isStarted)
                        {
                            Restart();
                        }
                    }
                }

                if(distribute==SetSettingsTypeEnum.SetOnBoth || distribute==SetSettingsTypeEnum.SetOnDistributedClients)
                {
                    // The peers receive this on EVENTTAG_DISTRIBUTED_MANAGER, and SetSettingsFired
                    // applies it with SetOnInstance only, so the settings are not sent back out
                    // again.
                    DistributedEventPool.Current.DistributeCommand(new DistributedEventCommand(EVENTTAG_DISTRIBUTED_MANAGER,settings,CommandTypeEnum.adServerAndClients));
                }
            }
        }

        /// <summary>
        /// Handles settings that arrive from another node. It stores them locally and does not
        /// distribute them again.
        /// </summary>
        private void SetSettingsFired(object sender, EventArgs e)
        {
            this.SetSettings((e as ObjectEventArgs).Result as DistributedServerConfigurationSetting,SetSettingsTypeEnum.SetOnInstance);
        }        

        /// <summary>
        /// Asks a server at the given address to add this instance as a client, then adopts the
        /// configuration the server returns. It only runs when this instance is not already part of
        /// a grid; otherwise it returns false at once. Any failure, including a two-minute timeout,
        /// is logged and gives false.
        /// </summary>
        public bool AddCurrentInstanceAsClient(string serverAddress, int serverPort)
        {
            bool added=false;

            if(!IsPartOfGrid)
            {            
                // Each request gets its own wait object and ID, so replies to requests that run at
                // the same time wake the right thread.
                object myLockObject=new Object();
                int lockID=Interlocked.Increment(ref _lockID);
                _lockMap.Add(lockID,myLockObject);
                
                DistributedServerConfigurationSetting localSetting=GetSettings() as DistributedServerConfigurationSetting;                
                DistributedServerConfigurationEx.ClientRow clientRow=((DistributedServerConfigurationSetting)GetSettings()).ServerConfiguration.Client.Select("Convert(clientID,'System.String')='"+this.DistributedClientID.ToString()+"'")[0] as DistributedServerConfigurationEx.ClientRow;
                // The four elements are the client ID, the enabled flag, the name and the lock ID.
                // AddClientFired on the server only accepts an array of exactly this length.
                object[] requestObject=new object[]{clientRow.clientID,clientRow.enabled,clientRow.name,lockID};

                DistributedServerConfigurationEx connectSettings=new DistributedServerConfigurationEx();                
                // A throwaway server row points at the target. The temporary client gets a random
                // ID so it does not clash with this instance's own identity.
                connectSettings.Server.AddServerRow(Guid.NewGuid(),serverAddress,serverPort,typeof(DistributedServerConfigurationEx).ToString(),false,true,"Temporary server connection");

                DistributedClient client=null;
                try
                {
                    // The lock is taken before the command is sent. The reply handler cannot pulse
                    // until Monitor.Wait releases it, so a fast reply cannot be missed.
                    Monitor.Enter(myLockObject);
                    client=new DistributedClient(connectSettings,Guid.NewGuid());
                    client.Start();
                    if(client.SendCommand(new DistributedEventCommand(EVENTTAG_ADD_CLIENT,requestObject,CommandTypeEnum.adServerOnly|CommandTypeEnum.adResultExpected)))
                    {
                        // Wait gives up the lock for up to two minutes. When it returns true,
                        // AddClientFired has already swapped the map entry for the server's
                        // configuration.
                        if(Monitor.Wait(myLockObject,new TimeSpan(0,2,0)))
                        {
                            // If the reply carried no configuration setting, the cast gives null
                            // and leads to the exception below.
                            localSetting=_lockMap[lockID] as DistributedServerConfigurationSetting;
                            if(localSetting!=null)
                            {
                                bool started=_isStarted;
                                if(started)
                                {
                                    // The manager is stopped before the new file is written and
                                    // started after, so SetSettings does not restart it in
                                    // between. The later SetSettings with no mode then writes
                                    // again and spreads the configuration to the whole grid.
                                    this.Stop();
                                }
                                this.SetSettings(localSetting,SetSettingsTypeEnum.SetOnInstance);
                                if(started)
                                {
                                    this.Start();
                                }
                                this.SetSettings(localSetting);
                                added=true;
                            }
                            else
                            {
                                throw new Exception("SMTPDistributedManager :: AddCurrentInstanceAsClient :: No DistributedServerConfigurationSetting returned");
                            }
                        }
                        else
                        {
                            throw new Exception("SMTPDistributedManager :: AddCurrentInstanceAsClient :: Server did not respond in a timely fashion");
                        }
                    }
                    else
                    {
                        throw new Exception("SMTPDistributedManager :: AddCurrentInstanceAsClient :: Could not send AddCurrentInstanceAsClient request");
                    }
                }
                catch(Exception ex)
                {
                    if(ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex,ExceptionLevelEnum.Error);
                    }
                    added=false;
                }
                finally
                {
                    if(client!=null)
                    {
                        // Queued commands are dropped before the temporary client is disposed.
                        client.ClearQueuedCommands();
                        client.Dispose();
                        client=null;
                    }                
                    if (myLockObject!=null)
                    {
                        // Releases the lock taken above and removes the request's entry, so
                        // _lockMap only holds requests still in progress.
                        Monitor.Exit(myLockObject);                        
                        _lockMap.Remove(lockID);
                    }                    
                }
            }

            return added;
        }

        /// <summary>
        /// Asks the grid server to remove the given client ID, then waits up to two minutes for the
        /// reply. If this instance is not part of a grid there is nothing to remove, so it returns
        /// true at once.
        /// </summary>
        public bool EvictInstanceFromGrid(Guid clientID)
        {
            bool removed=false;

            if(IsPartOfGrid)
            {            
                object myLockObject=new Object();
                int lockID=Interlocked.Increment(ref _lockID);
                _lockMap.Add(lockID,myLockObject);
                
                try
                {
                    Monitor.Enter(myLockObject);
                    // The request sends only the client ID and the lock ID. The server's
                    // EvictClientFired answers with that lock ID.
                    if(DistributedEventPool.Current.DistributeCommand(EVENTTAG_EVICT_CLIENT,new object[]{clientID,lockID},CommandTypeEnum.adServerOnly|CommandTypeEnum.adResultExpected))
                    {
                        if(Monitor.Wait(myLockObject,new TimeSpan(0,2,0)))
                        {
                            // Only the reply counts as proof here. The new client list reaches
                            // this node later, when the server distributes the changed settings.
                            removed=true;
                        }
                        else
                        {
                            throw new Exception("SMTPDistributedManager :: EvictInstanceFromGrid :: Server did not respond in a timely fashion");
                        }

                    }
                    else
                    {
                        throw new Exception("SMTPDistributedManager :: EvictInstanceFromGrid :: Could not send EvictInstanceFromGrid request");
                    }
                }
                catch(Exception ex)
                {
                    if(ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex,ExceptionLevelEnum.Error);
                    }
                    removed=false;
                }
                finally
                {
                    if (myLockObject!=null)
                    {
                        Monitor.Exit(myLockObject);                        
                        _lockMap.Remove(lockID);
                    }                    
                }
            }
            else
            {
                removed=true;
            }

            return removed;
        }

        /// <summary>
        /// Serves both sides of the add-client exchange. With FeedbackObjectEventArgs it runs on
        /// the server: it adds the requester's client row if that row is missing and returns the
        /// full configuration with the request's lock ID. With plain ObjectEventArgs it runs on the
        /// requester: it stores the returned configuration in _lockMap and wakes the thread waiting
        /// in AddCurrentInstanceAsClient.
        /// </summary>
        private void AddClientFired(object sender, EventArgs e)
        {
            if(e is FeedbackObjectEventArgs)
            {
                FeedbackObjectEventArgs args=e as FeedbackObjectEventArgs;
                if(args!=null && args.Result!=null)
                {
                    object[] requestObject=args.Result as object[];
                    // Requests that are not a four-element array skip the server branch and return
                    // with no feedback set.
                    if(requestObject!=null && requestObject.Length==4)
                    {
                        DistributedServerConfigurationSetting configuration=null;
                        using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
                        {
                            configuration=GetSettings() as DistributedServerConfigurationSetting;
                            // A client that is already listed is not added a second time, so
                            // repeated requests give the same layout. The new row lives only in
                            // the returned copy; it is not written to the server's file here.
                            if(configuration.ServerConfiguration.Client.Select("Convert(clientID,'System.String')='"+requestObject[0].ToString()+"'").Length==0)
                            {
                                configuration.ServerConfiguration.Client.AddClientRow((Guid)requestObject[0],(bool)requestObject[1],requestObject[2] as string);
                            }
                        }

                        //now we send the serversettings back after we added ourselves to the list of clients                    
                        args.FeedbackResult=new object[]{configuration,requestObject[3]};
                        // Stops here so a request with feedback never reaches the reply branch
                        // below.
                        return;
                    }
                }
            }
            else if(e is ObjectEventArgs)
            {
                object[] feedBack=((ObjectEventArgs)e).Result as object[];                                
                object myLockObject=null;
                try
                {
                    // The reply array holds the configuration first and the lock ID second, the
                    // order set by the server branch above.
                    int lockID=Convert.ToInt32(feedBack[1]);                

                    myLockObject=_lockMap[lockID];
                    // The map entry is replaced before the pulse, so the woken thread finds the
                    // configuration under its lock ID. The local variable still holds the lock
                    // object, so Monitor.Exit below releases the right one.
                    _lockMap[lockID]=feedBack[0];
                    Monitor.Enter(myLockObject);
                    Monitor.Pulse(myLockObject);                
                }
                catch(Exception ex)
                {
                    if(ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex);
                    }
                }
                finally
                {
                    if(myLockObject!=null)
                    {
                        Monitor.Exit(myLockObject);
                    }
                }
            }
        }

        /// <summary>
        /// Serves both sides of eviction. On the server it deletes every row for the given client
        /// ID, returns the lock ID, and ten seconds later applies and distributes the reduced
        /// configuration. On the requester it wakes the thread waiting in EvictInstanceFromGrid.
        /// </summary>
        private void EvictClientFired(object sender, EventArgs e)
        {
            if(e is FeedbackObjectEventArgs)
            {
                FeedbackObjectEventArgs args=e as FeedbackObjectEventArgs;
                if(args!=null && args.Result!=null)
                {
                    object[] requestObject=args.Result as object[];
                    if(requestObject!=null && requestObject.Length==2)
                    {                                                
                        DistributedServerConfigurationSetting settings=GetSettings() as DistributedServerConfigurationSetting;
                        foreach(DataRow row in settings.ServerConfiguration.Client.Select("Convert(clientID,'System.String')='"+((Guid)requestObject[0]).ToString()+"'"))
                        {
                            row.Delete();
                        }
                        // AcceptChanges makes the rows marked for deletion leave the table, so the
                        // written XML no longer lists them.
                        settings.ServerConfiguration.Client.AcceptChanges();
                            
                        args.FeedbackResult=requestObject[1];
                        // The delay lets the feedback get back to the requester before SetSettings
                        // restarts the server and sends the new client list to all nodes.
                        TaskTimer.Current.AddTaskItem(new TaskTimer.TaskItem(DateTime.Now.AddSeconds(10),settings,new Action<ISettings>(SetSettings)));
                        return;
                    }                
                }
            }
            else if(e is ObjectEventArgs)
            {
                object feedBack=((ObjectEventArgs)e).Result;
                object myLockObject=null;
                try
                {
                    // The server sends only the lock ID back, so here the map entry is left as it
                    // is and the waiter is just pulsed.
                    int lockID=Convert.ToInt32(feedBack);
                    myLockObject=_lockMap[lockID];
                    Monitor.Enter(myLockObject);
                    Monitor.Pulse(myLockObject);                
                }
                catch(Exception ex)
                {
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex);
                    }
                }
                finally
                {
                    if(myLockObject!=null)
                    {
                        Monitor.Exit(myLockObject);
                    }
                }
            }
        }

        private void ClientConnectedFired(object sender, EventArgs e)
        {
            ObjectEventArgs args=e as ObjectEventArgs;
            if(args!=null)
            {
                Guid clientID=(Guid)args.Result;
            }
        }

        private void ClientDisconnectedFired(object sender, EventArgs e)
        {
            ObjectEventArgs args=e as ObjectEventArgs;
            if(args!=null)
            {
                Guid clientID=(Guid)args.Result;
            }    
        }

        private void SolutionSettingsChangedFired(object sender, EventArgs e)
        {
        }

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

        #region IDisposable Members

        /// <summary>
        /// Releases all resources and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            // Finalization is suppressed because Dispose has already stopped the manager and
            // cleared the static instance.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops the manager once and releases the static instance associated with the class.
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // The _disposed flag is checked under the write lock, so only the first call stops the
            // manager. Later calls do nothing.
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Write))
            {                                
                if (!_disposed)
                {
                    _disposed=true;                    
                    this.Stop();                    
                    // Clears the singleton, so Current returns null from now on and the disposed
                    // instance is not handed out again.
                    _instance=null;                    
                }
            }
        }
        #endregion
    }
}
