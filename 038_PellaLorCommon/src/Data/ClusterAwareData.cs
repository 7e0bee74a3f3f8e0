using PellaLor.Common.Net.Distributed;

namespace PellaLor.Common.Data
{
    /// <summary>
    /// Data that is stored for all servers of a cluster, together with the key of the cluster
    /// aware object it belongs to: storing it records a change of that key, so the other servers
    /// reload the object.
    /// </summary>
    /// <typeparam name="T">The type of the data.</typeparam>
    public class ClusterAwareData<T>
    {
        private readonly T _data;
        private readonly string _clusterObjectKey;

        /// <summary>
        /// Creates the data of the cluster aware object with the given key.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="clusterObjectKey">The key of the cluster aware object the data belongs to.</param>
        public ClusterAwareData(T data, string clusterObjectKey)
        {
            _data = data;
            _clusterObjectKey = clusterObjectKey;
        }

        /// <summary>
        /// Creates the data of the given cluster aware object: the data belongs to the first of
        /// the keys the object announces its changes under.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="clusterAwareObject">The cluster aware object the data belongs to.</param>
        public ClusterAwareData(T data, IClusterAwareObject clusterAwareObject)
            : this(data, GetClusterObjectKey(clusterAwareObject))
        {
        }

        /// <summary>
        /// The data.
        /// </summary>
        public T Data
        {
            get { return _data; }
        }

        /// <summary>
        /// The key of the cluster aware object the data belongs to.
        /// </summary>
        public string ClusterObjectKey
        {
            get { return _clusterObjectKey; }
        }

        /// <summary>
        /// The data, as the providers take it out of its cluster key.
        /// </summary>
        public static implicit operator T(ClusterAwareData<T> clusterAwareData)
        {
            return clusterAwareData.Data;
        }

        /// <summary>
        /// The first key of the cluster aware object, or null when it announces none.
        /// </summary>
        private static string GetClusterObjectKey(IClusterAwareObject clusterAwareObject)
        {
            string[] keys = clusterAwareObject.ClusterObjectKeys;

            return keys != null && keys.Length != 0 ? keys[0] : null;
        }
    }
}
