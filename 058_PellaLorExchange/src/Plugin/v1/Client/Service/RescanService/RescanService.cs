/*
 * Schedules and runs background rescans of Exchange mailboxes and public folders, per usergroup.
 * On start, CalculateNextRescan turns each usergroup's time grid into upcoming run times and
 * registers one timer item for the earliest. When it fires, RescanUsergroupCallback queues the
 * users of every enabled usergroup due at that time, then schedules the next run. Users also reach
 * the shared queue through the WCF methods. BackgroundRescanMailbox takes one queued ID per call,
 * rescans that user's inbox or public folder through ExOLEDB or EWS depending on the server
 * version, and chains to the next item. SyncObject guards settings and schedule,
 * _bkgRescanSyncObject guards the queue, and where both are held SyncObject is taken first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Reflection;
using PellaLor.Common.Threading;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Platform.Exchange.Server.Operations;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB;
using PellaLor.Exchange.UserDirectory;
using EPlg = PellaLor.Common.Plugin.v1.Client;
using SFReader = PellaLor.Common.IO.Serialization.SerializationReaderProxy;
using SFWriter = PellaLor.Common.IO.Serialization.SerializationWriter;
using EPlgSvc = PellaLor.Common.Plugin.v1.Client.Service;


namespace PellaLor.Exchange.Plugin.v1.Client.Service.RescanService
{
    public sealed class RescanService : EPlgSvc.PluginService
    {
        #region Member fields

        /// <summary>
        /// Passed to the information provider and parsed by ModuleGUID; it must stay a valid GUID
        /// string, or ModuleGUID throws.
        /// </summary>
        public const string MODULE_GUID = "{56D41F92-AAB7-490f-A8FE-FDE567827039}";

        /// <summary>
        /// User unique IDs waiting for a rescan. The enqueue methods keep it free of duplicates,
        /// and it is only touched under _bkgRescanSyncObject.
        /// </summary>
        private readonly Queue<Guid> _rescanUserQueue = new Queue<Guid>();

        private RescanServiceSettings _settings = new RescanServiceSettings();
        private TaskItem _taskItem;
        /// <summary>
        /// Pairs of usergroup setting and run time from the last CalculateNextRescan. Entry 0 gives
        /// the time the timer item was set for, and all entries sharing that time are handled
        /// together.
        /// </summary>
        private List<Pair<RescanServiceUsergroupSetting, DateTime>> _rescanDateTimeList;
        /// <summary>
        /// Guards _rescanUserQueue only; settings and schedule are guarded by SyncObject instead.
        /// </summary>
        private IReaderWriterLock _bkgRescanSyncObject = new MonitorReaderWriterLock();

        #endregion //Member fields


        #region Constructor / Destructor

        public RescanService()
            : base(new RescanServiceInformationProvider(MODULE_GUID))
        { }

        #endregion //Constructor / Destructor


        #region Operations

        public override Guid UpdateModuleGUID
        {
            get { return Common.Policy.PolicyAction.PolicyActionCommonConfiguration.UPDATE_MODULE_GUID; }
        }

        protected override void StartPluginServiceCallback()
        {
            // Starting only schedules the first timed run; nothing is rescanned until the timer
            // fires or a WCF method queues users.
            CalculateNextRescan();
        }

        protected override void StopPluginServiceCallback()
        {
            // Pending users are dropped. A rescan already running stops at its next mail, because
            // ScanMails checks IsStarted before each one.
            ClearRescanQueue();

            // During shutdown the timer item is left in place.
            if (null != _taskItem && !Configuration.ShutdownFlag)
            {
                TaskTimer.Current.RemoveTaskItem(ref _taskItem, true);
            }
        }

        protected override void LoadSettingsCallback(EPlgSvc.IPluginServiceSettings settings)
        {
            // Settings of any other type are ignored and the current settings stay in place.
            if (settings != null && settings is RescanServiceSettings)
            {
                LoadSettingsCallback((settings as RescanServiceSettings));
            }
        }

        private void LoadSettingsCallback(RescanServiceSettings settings)
        {
            // Kept by reference, so the default entries added below also go into the caller's
            // settings object.
            _settings = settings;

            //If the usergroup list was emptied, add a default setting for existing usergroups.
            if (_settings.AllSettings.Count == 0)
            {
                foreach (var usergroup in PluginHost.UsergroupList)
                {
                    // The global usergroup never gets a rescan entry of its own.
                    if (usergroup.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
                    {
                        _settings.SetUsergroupSetting(new RescanServiceUsergroupSetting(usergroup.UsergroupID));
                    }
                }
            }
        }

        public override EPlgSvc.IPluginServiceSettings CreateDefaultSettings()
        {
            return new RescanServiceSettings();
        }

        public override bool PluginAdmin
        {
            get { return true; }
        }

        public override string GetModuleDescription(int languageID)
        {
            return RescanServiceTextResource.GetText(languageID, RescanServiceTextResource.TextIDModuleDescription);
        }

        public override string GetModuleFullName(int languageID)
        {
            return RescanServiceTextResource.GetText(languageID, RescanServiceTextResource.TextIDModuleFullName);
        }

        public override Guid ModuleGUID
        {
            get { return new Guid(MODULE_GUID); }
        }

        private void CalculateNextRescan()
        {
            // Writer lock, because both _rescanDateTimeList and _taskItem are replaced.
            // SetRescanServerUsergroupSettings already holds this lock when it calls here, so the
            // lock is taken a second time.
            using (ReaderWriterLockManager rlm = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Writer))
            {
                // Each RescanTime grid is keyed by its setting object, so the sorted result can
                // tell which usergroup each time belongs to.
                var allSettings = new Dictionary<RescanServiceUsergroupSetting, bool[,]>();

                foreach (var setting in _settings.AllSettings)
                {
                    allSettings.Add(setting, setting.RescanTime);
                }

                // Times are computed for the next 24 hours only, and the first entry is treated as
                // the earliest run. For example, groups A and B at 14:00 and C at 18:00 give a
                // timer for 14:00; C is picked up by the recalculation that follows that run.
                _rescanDateTimeList = TimeSelectionControl.SortTimeSelections(allSettings, TimeSelectionControl.ViewTypeEnum.Next24Hours);

                // With no run times nothing is scheduled, and timed runs stop until settings
                // change or the service starts again.
                if (_rescanDateTimeList.Count > 0)
                {
                    _taskItem = new TaskItem(_rescanDateTimeList[0].Second, RescanUsergroupCallback);
                    TaskTimer.Current.AddTaskItem(_taskItem);
                }
            }
        }

        private void RescanUsergroupCallback()
        {
            try
            {
                // Only a reader lock, since the list is read here, not replaced. The writer lock
                // for rescheduling is taken later, in CalculateNextRescan, after this one has been
                // released.
                using (ReaderWriterLockManager rlm = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Reader))
                {
                    if (_taskItem != null)
                    {
                        //Remove the fired tasktimer item, not that there ever is more than one at a time.
                        TaskTimer.Current.RemoveTaskItem(ref _taskItem, true);
                    }

                    if (_rescanDateTimeList.Count > 0)
                    {
                        // Every entry due at the same moment as the earliest one belongs to this
                        // firing.
                        DateTime taskRunTime = _rescanDateTimeList[0].Second;

                        foreach (Pair<RescanServiceUsergroupSetting, DateTime> pair in _rescanDateTimeList)
                        {
                            // Disabled usergroups still appear in the schedule but are skipped
                            // here.
                            if (pair.Second == taskRunTime && pair.First.Enabled)
                            {
                                // Takes the queue lock while the SyncObject reader lock is still
                                // held.
                                EnqueueUsergroupForRescan(pair.First.UsergroupID);
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                /* can't fix it ; so no matter */
                return;
            }
            catch (Exception ex)
            {
                // Other failures are logged and the next run is still scheduled below. A thread
                // abort returns early and schedules nothing.
                PluginHost.PublishToErrorLog(this, ex);
            }

            //Don't forget to schedule another update.
            if (false == Configuration.ShutdownFlag && IsStarted)
            {
                // Rescheduling after each firing keeps the chain of timed runs going; it is
                // skipped during shutdown or after stop.
                CalculateNextRescan();
            }
        }

        #endregion //Operations


        #region PluginService methods

        [PluginMethodInvokeType(PluginInvokeTypeEnum.WcfExchange)]
        public void RescanUsergroup(Guid usergroupID)
        {
            // Queues every non-contact user of the usergroup and starts a background consumer,
            // then returns before any mailbox is rescanned.
            EnqueueUsergroupForRescan(usergroupID);
        }

        [PluginMethodInvokeType(PluginInvokeTypeEnum.WcfExchange)]
        public void RescanUser(Guid uniqueUserID)
        {
            // Returns at once; a user who is already queued is not added again.
            EnqueueUserForRescan(uniqueUserID);
        }

        [PluginMethodInvokeType(PluginInvokeTypeEnum.WcfExchange)]
        public void RescanUserList(List<Guid> uniqueUserIDList)
        {
            // A null list throws here, and duplicate IDs in the list are queued once.
            foreach (Guid uniqueUserID in uniqueUserIDList)
            {
                EnqueueUserForRescan(uniqueUserID);
            }
        }

        [PluginMethodInvokeType(PluginInvokeTypeEnum.WcfExchange)]
        public void SetRescanServerUsergroupSettings(RescanServiceUsergroupSetting usergroupSettings)
        {
            using (ReaderWriterLockManager rlm = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Writer))
            {
                // Replaces the entry that has the same usergroup ID, or adds a new one.
                _settings.SetUsergroupSetting(usergroupSettings);
                // Persists the changed settings before the schedule is rebuilt from them.
                SetSettings(_settings);
                if (null != _taskItem)
                {
                    // The pending timer item is removed so the rebuild does not leave a second
                    // item for the old time.
                    TaskTimer.Current.RemoveTaskItem(ref _taskItem, true);
                }
                // Runs inside this writer lock, so a timer firing cannot read the schedule while
                // it is being rebuilt.
                CalculateNextRescan();
            }
        }

        #endregion //PluginService methods


        #region Mailbox rescan methods

        private void RescanMailbox(IExchangeUser user, RescanServiceUsergroupSetting usergroupSetting)
        {
            Platform.Exchange.Server.Operations.IMailboxInteraction exServiceObject = null;
            try
            {
                // Contacts are skipped, and so are users whose state has neither the Licensed nor
                // the Trial flag. A Trial-only user passes, because any set bit of the mask is
                // enough.
                if (user.UserType != Common.UserDirectory.UserTypeEnum.Contact &&
                    (user.UserState & (UserStateEnum.Licensed | UserStateEnum.Trial)) != 0)
                {
                    // A missing server is turned into an exception, so the catch below logs the
                    // user name and home server.
                    ExchangeServerInstance exchangeServer = ObjectContainer.ResolveSingleton<ServerDirectory>(true).GetExchangeServer(user);
                    if (exchangeServer == null)
                    {
                        throw new ArgumentException(string.Format("RescanService.RescanMailbox() : Failed to acquire Exchange server instance for user {0} ; {1}",
                                                                  user.Username,
                                                                  user.ExchangeHomeServerName));
                    }

                    // Owned here and disposed in the finally block whatever the outcome.
                    exServiceObject = exchangeServer.GetMailboxInteraction(user);

                    int rescanCount = 0, blockCount = 0;
                    // Exchange 2000 and 2003 take the ExOLEDB path, and 2007 to 2019 take the EWS
                    // path. Any other version matches no case, scans nothing and logs Processed=0
                    // ; Blocked=0.
                    switch (exchangeServer.ExchangeVersion)
                    {
                        case ExchangeServerVersionEnum.Exchange2000:
                        case ExchangeServerVersionEnum.Exchange2003:
                            RescanMailboxExOleDb(user, usergroupSetting, exServiceObject as IExOleDbInteraction, out rescanCount, out blockCount);
                            break;
                        case ExchangeServerVersionEnum.Exchange2007:
                        case ExchangeServerVersionEnum.Exchange2010:
                        case ExchangeServerVersionEnum.Exchange2013:
                        case ExchangeServerVersionEnum.Exchange2016:
                        case ExchangeServerVersionEnum.Exchange2019:
                            RescanMailboxEWS(user, usergroupSetting, exServiceObject as IEWSInteraction, out rescanCount, out blockCount);
                            break;
                    }

                    // Logged for every eligible user who gets this far, including users with no
                    // mails.
                    PluginHost.PublishToActivityLog(
                        this,
                        string.Format("Rescan of mailbox \"{0}\" ; Processed={1} ; Blocked={2}", user.Username, rescanCount, blockCount));
                }
            }
            catch (Exception ex)
            {
                // Failures go to both logs. The activity log line carries only the user name,
                // while the error log keeps the original exception as the inner exception.
                PluginHost.PublishToActivityLog(this, string.Format("Rescan of mailbox \"{0}\" failed", user.Username));
                PluginHost.PublishToErrorLog(this,
                                             new Exception(string.Format("An error occurred during RescanService.RescanMailbox() for user {0} ; {1}",
                                                                         user.Username,
                                                                         user.ExchangeHomeServerName), ex));
            }
            finally
            {
                if (exServiceObject != null)
                {
                    exServiceObject.Dispose();
                    exServiceObject = null;
                }
            }
        }

        /// <summary>
        /// Rescans one user's inbox, or the public folder itself for a public-folder user, through
        /// ExOLEDB. The counts start at zero and stay at zero if no folder is returned.
        /// </summary>
        private void RescanMailboxExOleDb(IExchangeUser user, RescanServiceUsergroupSetting usergroupSetting, IExOleDbInteraction interactionObject, out int rescanCount, out int blockCount)
        {
            IMailboxFolder mailboxFolder = null;
            Common.Datatypes.Collections.AutoDisposableList<IMailboxMail> mails = null;
            rescanCount = 0;
            blockCount = 0;

            try
            {
                bool isPublicFolder = false;
                if (user.UserType == Common.UserDirectory.UserTypeEnum.PublicFolder)
                {
                    isPublicFolder = true;
                    string folderPath = ExOleDbPathHelper.FormatPublicFolderItemPath(user, string.Empty);
                    mailboxFolder = interactionObject.GetFolder(folderPath, false, false);
                }
                else
                {
                    mailboxFolder = interactionObject.GetFolder(MailboxFolderTypeEnum.Inbox, false);
                }

                if (mailboxFolder != null)
                {
                    // On this path only external e-mails are rescanned, whatever
                    // ExchangeConfiguration.OnlyScanExternalEmails says; the EWS path uses that
                    // setting instead.
                    bool onlyScanExternalEmails = true;
                    // The usergroup setting decides whether only unread mails are fetched.
                    mails = mailboxFolder.GetMailsForRescan(usergroupSetting.OnlyScanUnread, 20, 5, isPublicFolder, onlyScanExternalEmails);
                    ScanMails(user, mails, ref rescanCount, ref blockCount);
                }
            }
            finally
            {
                // The mails are disposed before the folder they came from.
                if (mails != null)
                {
                    mails.Dispose();
                    mails = null;
                }

                if (mailboxFolder != null)
                {
                    mailboxFolder.Dispose();
                    mailboxFolder = null;
                }
            }
        }

        /// <summary>
        /// Same steps as the ExOLEDB variant, except that the public folder is found through EWS
        /// and the external-only choice comes from ExchangeConfiguration.
        /// </summary>
        private void RescanMailboxEWS(IExchangeUser user, RescanServiceUsergroupSetting usergroupSetting, IEWSInteraction interactionObject, out int rescanCount, out int blockCount)
        {
            IMailboxFolder mailboxFolder = null;
            Common.Datatypes.Collections.AutoDisposableList<IMailboxMail> mails = null;
            rescanCount = 0;
            blockCount = 0;

            try
            {
                bool isPublicFolder = false;
                if (user.UserType == Common.UserDirectory.UserTypeEnum.PublicFolder)
                {
                    isPublicFolder = true;
                    string folderPath;
                    // The returned folder path is not used further.
                    interactionObject.GetPublicFolder(user, out mailboxFolder, out folderPath);
                }
                else
                {
                    mailboxFolder = interactionObject.GetFolder(MailboxFolderTypeEnum.Inbox);
                }

                if (mailboxFolder != null)
                {
                    mails = mailboxFolder.GetMailsForRescan(usergroupSetting.OnlyScanUnread, 20, 5, isPublicFolder, ExchangeConfiguration.OnlyScanExternalEmails);
                    ScanMails(user, mails, ref rescanCount, ref blockCount);
                }
            }
            finally
            {
                if (mails != null)
                {
                    mails.Dispose();
                    mails = null;
                }

                if (mailboxFolder != null)
                {
                    mailboxFolder.Dispose();
                    mailboxFolder = null;
                }
            }
        }

        /// <summary>
        /// Rescans each mail through the mail processor and adds to the caller's counters without
        /// resetting them. For three mails where one rescan fails, one is Blocked and one passes,
        /// rescanCount ends at 2 and blockCount at 1.
        /// </summary>
        private void ScanMails(IExchangeUser user,
             Common.Datatypes.Collections.AutoDisposableList<Platform.Exchange.Server.Operations.IMailboxMail> mailList,
             ref int rescanCount, ref int blockCount)
        {
            for (int i = 0, n = mailList.Count; i != n; ++i)
            {
                // Checked before each mail, so a stop or shutdown ends the scan between mails; the
                // counts then cover only the mails handled so far.
                if (Configuration.ShutdownFlag || false == IsStarted)
                    break;

                var mail = mailList[i];

                EPlg.Filter.MailFilterResponseEnum filterResult;
                Common.Policy.PolicyAction.PolicyActionApplyActionResult policyResult;

                //Ignore rescan failures.
                if (ExchangeEngine.Current.MailProcessor.RescanEmail(user, mail, out filterResult, out policyResult))
                {
                    //Count how many should have been blocked.
                    if (filterResult == EPlg.Filter.MailFilterResponseEnum.Blocked ||
                        filterResult == EPlg.Filter.MailFilterResponseEnum.ModifyAndContinue)
                    {
                        // ModifyAndContinue is counted as blocked too.
                        ++blockCount;
                    }

                    //The mails would have been blocked by Filters, but we silently delete them.
                    if (policyResult.Result == Common.Policy.PolicyAction.PolicyActionApplyActionResultEnum.MailDeleted)
                    {
                        // Deletion depends only on the policy step reporting MailDeleted, not on
                        // the filter response.
                        mail.Delete();
                    }

                    //Count the emails scanned.
                    ++rescanCount;
                }
            }
        }

        /// <summary>
        /// As in StopPluginServiceCallback, the timer item is kept during shutdown. The queue lock
        /// is disposed before base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (null != _taskItem && !Configuration.ShutdownFlag)
            {
                TaskTimer.Current.RemoveTaskItem(ref _taskItem, true);
            }

            DisposeRescanQueue();

            base.Dispose(disposing);
        }

        #region Administration user re-scan queue implementation

        private void ClearRescanQueue()
        {
            // Writer lock, so no enqueue or dequeue can interleave with the clear.
            using (ReaderWriterLockManager rlm = new ReaderWriterLockManager(_bkgRescanSyncObject, ReaderWriterLockTypeEnum.Writer))
            {
                _rescanUserQueue.Clear();
            }
        }

        /// <summary>
        /// Queues the group's users in list order, skipping contacts and IDs already present.
        /// Contains scans the whole queue, so each add takes time linear in the queue length.
        /// </summary>
        private void EnqueueUsergroupForRescan(Guid usergroupID)
        {
            using (ReaderWriterLockManager rlm = new ReaderWriterLockManager(_bkgRescanSyncObject, ReaderWriterLockTypeEnum.Writer))
            {
                foreach (IExchangeUser exchangeUser in PluginHost.GetUserList(usergroupID))
                {
                    if (exchangeUser.UserType == Common.UserDirectory.UserTypeEnum.Contact)
                        continue;

                    if (_rescanUserQueue.Contains(exchangeUser.UniqueID))
                        continue;

                    _rescanUserQueue.Enqueue(exchangeUser.UniqueID);
                }

                // Each call that leaves the queue non-empty while the service runs starts one more
                // background consumer. ConsumeRescanItem takes the same lock again while it is
                // held here.
                if (_rescanUserQueue.Count > 0 && IsStarted && !Configuration.ShutdownFlag)
                {
                    ConsumeRescanItem();
                }
            }
        }

        private void EnqueueUserForRescan(Guid userID)
        {
            using (ReaderWriterLockManager rlm = new ReaderWriterLockManager(_bkgRescanSyncObject, ReaderWriterLockTypeEnum.Writer))
            {
                // A duplicate ID returns without starting a consumer.
                if (_rescanUserQueue.Contains(userID))
                    return;

                _rescanUserQueue.Enqueue(userID);

                // A consumer is started only when this ID took the queue from empty to one item.
                // Otherwise the chain started earlier reaches it when it calls ConsumeRescanItem
                // again.
                if (_rescanUserQueue.Count == 1)
                {
                    ConsumeRescanItem();
                }
            }
        }

        private void ConsumeRescanItem()
        {
            using (ReaderWriterLockManager rlm = new ReaderWriterLockManager(_bkgRescanSyncObject, ReaderWriterLockTypeEnum.Writer))
            {
                if (_rescanUserQueue.Count > 0 && IsStarted && !Configuration.ShutdownFlag)
                {
                    // BackgroundRescanMailbox checks the queue again under the lock, so if another
                    // consumer empties the queue first, this call finds nothing to do.
                    AsynchroniousInvoke.FireAndForget(BackgroundRescanMailbox);
                }
            }
        }

        /// <summary>
        /// Dequeues under _bkgRescanSyncObject and returns if the queue is already empty at this
        /// point.
        /// </summary>
        private void BackgroundRescanMailbox()
        {
            // Does nothing after stop or during shutdown, which also ends the chain, because
            // ConsumeRescanItem is then not called.
            if (IsStarted && !Configuration.ShutdownFlag)
            {
                Guid userGuid;
                using (new ReaderWriterLockManager(_bkgRescanSyncObject, ReaderWriterLockTypeEnum.Writer))
                {
                    if (_rescanUserQueue.Count == 0)
                        return;

                    // Only one ID is taken per call, and the lock is released before the slow
                    // mailbox work starts.
                    userGuid = _rescanUserQueue.Dequeue();
                }
                // A user who can no longer be found, or who is not an Exchange user, gives null
                // and is skipped.
                var exchangeUser = PluginHost.GetUser(userGuid) as IExchangeUser;
                RescanServiceUsergroupSetting usergroupSetting = null;

                if (null != exchangeUser &&
                    exchangeUser.UserType != Common.UserDirectory.UserTypeEnum.Contact &&
                    (exchangeUser.UserState & (UserStateEnum.Licensed | UserStateEnum.Trial)) != 0)
                {
                    // Read under SyncObject. A usergroup without an entry gets a fresh default
                    // setting, so usergroupSetting is never null here.
                    using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Reader))
                    {
                        usergroupSetting = _settings.GetUsergroupSetting(exchangeUser.UsergroupID);
                    }

                    // The rescan runs inside a ThreadPriorityChanger set to BelowNormal for the
                    // duration of the block.
                    using (new ThreadPriorityChanger(ThreadPriority.BelowNormal))
                    {
                        RescanMailbox(exchangeUser, usergroupSetting);
                    }
                }

                // schedule the consumption of the next item
                ConsumeRescanItem();
            }
        }

        private void DisposeRescanQueue()
        {
            if (_bkgRescanSyncObject != null)
            {
                // After this the queue lock is gone, so no enqueue or consume may run after
                // Dispose.
                _bkgRescanSyncObject.Dispose();
                _bkgRescanSyncObject = null;
            }

            _rescanUserQueue.Clear();
        }

        #endregion //Administration user re-scan queue implementation


        #endregion //Mailbox rescan methods
    }
}
