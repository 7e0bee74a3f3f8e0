namespace PellaLor.Common.Plugin.v1
{
    /// <summary>
    /// The plug-in remoting that the administration reaches over IPC: the server side
    /// administration implements it, and the client side wraps the remote object in it.
    /// </summary>
    public interface IPluginRemotingInteraction : IPluginRemoting, PellaLor.Common.Platform.IPC.Client.IIPCClientInteractionObject
    {
    }
}
