namespace PellaLor.Exchange.Processing.Transaction
{
    /// <summary>
    /// Inbound transaction of a mail sent between the organisation's own mailboxes.
    /// </summary>
    internal interface IInternalInboundProcessingTransaction : IInboundProcessingTransactionBase
    {
    }
}
