namespace PellaLor.MailGateway.Processing.Transaction
{
public enum OutboundTransactionTypeEnum : byte
{
/// <summary>
/// 0 is the default, so an untouched field reads None.
/// </summary>
None = 0, // The current transaction is not processed at all.
Processed = 1, // The transaction has been processed.
Bypassed = 2, // The transaction has been bypassed by the lightweight transaction.
}
}
