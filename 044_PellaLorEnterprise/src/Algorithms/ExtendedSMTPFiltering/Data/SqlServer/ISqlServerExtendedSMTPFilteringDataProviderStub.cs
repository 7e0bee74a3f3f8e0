/*
 * Declares the SQL Server side of the extended SMTP filtering store: one method for each method of
 * IExtendedSMTPFilteringDataProvider, with the same leading parameters followed by a
 * SqlServerConnection and an IDbTransaction. The connection and transaction come from the caller,
 * so several of these calls can run inside one transaction that the caller opened.
 */
using System;
using System.Collections.Generic;
using System.Data;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SqlServer
{
    /// <summary>
    /// TDataManager must derive from ExtendedSMTPFilteringDataManager closed over these same five
    /// type arguments and have a parameterless constructor. TDataProvider must be a class that
    /// implements the provider interface over the first three. Together these constraints keep the
    /// stub, manager and provider types lined up.
    /// </summary>
    public interface ISqlServerExtendedSMTPFilteringDataProviderStub<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider>
        where TUserType : IEnterpriseUser
        where TEventSinkExtendedSMTPFilteringReportEmailData : class, IEventSinkExtendedSMTPFilteringReportEmailData<TMailDataType>, new()
        where TDataManager : ExtendedSMTPFilteringDataManager<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider>, new()
        where TDataProvider : class, IExtendedSMTPFilteringDataProvider<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData>
    {
        /// <summary>
        /// The DateTime here is named dtTimeoutUTC, while the provider interface names the same
        /// position dtCreateTimeUTC.
        /// </summary>
        void LogHoneypotCandidateEmail(TEventSinkExtendedSMTPFilteringReportEmailData reportEmailData, DateTime dtTimeoutUTC, SqlServerConnection connection, IDbTransaction transaction);
        TEventSinkExtendedSMTPFilteringReportEmailData GetReportCandidates(DateTime dtTimeoutUTC, SqlServerConnection connection, IDbTransaction transaction);
        void RevokeEmail(Byte[] eml, SqlServerConnection connection, IDbTransaction transaction);
        void UpdateKnownEmailAddresses(List<Pair<Guid, String>> knownEmailAddresses, SqlServerConnection connection, IDbTransaction transaction);
        void DeprecateUserEmailAddresses(Guid[] uniqueUserIDs, SqlServerConnection connection, IDbTransaction transaction);
        Boolean IsDeprecatedEmailAddress(String emailAddress, SqlServerConnection connection, IDbTransaction transaction);
        void LogRoutedEmail(String originalRecipientAddress, String routedRecipientAddress, ExtendedSMTPFilteringStateEnum routeType, SqlServerConnection connection, IDbTransaction transaction);
        ExtendedSMTPFilteringStatisticList<TUserType> GetRoutedEmailStatistics(DateTime startTime, DateTime endTime, SqlServerConnection connection, IDbTransaction transaction);
        ExtendedSMTPFilteringStatisticList<TUserType> GetRoutedEmailStatistics(DateTime startTime, DateTime endTime, String routedRecipientAddress, SqlServerConnection connection, IDbTransaction transaction);
        Boolean ShouldGreylist(String originalRecipientEmailAddress, MailFilterSenderData senderData, Int32 greylistingAcceptSenderMinutes, SqlServerConnection connection, IDbTransaction transaction);
    }
}
