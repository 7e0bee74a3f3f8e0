namespace PellaLor.MailGateway.Net.Mail
{
    using System;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.IO.Serialization;
    using PellaLor.Common.IO.Serialization.JSON;
    using PellaLor.Common.Net.Mail;

    [Flags]
    internal enum AcceptRecipientResultEnum
    {
        NotDefined = 0,
        /// <summary>
        /// AcceptRecipient and MailboxFound both equal 2, so a flag test for one also matches the
        /// other. Combined example: GreyList | Honeypot = 24.
        /// </summary>
        AcceptRecipient = 2,
        UnknownMailbox = 1,
        MailboxFound = 2,
        SendAgainWhileWeSearchForTheMailbox = 4,
        GreyList = 8, // Sent to greylist with 450 response code.
        Honeypot = 16, // server should 'act as if' the mailbox is valid
        HoneypotRevokeEmail = 32, // email should be discarded accordingly
        DictionaryAttackGuard = 64, // received mail to unknown domain with invalid recipients
        DoNotHoneypot = 128, // DAG Low setting overriding hp setting
        // The names the accept-recipient test gives its answers for a domain with the honeypot on:
        // while the mailbox is searched for, the mail is accepted and reported as greylisted and
        // honeypotted; once the search is queued, as honeypotted.
        AcceptAndBlock = SendAgainWhileWeSearchForTheMailbox | Honeypot,
        HoneypotFound = Honeypot,
    }
}
