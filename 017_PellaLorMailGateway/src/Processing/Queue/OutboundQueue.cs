/*
 * Keeps outgoing mail transactions on disk and delivers them to remote SMTP servers from worker
 * threads. Failed deliveries are retried on a timer until each one is sent, deleted, or moved to
 * an error folder with a bounce. InitializeQueue converts legacy .wrk files, queues every stored
 * .quo transaction by GUID, and starts a timer that runs PulseQueueThread, which moves paused
 * items whose wait has elapsed back into the ready queue. ProcessQueueObject loads an item's
 * transaction, groups its recipients by route, tries each route's addresses in order, and then
 * deletes, pauses or fails the item. Paused items drop their in-memory transaction and reload it
 * from the queue folder on retry, so recipient changes are written back before pausing; both
 * queues and the pulse task share SyncObject.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Threading;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.MailGateway.Diagnostics;
using PellaLor.MailGateway.Net.Mail;
using PellaLor.MailGateway.Net.Routing;
using PellaLor.MailGateway.Processing.Transaction;
using PellaLor.MailGateway.UserDirectory;

namespace PellaLor.MailGateway.Processing.Queue
{
    /// <summary>
    /// Builds on QueueProcessor, which supplies the ready queue _enqueued, SyncObject, the worker
    /// threads and the base Enqueue. This class puts a timer-driven pause queue in front of that
    /// ready queue, and its EnqueueWithoutPulse override parks items there instead of handing them
    /// to a worker.
    /// </summary>
    internal sealed class OutboundQueue : QueueProcessor<OutboundQueue.OutboundQueueItem>, IMailQueue, IConfigurable, IPluginConfigurable, IPluginConfigurable<ISettings>
    {

        /// <summary>
        /// Relative to Configuration.WorkPath; LoadConfigurationSection combines the two when the
        /// configuration file gives no QueuePath or an empty one.
        /// </summary>
        private const string PATH_QUEUE_OUTBOUND = @"Queue\Outbound";

        /// <summary>
        /// Relative to Configuration.WorkPath; InitializeQueue combines the two only when ErrorPath
        /// is still null after the settings are loaded.
        /// </summary>
        private const string PATH_ERROR_PATH = @"Queue\Errors\Outbound";

        internal const string FREEZE_QUEUE_MUTEX_NAME = "FREEZEOUTBOUNDQUEUE";


        /// <summary>
        /// Holds defaults until LoadSettings replaces the whole object. The processing code reads
        /// its fields live, so a replacement through SetSettings changes retry counts, timeouts and
        /// NDR behaviour from the next item processed.
        /// </summary>
        private OutboundQueueSettings _settings = new OutboundQueueSettings();

        /// <summary>
        /// Holds items waiting for their next retry. Items enter through EnqueueWithoutPulse and
        /// leave only when PulseQueueThread finds their wait elapsed; the field is swapped for a
        /// rebuilt queue on each pulse and is only touched while SyncObject is held.
        /// </summary>
        private Queue<OutboundQueueItem> _pauseQueue = new Queue<OutboundQueueItem>();

        /// <summary>
        /// The currently scheduled pulse. Each pulse schedules its successor and stores it here, so
        /// StopQueue can cancel whichever one is pending.
        /// </summary>
        private TaskItem _pulseTaskItem = null;

        /// <summary>
        /// Its PerformanceCounters container is handed to every OutboundQueueItem, which raises the
        /// outbound queue counter on creation and lowers it on disposal.
        /// </summary>
        private readonly EnterprisePerformanceMonitor _performanceMonitor;


        public OutboundQueue()
            : base("SMTPOutboundQueueThread", false, ThreadPriority.Normal, 5)
        {
            // Resolved before LoadSettings and before any item exists, because each
            // OutboundQueueItem constructor uses the counter container at once.
            _performanceMonitor = ObjectContainer.ResolveSingleton<EnterprisePerformanceMonitor>(true);

            LoadSettings();
        }

        private void LoadSettings()
        {
            // GetSettings reads the configuration file into a new object; the as cast turns any
            // other ISettings into null, which the overload below ignores.
            this.LoadSettings(GetSettings() as OutboundQueueSettings);
        }

        private void LoadSettings(OutboundQueueSettings settings)
        {
            // A null settings object leaves the current one in place, so a failed cast does not
            // wipe out the defaults.
            if (settings != null)
            {
                _settings = settings;
            }
        }

        public override void StopQueue()
        {
            // Cancels the pending pulse first so no timer callback moves paused items back into a
            // queue that is shutting down; with no TaskTimer there is nothing to cancel.
            if (_pulseTaskItem != null && TaskTimer.Current != null)
            {
                TaskTimer.Current.RemoveTaskItem(ref _pulseTaskItem, true);
            }

            base.StopQueue();
        }

        public override void InitializeQueue()
        {
            // The whole start-up runs under SyncObject, so a pulse or an EnqueueWithoutPulse call
            // arriving meanwhile waits until both queues have been rebuilt from disk.
            lock (SyncObject)
            {
                #region Grab settings from live instance


                // Stops any running worker threads through the base class before the queues are
                // cleared and refilled below.
                base.StopQueue();

                // Ensure that paths exist:
                DirectoryHelper.DirectoryEnsureExists(_settings.QueuePath);
                // Only a null ErrorPath gets the default folder and is created here;
                // LoadConfigurationSection turns an empty configured value into null so it lands
                // in this branch too.
                if (_settings.ErrorPath == null)
                {
                    _settings.ErrorPath = Path.Combine(Configuration.WorkPath, PATH_ERROR_PATH);
                    DirectoryHelper.DirectoryEnsureExists(_settings.ErrorPath);
                }
                // A null DumpDir turns off the .eml copies written after each successful delivery.
                if (_settings.DumpDir != null)
                {
                    DirectoryHelper.DirectoryEnsureExists(_settings.DumpDir);
                }

                // Log this as information:
                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.COMPLETED_OK, "Initializing Outbound Queue :: " + _settings.ThreadCount + " threads running");
                }

                // update thread settings:
                ThreadCount = _settings.ThreadCount;
                // Thread count and priority are applied only here, so a ThreadCount changed
                // through SetSettings takes effect at the next InitializeQueue.
                ThreadPriority = _settings.ThreadPriority;


                #endregion


                // Both queues are emptied because every stored transaction is queued again from
                // the .quo files below; without this a restart would hold each item twice.
                _enqueued.Clear();
                _pauseQueue.Clear();


                // detect any WRK (work) files that need to be resumed:
                var dirInfo = new DirectoryInfo(_settings.QueuePath);

                // Load legacy outbound transactions 
                var legacyOutboundTransactionFilesArray = dirInfo.GetFiles("*.wrk");
                // Each legacy .wrk transaction is loaded, written back in the current storage
                // format and then removed; one that cannot be converted is moved aside instead, so
                // it is not retried at every start.
                foreach (var fileInfo in legacyOutboundTransactionFilesArray)
                {
                    var transactionGuid = TransactionDataProvider.Legacy_GetTransactionGuidFromStorageFileName(fileInfo.Name);
                    OutboundTransactionData legacyOutboundTransaction = null;
                    try
                    {
                        // A load exception leaves the variable null, which the next statement
                        // treats as a failed conversion.
                        legacyOutboundTransaction = TransactionDataProvider.Legacy_LoadOutboundTransactionData(transactionGuid, _settings.QueuePath);
                    }
                    catch
                    {
                        // ignore the exception as the code below will take care of the error
                    }
                    // True when loading failed or storing in the new format failed; the || skips
                    // the store entirely when nothing was loaded.
                    var failedToSaveUsingNewFormat = legacyOutboundTransaction == null
                                                     || !TransactionDataProvider.StoreOutboundTransactionData(legacyOutboundTransaction, _settings.QueuePath);
                    if (legacyOutboundTransaction != null)
                    {
                        // The loaded copy is disposed on both paths, since it was only needed to
                        // write the new-format data.
                        legacyOutboundTransaction.Dispose();
                        legacyOutboundTransaction = null;
                    }

                    if (failedToSaveUsingNewFormat)
                    {
                        // Move files to the Outbound errors folder:
                        var message = "Could not process outbound enqueued mail : " + fileInfo.Name;
                        if (ActivityLog.Enabled)
                        {
                            ActivityLog.LogActivityEvent(MailGatewayActivityTypeEnum.MessageDequeued, ActivityStatusEnum.Error, message);
                        }
                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(new Exception(message), ExceptionLevelEnum.Error);
                        }


                        // Move .wrk and .tmp files to the Outbound error folder
                        FileHelper.FileMove(fileInfo.FullName, Path.Combine(_settings.ErrorPath, fileInfo.Name));

                        // Besides the .wrk file, a second legacy file built from the same GUID by
                        // Legacy_CreateTransactionStoragePath is moved along with it when present,
                        // keeping the pair together in the error folder.
                        var inboundTransactionFileInfo = new FileInfo(TransactionDataProvider.Legacy_CreateTransactionStoragePath(_settings.QueuePath, transactionGuid));
                        if (inboundTransactionFileInfo.Exists)
                        {
                            FileHelper.FileMove(inboundTransactionFileInfo.FullName, Path.Combine(_settings.ErrorPath, inboundTransactionFileInfo.Name));
                        }
                    }
                    else
                    {
                        // Conversion succeeded, so the legacy files for this GUID are deleted and
                        // the transaction remains only in its new-format storage.
                        TransactionDataProvider.Legacy_DeleteTransaction(transactionGuid, _settings.QueuePath);
                    }

                }


                // Load transactions from storage
                var queueFilesArray = dirInfo.GetFiles("*.quo");
                // Every .quo file in the queue folder becomes a queue item built from its GUID
                // alone; the transaction data is read from disk later, when a worker calls
                // GetTransaction.
                foreach (var fileInfo in queueFilesArray)
                {
                    var transactionGuid = TransactionDataProvider.GetTransactionGuidFromStorageFileName(fileInfo.Name, ".quo");
                    // Calls the base EnqueueWithoutPulse, not this class's override, so recovered
                    // items go straight into the ready queue instead of the pause queue and are
                    // tried as soon as the workers run.
                    base.EnqueueWithoutPulse(new OutboundQueueItem(_settings.QueuePath, transactionGuid, _performanceMonitor.PerformanceCounters));
                }

                // Let the base-queue do the rest of the work (signal ManualResetEvent handles etc.):
                base.InitializeQueue();


                // Start monitoring _pauseQueue:

                _pulseTaskItem = new TaskItem(DateTime.UtcNow.AddSeconds(_settings.WaitInterval * 60 + 5), delegate
                {
                    // The queue must be locked to move items from pause to the other queue
                    PulseQueueThread();
                });
                // The first pulse fires WaitInterval minutes plus five seconds from now; with the
                // default interval of 1 that is 65 seconds.
                TaskTimer.Current.AddTaskItem(_pulseTaskItem);
            }
        }



        #region Pausequeue handling


        /// <summary>
        /// Moves paused items whose wait has elapsed back into the ready queue, then schedules its
        /// own next run. An item is due when it was never tried or its LastTry plus WaitInterval
        /// minutes is earlier than now. With WaitInterval 1, an item paused at 10:00:30 is still
        /// held by a pulse at 10:01:10, since 10:01:30 is not earlier, and is released by the next
        /// pulse at 10:02:15; the real gap between tries can approach two intervals.
        /// </summary>
        private void PulseQueueThread()
        {
            // The outer try/finally reschedules the pulse and releases SyncObject even when
            // processing throws; the inner try only logs.
            try
            {
                try
                {
                    // Lock the queue to be safe:
                    Monitor.Enter(SyncObject);

                    // Get a copy of the pause queue:
                    var pauseQueueSize = _pauseQueue.Count;
                    // With nothing paused no work is done, but the finally block still schedules
                    // the next pulse.
                    if (pauseQueueSize != 0)
                    {
                        var dtNow = DateTime.UtcNow;
                        // Items that are not yet due are copied into a fresh queue in their
                        // original order, and that queue then replaces _pauseQueue.
                        var resultingQueue = new Queue<OutboundQueueItem>(pauseQueueSize);

                        // The loop runs exactly as many times as there were items at the start, so
                        // each item is examined once per pulse.
                        for (var index = 0; index != pauseQueueSize; index++)
                        {
                            // Get an item from the pause queue:
                            var pausedItem = _pauseQueue.Dequeue();
                            // A null entry is dropped: it is neither re-queued nor kept.
                            if (pausedItem != null)
                            {
                                // Dont care about the value of pausedItem.IsBeingSent
                                if (pausedItem.LastTry == DateTime.MinValue || pausedItem.LastTry.AddMinutes(_settings.WaitInterval) < dtNow)
                                {
                                    // the item can be sent again
                                    base.Enqueue(pausedItem);
                                }
                                else
                                {
                                    // keep it in the pause queue
                                    resultingQueue.Enqueue(pausedItem);
                                }
                            }
                        }

                        // Store new pause queue:
                        _pauseQueue = resultingQueue;

                        // Wake up threads if items were placed in the queue:
                        if (_enqueued.Count != 0)
                        {
                            // PulseAll rather than Pulse because several worker threads may be
                            // waiting and more than one item can become ready in a single pulse.
                            Monitor.PulseAll(SyncObject);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
                    }
                }
            }
            finally
            {
                // Each pulse is a one-shot task, so the chain continues only by rescheduling here;
                // it stops once Configuration.ShutdownFlag is set or there is no TaskTimer.
                if (!Configuration.ShutdownFlag && TaskTimer.Current != null)
                {
                    // Stored in _pulseTaskItem so StopQueue removes this newest pulse rather than
                    // the one that has just run.
                    this._pulseTaskItem = new TaskItem(DateTime.UtcNow.AddSeconds(this._settings.WaitInterval * 60 + 5), delegate
                    {
                        // The queue must be locked to move items from pause to the other queue
                        PulseQueueThread();
                    });
                    TaskTimer.Current.AddTaskItem(this._pulseTaskItem);
                }

                // Release lock:
                Monitor.Exit(SyncObject);
            }
        }


        /// <summary>
        /// Delivers one item. The transaction is loaded, its recipients are grouped by route, and
        /// each route's addresses are tried in order until one takes the mail. The outcome then
        /// decides: delete on success; on final failure, move to the error folder and bounce, or
        /// delete when the RelayMail bit is set; otherwise write back changed recipients and park
        /// the item for a retry. The item parameter is nulled at the end.
        /// </summary>
        protected override void ProcessQueueObject(ref OutboundQueueItem item)
        {
            // Collects every routing and SMTP error text for this attempt; the text becomes the
            // reason in the error log and in the bounce.
            StringWriter processingErrorWriter = null;
            // Declared outside the try so the finally block can release the transaction's writer
            // lock whatever path was taken.
            IReaderWriterLock syncObject = null;
            try
            {
                //load the transaction
                var transaction = item.GetTransaction();
                // A null result means no stored transaction could be loaded; the else branch at
                // the end deletes the storage for that GUID.
                if (transaction != null)
                {
                    syncObject = transaction.SyncObject;
                    // The writer lock is held through sending, the retry decision and any
                    // write-back of the recipient list.
                    syncObject.AcquireWriterLock();

                    // Recipient count before sending; compared later to see whether delivered
                    // recipients were removed and the stored copy needs updating.
                    var mailToCount = transaction.MailTo.Count;

                    processingErrorWriter = new StringWriter();
                    var smtpOutboundRouteInformationList = new SMTPOutboundRouteInformationList();
                    // Recipients are grouped per route by domain. A recipient whose domain has no
                    // route is noted in the error text, gets no route entry and counts as a failure.
                    var unroutedRecipients = 0;
                    // Each recipient is added to the route whose domains include its domain,
                    // creating a route entry on first sight, so one SMTP session per route carries
                    // all of that route's recipients.
                    foreach (var mailTo in transaction.MailTo)
                    {
                        if (!smtpOutboundRouteInformationList.IdentifyRoute(mailTo, transaction.RoutingSetting))
                        {
                            unroutedRecipients++;
                            processingErrorWriter.WriteLine("Could not find route to destination server managing domain \"" + MailStrategy.SplitEmailAddress(MailStrategy.ConvertToEmailAddress(mailTo))
                                                                                                                                       .Domain + "\"");
                        }
                    }


                    // Remains GENERALFAILURE when no address was ever tried; later code only tests
                    // it for the AUTHENTICATIONFAILURE bit.
                    var status = SMTPClientStatusEnum.GENERALFAILURE;

                    // Unroutable recipients count from the start. With three recipients of which
                    // one has no route, the count begins at 1, so even if the other two are
                    // delivered the item is retried, and the remaining recipient is routed again
                    // next time.
                    var failedSMTPAttempts = unroutedRecipients;
                    SMTPOutboundTransactionClientEx smtpCLient = null;
                    // No route at all, for example when MailTo is empty or every domain lookup
                    // failed, adds one further failure.
                    if (smtpOutboundRouteInformationList.Count != 0)
                    {
                        try
                        {
                            foreach (var elem in smtpOutboundRouteInformationList)
                            {
                                // Snapshot of the count before this route; a successful address
                                // rolls back to it, erasing the failures of earlier addresses on
                                // the same route.
                                var failedSMTPAttemptsBeforeRoute = failedSMTPAttempts;
                                foreach (var address in elem.RoutingEntry.AddressList)
                                {
                                    // Addresses whose route state is not usable are skipped with
                                    // an error line and a counted failure.
                                    if (SMTPOutboundRouteInformationList.ValidateRoute(address))
                                    {
                                        // A client left over from the previous address of this
                                        // route is disposed before a new one is requested.
                                        if (smtpCLient != null)
                                        {
                                            smtpCLient.Dispose();
                                            smtpCLient = null;
                                        }
                                        // The client comes from SMTPClientProvider.Current with
                                        // the configured socket timeouts, and the same timeouts
                                        // are passed again to SendEmail.
                                        smtpCLient = SMTPClientProvider.Current.GetSMTPClient(address.IPAddress, address.Port, this._settings.SocketSendTimeout, this._settings.SocketReceiveTimeout);
                                        // Only this route's recipients go into this session; mail
                                        // body, envelope sender and both transaction IDs are the
                                        // same for every route.
                                        status = smtpCLient.SendEmail(transaction.Mail, transaction.MailFrom, elem.MailTo, transaction.InboundTransactionID, transaction.OutboundTransactionID, this._settings.UseSMTPQueue,
                                                                      this._settings.SocketSendTimeout, this._settings.SocketReceiveTimeout);

                                        //copy any errors from the client if it encountered anything:
                                        if (!String.IsNullOrEmpty(smtpCLient.ErrorMessages))
                                        {
                                            // Client error text is appended whatever the status,
                                            // so the bounce and the log explain every failed
                                            // address.
                                            processingErrorWriter.WriteLine(smtpCLient.ErrorMessages);
                                        }

                                        //determine if its failed
                                        if ((((status & SMTPClientStatusEnum.FAILEDRECIPIENTS) == SMTPClientStatusEnum.FAILEDRECIPIENTS)))
                                        {
                                            // The addresses of this route that failed before
                                            // this one took the mail count no more.
                                            failedSMTPAttempts = failedSMTPAttemptsBeforeRoute;
                                            //remove any success recipients from the list:
                                            foreach (var s in elem.MailTo)
                                            {
                                                // Recipients the server accepted are removed from
                                                // transaction.MailTo so a retry or a bounce covers
                                                // only those still failing.
                                                if (!smtpCLient.FailedRecipients.Contains(s))
                                                    transaction.MailTo.Remove(s);
                                            }

                                            // Any recipient the server rejected leaves one failure
                                            // for the whole route and sets status to SENDFAIL.
                                            if (smtpCLient.FailedRecipients.Count != 0)
                                            {
                                                failedSMTPAttempts++;
                                                status = SMTPClientStatusEnum.SENDFAIL;
                                            }
                                            // Without UseSMTPQueue the client is left for the
                                            // finally block to dispose; with it, the client goes
                                            // back to SMTPClientProvider instead. Either way the
                                            // remaining addresses of this route are not tried.
                                            if (!this._settings.UseSMTPQueue)
                                            {
                                                break;
                                            }
                                            SMTPClientProvider.Current.ReleaseSMTPClient(smtpCLient);
                                            smtpCLient = null;
                                            break;
                                        }
                                        else
                                        {
                                            // The address did not take the mail; the failure
                                            // stands unless a later address of this route
                                            // succeeds.
                                            failedSMTPAttempts++;
                                        }
                                    }
                                    else
                                    {
                                        // The error line names the address, port and route state;
                                        // the counted failure stays unless a later address on the
                                        // route succeeds.
                                        processingErrorWriter.WriteLine("Unable to connect to route (" + address.Address + ":" + address.Port.ToString(
                                                                                                                                                                CultureInfo.InvariantCulture) + " ; route state=" + EnumConverter<RoutingStateEnum>.ToString(address.State) + ")");
                                        failedSMTPAttempts++;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ExceptionLog.Enabled)
                            {
                                ExceptionLog.Publish(ex, ExceptionLevelEnum.Warning, false);
                            }
                            // An exception ends the attempt for every route still untried and
                            // counts as one failure, so the item goes to the retry decision below.
                            failedSMTPAttempts++;
                        }
                        finally
                        {
                            // Disposes the client left over when the loop ended without handing it
                            // back to the provider, including after an exception.
                            if (smtpCLient != null)
                            {
                                smtpCLient.Dispose();
                                smtpCLient = null;
                            }
                        }
                    }
                    else
                    {
                        // One failure for a transaction with no routes, so it is never treated as
                        // sent.
                        failedSMTPAttempts++;
                    }


                    // Zero failed attempts is the only success condition. A failing address
                    // counts as a failure unless a later address of its route took the mail.
                    if (failedSMTPAttempts == 0)
                    {
                        //email has successfully been sent
                        if (ActivityLog.Enabled)
                        {
                            ActivityLog.LogActivityEvent(MailGatewayActivityTypeEnum.MessageDequeued, ActivityStatusEnum.OK
                                                         , "Mail dequeued from outbound queue ; TransactionID=" + transaction.InboundTransactionID.ToString
                                                                (CultureInfo.InvariantCulture) + " ; OutboundTransactionID=" + transaction.OutboundTransactionID.ToString(CultureInfo.InvariantCulture));
                        }

                        // A copy of each delivered mail is saved as a .eml file named by a fresh
                        // GUID, so the copies do not overwrite each other.
                        if (_settings.DumpDir != null)
                        {
                            FileHelper.FileSave(Path.Combine(_settings.DumpDir,
                                                             Guid.NewGuid().ToString("D") + ".eml"), transaction.Mail, false);
                        }

                        // Storage is deleted before the item is disposed; disposing then releases
                        // the transaction the item holds and lowers the queue counter.
                        TransactionDataProvider.DeleteOutboundTransactionData(transaction, item.SourceDirectory);
                        item.Dispose();
                    }
                    else // message did not get sent
                    {
                        // The item gives up when, after counting this attempt, RetryCount exceeds
                        // the setting, when the server reported an authentication failure, or when
                        // the routing setting lacks the DirectMail bit, which ends such mail on
                        // its first failure. With the default of 360, the first failure makes
                        // RetryCount 1 and the 361st failure gives up. Inside, mail without the
                        // RelayMail bit is moved to the error folder and may be bounced; relayed
                        // mail is deleted.
                        if (++item.RetryCount > _settings.RetryCount || (status & SMTPClientStatusEnum.AUTHENTICATIONFAILURE) == SMTPClientStatusEnum.AUTHENTICATIONFAILURE ||
                            ((byte)transaction.RoutingSetting & ((byte)RoutingSettingEnum.DirectMail)) != ((byte)RoutingSettingEnum.DirectMail))
                        {
                            // email deemed un-postable after total amount of tries
                            // move it to the errors directory:
                            if (((byte)transaction.RoutingSetting & ((byte)RoutingSettingEnum.RelayMail)) != ((byte)RoutingSettingEnum.RelayMail))
                            {
                                // Move transaction resources to error storage
                                var failedToMoveOutboundTransaction = TransactionDataProvider.MoveOutboundTransactionData(transaction, _settings.QueuePath, _settings.ErrorPath);

                                // log what happened if something failed
                                if (failedToMoveOutboundTransaction && (ActivityLog.Enabled || ExceptionLog.Enabled))
                                {
                                    // Built only when MoveOutboundTransactionData returned true
                                    // and a log is enabled; it carries the GUID under which the
                                    // data sits in ErrorPath and this attempt's collected error
                                    // text as the reason.
                                    var errorMessage = "Could not process outbound enqueued email ; TransactionID=" + transaction.InboundTransactionID.ToString
                                                           (CultureInfo.InvariantCulture) + " ; OutboundTransactionID=" + transaction.OutboundTransactionID.ToString
                                                           (CultureInfo.InvariantCulture) + " ; moved to \"" + _settings.ErrorPath + "\" with ID \"" + transaction.TransactionGUID.ToString("D") + "\" ; reason \"" +
                                                       processingErrorWriter + "\""
                                        ;
                                    if (ActivityLog.Enabled)
                                    {
                                        ActivityLog.LogActivityEvent(MailGatewayActivityTypeEnum.MessageDequeued, ActivityStatusEnum.Error, errorMessage);
                                    }
                                    if (ExceptionLog.Enabled)
                                    {
                                        ExceptionLog.Publish(String.Concat("SMTPOutboundQueue :: ProcessQueueObject :: ", errorMessage), ExceptionLevelEnum.Warning,
                                                             false);
                                    }
                                }


                                //Send NDR only if SendNDR = true and Transaction Type is not AUTOGENERATED
                                if (_settings.SendNDR && transaction.TransactionType != OutboundTransactionTypeEnum.AutoGenerated)
                                {
                                    // when sending NDR check if the sender isn't an auto-reply mail
                                    var sendNDR = MailStrategy.ConvertToEmailAddress(transaction.MailFrom).Length != 0 &&
                                                             !transaction.Mail.AllHeaders.FindHeader("X-Auto-Response-Suppress",
                                                                                                     header => header.Value.IndexOf("AutoReply", StringComparison.InvariantCultureIgnoreCase) != -1 ||
                                                                                                               header.Value.IndexOf("NDR", StringComparison.InvariantCultureIgnoreCase) != -1);
                                    if (sendNDR && (status & SMTPClientStatusEnum.AUTHENTICATIONFAILURE) == SMTPClientStatusEnum.AUTHENTICATIONFAILURE)
                                    {
                                        // if failure of the AUTO generated mail was due to a failed authentication then check if we need to handle
                                        // autogenerated mailbox delete problem.
                                        // If the autogenerated should be deleted then update the user list and do not send anNdr      
                                        // OR 
                                        // we should just delete autogenneated mail boxes but do not send an ndr - in that case just remove it from the list of the users and do not 
                                        // send an Ndr
                                        if (_settings.SendNdrIfAutoGeneratedRemoteMailboxHasBeenDeleted == false || _settings.DeleteAutoGeneratedIfRemoteMailboxHasBeenDeleted)
                                        {
                                            // The directory provider's Current may be null, in
                                            // which case the check is skipped and the bounce
                                            // decision stays as it was.
                                            var mailGatewayUserDirectory = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>(true).Current;
                                            if (mailGatewayUserDirectory != null)
                                            {
                                                var usersToDelete = new List<IMailGatewayUser>(1);
                                                // usersToDelete holds directory entries to flag;
                                                // this list also holds addresses with no user at
                                                // all, which can only be stripped from the bounce.
                                                var deleteFromMailToAddressList = new List<string>(1);
                                                try
                                                {
                                                    // if deleted then acquire a writer lock (writer lock is needed for editting the users.sys file) 
                                                    // else acquire reader lock
                                                    if (_settings.DeleteAutoGeneratedIfRemoteMailboxHasBeenDeleted)
                                                    {
                                                        // Flagging users rewrites the directory's user list,
                                                        // which needs the writer lock; only reading needs
                                                        // just the reader lock. The finally block releases
                                                        // the matching kind, chosen by the same setting.
                                                        mailGatewayUserDirectory.SyncObject.AcquireWriterLock();
                                                    }
                                                    else
                                                    {
                                                        mailGatewayUserDirectory.SyncObject.AcquireReaderLock();
                                                    }

                                                    foreach (var mailToItem in transaction.MailTo)
                                                    {
                                                        var user = mailGatewayUserDirectory.GetUserFromSMTPAddress(mailToItem);

                                                        // Since this mail has been enqueued it mean this transaction.MailTo list contains only those addresses that
                                                        // are not valid, so either the user is null (does not exist at this time) or the mail is autogenerated
                                                        // because autogenerated mailbox can be deleted manually either by the regular process or means.
                                                        if (user == null || user.AutoGeneratedMailbox)
                                                        {
                                                            // user may be null
                                                            if (user != null)
                                                            {
                                                                //add to the list of removed users as only valid users are required for updating the list of users
                                                                usersToDelete.Add(user);
                                                            }

                                                            deleteFromMailToAddressList.Add(mailToItem);
                                                        }
                                                    }


                                                    // Flags are set on the objects in AllUsers that the
                                                    // collected list contains, and the whole list is
                                                    // written back with SetUserList while the writer
                                                    // lock is still held.
                                                    if (usersToDelete.Count != 0 && _settings.DeleteAutoGeneratedIfRemoteMailboxHasBeenDeleted)
                                                    {
                                                        //update the users list (sets deleted flag to all removed users)
                                                        var userList = mailGatewayUserDirectory.AllUsers;
                                                        foreach (IMailGatewayUser user in userList)
                                                        {
                                                            if (usersToDelete.Contains(user))
                                                            {
                                                                user.SetDeleteFlag();
                                                            }
                                                        }
                                                        mailGatewayUserDirectory.SetUserList(userList);
                                                    }
                                                }
                                                finally
                                                {
                                                    if (_settings.DeleteAutoGeneratedIfRemoteMailboxHasBeenDeleted)
                                                    {
                                                        mailGatewayUserDirectory.SyncObject.ReleaseWriterLock();
                                                    }
                                                    else
                                                    {
                                                        mailGatewayUserDirectory.SyncObject.ReleaseReaderLock();
                                                    }
                                                }

                                                if (_settings.SendNdrIfAutoGeneratedRemoteMailboxHasBeenDeleted == false && deleteFromMailToAddressList.Count != 0)
                                                {
                                                    // remove empty mailboxes from the mail to as we do not want to send an Ndr
                                                    transaction.MailTo.RemoveAll(deleteFromMailToAddressList.Contains);
                                                    // change sendNdr to don not send an ndr because the reason of failure was deleted autogenerated mailboxes
                                                    sendNDR = transaction.MailTo.Count != 0;
                                                }
                                            }
                                        }
                                    }

                                    //send NDR:                       
                                    if (sendNDR)
                                    {
                                        // The bounce lists the recipients still in MailTo, from
                                        // which delivered and stripped addresses are already gone,
                                        // and carries this attempt's error text.
                                        NonDeliverableMail(transaction, processingErrorWriter.ToString(),
                                                           this._settings.AttachOriginalEmailToNDR);
                                    }
                                }
                            }
                            else
                            {
                                // Delete outbound transaction from storage
                                TransactionDataProvider.DeleteOutboundTransactionData(transaction, item.SourceDirectory);
                            }

                            // Whether moved or deleted, the item is finished and released here.
                            item.Dispose();
                        }
                        else
                        {
                            //move the item back into the pause queue:
                            item.LastTry = DateTime.UtcNow;

                            // has the email failed postage tries a least once:
                            if (this._settings.SendDelayMessageAfterRetriesCount != 0 && item.RetryCount > this._settings.SendDelayMessageAfterRetriesCount
                                && ((byte)transaction.RoutingSetting & ((byte)RoutingSettingEnum.RelayMail)) != ((byte)RoutingSettingEnum.RelayMail))
                            {
                                // send delay message email:
                                SendDelayMail(transaction);
                            }

                            // After a partial delivery the shorter recipient list is written back,
                            // because pausing releases the transaction from memory and the retry
                            // reloads it from the queue folder; without the update, delivered
                            // recipients would get the mail again.
                            if (mailToCount != transaction.MailTo.Count)
                            {
                                TransactionDataProvider.UpdateOutboundTransactionData(transaction, _settings.QueuePath);
                            }

                            // Goes through EnqueueWithoutPulse, which drops the in-memory
                            // transaction and parks the item until a pulse finds LastTry older
                            // than WaitInterval.
                            EnqueueInPauseQueue(item);
                        }
                    }
                }
                else
                {
                    if (ExceptionLog.Enabled)
                    {
                        // GetTransaction has already logged the load failure; the stored data for
                        // this GUID is removed so the item is not loaded again.
                        ExceptionLog.Publish("No transaction given for item.Filepath - deleting entry", ExceptionLevelEnum.Error, false);
                    }
                    TransactionDataProvider.DeleteOutboundTransactionData(item.TransactionGUID, item.SourceDirectory);
                    item.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Errors here are only logged; the finally block still frees the error writer and
                // the transaction lock.
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
                }
            }
            finally
            {
                if (processingErrorWriter != null)
                {
                    processingErrorWriter.Dispose();
                    processingErrorWriter = null;
                }
                if (syncObject != null)
                {
                    // The IsDisposed check covers the success and give-up paths, where
                    // item.Dispose has already disposed the transaction this lock object came
                    // from.
                    if (!syncObject.IsDisposed)
                    {
                        syncObject.ReleaseWriterLock();
                    }
                    syncObject = null;
                }
            }
            // Clears the caller's variable through the ref parameter, so the processing loop holds
            // no reference to an item that has been disposed or handed to the pause queue.
            item = null;
        }

        /// <summary>
        /// Delegates to the EnqueueWithoutPulse override below, which is what places an item in the
        /// pause queue.
        /// </summary>
        private void EnqueueInPauseQueue(OutboundQueueItem item)
        {
            EnqueueWithoutPulse(item);
        }

        #endregion


        /// <summary>
        /// Overrides the base method so that calls through this class park the item in the pause
        /// queue rather than the ready queue; InitializeQueue calls the base version to bypass
        /// this. A null item is ignored.
        /// </summary>
        public override void EnqueueWithoutPulse(OutboundQueueItem item)
        {
            if (item != null)
            {
                // The transaction is released before taking the lock, so a paused item holds only
                // its GUID and folder and reloads the data on its next try.
                item.ReleaseTransactionFromMemory();
                lock (SyncObject)
                {
                    _pauseQueue.Enqueue(item);
                }
            }
        }

        /// <summary>
        /// Takes an extra reference on the transaction before handing it over, since the queue item
        /// later disposes the transaction it holds.
        /// </summary>
        public void Enqueue(OutboundTransactionData transaction)
        {
            transaction.AddReference();
            EnqueueInternal(transaction);
        }


        /// <summary>
        /// Writes the transaction to the queue folder first and queues it only when that succeeds,
        /// so every queued item has stored data to reload from; returns whether it was queued.
        /// </summary>
        private bool EnqueueInternal(OutboundTransactionData transaction)
        {
            // Store outbound transaction (the current instance):
            var storeSucceeded = TransactionDataProvider.StoreOutboundTransactionData(transaction, _settings.QueuePath);
            if (storeSucceeded)
            {
                // The IDs are read before base.Enqueue because, once queued, a worker may process
                // the item and dispose its transaction.
                var transactionID = transaction.InboundTransactionID;
                var outboundTransactionID = transaction.OutboundTransactionID;

                // Create new queue item and release transaction to free up memory
                var item = new OutboundQueueItem(_settings.QueuePath, transaction, _performanceMonitor.PerformanceCounters);
                // Beyond the backlog threshold, new items keep no transaction in memory. With five
                // threads the default threshold is 10, so once more than 10 items are already
                // waiting, each new item reloads its data when a worker reaches it.
                if (base.Count > _settings.QueueBacklogThreshold)
                {
                    item.ReleaseTransactionFromMemory();
                }

                // ******************************** Enqueue outbound transaction ********************************


                base.Enqueue(item);


                // ***********************************************************************************************


                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(MailGatewayActivityTypeEnum.MessageEnqueued, ActivityStatusEnum.OK
                                                 , "Mail enqueued for delivery ; TransactionID=" + transactionID.ToString(CultureInfo.InvariantCulture) + " ; OutboundTransactionID=" +
                                                   outboundTransactionID.ToString(CultureInfo.InvariantCulture));
                }
                return true;
            }
            else
            {
                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(MailGatewayActivityTypeEnum.MessageEnqueued, ActivityStatusEnum.Error
                                                 , "Mail failed to be enqueued for delivery; TransactionID=" + transaction.InboundTransactionID.ToString(CultureInfo.InvariantCulture) +
                                                   " ; OutboundTransactionID=" + transaction.OutboundTransactionID.ToString(CultureInfo.InvariantCulture));
                }
                return false;
            }
        }



        #region Utility Methods


        /// <summary>
        /// Bounces to the transaction's envelope sender for the recipients still in its MailTo
        /// list.
        /// </summary>
        private static void NonDeliverableMail(OutboundTransactionData transaction, String errorMessage, bool attachOriginalEmail)
        {
            SendNonDeliveryEmail(transaction.Mail, transaction.MailFrom, transaction.MailTo, errorMessage, attachOriginalEmail);
        }

        /// <summary>
        /// Builds a non-delivery report with MailFactory and hands it to the plugin host for
        /// sending to the original sender; the report is disposed afterwards whether or not sending
        /// worked. A null report from the factory means nothing is sent.
        /// </summary>
        internal static void SendNonDeliveryEmail(IPluginMail mail, String mailFrom, List<String> mailTo, String errorMessage, bool attachOriginalEmail)
        {
            IPluginMail ndrMail = null;
            try
            {
                ndrMail = ObjectContainer.ResolveSingleton<MailFactory>(true).CreateNonDeliveryMail(mail, mailFrom, errorMessage, mailTo.ToArray(), attachOriginalEmail);
                if (ndrMail != null)
                {
                    // The envelope sender is <>, the SMTP null reverse-path used for delivery
                    // reports, and the only recipient is mailFrom.
                    MailGatewayEngine.Current.PluginHost.SendMail<ISettings>(PluginHostCallbackProcessingTypeEnum.SendPermanentNDRTransaction, "<>", new[] { mailFrom }, ndrMail, null);
                }
            }
            finally
            {
                if (ndrMail != null)
                {
                    ndrMail.Dispose();
                    ndrMail = null;
                }
            }
        }

        private static void SendDelayMail(OutboundTransactionData transaction)
        {
        }

        /// <summary>
        /// Returns a new settings object read from the configuration file on each call; the live
        /// _settings is not touched.
        /// </summary>
        public ISettings GetSettings()
        {
            var settings = new OutboundQueueSettings();
            settings.LoadConfigurationSection();
            return settings;
        }

        #endregion


        #region ClientSync client synchronization object


        /// <summary>
        /// Persists the settings and then makes them live; anything other than an
        /// OutboundQueueSettings is ignored. Values read during processing apply from the next
        /// item, while paths and thread settings wait for the next InitializeQueue.
        /// </summary>
        public void SetSettings(ISettings settings)
        {
            if (settings != null && settings is OutboundQueueSettings)
            {
                (settings as OutboundQueueSettings).SaveConfigurationSection();
                LoadSettings(settings as OutboundQueueSettings);
            }
        }


        #endregion


        #region Nested type: OutboundQueueItem


        /// <summary>
        /// A queued delivery, identified by its storage folder and GUID, that may or may not hold
        /// its transaction in memory. Retry state lives only here, so RetryCount and LastTry
        /// restart from zero when the queue is rebuilt from disk.
        /// </summary>
        public sealed class OutboundQueueItem : IDisposable
        {
            /// <summary>
            /// Loaded on demand by GetTransaction and disposed by ReleaseTransactionFromMemory;
            /// null while the item is paused or when it was created from a GUID alone.
            /// </summary>
            private OutboundTransactionData _transaction;

            /// <summary>
            /// The folder from which GetTransaction and the delete calls read the stored
            /// transaction.
            /// </summary>
            public readonly String SourceDirectory;

            public readonly Guid TransactionGUID;

            /// <summary>
            /// Incremented once per failed attempt in ProcessQueueObject and compared against the
            /// RetryCount setting of the same type.
            /// </summary>
            public ushort RetryCount = 0;

            /// <summary>
            /// MinValue means never tried, which PulseQueueThread treats as due at once.
            /// </summary>
            public DateTime LastTry = DateTime.MinValue;
            public bool IsBeingSent = false;


            private readonly PerformanceCounterContainer _performanceCounterContainer;


            private OutboundQueueItem()
            {
            }

            /// <summary>
            /// Creates an item that loads its transaction lazily from sourceDirectory; the chained
            /// constructor raises the performance counter.
            /// </summary>
            public OutboundQueueItem(String sourceDirectory, Guid transactionGUID, PerformanceCounterContainer performanceCounterContainer)
                : this(performanceCounterContainer)
            {
                SourceDirectory = sourceDirectory;
                TransactionGUID = transactionGUID;
                RetryCount = 0;
                LastTry = DateTime.MinValue;

                IsBeingSent = false;
                _transaction = null;
            }

            /// <summary>
            /// Used for new mail: the already-loaded transaction is kept so the first attempt needs
            /// no disk read, unless EnqueueInternal releases it because of the backlog.
            /// </summary>
            public OutboundQueueItem(String sourceDirectory, OutboundTransactionData transaction, PerformanceCounterContainer performanceCounterContainer)
                : this(sourceDirectory, transaction.TransactionGUID, performanceCounterContainer)
            {
                _transaction = transaction;
            }

            /// <summary>
            /// Both public constructors end up here, so each item raises the OutboundQueue counter
            /// once; Dispose lowers it again.
            /// </summary>
            private OutboundQueueItem(PerformanceCounterContainer performanceCounterContainer)
            {
                _performanceCounterContainer = performanceCounterContainer;
                _performanceCounterContainer.IncrementPerformanceCounter(MailGatewayPerformanceCounterTypeEnum.OutboundQueue);
            }


            /// <summary>
            /// Covers items dropped without Dispose, so their transaction is still released and the
            /// counter lowered.
            /// </summary>
            ~OutboundQueueItem()
            {
                Dispose(false);
            }


            /// <summary>
            /// Returns the cached transaction or loads it from SourceDirectory; a failed load is
            /// logged and returns null, and the next call tries again because the field stays null.
            /// </summary>
            public OutboundTransactionData GetTransaction()
            {
                if (_transaction == null)
                {
                    _transaction = TransactionDataProvider.LoadOutboundTransactionData(TransactionGUID, SourceDirectory);
                    if ((_transaction == null) && ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(new Exception("Could not load Outbound Transaction"), ExceptionLevelEnum.Error);
                    }
                }
                return _transaction;
            }

            /// <summary>
            /// Disposes and forgets the cached transaction; a second call does nothing because the
            /// field is already null.
            /// </summary>
            public void ReleaseTransactionFromMemory()
            {
                if (_transaction != null)
                {
                    _transaction.Dispose();
                    _transaction = null;
                }
            }

            /// <summary>
            /// Suppressing finalization keeps the finalizer from lowering the counter a second
            /// time.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            private void Dispose(bool disposing)
            {
                // Release transaction
                ReleaseTransactionFromMemory();

                // During shutdown the counter is left alone.
                if (!Configuration.ShutdownFlag && _performanceCounterContainer != null)
                {
                    _performanceCounterContainer.DecrementPerformanceCounter(MailGatewayPerformanceCounterTypeEnum.OutboundQueue);
                }
            }
        }


        #endregion


        #region Nested type: OutboundQueueSettings


        /// <summary>
        /// Serializable settings for the queue, loaded from and saved to the SMTPServer/Outbound
        /// section of the application's configuration file.
        /// </summary>
        [Serializable]
        internal sealed class OutboundQueueSettings : Common.Data.Settings, IAutomateSerialization, IConfigurationFileSectionFacade
        {
            /// <summary>
            /// These defaults also serve as the fallbacks passed to the section reads in
            /// LoadConfigurationSection.
            /// </summary>
            internal const byte DEFAULT_THREAD_COUNT = 5;
            internal const ThreadPriority DEFAULT_THREAD_PRIORITY = ThreadPriority.Normal;
            internal const bool DEFAULT_USE_SMTPQUEUE = false;
            internal const int DEFAULT_QUEUE_BACKLOG_THRESHOLD_FACTOR = 2;
            /// <summary>
            /// Five threads times factor 2 gives 10, the default backlog above which new items drop
            /// their in-memory transaction.
            /// </summary>
            internal const int DEFAULT_QUEUE_BACKLOG_THRESHOLD = DEFAULT_THREAD_COUNT * DEFAULT_QUEUE_BACKLOG_THRESHOLD_FACTOR;
            internal const bool DEFAULT_SEND_NDR = true;
            internal const bool DEFAULT_ATTACH_ORIGINAL_EMAIL_TO_NDR = false;
            internal const int DEFAULT_WAIT_INTERVAL = 1;
            /// <summary>
            /// 360 retries with the default one-minute interval and a pulse every 65 seconds add up
            /// to at least about six and a half hours of retrying.
            /// </summary>
            internal const ushort DEFAULT_RETRY_COUNT = 360;
            /// <summary>
            /// With the default of 60, delayed mail meets the delay-message condition from its 61st
            /// failed try.
            /// </summary>
            internal const ushort DEFAULT_SEND_DELAYMESSAGE_AFTER_RETRIES_COUNT = 60;
            internal const int DEFAULT_SOCKET_SEND_TIMEOUT = 60000;
            internal const int DEFAULT_SOCKET_RETRIEVE_TIMEOUT = 60000;
            internal const bool DEFAULT_SEND_NDR_IF_AUTOGENERATED_REMOTE_MAILBOX_HAS_BEEN_DELETED = false;
            internal const bool DEFAULT_DELETE_AUTOGENERATED_IF_REMOTE_MAILBOX_HAS_BEEN_DELETED = true;


            /// <summary>
            /// Folder holding the .quo files; LoadConfigurationSection never leaves it empty.
            /// </summary>
            public String QueuePath;
            /// <summary>
            /// Minutes between tries of one item; also sets the pulse period of WaitInterval*60+5
            /// seconds.
            /// </summary>
            public int WaitInterval = DEFAULT_WAIT_INTERVAL;
            public ushort RetryCount = DEFAULT_RETRY_COUNT;
            public ushort SendDelayMessageAfterRetriesCount = DEFAULT_SEND_DELAYMESSAGE_AFTER_RETRIES_COUNT;
            public bool SendNDR = DEFAULT_SEND_NDR;
            public String ErrorPath;
            /// <summary>
            /// A byte, so at most 255 threads; Convert.ToByte throws OverflowException if the
            /// process default is larger.
            /// </summary>
            public byte ThreadCount = DEFAULT_THREAD_COUNT;
            public ThreadPriority ThreadPriority = DEFAULT_THREAD_PRIORITY;
            /// <summary>
            /// Recomputed as ThreadCount times 2 when the configuration file is read, and never
            /// saved.
            /// </summary>
            public int QueueBacklogThreshold = DEFAULT_QUEUE_BACKLOG_THRESHOLD;
            public String DumpDir;
            /// <summary>
            /// Chooses between handing clients back to SMTPClientProvider and disposing them, and
            /// is also passed through to SendEmail.
            /// </summary>
            public bool UseSMTPQueue;
            public int SocketSendTimeout = DEFAULT_SOCKET_SEND_TIMEOUT;
            public int SocketReceiveTimeout = DEFAULT_SOCKET_RETRIEVE_TIMEOUT;
            public bool SendNdrIfAutoGeneratedRemoteMailboxHasBeenDeleted = DEFAULT_SEND_NDR_IF_AUTOGENERATED_REMOTE_MAILBOX_HAS_BEEN_DELETED;
            /// <summary>
            /// Has no initializer, so it is false unless LoadConfigurationSection reads the file,
            /// where a missing key gives true.
            /// </summary>
            public bool DeleteAutoGeneratedIfRemoteMailboxHasBeenDeleted;

            public bool AttachOriginalEmailToNDR = DEFAULT_ATTACH_ORIGINAL_EMAIL_TO_NDR;


            public OutboundQueueSettings()
            {
            }

            private OutboundQueueSettings(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }


            /// <summary>
            /// Thread settings fall back to the process defaults and QueuePath to Queue\Outbound under
            /// WorkPath. All other values keep their field initializers when the configuration file
            /// does not exist.
            /// </summary>
            public void LoadConfigurationSection()
            {
                // Load settings from App.config/ ConfigurationFileManager
                ThreadCount = Convert.ToByte(Configuration.DefaultProcessingThreadCount);
                // Thread settings start from the process defaults, so without a configuration file
                // the queue runs with those.
                ThreadPriority = Configuration.DefaultProcessingThreadPriority;
                QueuePath = Path.Combine(Configuration.WorkPath, PATH_QUEUE_OUTBOUND);


                // The file name comes from the ConfigurationFile app setting and is resolved under
                // Configuration.ConfigurationPath.
                String configurationFileName = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
                if (FileHelper.FileExists(configurationFileName))
                {
                    // Load configuration file:
                    using (var configurationFileManager = new ConfigurationFileManager(configurationFileName))
                    {
                        // Grab section:
                        var section = configurationFileManager.GetSection("SMTPServer")[0].GetSection("Outbound")[0];

                        // Load section items:
                        QueuePath = section.GetString("QueuePath", (String)null);
                        ErrorPath = section.GetString("ErrorPath", (String)null);
                        DumpDir = section.GetString("DumpPath", (String)null);
                        // A missing ThreadCount keeps the process default set above.
                        ThreadCount = section.GetByte("ThreadCount", ThreadCount);
                        // A missing ThreadPriority falls back to Normal here, not to the process
                        // default assigned above.
                        ThreadPriority = (ThreadPriority)section.GetByte("ThreadPriority", (byte)ThreadPriority.Normal);
                        WaitInterval = section.GetInt32("RetryIntervalMinutes", DEFAULT_WAIT_INTERVAL);
                        RetryCount = section.GetUInt16("RetryCount", DEFAULT_RETRY_COUNT);
                        SendDelayMessageAfterRetriesCount = section.GetUInt16("SendDelayMessageAfterRetriesCount", DEFAULT_SEND_DELAYMESSAGE_AFTER_RETRIES_COUNT);
                        UseSMTPQueue = section.GetBoolean("UseSMTPQueue", DEFAULT_USE_SMTPQUEUE);

                        SendNDR = section.GetBoolean("SendNDR", DEFAULT_SEND_NDR);
                        AttachOriginalEmailToNDR = section.GetBoolean("AttachOriginalEmailToNDR", false);
                        SocketSendTimeout = section.GetInt32("SocketSendTimeout", DEFAULT_SOCKET_SEND_TIMEOUT);
                        SocketReceiveTimeout = section.GetInt32("SocketReceiveTimeout", DEFAULT_SOCKET_RETRIEVE_TIMEOUT);
                        SendNdrIfAutoGeneratedRemoteMailboxHasBeenDeleted = section.GetBoolean("SendNdrIfAutoGeneratedRemoteMailboxDeleted",
                                                                                               DEFAULT_SEND_NDR_IF_AUTOGENERATED_REMOTE_MAILBOX_HAS_BEEN_DELETED);
                        DeleteAutoGeneratedIfRemoteMailboxHasBeenDeleted = section.GetBoolean("DeleteAutoGeneratedIfRemoteMailboxHasBeenDeleted",
                                                                                              DEFAULT_DELETE_AUTOGENERATED_IF_REMOTE_MAILBOX_HAS_BEEN_DELETED);


                        // Check section values:
                        if (String.IsNullOrEmpty(DumpDir))
                        {
                            // Empty strings become null so InitializeQueue's null checks apply: no
                            // dump folder, and ErrorPath gets its default.
                            this.DumpDir = null;
                        }
                        if (String.IsNullOrEmpty(this.ErrorPath))
                        {
                            this.ErrorPath = null;
                        }
                        if (String.IsNullOrEmpty(this.QueuePath))
                        {
                            this.QueuePath = Path.Combine(Configuration.WorkPath, PATH_QUEUE_OUTBOUND);
                        }
                        // Example: ThreadCount 8 gives a backlog threshold of 16.
                        QueueBacklogThreshold = ThreadCount * DEFAULT_QUEUE_BACKLOG_THRESHOLD_FACTOR;
                    }
                }
            }

            /// <summary>
            /// Writes every field back to the same section; empty paths remove their keys so the
            /// next load falls back to the defaults. QueueBacklogThreshold is not written because
            /// loading derives it from ThreadCount.
            /// </summary>
            public void SaveConfigurationSection()
            {
                // Save settings to ConfigurationFileManager
                String configurationFileName = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);

                using (var configurationFileManager = new ConfigurationFileManager(configurationFileName))
                {
                    var section = configurationFileManager.GetSection("SMTPServer")[0].GetSection("Outbound")[0];
                    if (String.IsNullOrEmpty(QueuePath))
                    {
                        section.RemoveValue("QueuePath");
                    }
                    else
                    {
                        section.SetValue("QueuePath", QueuePath);
                    }

                    if (String.IsNullOrEmpty(ErrorPath))
                    {
                        section.RemoveValue("ErrorPath");
                    }
                    else
                    {
                        section.SetValue("ErrorPath", ErrorPath);
                    }

                    if (String.IsNullOrEmpty(DumpDir))
                    {
                        section.RemoveValue("DumpPath");
                    }
                    else
                    {
                        section.SetValue("DumpPath", DumpDir);
                    }

                    section.SetValue("ThreadCount", ThreadCount);
                    // Stored as a byte, matching how LoadConfigurationSection reads it back.
                    section.SetValue("ThreadPriority", (byte)ThreadPriority);
                    section.SetValue("RetryIntervalMinutes", WaitInterval);
                    section.SetValue("RetryCount", RetryCount);
                    section.SetValue("SendDelayMessageAfterRetriesCount", SendDelayMessageAfterRetriesCount);
                    section.SetValue("UseSMTPQueue", UseSMTPQueue);
                    section.SetValue("SendNDR", SendNDR);
                    section.SetValue("AttachOriginalEmailToNDR", AttachOriginalEmailToNDR);
                    section.SetValue("SocketSendTimeout", SocketSendTimeout);
                    section.SetValue("SocketReceiveTimeout", SocketReceiveTimeout);
                    section.SetValue("SendNdrIfAutoGeneratedRemoteMailboxDeleted", SendNdrIfAutoGeneratedRemoteMailboxHasBeenDeleted);
                    section.SetValue("DeleteAutoGeneratedIfRemoteMailboxHasBeenDeleted", DeleteAutoGeneratedIfRemoteMailboxHasBeenDeleted);
                }
            }
        }


        #endregion


        #region Outbound route handling


        /// <summary>
        /// Groups a transaction's recipients by outbound route, one entry per route found;
        /// ProcessQueueObject enumerates the entries to open one session per tried route address.
        /// </summary>
        private sealed class SMTPOutboundRouteInformationList : IEnumerable<SMTPOutboundRouteInformation>
        {
            private readonly List<SMTPOutboundRouteInformation> _list;

            internal SMTPOutboundRouteInformationList()
            {
                _list = new List<SMTPOutboundRouteInformation>(1);
            }

            /// <summary>
            /// An address with state Ok is used directly, a state equal to zero is checked live
            /// through RoutingManager.CheckRouting, and any other state is refused.
            /// </summary>
            internal static bool ValidateRoute(RoutingEntry.RouteAddressInformation address)
            {
                return (address.State == RoutingStateEnum.Ok) || ((address.State == 0) && RoutingManager.Current.CheckRouting(address));
            }


            #region IEnumerable<SMTPOutboundRouteInformation> Members


            /// <summary>
            /// Adds emailAddress to a matching route entry; returns false only when no route could
            /// be found or the lookup threw.
            /// </summary>
            internal bool IdentifyRoute(String emailAddress, RoutingSettingEnum routingSetting)
            {
                // Search internal routing table
                var routeInformation = IdentifyRouteInternal(emailAddress, routingSetting);
                return routeInformation != null;
            }

            private SMTPOutboundRouteInformation IdentifyRouteInternal(String emailAddress, RoutingSettingEnum routingSetting)
            {
                // Only the domain part of the address takes part in matching.
                var domain = MailStrategy.SplitEmailAddress(MailStrategy.ConvertToEmailAddress(emailAddress)).Domain;

                // Search internal table first looking for same domain
                foreach (var elem in _list)
                {
                    // Domains are compared case-insensitively against the routes already found for
                    // this transaction, so later recipients of a known domain need no routing
                    // lookup.
                    foreach (var s in elem.RoutingEntry.Domains)
                    {
                        // Does this route have the mail to server mapped?
                        if (Functions.StringCompareIgnoreCase(domain, s))
                        {
                            elem.MailTo.Add(emailAddress);
                            return elem;
                        }
                    }
                }

                // if not found in the list, query routing manager
                try
                {
                    // if routeConfiguration is null then inbound address configuration could not be found and by convention this value cannot 
                    // also be null
                    RoutingEntry routeConfiguration;
                    bool domainExists;
                    if (RoutingManager.Current.GetOutboundRouteConfiguration(domain, routingSetting, out routeConfiguration, out domainExists))
                    {
                        // add to the list and associate mail to with it
                        var routeInformation = new SMTPOutboundRouteInformation(routeConfiguration, emailAddress);
                        // The new entry starts with this address as its first recipient.
                        _list.Add(routeInformation);

                        return routeInformation;
                    }
                }
                catch (Exception)
                {
                    // for cases when e.g. threads are aborting
                }

                // Reached when the routing manager found no route or threw.
                return null;
            }

            internal int Count
            {
                get { return _list.Count; }
            }

            public IEnumerator<SMTPOutboundRouteInformation> GetEnumerator()
            {
                return _list.GetEnumerator();
            }

            #endregion

            #region IEnumerable Members


            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this._list.GetEnumerator();
            }


            #endregion
        }


        /// <summary>
        /// One outbound route and the recipients of the current transaction that go through it.
        /// </summary>
        private sealed class SMTPOutboundRouteInformation
        {
            private const int DEFAULT_MAILTO_LIST_CAPACITY = 5;

            internal readonly RoutingEntry RoutingEntry;
            /// <summary>
            /// Filled by IdentifyRouteInternal and passed as the recipient list of the SMTP session
            /// for this route.
            /// </summary>
            internal readonly List<String> MailTo = new List<String>(DEFAULT_MAILTO_LIST_CAPACITY);


            private SMTPOutboundRouteInformation()
            {
            }

            internal SMTPOutboundRouteInformation(RoutingEntry routingEntry, String emailAddress)
            {
                RoutingEntry = routingEntry;
                MailTo.Add(emailAddress);
            }
        }


        #endregion
    }
}
