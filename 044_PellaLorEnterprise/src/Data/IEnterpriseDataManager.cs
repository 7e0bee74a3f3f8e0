using PellaLor.Common;

namespace PellaLor.Enterprise.Data
{
    /// <summary>
    /// The data manager of an edition: it hands the calls of the edition's data provider on to
    /// the provider of the configured database, and takes part in the run-once steps.
    /// </summary>
    internal interface IEnterpriseDataManager : IEnterpriseDataProvider, IRunOnceActor
    {
    }
}
