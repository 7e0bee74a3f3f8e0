/*
 * Runs the Exchange-side mail filtering engine. It publishes itself over a .NET Remoting TCP
 * channel so store event sinks and proxy servers can call it, and it forwards integration, removal
 * and update calls to every proxied Exchange server it has registered. It reads and writes mailbox
 * items through ExOLEDB ADO connections, writes a hidden toolbar configuration message into each
 * mailbox on a timer, and rescans inbox messages through the filter engine. Start creates the
 * remote call helper, publishes the remoting object, resets and integrates, then schedules the
 * first toolbar run; Stop undoes these steps in the reverse order. Shared state is the locked
 * proxy-name list, a run counter that cancels toolbar passes already in flight, and a static flag
 * that guards rescans.
 */
namespace PellaLor.Enterprise.MailServer
{
	using System;
	using System.Collections;
	using System.Collections.Specialized;
    using System.IO;
    using System.Data;
	using System.Text;
	using System.Threading;
	using System.DirectoryServices;
	using System.Runtime.Remoting;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Tcp;
    using System.Runtime.Serialization.Formatters;

	using PellaLor.Enterprise;
	using PellaLor.Enterprise.Data;
	using PellaLor.Enterprise.Web;
	using PellaLor.Enterprise.Web.Mail;
	using PellaLor.Enterprise.UserDirectory;
	using PellaLor.Enterprise.Diagnostics;
	using PellaLor.Enterprise.Tools;
	using PellaLor.Enterprise.Tools.IO;
	using PellaLor.Enterprise.Tools.COM.ADO;
    using PellaLor.Enterprise.Filters;
	using PellaLor.Enterprise.Resources;
	using POSTPROCESSING = PellaLor.Enterprise.MailServer.POSTPROCESSING_ACTION;

	/// <summary>
	/// Published through remoting as IProxyExchangeServer, and InitializeLifetimeService returns
	/// null, so the marshalled instance has no lease and stays reachable until StopRemoting
	/// disconnects it.
	/// </summary>
	public class ExchangeServer : ExchangeServerBase
	{
		#region constants
		/// <summary>
		/// Path to the mailbox root folder
		/// </summary>
		public const string CLIENT_ROOT_CDO			= "NON_IPM_SUBTREE/SEM-{542B1694-52FE-457d-AE04-28119274CAB6}";
		/// <summary>
		/// The same folder name as CLIENT_ROOT_CDO, without the NON_IPM_SUBTREE prefix.
		/// </summary>
		public const string CLIENT_ROOT				= "SEM-{542B1694-52FE-457d-AE04-28119274CAB6}";
		/// <summary>
		/// MarkAsRead writes this property, and the rescan query tests it when only unread messages
		/// are scanned.
		/// </summary>
		internal const string FIELD_READ			= "urn:schemas:httpmail:read"; //Message openstatus property
		private const string FIELD_TOOLBAR_ENABLED	= "http://www.pellalor.com/enterprise/toolbar/enabled";
		private const string FIELD_TOOLBAR_URI		= "http://www.pellalor.com/enterprise/toolbar/uri";
		private const string FIELD_TOOLBAR_MOVEASREAD = "http://www.pellalor.com/enterprise/toolbar/moveasread";
		private const string FIELD_FILTERS_ENABLED	= "http://www.pellalor.com/enterprise/filters/enabled";
		private const string FIELD_PROPERTY_BASE	= "http://www.pellalor.com/enterprise/filters/{0}/{1}";
		private const string FIELD_SPAMFOLDER_ENTRYID = "http://www.pellalor.com/enterprise/spamfolder/entryid";
		/// <summary>
		/// The rescan query selects this property and skips items whose value, cast to int, is 5 or
		/// more; RescanMailbox raises it by one on each pass.
		/// </summary>
		private const string FIELD_RESCAN_COUNT		= "http://www.pellalor.com/enterprise/rescan/count";
		/// <summary>
		/// Standard WebDAV and Exchange property names, used both inside the ExOLEDB SQL text and
		/// as field keys on opened records and recordsets.
		/// </summary>
		private const string FIELD_DISPLAY_NAME		= "DAV:displayname";
		/// <summary>
		/// The permanent URL is the item address that this class stores and later reopens, because
		/// it stays valid when an item is renamed within its folder.
		/// </summary>
		private const string FIELD_PERMANENT_URL	= "http://schemas.microsoft.com/exchange/permanenturl";
		private const string FIELD_HIDDEN			= "DAV:ishidden";
		private const string FIELD_IS_FOLDER		= "DAV:isfolder";
		private const string FIELD_CONTENTTYPE		= "DAV:contentclass";
		private const string LDAPQUERY_SEARCH_SYSTEMMAILBOXES = "(&(&(&(objectClass=user)(msExchHomeServerName=/o=*cn=Servers/cn={0}))(cn=SystemMailbox{*)))";
		private const string LDAPQUERY_SEARCH_STOREEVENTS = "(&(objectCategory=publicFolder)(cn=StoreEvents{*))";

		private const string SEM_TOOLBAR_SUBJECT		= "SEM_{BFAAE737-2209-4f7b-8FA9-AE94C5C92F50}";
		/// <summary>
		/// The item name under which PrepareToolbar writes the per-user configuration message and
		/// RemoveToolbar deletes it: the subject constant with ".eml" appended.
		/// </summary>
		private const string SEM_TOOLBAR_CONFIG			= "SEM_{BFAAE737-2209-4f7b-8FA9-AE94C5C92F50}.eml";

    	#endregion

		#region private members
		/// <summary>
		/// Set by Start and Stop; the toolbar loop reads it to leave early and to decide whether to
		/// schedule its next run.
		/// </summary>
		private bool						_stopping						= false;
		/// <summary>
		/// Names of registered proxied Exchange servers, always stored in upper case; every read
		/// and write locks on the collection itself.
		/// </summary>
		private StringCollection			_proxyExchangeClients			= new StringCollection();
		/// <summary>
		/// Created in Start and disposed last in Stop; the remote calls to proxy clients are all
		/// passed through its Invoke as a delegate plus that delegate's arguments.
		/// </summary>
		private CallAndWait					_callAndWait					= null;
		/// <summary>
		/// Serialises creation and deletion of toolbar items. The private RemoveToolbar takes it
		/// again while a public caller already holds it, which works because Monitor locks are
		/// re-entrant on the same thread.
		/// </summary>
		private object						_toolbarSyncObject				= new object();
		/// <summary>
		/// At most one pending toolbar run; every path that schedules a run disposes the old timer
		/// before it creates a new one.
		/// </summary>
		private TaskTimer					_toolbarTimer					= null;
		/// <summary>
		/// Generation number for toolbar passes: each PrepareToolbar() call raises it, and a
		/// callback stops its user loop once the value differs from the one it captured at the
		/// start.
		/// </summary>
		private ulong						_toolbarRunCounter				= 0;
		/// <summary>
		/// Channel and object reference of the published remoting endpoint; a non-null
		/// _remotingReference means publishing succeeded, and Dispose uses that to decide whether
		/// Stop still has to run.
		/// </summary>
		private TcpChannel					_remotingChannel				= null;
		private ObjRef						_remotingReference				= null;
		/// <summary>
		/// int.MinValue is a sentinel for not yet read from configuration; the property below
		/// replaces it on first use.
		/// </summary>
		private int							_mailServerRemotingPort			= int.MinValue;
		/// <summary>
		/// Static, so the flag is shared by every instance in the process; StartRescanInternal sets
		/// it for the length of a run, while StartRescan and RescanStart only test it.
		/// </summary>
		private static bool					sIsRescanRunning				= false;
		#endregion

	    #region delegates
	    /// <summary>
	    /// Signatures that match the remote and internal methods, so those methods can be handed
	    /// with their arguments to CallAndWait.Invoke or AsyncHelper.FireAndForget.
	    /// </summary>
	    private delegate bool IntegrateProxyDelegate(bool mailboxStore, bool publicFolderStore, bool smtp, bool rescan);
	    private delegate bool RemoveIntegrationProxyDelegate();
	    private delegate bool RunUpdateProxyDelegate(byte[] updateFile);
	    private delegate bool NoParamDelegateBoolRetval();
	    private delegate void StartRescanInternalDelegate(ArrayList userIDs, bool doScanAll);
	    #endregion

		#region constructor/destructor
		/// <summary>
		/// Constructor
		/// </summary>
		public ExchangeServer() : base()
		{
			// setup thread pool exception handler
			InboundThreadPool.UnhandledException		+= new UnhandledExceptionEventHandler(InboundThreadPool_UnhandledException);
		}

		/// <summary>
		/// Clean up if needed
		/// </summary>
		public override void Dispose()
		{
			// Stop runs only when remoting was published. An instance that was never started, or
			// whose publish failed, skips Stop and the disposal of the header updater.
			if (_remotingReference != null)
			{
				Stop ();
				((IDisposable) LazyMailHeaderUpdater).Dispose();
			}

			// Checked again because Stop may not have run; when it did run, the field is already
			// null and this block is skipped.
			if(_toolbarTimer != null)
			{
				_toolbarTimer.Dispose();
				_toolbarTimer	= null;
			}

			// The shared ADO object pool is released last, after Stop has ended the work that
			// borrowed connections and records from it.
			ADOObjectPool.Current.Dispose();
		}
		#endregion

		/// <summary>The installed Exchange server's configuration (ServerConfiguration), as the system diagnostics log it.</summary>
		public static void GetServerConfiguration(out string directoryServer, out string fullVersion, out int version, out string machineName, out bool isBackendServer, out string[] storageGroups, out string distinguishedName, out string installPath)
		{
			// Every out value is copied from the static ServerConfiguration at call time; nothing
			// is cached in this instance.
			directoryServer = ServerConfiguration.DirectoryServer;
			fullVersion = ServerConfiguration.FullVersion;
			version = ServerConfiguration.Version;
			machineName = ServerConfiguration.MachineName;
			isBackendServer = ServerConfiguration.IsBackendServer;
			storageGroups = ServerConfiguration.StorageGroups;
			distinguishedName = ServerConfiguration.DistinguishedName;
			installPath = ServerConfiguration.InstallPath;
		}

		/// <summary>The event sink registrations on this server that look like the product's but are none of its own.</summary>
		public StringCollection CheckGhostRegistrations()
		{
			// A new SinkRegistration is built for the local machine name on every call, so each
			// check enumerates the registrations again.
			return new SinkRegistration(System.Environment.MachineName, false).GhostRegistrations;
		}

		#region overrides

		/// <summary>
		/// Gets the port the remoting channel listens on
		/// </summary>
		private int MailServerRemotingPort
		{
			get
			{
				// Read once and kept for the life of the instance; when the configuration has no
				// "Remoting" value, the port falls back to 2410.
				if (_mailServerRemotingPort == int.MinValue)
				{
					using (Configuration.ConfigurationSection configurationSection	= Configuration.GetSection(ModuleGUID, true))
					{
						_mailServerRemotingPort	= configurationSection.GetInt32("Remoting", 2410);
					}
				}

				return _mailServerRemotingPort;
			}
		}

		/// <summary>
		/// Sets/gets wether the ghost check is enabled
		/// </summary>
		protected override bool GhostCheck
		{
			get
			{
				// Read from configuration on every access with a default of false, so the value
				// never goes stale but each read opens the section again.
				bool	value	= false;
				using (Configuration.ConfigurationSection configurationSection	= Configuration.GetSection(ModuleGUID, true))
				{
					value	= configurationSection.GetBoolean("GhostCheck", false);
				}
				
				return value;
			}
			set
			{
				// The setter opens the section with false, where the getters in this class pass
				// true.
				using (Configuration.ConfigurationSection configurationSection	= Configuration.GetSection(ModuleGUID, false))
				{
					configurationSection.SetBoolean("GhostCheck", value);
				}
			}
		}

