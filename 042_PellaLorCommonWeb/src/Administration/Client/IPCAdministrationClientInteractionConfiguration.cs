using PellaLor.Common.IO.Compression;

using PellaLor.Common.Platform.IPC.Client;

namespace PellaLor.Common.Web.Administration.Client 
{
	/// <summary>
	/// Interaction configuration class for setting up the IPC client remoting subsystem for interaction with the administration interface.
	/// </summary>
	public sealed class IPCAdministrationClientInteractionConfiguration :
		IIPCClientInteractionConfiguration 
	{
		/// <summary>
		/// Provides a default empty public constructor.
		/// </summary>
		public IPCAdministrationClientInteractionConfiguration ()
		{
		}

		/// <summary>
		/// The channel name used in to be used when establishing the interaction server channel.
		/// </summary>
		private const string CHANNELNAME = "SFAdministrationClient";

		/// <summary>
		/// The channel name used in to be used when establishing the interaction server channel.
		/// </summary>
		public string ChannelName { get { return CHANNELNAME; } }

		/// <summary>
		/// <see cref="IIPCClientInteractionConfiguration.CompressionType"/>
		/// </summary>
		public CompressionTypeEnum CompressionType {
			get {
				// Read on every access, so a change to the shared configuration affects only
				// channels set up after it; both ends must agree on compression.
				return Configuration.IpcTcpCompressionType;
			}
		}

		/// <summary>
		/// <see cref="IIPCClientInteractionConfiguration.RemotingApplicationName"/>
		/// </summary>
		public string RemotingApplicationName {
			get {
				// The value is read from white-label configuration, so the remoting endpoint name
				// follows the branded build and must match the service's registration.
				return WhitelabelConfiguration.EngineRemotingApplicationName;
			}
		}
	}
}
