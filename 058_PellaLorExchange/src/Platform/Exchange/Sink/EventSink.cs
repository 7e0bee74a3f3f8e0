/*
 * Runs as an Exchange store synchronous event sink, hosted as a COM+ component, that passes each
 * newly delivered mail item to a remote filtering engine over IPC. OnSyncSave receives every save
 * event and picks primary processing for the begin phase of a new delivered item or failover
 * processing for its committed phase. Both paths read the item's ADO fields, skip toolbar command
 * mails and mails stamped with the matching UPID header, and decide whether the sender is
 * external. Primary processing asks the engine to filter the mail and applies the returned verdict
 * to the record, while failover only hands the item to the engine. The two phases share state
 * through the event's Data value: CancelProcessing writes a marker there and
 * ShouldCancelProcessing checks it. The static _uniqueProcessingID cache is shared by the engine
 * check and the header check.
 */
using System;
using System.Collections.Generic;
using ADODB;
using CDO;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Common.Reflection;
using PellaLor.Enterprise.Platform.IIS.SMTP;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC.Client;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;
using System.Runtime.InteropServices;
using System.EnterpriseServices;
using PellaLor.Common.Platform.IPC.Client;


namespace PellaLor.Exchange.Platform.Exchange.Sink
{
    /// <summary>
    /// Just-in-time activation together with AutoComplete on the event methods deactivates the
    /// object after each call, so no instance state survives between events; everything this class
    /// keeps is static.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("PellaLor.SinkProcessor")]
    [Guid("2461203B-1851-41F2-AAD3-333C3578E8D7")]
    [Transaction(TransactionOption.Disabled)]
    [JustInTimeActivation(true)]
    [EventTrackingEnabled(true)]
    public sealed class EventSink : ServicedComponent, IExStoreSyncEvents
    {
        /// <summary>
        /// Cached processing ID obtained from the remote engine and compared with the UPID header
        /// on incoming mail. Null means not yet known: it is refetched lazily, and OnSyncSave
        /// resets it to null whenever the engine is found not running.
        /// </summary>
        private static string _uniqueProcessingID;
        /// <summary>
        /// Read once from configuration when the type initialises; gates most activity and
        /// exception logging in this class, so changing the setting takes effect only when the
        /// process restarts.
        /// </summary>
        static readonly internal bool LoggingEnabled = ExchangeConfiguration.EventSinkLogEnabled;
        /// <summary>
        /// Enables the fallback in IsRemoteEngineRunning that treats a successful fetch of the
        /// processing ID as proof that the engine is up.
        /// </summary>
        private static readonly bool UseExtendedEngineRunningCheck = ExchangeConfiguration.EventSinkServiceRunningCheck;

        /// <summary>
        /// Marker written to the event info's Data by CancelProcessing; an event whose Data already
        /// equals it is skipped by OnSyncSave.
        /// </summary>
        private static readonly int CancelProcessingValue = ExchangeConfiguration.EventSinkCancelProcessingValue;

