using System;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Data
{
    /// <summary>
    /// Store behind the filter for honeypot report candidates, known and deprecated addresses,
    /// routing statistics and greylisting decisions; disposing releases it.
    /// </summary>
    public interface IExtendedSMTPFilteringServiceDataProvider : IDisposable
    {
        #region Methods

        /// <summary>
        /// This method will log the message in the list of candidate reports to be sent to the vendor.
        /// </summary>
        /// <param name="reportEmailData">The email that is a candidate for sending to the vendor.</param>
        /// <param name="dtCreateTimeUTC">The time when this candidacy is established.</param>
        void LogHoneypotCandidateEmail(EventSinkExtendedSMTPFilteringReportEmailData reportEmailData, DateTime dtCreateTimeUTC);

        /// <summary>
        /// This method will remove the timed out emails from the list of candidates
        /// to be reported to the vendor and return the list for sending.
        /// </summary>
        /// <param name="dtTimeoutUTC">max timeout that the honeypot emails
        /// are waiting for user to report as Ham.</param>
        /// <returns>The list of candidates to be sent to the vendor from honeypot box.</returns>
        EventSinkExtendedSMTPFilteringReportEmailData GetReportCandidates(DateTime dtTimeoutUTC);

        /// <summary>
        /// Remove all emails that has the specified original email in candidate cache.
        /// The original email will be the same regardless of the intelligent routing.
        /// </summary>
        /// <param name="eml">the email to remove from candidate cache</param>
        void RevokeEmail(byte[] eml);

        /// <summary>
        /// Add collection to a list of known email addresses cache and mark for deprecated
        /// all the rest of the email addresses.
        /// </summary>
        /// <param name="knownEmailAddresses">known email addresses</param>
        void UpdateKnownEmailAddresses(List<Pair<Guid, string>> knownEmailAddresses);

        /// <summary>
        /// Mark all email addresses that correspond to "uniqueUserIDs" and were not updated before
        /// as deprecated email address
        /// </summary>
        void DeprecateUserEmailAddresses(Guid[] uniqueUserIDs);

        /// <summary>
        /// Check the email for presence in the deprecated email address list.
        /// </summary>
        /// <param name="emailAddress">the email address for check</param>
        /// <returns>true if this email is deprecated</returns>
        bool IsDeprecatedEmailAddress(string emailAddress);

        /// <summary>
        /// Log redirect event
        /// </summary>
        void LogRoutedEmail(string originalRecipientAddress, string routedRecipientAddress, ExtendedSMTPFilteringStateEnum routeType);

        /// <summary>
        /// This method will return the received emails statistics for all recipients by time period.
        /// </summary>
        /// <param name="startTime" type="DateTime">The start date of the time period.</param>
        /// <param name="endTime" type="DateTime">The end date of the time period.</param>
        ExtendedSMTPFilteringServiceStatisticList GetRoutedEmailStatistics(DateTime startTime, DateTime endTime);

        /// <summary>
        /// The overloaded method filters by only one redirect address.
        /// </summary>
        /// <param name="routedRecipientAddress" type="string">The redirect address.</param>
        ExtendedSMTPFilteringServiceStatisticList GetRoutedEmailStatistics(DateTime startTime, DateTime endTime, string routedRecipientAddress);

        /// <summary>
        /// whether the message is supposed to be greylisted.
        /// </summary>
        bool ShouldGreylist(string originalRecipientEmailAddress, MailFilterSenderData senderData, int greylistingAcceptSenderMinutes);
        #endregion Methods
    }
}
