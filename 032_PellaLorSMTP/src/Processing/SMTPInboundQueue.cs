/*
 * Accepts completed inbound SMTP transactions, stores them on disk in the queue directory and
 * hands them to worker threads, which pass each one to the mail processor. OnTransactionComplete
 * rejects mail loops, persists the transaction and enqueues a queue item. ProcessQueueObject then
 * deletes the stored data on success, parks the item in a separate retry queue when the processor
 * asks for a retry, and moves it to the error directory after its fourth error. A timer-driven
 * pulse moves due retry items back to the main queue, and InitializeQueue rebuilds the queues from
 * the work files left on disk, while queue items can drop their transaction from memory and reload
 * it from disk on demand.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Reflection;
using PellaLor.Common.Threading;
using static PellaLor.Common.Threading.TaskTimer;
using PellaLor.MailGateway.Processing;
using PellaLor.SMTP.Datatypes;
using PellaLor.SMTP.Diagnostics;
using PellaLor.SMTP.Net.Mail;

namespace PellaLor.SMTP.Processing
{
    public sealed partial class SMTPInboundQueue : QueueProcessor<SMTPInboundQueue.SMTPQueueItem>, ISMTPMailQueue, ISMTPInboundQueue
    {
        #region Configuration
        /// <summary>
        /// Holds the inbound queue's paths, worker thread settings, backlog threshold, retry
        /// interval and catch-all flag, read from and written to the Inbound subsection under
        /// SMTPServer in the configuration file.
        /// </summary>
        internal sealed class SMTPInboundQueueSettings : Settings, IAutomateSerialization, IConfigurationFileSectionFacade
        {
            internal const byte DEFAULT_THREAD_COUNT = 5;
            internal const ThreadPriority DEFAULT_THREAD_PRIORITY = ThreadPriority.Normal;

            /// <summary>
            /// Received-from header count limit for loop detection.
            /// </summary>
            internal const int MAX_RECEIVED_FROM_HEADER_COUNT = 100;

            /// <summary>
            /// regular relay
            /// </summary>
            internal const bool DEFAULT_CATCHALL_RESEND_TO_ORIGINAL_SENDER = false;

            /// <summary>
            /// multiplications of the machine CPU count
            /// </summary>
            internal const int DEFAULT_QUEUE_BACKLOG_THRESHOLD_FACTOR = 3;

            /// <summary>
            /// number of queued items above which new items are released from memory.
            /// </summary>
            internal const int DEFAULT_QUEUE_BACKLOG_THRESHOLD = 15;
            /// <summary>
            /// In seconds; the retry pulse is scheduled RetryInterval + 5 seconds ahead, so this
            /// default gives a pulse about every 65 seconds.
            /// </summary>
            internal const int DEFAULT_RETRY_INTERVAL_SECONDS = 60;

            /// <summary>
            /// Directory holding stored transactions and their .wrk files; OnTransactionComplete
            /// stores new mail here and InitializeQueue scans it on start.
            /// </summary>
            public string QueuePath;
            /// <summary>
            /// Destination for transactions that fail four times or whose .wrk file has no stored
            /// data; null makes InitializeQueue fall back to PATH_ERROR_PATH under the work path.
            /// </summary>
            public string ErrorPath;
            /// <summary>
            /// When non-null, every accepted mail is also saved here as a .eml file.
            /// </summary>
            public string DumpDir;

            /// <summary>
            /// Copied to the base processor's ThreadCount in InitializeQueue, so a change takes
            /// effect only at the next initialization.
            /// </summary>
            public byte ThreadCount;
            public ThreadPriority ThreadPriority;

            /// <summary>
            /// resnd email to original sender.
            /// </summary>
            public bool CatchAllResendToOriginalSender;
            /// <summary>
            /// Once the main queue holds more items than this, new items drop their transaction
            /// from memory at enqueue time and reload it from disk when processed.
            /// </summary>
            public int QueueBacklogThreshold;
            public int RetryInterval;

            /// <summary>
            /// Initializes a new instance of the <see cref="SMTPInboundQueueSettings" /> class.
            /// </summary>
            public SMTPInboundQueueSettings()
            {
                // The queue path, error path and dump directory stay null until
                // LoadConfigurationSection fills them.
                ThreadCount = DEFAULT_THREAD_COUNT;
                ThreadPriority = DEFAULT_THREAD_PRIORITY;
                QueueBacklogThreshold = DEFAULT_QUEUE_BACKLOG_THRESHOLD;
                RetryInterval = DEFAULT_RETRY_INTERVAL_SECONDS;
            }

            /// <summary>
            /// Serialization constructor; after the base constructor runs it assigns the same four
            /// defaults as the public constructor.
            /// </summary>
            private SMTPInboundQueueSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
                ThreadCount = DEFAULT_THREAD_COUNT;
                ThreadPriority = DEFAULT_THREAD_PRIORITY;
                QueueBacklogThreshold = DEFAULT_QUEUE_BACKLOG_THRESHOLD;
                RetryInterval = DEFAULT_RETRY_INTERVAL_SECONDS;
            }

            #region IConfigurationFileSectionFacade Members
            public void LoadConfigurationSection()
            {
                // The processing defaults from Configuration are applied first. If the
                // configuration file is missing, the method returns with these values, the queue
                // path takes its default, and the other path fields keep whatever they held before.
                ThreadCount = Convert.ToByte(Configuration.DefaultProcessingThreadCount);
                ThreadPriority = Configuration.DefaultProcessingThreadPriority;

                // The file name comes from the ConfigurationFile key in AppSettings, resolved
                // against the configuration directory.
                string path = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
                if (FileHelper.FileExists(path) == false)
                {
                    QueuePath = Path.Combine(Configuration.WorkPath, SMTPInboundQueue.PATH_QUEUE_INBOUND);
                    return;
                }

                using (ConfigurationFileManager config = new ConfigurationFileManager(path))
                {
                    // Only the first SMTPServer section and its first Inbound subsection are read.
                    ConfigurationFileManager.ConfigurationFileSection smtpInboundConfig = config.GetSection("SMTPServer")[0].GetSection("Inbound")[0];
                    // Missing path keys come back null and are normalized in the sanitize step
                    // below.
                    QueuePath = smtpInboundConfig.GetString("QueuePath", null);
                    ErrorPath = smtpInboundConfig.GetString("ErrorPath", null);
                    DumpDir = smtpInboundConfig.GetString("DumpPath", null);

                    // The processing default assigned above is the fallback, so an absent key
                    // keeps Configuration.DefaultProcessingThreadCount.
                    ThreadCount = smtpInboundConfig.GetByte("ThreadCount", ThreadCount);
                    // Stored as a byte; when the key is absent the priority becomes Normal rather
                    // than the processing default assigned above.
                    ThreadPriority = (ThreadPriority)smtpInboundConfig.GetByte("ThreadPriority", Convert.ToByte((ThreadPriority.Normal)));

                    // The fallback grows with workers and processors: with ThreadCount 5 on a
                    // 4-processor machine it is 5 * (3 + 4) = 35 items, replacing the constant
                    // default of 15.
                    QueueBacklogThreshold = smtpInboundConfig.GetInt32("BackLockFactor", ThreadCount * (DEFAULT_QUEUE_BACKLOG_THRESHOLD_FACTOR + ((int)EnvironmentEx.ProcessorCount)));
                    RetryInterval = smtpInboundConfig.GetInt32("RetryInterval", RetryInterval);

                    // The flag is on only when the configured string passes ValidateKey; a missing
                    // key is passed on as null.
                    string catchAllResendToOriginalSenderKey = smtpInboundConfig.GetString("CatchAllResendToOriginalSender", null);
                    CatchAllResendToOriginalSender = GenerateCatchAllResendToOriginalKeyApplication.ValidateKey(catchAllResendToOriginalSenderKey);

                    // sanitize
                    if (string.IsNullOrEmpty(DumpDir))
                        DumpDir = null;
                    // Empty strings become null because InitializeQueue tests ErrorPath and
                    // DumpDir against null to choose a default or a directory to create.
                    if (string.IsNullOrEmpty(ErrorPath))
                        ErrorPath = null;
                    if (string.IsNullOrEmpty(QueuePath))
                        QueuePath = Path.Combine(Configuration.WorkPath, SMTPInboundQueue.PATH_QUEUE_INBOUND);
                }
            }

            /// <summary>
            /// Writes the paths, thread count, priority and retry interval back to the first
            /// Inbound subsection; the backlog threshold and catch-all key are not written. Empty
            /// paths remove their keys, so a later load falls back to the defaults.
            /// </summary>
            public void SaveConfigurationSection()
            {
                string path = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);

                using (ConfigurationFileManager config = new ConfigurationFileManager(path))
                {
                    ConfigurationFileManager.ConfigurationFileSection smtpInboundConfig = config.GetSection("SMTPServer")[0].GetSection("Inbound")[0];

                    if (string.IsNullOrEmpty(QueuePath))
                        smtpInboundConfig.RemoveValue("QueuePath");
                    else
                        smtpInboundConfig.SetValue("QueuePath", QueuePath);

                    if (string.IsNullOrEmpty(ErrorPath))
                        smtpInboundConfig.RemoveValue("ErrorPath");
                    else
                        smtpInboundConfig.SetValue("ErrorPath", ErrorPath);

                    if (string.IsNullOrEmpty(DumpDir))
                        smtpInboundConfig.RemoveValue("DumpPath");
                    else
                        smtpInboundConfig.SetValue("DumpPath", DumpDir);

                    smtpInboundConfig.SetValue("ThreadCount", ThreadCount);
                    // Saved as the enum's byte value, matching the GetByte read in
                    // LoadConfigurationSection.
                    smtpInboundConfig.SetValue("ThreadPriority", (byte)ThreadPriority);
                    smtpInboundConfig.SetValue("RetryInterval", RetryInterval);
                }
            }
            #endregion
        }
        #endregion

        #region Constants
        /// <summary>
        /// Relative to Configuration.WorkPath; used when no queue path is configured.
        /// </summary>
        private const string PATH_QUEUE_INBOUND = @"Queue\Inbound";
        /// <summary>
        /// Relative to Configuration.WorkPath; used by InitializeQueue when ErrorPath is null.
        /// </summary>
        private const string PATH_ERROR_PATH = @"Queue\Errors\Inbound";
        #endregion

        #region Fields
        /// <summary>
        /// Replaced whole by LoadSettings; InitializeQueue writes the defaulted ErrorPath back into
        /// it.
        /// </summary>
        private SMTPInboundQueueSettings _settings;

        /// <summary>
        /// Items waiting for their RetryTime; guarded by SyncObject and swapped for a fresh queue
        /// on every pulse.
        /// </summary>
        private Queue<SMTPQueueItem> _retryQueue;
        /// <summary>
        /// Pending timer entry that runs PulseRetryQueueThread; each pulse schedules its successor
        /// and StopQueue removes the current one.
        /// </summary>
        private TaskTimer.TaskItem _pulseRetryTaskItem;
        private readonly IMailProcessor _mailProcessor;
        #endregion

        #region Constructors
        /// <summary>
        /// Settings are read from the configuration file right away; directories, queued work and
        /// the retry timer are set up only by InitializeQueue.
        /// </summary>
        internal SMTPInboundQueue(IMailProcessor mailProcessor)
            : base("SMTPInboundQueueThread", false, ThreadPriority.Normal, 5)
        {
            _settings = new SMTPInboundQueueSettings();
            _retryQueue = new Queue<SMTPQueueItem>();
            _mailProcessor = mailProcessor;
            LoadSettings();
        }
        #endregion

        #region Settings
        private void LoadSettings()
        {
            LoadSettings(GetSettings() as SMTPInboundQueueSettings);
        }

        private void LoadSettings(SMTPInboundQueueSettings settings)
        {
            // The field is assigned in the constructor before the first call, so the incoming
            // settings replace it; workers pick up ThreadCount and ThreadPriority only at the next
            // InitializeQueue.
            if (_settings != null)
                _settings = settings;
        }
        #endregion

        #region QueueProcessorBase overrides
        public override void StopQueue()
        {
            // The timer entry is removed before the base processor stops, so no further pulse is
            // scheduled to move items into the main queue.
            if (_pulseRetryTaskItem != null)
            {
                if (TaskTimer.Current != null)
                {
                    TaskTimer.Current.RemoveTaskItem(ref _pulseRetryTaskItem, true);
                }
            }
            base.StopQueue();
        }

        public override void InitializeQueue()
        {
            // Held for the whole rebuild; PulseRetryQueueThread and EnqueueWithoutPulse take the
            // same lock, so neither touches the queues mid-scan.
            lock (SyncObject)
            {
                // Calls the base version directly, so the existing retry timer entry is not
                // removed here; a new entry is added at the end.
                base.StopQueue();

                DirectoryHelper.DirectoryEnsureExists(_settings.QueuePath);

                // A configured error path is used as given; only the default path is created here.
                if (_settings.ErrorPath == null)
                {
                    _settings.ErrorPath = System.IO.Path.Combine(Configuration.WorkPath, PATH_ERROR_PATH);
                    DirectoryHelper.DirectoryEnsureExists(_settings.ErrorPath);
                }

                if (_settings.DumpDir != null)
                {
                    DirectoryHelper.DirectoryEnsureExists(_settings.DumpDir);
                }

                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Information, string.Concat("Initializing Inbound Queue :: ", _settings.ThreadCount, " threads running"));
                }

                // The configured worker count and priority reach the base processor only here.
                this.ThreadCount = _settings.ThreadCount;
                this.ThreadPriority = _settings.ThreadPriority;

                // The in-memory queues are emptied before the directory scan. Items still in memory
                // are also on disk, so keeping them would enqueue them twice.
                _enqueued.Clear(); // Clear the queue before loading queued work
                _retryQueue.Clear();

                // Load work from files
                DirectoryInfo info = new DirectoryInfo(_settings.QueuePath);
                // Each .wrk file names a transaction GUID; the stored data for that GUID must
                // still exist in the queue directory for the item to be requeued.
                foreach (FileInfo file in info.GetFiles("*.wrk"))
                {
                    Guid fileGuid = TransactionDataProvider.GetTransactionGuidFromStorageFileName(file.Name);
                    if (FileHelper.FileExists(TransactionDataProvider.CreateTransactionStoragePath(_settings.QueuePath, fileGuid)))
                    {
                        // base.EnqueueWithoutPulse runs the base implementation, not this class's
                        // override, so recovered items do not pass through the retry queue or its
                        // RetryTime check.
                        base.EnqueueWithoutPulse(new SMTPQueueItem(_settings.QueuePath, fileGuid));
                    }
                    else
                    {
                        string message = "Could not process inbound enqueued mail : " + file.Name;
                        if (ActivityLog.Enabled)
                        {
                            ActivityLog.LogActivityEvent(SMTPActivityTypeEnum.MessageDequeued, ActivityStatusEnum.Failure, message);
                        }
                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(new Exception(message), ExceptionLevelEnum.Error);
                        }

                        // The orphaned .wrk file is moved aside so the next initialization does
                        // not report it again.
                        FileHelper.FileMove(file.FullName, Path.Combine(_settings.ErrorPath, file.Name));
                    }
                }
                base.InitializeQueue();

                // The first pulse fires RetryInterval + 5 seconds after initialization; with the
                // default of 60 that is 65 seconds.
                _pulseRetryTaskItem = new TaskTimer.TaskItem(DateTime.Now.AddSeconds(_settings.RetryInterval + 5), new NoParamDelegate(this.PulseRetryQueueThread));
                TaskTimer.Current.AddTaskItem(_pulseRetryTaskItem);
            }
        }
        #endregion

        #region Enqueue/Dequeue
        /// <summary>
        /// Runs on a worker thread for each dequeued item. Each outcome either finishes the item
        /// (stored data deleted or moved, item disposed) or hands it back to a queue; the caller's
        /// reference is cleared in the finally block.
        /// </summary>
        protected override void ProcessQueueObject(ref SMTPQueueItem item)
        {
            IInboundTransactionData inboundTransaction = null;
            try
            {
                // Reading Transaction loads the stored data from disk when the item was released
                // from memory; a failed load yields null, which is treated as an Error result
                // below.
                inboundTransaction = item.Transaction;

                MailProcessorResult mailProcessorResult;
                if (inboundTransaction != null)
                {
                    try
                    {
                        // Try to handle the email
                        mailProcessorResult = _mailProcessor.ProcessMail(inboundTransaction, _settings.CatchAllResendToOriginalSender);
                    }
                    catch (Exception x)
                    {
                        // A throwing processor counts as an Error result, so it goes through the
                        // same four-attempt limit as other errors.
                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(x);
                        }

                        mailProcessorResult = new MailProcessorResult(MailProcessorResult.ResultTypeEnum.Error);
                    }
                }
                else
                {
                    mailProcessorResult = new MailProcessorResult(MailProcessorResult.ResultTypeEnum.Error);
                }

                // Mail was handled ok...all done here
                if (mailProcessorResult.Result == MailProcessorResult.ResultTypeEnum.Success)
                {
                    if (ActivityLog.Enabled)
                    {
                        ActivityLog.LogActivityEvent(SMTPActivityTypeEnum.MessageDequeued, ActivityStatusEnum.Success, "Mail dequeued from inbound queue ; ClientIP=" + inboundTransaction.ClientIPEndPoint.ToString() + " ; TransactionID=" + inboundTransaction.InboundTransactionID.ToString());
                    }

                    // Success deletes the stored transaction from the item's source directory, so
                    // the next InitializeQueue does not pick it up again.
                    TransactionDataProvider.DeleteInboundTransactionData(inboundTransaction, item.SourceDirectory);
                    item.Dispose();
                }
                // ...Wopsy...recipient couldnt be resolved/relayed
                else if (mailProcessorResult.Result == MailProcessorResult.ResultTypeEnum.Retry)
                {
                    // The transaction is written back first because EnqueueWithoutPulse releases
                    // it from memory and the next attempt reloads it from this stored copy.
                    TransactionDataProvider.UpdateInboundTransactionData(inboundTransaction, item.SourceDirectory);
                    // The processor decides when the next attempt is due; the retry pulse compares
                    // this time against the clock.
                    item.RetryTime = mailProcessorResult.RetryTime;

                    // Virtual call, so this class's override places the item on the retry queue
                    // instead of the main queue.
                    EnqueueWithoutPulse(item);
                }
                // ...what the hell?
                else
                {
                    // RetryCount starts at 0 and only Error results increment it: errors one to
                    // three requeue the item and the fourth moves it to the error directory.
                    if (++item.RetryCount == 4)
                    {
                        // saving was OK, then log it
                        if (TransactionDataProvider.MoveInboundTransactionData(inboundTransaction, _settings.QueuePath, _settings.ErrorPath))
                        {
                            StringBuilder logIerror = new StringBuilder(256);
                            logIerror.Append("Could not process inbound enqueued mail ; ClientIP=");
                            logIerror.Append(inboundTransaction != null ? inboundTransaction.ClientIPEndPoint.ToString() : "<UNKNOWN>");
                            logIerror.Append(" ; TransactionID=");
                            logIerror.Append(inboundTransaction != null ? Convert.ToString(inboundTransaction.InboundTransactionID) : "<UNKNOWN>");
                            logIerror.Append(" ; saved as \"");
                            logIerror.Append(_settings.ErrorPath);
                            logIerror.Append("\" with ID \"");
                            logIerror.Append(inboundTransaction != null ? inboundTransaction.TransactionGUID.ToString() : "UNKNOWN TRANSACTION GUID");
                            logIerror.Append("\"");

                            string message = logIerror.ToString();
                            if (ActivityLog.Enabled)
                            {
                                ActivityLog.LogActivityEvent(SMTPActivityTypeEnum.MessageDequeued, ActivityStatusEnum.Failure, message);
                            }
                            if (ExceptionLog.Enabled)
                            {
                                ExceptionLog.Publish(new Exception(message), ExceptionLevelEnum.Error);
                            }
                        }

                        item.Dispose();
                    }
                    else
                    {
                        // Released before requeueing so the waiting item does not hold its
                        // transaction; Enqueue is used rather than EnqueueWithoutPulse, so the
                        // item does not wait in the retry queue.
                        item.ReleaseTransactionFromMemory();
                        Enqueue(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions outside ProcessMail, such as from the disk operations, are logged
                // here and not rethrown.
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                inboundTransaction = null;
                // Clears the caller's reference through the ref parameter.
                item = null;
            }
        }

        /// <summary>
        /// Timer callback that moves due items from the retry queue to the main queue and wakes the
        /// workers; it reschedules itself in the finally block, including when the retry queue is
        /// empty.
        /// </summary>
        private void PulseRetryQueueThread()
        {
            bool doReenableQueue = true;

            try
            {
                // Entered inside the try block so the finally block reschedules and releases the
                // lock on every path, including the early return below.
                Monitor.Enter(this.SyncObject);

                // The moment number of items in the retry queue is dequeued in temp variable, this to handle the queue being longer when dequeueing
                int retryCount = _retryQueue.Count;

                // No items in the queue, no reason to wake up.
                if (retryCount == 0)
                    return;

                DateTime currentDateTime = DateTime.Now;
                Queue<SMTPQueueItem> requeueItems = new Queue<SMTPQueueItem>(retryCount);

                // Exactly the snapshot count of items is dequeued, and each one is either moved to
                // the main queue or kept.
                for (int i = 0; i != retryCount; i++)
                {
                    SMTPQueueItem item = _retryQueue.Dequeue();
                    if (item == null)
                        continue;

                    // Example: an item with RetryTime 12:00:30 is kept by a pulse at 12:00:10 and
                    // moved by one at 12:01:15; an item still at DateTime.MinValue moves on the
                    // first pulse.
                    if (item.RetryTime < currentDateTime)
                    {
                        base.Enqueue(item);
                    }
                    // Not enough time has passed, leave item in queue and try again next time
                    else
                    {
                        requeueItems.Enqueue(item);
                    }
                }

                // The kept items become the retry queue in their original order.
                _retryQueue = requeueItems;

                // There are items in the main queue so wake up the threads and process...if any
                if (_enqueued.Count != 0)
                {
                    // PulseAll wakes every thread waiting on SyncObject, so idle workers can pick
                    // up the moved items.
                    Monitor.PulseAll(this.SyncObject);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // An aborted timer thread does not reschedule, which ends the retry pulses.
                doReenableQueue = false;
            }
            catch (Exception x)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(new Exception("INBOUND_PULSEQUEUETHREAD EXCEPTION", x), ExceptionLevelEnum.Error);
                }
            }
            finally
            {
                // No new pulse is scheduled during shutdown or once the task timer is gone; the
                // entry stored here is the one StopQueue removes.
                if (doReenableQueue && Configuration.ShutdownFlag == false && TaskTimer.Current != null)
                {
                    _pulseRetryTaskItem = new TaskTimer.TaskItem(DateTime.Now.AddSeconds(_settings.RetryInterval + 5), new NoParamDelegate(this.PulseRetryQueueThread));
                    TaskTimer.Current.AddTaskItem(_pulseRetryTaskItem);
                }

                Monitor.Exit(this.SyncObject);
            }
        }

        /// <summary>
        /// The transaction is released before the lock is taken, so disposal runs outside it; null
        /// items are ignored. Items added here reach the workers only through a later pulse, once
        /// their RetryTime has passed.
        /// </summary>
        public override void EnqueueWithoutPulse(SMTPQueueItem item)
        {
            if (item != null)
            {
                item.ReleaseTransactionFromMemory();
                lock (SyncObject)
                {
                    _retryQueue.Enqueue(item);
                }
            }
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Null mail counts as a loop, so a transaction without parsed mail is refused. More than
        /// 100 XReceivedFrom headers also counts: 101 is rejected, 100 is accepted.
        /// </summary>
        private static bool IsMailLoop(IInboundTransactionData transaction)
        {
            IInboundMail inboundMail = transaction.Mail;
            return inboundMail == null || inboundMail.AllHeaders.GetMailHeaderByType(MailHeaderTypeEnum.XReceivedFrom).Count > SMTPInboundQueueSettings.MAX_RECEIVED_FROM_HEADER_COUNT;
        }
        #endregion

        #region ISMTPInboundQueue Members
        /// <summary>
        /// Returns false when the mail is refused as a loop or cannot be stored; true means it is
        /// stored on disk and enqueued.
        /// </summary>
        public bool OnTransactionComplete(IInboundTransactionData transaction)
        {
            SMTPQueueItem queueItem = null;
            long debugTransactionID = 0;

            if (IsMailLoop(transaction))
            {
                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(SMTPActivityTypeEnum.MessageEnqueued, ActivityStatusEnum.Failure, string.Concat("Mail failed to be enqueued due to mail loop; ClientIP=", transaction.ClientIPEndPoint.ToString(), ":", transaction.ClientIPEndPoint.ToString()));
                }

                return false;
            }


            // Storing comes first; the queue item and any later reload of Transaction depend on
            // this stored copy.
            if (TransactionDataProvider.StoreInboundTransactionData(transaction, _settings.QueuePath) == false)
            {
                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(SMTPActivityTypeEnum.MessageEnqueued, ActivityStatusEnum.Failure, "Mail failed to be enqueued ; ClientIP=" + transaction.ClientIPEndPoint.ToString());
                }

                return false;
            }

            if (_settings.DumpDir != null)
            {
                // Each dump file takes a fresh GUID, so dumps do not overwrite each other but
                // cannot be matched to the transaction by name.
                string path = System.IO.Path.Combine(_settings.DumpDir, Guid.NewGuid().ToString("D") + ".eml");
                FileHelper.FileSave(path, transaction.Mail, false);
            }

            queueItem = new SMTPQueueItem(_settings.QueuePath, transaction);
            debugTransactionID = transaction.InboundTransactionID;

            // Example: with a threshold of 35 and 36 items already queued, the new item drops its
            // transaction now and the worker reloads it from the stored copy.
            if (base.Count > _settings.QueueBacklogThreshold)
            {
                queueItem.ReleaseTransactionFromMemory();
            }

            Enqueue(queueItem);

            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(SMTPActivityTypeEnum.MessageEnqueued, ActivityStatusEnum.Success, "Mail enqueued for processing ; ClientIP=" + transaction.ClientIPEndPoint.ToString() + " ; TransactionID=" + debugTransactionID.ToString());
            }

            return true;
        }
        #endregion

        #region ISMTPMailQueue Members
        /// <summary>
        /// Builds a new settings object from the configuration file on each call; it is not the
        /// instance currently in use.
        /// </summary>
        public ISettings GetSettings()
        {
            SMTPInboundQueueSettings settings = new SMTPInboundQueueSettings();
            settings.LoadConfigurationSection();

            return settings;
        }

        /// <summary>
        /// Null and other settings types are ignored. The settings are saved to the file first and
        /// then adopted; thread count and priority take effect at the next InitializeQueue, while
        /// paths are read directly by later calls.
        /// </summary>
        public void SetSettings(ISettings settings)
        {
            if (settings != null && settings is SMTPInboundQueueSettings)
            {
                ((SMTPInboundQueueSettings)settings).SaveConfigurationSection();
                LoadSettings((SMTPInboundQueueSettings)settings);
            }
        }
        #endregion

        #region Internal class used for items in the Queue
        /// <summary>
        /// Internal class used for items in the Queue
        /// </summary>
        public sealed partial class SMTPQueueItem : IDisposable
        {
            /// <summary>
            /// Loaded lazily from disk by Transaction and dropped by ReleaseTransactionFromMemory;
            /// null means it is not in memory.
            /// </summary>
            private IInboundTransactionData _transaction;
            /// <summary>
            /// Directory the transaction is loaded from and deleted from on success; cleared on
            /// dispose.
            /// </summary>
            public string SourceDirectory;
            public Guid TransactionGUID;
            /// <summary>
            /// Counts Error results only; the fourth sends the item to the error directory.
            /// </summary>
            public byte RetryCount;
            /// <summary>
            /// Set from the processor's result on a Retry; MinValue from the private constructor
            /// makes the item due at the next pulse.
            /// </summary>
            public DateTime RetryTime;

            /// <summary>
            /// Constructors that chain here add one to the InboundQueue performance counter, which
            /// Dispose(bool) decrements again.
            /// </summary>
            private SMTPQueueItem()
            {
                RetryTime = DateTime.MinValue;

                #region Diagnostics
                SMTPPerformanceMonitor.Current.PerformanceCounters.IncrementPerformanceCounter(SMTPPerformanceCounterTypeEnum.InboundQueue);
                #endregion
            }

            public SMTPQueueItem(string sourceDirectory, Guid transactionGUID) : this()
            {
                SourceDirectory = sourceDirectory;
                TransactionGUID = transactionGUID;
                RetryCount = 0;
            }

            /// <summary>
            /// Covers items that are never disposed: the finalizer releases the transaction and
            /// decrements the counter.
            /// </summary>
            ~SMTPQueueItem()
            {
                Dispose(false);
            }

            public IInboundTransactionData Transaction
            {
                get
                {
                    // A failed load leaves the field null, so the next access tries the disk
                    // again.
                    if (_transaction == null)
                    {
                        _transaction = TransactionDataProvider.LoadInboundTransactionData(TransactionGUID, SourceDirectory);
                        if (_transaction == null)
                        {
                            if (ExceptionLog.Enabled)
                            {
                                ExceptionLog.Publish(new Exception("Could not load Inbound Transaction"), ExceptionLevelEnum.Error);
                            }
                        }
                    }
                    return _transaction;
                }
            }

            /// <summary>
            /// A later Transaction read reloads from SourceDirectory and TransactionGUID, so the
            /// stored copy must be current before this is called.
            /// </summary>
            public void ReleaseTransactionFromMemory()
            {
                if (_transaction != null)
                {
                    _transaction.Dispose();
                    _transaction = null;
                }
            }


            #region IDisposable Members
            public void Dispose()
            {
                Dispose(true);
                // Disposal has already done the finalizer's work, so the finalizer is suppressed.
                GC.SuppressFinalize(this);
            }

            private void Dispose(bool disposing)
            {
                ReleaseTransactionFromMemory();
                SourceDirectory = null;

                #region Diagnostics
                // During shutdown, or when the counters are gone, the decrement is skipped.
                if (Configuration.ShutdownFlag == false && SMTPPerformanceMonitor.Current.PerformanceCounters != null)
                {
                    SMTPPerformanceMonitor.Current.PerformanceCounters.DecrementPerformanceCounter(SMTPPerformanceCounterTypeEnum.InboundQueue);
                }
                #endregion
            }
            #endregion
        }
        #endregion
    }
}