		/// <summary>
		/// Gets the system config value that states that we should write the headers.
		/// </summary>
		public override bool MailMessageWriteHeaders
		{
			get { return mWriteHeaders;}
		}

		/// <summary>
		/// Gets a reference to the lazy mail header updater implementation
		/// </summary>
		public override ILazyMailHeaderUpdater LazyMailHeaderUpdater
		{
			// Returns the process-wide LazyMailHeaderUpdater.Current; Dispose disposes that same
			// shared object when remoting had been published.
			get { return PellaLor.Enterprise.MailServer.LazyMailHeaderUpdater.Current; }
		}

		/// <summary>
		/// Prepare and start the engine
		/// </summary>
		public override void Start()
		{
			// Cleared so that toolbar runs and their rescheduling work again after an earlier
			// Stop.
			_stopping	= false;

			// Created before remoting is published, because once it is published remote callers
			// can reach Integrate and Acknowledge, and both use _callAndWait.
			_callAndWait	= new CallAndWait();

			// create remoting object
			StartRemoting();

			// reset everything
			Reset(true);

			// prepare for 1 minute forward. It prepares the toolbar when
			// the service has started.
			PrepareToolbar();
		}

		/// <summary>
		/// Stop the engine
		/// </summary>
		public override void Stop()
		{
			// The whole teardown sits in one try: if any step throws, the rest are skipped and the
			// error is published as FATAL.
			try
			{
				// Set first, so a toolbar loop that is running leaves before its next user and
				// does not reschedule itself.
				_stopping	= true;

				// remove the remoting object
				StopRemoting();

				// Remoting is stopped before this point, so no new remote call can arrive while
				// the timer and integrations are torn down.
				if(_toolbarTimer != null)
				{
					_toolbarTimer.Dispose();
					_toolbarTimer	= null;
				}

				// remove integration for the Store
				RemoveIntegration();

				// RemoveIntegration has already run while the proxies were still listed, so each
				// one was told to remove its integration before being deregistered. The loop runs
				// over an IterIsolate of the collection, not the collection itself, because each
				// DeRegisterProxyExchangeClient call removes a name from it; the nested lock in
				// that method is taken on the same thread and does not block.
				lock (_proxyExchangeClients)
				{
					foreach(string proxyClient in new IterIsolate(_proxyExchangeClients))
					{
						DeRegisterProxyExchangeClient(proxyClient);
					}
				}

				// Dispose the CallAndWait
				if (_callAndWait	!= null)
				{
					// Disposed only after RemoveIntegration, whose remote calls go through it.
					_callAndWait.Dispose();
					_callAndWait	= null;
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.FATAL);
			}
		}

		/// <summary>
		/// StartRemoting
		/// </summary>
		private void StartRemoting()
		{
			// Publishes at most once. A failure is logged and not thrown, so Start goes on without
			// remoting and _remotingReference stays null.
			if(_remotingReference == null)
			{
				try
				{
					//
					// Create the host server
					//
					RemotingConfiguration.Configure (System.AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

					//
					//Create the parameters in the Hashtable to create new ChannelInstance
					//
					Hashtable properties			= new Hashtable();
					// The channel name has to be unique among channels registered in this
					// AppDomain, or RegisterChannel fails and the catch below logs it.
					properties.Add ("name", "PellaLorExServer");
					BinaryServerFormatterSinkProvider binaryserverProv = new BinaryServerFormatterSinkProvider();
					// Limits server-side deserialization to the Low type filter level, so incoming
					// calls that carry types needing Full level are rejected by the formatter.
					binaryserverProv.TypeFilterLevel = TypeFilterLevel.Low; 
					BinaryClientFormatterSinkProvider binaryclientProv	= new BinaryClientFormatterSinkProvider();
					// The port is read from configuration through MailServerRemotingPort and
					// defaults to 2410.
					properties.Add ("port", MailServerRemotingPort);
					
					// The client provider serves outgoing calls to proxy clients made through
					// Activator.GetObject, and the server provider decodes incoming calls, both on
					// this single registered channel.
					_remotingChannel			= new TcpChannel(properties, binaryclientProv, binaryserverProv);
					ChannelServices.RegisterChannel(_remotingChannel);
				
					// The object URI here matches the one GetProxyClientReference builds for
					// remote peers, so every server in the proxy arrangement is reached at the
					// same name and port.
					_remotingReference			= RemotingServices.Marshal(this, "PellaLorExServer", typeof(IProxyExchangeServer));
				}
				catch(Exception ex)
				{
					ExceptionManager.Publish(new Exception("Sink interface was not published.", ex), EXCEPTION_LOG_LEVEL.FATAL);
					ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adError, "Unable to publish sink interface:" + ex.Message);
				}
			}
		}

		/// <summary>
		/// Stop remoting
		/// </summary>
		private void StopRemoting()
		{
			// Disconnect runs before the channel is unregistered so no call is dispatched to a
			// half-removed endpoint. The fields are cleared only on success, so a failed attempt
			// leaves them set and a later Stop tries again.
			if(_remotingReference != null)
			{
				try
				{
					RemotingServices.Disconnect(this);
					ChannelServices.UnregisterChannel(_remotingChannel);

					_remotingReference		= null;
					_remotingChannel		= null;					
				}
				catch(Exception ex)
				{
					ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.MINOR);
				}
			}
		}

		/// <summary>
		/// Reset the Exchange Server
		/// </summary>
		/// <param name="forceIntegration">true if MessageStore should be reintegrated, otherwise false</param>
		protected override void Reset(bool forceIntegration)
		{
			// The base reset runs first, and integration is then started in the background so
			// Start does not wait for it.
			base.Reset (forceIntegration);

			if(forceIntegration)
			{
				// The delegate is bound to base.Integrate, which is called non-virtually, so this
				// background integration does not run the override below and does not contact
				// proxied servers.
				AsyncHelper.FireAndForget(new NoParamDelegateBoolRetval(base.Integrate));
			}
		}

		/// <summary>
		/// Performs a MessageStore integration/update
		/// </summary>
		/// <returns>true if success otherwise false</returns>
		public override bool Integrate()
		{
			// Local integration runs first, and its result is what the method returns; the outcome
			// of the calls to proxy clients never changes it.
			bool response	= base.Integrate ();

			lock (_proxyExchangeClients)
			{
				foreach(string clientName in _proxyExchangeClients)
				{
					// A client whose reference cannot be built comes back as null and is skipped,
					// so one unreachable name does not stop the loop.
					IProxyExchangeClient	remoteserver	= GetProxyClientReference(clientName, MailServerRemotingPort);
                    if (remoteserver != null)
                    {
                        // Each proxy is always told to integrate its mailbox store, gets
                        // public-folder and SMTP integration only when they are enabled here, and
                        // receives rescan false.
                        _callAndWait.Invoke(true, false, new IntegrateProxyDelegate(remoteserver.Integrate),
                                            true,
                                            !_exchangeIntegrator.IsPublicFoldersDisabled,
                                            !_exchangeIntegrator.IsSMTPIntegrationDisabled,
                                            false);
                    }
				}
			}

			return response;
		}
		
