using System.Collections.Generic;
using PellaLor.Common.Net.Distributed;

namespace PellaLor.Common.Data
{
    /// <summary>
    /// A database shared by the servers of a cluster: it elects the cluster master and records
    /// which cluster aware objects were changed, so the other servers can reload them.
    /// </summary>
    public interface IClusterAwareDatabaseObject : IClusterAwareObject
    {
        /// <summary>
        /// Determines whether the local server is (or has now become) the cluster master.
        /// </summary>
        bool GetIsClusterMaster();

        /// <summary>
        /// Sets the local server as the cluster master.
        /// </summary>
        void SetIsClusterMaster();

        /// <summary>
        /// Returns the keys of the cluster aware objects that other servers changed since the
        /// local server last asked, or null when there are none.
        /// </summary>
        List<string> GetClusterAwareObjectUpdateKeys(IEnumerable<string> clusterAwareObjectKeyList, out bool isMaster);

        /// <summary>
        /// Records a change of the cluster aware data, so the other servers see its key.
        /// </summary>
        void SetClusterAwareUpdateKey<T>(ClusterAwareData<T> clusterAwareData);

        /// <summary>
        /// Records a change of the cluster aware object with the given key.
        /// </summary>
        void SetClusterAwareUpdateKey(string clusterObjectKey);
    }
}
