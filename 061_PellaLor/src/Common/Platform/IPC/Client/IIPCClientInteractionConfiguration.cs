using System.Runtime.InteropServices;

namespace PellaLor.Common.Platform.IPC.Client
{
	/// <summary>
	/// Configuration used by an IPC client to interact with the server
	/// </summary>
	[ComVisible(false)]
	public interface IIPCClientInteractionConfiguration
	{
		/// <summary>
		/// Gets the name of the channel
		/// </summary>
		string ChannelName { get; }

		/// <summary>
		/// Gets the name of the remoting application
		/// </summary>
		string RemotingApplicationName { get; }
	}
}
