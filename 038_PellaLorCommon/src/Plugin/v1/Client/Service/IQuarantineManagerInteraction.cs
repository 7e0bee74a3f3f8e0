#region Imports

using System;
using System.Collections.Generic;
using PellaLor.Common.IO.Serialization;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Service
{
    /// <summary>
    /// Every operation is scoped by the user's unique ID plus a mail direction. Mail IDs are
    /// strings and are always passed together with that pair. The delete and unlock methods accept
    /// any IEnumerable of IDs, so one call can act on many mails. GetQuarantinedEmailContent and
    /// GetQuarantinedEmailData read the same mail, returning a QuarantinedEmailContent object
    /// versus raw bytes.
    /// </summary>
    public interface IQuarantineManagerInteraction
    {
        /// <summary>
        /// Gets Quarantined email content.
        /// </summary>
        /// <param name="mailID">Quarantined email id.</param>
        /// <param name="uniqueUserID">User unique id.</param>
        /// <param name="mailDirection">Email direction.</param>
        /// <returns>Quarantined email content.</returns>
        QuarantinedEmailContent GetQuarantinedEmailContent(String mailID, Guid uniqueUserID, MailDirectionEnum mailDirection);

        /// <summary>
        /// Gets quarantined email list of user.
        /// </summary>
        /// <param name="uniqueUserID">User unique id.</param>
        /// <param name="mailDirection">Email direction.</param>
        /// <returns>Quarantined email list of user.</returns>
        QuarantinedEmailInfoList GetQuarantinedEmailList(Guid uniqueUserID, MailDirectionEnum mailDirection);

        /// <summary>
        /// Deletes selected emails from quarantine.
        /// </summary>
        /// <param name="mailIDs">List with mail ids for emails whould be deleted.</param>
        /// <param name="uniqueUserID">User unique id.</param>
        /// <param name="mailDirection">Email direction.</param>
        void DeleteQuarantinedEmails(IEnumerable<String> mailIDs, Guid uniqueUserID, MailDirectionEnum mailDirection);

        /// <summary>
        /// Unlocks selected emails in quarantine.
        /// </summary>
        /// <param name="mailIDs">List with email ids for emails whould be unlocked.</param>
        /// <param name="uniqueUserID">User unique id.</param>
        /// <param name="mailDirection">Email direction.</param>
        void UnlockQuarantinedEmails(IEnumerable<String> mailIDs, Guid uniqueUserID, MailDirectionEnum mailDirection);

        /// <summary>
        /// Removes all quarantine emails from the quarantine database.
        /// </summary>
        /// <param name="uniqueUserID">User unique id.</param>
        /// <param name="mailDirection">Emails direction.</param>
        void EmptyQuarantine(Guid uniqueUserID, MailDirectionEnum mailDirection);

        /// <summary>
        /// Gets Quarantied email raw data from quarantine
        /// </summary>
        /// <param name="mailID">Quarantined email id.</param>
        /// <param name="uniqueUserID">User unique id.</param>
        /// <param name="mailDirection">Emails direction.</param>
        /// <returns>Mail raw data</returns>
        Byte[] GetQuarantinedEmailData(String mailID, Guid uniqueUserID, MailDirectionEnum mailDirection);
    }
}
