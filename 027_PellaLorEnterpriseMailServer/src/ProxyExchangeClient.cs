/*
 * Joins this mail server to a central proxy server over .NET remoting and forwards SMTP and sink
 * processing to it. Start publishes this instance on a TCP channel so the proxy can call back,
 * creates the CallAndWait wrapper, and starts a background state machine that registers, checks
 * credentials and version, and integrates. Forwarding calls only get a proxy reference once that
 * machine reaches INTEGRATED. Start must therefore run before them, and Stop tears everything down
 * in reverse. The proxy address comes from configuration or from probing the directory's servers,
 * and is cached until SetPellaLorServer clears it. Most IMailServer members are inert and return
 * null, false or empty values.
 */
using System;
using System.Threading;
using System.Collections;
using System.Data;
using System.Security.Cryptography;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Data;
using static PellaLor.Enterprise.Configuration;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.MailServer
{
  #region ProxyClient

  /// <summary>
  /// PellaLor Enterprise Integration with MS Exchange Server
  /// </summary>
  public class ProxyExchangeClient : MarshalByRefObject, IProxyExchangeClient, IMailServer
  {
    #region declarations

    /// <summary>
    /// Fixed module identifier returned by ModuleGUID. It is also the key for this module's
    /// configuration section in GetSettings, SetSettings and the port lookup.
    /// </summary>
    private static readonly Guid    MODULE_GUID = new Guid(
      new byte[] { 0x47, 0xeb, 0xfd, 0x50, 0x84, 0x69, 0x4c, 0xeb, 
      0x9a, 0xda, 0x94, 0xf0, 0xc5, 0xbc, 0x36, 0xf4 });

    #endregion //declarations

    #region properties

    /// <summary>
    /// Reads the remoting port once from the module's configuration section, with 2410 as the
    /// default when the "Remoting" entry is absent, and then serves the cached value.
    /// Int32.MinValue in the backing field marks "not yet read".
    /// </summary>
    private int MailServerRemotingPort
    {
      get
      {
        if (this._mailServerRemotingPort == Int32.MinValue)
        {
          using (ConfigurationSection cs = Configuration.GetSection(this.ModuleGUID, true))
          {
            // The same port is used both for the channel this instance listens on and for the
            // address of the proxy it calls, so both sides must use the same setting.
            this._mailServerRemotingPort = cs.GetInt32("Remoting", 2410);
          }
        }

        return this._mailServerRemotingPort;
      }
    }

    private string PellaLorServerAddress
    {
      get
      {
        if (this._pellalorServerAddress == null || this._pellalorServerAddress.Length == 0)
        {
          string server = this.PellaLorServer;
          string address = BuildPellaLorServerAddress(server, this.MailServerRemotingPort);

          if (server == null || server.Length == 0)
          {
            return address;
          }

          this._pellalorServerAddress = address;
        }

        return this._pellalorServerAddress;
      }
    }
  
    private string BuildPellaLorServerAddress(string server, int port)
    {
      return string.Format("tcp://{0}:{1}/PellaLorExServer", server, port);    
    }

    /// <summary>
    /// Returns the configured proxy server name. When that name is the empty string, it picks one
    /// from the directory's server list by probing candidates with a liveness test. The result is
    /// never written back to configuration, so every read with no configured name repeats the
    /// discovery.
    /// </summary>
    private string PellaLorServer
    {
      get
      {
        string server = Configuration.ProxyServerEngineServerName;

        if (server == "")
        {
          // Locking on the type serializes discovery across all instances and threads, so
          // concurrent callers do not probe at the same time.
          lock(typeof(ProxyExchangeClient))
          {
            ArrayList availableEngines = new ArrayList();

            // First pass keeps only entries of type Server whose name differs, ignoring case, from
            // this machine's configured server name.
            foreach (IExchangeServerInfo esi in EngineBase.Current.ExchangeDirectory.ExchangeServers)
            {
              if (esi.ServerType == ExchangeServerType.Server && 
                string.Compare(esi.Server, Configuration.ExchangeServerName, true) != 0)
              {
                availableEngines.Add(esi);
              }
            }

            // Fallback when the first pass found nothing: accepts entries of any type except this
            // machine itself.
            if (availableEngines.Count == 0)
            {
              foreach (IExchangeServerInfo esi in EngineBase.Current.ExchangeDirectory.ExchangeServers)
              {
                if (esi.Server.ToLower() != Configuration.ExchangeServerName.ToLower())
                {
                  availableEngines.Add(esi);
                }
              }
            }
            
            RandomNumber rn = new RandomNumber();

            // Makes at most as many attempts as there are candidates, each on an entry chosen
            // through rn.Next, and stops at the first one that passes the liveness test. With zero
            // candidates the body never runs and server stays empty.
            for(int i = 0, j = availableEngines.Count; i != j; i++)
            {
              IExchangeServerInfo esi = availableEngines[rn.Next(0, j - 1)] as IExchangeServerInfo;

              // The third argument bypasses the registration flag, because discovery runs before
              // the state machine can have reached INTEGRATED.
              if (this.GetPellaLorServerReference(
                this.BuildPellaLorServerAddress(esi.Server, this.MailServerRemotingPort), true, true) != null)
              {
                server = esi.Server;
                break;
              }
            }
          }

          // Reached when nothing was configured and no candidate answered. The failure is logged
          // both as an error and as an activity event, and the empty string is still returned.
          if (server == "")
          {
            ExceptionManager.Publish(
              new Exception("Could not connect to the PellaLor ProxyServer"), 
              EXCEPTION_LOG_LEVEL.LOG_ERROR);

            ActivityLog.LogActivityEvent(
              ACTIVITY_TYPE.adUnspecified, 
              STATUS_TYPE.adInformation, 
              "Could not connect to the PellaLor ProxyServer");
          }
        }

        return server;
      }
    }

    #endregion //properties

    #region construction/destruction

    /// <summary>
    /// Constructor
    /// </summary>
    public ProxyExchangeClient()
    {
    }

    /// <summary>
    /// Routes through Dispose so Stop runs even when the owner never disposed the object. Dispose
    /// then suppresses further finalization.
    /// </summary>
    ~ProxyExchangeClient()
    {
      this.Dispose();
    }

    #endregion //construction/destruction

    #region Intenal

    #region properties

    /// <summary>
    /// Shorthand used by the forwarding methods: cached address, no liveness test, and no reference
    /// at all unless the state machine reports INTEGRATED.
    /// </summary>
    private IProxyExchangeServer GetPellaLorServerReference()
    {
      return GetPellaLorServerReference(this.PellaLorServerAddress, false, false);
    }

    private IProxyExchangeServer GetPellaLorServerReference(string address, bool testConnection)
    {
      return GetPellaLorServerReference(address, testConnection, false);
    }

    /// <summary>
    /// Returns a transparent proxy for the remote IProxyExchangeServer at address, or null. Nothing
    /// is obtained unless registration is complete or byparseRegisteredFlag is set. With
    /// testConnection, an IsAlive round trip is made and a false answer yields null. Any exception,
    /// such as a refused connection, is published and also yields null.
    /// </summary>
    private IProxyExchangeServer GetPellaLorServerReference(
      string address, bool testConnection, bool byparseRegisteredFlag)
    {
      IProxyExchangeServer psh = null;

      // _proxyClientStateMachine is created only in RegisterAtProxyServer, so this line needs
      // Start to have run first.
      if (this._proxyClientStateMachine.IsRegistered || byparseRegisteredFlag)
      {
        try
        {                                             
          // GetObject itself does not contact the server. Only the IsAlive call below, or a later
          // method call, opens the connection.
          psh = Activator.GetObject(typeof(IProxyExchangeServer), address) as IProxyExchangeServer;
        
          if (testConnection && psh.IsAlive() == false)
          {
            psh = null;
          }
        }
        catch (Exception exc)
        {
          ExceptionManager.Publish(exc);
          psh = null;
        }
      }

      return psh;
    }

    /// <summary>
    /// Handles message cache management.
    /// </summary>
    private bool EnsureMessageIsInCache(string messageID, string filename)
    {
      return EnsureMessageIsInCache(messageID, filename, this.GetPellaLorServerReference());
    }

    /// <summary>
    /// Makes sure the proxy holds the message content before it processes the message. It finds or
    /// creates the local MessageInfo, asks the proxy through CheckMessageInCache, and uploads the
    /// raw content when the answer is 0. It returns true when the proxy already has the message (1)
    /// or the upload succeeds. It returns false on -1, on missing local content or on any
    /// exception. The local MessageInfo is disposed on every exit path.
    /// </summary>
    private bool EnsureMessageIsInCache(
      string messageID, 
      string filename,
      IProxyExchangeServer serverHandle)
    {
      bool returnValue = true;

      IMessageInfo mi = null;
      IMessageInfoCache mic = null;

      try
      {
        mic = EngineBase.Current.MessageInfoCache;
        mi = mic.GetMessageInfo(ref messageID);

        // An entry already in the local cache gets EnsureNonImminentCacheTimeout. Otherwise a new
        // entry is built from the file and stored under the same ID.
        if (mi != null)
        {
          mi.EnsureNonImminentCacheTimeout();
        }
        else
        {
          mi = new MessageInfo(filename, messageID);
          mic.SetMessageInfo(ref messageID, ref mi);
        }

        if (mi != null)
        {
          // Remote calls go through _callAndWait as a delegate plus an object array rather than
          // directly. The result comes back as object and is converted here.
          CheckMessageInCacheDelegate checkMessageInCache = 
            serverHandle.CheckMessageInCache;

          sbyte csc = Convert.ToSByte(
            this._callAndWait.Invoke(
              false, 
              false, 
              checkMessageInCache, 
              new object[] {messageID}));

          // Any answer other than -1, 0 or 1 leaves returnValue at its initial true.
          if (csc == -1)
          {
            returnValue = false;
          }
          else if (csc == 0)
          {
            byte[] content = mi.GetContentRaw();

            if (content != null)
            {
              AddMessageToCacheDelegate addMessageToCache = 
                serverHandle.AddMessageToCache;

              // The trailing true fills the obscurificated parameter of AddMessageToCacheDelegate.
              // A false result from the proxy becomes the method's result.
              returnValue = Convert.ToBoolean(
                this._callAndWait.Invoke(
                  false, 
                  false, 
                  addMessageToCache, 
                  new object[] {messageID, content, true}));

              content = null;
            }
            else
            {
              returnValue = false;
            }
          }
          else if (csc == 1)
          {
            returnValue = true;
          }
        }
        else
        {
          returnValue = false;
        }
      }
      catch (Exception exc)
      {
        ExceptionManager.Publish(
          exc,
          EXCEPTION_LOG_LEVEL.LOG_ERROR);

        returnValue = false;
      }
      finally
      {
        if (mi != null)
        {
          mi.Dispose();
          mi = null;
        }
      }

      return returnValue;
    }

    #endregion //properties

    #region methods

    /// <summary>
    /// Creates the CallAndWait wrapper, opens a TCP channel named "PellaLorExServer" on the
    /// configured port, and marshals this instance under that same URI as IProxyExchangeClient so
    /// the proxy can call back. It runs only while _remotingReference is null. A failure is logged
    /// and leaves the object unpublished, though _callAndWait may already have been created.
    /// </summary>
    private void StartRemoting()
    {
      if (this._remotingReference == null)
      {
        try
        {
          this._callAndWait = new CallAndWait();
          IDictionary channel = new Hashtable();
          channel.Add("name", "PellaLorExServer");
          channel.Add("port", this.MailServerRemotingPort);
          // The two nulls leave the channel with the default client and server sink providers.
          this._remotingChannel = new TcpChannel(
            channel, 
            null,
            null);

          ChannelServices.RegisterChannel(this._remotingChannel);
          this._remotingReference = RemotingServices.Marshal(
                this, 
                "PellaLorExServer", 
                typeof(IProxyExchangeClient));
        }
        catch (Exception exc)
        {
          Exception newExc = new Exception("Sink interface was not published.", exc);
          ExceptionManager.Publish(newExc, EXCEPTION_LOG_LEVEL.LOG_ERROR);

          ActivityLog.LogActivityEvent(
            ACTIVITY_TYPE.adUnspecified,
            STATUS_TYPE.adInformation,
            "Unable to publish sink interface:" + exc.Message);
        }
      }
    }

    /// <summary>
    /// Reverses StartRemoting: disconnects the marshaled object, unregisters the channel and
    /// disposes _callAndWait. If disconnecting throws, a warning is logged and both remoting fields
    /// keep their values, but _callAndWait is still disposed.
    /// </summary>
    private void StopRemoting()
    {
      if (this._remotingReference != null)
      {
        try
        {
          RemotingServices.Disconnect(this);
          ChannelServices.UnregisterChannel(this._remotingChannel);
          this._remotingReference = null;
          this._remotingChannel = null;
        }
        catch (Exception exc)
        {
          ExceptionManager.Publish(exc, EXCEPTION_LOG_LEVEL.LOG_WARNING);
        }

        if (this._callAndWait != null)
        {
          this._callAndWait.Dispose();
          this._callAndWait = null;
        }
      }
    }

    /// <summary>
    /// Each call builds a fresh state machine, replacing any previous one. Its loop then runs on a
    /// dedicated named thread until that thread is aborted.
    /// </summary>
    private void RegisterAtProxyServer()
    {
      this._proxyClientStateMachine = new ProxyClientStateMachine(this);

      this._thrProxyRegister = new Thread(new ThreadStart(this._proxyClientStateMachine.RegisterAtProxyServerLoop));
      _thrProxyRegister.Name = "_thrProxyRegister";
      _thrProxyRegister.Start();
    }

    /// <summary>
    /// The thread is aborted before the proxy is told to drop this server, so the loop cannot
    /// re-register in between. RemoveRegistration then resets the state to NOT_REGISTRERED.
    /// </summary>
    private void DeRegisterAtProxyServer()
    {
      if (this._thrProxyRegister != null)
      {
        this._thrProxyRegister.Abort();
        this._thrProxyRegister = null;
      }

      this._proxyClientStateMachine.RemoveRegistration();
    }

    #region Inner classes

    /// <summary>
    /// Drives the handshake with the proxy on the background thread. Registration moves the state
    /// to REGISTERED, and matching credentials move it to CREDENTIALS_CHECKED. A false VersionCheck
    /// moves it to VERSION_CHECKED, and a positive IntegrationCheck then moves it to INTEGRATED.
    /// Only INTEGRATED counts as registered for the forwarding calls. An exception in any step
    /// drops back to NOT_REGISTRERED.
    /// </summary>
    private class ProxyClientStateMachine 
    {
      private enum PROXY_REGISTRATION_STATE : byte
      { 
        NOT_REGISTRERED       = 0,  // Usual starting state
        REGISTERED            = 1,  // Has acknowledged first contact
        CREDENTIALS_CHECKED   = 2,  // Already got the proxy credential
        VERSION_CHECKED       = 3,  // Already got the version check
        INTEGRATED            = 4,  // Integrated with proxy already - final state
        AWAIT_EXTERNAL_EVENT  = 5   // Suspend this client until a certain 'magic' event triggers the check all over again.
      } ;

      /// <summary>
      /// The owning client. Every step reaches the proxy through the client's private address and
      /// reference helpers, which this nested class can call.
      /// </summary>
      private ProxyExchangeClient     _client   = null;
      private PROXY_REGISTRATION_STATE  _state    = PROXY_REGISTRATION_STATE.NOT_REGISTRERED;
      
      /// <summary>
      /// The private parameterless constructor leaves only the constructor that takes a client
      /// available to callers.
      /// </summary>
      private ProxyClientStateMachine() { }

      public ProxyClientStateMachine(ProxyExchangeClient client) 
      {
        this._client = client;
      }

      public bool IsRegistered
      {
        get
        {
          return (this._state == PROXY_REGISTRATION_STATE.INTEGRATED);
        }
      }

      /// <summary>
      /// Any failure while deregistering is swallowed, and the local state returns to
      /// NOT_REGISTRERED either way.
      /// </summary>
      public void RemoveRegistration()
      {
        // Do only DeRegister here not Removeintegration.
        // DeRegister should be initiated by the os explicitly and
        // Integratio should be resetted at Remove Integration
        try
        {
          IProxyExchangeServer ps = this._client.GetPellaLorServerReference(
            this._client.BuildPellaLorServerAddress(this._client.PellaLorServer, 
            this._client.MailServerRemotingPort), true, true);

          if (ps != null)
          {
            ps.DeRegisterProxyExchangeClient(Configuration.ExchangeServerName);
          }
        }
        catch 
        {
        }

        this._state = PROXY_REGISTRATION_STATE.NOT_REGISTRERED;
      }

      public void RemoveIntegration()
      {
        this._state = PROXY_REGISTRATION_STATE.NOT_REGISTRERED;
      }

      /// <summary>
      /// Registers this server's name with the proxy found by PellaLorServer. On success the state
      /// moves to REGISTERED; otherwise the method sleeps 60 seconds before the loop retries.
      /// PellaLorServer is read up to twice here, and each read repeats discovery when no name is
      /// configured.
      /// </summary>
      private void NotRegistered()
      {
        if (this._client.PellaLorServer != "")
        {
          IProxyExchangeServer ps = null;

          IProxyExchangeServer psh = this._client.GetPellaLorServerReference(
            this._client.BuildPellaLorServerAddress(this._client.PellaLorServer, 
            this._client.MailServerRemotingPort), true, true);

          ps = psh;

          if (psh != null && ps.RegisterProxyExchangeClient(Configuration.ExchangeServerName))
          {
            this._state = PROXY_REGISTRATION_STATE.REGISTERED;
          }
        }

        if (this._state == PROXY_REGISTRATION_STATE.NOT_REGISTRERED)
        {
          Thread.Sleep(60000);
        }
      }

      /// <summary>
      /// Runs at the start of every pass outside NOT_REGISTRERED. When the proxy no longer answers,
      /// the client's RemoveIntegration drops local integration and also resets this machine's
      /// state through its own RemoveIntegration.
      /// </summary>
      private void RegisteredCheckAlive()
      {
        if (this._client.GetPellaLorServerReference(
          this._client.BuildPellaLorServerAddress(this._client.PellaLorServer, this._client.MailServerRemotingPort), 
          true, true) == null)
        {
          this._client.RemoveIntegration();
          this._state = PROXY_REGISTRATION_STATE.NOT_REGISTRERED;
        }
      }

      /// <summary>
      /// In INTEGRATED the loop only re-checks liveness, once every 300 seconds (five minutes).
      /// </summary>
      private void Integrated()
      {
        Thread.Sleep(300000);
      }

      /// <summary>
      /// Sends the local public key's exponent and modulus. The proxy answers with strings that are
      /// decrypted with AsymmetricDecryptString as domain, user name and password and compared with
      /// the local account. A mismatch calls ConfigureCOM and suspends in AWAIT_EXTERNAL_EVENT,
      /// while a match moves to CREDENTIALS_CHECKED. A null reference or null answer leaves the
      /// state unchanged, so the step repeats on the next pass.
      /// </summary>
      private void Registered_CheckCredentials()
      {
        RSAParameters rsap = EngineBase.Current.Security.PublicKey;

        // Check Credentials
        try
        {
          IProxyExchangeServer ps = this._client.GetPellaLorServerReference(
            this._client.BuildPellaLorServerAddress(this._client.PellaLorServer, 
            this._client.MailServerRemotingPort), true, true);

          if (ps != null)
          {
            // The answer must hold at least three entries. With fewer, the indexing below throws
            // and the catch resets to NOT_REGISTRERED.
            string[] addParams = ps.GetCOMCredentials(rsap.Exponent, rsap.Modulus);

            if (addParams != null)
            {
              string proxyDomain, proxyUsername, proxyPassword;

              EngineBase.Current.Security.GetUserAccountCredentials(out proxyDomain, out proxyUsername, out proxyPassword);

              string serverDomain =
                EngineBase.Current.Security.AsymmetricDecryptString(addParams[0]);

              string serverUsername =
                EngineBase.Current.Security.AsymmetricDecryptString(addParams[1]);

              string serverPassword =
                EngineBase.Current.Security.AsymmetricDecryptString(addParams[2]);

              if (serverDomain != proxyDomain || serverUsername != proxyUsername || serverPassword != proxyPassword)
              {
                EngineBase.Current.UpdateEngine.ConfigureCOM();
                this._state = PROXY_REGISTRATION_STATE.AWAIT_EXTERNAL_EVENT;
              }
              else
              {
                this._state = PROXY_REGISTRATION_STATE.CREDENTIALS_CHECKED;
              }
            }
          }
        }
        catch
        {
          this._state = PROXY_REGISTRATION_STATE.NOT_REGISTRERED;
        }
      }

      private void Registered_CheckVersion()
      {
        // Check Version
        try
        {
          IProxyExchangeServer ps = this._client.GetPellaLorServerReference(
            this._client.BuildPellaLorServerAddress(this._client.PellaLorServer, 
            this._client.MailServerRemotingPort), true, true);

          if (ps != null)
          {
            // A true answer sends the ready acknowledgement and suspends. A false answer continues
            // to the integration check on this same pass.
            if (ps.VersionCheck(Configuration.SEMVersion))
            {
              // No update necessary -> Ready to integrate
              this._state = PROXY_REGISTRATION_STATE.AWAIT_EXTERNAL_EVENT;

              // The acknowledgement is sent after the state change, so if it throws, the catch
              // overrides AWAIT_EXTERNAL_EVENT with NOT_REGISTRERED.
              ps.Acknowledge(ACKNOWLEDGE_STATE.CLIENT_READY_FOR_INTEGRATION, Configuration.ExchangeServerName);
            }
            else
            {
              // Continue to ask for Integration
              this._state = PROXY_REGISTRATION_STATE.VERSION_CHECKED;
            }
          }
        }
        catch
        {
          this._state = PROXY_REGISTRATION_STATE.NOT_REGISTRERED;
        }
      }

      /// <summary>
      /// IntegrationCheck's entry [0] enables integration. Entries [1] and [2] are inverted before
      /// being passed as publicFolderStore and smtp, and [3] is passed as rescan, so at least four
      /// entries are needed when [0] is true. Otherwise the method sleeps 60 seconds and stays in
      /// VERSION_CHECKED, so the check repeats.
      /// </summary>
      private void Registered_CheckIntegration()
      {
        // Check Integration
        try
        {
          IProxyExchangeServer ps = this._client.GetPellaLorServerReference(
            this._client.BuildPellaLorServerAddress(this._client.PellaLorServer, 
            this._client.MailServerRemotingPort), true, true);

          if (ps != null)
          {
            bool[] integrationParameters = ps.IntegrationCheck();
                        
            if (integrationParameters != null && integrationParameters[0])
            {
              this._client.Integrate(
                integrationParameters[0], 
                !integrationParameters[1], 
                !integrationParameters[2], 
                integrationParameters[3]);

              this._state = PROXY_REGISTRATION_STATE.INTEGRATED;
            }
            else
            {
              // No update necessary, but integration not globally enabled
              Thread.Sleep(60000);
            }
          }
        }
        catch
        {
          this._state = PROXY_REGISTRATION_STATE.NOT_REGISTRERED;
        }
      }

      /// <summary>
      /// Suspension only sleeps 60 seconds per pass. The state leaves AWAIT_EXTERNAL_EVENT only
      /// through a failed liveness check or a reset from RemoveRegistration or RemoveIntegration.
      /// </summary>
      private void Registered_AwaitExternalEvent()
      {
        Thread.Sleep(60000);
      }



      /// <summary>
      /// Thread entry point that loops forever. Outside NOT_REGISTRERED, each pass checks liveness
      /// and then runs the checks in sequence, so one pass can advance through several states when
      /// each step succeeds. Any escaping exception, including the abort from
      /// DeRegisterAtProxyServer, ends the loop silently.
      /// </summary>
      public void RegisterAtProxyServerLoop()
      {
        try
        {
          while(true)
          {
            if (this._state == PROXY_REGISTRATION_STATE.NOT_REGISTRERED)
            {
              NotRegistered();
            }
            else
            {
              // Check if proxy is alive
              RegisteredCheckAlive();

              // Test if integration has been forced by proxy
              if (this._state == PROXY_REGISTRATION_STATE.INTEGRATED)
              {
                Integrated();
              }

              // Test if proxy credentials are the same
              if (this._state == PROXY_REGISTRATION_STATE.REGISTERED)
              {
                Registered_CheckCredentials();
              }

              // Test if components are up to date
              if (this._state == PROXY_REGISTRATION_STATE.CREDENTIALS_CHECKED)
              {
                Registered_CheckVersion();
              }

              // Test if integration has been forced by proxy
              if (this._state == PROXY_REGISTRATION_STATE.VERSION_CHECKED)
              {
                Registered_CheckIntegration();
              }

              // Externally suspended
              if (this._state == PROXY_REGISTRATION_STATE.AWAIT_EXTERNAL_EVENT)
              {
                Registered_AwaitExternalEvent();
              }
            }
          }
        }
        catch(Exception)
        {
        }
      }
    } //ProxyClientStateMachine

    #endregion //Inner classes

    #endregion //methods

    /// <summary>
    /// These signatures let remote or local methods be handed to CallAndWait.Invoke as a delegate
    /// plus an object array.
    /// </summary>
    private delegate bool      AddMessageToCacheDelegate(string messageID, byte[] content, bool obscurificated);
    private delegate sbyte     CheckMessageInCacheDelegate(string messageID);
    private delegate bool      DeRegisterProxyExchangeClientDelegate(string servername);
    private delegate int       DoSMTPCheckDelegate(string[] toAddrs, string fromAddrs);
    private delegate string[]  DoSinkProcessingDelegate(string bstrURLItem, string messageID);
    private delegate bool      IsAliveDelegate();
    private delegate void      LogToDirectoryDelegate(string message);
    private delegate void      LogToFileDelegate(string filepath, string message);
    private delegate void      MarkAsReadDelegate(string messageUri, bool isRead);
    private delegate void      ProcessClientMessageDelegate(string bstrURLItem);
    private delegate void      ProcessMessageDelegate(string bstrURLItem, string messageID);
    private delegate void      ProcessProxyClientMessageDelegate(string messageUri);
    private delegate void      ProcessProxyMessageDelegate(string messageUri, string messageID);
    private delegate string    ProcessSMTPMessageDelegate(string messageID, string filename, string fromAddr, string[] toAddrs);
    private delegate string[]  ProcessSinkMessageDelegate2(string uniqueUserID, string bstrURLItem, string messageID, string filename, bool isInternalEmail);
    private delegate bool      RegisterProxyExchangeClientDelegate(string servername, string versionnumber);
    private delegate void      RunUpdateHelperDelegate(byte[] updateFile);
    private delegate void      WriteActivityLogMessageDelegate(ACTIVITY_TYPE activity, STATUS_TYPE status, string message);
    private delegate void      WriteExceptionLogMessageDelegate(string message, int pLogLevel);
    private delegate void      WriteNotificationMessageDelegate(string message);

    /// <summary>
    /// Set once Dispose has run, so later Dispose calls and the finalizer do not run Stop again.
    /// </summary>
    private        bool                 _disposed = false;

    #region fields

    /// <summary>
    /// Performs the local integration work, created together with this instance and exposed through
    /// Integrator.
    /// </summary>
    private IExchangeIntegrator       _exchangeIntegrator = new ExchangeIntegrator();
    private TcpChannel                _remotingChannel = null;
    private ObjRef                    _remotingReference = null;
    private ProxyClientStateMachine   _proxyClientStateMachine = null;
    private CallAndWait               _callAndWait = null;
    private Thread                    _thrProxyRegister = null;
    
    /// <summary>
    /// Cached proxy URI: null until first resolved with a non-empty server name, and cleared by
    /// SetPellaLorServer.
    /// </summary>
    private string                    _pellalorServerAddress = null;
    private int                       _mailServerRemotingPort = System.Int32.MinValue;

    #endregion //fields

    #endregion //Intenal

    #region IProxyExchangeClient Interface

    #region IExchangeProcessInterface Interface

    public IExchangeIntegrator Integrator
    {
      get
      {
        return this._exchangeIntegrator;
      }
    }

    /// <summary>
    /// The order matters: remoting and the CallAndWait wrapper must exist before the registration
    /// thread reaches the proxy and forwarding calls run.
    /// </summary>
    public void Start()
    {
      StartRemoting();
      RegisterAtProxyServer();
    }

    /// <summary>
    /// Withdraws remoting first, then aborts registration and tells the proxy to drop this server,
    /// and finally removes local integration.
    /// </summary>
    public void Stop()
    {
      StopRemoting();
      DeRegisterAtProxyServer();
      RemoveIntegration();
    }

    #endregion //IExchangeProcessInterface Interface

    #region IMailServer Interface

    /// <summary>
    /// The mailbox-side IMailServer members from here on do nothing in this client: they return
    /// false, null or empty values.
    /// </summary>
    public bool MailMessageWriteHeaders
    {
      get { return false; }
    }

    public string RescanStatus
    {
      get { return string.Empty; }
    }

    public void StartRescan()
    {
    }

    public void StartRescan(string[] userIDs, bool doScanAll)
    {
    }

    public ILazyMailHeaderUpdater LazyMailHeaderUpdater
    {
      // Returns the shared LazyMailHeaderUpdater.Current instance rather than one owned by this
      // client.
      get { return Enterprise.MailServer.LazyMailHeaderUpdater.Current; }
    }

    public void PrepareToolbar()
    {
    }

    public bool PrepareToolbar(IUser user)
    {
      return false;
    }

    public bool RemoveToolbar(IUser user)
    {
      return false;
    }

    public IMailMessage GetMailMessage(IUser owner, string loadFromUri)
    {
      return null;
    }

    public UserEmailListEx GetPellaLorFolderEmailList(string userID)
    {
      return null;
    }

    public string[] GetEmailContents( string href )
    {
      return null;
    }

    public bool SendTestMail(string uniqueUserID)
    {
      return false;
    }

    public void CreateClientMessage(string subject, string body, IUser user)
    {
    }

    public string[] GetOWAMessageURIs(IUser user, string[] messageIDs)
    {
      return null;
    }
  
    #region Helpers

    public string GetInboxPath(IUser owner)
    {
      return null;
    }

    #endregion //Helpers

    #endregion //IMailServer Interface

    #region IExchangeServer Interface

    public void ProcessTimer(string timerUri)
    {
    }

    /// <summary>
    /// Forwards the recipient check to the proxy. It returns 0 when no reference is available,
    /// which includes every state before INTEGRATED, or when the call fails.
    /// </summary>
    public int DoSMTPCheck(string[] toAddrs, string fromAddrs)
    {
      int returnValue = 0;

      try
      {
        IProxyExchangeServer ps = this.GetPellaLorServerReference();
        
        if (ps != null)
        {
          DoSMTPCheckDelegate doSMTPCheck = ps.DoSMTPCheck;

          returnValue = Convert.ToInt32(
            this._callAndWait.Invoke(
              false, 
              false, 
              doSMTPCheck, 
              new object[] { toAddrs, fromAddrs}));
        }
      }
      catch (Exception exc)
      {
        ExceptionManager.Publish(exc);
      }

      return returnValue;
    }

    /// <summary>
    /// The message content must be in the proxy's cache before processing. Null is returned when
    /// there is no reference, the upload fails or an exception occurs. EnsureMessageIsInCache
    /// obtains its own reference rather than reusing ps.
    /// </summary>
    public string ProcessSMTPMessage(
      string messageID,
      string filename, 
      string fromAddr, 
      string[] toAddrs)
    {
      string returnValue = null;

      try
      {
        IProxyExchangeServer ps = this.GetPellaLorServerReference();
        
        if (ps != null && this.EnsureMessageIsInCache(messageID, filename))
        {
          ProcessSMTPMessageDelegate processSMTPMessage = ps.ProcessSMTPMessage;

          returnValue = Convert.ToString(
            this._callAndWait.Invoke(
              false, 
              false, 
              processSMTPMessage, 
              new object[] { messageID, filename, fromAddr, toAddrs}));
        }

      }
      catch (Exception exc)
      {
        ExceptionManager.Publish(exc);
      }

      return returnValue;
    }

    /// <summary>
    /// Forwards sink processing to the proxy. When entry [2] of the answer is "0", the local cache
    /// is checked as well: an existing entry gets its timeout extended, and a missing one turns the
    /// value into "1". The answer needs at least three entries to reach that check. Errors inside
    /// the cache check are swallowed and leave the proxy's answer as it was.
    /// </summary>
    public string[] DoSinkProcessing(string messageUri, string messageID)
    {
      string[] returnValue = null;

      try
      {
        IProxyExchangeServer ps = this.GetPellaLorServerReference();
        
        if (ps != null)
        {
          DoSinkProcessingDelegate doSinkProcessing = ps.DoSinkProcessing;

          returnValue = (string[])this._callAndWait.Invoke(
            false,  
            false,
            doSinkProcessing,
            new object[] { messageUri, messageID});

          if (returnValue != null && returnValue[2] == "0")
          {
            IMessageInfo mi = null;
            IMessageInfoCache mic = null;

            try
            {
              mic = EngineBase.Current.MessageInfoCache;
              mi = mic.GetMessageInfo(ref messageID);

              if (mi != null)
              {
                mi.EnsureNonImminentCacheTimeout();
              }
              else
              {
                returnValue[2] = "1"; // indicating not in the cache anymore
              }
            }
            catch
            {
            }
            finally
            {
              if (mi != null)
              {
                mi.Dispose();
                mi = null;
              }
            }
          }
        }
      }
      catch (Exception exc)
      {
        ExceptionManager.Publish(exc);
      }

      return returnValue;
    }

    /// <summary>
    /// Uploads the content first, as ProcessSMTPMessage does. The proxy's result then passes
    /// through ConvertProcessResults, which may create a folder for a "move" instruction.
    /// </summary>
    public string[] ProcessSinkMessage2(
      string uniqueUserID, 
      string messageUri, 
      string messageID, 
      string filename, 
      bool isInternalEmail)
    {                                                                                         
      string[] returnValue = null;

      try
      {
        IProxyExchangeServer ps = this.GetPellaLorServerReference();
        
        // Cache
        if (ps != null && this.EnsureMessageIsInCache(messageID, filename))
        {
          ProcessSinkMessageDelegate2 processSinkMessage2 = ps.ProcessSinkMessage2;

          returnValue = (string[])this._callAndWait.Invoke(
            false, 
            false, 
            processSinkMessage2, 
            new object[] { uniqueUserID, messageUri, messageID, filename, isInternalEmail});

          if (returnValue != null)
          {
            returnValue = ProxySinkMailMessage.ConvertProcessResults(returnValue);
          }
        }
      }
      catch (Exception exc)
      {
        ExceptionManager.Publish(exc);
      }

      return returnValue;
    }

    public void ProcessMessage(string messageUri, string messageID)
    {
      try
      {
        IProxyExchangeServer ps = this.GetPellaLorServerReference();
      }
      catch (Exception exc)
      {
        ExceptionManager.Publish(exc);
      }
    }

    public void ProcessClientMessage(string messageUri)
    {
    }

    public void MarkAsRead(string messageUri, bool isRead)
    {
    }

    public void CreatePellaLorFolder(string path)
    {
    }

    public void RegisterDLLs()
    {
    }

    public void WriteNotificationMessage(string message)
    {
    }

    public void WriteActivityLogMessage(ACTIVITY_TYPE activity, STATUS_TYPE status, string message)
    {
    }

    /// <summary>
    /// Callback from the proxy: the message is published locally with the prefix "SinkError: " and
    /// the integer cast to EXCEPTION_LOG_LEVEL. Publishing errors are swallowed, so the remote
    /// caller never receives an exception.
    /// </summary>
    public void WriteExceptionLogMessage(string message, int pLogLevel)
    {
      try
      {
        ExceptionManager.Publish(new Exception("SinkError: " + message), (EXCEPTION_LOG_LEVEL)pLogLevel);
      }
      catch (Exception)
      {
      }
    }

    #endregion //IExchangeServer Interface

    #region IProxyExchangeClient Mandatory Interface

    /// <summary>
    /// Called by the proxy to name itself as the server. The name is stored in configuration in
    /// every case, and the cached address is cleared so the next reference uses it. The result is 1
    /// when the versions match and 2 when they differ.
    /// </summary>
    public byte SetPellaLorServer(string servername, string versionnumber)
    {
      byte returnValue = (byte) 1;
      
      Configuration.ProxyServerEngineServerName = servername;
      this._pellalorServerAddress = null;

      if (Configuration.SEMVersion != versionnumber)
      {
        returnValue = (byte) 2;
      }
      
      return returnValue;
    }

    /// <summary>
    /// Integrates only when the integrator is not already INTEGRATED. The mailbox store is always
    /// on, and the public folder and SMTP parts come from the integrator's own disabled flags. The
    /// result is true when nothing had to be done.
    /// </summary>
    public bool Integrate(
      bool mailboxStore, 
      bool publicFolderStore, 
      bool smtp, 
      bool rescan)
    {
      bool result = true;

      if (this._exchangeIntegrator.IntegrationState != INTEGRATION_STATE.INTEGRATED)
      {
        result = this._exchangeIntegrator.Integrate(
          true, 
          !this._exchangeIntegrator.IsPublicFoldersDisabled, 
          !this._exchangeIntegrator.IsSMTPIntegrationDisabled);
      }

      return result;
    }

    /// <summary>
    /// Also resets the state machine to NOT_REGISTRERED, so the loop starts registration over; this
    /// needs Start to have created that machine. The result is always true.
    /// </summary>
    public bool RemoveIntegration()
    {
      if (this._exchangeIntegrator.IntegrationState == INTEGRATION_STATE.INTEGRATED)
      {
        this._exchangeIntegrator.RemoveIntegration();
      }

      this._proxyClientStateMachine.RemoveIntegration();

      return true;
    }

    /// <summary>
    /// Passes non-empty update bytes to RunUpdateHelper through CallAndWait with both flags set,
    /// then reports true. Null or empty input does nothing and returns false.
    /// </summary>
    public bool RunUpdate(byte[] updateFile)
    {
      bool result = false;
      
      if (updateFile != null && updateFile.Length != 0)
      {
        RunUpdateHelperDelegate runUpdateHelper = this.RunUpdateHelper;

        this._callAndWait.Invoke(
          true, 
          true, 
          runUpdateHelper, 
          new object[] { updateFile });
        
        result = true;
      }

      return result;
    }

    /// <summary>
    /// The raw file is handed to the update engine before RunRepair is called.
    /// </summary>
    private void RunUpdateHelper(byte[] updateFile)
    {
      EngineBase.Current.UpdateEngine.SetRepairFileRaw(updateFile);
      EngineBase.Current.UpdateEngine.RunRepair();
    }     

    public bool Restart()
    {
      return false;
    }

    public bool PrepareToolbar(string path, string content) 
    {
      return false;
    }

    public bool RemoveToolbar(string path)
    {
      return false;
    }

    #endregion //IProxyExchangeClient Mandatory Interface
    
    public DataSet GetSettings()
    {
      using(ConfigurationSection cfs = Configuration.GetSection(this.ModuleGUID, true))
      {
        return cfs.BuildDataSet(true);
      }
    }

    public void SetSettings(DataSet pSettings)
    {
      using(ConfigurationSection cfs = Configuration.GetSection(this.ModuleGUID, false))
      {
        cfs.UpdateFromDataSet(ref pSettings, true);
      }
    }

    #endregion //IProxyExchangeClient Interface

    #region Implementing IModule

    /// <summary>
    /// Verbose executable descriptor
    /// </summary>
    public string ModuleShortName
    {
      get
      {
        return  "EXPROXY";
      }
    }

    /// <summary>
    /// Verbose product description
    /// </summary>
    public string ModuleDescription
    {
      get
      {
        return "Microsoft Exchange Server ProxyClient for PellaLor Enterprise Module";
      }
    }

    /// <summary>
    /// Verbose product name
    /// </summary>
    public string ModuleFullName 
    {
      get
      {
        return "Microsoft Exchange Server ProxyClient";
      }
    }
    
    /// <summary>
    /// Module GUID
    /// </summary>
    public Guid ModuleGUID 
    {
      get
      {
        return MODULE_GUID;
      }
    }
    #endregion

    #region Infinite lifetime
    /// <summary>
    /// Returning null gives the marshaled object an infinite lease, so the remoting lifetime
    /// service never disconnects it while the process runs.
    /// </summary>
    public override object InitializeLifetimeService()
    {
      return null;
    }
    #endregion  

    #region Implementing IDisposable

    /// <summary>
    /// Calls Stop()
    /// </summary>
    public void Dispose() 
    {
      if (!this._disposed)
      {
        this.Stop();
        GC.SuppressFinalize(this);
      }
      this._disposed = true;
    }
    #endregion //Implementing IDisposable
  }
  #endregion //ProxyClient
}
