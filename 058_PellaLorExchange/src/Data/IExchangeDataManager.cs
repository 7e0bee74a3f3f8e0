using PellaLor.Enterprise.Data;

namespace PellaLor.Exchange.Data
{
    /// <summary>
    /// The data manager of the Exchange edition: it hands the calls of the edition's data provider (user database
    /// states, the SEMv3 conversion) on to the provider of the configured database, beside those of the enterprise
    /// data manager.
    /// </summary>
    internal interface IExchangeDataManager : IExchangeDataProvider, IEnterpriseDataManager
    {
    }
}
