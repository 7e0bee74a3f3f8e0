/*
 * Holds the shared part of the Exchange mail server module. Configuration is read from a section
 * keyed by the module GUID, and each setting is copied into the protected fields and the
 * integrator. Reset does this copying, and SetSettings calls it after storing new values.
 * Integrate and RemoveIntegration switch the integrator on or off, record the COMDisabled flag and
 * create or dispose the rescan timer. ExcludeScan uses the exclusion settings loaded by Reset, and
 * it starts a rescan when an exclusion window ends. The message processing, rescan, proxy and
 * lifecycle members are abstract and left to derived server classes.
 */
using System;
using System.Text;
using System.Data;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.Win32;

using ADODB;
using CDOEXM;
using CDO;

using PellaLor.Enterprise;
using PellaLor.Enterprise.Configuration;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Privacy;
using PellaLor.Enterprise.Tools.CDO;
using PellaLor.Enterprise.Tools.COM.ADO;
using PellaLor.Enterprise.Tools.COM;
using PellaLor.Enterprise.Tools.IO;
using PellaLor.Enterprise.Tools.Service;
using PellaLor.Enterprise.Resources;

namespace PellaLor.Enterprise.MailServer
{
    /// <summary>
    /// Microsoft Exchange Server Module for PellaLor Enterprise
    /// </summary>
    public abstract class ExchangeServerBase : MarshalByRefObject, IMailServer, IModule, IConfigurable, IProxyExchangeServer, IExchangeServer, IDisposable
    {
        /// <summary>
        /// Fixed module identity; it is the key for every configuration section this class reads or
        /// writes, and ModuleGUID returns it.
        /// </summary>
        internal static readonly System.Guid MODULE_GUID = new System.Guid("E4C6035D-8E95-4AA6-9B82-ED605F82B9C8");

        #region ExchangeIntegration

        /// <summary>
        /// Copied from the COMCredentialsChanged setting on each Reset; if the setting is absent,
        /// the current value is kept.
        /// </summary>
        protected bool _comCredentialsChanged = false;

        /// <summary>
        /// Receives the SMTP, public folder and directory flags from Reset, and performs the actual
        /// integration and its removal.
        /// </summary>
        protected IExchangeIntegrator _exchangeIntegrator = new ExchangeIntegrator();

        public IExchangeIntegrator Integrator
        {
            get
            {
                return _exchangeIntegrator;
            }
        }

        /// <summary>
        /// Loaded from the TDisabled setting; when true, Integrate creates no rescan timer.
        /// </summary>
        protected bool mIsRescanDisabled = false;
        /// <summary>
        /// -1 means auto-delete is off; otherwise it holds AutoDeleteCount, which is read only when
        /// the AutoDelete setting is on.
        /// </summary>
        protected int mAutoDeleteAfter = -1;

        protected static StringFormatter _stringFormatterStatic = null;

        /// <summary>
        /// The one rescan timer owned by this instance; Integrate and RemoveIntegration dispose it
        /// and set it to null before replacing or dropping it.
        /// </summary>
        protected TaskTimer mRescanAlternateTimer = null;

        protected string mRescanStatus = "Not started";

        /// <summary>
        /// Minutes between rescans, loaded from the TI setting, which defaults to 60. Integrate
        /// splits it into hours and minutes; 60 gives 1 hour 0 minutes, and 90 gives 1 hour 30
        /// minutes.
        /// </summary>
        protected int mRescanInterval = 60;

        /// <summary>
        /// Contains the time the last rescan was started
        /// </summary>
        protected DateTime mRescanLastRescan = DateTime.MinValue;

        /// <summary>
        /// Rescan time period settings, where the hour range defaults to 0 to 24; they are loaded
        /// in Reset from RescanPeriodDisabled, RescanPeriodStart and RescanPeriodEnd.
        /// </summary>
        protected bool mRescanTimePeriodDisabled = true;
        protected short mRescanTimePeriodStartIndex = 0;
        protected short mRescanTimePeriodEndIndex = 24;

