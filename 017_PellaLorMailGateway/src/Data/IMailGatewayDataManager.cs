using PellaLor.Enterprise.Data;

namespace PellaLor.MailGateway.Data
{
    /// <summary>
    /// The data manager of the Mail Gateway: it hands the calls of the gateway's data provider
    /// (domains, user database states) on to the provider of the configured database, beside
    /// those of the enterprise data manager.
    /// </summary>
    internal interface IMailGatewayDataManager : IMailGatewayDataProvider, IEnterpriseDataManager
    {
    }
}
