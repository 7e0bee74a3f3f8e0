using PellaLor.SMTP.Datatypes;

namespace PellaLor.SMTP.Processing
{
    public sealed partial class SMTPInboundQueue
    {
        /// <summary>
        /// The other half of the inbound queue's item: the item of a transaction that was just stored in the queue
        /// folder, which it keeps in memory until it is released.
        /// </summary>
        public sealed partial class SMTPQueueItem
        {
            public SMTPQueueItem(string sourceDirectory, IInboundTransactionData transaction)
                : this(sourceDirectory, transaction.TransactionGUID)
            {
                _transaction = transaction;
            }
        }
    }
}
