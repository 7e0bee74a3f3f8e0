using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Net.Distributed
{
    /// <summary>
    /// Base of an object whose state is shared by the servers of a cluster: on creation it
    /// registers its keys with the solution's IClusterAwareObjectManager, which calls
    /// OnClusterObjectUpdateCallback when another server changed the object; on disposal it
    /// removes them again. Without a registered manager (a single server) nothing is registered
    /// and the server is no cluster master.
    /// </summary>
    public abstract class ClusterAwareObject : ExDisposable, IClusterAwareObject
    {
        #region Constructors

        /// <summary>
        /// Registers the keys of the object; ClusterObjectKeys must not rely on fields that a
        /// derived constructor sets.
        /// </summary>
        protected ClusterAwareObject()
        {
            IClusterAwareObjectManager manager = ObjectContainer.ResolveSingleton<IClusterAwareObjectManager>(true);
            // an object that keeps nothing in the cluster (its keys are null) registers for no key
            if (manager != null && ClusterObjectKeys != null)
            {
                foreach (string clusterObjectKey in ClusterObjectKeys)
                {
                    // a key that the derived constructor sets only after this one (the user directories') is not
                    // known yet here
                    if (clusterObjectKey != null)
                        manager.RegisterClusterAwareObject(clusterObjectKey, this);
                }
            }
        }

        #endregion

        #region IClusterAwareObject Members

        /// <summary>
        /// Determines whether the local server is the cluster master. May change during runtime.
        /// </summary>
        public bool IsClusterMaster
        {
            get
            {
                IClusterAwareObjectManager manager = ObjectContainer.ResolveSingleton<IClusterAwareObjectManager>(true);
                return manager != null && manager.IsMaster;
            }
        }

        public abstract string[] ClusterObjectKeys { get; }

        public abstract void OnClusterObjectUpdateCallback(string clusterObjectKey);

        #endregion

        #region Methods

        /// <summary>
        /// Makes the administration modules drop what they cached of the object with the given key.
        /// </summary>
        protected void ClusterInvalidateAdministrationModuleCache(string clusterObjectKey)
        {
            IClusterAwareObjectManager manager = ObjectContainer.ResolveSingleton<IClusterAwareObjectManager>(true);
            if (manager != null)
            {
                manager.InvalidateAdministrationModuleCache(clusterObjectKey);
            }
        }

        /// <summary>
        /// Removes the keys of the object from the manager.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                IClusterAwareObjectManager manager = ObjectContainer.ResolveSingleton<IClusterAwareObjectManager>(true);
                if (manager != null)
                {
                    foreach (string clusterObjectKey in ClusterObjectKeys)
                    {
                        manager.RemoveClusterAwareObject(clusterObjectKey, this);
                    }
                }
            }
        }

        #endregion
    }
}
