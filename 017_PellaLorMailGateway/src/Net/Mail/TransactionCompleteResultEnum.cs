/*
 * Outcomes of completing a mail transaction: Ok, which is 0 and so the default, Greylist, or
 * Error.
 */
namespace PellaLor.MailGateway.Net.Mail
{
    internal enum TransactionCompleteResultEnum
    {
        Ok = 0,
        Greylist = 1,
        Error = 2,
    }
}
