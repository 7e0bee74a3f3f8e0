/*
 * Holds accepted inbound SMTP transactions on disk and feeds them to the mail processor through
 * worker threads, with a separate timed retry queue. OnTransactionComplete decides for each
 * transaction whether to reject it, greylist it or store it. A stored transaction becomes an
 * InboundQueueItem, which may drop its loaded data under backlog and reload it from the queue
 * directory by GUID when needed. ProcessQueueObject hands each item to the mail processor and then
 * deletes it, reschedules it or, after repeated errors, moves its stored data to the error
 * directory. InitializeQueue must run before processing: it prepares directories, migrates legacy
 * files, reloads stored items and starts the periodic PulseRetryQueueThread, which moves due retry
 * items back into the main queue under SyncObject.
 */
namespace PellaLor.MailGateway.Processing.Queue
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Threading;

    using PellaLor.Common;
    using PellaLor.Common.Data;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Diagnostics;
    using PellaLor.Common.IO;
    using PellaLor.Common.Net.Mail;
    using PellaLor.Common.Net.Mail.Mime;
    using PellaLor.Common.Platform;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Threading;

    using PellaLor.Enterprise.Diagnostics;

    using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.MailGateway.Algorithms.ExtendedSMTPFiltering;
    using PellaLor.MailGateway.Diagnostics;
    using PellaLor.MailGateway.Net.Mail;
    using PellaLor.MailGateway.Processing.Transaction;

    /// <summary>
    /// Loads and initializes all TransactionData-objects found in the designated path
    /// </summary>
    internal sealed class InboundQueue : QueueProcessor<InboundQueue.InboundQueueItem>, IMailQueue, IConfigurable, IPluginConfigurable, IPluginConfigurable<ISettings>
    {
        /// <summary>
        /// Settings for the inbound queue, read from the inbound SMTP server section of the
        /// configuration file and written back to it; the field initialisers supply the values used
        /// when the file or a key is missing.
        /// </summary>
        internal sealed class InboundQueueSettings : Settings, IAutomateSerialization, IConfigurationFileSectionFacade
        {
            /// <summary>
            /// Initial field value; LoadConfigurationSection overwrites ThreadCount from the common
            /// configuration before reading the file, so this value stands only where that method
            /// is not called.
            /// </summary>
            internal const byte DEFAULT_THREAD_COUNT = 5;
            internal const ThreadPriority DEFAULT_THREAD_PRIORITY = ThreadPriority.Normal;

            /// <summary>
            /// IsMailLoop treats a mail as looping only when it has more Received headers than
            /// this, so exactly 100 still passes and 101 fails.
            /// </summary>
            internal const int MAX_RECEIVED_FROM_HEADER_COUNT = 100;

            internal const bool DEFAULT_CATCHALL_RESEND_TO_ORIGINAL_SENDER = false;

            /// <summary>
            /// Per-thread multiplier in the computed backlog default ThreadCount * (3 + processor
            /// count); for example, 5 threads on 4 processors gives 5 * 7 = 35.
            /// </summary>
            internal const int DEFAULT_QUEUE_BACKLOG_THRESHOLD_FACTOR = 3;
            /// <summary>
            /// Backlog threshold that stays in effect when the configuration file is absent,
            /// because the computed default is applied only while the file is read.
            /// </summary>
            internal const int DEFAULT_QUEUE_BACKLOG_THRESHOLD = 15;

            /// <summary>
            /// Seconds between retry-queue pulses, to which 5 seconds are added when scheduling; 60
            /// gives a pulse about every 65 seconds.
            /// </summary>
            internal const int DEFAULT_RETRY_INTERVAL_SECONDS = 60;

            #region Constructor(s)

            /// <summary>
            /// Initializes a new instance of the <see cref="InboundQueueSettings"/> class
            /// </summary>
            public InboundQueueSettings()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="InboundQueueSettings"/> class with the specified values
            /// </summary>
            /// <param name="info">Serialization information</param>
            /// <param name="context">Serialization context</param>
            private InboundQueueSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }

            #endregion

            #region Methods

            /// <summary>
            /// Defaults come from the common configuration first. If the configuration file is
            /// missing, the queue path takes its default, the other paths stay null and the thread
            /// values keep those defaults.
            /// </summary>
            public void LoadConfigurationSection()
            {
                // Set defaults
                this.ThreadCount = Convert.ToByte(Common.Configuration.DefaultProcessingThreadCount);
                // Thread values start from the common configuration, so a missing file or missing
                // key yields these values instead of the field defaults.
                this.ThreadPriority = Common.Configuration.DefaultProcessingThreadPriority;

                // Retrieve file path
                string path = Path.Combine(Common.Configuration.ConfigurationPath, Common.Configuration.AppSettings["ConfigurationFile"]);
                // When the file is absent, the whole section read is skipped and only QueuePath
                // gets its default in the else branch.
                if (FileHelper.FileExists(path))
                {
                    // Open file section
                    using (ConfigurationFileManager configurationFileManager = new ConfigurationFileManager(path))
                    {
                        // Each GetSection call takes the first match, so the mail gateway, SMTP
                        // server and inbound sections are expected to exist in the file.
                        ConfigurationFileManager.ConfigurationFileSection configurationFileSection = configurationFileManager.GetSection(Common.Configuration.MAILGATEWAY_SECTION_NAME)[0].GetSection(Common.Configuration.SMTPSERVER_SECTION_NAME)[0].GetSection(Common.Configuration.SMTPSERVER_INBOUND_SECTION_NAME)[0];

                        // Retrieve values
                        this.QueuePath = configurationFileSection.GetString("QueuePath", null);
                        this.ErrorPath = configurationFileSection.GetString("ErrorPath", null);
                        this.DumpDir = configurationFileSection.GetString("DumpPath", null);
                        this.ThreadCount = configurationFileSection.GetByte("ThreadCount", this.ThreadCount);
                        // The fallback for priority is the constant Normal, not the value just
                        // taken from the common configuration.
                        this.ThreadPriority = (ThreadPriority)configurationFileSection.GetByte("ThreadPriority", (byte)InboundQueueSettings.DEFAULT_THREAD_PRIORITY);
                        // The default threshold is computed from the ThreadCount read one line
                        // above, so that read must come first; the key is read under the name
                        // BackLockFactor.
                        this.QueueBacklogThreshold = configurationFileSection.GetInt32("BackLockFactor", this.ThreadCount * (InboundQueueSettings.DEFAULT_QUEUE_BACKLOG_THRESHOLD_FACTOR + EnvironmentEx.ProcessorCount));
                        // Falls back to the field value, 60 seconds unless it has been changed.
                        this.RetryInterval = configurationFileSection.GetInt32("RetryInterval", this.RetryInterval);
                        // Always false after loading; this setting is neither read from nor
                        // written to the file.
                        this.CatchAllResendToOriginalSender = false;

                        // Fix-up values
                        if (string.IsNullOrEmpty(this.DumpDir))
                        {
                            this.DumpDir = null;
                        }

                        if (string.IsNullOrEmpty(this.ErrorPath))
                        {
                            this.ErrorPath = null;
                        }

                        // QueuePath is never left empty; it falls back to WorkPath combined with
                        // Queue\Inbound.
                        if (string.IsNullOrEmpty(this.QueuePath))
                        {
                            this.QueuePath = Path.Combine(Common.Configuration.WorkPath, InboundQueue.PATH_QUEUE_INBOUND);
                        }
                    }
                }
                else
                {
                    this.QueuePath = Path.Combine(Common.Configuration.WorkPath, InboundQueue.PATH_QUEUE_INBOUND);
                }
            }

            /// <summary>
            /// Writes the settings back to the same inbound section, without first checking that
            /// the file exists. Empty paths remove their keys so that a later load falls back to
            /// the defaults. QueueBacklogThreshold and CatchAllResendToOriginalSender are not
            /// written.
            /// </summary>
            public void SaveConfigurationSection()
            {
                // Retrieve file path
                string path = Path.Combine(Common.Configuration.ConfigurationPath, Common.Configuration.AppSettings["ConfigurationFile"]);
                using (ConfigurationFileManager configurationFileManager = new ConfigurationFileManager(path))
                {
                    // Open file section
                    ConfigurationFileManager.ConfigurationFileSection configurationFileSection = configurationFileManager.GetSection(Common.Configuration.MAILGATEWAY_SECTION_NAME)[0].GetSection(Common.Configuration.SMTPSERVER_SECTION_NAME)[0].GetSection(Common.Configuration.SMTPSERVER_INBOUND_SECTION_NAME)[0];

                    // Set values
                    if (string.IsNullOrEmpty(this.QueuePath))
                    {
                        configurationFileSection.RemoveValue("QueuePath");
                    }
                    else
                    {
                        configurationFileSection.SetValue("QueuePath", this.QueuePath);
                    }

                    if (string.IsNullOrEmpty(this.ErrorPath))
                    {
                        configurationFileSection.RemoveValue("ErrorPath");
                    }
                    else
                    {
                        configurationFileSection.SetValue("ErrorPath", this.ErrorPath);
                    }

                    if (string.IsNullOrEmpty(this.DumpDir))
                    {
                        configurationFileSection.RemoveValue("DumpPath");
                    }
                    else
                    {
                        configurationFileSection.SetValue("DumpPath", this.DumpDir);
                    }

                    // ThreadPriority is stored as a byte, which matches the GetByte cast used when
                    // loading.
                    configurationFileSection.SetValue("ThreadCount", this.ThreadCount);
                    configurationFileSection.SetValue("ThreadPriority", (byte)this.ThreadPriority);
                    configurationFileSection.SetValue("RetryInterval", this.RetryInterval);
                }
            }

            #endregion

            #region Properties & fields

            /// <summary>
            /// A null DumpDir disables the .eml copies of received mails; a null ErrorPath is
            /// replaced by a default under WorkPath in InitializeQueue.
            /// </summary>
            public string QueuePath;
            public string ErrorPath;
            public string DumpDir;

            public byte ThreadCount = DEFAULT_THREAD_COUNT;
            public ThreadPriority ThreadPriority = DEFAULT_THREAD_PRIORITY;
            /// <summary>
            /// When the main queue already holds more items than this, a newly enqueued item drops
            /// its loaded transaction and keeps only its GUID.
            /// </summary>
            public int QueueBacklogThreshold = DEFAULT_QUEUE_BACKLOG_THRESHOLD;

            public bool CatchAllResendToOriginalSender;

            public int RetryInterval = DEFAULT_RETRY_INTERVAL_SECONDS;

            #endregion
        }

        /// <summary>
        /// Queue entry that identifies a stored transaction by directory and GUID and may or may
        /// not hold the loaded transaction in memory. Creating one increments the inbound-queue
        /// performance counter, and disposing it decrements that counter.
        /// </summary>
        public sealed class InboundQueueItem : IDisposable
        {
            #region Constructor(s)

            /// <summary>
            /// Initializes a new instance of the <see cref="InboundQueueItem"/> class.
            /// </summary>
            private InboundQueueItem()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="InboundQueueItem"/> class.
            /// </summary>
            /// <param name="performanceCountContainer">PerformanceCounterContainer containing PerformanceCouners</param>
            private InboundQueueItem(PerformanceCounterContainer performanceCountContainer)
            {
                this._performanceCountContainer = performanceCountContainer;
                // Every public constructor passes through here, so each item counts once in the
                // InboundQueue counter until Dispose(bool) decrements it.
                this._performanceCountContainer.IncrementPerformanceCounter(MailGatewayPerformanceCounterTypeEnum.InboundQueue);
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="InboundQueueItem"/> class.
            /// </summary>
            /// <param name="sourceDirectory">Source directory where the serialized transaction is stored</param>
            /// <param name="transactionGUID">Transaction GUID corresponding to the serialized transaction</param>
            /// <param name="performanceCountContainer">PerformanceCounterContainer containing PerformanceCouners</param>
            public InboundQueueItem(string sourceDirectory, Guid transactionGUID, PerformanceCounterContainer performanceCountContainer)
                : this(performanceCountContainer)
            {
                this.SourceDirectory = sourceDirectory;
                this.TransactionGUID = transactionGUID;
                this.RetryCount = 0;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="InboundQueueItem"/> class.
            /// </summary>
            /// <param name="sourceDirectory">Source directory where the serialized transaction is stored</param>
            /// <param name="transaction">Transaction that is to be stored in the property Transaction</param>
            /// <param name="performanceCountContainer">PerformanceCounterContainer containing PerformanceCouners</param>
            public InboundQueueItem(string sourceDirectory, InboundTransactionData transaction, PerformanceCounterContainer performanceCountContainer)
                : this(sourceDirectory, transaction.TransactionGUID, performanceCountContainer)
            {
                // Keeps the already loaded transaction, so the first read of Transaction needs no
                // disk access.
                this._transaction = transaction;
            }

            /// <summary>
            /// Releases unmanaged resources and performs other cleanup operations before the
            /// <see cref="InboundQueueItem"/> is reclaimed by garbage collection.
            /// </summary>
            /// <remarks>Temporary files were not deleted by design</remarks>
            ~InboundQueueItem()
            {
                // The finalizer runs the same cleanup, so an item that was never disposed still
                // releases its transaction and decrements the counter.
                this.Dispose(false);
            }

            #endregion

            #region Properties & fields

            /// <summary>
            /// Gets the actual Transaction
            /// </summary>
            public InboundTransactionData Transaction
            {
                get
                {
                    // Lazy reload from SourceDirectory by GUID after ReleaseTransactionFromMemory,
                    // or for items built from a GUID alone. A failed load returns null and leaves
                    // the field null, so the next read tries again.
                    if (this._transaction == null)
                    {
                        this._transaction = TransactionDataProvider.LoadInboundTransactionData(this.TransactionGUID, this.SourceDirectory);
                        if (this._transaction == null)
                        {
                            // Failed to load the transaction from the source folder usually due:
                            // - transaction target folder does not exist anymore
                            // - transaction has been deleted from the folder
                            // Publish an exception in the exception log to report the error
                            if (ExceptionLog.Enabled)
                            {
                                ExceptionLog.Publish(new Exception("Could not load Inbound Transaction"), ExceptionLevelEnum.Error);
                            }
                        }
                    }

                    return this._transaction;
                }
            }

            private InboundTransactionData _transaction;

            public string SourceDirectory;
            /// <summary>
            /// MinValue means the item is due at once, because PulseRetryQueueThread moves an item
            /// back when its RetryTime is earlier than the current time.
            /// </summary>
            public DateTime RetryTime = DateTime.MinValue;
            public Guid TransactionGUID;
            /// <summary>
            /// Counts only Error results; ProcessQueueObject gives up on the item when this reaches
            /// 4.
            /// </summary>
            public byte RetryCount;

            // Performance counter
            private readonly PerformanceCounterContainer _performanceCountContainer;

            #endregion

            #region Methods

            /// <summary>
            /// Releases without deleting associated temporary file.
            /// </summary>
            public void ReleaseTransactionFromMemory()
            {
                // Disposes the in-memory transaction but leaves its stored files in
                // SourceDirectory, so the Transaction getter can load it again.
                if (this._transaction != null)
                {
                    this._transaction.Dispose();
                    this._transaction = null;
                }
            }

            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Cleans up unmanaged and managed resources.
            /// </summary>
            /// <param name="disposing">
            /// Set to true if the method should cleanup unmanaged as well as managed resources.
            /// Set to false if the method is called by the destructor and thereby should cleanup only unmanaged resources.
            /// Managed resources should not be touched when the garbage collector is running.
            /// </param>
            /// <remarks>Temporary files were not deleted by design</remarks>
            private void Dispose(bool disposing)
            {
                // The disposing flag is not consulted, so the same steps run from Dispose and from
                // the finalizer.
                this.ReleaseTransactionFromMemory();

                this.SourceDirectory = null;

                // While the shutdown flag is set, the counter is left unchanged.
                if (!Common.Configuration.ShutdownFlag)
                {
                    if (this._performanceCountContainer != null)
                    {
                        this._performanceCountContainer.DecrementPerformanceCounter(MailGatewayPerformanceCounterTypeEnum.InboundQueue);
                    }
                }
            }

            #endregion
        }

        #region Constants

        /// <summary>
        /// Relative to Common.Configuration.WorkPath.
        /// </summary>
        private const string PATH_QUEUE_INBOUND = @"Queue\Inbound";
        private const string PATH_ERROR_PATH = @"Queue\Errors\Inbound";

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="InboundQueue"/> class
        /// </summary>
        internal InboundQueue(MailGatewayMailProcessor mailProcessor)
            : base("SMTPInboundQueueThread", false, InboundQueueSettings.DEFAULT_THREAD_PRIORITY, InboundQueueSettings.DEFAULT_THREAD_COUNT)
        {
            // The base starts with the default thread count and priority; InitializeQueue later
            // replaces them with the values loaded below from the configuration file.
            this._mailProcessor = mailProcessor;

            this._performanceMonitor = ObjectContainer.ResolveSingleton<EnterprisePerformanceMonitor>(true);

            // Initialize settings
            this.LoadSettings();

            // Initialize honeypot manager
            this._honeypotManager = this._mailProcessor.HoneypotManager;
            // Takes a reference on the processor's shared honeypot manager; Dispose(bool) gives it
            // back by calling Dispose on the manager.
            this._honeypotManager.AddReference();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Decides what happens to a completed SMTP transaction and returns that result to the
        /// caller. The order matters: the loop check comes first, then honeypot reporting, then
        /// greylisting, and only after those is anything stored.
        /// </summary>
        public TransactionCompleteResultEnum OnTransactionComplete(InboundTransactionData transaction)
        {
            // It is important that we handle all mails, no matter whether they
            // will be delivered or not, because subsequent SenderIP-lookups
            // must be able to give a result for all mails, also for the ones
            // that we denied due to GuardAgainstDictionaryAttacks or GreylistedClient.
            if (IsMailLoop(transaction))
            {
                // LogType: MessageEnqueued
                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(MailGatewayActivityTypeEnum.MessageEnqueued, ActivityStatusEnum.Failure, "Mail failed to be enqueued due to mail loop; ClientIP=" + transaction.ClientIPEndPoint.ToString() + ":" + transaction.ClientIPEndPoint.ToString());
                }
                // A null mail also ends here, because IsMailLoop returns true for it.
                return TransactionCompleteResultEnum.Error;
            }

            MailGatewayReportEmailData reportData = transaction.ReportEmailData;

            // Report if not a validation email and not a GuardAgainst_X email
            if ((reportData.ReportState & ExtendedSMTPFilteringStateEnum.IsInbound) == ExtendedSMTPFilteringStateEnum.IsInbound &&
               (reportData.ReportState & ExtendedSMTPFilteringStateEnum.IsValidationProcess) != ExtendedSMTPFilteringStateEnum.IsValidationProcess)
            {
                this._honeypotManager.ReportEmail(reportData);
            }

            // If guard-against-X then report as bounce
            if ((reportData.ReportState & ExtendedSMTPFilteringStateEnum.IsGuardAgainstDictionaryAttacksBounce) == ExtendedSMTPFilteringStateEnum.IsGuardAgainstDictionaryAttacksBounce)
            {
                // A mail that also passed the inbound check above is reported a second time here.
                this._honeypotManager.ReportEmail(reportData);
            }

            // If sender should be greylisted
            if ((reportData.ReportState & ExtendedSMTPFilteringStateEnum.ShouldBeGreylisted) == ExtendedSMTPFilteringStateEnum.ShouldBeGreylisted)
            {
                // Greylisted mails may already have been reported, but they are never stored or
                // enqueued.
                return TransactionCompleteResultEnum.Greylist;
            }

            // Guard against dictionary attacks
            if (reportData.GuardAgainstDictionaryAttacksOriginalRecipientAddressesCount != 0)
            {
                // Send NDR unless from <>
                OutboundQueue.SendNonDeliveryEmail(transaction.Mail, transaction.MailFrom, reportData.GuardAgainstDictionaryAttacksOriginalRecipientAddresses, "Unknown recipients", false);

                // Add caught mail to the inbound queue, otherwise process
                if (transaction.Recipients.Count == 0)
                {
                    // Every recipient was rejected: the NDR has been sent and nothing is queued,
                    // yet the result is Ok.
                    return TransactionCompleteResultEnum.Ok;
                }
                else
                {
                    // The recipients that remain are stored and queued for delivery.
                    return this.OnTransactionCompleteForceDelivery(transaction);
                }
            }
            else
            {
                // If there are actually any caught recipients, then force their delivery to the local server
                if (transaction.Recipients.Count != 0)
                {
                    return this.OnTransactionCompleteForceDelivery(transaction);
                }
                else
                {
                    // With no dictionary-attack recipients and no recipients left there is nothing
                    // to deliver, and the result is Error.
                    return TransactionCompleteResultEnum.Error;
                }
            }
        }

        /// <summary>
        /// Stores the transaction in QueuePath and queues an item for it. It returns Error only
        /// when storing fails, in which case nothing is queued or dumped.
        /// </summary>
        internal TransactionCompleteResultEnum OnTransactionCompleteForceDelivery(InboundTransactionData transaction)
        {
            if (TransactionDataProvider.StoreInboundTransactionData(transaction, this._settings.QueuePath))
            {
                // Dump mails?
                if (this._settings.DumpDir != null)
                {
                    // The dump copy gets a fresh random GUID as its name, unrelated to the
                    // transaction GUID, and the result of the save is not checked.
                    FileHelper.FileSave(Path.Combine(this._settings.DumpDir, Guid.NewGuid().ToString("N") + ".eml"), transaction.Mail, false);
                }

                InboundQueueItem inboundQueueItem = new InboundQueueItem(this._settings.QueuePath, transaction, this._performanceMonitor.PerformanceCounters);
                // Remember the TransactionID because the
                // transaction may be released from memory
                long transactionID = transaction.InboundTransactionID;

                // Uses the count before this item is added. For example, with a threshold of 35
                // and 36 waiting items, the new item keeps only its GUID and reloads later from
                // QueuePath.
                if (Count > this._settings.QueueBacklogThreshold)
                {
                    inboundQueueItem.ReleaseTransactionFromMemory();
                }

                // Enqueue is inherited and not overridden here, so the item goes straight to the
                // processing queue rather than to the retry queue.
                Enqueue(inboundQueueItem);

                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(MailGatewayActivityTypeEnum.MessageEnqueued, ActivityStatusEnum.Success, "Mail enqueued for processing ; ClientIP=" + transaction.ClientIPEndPoint.ToString() + " ; TransactionID=" + transactionID.ToString(CultureInfo.InvariantCulture));
                }

                return TransactionCompleteResultEnum.Ok;
            }
            else
            {
                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(MailGatewayActivityTypeEnum.MessageEnqueued, ActivityStatusEnum.Failure, "Mail failed to be enqueued ; ClientIP=" + transaction.ClientIPEndPoint.ToString());
                }
                return TransactionCompleteResultEnum.Error;
            }
        }

        /// <summary>
        /// Treats a missing mail, or one with more than 100 Received headers, as a loop; 101
        /// headers returns true and 100 returns false.
        /// </summary>
        private static bool IsMailLoop(InboundTransactionData transaction)
        {
            IInboundMail mail = transaction.Mail;
            return mail == null || (mail.AllHeaders.GetMailHeaderTypeCount(MailHeaderTypeEnum.Received) > InboundQueueSettings.MAX_RECEIVED_FROM_HEADER_COUNT);
        }

        #region Implementation of IConfigurable

        private void LoadSettings()
        {
            // GetSettings builds and loads a new settings object from the configuration file on
            // each call.
            this.LoadSettings(this.GetSettings() as InboundQueueSettings);   
        }

        private void LoadSettings(InboundQueueSettings settings)
        {
            // _settings starts non-null from its field initializer, so the passed settings replace
            // it.
            if (this._settings != null)
            {
                this._settings = settings;
            }
        }

        #endregion

        #region Implementation of QueueProcessor

        /// <summary>
        /// Removes the pending retry pulse before the worker threads stop, so the timer does not
        /// schedule another pass; the field is passed by ref to RemoveTaskItem.
        /// </summary>
        public override void StopQueue()
        {
            if (this._pulseRetryTaskItem != null)
            {
                if (TaskTimer.Current != null)
                {
                    TaskTimer.Current.RemoveTaskItem(ref this._pulseRetryTaskItem, true);
                }
            }

            base.StopQueue();
        }

        /// <summary>
        /// Rebuilds the queue from disk under SyncObject. It stops the threads, prepares the
        /// directories, applies the thread settings, migrates legacy files and reloads stored
        /// items, then starts the threads and the retry pulse. A repeated call starts again with
        /// empty queues.
        /// </summary>
        public override void InitializeQueue()
        {
            bool relocated;

            lock (this.SyncObject)
            {
                // Terminate all threads
                base.StopQueue();

                // Ensure that the required directories exist
                DirectoryHelper.DirectoryEnsureExists(this._settings.QueuePath);
                
                // Only a defaulted error directory is created here; a configured ErrorPath is used
                // as given.
                if (this._settings.ErrorPath == null)
                {
                    this._settings.ErrorPath = Path.Combine(Common.Configuration.WorkPath, InboundQueue.PATH_ERROR_PATH);
                    DirectoryHelper.DirectoryEnsureExists(this._settings.ErrorPath);
                }

                if (this._settings.DumpDir != null)
                {
                    DirectoryHelper.DirectoryEnsureExists(this._settings.DumpDir);
                }

                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Informative, "Initializing Inbound Queue :: " + this._settings.ThreadCount + " threads running");
                }

                // Apply settings
                this.ThreadCount = this._settings.ThreadCount;
                // Thread values, whether loaded at construction or set through SetSettings, reach
                // the base class only at this point.
                this.ThreadPriority = this._settings.ThreadPriority;

                // Ensure that we start with an empty enqueued list
                this._enqueued.Clear();
                // Both queues are cleared before the directory scans, so a repeated initialisation
                // does not queue the same items twice.
                this._retryQueue.Clear();

                // Load any items from the source directory
                DirectoryInfo queueDirectoryInfo = new DirectoryInfo(this._settings.QueuePath);

                // Each legacy .wrk file is loaded with the legacy reader and stored again through
                // StoreInboundTransactionData. Any exception while loading is swallowed and counts
                // as a failed relocation.
                foreach (FileInfo fileInfo in queueDirectoryInfo.GetFiles("*.wrk"))
                {
                    Guid guid = TransactionDataProvider.Legacy_GetTransactionGuidFromStorageFileName(fileInfo.Name);

                    InboundTransactionData transaction = null;

                    try
                    {
                        transaction = TransactionDataProvider.Legacy_LoadInboundTransactionData(guid, this._settings.QueuePath);
                    }
                    catch
                    {
                    }

                    // True only when a transaction was loaded and could be stored again.
                    relocated = (transaction != null) && TransactionDataProvider.StoreInboundTransactionData(transaction, this._settings.QueuePath);

                    if (transaction != null)
                    {
                        // The loaded copy is disposed at once and is not queued from this loop.
                        transaction.Dispose();
                        transaction = null;
                    }

                    // On a failed migration, the .wrk file and any legacy message file are moved
                    // to ErrorPath, so the next start does not meet them again.
                    if (!relocated)
                    {
                        string message = "Could not process inbound enqueued mail : " + fileInfo.Name;
                        if (ActivityLog.Enabled)
                        {
                            ActivityLog.LogActivityEvent(MailGatewayActivityTypeEnum.MessageDequeued, ActivityStatusEnum.Failure, message);
                        }

                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(new Exception(message), ExceptionLevelEnum.Error);
                        }

                        FileHelper.FileMove(fileInfo.FullName, Path.Combine(this._settings.ErrorPath, fileInfo.Name));
                        // We don't check for success because the transaction data may be empty the file not exist

                        FileInfo messageFileInfo = new FileInfo(TransactionDataProvider.Legacy_CreateTransactionStoragePath(this._settings.QueuePath, guid));
                        if (messageFileInfo.Exists)
                        {
                            FileHelper.FileMove(messageFileInfo.FullName, Path.Combine(this._settings.ErrorPath, messageFileInfo.Name));
                            // We don't check for success because the mail file may not exist and move wouldnt be successful
                        }
                    }
                    else
                    {
                        // Delete the potential inbound mail file but keep the QUI file
                        TransactionDataProvider.Legacy_DeleteTransaction(guid, this._settings.QueuePath);
                    }
                }

                // Load any remaining .qui files which are transactions which weren't loaded because their .wrk have been deleted
                DirectoryInfo quiDirectoryInfo = new DirectoryInfo(this._settings.QueuePath);
                foreach (FileInfo fileInfo in quiDirectoryInfo.GetFiles("*.qui"))
                {
                    Guid guid = TransactionDataProvider.GetTransactionGuidFromStorageFileName(fileInfo.Name, ".qui");
                    // Each stored .qui file becomes an item by GUID without being loaded. The
                    // overridden EnqueueWithoutPulse puts these items into the retry queue with
                    // RetryTime MinValue, so they reach the workers at the first pulse, about
                    // RetryInterval + 5 seconds after start.
                    base.EnqueueWithoutPulse(new InboundQueueItem(this._settings.QueuePath, guid, this._performanceMonitor.PerformanceCounters));
                }

                // And start itself
                base.InitializeQueue();

                // Start pulsing of the retry queue
                this._pulseRetryTaskItem = new TaskItem(DateTime.UtcNow.AddSeconds(this._settings.RetryInterval + 5), this.PulseRetryQueueThread);
                // The first pulse runs RetryInterval + 5 seconds from now; each pulse then
                // schedules the next one itself.
                TaskTimer.Current.AddTaskItem(this._pulseRetryTaskItem);
            }
        }

        /// <summary>
        /// Worker-thread handler for one item. Success deletes the stored data and disposes the
        /// item. Retry updates the stored data and parks the item until result.RetryTime. Any other
        /// result counts an error and requeues the item, or gives up on the fourth error.
        /// </summary>
        protected override void ProcessQueueObject(ref InboundQueueItem item)
        {
            InboundTransactionData transaction = null;

            try
            {
                // May load from disk; it is null when the stored transaction cannot be read, and
                // that case is handled as an Error result.
                transaction = item.Transaction;
                MailProcessorResult result;
                if (transaction != null)
                {
                    try
                    {
                        result = this._mailProcessor.ProcessMail(transaction, this._settings.CatchAllResendToOriginalSender);
                    }
                    catch (Exception exception)
                    {
                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(exception);
                        }

                        // An exception from the processor becomes an Error result, so the item
                        // still goes through the error counting below.
                        result = new MailProcessorResult(MailProcessorResult.ResultTypeEnum.Error);
                    }
                }
                else
                {
                    result = new MailProcessorResult(MailProcessorResult.ResultTypeEnum.Error);
                }

                switch (result.Result)
                {
                    case MailProcessorResult.ResultTypeEnum.Success:
                        if (ActivityLog.Enabled)
                        {
                            ActivityLog.LogActivityEvent(MailGatewayActivityTypeEnum.MessageDequeued, ActivityStatusEnum.Success, "Mail dequeued from inbound queue ; ClientIP=" + transaction.ClientIPEndPoint.ToString() + " ; TransactionID=" + transaction.InboundTransactionID.ToString(CultureInfo.InvariantCulture));
                        }

                        // The stored data is deleted first; disposing the item then releases the
                        // transaction and decrements the counter.
                        TransactionDataProvider.DeleteInboundTransactionData(transaction, item.SourceDirectory);

                        item.Dispose();
                        break;
                    case MailProcessorResult.ResultTypeEnum.Retry:
                        // A Retry result leaves RetryCount unchanged, so only Error results count
                        // toward giving up.
                        TransactionDataProvider.UpdateInboundTransactionData(transaction, item.SourceDirectory);

                        item.RetryTime = result.RetryTime;

                        // The override releases the transaction and adds the item to the retry
                        // queue, and a pulse returns it once RetryTime has passed.
                        this.EnqueueWithoutPulse(item);
                        break;
                    default:
                        // Pre-increment: errors 1 to 3 requeue the item, and the fourth gives up.
                        // For example, RetryCount 3 becomes 4 and the data is moved to ErrorPath.
                        bool cannotProcessMail = (++item.RetryCount == 4);
                        if (cannotProcessMail)
                        {
                            // Logging happens only when the move succeeds, but the item is
                            // disposed either way.
                            if (TransactionDataProvider.MoveInboundTransactionData(transaction, this._settings.QueuePath, this._settings.ErrorPath))
                            {
                                if (ActivityLog.Enabled || ExceptionLog.Enabled)
                                {
                                    // transaction is null when loading failed, which is why the
                                    // message has an UNKNOWN variant.
                                    string message = transaction != null ? "Could not process inbound enqueued mail ; ClientIP=" + transaction.ClientIPEndPoint.ToString() + " ; TransactionID=" + transaction.InboundTransactionID.ToString(CultureInfo.InvariantCulture) + " ; saved as \"" + this._settings.ErrorPath + "\" with ID \"" + transaction.TransactionGUID.ToString() + "\"" : "Could not process inbound enqueued mail ; ClientIP=<UNKNOWN> ; TransactionID=<UNKNOWN> ; saved as \"" + this._settings.ErrorPath + "\" with ID \"UNKNOWN TRANSACTION GUID\"";
                                    if (ActivityLog.Enabled)
                                    {
                                        ActivityLog.LogActivityEvent(MailGatewayActivityTypeEnum.MessageDequeued, ActivityStatusEnum.Failure, message);
                                    }
                                    if (ExceptionLog.Enabled)
                                    {
                                        ExceptionLog.Publish(new Exception(message), ExceptionLevelEnum.Error);
                                    }
                                }
                            }

                            // Don't try that mail anymore
                            item.Dispose();
                        }
                        else
                        {
                            // Release item from memory and enqueue again
                            item.ReleaseTransactionFromMemory();
                            // The transaction is released so the waiting item holds only its GUID;
                            // it goes back to the main queue for an immediate retry, not through
                            // the delayed retry queue.
                            this.Enqueue(item);
                        }
                        break;
                }
            }
            catch (Exception exception)
            {
                // An exception from the outcome handling is only logged; the item is then neither
                // requeued nor disposed here.
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception);
                }
            }
            finally
            {
                transaction = null;
            }
        }

        /// <summary>
        /// Timer callback that moves due items from the retry queue into the main queue. It holds
        /// SyncObject for the whole pass, keeps items that are not yet due in their original order,
        /// and wakes waiting worker threads when the main queue has items. It reschedules itself
        /// unless the thread was aborted or shutdown is flagged.
        /// </summary>
        private void PulseRetryQueueThread()
        {
            bool restartTimer = true;

            try
            {
                Monitor.Enter(this.SyncObject);

                // The count is read once, and the held lock keeps EnqueueWithoutPulse from adding
                // items during the loop.
                int retryQueueCount = this._retryQueue.Count;
                if (retryQueueCount != 0)
                {
                    // Store current time to speed up process and removed requirement for any lock-ups
                    DateTime currentTime = DateTime.UtcNow;

                    // Create a holder for the messages to be kept for later processing
                    Queue<InboundQueueItem> retryQueueTemp = new Queue<InboundQueueItem>(retryQueueCount);

                    // Loop all messages
                    for (int i = 0; i != retryQueueCount; i++)
                    {
                        InboundQueueItem item = this._retryQueue.Dequeue();
                        // Null entries are dropped from the retry queue.
                        if (item != null)
                        {
                            // The comparison is strict, so an item whose RetryTime equals
                            // currentTime waits for the next pulse; MinValue items are always due.
                            if (item.RetryTime < currentTime)
                            {
                                base.Enqueue(item);
                            }
                            else
                            {
                                retryQueueTemp.Enqueue(item);
                            }
                        }
                    }

                    // Items that are not yet due replace the old queue in the order they were
                    // dequeued.
                    this._retryQueue = retryQueueTemp;

                    if (this._enqueued.Count != 0)
                    {
                        Monitor.PulseAll(this.SyncObject);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // An aborted thread skips rescheduling, which ends the chain of pulses.
                restartTimer = false;
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(new Exception("INBOUND_PULSEQUEUETHREAD EXCEPTION", exception), ExceptionLevelEnum.Error);
                }
            }
            finally
            {
                // In case of termination not restart
                if ((restartTimer) && (!Common.Configuration.ShutdownFlag) && (TaskTimer.Current != null))
                {
                    // A new TaskItem is stored on each pass, so StopQueue always removes the
                    // current one.
                    this._pulseRetryTaskItem = new TaskItem(DateTime.UtcNow.AddSeconds(this._settings.RetryInterval + 5), this.PulseRetryQueueThread);
                    TaskTimer.Current.AddTaskItem(this._pulseRetryTaskItem);
                }

                // Exit runs in finally after rescheduling and pairs with the Enter at the start of
                // the try block.
                Monitor.Exit(this.SyncObject);
            }
        }

        /// <summary>
        /// Overridden so that items go to the retry queue, after dropping their loaded transaction,
        /// instead of to the main queue; null items are ignored. Such items reach the workers only
        /// through PulseRetryQueueThread.
        /// </summary>
        public override void EnqueueWithoutPulse(InboundQueueItem item)
        {
            if (item != null)
            {
                item.ReleaseTransactionFromMemory();
                lock (this.SyncObject)
                {
                    this._retryQueue.Enqueue(item);
                }
            }
        }

        #endregion

        #region Implementation of IPluginConfigurable

        /// <summary>
        /// Returns a new settings object read from the configuration file on each call.
        /// </summary>
        public ISettings GetSettings()
        {
            InboundQueueSettings settings = new InboundQueueSettings();

            settings.LoadConfigurationSection();

            return settings;
        }

        public void SetSettings(ISettings settings)
        {

            // Null and other settings types are ignored. The settings are saved to the file first
            // and then used in memory; the thread values take effect at the next InitializeQueue.
            if (settings != null && settings is InboundQueueSettings)
            {
                (settings as InboundQueueSettings).SaveConfigurationSection();
                this.LoadSettings(settings as InboundQueueSettings);
            }
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Only an explicit disposal releases the honeypot manager, which balances the AddReference
        /// in the constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unregister from HoneypotManager
                if (this._honeypotManager != null)
                {
                    this._honeypotManager.Dispose();
                    this._honeypotManager = null;
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #endregion

        #region Properties & fields

        /// <summary>
        /// The currently scheduled retry pulse; it is replaced on each reschedule and removed in
        /// StopQueue.
        /// </summary>
        private TaskItem _pulseRetryTaskItem;

        // Performance counter
        private readonly EnterprisePerformanceMonitor _performanceMonitor;

        // Settings
        private InboundQueueSettings _settings = new InboundQueueSettings();

        private MailGatewayHoneypotManager _honeypotManager;

        private readonly MailGatewayMailProcessor _mailProcessor;

        // Retry queue
        private Queue<InboundQueueItem> _retryQueue = new Queue<InboundQueueItem>();

        #endregion
    }
}
