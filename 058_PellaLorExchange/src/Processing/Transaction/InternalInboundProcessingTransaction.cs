/*
 * Processing transaction for internal inbound mail. It differs from InboundProcessingTransaction
 * only in creating a new PolicyActionPostProcessingEmailManipulationManager of its own.
 */
namespace PellaLor.Exchange.Processing.Transaction
{
    using PellaLor.Common.Policy.PolicyAction;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;

    internal sealed class InternalInboundProcessingTransaction : InboundProcessingTransactionBase, IInternalInboundProcessingTransaction
    {
        /// <summary>
        /// Each instance owns its manager for its whole life, including reuse from the pool,
        /// because the base field is readonly.
        /// </summary>
        internal InternalInboundProcessingTransaction(Sender sender, int recipientCount, MailDirectionEnum mailDirection)
            : base(sender, recipientCount, mailDirection, new PolicyActionPostProcessingEmailManipulationManager())
        {
        }
    } // end of internal class InternalInboundProcessingTransaction : InboundProcessingTransactionBase, IInternalInboundProcessingTransaction
} // end of namespace PellaLor.Exchange.Processing.Transaction
