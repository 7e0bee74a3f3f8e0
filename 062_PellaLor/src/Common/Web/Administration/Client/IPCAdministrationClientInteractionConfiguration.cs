using System.Runtime.InteropServices;
using System.Runtime.Remoting.Channels.Ipc;
using PellaLor.Common.Platform.IPC.Client;

namespace PellaLor.Common.Web.Administration.Client
{
  /// <summary>
  /// Configuration class for establishing IPC-connection
  /// </summary>
  [ComVisible(false)]
  public sealed class IPCAdministrationClientInteractionConfiguration : IIPCClientInteractionConfiguration
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public IPCAdministrationClientInteractionConfiguration()
    {
    }

    /// <summary>
    /// Gets channelname
    /// </summary>
    public string ChannelName
    {
      // The client and server have to use the same fixed channel name, and this one cannot be
      // overridden by the partner file.
      get { return "SFAdministrationClient"; }
    }

    /// <summary>
    /// The application name that should be served when connecting to the channel.
    /// </summary>
    /// <value>
    /// Returns the machinewide shared <see cref="WhitelabelConfiguration.EngineRemotingApplicationName"/>
    /// </value>
    public string RemotingApplicationName
    {
      // This is the partner-configurable value, so every process on the machine needs the same
      // partner file to connect.
      get { return WhitelabelConfiguration.EngineRemotingApplicationName; }
    }
  }
}
