/*
 * Internal SQL Server stub of the extended SMTP filtering provider, bound to the mail gateway's
 * user, mail, report data, honeypot data manager and honeypot provider types.
 */
namespace PellaLor.MailGateway.Algorithms.ExtendedSMTPFiltering.Data.SqlServer
{
    using System.Data;
    using PellaLor.Common.Core.Mail;
    using PellaLor.Common.Data.SqlServer;
    using PellaLor.Common.UserDirectory;
    using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SqlServer;
    using PellaLor.MailGateway.UserDirectory;

    internal interface ISqlServerMailGatewayExtendedSMTPFilteringDataProviderStub :
        ISqlServerExtendedSMTPFilteringDataProviderStub<IMailGatewayUser, ICoreMail,
                                                        MailGatewayReportEmailData,
                                                        MailGatewayHoneypotDataManager,
                                                        IMailGatewayHoneypotDataProvider>
    {
        /// <summary>
        /// Runs against the connection and transaction the caller passes in, rather than opening
        /// its own.
        /// </summary>
        void OnDeleteUsergroup(IUsergroup usergroup, SqlServerConnection connection, IDbTransaction transaction);
    }
}
