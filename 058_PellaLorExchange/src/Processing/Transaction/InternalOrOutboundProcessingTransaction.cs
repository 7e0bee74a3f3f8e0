/*
 * Transaction for internal or outbound mail, keyed by raw recipients. Beyond the base class, it
 * carries the Exchange user who sent the message. That user is set by the constructor or by
 * Initialize when a pooled instance is reused, and cleared when the instance goes back to the
 * pool.
 */
namespace PellaLor.Exchange.Processing.Transaction
{
    using PellaLor.Common.Policy.PolicyAction;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
    using PellaLor.Exchange.UserDirectory;

    internal sealed class InternalOrOutboundProcessingTransaction : ProcessingTransactionBase<ProcessingTransactionRecipient>
    {
        private IExchangeUser _senderUser;

        internal InternalOrOutboundProcessingTransaction(IExchangeUser senderUser, Sender sender, int recipientCount, MailDirectionEnum mailDirection)
            : base(sender, recipientCount, mailDirection, new PolicyActionPostProcessingEmailManipulationManager())
        {
            _senderUser = senderUser;
        }

        /// <summary>
        /// Reinitializes a pooled instance. The base Initialize sets only sender and direction, so
        /// recipientCount has no effect here and the recipient list keeps its existing capacity.
        /// </summary>
        public void Initialize(IExchangeUser senderUser, Sender sender, int recipientCount, MailDirectionEnum mailDirection)
        {
            _senderUser = senderUser;
            base.Initialize(sender, recipientCount, mailDirection);
        }

        /// <summary>
        /// Drops the sender user, then lets the base clear the sender and the recipients and notify
        /// the manager.
        /// </summary>
        public override void ReleasedToPool()
        {
            _senderUser = null;
            base.ReleasedToPool();
        }

        internal IExchangeUser SenderUser
        {
            get { return _senderUser; }
        }
    } // end of internal sealed class InternalOrOutboundProcessingTransaction : ProcessingTransactionBase<ProcessingTransactionRecipient>
} // end of namespace PellaLor.Exchange.Processing.Transaction
