/*
 * Read-only channel and remoting application names for setting up an IPC client.
 */
namespace PellaLor.Common.Platform.IPC.Client
{
    using System.Runtime.InteropServices;
    [ComVisible(false)]
    public interface IIPCClientInteractionConfiguration
    {
        string ChannelName { get; }
        string RemotingApplicationName { get; }
    }
}
