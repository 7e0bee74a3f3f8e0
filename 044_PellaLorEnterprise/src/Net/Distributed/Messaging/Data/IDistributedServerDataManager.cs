/*
 * Combines historical statistics and run-once duties with the three user-deletion calls of
 * IEnterpriseDataProvider, declared with the same signatures.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Enterprise.Data;

namespace PellaLor.Enterprise.Net.Distributed.Messaging.Data
{
    public interface IDistributedServerDataManager : IHistoricalStatisticsProvider, IRunOnceActor
    {
        void DeleteUser(ClusterAwareData<Guid> uniqueID);

        void DeleteUser(ClusterAwareData<Guid> uniqueID, bool reloadUserCache);

        void DeleteUsers(ClusterAwareDataList<Guid> uniqueIDList, Boolean reloadUserCache);
    }
}
