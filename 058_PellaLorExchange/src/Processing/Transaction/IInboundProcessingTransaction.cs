namespace PellaLor.Exchange.Processing.Transaction
{
    /// <summary>
    /// Plain inbound transaction (mails from outside to known recipients).
    /// </summary>
    internal interface IInboundProcessingTransaction : IInboundProcessingTransactionBase
    {
    }
}
