/*
 * Processing transaction for inbound mail. It reuses all of InboundProcessingTransactionBase and
 * supplies the null post-processing manager in place of a real one.
 */
namespace PellaLor.Exchange.Processing.Transaction
{
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Policy.PolicyAction;
    using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;

    internal sealed class InboundProcessingTransaction : InboundProcessingTransactionBase, IInboundProcessingTransaction
    {
        /// <summary>
        /// Every instance shares the single Instance object, and
        /// ProcessingTransactionBase.ReleasedToPool calls ReleasedToPool on it for each of them.
        /// </summary>
        internal InboundProcessingTransaction(Sender sender, int recipientCount, MailDirectionEnum mailDirection)
            : base(sender, recipientCount, mailDirection, NullPolicyActionPostProcessingEmailManipulationManager.Instance)
        {
        }
    } // end of internal class InboundProcessingTransaction : InboundProcessingTransactionBase, IInboundProcessingTransaction
} // end of namespace PellaLor.Exchange.Processing.Transaction