        /// <summary>
        /// Master switch for the scan exclusion window that ExcludeScan checks.
        /// </summary>
        protected bool mExcludeScan = false;
        /// <summary>
        /// Start hour of the exclusion window. ExcludeScan treats it as inclusive.
        /// </summary>
        protected short mExcludeScanTimePeriodStartIndex = 0;
        /// <summary>
        /// End hour of the exclusion window. ExcludeScan treats it as exclusive; with start 1 and
        /// end 3, hours 1 and 2 are excluded.
        /// </summary>
        protected short mExcludeScanTimePeriodEndIndex = 1;
        /// <summary>
        /// 0 means every day; 1 to 7 picks one weekday, counting Sunday as 1 and Saturday as 7.
        /// </summary>
        protected short mExcludeScanTimePeriodDayIndex = 0;
        /// <summary>
        /// Result of the previous ExcludeScan call; ExcludeScan compares against it to notice when
        /// an exclusion window has just ended.
        /// </summary>
        protected bool mLastExcludeState = false;

        /// <summary>
        /// Loaded from PrepareToolbarData in Reset.
        /// </summary>
        protected bool mPrepareToolbarData = true;

        /// <summary>
        /// Loaded from WriteHeaders in Reset.
        /// </summary>
        protected bool mWriteHeaders = true;

        /// <summary>
        /// Loaded from ForceSinkProcessing in Reset; defaults to true.
        /// </summary>
        protected bool mForceSinkProcessing = true;

        #endregion

        #region ExchangeServerBase

        #region Constructors

        public ExchangeServerBase() { }

        public string ModuleShortName { get { return "MSEXSM"; } }
        public string ModuleDescription { get { return "Microsoft Exchange Server Module for PellaLor Enterprise"; } }
        public string ModuleFullName { get { return "Microsoft Exchange Server Module"; } }
        public System.Guid ModuleGUID { get { return ExchangeServerBase.MODULE_GUID; } }

        /// <summary>
        /// Returns the module's configuration section as a DataSet.
        /// </summary>
        public DataSet GetSettings()
        {
            using (ConfigurationSection section = Configuration.GetSection(this.ModuleGUID, true))
                return section.BuildDataSet(true);
        }

        /// <summary>
        /// Writes the edited DataSet back into the section and then calls Reset, so the fields and
        /// the integrator take up the new values at once.
        /// </summary>
        public void SetSettings(DataSet pSettings)
        {
            using (ConfigurationSection section = Configuration.GetSection(this.ModuleGUID, false))
            {
                section.UpdateFromDataSet(ref pSettings, true);
            }

            Reset(false);
        }

        /// <summary>
        /// Registers any needed DLLs
        /// </summary>
        public void RegisterDLLs()
        {
            // ADO is registered from the common program files folder whatever the Exchange version
            // is.
            string strExpand = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles) + @"\System\ado\";
            FileUtilities.RegisterDLLs(strExpand + @"msado15.dll");

            // The CDO and ExOLEDB libraries are registered only for Exchange 2000 and 2003, and
            // only when an Exchange install path is known.
            if (Configuration.ExchangeVersion == ExchangeServerVersion.Exchange2000 || Configuration.ExchangeVersion == ExchangeServerVersion.Exchange2003)
            {
                strExpand = PellaLor.Enterprise.Environment.ExchangePath;
                if (strExpand != null && strExpand.Length > 0)
                {
                    strExpand += @"\bin\";
                    FileUtilities.RegisterDLLs(strExpand + @"cdo.dll");
                    FileUtilities.RegisterDLLs(strExpand + @"cdoexm.dll");
                    FileUtilities.RegisterDLLs(strExpand + @"exoledb.dll");
                    FileUtilities.RegisterDLLs(strExpand + @"exodbprx.dll");
                }
            }
        }

        /// <summary>
        /// Does nothing here; derived classes override it.
        /// </summary>
        public virtual void CreatePellaLorFolder(string path)
        {
        }

        public virtual void MarkAsRead(string messageUri, bool isRead)
        {
        }

