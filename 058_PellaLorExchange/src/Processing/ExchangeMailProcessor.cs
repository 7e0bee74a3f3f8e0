using System;
using System.Collections.Generic;
using System.Net;
using PellaLor.Common.Algorithms.GreyListing.Service.Data;
using PellaLor.Common.Core.Mail;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Reflection;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Platform.IIS.SMTP;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
using PellaLor.Enterprise.Policy.Filter.Greylisting.Inbound;
using PellaLor.Enterprise.Processing;
using static PellaLor.Enterprise.Processing.MailProcessorRetryQueue;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Exchange.Net.Mail;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Platform.Exchange.Server.Operations;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB;
using PellaLor.Exchange.Platform.Exchange.Sink;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService;
using PellaLor.Exchange.Processing.Transaction;
using PellaLor.Exchange.UserDirectory;
using PellaLor.Exchange.UserDirectory.ActiveDirectory;

namespace PellaLor.Exchange.Processing
{
    /// <summary>
    /// Supplies the Exchange user directory to the base processor and adds the Exchange-side entry
    /// points that the event sink, mailbox scanning and toolbar code call into.
    /// </summary>
    internal sealed class ExchangeMailProcessor :
                EnterpriseMailProcessor<IExchangeUserDirectory, IExchangeUser, byte[]>
    {
        /// <summary>
        /// Name and value of the header that marks a mail as not to be processed. Both start null
        /// and are filled on the first successful lookup in HasDoNotFilterEmailHeader, then reused
        /// for the life of the processor.
        /// </summary>
        private String _doNotProcessHeaderName;
        private String _doNotProcessHeaderValue;
        /// <summary>
        /// Created on first use through the EventSinkEmlCache property. DisposeExOleDb disposes it
        /// only if it was ever created.
        /// </summary>
        private EventSinkEmlCache _eventSinkEmlCache;
        /// <summary>
        /// Holds the transactions built by the ShouldFilterEmail overloads between the two
        /// event-sink calls. The UInt32 ID it returns is what the FilterEmail overloads use to get
        /// a transaction back and then remove it. Set to null in Dispose.
        /// </summary>
        private ProcessingTransactionManager _transactionManager;
        /// <summary>
        /// Receives mail whose filtering asked for a retry. Every use checks it for null, and
        /// Dispose releases it and sets it to null.
        /// </summary>
        private ExchangeMailProcessorRetryQueue _retryQueue;
        /// <summary>
        /// Invoker for this class's IncrementStatistics override, handed to base.ProcessMail for
        /// event-sink mail. It is looked up by method name and exact parameter types, so renaming
        /// the method or changing its signature breaks the lookup.
        /// </summary>
        private readonly FastInvokeHandler _incrementStatiticsHandler;
        /// <summary>
        /// Invoker for IncrementStatisticsMailboxMail, handed to base.ProcessMail for mail read
        /// from a mailbox: FilterEmail by message URI and RescanEmail.
        /// </summary>
        private readonly FastInvokeHandler _incrementStatisticsMailboxMail;
        /// <summary>
        /// Cache behind the ExchangeUserDirectory property.
        /// </summary>
        private IExchangeUserDirectory _userDirectory;

        /// <summary>
        /// Binds the base processor to the engine's distributed client ID and builds both
        /// statistics invokers from this instance's runtime type. It also gives the transaction
        /// manager the same TransactionObjectPool that the ShouldFilterEmail overloads take pooled
        /// transactions from.
        /// </summary>
        internal ExchangeMailProcessor()
            : base(ExchangeEngine.Current.DistributedClientID)
        {
            _incrementStatiticsHandler = FastInvoke.GetMethodInvoker(GetType(), "IncrementStatistics", new Type[] { typeof(IEnterpriseMailTransaction), typeof(ISolutionUser), typeof(List<IPair<Guid, MailFilterResponseEnum>>), typeof(Guid) });
            _incrementStatisticsMailboxMail = FastInvoke.GetMethodInvoker(GetType(), "IncrementStatisticsMailboxMail", new Type[] { typeof(IEnterpriseMailTransaction), typeof(ISolutionUser), typeof(List<IPair<Guid, MailFilterResponseEnum>>), typeof(Guid) });
            _transactionManager = new ProcessingTransactionManager(TransactionObjectPool);
        }

        private EventSinkEmlCache EventSinkEmlCache
        {
            get
            {
                return _eventSinkEmlCache ?? (_eventSinkEmlCache = new EventSinkEmlCache());
            }
        }

        private IExchangeUserDirectory ExchangeUserDirectory
        {
            get
            {
                // Resolves the provider once and keeps its Current directory, so later changes to
                // the provider's Current are not seen here. The message-URI methods, by contrast,
                // resolve the provider again on every call.
                if (_userDirectory == null)
                {
                    _userDirectory = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(true).Current;
                }
                return _userDirectory;
            }
        }

        /// <summary>
        /// The user directory the enterprise mail processor looks recipients up in: the Exchange directory above.
        /// </summary>
        protected override IExchangeUserDirectory UserDirectory
        {
            get { return this.ExchangeUserDirectory; }
        }

        #region Toolbar commande

        /// <summary>
        /// Unknown means not resolved yet; see ExchangeServerVersion.
        /// </summary>
        private ExchangeServerVersionEnum _exchangeServerVersion = ExchangeServerVersionEnum.Unknown;

        /// <summary>
        /// Tells whether the mail carries the do-not-process header with exactly the expected
        /// value. The header name and value come from EngineStateVerificator on the first call that
        /// gets them. If that lookup fails, the mail counts as not marked and the lookup runs again
        /// on the next call. The value test uses String equality, which is ordinal and
        /// case-sensitive, so a value that differs only in case does not match.
        /// </summary>
        private Boolean HasDoNotFilterEmailHeader(ExchMail mail)
        {
            // Get the header value
            if (String.IsNullOrEmpty(_doNotProcessHeaderName) == true)
            {
                // Try to get the header name and value
                if (EngineStateVerificator.GetUniqueProcessingIDHeaderData(out _doNotProcessHeaderName, out _doNotProcessHeaderValue) == false)
                {
                    return false;
                }
            }

            // Look for the header
            return mail.AllHeaders.FindHeader(_doNotProcessHeaderName, (header) => { return header.Value == _doNotProcessHeaderValue; });
        }

        /// <summary>
        /// Local Exchange server version, read from the ServerDirectory on first use and then
        /// cached; it is used to format mailbox item paths. It falls back to Exchange2003 when
        /// there is no server directory or no local server instance. If the instance itself reports
        /// Unknown, the lookup simply runs again on the next read.
        /// </summary>
        private ExchangeServerVersionEnum ExchangeServerVersion
        {
            get
            {
                if (_exchangeServerVersion == ExchangeServerVersionEnum.Unknown)
                {
                    // The default is set before the lookup, so it stands if any step below finds
                    // nothing.
                    _exchangeServerVersion = ExchangeServerVersionEnum.Exchange2003;
                    ServerDirectory serverDirectory = ObjectContainer.ResolveSingleton<ServerDirectory>(true);
                    if (serverDirectory != null)
                    {
                        ExchangeServerInstance exchangeServerInstance = serverDirectory.LocalExchangeServer;
                        if (exchangeServerInstance != null)
                        {
                            _exchangeServerVersion = exchangeServerInstance.ExchangeVersion;
                        }
                    }
                }
                return _exchangeServerVersion;
            }
        }

        /// <summary>
        /// Builds a one-recipient inbound transaction for the mailbox owner of messageUri and
        /// chooses the eml cache filename for messageID. It returns null and a null filename when
        /// processing is not allowed or when the URI resolves to no user.
        /// </summary>
        private InboundProcessingTransaction ShouldFilterEmail(String messageUri, String senderEmailAddress, String messageID, Boolean toolbarMail, out String storedEmlFilename)
        {
            if (ProcessingAllowed == true)
            {
                IExchangeUserDirectory userDirectory = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(true).Current;
                //  Resolve the user
                IExchangeUser user = userDirectory.GetUserFromAdoMessageUri(messageUri, true);
                if (user != null)
                {
                    // Create the transaction
                    InboundProcessingTransaction transaction = new InboundProcessingTransaction(new Sender(senderEmailAddress), 1, MailDirectionEnum.Inbound);

                    // Add the recipient
                    transaction.AddRecipient(new ProcessingTransactionKnownUser(user, 0));

                    // Create a filename for the emlFile
                    storedEmlFilename = EventSinkEmlCache.GenerateFilename(messageID);

                    // Everything seems to be ok
                    return transaction;
                }
            }

            // Do not filte email
            storedEmlFilename = null;
            return null;
        }

        /// <summary>
        /// First of the two event-sink calls for a mailbox-delivered message: it registers the
        /// transaction and hands out its ID for the later FilterEmail(transactionID, messageID,
        /// ...) call. It returns false with ID 0 when there is nothing to filter or when
        /// registering throws. The exception is logged only if the exception log is enabled.
        /// </summary>
        internal Boolean ShouldFilterEmail(String messageUri, String senderEmailAddress, String messageID, out UInt32 transactionID, out String storedEmlFilename)
        {
            // Should the event be handled
            InboundProcessingTransaction transaction = ShouldFilterEmail(messageUri, senderEmailAddress, messageID, false, out storedEmlFilename);
            if (transaction != null)
            {
                // Add transaction
                try
                {
                    // AddTransaction returns the ID under which the transaction is stored. If it
                    // throws, the catch logs the exception and control falls through to the
                    // no-filter return.
                    transactionID = _transactionManager.AddTransaction(transaction);
                    return true;
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled == true)
                    {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Caught, true);
                    }
                }
            }

