using PellaLor.Common.Datatypes;
using PellaLor.SMTP.Datatypes;

namespace PellaLor.SMTP.Net.Mail
{
    /// <summary>
    /// Called by the SMTP server's client handler for MAIL FROM: whether the sender is accepted (the mail processor's AcceptSender).
    /// </summary>
    public delegate bool TransactionOnMailFromEventHandler(string emailAddress);
}
