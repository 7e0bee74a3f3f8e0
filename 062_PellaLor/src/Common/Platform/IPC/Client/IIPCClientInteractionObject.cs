namespace PellaLor.Common.Platform.IPC.Client
{
    using System.Runtime.InteropServices;
    /// <summary>
    /// Marks the remote interfaces that IPCClientInteraction connects to; the server publishes an
    /// object implementing the derived interface, and the client wraps its proxy.
    /// </summary>
    [ComVisible(false)]
    public interface IIPCClientInteractionObject
    {
    }
}
