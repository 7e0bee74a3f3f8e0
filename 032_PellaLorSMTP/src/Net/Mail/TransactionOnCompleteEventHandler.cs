using PellaLor.Common.Datatypes;
using PellaLor.SMTP.Datatypes;

namespace PellaLor.SMTP.Net.Mail
{
    /// <summary>
    /// Called by the SMTP server's client handler when a transaction's mail has been received; true when the mail was taken (the inbound queue's OnTransactionComplete).
    /// </summary>
    public delegate bool TransactionOnCompleteEventHandler(IInboundTransactionData transaction);
}
