using System;
using PellaLor.Common.Platform.IPC.Client;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC
{
    /// <summary>
    /// What the web client toolbar's IPC client reaches on the service: the toolbar service's methods, invoked by module
    /// GUID and method name as the plug-ins' methods are.
    /// </summary>
    public interface IOWAToolbarPluginRemotingInteraction : IOWAToolbarAdminInteraction, IIPCClientInteractionObject
    {
        object PluginMethodInvocation(Guid moduleGUID, string methodName, object[] parameters, bool returnValueExpected);
    }
}