        /// <summary>
        /// Returns true if the scan should be excluded
        /// </summary>
        public virtual bool ExcludeScan()
        {
            // Exclude time periods check
            bool ex = false;

            // When exclusion is off, ex stays false. A rescan can still start below if the
            // previous call had reported an active exclusion.
            if (mExcludeScan)
            {
                DateTime now = System.DateTime.Now;

                // Check hour
                if (now.Hour >= mExcludeScanTimePeriodStartIndex && now.Hour < mExcludeScanTimePeriodEndIndex)
                {
                    // Check days
                    // First check 'every day' setting
                    if (mExcludeScanTimePeriodDayIndex == 0)
                    {
                        ex = true;
                    }
                    else
                    {
                        // Check actual day
                        // Get the weekday starting with sunday
                        int curDay = 0;
                        // Converts DayOfWeek to the stored 1 to 7 scheme. For example, on a
                        // Wednesday curDay is 4, and it matches only an ExcludeScanDay value of 4.
                        switch (now.DayOfWeek)
                        {
                            case DayOfWeek.Sunday: curDay = 1; break;
                            case DayOfWeek.Monday: curDay = 2; break;
                            case DayOfWeek.Tuesday: curDay = 3; break;
                            case DayOfWeek.Wednesday: curDay = 4; break;
                            case DayOfWeek.Thursday: curDay = 5; break;
                            case DayOfWeek.Friday: curDay = 6; break;
                            case DayOfWeek.Saturday: curDay = 7; break;
                        }

                        ex = (curDay == mExcludeScanTimePeriodDayIndex);
                    }
                }
            }

            // State has changed and is no longer in exclude period run rescan
            if (!ex && mLastExcludeState)
            {
                // The new state is recorded before StartRescan runs. Any exception from
                // StartRescan is swallowed, so the method still returns its result.
                mLastExcludeState = ex;
                try
                {
                    // Show that we are running the thread
                    this.StartRescan();
                }
                catch
                {
                }
            }

            mLastExcludeState = ex;
            return ex;
        }

        #endregion

        #region Methods (virtual)

        /// <summary>
        /// Default returns null; derived classes provide the real sink processing.
        /// </summary>
        public virtual string[] ProcessSinkMessage2(string uniqueUserID, string messageUri, string messageID, string filename, bool isInternalEmail)
        {
            return null;
        }

        public virtual void ProcessProxyClientMessage(string messageUri)
        {
        }

        public virtual void ProcessProxyMessage(string messageUri, string messageID)
        {
        }

        /// <summary>
        /// Default returns -1 for any message ID; derived classes override it with a real cache
        /// lookup.
        /// </summary>
        public virtual sbyte CheckMessageInCache(string messageID)
        {
            return -1;
        }

        /// <summary>
        /// Default stores nothing and returns false.
        /// </summary>
        public virtual bool AddMessageToCache(string messageID, byte[] content, bool obscurificated)
        {
            return false;
        }

        #endregion

        #region Methods (protected)
        /// <summary>
        /// Same as Reset(false).
        /// </summary>
        protected virtual void Reset()
        {
            Reset(false);
        }

