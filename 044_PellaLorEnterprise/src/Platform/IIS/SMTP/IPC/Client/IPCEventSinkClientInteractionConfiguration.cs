/*
 * Supplies the IPC client settings used with IPCEventSinkClientInteraction: a fixed channel name,
 * the compression type taken from Common.Configuration, and the remoting application name from
 * WhitelabelConfiguration, each returned by a property getter.
 */
using PellaLor.Common.IO.Compression;
using PellaLor.Common;
using PellaLor.Common.Platform.IPC.Client;

namespace PellaLor.Enterprise.Platform.IIS.SMTP.IPC.Client
{
    public sealed class IPCEventSinkClientInteractionConfiguration:
        IIPCClientInteractionConfiguration
    {
        private const string CHANNELNAME = "SFAdministrationClient";

        public IPCEventSinkClientInteractionConfiguration()
        {
        }

        public string ChannelName
        {
            get { return CHANNELNAME; }
        }

        public CompressionTypeEnum CompressionType
        {
            get { return Common.Configuration.IpcTcpCompressionType; }
        }

        public string RemotingApplicationName
        {
            get { return WhitelabelConfiguration.EngineRemotingApplicationName; }
        }
    }
}