            // Do not filter email
            transactionID = 0;
            return false;
        }

        /// <summary>
        /// Blocks the calling thread for 500 milliseconds, then marks the item at fullpath as read
        /// through ExOleDB.
        /// </summary>
        internal void MarkAsRead(String fullpath)
        {
            System.Threading.Thread.Sleep(500);
            ExOleDbInteraction.MarkAsRead(fullpath);
        }

        /// <summary>
        /// Resolves the mailbox owner of messageUri and passes the parsed toolbar command to the
        /// toolbar service plugin's ProcessToolbarCommand method, converting its return value to
        /// Boolean. The plugin method is found by its name string at run time. mailboxRootPath gets
        /// an item path under the user's mailbox with a new eml filename, or null for a public
        /// folder or an unknown user. An unknown user gives false.
        /// </summary>
        internal Boolean ProcessToolbarConfigurationEmail(String messageUri, ParsedToolbarCommand parsedData, ToolbarSettingsVersionTypeEnum settingsVersionUsed, out String mailboxRootPath)
        {
            Boolean result = false;

            IExchangeUserDirectory userDirectory = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(true).Current;
            IExchangeUser user = userDirectory.GetUserFromAdoMessageUri(messageUri, true);

            if (user != null)
            {
                // Process toolbar command
                result = Convert.ToBoolean(((PluginHost)(ExchangeEngine.Current.PluginHost)).PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID, "ProcessToolbarCommand", new Object[] { user, parsedData, settingsVersionUsed }, true));

                if (user.UserType == UserTypeEnum.PublicFolder)
                {
                    mailboxRootPath = null;
                }
                else
                {
                    // Create the-mailbox-process/eml-filename-path
                    mailboxRootPath = ExOleDbPathHelper.FormatItemPath(ExchangeServerVersion, user, ExOleDbPathHelper.CreateEmlFilename());
                }
            }
            else
            {
                mailboxRootPath = null;
            }

            return result;
        }

        /// <summary>
        /// Same flow as the single-command overload, except that the SMTP address list and all
        /// parsed commands go to the plugin's ProcessToolbarCommandExtended method in one call.
        /// </summary>
        internal Boolean ProcessToolbarConfigurationEmail(String messageUri, List<String> smtpAddressList, List<ParsedToolbarCommand> parsedDataList, ToolbarSettingsVersionTypeEnum settingsVersionUsed, out String mailboxRootPath)
        {
            Boolean result = false;

            IExchangeUserDirectory userDirectory = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(true).Current;
            IExchangeUser user = userDirectory.GetUserFromAdoMessageUri(messageUri, true);

            if (user != null)
            {
                // Process toolbar command
                result = Convert.ToBoolean(((PluginHost)(ExchangeEngine.Current.PluginHost)).PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID, "ProcessToolbarCommandExtended", new Object[] { user, smtpAddressList, parsedDataList, settingsVersionUsed }, true));

                if (user.UserType == UserTypeEnum.PublicFolder)
                {
                    mailboxRootPath = null;
                }
                else
                {
                    // Create the-mailbox-process/eml-filename-path
                    mailboxRootPath = ExOleDbPathHelper.FormatItemPath(ExchangeServerVersion, user, ExOleDbPathHelper.CreateEmlFilename());
                }
            }
            else
            {
                mailboxRootPath = null;
            }

            return result;
        }

        #endregion

        #region Handle OnEventSync

        /// <summary>
        /// Second event-sink call for a mailbox-delivered message. It loads the eml cached under
        /// messageID, takes the transaction registered by ShouldFilterEmail, filters the mail for
        /// that transaction's first recipient and turns the outcome into an
        /// EventSinkSingleFilterResult. It returns false with a null result only when the eml
        /// cannot be loaded. It returns false with whatever the result holds so far when the
        /// do-not-process header is present or filtering throws. Otherwise it returns true, even
        /// when processing is not allowed or the transaction is missing; the result then stays
        /// empty.
        /// </summary>
        internal Boolean FilterEmail(UInt32 transactionID, String messageID, out EventSinkSingleFilterResult eventSinkFilterResult)
        {
            // Get the eml from the linked file
            String filename = EventSinkEmlCache.GetFilename(messageID);

            // Check for existing filename
            Byte[] eml;
            // FileLoad runs only for a non-empty filename. If either test fails, control goes to
            // the final return with a null result.
            if (((String.IsNullOrEmpty(filename) == false) && (FileHelper.FileLoad(filename, out eml, true) == true)))
            {
                eventSinkFilterResult = new EventSinkSingleFilterResult();

                ExchMail mail = null;
                RetryQueueItem retryQueueItem = null;
                InboundProcessingTransaction transaction = null;

                try
                {
                    // Filter the email
                    if (ProcessingAllowed == true)
                    {
                        // The as-cast gives null for a missing ID or a non-inbound transaction,
                        // and the mail is then left unfiltered.
                        transaction = _transactionManager.GetTransaction(transactionID, false) as InboundProcessingTransaction;
                        if (transaction != null)
                        {
                            // Only inbound email are supported
                            mail = new ExchMail(eml);
                            
                            // only process emails that does not have the doNotFilterEmail header
                            if (HasDoNotFilterEmailHeader(mail) == true)
                            {
                                // The finally block still disposes the mail and removes the
                                // transaction before this return.
                                return false;
                            }

                            // First set the direction of the email (in/out/internal)
                            mail.MailDirection = transaction.MailDirection;

                            // Add the senders email address
                            if (transaction.Sender.SMTPAddress != null)
                            {
                                // The envelope sender from the transaction is stored at sender
                                // index 0.
                                mail.AddSender(0, transaction.Sender.SMTPAddress);
                            }

                            // Init mail to avoid scanning attachments and html
                            InitializeMail(mail);

                            // Only the first recipient is filtered here. A transaction registered
                            // by the URI-based ShouldFilterEmail holds exactly one.
                            if (transaction.RecipientCount != 0)
                            {
                                ProcessingTransactionKnownUser recipient = transaction.GetRecipient(0);
                                String policyDeliveryOverrideOfMailTo = String.Empty;
                                // No delivery override is used: the override string is empty both
                                // in the sender data and in the mail transaction.
                                MailFilterSenderData inboundFilterSenderData = new MailFilterSenderData(mail.SenderIPAddress, String.Empty, policyDeliveryOverrideOfMailTo);

                                // The using block disposes the mail transaction before the finally
                                // block disposes the mail itself.
                                using (ExchangeMailTransaction exchangeMailTransaction = new ExchangeMailTransaction(mail, false, CreateMailIdentifier(mail), policyDeliveryOverrideOfMailTo, recipient.User.PrimarySMTPAddress,
                                    mail.SenderIPAddress, mail.MailDirection, transactionID, inboundFilterSenderData ))
                                {
                                    // Resolve user
                                    IExchangeUser user = recipient.User;

                                    // Examine email
                                    Boolean abortDelivery, forwardEmail;
                                    // The recipient's settings map is read fresh from the plugin
                                    // host for this call.
                                    FilterEmailInternal(transaction, mail, user, GetMailFilterUserSettingsMap(user), exchangeMailTransaction, retryQueueItem, out abortDelivery, out forwardEmail);
                                    if (abortDelivery == true)
                                    {
                                        eventSinkFilterResult.AbortDelivery = true;
                                    }

                                    // Check if the email have been modified
                                    if (exchangeMailTransaction.Mail.Modified == true)
                                    {
                                        if (exchangeMailTransaction.Mail.HasBodyBeenModified == true)
                                        {
                                            eventSinkFilterResult.Eml = exchangeMailTransaction.Mail.GetMailBytes();
                                        }
                                        else
                                        {
                                            // Add headers that should be added
                                            eventSinkFilterResult.ModifiedHeaders = new PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes.EventSinkFilterResultMailHeaderList(exchangeMailTransaction.Mail.AllHeaders.GetModifiedHeaders());
                                        }
                                    }

                                    // Set moveMailToPath
                                    if (exchangeMailTransaction.MoveMailToPath != null)
                                    {
                                        eventSinkFilterResult.MoveMailToPath = exchangeMailTransaction.MoveMailToPath;
                                        eventSinkFilterResult.AddSCLHeaders = ExchangeConfiguration.AddSCLHeader;
                                        eventSinkFilterResult.JunkEmailMoveStamp = exchangeMailTransaction.JunkEmailMoveStamp;
                                        eventSinkFilterResult.JunkEmailMoveStampDefined = exchangeMailTransaction.JunkEmailMoveStampDefined;
                                        if (exchangeMailTransaction.MarkAsRead != TriState.Undefined)
                                        {
                                            eventSinkFilterResult.MarkAsRead = exchangeMailTransaction.MarkAsRead;
                                        }
                                    }

                                    // A mail that is neither forwarded nor moved is not delivered.
                                    // For example, forwardEmail false with no move path gives
                                    // AbortDelivery true even when FilterEmailInternal reported no
                                    // abort.
                                    if ((forwardEmail == false) && (exchangeMailTransaction.MoveMailToPath == null))
                                    {
                                        eventSinkFilterResult.AbortDelivery = true;
                                    }

                                    // Add mailboxRootPath and eml-file-path if aborted or moved
                                    if (eventSinkFilterResult.AbortDelivery == true)
                                    {
                                        IExchangeUser recipientUser = recipient.User;
                                        if (recipientUser.UserType == UserTypeEnum.PublicFolder)
                                        {
                                            eventSinkFilterResult.MailboxRootPath = null;
                                        }
                                        else
                                        {
                                            eventSinkFilterResult.MailboxRootPath = ExOleDbPathHelper.FormatItemPath(ExchangeServerVersion, recipientUser, ExOleDbPathHelper.CreateEmlFilename());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged when logging is enabled and turn into a false return.
                    // The finally block still runs before the method returns.
                    if (ExceptionLog.Enabled == true)
                    {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Caught);
                    }
                    return false;
                }
                finally
                {
                    // Cleanup runs on every exit from the try, including the early header return,
                    // so a transaction taken from the manager is removed on each of those paths.
                    if (mail != null)
                    {
                        mail.Dispose();
                        mail = null;
                    }

                    if (transaction != null)
                    {
                        _transactionManager.RemoveTransaction(transaction, transactionID);
                        transaction = null;
                    }
                }

                // Check if mail should be queued for retry at a later time
                if (retryQueueItem != null && _retryQueue != null)
                {
                    _retryQueue.Enqueue(retryQueueItem);
                }

                return true;
            }

            // Unable to load eml
            eventSinkFilterResult = null;
            return false;
        }

        /// <summary>Filter the email</summary>
        /// <param name="messageUri">The uri of the message in the mailbox</param>
        /// <param name="messageID">The message ID of the email</param>
        internal Boolean FilterEmail(String messageUri, String messageID)
        {
            // These four resources are created inside the try. The finally block disposes them
            // with the mail first and the mailbox interaction last.
            IExOleDbInteraction mailboxInteraction = null;
            ExchangeMailTransaction exchangeMailTransaction = null;
            ExOleDbMailboxMail exchangeMailboxMail = null;
            ExchMail mail = null;

            // Every path returns false, matching the "do not abort" comments. A Modify result acts
            // by deleting the stored item instead.
            try
            {
                // Filter the email
                if (ProcessingAllowed == true)
                {
                    IExchangeUserDirectory userDirectory = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(true).Current;

                    // Resolve user
                    IExchangeUser user = userDirectory.GetUserFromAdoMessageUri(messageUri, true);
                    if (user != null)
                    {
                        //  Only process active users
                        if ((user.UserState & (UserStateEnum.Manual | UserStateEnum.Default)) != 0)
                        {
                            // Get the related exchange server
                            ServerDirectory serverDirectory = ObjectContainer.ResolveSingleton<ServerDirectory>(true);
                            ExchangeServerInstance server = serverDirectory.GetExchangeServer(user);
                            if (server != null)
                            {
                                // Notice the mail-interaction against the mail-box needs to be disposed even 
                                // if "GetMailboxInteraction(..)" returns null or a non empty object.

                                mailboxInteraction = server.GetMailboxInteraction(user) as IExOleDbInteraction;
                                if (mailboxInteraction != null)
                                {
                                    // SearchForEmails from the configuration is passed through to
                                    // the lookup of the item by URI and message ID.
                                    exchangeMailboxMail = mailboxInteraction.GetMail(messageUri, messageID, ExchangeConfiguration.SearchForEmails);
                                    if (exchangeMailboxMail != null)
                                    {
                                        //  Get full message content as mail.
                                        mail = exchangeMailboxMail.GetMimeContent();

                                        // only process emails that does not have the doNotFilterEmail header
                                        if (HasDoNotFilterEmailHeader(mail) == true)
                                        {
                                            return false;
                                        }

                                        // Init mail
                                        InitializeMail(mail);

                                        // The sender falls back from Sender to From to FromEmail
                                        // and finally to an empty string, so the transaction never
                                        // gets a null sender.
                                        String sender = exchangeMailboxMail.Sender ?? exchangeMailboxMail.From ?? exchangeMailboxMail.FromEmail ?? String.Empty;
                                        mail.AddSender(exchangeMailboxMail.SenderAddresses);
                                        MailFilterSenderData inboundFilterSenderData = new MailFilterSenderData(IPAddress.None, String.Empty, sender);

                                        // IPAddress.None and Int64.MinValue are passed because
                                        // this mail has no connecting IP address and no event-sink
                                        // transaction ID.
                                        exchangeMailTransaction = new ExchangeMailTransaction(exchangeMailboxMail, mail, CreateMailIdentifier(mail), sender, user.PrimarySMTPAddress,
                                                                                IPAddress.None, MailDirectionEnum.Inbound, Int64.MinValue, inboundFilterSenderData);

                                        // Get user settings
                                        MailFilterUserSettingsMap currentUserSettingsMap = GetMailFilterUserSettingsMap(user);

                                        // Process mail
                                        Boolean forwardEmail;
                                        MailFilterResponseEnum filterResult;
                                        PolicyActionApplyActionResult policyActionResult;
                                        // This call uses the null post-processing manager and the
                                        // mailbox statistics invoker, so statistics go straight to
                                        // the base IncrementStatistics.
                                        base.ProcessMail(exchangeMailTransaction, user, currentUserSettingsMap, NullPolicyActionPostProcessingEmailManipulationManager.Instance, _incrementStatisticsMailboxMail, out filterResult, out policyActionResult, out forwardEmail);

                                        // A Modify result deletes the stored item rather than
                                        // rewriting it.
                                        if (policyActionResult.Result == PolicyActionApplyActionResultEnum.Modify)
                                        {
                                            //  Just delete the email
                                            exchangeMailboxMail.Delete();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Discard the exception - delivery is not aborted
            }
            finally
            {
                // Release mail
                if (mail != null)
                {
                    mail.Dispose();
                    mail = null;
                }

                if (exchangeMailTransaction != null)
                {
                    exchangeMailTransaction.Dispose();
                    exchangeMailTransaction = null;
                }

                if (exchangeMailboxMail != null)
                {
                    exchangeMailboxMail.Dispose();
                    exchangeMailboxMail = null;
                }

                if (mailboxInteraction != null)
                {
                    ((IDisposable)mailboxInteraction).Dispose();
                    mailboxInteraction = null;
                }
            }

            // Do not abort deliver
            return false;
        }

        /// <summary>
        /// Filters a mail that lies in a user's mailbox again (the rescan service), as FilterEmail filters a mail the store
        /// hands over: a mail with the do-not-filter header, or while processing is not allowed (no licence), is not
        /// processed (false); a Modify result deletes the stored item.
        /// </summary>
        internal Boolean RescanEmail(IExchangeUser user, IMailboxMail mailboxMail, out MailFilterResponseEnum filterResult, out PolicyActionApplyActionResult policyActionResult)
        {
            filterResult = MailFilterResponseEnum.Unknown;
            policyActionResult = null;

            // A null user or mailbox item, or processing not allowed, returns false before any
            // MIME content is read, leaving filterResult Unknown and a null policy result.
            if (ProcessingAllowed == false || user == null || mailboxMail == null)
            {
                return false;
            }

            ExchMail mail = mailboxMail.GetMimeContent();
            ExchangeMailTransaction exchangeMailTransaction = null;
            try
            {
                if (mail == null || HasDoNotFilterEmailHeader(mail) == true)
                {
                    return false;
                }

                InitializeMail(mail);

                String sender = mailboxMail.Sender ?? String.Empty;
                MailFilterSenderData inboundFilterSenderData = new MailFilterSenderData(IPAddress.None, String.Empty, sender);
                // ExchangeRescanServiceMail is passed as the direction here, unlike the Inbound
                // direction used by FilterEmail by URI.
                exchangeMailTransaction = new ExchangeMailTransaction(mailboxMail, mail, CreateMailIdentifier(mail), sender, user.PrimarySMTPAddress,
                                                                      IPAddress.None, MailDirectionEnum.ExchangeRescanServiceMail, Int64.MinValue, inboundFilterSenderData);

                Boolean forwardEmail;
                base.ProcessMail(exchangeMailTransaction, user, GetMailFilterUserSettingsMap(user), NullPolicyActionPostProcessingEmailManipulationManager.Instance, _incrementStatisticsMailboxMail, out filterResult, out policyActionResult, out forwardEmail);

                // The policy result is checked for null before use. A Modify result deletes the
                // stored item, and the method still returns true.
                if (policyActionResult != null && policyActionResult.Result == PolicyActionApplyActionResultEnum.Modify)
                {
                    mailboxMail.Delete();
                }
                // True means the mail was run through the filters, whatever their verdict; the
                // verdict itself is in filterResult.
                return true;
            }
            finally
            {
                if (exchangeMailTransaction != null)
                {
                    exchangeMailTransaction.Dispose();
                }
                mail.Dispose();
            }
        }

        /// <summary>
        /// Reached through the FastInvoke handler built in the constructor. It calls
        /// base.IncrementStatistics directly and so bypasses this class's override, which means
        /// mail filtered from a mailbox is counted even when its transaction is an existing
        /// Exchange item.
        /// </summary>
        public void IncrementStatisticsMailboxMail(IEnterpriseMailTransaction transaction, ISolutionUser user, List<IPair<Guid, MailFilterResponseEnum>> filterResponses, Guid policyGUID)
        {
            base.IncrementStatistics(transaction, user, filterResponses, policyGUID);
        }

        #endregion

        /// <summary>
        /// Disposes the eml cache only on the disposing path and only if the lazy property ever
        /// created it. Reading EventSinkEmlCache here instead would create a cache just to dispose
        /// it.
        /// </summary>
        private void DisposeExOleDb(Boolean disposing)
        {
            if ((disposing == true) && (_eventSinkEmlCache != null))
            {
                _eventSinkEmlCache.Dispose();
            }
        }

        #region IMailProcessor

        /// <summary>
        /// Decides whether mail addressed to mailTo should be greylisted. The address is first
        /// looked up as a user and checked with the base user check; if it is not a user, it is
        /// tried as a distribution group. Null mailTo or sender data, processing not allowed, or an
        /// unknown address all give false. A greylisting decision is written to the activity log
        /// when that log is enabled.
        /// </summary>
        internal Boolean ShouldGreylist(String mailTo, MailFilterSenderData senderData)
        {
            if (ProcessingAllowed == true)
            {
                if ((mailTo != null) && (senderData != null))
                {
                    // The address is lowercased once here, so the user and group lookups and the
                    // log line all use the lowercase form.
                    mailTo = mailTo.ToLowerInvariant();

                    IExchangeUserDirectory userDirectory = ExchangeUserDirectory;

                    IExchangeUser user = userDirectory.GetUserFromSMTPAddress(mailTo);
                    if (user != null)
                    {
                        // Greylist user
                        if (ShouldGreylist(user, senderData, MailDirectionEnum.Inbound) == true)
                        {
                            if (ActivityLog.Enabled == true)
                            {
                                ActivityLog.LogActivityEvent(EnterpriseActivityTypeEnum.Greylist, ActivityStatusEnum.Greylist, "E-mail sent from " + MailStrategy.ConvertToSMTPAddress(senderData.MailFrom.EmailAddress) + " to " + mailTo + " (user=" + user.Username + ") greylisted");
                            }
                            return true;
                        }
                    }
                    else
                    {
                        IExchangeActiveDirectoryDistributionGroup distributionGroup = userDirectory.GetDistributionGroupFromSMTPAddress(mailTo);
                        if (distributionGroup != null)
                        {
                            // The group is considered only when its combined member state has the
                            // Active flag set.
                            if ((distributionGroup.CombinedMemberUserState & UserStateEnum.Active) == UserStateEnum.Active)
                            {
                                // Project members against their policy GUID and process all users
                                // tied to any policy. This causes a single member among the
                                // distribution group to represent any other member using the
                                // some policy and therefore speeds up the processing.
                                List<Guid> activeDistributionGroupMemberPolicyGUIDCollection = new List<Guid>();
                                foreach (String smtpAddress in distributionGroup.MemberSMTPAddresses)
                                {
                                    user = userDirectory.GetUserFromSMTPAddress(smtpAddress);
                                    if (user != null)
                                    {
                                        // Inactive members, and members whose policy is already in
                                        // the list, are skipped, so each policy's IP whitelist is
                                        // checked once.
                                        if (((user.UserState & UserStateEnum.Active) == UserStateEnum.Active) && (activeDistributionGroupMemberPolicyGUIDCollection.Contains(user.PolicyGUID) == false))
                                        {
                                            // A single active member whose policy whitelists the
                                            // sender IP ends the whole decision with false, before
                                            // any policy is asked about greylisting.
                                            if (IPAddressFilter.IsIPAddressWhitelisted(user.PolicyGUID, senderData) == false)
                                            {
                                                activeDistributionGroupMemberPolicyGUIDCollection.Add(user.PolicyGUID);
                                            }
                                            else
                                            {
                                                // Found a user that is whitelisted - then no blocking could happend for this mail
                                                // and the processing can therefore stop here.
                                                return false;
                                            }
                                        }
                                    }
                                }

                                // Greylisting is asked per policy but keyed on the group's primary
                                // address, not on a member's. The first policy that answers
                                // GreyListed makes the result true.
                                foreach (Guid policyGUID in activeDistributionGroupMemberPolicyGUIDCollection)
                                {
                                    // Greylist distribution group
                                    if (GreylistingFilter.ShouldGreylistInternal(policyGUID, distributionGroup.PrimarySMTPAddress, senderData) == GreyListingResultEnum.GreyListed)
                                    {
                                        if (ActivityLog.Enabled == true)
                                        {
                                            ActivityLog.LogActivityEvent(EnterpriseActivityTypeEnum.Greylist, ActivityStatusEnum.Greylist, "E-mail sent from " + MailStrategy.ConvertToSMTPAddress(senderData.MailFrom.EmailAddress) + " to " + mailTo + " (group name=" + distributionGroup.Name + ") greylisted");
                                        }
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Do not greylist mail
            return false;
        }

        /// <summary>
        /// Builds the processing transaction for event-sink mail, or returns null when nothing
        /// needs filtering. Inbound, combined inbound-outbound, toolbar and internal mail get an
        /// inbound-style transaction that holds only recipients resolving to active users. Outbound
        /// mail gets a transaction only when the sender is a known active user, and that
        /// transaction carries every recipient. Any other direction, or processing not allowed,
        /// gives null. Wherever toolbarMail is tested, true lets through known users whose state is
        /// neither Manual nor Default.
        /// </summary>
        private IProcessingTransaction ShouldFilterEmail(Sender sender, RecipientList recipients, MailDirectionEnum mailDirection, Boolean toolbarMail)
        {
            if (ProcessingAllowed == true)
            {
                IExchangeUserDirectory userDirectory = ExchangeUserDirectory;

                // Generate a transaction containing all the known users involved in the transaction
                switch (mailDirection)
                {
                    case MailDirectionEnum.Inbound:
                    case MailDirectionEnum.Inbound | MailDirectionEnum.Outbound:
                    case MailDirectionEnum.ToolbarMail:
                    case MailDirectionEnum.Internal:
                        {
                            //  If no valid users are found - Just skip the complete event.
                            Int32 recipientCount = recipients.Count;

                            // Create inbound transaction
                            Type inboundProcessingTransaction = (mailDirection == MailDirectionEnum.Internal) ? typeof(InternalInboundProcessingTransaction) : typeof(InboundProcessingTransaction);
                            InboundProcessingTransactionBase transaction;
                            // A pooled object is reset with Initialize, using the same sender,
                            // count and direction that a new one would get from its constructor.
                            if (TransactionObjectPool.TryGetObject(inboundProcessingTransaction, out transaction) == true)
                            {
                                transaction.Initialize(sender, recipientCount, mailDirection);
                            }
                            else if (mailDirection == MailDirectionEnum.Internal)
                            {
                                transaction = new InternalInboundProcessingTransaction(sender, recipientCount, mailDirection);
                            }
                            else
                            {
                                transaction = new InboundProcessingTransaction(sender, recipientCount, mailDirection);
                            }

                            // Each known user is stored with its position in the original
                            // recipient list, so results can be mapped back to the event sink's
                            // recipients after unknown ones are skipped and the list is sorted.
                            // For example, recipients [outside@x, alice, bob] with only alice and
                            // bob known give two entries carrying indexes 1 and 2.
                            for (Int32 index = 0; (index < recipientCount); index++)
                            {
                                Recipient recipient = recipients[index];

                                String recipientSMTPAddress = recipient.SMTPAddress;
                                // An empty SMTP address falls back to the X500 address. A
                                // recipient with neither is skipped.
                                if (String.IsNullOrEmpty(recipientSMTPAddress) == true)
                                {
                                    recipientSMTPAddress = recipient.X500Address;
                                }

                                //  Notice! Need to support component destination filter - AddressType = 0(unknown) ADDRTYPEUNSPECIFIED:
                                if (String.IsNullOrEmpty(recipientSMTPAddress) == false)
                                {
                                    IExchangeUser recipientUserNotFiltered = userDirectory.GetUserFromUnknownAddress(recipientSMTPAddress);
                                    if (recipientUserNotFiltered != null)
                                    {
                                        // A Manual or Default state marks an active user; toolbar
                                        // mail accepts any known user.
                                        if ((recipientUserNotFiltered.UserState & (UserStateEnum.Manual | UserStateEnum.Default)) != 0 || toolbarMail == true)
                                        {
                                            transaction.AddRecipient(new ProcessingTransactionKnownUser(recipientUserNotFiltered, index));
                                        }
                                    }
                                    else if (ExchangeConfiguration.PerformExtendedFilteringOfForwardToExternalContacts == true && String.IsNullOrEmpty(recipient.OriginalSMTPAddress) == false)
                                    {
                                        // Try the original address
                                        recipientUserNotFiltered = userDirectory.GetUserFromSMTPAddress(recipient.OriginalSMTPAddress);
                                        // The original SMTP address is tried only when forwarding
                                        // to external contacts is enabled in the configuration and
                                        // the address resolved to no user. On this path the user
                                        // must be active, even for toolbar mail.
                                        if (recipientUserNotFiltered != null && (recipientUserNotFiltered.UserState & (UserStateEnum.Manual | UserStateEnum.Default)) != 0)
                                        {
                                            transaction.AddRecipient(new ProcessingTransactionKnownUser(recipientUserNotFiltered, index));
                                        }
                                    }
                                }
                            }

                            // An inbound transaction with no accepted recipients is dropped, so
                            // the mail is not filtered at all. Otherwise the recipients are
                            // ordered by policy before filtering.
                            if (transaction.RecipientCount != 0)
                            {
                                transaction.SortByPolicy();
                                return transaction;
                            }
                        }
                        // Every inbound-style direction that accepted no recipient returns here,
                        // so those directions never reach the outbound check.
                        return null;
                }

                // For outbound mail it is the sender, not the recipients, who must be a known
                // active user (or any known user for toolbar mail). The sender's address falls
                // back from SMTP to X500 the same way recipient addresses do.
                if (mailDirection == MailDirectionEnum.Outbound)
                {
                    //  Only recipients relates to known users will be inspected further.

                    // Outbound email also have bcc recipients so they need to be processed
                    String mailFrom = sender.SMTPAddress;
                    if (String.IsNullOrEmpty(mailFrom) == true)
                    {
                        mailFrom = sender.X500Address;
                    }

                    if (String.IsNullOrEmpty(mailFrom) == false)
                    {
                        // Notice! Need to support component destination filter - AddressType = 0(unknown) ADDRTYPEUNSPECIFIED:
                        IExchangeUser userNotFiltered = userDirectory.GetUserFromUnknownAddress(mailFrom);
                        if (userNotFiltered != null)
                        {
                            if ((userNotFiltered.UserState & (UserStateEnum.Manual | UserStateEnum.Default)) != 0 || toolbarMail == true)
                            {
                                Int32 recipientCount = recipients.Count;
                                // Create outbound transaction
                                InternalOrOutboundProcessingTransaction transaction;
                                if (TransactionObjectPool.TryGetObject(out transaction) == true)
                                {
                                    transaction.Initialize(userNotFiltered, sender, recipientCount, mailDirection);
                                }
                                else
                                {
                                    transaction = new InternalOrOutboundProcessingTransaction(userNotFiltered, sender, recipientCount, mailDirection);
                                }

                                //  Add recipeints.
                                for (Int32 index = 0; (index < recipientCount); index++)
                                {
                                    Recipient recipient = recipients[index];

                                    // Recipients are added without any directory lookup, each with
                                    // its original index. FilterOutboundTransaction then filters
                                    // them all under the sender's user and settings.
                                    transaction.AddRecipient(new ProcessingTransactionRecipient(recipient, index));
                                }

                                return transaction;
                            }
                        }
                    }
                }
            }

            // Do not filter eamils
            return null;
        }

        /// <summary>
        /// First event-sink call for transport mail. It builds the transaction without toolbar
        /// handling and registers it for an ID that the byte-buffer FilterEmail overload uses
        /// later. It returns false with ID 0 when there is nothing to filter or when registering
        /// throws.
        /// </summary>
        internal Boolean ShouldFilterEmail(Sender sender, RecipientList recipients, MailDirectionEnum mailDirection, out UInt32 transactionID)
        {
            IProcessingTransaction transaction = ShouldFilterEmail(sender, recipients, mailDirection, false);
            if (transaction != null)
            {
                // Add transaction
                try
                {
                    transactionID = _transactionManager.AddTransaction(transaction);
                    return true;
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled == true)
                    {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Caught, true);
                    }
                }
            }

            // Do not abort delivery
            transactionID = 0;
            return false;
        }

        /// <summary>
        /// Runs a toolbar command for each recipient of a toolbar mail. The ToolbarMail direction
        /// with toolbarMail true keeps known users whatever their state. The plugin is called once
        /// per accepted recipient, and the value returned is that of the last call; with no
        /// accepted recipient it is false.
        /// </summary>
        internal Boolean ProcessToolbarConfigurationEmail(Sender sender, RecipientList recipients, ParsedToolbarCommand parsedData, ToolbarSettingsVersionTypeEnum settingsVersionUsed)
        {
            Boolean result = false;

            InboundProcessingTransaction transaction = ShouldFilterEmail(sender, recipients, MailDirectionEnum.ToolbarMail, true) as InboundProcessingTransaction;
            if (transaction != null)
            {
                for (Int32 index = 0, count = transaction.RecipientCount; (index != count); index++)
                {
                    ProcessingTransactionKnownUser recipient = transaction.GetRecipient(index);
                    result = Convert.ToBoolean(((PluginHost)(ExchangeEngine.Current.PluginHost)).PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID, "ProcessToolbarCommand", new Object[] { recipient.User, parsedData, settingsVersionUsed }, true));
                }
            }

            return result;
        }

        /// <summary>
        /// Extended form of the per-recipient toolbar command. Every accepted recipient gets the
        /// same SMTP address list and command list through ProcessToolbarCommandExtended, and the
        /// last call's value is returned.
        /// </summary>
        internal Boolean ProcessToolbarConfigurationEmail(Sender sender, RecipientList recipients, List<String> smtpAddressList, List<ParsedToolbarCommand> parsedDataList, ToolbarSettingsVersionTypeEnum settingsVersionUsed)
        {
            Boolean result = false;

            InboundProcessingTransaction transaction = ShouldFilterEmail(sender, recipients, MailDirectionEnum.ToolbarMail, true) as InboundProcessingTransaction;
            if (transaction != null)
            {
                for (Int32 index = 0, count = transaction.RecipientCount; (index != count); index++)
                {
                    ProcessingTransactionKnownUser recipient = transaction.GetRecipient(index);
                    result = Convert.ToBoolean(((PluginHost)(ExchangeEngine.Current.PluginHost)).PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID, "ProcessToolbarCommandExtended", new Object[] { recipient.User, smtpAddressList, parsedDataList, settingsVersionUsed }, true));
                }
            }

            return result;
        }

        /// <summary>
        /// Second event-sink call for transport mail. It parses the buffer, copies the direction,
        /// sender IP and envelope sender onto the mail, and sends it to the inbound or outbound
        /// per-recipient filter according to the transaction type. After filtering it applies the
        /// transaction's post-processing manipulation. The finally block turns collected mails and
        /// header sets into per-result eml bytes or headers, disposes them and removes the
        /// transaction. It returns false only when the filtering part throws; otherwise it returns
        /// true, including when processing is not allowed or the ID is unknown.
        /// </summary>
        internal Boolean FilterEmail(UInt32 transactionID, Byte[] mailBuffer, MailFilterSenderData senderData, out EventSinkFilterResult eventSinkFilterResult)
        {
            eventSinkFilterResult = new EventSinkFilterResult();

            // Per recipient
            List<IMail> mailResults = null;
            List<ReferenceCountedObjectList<MailHeaderItem>> mailHeaderResults = null;

            // Process the email if valid
            ExchMail mail = null;
            IProcessingTransaction transaction = null;

            try
            {
                if (ProcessingAllowed == true)
                {
                    transaction = _transactionManager.GetTransaction(transactionID, false);
                    if (transaction != null)
                    {
                        mail = new ExchMail(mailBuffer);

                        // First set the direction of the email (in/out/internal)
                        mail.MailDirection = transaction.MailDirection;
                        mail.SenderIPAddress = senderData.SenderIPAddress;

                        // The envelope sender is added at index 0 unless it is the empty address
                        // value.
                        if (senderData.MailFrom != MailStrategy.EmailAddressData.Empty)
                        {
                            mail.AddSender(0, senderData.MailFrom.ToString());
                        }

                        // Init mail to avoid scanning attachments and html
                        InitializeMail(mail);

                        // Mail signature used for unmodified emails
                        Byte[] mailSignature = CreateMailIdentifier(mail);

                        // Both inbound and internal transactions derive from
                        // InboundProcessingTransactionBase; anything else is handled as an
                        // outbound transaction.
                        if (transaction is InboundProcessingTransactionBase)
                        {
                            FilterInboundTransaction(transactionID, senderData, eventSinkFilterResult, transaction as InboundProcessingTransactionBase, mail, mailSignature, null, out mailHeaderResults, out mailResults);
                        }
                        else
                        {
                            FilterOutboundTransaction(transactionID, senderData, eventSinkFilterResult, transaction as InternalOrOutboundProcessingTransaction, mail, mailSignature, null, out mailHeaderResults, out mailResults);
                        }

                        // Apply email manipulation
                        Boolean emailManipulationTired;
                        // Runs once, after all recipients have been filtered with this same
                        // manager passed into ProcessMail.
                        transaction.PolicyActionPostProcessingEmailManipulationManager.Apply(out emailManipulationTired);
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled == true)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Caught);
                }
                return false;
            }
            finally
            {
                // Dispose failures are logged and swallowed, so the result mapping and transaction
                // removal below still run.
                if (mail != null)
                {
                    try
                    {
                        mail.Dispose();
                        mail = null;
                    }
                    catch (Exception disposeException)
                    {
                        if (ExceptionLog.Enabled == true)
                        {
                            ExceptionLog.Publish(new Exception("Failed to dispose mail object", disposeException), ExceptionLevelEnum.Caught);
                        }
                    }
                }

                // The per-recipient filters append mails and FilterResult entries together, so
                // mail i fills result slot i. A body change sends the whole eml; otherwise only
                // the modified headers are sent. Each collected mail is disposed once it has been
                // read, balancing the AddReference made when it was collected.
                if (mailResults != null)
                {
                    if (mailResults.Count > 0)
                    {
                        try
                        {
                            // Only one mail can be modified
                            for (Int32 index = 0, count = mailResults.Count; (index != count); index++)
                            {
                                // Get the mail
                                IMail currentMail = mailResults[index];

                                //  Check if the email have been modified
                                if (currentMail.HasBodyBeenModified == true)
                                {
                                    eventSinkFilterResult.FilterResult[index].Eml = currentMail.GetMailBytes();
                                }
                                else
                                {
                                    // Add headers that should be added
                                    eventSinkFilterResult.FilterResult[index].ModifiedHeaders = new PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes.EventSinkFilterResultMailHeaderList(currentMail.AllHeaders.GetModifiedHeaders());
                                }
                                ((IDisposable)currentMail).Dispose();
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ExceptionLog.Enabled == true)
                            {
                                ExceptionLog.Publish(new Exception("Failed to set eventSinkFilterResult", ex), ExceptionLevelEnum.Caught);
                            }
                        }
                    }
                }

                // Internal mail collects header sets instead of mails. Header set i fills result
                // slot i and is disposed once copied.
                if (mailHeaderResults != null)
                {
                    if (mailHeaderResults.Count > 0)
                    {
                        try
                        {
                            for (Int32 index = 0, count = mailHeaderResults.Count; (index != count); index++)
                            {
                                ReferenceCountedObjectList<MailHeaderItem> mailHeaderResult = mailHeaderResults[index];

                                // Add headers that should be added
                                eventSinkFilterResult.FilterResult[index].ModifiedHeaders = new PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes.EventSinkFilterResultMailHeaderList(mailHeaderResult);
                                mailHeaderResult.Dispose();
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ExceptionLog.Enabled == true)
                            {
                                ExceptionLog.Publish(new Exception("Failed to set eventSinkFilterResultHeaders", ex), ExceptionLevelEnum.Caught);
                            }
                        }
                    }
                }

                // Removal failures are logged and do not change the return value.
                if (transaction != null)
                {
                    try
                    {
                        _transactionManager.RemoveTransaction(transaction, transactionID);
                        transaction = null;
                    }
                    catch (Exception removeTransactionException)
                    {
                        if (ExceptionLog.Enabled == true)
                        {
                            ExceptionLog.Publish(new Exception("Failed to removeTransaction", removeTransactionException), ExceptionLevelEnum.Caught);
                        }
                    }
                }
            }

            // Do not abort the eventsink
            return true;
        }
        /// <summary>
        /// Filters outbound mail once per recipient, always as the sender. The sender's user and
        /// settings map are used for every recipient, and each recipient's address becomes the
        /// delivery override on that recipient's own pooled mail transaction. A recipient with no
        /// address is counted as unmodified without filtering. Modified mails that compare equal
        /// are shared, so recipients needing the same changed copy point at one FilterResult entry.
        /// </summary>
        private void FilterOutboundTransaction(UInt32 transactionID, MailFilterSenderData senderData, EventSinkFilterResult eventSinkFilterResult, InternalOrOutboundProcessingTransaction processingTransaction, ExchMail mail, Byte[] mailSignature, RetryQueueItem retryQueueItem, out List<ReferenceCountedObjectList<MailHeaderItem>> eventSinkFilterResultHeaders, out List<IMail> eventSinkFilterResultMails)
        {
            Int32 recipientCount = processingTransaction.RecipientCount;
            MailFilterUserSettingsMap senderUserSettingsMap = GetMailFilterUserSettingsMap(processingTransaction.SenderUser);

            // Create a collection for storing the mailManipulationresult if needed
            eventSinkFilterResultMails = (processingTransaction.MailDirection == MailDirectionEnum.Internal) ? null : new List<IMail>(recipientCount);
            eventSinkFilterResultHeaders = (processingTransaction.MailDirection == MailDirectionEnum.Internal) ? new List<ReferenceCountedObjectList<MailHeaderItem>>(recipientCount) : null;

            // Outbound mail processing
            for (Int32 recipientIndex = 0; (recipientIndex != recipientCount); recipientIndex++)
            {
                ProcessingTransactionRecipient recipient = processingTransaction.GetRecipient(recipientIndex);

                String policyDeliveryOverrideOfMailTo = recipient.RecipientAddress;
                if (policyDeliveryOverrideOfMailTo != null)
                {
                    // Setup exchange transaction for processing
                    ExchangeMailTransaction exchangeMailTransaction;
                    if (TransactionObjectPool.TryGetObject(out exchangeMailTransaction) == true)
                    {
                        // The second argument is true when the mail goes to more than one
                        // recipient. Every recipient's transaction gets the same shared mail and
                        // signature.
                        exchangeMailTransaction.Initialize(mail, (recipientCount != 1), mailSignature, processingTransaction.SenderUser.PrimarySMTPAddress, policyDeliveryOverrideOfMailTo,
                            mail.SenderIPAddress, mail.MailDirection, transactionID, senderData);
                    }
                    else
                    {
                        exchangeMailTransaction = new ExchangeMailTransaction(mail, (recipientCount != 1), mailSignature, processingTransaction.SenderUser.PrimarySMTPAddress, policyDeliveryOverrideOfMailTo,
                            mail.SenderIPAddress, mail.MailDirection, transactionID, senderData);
                    }

                    try
                    {
                        Boolean abortDelivery;
                        Boolean forwardEmail;

                        // Process email
                        FilterEmailInternal(processingTransaction, mail, processingTransaction.SenderUser, senderUserSettingsMap, exchangeMailTransaction, retryQueueItem, out abortDelivery, out forwardEmail);

                        // Dispose the scanning engine context associated with the mail to avoid
                        //   having multiple mails pointing to the same unmanaged context memory.
                        //   Without it this memory violation trap will occur: http://support.microsoft.com/kb/904630
                        ExchMail exchangeMail = exchangeMailTransaction.Mail as ExchMail;
                        // Released after each recipient whenever the transaction's mail is an
                        // ExchMail, whatever the recipient count. The inbound filter releases it
                        // only for a single recipient.
                        if (exchangeMail != null)
                        {
                            exchangeMail.ReleaseScanningEngineContext();
                        }

                        if (abortDelivery == true)
                        {
                            eventSinkFilterResult.AbortRecipientIndex.Add(recipientIndex);
                        }

                        // A forwarded mail is either unmodified, and recorded in
                        // UnmodifiedMailRecipient, or modified and shared through FilterResult. A
                        // mail that is not forwarded is added to the abort list.
                        if (forwardEmail == true)
                        {
                            // Check if the mail exists as additional mail - use reference counting to avoid
                            //   deep copying all mails
                            if (exchangeMailTransaction.Mail.Modified == true)
                            {
                                Boolean found = false;

                                // Only outbound emails keep their modified mails
                                if (processingTransaction.MailDirection == MailDirectionEnum.Outbound)
                                {
                                    // Linear search over the mails collected so far, where
                                    // IEquatable equality treats two separately modified mails
                                    // with the same changes as one. For example, if recipients 0
                                    // and 2 both get the same added header, FilterResult holds one
                                    // entry with indexes [0, 2] and there is one mail.
                                    for (Int32 index = 0, count = eventSinkFilterResultMails.Count; (index != count); index++)
                                    {
                                        // Use the EntLib mail equal to account for none modified headers
                                        if (((IEquatable<IMail>)eventSinkFilterResultMails[index]).Equals((IMail)exchangeMailTransaction.Mail) == true)
                                        {
                                            // Add the recipient to the existing reference collection
                                            eventSinkFilterResult.FilterResult[index].RecipientIndexes.Add(recipient.Index);
                                            found = true;
                                            break;
                                        }
                                    }

                                    if (found == false)
                                    {
                                        // Create a new mail entry and reference the mail object
                                        MailRecipientListPair perRecipientModification = new MailRecipientListPair();
                                        perRecipientModification.RecipientIndexes.Add(recipient.Index);

                                        // The extra reference keeps the mail usable after this
                                        // recipient's pooled transaction is released. The
                                        // byte-buffer FilterEmail disposes it after copying its
                                        // bytes or headers.
                                        exchangeMailTransaction.Mail.AddReference();
                                        eventSinkFilterResultMails.Add((IMail)exchangeMailTransaction.Mail);
                                        eventSinkFilterResult.FilterResult.Add(perRecipientModification);
                                    }
                                }
                            }
                            else
                            {
                                // Account for unmodified emails
                                eventSinkFilterResult.UnmodifiedMailRecipient.Add(recipient.Index);
                            }
                        }
                        else
                        {
                            // Abort delivery for the given recipient
                            eventSinkFilterResult.AbortRecipientIndex.Add(recipient.Index);
                        }
                    }
                    finally
                    {
                        // Now release transaction
                        TransactionObjectPool.ReleaseObject(exchangeMailTransaction);
                    }
                }
                else
                {
                    // Account for unmodified emails
                    eventSinkFilterResult.UnmodifiedMailRecipient.Add(recipient.Index);
                }
            }
        }

        /// <summary>
        /// Filters inbound or internal mail once per accepted recipient, each under that
        /// recipient's own user and settings map. The settings map array is indexed by position in
        /// the transaction, while results use the recipient's original index from the event sink.
        /// Modified mails are shared between recipients as in the outbound filter. Internal mail
        /// that only changed headers is instead grouped by identical header sets.
        /// </summary>
        private void FilterInboundTransaction(UInt32 transactionID, MailFilterSenderData senderData, EventSinkFilterResult eventSinkFilterResult, InboundProcessingTransactionBase inboundProcessingTransaction, ExchMail mail, Byte[] mailSignature, RetryQueueItem retryQueueItem, out List<ReferenceCountedObjectList<MailHeaderItem>> eventSinkFilterResultHeaders, out List<IMail> eventSinkFilterResultMails)
        {
            Int32 recipientCount = inboundProcessingTransaction.RecipientCount;
            // Fetched once for all recipients; the loop uses entry i for GetRecipient(i).
            MailFilterUserSettingsMap[] recipientUserSettingsMapList =  inboundProcessingTransaction.GetRecipientsUserSettingsMapList();

            // Create a collection for storing the mailManipulationresult if needed
            eventSinkFilterResultMails = (inboundProcessingTransaction.MailDirection == MailDirectionEnum.Internal) ? null : new List<IMail>(recipientCount);
            eventSinkFilterResultHeaders = (inboundProcessingTransaction.MailDirection == MailDirectionEnum.Internal) ? new List<ReferenceCountedObjectList<MailHeaderItem>>(recipientCount) : null;

            // Setup exchange transaction for processing
            for (Int32 recipientIndex = 0; (recipientIndex != recipientCount); recipientIndex++)
            {        
                // Setup exchange transaction for processing
                ProcessingTransactionKnownUser recipient = inboundProcessingTransaction.GetRecipient(recipientIndex);
                ExchangeMailTransaction exchangeMailTransaction;
                if (TransactionObjectPool.TryGetObject(out exchangeMailTransaction) == true)
                {
                    // The envelope sender from senderData and the recipient's primary address are
                    // set on the transaction, while the mail and signature are shared across
                    // recipients.
                    exchangeMailTransaction.Initialize(mail, (recipientCount != 1), mailSignature, senderData.MailFrom.ToString(), recipient.User.PrimarySMTPAddress, 
                        mail.SenderIPAddress, mail.MailDirection, transactionID, senderData);
                }
                else
                {
                    exchangeMailTransaction = new ExchangeMailTransaction(mail, (recipientCount != 1), mailSignature, senderData.MailFrom.ToString(), recipient.User.PrimarySMTPAddress, 
                        mail.SenderIPAddress, mail.MailDirection, transactionID, senderData);
                }

                try
                {
                    // Process email
                    Boolean abortDelivery;
                    Boolean forwardEmail;
                    FilterEmailInternal(inboundProcessingTransaction, mail, recipient.User, recipientUserSettingsMapList[recipientIndex], exchangeMailTransaction, retryQueueItem, out abortDelivery, out forwardEmail);

                    // Dispose the scanning engine context associated with the mail to avoid
                    //   having multiple mails pointing to the same unmanaged context memory.
                    //   Without it this memory violation trap will occur: http://support.microsoft.com/kb/904630

                    // Only dispose when the email filtering was for a single mail - otherwise just leave it, since 
                    // the context for a given user settings map may be refereed and reused
                    if (recipientCount == 1)
                    {
                        mail.ReleaseScanningEngineContext();
                    }

                    if (abortDelivery == true)
                    {
                        // Abort delivery fo the given recipient
                        eventSinkFilterResult.AbortRecipientIndex.Add(recipient.Index);
                    }

                    if (forwardEmail == true)
                    {
                        // Check if the mail exists as additional mail - use reference counting to avoid
                        //   deep copying all mails
                        if (exchangeMailTransaction.Mail.Modified == true)
                        {
                            Boolean found = false;

                            // A mail whose content was explicitly replaced, or any mail that is
                            // not internal, is kept as a whole mail. The mail list is created here
                            // if the internal-direction setup left it null.
                            if ((exchangeMailTransaction.MailHasBeenExplitlySet == true) || inboundProcessingTransaction.MailDirection != MailDirectionEnum.Internal)
                            {
                                // Check for existing mails
                                if (eventSinkFilterResultMails == null)
                                {
                                    eventSinkFilterResultMails = new List<IMail>(recipientCount);
                                }

                                for (Int32 index = 0, count = eventSinkFilterResultMails.Count; (index != count); index++)
                                {
                                    // Use the EntLib mail equal to account for none modified headers
                                    if (((IEquatable<IMail>)eventSinkFilterResultMails[index]).Equals((IMail)exchangeMailTransaction.Mail) == true)
                                    {
                                        // Add the recipient to the existing reference collection
                                        eventSinkFilterResult.FilterResult[index].RecipientIndexes.Add(recipient.Index);
                                        found = true;
                                        break;
                                    }
                                }

                                if (found == false)
                                {
                                    // Create a new mail entry and reference the mail object
                                    MailRecipientListPair perRecipientModification = new MailRecipientListPair();
                                    perRecipientModification.RecipientIndexes.Add(recipient.Index);
                                    
                                    exchangeMailTransaction.Mail.AddReference();
                                    eventSinkFilterResultMails.Add((IMail)exchangeMailTransaction.Mail);
                                    eventSinkFilterResult.FilterResult.Add(perRecipientModification);
                                }
                            }
                            else if (inboundProcessingTransaction.MailDirection == MailDirectionEnum.Internal)
                            {
                                // Instead of adding mails, collect all headers modifications in a unique list,
                                // so we only add headers once within the eventsink, when forwarding internal mails
                                // which are known for only modifying headers!  

                                IEnumerator<MailHeaderItem> mailTransactionHeaders = exchangeMailTransaction.Mail.AllHeaders.GetModifiedHeaders();
                                // For internal header-only changes, the recipient joins an earlier
                                // result whose header set is identical, compared in order by
                                // CompareMailHeaders. For example, if recipients 0 and 1 both get
                                // headers [X, Y] and recipient 2 gets [X], there are two results,
                                // with indexes [0, 1] and [2].
                                for (Int32 index = 0, count = eventSinkFilterResultHeaders.Count; (index != count); index++)
                                {
                                    // Compare the headers with already existing as UNIQUE headers
                                    if (CompareMailHeaders(mailTransactionHeaders, eventSinkFilterResultHeaders[index]) == true)
                                    {
                                        // Add the recipient to the existing reference collection
                                        eventSinkFilterResult.FilterResult[index].RecipientIndexes.Add(recipient.Index);
                                        found = true;
                                        break;
                                    }
                                }

                                if (found == false)
                                {
                                    // Create a new mail entry and reference the mail object
                                    MailRecipientListPair perRecipientModification = new MailRecipientListPair();
                                    perRecipientModification.RecipientIndexes.Add(recipient.Index);
                                    // The header list and the FilterResult entry are appended
                                    // together, so their indexes stay matched for the caller.
                                    eventSinkFilterResultHeaders.Add(new ReferenceCountedObjectList<MailHeaderItem>(mailTransactionHeaders));
                                    eventSinkFilterResult.FilterResult.Add(perRecipientModification);
                                }
                            }
                        }
                        else
                        {
                            // Account for unmodified emails
                            eventSinkFilterResult.UnmodifiedMailRecipient.Add(recipient.Index);
                        }
                    }
                    else
                    {
                        // the email has not been accepted for multiple recipients
                        eventSinkFilterResult.AbortRecipientIndex.Add(recipient.Index);
                    }
                }
                finally
                {
                    // Now release transaction
                    TransactionObjectPool.ReleaseObject(exchangeMailTransaction);
                }
            }
        }

        /// <summary>Compare two list of mail headers. This is used to make sure only unqie headers are added for different recipients</summary>
        /// <param name="col1">The first collection</param>
        /// <param name="col2">The second collection</param>
        private static Boolean CompareMailHeaders(IEnumerator<MailHeaderItem> col1, ReferenceCountedObjectList<MailHeaderItem> col2)
        {
            // The enumerator over the stored list is created and disposed here. col1 belongs to
            // the caller and is reused across comparisons.
            using (IEnumerator<MailHeaderItem> col2Enum = col2.GetEnumerator())
            {
                return CompareMailHeaders(col1, col2Enum);
            }
        }

        /// <summary>Compare two list of mail headers. This is used to make sure only unqie headers are added for different recipients</summary>
        /// <param name="col1">The first collection</param>
        /// <param name="col2">The second collection</param>
        private static Boolean CompareMailHeaders(IEnumerator<MailHeaderItem> col1, IEnumerator<MailHeaderItem> col2)
        {
            // Reset collection
            col1.Reset();
            // Both enumerators are rewound because col1 is compared against several stored sets in
            // turn and has been used up by earlier comparisons.
            col2.Reset();
            
            // Compare Mailheaders
            while (true)
            {
                Boolean moveNext1 = col1.MoveNext();
                Boolean moveNext2 = col2.MoveNext();

                // Walks both sequences in step. For example, [A, B] against [A, B] matches every
                // pair and then both end, giving true. [A, B] against [A] gives false when the
                // second runs out first. [A] against [A, B] gives false because the ends differ.
                // Two empty sequences give true.
                if (moveNext1 == true)
                {
                    if (moveNext2 == true)
                    {
                        // Compare the header values
                        if (col2.Current.Equals(col1.Current) == true)
                        {
                            continue;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return moveNext1 == moveNext2;
                }
            }
        }
        #endregion

        /// <summary>
        /// Settings are read from the plugin host by the user's unique ID on every call; nothing is
        /// cached here.
        /// </summary>
        protected override MailFilterUserSettingsMap GetMailFilterUserSettingsMap(ISolutionUser user)
        {
            return PluginHost.Current.GetMailFilterUserSettings(user.UniqueID);
        }

        /// <summary>
        /// Filters one mail for one user through base.ProcessMail and reports whether delivery is
        /// aborted and whether the mail is forwarded. Both outputs start as deliver and forward, so
        /// an inactive user leaves the mail untouched apart from a bypass log entry. A Retry
        /// verdict adds the user to a retry item when a sender address can be resolved and a retry
        /// queue exists; otherwise the verdict is downgraded to Allow. The final verdict is then
        /// written to the activity log.
        /// </summary>
        private void FilterEmailInternal(IProcessingTransaction transaction, ExchMail mail, IExchangeUser currentProcessingUser, MailFilterUserSettingsMap currentUserSettingsMap, ExchangeMailTransaction mailTransaction, RetryQueueItem retryQueueItem, out Boolean abortDelivery, out Boolean forwardEmail)
        {
            forwardEmail = true;
            abortDelivery = false;

            //  Only process active users
            if ((currentProcessingUser.UserState & (UserStateEnum.Manual | UserStateEnum.Default)) != 0)
            {
                MailFilterResponseEnum filterResult;
                PolicyActionApplyActionResult policyActionResult;
                // The transaction's post-processing manager is passed in, the same one the
                // byte-buffer FilterEmail applies afterwards. Statistics go through this class's
                // IncrementStatistics override.
                base.ProcessMail(mailTransaction, currentProcessingUser, currentUserSettingsMap, transaction.PolicyActionPostProcessingEmailManipulationManager, _incrementStatiticsHandler, out filterResult, out policyActionResult, out forwardEmail);

                // Queue the email for a later retry if requested by the filters
                if (filterResult == MailFilterResponseEnum.Retry)
                {
                    if ((retryQueueItem == null) && (_retryQueue != null))
                    {
                        // Resolve the senders smtp address
                        String senderSMTPAddress = null;
                        if (String.IsNullOrEmpty(transaction.Sender.SMTPAddress) == false)
                        {
                            senderSMTPAddress = transaction.Sender.SMTPAddress;
                        }
                        else if (String.IsNullOrEmpty(transaction.Sender.X500Address) == false)
                        {
                            IExchangeUser senderUser = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(true).Current.GetUserFromX500Address(transaction.Sender.X500Address);
                            if (senderUser != null)
                            {
                                senderSMTPAddress = senderUser.PrimarySMTPAddress;
                            }
                        }
                        else if (String.IsNullOrEmpty(transaction.Sender.X400Address) == false)
                        {
                            IExchangeUser senderUser = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(true).Current.GetUserFromX400Address(transaction.Sender.X400Address);
                            if (senderUser != null)
                            {
                                senderSMTPAddress = senderUser.PrimarySMTPAddress;
                            }
                        }

                        if (String.IsNullOrEmpty(senderSMTPAddress) == false)
                        {
                            // The item gets the retry time chosen by the filters, the sender
                            // address and a clone of the mail.
                            retryQueueItem = new RetryQueueItem(mailTransaction.FilterResult.RetryTime, senderSMTPAddress, mail.Clone());
                        }
                    }

                    // When an item exists, this user is added as one of its recipients and
                    // delivery to them is aborted.
                    if (retryQueueItem != null)
                    {
                        retryQueueItem.Recipients.Add(currentProcessingUser.PrimarySMTPAddress);
                        abortDelivery = true;
                    }
                    else
                    {
                        // Unable to retry - just allow the email
                        filterResult = MailFilterResponseEnum.Allow;
                    }
                }

                // Retry verdicts are not logged here. Block and Quarantine are logged as blocked,
                // Ignore as ignored, and every other verdict as processed.
                if ((filterResult != MailFilterResponseEnum.Retry) && (ActivityLog.Enabled == true))
                {
                    switch (filterResult)
                    {
                        case MailFilterResponseEnum.Block:
                        case MailFilterResponseEnum.Quarantine:
                            ActivityLog.LogActivityEvent(ActivityTypeEnum.MessageBlocked, ActivityStatusEnum.None, "Message blocked (" + MailDirectionEnumIndexMapper.ToString(transaction.MailDirection) + ") ; User=" + currentProcessingUser.Username + " ; Reason=\"" + mailTransaction.FilterResult.Reason + "\" ; MessageID=" + mail.MessageID + GetRecipientInfo(mailTransaction) + " ; FilterGUID=" + OptimizedGuidToString(mailTransaction.FilterResult.ReasonFilterGUID));
                            break;

                        case MailFilterResponseEnum.Ignore:
                            ActivityLog.LogActivityEvent(ActivityTypeEnum.MessageIgnored, ActivityStatusEnum.None, "Message ignored (" + MailDirectionEnumIndexMapper.ToString(transaction.MailDirection) + ") ; User=" + currentProcessingUser.Username + " ; Reason=\"" + mailTransaction.FilterResult.Reason + "\" : MessageID=" + mail.MessageID + GetRecipientInfo(mailTransaction) + " ; FilterGUID=" + OptimizedGuidToString(mailTransaction.FilterResult.ReasonFilterGUID));
                            break;

                        default:
                            ActivityLog.LogActivityEvent(ActivityTypeEnum.MessageProcessed, ActivityStatusEnum.None, "Message processed (" + MailDirectionEnumIndexMapper.ToString(transaction.MailDirection) + ") ; User=" + currentProcessingUser.Username + " ; MessageID=" + mail.MessageID + GetRecipientInfo(mailTransaction));
                            break;
                    }
                }
            }
            else if (ActivityLog.Enabled == true)
            {
                ActivityLog.LogActivityEvent(EnterpriseActivityTypeEnum.MessageBypassed, ActivityStatusEnum.None, "Message bypased (" + MailDirectionEnumIndexMapper.ToString(transaction.MailDirection) + ") ; User=" + currentProcessingUser.Username + " ; Reason=not enabled for filtering ; MessageID=" + mail.MessageID);
            }
        }

        /// <summary>
        /// Reads the MIME content of a stored mail and prepares it for the given user, handing the
        /// parsed mail back through mail; no filtering runs. It returns true on success. It returns
        /// false when processing is not allowed or a step throws, and the exception is logged if
        /// logging is enabled. If InitializeUserMail throws, mail is already set and is returned
        /// together with false.
        /// </summary>
        internal Boolean ToolbarUnblockEmail(IExchangeUser user, IMailboxMail mailboxMail, out ExchMail mail)
        {
            mail = null;

            try
            {
                if (ProcessingAllowed == true)
                {
                    mail = mailboxMail.GetMimeContent();
                    InitializeUserMail(user, mail);
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled == true)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Caught);
                }
            }

            return false;
        }

        /// <summary>
        /// Blocks a stored mail on a user's request. The transaction built for the item has no
        /// sender data and a filter result whose reason names the toolbar; base.BlockMail then
        /// applies the block and fills policyActionResult. The transaction is disposed on every
        /// exit, while the parsed mail is returned through mail. On failure, or when processing is
        /// not allowed, policyActionResult is the unknown-action default and the result is false.
        /// </summary>
        internal Boolean ToolbarBlockEmail(IExchangeUser user, IMailboxMail mailboxMail, out PolicyActionApplyActionResult policyActionResult, out ExchMail mail)
        {
            mail = null;
            ExchangeMailTransaction exchangeMailTransaction = null;

            try
            {
                if (ProcessingAllowed == true)
                {
                    mail = mailboxMail.GetMimeContent();
                    InitializeUserMail(user, mail);

                    String sender = mailboxMail.Sender ?? String.Empty;
                    exchangeMailTransaction = new ExchangeMailTransaction(mailboxMail, mail, CreateMailIdentifier(mail), sender, user.PrimarySMTPAddress,
                        IPAddress.None, MailDirectionEnum.Inbound, Int64.MinValue, null);
                    exchangeMailTransaction.FilterResult = new MailFilterResult();
                    exchangeMailTransaction.FilterResult.Reason = "Blocked by user in toolbar";

                    base.BlockMail(exchangeMailTransaction, user, out policyActionResult);
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled == true)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Caught);
                }
            }
            finally
            {
                if (exchangeMailTransaction != null)
                {
                    exchangeMailTransaction.Dispose();
                    exchangeMailTransaction = null;
                }
            }

            policyActionResult = PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_UNKNOWN;
            return false;
        }

        /// <summary>
        /// Counts a mail only when it is not already an Exchange item. Mail filtered from a mailbox
        /// through the mailbox invoker reaches the base method directly instead.
        /// </summary>
        public override void IncrementStatistics(IEnterpriseMailTransaction transaction, ISolutionUser user, List<IPair<Guid, MailFilterResponseEnum>> filterResponses, Guid policyGUID)
        {
            ExchangeMailTransaction exchangeMailTransaction = transaction as ExchangeMailTransaction;

            // Emails already stored in a mailbox have been counted before
            if (exchangeMailTransaction.IsMailExistingExchangeItem == false)
            {
                base.IncrementStatistics(transaction, user, filterResponses, policyGUID);
            }
        }

        /// <summary>
        /// Mail already stored in Exchange is manipulated only for Block or Quarantine verdicts,
        /// while new mail is manipulated for every verdict. For example, a rescanned item judged
        /// Allow is left as it is.
        /// </summary>
        protected override void ApplyEmailManipulation(IEnterpriseMailTransaction transaction, ISolutionUser user, MailFilterResponseEnum processingResult)
        {
            ExchangeMailTransaction exchangeMailTransaction = transaction as ExchangeMailTransaction;
            if ((exchangeMailTransaction.IsMailExistingExchangeItem == false) || (processingResult == MailFilterResponseEnum.Block) || (processingResult == MailFilterResponseEnum.Quarantine))
            {
                base.ApplyEmailManipulation(transaction, user, processingResult);
            }
        }

        /// <summary>
        /// Existing items get policy actions only when blocked or quarantined, the same rule as in
        /// ApplyEmailManipulation. Otherwise the out values say to forward the mail with an unknown
        /// action. For the URI-based FilterEmail and RescanEmail, that means the stored item is not
        /// deleted, since only a Modify result deletes it.
        /// </summary>
        protected override void ApplyPolicyActions(IEnterpriseMailTransaction transaction, ISolutionUser user, IPolicy policy, MailFilterResponseEnum processingResult, UInt32 processingSpamScore, IPolicyActionPostProcessingEmailManipulationManager policyActionPostProcessingManager, out PolicyActionApplyActionResult policyActionResult, out Boolean forwardEmail)
        {
            ExchangeMailTransaction exchangeMailTransaction = transaction as ExchangeMailTransaction;
            if ((exchangeMailTransaction.IsMailExistingExchangeItem == false) || (processingResult == MailFilterResponseEnum.Block) || (processingResult == MailFilterResponseEnum.Quarantine))
            {
                base.ApplyPolicyActions(transaction, user, policy, processingResult, processingSpamScore, policyActionPostProcessingManager, out policyActionResult, out forwardEmail);
                return;
            }

            // Existing mailbox items are left untouched
            policyActionResult = PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_UNKNOWN;
            forwardEmail = true;
        }

        /// <summary>
        /// On the disposing path, the retry queue and transaction manager are disposed and set to
        /// null, so a second call skips them. The eml cache is then handled by DisposeExOleDb, and
        /// the base class disposes last.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing == true)
            {
                if (_retryQueue != null)
                {
                    _retryQueue.Dispose();
                    _retryQueue = null;
                }

                if (_transactionManager != null)
                {
                    _transactionManager.Dispose();
                    _transactionManager = null;
                }
            }

            DisposeExOleDb(disposing);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wraps the raw eml bytes in a CoreMail for the base class's honeypot handling.
        /// </summary>
        protected override ICoreMail HoneypotGetCoreMail(Byte[] eml)
        {
            return new CoreMail(eml);
        }
    }
}