        /// <summary>
        /// Reloads every setting from the module section. Most keys fall back to the value already
        /// in the field or object, so a missing key leaves that setting unchanged. TI and
        /// AutoDelete are different: they fall back to fixed defaults.
        /// </summary>
        protected virtual void Reset(bool forceIntegration)
		{
            using (ConfigurationSection section = Configuration.GetSection(this.ModuleGUID, true))
            {
                // We want to hide the integration mode: I don't want to officially allow COM Transport
                if (!_exchangeIntegrator.IsSMTPIntegrationDisabled &&
                    Configuration.ExchangeVersion == ExchangeServerVersion.Exchange2007 &&
                    !ServiceHelper.CheckServiceInstalled("MSExchangeTransport") &&
                    ServiceHelper.CheckServiceDisabled("MSExchangeTransport"))
                {
                    section.SetBoolean("SMTPDisabled", true);
                    section.AcceptChanges(); // Need to accept changes since we are reading the values afterwards
                }

                // Reads back the possibly forced SMTPDisabled value and hands it to the
                // integrator.
                bool val = section.GetBoolean("SMTPDisabled", _exchangeIntegrator.IsSMTPIntegrationDisabled);
                bool oldval = _exchangeIntegrator.IsSMTPIntegrationDisabled;
                _exchangeIntegrator.IsSMTPIntegrationDisabled = val;

                // The user directory is updated only when an engine and its directory exist;
                // otherwise just the integrator flag changes.
                if (EngineBase.Current != null && EngineBase.Current.UserDirectory != null)
                    EngineBase.Current.UserDirectory.DisableSearchForDistributionGroups = _exchangeIntegrator.IsSMTPIntegrationDisabled;

                // TDisabled controls whether Integrate creates the rescan timer.
                val = section.GetBoolean("TDisabled", mIsRescanDisabled);
                oldval = mIsRescanDisabled;
                mIsRescanDisabled = val;

                // PDisabled turns off public folder integration; below, it also disables the
                // directory's public folder search.
                val = section.GetBoolean("PDisabled", _exchangeIntegrator.IsPublicFoldersDisabled);
                oldval = _exchangeIntegrator.IsPublicFoldersDisabled;
                _exchangeIntegrator.IsPublicFoldersDisabled = val;

                val = section.GetBoolean("UseExchangeDirectoryServer", _exchangeIntegrator.UseExchangeDirectoryServer);
                oldval = _exchangeIntegrator.UseExchangeDirectoryServer;
                _exchangeIntegrator.UseExchangeDirectoryServer = val;

                if (EngineBase.Current != null && EngineBase.Current.UserDirectory != null)
                    EngineBase.Current.UserDirectory.DisableSearchForPublicFolders = _exchangeIntegrator.IsPublicFoldersDisabled;

                // Falls back to 60 minutes when TI is absent, not to the current interval.
                int tmpval = section.GetInt32("TI", 60);
                int tmpoldval = mRescanInterval; mRescanInterval = tmpval;

                // Should headers be written
                this.mWriteHeaders = section.GetBoolean("WriteHeaders", this.mWriteHeaders);

                // Cache message options
                MailboxSearchFolderCache.Current.SearchForMovedMessages = section.GetBoolean("SearchForMessages", MailboxSearchFolderCache.Current.SearchForMovedMessages);
                // These search settings are written into the shared
                // MailboxSearchFolderCache.Current instance, so they affect every user of that
                // cache.
                MailboxSearchFolderCache.Current.CacheSearchFolders = section.GetBoolean("CacheSearchFolders", MailboxSearchFolderCache.Current.CacheSearchFolders);
                MailboxSearchFolderCache.Current.SearchTimeSlot = section.GetInt32("CacheSearchTimeSlot", MailboxSearchFolderCache.Current.SearchTimeSlot);

                this.mRescanTimePeriodDisabled = section.GetBoolean("RescanPeriodDisabled", this.mRescanTimePeriodDisabled);
                this.mRescanTimePeriodStartIndex = section.GetInt16("RescanPeriodStart", this.mRescanTimePeriodStartIndex);
                this.mRescanTimePeriodEndIndex = section.GetInt16("RescanPeriodEnd", this.mRescanTimePeriodEndIndex);

                // The auto-delete count is read only when AutoDelete is on. When it is off,
                // mAutoDeleteAfter is set back to -1, its starting value.
                if (section.GetBoolean("AutoDelete", false))
                    this.mAutoDeleteAfter = section.GetInt32("AutoDeleteCount", 10);
                else
                    this.mAutoDeleteAfter = -1;

                // Exclusion window settings that ExcludeScan uses on its next call.
                this.mExcludeScan = section.GetBoolean("ExcludeScan", this.mExcludeScan);
                this.mExcludeScanTimePeriodStartIndex = section.GetInt16("ExcludeScanBeginHour", this.mExcludeScanTimePeriodStartIndex);
                this.mExcludeScanTimePeriodEndIndex = section.GetInt16("ExcludeScanEndHour", this.mExcludeScanTimePeriodEndIndex);
                this.mExcludeScanTimePeriodDayIndex = section.GetInt16("ExcludeScanDay", this.mExcludeScanTimePeriodDayIndex);

                this.mPrepareToolbarData = section.GetBoolean("PrepareToolbarData", this.mPrepareToolbarData);

                // Force sink processing, even at a slight performance cost
                this.mForceSinkProcessing = section.GetBoolean("ForceSinkProcessing", this.mForceSinkProcessing);

                this._comCredentialsChanged = section.GetBoolean("COMCredentialsChanged", this._comCredentialsChanged);

				// Sets a static field on ExchangePathHelper, so the spam folder name applies
				// process-wide and not only to this instance.
				ExchangePathHelper.SPAMFOLDER_NAME = section.GetString("SFFolderName", ExchangePathHelper.SPAMFOLDER_NAME);
            }
		}

