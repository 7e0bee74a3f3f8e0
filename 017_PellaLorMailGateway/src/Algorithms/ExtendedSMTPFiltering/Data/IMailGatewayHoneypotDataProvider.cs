/*
 * Declares the mail gateway's honeypot data provider: the extended SMTP filtering provider bound
 * to mail gateway users, core mail and report email data, disposable, plus a usergroup-deletion
 * hook.
 */
namespace PellaLor.MailGateway.Algorithms.ExtendedSMTPFiltering.Data
{
    using System;
    using PellaLor.Common.Core.Mail;
    using PellaLor.Common.UserDirectory;
    using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data;
    using PellaLor.MailGateway.UserDirectory;

    public interface IMailGatewayHoneypotDataProvider :
        IExtendedSMTPFilteringDataProvider<IMailGatewayUser, ICoreMail,
                                           MailGatewayReportEmailData>,
        IDisposable
    {
        void OnDeleteUsergroup(IUsergroup usergroup);
    }
}
