/*
 * Handles filtering reports for mail by blocking it through the honeypot, logging it as a
 * candidate to report later, or revoking it. The public ReportEmail picks a path from the report's
 * state flags. A timer task runs again and again: each run refreshes known addresses, then drains
 * the due candidates through the same static ReportEmail used for direct honeypot mail. Calls into
 * the data manager take the reader side of the shared SyncObject, except IsEmailAddressDeprecated.
 * Settings are write-only and are read the next time they are used.
 */
namespace PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering
{
    using System;
    using System.Text;

    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Diagnostics;
    using PellaLor.Common.Threading;
    using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data;
    using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
    using PellaLor.Enterprise.Processing;
    using PellaLor.Enterprise.UserDirectory;
    using eExtendedSMTPFilteringReportState = PellaLor.Enterprise.Platform.IIS.SMTP.IPC.ExtendedSMTPFilteringStateEnum;

    /// <summary>
    /// Base class whose subclasses supply UpdateKnownEmailAddresses.
    /// </summary>
    internal abstract class ExtendedSMTPFilteringHoneypotManager<TUserDirectory, TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider> : ReferenceCounter
        where TUserDirectory : IEnterpriseUserDirectory<TUserType>
        where TUserType : IEnterpriseUser
        where TMailDataType : class
        where TEventSinkExtendedSMTPFilteringReportEmailData : class, IEventSinkExtendedSMTPFilteringReportEmailData<TMailDataType>, new()
        where TDataManager : ExtendedSMTPFilteringDataManager<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider>, new()
        where TDataProvider : class, IExtendedSMTPFilteringDataProvider<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData>
    {
        /// <summary>
        /// Spam score cutoff: greylisting mail is kept as a candidate only if its score is strictly
        /// below this value. It is also passed to HoneypotBlockEmail.
        /// </summary>
        private uint _onlyHoneypotEmailsWithScoreBelow = 70;
        /// <summary>
        /// Added to UtcNow to give a candidate's due time; the default of 900 is 15 hours.
        /// </summary>
        private int _reportTimeoutMinutes = 900;
        /// <summary>
        /// Delay before the next monitor run. It is read each time the task is scheduled, so a
        /// change takes effect at the next re-arm.
        /// </summary>
        private int _reportCheckMinutesInterval = 5;
        /// <summary>
        /// Shared lock; every locked section in this class takes only its reader side.
        /// </summary>
        protected IReaderWriterLock SyncObject;
        protected TDataManager _eSMTPServiceDataManager;
        protected EnterpriseMailProcessor<TUserDirectory, TUserType, TMailDataType> _mailProcessor;
        /// <summary>
        /// The scheduled timer entry. StartHoneypotMonitoring creates a new one only when this is
        /// null after stopping.
        /// </summary>
        private TaskItem _honeypotManager_taskItem;

        protected ExtendedSMTPFilteringHoneypotManager(IReaderWriterLock syncObject, TDataManager eSMTPServiceDataManager, EnterpriseMailProcessor<TUserDirectory, TUserType, TMailDataType> mailProcessor)
        {
            SyncObject = syncObject;
            _eSMTPServiceDataManager = eSMTPServiceDataManager;
            _mailProcessor = mailProcessor;
        }

        /// <summary>
        /// Called at the start of each monitor run, before this class takes the reader lock.
        /// </summary>
        public abstract void UpdateKnownEmailAddresses();

        #region settings
        public uint OnlyHoneypotEmailsWithScoreBelow
        {
            set { _onlyHoneypotEmailsWithScoreBelow = value; }
        }


        public int ReportTimeoutMinutes
        {
            set { _reportTimeoutMinutes = value; }
        }


        public int ReportCheckMinutesInterval
        {
            set { _reportCheckMinutesInterval = value; }
        }


        #endregion


        public void ReportEmail(TEventSinkExtendedSMTPFilteringReportEmailData reportEmailData)
        {
            // The combined mask is tested first. A state that has all of its bits is revoked and
            // never reaches the resend test below. A state with neither flag does nothing.
            if ((reportEmailData.ReportState & eExtendedSMTPFilteringReportState.IsTerminate_AND_HoneypotResendRequest) == eExtendedSMTPFilteringReportState.IsTerminate_AND_HoneypotResendRequest)
            {
                HoneypotRevokeEmail(reportEmailData);
                return;
            }

            if ((reportEmailData.ReportState & eExtendedSMTPFilteringReportState.HoneypotResendRequest) == eExtendedSMTPFilteringReportState.HoneypotResendRequest)
            {
                HoneypotEmail(reportEmailData);
                return;
            }
        }


        private void HoneypotEmail(TEventSinkExtendedSMTPFilteringReportEmailData reportEmailData)
        {
            try
            {
                SyncObject.AcquireReaderLock();

                // Reports with no mail data, or with no data manager, are ignored.
                if (_eSMTPServiceDataManager != null && reportEmailData.MailDataLength != 0)
                {
                    int honeypotOriginalRecipientAddressesCount = reportEmailData.HoneypotOriginalRecipientAddressesCount;
                    // Honeypot recipients come first: the mail is sent to blocking at once, with
                    // no candidate logging.
                    if (honeypotOriginalRecipientAddressesCount != 0)
                    {
                        ReportEmail(reportEmailData, _mailProcessor, _onlyHoneypotEmailsWithScoreBelow);
                        return;
                    }

                    int greylistingOriginalRecipientAddressesCount = reportEmailData.GreylistingOriginalRecipientAddressesCount;
                    if (greylistingOriginalRecipientAddressesCount != 0)
                    {                                                
                        uint spamScore;
                        // The mail is logged only if a score was obtained and it is strictly below
                        // the cutoff. With a cutoff of 70, a score of 69 is logged and 70 is not.
                        if (_mailProcessor.HoneypotGetSpamScore(reportEmailData.MailData, out spamScore) && spamScore < _onlyHoneypotEmailsWithScoreBelow)
                        {
                            _eSMTPServiceDataManager.LogHoneypotCandidateEmail(reportEmailData, DateTime.UtcNow.AddMinutes(_reportTimeoutMinutes));            
                        }
                    }
                }
            }
            finally
            {
                SyncObject.ReleaseReaderLock();
            }
        }


        private void HoneypotRevokeEmail(TEventSinkExtendedSMTPFilteringReportEmailData reportEmailData)
        {
            try
            {
                SyncObject.AcquireReaderLock();

                if (_eSMTPServiceDataManager != null)
                {
                    // Revocation is identified by the raw mail bytes.
                    _eSMTPServiceDataManager.RevokeEmail(reportEmailData.MailDataAsBytes);
                }
            }
            finally
            {
                SyncObject.ReleaseReaderLock();
            }
        }


        public void DeprecateUsers(Guid[] uniqueUserIDs)
        {
            try
            {
                SyncObject.AcquireReaderLock();

                if (_eSMTPServiceDataManager != null)
                {
                    _eSMTPServiceDataManager.DeprecateUserEmailAddresses(uniqueUserIDs);
                }
            }
            finally
            {
                SyncObject.ReleaseReaderLock();
            }
        }


        public bool IsEmailAddressDeprecated(string emailAddress)
        {
            // Takes no lock. Returns false when there is no data manager.
            return _eSMTPServiceDataManager != null && _eSMTPServiceDataManager.IsDeprecatedEmailAddress(emailAddress);
        }


        public void StartHoneypotMonitoring()
        {
            // Removes any scheduled entry before deciding whether to create a new one.
            StopHoneypotMonitoring();

            if (_honeypotManager_taskItem == null)
            {
                _honeypotManager_taskItem = new TaskItem(DateTime.UtcNow.AddMinutes(_reportCheckMinutesInterval), HoneypotMonitor_Callback);
                TaskTimer.Current.AddTaskItem(_honeypotManager_taskItem);
            }
        }


        public void StopHoneypotMonitoring()
        {
            // If there is no current TaskTimer, nothing is removed.
            if (_honeypotManager_taskItem != null && TaskTimer.Current != null)
            {
                TaskTimer.Current.RemoveTaskItem(ref _honeypotManager_taskItem, true);
            }
        }


        private void HoneypotMonitor_Callback()
        {
            bool readerLockHeld = false;
            try
            {
                // The run removes its own entry and the finally block schedules a fresh one. The
                // next run therefore starts one interval after this one ends, not at a fixed rate.
                StopHoneypotMonitoring();

                // Runs without the lock. If it throws, the lock was never taken, so the finally
                // block does not release it.
                UpdateKnownEmailAddresses();

                SyncObject.AcquireReaderLock();
                readerLockHeld = true;

                if (_eSMTPServiceDataManager != null)
                {
                    // The cutoff time is captured once. Candidates that become due during the
                    // drain wait for the next run. The loop ends only when GetReportCandidates
                    // returns null.
                    DateTime now = DateTime.UtcNow;
                    while (true)
                    {
                        TEventSinkExtendedSMTPFilteringReportEmailData reportEmailData = _eSMTPServiceDataManager.GetReportCandidates(now);
                        if (reportEmailData == null)
                        {
                            break;
                        }
                        // Due candidates are blocked the same way as direct honeypot mail, with
                        // the current cutoff.
                        ReportEmail(reportEmailData, _mailProcessor, _onlyHoneypotEmailsWithScoreBelow);
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is swallowed so the finally block still reschedules monitoring.
                // The drain for this run stops at the failure.
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exc, ExceptionLevelEnum.Fatal);
                }
            }
            finally
            {
                // The reader lock is released here only if it was taken at the acquire call above.
                StartHoneypotMonitoring();
                if (readerLockHeld)
                {
                    SyncObject.ReleaseReaderLock();
                }
            }
        }


        /// <summary>
        /// Static, so the processor and cutoff are passed in. An activity entry is written only
        /// when HoneypotBlockEmail returns true, and either the mail was reported as spam or there
        /// are suppress-NDR addresses, and logging is enabled, and there is at least one honeypot
        /// recipient.
        /// </summary>
        private static void ReportEmail(TEventSinkExtendedSMTPFilteringReportEmailData reportEmailData, EnterpriseMailProcessor<TUserDirectory, TUserType, TMailDataType> mailProcessor, uint onlyHoneypotEmailsWithScoreBelow)
        {
            bool reportedAsSpam;
            if (mailProcessor.HoneypotBlockEmail(reportEmailData.MailData, onlyHoneypotEmailsWithScoreBelow, out reportedAsSpam))
            {
                if (reportedAsSpam || reportEmailData.SuppressNDREmailAddressesCount != 0)
                {
                    // log this action..
                    if (ActivityLog.Enabled)
                    {
                        // With no honeypot recipients, nothing is logged even when the mail was
                        // blocked.
                        int addrCount = reportEmailData.HoneypotOriginalRecipientAddresses.Count;
                        if (addrCount != 0)
                        {
                            StringBuilder logMessage = new StringBuilder(256);
                            logMessage.Append("Honeypotted message sent to ");

                            // Recipients are joined with " ; ". For addresses a and b reported as
                            // spam, the text is "Honeypotted message sent to a ; b ::
                            // reported=True".
                            for (int addrIndex = 0; addrIndex != addrCount; addrIndex++)
                            {
                                string address = reportEmailData.HoneypotOriginalRecipientAddresses[addrIndex];

                                if (addrIndex != 0)
                                {
                                    logMessage.Append(" ; ");
                                }

                                logMessage.Append(address);
                            }

                            logMessage.Append(" :: reported=");
                            logMessage.Append(reportedAsSpam ? "True" : "False");

                            // Logged as a blocked message with Good status.
                            ActivityLog.LogActivityEvent(ActivityTypeEnum.MessageBlocked, ActivityStatusEnum.Good, logMessage.ToString());
                        }
                    }
                }
            }
        }
    }
}
