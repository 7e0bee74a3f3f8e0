namespace PellaLor.Common.Net.Distributed
{
    /// <summary>
    /// An object whose state is shared by the servers of a cluster: when another server changes
    /// it, the object is told through the keys it registered.
    /// </summary>
    public interface IClusterAwareObject
    {
        /// <summary>
        /// Determines whether the local server is the cluster master. May change during runtime.
        /// </summary>
        bool IsClusterMaster { get; }

        /// <summary>
        /// The keys under which changes of this object are announced to the cluster.
        /// </summary>
        string[] ClusterObjectKeys { get; }

        /// <summary>
        /// Called when another server of the cluster changed the object with the given key.
        /// </summary>
        void OnClusterObjectUpdateCallback(string clusterObjectKey);
    }
}
