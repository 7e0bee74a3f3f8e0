/*
 * Decides, once Exchange has categorized a message, whether it goes to the scan engine, and hands
 * the qualifying recipients to HandlerHelper.ProcessMail. A message passes in order through the
 * resume callback, the system-message check, the mail-modification check, the "X-SEM-PROCESSED"
 * marker test and the remote engine check. Its direction then comes from whether it carries a TNEF
 * part, and one of the two configuration flags read at class load decides whether that direction
 * is scanned at all. Any exception goes to HandlerHelper.HandleException instead of back to
 * Exchange.
 */
using System;

using Microsoft.Exchange.Data.ContentTypes.Tnef;
using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;

using PellaLor.Common;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Enterprise.Platform.IIS.SMTP;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC.Client;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;
using PellaLor.Exchange.Platform.Exchange.Server;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Agents.Routing.Handlers
{
    /// <summary>
    /// Hanle Exchange transport OnRoutingCategorizedMessage
    /// </summary>
    internal static class CategorizedMessageHandler
    {
        #region Variables And Properties

        /// <summary>
        /// Captured once when the class is initialized; this handler never reads
        /// ExchangeConfiguration again, so both flags keep their first values.
        /// </summary>
        private static readonly bool ScanOutboundEmails = ExchangeConfiguration.ScanOutboundEmails;

        private static readonly bool ScanInternalEmails = ExchangeConfiguration.ScanInternalEmails;

        #endregion

        #region Functions

        /// <summary>
        /// Internal logic of OnRoutingCategorizedMessage event processing
        /// </summary>
        /// <param name="source">Source of the event</param>
        /// <param name="args">Agruments of the event</param>        
        /// <param name="asyncResumeDelegate">Action to be called after the completion. Call it to return control to Exchange</param>
        internal static void CategorizedMessageInternal(CategorizedMessageEventSource source, QueuedMessageEventArgs args, Action asyncResumeDelegate)
        {
            try
            {
                // Invoked before any check, so it runs on every path through the method, including
                // the early returns below and any exception.
                if (asyncResumeDelegate != null) { asyncResumeDelegate(); }

                var mailItem = args.MailItem;
                if (mailItem.Message.IsSystemMessage) return;

                var properties = mailItem.Properties;
                // A true result means the message has already been dealt with, so no scan follows.
                if (HandlerHelper.HandleMailModifications<CategorizedMessageEventSource>(mailItem, properties, source, args)) return;

                // A message that already carries the marker is not scanned again; the else branch
                // only applies AddNoSCL to it.
                if (!properties.ContainsKey("X-SEM-PROCESSED"))
                {
                    if (PellaLor.Enterprise.Platform.IIS.SMTP.EngineStateVerificator.IsRemoteEngineRunning)
                    {
                        MimePart tnefPart = mailItem.Message.TnefPart;
                        // Checking for source of email
                        MailDirectionEnum mailType = (tnefPart != null) ? MailDirectionEnum.Internal : MailDirectionEnum.Outbound;

                        // no need to scan internal or outbound, thus no nned to try to retrieve email check filter
                        if ((mailType == MailDirectionEnum.Internal && !ScanInternalEmails) || (mailType == MailDirectionEnum.Outbound && !ScanOutboundEmails))
                            return;

                        var  EnvelopeRecipients = mailItem.Recipients;
                        var count  = EnvelopeRecipients.Count;
                        var recipients = new RecipientList(count);
                        // A TNEF part selects Mailbox delivery, otherwise Smtp, matching the
                        // direction chosen above. For example, an internal message with three
                        // recipients, two delivered to mailboxes and one by SMTP, yields a list of
                        // two.
                        var dm = (tnefPart != null) ? DeliveryMethod.Mailbox : DeliveryMethod.Smtp;

                        for (int i = 0; i != count; ++i)
                        {
                            var recipient = EnvelopeRecipients[i];
                            if (recipient.OutboundDeliveryMethod == dm)
                            {
                                recipients.Add(HandlerHelper.ToSMTPAddress(recipient.Address));
                            }
                        }
                                           

                        // With no matching recipient, ProcessMail is skipped and the unresponsive
                        // count is left unchanged.
                        if (recipients.Count != 0)
                        {
                            bool IsProcessed;
                            HandlerHelper.ProcessMail<CategorizedMessageEventSource>(mailItem, properties, mailType, recipients, source, args, out IsProcessed);
                            // Reached only when ProcessMail returns without throwing; an exception
                            // skips the reset and goes to HandleException.
                            ExchangeIPCUnresponsiveExceptionManager.ResetUnresponsiveCount();
                        }
                    }
                }
                else
                {
                    HandlerHelper.AddNoSCL(mailItem);
                }
            }
            
            catch (Exception ex)
            {
                HandlerHelper.HandleException(ex);
            }
               }
        #endregion
    }
}
