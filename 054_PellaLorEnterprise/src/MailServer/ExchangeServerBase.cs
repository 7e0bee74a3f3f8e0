using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Diagnostics;
using System.Resources;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Web;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Tools.COM.ADO;
using PellaLor.Enterprise.Tools.IO;
using PellaLor.Enterprise.Tools.Service;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.MailServer
{
    /// <summary>
    /// Exchange module functionality for version 2007 and above
    /// </summary>
    public abstract class ExchangeServerBase : MarshalByRefObject, IMailServer, IProxyExchangeServer
    {
        #region Members

        /// <summary>
        /// Collection of interface methods for COM &amp; SMTP integration
        /// </summary>
        protected IExchangeIntegrator _exchangeIntegrator = new ExchangeIntegrator();

        internal static readonly Guid MODULE_GUID = new Guid("{E000835D-EEFB-41e2-AFEA-D77C7795C78D}");
        protected bool _comCredentialsChanged = false;

        /// <summary>
        /// Variable for autodelete interval
        /// </summary>
        protected int mAutoDeleteAfter = -1;

        /// <summary>
        /// Private variable to store RescanStatus value
        /// </summary>
        protected string mRescanStatus = "Not started";

        /// <summary>
        /// Timer rescan interval in minutes
        /// </summary>
        protected int mRescanInterval = 60;

        /// <summary>
        /// Last rescan time
        /// </summary>
        protected DateTime mRescanLastRescan = DateTime.MinValue;

        /// <summary>
        /// Should disable time period
        /// </summary>
        protected bool mRescanTimePeriodDisabled = true;

        /// <summary>
        /// Rescan time period start time
        /// </summary>
        protected short mRescanTimePeriodStartIndex = 0, mRescanTimePeriodEndIndex = 24;

        /// <summary>
        /// Should disable rescan
        /// </summary>
        protected bool mIsRescanDisabled;

        /// <summary>
        /// COM has its own timer disabled and the alternative must be used
        /// </summary>
        protected TaskTimer mRescanAlternateTimer;

        /// <summary>
        /// Exclude processing during time period
        /// </summary>
        protected bool mExcludeScan;

        /// <summary>
        /// Start hour index of the exclude processing period
        /// </summary>
        protected short mExcludeScanTimePeriodStartIndex, mExcludeScanTimePeriodEndIndex = 1;

        /// <summary>
        /// Day index of the exclude processing period (Sunday-Saturday)
        /// ... 0 = not used.
        /// </summary>
        protected short mExcludeScanTimePeriodDayIndex;

        /// <summary>
        /// Is processing excluded during previous time check?
        /// </summary>
        protected bool mLastExcludeState;

        /// <summary>
        /// Variable for preparing toolbar data
        /// </summary>
        protected bool mPrepareToolbarData = true;

        /// <summary>
        /// Variable for writing pellalor headers into outlook messages
        /// </summary>
        protected bool mWriteHeaders = true;

        /// <summary>
        /// Variable for debugging ... if true the module will force module code instead of sink
        /// </summary>
        protected bool mForceSinkProcessing = true;

        #endregion Members

        #region Interface
        
        /// <summary>
        /// Gets the integration singleton class
        /// </summary>
        public IExchangeIntegrator Integrator
        {
            get { return _exchangeIntegrator; }
        }

        /// <summary>
        /// The short name of the Module
        /// </summary>
        public string ModuleShortName
        {
            get { return "MSEXSM"; }
        }

        /// <summary>
        /// The description of the Module
        /// </summary>
        public string ModuleDescription
        {
            get { return "Microsoft Exchange Server Module for PellaLor Enterprise"; }
        }

        /// <summary>
        /// The full name of the Module
        /// </summary>
        public string ModuleFullName
        {
            get { return "Microsoft Exchange Server Module"; }
        }

        /// <summary>
        /// The unique GUID of the Module
        /// </summary>
        public Guid ModuleGUID
        {
            get { return MODULE_GUID; }
        }

        /// <summary>
        /// Gets the settings of the Module
        /// </summary>
        /// <returns>The setting values in a dataset</returns>
        public DataSet GetSettings()
        {
            // Getting the section read-only is enough to build the dataset; SetSettings asks for
            // it with write access.
            using (Configuration.ConfigurationSection cs = Configuration.GetSection(ModuleGUID, true))
                return cs.BuildDataSet(true);
        }

        /// <summary>
        /// Sets the settings of the Module
        /// </summary>
        /// <param name="pSettings">The setting values in a dataset</param>
        public void SetSettings(DataSet pSettings)
        {
            using (Configuration.ConfigurationSection cs = Configuration.GetSection(ModuleGUID, false))
                cs.UpdateFromDataSet(ref pSettings, true);
            // Settings are written first and then reloaded through Reset, so the in-memory state
            // matches what was just saved.
            Reset(false);
        }

        /// <summary>
        /// Register the DLLs
        /// </summary>
        public void RegisterDLLs()
        {
            // ADO
            string dllpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles) + @"\System\ado\";
            FileUtilities.RegisterDLLs(dllpath + @"msado15.dll");

            // CDO and the Exchange OLE DB libraries are registered only for Exchange 2003 or auto
            // detection, and only when an Exchange install path is known. ADO is always
            // registered.
            if ((Configuration.ExchangeVersion == ExchangeServerVersion.Exchange_2003) || (Configuration.ExchangeVersion == ExchangeServerVersion.Auto_Detection))
            {
                // CDO
                dllpath = Environment.ExchangePath;
                if ((dllpath != null) && (dllpath.Length > 0))
                {
                    dllpath += "\\bin\\";
                    FileUtilities.RegisterDLLs(dllpath + @"cdo.dll");
                    FileUtilities.RegisterDLLs(dllpath + @"cdoexm.dll");
                    FileUtilities.RegisterDLLs(dllpath + @"exoledb.dll");
                    FileUtilities.RegisterDLLs(dllpath + @"exodbprx.dll");
                }
            }
        }

        /// <summary>
        /// Create the PellaLor Inbox into the user's mailbox
        /// </summary>
        /// <param name="path">Path of the Inbox in the mailbox</param>
        public virtual void CreatePellaLorFolder(string path)
        {
        }

        /// <summary>
        /// Mark message as read or unread
        /// </summary>
        /// <param name="messageUri">Message URI</param>
        /// <param name="isRead">Is the message as read or unread</param>
        public virtual void MarkAsRead(string messageUri, bool isRead)
        {
        }

        /// <summary>
        /// Determines wether or not outlook state should be checked
        /// </summary>
        /// <returns>
        /// Is scanning stopped due to excludeScan settings.
        /// </returns>
        public virtual bool ExcludeScan()
        {
            // By default, return false.
            bool scanExcluded = false;

            // Do not scan is excluded?
            if (mExcludeScan)
            {
                // Is current time in the excluded time period?
                DateTime now = DateTime.Now;
                // The hour window is half-open, start inclusive and end exclusive, and never wraps
                // past midnight: start 22 with end 2 matches no hour at all. With the defaults 0
                // and 1, only 00:00 to 00:59 is excluded.
                if ((now.Hour >= mExcludeScanTimePeriodStartIndex)
                    && (now.Hour < mExcludeScanTimePeriodEndIndex))
                {
                    // Day index 0 means every day. Otherwise 1 is Sunday through 7 for Saturday,
                    // which is DayOfWeek plus one.
                    if (mExcludeScanTimePeriodDayIndex == 0)
                        scanExcluded = true;
                    else
                    {
                        // Ok. We have a specific day of week for this period.
                        int currentDayIndex = 0;
                        switch (now.DayOfWeek)
                        {
                            case DayOfWeek.Sunday:
                                currentDayIndex = 1;
                                break;

                            case DayOfWeek.Monday:
                                currentDayIndex = 2;
                                break;

                            case DayOfWeek.Tuesday:
                                currentDayIndex = 3;
                                break;

                            case DayOfWeek.Wednesday:
                                currentDayIndex = 4;
                                break;

                            case DayOfWeek.Thursday:
                                currentDayIndex = 5;
                                break;

                            case DayOfWeek.Friday:
                                currentDayIndex = 6;
                                break;

                            case DayOfWeek.Saturday:
                                currentDayIndex = 7;
                                break;

                            default:
                                break;
                        }
                        // A day index outside 1 to 7 never matches, so the window then excludes
                        // nothing.
                        scanExcluded = (currentDayIndex == mExcludeScanTimePeriodDayIndex);
                    }
                }
            }

            // To check the exposed timer rescan state...
            // If we are finishing a cutoff/timerscan, we have to start a rescan
            // .. to make sure new messages are ok...
            if ((scanExcluded == false) && mLastExcludeState)
            {
                // A rescan starts only on the first call after an excluded period ends, so
                // messages that arrived during the pause get processed. The flag keeps the result
                // of the last call.
                mLastExcludeState = scanExcluded;
                try
                {
                    // A failed rescan is swallowed so the exclusion check still returns its result
                    // to the caller.
                    StartRescan();
                }
                catch
                {
                    // Forget about it.
                }
            }

            mLastExcludeState = scanExcluded;
            return scanExcluded;
        }


        /// <summary>
        /// Process the message from PellaLor Sink
        /// </summary>
        /// <param name="uniqueUserID"></param>
        /// <param name="messageUri">Message URI</param>
        /// <param name="messageID">Message ID</param>
        /// <param name="filename"></param>
        /// <param name="isInternalEmail"></param>
        public virtual string[] ProcessSinkMessage2(string uniqueUserID, string messageUri, string messageID, string filename, bool isInternalEmail)
        {
            return null;
        }

        /// <summary>
        /// Process the client message
        /// </summary>
        /// <param name="messageUri">Message URI</param>
        public virtual void ProcessProxyClientMessage(string messageUri)
        {
        }

        /// <summary>
        /// Process the message from PellaLor Proxy Sink
        /// </summary>
        /// <param name="messageUri">Message URI</param>
        /// <param name="messageID">Message ID</param>
        public virtual void ProcessProxyMessage(string messageUri, string messageID)
        {
        }

        /// <summary>
        /// Check the message if it is in the cache
        /// </summary>
        /// <param name="messageID">Message ID</param>
        /// <returns>default returns -1, meaning it is not in the cache and null is returned
        ///           0 meaning it is not revocated (/but preview wil not work)
        ///           1 meaning hold</returns>
        public virtual sbyte CheckMessageInCache(string messageID)
        {
            return -1;
        }

        /// <summary>
        /// Add the message into the cache
        /// </summary>
        /// <param name="messageID">Message ID</param>
        /// <param name="content">Content of the message cache</param>
        /// <param name="obscurificated">Is obscurificated</param>
        /// <returns></returns>
        public virtual bool AddMessageToCache(string messageID, byte[] content, bool obscurificated)
        {
            return false;
        }

        /// <summary>
        /// Reset the plugin to reload settings
        /// </summary>
        protected virtual void Reset()
        {
            Reset(false);
        }

        /// <summary>
        /// Reset the plugin to reload settings
        /// </summary>
        protected virtual void Reset(bool forceIntegration)
        {
            using (Configuration.ConfigurationSection config = Configuration.GetSection(ModuleGUID, true))
            {
                // SMTP integration option changed?????
                if (_exchangeIntegrator.IsSMTPIntegrationDisabled == false
                    && Configuration.ExchangeVersion == ExchangeServerVersion.Exchange_2007
                    && ServiceHelper.CheckServiceInstalled("MSExchangeTransport") == false
                    && ServiceHelper.CheckServiceDisabled("MSExchangeTransport"))
                {
                    // When SMTP integration is on for Exchange 2007 but the transport service is
                    // missing and disabled, SMTP integration is turned off and saved before it is
                    // read back below.
                    config.SetBoolean("SMTPDisabled", true);
                    config.AcceptChanges();
                }

                // SMTP integration option changed?????
                bool isSMTPIntegrationDisabled = config.GetBoolean("SMTPDisabled", _exchangeIntegrator.IsSMTPIntegrationDisabled);
                bool isSMTPDisabledChanged = (isSMTPIntegrationDisabled != _exchangeIntegrator.IsSMTPIntegrationDisabled);
                _exchangeIntegrator.IsSMTPIntegrationDisabled = isSMTPIntegrationDisabled;
                if ((EngineBase.Current != null) && (EngineBase.Current.UserDirectory != null))
                    EngineBase.Current.UserDirectory.DisableSearchForDistributionGroups = _exchangeIntegrator.IsSMTPIntegrationDisabled;

                // COM integration option changed ?????
                bool isRescanDisabled = config.GetBoolean("TDisabled", mIsRescanDisabled);
                bool isCOMDisabledChanged = (isRescanDisabled != mIsRescanDisabled);
                mIsRescanDisabled = isRescanDisabled;

                // Public folder integration option changed ?????
                bool isPublicFoldersDisabled = config.GetBoolean("PDisabled", _exchangeIntegrator.IsPublicFoldersDisabled);
                bool isPublicDisabledChanged = (isPublicFoldersDisabled != _exchangeIntegrator.IsPublicFoldersDisabled);
                _exchangeIntegrator.IsPublicFoldersDisabled = isPublicFoldersDisabled;

                if ((EngineBase.Current != null) && (EngineBase.Current.UserDirectory != null))
                    EngineBase.Current.UserDirectory.DisableSearchForPublicFolders = _exchangeIntegrator.IsPublicFoldersDisabled;

                bool useExangeDirectoryServer = config.GetBoolean("UseExchangeDirectoryServer", _exchangeIntegrator.UseExchangeDirectoryServer);
                bool isChangedUseExchangeDirectoryServer = (useExangeDirectoryServer != _exchangeIntegrator.UseExchangeDirectoryServer);
                _exchangeIntegrator.UseExchangeDirectoryServer = useExangeDirectoryServer;

                // TimerInterval changed ???
                int timerInterval = config.GetInt32("TI", 60);
                bool isTimerChanged = (timerInterval != mRescanInterval);
                mRescanInterval = timerInterval;

                mWriteHeaders = config.GetBoolean("WriteHeaders", mWriteHeaders);

                MailboxSearchFolderCache.Current.SearchForMovedMessages = config.GetBoolean("SearchForMessages", MailboxSearchFolderCache.Current.SearchForMovedMessages);
                MailboxSearchFolderCache.Current.CacheSearchFolders = config.GetBoolean("CacheSearchFolders", MailboxSearchFolderCache.Current.CacheSearchFolders);
                MailboxSearchFolderCache.Current.SearchTimeSlot = config.GetInt32("CacheSearchTimeSlot", MailboxSearchFolderCache.Current.SearchTimeSlot);
                mRescanTimePeriodDisabled = config.GetBoolean("RescanPeriodDisabled", mRescanTimePeriodDisabled);
                mRescanTimePeriodStartIndex = config.GetInt16("RescanPeriodStart", mRescanTimePeriodStartIndex);
                mRescanTimePeriodEndIndex = config.GetInt16("RescanPeriodEnd", mRescanTimePeriodEndIndex);

                // autodelete option
                if (config.GetBoolean("AutoDelete", false))
                    mAutoDeleteAfter = config.GetInt32("AutoDeleteCount", 10);
                else
                    mAutoDeleteAfter = -1;

                // Exclude processing during time period option
                mExcludeScan = config.GetBoolean("ExcludeScan", mExcludeScan);
                mExcludeScanTimePeriodStartIndex = config.GetInt16("ExcludeScanBeginHour", mExcludeScanTimePeriodStartIndex);
                mExcludeScanTimePeriodEndIndex = config.GetInt16("ExcludeScanEndHour", mExcludeScanTimePeriodEndIndex);
                mExcludeScanTimePeriodDayIndex = config.GetInt16("ExcludeScanDay", mExcludeScanTimePeriodDayIndex);

                // prepare toolbar data
                mPrepareToolbarData = config.GetBoolean("PrepareToolbarData", mPrepareToolbarData);

                // Force sink processing instead of module
                mForceSinkProcessing = config.GetBoolean("ForceSinkProcessing", mForceSinkProcessing);


                // COM credentials changed?
                _comCredentialsChanged = config.GetBoolean("COMCredentialsChanged", _comCredentialsChanged);

                // This is a static field, so the spam folder name is shared by every instance in
                // the process.
                ExchangePathHelper.SPAMFOLDER_NAME = config.GetString("SFFolderName",
                    ExchangePathHelper.SPAMFOLDER_NAME);
            }
        }

        /// <summary>
        /// Integrate the module code into Exchange Server
        /// </summary>
        /// <returns>true, if successful, otherwise false</returns>
        public virtual bool Integrate()
        {
            // Integrate COM if needed
            bool result = _exchangeIntegrator.Integrate(true,
                (!_exchangeIntegrator.IsPublicFoldersDisabled), (!_exchangeIntegrator.IsSMTPIntegrationDisabled));

            using (Configuration.ConfigurationSection config = Configuration.GetSection(ModuleGUID, false))
            {
                // COMDisabled is cleared even when the integrator reports failure, because the
                // result is overwritten with true just below.
                config.SetBoolean("COMDisabled", false);
                config.AcceptChanges();
            }

            // FORCED: To use windows timer
            result = true;
            if (result)
            {
                // Any earlier timer is disposed before a new one is made, so calling Integrate
                // again never leaves two rescan timers running.
                if (mRescanAlternateTimer != null)
                {
                    mRescanAlternateTimer.Dispose();
                    mRescanAlternateTimer = null;
                }

                if (mIsRescanDisabled == false)
                {
                    ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup,
                        STATUS_TYPE.adOK, "Using alternative rescan timer");
                    // The interval in minutes is split into hours and minutes for the timer; 90
                    // becomes 1 hour 30 minutes, and 45 becomes 0 hours 45 minutes.
                    int hrs = mRescanInterval / 60;
                    int min = mRescanInterval % 60;
                    this.mRescanAlternateTimer = new TaskTimer(
                        TaskTimer.TriggerRecurrence.FIRE_EVERY, hrs,
                        min, true);
                    mRescanAlternateTimer.Handler = RescanTimer_Elapsed;

                    //reschedule
                    mRescanAlternateTimer.Start();
                }
            }
            return result;
        }

        /// <summary>
        /// Remove integration
        /// </summary>
        public virtual void RemoveIntegration()
        {
            // FORCED: To use windows timer
            bool doRescan = true;
            if (doRescan)
            {
                // The timer is stopped before COM integration is removed, so a rescan cannot fire
                // against a half-removed integration.
                if (this.mRescanAlternateTimer != null)
                {
                    this.mRescanAlternateTimer.Dispose();
                    this.mRescanAlternateTimer = null;
                }
            }

            // Remove COM
            _exchangeIntegrator.RemoveIntegration();

            using (Configuration.ConfigurationSection config = Configuration.GetSection(ModuleGUID, false))
            {
                config.SetBoolean("COMDisabled", true);
                config.AcceptChanges();
            }
        }

        /// <summary>
        /// More efficient method for building the path... could code some
        ///	caching here.
        /// </summary>
        public string GetInboxPath(IUser user)
        {
            // A non-null InboxPath is treated as cached, so each user hits the store only once.
            // Any failure leaves it null and null is returned, so the next call tries again.
            if (user.InboxPath == null)
            {
                ADODB.Connection conn = null;
                try
                {
                    conn = ADOObjectPool.Current.GetConnectionObject();
                    conn.Provider = "ExOLEDB.DataSource";
                    // maybe will not work for anonymous public folder viewers
                    string mailboxPath = (user.UserType == USER_TYPE.adUser) ?
                        ExchangePathHelper.FormatItemPath(user, "") :
                        ExchangePathHelper.FormatPublicFolderItemPath(user, "");

                    // The connection is always closed in finally, even when Open or the lookup
                    // throws.
                    conn.Open(mailboxPath, "", "", -1);
                    GetInboxPath(user, ref conn, mailboxPath);
                }
                catch (Exception)
                { }
                finally
                {
                    ADOHelper.CloseConnection(ref conn, true);
                }
            }
            return user.InboxPath;
        }

        internal void GetInboxPath(IUser user, ref ADODB.Connection conn, string mailboxPath)
        {
            ADODB.Record record = null;
            try
            {
                if (user.InboxPath == null)
                {
                    record = ADOObjectPool.Current.GetRecordObject();
                    // HTTP public folder paths that contain spaces are URL-encoded, with ':' and
                    // '/' put back and '+' turned into %20, so the record URL can be opened.
                    if ((user.UserType == USER_TYPE.adPublicFolder)
                        && (mailboxPath.ToLower().StartsWith("http://"))
                        && (mailboxPath.IndexOf(' ') != -1))
                    {
                        mailboxPath = CommonFunc.UrlEncode(mailboxPath).Replace("%3a", ":").Replace("%2f", "/").Replace("+", "%20");
                    }

                    record.Open(mailboxPath, conn, ADODB.ConnectModeEnum.adModeRead,
                        ADODB.RecordCreateOptionsEnum.adFailIfNotExists, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified,
                        "", "");
                    // store the inbox path
                    user.InboxPath = (user.UserType == USER_TYPE.adUser) ?
                        record.Fields["urn:schemas:httpmail:inbox"].Value.ToString() :
                        record.Fields["DAV:href"].Value.ToString();
                }
            }
            // let user know that the user being addressed to exists (MS anomalie)
            catch (Exception)
            {
                // On any failure the path is reset to null, so the user counts as unresolved and
                // GetInboxPath returns null.
                user.InboxPath = null;
            }
            finally
            {
                ADOHelper.CloseRecord(ref record, true);
            }
        }

        #endregion Interface

        /// <summary>
        /// A timer hook that is then dispatched to the module
        /// </summary>
        /// <param name="pTimerUri"></param>
        public abstract void ProcessTimer(string pTimerUri);
        public abstract string RescanStatus { get; }

        /// <summary>
        /// Handle the rescan timer
        /// </summary>
        protected abstract void RescanTimer_Elapsed(object sender);

        /// <summary>
        /// Start rescanning all user's mailbox (for Exchange 2003 only)
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// Stop rescanning all user's mailbox (for Exchange 2003 only)
        /// </summary>
        public abstract void Stop();
        /// <summary>
        /// Start rescanning all user's mailbox
        /// </summary>
        public abstract void StartRescan();

        /// <summary>
        /// Start rescanning specified user's mailbox
        /// </summary>
        /// <param name="userIDs">List of user IDs</param>
        /// <param name="doScanAll">Scan all messages in inbox folder</param>
        public abstract void StartRescan(string[] userIDs, bool doScanAll);

        /// <summary>
        /// Manual disposal of the object
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Check if the server is still alive or not
        /// </summary>
        /// <returns></returns>
        public abstract bool IsAlive();

        /// <summary>
        /// Get the email contents for the specified email list
        /// </summary>
        /// <param name="href">List of emails</param>
        /// <returns>Array of email contents</returns>
        public abstract string[] GetEmailContents(string href);

        /// <summary>
        /// Check if the module version is equal to the version number specified
        /// </summary>
        /// <param name="versionnumber">Version number to be compared</param>
        /// <returns>true if it is the same, otherwise false</returns>
        public abstract bool VersionCheck(string versionnumber);

        /// <summary>
        /// Check if the module code is already integrated into Exchange Server
        /// </summary>
        /// <returns>true, if it has, otherwise false</returns>
        public abstract bool[] IntegrationCheck();

        /// <summary>
        /// Get the COM credentials
        /// </summary>
        /// <param name="exponent">RSA public exponent</param>
        /// <param name="modulus">RSA public modulus</param>
        /// <returns>Array of COM credentials</returns>
        public abstract string[] GetCOMCredentials(byte[] exponent, byte[] modulus);

        /// <summary>
        /// Send the test email using the specified unique user identifier
        /// </summary>
        /// <param name="uniqueUserID">A unique user identifier</param>
        /// <returns>true, if it is sent, otherwise false</returns>
        public abstract bool SendTestMail(string uniqueUserID);

        /// <summary>
        /// Create the client message using the specified subject and message body to the specified Outlook Express user
        /// </summary>
        /// <param name="subject">Client message's subject</param>
        /// <param name="body">Client message's body</param>
        /// <param name="user">Client</param>
        public abstract void CreateClientMessage(string subject, string body, IUser user);

        /// <summary>
        /// Writes to the Windows NT Event Viewer log. This message is usually an important notification.
        /// </summary>
        /// <param name="message">The message body</param>
        public abstract void WriteNotificationMessage(string message);

        public abstract void WriteActivityLogMessage(ACTIVITY_TYPE activity, STATUS_TYPE status, string message);

        /// <summary>
        /// Writes to the Windows NT Event Viewer log. This generated message contains exception information.
        /// </summary>
        /// <param name="message">The message body</param>
        /// <param name="pLogLevel"></param>
        public abstract void WriteExceptionLogMessage(string message, int pLogLevel);

        /// <summary>
        /// Get all messages' IDs of the specified user that found in the Inbox or Clients folder
        /// </summary>
        /// <param name="user">User owner of the messages located in the Inbox or Clients folder</param>
        /// <param name="messageIDs">List of messages' IDs</param>
        /// <returns>List of messages' IDs</returns>
        public abstract string[] GetOWAMessageURIs(IUser user, string[] messageIDs);

        /// <summary>
        /// Retrieve the message specified by ID from a given user. A user object
        ///			is required because from the users identity we get to the exchange shortLogonName which
        ///			can be used to access the mailbox.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="loadFromUri"></param>
        /// <returns></returns>
        public abstract IMailMessage GetMailMessage(IUser owner, string loadFromUri);

        /// <summary>
        /// Get the PellaLor Spam Inbox email list for the specified user
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public abstract UserEmailListEx GetPellaLorFolderEmailList(string userID);

        public abstract ILazyMailHeaderUpdater LazyMailHeaderUpdater { get; }

        /// <summary>
        /// Process the client message
        /// </summary>
        /// <param name="pMessageUri">Message URI</param>
        public abstract void ProcessClientMessage(string pMessageUri);

        /// <summary>
        /// Process the PellaLor Sink
        /// </summary>
        /// <param name="messageUri"></param>
        /// <param name="messageID"></param>
        public abstract string[] DoSinkProcessing(string messageUri, string messageID);

        /// <summary>
        /// Process the message
        /// </summary>
        /// <param name="pMessageUri"></param>
        /// <param name="messageID"></param>
        public abstract void ProcessMessage(string pMessageUri, string messageID);

        /// <summary>
        /// Process the SMTP message
        /// </summary>
        /// <param name="messageID"></param>
        /// <param name="filename"></param>
        /// <param name="fromAddr"></param>
        /// <param name="toAddrs"></param>
        public abstract string ProcessSMTPMessage(string messageID, string filename,
            string fromAddr, string[] toAddrs);

        /// <summary>
        /// Do SMTP checking
        /// </summary>
        /// <param name="toAddrs"></param>
        /// <param name="fromAddrs"></param>
        /// <returns></returns>
        public abstract int DoSMTPCheck(string[] toAddrs, string fromAddrs);

        /// <summary>
        /// Check if the ghost or Exchange 2007 Transport service is running or not
        /// </summary>
        protected abstract bool GhostCheck { get; set; }

        /// <summary>
        /// Indicates wether emails mark update should be written into the email item's header
        /// </summary>
        public abstract bool MailMessageWriteHeaders { get; }

        /// <summary>
        /// Prepare toolbar data that can be used to determine what toolbar's buttons will be displayed for the client
        /// </summary>
        public abstract void PrepareToolbar();

        /// <summary>
        /// Prepare the toolbar
        /// </summary>
        /// <param name="user"></param>
        /// <returns>true, if success, false if no authorization</returns>
        public abstract bool PrepareToolbar(IUser user);

        /// <summary>
        /// Remove the toolbar of the specified user
        /// </summary>
        /// <param name="user">User to remove the toolbar</param>
        /// <returns>true, if it is successfully removed, otherwise false</returns>
        public abstract bool RemoveToolbar(IUser user);

        /// <summary>
        /// Register this module on Exchange Server as proxy server
        /// </summary>
        /// <param name="servername"></param>
        /// <returns></returns>
        public abstract bool RegisterProxyExchangeClient(string servername);

        /// <summary>
        /// Deregister this module on Exchange Server as proxy server
        /// </summary>
        /// <param name="servername"></param>
        /// <returns></returns>
        public abstract bool DeRegisterProxyExchangeClient(string servername);

        public abstract void Acknowledge(ACKNOWLEDGE_STATE state, string servername);

        internal class PellaLorSinkException : System.ApplicationException
        {
            internal PellaLorSinkException()
                : this("Unknown Sink Exception")
            {
            }

            internal PellaLorSinkException(string message)
                : base(message)
            {
            }

            internal PellaLorSinkException(string message, Exception cause)
                : base(message, cause)
            {
            }
        }


        protected static StringFormatter _stringFormatterStatic = new StringFormatter();
    }
}
