/*
 * Declares the storage behind extended SMTP filtering: honeypot candidate mails and their later
 * report, revoked mails, known and deprecated user addresses, a log and statistics of routed
 * mails, and the greylisting decision. The honeypot methods take UTC times, and implementations
 * are disposable.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data
{
    /// <summary>
    /// The report-data type must be a class with a parameterless constructor that implements the
    /// report interface over TMailDataType, so implementations can create it with new().
    /// </summary>
    public interface IExtendedSMTPFilteringDataProvider<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData> : IDisposable
        where TUserType : IEnterpriseUser
        where TEventSinkExtendedSMTPFilteringReportEmailData : class, IEventSinkExtendedSMTPFilteringReportEmailData<TMailDataType>, new()
    {
        void LogHoneypotCandidateEmail(TEventSinkExtendedSMTPFilteringReportEmailData reportEmailData, DateTime dtCreateTimeUTC);
        TEventSinkExtendedSMTPFilteringReportEmailData GetReportCandidates(DateTime dtTimeoutUTC);
        void RevokeEmail(Byte[] eml);
        void UpdateKnownEmailAddresses(List<Pair<Guid, String>> knownEmailAddresses);
        void DeprecateUserEmailAddresses(Guid[] uniqueUserIDs);
        Boolean IsDeprecatedEmailAddress(String emailAddress);
        void LogRoutedEmail(String originalRecipientAddress, String routedRecipientAddress, ExtendedSMTPFilteringStateEnum routeType);
        ExtendedSMTPFilteringStatisticList<TUserType> GetRoutedEmailStatistics(DateTime startTime, DateTime endTime);
        ExtendedSMTPFilteringStatisticList<TUserType> GetRoutedEmailStatistics(DateTime startTime, DateTime endTime, String routedRecipientAddress);
        /// <summary>
        /// The minute window comes with each call, so the caller chooses it.
        /// </summary>
        Boolean ShouldGreylist(String originalRecipientEmailAddress, MailFilterSenderData senderData, Int32 greylistingAcceptSenderMinutes);
    }
}
