/*
 * Routes each resolved message either to toolbar configuration handling or to inbound scanning. It
 * applies the same resume, system-message, mail-modification and "X-SEM-PROCESSED" checks as the
 * categorized handler, and acts only while the remote engine runs. The message then splits on its
 * TNEF part. With one, the TNEF content type is checked and toolbar mails are handled, but
 * recipients are never passed to scanning. Without one, a toolbar mail is tried first and anything
 * else goes to HandlerHelper.ProcessMail as Inbound with every recipient. ProcessToolbarMail
 * parses the MIME content, forwards the parsed command over IPC and deletes the message when it
 * succeeds.
 */
using System;
using System.Collections.Generic;

using Microsoft.Exchange.Data.ContentTypes.Tnef;
using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;

using PellaLor.Common;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC.Client;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;
using PellaLor.Exchange.Platform.Exchange.Server;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Agents.Routing.Handlers
{
    /// <summary>
    /// Hanle Exchange transport OnRoutingResolvedMessage
    /// </summary>
    internal static class ResolvedMessageHandler
    {
        internal static void ProcessMessage(ResolvedMessageEventSource source, Microsoft.Exchange.Data.Transport.Routing.QueuedMessageEventArgs args, Action asyncResumeDelegate)
        {
            try
            {
                // Called before any check so it runs on every path, including the early returns
                // and exceptions.
                if (asyncResumeDelegate != null) { asyncResumeDelegate(); }

                var mailItem = args.MailItem;
                if (mailItem.Message.IsSystemMessage) return;

                var properties = mailItem.Properties;
                // True means the message is already dealt with, so nothing below runs.
                if (HandlerHelper.HandleMailModifications<ResolvedMessageEventSource>(mailItem, properties, source, args)) return;

                // A marked message is skipped entirely here; unlike the categorized handler, no
                // AddNoSCL call is made for it.
                if (!properties.ContainsKey("X-SEM-PROCESSED"))
                {
                    // we need the Engine up and running to process emails
                    bool isRemoteEngineRunning = TransportRegistrationConfiguration.IsRemoteEngineRunning;
                    if (isRemoteEngineRunning)
                    {   // Checking if this is PellaLor specific configuration mail to toobar

                        MimePart tnefPart = mailItem.Message.TnefPart;
                        if (tnefPart != null)
                        {
                            TnefReader TnefContentReader = null;
                            try
                            {
                                // The reader is opened only to test the content type, and the
                                // finally block closes it, also when the method returns from
                                // inside the try.
                                TnefContentReader = new TnefReader(tnefPart.GetContentReadStream());
                                if (!HandlerHelper.HasCorrectTnefContentType(TnefContentReader))
                                {
                                    // A TNEF part with the wrong content type gets the marker and
                                    // ends processing, before any toolbar or recipient handling.
                                    properties.Add("X-SEM-PROCESSED", null);
                                    return;
                                }
                            }finally
                            {
                                if (TnefContentReader != null)
                                {
                                    TnefContentReader.Close();
                                    TnefContentReader = null;
                                }
                            }

                            // Either subject form sends the message to ProcessToolbarMail. If that
                            // returns false, the TNEF branch ends here without recipients being
                            // passed to ProcessMail.
                            if (UserOutlookToolbarConfigurationMailHandler.IsToolbarConfigurationSubject(mailItem.Message.Subject) || UserOutlookToolbarConfigurationMailHandler.IsToolbarConfigurationSubject_WithAttachment(mailItem.Message.Subject))
                            {
                                try
                                {
                                    if (ProcessToolbarMail(source, mailItem)) return;
                                }
                                finally
                                {
                                    // The count is reset whether ProcessToolbarMail returned true,
                                    // returned false or threw; a throw still reaches the outer
                                    // catch.
                                    ExchangeIPCUnresponsiveExceptionManager.ResetUnresponsiveCount();
                                }
                            }
                        }
                        else // no attachment
                        {

                            // Checking if this is PellaLor specific configuration mail to toobar
                            if (UserOutlookToolbarConfigurationMailHandler.IsToolbarConfigurationSubject(mailItem.Message.Subject) || UserOutlookToolbarConfigurationMailHandler.IsToolbarConfigurationSubject_WithAttachment(mailItem.Message.Subject))
                            {
                                // Unlike in the TNEF branch, a handled toolbar mail here also gets
                                // the marker before returning, and an unhandled one falls through
                                // to ordinary inbound scanning.
                                if (ProcessToolbarMail(source, mailItem))
                                {
                                    properties.Add("X-SEM-PROCESSED", null);
                                    return;
                                }
                            }



                            var recipients = mailItem.Recipients;
                            var count = recipients.Count;
                            // A message with no recipients is neither scanned nor counted.
                            if (count != 0)
                            {


                                var recipientsToBeProcessed = new RecipientList(count);
                                // Every recipient is taken, with no delivery method filter, and
                                // each is paired with its original recipient string.
                                for (int i = 0; i != count; ++i)
                                {
                                    var recipient = recipients[i];
                                    string orignalrecipient = recipient.OriginalRecipient;
                                    if (orignalrecipient != null && Functions.StringStartsWith(orignalrecipient, "rfc822;", true))
                                    {
                                        orignalrecipient = orignalrecipient.Substring(7);
                                    }
                                    recipientsToBeProcessed.Add(HandlerHelper.ToSMTPAddress(recipient.Address), orignalrecipient);
                                }
                          

                                bool IsProcessed;
                                // Direction is always Inbound on this path, whatever the message's
                                // actual origin.
                                HandlerHelper.ProcessMail<ResolvedMessageEventSource>(mailItem, properties, MailDirectionEnum.Inbound, recipientsToBeProcessed, source, args, out IsProcessed);
                                ExchangeIPCUnresponsiveExceptionManager.ResetUnresponsiveCount();
                            
                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                HandlerHelper.HandleException(ex);
            }
        }



        /// <summary>
        /// Process toolbar configuration mail
        /// </summary>
        /// <param name="source">Source of the event</param>
        /// <param name="mailItem">Agruments of the event</param>
        /// <returns>True if the toolbar is completed</returns>
        private static bool ProcessToolbarMail(ResolvedMessageEventSource source, MailItem mailItem)
        {
            // Null or empty MIME content yields false, so the caller goes on to treat the message
            // as ordinary mail.
            var bytes = HandlerHelper.GetMimeContent(mailItem);
            if ((bytes != null) && (bytes.Length != 0))
            {
                using (var smtpMessage = new Mail(bytes))
                {
                    // The attachment form is checked first, and the text body is tested for the
                    // body form only when that check fails.
                    if (UserOutlookToolbarConfigurationMailHandler.IsToolbarConfigurationMail_WithAttachment(smtpMessage))
                    {
                        //if it has data attachment
                        List<string> dataAttachments;
                        List<ParsedToolbarCommand> toolbarInfo;
                        // Only the first parsed command's direction is checked, and it must be
                        // Client for the mail to be consumed.
                        if ((UserOutlookToolbarConfigurationMailHandler.ParseConfigurationMailToolbar_WithAttachment(smtpMessage, out dataAttachments, out toolbarInfo))
                            && (toolbarInfo[0].Direction == ToolbarCommandDirectionEnum.Client))
                        {
                            var raddress = mailItem.FromAddress;
                            var smtpSender = new Sender(raddress.LocalPart + "@" + raddress.DomainPart);

                            // All envelope recipients are included here, as local part and domain
                            // only, not the original recipients used for scanning.
                            var emailAddresses = new RecipientList(mailItem.Recipients.Count);
                            foreach (var recipient in mailItem.Recipients)
                            {
                                raddress = recipient.Address;
                                emailAddresses.Add(raddress.LocalPart + "@" + raddress.DomainPart);
                            }



                            // With no data attachments, only the first command is sent; otherwise
                            // every attachment and the full command list go over IPC. Both calls
                            // use Version2.
                            if (dataAttachments.Count == 0)
                            {
                                IPCClientInteractionFactory<IEventSinkInteraction, IPCEventSinkClientInteractionConfiguration, IPCEventSinkClientInteraction>.Current.EventSinkFilterToolbarConfigurationEmail(smtpSender, emailAddresses, toolbarInfo[0], ToolbarSettingsVersionTypeEnum.Version2);
                            }
                            else
                            {
                                IPCClientInteractionFactory<IEventSinkInteraction, IPCEventSinkClientInteractionConfiguration, IPCEventSinkClientInteraction>.Current.EventSinkFilterToolbarConfigurationEmail(smtpSender, emailAddresses, dataAttachments, toolbarInfo, ToolbarSettingsVersionTypeEnum.Version2);
                            }

                            //delete the configEmail
                            source.Delete();
                            // True tells the caller the message was consumed; by this point it has
                            // already been deleted through the event source.
                            return true;
                        }
                    }
                    else
                    {
                        //if it does not have data attachment
                        var bodystr = smtpMessage.TextBody;
                        // The body form is tried only when the mail lacks the attachment form.
                        if (UserOutlookToolbarConfigurationMailHandler.IsToolbarConfigurationBody(bodystr))
                        {
                            ParsedToolbarCommand toolbarInfo;
                            if ((UserOutlookToolbarConfigurationMailHandler.ParseConfigurationMailToolbar_WithBody(bodystr, out toolbarInfo))
                                && (toolbarInfo.Direction == ToolbarCommandDirectionEnum.Client))
                            {
                                var raddress = mailItem.FromAddress;
                                var sender = new Sender(raddress.LocalPart + "@" + raddress.DomainPart);

                                var emailAddresses = new RecipientList(mailItem.Recipients.Count);
                                foreach (var recipient in mailItem.Recipients)
                                {
                                    raddress = recipient.Address;
                                    emailAddresses.Add(raddress.LocalPart + "@" + raddress.DomainPart);
                                }

                                // The body form sends a single command as Version1, in contrast to
                                // the Version2 attachment form.
                                IPCClientInteractionFactory<IEventSinkInteraction, IPCEventSinkClientInteractionConfiguration, IPCEventSinkClientInteraction>.Current.EventSinkFilterToolbarConfigurationEmail(sender, emailAddresses, toolbarInfo, ToolbarSettingsVersionTypeEnum.Version1);
                                
                                //delete the configEmail
                                source.Delete();
                                return true;
                            }
                        }
                    }
                }
            }
            // False lets the caller handle the mail as ordinary mail, also a toolbar mail that
            // fails to parse or whose direction is not Client.
            return false;
        }
    }
}
