namespace PellaLor.MailGateway.Algorithms.ExtendedSMTPFiltering.Data
{
    using PellaLor.Common.Core.Mail;
    using PellaLor.Common.UserDirectory;
    using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data;
    using PellaLor.MailGateway.UserDirectory;

    /// <summary>
    /// The gateway's extended SMTP filtering data as its data manager singleton hands it out; it drops the data of a
    /// deleted usergroup too.
    /// </summary>
    public interface IMailGatewayHoneypotDataManager :
        IExtendedSMTPFilteringDataManager<IMailGatewayUser, ICoreMail, MailGatewayReportEmailData>
    {
        void OnDeleteUsergroup(IUsergroup usergroup);
    }
}