		/// <summary>
		/// Uninstall any integration with the MessageStore
		/// </summary>
		public override void RemoveIntegration()
		{
			// Local integration is removed first; the proxied servers follow.
			base.RemoveIntegration ();

			// The outer try covers the lock and the enumeration itself; the inner try keeps one
			// failing proxy from stopping removal on the others.
			try
			{
				lock (_proxyExchangeClients)
				{
					foreach(string clientName in _proxyExchangeClients)
					{
						ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adInformation, "Removing integration for " + clientName);
						IProxyExchangeClient	remoteserver	= GetProxyClientReference(clientName, MailServerRemotingPort);
						if(remoteserver != null)
						{
							try
							{
								// Note! Need to call asynchronously because the remote Exchange client 
								// will let us know that the Proxy server is down. Forever!

								_callAndWait.Invoke(false, false, new RemoveIntegrationProxyDelegate(remoteserver.RemoveIntegration), null);
								// Logged only after Invoke returns without throwing.
								ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adOK, "Integration removed for " + clientName);
							}
							catch(Exception ex)
							{
								ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.FATAL);
							}
						}
					}	// foreach
				}	// lock
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.FATAL);
			}
		}

		/// <summary>
		/// Gets a list of emails that are located in the pellalor folder for the specified user
		/// </summary>
		/// <param name="userID">Unique ID of the user to get emails for</param>
		/// <returns>UserEmailListEx</returns>
		public override UserEmailListEx GetPellaLorFolderEmailList(string userID)
		{
			// An unknown user or a failed query both give an empty list, not null.
			UserEmailListEx	userEmailList	= new UserEmailListEx();
			IUser user = EngineBase.Current.UserDirectory.GetUserFromUniqueID(userID);
			if(user != null)
			{
				// BeginLoadData suspends notifications and constraints while rows are added;
				// EndLoadData below runs even after a failure, and AcceptChanges marks every row
				// unchanged.
				userEmailList.Email.BeginLoadData();
			
            	ADODB.Connection	connection	= null;
            	ADODB.Recordset		recordset	= null;
            	try
				{
					// Mailbox users read the spam folder in their mailbox; every other user type
					// reads it under its public folder path.
					string folderPath	= user.UserType == USER_TYPE.EXCHANGE2000_MAILBOX ? 
						ExchangePathHelper.FormatItemPath (user.MailboxUsername,	user.MailboxDomainName, ExchangePathHelper.SPAMFOLDER_NAME) :
						ExchangePathHelper.FormatPublicFolderItemPath(user, ExchangePathHelper.SPAMFOLDER_NAME);

					connection			= ADOObjectPool.Current.GetConnectionObject();
					connection.Provider	= "ExOLEDB.DataSource";
					// The ExOLEDB connection is opened directly on the folder URL that the query
					// scans.
					connection.Open(folderPath, "", "", -1);

					recordset = ADOObjectPool.Current.GetRecordSetObject();
					// A shallow traversal returns only the folder's direct children, and the WHERE
					// clause drops hidden items and subfolders. The folder path is placed inside
					// double quotes in the SCOPE text.
					string sql = String.Format("SELECT \"http://schemas.microsoft.com/exchange/permanenturl\", \"urn:schemas:httpmail:hasattachment\", \"urn:schemas:httpmail:subject\", \"urn:schemas:httpmail:fromemail\", \"urn:schemas:httpmail:datereceived\" FROM SCOPE('SHALLOW TRAVERSAL OF \"{0}\"') WHERE {1}", folderPath, String.Format("(\"{0}\"=False AND \"{1}\"=False)", FIELD_HIDDEN, FIELD_IS_FOLDER));
					
					object ra;
					recordset = connection.Execute (sql, out ra, 0);
					
					while (!recordset.EOF)
					{
						ADODB.Fields fields = recordset.Fields;
						ADODB.Field field = null;
						object value = null;

						string permanentURL		= "";
						bool hasAttachment		= false;
						string subject			= "";
						string dateReceived		= "";
						string senderAddress	= "";

						// Each property is read only when both the field and its value are
						// present; otherwise the default ("" or false) set above stays in place.
						if ((field = fields[FIELD_PERMANENT_URL])		!= null)	if((value = field.Value)	!= null)	permanentURL	= Convert.ToString(value);
						if ((field = fields["urn:schemas:httpmail:hasattachment"])	!= null)	if((value = field.Value)	!= null)	hasAttachment	= Convert.ToBoolean(value);
						if ((field = fields["urn:schemas:httpmail:subject"])	!= null)	if((value = field.Value)	!= null)	subject			= Convert.ToString(value);
						if ((field = fields["urn:schemas:httpmail:fromemail"])	!= null)	if((value = field.Value)	!= null)	senderAddress	= Convert.ToString(value);
						if ((field = fields["urn:schemas:httpmail:datereceived"])	!= null)	if((value = field.Value)	!= null)	dateReceived	= Convert.ToString(value);

						// The typed row takes the sender before the subject, which is the reverse
						// of the order of the locals above.
						userEmailList.Email.AddEmailRow(permanentURL, hasAttachment, senderAddress, subject, dateReceived, user.UniqueID);
						recordset.MoveNext();
					}
					ADOHelper.CloseRecordSet(ref recordset, false);
					ADOHelper.CloseConnection(ref connection, true);
				}
				catch (Exception ex)
				{
					ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.MAJOR);
				}
				finally
				{
					ADOHelper.CloseRecordSet(ref recordset, false);
					ADOHelper.CloseConnection(ref connection, true);
				}

				userEmailList.Email.EndLoadData();
				userEmailList.AcceptChanges();
			}
			
			return userEmailList;
		}

		/// <summary>
		/// Gets the subject, sender adress, plainbody and html body of a specified message
		/// </summary>
		/// <param name="href">URL to the message to retrieve</param>
		/// <returns>[0] = Subject, [1] = Plaintext message, [2] = HTML Message</returns>
		public override string[] GetEmailContents(string href)
		{
			// Slots stay null for properties the message lacks: [2] holds the HTML body, [1] the
			// plain text body, [0] the value at the MAPI tag read below.
			string[]				emailSnippet	= new string[3];
			ADODB.Connection		connection		= null;
			ADODB.Record			record			= null;

			try
			{
				connection						= ADOObjectPool.Current.GetConnectionObject();
				
				connection.Provider				= "ExOLEDB.DataSource";
				connection.Open(href, "", "", -1);

				record							= ADOObjectPool.Current.GetRecordObject();
				// Opened read-only with adFailIfNotExists, so a missing message throws and lands
				// in the catch.
				record.Open(href, connection, ADODB.ConnectModeEnum.adModeRead, ADODB.RecordCreateOptionsEnum.adFailIfNotExists, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
				ADODB.Fields fields				= record.Fields;
				ADODB.Field field				= null;
				object value					= null;

				if ((field = fields["urn:schemas:httpmail:htmldescription"])	!= null)	if((value = field.Value)!= null)	emailSnippet[2]	= Convert.ToString(value);
				if ((field = fields["urn:schemas:httpmail:textdescription"])	!= null)	if((value = field.Value)!= null)	emailSnippet[1]	= Convert.ToString(value);
				if ((field = fields["http://schemas.microsoft.com/mapi/proptag/x007d001f"])	!= null)	if((value = field.Value)!= null)	emailSnippet[0]	= Convert.ToString(value);
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.MAJOR);

				// A fresh array is returned on failure, so the caller gets either every value that
				// was read or all nulls, never half a result.
				emailSnippet			= new string[3];
			}
			finally
			{
				ADOHelper.CloseRecord(ref record, true);
				ADOHelper.CloseConnection(ref connection, true);
			}

			return emailSnippet;
		}

		/// <summary>
		/// Creates a dummy client message
		/// </summary>
		/// <param name="subject"></param>
		/// <param name="user"></param>
		public override void CreateClientMessage(string subject, string body, PellaLor.Enterprise.UserDirectory.IUser user)
		{
			// The user's type is read and the item path built outside the try, so a null user
			// throws to the caller instead of being logged.
			ADODB.Connection		connection		= ADOObjectPool.Current.GetConnectionObject();
			connection.Provider						= "ExOLEDB.DataSource";

			// The item is named after the subject plus ".eml", in the mailbox root for mailbox
			// users or under the public folder path for the others.
			string folderPath						= user.UserType == USER_TYPE.EXCHANGE2000_MAILBOX ? 
							ExchangePathHelper.FormatItemPath(user.MailboxUsername, user.MailboxDomainName,		subject + ".eml") :
							ExchangePathHelper.FormatPublicFolderItemPath(user, subject + ".eml");
				
			ADODB.Record			record	= null;

			try
			{
				connection.Open(folderPath, "", "", -1);
				record						= ADOObjectPool.Current.GetRecordObject();
				
				// The record is created inside a transaction and committed only after all fields
				// are saved; on any error the rollback is attempted and its own failure ignored.
				connection.BeginTrans();
				// adCreateNonCollection without adCreateOverwrite creates a new item and fails
				// when one with the same name already exists; PrepareToolbar adds the overwrite
				// flag for exactly that case.
				record.Open(folderPath, connection, ADODB.ConnectModeEnum.adModeReadWrite, ADODB.RecordCreateOptionsEnum.adCreateNonCollection, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");

				// The item is hidden and classed as an ordinary IPM.Note message, with the body
				// stored as its plain text description.
				record.Fields["http://schemas.microsoft.com/mapi/proptag/x67aa000b"].Value					= true;
				record.Fields[FIELD_HIDDEN].Value															= true;
				record.Fields[FIELD_CONTENTTYPE].Value														= "urn:content-classes:message";
				record.Fields["http://schemas.microsoft.com/exchange/outlookfolderclass"].Value				= "IPM.Note";
				// A null body throws here, which ends in the catch and a rollback.
				record.Fields["urn:schemas:httpmail:textdescription"].Value									= body.ToString ();
				
				record.Fields.Update();
				record.Close();
				connection.CommitTrans();
			}
			catch (Exception  ex)
			{
				ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.MAJOR);

				// Abort transaction on error.
				try
				{
					connection.RollbackTrans();
				}
				catch 
				{

				}
			}
			finally
			{
				ADOHelper.CloseRecord(ref record, true);
				ADOHelper.CloseConnection(ref connection, true);
			}
		}

		/// <summary>
		/// Gets all the OWA URIs for the specified messages
		/// </summary>
		/// <param name="user">User to get messages for</param>
		/// <param name="messageIDs">message-ids</param>
		/// <returns>found uris</returns>
		public override string[] GetOWAMessageURIs(IUser user, string[] messageIDs)
		{
			ArrayList foundURIs = new ArrayList();
			ADODB.Connection		connection		= ADOObjectPool.Current.GetConnectionObject();
			connection.Provider						= "ExOLEDB.DataSource";

			// An empty item name gives the path of the user's root folder, so only messages
			// directly in that folder are matched.
			string folderPath						= user.UserType == USER_TYPE.EXCHANGE2000_MAILBOX ? 
							ExchangePathHelper.FormatItemPath (user.MailboxUsername, user.MailboxDomainName, "") :
							ExchangePathHelper.FormatPublicFolderItemPath(user, "");
			
			ADODB.Recordset recordset = null;
			
			try
			{
				connection.Open(folderPath, "", "", -1);
				recordset						= ADOObjectPool.Current.GetRecordSetObject();
				string sql						= "SELECT \"http://schemas.microsoft.com/exchange/permanenturl\",\"urn:schemas:mailheader:message-id\" FROM scope('shallow traversal of \"" + folderPath + "\"') WHERE \"DAV:ishidden\"=False AND \"DAV:isfolder\"=False";

				object ra;
				recordset		= connection.Execute(sql, out ra, 0);

				// Each row's Message-ID is compared case-insensitively with every requested ID;
				// for example a requested "<A@x>" matches a stored "<a@X>".
				while (!recordset.EOF)
				{
					foreach(string msg in messageIDs)
					{
						if(recordset.Fields["urn:schemas:mailheader:message-id"].Value.ToString ().ToLower() == msg.ToLower())
						{
							foundURIs.Add(recordset.Fields[FIELD_PERMANENT_URL].Value.ToString());
							// The break stops after the first match, so a row is added at most
							// once even when the same ID is requested twice; two rows that share
							// one ID are both added.
							break;
						}
					}	// foreach

					recordset.MoveNext();
				}	// while
			}	
			catch(Exception ex)
			{
				// A failure part way through returns the URIs gathered up to that point, in
				// recordset order.
				ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.MAJOR);
			}
			finally
			{
				ADOHelper.CloseRecordSet(ref recordset, true);
				ADOHelper.CloseConnection(ref connection, true);
			}

			return foundURIs.ToArray(typeof(string)) as string[];
		}

		/// <summary>
		/// Sends a test E-Mail to the specified user
		/// </summary>
		/// <param name="uniqueUserID">User to send the test E-Mail to</param>
		/// <returns>true if E-Mail was sent, otherwise false</returns>
		public override bool SendTestMail(string uniqueUserID)
		{
			// Every failure path throws into the catch below, so the caller sees only true or
			// false and the error is published as MINOR.
			bool result	= false;
			try
			{
				IUser user	= EngineBase.Current.UserDirectory.GetUserFromUniqueID (uniqueUserID);
				if(user != null)
				{
					byte[] mailContent	= null;
					// The message is an embedded resource decoded as ASCII raw RFC 822 text; only
					// its recipient is replaced with the user's mailbox address.
					if(ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.Exchange.TestMailSPAMPlain.eml", out mailContent))
					{
						using(IMail mail					= new Mail())
						{
							mail.RFC822						= Encoding.ASCII.GetString(mailContent);
							mail.ToEmail					= user.MailboxUsername + "@" + user.MailboxDomainName;
							using(PellaLor.Enterprise.Web.Mail.Smtp smtp	= new PellaLor.Enterprise.Web.Mail.Smtp ())
							{
								// SendRaw sends the text as it stands, so the resource's own
								// headers stay in the delivered mail.
								if (smtp.SendRaw(mail))
								{
									//Sent successfully
									ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adInformation, "Test mail sent to " + user.MailboxUsername + "@" + user.MailboxDomainName);
									result						= true;
								}
								else
								{
									//FAIL
									ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adError, "Could not send test mail to " + user.MailboxUsername + "@" + user.MailboxDomainName);
									throw new Exception ("SendTestMail: Could not send testmail to " + user.MailboxUsername + "@" + user.MailboxDomainName);
								}
							}
						}
					}
					else
						throw new Exception("SendTestMail: Could not extract resource");
				}
				else
					throw new Exception ("SendTestMail: User not found");
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.MINOR);
				result					= false;
			}
			
			return result;
		}

		/// <summary>
		/// Prepares the toolbar
		/// </summary>
		public override void PrepareToolbar()
		{
			// Raising the counter makes any callback whose user loop is running see a changed
			// value and stop early.
			++_toolbarRunCounter;

			// Any pending run is dropped; the check after it is therefore always true and a new
			// timer is always created.
			if (_toolbarTimer != null) 
			{
				_toolbarTimer.Dispose();
				_toolbarTimer = null;
			}

			if(_toolbarTimer == null)
			{
				// The daily trigger keeps only the hour and minute of a time one minute ahead;
				// called at 10:15:40, it is set for 10:16.
				DateTime timerTime=DateTime.Now.AddMinutes(1);
		        _toolbarTimer			= new TaskTimer(PellaLor.Enterprise.Tools.TaskTimer.TriggerRecurrence.Daily, timerTime.Hour, timerTime.Minute, false);
		        _toolbarTimer.Handler	= new TimerCallback(this.ToolbarTimerCallback);
		        _toolbarTimer.Start();
			}
		}

		/// <summary>
		/// Back-bone that goes through all user accounts and prepares the UI
		/// </summary>
		/// <param name="state"></param>
		private void ToolbarTimerCallback(object state)
		{
			// Captured before anything else so a later PrepareToolbar() call can end this pass.
			ulong	timerCounter	= _toolbarRunCounter;

			#region clear the actual timer

			// The timer is disposed first so the daily trigger does not fire again on its own; the
			// block at the end schedules the next run explicitly.
			if (_toolbarTimer != null) 
			{
				_toolbarTimer.Dispose();
				_toolbarTimer = null;
			}

			#endregion

			// Toolbar items are written only after integration has completed.
			Integrator.WaitForIntegrationCompleted ();

			bool prepareToolbar	= true;
			using (Configuration.ConfigurationSection configurationSection	= Configuration.GetSection(ModuleGUID, true))
			{
				// The "PrepareToolbar" setting defaults to true; when it is false, the pass skips
				// every user but still reschedules itself.
				prepareToolbar	= configurationSection.GetBoolean("PrepareToolbar", true);
			}
			
			if(prepareToolbar)
			{
				ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adInformation, "PrepareToolbar initializing");

				IUser[] users	= EngineBase.Current.UserDirectory.AllUsers;
				int count		= 0;
				int countTotal	= users.Length;

				// The estimate is half a second per user, matching the sleep below; 120 users log
				// "approximated execution time 60 seconds".
				ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adInformation, string.Format("PrepareToolbar initialized :: approximated execution time {0:0.##} seconds", countTotal * 0.5));

				// The loop ends at the last user, on Stop, or as soon as a newer PrepareToolbar()
				// call has changed the counter.
				for(; count != countTotal && !_stopping && (timerCounter == _toolbarRunCounter); count++)
				{
					IUser user		= users[count];

					if(user.UserType == USER_TYPE.EXCHANGE2000_MAILBOX ||
						user.UserType == USER_TYPE.EXCHANGE2000_PUBLICFOLDER)
					{
						// Users who are excluded, or who have neither filtering nor antivirus on,
						// get their configuration item deleted; every other Exchange user gets it
						// rewritten.
						if(!user.IncludeUser || (!user.FilterEnabled && !user.AntivirusEnabled))
							RemoveToolbar(user);
						else
							PrepareToolbar(user);

						// We don't want to hog the IO subsystem, so instead we
						// pause between each user
						if((count + 1) != countTotal)
							Thread.Sleep(500);
					}
				}

				ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adInformation, "PrepareToolbar completed");
			}

			#region start the timer again


			// Reschedules only when not stopping and when no PrepareToolbar() call created a new
			// timer during this pass, so two timers never exist at once.
			if (!_stopping && _toolbarTimer == null)
			{
				// The next run is 180 minutes later on the same hour-and-minute daily trigger; a
				// pass ending at 22:30 schedules 01:30.
				DateTime timerTime		= DateTime.Now.AddMinutes(180);
		        _toolbarTimer			= new TaskTimer(PellaLor.Enterprise.Tools.TaskTimer.TriggerRecurrence.Daily, timerTime.Hour, timerTime.Minute, false);
		        _toolbarTimer.Handler	= new TimerCallback(this.ToolbarTimerCallback);
		        _toolbarTimer.Start();
			}

			#endregion
		}

		/// <summary>
		/// Prepares the user's toolbar
		/// </summary>
		/// <param name="user">User to prepare toolbar for</param>
		public override bool PrepareToolbar(IUser user)
		{
			// Users that are skipped count as success, so the method returns false only when
			// writing or deleting the item failed.
			bool					result				= true;
			
			#region Preview checks. Abort operation if not fulfilled

			// Nothing is written for public folders, disabled accounts, or when toolbar data
			// preparation is switched off.
			if(user.UserType == USER_TYPE.EXCHANGE2000_PUBLICFOLDER || user.AccountDisabled || !mPrepareToolbarData)
				return result;
			if(user.UserType != USER_TYPE.EXCHANGE2000_MAILBOX)
				return result;

			#endregion

			ADODB.Connection		connection			= ADOObjectPool.Current.GetConnectionObject();
			connection.Provider							= "ExOLEDB.DataSource";

			string folderPath							= user.UserType == USER_TYPE.EXCHANGE2000_MAILBOX ? 
															ExchangePathHelper.FormatItemPath (	user.MailboxUsername,			user.MailboxDomainName, SEM_TOOLBAR_CONFIG) :
															ExchangePathHelper.FormatPublicFolderItemPath(user, SEM_TOOLBAR_CONFIG);

			ADODB.Record			record				= null;
			ADODB.Fields			fields				= null;

			try
			{
				lock (_toolbarSyncObject)
				{
					// In hosted mode a user without a user group (-1) gets the configuration item
					// removed instead of written.
					if(!Configuration.IsHosted ||
						(Configuration.IsHosted && user.UserGroupID != -1))
					{
						#region Retreive all user information

						IUserGroupConfiguration	userGroupConfig	= UserGroupConfiguration.GetUserGroupConfiguration(user.UserGroupID);
						StringCollection filtersOrder				= new StringCollection();
						IFilterManager		fm						= FilterManagerFactory.GetFilterManager(FilterManagerType.EMAIL);

						// Filter GUIDs are listed in processing order in "D" format;
						// GetUserSettings receives that list by reference and returns one settings
						// dictionary per position.
						foreach(Guid filterGUID in fm.FilterProcessingOrder)
						{
							filtersOrder.Add(filterGUID.ToString("D"));
						}

						StringDictionary[]	userSettings		= IDataManager.Current.GetUserSettings(user.UniqueID, ref filtersOrder);
						StringBuilder		config				= new StringBuilder (512);

						for(int count = 0, countTotal = userSettings.Length; count != countTotal; count++)
						{
							foreach(string keyName in userSettings[count].Keys)
							{
								// Each setting becomes a line of the form
								// "<filter>::<key>=<value>" followed by CRLF; the filter name is
								// taken from filtersOrder at the same index as the dictionary, so
								// the two must stay aligned.
								config.AppendFormat("{0}::{1}={2}\r\n", filtersOrder[count], keyName, userSettings[count][keyName]);
							}
						}

						// Make it possible to have a custom GUID pipe system.
						string moduleGUID					= ModuleGUID.ToString ("D");

						// Add the toolbar statistics as fake filters. That way they adhere to the
						// same structural layout as every other setting.
						PeriodicalStatistics	PS			= IDataManager.Current.GetPeriodUserStatistics(user.UniqueID, DateTime.MinValue, DateTime.MaxValue, user.UserGroupID);
						// The statistics lines use the data manager's module GUID as their key,
						// while the toolbar lines below use this module's GUID.
						string moduleGUID2					= IDataManager.Current.ModuleGUID.ToString ("D");
						long processed						= 0;
						long blocked						= 0;
						long userblocked					= 0;
						long userunblocked					= 0;
						object tmpCount						= DBNull.Value;

						foreach (DataRow row in PS.StatisticsData.Rows)
						{
							// A DBNull count is treated as 0 and the rest are summed across rows;
							// processed values of 10, DBNull and 5 give 15.
							processed						+= (tmpCount = row["processed"])		== DBNull.Value	? 0 : Convert.ToInt64(tmpCount);
							blocked							+= (tmpCount = row["blocked"])			== DBNull.Value	? 0 : Convert.ToInt64(tmpCount);
							userblocked						+= (tmpCount = row["userBlocked"])		== DBNull.Value	? 0 : Convert.ToInt64(tmpCount);
							userunblocked					+= (tmpCount = row["userUnBlocked"])	== DBNull.Value	? 0 : Convert.ToInt64(tmpCount);
						}

						config.AppendFormat("{0}::processed={1}\r\n"	, moduleGUID2, processed);
						config.AppendFormat("{0}::blocked={1}\r\n"		, moduleGUID2, blocked);
						config.AppendFormat("{0}::userblocked={1}\r\n"	, moduleGUID2, userblocked);
						config.AppendFormat("{0}::userunblocked={1}\r\n", moduleGUID2, userunblocked);

						// Null settings are omitted; an empty string is still written as a line
						// with no value.
						if(userGroupConfig.ToolbarImageUrl != null)
							config.AppendFormat("{0}::toolbarimgurl={1}\r\n", moduleGUID, userGroupConfig.ToolbarImageUrl);
						if(userGroupConfig.ToolbarMessage != null)
							config.AppendFormat("{0}::toolbarmsg={1}\r\n", moduleGUID, userGroupConfig.ToolbarMessage);
						if(userGroupConfig.ToolbarMessageUrl != null)
							config.AppendFormat("{0}::toolbarmsgurl={1}\r\n", moduleGUID, userGroupConfig.ToolbarMessageUrl);					

						string SEMimg		= userGroupConfig.GetSEMToolbarImageBase64();
						
						if(SEMimg != null)
						{
							config.AppendFormat("{0}::toolbarimg={1}\r\n", moduleGUID, SEMimg);
						}

						#endregion

						// The store is opened only after the text is built, so a failure while
						// collecting settings never leaves a half-written item.
						connection.Open(folderPath, "", "", -1);
						record				= ADOObjectPool.Current.GetRecordObject();

						connection.BeginTrans();
						// adCreateOverwrite replaces the previous configuration item, so each run
						// leaves exactly one item with the current text.
						record.Open(folderPath, connection, ADODB.ConnectModeEnum.adModeReadWrite, ADODB.RecordCreateOptionsEnum.adCreateOverwrite | ADODB.RecordCreateOptionsEnum.adCreateNonCollection, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");

						fields							= record.Fields;
						// The item is hidden and classed as a note message, and the whole
						// configuration text is stored as its plain text body.
						fields["http://schemas.microsoft.com/mapi/proptag/x67aa000b"].Value			= true;
						fields[FIELD_HIDDEN].Value													= true;
						fields[FIELD_CONTENTTYPE].Value												= "urn:content-classes:message";
						fields["http://schemas.microsoft.com/exchange/outlookfolderclass"].Value	= "IPM.Note";
						fields["urn:schemas:httpmail:textdescription"].Value						= config.ToString();

						fields.Update();
						record.Close();
						connection.CommitTrans();
					}
					else
					{
						// Here the connection is opened without a transaction, and the private
						// overload deletes the existing item.
						connection.Open(folderPath, "", "", -1);
						RemoveToolbar(folderPath, ref connection);
					}
				}
			}
			catch (Exception)
			{
				result					= false;
				try
				{
					connection.RollbackTrans();
				}
				catch {/*intentionally left blank*/}
			}
			finally
			{
				fields = null;

				ADOHelper.CloseRecord(ref record, true);
				ADOHelper.CloseConnection(ref connection, true);
			}
			return result;
		}

		/// <summary>
		/// Removes the toolbar UI from the user
		/// </summary>
		/// <param name="user">User to remove toolbar from</param>
		public override bool RemoveToolbar(IUser user)
		{
			bool					result				= true;
			// A disabled account returns true without touching the store.
			if (user.AccountDisabled)
			{
				return true;
			}

			ADODB.Connection		connection			= ADOObjectPool.Current.GetConnectionObject();
			connection.Provider							= "ExOLEDB.DataSource";

			string folderPath							= user.UserType == USER_TYPE.EXCHANGE2000_MAILBOX ? 
															ExchangePathHelper.FormatItemPath (	user.MailboxUsername,			user.MailboxDomainName, SEM_TOOLBAR_CONFIG) :
															ExchangePathHelper.FormatPublicFolderItemPath(user, SEM_TOOLBAR_CONFIG);

			try
			{
				lock (_toolbarSyncObject)
				{
					#region Delete toolbar

					connection.Open(folderPath, "", "", -1);									
					// The result comes from the private overload, so a missing configuration item
					// gives false.
					result				= RemoveToolbar(folderPath, ref connection);

					#endregion
				}
			}
			catch (Exception)
			{
				result					= false;
			}
			finally
			{
				ADOHelper.CloseConnection(ref connection, true);
			}

			return result;
		}

		/// <summary>
		/// Reads the toolbar message and deletes it
		/// </summary>
		/// <param name="path">Path to the message to delete</param>
		/// <param name="connection">Valid connection object</param>
		/// <returns></returns>
		private bool RemoveToolbar(string path, ref ADODB.Connection connection)
		{
			bool			result		= true;
			ADODB.Record	record		= null;
			try
			{
				// Re-entered when the caller already holds the lock, which is allowed for the same
				// thread.
				lock (_toolbarSyncObject)
				{
					record				= ADOObjectPool.Current.GetRecordObject();
					// adFailIfNotExists makes a missing item throw, which becomes a false result
					// instead of creating an empty item.
					record.Open(path, connection, ADODB.ConnectModeEnum.adModeReadWrite, ADODB.RecordCreateOptionsEnum.adFailIfNotExists, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
					// The second argument is ADO's Async flag, so the item is deleted before the
					// call returns.
					record.DeleteRecord(path, false);
				}
			}
			catch (Exception)
			{
				result		= false;
			}
			finally
			{
				ADOHelper.CloseRecord(ref record, true);
			}

			return result;
		}

		/// <summary>
		/// Lets the sink know that we're currently doing business
		/// </summary>
		/// <returns>true if the engine is alive, otherwise false</returns>
		public override bool IsAlive()
		{
			// The engine reports itself alive only while local integration is in the IntegrationOK
			// state.
			return _exchangeIntegrator.IntegrationState == INTEGRATION_STATE.IntegrationOK;
		}

		/// <summary>
		/// Acknowledges the last remote call
		/// </summary>
		/// <param name="state">Valid ACKNOWLEDGE_STATE</param>
		/// <param name="servername">Name of remote server</param>
		public override void Acknowledge(ACKNOWLEDGE_STATE state, string servername)
		{
			switch(state)
			{
				// A configuration request is ignored.
				case ACKNOWLEDGE_STATE.NeedConfig:
					return;
				case ACKNOWLEDGE_STATE.NeedUpdate:
				{
					IProxyExchangeClient	remoteserver	=  GetProxyClientReference(servername, MailServerRemotingPort);
					if(remoteserver != null)
					{
						try
						{
							byte[] updateContent			= null;
							// An update is pushed to the proxy client only when the update engine
							// yields the raw repair file.
							if(EngineBase.Current.UpdateEngine.GetRepairFileRaw(out updateContent))
							{
			                    _callAndWait.Invoke(true, false, new RunUpdateProxyDelegate(remoteserver.RunUpdate), updateContent);
							}
						}
						catch(Exception ex)
						{
							ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.FATAL);
						}	
					}
					break;
				}
				case ACKNOWLEDGE_STATE.NeedIntegration:
				{
                    IProxyExchangeClient remoteserver = GetProxyClientReference(servername, MailServerRemotingPort);
                    if (remoteserver != null)
                    {
                        // Unlike Integrate, the mailbox-store flag follows the local integration
                        // state and rescan is true.
                        _callAndWait.Invoke(true, false, new IntegrateProxyDelegate(remoteserver.Integrate),
                                            _exchangeIntegrator.IntegrationState == INTEGRATION_STATE.IntegrationOK,
                                            !_exchangeIntegrator.IsPublicFoldersDisabled,
                                            !_exchangeIntegrator.IsSMTPIntegrationDisabled,
                                            true);
                    }
					break;
				}
			}
		}

		/// <summary>
		/// Gets a list of accounts the proxy server can use to enumerate the
		/// Exchange/IIS infrastructure
		/// </summary>
		/// <param name="exponent">exponent to use for crypting the credentials</param>
		/// <param name="modulus">modulus to use for crypting the credentials</param>
		/// <returns>null if something went wrong, otherwise a string array containing username, password and domain crypted with the specified exponent and modulus</returns>
		public override string[] GetCOMCredentials(byte[] exponent, byte[] modulus)
		{
			// The three slots hold the service account's user name, password and domain, each
			// RSA-encrypted with the public key the caller supplies.
			string[] crendentialPair		= new string[3];
		
			try
			{
				string username, password, domain;
				EngineBase.Current.Security.GetUserAccountCredentials (out username, out password, out domain);
				
				System.Security.Cryptography.RSACryptoServiceProvider xPubkey	= PellaLor.Enterprise.Tools.Security.Cryptography.GetPublicKeyServiceProvider(exponent, modulus);

				crendentialPair[0]			= PellaLor.Enterprise.Tools.Security.Cryptography.AsymmetricEncryptString(username, xPubkey);
				crendentialPair[1]			= PellaLor.Enterprise.Tools.Security.Cryptography.AsymmetricEncryptString(password, xPubkey);
				crendentialPair[2]			= PellaLor.Enterprise.Tools.Security.Cryptography.AsymmetricEncryptString(domain, xPubkey);
			}
			catch
			{
				// Any failure returns null, never a partly filled array.
				crendentialPair				= null;
			}

			return crendentialPair;
		}

		/// <summary>
		/// Checks if the specified version number differs from the engine's version number
		/// </summary>
		/// <param name="versionnumber">Version number to check</param>
		/// <returns>true if the version numbers differ, otherwise false</returns>
		public override bool VersionCheck(string versionnumber)
		{
			// A plain ordinal string comparison: "1.2" and "1.2.0" count as different and return
			// true.
			return PellaLor.Enterprise.Configuration.SEMVersion != versionnumber;
		}

		/// <summary>
		/// Checks if the engine has internally integrated it's eventsinks into the penetrated MS components
		/// </summary>
		/// <returns></returns>
		public override bool[] IntegrationCheck()
		{
			bool[] response		= null;

			// Null when local integration is not OK; otherwise four flags, where [0] and [3] are
			// always true and [1] and [2] mirror the public-folder and SMTP settings.
			if(_exchangeIntegrator.IntegrationState == INTEGRATION_STATE.IntegrationOK)
			{
				response		= new bool[4];
                response[0] = true;
                response[1] = !_exchangeIntegrator.IsPublicFoldersDisabled;
                response[2] = !_exchangeIntegrator.IsSMTPIntegrationDisabled;
                response[3] = true;
			}
			return response;
        }
        
		/// <summary>
		/// Gets a proxy client reference for the specified exchange server
		/// </summary>
		/// <param name="servername">DNS name of exchange server</param>
		/// <param name="port">Port number server PellaLor.Enterprise Remoting is running on</param>
		/// <returns>IProxyExchangeClient</returns>
		private IProxyExchangeClient GetProxyClientReference(string servername, int port)
		{
			// Builds a tcp URL from the server name and port that ends with the same object name
			// this instance publishes itself under.
			return GetProxyClientReference (string.Format("tcp://{0}:{1}/PellaLorExServer", servername, port));
		}

		/// <summary>
		/// Gets a proxy client reference for the remote Exchange Server address
		/// </summary>
		/// <param name="address">Address</param>
		/// <returns>IProxyExchangeClient</returns>
		private IProxyExchangeClient GetProxyClientReference(string address)
		{
			IProxyExchangeClient result		= null;

			try
			{
				// Activator.GetObject creates a proxy without contacting the server, so an
				// unreachable peer shows up only when a method is first called on it.
				result			= Activator.GetObject(typeof(IProxyExchangeClient), address) as IProxyExchangeClient;

			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(ex);
				result			= null;
			}
			return result;
		}

		/// <summary>
		/// Registers a proxy Microsoft.Exchange.Oledb.DataSource
		/// </summary>
		/// <param name="servername">DNS name of exchange server</param>
		/// <returns>true if success otherwise false</returns>
		public override bool RegisterProxyExchangeClient(string servername)
		{
			bool response	= false;

			// Registration is accepted only when this installation is configured as a proxy
			// server; otherwise the method returns false.
			if (Configuration.IsProxyServer)
			{
				// Names are upper-cased so different spellings collapse to one entry, and a
				// repeated registration adds nothing but is logged again.
				servername	= servername.ToUpper();
				lock (_proxyExchangeClients)
				{
					if(!_proxyExchangeClients.Contains(servername))
						_proxyExchangeClients.Add(servername);
				}

				ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adOK, servername + " connected to this proxyserver");

				response				= true;
			}
			return response;
		}

		/// <summary>
		/// Deregisters a proxy Microsoft.Exchange.Oledb.DataSource
		/// </summary>
		/// <param name="servername">DNS name of exchange server to deregister</param>
		/// <returns>true if success otherwise false</returns>
		public override bool DeRegisterProxyExchangeClient(string servername)
		{
			try
			{
				ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adOK, servername + " disconnected from this proxyserver");
				lock (_proxyExchangeClients)
				{
					// Upper-cased to match how names are stored; removing a name that is not
					// listed has no effect, and the method always returns true.
					_proxyExchangeClients.Remove(servername.ToUpper());
				}
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.FATAL);
			}

			return true;
		}

		/// <summary>
		/// Publishes a message to the notification pool
		/// </summary>
		/// <param name="message">Message to publish</param>
		public override void WriteNotificationMessage(string message)
		{
			try
			{
				// Errors are swallowed so a remote caller never gets an exception from logging.
				NotificationManager.PublishMessage (message);
			}
			catch(Exception)
			{
				// Intentionally left blank :: Let it pass along
			}
		}

		/// <summary>
		/// Publish a message to the activity log pool
		/// </summary>
		/// <param name="activity">Activity type</param>
		/// <param name="status">Status of activity</param>
		/// <param name="message">Message to publish</param>
		public override void WriteActivityLogMessage(ACTIVITY_TYPE activity, STATUS_TYPE status, string message)
		{
			try
			{
				ActivityLog.LogActivityEvent(activity, status, message);
			}
			catch(Exception)
			{
				// Intentionally left blank :: Let it pass along
			}
		}

		/// <summary>
		/// Publish a message to the exception log pool
		/// </summary>
		/// <param name="message">Message to publish</param>
		/// <param name="pLogLevel">Exception log level</param>
		public override void WriteExceptionLogMessage(string message, int pLogLevel)
		{
			try
			{
				// The integer is cast straight to the enum, so a value that names no defined level
				// is passed through unchanged.
				ExceptionManager.Publish(new Exception ("SinkError: " + message), (EXCEPTION_LOG_LEVEL)pLogLevel);
			}
			catch(Exception)
			{
				// Intentionally left blank :: Let it pass along
			}
		}


		/// <summary>
		/// Checks if there already is a message with the specified messageID in the MessageInfoCache
		/// </summary>
        /// <param name="messageID">globaly unique messageid</param>
		/// <returns>1=in cache, 0 = not in cache, -1 = PellaLor.Enterprise disabled</returns>
		public override sbyte CheckMessageInCache(string messageID)
		{
            // Returns -1 when ExcludeScan is true, and otherwise 1 or 0 depending on whether the
            // cache holds the ID.
            sbyte returnValue = -1;
            if (!ExcludeScan())
            {
		        IMessageInfo messageInfo = EngineBase.Current.MessageInfoCache.GetMessageInfo(ref messageID);
		        if(messageInfo != null)
		        {
                    // On a hit, EnsureNonImminentCacheTimeout is called before this method's
                    // reference is disposed.
                    messageInfo.EnsureNonImminentCacheTimeout();
                    ((IDisposable)messageInfo).Dispose();
			        returnValue			= 1;
		        }
		        else
		        {
			        returnValue			= 0;
		        }
            }

			return returnValue;
		}

		/// <summary>
		/// Adds the specified message to the MessageInfoCache
		/// </summary>
        /// <param name="messageID">globaly unique messageid</param>
		/// <param name="content">Raw message contents</param>
		/// <param name="obscurificated">true if content is obscurificated</param>
		/// <returns>true if success, otherwise false</returns>
		public override bool AddMessageToCache(string messageID, byte[] content, bool obscurificated)
		{
		    bool returnValue		= true;
			try
			{
				// Content is saved under a new GUID-named ".tmp" file in the message work path, so
				// concurrent calls never share a file.
				string filePath		= Path.Combine(Configuration.MessageWorkPath, Guid.NewGuid().ToString("D") + ".tmp");
				// When the save reports failure nothing is cached and false is returned.
				if (MessageFileStore.SaveMessageContent(ref content, filePath, !obscurificated))
				{
					IMessageInfo messageInfo	= new MessageInfo(filePath, messageID);
					EngineBase.Current.MessageInfoCache.SetMessageInfo(ref messageID, ref messageInfo);
                    ((IDisposable)messageInfo).Dispose();
				}
				else
				{
					returnValue			= false;
				}
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(ex);
				returnValue			= false;
			}

			return returnValue;
		}

        /// <summary>
        /// Returns null when the message is skipped or an error occurs; otherwise a three-element
        /// array whose first or second slot holds the user's unique ID and whose third is "1" when
        /// this engine should take ownership of the message and "0" when the cache already holds
        /// it.
        /// </summary>
        public override string[] DoSinkProcessing(string messageUri, string messageID)
        {
            IMessageInfo messageInfo	= null;
            try
            {
                #region Check if it's ok start sinkprocessing
                // Nothing is done while ExcludeScan is true or the installation is blocked.
                if (!base.ExcludeScan() && !Configuration.InstallationBlocked)
                {
                    MessageLocation	emailLocation = new MessageLocation(messageUri, messageID);
                    // The owner must be known and included, and must have filtering on or
                    // antivirus on with the antivirus product installed.
                    if((emailLocation.User != null) && emailLocation.User.IncludeUser &&
                        (emailLocation.User.FilterEnabled || (emailLocation.User.AntivirusEnabled && Configuration.VIRUSfighterInstalled)))
                    {
						if(!Configuration.IsHosted ||
							(Configuration.IsHosted && emailLocation.User.UserGroupID != -1))
						{
							bool takeOwnershipOfMessage	= true;
							IMessageInfoCache messageInfoCache	= EngineBase.Current.MessageInfoCache;
							messageInfo						= messageInfoCache.GetMessageInfo(ref messageID);

							// A cache hit means the message was already handed over, so ownership
							// is not taken again.
							if(messageInfo != null)
							{
								messageInfo.EnsureNonImminentCacheTimeout();
								takeOwnershipOfMessage			= false;
							}

							MAILBOX_TYPE mailboxType	= emailLocation.User.MailboxType;
							// Forced sink processing and Exchange mailbox or public-folder owners
							// put the ID in slot 0; other mailbox types put it in slot 1.
							if(mForceSinkProcessing ||
								mailboxType == MAILBOX_TYPE.EXCHANGE2000_MAILBOX ||
								mailboxType == MAILBOX_TYPE.EXCHANGE2000_PUBLICFOLDER)
							{
								return new string[] {emailLocation.User.UniqueID, null, takeOwnershipOfMessage ? "1" : "0"};
							}
							else
							{
								return new string[] {null, emailLocation.User.UniqueID, takeOwnershipOfMessage ? "1" : "0"};
							}
						}
                    }
                }
                #endregion
            }
            catch(Exception ex)
            {
                ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.FATAL);
            }
	        finally
	        {
                // Runs on every path, including the returns above, so the cache reference is
                // always released.
                if(messageInfo != null)
                {
			        ((IDisposable)messageInfo).Dispose();
			        messageInfo	= null;
                }
	        }

            return null;
        }
    

        /// <summary>
        /// Returns the filter results from GetProcessResults, or null when the message cannot be
        /// handled or an error occurs.
        /// </summary>
        public override string[] ProcessSinkMessage2(string uniqueUserID, string messageUri, string messageID, string filename, bool isInternalEmail)
		{
            IMailMessage mailMessage    = null;
            IMessageInfo messageInfo    = null;
		    try
		    {
				// If we receive a nice new uniqueUserID then we should use that one
                MessageLocation emailLocation = new MessageLocation(uniqueUserID,  messageUri, messageID);

				MAILBOX_TYPE mailboxType	= emailLocation.User.MailboxType;
				if(mForceSinkProcessing ||
					mailboxType == MAILBOX_TYPE.EXCHANGE2000_MAILBOX ||
					mailboxType == MAILBOX_TYPE.EXCHANGE2000_PUBLICFOLDER)
				{
					IMessageInfoCache messageInfoCache	= EngineBase.Current.MessageInfoCache;
	                messageInfo						= messageInfoCache.GetMessageInfo(ref messageID);

                    // fail over. Probably an outbound message
				    if (messageInfo == null && filename != null)
				    {
						FileInfo newMailLocation	        = new FileInfo (filename);
						string newFileName = newMailLocation.DirectoryName + @"\" + Guid.NewGuid().ToString("D") + ".tmp";
						File.Move (filename, newFileName);
										
						messageInfo							= new MessageInfo(newFileName, messageID);
						messageInfoCache.SetMessageInfo(ref messageID, ref messageInfo);
				    }

    				if (messageInfo != null)
					{
                        mailMessage = new SinkMailMessage(emailLocation.User, messageID, isInternalEmail);
						if(mailMessage != null)
						{
                            // Filtering runs synchronously (async false), so the results are
                            // complete when they are read on the next line.
                            EngineBase.Current.FilterMessage(ref mailMessage, false);
                            return ((ISinkMailMessage)mailMessage).GetProcessResults();
						}
					}
				}
		    }
            catch(Exception ex)
            {
                ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.FATAL);
            }
            finally
            {
                if(mailMessage != null)
                {
                    ((IDisposable)mailMessage).Dispose();
				    mailMessage     = null;
                }
                if(messageInfo != null)
                {
    			    ((IDisposable)messageInfo).Dispose();
				    messageInfo     = null;
                }

				// After every call the credentials-changed flag is cleared and false is saved to
				// configuration with AcceptChanges.
				if(_comCredentialsChanged)
				{
					_comCredentialsChanged						= false;
					Configuration.ConfigurationSection configurationSection	= Configuration.GetSection(ModuleGUID, false);
					try
					{
						configurationSection.SetBoolean("COMCredentialsChanged", _comCredentialsChanged);
						configurationSection.AcceptChanges();
					}
					finally
					{
						if(configurationSection != null)
							configurationSection.Dispose();
					}
				}
            }
			return null;
        }

		/// <summary>
		/// Creates the PellaLor folder in the specified container
		/// </summary>
		/// <param name="path">Path to a container folder</param>
		public override void CreatePellaLorFolder(string path)
		{
		    string folderPath		= "";
		    string name				= "";
			// The path is split into a folder and an item name; the item name is not used.
			ExchangePathHelper.SplitPath(path, out folderPath, out name);
		    string parentPath		= ExchangePathHelper.GetParentFolderPath(folderPath);

			// The spam folder is created in the parent of that folder, not in the folder itself.
			ExchangePathHelper.CreateFolder(parentPath, ExchangePathHelper.SPAMFOLDER_NAME, false);
		}

		public override void MarkAsRead(string messageUri, bool isRead)
		{
			// At most two attempts, each preceded by a 500 ms sleep, so even a success waits half
			// a second; after two failures the change is dropped without any log.
			int tries				= 2;
			while(tries != 0)
			{
				System.Threading.Thread.Sleep(500);

				ADODB.Connection		connection	= null;
				ADODB.Record			record		= null;

				try
				{
					connection						= ADOObjectPool.Current.GetConnectionObject();
					connection.Provider=			                "ExOleDB.DataSource";

					connection.Open(messageUri, "", "", 0);
			
					record							= ADOObjectPool.Current.GetRecordObject();
					record.Open(messageUri, connection, ADODB.ConnectModeEnum.adModeReadWrite, ADODB.RecordCreateOptionsEnum.adFailIfNotExists, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");

					record.Fields[FIELD_READ].Value = isRead;
					record.Fields.Update();
				
					// Successful update. Stopping loop
					tries	= 0;
					break;
				}
				catch(Exception)
				{
					tries--;
				}
				finally
				{
					ADOHelper.CloseRecord(ref record, true);
					ADOHelper.CloseConnection(ref connection, true);
				}
			}
		}

        public override int DoSMTPCheck(string[] toAddrs, string fromAddrs)
        {
        	// Returns 0 without asking the SMTP processor while ExcludeScan is true or the
        	// installation is blocked.
        	if(base.ExcludeScan() || Configuration.InstallationBlocked)
        		return 0;

            return EngineBase.Current.SMTPProcessor.ShouldProcessMessage(ref toAddrs, ref fromAddrs);
        }

        public override string ProcessSMTPMessage(string messageID, string filename, string fromAddr, string[] toAddrs)
        {
            string body;
            FILTER_RESPONSE response = EngineBase.Current.SMTPProcessor.ProcessSMTPMessage(ref messageID, ref filename, ref fromAddr, ref toAddrs, out body);
            
			// The body produced by the processor is returned only for BLOCK or DELETE; every other
			// response returns an empty string.
			if (FILTER_RESPONSE.BLOCK == response || 
                FILTER_RESPONSE.DELETE == response)
            {
                return body;
            }

            return "";
        }

		/// <summary>
		/// Processes the specified message
		/// </summary>
		/// <param name="pMessageUri">Message URI as string</param>
        /// <param name="messageID">globaly unique messageid</param>
		public override void ProcessMessage(string pMessageUri, string messageID)
		{
			try
			{
				if(!base.ExcludeScan())
				{
					// The message location and owner are resolved on the calling thread, and only
					// the filtering is queued to the inbound thread pool.
					MessageLocation emailLocation = new MessageLocation(pMessageUri, messageID);
					if(emailLocation.User != null)
					{
						#region InternalProcessMessage + Inbound ThreadPool
						// An exception thrown on a pool thread reaches
						// InboundThreadPool_UnhandledException, not the catch below.
						InboundThreadPool.QueueUserWorkItem(new WaitCallback(InternalProcessMessage), emailLocation);
						#endregion
					}
					else
					{
						// Messages whose owner cannot be resolved are only logged, at the PARANOID
						// level.
						ExceptionManager.Publish(new Exception("User not found"), EXCEPTION_LOG_LEVEL.PARANOID);
					}
				}
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.FATAL);
			}
		}

		/// <summary>
		/// Processes a client message
		/// </summary>
		/// <param name="pMessageUri">Valid message uri</param>
		public override void ProcessClientMessage(string pMessageUri)
		{
			try
			{
				if(!base.ExcludeScan())
				{
					ClientMessageQueue.StartClientMessagesProcessing(pMessageUri);
				}
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(ex);
			}
		}

		/// <summary>
		/// Processes a timer message
		/// </summary>
		/// <param name="pTimerUri">Valid URI</param>
		public override void ProcessTimer(string pTimerUri)
		{
			try
			{
				if(!base.ExcludeScan())
				{
				#region Rescan

				// Store timer events only trigger the rescan checks, and those checks decide
				// whether anything runs.
				RescanStart();

				#endregion
				}
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.FATAL);
			}
		}

        public override IMailMessage GetMailMessage(IUser owner, string loadFromUri)
        {
			IMailMessage result			        = null;
			try
			{
				// A message object is built only when the owner's mailbox is on this server; any
				// other state, or a failure, returns null.
				if(owner.MailboxServerIsLocalServer == TriState.STATE_TRUE)
				{
                    result                      = new ExchangeMailMessageEx(owner, loadFromUri);
 				}
			}
		    catch 
		    {
		        if(result != null)
			    {
				    result.Dispose();
				    result	= null;
			    }
		    }

			return result;
        }
        #endregion

        #region private

        /// <summary>
		/// Internal MessageProcess layer
		/// </summary>
		private void InternalProcessMessage(object state)
		{
			// The pool callback receives the MessageLocation that ProcessMessage queued.
			InternalProcessMessage((MessageLocation)state);
		}

		/// <summary>
		/// Internal MessageProcess layer
		/// </summary>
		/// <param name="msgLocation">MessageLocation containing the message location</param>
		private void InternalProcessMessage(MessageLocation msgLocation)
        {
        	// Pool work filters with async true.
        	InternalProcessMessage(msgLocation, true);
        }
	        
        /// <summary>
		/// Internal MessageProcess layer
		/// </summary>
		/// <param name="msgLocation">MessageLocation containing the message location</param>
        /// <param name="async">true if async, otherwise false</param>
       	private void InternalProcessMessage(MessageLocation msgLocation, bool async)
		{
			IMailMessage mailMessage	= null;
            try
            {
                string msgURI               = msgLocation.MessageURI;
                string messageID            = msgLocation.MessageID;
                IUser user                  = msgLocation.User;
                
                if (user != null)
                {
                    // The owner needs filtering on, or antivirus on with the antivirus product
                    // installed.
                    if (user.FilterEnabled || (user.AntivirusEnabled && Configuration.VIRUSfighterInstalled))
                    {
					    try
					    {
						    mailMessage			= new ExchangeMailMessageEx(user, msgURI, messageID);
						    EngineBase.Current.FilterMessage(ref mailMessage, async);
					    }
					    catch
						{
							// Only the last URI segment is logged; a URI ending in
							// "/Inbox/Hello.EML" logs "Hello.EML".
							ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adMessageProcessed, STATUS_TYPE.adError, "Unable to process message. Message may have been moved or deleted. [" + msgURI.Substring(msgURI.LastIndexOf("/")+1) + "] ; Message-ID: " + messageID + " ; Sent to: " + user.MailboxUsername + "@" + user.MailboxDomainName);
						    if(mailMessage != null)
						    {
							    mailMessage				= null;
						    }
					    }
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionManager.Publish(ex);
                if(mailMessage != null)
                {
                    ((IDisposable)mailMessage).Dispose();
                    mailMessage = null;
                }
            }
        }
        #endregion

        #region Rescan
        /// <summary>
		/// Gets the status of current rescan process if one is running
		/// </summary>
        public override string RescanStatus
        {
            // Holds text such as "Scanning <user>" while a rescan runs, and "Not started" after
            // one completes.
            get { return mRescanStatus;}
        }

        /// <summary>
        /// Starts a full rescan of ALL users
        /// </summary>
		public override void StartRescan()
		{
			// A null list rescans all eligible users in the default unread-only mode.
			StartRescan(null, false);
		}

        /// <summary>
        /// Starts a rescan of all specified users
        /// </summary>
        /// <param name="userIDs">a list of userIDs to rescan</param>
        /// <param name="doScanAll">true if all messages in the past 10 days should be rescanned, otherwise false</param>
        public override void StartRescan(string[] userIDs, bool doScanAll)
        {
            if (mIsRescanDisabled)
            {
                throw new NotSupportedException("Rescan process has been disabled");
            }
			// The static flag is only tested here; it is set later, on the background thread, by
			// StartRescanInternal.
			if(sIsRescanRunning)
            {
                throw new Exception("Rescan process is already running");
            }
			if(userIDs == null)
			{
			    // With no user list, doScanAll is not passed on and the full rescan runs with
			    // false.
			    AsyncHelper.FireAndForget(new NoParamDelegate(this.StartRescanInternal));
			}
			else
			{
			    // The IDs are copied into an ArrayList to match the callback delegate, which turns
			    // them back into an array.
			    ArrayList arrList		= new ArrayList();
                foreach(string uniqueID in userIDs)
                {
                    arrList.Add(uniqueID);
                }

			    AsyncHelper.FireAndForget(new StartRescanInternalDelegate(this.StartRescanInternalCallback), arrList, doScanAll);
			}
		}

        /// <summary>
		/// Manually set off a rescan
		/// </summary>
        private void RescanStart()
		{
            bool doRescan			= true;
            if(mIsRescanDisabled)
            {
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adRescanStart, STATUS_TYPE.adWarning, "Rescan disabled - stopping initialization");
                doRescan			= false;
			}
			else if(!mRescanTimePeriodDisabled)
			{
				DateTime dt			= DateTime.Now;

				// Hours are compared as a window on the clock: a start of 2 and end of 5 allows
				// hours 2 to 4, while a start of 22 and end of 6 wraps past midnight and allows
				// 22, 23 and 0 to 5.
				if(mRescanTimePeriodStartIndex < mRescanTimePeriodEndIndex)
				{
					doRescan		= (mRescanTimePeriodStartIndex <= dt.Hour && dt.Hour < mRescanTimePeriodEndIndex);
				}
				else if(mRescanTimePeriodStartIndex > mRescanTimePeriodEndIndex)
				{
					doRescan		= (mRescanTimePeriodStartIndex <= dt.Hour || dt.Hour < mRescanTimePeriodEndIndex);
				}
				else if(mRescanTimePeriodStartIndex == mRescanTimePeriodEndIndex)
				{
					// Equal start and end allow only that single hour, with 24 treated as hour 0.
					if(mRescanTimePeriodStartIndex == 24)
					{
                        doRescan			= (dt.Hour == 0);
					}
					else
					{
                        doRescan			= (mRescanTimePeriodStartIndex == dt.Hour);
					}
				}
			}
            if(doRescan)
            {
		        if(!sIsRescanRunning)
                {
			        // The interval is in minutes since the last rescan; with 60, a last rescan at
			        // 09:00 and now 09:30, nothing starts and the alternate timer is started
			        // instead.
			        if(mRescanLastRescan <= DateTime.Now.AddMinutes(mRescanInterval*-1))
                    {
			            AsyncHelper.FireAndForget(new NoParamDelegate(this.StartRescanInternal));
                    }
                    else if(mRescanAlternateTimer != null)
                    {
                        mRescanAlternateTimer.Start();
                    }
		        }
            }
            else if(mRescanAlternateTimer != null)
            {
                mRescanAlternateTimer.Start();
            }
		}

        /// <summary>
        /// Called when we've stopped the internal timer
        /// </summary>
        private void StartRescanInternal()
        {
            StartRescanInternal(null, false);
        }

        /// <summary>
        /// Called when we've stopped the internal timer
        /// </summary>
        private void StartRescanInternalCallback(ArrayList arrList, bool doScanAll)
        {
            StartRescanInternal(arrList.ToArray(typeof(string)) as string[], doScanAll);
        }

        /// <summary>
        /// Called when we've stopped the internal timer
        /// </summary>
        private void StartRescanInternal(string[] userIDs, bool doScanAll)
        {
			// Returns before touching the flag or the timer while ExcludeScan is true.
			if(base.ExcludeScan())
				return;
			try
			{
				if(mRescanAlternateTimer != null)
				{
					// The alternate timer is stopped for the length of the run and restarted in
					// finally, so it cannot start an overlapping rescan.
					mRescanAlternateTimer.Stop();
				}

				mRescanStatus			= "Rescan starting";
				sIsRescanRunning		= true;

				ArrayList userUniqueIDs	= new ArrayList();
                if(userIDs == null)
                {
					// Every user with filtering or antivirus on is queued; IncludeUser and
					// disabled accounts are checked later in RescanMailbox.
					foreach(IUser user in EngineBase.Current.UserDirectory.AllUsers)
                    {
						if(user.FilterEnabled ||
							user.AntivirusEnabled)
							userUniqueIDs.Add(user.UniqueID);
                    }
                }
                else
                {
                    foreach(string userID in userIDs)
                    {
                        // IDs that resolve to no user are dropped without a log entry.
                        IUser user     = EngineBase.Current.UserDirectory.GetUserFromUniqueID(userID);
                        if(user != null)
                        {
							if(user.FilterEnabled ||
								user.AntivirusEnabled)
								userUniqueIDs.Add(userID);
                        }
                    }
                }
				
				ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adRescanStart, STATUS_TYPE.adOK, "Rescan process initialized. " + userUniqueIDs.Count + " waiting for rescan");
		
				foreach(string userID in userUniqueIDs)
				{
					// Users are rescanned one after another on this single background thread.
					RescanMailbox(userID, doScanAll);
				}

				ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adRescanStop, STATUS_TYPE.adOK, "Rescan process ended.");
				mRescanStatus			= "Not started";
			}
			catch(Exception ex)
			{
				ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adRescanStart, STATUS_TYPE.adOK, "Rescan process failed." + ex.Message);
			}
			finally
			{
				// The last-rescan time is set even after a failure, so the interval check waits a
				// full interval before the next attempt.
				mRescanLastRescan		= DateTime.Now;
				sIsRescanRunning		= false;

				if(mRescanAlternateTimer != null)
				{
					mRescanAlternateTimer.Start();
				}
			}
		}

		/// <summary>
		/// Rescans the inbox of the specified user
		/// </summary>
		/// <param name="pUniqueID">Unique user ID</param>
		/// <param name="doScanAll">true if all messages in the past 10 days should be rescanned, otherwise false</param>
		private void RescanMailbox(string pUniqueID, bool doScanAll)
		{
			int processed		= 0;
			int blocked			= 0;
			int ignored			= 0;
			int deleted			= 0;
		    IUser user	        = EngineBase.Current.UserDirectory.GetUserFromUniqueID(pUniqueID);
		    // Unknown, disabled and excluded users are skipped without a log entry.
		    if(user == null || user.AccountDisabled)
		    {
			    return;
		    }

		    if(!user.IncludeUser)
		        return;

            IUserGroupConfiguration ugc = UserGroupConfiguration.GetUserGroupConfiguration(user.UserGroupID);
			mRescanStatus				= "Scanning " + user.Username;

			ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adRescanStart, STATUS_TYPE.adOK, "Rescan started for user " + user.Username);
			ADODB.Connection	connection	= ADOObjectPool.Current.GetConnectionObject();

			connection.Provider				= "ExOLEDB.DataSource";
			try
			{
	            string folderPath               = "not initialized";
				try
				{
	                folderPath                  = user.UserType == USER_TYPE.EXCHANGE2000_MAILBOX ?
	                                                  ExchangePathHelper.FormatItemPath(user, "") :
	                                                  ExchangePathHelper.FormatPublicFolderItemPath(user, "");
					
					// Opened on the user's root folder; the inbox path is then worked out through
					// this connection.
					connection.Open(folderPath, "", "", -1);
				}
				catch (Exception ex)
				{
					ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adRescanStart, STATUS_TYPE.adError, "Failed to open user mailbox");
					throw new Exception("Failed to open user mailbox : " + user.Username, ex);
				}

				string inboxPath			= "";
				try
				{
	                // GetInboxPath receives the connection and root path, and the finally block
	                // takes the result from user.InboxPath.
	                GetInboxPath(user, ref connection, folderPath);
				}
				catch (Exception ex)
				{
					string message			= "Failed to get users inbox path : " + user.Username;
	                // The user is set to null so the finally block skips its own check and the
	                // method returns right after the connection is closed.
	                user                    = null;
					throw new Exception(message, ex);
				}
				finally
				{
	                if(user != null)
	                {
					    if ((inboxPath = user.InboxPath) == null)
					    {
						    throw new Exception("Failed to get users inbox path : " + user.Username);
					    }
	                }
				}

				// By default at most 20 unread messages are scanned, using the "RSC" and
				// "ScanRead" settings; a full scan sets the limit to -1 (none) and includes read
				// messages.
				int maxNumberMessagesToScan		= 20;
				bool doScanRead					= false;
				if(!doScanAll)
				{
					using(Configuration.ConfigurationSection configurationSection	= Configuration.GetSection(ModuleGUID, true))
					{
						maxNumberMessagesToScan	= configurationSection.GetInt32("RSC", 20);
						doScanRead				= configurationSection.GetBoolean("ScanRead", false);
					}
				}
				else
				{
					maxNumberMessagesToScan		= -1;
					doScanRead					= true;
				}

				string sql						= "";
				ADODB.Recordset recordset		= ADOObjectPool.Current.GetRecordSetObject();

				try
				{
					if(!doScanAll)
					{
						// create SQL
						sql		= string.Format("SELECT {0} FROM SCOPE('SHALLOW TRAVERSAL OF \"{1}\"') WHERE {2}{3}",
							string.Format("\"{0}\", \"{1}\", \"{2}\", \"{3}\"", FIELD_DISPLAY_NAME, FIELD_PERMANENT_URL, FIELD_RESCAN_COUNT, FIELD_CONTENTTYPE),
							inboxPath,
							string.Format("({0}\"{1}\"=False AND \"{2}\"=False) AND (\"{3}\" IS NULL OR CAST(\"{3}\" AS 'int')<5)", (doScanRead ? "" : string.Format("\"{0}\"=False AND ", FIELD_READ)), FIELD_HIDDEN, FIELD_IS_FOLDER, FIELD_RESCAN_COUNT),
							" ORDER BY \"DAV:creationdate\" DESC");
					}
					else
					{
						// create SQL
						sql		= string.Format("SELECT {0} FROM SCOPE('SHALLOW TRAVERSAL OF \"{1}\"') WHERE {2}{3}",
							string.Format("\"{0}\", \"{1}\", \"{2}\"", FIELD_DISPLAY_NAME, FIELD_PERMANENT_URL, FIELD_CONTENTTYPE),
							inboxPath,
							string.Format("(\"{0}\"=False AND \"{1}\"=False) AND \"DAV:creationdate\">=CAST(\"{2}\" AS 'dateTime')", FIELD_HIDDEN, FIELD_IS_FOLDER, DateTime.UtcNow.AddDays(-10).ToString("yyyy-MM-ddTHH:mm:00Z")),
							" ORDER BY \"DAV:creationdate\" DESC");
					}


					object ra;
					recordset		= connection.Execute(sql, out ra, 0);
					try
					{
						int recordCount = 0;
						// The counter rises on every row visited, including skipped non-message
						// rows, so with a limit of 20 the loop looks at no more than 20 rows; -1
						// never limits.
						while (!recordset.EOF &&
							((recordCount++ < maxNumberMessagesToScan && maxNumberMessagesToScan != -1)
							||
							maxNumberMessagesToScan == -1))
						{
							string permanentURL	= "";
							try
							{
								// Rows whose content class is not a message, such as calendar
								// items, are skipped.
								string conTyp	= recordset.Fields[FIELD_CONTENTTYPE].Value.ToString().ToLower();
								if(conTyp != "urn:content-classes:message")
								{
								    recordset.MoveNext();
								    continue;
								}

								permanentURL	= recordset.Fields[FIELD_PERMANENT_URL].Value.ToString();
							}
							catch(Exception ex)
							{
								ExceptionManager.Publish(new InvalidOperationException("Failed to get itemURI", ex), EXCEPTION_LOG_LEVEL.MAJOR);
								recordset.MoveNext();
								continue;
							}
						
							if (permanentURL != "")
							{
								IMailMessage mailMessage		= null;
							
								try
								{
		                            mailMessage                 = new ExchangeMailMessageEx(user, permanentURL);
								    if(mailMessage != null)
								    {
									    // The rescan count is raised before filtering, so an item
									    // drops out of the default query after five passes.
									    mailMessage.RescanCount = mailMessage.RescanCount + 1;
									    FILTER_RESPONSE result = EngineBase.Current.ProcessMessage(ref mailMessage);

		                                // BLOCK and DELETE both update the blocked statistics;
		                                // PASS only counts as ignored, and any other response
		                                // counts nowhere.
		                                if(result == FILTER_RESPONSE.BLOCK)
									    {
										    mailMessage.BlockMessage();
											Statistics.UpdateBlocked(mailMessage.Owner.UniqueID, mailMessage.SenderEmail, mailMessage.BlockedByFilterGUID, mailMessage.Owner.UserGroupID);
										    blocked++;
									    }
									    else if(result == FILTER_RESPONSE.DELETE)
									    {
										    mailMessage.DeleteMessage();
											Statistics.UpdateBlocked(mailMessage.Owner.UniqueID, mailMessage.SenderEmail, mailMessage.BlockedByFilterGUID, mailMessage.Owner.UserGroupID);
										    deleted++;
									    }
									    else if(result == FILTER_RESPONSE.PASS)
									    {
										    ignored++;
									    }

									    // The rescan header is set on every filtered message,
									    // whatever the result.
									    mailMessage.SetHeader("X-SEM-RESCAN", "1", false);
								    }
								}
								catch (Exception ex)
								{
		                            NameValueCollection gf		= new NameValueCollection (2);
		                            gf.Add	("UserInfo",    user.MailboxUsername + "@" + user.MailboxDomainName + " (" + pUniqueID + ")");
									gf.Add	("ItemURI",		    permanentURL);
									ExceptionManager.Publish(new InvalidOperationException("Failed to filter message", ex), EXCEPTION_LOG_LEVEL.FATAL, gf);
								}
								finally
								{
								    // Headers are written and the message counted as processed
								    // whenever the message object was created, even when filtering
								    // threw.
								    if(mailMessage != null)
								    {
									    mailMessage.WriteHeaders();
									    mailMessage.Dispose();
									    mailMessage				= null;
									    processed				++;
								    }
								}
							}
							recordset.MoveNext();
						}
					}
					catch (Exception ex)
					{
						ExceptionManager.Publish(new InvalidOperationException("Item enumeration failed", ex), EXCEPTION_LOG_LEVEL.FATAL);
					}
				}
				catch (Exception ex)
				{
					ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adRescanStart, STATUS_TYPE.adError, "Failed to query user inbox");
					// The failure is rethrown with the query text attached and is published as
					// MAJOR by the outer catch.
					throw new Exception("Failed to query user inbox. QuerySql: " + sql, ex);
				}
				finally
				{
					ADOHelper.CloseRecordSet(ref recordset, true);
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.MAJOR);
			}
			finally
			{
				ADOHelper.CloseConnection(ref connection, true);
			}

			// A null user here means the inbox lookup failed, so the cleanup and the summary log
			// are skipped.
			if(user == null)
				return;

	        // Delete all messages older than X days from the spam folder
	        if(mAutoDeleteAfter > -1)
	        {
				string moveFromFolder		= "";
                // Items are cleaned from the Junk E-mail folder when the user group's
                // post-processing flags include USE_PROBABLE_SPAM_FOLDER, and otherwise from the
                // product's spam folder.
                moveFromFolder              = ExchangePathHelper.FormatItemPath(user.MailboxUsername, user.MailboxDomainName, (ugc.PostProcessingAction & POSTPROCESSING.USE_PROBABLE_SPAM_FOLDER) == POSTPROCESSING.USE_PROBABLE_SPAM_FOLDER ? "Junk E-mail" : ExchangePathHelper.SPAMFOLDER_NAME);
				// The cut-off is midnight UTC a fixed number of days before today; with 7, items
				// created before midnight seven days ago are selected.
				string sql						= string.Format("select \"http://schemas.microsoft.com/exchange/permanenturl\", \"DAV:href\" from scope ('shallow traversal of \"{0}\"') WHERE \"DAV:isfolder\"=FALSE AND \"DAV:ishidden\"=FALSE and \"DAV:creationdate\" < CAST(\"" + DateTime.Today.AddDays(mAutoDeleteAfter*-1).ToString("yyyy-MM-dd") + "T00:00:00Z\" as 'dateTime')", moveFromFolder); 

				ADODB.Connection moveFolderCon		= ADOObjectPool.Current.GetConnectionObject();
				moveFolderCon.Provider				= "ExOLEDB.DataSource";

	            ADODB.Recordset foundItemsToMove    = ADOObjectPool.Current.GetRecordSetObject();
				try
				{
					moveFolderCon.Open(moveFromFolder, "", "", -1);
					foundItemsToMove.Open(sql, moveFolderCon, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, (int) ADODB.CommandTypeEnum.adCmdUnspecified);

					while (!foundItemsToMove.EOF)
					{
						// Each row is deleted and the cursor moved on; these deletions are added
						// to the same counter as rescan deletions.
						foundItemsToMove.Delete(ADODB.AffectEnum.adAffectCurrent);
						foundItemsToMove.MoveNext();
						deleted++;
					}
				}
				catch(Exception ex)
				{
					ExceptionManager.Publish(ex);
				}
				finally
				{
					try
					{
						// Closed explicitly first; an error there is ignored before the helper's
						// own close runs.
						foundItemsToMove.Close();
					}
					catch
					{
						// Not important
					}
					ADOHelper.CloseRecordSet(ref foundItemsToMove, true);
					ADOHelper.CloseConnection(ref moveFolderCon, true);
				}
	        }
	    
			// The summary counts this user's rescan results together with the spam-folder
			// deletions.
			ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adRescanStop, STATUS_TYPE.adOK, "Rescan completed for user "+user.Username+" ; processed="+processed+", blocked="+blocked+", ignored="+ignored+", deleted="+deleted);
		}

        protected override void RescanTimer_Elapsed(object sender)
        {
            // The base timer is routed through ProcessTimer, so it passes the same ExcludeScan
            // check and rescan-window logic as store timer events.
            this.ProcessTimer("http://internal");
        }
        #endregion

        #region event handlers
        private void InboundThreadPool_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Work-item exceptions from the inbound pool are published as MAJOR instead of ending
            // the process.
            ExceptionManager.Publish((Exception) e.ExceptionObject, EXCEPTION_LOG_LEVEL.MAJOR);
        }
        #endregion

        #region lifetime
        public override object InitializeLifetimeService()
        {
            // A null lifetime service gives the marshalled object an infinite lease, so remote
            // references to it never expire while it is published.
            return null;
        }
        #endregion
	}
}
