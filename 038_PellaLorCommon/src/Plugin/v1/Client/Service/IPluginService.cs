/*
 * A distributed, updatable plug-in run as a service; it is started with a flag telling whether it
 * runs on the server, and can be stopped again.
 */
#region Imports

using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Net.Distributed.Messaging;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Service
{
    public interface IPluginService : IDistributedPlugin<IPluginServiceSettings>,
                                      IPluginSupportsUpdate
    {
        void Start(bool isOnServer);
        void Stop();
        bool IsStarted { get; }
        bool CanStart { get; }
        bool RunOnlyOnServer { get; }

        IPluginServiceSettings CreateDefaultSettings();

        PluginServiceInformationProviderBase InformationProvider { get; }
    }
}
