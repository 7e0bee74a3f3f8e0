using PellaLor.Common.Datatypes;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data
{
    /// <summary>
    /// The extended SMTP filtering data (greylisting, honeypot candidates, routed mails) as the
    /// data manager singleton hands it out: the provider's calls, serialized over one lock.
    /// </summary>
    public interface IExtendedSMTPFilteringDataManager<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData> :
        IExtendedSMTPFilteringDataProvider<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData>,
        ISingleton
        where TUserType : IEnterpriseUser
        where TEventSinkExtendedSMTPFilteringReportEmailData : class, IEventSinkExtendedSMTPFilteringReportEmailData<TMailDataType>, new()
    {
    }
}
