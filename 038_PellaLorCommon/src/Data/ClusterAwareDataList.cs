using System;
using System.Collections.Generic;

namespace PellaLor.Common.Data
{
    /// <summary>
    /// A list of data that is stored for all servers of a cluster, together with the key of the
    /// cluster aware object it belongs to: storing the list records one change of that key.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    public class ClusterAwareDataList<T> : ClusterAwareData<List<T>>, IDisposable
    {
        /// <summary>
        /// Creates an empty list of the cluster aware object with the given key.
        /// </summary>
        /// <param name="clusterObjectKey">The key of the cluster aware object the list belongs to.</param>
        public ClusterAwareDataList(string clusterObjectKey)
            : base(new List<T>(), clusterObjectKey)
        {
        }

        /// <summary>
        /// Creates an empty list with room for the given number of items.
        /// </summary>
        /// <param name="capacity">The number of items the list holds before it grows.</param>
        /// <param name="clusterObjectKey">The key of the cluster aware object the list belongs to.</param>
        public ClusterAwareDataList(int capacity, string clusterObjectKey)
            : base(new List<T>(capacity), clusterObjectKey)
        {
        }

        /// <summary>
        /// Creates the list over the given items (the Exchange edition's data provider deletes one user as such a list).
        /// </summary>
        public ClusterAwareDataList(List<T> items, string clusterObjectKey)
            : base(items, clusterObjectKey)
        {
        }

        /// <summary>
        /// The number of items.
        /// </summary>
        public int Count
        {
            get { return Data.Count; }
        }

        /// <summary>
        /// The item at the given index.
        /// </summary>
        public T this[int index]
        {
            get { return Data[index]; }
        }

        /// <summary>
        /// Adds an item.
        /// </summary>
        public void Add(T item)
        {
            Data.Add(item);
        }

        /// <summary>
        /// Adds the data of a single cluster aware item.
        /// </summary>
        public void Add(ClusterAwareData<T> item)
        {
            Data.Add(item.Data);
        }

        /// <summary>
        /// Copies the items to a new array.
        /// </summary>
        public T[] ToArray()
        {
            return Data.ToArray();
        }

        /// <summary>
        /// Empties the list.
        /// </summary>
        public void Dispose()
        {
            Data.Clear();
        }
    }
}
