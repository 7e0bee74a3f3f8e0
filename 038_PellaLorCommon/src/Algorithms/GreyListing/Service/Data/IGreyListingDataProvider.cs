using System.Collections.Generic;
using System.Net;

using PellaLor.Common.Data;
using PellaLor.Common.Net.Mail;

namespace PellaLor.Common.Algorithms.GreyListing.Service.Data
{
    /// <summary>
    /// The greylisting table: the triplets (sender IP address, sender, recipient) seen, when they
    /// were first seen and whether they passed their delay.
    /// </summary>
    public interface IGreyListingDataProvider : IDatabaseObject
    {
        /// <summary>
        /// Checks the triplets of the mail's recipients, as a pending mail.
        /// </summary>
        GreyListingResultEnum PerformLingerCheck(IPAddress senderIPAddress, string mailFrom, IList<string> mailTo, int acceptSenderMinutes);

        /// <summary>
        /// Checks the triplets of the mail's recipients: the mail is delayed if any of them is
        /// delayed.
        /// </summary>
        GreyListingResultEnum PerformLingerCheck(IPAddress senderIPAddress, string mailFrom, IList<string> mailTo, int acceptSenderMinutes, GreyListingLingerCheckStateEnum state);

        /// <summary>
        /// Checks the triplet of one recipient, as a pending mail.
        /// </summary>
        GreyListingResultEnum PerformLingerCheck(IPAddress senderIPAddress, MailStrategy.EmailAddressData mailFrom, string mailTo, int acceptSenderMinutes);

        /// <summary>
        /// A mail of these triplets was rejected or blocked: they lose their place in the table,
        /// so the sender is delayed again.
        /// </summary>
        void LingerCheckUpdateBlockedEmail(IPAddress senderIPAddress, string mailFrom, IList<string> mailTo);

        /// <summary>
        /// A mail of these triplets was discarded: they stay accepted but no longer count as
        /// having delivered mail, so they vouch for their domain no more.
        /// </summary>
        void LingerCheckUpdateIgnoredEmail(IPAddress senderIPAddress, string mailFrom, IList<string> mailTo);
    }
}
