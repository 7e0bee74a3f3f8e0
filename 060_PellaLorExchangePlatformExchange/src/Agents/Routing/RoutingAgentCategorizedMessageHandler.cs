/*
 * Handles the routing agent's categorized-message event. While the remote engine reports running,
 * it gathers the addresses of recipients with one particular outbound delivery method and sends
 * them, with the sender's address, through the shared IPC event-sink client. Any error goes to
 * that client's exception log instead.
 */
namespace PellaLor.Exchange.Platform.Exchange.Transport.Agents.Routing {
    using System;
    using System.Collections.Generic;
    using PellaLor.Common.Platform.IPC.Client;
    using PellaLor.Enterprise.Platform.IIS.SMTP;
    using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
    using PellaLor.Enterprise.Platform.IIS.SMTP.IPC.Client;
    using Microsoft.Exchange.Data.Transport.Routing;

    internal static class RoutingAgentCategorizedMessageHandler
    {
        internal static void CategorizedMessageInternal(CategorizedMessageEventSource source, QueuedMessageEventArgs args)
        {
            try
            {
                // While the remote engine is down, the handler returns at once and makes no IPC
                // call.
                if (EngineStateVerificator.IsRemoteEngineRunning == false)
                {
                    return;
                }

                var message = args.MailItem;
                var recipientList = new List<string>(message.Recipients.Count);
                foreach (var recipient in message.Recipients)
                {
                    // Only recipients whose delivery method equals enum value 3 are kept.
                    if (recipient.OutboundDeliveryMethod != (Microsoft.Exchange.Data.Transport.DeliveryMethod)3)
                    {
                        continue;
                    }

                    recipientList.Add(string.Concat(recipient.Address.LocalPart, '@', recipient.Address.DomainPart));
                }

                // No notification is sent when no recipient matched.
                if (recipientList.Count > 0)
                {
                    var sender = string.Concat(
                        message.FromAddress.LocalPart, '@', message.FromAddress.DomainPart);
                    IPCClientInteractionFactory<IEventSinkInteraction, IPCEventSinkClientInteractionConfiguration, IPCEventSinkClientInteraction>.
                        Current.EventSinkOutboundEmailNotifyAboutRecipientList(sender, recipientList.ToArray());
                }
            }
            catch (Exception ex)
            {
                // Checked again here, so errors raised while the engine is down are dropped
                // without logging.
                if (EngineStateVerificator.IsRemoteEngineRunning == false)
                {
                    return;
                }

                // A failure while logging is swallowed, so it does not leave the handler.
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
}
