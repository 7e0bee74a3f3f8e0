/*
 * Supplies the settings an IPC client uses to reach the administration engine: a fixed channel
 * name, plus compression settings and a remoting application name. Every getter reads
 * Configuration or WhitelabelConfiguration on each call and stores nothing, so the instance
 * carries no state of its own.
 */
using System;

namespace PellaLor.Common.Web.Controls.Administration.Client
{
    public sealed class IPCAdministrationClientInteractionConfiguration : PellaLor.Common.Platform.IPC.Client.IIPCClientInteractionConfiguration
    {
        /// <summary>
        /// Same channel name for every instance; the other end must listen on this name.
        /// </summary>
        private const String CHANNELNAME = "SFAdministrationClient";

        public IPCAdministrationClientInteractionConfiguration()
        {
        }

        public String ChannelName
        {
            get
            {
                return CHANNELNAME;
            }
        }

        public Boolean UseCompression
        {
            get
            {
                // Read at each get, so a later change in Configuration is seen by the next caller.
                return Configuration.IpcTcpUseCompression;
            }
        }

        /// <summary>
        /// The compression of the IPC channel, as the newer generation's configuration
        /// (PellaLor.Common.Web.Administration.Client) reads it: both ends must agree on it.
        /// </summary>
        public PellaLor.Common.IO.Compression.CompressionTypeEnum CompressionType
        {
            get
            {
                return Configuration.IpcTcpCompressionType;
            }
        }

        public String RemotingApplicationName
        {
            get
            {
                // Comes from the whitelabel settings rather than Configuration.
                return WhitelabelConfiguration.EngineRemotingApplicationName;
            }
        }

    }

}
