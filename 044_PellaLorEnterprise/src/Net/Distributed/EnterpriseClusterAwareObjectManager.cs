/*
 * Keeps a map from keys to cluster-aware objects and, on a cluster node outside a web application,
 * polls the data manager every ClusterUpdateCheck seconds. The poll returns the keys whose data
 * changed, and the manager calls back the object registered under each one. The timer item is
 * one-shot, so every poll ends by rescheduling through Restart. The same poll also refreshes the
 * cached master flag that IsMaster otherwise loads on first use. Registration and removal take the
 * writer lock, while the poll holds the reader lock across its callbacks.
 */
namespace PellaLor.Enterprise.Net.Distributed
{
    using System;
    using System.Collections.Generic;

    using PellaLor.Common;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Diagnostics;
    using PellaLor.Common.Net.Distributed;
    using PellaLor.Common.Threading;
    using PellaLor.Enterprise.Administration;
    using PellaLor.Enterprise.Data;

    internal sealed class EnterpriseClusterAwareObjectManager : ExDisposable, IClusterAwareObjectManager, ISingleton
    {
        private TaskItem _taskItem;
        /// <summary>
        /// Read from configuration only outside a web application; inside one it stays 0, but Start
        /// never schedules there.
        /// </summary>
        private readonly int _clusterUpdateCheckSeconds;
        private readonly bool _isInWebAppliaction;
        private IReaderWriterLock SyncObject = new SpinReaderWriterLock();
        private Dictionary<string, IClusterAwareObject> _clusterAwareKeyObjectMap = new Dictionary<string, IClusterAwareObject>();
        /// <summary>
        /// Stays Unset until the first poll or IsMaster read; after that, each poll overwrites it.
        /// </summary>
        private TriState _isMaster = TriState.Unset;

        /// <summary>
        /// Registers itself for disposal straight away, before any timer exists.
        /// </summary>
        internal EnterpriseClusterAwareObjectManager(bool isInWebAppliaction = false)
        {
            _isInWebAppliaction = isInWebAppliaction;
            SingletonDisposer.Current.Register(this, true);

            if (!_isInWebAppliaction)
            {
                _clusterUpdateCheckSeconds = EnterpriseConfiguration.ClusterUpdateCheck;
            }
        }

        private void TaskItemCallback()
        {
            try
            {
                // The reader lock is held across the query and every callback, so a registration
                // or removal waits until all callbacks have returned.
                SyncObject.AcquireReaderLock();

                bool isMaster;
                // Passes the current key set and receives the keys that changed, together with
                // whether this node is now the master.
                List<string> changedKeysList = EnterpriseDataManager.Current.GetClusterAwareObjectUpdateKeys(_clusterAwareKeyObjectMap.Keys, out isMaster);
                _isMaster = isMaster ? TriState.True : TriState.False;

                if (changedKeysList != null)
                {
                    for (int keysIndex = 0, keysCount = changedKeysList.Count; keysIndex != keysCount; keysIndex++)
                    {
                        string changedKey = changedKeysList[keysIndex];
                        // Callbacks run one after another; an exception in one skips the rest and
                        // is logged below as a warning.
                        _clusterAwareKeyObjectMap[changedKey].OnClusterObjectUpdateCallback(changedKey);
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Warning);
                }
            }
            finally
            {
                SyncObject.ReleaseReaderLock();
            }
            // Runs after the lock is released and even after an exception, so polling continues
            // despite failures.
            Restart();
        }

        /// <summary>
        /// Stop must come first because Start schedules only when no item is pending.
        /// </summary>
        private void Restart()
        {
            Stop();
            Start();
        }

        /// <summary>
        /// A no-op outside a cluster or inside a web application. For example, with a setting of
        /// 30, the check runs 30 seconds after the current UTC time.
        /// </summary>
        internal void Start()
        {
            if (!_isInWebAppliaction && EnterpriseConfiguration.IsCluster)
            {
                if (_taskItem == null)
                {
                    DateTime dateTimeMinutes = DateTime.UtcNow.AddSeconds(_clusterUpdateCheckSeconds);
                    _taskItem = new TaskItem(dateTimeMinutes, TaskItemCallback);
                    TaskTimer.Current.AddTaskItem(_taskItem);
                }
            }
        }

        internal void Stop()
        {
            if (_taskItem != null)
            {
                if (TaskTimer.Current != null)
                {
                    // Restart depends on _taskItem being null after this call, since Start
                    // schedules anew only in that case.
                    TaskTimer.Current.RemoveTaskItem(ref _taskItem, true);
                }
            }
        }

        /// <summary>
        /// On the first read, queries the master state under the writer lock; inside a web
        /// application it is never loaded, so it stays Unset and this returns false.
        /// </summary>
        public bool IsMaster
        {
            get
            {
                if (_isMaster == TriState.Unset && !_isInWebAppliaction)
                {
                    try
                    {
                        SyncObject.AcquireWriterLock();
                        _isMaster = EnterpriseDataManager.Current.GetIsClusterMaster() ? TriState.True : TriState.False;
                    }
                    finally
                    {
                        SyncObject.ReleaseWriterLock();
                    }
                }
                return _isMaster == TriState.True;
            }
        }

        internal bool IsCluster
        {
            get { return EnterpriseConfiguration.IsCluster; }
        }

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.RuntimeSingletonDisposer; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
                // With the map cleared, RemoveClusterAwareObject checks IsDisposed so that it
                // never touches the missing map.
                _clusterAwareKeyObjectMap = null;
                if (SyncObject != null)
                {
                    SyncObject.Dispose();
                    SyncObject = null;
                }
            }
        }

        #region IClusterAwareObjectManager Members

        /// <summary>
        /// The first object registered under a key is kept; a later registration with the same key
        /// is ignored.
        /// </summary>
        public void RegisterClusterAwareObject(string clusterObjectKey, IClusterAwareObject clusterAwareObject)
        {
            if (!_isInWebAppliaction)
            {
                try
                {
                    SyncObject.AcquireWriterLock();
                    if (!_clusterAwareKeyObjectMap.ContainsKey(clusterObjectKey))
                    {
                        _clusterAwareKeyObjectMap.Add(clusterObjectKey, clusterAwareObject);
                    }
                }
                finally
                {
                    SyncObject.ReleaseWriterLock();
                }
            }
        }

        /// <summary>
        /// Removes by key alone, so whatever object is registered under that key goes, regardless
        /// of the object passed in; a missing key changes nothing.
        /// </summary>
        public void RemoveClusterAwareObject(string clusterObjectKey, IClusterAwareObject clusterAwareObject)
        {
            if (!IsDisposed && !_isInWebAppliaction)
            {
                try
                {
                    SyncObject.AcquireWriterLock();
                    if (_clusterAwareKeyObjectMap.ContainsKey(clusterObjectKey))
                    {
                        _clusterAwareKeyObjectMap.Remove(clusterObjectKey);
                    }
                }
                finally
                {
                    SyncObject.ReleaseWriterLock();
                }
            }
        }

        /// <summary>
        /// The key is not used; any call outside a web application just sends a keep-alive ping
        /// with true.
        /// </summary>
        public void InvalidateAdministrationModuleCache(string clusterObjectKey)
        {
            if (!_isInWebAppliaction)
            {
                ObjectContainer.ResolveSingleton<EnterpriseKeepAlive>(true).DoPing(true);
            }
        }

        #endregion
    }
}