        /// <summary>
        /// Asks the integrator to integrate, passing flags that turn on public folder and SMTP
        /// integration unless they are disabled. It then records COMDisabled as false and rebuilds
        /// the rescan timer.
        /// </summary>
        public virtual bool Integrate()
        {
            bool retVal = _exchangeIntegrator.Integrate(true, !_exchangeIntegrator.IsPublicFoldersDisabled, !_exchangeIntegrator.IsSMTPIntegrationDisabled);

            // now try to integrate as COM Dll
            using (ConfigurationSection section = Configuration.GetSection(ModuleGUID, false))
            {
                // AcceptChanges commits the flag to the section before it is disposed.
                section.SetBoolean("COMDisabled", false);
                section.AcceptChanges();
            }

            retVal = true;

            if (retVal)
            {
                // Disposes any existing timer first, so repeated Integrate calls never leave two
                // timers running.
                if (mRescanAlternateTimer != null)
                {
                    mRescanAlternateTimer.Dispose();
                    mRescanAlternateTimer = null;
                }

                // Rescan Task
                // Check if rescan is disabled
                if (!mIsRescanDisabled)
                {
                    ActivityLog.LogActivityEvent(ACTIVITY_TYPE.SERVER_MANAGED, STATUS_TYPE.SUCCESS, "Using alternative rescan timer");

                    // Splits the minute interval into the hours and minutes that TaskTimer takes;
                    // 150 minutes becomes 2 hours 30 minutes.
                    int hours = mRescanInterval / 60;
                    int minutes = mRescanInterval % 60;
                    mRescanAlternateTimer = new TaskTimer(TaskTimer.TriggerRecurrence.Daily, hours, minutes, true);
                    // The timer calls the abstract RescanTimer_Elapsed, which derived classes
                    // implement.
                    mRescanAlternateTimer.Handler = new TimerCallback(RescanTimer_Elapsed);
                    mRescanAlternateTimer.Start();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Reverses Integrate: it stops the rescan timer, removes the integrator's integration and
        /// records COMDisabled as true.
        /// </summary>
        public virtual void RemoveIntegration()
        {
            bool retVal = true;

            if (retVal && mRescanAlternateTimer != null)
            {
                mRescanAlternateTimer.Dispose();
                mRescanAlternateTimer = null;
            }

            _exchangeIntegrator.RemoveIntegration();

            using (ConfigurationSection section = Configuration.GetSection(ModuleGUID, false))
            {
                section.SetBoolean("COMDisabled", true);
                section.AcceptChanges();
            }
        }

        // Gets the inbox folder of the user's mailbox
		public string GetInboxPath(IUser user)
		{
            // user.InboxPath acts as a cache; the Exchange lookup runs only while it is still
            // null.
            if (user.InboxPath == null)
            {
                ADODB.Connection oConn = null;

                try
                {
                    // Takes a pooled connection object and points it at the Exchange OLE DB
                    // provider before opening it on the user's mailbox.
                    oConn = ADOObjectPool.Current.GetConnectionObject() as ADODB.Connection;
                    oConn.Provider = "ExOLEDB.DataSource";

                    // Individual users are resolved through their mailbox item path, and public
                    // folder users through the public folder item path.
                    string strLinkMailboxPath = (user.UserType == USER_TYPE.INDIVIDUAL_USER ? ExchangePathHelper.FormatItemPath(user, "") :
                                                            // User is a public folder user
                                                            ExchangePathHelper.FormatPublicFolderItemPath(user, ""));

                    oConn.Open(strLinkMailboxPath, "", "", -1);

                    // Passes the open connection to the internal overload, which fills
                    // user.InboxPath. Any exception leaves the path null, and the connection is
                    // always closed.
                    GetInboxPath(user, ref oConn, strLinkMailboxPath);
                }
                catch (System.Exception) { }
                finally { ADOHelper.CloseConnection(ref oConn, true); }
            }

            return user.InboxPath;
		}

		/// <summary>
		/// Does the slow record lookup on a connection the caller has already opened. It writes the
		/// result to user.InboxPath and does nothing if a path is already cached.
		/// </summary>
		internal void GetInboxPath(IUser user, ref ADODB.Connection conn, string mailboxPath)
		{
			ADODB.Record albRecord = null;
			try
			{
				// Inbox not set, retrieve it from current exchange server instead
				// We get it when we need it, since this is an extremely slow operation
				if (user.InboxPath == null)
				{
					// Use same connection object that will be used when the complete message is retrieved
					albRecord = ADOObjectPool.Current.GetRecordObject() as ADODB.Record;

                    // IIS Bug - cannot open a recordset handling paths with spaces
                    // Use UrlEncode in this situation
                    if (user.UserType == USER_TYPE.PUBLIC_FOLDER_USER &&
                        mailboxPath.ToLower().StartsWith("http://") &&
                        mailboxPath.IndexOf(' ') != -1)
                    {
                        // After URL encoding, the encoded colon and slash are turned back into ':'
                        // and '/', and '+' becomes %20, so only the spaces and other characters
                        // stay encoded.
                        mailboxPath = CommonFunc.UrlEncode(mailboxPath).Replace("%3a", ":").Replace("%2f", "/").Replace("+", "%20");
                    }

                    // Opened read-only, and it fails if the item does not exist, so a bad path
                    // lands in the catch below.
                    albRecord.Open(
                        mailboxPath,
                        conn,
                        ConnectModeEnum.adModeRead,  // Recommended by Exchange
                        RecordCreateOptionsEnum.adFailIfNotExists,
                        RecordOpenOptionsEnum.adOpenRecordUnspecified,
                        "",
                        "");

                    // Individual users take the inbox URL from the mailbox's
                    // urn:schemas:httpmail:inbox field; public folder users take the folder's own
                    // DAV:href.
                    user.InboxPath = (user.UserType == USER_TYPE.INDIVIDUAL_USER ?
                                            // Get the users inbox default folder
                                                albRecord.Fields["urn:schemas:httpmail:inbox"].Value.ToString() :
                                                // User is a public folder user
                                                albRecord.Fields["DAV:href"].Value.ToString());
				}
			}
			catch (System.Exception) { user.InboxPath = null; }
			finally { ADOHelper.CloseRecord(ref albRecord, true); }
		}

        /// <summary>
        /// Periodically called from timer, marks any unread messages since last rescan
        /// </summary>
        /// <param name="sender">Not used</param>
        protected abstract void RescanTimer_Elapsed(object sender);

        #endregion

        /// <summary>
        /// Exception type for sink processing errors. The parameterless form uses the message
        /// "Unknown Sink Exception".
        /// </summary>
        internal class PellaLorSinkException : ApplicationException
        {
            internal PellaLorSinkException() : this("Unknown Sink Exception")
            {
            }

            internal PellaLorSinkException(string message) : base(message)
            {
            }

            internal PellaLorSinkException(string message, Exception cause) : base(message, cause)
            {
            }
        }

        #region Interface Implementation

        #region IMailServer

        #region Methods

        /// <summary>
        /// Mail processing entry points that each concrete Exchange server class must implement.
        /// </summary>
        public abstract int DoSMTPCheck(string[] toAddrs, string fromAddrs);
        public abstract void ProcessClientMessage(string pMessageUri);
        public abstract void ProcessMessage(string pMessageUri, string messageID);
        public abstract string[] DoSinkProcessing(string messageUri, string messageID);
        public abstract string ProcessSMTPMessage(string messageID, string filename, string fromAddr, string[] toAddrs);
        public abstract void WriteNotificationMessage(string message);
        public abstract void WriteActivityLogMessage(ACTIVITY_TYPE activity, STATUS_TYPE status, string message);
        public abstract void WriteExceptionLogMessage(string message, int pLogLevel);

        #endregion

        #region Properties

        public abstract ILazyMailHeaderUpdater LazyMailHeaderUpdater { get; }
        protected abstract bool GhostCheck { get; set; }

        #endregion

        #endregion

        #region IEngineClient

        /// <summary>
        /// Timer, message retrieval and toolbar operations; the shown code does not call them.
        /// </summary>
        public abstract void ProcessTimer(string pTimerUri);

        public abstract string[] GetEmailContents(string href);
        public abstract bool SendTestMail(string uniqueUserID);
        public abstract void CreateClientMessage(string subject, string body, PellaLor.Enterprise.UserDirectory.IUser user);
        public abstract string[] GetOWAMessageURIs(PellaLor.Enterprise.UserDirectory.IUser user, string[] messageIDs);
        public abstract IMailMessage GetMailMessage(IUser owner, string loadFromUri);
        public abstract UserEmailListEx GetPellaLorFolderEmailList(string userID);
        public abstract bool MailMessageWriteHeaders { get; }

        #endregion

        #region IModuleClient

        public abstract void PrepareToolbar();
        public abstract bool PrepareToolbar(IUser user);
        public abstract bool RemoveToolbar(IUser user);

        #endregion

        #region IExchangeClient

        /// <summary>
        /// Status text for rescans; mRescanStatus starts as "Not started".
        /// </summary>
        public abstract string RescanStatus { get; }

        #endregion

        #region IEngineServer

        public abstract void Start();
        public abstract void Stop();
        /// <summary>
        /// ExcludeScan calls this overload when an exclusion window ends.
        /// </summary>
        public abstract void StartRescan();
        public abstract void StartRescan(string[] userIDs, bool doScanAll);

        #endregion

        #region IExchangeServer

        public abstract bool IsAlive();
        public abstract bool VersionCheck(string versionnumber);
        public abstract bool[] IntegrationCheck();
        /// <summary>
        /// Receives the key as separate exponent and modulus byte arrays.
        /// </summary>
        public abstract string[] GetCOMCredentials(byte[] exponent, byte[] modulus);

        #endregion

        #region IDisposable

        /// <summary>
        /// Implementations should also release mRescanAlternateTimer, which this base class creates
        /// in Integrate.
        /// </summary>
        public abstract void Dispose();

        #endregion

        #region IProxyExchangeServer

        /// <summary>
        /// Notifies the server that the client has acknowleged the change
        /// </summary>
        /// <param name="state">The state acknowleged</param>
        /// <param name="servername">The server name</param>
        public abstract void Acknowledge(ACKNOWLEDGE_STATE state, string servername);

        /// <summary>
        /// A proxy exchange server registers itself at the master server
        /// </summary>
        /// <param name="servername">The server name of the client</param>
        /// <returns>True if succesful</returns>
        public abstract bool RegisterProxyExchangeClient(string servername);

        /// <summary>
        /// A proxy exchange server unregisters itself at the master server
        /// </summary>
        /// <param name="servername">The server name of the client</param>
        /// <returns>True if succesful</returns>
        public abstract bool DeRegisterProxyExchangeClient(string servername);

        #endregion

        #endregion
        #endregion
    }
}
