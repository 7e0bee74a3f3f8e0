/*
 * Handles the Exchange routing agent's resolved-message event for a mail item in two branches. If
 * the item has an X-SEM-RECIPIENT-ADDRESS-COUNT property, each indexed version of stored addresses
 * and content is read, its recipients are matched and forked off, and the content is written to
 * the item. Otherwise, while the remote engine runs and X-SEM-PROCESSED is absent, outbound
 * toolbar settings mails are sent over IPC and deleted, TNEF mail gets an internal-email MAPI
 * property, and other mail goes to the remote filter. The filter result deletes the item, rewrites
 * its content, or expands recipients, stores those indexed properties and defers it.
 */
using System;
using System.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC.Client;
using Microsoft.Exchange.Data.ContentTypes.Tnef;
using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;
using Microsoft.Exchange.Data.Transport.Smtp;
using Microsoft.Exchange.Data;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;
using System.Collections.Generic;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Agents.Routing
{
    /// <summary>
    /// Routing agent' OnResolvedMessage event handler.
    /// </summary>
    static internal class RoutingAgentResolvedMessageHandler
    {
        /// <summary>
        /// Error message when recipient doesn't accept mail.
        /// </summary>
        private static readonly SmtpResponse ABORT_RECIPIENT_SMTP_RESPONSE =
              new SmtpResponse("250", "2.1.5", "SEM processing ; delivery aborted");

        /// <summary>
        /// Error message after outgoing recipients modification.
        /// </summary>
        private static readonly SmtpResponse CONTENT_MODIFIED_SMTP_RESPONSE =
            new SmtpResponse("250", "2.1.5", "SEM processing ; mail modified");

        /// <summary>
        /// Error message after outgoing recipients list modification.
        /// </summary>
        private static readonly SmtpResponse RECIPIENT_LIST_MODIFIED_SMTP_RESPONSE =
            new SmtpResponse("250", "2.1.5", "SEM processing ; recipient list modified");

        /// <summary>
        /// Handles the ony resolved event of the routing agent.
        /// </summary>
        /// <param name="source">Transport source.</param>
        /// <param name="args">Transport source arguments.</param>
        internal static void ProcessMessage(ResolvedMessageEventSource source, QueuedMessageEventArgs args)
        {
            // Exceptions thrown anywhere in the body are caught below; changes already made to the
            // item before the throw, such as removed properties or a fork, are not undone.
            try
            {
                #region Forking Messages

                MailItem mailItem = args.MailItem;
                object recipientAddressCount;
                // In this handler the count is written by the expansion step further down,
                // together with three keys for each index 0..count-1; its presence selects this
                // fork branch and bypasses the X-SEM-PROCESSED check entirely.
                if (mailItem.Properties.TryGetValue("X-SEM-RECIPIENT-ADDRESS-COUNT", out recipientAddressCount))
                {
                    // The stored value is the int fildterResultCount; a count of 2 visits indexes
                    // 0 and 1, and a count of 0 visits none.
                    for (int i = 0, j = Convert.ToInt32(recipientAddressCount); i != j; i++)
                    {
                        object recipientAddresses;
                        object recipientEmailIndex;
                        object recipientEmail;
                        // All three keys must exist for index i; if any one is missing, that
                        // version is skipped and its other keys stay on the item.
                        if (mailItem.Properties.TryGetValue("X-SEM-RECIPIENT-ADDRESS" + i, out recipientAddresses) &&
                            mailItem.Properties.TryGetValue("X-SEM-RECIPIENT-ADDRESS-EML-INDEX" + i, out recipientEmailIndex) &&
                            mailItem.Properties.TryGetValue("X-SEM-RECIPIENT-EML" + i, out recipientEmail))
                        {
                            List<RoutingAddress> recipientRoutingAddress = 
                                recipientAddresses as List<RoutingAddress>;
                            List<int> recipientEmailIndexList = recipientEmailIndex as List<int>;
                            byte[] recipientEmailContent = recipientEmail as byte[];
                            // The 'as' casts give null for values of another type, so a wrong
                            // type, a null value or an empty list or byte array skips the version
                            // just like a missing key.
                            if (recipientRoutingAddress != null &&
                                recipientRoutingAddress.Count != 0 &&
                                recipientEmailIndexList != null &&
                                recipientEmailIndexList.Count != 0 &&
                                recipientEmailContent != null &&
                                recipientEmailContent.Length != 0)
                            {
                                // Each stored address is matched against the current envelope
                                // recipients, and stored addresses no longer on the item add
                                // nothing; for example stored [b, c] against recipients [a, b]
                                // gives [b].
                                List<EnvelopeRecipient> recipients = new List<EnvelopeRecipient>(recipientRoutingAddress.Count);
                                foreach (RoutingAddress recipientAddress in recipientRoutingAddress)
                                {
                                    foreach (EnvelopeRecipient recipient in mailItem.Recipients)
                                    {
                                        // CompareTo equal to zero counts as a match; the break
                                        // stops at the first matching envelope recipient, so each
                                        // stored address adds at most one recipient.
                                        if (recipient.Address.CompareTo(recipientAddress) == 0)
                                        {
                                            recipients.Add(recipient);
                                            break;
                                        }
                                    }
                                }
                                // When none of the stored addresses is still a recipient, the
                                // three keys are kept and no content is written for this version.
                                if (recipients.Count != 0)
                                {
                                    // The keys for version i are removed before the fork and the
                                    // write, so a later pass over the same item finds them missing
                                    // and skips this version.
                                    mailItem.Properties.Remove("X-SEM-RECIPIENT-ADDRESS" + i);
                                    mailItem.Properties.Remove("X-SEM-RECIPIENT-ADDRESS-EML-INDEX" + i);
                                    mailItem.Properties.Remove("X-SEM-RECIPIENT-EML" + i);
                                    // When these are all the recipients on the item, no fork is
                                    // needed and the content is replaced in place.
                                    if (recipients.Count != mailItem.Recipients.Count)
                                    {
                                        source.Fork(recipients);
                                    }
                                    Stream mimeWriteStream = null;
                                    try
                                    {
                                        // The stored bytes replace the item's MIME content through
                                        // its write stream; the finally block closes and disposes
                                        // the stream even when Write throws.
                                        mimeWriteStream = mailItem.GetMimeWriteStream();
                                        mimeWriteStream.Write(recipientEmailContent, 0, recipientEmailContent.Length);
                                    }
                                    finally
                                    {
                                        if (mimeWriteStream != null)
                                        {
                                            mimeWriteStream.Close();
                                            mimeWriteStream.Dispose();
                                            mimeWriteStream = null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (!mailItem.Properties.ContainsKey("X-SEM-PROCESSED"))
                {
                    // Check if the remote engine is running.
                    bool engineIsRunning = TransportRegistrationConfiguration.IsRemoteEngineRunning;
                    // When the remote engine is not running, the item passes through this handler
                    // unchanged and is not marked X-SEM-PROCESSED.
                    if (engineIsRunning)
                    {
                        // Email filter.
                        #region Get MIME TNEF part
                        //
                        // Exchange wraps email part, so we need to recognize mail type.
                        //
                        // If there is a TNEF part ; mark it as an internal email.
                        MimePart tnefMimePart = mailItem.Message.TnefPart;
                        // Only items with a TNEF part take this branch; they are checked for
                        // toolbar settings mail and get the internal-email property, but are not
                        // sent to the remote filter here.
                        if (tnefMimePart != null)
                        {
                            #region Configuration email handling
                            
                            // In case toolbar setting email is received, process it and stop routing.
                            if (UserOutlookToolbarConfigurationMailHandler.IsToolbarConfigurationSubject(mailItem.Message.Subject) ||
                                UserOutlookToolbarConfigurationMailHandler.IsToolbarConfigurationSubject_WithAttachment(mailItem.Message.Subject))
                            {
                                // ProcessToolbarMail returns true only after it has sent an
                                // outbound settings command over IPC and deleted the item; on
                                // false the TNEF rewrite below still runs.
                                if (ProcessToolbarMail(source, mailItem))
                                {
                                    // Toolbar setting update messages are processed and no more routing or 
                                    // filterig is nessesary. 
                                    return;
                                }
                            }

                            #endregion

                            // Both are declared outside the try so the finally can close whichever
                            // of them was created before a failure.
                            TnefReader reader = null;
                            TnefWriter writer = null;
                            try
                            {
                                reader = new TnefReader(tnefMimePart.GetContentReadStream());
                                // The writer targets the same part's content write stream with the
                                // part's own transfer encoding and the reader's attachment key, so
                                // the rewritten TNEF replaces that part's content;
                                // NoStandardAttributes stops the writer adding its own attributes.
                                writer = new TnefWriter(
                                    tnefMimePart.GetContentWriteStream(
                                        tnefMimePart.ContentTransferEncoding), reader.AttachmentKey, 0, TnefWriterFlags.NoStandardAttributes);
                                // Attributes are copied in their original order; only the MAPI
                                // properties attribute is rebuilt, by copying all its properties
                                // and then appending one more.
                                while (reader.ReadNextAttribute())
                                {
                                    if (reader.AttributeTag == TnefAttributeTag.MapiProperties)
                                    {
                                        writer.StartAttribute(TnefAttributeTag.MapiProperties, TnefAttributeLevel.Message);
                                        writer.WriteAllProperties(reader.PropertyReader);
                                        // The constant is above int.MaxValue, so unchecked is
                                        // needed to reinterpret its bits as a negative int for
                                        // TnefPropertyTag.
                                        int propertyId = unchecked((int)0x8000000B);
                                        #region Store is internal email property.
                                        // The appended property is the named property
                                        // SEMIsInternalEmail in the SEMNamespace property set,
                                        // written after the copied ones with the value true.
                                        writer.StartProperty(
                                            new TnefPropertyTag(propertyId),
                                            EWSMapiPropertyDefinitions.SEMNamespace,
                                            "SEMIsInternalEmail");
                                        writer.WritePropertyValue(true);
                                        #endregion
                                    }
                                    else
                                    {
                                        // Any other attribute is copied unchanged by
                                        // WriteAttribute from the reader's current position.
                                        writer.WriteAttribute(reader);
                                    }
                                }
                            }
                            finally
                            {
                                // Flush then Close push any buffered TNEF output into the part;
                                // the null checks cover a failure while creating either object,
                                // and the writer is finished before the reader is closed.
                                if (writer != null)
                                {
                                    writer.Flush();
                                    writer.Close();
                                    writer = null;
                                }
                                if (reader != null)
                                {
                                    reader.Close();
                                    reader = null;
                                }
                            }
                        }
                            #endregion MIME TNEF part
                        else
                        {
                            #region Configuration email handling
                            string mailSubject = mailItem.Message.Subject;
                            // The subject tests are evaluated first and && calls
                            // ProcessToolbarMail only when one matches; a non-matching mail, or
                            // one it returns false for, falls through to scanning.
                            if ((UserOutlookToolbarConfigurationMailHandler.IsToolbarConfigurationSubject(mailSubject) ||
                                UserOutlookToolbarConfigurationMailHandler.IsToolbarConfigurationSubject_WithAttachment(mailSubject)) &&
                                ProcessToolbarMail(source, mailItem))
                            {
                                // Toolbar setting update messages are processed and no more routing or 
                                // filterig is nessesary. 
                                return;
                            }
                            #endregion

                            // It is mail we need to filter and check for spam.
                            #region Email Scanning
                            if (!mailItem.Properties.ContainsKey("X-PellaLor-UPID") && mailItem.Recipients.Count != 0)
                            {
                                // The scan is skipped for items carrying X-PellaLor-UPID or having
                                // no recipients.
                                PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes.Sender sender =
                                    new Sender(mailItem.FromAddress.LocalPart + '@' + mailItem.FromAddress.DomainPart);
                                // Sender and recipients are sent as plain local@domain strings;
                                // recipientList keeps the order of mailItem.Recipients, which is
                                // why the filter's recipient indexes are later used as positions
                                // in mailItem.Recipients.
                                RecipientList recipientList = new RecipientList(mailItem.Recipients.Count);
                                foreach (EnvelopeRecipient recipient in mailItem.Recipients)
                                {
                                    recipientList.Add(recipient.Address.LocalPart + '@' + recipient.Address.DomainPart);
                                }

                                uint mailContext;
                                // The first IPC call decides whether this sender and recipient set
                                // needs filtering and returns a mailContext that ties the second
                                // call to it; on false the item is left unmarked and unchanged.
                                if (IPCClientInteractionFactory<
                                        IEventSinkInteraction,
                                        IPCEventSinkClientInteractionConfiguration,
                                        IPCEventSinkClientInteraction>.Current.EventSinkShouldFilterEmail(
                                    sender, recipientList, out mailContext))
                                {
                                    // These X-SEM-EXTERNAL_* properties are only read here, never
                                    // written in this handler.
                                    MailFilterSenderData senderDatas = new MailFilterSenderData();
                                    object property;
                                    // Each optional property fills one field of senderDatas; a
                                    // missing key leaves the field unset, and a value of another
                                    // type becomes null through 'as'.
                                    if (mailItem.Properties.TryGetValue("X-SEM-EXTERNAL_SENDERIP", out property))
                                    {
                                        senderDatas.SenderIPAddress = property as System.Net.IPAddress;
                                    }
                                    if (mailItem.Properties.TryGetValue("X-SEM-EXTERNAL_HELO", out property))
                                    {
                                        senderDatas.HeloName = property as string;
                                    }
                                    if (mailItem.Properties.TryGetValue("X-SEM-EXTERNAL_MAILFROM", out property))
                                    {
                                        string mailFrom = property as string;
                                        // An empty or null MAIL FROM value is skipped; otherwise
                                        // it is trimmed, converted to an address and split before
                                        // being stored.
                                        if (!string.IsNullOrEmpty(mailFrom))
                                        {
                                            senderDatas.MailFrom = MailStrategy.SplitEmailAddress(
                                            MailStrategy.ConvertToEmailAddress(mailFrom.Trim()));
                                        }
                                    }

                                    EventSinkFilterResult filterResult;
                                    // The whole MIME content goes with mailContext and the sender
                                    // data; only a true return marks the item and applies
                                    // filterResult.
                                    if (IPCClientInteractionFactory<
                                            IEventSinkInteraction,
                                            IPCEventSinkClientInteractionConfiguration,
                                            IPCEventSinkClientInteraction>.Current.EventSinkFilterEmail(
                                        mailContext, GetMimeContent(mailItem), senderDatas, out filterResult))
                                    {
                                        // The marker is checked only by key, so its value is null;
                                        // it stops the else-if branch from filtering this item
                                        // again, while items carrying the count key still reach
                                        // the fork branch first.
                                        mailItem.Properties.Add("X-SEM-PROCESSED", null);
                                        if (filterResult != null)
                                        {
                                            // With three recipients, three abort indexes delete
                                            // the item, three unmodified recipients make the
                                            // else-if false so nothing changes, and any other mix
                                            // is handled inside.
                                            if (filterResult.AbortRecipientIndex.Count == recipientList.Count)
                                            {
                                                // All recipients doesn't accept mail.
                                                source.Delete();
                                            }
                                            else if (filterResult.UnmodifiedMailRecipient.Count != recipientList.Count)
                                            {
                                                // At least one recipient doesn't accept mail.
                                                // At least one recipient needs a content modification.
                                                if (filterResult.AbortRecipientIndex.Count == 0 &&
                                                    filterResult.UnmodifiedMailRecipient.Count == 0 &&
                                                    filterResult.FilterResult.Count == 1)
                                                {
                                                    // This case is no aborts, no unmodified recipients
                                                    // and exactly one content version, so every
                                                    // recipient gets the same new content; it replaces
                                                    // the MIME content in place with no expansion or
                                                    // defer.
                                                    Stream writeStream = null;
                                                    try
                                                    {
                                                        // 0 abort ; 1 modified ; mail content modification only.
                                                        byte[] eml = filterResult.FilterResult[0].Eml;
                                                        writeStream = mailItem.GetMimeWriteStream();
                                                        writeStream.Write(eml, 0, eml.Length);
                                                    }
                                                    finally
                                                    {
                                                        if (writeStream != null)
                                                        {
                                                            writeStream.Close();
                                                            writeStream.Dispose();
                                                            writeStream = null;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Otherwise every recipient the filter names gets
                                                    // one expansion entry, and the indexes in each list
                                                    // are positions in mailItem.Recipients.
                                                    List<RecipientExpansionInfo> forkRecipientList =
                                                        new List<RecipientExpansionInfo>(recipientList.Count);
                                                    for (int index = 0, count = filterResult.AbortRecipientIndex.Count;
                                                         index != count; index++)
                                                    {
                                                        EnvelopeRecipient recipient =
                                                            mailItem.Recipients[filterResult.AbortRecipientIndex[index]];
                                                        // An empty RoutingAddress array as the expansion
                                                        // target leaves this recipient with no addresses,
                                                        // with the abort response attached.
                                                        forkRecipientList.Add(
                                                            new RecipientExpansionInfo(
                                                                recipient, new RoutingAddress[0],
                                                                ABORT_RECIPIENT_SMTP_RESPONSE));
                                                    }
                                                    // Unmodified recipients expand to their own address,
                                                    // as separate entries so each carries the
                                                    // list-modified response.
                                                    for (int index = 0, count = filterResult.UnmodifiedMailRecipient.Count;
                                                         index != count; index++)
                                                    {
                                                        EnvelopeRecipient recipient =
                                                            mailItem.Recipients[filterResult.UnmodifiedMailRecipient[index]];
                                                        forkRecipientList.Add(
                                                            new RecipientExpansionInfo(
                                                                recipient,
                                                                new RoutingAddress[1] { recipient.Address },
                                                                RECIPIENT_LIST_MODIFIED_SMTP_RESPONSE));
                                                    }
                                                    // Example: recipients [a, b, c], AbortRecipientIndex
                                                    // [0], UnmodifiedMailRecipient [1], one FilterResult
                                                    // with RecipientIndexes [2]; forkRecipientList gets
                                                    // a with no addresses and b, c with their own, and
                                                    // the item gains X-SEM-RECIPIENT-EML0,
                                                    // X-SEM-RECIPIENT-ADDRESS0 = [c],
                                                    // X-SEM-RECIPIENT-ADDRESS-EML-INDEX0 = [0] and a
                                                    // count of 1.
                                                    int fildterResultCount = filterResult.FilterResult.Count;
                                                    if (fildterResultCount != 0)
                                                    {
                                                        // New lists are made for each index, so index k
                                                        // stores only the recipients of version k; the
                                                        // fork-time match keeps only those still on the item.
                                                        for (int index = 0; index != fildterResultCount; index++)
                                                        {
                                                            List<RoutingAddress> recipientRoutingAddress =
                                                                new List<RoutingAddress>();
                                                            List<int> recipientEmailIndex =
                                                                new List<int>();
                                                            // Keys use the FilterResult index as suffix,
                                                            // matching the 0..count-1 range the fork branch
                                                            // reads back.
                                                            mailItem.Properties.Add(
                                                                "X-SEM-RECIPIENT-EML" + index,
                                                                filterResult.FilterResult[index].Eml);

                                                            for (int recipientIndex = 0,
                                                                     recipientCount =
                                                                     filterResult.FilterResult[index].
                                                                     RecipientIndexes.Count;
                                                                 recipientIndex != recipientCount; recipientIndex++)
                                                            {
                                                                // Each recipient of version index gets a
                                                                // content-modified expansion to its own address and
                                                                // is recorded with that version index for the fork
                                                                // branch.
                                                                EnvelopeRecipient recipient =
                                                                    mailItem.Recipients[
                                                                        filterResult.FilterResult[index].
                                                                            RecipientIndexes[recipientIndex]];
                                                                forkRecipientList.Add(
                                                                    new RecipientExpansionInfo(
                                                                        recipient,
                                                                        new RoutingAddress[1] {recipient.Address},
                                                                        CONTENT_MODIFIED_SMTP_RESPONSE));
                                                                recipientRoutingAddress.Add(recipient.Address);
                                                                recipientEmailIndex.Add(index);
                                                            }
                                                            mailItem.Properties.Add(
                                                                "X-SEM-RECIPIENT-ADDRESS" + index,
                                                                recipientRoutingAddress);
                                                            mailItem.Properties.Add(
                                                                "X-SEM-RECIPIENT-ADDRESS-EML-INDEX" + index,
                                                                recipientEmailIndex);
                                                        }
                                                        // The count is added only when at least one content
                                                        // version exists, so a result with only aborted and
                                                        // unmodified recipients expands recipients without
                                                        // leaving anything for the fork branch.
                                                        mailItem.Properties.Add(
                                                            "X-SEM-RECIPIENT-ADDRESS-COUNT", fildterResultCount);
                                                    }

                                                    // Recipients are expanded first, then the item is
                                                    // deferred with zero delay; the indexed properties
                                                    // added above are the input the fork branch at the
                                                    // top of this method reads.
                                                    source.ExpandRecipients(forkRecipientList);
                                                    source.Defer(TimeSpan.Zero);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Logging goes over the same IPC client, so it is tried only while the remote
                // engine runs; an exception from logging is dropped, and the original exception is
                // not rethrown.
                if (TransportRegistrationConfiguration.IsRemoteEngineRunning)
                {
                    try
                    {
                        IPCClientInteractionFactory<IEventSinkInteraction, IPCEventSinkClientInteractionConfiguration, IPCEventSinkClientInteraction>.Current.LogException(ex);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Handles the toolbar configuration mails.
        /// </summary>
        /// <param name="source">Transport source.</param>
        /// <param name="mailItem">Mail item to handle.</param>
        /// <returns>
        /// true if mail is an outbound toolbar configuration mail, which is handled and deleted,
        /// otherwise false.
        /// </returns>
        private static bool ProcessToolbarMail(ResolvedMessageEventSource source, MailItem mailItem)
        {
            // An empty MIME content returns false without parsing.
            byte[] eml = GetMimeContent(mailItem);
            if (eml.Length != 0)
            {
                // The content is parsed into a Mail object that is disposed on every path out of
                // the using block, including the early returns.
                using (Mail result = new Mail(eml))
                {
                    // Attachment-style settings mails are tested first; only when that test fails
                    // is the text body checked for body-style settings, so one mail is never
                    // handled both ways.
                    if (UserOutlookToolbarConfigurationMailHandler.IsToolbarConfigurationMail_WithAttachment(result))
                    {
                        List<ParsedToolbarCommand> parsedCommandList;
                        List<string> xmlAttachementList;
                        if (UserOutlookToolbarConfigurationMailHandler.
                            ParseConfigurationMailToolbar_WithAttachment(result, out xmlAttachementList, out parsedCommandList))
                        {
                            // Only the first parsed command's direction decides; any other
                            // direction leaves the item in place and returns false.
                            if (parsedCommandList[0].Direction == ToolbarCommandDirectionEnum.Outbound)
                            {
                                PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes.Sender sender =
                                new Sender(mailItem.FromAddress.LocalPart + '@' + mailItem.FromAddress.DomainPart);
                                RecipientList recipientList = new RecipientList(mailItem.Recipients.Count);
                                foreach (EnvelopeRecipient recipient in mailItem.Recipients)
                                {
                                    recipientList.Add(recipient.Address.LocalPart + '@' + recipient.Address.DomainPart);
                                }
                                // With no XML attachments only the first parsed command is sent;
                                // otherwise all attachments and all commands go together, both
                                // tagged V4.
                                if (xmlAttachementList.Count == 0)
                                {
                                    IPCClientInteractionFactory<
                                        IEventSinkInteraction,
                                        IPCEventSinkClientInteractionConfiguration,
                                        IPCEventSinkClientInteraction>.Current.EventSinkFilterToolbarConfigurationEmail(
                                        sender, recipientList, parsedCommandList[0], ToolbarSettingsVersionTypeEnum.V4);
                                }
                                else
                                {
                                    IPCClientInteractionFactory<
                                        IEventSinkInteraction,
                                        IPCEventSinkClientInteractionConfiguration,
                                        IPCEventSinkClientInteraction>.Current.EventSinkFilterToolbarConfigurationEmail(
                                        sender, recipientList, xmlAttachementList, parsedCommandList, ToolbarSettingsVersionTypeEnum.V4);
                                }
                                // An outbound settings mail is consumed here and never delivered;
                                // other directions, and mails that fail to parse, are kept and
                                // handled as ordinary mail.
                                source.Delete();
                                return true;
                            }
                        }
                    }
                    else
                    {
                        string mailText = result.TextBody;
                        if (UserOutlookToolbarConfigurationMailHandler.IsToolbarConfigurationBody(mailText))
                        {
                            ParsedToolbarCommand parsedCommand;
                            // Body-style settings carry a single command and are sent tagged V3
                            // after the same outbound check.
                            if (UserOutlookToolbarConfigurationMailHandler.ParseConfigurationMailToolbar_WithBody(mailText, out parsedCommand))
                            {
                                if (parsedCommand.Direction == ToolbarCommandDirectionEnum.Outbound)
                                {
                                    PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes.Sender sender =
                                new Sender(mailItem.FromAddress.LocalPart + '@' + mailItem.FromAddress.DomainPart);
                                    RecipientList recipientList = new RecipientList(mailItem.Recipients.Count);
                                    foreach (EnvelopeRecipient recipient in mailItem.Recipients)
                                    {
                                        recipientList.Add(recipient.Address.LocalPart + '@' + recipient.Address.DomainPart);
                                    }
                                    IPCClientInteractionFactory<
                                        IEventSinkInteraction,
                                        IPCEventSinkClientInteractionConfiguration,
                                        IPCEventSinkClientInteraction>.Current.EventSinkFilterToolbarConfigurationEmail(
                                        sender, recipientList, parsedCommand, ToolbarSettingsVersionTypeEnum.V3);
                                    source.Delete();
                                    return true;
                                }
                            }
                        }
                    }

                }
            }
            // Reached for empty content, non-settings mail, a parse failure or a non-outbound
            // direction; the caller then continues its normal processing.
            return false;
        }

        /// <summary>
        /// Gets mime content from MailItem.
        /// </summary>
        /// <param name="mailItem">MailItem to get Mime content from.</param>
        /// <returns>Returns MailItem Mime content.</returns>
        internal static byte[] GetMimeContent(MailItem mailItem)
        {
            Stream readStream = null;
            try
            {
                // The whole message is read into one array sized from the stream length; a length
                // above int.MaxValue makes Convert.ToInt32 throw OverflowException.
                readStream = mailItem.GetMimeReadStream();
                int offset = 0;
                int count = Convert.ToInt32(readStream.Length);
                byte[] buffer = new byte[count];
                // Read may return fewer bytes than asked, so the loop advances offset and lowers
                // count until the array is full; a 10-byte stream read as 6 then 4 ends at offset
                // 10, count 0.
                while (count != 0)
                {
                    int read = readStream.Read(buffer, offset, count);
                    if (read > 0)
                    {
                        offset += read;
                        count -= read;
                    }
                }
                // A zero-length stream skips the loop and returns an empty array, which
                // ProcessToolbarMail treats as nothing to process.
                return buffer;
            }
            finally
            {
                // The finally closes and disposes the stream on both the return path and an
                // exception path.
                if (readStream != null)
                {
                    readStream.Close();
                    readStream.Dispose();
                    readStream = null;
                }
            }
        }
    }
}
