/*
 * Delivers queued outbound mail. Each transaction is stored on disk under the queue path, wrapped
 * in an SMTPQueueItem and handed to the worker threads of the base queue processor, which call
 * ProcessQueueObject for it. For each item, recipients are grouped by outbound route and each
 * route's addresses are tried in turn; recipients that were delivered are removed from the
 * transaction. A fully delivered transaction is deleted, and a failed one is either moved to the
 * error path, with an optional non-delivery report, or parked in a pause queue. A timer callback
 * that reschedules itself moves parked items whose wait has passed back to the workers, and
 * SyncObject guards the pause queue that the callback and the workers share. Settings come from
 * the SMTPServer/Outbound section of the configuration file, and InitializeQueue must run before
 * items flow, reloading leftover .wrk files from disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Threading;
using PellaLor.Common.Data;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Reflection;
using PellaLor.SMTP.Datatypes;
using PellaLor.SMTP.Diagnostics;
using PellaLor.SMTP.Net;
using PellaLor.SMTP.Net.Mail;

namespace PellaLor.SMTP.Processing
{
    /// <summary>
    /// Processes all outbound SMTP messages queued for delivery
    /// </summary>
    public sealed partial class SMTPOutboundQueue : QueueProcessor<SMTPOutboundQueue.SMTPQueueItem>, ISMTPMailQueue, ISMTPOutboundQueue, IPluginConfigurable, IConfigurable
    {
        #region Properties

        /// <summary>
        /// Default queue folder under Configuration.WorkPath, used when there is no configuration
        /// file or it leaves QueuePath empty.
        /// </summary>
        private const string PATH_QUEUE_OUTBOUND                    = "Queue\\Outbound";

        /// <summary>
        /// Default error folder under WorkPath; InitializeQueue uses it only when ErrorPath is
        /// still null after the settings are loaded.
        /// </summary>
        private const string PATH_ERROR_PATH                        = "Queue\\Errors\\Outbound";

        internal const string FREEZE_QUEUE_MUTEX_NAME               = "FREEZEOUTBOUNDQUEUE";

        /// <summary>
        /// Pending timer entry for the next PulseQueueThread run. It is replaced on every run and
        /// kept here so StopQueue can remove it.
        /// </summary>
        private TaskTimer.TaskItem                 _pulseTaskItem;
        /// <summary>
        /// Active settings, replaced as a whole by LoadSettings and read field by field at each
        /// use. Values such as RetryCount or WaitInterval therefore apply to the next item, while
        /// ThreadCount and ThreadPriority wait for the next InitializeQueue.
        /// </summary>
        private SMTPOutboundQueueSettings _settings;

        /// <summary>
        /// Items waiting for their retry interval: those that failed an attempt, plus any passed to
        /// this class's EnqueueWithoutPulse. It is guarded by SyncObject and swapped for a fresh
        /// queue on each pulse.
        /// </summary>
        private Queue<SMTPQueueItem>      _pauseQueue;

        #endregion

        /// <summary>
        /// Default Constructor
        /// </summary>
        public SMTPOutboundQueue() : base("SMTPOutboundQueueThread", false, ThreadPriority.Normal, 5)
        {
            // Defaults are set first, so _settings holds usable values before LoadSettings runs.
            _settings = new SMTPOutboundQueueSettings();
            _pauseQueue = new Queue<SMTPQueueItem>();
            // Only reads the configuration here; InitializeQueue later creates the folders and
            // starts the workers from these values.
            LoadSettings();
        }

        /// <summary>
        /// Loads the current settings from the configuration file.
        /// </summary>
        private void LoadSettings()
        {
            // GetSettings builds a new settings object from the configuration file on every call.
            LoadSettings(GetSettings() as SMTPOutboundQueueSettings);
        }

        /// <summary>
        /// Re-Loads the settings.
        /// </summary>
        /// <param name="settings">The settings to load.</param>
        private void LoadSettings(SMTPOutboundQueueSettings settings)
        {
            // A null argument leaves the current settings in place.
            if (settings != null)
            {
                _settings = settings;
            }
        }

        /// <summary>
        /// Stops the queue threads.
        /// </summary>
        public override void StopQueue()
        {
            // Both checks are needed: no pulse exists if InitializeQueue never ran, and the timer
            // may already be gone during shutdown.
            if (_pulseTaskItem != null && TaskTimer.Current != null)
            {
                TaskTimer.Current.RemoveTaskItem(ref _pulseTaskItem, true);
            }

            //Stop queue
            base.StopQueue();
        }

        /// <summary>
        /// Initializes a new Queue and starts nThreads to process it.
        /// </summary>
        public override void InitializeQueue()
        {
            //Restart queue
            lock (SyncObject)
            {
                // Only the base workers are stopped, under SyncObject, so the queue can be
                // refilled from disk before new workers start.
                base.StopQueue();

                //Create QueuePath
                DirectoryHelper.DirectoryEnsureExists(_settings.QueuePath);

                //Create error Path
                if (_settings.ErrorPath == null)
                {
                    // A configured ErrorPath is used as given; only this default folder is created
                    // here.
                    _settings.ErrorPath = Path.Combine(Configuration.WorkPath, PATH_ERROR_PATH);
                    DirectoryHelper.DirectoryEnsureExists(_settings.ErrorPath);
                }

                // A null DumpDir means no copy of delivered mail is written.
                if (_settings.DumpDir != null)
                {
                    //Create DumpPath
                    DirectoryHelper.DirectoryEnsureExists(_settings.DumpDir);
                }

                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup,
                        ActivityStatusEnum.Information, "Initializing Outbound Queue :: " + _settings.ThreadCount + " threads running");
                }

                //Set nThreads
                ThreadCount = _settings.ThreadCount;

                //Set priority
                ThreadPriority = _settings.ThreadPriority;

                //Reinitialize Queue
                _enqueued.Clear();
                // Both queues are emptied before the reload, so no item sits in memory twice next
                // to the one read from its file below.
                _pauseQueue.Clear();

                //Load files
                DirectoryInfo di = new DirectoryInfo(_settings.QueuePath);
                // Each .wrk file names a queued transaction by GUID, and its transaction storage
                // file must also exist in the queue path.
                foreach (FileInfo fi in di.GetFiles("*.wrk"))
                {
                    // The base.EnqueueWithoutPulse call below is the base class's method, not this
                    // class's override, so reloaded items go straight to the worker queue instead
                    // of the pause queue.
                    Guid transactionGUID = TransactionDataProvider.GetTransactionGuidFromStorageFileName(fi.Name);
                    //Load transaction details
                    if (FileHelper.FileExists(TransactionDataProvider.CreateTransactionStoragePath(_settings.QueuePath, transactionGUID)))
                    {
                        //Enqueue new
                        base.EnqueueWithoutPulse(new SMTPQueueItem(_settings.QueuePath, transactionGUID));
                    }
                    else
                    {
                        //Invalid transaction
                        string strLog = "Could not process outbound enqueued mail : " + fi.Name;
                        // A work file without transaction data can't be delivered. It is logged
                        // and moved to the error path so the next start doesn't pick it up again.
                        if (ActivityLog.Enabled)
                        {
                            ActivityLog.LogActivityEvent(SMTPActivityTypeEnum.MessageDequeued,
                                ActivityStatusEnum.Error, strLog);
                        }
                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(new Exception(strLog),
                                ExceptionLevelEnum.Error);
                        }

                        //Move data file to error Path
                        FileHelper.FileMove(fi.FullName, Path.Combine(_settings.ErrorPath, fi.Name));
                    }
                }

                //Start worker threads
                base.InitializeQueue();

                //Register pulse
                _pulseTaskItem = new TaskTimer.TaskItem(DateTime.Now.AddSeconds((_settings.WaitInterval * 60) + 5), new NoParamDelegate(PulseQueueThread));
                // The first pulse fires WaitInterval minutes plus 5 seconds from now; with the
                // default of 1 minute that is 65 seconds.
                TaskTimer.Current.AddTaskItem(_pulseTaskItem);
            }
        }

        /// <summary>
        /// Timer callback that moves paused items whose wait has passed to the worker queue, wakes
        /// the workers and schedules its own next run.
        /// </summary>
        private void PulseQueueThread()
        {
            try
            {
                // The monitor on SyncObject is held for the whole run, including the rescheduling
                // in finally; Monitor.PulseAll below needs it held.
                Monitor.Enter(SyncObject);
                // Only the items present at this moment are examined, because count is fixed
                // before the loop.
                int count = _pauseQueue.Count;
                if (count != 0)
                {
                    DateTime now = DateTime.Now;
                    Queue<SMTPQueueItem> stillWaitingQueue = new Queue<SMTPQueueItem>(count);
                    for (int i = 0; i != count; i++)
                    {
                        SMTPQueueItem item = _pauseQueue.Dequeue();
                        if (item != null)
                        {
                            // An item is due once its last failure is more than WaitInterval
                            // minutes old; a never-tried item has LastTry = DateTime.MinValue and
                            // is due at once. Example with WaitInterval 1: an item that failed at
                            // t=30 s is not due at a pulse at t=80 s (it needs more than 90 s),
                            // but is due at the next pulse at t=145 s.
                            if (item.LastTry.AddMinutes(_settings.WaitInterval) < now)
                            {
                                //Enqueue for processing
                                Enqueue(item);
                            }
                            else
                            {
                                //Still waiting...
                                stillWaitingQueue.Enqueue(item);
                            }
                        }
                    }

                    // Swapping in the new queue keeps the waiting items in their original order.
                    _pauseQueue = stillWaitingQueue;

                    // Workers blocked on SyncObject are woken only when the base queue actually
                    // holds work.
                    if (_enqueued.Count != 0)
                    {
                        //Pulse the sheep
                        Monitor.PulseAll(SyncObject);
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exc)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exc, ExceptionLevelEnum.Error);
                }
            }
            finally
            {
                // Rescheduling happens in finally so that an exception in the body doesn't end the
                // retry cycle. No new pulse is registered once shutdown has begun or the timer is
                // gone.
                if (Configuration.ShutdownFlag == false && TaskTimer.Current != null)
                {
                    _pulseTaskItem = new TaskTimer.TaskItem(DateTime.Now.AddSeconds((_settings.WaitInterval * 60) + 5),
                        new NoParamDelegate(PulseQueueThread));
                    TaskTimer.Current.AddTaskItem(_pulseTaskItem);
                }

                Monitor.Exit(SyncObject);
            }

        }

        /// <summary>
        /// Process one item in the SMTPQueue.
        /// </summary>
        /// <param name="item">The item that should be processed</param>
        protected override void ProcessQueueObject(ref SMTPQueueItem item)
        {
            // Handles one item under the transaction's writer lock: it groups the recipients by
            // route and tries each route. It then deletes the transaction, moves it to the error
            // path, or parks it, depending on the failure count and the retry rules.
            StringWriter error = null;
            IReaderWriterLock lockObject = null;
            try
            {
                //Get SendMessage
                IOutboundTransactionData transaction = item.GetTransaction();
                if (transaction != null)
                {
                    // The lock is kept in a local because disposing or parking the item can
                    // dispose the transaction before finally runs.
                    lockObject = transaction.SyncObject;
                    lockObject.AcquireWriterLock();

                    //Backup recipient list
                    int recipientCount = transaction.MailTo.Count;
                    // Collects every routing and client error; the text becomes the reason that is
                    // logged and sent in a non-delivery report.
                    error = new StringWriter();

                    // Recipients that share a routing entry end up in one group, so each group is
                    // sent once with all of its recipients.
                    SMTPOutboundRouteInformationList routeList = new SMTPOutboundRouteInformationList();
                    // Counts recipients with no route, one failure each, and writes their domain
                    // to the error text.
                    int recipientsUnrouted = 0;

                    //Sort recipients into routes
                    foreach (string emailAddress in transaction.MailTo)
                    {
                        if (routeList.IdentifyRoute(emailAddress, transaction.RoutingSetting) == false)
                        {
                            recipientsUnrouted++;
                            error.WriteLine("Could not find route to destination server managing domain \""
                                + MailStrategy.SplitEmailAddress(MailStrategy.ConvertToEmailAddress(emailAddress)).Domain +
                                "\"");
                        }
                    }

                    {
                        SMTPClientStatusEnum status = SMTPClientStatusEnum.OperationOk;
                        // The failure counter starts from the unrouted recipients. Example:
                        // recipients a@x and b@y, where y has no route, start at 1. If x's first
                        // address is unusable the count reaches 2; if its second address then
                        // connects with no rejection, the count falls back to 1. The item still
                        // takes the failure path because of b@y.
                        int recipientsHandled = recipientsUnrouted;
                        // Only one client exists at a time; a previous one is disposed before the
                        // next is taken, and one left over is disposed in finally.
                        SMTPOutboundTransactionClientEx smtpClient = null;

                        // An empty route list, whether no recipient was routable or there were no
                        // recipients at all, adds one failure below, so such a transaction always
                        // takes the failure path.
                        if (routeList.Count != 0)
                        {
                            // An exception anywhere in this block abandons all remaining routes
                            // and counts as a single failure.
                            try
                            {
                                foreach (SMTPOutboundRouteInformation opt in routeList)
                                {
                                    int recipientsHandledBeforeRoute = recipientsHandled;
                                    //Send to acquired config
                                    foreach (RoutingEntry.RouteAddressInformation routeAddress in opt.RoutingEntry.AddressList)
                                    {
                                        // Addresses are tried in list order. An address whose
                                        // state is neither Ok nor confirmed by CheckRouting counts
                                        // one failure, and the next address is tried.
                                        if (SMTPOutboundRouteInformationList.ValidateRoute(routeAddress))
                                        {
                                            if (smtpClient != null)
                                            {
                                                smtpClient.Dispose();
                                                smtpClient = null;
                                            }

                                            // With UseSMTPQueue the client is handed back through
                                            // ReleaseSMTPClient after a connected send; otherwise
                                            // it is disposed before the next client is taken or in
                                            // finally.
                                            smtpClient =
                                                SMTPClientProvider.Current.GetSMTPClient(
                                                    routeAddress.IPAddress, routeAddress.Port, _settings.SocketSendTimeout, _settings.SocketReceiveTimeout);

                                            //Send mail
                                            status = smtpClient.SendEmail(transaction.Mail,
                                                transaction.MailFrom, opt.MailTo,
                                                transaction.InboundTransactionID,
                                                transaction.OutboundTransactionID,
                                                _settings.UseSMTPQueue,
                                                _settings.SocketSendTimeout,
                                                _settings.SocketReceiveTimeout);

                                            //Add errors
                                            if (string.IsNullOrEmpty(smtpClient.ErrorMessages) == false)
                                            {
                                                error.WriteLine(smtpClient.ErrorMessages);
                                            }

                                            // Status is a flag set, and only the
                                            // ConnectionSuccessful bit decides whether this
                                            // address served the route. Any other result counts
                                            // one failure and moves on to the next address.
                                            if ((status & SMTPClientStatusEnum.ConnectionSuccessful) ==
                                                SMTPClientStatusEnum.ConnectionSuccessful)
                                            {
                                                // The addresses of this route that failed before
                                                // this one took the mail count no more.
                                                recipientsHandled = recipientsHandledBeforeRoute;
                                                //Check for any failed recipients
                                                foreach (string rcpt in opt.MailTo)
                                                {
                                                    // Recipients the server did not report as failed are
                                                    // removed from the transaction, so a retry or a
                                                    // non-delivery report covers only those still
                                                    // undelivered.
                                                    if (smtpClient.FailedRecipients.Contains(rcpt) == false)
                                                    {
                                                        //Successfully sent
                                                        transaction.MailTo.Remove(rcpt);
                                                    }
                                                }

                                                // All rejected recipients of one route together add
                                                // a single failure. The status is overwritten with
                                                // RecipientRejected, replacing the flags returned by
                                                // SendEmail.
                                                if (smtpClient.FailedRecipients.Count != 0)
                                                {
                                                    //Mail did fail for some recipients
                                                    recipientsHandled++;
                                                    status = SMTPClientStatusEnum.RecipientRejected;
                                                }

                                                // Either way, a connected send ends the loop over
                                                // this route's addresses, and no further address is
                                                // tried.
                                                if (_settings.UseSMTPQueue == false)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    // The client is returned to the provider instead of
                                                    // being disposed; clearing the local keeps the next
                                                    // route and finally from disposing it.
                                                    SMTPClientProvider.Current.ReleaseSMTPClient(smtpClient);
                                                    smtpClient = null;

                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                //Send failed
                                                recipientsHandled++;
                                            }
                                        }
                                        else
                                        {
                                            // The error line records the address, the port and the
                                            // route state that made it unusable.
                                            error.WriteLine("Unable to connect to route (" + routeAddress.Address + ":" + routeAddress.Port + " ; route state=" + EnumConverter<RoutingStateEnum>.ToString(routeAddress.State) + ")");
                                            recipientsHandled++;
                                        }
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                // Logged as a warning; the item still goes on to the delete,
                                // error-path or retry decision below.
                                if (ExceptionLog.Enabled)
                                {
                                    ExceptionLog.Publish(exc, ExceptionLevelEnum.Warning, false);
                                }

                                //Catch all unhandled exceptions
                                recipientsHandled++;
                            }
                            finally
                            {
                                if (smtpClient != null)
                                {
                                    smtpClient.Dispose();
                                    smtpClient = null;
                                }
                            }
                        }
                        else
                        {
                            //No routes found
                            recipientsHandled++;
                        }

                        {
                            // recipientsHandled counts failures, not successes. Zero means every
                            // recipient had a route, every route reached a server and no recipient
                            // was rejected, so the transaction is finished and deleted.
                            if (recipientsHandled == 0)
                            {
                                if (ActivityLog.Enabled)
                                {
                                    ActivityLog.LogActivityEvent(SMTPActivityTypeEnum.MessageDequeued,
                                        ActivityStatusEnum.OK, "Mail dequeued from outbound queue"
                                        + " ; TransactionID="
                                        + transaction.InboundTransactionID
                                        + " ; OutboundTransactionID="
                                        + transaction.OutboundTransactionID);
                                }

                                //Dump contents of transaction as EML
                                if (_settings.DumpDir != null)
                                {
                                    // Each delivered mail is dumped under a new GUID file name, so
                                    // dumps don't overwrite one another.
                                    FileHelper.FileSave(
                                        Path.Combine(_settings.DumpDir, Guid.NewGuid().ToString("D") + ".eml"),
                                        transaction.Mail, false);
                                }

                                //Remove tx
                                TransactionDataProvider.DeleteOutboundTransactionData(transaction, item.SourceDirectory);

                                //Free item
                                item.Dispose(); // Decrement Mail Queue Item performance counter
                            }
                            else
                            {
                                // The item leaves the queue when its retry count exceeds
                                // RetryCount, when the last status has the Canceled flag, or when
                                // the transaction lacks KeepQueueEntry. Without that flag the
                                // first failed attempt is final. With RetryCount 360, failures 1
                                // to 360 are parked and the 361st ends it.
                                if ((item.RetryCount += 1) > _settings.RetryCount
                                    || (status & SMTPClientStatusEnum.Canceled) == SMTPClientStatusEnum.Canceled
                                    || (transaction.RoutingSetting & RoutingSettingEnum.KeepQueueEntry) != RoutingSettingEnum.KeepQueueEntry)
                                {
                                    //Remove tx
                                    if ((transaction.RoutingSetting & RoutingSettingEnum.SyncDontDeleteTransaction) !=
                                        RoutingSettingEnum.SyncDontDeleteTransaction)
                                    {
                                        // Unless SyncDontDeleteTransaction is set, the data is
                                        // moved from the queue path to the error path; the log
                                        // entry is written only when the move succeeds.
                                        if (
                                            TransactionDataProvider.MoveOutboundTransactionData(transaction,
                                                _settings.QueuePath,
                                                _settings.ErrorPath))
                                        {
                                            string logMsg =
                                                "Could not process outbound enqueued email ; TransactionID=" +
                                                transaction.InboundTransactionID + " ; OutboundTransactionID=" +
                                                transaction.OutboundTransactionID + " ; moved to \"" +
                                                _settings.ErrorPath + "\" with ID \"" +
                                                transaction.TransactionGUID + "\" ; reason \"" +
                                                error.ToString() + "\"";

                                            if (ActivityLog.Enabled)
                                            {
                                                ActivityLog.LogActivityEvent(SMTPActivityTypeEnum.MessageDequeued,
                                                    ActivityStatusEnum.Error, logMsg);
                                            }
                                            if (ExceptionLog.Enabled)
                                            {
                                                ExceptionLog.Publish(
                                                    "SMTPOutboundQueue :: ProcessQueueObject :: " + logMsg,
                                                    ExceptionLevelEnum.Warning, false);
                                            }
                                        }

                                        //Send NDR
                                        if (_settings.SendNDR && transaction.TransactionType != OutboundTransactionTypeEnum.NDR)
                                        {
                                            // A sender that converts to an empty address gets no
                                            // report. Reports go out with the empty reverse path
                                            // "<>", so this check keeps bounces from producing
                                            // further bounces.
                                            bool sendNDR = MailStrategy.ConvertToEmailAddress(transaction.MailFrom).Length != 0;
                                            if (sendNDR)
                                            {
                                                // Any X-Auto-Response-Suppress header containing
                                                // AutoReply or NDR, as a case-insensitive substring,
                                                // suppresses the report; "OOF, AutoReply" is one
                                                // example.
                                                foreach (MailHeaderItem headerItem in transaction.Mail.AllHeaders.GetMailHeaderByName("X-Auto-Response-Suppress"))
                                                {
                                                    if (headerItem.Value.IndexOf("AutoReply",StringComparison.InvariantCultureIgnoreCase) != -1 ||
                                                        headerItem.Value.IndexOf("NDR", StringComparison.InvariantCultureIgnoreCase) != -1)
                                                    {
                                                        sendNDR = false;
                                                        break;
                                                    }
                                                }
                                            }

                                            if (sendNDR)
                                            {
                                                // The report carries the collected error text and
                                                // lists only the recipients still left in MailTo.
                                                NonDeliverableMail(transaction, error.ToString());
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With SyncDontDeleteTransaction set, the data is deleted
                                        // instead of moved, and no report is sent.
                                        TransactionDataProvider.DeleteOutboundTransactionData(transaction,
                                            item.SourceDirectory);
                                    }

                                    //Free item
                                    item.Dispose();
                                }
                                else
                                {
                                    //Remember time of failure
                                    item.LastTry = DateTime.Now;

                                    //Send delay mess
                                    if (_settings.SendDelayMessageAfterRetriesCount != 0 &&
                                        item.RetryCount > _settings.SendDelayMessageAfterRetriesCount
                                        && (transaction.RoutingSetting & RoutingSettingEnum.SyncDontDeleteTransaction) !=
                                           RoutingSettingEnum.SyncDontDeleteTransaction)
                                    {
                                        // The call is made on every failed attempt once the retry
                                        // count passes SendDelayMessageAfterRetriesCount; with the
                                        // default of 60 that is from the 61st failure on. A
                                        // setting of zero or the SyncDontDeleteTransaction flag
                                        // turns it off.
                                        SendDelayMail(transaction);
                                    }

                                    //Reduce recipient list
                                    if (recipientCount != transaction.MailTo.Count)
                                    {
                                        // The shortened recipient list is saved before the item is
                                        // parked. Parking releases the in-memory transaction, and
                                        // the next attempt reloads it from disk through
                                        // GetTransaction.
                                        TransactionDataProvider.UpdateOutboundTransactionData(transaction,
                                            _settings.QueuePath);
                                    }

                                    //Re-enqueue locally
                                    EnqueueInPauseQueue(item);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // GetTransaction returned null and has already logged the load failure; the
                    // entry is dropped and disposed, which releases its performance counter.
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(
                            "No transaction given for item.Filepath - deleting entry", ExceptionLevelEnum.Error, false);
                    }
                    TransactionDataProvider.DeleteOutboundTransactionData(transaction, item.SourceDirectory);
                    item.Dispose();
                }
            }
            catch (Exception exc)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exc, ExceptionLevelEnum.Error);
                }
            }
            finally
            {
                if (error != null)
                {
                    error.Dispose();
                    error = null;
                }

                if (lockObject != null)
                {
                    // Disposing or parking the item disposes the transaction, which can already
                    // have disposed its lock; in that case the release is skipped.
                    if (lockObject.IsDisposed == false)
                    {
                        lockObject.ReleaseWriterLock();
                    }

                    lockObject = null;
                }
            }

            // Clears the caller's reference; a parked item stays reachable only through the pause
            // queue.
            item = null;
        }

        /// <summary>
        /// Parking is the same as this class's EnqueueWithoutPulse: the item waits for the next
        /// pulse instead of waking a worker.
        /// </summary>
        private void EnqueueInPauseQueue(SMTPQueueItem item)
        {
            EnqueueWithoutPulse(item);
        }

        /// <summary>
        /// Overrides the base behaviour. The transaction is released from memory outside the lock,
        /// and the item goes to the pause queue, so it reaches a worker only through
        /// PulseQueueThread; null items are ignored.
        /// </summary>
        public override void EnqueueWithoutPulse(SMTPQueueItem item)
        {
            if (item != null)
            {
                item.ReleaseTransactionFromMemory();
                lock (SyncObject)
                {
                    _pauseQueue.Enqueue(item);
                }
            }
        }

        /// <summary>
        /// Enqueues an Entity to be sent.
        /// </summary>
        public void Enqueue(IOutboundTransactionData transaction)
        {
            // A reference is added before the transaction is stored. The result of EnqueueInternal
            // is not passed on, so a store failure shows up only in the activity log.
            transaction.AddReference();
            EnqueueInternal(transaction);
        }

        /// <summary>
        /// Stores and enqueues an outbound email
        /// </summary>
        /// <param name="transaction">The outbound email</param>
        /// <returns>true if the email was sucessfully queued, false otherwise</returns>
        private bool EnqueueInternal(IOutboundTransactionData transaction)
        {
            // The transaction is written to the queue path first, so it is on disk before any
            // worker sees the item; if the write fails, nothing is queued.
            if (TransactionDataProvider.StoreOutboundTransactionData(transaction, _settings.QueuePath))
            {
                // The IDs are copied before Enqueue, because a worker may take and release the
                // transaction as soon as it is queued.
                long inboundTransactionID = transaction.InboundTransactionID;
                long outboundTransactionID = transaction.OutboundTransactionID;

                //Backlog might grow, put memory pressure on thing
                SMTPQueueItem queueItem = new SMTPQueueItem(_settings.QueuePath, transaction);
                // Above the backlog threshold the data is dropped from memory at once and reloaded
                // when a worker reaches the item. The threshold is 10 by default, or ThreadCount ×
                // 2 when the configuration file is read. Example: 8 threads give 16, so once more
                // than 16 items are waiting, each new one is queued without its data in memory.
                if (Count > _settings.QueueBacklogThreshold)
                {
                    queueItem.ReleaseTransactionFromMemory();
                }

                //Enqueue item
                Enqueue(queueItem);
                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(SMTPActivityTypeEnum.MessageEnqueued,
                        ActivityStatusEnum.OK, "Mail enqueued for delivery ; TransactionID="
                        + inboundTransactionID.ToString()
                        + " ; OutboundTransactionID="
                        + outboundTransactionID.ToString());
                }

                return true;
            }


            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(SMTPActivityTypeEnum.MessageEnqueued,
                    ActivityStatusEnum.Error,
                    "Mail failed to be enqueued for delivery; TransactionID=" + transaction.InboundTransactionID +
                    " ; OutboundTransactionID=" + transaction.OutboundTransactionID);
            }

            return false;
        }

        #region Helper methods

        /// <summary>
        /// Builds a non-delivery report from the original mail, the error text and the recipients
        /// left in MailTo. It submits the report to the plugin host from the empty reverse path
        /// "&lt;&gt;" to the original sender; a null result from the factory sends nothing.
        /// </summary>
        private static void NonDeliverableMail(IOutboundTransactionData transaction, string errorMessage)
        {
            IPluginMail mail = ObjectContainer.ResolveSingleton<MailFactory>().CreateNonDeliveryMail(transaction.Mail, transaction.MailFrom,
                errorMessage, transaction.MailTo.ToArray());

            if (mail != null)
            {
                PluginHost.Current.SendMail(PluginHostCallbackProcessingTypeEnum.User, "<>", new string[] { transaction.MailFrom }, mail, null);
                mail.Dispose();
                mail = null;
            }
        }

        private static void SendDelayMail(IOutboundTransactionData transaction)
        {
        }

        #endregion

        #region ISMTPMailQueue Members

        /// <summary>
        /// Returns a new object read from the configuration file on each call, so callers can
        /// change it without touching the queue's active settings.
        /// </summary>
        public ISettings GetSettings()
        {
            SMTPOutboundQueueSettings _config = new SMTPOutboundQueueSettings();
            _config.LoadConfigurationSection();

            return _config;
        }

        /// <summary>
        /// Objects of any other settings type are ignored. The settings are saved to the file first
        /// and then made active; ThreadCount and ThreadPriority take effect only at the next
        /// InitializeQueue.
        /// </summary>
        public void SetSettings(ISettings settings)
        {
            if (settings != null && settings is SMTPOutboundQueueSettings)
            {
                ((SMTPOutboundQueueSettings)settings).SaveConfigurationSection();
                LoadSettings((SMTPOutboundQueueSettings)settings);
            }
        }

        #endregion

        #region Helper classes

        /// <summary>
        /// Represents an element of the queue.
        /// </summary>
        public sealed partial class SMTPQueueItem : IDisposable
        {
            /// <summary>
            /// Loaded lazily by GetTransaction and dropped by ReleaseTransactionFromMemory, so
            /// parked and backlog items hold only their GUID and folder.
            /// </summary>
            private IOutboundTransactionData _transaction;

            #region Public fields

            /// <summary>
            /// Folder that the transaction is loaded from, and deleted from on completion.
            /// </summary>
            public readonly string SourceDirectory;

            public readonly Guid TransactionGUID;

            /// <summary>
            /// Count of failed attempts; ProcessQueueObject increments it before comparing it with
            /// the RetryCount setting.
            /// </summary>
            public ushort RetryCount;

            /// <summary>
            /// Time of the last failed attempt. It stays DateTime.MinValue until the first failure,
            /// so a new item counts as due at the first pulse.
            /// </summary>
            public DateTime LastTry;

            public bool IsBeingSent;
            #endregion

            #region Private constructor

            /// <summary>
            /// Each item increments the outbound queue counter when built; Dispose or the finalizer
            /// decrements it.
            /// </summary>
            private SMTPQueueItem()
            {
                SMTPPerformanceMonitor.Current.PerformanceCounters.IncrementPerformanceCounter(SMTPPerformanceCounterTypeEnum.OutboundQueue);
            }

            #endregion

            #region Public constructors

            /// <summary>
            /// Chains to the private constructor for the counter; the transaction is loaded only
            /// when GetTransaction is first called.
            /// </summary>
            public SMTPQueueItem(string sourceDirectory, Guid transactionGUID) : this()
            {
                SourceDirectory = sourceDirectory;
                TransactionGUID = transactionGUID;
                RetryCount = 0;
                LastTry = DateTime.MinValue;

                IsBeingSent = false;

                _transaction = null;
            }

            #endregion


            #region Destructor

            /// <summary>
            /// Runs only when Dispose was never called, so items that are simply dropped still
            /// decrement the counter.
            /// </summary>
            ~SMTPQueueItem()
            {
                Dispose(false);
            }

            #endregion

            #region Public functions

            /// <summary>
            /// Loads the transaction from SourceDirectory on first use and caches it. If the load
            /// fails it logs, returns null and tries again on the next call.
            /// </summary>
            public IOutboundTransactionData GetTransaction()
            {
                if (_transaction == null)
                {
                    _transaction = TransactionDataProvider.LoadOutboundTransactionData(TransactionGUID,
                        SourceDirectory);

                    if (_transaction == null)
                    {
                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(new Exception("Could not load Outbound Transaction"),
                                ExceptionLevelEnum.Error);
                        }
                    }
                }

                return _transaction;
            }

            /// <summary>
            /// Disposes the cached transaction, so the next GetTransaction reloads it from disk; a
            /// second call does nothing.
            /// </summary>
            public void ReleaseTransactionFromMemory()
            {
                if (_transaction != null)
                {
                    _transaction.Dispose();
                    _transaction = null;
                }
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                Dispose(true);
                // Suppressing finalization keeps the finalizer from decrementing the counter a
                // second time.
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Releases the transaction and decrements the queue performance counter
            /// </summary>
            private void Dispose(bool disposing)
            {
                ReleaseTransactionFromMemory();

                // During shutdown, or when no counters exist, the counter is left unchanged.
                if (Configuration.ShutdownFlag == false && SMTPPerformanceMonitor.Current.PerformanceCounters != null)
                {
                    SMTPPerformanceMonitor.Current.PerformanceCounters.DecrementPerformanceCounter(SMTPPerformanceCounterTypeEnum.OutboundQueue);
                }
            }
            #endregion
        }

        /// <summary>
        /// Configuration class.
        /// </summary>
        [Serializable]
        internal sealed class SMTPOutboundQueueSettings : Settings, IAutomateSerialization, IConfigurationFileSectionFacade
        {
            #region Constants

            /// <summary>
            /// Applies only until LoadConfigurationSection replaces it with the global default
            /// thread count.
            /// </summary>
            internal const byte DEFAULT_THREAD_COUNT = 5;

            internal const ThreadPriority DEFAULT_THREAD_PRIORITY = ThreadPriority.Normal;

            internal const bool DEFAULT_USE_SMTPQUEUE = false;

            /// <summary>
            /// Multiplied by ThreadCount to give QueueBacklogThreshold when the configuration file
            /// is read.
            /// </summary>
            internal const int DEFAULT_QUEUE_BACKLOG_THRESHOLD_FACTOR = 2;

            /// <summary>
            /// Backlog threshold used when no configuration file exists; it equals the default of 5
            /// threads × 2.
            /// </summary>
            internal const int DEFAULT_QUEUE_BACKLOG_THRESHOLD =
                10;

            internal const bool DEFAULT_SEND_NDR = true;

            /// <summary>
            /// Minutes between retries, stored in the file as RetryIntervalMinutes; the pulse also
            /// fires every such interval plus 5 seconds.
            /// </summary>
            internal const int DEFAULT_WAIT_INTERVAL = 1;

            /// <summary>
            /// Retries allowed after the first failure before the transaction goes to the error
            /// path. At a 1-minute interval, 360 retries span at least six hours, since each retry
            /// needs a gap of more than one minute.
            /// </summary>
            internal const ushort DEFAULT_RETRY_COUNT = 360;

            /// <summary>
            /// Failure count after which SendDelayMail is called on each further failure; zero
            /// disables it.
            /// </summary>
            internal const ushort DEFAULT_SEND_DELAYMESSAGE_AFTER_RETRIES_COUNT = 60;

            internal const int DEFAULT_SOCKET_SEND_TIMEOUT = 60000;

            internal const int DEFAULT_SOCKET_RETRIEVE_TIMEOUT = 60000;

            #endregion

            #region Properties

            // ReSharper disable InconsistentNaming
            public int WaitInterval;
            public ushort RetryCount;
            public ushort SendDelayMessageAfterRetriesCount;
            public string DumpDir;
            public string ErrorPath;
            public string QueuePath;
            public bool SendNDR;
            /// <summary>
            /// A byte, so LoadConfigurationSection's Convert.ToByte and GetByte limit the thread
            /// count to 255.
            /// </summary>
            public byte ThreadCount;
            /// <summary>
            /// Stored in the file as its numeric byte value.
            /// </summary>
            public ThreadPriority ThreadPriority;
            public bool UseSMTPQueue;
            public int QueueBacklogThreshold;
            public int SocketSendTimeout;
            public int SocketReceiveTimeout;
            // ReSharper restore InconsistentNaming

            #endregion Properties

            #region Constructor

            public SMTPOutboundQueueSettings() : base()
            {
                // UseSMTPQueue stays false and all paths stay null until LoadConfigurationSection
                // fills them in.
                WaitInterval = DEFAULT_WAIT_INTERVAL;
                RetryCount = DEFAULT_RETRY_COUNT;
                SendDelayMessageAfterRetriesCount = DEFAULT_SEND_DELAYMESSAGE_AFTER_RETRIES_COUNT;
                SendNDR = DEFAULT_SEND_NDR;
                ThreadCount = DEFAULT_THREAD_COUNT;
                ThreadPriority = DEFAULT_THREAD_PRIORITY;
                QueueBacklogThreshold = DEFAULT_QUEUE_BACKLOG_THRESHOLD;
                SocketSendTimeout = DEFAULT_SOCKET_SEND_TIMEOUT;
                SocketReceiveTimeout = DEFAULT_SOCKET_RETRIEVE_TIMEOUT;
            }

            /// <summary>
            /// Serialization constructor; it assigns the same defaults as the public constructor.
            /// </summary>
            private SMTPOutboundQueueSettings(System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context) : base(info, context)
            {
                WaitInterval = DEFAULT_WAIT_INTERVAL;
                RetryCount = DEFAULT_RETRY_COUNT;
                SendDelayMessageAfterRetriesCount = DEFAULT_SEND_DELAYMESSAGE_AFTER_RETRIES_COUNT;
                SendNDR = DEFAULT_SEND_NDR;
                ThreadCount = DEFAULT_THREAD_COUNT;
                ThreadPriority = DEFAULT_THREAD_PRIORITY;
                QueueBacklogThreshold = DEFAULT_QUEUE_BACKLOG_THRESHOLD;
                SocketSendTimeout = DEFAULT_SOCKET_SEND_TIMEOUT;
                SocketReceiveTimeout = DEFAULT_SOCKET_RETRIEVE_TIMEOUT;
            }

            #endregion Constructor

            #region IConfigurationFileSectionFacade Members

            public void LoadConfigurationSection()
            {
                // Thread count and priority begin from the global processing defaults. If the
                // configuration file is missing, QueuePath is Queue\Outbound under WorkPath and the
                // remaining fields keep their constructor defaults.
                ThreadCount = Convert.ToByte(Configuration.DefaultProcessingThreadCount);
                // Thread count and priority begin from the global defaults, which the file can
                // then override.
                ThreadPriority = Configuration.DefaultProcessingThreadPriority;
                QueuePath = Path.Combine(Configuration.WorkPath, PATH_QUEUE_OUTBOUND);

                // The file name comes from the ConfigurationFile app setting and is resolved
                // against ConfigurationPath.
                string filePath = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
                if (FileHelper.FileExists(filePath))
                {
                    using (ConfigurationFileManager configFile = new ConfigurationFileManager(filePath))
                    {
                        // Only the first SMTPServer section and its first Outbound child are read.
                        ConfigurationFileManager.ConfigurationFileSection node = configFile.GetSection("SMTPServer")[0].GetSection("Outbound")[0];

                        // A missing path key yields null, which the checks below replace or keep.
                        QueuePath = node.GetString("QueuePath", null);
                        ErrorPath = node.GetString("ErrorPath", null);
                        DumpDir = node.GetString("DumpPath", null);
                        // A missing ThreadCount keeps the global default set above. A missing
                        // ThreadPriority falls back to 2, which is ThreadPriority.Normal, not the
                        // global default.
                        ThreadCount = node.GetByte("ThreadCount", ThreadCount);
                        ThreadPriority = (ThreadPriority)node.GetByte("ThreadPriority", 2);
                        WaitInterval = node.GetInt32("RetryIntervalMinutes", DEFAULT_WAIT_INTERVAL);
                        RetryCount = node.GetUInt16("RetryCount", DEFAULT_RETRY_COUNT);
                        SendDelayMessageAfterRetriesCount = node.GetUInt16("SendDelayMessageAfterRetriesCount", DEFAULT_SEND_DELAYMESSAGE_AFTER_RETRIES_COUNT);
                        UseSMTPQueue = node.GetBoolean("UseSMTPQueue", false);
                        SendNDR = node.GetBoolean("SendNDR", true);
                        SocketSendTimeout = node.GetInt32("SocketSendTimeout", DEFAULT_SOCKET_SEND_TIMEOUT);
                        SocketReceiveTimeout = node.GetInt32("SocketReceiveTimeout", DEFAULT_SOCKET_RETRIEVE_TIMEOUT);

                        // Empty strings become null, the value InitializeQueue tests: a null
                        // ErrorPath gets the default folder, and a null DumpDir disables dumps.
                        if (string.IsNullOrEmpty(DumpDir))
                        {
                            DumpDir = null;
                        }

                        if (string.IsNullOrEmpty(ErrorPath))
                        {
                            ErrorPath = null;
                        }

                        if (string.IsNullOrEmpty(QueuePath))
                        {
                            QueuePath = Path.Combine(Configuration.WorkPath, PATH_QUEUE_OUTBOUND);
                        }

                        // Derived rather than read; for example, ThreadCount 8 gives 16.
                        QueueBacklogThreshold = ThreadCount * DEFAULT_QUEUE_BACKLOG_THRESHOLD_FACTOR;
                    }
                }
            }

            /// <summary>
            /// Writes the current values into the same section that LoadConfigurationSection reads.
            /// </summary>
            public void SaveConfigurationSection()
            {
                string filePath = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);

                using (ConfigurationFileManager configFile = new ConfigurationFileManager(filePath))
                {
                    ConfigurationFileManager.ConfigurationFileSection node = configFile.GetSection("SMTPServer")[0].GetSection("Outbound")[0];

                    // An empty path removes its key, so the next load falls back to the default.
                    if (string.IsNullOrEmpty(QueuePath))
                    {
                        node.RemoveValue("QueuePath");
                    }
                    else
                    {
                        node.SetValue("QueuePath", QueuePath);
                    }

                    if (string.IsNullOrEmpty(ErrorPath))
                    {
                        node.RemoveValue("ErrorPath");
                    }
                    else
                    {
                        node.SetValue("ErrorPath", ErrorPath);
                    }

                    if (string.IsNullOrEmpty(DumpDir))
                    {
                        node.RemoveValue("DumpPath");
                    }
                    else
                    {
                        node.SetValue("DumpPath", DumpDir);
                    }

                    // QueueBacklogThreshold is not written, because it is recomputed from
                    // ThreadCount on load.
                    node.SetValue("ThreadCount", ThreadCount);
                    node.SetValue("ThreadPriority", (byte)ThreadPriority);
                    node.SetValue("RetryIntervalMinutes", WaitInterval);
                    node.SetValue("RetryCount", RetryCount);
                    node.SetValue("SendDelayMessageAfterRetriesCount", SendDelayMessageAfterRetriesCount);
                    node.SetValue("SocketSendTimeout", SocketSendTimeout);
                    node.SetValue("SocketReceiveTimeout", SocketReceiveTimeout);
                    node.SetValue("UseSMTPQueue", UseSMTPQueue);
                    node.SetValue("SendNDR", SendNDR);
                }
            }

            #endregion IConfigurationFileSectionFacade Members
        }

        /// <summary>
        /// Represents a collection of routes that should receive the email
        /// </summary>
        private sealed class SMTPOutboundRouteInformationList : IEnumerable<SMTPOutboundRouteInformation>
        {
            /// <summary>
            /// Holds one group per routing entry found, in the order the recipients first needed
            /// them.
            /// </summary>
            private readonly List<SMTPOutboundRouteInformation> _list;

            #region Constructor

            internal SMTPOutboundRouteInformationList()
            {
                _list = new List<SMTPOutboundRouteInformation>();
            }

            #endregion

            #region Internal methods

            /// <summary>
            /// An Ok address is accepted at once, an Unknown one is checked through
            /// RoutingManager.CheckRouting, and any other state rejects the address.
            /// </summary>
            internal static bool ValidateRoute(RoutingEntry.RouteAddressInformation address)
            {
                //Route ok
                if (address.State == RoutingStateEnum.Ok)
                {
                    return true;
                }

                //Route unknown
                if (address.State == RoutingStateEnum.Unknown)
                {
                    return RoutingManager.Current.CheckRouting(address);
                }

                return false;
            }

            /// <summary>
            /// Identifies and stores a route for a given email address
            /// </summary>
            /// <param name="emailAddress">The email address to find a route for</param>
            /// <param name="routingSetting">The auto route flags for the email</param>
            /// <returns>true if the route was found, false otherwise</returns>
            internal bool IdentifyRoute(string emailAddress, RoutingSettingEnum routingSetting)
            {
                // Adds the address to a group as a side effect; false means no route was found or
                // the lookup threw.
                SMTPOutboundRouteInformation opt = IdentifyRouteInternal(emailAddress, routingSetting);

                return opt != null;
            }

            /// <summary>
            /// Returns an item with the given domain.
            /// </summary>
            private SMTPOutboundRouteInformation IdentifyRouteInternal(string emailAddress, RoutingSettingEnum routingSetting)
            {
                // The domain is taken from the normalised address, so display-name forms match
                // like bare addresses.
                var domain = MailStrategy.SplitEmailAddress(MailStrategy.ConvertToEmailAddress(emailAddress)).Domain;
                foreach (SMTPOutboundRouteInformation item in _list)
                {
                    foreach (string itemDomain in item.RoutingEntry.Domains)
                    {
                        if (Functions.StringCompareIgnoreCase(domain, itemDomain))
                        {
                            item.MailTo.Add(emailAddress);
                            return item;
                        }
                    }
                }

                // Exceptions from the routing lookup are swallowed and treated like a missing
                // route.
                try
                {
                    RoutingEntry routingEntry;
                    bool wildCard;
                    // A route that is found creates a new group holding this address.
                    if (RoutingManager.Current.GetOutboundRouteConfiguration(domain, routingSetting, out routingEntry, out wildCard) == true)
                    {
                        SMTPOutboundRouteInformation result = new SMTPOutboundRouteInformation(routingEntry, emailAddress);
                        _list.Add(result);

                        return result;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }

            #endregion

            #region Internal properties

            /// <summary>
            /// Number of unique servers in the Route List
            /// </summary>
            internal int Count
            {
                // Number of route groups; it is zero when no recipient could be routed.
                get { return _list.Count; }
            }

            #endregion

            #region IEnumerable<SMTPOutboundRouteInformation> Members

            /// <summary>
            /// Enumerates in insertion order, which is the order ProcessQueueObject tries the
            /// routes.
            /// </summary>
            public IEnumerator<SMTPOutboundRouteInformation> GetEnumerator()
            {
                return _list.GetEnumerator();
            }

            #endregion

            #region IEnumerable Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return _list.GetEnumerator();
            }

            #endregion
        }

        /// <summary>
        /// Represents an candidate route, that might receive the email
        /// </summary>
        private sealed class SMTPOutboundRouteInformation
        {
            #region Constants

            /// <summary>
            /// Only the initial capacity; the list grows as recipients join.
            /// </summary>
            private const int DEFAULT_MAILTO_LIST_CAPACITY = 5;

            #endregion

            #region Internal Data members

            /// <summary>
            /// Recipients sent together in one SendEmail call over this route; the client's
            /// FailedRecipients are checked against this list.
            /// </summary>
            internal readonly List<string> MailTo;

            /// <summary>
            /// Supplies the domains matched in IdentifyRouteInternal and the addresses tried in
            /// order when sending.
            /// </summary>
            internal readonly RoutingEntry RoutingEntry;

            #endregion

            #region Constructors

            private SMTPOutboundRouteInformation()
            {
                MailTo = new List<string>(DEFAULT_MAILTO_LIST_CAPACITY);
            }

            /// <summary>
            /// The recipient that caused the route lookup is the group's first member.
            /// </summary>
            internal SMTPOutboundRouteInformation(RoutingEntry routingEntry, string emailAddress)
            {
                MailTo = new List<string>(DEFAULT_MAILTO_LIST_CAPACITY);

                RoutingEntry = routingEntry;
                MailTo.Add(emailAddress);
            }

            #endregion

        }

        #endregion Helper classes
    }
}
