/*
 * Creates the gateway's per-message filter transaction, either through the constructor or by
 * reusing an object through Initialize. Both paths stamp the mail direction on the mail itself and
 * pass the mail's sender IP address and a fixed false flag to the base.
 */
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.MailGateway.Net.Mail;
using PellaLor.Enterprise.Processing;
using PellaLor.Common.Core.Mail;

namespace PellaLor.MailGateway.Processing
{
    /// <summary>
    /// Class for the messages transaction informationen.
    /// 
    /// </summary>
    internal sealed class MailGatewayProcessingTransaction : EnterpriseMailTransaction
    {
        /// <summary>
        /// Internal contructor
        /// </summary>
        internal MailGatewayProcessingTransaction(IInboundMail mail, byte[] mailSignature, string mailFrom, string mailTo
            , MailDirectionEnum mailDirection, long transactionID, MailFilterSenderData senderData)
            : base(mail, false, mailSignature, mailFrom, mailTo, mail.SenderIPAddress, mailDirection, transactionID, senderData)
        {
            // The base constructor has already run when this executes, whereas Initialize sets the
            // direction before calling base.Initialize.
            mail.MailDirection = mailDirection;
        }

        /// <summary>
        /// Takes the same arguments as the constructor so an existing transaction can be refilled.
        /// A null mail throws at the direction assignment.
        /// </summary>
        internal void Initialize(IInboundMail mail, byte[] mailSignature, string mailFrom, string mailTo
            , MailDirectionEnum mailDirection, long transactionID, MailFilterSenderData senderData)
        {
            mail.MailDirection = mailDirection;
            base.Initialize(mail, false, mailSignature, mailFrom, mailTo, mail.SenderIPAddress, mailDirection, transactionID, senderData);
        }
    }
}