        /// <summary>
        /// Resolves engine state in up to two steps. It returns true at once if the state
        /// verificator says so; otherwise, only when the extended check is enabled and
        /// configuration reports the service running, it asks the engine for the processing ID. A
        /// fetched ID counts as running, and as a side effect the cache used by
        /// HasDoNotFilterEmailHeader is filled.
        /// </summary>
        private static bool IsRemoteEngineRunning
        {
            get
            {
                if (EngineStateVerificator.IsRemoteEngineRunning)
                {
                    return true;
                }

                if (UseExtendedEngineRunningCheck)
                {
                    bool isPellaLorServiceRunning = ExchangeConfiguration.EventSinkServiceRunning;
                    if (isPellaLorServiceRunning)
                    {
                        // The engine is contacted only while the cache is empty. Once an ID is
                        // cached, this branch reports running without any IPC call until
                        // OnSyncSave clears the cache.
                        if (_uniqueProcessingID == null)
                        {
                            try
                            {
                                _uniqueProcessingID = IPCEventSinkClientInteractionAdapter.Current.GetUniqueProcessingID();
                            }
                            catch (Exception)
                            {
                                // Any failure leaves the cache empty, so the property reports not
                                // running and the next access tries the fetch again.
                                _uniqueProcessingID = null;
                            }
                        }

                        return _uniqueProcessingID != null;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Runs once per AppDomain before first use. It registers the sink's bootstrapper through a
        /// Bootstrapper that is disposed straight afterwards, then logs the host process ID when
        /// logging is on.
        /// </summary>
        static EventSink()
        {
            using (Bootstrapper bootstrapper = new Bootstrapper())
            {
                bootstrapper.AddBoostrapper(new EventSinkBootstrapper());
            }

            if (LoggingEnabled)
            {
                ActivityLog.LogActivityEvent(
                    ActivityTypeEnum.Unspecified,
                    ActivityStatusEnum.DebuggingInformation,
                    "EventSink startup :: Process ID " + EnvironmentEx.ProcessID);
            }
        }

        /// <summary>
        /// Entry point for every synchronous save. The order of checks is: cancel marker, empty
        /// URL, engine state, then an exact flag match that selects the phase. Any exception is
        /// caught and logged here rather than passed back to the store.
        /// </summary>
        [MTAThread]
        [AutoComplete(true)]
        public void OnSyncSave(IExStoreEventInfo pEventInfo, string bstrURLItem, int lFlags)
        {
            try
            {
                // This is also true when Data cannot be read, so an event whose info is unusable
                // is skipped rather than processed.
                if (ShouldCancelProcessing(pEventInfo))
                {
                    if (LoggingEnabled)
                    {
                        ActivityLog.LogActivityEvent(
                            ActivityTypeEnum.Unspecified,
                            ActivityStatusEnum.CatchMessageInfo,
                            "OnSyncSave ; Processing cancelled");
                    }
                    return;
                }

                // Without the item URL, neither processing path can address the record, move it or
                // tell the engine which item it is.
                if (string.IsNullOrEmpty(bstrURLItem))
                {
                    if (LoggingEnabled)
                    {
                        ActivityLog.LogActivityEvent(
                            ActivityTypeEnum.Unspecified,
                            ActivityStatusEnum.CatchMessageInfo,
                            "OnSyncSave ; Url empty - processing cancelled");
                    }
                    return;
                }

                // With the extended check this may make an IPC call to fetch the processing ID.
                if (IsRemoteEngineRunning)
                {
                    // Flags are compared for exact equality, so any extra bit sends the event down
                    // neither branch. For example, BEGIN|INITNEW|IS_DELIVERED runs the primary
                    // path and COMMITTED|IS_DELIVERED runs failover, while BEGIN|IS_DELIVERED
                    // without INITNEW leaves the item untouched.
                    EVT_SINK_FLAGS eFlags = (EVT_SINK_FLAGS) lFlags;

                    if (eFlags == (EVT_SINK_FLAGS.EVT_SYNC_BEGIN | EVT_SINK_FLAGS.EVT_INITNEW | EVT_SINK_FLAGS.EVT_IS_DELIVERED))
                    {
                        // work On Primary EventSink Processing
                        PrimaryEventSinkProcessing(pEventInfo, bstrURLItem);
                    }
                    else if (eFlags == (EVT_SINK_FLAGS.EVT_SYNC_COMMITTED | EVT_SINK_FLAGS.EVT_IS_DELIVERED))
                    {
                        // work On Failover EventSink Processing
                        FailoverEventSinkProcessing(pEventInfo, bstrURLItem);
                    }
                }
                else
                {
                    if (LoggingEnabled)
                    {
                        ActivityLog.LogActivityEvent(
                            ActivityTypeEnum.Unspecified,
                            ActivityStatusEnum.CatchMessageInfo,
                            "OnSyncSave ; Remote engine is not running");
                    }
                    // Clearing the cache makes the next engine check fetch a fresh ID, and it
                    // makes HasDoNotFilterEmailHeader refetch before comparing.
                    _uniqueProcessingID = null;
                }
            }
            catch (Exception ex)
            {
                // With logging on, the error goes to both local logs. Without it, the exception is
                // reported to the engine only if the engine answers as running, and any failure
                // while reporting is swallowed.
                if (LoggingEnabled)
                {
                    ActivityLog.LogActivityEvent(
                        ActivityTypeEnum.Unspecified,
                        ActivityStatusEnum.CatchMessageInfo,
                        "OnSyncSave ; Error occurred : " + ex.Message);
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Critical, true);
                }
                else
                {
                    try
                    {
                        // This property can itself make an IPC call; that call sits inside the
                        // empty catch as well.
                        if (IsRemoteEngineRunning)
                        {
                            IPCEventSinkClientInteractionAdapter.Current.LogException(
                                new Exception("OnSyncSave ; Error occurred", ex));
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Handles the begin phase of a new delivered item, while its record can still be changed
        /// before commit. A chain of gates decides whether the mail is a candidate; non-candidates
        /// are stamped and cancelled. Candidates go through two IPC calls:
        /// EventSinkShouldFilterEmail returns an information ID and an optional file path, and
        /// EventSinkFilterEmail returns the verdict that is applied to the record. procLocation
        /// records progress and is reported if an exception occurs.
        /// </summary>
        private static void PrimaryEventSinkProcessing(IExStoreEventInfo pEventInfo, string bstrURLItem)
        {
            ADODB.Record lItemRecord = null;
            ADODB.Fields fields = null;
            ushort procLocation = 0;
            try
            {
                // If pEventInfo is not the dispatch interface, the member access throws and the
                // catch below reports ProcLocation=0.
                lItemRecord = (pEventInfo as IExStoreDispEventInfo).EventRecord as ADODB.Record;
                procLocation = 1;

                if (lItemRecord != null)
                {
                    fields = lItemRecord.Fields;
                    bool isToolbarEmail;

                    // Besides answering, this removes the UPID header from the item and may
                    // contact the engine; an unresponsive engine surfaces here as
                    // PellaLorUnresponsiveException.
                    bool doNotFilterEmail = HasDoNotFilterEmailHeader(fields);
                    
                    bool processMessage;
                    if (doNotFilterEmail)
                    {
                        processMessage = false;
                        isToolbarEmail = false;
                    }
                    else
                    {
                        // Toolbar messages that IsToolbarMessage handles are deleted there, after
                        // a possible move, and are never filtered here.
                        isToolbarEmail = IsToolbarMessage(lItemRecord, fields, bstrURLItem);
                        processMessage = !isToolbarEmail;
                    }

                    procLocation=4;
                    string itemContentClass;
                    if (processMessage)
                    {
                        // Read only for candidates; a null content class leaves processMessage
                        // unchanged, so items without the property are still processed.
                        itemContentClass = ADOHelper.GetString(fields, "DAV:contentclass");
                    }
                    else
                    {
                        itemContentClass = null;
                    }

                    // Only message and delivery-status-notification classes pass. For example,
                    // "urn:content-classes:appointment" turns processMessage to false; surrounding
                    // whitespace is trimmed before the case-insensitive compare.
                    if (itemContentClass != null)
                    {
                        itemContentClass = itemContentClass.Trim();
                        processMessage = itemContentClass.StringCompareIgnoreCase("urn:content-classes:message") ||
                                         itemContentClass.StringCompareIgnoreCase("urn:content-classes:dsn");
                    }

                    procLocation = 5;
                    string senderAddress;
                    if (processMessage)
                    {
                        senderAddress = ADOHelper.GetString(fields,
                                                            ExOleDbMapiPropertyDefinitions.
                                                                PropSenderEmailAddressA);
                    }
                    else
                    {
                        senderAddress = null;
                    }

                    bool isSenderExternal = !ExchangeConfiguration.OnlyScanExternalEmails || 
                                            senderAddress == null ||
                        (senderAddress.IndexOf('@') != -1 || senderAddress=="<>");

                    procLocation = 8;
                    string messageId;
                    if (processMessage)
                    {
                        messageId = ADOHelper.GetString(fields,
                                                        ExOleDbMapiPropertyDefinitions.
                                                            PropInternetMessageIdA);
                    }
                    else
                    {
                        messageId = null;
                    }

                    // Without an Internet message ID the engine cannot correlate the two IPC
                    // calls, so the item is not filtered.
                    if (string.IsNullOrEmpty(messageId))
                    {
                        processMessage = false;
                    }

                    // Non-candidates are stamped and cancelled so the committed phase does nothing
                    // further. Do-not-filter mail gets fixed spam and phishing levels, while
                    // internal mail gets the internal header only when both configuration switches
                    // are on.
                    if (!processMessage || !isSenderExternal)
                    {
                        if (doNotFilterEmail)
                        {
                            // These are the same two values that failover and the AddSCLHeaders
                            // branch write; Update commits them to the item.
                            ADOHelper.SetInt32(fields,
                                               ExOleDbMapiPropertyDefinitions.PropSpamConfidenceLevel,
                                               -1);
                            ADOHelper.SetInt32(fields,
                                               ExOleDbMapiPropertyDefinitions.PropPhishingConfidenceLevel,
                                               1);
                            fields.Update();
                        }
                        else if ((!isSenderExternal) && 
                            ExchangeConfiguration.OnlyScanExternalEmails && 
                            ExchangeConfiguration.AddIsInternalEmailHeader)
                        {
                            //only add header on updatable object
                            ADOHelper.SetHeadersOnADODBRecord(fields,
                                                              new MailHeaderItem("X-PellaLor-InternalEmail",
                                                                                 "True"));
                            ADOHelper.SetBoolean(fields,
                                                 "http://www.pellalor.com/SEM/received/isinternal",
                                                 true);
                            fields.Update();
                        }

                        if (LoggingEnabled)
                        {
                            ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
                                                         ActivityStatusEnum.DebuggingInformation,
                                                         "PrimaryEventSinkProcessing :: E-mail not candidate for processing ; processMessage=" +
                                                         processMessage + " ; isSenderExternal=" +
                                                         isSenderExternal + " ; isToolbarEmail=" +
                                                         isToolbarEmail);
                        }
                        // Values 6 and 7 bracket the cancel, so an error report with 6 points at
                        // the cancel write itself.
                        procLocation = 6;

                        //if row cancelled, the failover event will not execute
                        CancelProcessing(pEventInfo);
                        procLocation = 7;
                        return;
                    }

                    // The engine decides whether to filter. The out ID ties this request to the
                    // later EventSinkFilterEmail call, and a non-null path names where the engine
                    // wants the message saved before filtering.
                    uint eventSinkInformationId;
                    string requestedStoreProtocolFilePath;
                    if (
                        IPCEventSinkClientInteractionAdapter.Current.EventSinkShouldFilterEmail(
                            bstrURLItem,
                            senderAddress,
                            messageId, out eventSinkInformationId,
                            out requestedStoreProtocolFilePath))
                    {
                        if (LoggingEnabled)
                        {
                            ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
                                                         ActivityStatusEnum.DebuggingInformation,
                                                         "PrimaryEventSinkProcessing :: EventSinkShouldFilterEmail successfull");
                        }
                        // A null path needs no save. If the save fails, filtering is abandoned and
                        // the item is not cancelled, so the committed phase will run failover for
                        // it.
                        if (requestedStoreProtocolFilePath == null || ADOHelper.SaveMessage(lItemRecord, requestedStoreProtocolFilePath))
                        {
                            EventSinkSingleFilterResult result;
                            if (
                                IPCEventSinkClientInteractionAdapter.Current.EventSinkFilterEmail(eventSinkInformationId,
                                                                                                  messageId,
                                                                                                  out result))
                            {
                                if (LoggingEnabled)
                                {
                                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
                                                                 ActivityStatusEnum.DebuggingInformation,
                                                                 "PrimaryEventSinkProcessing :: EventSinkFilterEmail successfull");
                                }
                                // A null result applies nothing and does not cancel, which again
                                // leaves the item to the failover path.
                                if (result != null)
                                {
                                    // When delivery is aborted, the item is first moved
                                    // (overwriting) to MailboxRootPath if one is given, then the
                                    // record is deleted.
                                    if (result.AbortDelivery)
                                    {
                                        if (LoggingEnabled)
                                        {
                                            ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
                                                                         ActivityStatusEnum.DebuggingInformation,
                                                                         "PrimaryEventSinkProcessing :: delivery aborded");
                                        }
                                        if (result.MailboxRootPath != null)
                                        {
                                            lItemRecord.MoveRecord(bstrURLItem, result.MailboxRootPath, string.Empty,
                                                                   string.Empty,
                                                                   MoveRecordOptionsEnum.adMoveOverWrite, false);
                                        }
                                        // Values 31 and 32 bracket only the delete. If MoveRecord
                                        // above throws, the report still shows the last value set
                                        // earlier, 8.
                                        procLocation = 31;
                                        lItemRecord.DeleteRecord(null, false);
                                        procLocation = 32;
                                    }
                                    else if (result.Unmodified)
                                    {
                                        if (LoggingEnabled)
                                        {
                                            ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
                                                                         ActivityStatusEnum.
                                                                             DebuggingInformation,
                                                                         "PrimaryEventSinkProcessing :: delivery unmodified");
                                        }
                                    }
                                    else
                                    {
                                        if (LoggingEnabled)
                                        {
                                            ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
                                                                         ActivityStatusEnum.DebuggingInformation,
                                                                         "PrimaryEventSinkProcessing :: delivery modified");
                                        }
                                        // Header edits take precedence over a whole-message
                                        // replacement. A failure while writing the replacement EML
                                        // is swallowed, and the rest of the result is still
                                        // applied.
                                        if (result.HeadersHasBeenModified)
                                        {
                                            ADOHelper.SetHeadersOnADODBRecord(fields,result.ModifiedHeaders);
                                        }
                                        else if (result.Eml != null)
                                        {
                                            try
                                            {
                                                ADOHelper.SaveByteArrayToADODBRecord(lItemRecord, result.Eml);
                                            }
                                            catch
                                            {
                                            }
                                        }

                                        // Properties are written and committed with Update before
                                        // the move, so the moved item carries them. A failed move
                                        // leaves the item where it is and is logged only when
                                        // logging is on.
                                        if (result.MoveMailToPath != null)
                                        {
                                            if (LoggingEnabled)
                                            {
                                                ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
                                                                             ActivityStatusEnum.
                                                                                 DebuggingInformation,
                                                                             "PrimaryEventSinkProcessing :: delivery moved " +
                                                                             result.MoveMailToPath);
                                            }
                                            if (result.AddSCLHeaders)
                                            {
                                                ADOHelper.SetInt32(fields, ExOleDbMapiPropertyDefinitions.PropSpamConfidenceLevel, -1);
                                                ADOHelper.SetInt32(fields, ExOleDbMapiPropertyDefinitions.PropPhishingConfidenceLevel, 1);
                                            }
                                            if (result.JunkEmailMoveStampDefined)
                                            {
                                                // Written only when the result marks the stamp as
                                                // defined; the value comes straight from the
                                                // engine's result.
                                                ADOHelper.SetInt32(fields, "http://schemas.microsoft.com/exchange/junkemailmovestamp", result.JunkEmailMoveStamp);
                                            }
                                            fields.Update();
                                            try
                                            {
                                                lItemRecord.MoveRecord(bstrURLItem, result.MoveMailToPath, string.Empty,
                                                                       string.Empty,
                                                                       MoveRecordOptionsEnum.adMoveOverWrite, false);
                                            }
                                            catch (Exception exception)
                                            {
                                                if (LoggingEnabled)
                                                {
                                                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Debugging, false);
                                                }
                                            }
                                        }
										else
										{
											// With no move, this commits the header or EML changes
											// made above.
											fields.Update();
										}
                                        // Uses the new location when the mail was moved, otherwise
                                        // the original URL, so the engine marks the copy that
                                        // still exists.
                                        if (result.MarkAsRead == TriState.True)
                                        {
                                            if (LoggingEnabled)
                                            {
                                                ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
                                                                             ActivityStatusEnum.
                                                                                 DebuggingInformation,
                                                                             "PrimaryEventSinkProcessing :: mark as read");
                                            }
                                            IPCEventSinkClientInteractionAdapter.Current.EventSinkMarkAsRead(
                                                result.MoveMailToPath ?? bstrURLItem);
                                        }
                                    }
                                    // Every non-null result ends with the item cancelled,
                                    // whichever branch ran, so failover does not process it again.
                                    procLocation = 33;
                                    CancelProcessing(pEventInfo);
                                    procLocation = 34;
                                }
                                else
                                {
                                    if (LoggingEnabled)
                                    {
                                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
                                                                     ActivityStatusEnum.DebuggingInformation,
                                                                     "PrimaryEventSinkProcessing :: no filter result");
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (LoggingEnabled)
                            {
                                ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
                                                             ActivityStatusEnum.DebuggingInformation,
                                                             "PrimaryEventSinkProcessing :: e-mail storage abandoned ; storedEmlFilename=" +
                                                             requestedStoreProtocolFilePath);
                            }
                        }

                    }
                    // Reached after the IPC calls succeed, and also when the engine declined to
                    // filter. The early non-candidate return skips it.
                    ExchangeIPCUnresponsiveExceptionManager.ResetUnresponsiveCount();
                }
                else
                {
                    if (LoggingEnabled)
                    {
                        ActivityLog.LogActivityEvent(
                            ActivityTypeEnum.Unspecified,
                            ActivityStatusEnum.CriticalError,
                            "PrimaryEventSinkProcessing :: Failed to acquire ado record");
                    }
                }
            }
            catch (PellaLorUnresponsiveException)
            {
                // The handler receives a callback that re-reads engine state; this callback may
                // refetch the processing ID.
                ExchangeIPCUnresponsiveExceptionManager.HandleUnresponsiveException(() => IsRemoteEngineRunning);
            }
            catch (Exception ex)
            {
                // The ProcLocation suffix shows how far processing got before the error; for
                // example, 33 means the failure happened in the final cancel.
                string additionalInformation = ex.Message + " ; ProcLocation=" + procLocation;

                // Gated on the activity log's own switch rather than LoggingEnabled, so critical
                // failures can be recorded even when sink logging is off.
                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
                                                 ActivityStatusEnum.CriticalError,
                                                 "PrimaryEventSinkProcessing failed : " + additionalInformation);
                }

