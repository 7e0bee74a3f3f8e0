using PellaLor.Common.Datatypes;
using PellaLor.SMTP.Datatypes;

namespace PellaLor.SMTP.Net.Mail
{
    /// <summary>
    /// Called by the SMTP server's client handler for each RCPT TO: whether the recipient is accepted, refused, or refused for now (the mail processor's AcceptRecipient).
    /// </summary>
    public delegate TriState TransactionOnRCPTToEventHandler(string mailFrom, string rcptTo);
}
