using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Net.Distributed
{
    /// <summary>
    /// Keeps the cluster aware objects of a server by their keys: it tells an object when another
    /// server of the cluster changed it, and knows whether this server is the cluster master.
    /// The solution registers its own in the ObjectContainer.
    /// </summary>
    public interface IClusterAwareObjectManager : ISingleton
    {
        /// <summary>
        /// Determines whether the local server is the cluster master.
        /// </summary>
        bool IsMaster { get; }

        /// <summary>
        /// Registers the object to be told about changes of the given key.
        /// </summary>
        void RegisterClusterAwareObject(string clusterObjectKey, IClusterAwareObject clusterAwareObject);

        /// <summary>
        /// Stops telling the object about changes of the given key.
        /// </summary>
        void RemoveClusterAwareObject(string clusterObjectKey, IClusterAwareObject clusterAwareObject);

        /// <summary>
        /// Makes the administration modules drop what they cached of the object with the given key.
        /// </summary>
        void InvalidateAdministrationModuleCache(string clusterObjectKey);
    }
}