                if (LoggingEnabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Debugging, true);
                }
            }
            finally
            {
                // Runs on every exit, including the early return and the exception paths, so the
                // record passed in by the store is always closed here.
                fields = null;
                ADOHelper.CloseRecord(ref lItemRecord, false);
            }
        }

        /// <summary>
        /// Handles the committed phase and runs only when the begin phase did not cancel the item,
        /// for example after an abandoned save or a null filter result. Its rules differ from the
        /// primary path. A null content class is accepted, but a DSN is not. A sender counts as
        /// external only with '@', whatever the configuration says. The engine gets a single
        /// EventSinkProcessEmail call and no verdict is applied here.
        /// </summary>
        private static void FailoverEventSinkProcessing(IExStoreEventInfo pEventInfo, string bstrURLItem)
        {
            ADODB.Record lItemRecord = null;
            ADODB.Fields fields = null;
            ushort procLocation = 0;
            try
            {
                lItemRecord = (pEventInfo as IExStoreDispEventInfo).EventRecord as ADODB.Record;
                procLocation = 1;

                if (lItemRecord != null)
                {
                    fields = lItemRecord.Fields;

                    bool doNotFilterEmail = HasDoNotFilterEmailHeader(fields);

                    bool processMessage;
                    if (!doNotFilterEmail)
                    {
                        procLocation = 2;
                        // Toolbar command mails handled inside IsToolbarMessage are deleted there
                        // and end up cancelled below.
                        bool isToolbarEmail = IsToolbarMessage(lItemRecord, fields, bstrURLItem);
                        processMessage = !isToolbarEmail;

                        procLocation = 4;
                        string itemContentClass;
                        if (processMessage)
                        {
                            itemContentClass = ADOHelper.GetString(fields, "DAV:contentclass");
                        }
                        else
                        {
                            itemContentClass = null;
                        }

                        // Example: "urn:content-classes:dsn" is rejected here, though the primary
                        // path accepts it; a missing content class is accepted.
                        processMessage = processMessage && (itemContentClass == null ||
                                         itemContentClass.StringCompareIgnoreCase(
                                             "urn:content-classes:message"));

                        procLocation = 5;
                        string senderAddress;
                        if (processMessage)
                        {
                            senderAddress = ADOHelper.GetString(fields,
                                                                ExOleDbMapiPropertyDefinitions.
                                                                    PropSenderEmailAddressA);
                        }
                        else
                        {
                            senderAddress = null;
                        }

                        // Null, "<>" and any address without '@' count as internal here, and
                        // OnlyScanExternalEmails is not consulted. So mail from such senders is
                        // never handed to the engine by this path.
                        bool isSenderExternal = senderAddress != null && (senderAddress.IndexOf('@') != -1);

                        procLocation = 8;
                        // Read even when processMessage is false, so a missing ID cancels the item
                        // before any stamping.
                        string messageId = ADOHelper.GetString(fields,
                                                               ExOleDbMapiPropertyDefinitions.PropInternetMessageIdA);

                        if (string.IsNullOrEmpty(messageId))
                        {
                            procLocation = 12;
                            CancelProcessing(pEventInfo);
                            procLocation = 13;
                            return;
                        }

                        // Non-candidates get the internal header only under the same two switches
                        // as the primary path, and are then cancelled.
                        if (!processMessage || !isSenderExternal)
                        {
                            if ((!isSenderExternal) && 
                                ExchangeConfiguration.OnlyScanExternalEmails && 
                                ExchangeConfiguration.AddIsInternalEmailHeader)
                            {
                                //only add header on updatable object
                                ADOHelper.SetHeadersOnADODBRecord(fields,
                                                                  new MailHeaderItem("X-PellaLor-InternalEmail",
                                                                                     "True"));
                                ADOHelper.SetBoolean(fields,
                                                     "http://www.pellalor.com/SEM/received/isinternal",
                                                     true);
                                fields.Update();
                            }

                            procLocation = 6;

                            CancelProcessing(pEventInfo);
                            procLocation = 7;
                            return;
                        }
                        // Only the URL and message ID are passed; whatever the engine does with
                        // the item happens outside this method.
                        IPCEventSinkClientInteractionAdapter.Current.EventSinkProcessEmail(
                            bstrURLItem,
                            messageId);

                        ExchangeIPCUnresponsiveExceptionManager.ResetUnresponsiveCount();
                    }
                    else
                    {
                        // Mail carrying the matching UPID header skips the engine and receives the
                        // same fixed spam and phishing levels as the primary path.
                        ADOHelper.SetInt32(fields,
                                           ExOleDbMapiPropertyDefinitions.PropSpamConfidenceLevel,
                                           -1);
                        ADOHelper.SetInt32(fields,
                                           ExOleDbMapiPropertyDefinitions.PropPhishingConfidenceLevel,
                                           1);
                        fields.Update();

                        procLocation = 8;
                        CancelProcessing(pEventInfo);
                        procLocation = 9;
                    }
                }
            }
            catch (PellaLorUnresponsiveException)
            {
                ExchangeIPCUnresponsiveExceptionManager.HandleUnresponsiveException(() => IsRemoteEngineRunning);
            }
            catch (Exception ex)
            {
                // The "SyncSave::2::" prefix distinguishes failover errors from primary ones in
                // the activity log.
                string additionalInformation = "SyncSave::2::" + ex.Message + "::ProcLocation=" + procLocation;

                if (ActivityLog.Enabled)
                {
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified,
                                                 ActivityStatusEnum.CriticalError,
                                                 "FailoverEventSinkProcessing failed : " + additionalInformation);
                }

                if (LoggingEnabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Debugging, true);
                }
            }
            finally
            {
                // Failover always ends with the cancel marker, even after an exception or when an
                // early return already set it; CancelProcessing swallows its own errors.
                CancelProcessing(pEventInfo);
                fields = null;
                ADOHelper.CloseRecord(ref lItemRecord, false);
            }
        }

        /// <summary>
        /// Delete events get no processing; the method only releases the runtime wrapper around the
        /// event info. Clearing the parameter affects only the local copy.
        /// </summary>
        [MTAThread]
        [AutoComplete(true)]
        public void OnSyncDelete(IExStoreEventInfo pEventInfo, string bstrURLItem, int lFlags)
        {
            if (pEventInfo != null)
            {
                Marshal.ReleaseComObject(pEventInfo);
                pEventInfo = null;
            }
        }

        /// <summary>
        /// Answers true regardless of instance state; this class keeps no per-instance data.
        /// </summary>
        protected internal bool CanBePooled()
        {
            return true;
        }

        // Returns a value indicating if the 'X-PellaLor-UPID' was
        // found with the correct value on the email message
        // When true then the email message is not to be filtered and 'X-PellaLor-UPID' was removed
        private static bool HasDoNotFilterEmailHeader(ADODB.Fields fields)
        {
            // When no ID is cached and it cannot be fetched, the mail is treated as lacking the
            // header, and any header it carries is left in place.
            if (_uniqueProcessingID == null && !UpdateUniqueProcessingID())
            {
                return false;
            }

            string foundUniqueProcessingID = ADOHelper.GetString(fields,
                                                                 "urn:schemas:mailheader:X-PellaLor-UPID");

            // A non-empty header is deleted and committed whatever its value, so the marker never
            // survives past this check.
            if (!string.IsNullOrEmpty(foundUniqueProcessingID))
            {
                fields.Delete("urn:schemas:mailheader:X-PellaLor-UPID");
                fields.Update();

                // On a mismatch the ID is fetched once more and compared again. For example, with
                // A cached, a header of B matches if the engine now returns B.
                if (foundUniqueProcessingID == _uniqueProcessingID)
                {
                    return true;
                }
                else if (!UpdateUniqueProcessingID())
                {
                    return false;
                }
                return foundUniqueProcessingID == _uniqueProcessingID;
            }
            return false;
        }

        // Returns a value indicating if the value to match against the
        // 'X-PellaLor-UPID' header was retrieved
        private static bool UpdateUniqueProcessingID()
        {
            // A successful call caches whatever the engine returns, null included. A null ID never
            // equals a non-empty header, so the comparison then fails.
            try
            {
                _uniqueProcessingID = IPCEventSinkClientInteractionAdapter.Current.GetUniqueProcessingID();
                return true;
            }
            catch (PellaLorUnresponsiveException)
            {
                // An unresponsive remote engine is rethrown so callers reach their
                // PellaLorUnresponsiveException handler. Other failures are logged and reported as
                // false.
                throw;
            }
            catch (Exception ex)
            {
                if (LoggingEnabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Debugging, true);
                }
            }

            return false;
        }

        /// <summary>
        /// True when Data holds the cancel marker. It also returns true when Data cannot be read,
        /// for example when the event info is not the dispatch interface.
        /// </summary>
        private static bool ShouldCancelProcessing(IExStoreEventInfo pEventInfo)
        {
            try
            {
                return (pEventInfo as IExStoreDispEventInfo).Data == CancelProcessingValue;
            }
            catch (Exception ex)
            {
                if (LoggingEnabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Debugging, true);
                }
            }
            return true;
        }

        /// <summary>
        /// Sets the marker that later save events for the same item check in
        /// ShouldCancelProcessing. Failures are ignored, so an item whose marker cannot be written
        /// may still reach failover.
        /// </summary>
        private static void CancelProcessing(IExStoreEventInfo pEventInfo)
        {
            try
            {
                (pEventInfo as IExStoreDispEventInfo).Data = CancelProcessingValue;
            }
            catch
            {
            }
        }

        // Handles toolbar specific emails. Returns a value indicating if the message was a toolbar command that was handled
        private static bool IsToolbarMessage(ADODB.Record lItemRecord, ADODB.Fields fields, string bstrURLItem)
        {
            // The subject test is the cheap first gate; the full mail is loaded only when the
            // subject looks like a toolbar configuration message.
            string subject = ADOHelper.GetString(fields, ExOleDbMapiPropertyDefinitions.PropMapiSubjectW);
            if (subject!=null && (
                UserOutlookToolbarConfigurationMailHandler.IsToolbarConfigurationSubject(subject) ||
                UserOutlookToolbarConfigurationMailHandler.IsToolbarConfigurationSubject_WithAttachment(subject)))
            {
                // The loaded mail object is disposed when this block exits, on every return path.
                using (IMail mail = ADOHelper.LoadMailFromADODBRecord(lItemRecord))
                {
                    // Attachment-style and body-style configuration mails are parsed differently,
                    // and the engine is told which version applies.
                    if (UserOutlookToolbarConfigurationMailHandler.
                            IsToolbarConfigurationMail_WithAttachment(mail))
                    {
                        List<string> toolbarCommandsFilenames;
                        List<ParsedToolbarCommand> parsedToolbarCommands;
                        if (
                            UserOutlookToolbarConfigurationMailHandler.
                                ParseConfigurationMailToolbar_WithAttachment(
                                    mail,
                                    out toolbarCommandsFilenames,
                                    out
                                        parsedToolbarCommands))
                        {
                            // Only commands with direction From are forwarded and removed from the
                            // store. Other toolbar mails, and those that fail to parse, are left in
                            // place and filtered as ordinary mail.
                            if (parsedToolbarCommands[0].Direction == ToolbarCommandDirectionEnum.From)
                            {
                                // Set by the engine; when it is non-null, the item is moved there
                                // before the original record is deleted.
                                string movedFilePath;
                                // With no command files, only the first parsed command goes to the
                                // engine; otherwise all file names and commands are sent together.
                                if (toolbarCommandsFilenames.Count == 0)
                                {
                                    IPCEventSinkClientInteractionAdapter.Current.
                                        EventSinkFilterToolbarConfigurationEmail(bstrURLItem, parsedToolbarCommands[0],
                                                                                 ToolbarSettingsVersionTypeEnum.
                                                                                     AttachmentVersion,
                                                                                 out movedFilePath);

                                    ExchangeIPCUnresponsiveExceptionManager.ResetUnresponsiveCount();
                                }
                                else
                                {
                                    IPCEventSinkClientInteractionAdapter.Current.
                                        EventSinkFilterToolbarConfigurationEmail(bstrURLItem,
                                                                                 toolbarCommandsFilenames,
                                                                                 parsedToolbarCommands,
                                                                                 ToolbarSettingsVersionTypeEnum.
                                                                                     AttachmentVersion,
                                                                                 out movedFilePath);
                                    ExchangeIPCUnresponsiveExceptionManager.ResetUnresponsiveCount();
                                }
                                // The record is moved only when the engine names a destination,
                                // and it is deleted in either case. Returning true tells callers
                                // to skip filtering; they then cancel the item.
                                if (movedFilePath != null)
                                {
                                    lItemRecord.MoveRecord(bstrURLItem, movedFilePath, string.Empty, string.Empty,
                                                           MoveRecordOptionsEnum.adMoveOverWrite, false);
                                }

                                lItemRecord.DeleteRecord(null, false);
                                return true;
                            }
                        }
                    }
                    else
                    {
                        // Mails without a recognised attachment fall back to reading configuration
                        // from the plain-text body.
                        string body = mail.TextBody;
                        if (UserOutlookToolbarConfigurationMailHandler.IsToolbarConfigurationBody(body))
                        {
                            ParsedToolbarCommand toolbarCommand;
                            if (
                                UserOutlookToolbarConfigurationMailHandler.
                                    ParseConfigurationMailToolbar_WithBody(body, out toolbarCommand))
                            {
                                // As with attachments, only commands with direction From are
                                // forwarded, moved and deleted.
                                if (toolbarCommand.Direction == ToolbarCommandDirectionEnum.From)
                                {
                                    string movedFilePath;
                                    IPCEventSinkClientInteractionAdapter.Current.
                                        EventSinkFilterToolbarConfigurationEmail(bstrURLItem, toolbarCommand,
                                                                                 ToolbarSettingsVersionTypeEnum.
                                                                                     BodyVersion,
                                                                                 out movedFilePath);

                                    ExchangeIPCUnresponsiveExceptionManager.ResetUnresponsiveCount();

                                    if (movedFilePath != null)
                                    {
                                        lItemRecord.MoveRecord(bstrURLItem, movedFilePath, string.Empty,
                                                               string.Empty,
                                                               MoveRecordOptionsEnum.adMoveOverWrite, false);
                                    }
                                    lItemRecord.DeleteRecord(null, false);
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            // Reached when the subject does not match, parsing fails, or the command direction is
            // not From; the mail is then filtered as ordinary mail.
            return false;
        }
    }
}
