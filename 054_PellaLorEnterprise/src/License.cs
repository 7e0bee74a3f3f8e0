namespace PellaLor.Enterprise
{
    using ADODB;
    using Microsoft.Win32;
    using PellaLor.Enterprise.Data;
    using PellaLor.Enterprise.Diagnostics;
    using PellaLor.Enterprise.MailServer;
    using PellaLor.Enterprise.Tools;
    using PellaLor.Enterprise.Tools.Security;
    using PellaLor.Enterprise.Web.SEMConnect;
    using System;
    using System.Collections;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Channels;
    using System.Security.Cryptography;
    using System.ServiceProcess;
    using System.Threading;
    using System.Timers;
    using System.Web;

    /// <summary>
    /// Deriving from MarshalByRefObject makes .NET Remoting hand out references to this object
    /// rather than copies, so remote callers act on the same instance and its timers.
    /// </summary>
    public class License : MarshalByRefObject, IDisposable
    {
        // Methods
        public static string AddNewProductKey(string newProductKey, PRODUCTKEY_TYPE productKeyType)
        {
            // Static entry point to AddProductKey on the shared instance. When no instance exists
            // yet it returns the literal "Internal Error" rather than creating one, unlike Current
            // and Start.
            if (Instance != null)
            {
                return Instance.AddProductKey(newProductKey, productKeyType);
            }
            return "Internal Error";
        }
        /// <summary>
        /// Static switch read by the constructor. It must be set before the first instance is
        /// built, because a test instance skips hooking the timer handlers, enabling the timers and
        /// registering the sfproxy: prefix.
        /// </summary>
        internal static bool IsTest
        {
            get { return _isTest; }
            set { _isTest = value; }
        }
        /// <summary>
        /// Creates the shared instance on first read. Construction wires and enables both timers
        /// unless IsTest is set, but it does not run StartInternal's immediate module report and
        /// sign-in; those wait for the first timer period or an explicit Start.
        /// </summary>
        public static License Current
        {
            get
            {
                if (Instance == null)
                {
                    lock (typeof(License))
                    {
                        Instance = new License();
                    }
                }
                return Instance;
            }
        }
        /// <summary>
        /// Ensures an instance exists and then runs StartInternal on it. Calling Start on an
        /// existing instance fires another module report and sign-in at once.
        /// </summary>
        public static void Start()
        {
            if (Instance == null)
            {
                lock (typeof(License))
                {
                    Instance = new License();
                }
            }
            Instance.StartInternal();
        }

        private void StartInternal()
        {
            // System.Timers.Timer intervals are in milliseconds: 10,800,000 ms is three hours
            // between sign-ins and 21,600,000 ms is six hours between statistics uploads.
            Timer_SignIn.Interval = 1.08E+07;
            Timer_Statistics.Interval = 2.16E+07;
            Timer_SignIn.Enabled = true;
            Timer_Statistics.Enabled = true;
            // Both delegates return bool, and FireAndForget discards the result. Failures of these
            // first runs therefore show only through the logging inside UpdateModules and SignIn,
            // and Start returns before either call finishes.
            AsyncUpdateProducts = UpdateModules;
            AsyncHelper.FireAndForget(AsyncUpdateProducts);
            CommonAsync loginAsync = SignIn;
            AsyncHelper.FireAndForget(loginAsync);
        }

        /// <summary>
        /// Disposing disables both timers. Clearing Instance means the next Current, Start or
        /// static call that creates instances begins with fresh state: empty keys and a zero
        /// failure count.
        /// </summary>
        public static void Stop()
        {
            if (Instance != null)
            {
                lock (typeof(License))
                {
                    Instance.Dispose();
                    Instance = null;
                }
            }
        }
        /// <summary>
        /// Returns null, not an empty collection, when no instance exists. Callers must check for
        /// that.
        /// </summary>
        public static ProductKeyCollection GetProductKeys()
        {
            if (Instance != null)
            {
                return Instance.ProductKeys;
            }
            return null;
        }
        /// <summary>
        /// The public parameter order is (reseller, name, email), but SetPartnerInfo takes
        /// (reseller, email, name), so the last two arguments are swapped on purpose in the call
        /// below. With no instance it throws InvalidProgramException instead of creating one.
        /// </summary>
        public static void AssignPartnerInfo(string resellerEmail, string consultantName, string consultantEmail)
        {
            if (Instance != null)
            {
                Instance.SetPartnerInfo(resellerEmail, consultantEmail, consultantName);
            }
            else
            {
                throw new InvalidProgramException("Failed to connect to licensing");
            }
        }
        /// <summary>
        /// With no instance it throws InvalidProgramException, mirroring AssignPartnerInfo.
        /// </summary>
        public static void UnAssignPartnerInfo()
        {
            if (Instance != null)
            {
                Instance.RemovePartnerInfo();
            }
            else
            {
                throw new InvalidProgramException("Failed to connect to licensing");
            }
        }
        /// <summary>
        /// A null lifetime service gives the remoting lease no expiry. A remote reference to this
        /// object then stays usable for as long as the hosting process runs.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
        // Constructors
        internal License()
        {
            // A test instance returns here. Its two timers exist but are neither hooked nor
            // enabled, and no sfproxy: prefix is registered.
            if (_isTest) return;

            // Without a SynchronizingObject the Elapsed handlers run on thread-pool threads.
            // AutoReset true makes each timer fire repeatedly at its interval rather than once.
            this.Timer_SignIn.Elapsed += new ElapsedEventHandler(this.Timer_SignIn_Elapsed);
            this.Timer_SignIn.AutoReset = true;
            this.Timer_Statistics.Elapsed += new ElapsedEventHandler(this.Timer_Statistics_Elapsed);
            this.Timer_Statistics.AutoReset = true;
            // This is a process-wide setting. Every HTTP request from this process sends its body
            // without first waiting for a 100-Continue reply from the server or an intervening
            // proxy.
            ServicePointManager.Expect100Continue = false;
            // Registers the sfproxy: scheme so that WebRequest creation for such URLs goes through
            // SOAPRelayProxyCreator, built with ProxyLicenseServer. Every fallback attempt that
            // rewrites http: to sfproxy: depends on this registration having run.
            WebRequest.RegisterPrefix("sfproxy:", new Web.SOAP.SOAPRelayProxyCreator(Configuration.ProxyLicenseServer));
            // These are the same three- and six-hour periods that StartInternal sets. Enabling the
            // timers here means any non-test instance, however it was created, already runs both
            // schedules.
            this.Timer_SignIn.Interval = 1.08E+07;
            this.Timer_Statistics.Interval = 2.16E+07;
            this.Timer_SignIn.Enabled = true;
            this.Timer_Statistics.Enabled = true;
        }

        // Properties
        private ProductKeyCollection ProductKeys
        {
            get
            {
                // Reading under _syncObject makes this getter wait while SignIn, which holds the
                // same lock, is clearing and refilling the keys.
                lock (_syncObject)
                {
                    return mProductKeys;
                }
            }
        }

        /// <summary>
        /// Compares the mailbox counts granted by active keys with the mailboxes that have each
        /// feature enabled, and after enough consecutive over-limit runs turns the feature off for
        /// the surplus. SignIn calls it right after refreshing the keys. Every exception is
        /// published and swallowed, so a failure here never fails the sign-in.
        /// </summary>
        private void ValidateProductKeys()
        {
            try
            {
                // Set whenever any user row is switched off, so the toolbar is rebuilt once at the
                // end rather than once per feature.
                bool turnitofffilterforsomeone = false;
                // The over-limit counter is reloaded from its persisted setting, so consecutive
                // runs are counted across service restarts. A missing or empty setting leaves the
                // in-memory value as it is.
                string errors = IDataManager.Current.GetSEMSetting("licenseErrors");
                if (errors != null && errors.Length > 0)
                {
                    _licenseErrors = Convert.ToInt32(errors);
                }
                ProductKey[] keys = mProductKeys.ActiveKeys();
                long userMailboxCount = 0;
                long virusMailboxCount = 0;
                // Only mailbox keys and antivirus keys add capacity; other key types are ignored.
                // Example: active mailbox keys for 50 and 25 mailboxes give userMailboxCount 75.
                foreach (ProductKey key in keys)
                {
                    if (key.Type == PRODUCTKEY_TYPE.adMailboxKey)
                        userMailboxCount += key.MailboxCount;
                    else if (key.Type == PRODUCTKEY_TYPE.adVIRUSfighterKey)
                        virusMailboxCount += key.MailboxCount;
                }
                long usersEnabled = EngineBase.Current.UserDirectory.FilterEnabledUsers;
                long antivirusUsers = EngineBase.Current.UserDirectory.AntivirusEnabledUsers;
                // One counter covers both limits. It rises by one when either limit is exceeded
                // (the antivirus limit only when that component is installed) and drops to 0 only
                // when neither is.
                if (usersEnabled > userMailboxCount || (antivirusUsers > virusMailboxCount && Configuration.VIRUSfighterInstalled))
                {
                    _licenseErrors++;
                }
                else
                {
                    _licenseErrors = 0;
                }
                if (usersEnabled > userMailboxCount)
                {
                    // The warning is logged and sent as a notification on every over-limit run,
                    // before any enforcement.
                    ExceptionManager.PublishMessage("You have " + usersEnabled.ToString() + " PellaLor enabled mailboxes, but only " + userMailboxCount.ToString() + " mailbox licences.", EventLogEntryType.Warning);
                    NotificationManager.PublishMessage("You have " + usersEnabled.ToString() + " PellaLor enabled mailboxes, but only " + userMailboxCount.ToString() + " mailbox licences.");
                    // Enforcement begins once the counter exceeds 10, that is, on the eleventh
                    // consecutive over-limit check. With sign-ins only from the three-hour timer,
                    // that is 30 hours after the first warning.
                    if (_licenseErrors > 10)
                    {
                        // Example: 120 enabled mailboxes against 100 licensed gives 20 mailboxes
                        // to switch off.
                        long disableStats = usersEnabled - userMailboxCount;
                        Administration.Administration admin = new Administration.Administration();
                        UserListEx list = admin.GetUserList();
                        // Hosted installations exclude rows whose UserGroupID is -1 from the
                        // candidates. Rows are switched off in the order Select returns them.
                        DataRow[] users = list.User.Select(!Configuration.IsHosted ? "FilterEnabled=true" : "FilterEnabled=true AND UserGroupID<>-1");
                        // The loop stops early when fewer candidate rows exist than the surplus,
                        // so at most users.Length rows change. The logged count is still the full
                        // surplus.
                        for (int i = 0; i != disableStats; i++)
                        {
                            if (i >= users.Length) break;
                            users[i]["FilterEnabled"] = false;
                            turnitofffilterforsomeone = true;
                        }
                        // The edited flags take effect only once the whole list is written back
                        // through SetUserList.
                        admin.SetUserList(list);

                        ExceptionManager.PublishMessage("Due to missing licenses SEM has disabled PellaLor filtering on " + disableStats + " mailboxes", EventLogEntryType.Error);
                        ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adError, "Due to missing licenses SEM has disabled PellaLor filtering on " + disableStats + " mailboxes");
                        NotificationManager.PublishMessage("Due to missing licenses SEM has disabled PellaLor filtering on " + disableStats + " mailboxes");
                    }
                }
                if (Configuration.VIRUSfighterInstalled && antivirusUsers > virusMailboxCount)
                {
                    ExceptionManager.PublishMessage("You have " + antivirusUsers.ToString() + " VIRUSfighter enabled mailboxes, but only " + virusMailboxCount.ToString() + " mailbox licences.", EventLogEntryType.Warning);
                    NotificationManager.PublishMessage("You have " + antivirusUsers.ToString() + " VIRUSfighter enabled mailboxes, but only " + virusMailboxCount.ToString() + " mailbox licences.");
                    if (_licenseErrors > 10)
                    {
                        // Same procedure as for mailbox filtering, applied to the antivirus flag
                        // and its separate surplus. Example: 30 antivirus users against 25
                        // licences switches 5 off.
                        long disableStats = antivirusUsers - virusMailboxCount;
                        Administration.Administration admin = new Administration.Administration();
                        UserListEx list = admin.GetUserList();
                        DataRow[] users = list.User.Select(!Configuration.IsHosted ? "AntivirusEnabled=true" : "AntivirusEnabled=true AND UserGroupID<>-1");
                        for (int i = 0; i != disableStats; i++)
                        {
                            if (i >= users.Length) break;
                            users[i]["AntivirusEnabled"] = false;
                            turnitofffilterforsomeone = true;
                        }
                        admin.SetUserList(list);

                        ExceptionManager.PublishMessage("Due to missing licenses SEM has disabled VIRUSfighter filtering on " + disableStats + " mailboxes", EventLogEntryType.Error);
                        ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adError, "Due to missing licenses SEM has disabled VIRUSfighter filtering on " + disableStats + " mailboxes");
                        NotificationManager.PublishMessage("Due to missing licenses SEM has disabled VIRUSfighter filtering on " + disableStats + " mailboxes");
                    }
                }
                // The reset happens after both branches. A run that crosses the threshold can
                // therefore switch off both features before the count starts again from 0.
                if (_licenseErrors > 10)
                {
                    _licenseErrors = 0;
                }
                if (turnitofffilterforsomeone)
                {
                    // The toolbar is rebuilt only when at least one row was actually changed in
                    // this run.
                    EngineBase.Current.MailServer.PrepareToolbar();
                }
                // The value is persisted after every run so the next run, even in a new process,
                // resumes the count.
                IDataManager.Current.SetSEMSetting("licenseErrors", Convert.ToString(_licenseErrors));
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Medium);
            }
        }

        /// <summary>
        /// Builds the description of this installation that accompanies server calls. It returns
        /// null, after publishing the error, if any configuration or engine read throws.
        /// </summary>
        private static InstallationInfo GetInstallationInfo()
        {
            InstallationInfo installation = new InstallationInfo();
            try
            {
                installation.Identity = Configuration.Identity;
                installation.MachineKey = Configuration.MachineKey;
                installation.ContactEmail = Configuration.Email;
                installation.ContactCompany = Configuration.Company;
                installation.ContactName = Configuration.Contact;
                installation.Clients = ((EngineBase.Current != null) ? ((EngineBase.Current.UserDirectory != null) ? EngineBase.Current.UserDirectory.FilterEnabledUsers : -2) : -1);
                installation.AntivirusInstalled = Configuration.VIRUSfighterInstalled;
                installation.AntivirusClients = ((EngineBase.Current != null) ? ((EngineBase.Current.UserDirectory != null) ? EngineBase.Current.UserDirectory.AntivirusEnabledUsers : -2) : -1);
                installation.OWAPluginInstalled = Configuration.OWAPluginInstalled;
                installation.OWAPluginVersion = Configuration.OWAVersion;
                // A new GUID per call makes this a per-request nonce. Callers accept a reply only
                // if its Verification equals Hasish(this value + Identity), so a reply computed
                // for a different request does not match.
                installation.Verification = Cryptography.Hasish(installation.Identity + Guid.NewGuid().ToString("D"));
                installation.Is64Bit = Configuration.Is64Bit;
                installation.FrameworkVersion = Configuration.FrameworkVersion;
                installation.IsHosted = Configuration.IsHosted;
            }
            catch (Exception exp)
            {
                ExceptionManager.Publish(exp, EXCEPTION_LOG_LEVEL.Medium);
                installation = null;
            }
            return installation;
        }

        /// <summary>
        /// Asks the server which updates exist for one product family. It never returns null: an
        /// empty array comes back when setup throws or both attempts fail.
        /// </summary>
        internal UpdateResponseInfo[] GetUpdateInfo(int languageLCID, ProductTypeEnum productType)
        {
            UpdateResponseInfo[] products = null;
            try
            {
                string productVersion = null;
                // Each upgrade type reports the same installed version as its base type. Any other
                // product type leaves the version null, which the next check turns into "0000".
                switch (productType)
                {
                    case ProductTypeEnum.Core:
                    case ProductTypeEnum.CoreUpgrade:
                        productVersion = Configuration.CoreVersion;
                        break;

                    case ProductTypeEnum.SEM:
                    case ProductTypeEnum.SEMUpgrade:
                        productVersion = Configuration.SEMVersion;
                        break;

                    case ProductTypeEnum.OWAToolbar:
                    case ProductTypeEnum.OWAToolbarUpgrade:
                        productVersion = Configuration.OWAVersion;
                        break;
                }
                // An empty or missing version is sent as "0000", so the server always receives a
                // non-empty version string.
                if ((productVersion == null) || (productVersion.Length == 0))
                {
                    productVersion = "0000";
                }
                UpdateRequestInfo requestInfo = new UpdateRequestInfo();
                requestInfo.FrameworkVersion = Configuration.FrameworkVersion;
                requestInfo.ProductType = productType;
                requestInfo.ProductVersion = productVersion;
                requestInfo.UserLanguageLCID = languageLCID;
                requestInfo.Installation = GetInstallationInfo();
                using (SEMConnection25 conn = new SEMConnection25())
                {
                    conn.Url = Configuration.LicenseServer;
                    WebProxy proxy = Configuration.GetProxy();
                    if (proxy != null)
                    {
                        conn.Proxy = proxy;
                    }
                    // There are two attempts: first the configured URL, then the same URL with
                    // "http:" replaced by "sfproxy:". A URL without that exact text, such as one
                    // starting with https:, is retried unchanged.
                    for (int i = 0; i != 2; i++)
                    {
                        try
                        {
                            products = conn.GetUpdateInfo(requestInfo);
                            break;
                        }
                        catch (Exception exp)
                        {
                            products = null;
                            ExceptionManager.Publish(exp, EXCEPTION_LOG_LEVEL.Medium);
                            // The scheme is rewritten only after the first failure. After the
                            // second failure the loop ends with products null and the method
                            // returns an empty array.
                            if (i + 1 != 2)
                            {
                                conn.Url = conn.Url.Replace("http:", "sfproxy:");
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                products = null;
                ExceptionManager.Publish(exp, EXCEPTION_LOG_LEVEL.Medium);
            }
            if (products != null)
            {
                return products;
            }
            return new UpdateResponseInfo[0];
        }

        /// <summary>
        /// Registers a toolbar account for a client SID. It returns the server's account ID, or -1
        /// when setup throws or both attempts fail.
        /// </summary>
        public int CreateToolbarAccountID(string clientSID, string secretPwd, PellaLor.Enterprise.MailServer.ToolbarTypeEnum toolbarType)
        {
            try
            {
                using (SEMConnection25 conn = new SEMConnection25())
                {
                    conn.Url = Configuration.LicenseServer;
                    WebProxy proxy = Configuration.GetProxy();
                    if (proxy != null)
                    {
                        conn.Proxy = proxy;
                    }
                    // The installation info is built once and sent unchanged with both attempts.
                    InstallationInfo installation = GetInstallationInfo();
                    for (int i = 0; i != 2; i++)
                    {
                        try
                        {
                            // The public key is fetched anew on each attempt as two hex strings:
                            // the modulus first, then the exponent. Both the client SID and this
                            // installation's Identity are encrypted with that key before being
                            // sent.
                            string[] key = conn.GetPublicKey();
                            byte[] modulus = CommonFunc.ConvertHexStringToBytes(key[0]);
                            byte[] exponent = CommonFunc.ConvertHexStringToBytes(key[1]);
                            string ownerField = Cryptography.AsymmetricEncryptString(clientSID, modulus, exponent);
                            string secretField = Cryptography.AsymmetricEncryptString(Configuration.Identity, modulus, exponent);
                            return conn.CreateToolbarUser(ownerField, secretField, (byte)toolbarType, installation);
                        }
                        catch (Exception)
                        {
                            // Errors from an attempt are not published; they only trigger the
                            // switch to the sfproxy: URL. Only the outer catch publishes.
                            if (i + 1 != 2)
                            {
                                conn.Url = conn.Url.Replace("http:", "sfproxy:");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            return -1;
        }

        /// <summary>
        /// Signs in, refreshes product keys, enforces mailbox limits and stores partner details,
        /// and returns true only when all of that completed. The whole exchange runs under
        /// _syncObject, so a timer-driven sign-in and a startup sign-in run one after the other
        /// rather than together.
        /// </summary>
        public bool SignIn()
        {
            bool success = true;
            // The state is captured before taking the lock so the finally block can tell whether
            // this call recovered from a failure left by an earlier call.
            RemoteConnectionState prevState = _remoteConnState;
            lock (_syncObject)
            {
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adInformation, "Login initialized");

                try
                {
                    // Create connectionobject
                    using (SEMConnection25 conn = new SEMConnection25())
                    {
                        conn.Url = Configuration.LicenseServer;
                        WebProxy proxy = Configuration.GetProxy();
                        if (proxy != null)
                        {
                            conn.Proxy = proxy;
                        }

                        // Retrieve environmental settings.
                        InstallationInfo installation = GetInstallationInfo();
                        SignInResultInfo resultInfo = null;
                        // Without installation info there is nothing to send. The throw lands in
                        // the outer catch, which logs the failure and returns false.
                        if (installation == null)
                        {
                            throw new Exception("Could not retrieve Installation information");
                        }

                        for (int i = 0; i != 2; i++)
                        {
                            try
                            {
                                // Resetting success on each attempt keeps a failure on the direct
                                // URL from marking the proxy attempt as failed.
                                success = true;
                                resultInfo = conn.SignIn(installation);
                            }
                            catch (Exception exp)
                            {
                                success = false;
                                bool abort = false;
                                // A blocked installation is recognised by the exception message,
                                // compared case-insensitively. It sets InstallationBlocked and
                                // returns false at once, without trying the proxy URL and without
                                // touching the keys.
                                if (exp.Message.ToLower() == "sem_installation_blocked")
                                {
                                    ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adError, "Installation has been blocked - contact PellaLor support for further information");
                                    Configuration.InstallationBlocked = true;

                                    ExceptionManager.PublishMessage("PellaLor installation has been blocked - contact PellaLor support for further information", EventLogEntryType.Error);
                                    NotificationManager.PublishMessage("PellaLor installation has been blocked - contact PellaLor support for further information");
                                    return success;
                                }

                                ExceptionManager.Publish(exp, EXCEPTION_LOG_LEVEL.Important);
                                // connectionFailures counts failed sign-in attempts across timer
                                // runs and is reset as soon as any call returns a reply. More than
                                // 50 stops the "PellaLor" service, and if the service cannot be
                                // stopped through the service controller, the engine is stopped
                                // directly.
                                if (++connectionFailures > 50)
                                {
                                    ExceptionManager.PublishMessage("PellaLor failed to connect to the license server more than 50 times and will now shut down.\nIf the problem persists please contact PellaLor support.\nhttp://www.vendor.example", EventLogEntryType.Error);
                                    abort = true;
                                }
                                // When aborting, the service named in the controller call is
                                // stopped. If the service controller throws, the engine is stopped
                                // directly instead. Either way the method returns false.
                                if (abort)
                                {
                                    try
                                    {
                                        using (ServiceController sc = new ServiceController("PellaLor"))
                                        {
                                            if (sc != null)
                                            {
                                                sc.Stop();
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        success = false;
                                        EngineBase.Current.Stop();
                                    }
                                    return success;
                                }
                            }
                            connectionFailures = 0;
                            // Any reply code other than 200 counts as a failure. It is published,
                            // sent as a notification and queued in mCommunicationErrors as "code:
                            // message".
                            if (success && resultInfo.Results.Code != 200)
                            {
                                success = false;
                                Exception exp = new HttpException(404, resultInfo.Results.Code + ": " + resultInfo.Results.Message);
                                ExceptionManager.Publish(exp, EXCEPTION_LOG_LEVEL.Important);
                                NotificationManager.PublishMessage(exp.Message);
                                mCommunicationErrors.Add(resultInfo.Results.Code + ": " + resultInfo.Results.Message);

                                // Returning here means the proxy URL is not tried and the stored
                                // keys and registry values stay as they were.
                                if (resultInfo.Results.Code == -235)
                                {
                                    // this means that this computer is not licensed properly, so don't even start
                                    try
                                    {
                                        ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adShutdown, STATUS_TYPE.adInformation, resultInfo.Results.Message);
                                        using (ServiceController sc = new ServiceController("PellaLor"))
                                        {
                                            if (sc != null)
                                            {
                                                sc.Stop();
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        success = false;
                                        EngineBase.Current.Stop();
                                    }
                                    return success;
                                }
                            }
                            // The verification hash is checked only when the code was 200. A
                            // mismatch fails the attempt and queues "-1024: Verification failed".
                            if (success && resultInfo.Results.Verification != Cryptography.Hasish(installation.Verification + Configuration.Identity))
                            {
                                success = false;
                                Exception exp = new SystemException("Server communication verification failed");
                                ExceptionManager.Publish(exp, EXCEPTION_LOG_LEVEL.Important);
                                NotificationManager.PublishMessage(exp.Message);
                                mCommunicationErrors.Add("-1024: Verification failed");
                            }

                            // After a first failure the state becomes FAILED and the loop retries
                            // on the sfproxy: URL. After the second failure it returns false,
                            // leaving keys, registry and limits untouched.
                            if (!success)
                            {
                                _remoteConnState = RemoteConnectionState.FAILED;
                                if (i + 1 != 2)
                                {
                                    conn.Url = conn.Url.Replace("http:", "sfproxy:");
                                    ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adInformation, "Failed to SignIn - trying alternative proxy url");
                                }
                                else
                                {
                                    return success;
                                }
                            }
                            else
                            {
                                // OK is recorded here so the finally block can detect a
                                // FAILED-to-OK transition.
                                _remoteConnState = RemoteConnectionState.OK;
                                break;
                            }
                        }
                        // Errors queued by a failed first attempt are discarded once an attempt
                        // succeeds.
                        mCommunicationErrors.Clear();

                        // fill productkeys with information
                        mProductKeys.Clear();
                        // The registry section is cleared first, so afterwards it holds exactly
                        // the keys in this reply. Each key is stored as a value named after the
                        // product key, holding that key's data.
                        using (Configuration.ConfigurationSection cs = Configuration.GetSection("Software\\PellaLor\\Enterprise\\Licensing", false, false))
                        {
                            cs.Clear();
                            foreach (ProductKeyInfo key in resultInfo.ProductKeys)
                            {
                                // The in-memory collection is parsed from the same key data
                                // written to the registry, so the two match after a successful
                                // sign-in.
                                mProductKeys.Add(ProductKey.Parse(key.ProductKey, key.ProductKeyData));
                                cs.SetString(key.ProductKey, key.ProductKeyData);
                            }

                            cs.AcceptChanges();

                        }
                        // This runs only after the keys are replaced, so the limits are checked
                        // against the server's current grant, and it runs while _syncObject is
                        // still held.
                        ValidateProductKeys();
                        // Partner registry values are written only when the reply names a partner
                        // ID.
                        if (resultInfo.Partner != null && resultInfo.Partner.PartnerID != null)
                        {
                            using (Configuration.ConfigurationSection cs2 = Configuration.GetSection("Software\\PellaLor\\Installation\\Partner", false, false))
                            {
                                cs2.SetString("ConsultantID", resultInfo.Partner.PartnerID);
                                cs2.SetString("ConsultantContact", resultInfo.Partner.Contact);
                                cs2.SetString("Consultant", resultInfo.Partner.Company);
                                cs2.SetString("ConsultantEmail", resultInfo.Partner.Email);
                                cs2.AcceptChanges();
                            }
                        }

                        Configuration.CustomerId = resultInfo.Partner.PartnerID;
                        success = true;
                    }
                }
                catch (Exception exp)
                {
                    NotificationManager.PublishMessage("The SignIn procedure failed with the following message: " + exp.Message);
                    ExceptionManager.Publish(exp, EXCEPTION_LOG_LEVEL.Important);
                    ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adError, "Login failed: " + exp.Message);
                    success = false;
                }
                finally
                {
                    // The recovery notice is sent only when an earlier call left the state FAILED
                    // and this call reached OK, telling users that earlier error notifications no
                    // longer apply.
                    if (prevState == RemoteConnectionState.FAILED && _remoteConnState == RemoteConnectionState.OK)
                    {
                        NotificationManager.PublishMessage("Login succeeded - previous error messages can be ignored");
                    }
                }
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adInformation, "Login completed");
            }
            return success;
        }

        /// <summary>
        /// Submits a new product key to the server. It returns a message for display in every case
        /// instead of throwing: "Product key added" on success, otherwise the server's message, an
        /// exception message or a fixed failure text.
        /// </summary>
        public string AddProductKey(string newProductKey, PRODUCTKEY_TYPE productKeyType)
        {
            try
            {
                using (SEMConnection25 conn = new SEMConnection25())
                {
                    conn.Url = Configuration.LicenseServer;
                    WebProxy proxy = Configuration.GetProxy();
                    if (proxy != null)
                    {
                        conn.Proxy = proxy;
                    }

                    InstallationInfo installation = GetInstallationInfo();
                    SignInResultInfo resultInfo = null;
                    for (int i = 0; i != 2; i++)
                    {
                        bool success = true;
                        try
                        {
                            // The key type is sent as the integer value of its enum member.
                            resultInfo = conn.AddProductKey(installation, newProductKey, Convert.ToInt32(productKeyType));
                            success = true;
                        }
                        catch (Exception exp)
                        {
                            success = false;
                            ExceptionManager.Publish(exp, EXCEPTION_LOG_LEVEL.Important);
                            // If the second attempt throws, the exception's own message becomes
                            // the return value.
                            if (i + 1 == 2)
                            {
                                return exp.Message;
                            }
                        }
                        if (success && resultInfo.Results.Code != 200)
                        {
                            success = false;
                            ExceptionManager.Publish(new HttpException(404, resultInfo.Results.Code + ": " + resultInfo.Results.Message));
                            mCommunicationErrors.Add(resultInfo.Results.Code + ": " + resultInfo.Results.Message);

                            // Code -210 returns the server's message immediately, without the
                            // proxy retry. Other non-200 codes are retried once on the sfproxy:
                            // URL.
                            if (resultInfo.Results.Code == -210)
                            {
                                return resultInfo.Results.Message;
                            }
                            if (i + 1 == 2)
                            {
                                return resultInfo.Results.Message;
                            }
                        }
                        else if (success && resultInfo.Results.Verification != Cryptography.Hasish(installation.Verification + Configuration.Identity))
                        {
                            success = false;
                            ExceptionManager.Publish(new SystemException("Secure communication verification failed"));
                            mCommunicationErrors.Add("-1024: Verification failed");
                            if (i + 1 == 2)
                            {
                                return "Secure communication verification failed";
                            }
                        }
                        if (!success)
                        {
                            if (i + 1 != 2)
                            {
                                conn.Url = conn.Url.Replace("http:", "sfproxy:");
                                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adInformation, "Failed to AddProductKey - trying alternative proxy url");
                            }
                            else
                            {
                                return "Failed to communicate with the license server";
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    mCommunicationErrors.Clear();
                    // Adding an antivirus key while the use state is 0 moves it to 1. Any other
                    // state is left unchanged.
                    if (productKeyType == PRODUCTKEY_TYPE.adVIRUSfighterKey && Configuration.VIRUSfighterFenvonixUseState == 0)
                    {
                        Configuration.VIRUSfighterFenvonixUseState = 1;
                    }
                    // fill productkeys with information
                    mProductKeys.Clear();
                    // The in-memory keys are replaced from the reply. Unlike SignIn, this method
                    // neither rewrites the registry copy nor runs ValidateProductKeys, so those
                    // catch up on the next sign-in.
                    foreach (ProductKeyInfo key in resultInfo.ProductKeys)
                    {
                        mProductKeys.Add(ProductKey.Parse(key.ProductKey, key.ProductKeyData));
                    }

                    if (resultInfo.Partner != null && resultInfo.Partner.PartnerID != null)
                    {
                        using (Configuration.ConfigurationSection cs2 = Configuration.GetSection("Software\\PellaLor\\Installation\\Partner", false, false))
                        {
                            cs2.SetString("ConsultantID", resultInfo.Partner.PartnerID);
                            cs2.SetString("ConsultantContact", resultInfo.Partner.Contact);
                            cs2.SetString("Consultant", resultInfo.Partner.Company);
                            cs2.SetString("ConsultantEmail", resultInfo.Partner.Email);
                            cs2.AcceptChanges();
                        }
                    }
                    return "Product key added";
                }
            }
            catch (Exception exp)
            {
                ExceptionManager.Publish(exp, EXCEPTION_LOG_LEVEL.Important);
                return "Failed to add product key. " + exp.Message;
            }
        }

        /// <summary>
        /// Reports the installed DLLs and two platform dependencies to the server. It returns true
        /// when the server accepted the report with a verified reply.
        /// </summary>
        public bool UpdateModules()
        {
            bool success = true;
            ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adInformation, "Module Update initialized");
            try
            {
                using (SEMConnection25 conn = new SEMConnection25())
                {
                    conn.Url = Configuration.LicenseServer;
                    WebProxy proxy = Configuration.GetProxy();
                    if (proxy != null)
                    {
                        conn.Proxy = proxy;
                    }
                    InstallationInfo installation = GetInstallationInfo();
                    ArrayList list = new ArrayList();
                    try
                    {
                        DirectoryInfo info = new DirectoryInfo(Configuration.AssemblyPath);
                        FileInfo[] details = info.GetFiles("*.dll");
                        foreach (FileInfo detail in details)
                        {
                            ModuleInfo mi = new ModuleInfo();
                            mi.Filename = detail.Name;
                            mi.Date = detail.CreationTime;
                            try
                            {
                                mi.Version = FileVersionInfo.GetVersionInfo(detail.FullName).FileVersion;
                                if (mi.Version.Length == 0)
                                {
                                    mi.Version = "0.0.0.0";
                                }
                            }
                            catch
                            {
                                mi.Version = "0.0.0.0";
                            }
                            list.Add(mi);
                        }
                    }
                    catch (Exception exp)
                    {
                        // An inventory failure is logged, and the report then carries whatever
                        // modules were listed before the error.
                        ExceptionManager.Publish(exp, EXCEPTION_LOG_LEVEL.Important);
                        success = false;
                    }
                    ModuleInfo[] modules = (list.ToArray(typeof(ModuleInfo)) as ModuleInfo[]);
                    // There are two fixed entries: the mail server version ("0" when none is
                    // configured), and the operating system product name and version from the
                    // Windows NT CurrentVersion registry key.
                    DependencyInfo[] dependencies = new DependencyInfo[2];
                    try
                    {
                        dependencies[0] = new DependencyInfo();
                        dependencies[0].Name = "Microsoft Exchange Server";
                        string exchVer = Configuration.ExchangeVersionNumber;
                        dependencies[0].Version = ((exchVer.Length == 0) ? "0" : exchVer);

                        RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion");
                        dependencies[1] = new DependencyInfo();
                        dependencies[1].Name = key.GetValue("ProductName", "").ToString();
                        dependencies[1].Version = key.GetValue("CurrentVersion").ToString();
                        key.Close();
                        key = null;
                    }
                    catch (Exception exp)
                    {
                        ExceptionManager.Publish(exp, EXCEPTION_LOG_LEVEL.Important);
                        success = false;
                    }
                    CommunicationResultInfo results = null;
                    for (int i = 0; i != 2; i++)
                    {
                        try
                        {
                            // success is reset before each attempt, so only the server exchange
                            // decides the return value. Inventory or dependency errors above are
                            // logged but do not on their own make the method return false.
                            success = true;
                            results = conn.UpdateProductInfo(installation, modules, dependencies);
                        }
                        catch (Exception exp)
                        {
                            ExceptionManager.Publish(exp, EXCEPTION_LOG_LEVEL.Important);
                            success = false;
                            if (i + 1 == 2)
                            {
                                return success;
                            }
                        }
                        // The code and verification checks follow the same pattern as in SignIn: a
                        // failure queues an error, the first failure moves to the sfproxy: URL and
                        // the second returns false.
                        if (success && results.Code != 200)
                        {
                            ExceptionManager.Publish(new HttpException(404, results.Code + ": " + results.Message), EXCEPTION_LOG_LEVEL.Important);
                            mCommunicationErrors.Add(results.Code + ": " + results.Message);
                            success = false;

                            if (i + 1 == 2)
                            {
                                return success;
                            }
                        }
                        else if (success && results.Verification != Cryptography.Hasish(installation.Verification + Configuration.Identity))
                        {
                            ExceptionManager.Publish(new SystemException("Server communication verification failed"), EXCEPTION_LOG_LEVEL.Important);
                            mCommunicationErrors.Add("-1024: Verification failed");
                            success = false;

                            if (i + 1 == 2)
                            {
                                return success;
                            }
                        }
                        if (!success)
                        {
                            if (i + 1 != 2)
                            {
                                conn.Url = conn.Url.Replace("http:", "sfproxy:");
                                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adInformation, "Failed to Update Modules - trying alternative proxy url");
                            }
                            else
                            {
                                return success;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    // Errors from a failed first attempt are discarded once the report is
                    // accepted.
                    mCommunicationErrors.Clear();
                    ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adInformation, "Update Modules completed");
                }
            }
            catch (Exception exp)
            {
                ExceptionManager.Publish(exp, EXCEPTION_LOG_LEVEL.Important);
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adError, "Update Modules failed." + exp.Message);
                success = false;
            }
            return success;
        }

        // fields
        private readonly object _syncObject = new object();
        /// <summary>
        /// Replaced wholesale by SignIn and AddProductKey from server replies; read by
        /// ValidateProductKeys and the ProductKeys getter.
        /// </summary>
        private ProductKeyCollection mProductKeys = new ProductKeyCollection();
        /// <summary>
        /// Collects "code: message" texts from rejected or unverifiable replies. Every successful
        /// exchange clears it, so it only holds errors from attempts since the last success.
        /// </summary>
        private ArrayList mCommunicationErrors = new ArrayList();

        // methods
        public bool UpdateStatistics()
        {
            // Sends per-filter totals of all recorded statistics. It returns true only when the
            // server accepted them with a verified reply.
            bool success = true;
            ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adInformation, "Update Statistics initialized");
            try
            {
                using (SEMConnection25 conn = new SEMConnection25())
                {
                    conn.Url = Configuration.LicenseServer;
                    WebProxy proxy = Configuration.GetProxy();
                    if (proxy != null)
                    {
                        conn.Proxy = proxy;
                    }
                    InstallationInfo installation = GetInstallationInfo();
                    ArrayList list = new ArrayList();
                    // The full date range is requested, so each upload carries all-time totals
                    // rather than figures since the previous upload.
                    PeriodicalStatistics result = Statistics.GetPeriodStatistics(DateTime.MinValue, DateTime.MaxValue, false, Int32.MinValue);
                    String last = null, current = null;
                    long processed = 0, blocked = 0, ignored = 0, userblocked = 0, userunblocked = 0;
                    // Sorting by FilterGUID places each filter's rows next to each other, so a
                    // single pass can total one filter at a time.
                    DataRow[] results = result.StatisticsData.Select("", "FilterGUID");
                    for (int i = 0, length = results.Length; i != length; i++)
                    {
                        DataRow row = results[i];
                        current = row["FilterGUID"].ToString();
                        // The first row opens the first group.
                        if (last == null)
                        {
                            last = current;
                        }
                        if (last == current)
                        {
                            processed += Convert.ToInt64(row["Processed"]);
                            blocked += Convert.ToInt64(row["Blocked"]);
                            ignored += Convert.ToInt64(row["Ignored"]);
                            userblocked += Convert.ToInt64(row["UserBlocked"]);
                            userunblocked += Convert.ToInt64(row["UserUnBlocked"]);
                        }
                        // Worked example of the grouping: with rows A(1), A(2), B(5) for
                        // Processed, the two A rows sum to 3. At row B, group A is emitted with 3
                        // and the counters restart from B's 5. When the final row belongs to the
                        // open group, that group is emitted including the final row.
                        if (last != current || i + 1 == length)
                        {
                            FilterStatisticsInfo stat = new FilterStatisticsInfo();
                            // When a GUID change triggered this block, the finished group belongs
                            // to last; otherwise current equals last.
                            stat.FilterGUID = (last != current) ? last : current;
                            stat.Processed = processed;
                            stat.Blocked = blocked;
                            stat.Ignored = ignored;
                            stat.UserBlocked = userblocked;
                            stat.UserUnBlocked = userunblocked;
                            list.Add(stat);

                            processed = Convert.ToInt64(row["Processed"]);
                            blocked = Convert.ToInt64(row["Blocked"]);
                            ignored = Convert.ToInt64(row["Ignored"]);
                            userblocked = Convert.ToInt64(row["UserBlocked"]);
                            userunblocked = Convert.ToInt64(row["UserUnBlocked"]);
                            last = current;
                        }
                    }
                    FilterStatisticsInfo[] filterStatistics = (list.ToArray(typeof(FilterStatisticsInfo)) as FilterStatisticsInfo[]);
                    CommunicationResultInfo results2 = null;
                    for (int i = 0; i != 2; i++)
                    {
                        try
                        {
                            success = true;
                            // Domain statistics are sent as an empty array; only per-filter totals
                            // are reported.
                            results2 = conn.UpdateStatistics(installation, filterStatistics, new DomainStatistics[0]);
                        }
                        catch (Exception exp)
                        {
                            ExceptionManager.Publish(exp, EXCEPTION_LOG_LEVEL.Important);
                            success = false;

                            if (i + 1 == 2)
                            {
                                return success;
                            }
                        }
                        if (success && results2.Code != 200)
                        {
                            ExceptionManager.Publish(new HttpException(404, results2.Code + ": " + results2.Message));
                            mCommunicationErrors.Add(results2.Code + ": " + results2.Message);
                            success = false;

                            if (i + 1 == 2)
                            {
                                return success;
                            }
                        }
                        else if (success && results2.Verification != Cryptography.Hasish(installation.Verification + Configuration.Identity))
                        {
                            ExceptionManager.Publish(new SystemException("Server communication verification failed"));
                            mCommunicationErrors.Add("-1024: Verification failed");
                            success = false;

                            if (i + 1 == 2)
                            {
                                return success;
                            }
                        }
                        if (!success)
                        {
                            if (i + 1 != 2)
                            {
                                conn.Url = conn.Url.Replace("http:", "sfproxy:");
                                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adInformation, "Failed to Update Statistics - trying alternative proxy url");
                            }
                            else
                            {
                                return success;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    mCommunicationErrors.Clear();
                    ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adInformation, "Update Statistics Completed");
                }
            }
            catch (Exception exp)
            {
                ExceptionManager.Publish(exp, EXCEPTION_LOG_LEVEL.Important);
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adError, "Update Statistics failed. " + exp.Message);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Writes the consultant's name and email into the partner registry section. Other partner
        /// values, such as ConsultantID, are left as they are.
        /// </summary>
        private void SetPartnerInfo(string resellerEmail, string consultantEmail, string consultantName)
        {
            using (Configuration.ConfigurationSection cs = Configuration.GetSection("Software\\PellaLor\\Installation\\Partner", false, false))
            {
                cs.SetString("Consultant", consultantName);
                cs.SetString("ConsultantEmail", consultantEmail);
                cs.AcceptChanges();
            }
        }

        private void RemovePartnerInfo()
        {
        }

        /// <summary>
        /// Uploads crash-dump data together with its MD5 hash. Unlike the other server calls, it
        /// tries the sfproxy: URL first and falls back to the direct http: URL. It returns the
        /// server's answer from the last attempt, or false if that attempt threw.
        /// </summary>
        public bool SendMiniDump(string id, byte[] data, bool finished)
        {
            bool success = true;
            using (SEMConnection25 conn = new SEMConnection25())
            {
                conn.Url = Configuration.LicenseServer;
                WebProxy proxy = Configuration.GetProxy();
                if (proxy != null)
                {
                    conn.Proxy = proxy;
                }

                conn.Url = conn.Url.Replace("http:", "sfproxy:");

                MD5 md5 = new MD5CryptoServiceProvider();
                // The checksum is computed once and sent unchanged with both attempts.
                byte[] checksum = md5.ComputeHash(data);
                for (int i = 0; i != 2; i++)
                {
                    try
                    {
                        success = conn.ReceiveMiniDumpEx(id, data, checksum, finished);
                    }
                    catch
                    {
                        success = false;
                    }
                    if (success)
                    {
                        break;
                    }
                    if (i + 1 == 2)
                    {
                        break;
                    }
                    // After a failed relay attempt the URL is switched back to the direct http:
                    // scheme for the second try.
                    conn.Url = conn.Url.Replace("sfproxy:", "http:");
                }
            }
            return success;
        }

        /// <summary>
        /// Asks the server to cancel a dump transfer for the given id, with the same proxy-first
        /// order as SendMiniDump. Errors are swallowed and nothing is returned, so a cancel that
        /// fails twice goes unnoticed.
        /// </summary>
        public void CancelMiniDumpTransfer(string id)
        {
            using (SEMConnection25 conn = new SEMConnection25())
            {
                conn.Url = Configuration.LicenseServer;
                WebProxy proxy = Configuration.GetProxy();
                if (proxy != null)
                {
                    conn.Proxy = proxy;
                }

                conn.Url = conn.Url.Replace("http:", "sfproxy:");

                for (int i = 0; i != 2; i++)
                {
                    bool success;
                    try
                    {
                        conn.CancelMiniDumpReceive(id);
                        success = true;
                    }
                    catch
                    {
                        success = false;
                    }
                    if (success)
                    {
                        break;
                    }
                    if (i + 1 == 2)
                    {
                        break;
                    }
                    conn.Url = conn.Url.Replace("sfproxy:", "http:");
                }
            }
        }

        /// <summary>
        /// Queues SignIn without waiting for it. Only a failure to queue the call is published
        /// here; SignIn reports its own errors.
        /// </summary>
        internal void BeginLogin()
        {
            try
            {
                AsyncHelper.FireAndForget(new CommunicationDelegate(SignIn));
            }
            catch (Exception exp)
            {
                ExceptionManager.Publish(exp, EXCEPTION_LOG_LEVEL.Important);
            }
        }

        /// <summary>
        /// Queues UpdateStatistics the same way; its bool result is dropped.
        /// </summary>
        internal void BeginUpdateStatistics()
        {
            try
            {
                AsyncHelper.FireAndForget(new CommunicationDelegate(UpdateStatistics));
            }
            catch (Exception exp)
            {
                ExceptionManager.Publish(exp, EXCEPTION_LOG_LEVEL.Important);
            }
        }

        /// <summary>
        /// The work goes to the shared Instance rather than to this object, and a new instance is
        /// created if Instance is null when the timer fires.
        /// </summary>
        private void Timer_SignIn_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (Instance == null)
                {
                    Instance = new License();
                }
                Instance.BeginLogin();
            }
            catch (Exception exp)
            {
                ExceptionManager.Publish(exp, EXCEPTION_LOG_LEVEL.Important);
            }
        }

        /// <summary>
        /// Same pattern for the six-hourly statistics upload.
        /// </summary>
        private void Timer_Statistics_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (Instance == null)
                {
                    Instance = new License();
                }
                Instance.BeginUpdateStatistics();
            }
            catch (Exception exp)
            {
                ExceptionManager.Publish(exp, EXCEPTION_LOG_LEVEL.Important);
            }
        }

        /// <summary>
        /// Disposing only disables both timers; a sign-in or upload already running carries on to
        /// completion.
        /// </summary>
        public void Dispose()
        {
            if (!IsDisposed)
            {
                Timer_SignIn.Enabled = false;
                Timer_Statistics.Enabled = false;
            }
        }

        // Nested Types
        private enum RemoteConnectionState : byte
        {
            OK,
            FAILED
        }

        private delegate void TimerProc(IntPtr hWnd, uint nMsg, int nIDEvent, int dwTime);
        /// <summary>
        /// Matches the bool-returning, parameterless signature of SignIn and UpdateModules, which
        /// StartInternal hands to FireAndForget.
        /// </summary>
        private delegate bool CommonAsync();
        // Fields
        private System.Timers.Timer Timer_SignIn = new System.Timers.Timer();
        private System.Timers.Timer Timer_Statistics = new System.Timers.Timer();
        /// <summary>
        /// The shared instance behind all static members and both timer handlers.
        /// </summary>
        private static License Instance;
        private bool IsDisposed = false;
        /// <summary>
        /// Starts as OK, so a first successful sign-in posts no recovery notice.
        /// </summary>
        private RemoteConnectionState _remoteConnState = RemoteConnectionState.OK;

        private static bool _isTest = false;
        private CommonAsync AsyncUpdateProducts;
        private int connectionFailures;
        /// <summary>
        /// Consecutive over-limit count used by ValidateProductKeys, mirrored to the
        /// "licenseErrors" setting after each run.
        /// </summary>
        private int _licenseErrors;
    }
}
