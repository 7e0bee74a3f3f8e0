#region Imports

using System;
using System.Collections.Generic;
using System.Xml;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1.Client.Service;

#endregion

namespace PellaLor.Common.Plugin.v1.Server
{
    /// <summary>
    /// Holds one instance of every plug-in service the plug-in manager found, and starts and stops
    /// them with the engine. A service that fails to start or stop is logged and does not keep the
    /// others from starting or stopping.
    /// </summary>
    public sealed class PluginServiceManager : IPluginServiceManager, IDisposable
    {
        #region Private member variables

        private readonly bool _isServer;

        private readonly IPluginManager _pluginManager;

        private readonly object _syncObject = new object();

        private readonly List<IPluginService> _pluginServices = new List<IPluginService>();

        private readonly List<IPluginService> _settingsLoaded = new List<IPluginService>();

        #endregion

        #region Construction

        /// <summary>
        /// Creates an instance of every plug-in service of the plug-in manager, in plug-in order.
        /// </summary>
        /// <param name="isServer">True on the server: services that run only on the server start only there.</param>
        /// <param name="pluginManager">The plug-in manager the services are created by.</param>
        public PluginServiceManager(bool isServer, IPluginManager pluginManager)
        {
            _isServer = isServer;
            _pluginManager = pluginManager;

            foreach (Guid pluginGuid in pluginManager.PluginOrder)
            {
                if (!pluginManager.IsPluginService(pluginGuid))
                {
                    continue;
                }

                try
                {
                    IPluginService pluginService = pluginManager.NewPluginServiceInstance(pluginGuid);
                    if (pluginService != null)
                    {
                        _pluginServices.Add(pluginService);
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
                }
            }
        }

        #endregion

        #region IPluginServiceManager members

        public List<IPluginService> PluginServices
        {
            get
            {
                lock (_syncObject)
                {
                    return new List<IPluginService>(_pluginServices);
                }
            }
        }

        /// <summary>
        /// Starts every plug-in service.
        /// </summary>
        public void Start()
        {
            foreach (IPluginService pluginService in PluginServices)
            {
                StartPluginService(pluginService);
            }
        }

        /// <summary>
        /// Stops every plug-in service, in the reverse order of starting.
        /// </summary>
        public void Stop()
        {
            List<IPluginService> pluginServices = PluginServices;
            for (int i = pluginServices.Count - 1; i >= 0; i--)
            {
                StopPluginService(pluginServices[i]);
            }
        }

        public void StartPluginService(Guid MODULE_GUID)
        {
            IPluginService pluginService = GetPluginService(MODULE_GUID);
            if (pluginService != null)
            {
                StartPluginService(pluginService);
            }
        }

        public void StopPluginService(Guid MODULE_GUID)
        {
            IPluginService pluginService = GetPluginService(MODULE_GUID);
            if (pluginService != null)
            {
                StopPluginService(pluginService);
            }
        }

        private void StartPluginService(IPluginService pluginService)
        {
            try
            {
                if (!pluginService.IsStarted)
                {
                    LoadPluginServiceSettings(pluginService);
                    pluginService.Start(_isServer);
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
            }
        }

        /// <summary>
        /// Loads the settings of a service that has none loaded yet (its default settings: the administration sets
        /// others through SetPluginServiceSettings), so that its LoadSettingsCallback has run before it first starts.
        /// A service whose settings fail to load is logged and started.
        /// </summary>
        private void LoadPluginServiceSettings(IPluginService pluginService)
        {
            lock (_syncObject)
            {
                if (_settingsLoaded.Contains(pluginService))
                {
                    return;
                }
                _settingsLoaded.Add(pluginService);
            }
            try
            {
                pluginService.SetSettings(null);
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
            }
        }

        private static void StopPluginService(IPluginService pluginService)
        {
            try
            {
                if (pluginService.IsStarted)
                {
                    pluginService.Stop();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
            }
        }

        public IPluginServiceSettings GetPluginServiceSettings(Guid moduleGUID)
        {
            IPluginService pluginService = GetPluginService(moduleGUID);
            return pluginService == null ? null : pluginService.GetSettings();
        }

        public void SetPluginServiceSettings(Guid moduleGUID, IPluginServiceSettings settings)
        {
            IPluginService pluginService = GetPluginService(moduleGUID);
            if (pluginService == null)
            {
                throw new ArgumentException("No plug-in service " + moduleGUID.ToString("B"), "moduleGUID");
            }
            pluginService.SetSettings(settings);
            lock (_syncObject)
            {
                if (!_settingsLoaded.Contains(pluginService))
                {
                    _settingsLoaded.Add(pluginService);
                }
            }
        }

        public IPluginService GetPluginService(Guid MODULE_GUID)
        {
            lock (_syncObject)
            {
                foreach (IPluginService pluginService in _pluginServices)
                {
                    if (pluginService.ModuleGUID == MODULE_GUID)
                    {
                        return pluginService;
                    }
                }
            }
            return null;
        }

        #endregion

        #region IPluginGlobalMasterServiceSettingsParticipant members

        /// <summary>
        /// Hands the synchronized global master settings on to the services that take part in them.
        /// </summary>
        public void OnGlobalMasterServiceSettingsSynchronizeCallback(XmlDocument doc)
        {
            foreach (IPluginService pluginService in PluginServices)
            {
                IPluginGlobalMasterServiceSettingsParticipant participant = pluginService as IPluginGlobalMasterServiceSettingsParticipant;
                if (participant != null)
                {
                    participant.OnGlobalMasterServiceSettingsSynchronizeCallback(doc);
                }
            }
        }

        #endregion

        #region IClusterAwareObject members

        public bool IsClusterMaster
        {
            get { return _isServer; }
        }

        /// <summary>
        /// The cluster data keys of all services.
        /// </summary>
        public string[] ClusterObjectKeys
        {
            get
            {
                List<string> keys = new List<string>();
                foreach (IPluginService pluginService in PluginServices)
                {
                    string[] serviceKeys = pluginService.ClusterObjectKeys;
                    if (serviceKeys != null)
                    {
                        keys.AddRange(serviceKeys);
                    }
                }
                return keys.ToArray();
            }
        }

        /// <summary>
        /// Passes a cluster data update on to the services that follow its key.
        /// </summary>
        public void OnClusterObjectUpdateCallback(string clusterObjectKey)
        {
            foreach (IPluginService pluginService in PluginServices)
            {
                string[] serviceKeys = pluginService.ClusterObjectKeys;
                if (serviceKeys != null && Array.IndexOf(serviceKeys, clusterObjectKey) != -1)
                {
                    pluginService.OnClusterObjectUpdateCallback(clusterObjectKey);
                }
            }
        }

        #endregion

        #region IDisposable members

        /// <summary>
        /// Stops the services and releases them to the plug-in manager.
        /// </summary>
        public void Dispose()
        {
            Stop();
            lock (_syncObject)
            {
                foreach (IPluginService pluginService in _pluginServices)
                {
                    _pluginManager.ReleaseInstanceOf(pluginService);
                }
                _pluginServices.Clear();
                _settingsLoaded.Clear();
            }
        }

        #endregion
    }
}
