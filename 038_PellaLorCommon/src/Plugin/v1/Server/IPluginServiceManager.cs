/*
 * Manages the plug-in services as a group: it starts and stops all of them or a single one by
 * module GUID, reads and writes each service's settings, and looks a service up by GUID. It also
 * takes part in global master settings synchronization, is cluster aware and is disposable.
 */
#region Imports

using System;
using System.Collections.Generic;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Plugin.v1.Client.Service;

#endregion

namespace PellaLor.Common.Plugin.v1.Server
{
    public interface IPluginServiceManager: IPluginGlobalMasterServiceSettingsParticipant, IClusterAwareObject, IDisposable
    {
        List<IPluginService> PluginServices { get; }

        /// <summary>
        /// Starts plugin services.
        /// </summary>
        void Start();

        void StartPluginService(Guid MODULE_GUID);

        /// <summary>
        /// Stops plugin services.
        /// </summary>
        void Stop();

        void StopPluginService(Guid MODULE_GUID);

        IPluginServiceSettings GetPluginServiceSettings(Guid moduleGUID);

        void SetPluginServiceSettings(Guid moduleGUID, IPluginServiceSettings settings);

        IPluginService GetPluginService(Guid MODULE_GUID);
    }
}
