/*
 * Describes what an IPC client needs: a channel name, compression type and remoting application
 * name, plus delegates that return TCP compression, port and server address.
 */
#region Imports

using System;
using PellaLor.Common.IO.Compression;

#endregion

namespace PellaLor.Common.Platform.IPC.Client
{
    public delegate CompressionTypeEnum GetIpcTcpCompressionTypeDelegate();

    public delegate int GetIpcTcpPortNumberDelegate();

    public delegate string GetIpcTcpServerAddressDelegate();

    public interface IIPCClientInteractionConfiguration
    {
        String ChannelName { get; }
        CompressionTypeEnum CompressionType { get; }
        String RemotingApplicationName{ get; }
    }
}
